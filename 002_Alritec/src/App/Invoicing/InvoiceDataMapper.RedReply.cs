/*
 * Turns a red-letter invoice reply, already loaded as an XmlDocument, into an InvoiceInfo whose
 * Mxxx list holds one field dictionary per line item, then copies that InvoiceInfo onto the
 * Invoice being issued. The parsers and the filler never throw to the caller. On failure they log,
 * set lastError, and return null or false, so callers must check the result before reading
 * lastError. A parser must run first, because YN_TCFP_RedInvoice reads every InvoiceItemField key
 * that both parsers add for each item. FormatNumber is separate: it turns a 10- or 12-character
 * code into a short name, using fixed prefixes first and a SQLite lookup after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Alritec.Fwkp.BusinessObject;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Framework.Dao;
using App.InvoiceServices;

namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : IInvoiceService
    {
        /// <summary>
        /// 解释报文
        /// </summary>
        /// <param name="retailXML"></param>
        /// <returns></returns>
        private InvoiceInfo ParseRedInvoiceXml2(XmlDocument retailXML)
        {
            // The tolerant parser: header elements are required, but ZeroTaxRateCode,
            // BuyerOtherInfo and the per-item SE, flfvmc, fphxz, flfvdm and spyhzcbs elements may
            // be absent and get defaults.
            InvoiceInfo fpxx = new InvoiceInfo(InvoiceType2.ZYFP, "", "");
            try
            {
                XmlNode invoiceNode = retailXML.SelectSingleNode("invoice");
                if (invoiceNode == null)
                {
                    // A reply without an invoice root element is reported with the same 9999 code
                    // as any parse exception.
                    lastError = "9999";
                    return null;
                }
                // Each required element is read through SelectSingleNode(...).InnerXml, so a
                // missing element throws NullReferenceException, which the catch turns into a null
                // result with lastError 9999.
                fpxx.redNum = invoiceNode.SelectSingleNode("redNum").InnerXml;
                string sInvoiceType = invoiceNode.SelectSingleNode("invoiceType").InnerXml;
                fpxx.blueFpdm = invoiceNode.SelectSingleNode("blueFpdm").InnerXml;
                fpxx.blueFphm = invoiceNode.SelectSingleNode("blueFphm").InnerXml;
                fpxx.isRed = true;
                string Taxpayer = invoiceNode.SelectSingleNode("Taxpayer").InnerXml;
                if (Taxpayer == "true")
                {
                    fpxx.sLv = "";
                }
                fpxx.kprq = invoiceNode.SelectSingleNode("kprq").InnerXml;
                fpxx.gfmc = invoiceNode.SelectSingleNode("gfmc").InnerXml;
                fpxx.gfsh = invoiceNode.SelectSingleNode("gfsh").InnerXml;
                fpxx.xfmc = invoiceNode.SelectSingleNode("xfmc").InnerXml;
                fpxx.xfsh = invoiceNode.SelectSingleNode("xfsh").InnerXml;
                fpxx.je = invoiceNode.SelectSingleNode("je").InnerXml;
                fpxx.sLv = invoiceNode.SelectSingleNode("sLv").InnerXml;
                if (Taxpayer == "true")
                {
                    fpxx.sLv = "";
                }
                fpxx.se = invoiceNode.SelectSingleNode("se").InnerXml;
                // The type is YNDLBSFP when ZeroTaxRateCode is absent or "true", Taxpayer is not
                // "true", and sLv parses to 0.05. For example, Taxpayer "false", no
                // ZeroTaxRateCode and sLv "0.05" select it. A non-numeric sLv makes double.Parse
                // throw, and the catch returns null.
                if (invoiceNode.SelectSingleNode("ZeroTaxRateCode") == null && Taxpayer != "true" && fpxx.sLv != "" && double.Parse(fpxx.sLv) == 0.05 ||
                invoiceNode.SelectSingleNode("ZeroTaxRateCode") != null && invoiceNode.SelectSingleNode("ZeroTaxRateCode").InnerXml == "true" && Taxpayer != "true" && fpxx.sLv != "" && double.Parse(fpxx.sLv) == 0.05)
                {
                    fpxx.zyfpLx = ZYFP_LX.YNDLBSFP;
                }
                // ZZSTS needs ZeroTaxRateCode present and exactly "true" with a rate of 0.015.
                // With sLv "0.015" and no ZeroTaxRateCode, no branch matches and zyfpLx keeps its
                // constructor value.
                if (invoiceNode.SelectSingleNode("ZeroTaxRateCode") != null && invoiceNode.SelectSingleNode("ZeroTaxRateCode").InnerXml == "true" && Taxpayer != "true" && fpxx.sLv != "" && double.Parse(fpxx.sLv) == 0.015)
                {
                    fpxx.zyfpLx = ZYFP_LX.ZZSTS;
                }
                // ZeroTaxRateCode "false" selects JZLSZYFP whatever the rate is. It cannot clash
                // with the YNDLBSFP branch, which needs the code absent or "true".
                if (invoiceNode.SelectSingleNode("ZeroTaxRateCode") != null && invoiceNode.SelectSingleNode("ZeroTaxRateCode").InnerXml == "false")
                {
                    fpxx.zyfpLx = ZYFP_LX.JZLSZYFP;
                }
                // BuyerOtherInfo is optional here, so a missing element becomes an empty bmbbbh
                // instead of an error.
                XmlNode BuyerOtherInfoNode = invoiceNode.SelectSingleNode("BuyerOtherInfo");
                if (BuyerOtherInfoNode == null)
                {
                    fpxx.bmbbbh = "";
                }
                else
                {
                    fpxx.bmbbbh = BuyerOtherInfoNode.InnerXml;
                }

                List<Dictionary<InvoiceItemField, string>> Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                // The "//" step matches invoiceItem elements at any depth under a
                // listOfInvoiceItem child of invoice. If there are no items, Mxxx is an empty list
                // rather than null.
                XmlNodeList InvoiceItem = invoiceNode.SelectNodes("listOfInvoiceItem//invoiceItem");
                foreach (XmlNode item in InvoiceItem)
                {
                    // Every item dictionary must end up with all fourteen InvoiceItemField keys,
                    // because the filler indexes each one and a missing key would throw
                    // KeyNotFoundException there.
                    Dictionary<InvoiceItemField, string> mx = new Dictionary<InvoiceItemField, string>();
                    mx.Add(InvoiceItemField.SPMC, item.SelectSingleNode("spmc").InnerXml);
                    mx.Add(InvoiceItemField.DW, item.SelectSingleNode("dw").InnerXml);
                    mx.Add(InvoiceItemField.SLV, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(31916)).InnerXml);
                    mx.Add(InvoiceItemField.DJ, item.SelectSingleNode("dj").InnerXml);
                    mx.Add(InvoiceItemField.SPSL, item.SelectSingleNode("spsl").InnerXml);
                    mx.Add(InvoiceItemField.SL, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(31990)).InnerXml);
                    mx.Add(InvoiceItemField.JE, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(32010)).InnerXml);
                    mx.Add(InvoiceItemField.SE, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(32028)).InnerXml);
                    mx.Add(InvoiceItemField.HSJBZ, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(32046)).InnerXml);
                    // The item's SE element feeds FLBM, not the tax amount. It is optional and
                    // defaults to an empty string.
                    XmlNode node = item.SelectSingleNode("SE");
                    if (node == null)
                    {
                        mx.Add(InvoiceItemField.FLBM, "");
                    }
                    else
                    {
                        string flbm = item.SelectSingleNode("SE").InnerXml;
                        // A non-empty FLBM shorter than 19 characters aborts the whole parse. The
                        // catch then returns null, so one bad item rejects the invoice.
                        if (flbm.Length < 19 && flbm != "") throw new Exception("通过主页面重新读取发票的第二段算法进行发票校验的算法中，当税额为null时，fpxx.se的长度小于19:");
                        mx.Add(InvoiceItemField.FLBM, flbm);
                    }
                    node = item.SelectSingleNode("flfvmc");
                    if (node == null)
                    {
                        mx.Add(InvoiceItemField.SPBH, "");
                    }
                    else
                    {
                        mx.Add(InvoiceItemField.SPBH, item.SelectSingleNode("flfvmc").InnerXml);
                    }

                    node = item.SelectSingleNode("fphxz");
                    if (node == null)
                    {
                        // An absent fphxz defaults XSYH to "0".
                        mx.Add(InvoiceItemField.XSYH, "0");
                    }
                    else
                    {
                        string fphxz = item.SelectSingleNode("fphxz").InnerXml;
                        // Only "", "0" and "true" are accepted. "" is stored as "0", and any other
                        // value, such as "1", throws and rejects the invoice.
                        if (fphxz != "" && fphxz != "0" && fphxz != "true")
                        {
                            throw new Exception("通过主页面重新读取发票的第二段算法进行发票校验的算法中，折扣行标志不为0,1,null");
                        }
                        mx.Add(InvoiceItemField.XSYH, fphxz == "" ? "0" : fphxz);
                    }
                    node = item.SelectSingleNode("flfvdm");
                    if (node == null)
                    {
                        mx.Add(InvoiceItemField.YHSM, "");
                    }
                    else
                    {
                        mx.Add(InvoiceItemField.YHSM, item.SelectSingleNode("flfvdm").InnerXml);
                    }
                    node = item.SelectSingleNode("spyhzcbs");
                    if (node == null)
                    {
                        mx.Add(InvoiceItemField.LSLVBS, "");
                    }
                    else
                    {
                        mx.Add(InvoiceItemField.LSLVBS, item.SelectSingleNode("spyhzcbs").InnerXml);
                    }
                    Mxxx.Add(mx);
                }

                // Mxxx is assigned only after every item has parsed, so a failure never leaves a
                // partial item list on fpxx.
                fpxx.Mxxx = Mxxx;
            }
            catch (Exception e)
            {
                logger.Error("解释成品油发票报文出错!" + e.ToString());
                lastError = "9999";
                return null;
            }
            return fpxx;
        }



        /// <summary>
        /// 解释非成品油报文
        /// </summary>
        /// <param name="retailXML"></param>
        /// <returns></returns>
        private InvoiceInfo ParseRedInvoiceFlat(XmlDocument retailXML)
        {
            // The strict parser: every header and item element, including BuyerOtherInfo and the
            // optional-looking item elements, is read directly, so any missing one throws and the
            // method returns null. It does not set zyfpLx, kprq or xfmc.
            InvoiceInfo fpxx;
            try
            {
                fpxx = new InvoiceInfo(InvoiceType2.ZYFP, "", "");
                XmlNode invoiceNode = retailXML.SelectSingleNode("invoice");
                if (invoiceNode == null)
                {
                    lastError = "9999";
                    return null;
                }
                fpxx.redNum = invoiceNode.SelectSingleNode("redNum").InnerXml;
                fpxx.blueFpdm = invoiceNode.SelectSingleNode("blueFpdm").InnerXml;
                fpxx.blueFphm = invoiceNode.SelectSingleNode("blueFphm").InnerXml;
                fpxx.isRed = true;
                fpxx.bmbbbh = invoiceNode.SelectSingleNode("BuyerOtherInfo").InnerXml;
                fpxx.gfmc = invoiceNode.SelectSingleNode("gfmc").InnerXml;
                fpxx.gfsh = invoiceNode.SelectSingleNode("gfsh").InnerXml;
                fpxx.xfsh = invoiceNode.SelectSingleNode("xfsh").InnerXml;
                fpxx.je = invoiceNode.SelectSingleNode("je").InnerXml;
                fpxx.sLv = invoiceNode.SelectSingleNode("sLv").InnerXml;
                fpxx.se = invoiceNode.SelectSingleNode("se").InnerXml;

                List<Dictionary<InvoiceItemField, string>> Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                XmlNodeList InvoiceItem = invoiceNode.SelectNodes("listOfInvoiceItem//invoiceItem");
                foreach (XmlNode item in InvoiceItem)
                {
                    Dictionary<InvoiceItemField, string> mx = new Dictionary<InvoiceItemField, string>();
                    mx.Add(InvoiceItemField.SPMC, item.SelectSingleNode("spmc").InnerXml);
                    mx.Add(InvoiceItemField.SPSL, item.SelectSingleNode("spsl").InnerXml);
                    mx.Add(InvoiceItemField.DW, item.SelectSingleNode("dw").InnerXml);
                    mx.Add(InvoiceItemField.FLBM, item.SelectSingleNode("SE").InnerXml);
                    mx.Add(InvoiceItemField.SPBH, item.SelectSingleNode("flfvmc").InnerXml);
                    mx.Add(InvoiceItemField.XSYH, item.SelectSingleNode("fphxz").InnerXml);
                    mx.Add(InvoiceItemField.YHSM, item.SelectSingleNode("flfvdm").InnerXml);
                    mx.Add(InvoiceItemField.LSLVBS, item.SelectSingleNode("spyhzcbs").InnerXml);

                    // The item tax rate and the SL value are each blanked when their uppercased
                    // text equals the same table string, so that marker reaches Spxx as an empty
                    // string.
                    string slv = item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(31916)).InnerXml;
                    if (slv == null || slv.ToUpper() == ResourceStrings.StringTable.KKhhxK0eFw(32324))
                    {
                        slv = "";
                    }
                    mx.Add(InvoiceItemField.SLV, slv);
                    mx.Add(InvoiceItemField.DJ, item.SelectSingleNode("dj").InnerXml);
                    string sl = item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(31990)).InnerXml;
                    if (sl == null || sl.ToUpper() == ResourceStrings.StringTable.KKhhxK0eFw(32324))
                    {
                        sl = "";
                    }
                    mx.Add(InvoiceItemField.SL, sl);
                    mx.Add(InvoiceItemField.JE, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(32010)).InnerXml);
                    mx.Add(InvoiceItemField.SE, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(32028)).InnerXml);
                    mx.Add(InvoiceItemField.HSJBZ, item.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(32046)).InnerXml);

                    Mxxx.Add(mx);
                }

                fpxx.Mxxx = Mxxx;
                // Taxpayer is read after the items, so a missing Taxpayer element still fails the
                // parse even though all items were read. A "true" value clears the header rate set
                // earlier.
                string Taxpayer = invoiceNode.SelectSingleNode("Taxpayer").InnerXml;
                if (Taxpayer == "true")
                {
                    fpxx.sLv = "";
                }
            }
            catch (Exception e)
            {
                logger.Error("解释非成品油发票报文出错!\r\n " + e.ToString());
                lastError = "9999";
                return null;
            }
            return fpxx;
        }

        /// <summary>
        /// 填充发票模型
        /// </summary>
        /// <param name="fpxx"></param>
        /// <param name="inv"></param>
        /// <returns></returns>
        public bool YN_TCFP_RedInvoice(InvoiceInfo fpxx, Alritec.Fwkp.BusinessObject.Invoice inv)
        {
            // Applies a parsed red-letter request to an invoice. It returns false with lastError
            // 2001 on a seller tax number mismatch, with the invoice's own code when an item is
            // refused, and with 9999 on any exception.
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string oldTaxCode = taxCard.OldTaxCode;
                logger.Error("kpfTAXCODE:" + oldTaxCode + "  invxfsh" + inv.Xfsh);
                // The seller tax number must equal either the invoice's Xfsh or the tax card's
                // OldTaxCode. The check runs before any field of inv is changed, so a mismatch
                // leaves the invoice untouched.
                if (!fpxx.xfsh.Equals(inv.Xfsh) && !fpxx.xfsh.Equals(oldTaxCode))
                {
                    lastError = "2001";
                    return false;
                }
                //填充蓝票信息
                inv.RedNum = fpxx.redNum;
                inv.BlueFpdm = fpxx.blueFpdm;
                inv.BlueFphm = fpxx.blueFphm;
                // These link the new invoice to the original invoice code and number and to the
                // notice number that the notes text below is built from.
                inv.Bmbbbh = fpxx.bmbbbh;

                string str = "";
                // The prefix label is used only for ZYFP invoices. Other types pass an empty label
                // to GetRedZyInvNotes.
                if (inv.Fplx == InvoiceType2.ZYFP)
                    str = "开具红字增值税专用发票通知单编号：";
                //填充表头备注信息
                inv.Bz = NotesUtil.GetRedZyInvNotes(inv.RedNum, str) + inv.Bz;
                inv.Gfmc = fpxx.gfmc;
                inv.Gfsh = fpxx.gfsh;
                // All existing items are removed first, so the invoice ends up holding only the
                // items from the request.
                inv.DelSpxxAll();
                bool bomporarybool = inv.Hsjbz;
                // The special type is applied before any item is added, so every AddSpxx call sees
                // the invoice already switched to that type, whether or not the request has items.
                if (fpxx.zyfpLx == ZYFP_LX.YNDLBSFP || fpxx.zyfpLx == ZYFP_LX.ZZSTS || fpxx.zyfpLx == ZYFP_LX.JZLSZYFP)//无论明细有没有
                {
                    bool flag = inv.SetZyfpLx(fpxx.zyfpLx);
                }
                else
                {
                    inv.Hsjbz = bomporarybool;
                }
                foreach (Dictionary<InvoiceItemField, string> mx in fpxx.Mxxx)
                {
                    // An item counts as tax-inclusive when its HSJBZ text equals the table string
                    // or the literal "true". Any other value, including empty, builds a
                    // tax-exclusive Spxx.
                    bool bmx = mx[InvoiceItemField.HSJBZ] == ResourceStrings.StringTable.KKhhxK0eFw(9884) || mx[InvoiceItemField.HSJBZ] == "true";
                    Spxx m = new Spxx(mx[InvoiceItemField.SPMC], "", mx[InvoiceItemField.DJ], mx[InvoiceItemField.SPSL], mx[InvoiceItemField.DW], mx[InvoiceItemField.SLV], bmx, fpxx.zyfpLx);
                    m.SL = mx[InvoiceItemField.SL];
                    m.Je = mx[InvoiceItemField.JE];
                    m.Se = mx[InvoiceItemField.SE];
                    m.Flbm = mx[InvoiceItemField.FLBM];
                    m.Spbh = mx[InvoiceItemField.SPBH];
                    m.Yhsm = mx[InvoiceItemField.YHSM];
                    m.Lslvbs = mx[InvoiceItemField.LSLVBS];
                    m.Xsyh = mx[InvoiceItemField.XSYH];

                    // A negative AddSpxx result stops the loop and copies the invoice's error code
                    // and parameters. Items added before the refused one stay on inv, and the
                    // totals are not set.
                    if (inv.AddSpxx(m) < 0)
                    {
                        lastError = inv.GetCode();
                        lastErrorParams = inv.Params;
                        return false;
                    }
                }
                // Header totals are copied from the request only after every item has been
                // accepted. They are not recomputed from the items.
                inv.Hjje = fpxx.je;
                inv.Hjse = fpxx.se;
                return true;
            }
            catch (Exception e)
            {
                logger.Error("成品油填充发票模型失败!" + e.ToString());
                lastError = "9999";
                return false;
            }
        }

        /// <summary>
        /// Returns the table default for a null code or one shorter than 4 characters. It also
        /// returns that default when the lookup finds nothing or throws, because result is only
        /// replaced on success.
        /// </summary>
        public string FormatNumber(string number)
        {
            string result = ResourceStrings.StringTable.KKhhxK0eFw(32484);
            try
            {
                if (number == null || number.Length < 4)
                {
                    return result;
                }
                string prefix = "";
                // The prefix comes from characters 0–3 of a 10-character code, or 1–4 of a
                // 12-character code. For example, "A1234567890B" gives "1234". Other lengths leave
                // the prefix empty.
                if (number.Length == 10)
                {
                    prefix = number.Substring(0, 4);
                }
                else if (number.Length == 12)
                {
                    prefix = number.Substring(1, 4);
                }
                // Five prefixes have fixed names and return before any database access.
                if (prefix == ResourceStrings.StringTable.KKhhxK0eFw(32492))
                {
                    return ResourceStrings.StringTable.KKhhxK0eFw(32504);
                }
                if (prefix == ResourceStrings.StringTable.KKhhxK0eFw(32512))
                {
                    return ResourceStrings.StringTable.KKhhxK0eFw(32524);
                }
                if (prefix == ResourceStrings.StringTable.KKhhxK0eFw(32532))
                {
                    return ResourceStrings.StringTable.KKhhxK0eFw(32544);
                }
                if (prefix == ResourceStrings.StringTable.KKhhxK0eFw(32552))
                {
                    return ResourceStrings.StringTable.KKhhxK0eFw(32564);
                }
                if (prefix == ResourceStrings.StringTable.KKhhxK0eFw(32572))
                {
                    return ResourceStrings.StringTable.KKhhxK0eFw(32584);
                }
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                if (number.Length == 10)
                {
                    // The lookup parameter uses two characters at the same offset as the prefix:
                    // 0–1 for 10 characters, 1–2 for 12. These are formatted together with a
                    // second table string.
                    parameters.Add(ResourceStrings.StringTable.KKhhxK0eFw(3844), string.Format(ResourceStrings.StringTable.KKhhxK0eFw(32592), number.Substring(0, 2), ResourceStrings.StringTable.KKhhxK0eFw(32608)));
                }
                else if (number.Length == 12)
                {
                    parameters.Add(ResourceStrings.StringTable.KKhhxK0eFw(3844), string.Format(ResourceStrings.StringTable.KKhhxK0eFw(32592), number.Substring(1, 2), ResourceStrings.StringTable.KKhhxK0eFw(32608)));
                }
                else
                {
                    // Any length other than 10 or 12 that gets this far returns the default
                    // without querying.
                    return result;
                }
                IBaseDAO dao = BaseDAOFactory.GetBaseDAOSQLite();
                // Queries the local SQLite database for a single string. A null value leaves the
                // default result in place.
                string value = dao.queryValueSQL<string>(ResourceStrings.StringTable.KKhhxK0eFw(32616), parameters);
                if (value != null)
                {
                    result = value.Trim();
                    // When the trimmed name contains either marker string, it is cut to its first
                    // three characters. Otherwise it is cut to its first two.
                    if (result.Contains(ResourceStrings.StringTable.KKhhxK0eFw(32672)) || result.Contains(ResourceStrings.StringTable.KKhhxK0eFw(32682)))
                    {
                        result = result.Substring(0, 3);
                    }
                    else
                    {
                        result = result.Substring(0, 2);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(ResourceStrings.StringTable.KKhhxK0eFw(32692) + e.ToString());
                // After an exception, lastError is set, and whatever result held at that point is
                // still returned.
                lastError = ResourceStrings.StringTable.KKhhxK0eFw(5870);
            }
            return result;
        }
    }
}
