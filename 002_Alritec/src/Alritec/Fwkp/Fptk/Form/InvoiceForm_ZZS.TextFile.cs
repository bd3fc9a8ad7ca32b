/*
 * Loads invoice lines from a text file and inserts negative per-rate subtotal rows.
 * LoadInvoiceItemsFromFile parses title, header and item lines through ParseInvoiceHeader and
 * ParseInvoiceItemLine. It then hands the items to MergeInvoiceItemsByRate, which uses
 * CopyInvoiceItem and FormatRateLine to build the subtotal rows.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core.Registry;
using log4net;
using DigitalEnvelopeInterop;
using StringTable = ResourceStrings.StringTable;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : Alritec.Fwkp.Fptk.Common.Forms.InvoiceForm
    {
        /// <summary>
        /// Reads every line with the encoding from ToolUtil.GetEncoding, then deletes the file, so
        /// the input is consumed even when parsing fails afterwards. The first meaningful line must
        /// be the title, the second must parse as the header into summaryRowData, and every later
        /// line must parse as an item into slInvBody. The first line that breaks this order returns
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool LoadInvoiceItemsFromFile(string fileName, ref Dictionary<string, string> summaryRowData, ref List<Dictionary<string, string>> slInvBody)
        {
            bool result = false;
            double[] TaxRateValue = new double[] {0.17, 0.13, 0.06, 0.04, 0.05};
            List<string> slInvFileText = new List<string>();
            FileStream fs = System.IO.File.Open(fileName, FileMode.Open);
            StreamReader sr = new StreamReader(fs, ToolUtil.GetEncoding());
            String ChkLineToInDread = "";
            while ((ChkLineToInDread = sr.ReadLine()) != null)
            {
                slInvFileText.Add(ChkLineToInDread);
            }
            fs.Close();

            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // Fewer than three raw lines cannot hold a title, a header and one item, so the method
            // returns false without parsing.
            if (slInvFileText.Count < 3)
            {
                return false;
            }

            String oneLine = "";
            bool bNTMsgTitleLinepowered = false;
            bool bNTMsgheadinformationLinepowered = false;

            for (int i = 0; i < slInvFileText.Count; i++)
            {
                // Lines are trimmed, and blank lines or lines beginning with a two-character
                // marker are skipped. A non-empty line shorter than two characters, or a title
                // candidate shorter than eight, makes Substring throw, and nothing in this method
                // catches it.
                oneLine = slInvFileText[i].ToString().Trim();
                if (oneLine == string.Empty || oneLine.Substring(0, 2) == StringTable.KKhhxK0eFw(8638))
                {
                    continue;
                }
                if (!bNTMsgTitleLinepowered)
                {
                    if (oneLine.Substring(0, 8) == StringTable.KKhhxK0eFw(8646))
                    {
                        bNTMsgTitleLinepowered = true;
                        continue;
                    }
                    else
                    {
                        return result;
                    }
                }
                if (!bNTMsgheadinformationLinepowered)
                {
                    if (ParseInvoiceHeader(oneLine, ref summaryRowData))
                    {
                        bNTMsgheadinformationLinepowered = true;
                        continue;
                    }
                    else
                    {
                        return result;
                    }
                }

                if (!ParseInvoiceLine(oneLine, ref slInvBody))
                {
                    return result;
                }
                else
                {
                    continue;
                }
            }
            // Subtotal rows are inserted only when the header holds more than five fields and the
            // parsed item count equals the integer in its count field. int.Parse throws if that
            // field is not numeric.
            if (summaryRowData.Count > 5 && slInvBody.Count == int.Parse(summaryRowData[StringTable.KKhhxK0eFw(8666)]))
            {
                if (MergeInvoiceItemsByRate(slInvBody))
                    result = true;
                else
                    result = true;
            }
            else
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Collapses each run of consecutive items that share the same rate field into one inserted
        /// row placed right after the run. The row holds the run's item count and the negated sums
        /// of two amount fields. The scan uses deep copies, so inserting into slInvBody does not
        /// shift the items being read. slnum adds the rows already inserted to each insert index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool MergeInvoiceItemsByRate(List<Dictionary<string, string>> slInvBody)
        {
            bool ret_val = true;
            string temp_sl = "";
            string temp_je = "";
            string getslStr = "", temp_slStr = "", strFplx = "";
            decimal je = 0, se = 0, temp_je1, temp_se1;
            int tempCount = 0, slnum = 0;
            // spNode and tempspNode are separate buffers because CopyInvoiceItem clears its
            // target. The first item of a run must stay intact while later items are copied, since
            // two of its fields are copied into the new row.
            Dictionary<string, string> spNode = new Dictionary<string, string>();
            Dictionary<string, string> tempspNode = new Dictionary<string, string>();
            
            List<Dictionary<string, string>> pyramidInvBody = new List<Dictionary<string, string>>();
            for (int i = 0; i < slInvBody.Count; i++)
            {
                pyramidInvBody.Add(DigitalEnvelopeApi.DeepCopy<Dictionary<string, string>>(slInvBody[i]));
            }

            try
            {
                for (int i = 0; i < pyramidInvBody.Count; i++)
                {
                    if (CopyInvoiceItem(pyramidInvBody[i], ref spNode))
                    {
                        temp_slStr = spNode[StringTable.KKhhxK0eFw(8678)];
                        temp_sl = spNode[StringTable.KKhhxK0eFw(8688)];
                        temp_je = spNode[StringTable.KKhhxK0eFw(8700)];

                        // An item with an empty rate or an empty amount field is skipped and gets
                        // no subtotal row. Later items in a run are parsed without this check, so
                        // an empty amount there throws and the method returns false.
                        if (temp_slStr.Length == 0 || temp_sl.Length == 0 || temp_je.Length == 0)
                        {
                            continue;
                        }
                        je = decimal.Parse(temp_sl);
                        se = decimal.Parse(temp_je);

                        int j;
                        // The run ends at the first copy whose rate differs. An item
                        // CopyInvoiceItem cannot copy is passed over without ending the run, so it
                        // counts toward tempCount but adds nothing to the sums.
                        for (j = i + 1; j < pyramidInvBody.Count; j++)
                        {
                            if (CopyInvoiceItem(pyramidInvBody[j], ref tempspNode))
                            {
                                getslStr = tempspNode[StringTable.KKhhxK0eFw(8678)];
                                if (getslStr == temp_slStr)
                                {
                                    temp_je1 = decimal.Parse(tempspNode[StringTable.KKhhxK0eFw(8688)]);
                                    temp_se1 = decimal.Parse(tempspNode[StringTable.KKhhxK0eFw(8700)]);
                                    je = je + temp_je1;
                                    se = se + temp_se1;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // Worked example with rates A, A, B. With i=0 the run stops at j=2, so a
                        // row is inserted at 2+0=2, giving A, A, S_A, B. i is set to 1, the loop
                        // advances it to 2, and that run stops at j=3. The row is inserted at
                        // 3+1=4, giving A, A, S_A, B, S_B.
                        tempCount = j - i;
                        // The rate is scaled to a percentage string; for example, a rate of 0.13
                        // gives 13.00 as a decimal and "13.00" as text.
                        strFplx = FormatRateLine("", (decimal.Parse(temp_slStr) * 100).ToString(), tempCount);

                        Dictionary<string, string> minrec = new Dictionary<string, string>();
                        minrec.Add(StringTable.KKhhxK0eFw(8712), tempCount.ToString());
                        minrec.Add(StringTable.KKhhxK0eFw(8724), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8736), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8744), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8758), (je * (-1)).ToString());
                        minrec.Add(StringTable.KKhhxK0eFw(5470), spNode[StringTable.KKhhxK0eFw(5470)]);
                        minrec.Add(StringTable.KKhhxK0eFw(8772), spNode[StringTable.KKhhxK0eFw(8772)]);
                        minrec.Add(StringTable.KKhhxK0eFw(8688), "");
                        minrec.Add(StringTable.KKhhxK0eFw(5478), (se * (-1)).ToString());
                        minrec.Add(StringTable.KKhhxK0eFw(8700), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8678), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8784), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8792), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8804), StringTable.KKhhxK0eFw(6246));

                        // On an exception midway, rows inserted so far remain in slInvBody,
                        // because only the copies are discarded.
                        slInvBody.Insert(j + slnum, minrec);
                        i = j - 1;
                        slnum++;
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(8818));
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            return ret_val;
        }
        /// <summary>
        /// Makes up to two attempts, each starting from the same StringTable template. An empty
        /// result shows a message box and is retried, and "" is returned if both attempts are
        /// empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatRateLine(string fplxDm, string sl100, int listNum)
        {
            string fplxdm = StringTable.KKhhxK0eFw(8840);
            string FplxTmp = "";

            for (int i = 0; i <= 2 - 1; i++)
            {
                FplxTmp = ReplaceRateTemplate(fplxdm, fplxDm, sl100, listNum);
                if (FplxTmp.Length == 0)
                {
                    MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(8862));
                    fplxdm = StringTable.KKhhxK0eFw(8840);
                    continue;
                }
                else
                {
                    break;
                }
            }

            return FplxTmp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ReplaceRateTemplate(string template, string fplxDm, string sl100, int listNum)
        {
            template = template.Replace(StringTable.KKhhxK0eFw(8884), fplxDm);
            template = template.Replace(StringTable.KKhhxK0eFw(8892), sl100);
            if (listNum == 1)
            {
                template = template.Replace(StringTable.KKhhxK0eFw(8900), "");
            }
            else
            {
                template = template.Replace(StringTable.KKhhxK0eFw(8900), StringTable.KKhhxK0eFw(8908) + listNum.ToString());
            }
            return template;
        }

        /// <summary>
        /// Copies the fourteen known fields from slInvItem into TmpinvItem under the same keys.
        /// TmpinvItem is cleared first so reused buffers never hit duplicate-key errors. All reads
        /// happen before any Add, so a missing key throws KeyNotFoundException before anything is
        /// written. The method then logs the error and returns false with TmpinvItem left empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CopyInvoiceItem(Dictionary<string, string> slInvItem, ref Dictionary<string, string> TmpinvItem)
        {
            
            bool ret_val = true;
            
            TmpinvItem.Clear();
            string strSPbm = "";
            string strSPsmc = "";
            string strSpxh = "";
            string strSpUnit = "";
            string strSPdj = "";
            string strSPsl = "";
            string strSPsljshj = StringTable.KKhhxK0eFw(8916);
            string strSPhsje = "";
            string strSPse = "";
            string strSPsl37 = "";
            string strsjshlb = "";
            string strxsyh = "";
            string strlglqrxh = StringTable.KKhhxK0eFw(2720);
            try
            {
                strSPbm = slInvItem[StringTable.KKhhxK0eFw(8712)];
                strSPsmc = slInvItem[StringTable.KKhhxK0eFw(8724)];
                strSpxh = slInvItem[StringTable.KKhhxK0eFw(8736)];
                strSpUnit = slInvItem[StringTable.KKhhxK0eFw(8744)];
                strSPdj = slInvItem[StringTable.KKhhxK0eFw(8758)];
                strSPsl = slInvItem[StringTable.KKhhxK0eFw(5470)];
                strSPsljshj = slInvItem[StringTable.KKhhxK0eFw(8772)];
                // An empty value in this field is replaced with the same default the local was
                // initialised with, so the copy never carries "" for it.
                if (strSPsljshj.Length == 0)
                {
                    strSPsljshj = StringTable.KKhhxK0eFw(8916);
                }
                strSPhsje = slInvItem[StringTable.KKhhxK0eFw(8688)];
                strSPse = slInvItem[StringTable.KKhhxK0eFw(5478)];
                strSPsl37 = slInvItem[StringTable.KKhhxK0eFw(8700)];
                strsjshlb = slInvItem[StringTable.KKhhxK0eFw(8678)];
                strxsyh = slInvItem[StringTable.KKhhxK0eFw(8784)];
                strlglqrxh = slInvItem[StringTable.KKhhxK0eFw(8792)];
                string strzsflbm = slInvItem[StringTable.KKhhxK0eFw(8804)];

                TmpinvItem.Add(StringTable.KKhhxK0eFw(8712), strSPbm);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8724), strSPsmc);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8736), strSpxh);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8744), strSpUnit);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8758), strSPdj);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(5470), strSPsl);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8772), strSPsljshj);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8688), strSPhsje);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(5478), strSPse);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8700), strSPsl37);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8678), strsjshlb);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8784), strxsyh);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8792), strlglqrxh);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8804), strzsflbm);
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            return ret_val;
        }
    }
}
