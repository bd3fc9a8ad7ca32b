/*
 * Turns a red-invoice XML document into an InvoiceInfo with its item lines, then copies that data
 * onto an Invoice after checking the seller tax number against the tax card. ParseRedInvoiceXml
 * produces the InvoiceInfo that IfLegalInvoice consumes, and each line whose tax is missing gets
 * it derived from amount × rate. Other members look up a certified rate in the SQLite database by
 * item code and area, read taxpayer flags and the tax code from a newly created TaxCard, and build
 * a deduplicated rate list from a semicolon string plus database rows. Both main methods log
 * failures through logger and report them in the shared lastError field, returning null or false
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Dao;
using App.InvoiceServices;
using ResourceStrings;

namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : IInvoiceService
    {
        /// <summary>
        /// 私有方法，取发票信息从XML中，结果保存为标准发票信息格式
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private InvoiceInfo ParseRedInvoiceXml(XmlDocument xmlDoc)
        {
            InvoiceInfo fpxx;
            InvoiceInfo result;
            // Any required node that is missing makes SelectSingleNode return null, so reading
            // InnerXml throws; the catch below turns every such failure into a null result.
            try
            {
                // The invoice type is always HYFP here, whatever the XML says, and the two empty
                // strings leave the invoice code and number unset.
                fpxx = new InvoiceInfo(InvoiceType2.HYFP, "", "");
                // Every later header lookup is relative to this one root node, so if the root is
                // missing the next line throws and the whole parse returns null.
                XmlNode xmlNode = xmlDoc.SelectSingleNode(StringTable.GetString(33356));
                string innerXml = xmlNode.SelectSingleNode(StringTable.GetString(33370)).InnerXml;
                fpxx.redNum = xmlNode.SelectSingleNode(StringTable.GetString(33384)).InnerXml;
                fpxx.kprq = xmlNode.SelectSingleNode(StringTable.GetString(33392)).InnerXml;
                string innerXml2 = xmlNode.SelectSingleNode(StringTable.GetString(33404)).InnerXml;
                string text = xmlNode.SelectSingleNode(StringTable.GetString(33422)).InnerXml;
                string text2 = xmlNode.SelectSingleNode(StringTable.GetString(33444)).InnerXml;
                fpxx.blueFpdm = xmlNode.SelectSingleNode(StringTable.GetString(33456)).InnerXml;
                fpxx.blueFphm = xmlNode.SelectSingleNode(StringTable.GetString(33470)).InnerXml;
                XmlNode xmlNode2 = xmlNode.SelectSingleNode(StringTable.GetString(33484));
                // This is the only optional header node: when it is absent, bmbbbh becomes an
                // empty string instead of failing the parse.
                if (xmlNode2 == null)
                {
                    fpxx.bmbbbh = "";
                }
                else
                {
                    fpxx.bmbbbh = xmlNode.SelectSingleNode(StringTable.GetString(33484)).InnerXml;
                }
                // The flag is set unconditionally because every document read by this method is
                // treated as a red invoice.
                fpxx.isRed = true;
                fpxx.gfmc = xmlNode.SelectSingleNode(StringTable.GetString(33502)).InnerXml;
                fpxx.gfsh = xmlNode.SelectSingleNode(StringTable.GetString(33516)).InnerXml;
                fpxx.xfsh = xmlNode.SelectSingleNode(StringTable.GetString(33530)).InnerXml;
                fpxx.xfmc = xmlNode.SelectSingleNode(StringTable.GetString(33544)).InnerXml;
                // The totals and the rate stay strings exactly as they appear in the XML;
                // IfLegalInvoice later copies je and se to Hjje and Hjse without recomputing them.
                fpxx.je = xmlNode.SelectSingleNode(StringTable.GetString(23532)).InnerXml;
                fpxx.sLv = xmlNode.SelectSingleNode(StringTable.GetString(11156)).InnerXml;
                fpxx.se = xmlNode.SelectSingleNode(StringTable.GetString(17470)).InnerXml;
                string innerXml3 = xmlNode.SelectSingleNode(StringTable.GetString(33558)).InnerXml;
                fpxx.zgswjgdm = xmlNode.SelectSingleNode(StringTable.GetString(33570)).InnerXml;
                fpxx.zgswjgmc = xmlNode.SelectSingleNode(StringTable.GetString(33594)).InnerXml;
                string innerXml4 = xmlNode.SelectSingleNode(StringTable.GetString(33618)).InnerXml;
                string innerXml5 = xmlNode.SelectSingleNode(StringTable.GetString(33642)).InnerXml;
                fpxx.shrnsrsbh = xmlNode.SelectSingleNode(StringTable.GetString(33666)).InnerXml;
                fpxx.shrmc = xmlNode.SelectSingleNode(StringTable.GetString(33682)).InnerXml;
                fpxx.fhrnsrsbh = xmlNode.SelectSingleNode(StringTable.GetString(33696)).InnerXml;
                fpxx.fhrmc = xmlNode.SelectSingleNode(StringTable.GetString(33712)).InnerXml;
                fpxx.yshwxx = xmlNode.SelectSingleNode(StringTable.GetString(31190)).InnerXml;
                fpxx.jqbh = xmlNode.SelectSingleNode(StringTable.GetString(27910)).InnerXml;
                fpxx.czch = xmlNode.SelectSingleNode(StringTable.GetString(33726)).InnerXml;
                fpxx.ccdw = xmlNode.SelectSingleNode(StringTable.GetString(33738)).InnerXml;
                // Each item line is a dictionary keyed by InvoiceItemField. The loop always adds
                // all eight keys (SPMC, JE, FLBM, SPBH, XSYH, YHSM, LSLVBS, SE), and
                // IfLegalInvoice indexes them without checking.
                List<Dictionary<InvoiceItemField, string>> list = new List<Dictionary<InvoiceItemField, string>>();
                // Item nodes are selected from the whole document, not from the root node; if none
                // match, Mxxx ends up as an empty list and no error is raised.
                XmlNodeList xmlNodeList = xmlDoc.SelectNodes(StringTable.GetString(33750));
                foreach (XmlNode xmlNode3 in xmlNodeList)
                {
                    Dictionary<InvoiceItemField, string> dictionary = new Dictionary<InvoiceItemField, string>();
                    // The name and amount nodes are mandatory on every line, so a line missing
                    // either one fails the entire parse.
                    dictionary.Add(InvoiceItemField.SPMC, xmlNode3.SelectSingleNode(StringTable.GetString(33786)).InnerXml);
                    dictionary.Add(InvoiceItemField.JE, xmlNode3.SelectSingleNode(StringTable.GetString(10646)).InnerXml);
                    XmlNode xmlNode4 = xmlNode3.SelectSingleNode(StringTable.GetString(32060));
                    if (xmlNode4 == null)
                    {
                        dictionary.Add(InvoiceItemField.FLBM, "");
                    }
                    else
                    {
                        string innerXml6 = xmlNode3.SelectSingleNode(StringTable.GetString(32060)).InnerXml;
                        // A code that is present and non-empty must be at least 19 characters
                        // long. For example, a 10-character code throws, while an empty code is
                        // stored as "".
                        if (innerXml6.Length < 19 && innerXml6 != "")
                        {
                            throw new Exception(StringTable.GetString(32072));
                        }
                        dictionary.Add(InvoiceItemField.FLBM, innerXml6);
                    }
                    XmlNode xmlNode5 = xmlNode3.SelectSingleNode(StringTable.GetString(33798));
                    if (xmlNode5 == null)
                    {
                        dictionary.Add(InvoiceItemField.SPBH, "");
                    }
                    else
                    {
                        dictionary.Add(InvoiceItemField.SPBH, xmlNode3.SelectSingleNode(StringTable.GetString(33798)).InnerXml);
                    }
                    XmlNode xmlNode6 = xmlNode3.SelectSingleNode(StringTable.GetString(33810));
                    // When the flag node is absent, the flag defaults to the value of string 2720.
                    if (xmlNode6 == null)
                    {
                        dictionary.Add(InvoiceItemField.XSYH, StringTable.GetString(2720));
                    }
                    else
                    {
                        string innerXml7 = xmlNode3.SelectSingleNode(StringTable.GetString(33810)).InnerXml;
                        // Only an empty value or the values of strings 2720 and 3416 are accepted;
                        // anything else throws. An empty value is then stored as 2720, so XSYH is
                        // never empty.
                        if (innerXml7 != "" && innerXml7 != StringTable.GetString(2720) && innerXml7 != StringTable.GetString(3416))
                        {
                            throw new Exception(StringTable.GetString(32130));
                        }
                        dictionary.Add(InvoiceItemField.XSYH, (innerXml7 == "") ? StringTable.GetString(2720) : innerXml7);
                    }
                    XmlNode xmlNode7 = xmlNode3.SelectSingleNode(StringTable.GetString(16902));
                    if (xmlNode7 == null)
                    {
                        dictionary.Add(InvoiceItemField.YHSM, "");
                    }
                    else
                    {
                        dictionary.Add(InvoiceItemField.YHSM, xmlNode3.SelectSingleNode(StringTable.GetString(16902)).InnerXml);
                    }
                    XmlNode xmlNode8 = xmlNode3.SelectSingleNode(StringTable.GetString(33826));
                    if (xmlNode8 == null)
                    {
                        dictionary.Add(InvoiceItemField.LSLVBS, "");
                    }
                    else
                    {
                        dictionary.Add(InvoiceItemField.LSLVBS, xmlNode3.SelectSingleNode(StringTable.GetString(33826)).InnerXml);
                    }
                    // An empty SE tells IfLegalInvoice to compute the line's tax from its amount
                    // and the invoice rate.
                    if (xmlNode3.SelectSingleNode(StringTable.GetString(33840)) != null)
                    {
                        dictionary.Add(InvoiceItemField.SE, xmlNode3.SelectSingleNode(StringTable.GetString(33840)).InnerXml);
                    }
                    else
                    {
                        dictionary.Add(InvoiceItemField.SE, "");
                    }
                    list.Add(dictionary);
                }
                fpxx.Mxxx = list;
                result = fpxx;
            }
            catch (Exception ex)
            {
                // The exception text goes only to the log, and lastError gets a fixed message.
                // Callers must check for a null result.
                logger.Error(StringTable.GetString(33852) + ex.ToString());
                lastError = StringTable.GetString(31516);
                result = null;
            }
            return result;
        }

        // 辅助方法:将ccget的值转换为double
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ParseDouble(object rValue)
        {
            // Null gives 0.0. Otherwise the trimmed ToString text is parsed, and a failed TryParse
            // sets num to 0, so " 12.5 " gives 12.5 and "abc" gives 0.0.
            double result;
            if (rValue == null)
            {
                result = 0.0;
            }
            else
            {
                double num = 0.0;
                double.TryParse(rValue.ToString().Trim(), out num);
                result = num;
            }
            return result;
        }

        // 辅助方法:将ccget的值转换为DateTime
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime ParseDateTime(object rValue)
        {
            // Null gives the current time. For unparseable text, TryParse overwrites now with
            // DateTime.MinValue, so bad text and null give different results.
            DateTime result;
            if (rValue == null)
            {
                result = DateTime.Now;
            }
            else
            {
                DateTime now = DateTime.Now;
                DateTime.TryParse(rValue.ToString().Trim(), out now);
                result = now;
            }
            return result;
        }

        //辅助方法：将ccget的值转为int
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ParseInt(object rValue)
        {
            // Null or unparseable text gives 0. Text with a decimal point, such as "3.7", also
            // fails int.TryParse and gives 0.
            int result;
            if (rValue == null)
            {
                result = 0;
            }
            else
            {
                int num = 0;
                int.TryParse(rValue.ToString().Trim(), out num);
                result = num;
            }
            return result;
        }

        //辅助方法：将ccget的值转为decimal
        [MethodImpl(MethodImplOptions.NoInlining)]
        private decimal ParseDecimal(object rValue)
        {
            // Same rules as ParseDouble: null or unparseable text gives 0, because TryParse writes
            // 0 on failure.
            decimal result;
            if (rValue == null)
            {
                result = new decimal(0);
            }
            else
            {
                decimal num = new decimal(0);
                decimal.TryParse(rValue.ToString().Trim(), out num);
                result = num;
            }
            return result;
        }

        //辅助方法：将ccget的值转为Boolean
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ParseBool(object rValue)
        {
            // The result is true only when the trimmed text equals string 3416, its lower-case
            // form equals string 33888, or it exactly equals string 10724; everything else,
            // including null, gives false.
            bool result;
            if (rValue == null)
            {
                result = false;
            }
            else
            {
                string text = rValue.ToString().Trim();
                bool value = false;
                if (text == StringTable.GetString(3416) || text.ToLower() == StringTable.GetString(33888) || text.Equals(StringTable.GetString(10724)))
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                result = value;
            }
            return result;
        }

        /// <summary>
        /// Checks xx against the seller tax number and then moves its header fields, notes and item
        /// lines onto inv. It returns false with lastError set on a seller mismatch, on an item
        /// rejected by inv, or on any exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IfLegalInvoice(InvoiceInfo xx, Alritec.Fwkp.BusinessObject.Invoice inv)
        {
            bool result;
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string oldTaxCode = taxCard.OldTaxCode;
                // The seller tax number must match either the invoice's Xfsh or the tax card's old
                // tax code; on a mismatch the method returns before anything on inv is changed.
                if (!xx.xfsh.Equals(inv.Xfsh) && !xx.xfsh.Equals(oldTaxCode))
                {
                    lastError = StringTable.GetString(32408);
                    result = false;
                }
                else
                {
                    inv.RedNum = xx.redNum;
                    inv.IsRed = true;
                    inv.BlueFpdm = xx.blueFpdm;
                    inv.BlueFphm = xx.blueFphm;
                    inv.Bmbbbh = xx.bmbbbh;
                    // A second TaxCard is created for this check. The red-invoice notes are added
                    // only when ISTLQY is false, and fplxDm stays empty unless the invoice type is
                    // HYFP.
                    if (!TaxCardFactory.CreateTaxCard().QYLX.ISTLQY)
                    {
                        string fplxDm = "";
                        if (inv.Fplx == InvoiceType2.HYFP)
                        {
                            fplxDm = StringTable.GetString(16656);
                        }
                        // The generated notes go in front of the existing Bz text, so text already
                        // present is kept after them.
                        inv.Bz = NotesUtil.GetRedZyInvNotes(inv.RedNum, fplxDm) + inv.Bz;
                    }
                    inv.Gfmc = xx.gfmc;
                    inv.Gfsh = xx.gfsh;
                    inv.Shrmc = xx.shrmc;
                    inv.Shrsh = xx.shrnsrsbh;
                    inv.Fhrmc = xx.fhrmc;
                    inv.Fhrsh = xx.fhrnsrsbh;
                    inv.Qyd_jy_ddd = xx.qyd;
                    inv.Yshwxx = xx.yshwxx;
                    inv.Jqbh = xx.jqbh;
                    inv.Czch = xx.czch;
                    inv.Ccdw = xx.ccdw;
                    // The invoice rate is set before any lines are added, and each line below is
                    // also created with xx.sLv as its rate.
                    inv.SetFpSLv(xx.sLv);
                    // All existing lines are removed first so that only the XML lines remain. If
                    // AddSpxx later rejects a line, inv keeps only the lines added before that
                    // point.
                    inv.DelSpxxAll();
                    foreach (Dictionary<InvoiceItemField, string> dictionary in xx.Mxxx)
                    {
                        // The dictionary indexer throws KeyNotFoundException for a missing key.
                        // The exception is caught below and reported as a generic failure.
                        Spxx spxx = new Spxx(dictionary[InvoiceItemField.SPMC], "", xx.sLv);
                        spxx.Je = dictionary[InvoiceItemField.JE];
                        spxx.Flbm = dictionary[InvoiceItemField.FLBM];
                        spxx.Spbh = dictionary[InvoiceItemField.SPBH];
                        spxx.Yhsm = dictionary[InvoiceItemField.YHSM];
                        spxx.Lslvbs = dictionary[InvoiceItemField.LSLVBS];
                        spxx.Xsyh = dictionary[InvoiceItemField.XSYH];
                        // The tax is amount × rate rounded to 2 places, with midpoints rounded
                        // away from zero. For example, Je "100.05" and sLv "0.13" give 13.0065,
                        // which becomes 13.01. If either value fails to parse, the tax is 0,
                        // formatted with string 9366.
                        if (dictionary[InvoiceItemField.SE] == "")
                        {
                            decimal d = new decimal(0);
                            decimal d2 = 0m;
                            decimal d3 = 0m;
                            if (decimal.TryParse(spxx.Je, out d2) && decimal.TryParse(xx.sLv, out d3))
                            {
                                d = Math.Round(decimal.Multiply(d2, d3), 2, MidpointRounding.AwayFromZero);
                            }
                            spxx.Se = d.ToString(StringTable.GetString(9366));
                        }
                        else
                        {
                            spxx.Se = dictionary[InvoiceItemField.SE];
                        }
                        // A negative return means inv rejected the line. Its error code and
                        // parameters are copied into lastError and lastErrorParams, and the method
                        // returns at once.
                        if (inv.AddSpxx(spxx) < 0)
                        {
                            lastError = inv.GetCode();
                            lastErrorParams = inv.Params;
                            result = false;
                            return result;
                        }
                    }
                    // The totals come straight from the XML header, not from a sum of the lines
                    // added above.
                    inv.Hjje = xx.je;
                    inv.Hjse = xx.se;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(StringTable.GetString(33900) + ex.ToString());
                lastError = StringTable.GetString(32460);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 取得专票认证税率
        /// </summary>
        /// <param name="spbm"></param>
        /// <param name="qy"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public decimal CalculateTax(string spbm, string qy)
        {
            // The lookup key is spbm, then separator string 8524, then qy left-padded with zeros
            // to 8 characters; for example, qy "1234" becomes "00001234". An empty spbm or qy, or
            // a query with no rows, gives 0.
            decimal result;
            if (!string.IsNullOrEmpty(spbm) && !string.IsNullOrEmpty(qy))
            {
                string text = spbm + StringTable.GetString(8524) + qy.PadLeft(8, '0');
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add(StringTable.GetString(33932), text);
                IBaseDAO baseDAOSQLite = BaseDAOFactory.GetBaseDAOSQLite();
                ArrayList arrayList = baseDAOSQLite.querySQL(StringTable.GetString(33952), dictionary);
                if (arrayList.Count > 0)
                {
                    // Only the first row is used, even if the query returns several.
                    Dictionary<string, object> dictionary2 = arrayList[0] as Dictionary<string, object>;
                    string text2 = dictionary2[StringTable.GetString(34022)].ToString();
                    // If the column value is not a decimal, TryParse leaves result at 0, which is
                    // returned like a real rate.
                    decimal.TryParse(text2, out result);
                    return result;
                }
            }
            result = new decimal(0);
            return result;
        }

        //是否为小规模纳税人
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsInitialized()
        {
            // Returns the QYLX.ISXGM flag read from a newly created tax card. If creating the card
            // or reading it throws, the error is logged and false is returned.
            bool result;
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string taxCode = taxCard.TaxCode;
                bool isXGM = taxCard.QYLX.ISXGM;
                return isXGM;
            }
            catch (Exception ex)
            {
                logger.Error(StringTable.GetString(34038) + ex.ToString());
            }
            result = false;
            return result;
        }

        /// <summary>
        /// Returns true only when the tax code is non-empty, exactly 15 characters long, and its
        /// two characters starting at index 8 equal string 8600. Exceptions are logged and give
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsOnline()
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string taxCode = taxCard.TaxCode;
                int companyType = TaxCardFactory.CreateTaxCard().StateInfo.CompanyType;
                if (!string.IsNullOrEmpty(taxCode) && taxCode.Length == 15 && taxCode.Substring(8, 2) == StringTable.GetString(8600))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(StringTable.GetString(34038) + ex.ToString());
            }
            return false;
        }

        //获取所有税率
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<double> GetTaxRates(string res, bool containsJzzl = false, bool removeFlbm = false)
        {
            List<double> list = new List<double>();
            List<string> list2 = new List<string>();
            bool flag = false;
            bool flag2 = false;
            // res holds up to two semicolon-separated segments of comma-separated rates, and empty
            // entries are dropped. For example, "0.13,0.09;0.06" gives 0.13, 0.09 and 0.06; any
            // segments after the second are ignored.
            string[] array = res.Split(new char[]
            {
                ';'
            }, StringSplitOptions.RemoveEmptyEntries);
            if (array.Length >= 1)
            {
                list2.AddRange(array[0].Split(new char[]
                {
                    ','
                }, StringSplitOptions.RemoveEmptyEntries).ToList<string>());
                // If a segment contains string 2726 or 4980, a flag is set: the first segment sets
                // flag2 (which later adds 0.05), and the second sets flag (which adds 1.0).
                flag2 = (array[0].Contains(StringTable.GetString(2726)) || array[0].Contains(StringTable.GetString(4980)));
            }
            if (array.Length >= 2)
            {
                list2.AddRange(array[1].Split(new char[]
                {
                    ','
                }, StringSplitOptions.RemoveEmptyEntries).ToList<string>());
                flag = (array[1].Contains(StringTable.GetString(2726)) || array[1].Contains(StringTable.GetString(4980)));
            }
            foreach (string s in list2)
            {
                double num = 0.0;
                // Text that does not parse is skipped. The value 0.05 is always held back here and
                // comes back only at the end through flag2.
                if (double.TryParse(s, out num) && num != 0.05)
                {
                    list.Add(num);
                }
            }
            // Database rates are read only when containsJzzl is false. Both queries run with an
            // empty parameter dictionary.
            if (!containsJzzl)
            {
                string commandText = StringTable.GetString(17214);
                IBaseDAO baseDAOSQLite = BaseDAOFactory.GetBaseDAOSQLite();
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                ArrayList arrayList = baseDAOSQLite.querySQL(commandText, dictionary);
                foreach (object obj in arrayList)
                {
                    Dictionary<string, object> dictionary2 = (Dictionary<string, object>)obj;
                    // The column text is split on three separators. Each piece is treated as a
                    // percentage with one trailing character: for example, "13%" loses its last
                    // character and becomes 13 / 100 = 0.13.
                    string text = dictionary2[StringTable.GetString(3860)].ToString();
                    string[] array2 = text.Split(new string[]
                    {
                        StringTable.GetString(16920),
                        StringTable.GetString(7948),
                        StringTable.GetString(16926)
                    }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < array2.Length; i++)
                    {
                        // A piece equal to string 22046 is replaced by string 17478 before it is
                        // parsed.
                        if (array2[i] == StringTable.GetString(22046))
                        {
                            array2[i] = StringTable.GetString(17478);
                        }
                        // double.Parse throws on a malformed piece, and nothing here catches it,
                        // so the exception reaches the caller.
                        double num2 = double.Parse(array2[i].Remove(array2[i].Length - 1)) / 100.0;
                        // A database rate of 5% does not go into the list; it sets flag2 instead,
                        // so 0.05 is appended later.
                        if (num2 == 0.05)
                        {
                            flag2 = true;
                        }
                        else
                        {
                            list.Add(num2);
                        }
                    }
                }
                // The second query's rows go through exactly the same splitting, percentage
                // conversion and 5% handling as the first query's.
                commandText = StringTable.GetString(34064);
                arrayList = baseDAOSQLite.querySQL(commandText, dictionary);
                foreach (object obj2 in arrayList)
                {
                    Dictionary<string, object> dictionary3 = (Dictionary<string, object>)obj2;
                    string text2 = dictionary3[StringTable.GetString(3860)].ToString();
                    string[] array3 = text2.Split(new string[]
                    {
                        StringTable.GetString(16920),
                        StringTable.GetString(7948),
                        StringTable.GetString(16926)
                    }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < array3.Length; j++)
                    {
                        if (array3[j] == StringTable.GetString(22046))
                        {
                            array3[j] = StringTable.GetString(17478);
                        }
                        double num3 = double.Parse(array3[j].Remove(array3[j].Length - 1)) / 100.0;
                        if (num3 == 0.05)
                        {
                            flag2 = true;
                        }
                        else
                        {
                            list.Add(num3);
                        }
                    }
                }
            }
            if (removeFlbm)
            {
                // RemoveAll drops every 0.015 before deduplication runs, so no copy remains.
                list.RemoveAll(x => x == 0.015);
            }
            // Grouping removes duplicate values and keeps them in the order they were first seen.
            list = (from p in list
                    group p by p).Select(p => p.Key).ToList<double>();
            // The special rates are appended after deduplication, so they always come last. With
            // both flags set, the list ends with 0.05 followed by 1.0.
            if (flag2)
            {
                list.Add(0.05);
            }
            if (flag)
            {
                list.Add(1.0);
            }
            return list;
        }

        /// <summary>
        /// Always sets zyfpLx to ZZZPZYFP_5, even when the type is ZYFP. For every other type it
        /// replaces fpxx.je with the sum of the line amounts; for example, JE values "10.5" and
        /// "4.5" give je "15".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PrintInvoice(InvoiceInfo fpxx, InvoiceType2 fplx)
        {
            fpxx.zyfpLx = ZYFP_LX.ZZZPZYFP_5;
            List<Dictionary<InvoiceItemField, string>> mxxx = fpxx.Mxxx;
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 0.0;
            if (fplx == InvoiceType2.ZYFP)
            {
                return;
            }
            foreach (Dictionary<InvoiceItemField, string> dictionary in mxxx)
            {
                // double.Parse throws on an empty or malformed amount, and the method has no
                // catch, so the exception reaches the caller.
                num2 = double.Parse(dictionary[InvoiceItemField.JE]);
                num += num2;
            }
            fpxx.je = num.ToString();
        }
    }
}
