/*
 * Imports an exported invoice text file into the form. ImportInvoiceFile reads and deletes the
 * file, requires a fixed tag line, hands the next line to ParseInvoiceText for the header and
 * every later line to ParseInvoiceLine for the items. ParseInvoiceLine splits a line on a
 * separator, checks quantities, amounts, rates and tax against each other and against the tax card
 * type, derives missing values and appends a fourteen-key dictionary. When the header's item count
 * matches, MergeInvoiceItems walks a snapshot of the rows, groups consecutive rows sharing a ratio
 * value and inserts a negative summary row after each group into the real list, using
 * CopyInvoiceItem to confirm each row is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alritec.Framework.Plugin.Core.Util;
using DigitalEnvelopeInterop;
using StringTable = ResourceStrings.StringTable;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : Alritec.Fwkp.Fptk.Common.Forms.InvoiceForm
    {
        /// <summary>
        /// Returns false when the file has fewer than three lines, lacks the opening tag, or has a
        /// header or item line that fails to parse; the header and item collections are filled
        /// through the ref parameters as parsing goes, so callers may see partial content after a
        /// false return.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ImportInvoiceFile(string sFileName, ref Dictionary<string, string> slInvHeader, ref List<Dictionary<string, string>> slInvBody)
        {
            bool blnReturn = false;

            List<string> list = new List<string>();
            // Opened with FileMode.Open, so a missing file throws here instead of producing a
            // false result; the text is decoded with the encoding returned by
            // ToolUtil.GetEncoding.
            FileStream fs = File.Open(sFileName, FileMode.Open);
            StreamReader sr = new StreamReader(fs, ToolUtil.GetEncoding());
            string strOneLine = "";
            // The whole file is buffered into list first so the file can be closed and deleted
            // before any parsing starts.
            while ((strOneLine = sr.ReadLine()) != null)
            {
                list.Add(strOneLine);
            }
            fs.Close();
            // The source file is removed as soon as it is read, before any validation, so a
            // rejected import cannot be retried from the same file.
            if (File.Exists(sFileName))
            {
                File.Delete(sFileName);
            }

            // Counts raw lines, blank and marker lines included; fewer than three leaves no room
            // for the tag line, the header line and at least one item.
            if (list.Count < 3)
            {
                return false;
            }

            string sLine = "";
            // These two flags track position in the file: the tag line comes first, then exactly
            // one header line, then any number of item lines.
            bool blnReadHeader = false;
            bool blnReadBody = false;

            // 读文件
            for (int nLine = 0; nLine < list.Count; nLine++)
            {
                // Lines are trimmed, so leading or trailing spaces never change which branch a
                // line takes.
                sLine = list[nLine].ToString().Trim();

                if (sLine == string.Empty)
                {
                    continue;
                }

                // Lines starting with the two-character marker from entry 8638 are ignored
                // wherever they appear, before or after the header.
                if (sLine.Substring(0, 2) == StringTable.GetString(8638))
                {
                    continue;
                }

                // 发票头信息，只有一条，在文件开头
                if (blnReadHeader == false)
                {
                    // The first content line must start with the eight-character tag from entry
                    // 8646; anything else rejects the file, and the rest of the tag line is not
                    // read.
                    if (sLine.Substring(0, 8) != StringTable.GetString(8646))
                    {
                        return blnReturn;
                    }
                    else
                    {
                        blnReadHeader = true;
                        continue;
                    }
                }

                // 发票头信息，只有一条，紧跟着发票头信息
                if (blnReadBody == false)
                {
                    // The content line right after the tag is the single header line;
                    // ParseInvoiceText fills slInvHeader and a false result ends the import.
                    if (ParseInvoiceText(sLine, ref slInvHeader))
                    {
                        blnReadBody = true;
                        continue;
                    }
                    else
                    {
                        return blnReturn;
                    }
                }

                // 发票体明细，可以多条

                if (ParseInvoiceLine(sLine, ref slInvBody))
                {
                    continue;
                }
                else
                {
                    // The first item line that ParseInvoiceLine rejects aborts the import; rows
                    // already appended stay in slInvBody.
                    return blnReturn;
                }
            }

            // The item count under key 8666 is only looked up when the header holds more than five
            // entries. Example: a header count of 3 with three parsed rows lets the merge run;
            // with two parsed rows the merge is skipped.
            if (slInvHeader.Count > 5)
            {
                //发票明细的行数正确性校验
                if (slInvBody.Count == int.Parse(slInvHeader[StringTable.GetString(8666)]))
                {
                    // MergeInvoiceItems inserts summary rows into slInvBody in place, so after
                    // this call the list is longer than the header count.
                    if (MergeInvoiceItems(slInvBody) == true)
                        blnReturn = true;
                }
            }
            blnReturn = true;
            return blnReturn;
        }

        /// <summary>
        /// Walks the rows in order, grouping each run of consecutive rows whose value under key
        /// 8678 is equal, and inserts one summary row after each run into slInvBody. It stops with
        /// false at the first row missing any of the fourteen keys, after showing message 8818, or
        /// on any parse error, which is logged; summary rows inserted before that point stay in
        /// place.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool MergeInvoiceItems(List<Dictionary<string,string>> slInvBody)
        {
            bool blnReturn = true;

            string sPrice = "";
            string sAmount = "";
            string sRate = "";
            string sGoodtaxrate = "";      //商品税率
            string sTaxamount = "";

            decimal dAmount = 0;
            decimal dTaxamount = 0;

            // iCountSameRate is the size of the current run, start row included; ilnsert counts
            // summary rows already inserted and is the offset between snapshot indices and
            // slInvBody indices.
            int iCountSameRate = 0;
            int ilnsert = 0;

            // Both dictionaries are reused for every row; CopyInvoiceItem clears them before
            // filling them again.
            Dictionary<string, string> currentSlInvItem = new Dictionary<string, string>();
            Dictionary<string, string> comparedSlInvItem = new Dictionary<string, string>();

            // Iteration runs over this separate list so that inserting into slInvBody does not
            // shift the indices i and j.
            List<Dictionary<string, string>> lNewInvoiceItems = new List<Dictionary<string,string>>();
            for (int i = 0; i < slInvBody.Count; i++)
            {
                lNewInvoiceItems.Add(DigitalEnvelopeApi.DeepCopy<Dictionary<string, string>>(slInvBody[i]));
            }

            try
            {
                for (int i = 0; i < lNewInvoiceItems.Count; i++)
                {
                    if (CopyInvoiceItem(lNewInvoiceItems[i], ref currentSlInvItem))
                    {
                        // The values under keys 8678, 8688 and 8700 are the ones ParseInvoiceLine
                        // stores as HW_Unit, sGoodsPrice and HW_Amount; a row where any of them is
                        // empty starts no run and gets no summary row.
                        sRate = currentSlInvItem[StringTable.GetString(8678)];
                        sPrice = currentSlInvItem[StringTable.GetString(8688)];
                        sAmount = currentSlInvItem[StringTable.GetString(8700)];

                        if (sRate.Length == 0 || sPrice.Length == 0 || sAmount.Length == 0)
                        {
                            continue;
                        }


                        // dAmount and dTaxamount start from the run's first row and then
                        // accumulate the 8688 and 8700 values of each following row in the run.
                        dAmount = decimal.Parse(sPrice);

                        dTaxamount = decimal.Parse(sAmount);

                        int j;
                        // The run extends while the next row's 8678 value equals sRate as text, so
                        // "0.1" and "0.10" count as different; the first differing row ends it,
                        // leaving j on that row, or on the list end when no row differs.
                        for (j = i + 1; j < lNewInvoiceItems.Count; j++)
                        {
                            if (CopyInvoiceItem(lNewInvoiceItems[j], ref comparedSlInvItem))
                            {
                                sGoodtaxrate = comparedSlInvItem[StringTable.GetString(8678)];

                                if (sGoodtaxrate == sRate)
                                {
                                    //只要有一个税率相同则，生成新的税率相同行，原行保持不变。
                                    decimal dAmount_Current = decimal.Parse(comparedSlInvItem[StringTable.GetString(8688)]);
                                    decimal dTaxamount_Current = decimal.Parse(comparedSlInvItem[StringTable.GetString(8700)]);

                                    dAmount += dAmount_Current;
                                    dTaxamount += dTaxamount_Current;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // Example: rows 2, 3 and 4 share a value and row 5 differs, so with i = 2
                        // the inner loop stops at j = 5 and the run size is 3.
                        iCountSameRate = j - i;

                        // The value is scaled by 100 before substitution, and decimal
                        // multiplication keeps the scale, so "0.05" becomes "5.00"; the run size
                        // decides how the count placeholder in the template is filled.
                        sTaxamount = ReplaceTemplateWithRetry("", (decimal.Parse(sRate) * 100).ToString(), iCountSameRate);

                        //// 创建一个待插入的新的行数据
                        Dictionary<string, string> lNewInvoiceItem = new Dictionary<string, string>();
                        // The summary row uses the same fourteen keys: the run size under 8712,
                        // the negated sum of 8688 values under 8758, the negated sum of 8700
                        // values under 5478, the 5470 and 8772 values from the run's first row,
                        // entry 6246 under 8804, and every other field empty.
                        lNewInvoiceItem.Add(StringTable.GetString(8712), iCountSameRate.ToString());
                        lNewInvoiceItem.Add(StringTable.GetString(8724), "");
                        lNewInvoiceItem.Add(StringTable.GetString(8736), "");
                        lNewInvoiceItem.Add(StringTable.GetString(8744), "");
                        // Example: a run with 8688 values -10 and -5 and 8700 values -1.30 and
                        // -0.65 gives 15 here and 1.95 under 5478.
                        lNewInvoiceItem.Add(StringTable.GetString(8758), (dAmount * -1).ToString());
                        lNewInvoiceItem.Add(StringTable.GetString(5470), currentSlInvItem[StringTable.GetString(5470)]);
                        lNewInvoiceItem.Add(StringTable.GetString(8772), currentSlInvItem[StringTable.GetString(8772)]);
                        lNewInvoiceItem.Add(StringTable.GetString(8688), "");
                        lNewInvoiceItem.Add(StringTable.GetString(5478), (dTaxamount * -1).ToString());
                        lNewInvoiceItem.Add(StringTable.GetString(8700), "");
                        lNewInvoiceItem.Add(StringTable.GetString(8678), "");
                        lNewInvoiceItem.Add(StringTable.GetString(8784), "");
                        lNewInvoiceItem.Add(StringTable.GetString(8792), "");
                        lNewInvoiceItem.Add(StringTable.GetString(8804), StringTable.GetString(6246));

                        //插入的位置
                        slInvBody.Insert(j + ilnsert, lNewInvoiceItem);
                        
                        // The summary row went in at j plus the earlier insert count, right after
                        // the run's last row in slInvBody; e.g. a first run of rows 0 to 1 inserts
                        // at 2, and a second run of rows 2 to 4 inserts at 5 + 1 = 6. Setting i to
                        // j - 1 makes the outer loop resume at the first row after the run.
                        i = j - 1;
                        ilnsert++;
                    }
                    else
                    {
                        // A row missing any of the fourteen keys stops the whole merge with a
                        // message; summary rows inserted before it remain in slInvBody.
                        MessageManager.ShowMsgBox(StringTable.GetString(8818));
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any parse failure, such as a non-numeric value in a later row of a run, is
                // logged and ends the merge with false.
                logger.Error(ex);
                return false;
            }
            return blnReturn;
        }

        /// <summary>
        /// Builds text from the template at entry 8840 with the prefix, value and count
        /// substituted; when the result is empty it shows message 8862 and tries once more with the
        /// template reloaded, returning the second result even if that is also empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ReplaceTemplateWithRetry(string sPrefix, string sValue, int iCount)
        {
            string strRightReturn = StringTable.GetString(8840);
            string tmpResult = "";
            // The loop runs at most twice, for i = 0 and i = 1, and a non-empty result breaks out
            // at once.
            for (int i = 0; i <= 1; i++)
            {
                tmpResult = ApplyTemplateReplacements(strRightReturn, sPrefix, sValue, iCount);
                if (tmpResult.Length == 0)
                {
                    MessageManager.ShowMsgBox(StringTable.GetString(8862));
                    strRightReturn = StringTable.GetString(8840);
                }
                else
                {
                    break;
                }
            }

            return tmpResult;
        }

        /// <summary>
        /// Substitutes placeholders in order: entry 8884 becomes the prefix, entry 8892 the value,
        /// and entry 8900 either disappears when the count is 1 or becomes entry 8908 followed by
        /// the count. Example: with iCount 3 the 8900 placeholder is replaced by the 8908 text plus
        /// "3". Replace swaps every occurrence, and a placeholder absent from the text leaves it
        /// unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ApplyTemplateReplacements(string res, string prefix, string num, int iCount)
        {
            res = res.Replace(StringTable.GetString(8884), prefix);
            res = res.Replace(StringTable.GetString(8892), num);
            if (iCount == 1)
            {
                res = res.Replace(StringTable.GetString(8900), "");
            }
            else
            {
                res = res.Replace(StringTable.GetString(8900), StringTable.GetString(8908) + iCount.ToString());
            }
            return res;
        }

        /// <summary>
        /// Rebuilds a row into comparedSlInvItem with exactly fourteen keys, each value taken from
        /// the same key in slInvItem; MergeInvoiceItems relies on it to confirm a row is complete,
        /// and it logs and returns false when any key is missing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CopyInvoiceItem(Dictionary<string, string> slInvItem, ref Dictionary<string, string> comparedSlInvItem)
        {
            bool blnReturn = true;

            // Cleared first so that a reused dictionary never hits a duplicate key on Add.
            comparedSlInvItem.Clear();

            string Count = "";
            string Unit = "";
            string Specification = "";
            string Name = "";
            string Price = "";
            string Amount = "";
            string GoodTaxTate = StringTable.GetString(8916);
            string GoodsAmount = "";
            string sGoodsPrice = "";
            string sTaxTate = "";
            string TaxAmount = "";
            string HW_Amount = "";
            string HW_Unit = StringTable.GetString(2720);


            try
            {
                // All fourteen lookups happen before any Add, so when a key is missing the lookup
                // throws and the target is left empty.
                Count = slInvItem[StringTable.GetString(8712)];
                Unit = slInvItem[StringTable.GetString(8724)];
                Specification = slInvItem[StringTable.GetString(8736)];
                Name = slInvItem[StringTable.GetString(8744)];
                Price = slInvItem[StringTable.GetString(8758)];
                Amount = slInvItem[StringTable.GetString(5470)];
                GoodTaxTate = slInvItem[StringTable.GetString(8772)];
                // An empty 8772 value is replaced by entry 8916, the same default ParseInvoiceLine
                // gives GoodsAmount, which it stores under this key.
                if (GoodTaxTate.Length == 0)
                {
                    GoodTaxTate = StringTable.GetString(8916);
                }

                GoodsAmount = slInvItem[StringTable.GetString(8688)];
                sGoodsPrice = slInvItem[StringTable.GetString(5478)];

                sTaxTate = slInvItem[StringTable.GetString(8700)];
                TaxAmount = slInvItem[StringTable.GetString(8678)];

                HW_Amount = slInvItem[StringTable.GetString(8784)];
                HW_Unit = slInvItem[StringTable.GetString(8792)];

                string Discount = slInvItem[StringTable.GetString(8804)];

                comparedSlInvItem.Add(StringTable.GetString(8712), Count);
                comparedSlInvItem.Add(StringTable.GetString(8724), Unit);
                comparedSlInvItem.Add(StringTable.GetString(8736), Specification);
                comparedSlInvItem.Add(StringTable.GetString(8744), Name);
                comparedSlInvItem.Add(StringTable.GetString(8758), Price);
                comparedSlInvItem.Add(StringTable.GetString(5470), Amount);
                comparedSlInvItem.Add(StringTable.GetString(8772), GoodTaxTate);
                comparedSlInvItem.Add(StringTable.GetString(8688), GoodsAmount);
                comparedSlInvItem.Add(StringTable.GetString(5478), sGoodsPrice);
                comparedSlInvItem.Add(StringTable.GetString(8700), sTaxTate);
                comparedSlInvItem.Add(StringTable.GetString(8678), TaxAmount);
                comparedSlInvItem.Add(StringTable.GetString(8784), HW_Amount);
                comparedSlInvItem.Add(StringTable.GetString(8792), HW_Unit);
                comparedSlInvItem.Add(StringTable.GetString(8804), Discount);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }


            return blnReturn;
        }

    }
}
