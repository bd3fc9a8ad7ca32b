/*
 * Validates and normalises an invoice's line items in place: tags product names by invoice kind,
 * recomputes each row's tax, and checks discount rows against the rows they discount, reporting
 * the first failure through errorMessage. It also keeps an encrypted last-upload date in a local
 * file and reports whether a week has passed. It sends encrypted terminal details to a remote
 * service. It reads a deduction amount from the invoice remarks into the first row. CanCancel
 * reads Fpxx.sLv, which ProcessInvoice leaves empty when rows have mixed rates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App.InvoiceServices;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Http;
using Alritec.Framework.Plugin.Core.Util;
using System.Net;
using System.Net.NetworkInformation;
using Alritec.FTaxBase;
using SPXX = Alritec.Fwkp.BusinessObject.InvoiceItemField;

namespace App.Invoicing
{
    
    internal partial class InvoiceDataMapper : IInvoiceService
    {
        /// <summary>
        /// 校验发票明细数据的合法性
        /// </summary>
        public bool ProcessInvoice(InvoiceInfo Invoice, bool isCommon, bool isdyqd = false, bool isdzfpqd = false)
        {
            // Every false return below sets errorMessage, so resetting it here keeps a message
            // from an earlier call from being reported.
            errorMessage = "";
            List<Dictionary<SPXX, String>> Mxxx = new List<Dictionary<SPXX, String>>();
            // Uses the list rows when there are no detail rows; rows are edited in place, so every
            // change made below is visible through Invoice afterwards.
            Mxxx = (Invoice.Mxxx.Count == 0 ? Invoice.Qdxx : Invoice.Mxxx);

            // Seeds the invoice-level rate from the first row; row 0 must exist. Any later row
            // with a different rate clears it to empty, which marks the invoice as mixed-rate.
            Invoice.sLv = Mxxx[0][SPXX.SLV];

            double je = 0;
            double se = 0;

            for (int i = 0; i < Mxxx.Count ; i++)
            {
                // This condition skips tagging only for discount rows in common mode. The EndsWith
                // checks stop a second run from appending the same suffix twice.
                if (!isCommon || (isCommon && Mxxx[i][SPXX.FPHXZ] != "1"))
                {
                    if (Invoice.zyfpLx == ZYFP_LX.BDC && !Mxxx[i][SPXX.SPMC].ToString().EndsWith("*"))
                    {
                        Mxxx[i][SPXX.SPMC] = Mxxx[i][SPXX.SPMC].ToString() + "*";
                    }
                    if (Invoice.zyfpLx == ZYFP_LX.CPY && !Mxxx[i][SPXX.SPMC].ToString().EndsWith("&"))
                    {
                        Mxxx[i][SPXX.SPMC] = Mxxx[i][SPXX.SPMC].ToString() + "&";
                    }
                    if (Invoice.zyfpLx == ZYFP_LX.JDC && !Mxxx[i][SPXX.SPMC].ToString().EndsWith("@"))
                    {
                        Mxxx[i][SPXX.SPMC] = Mxxx[i][SPXX.SPMC].ToString() + "@";
                    }
                    if (Invoice.zyfpLx == ZYFP_LX.JDP && !Mxxx[i][SPXX.SPMC].ToString().EndsWith("#"))
                    {
                        Mxxx[i][SPXX.SPMC] = Mxxx[i][SPXX.SPMC].ToString() + "#";
                    }
                }
                if (Invoice.sLv != Mxxx[i][SPXX.SLV]) { Invoice.sLv = ""; }
                #region 发票明细校验

                // Double.Parse throws on a non-numeric amount, and nothing here catches it.
                je = Double.Parse(Mxxx[i][SPXX.JE]);
                if (Invoice.zyfpLx == ZYFP_LX.PTP)
                {
                    // Tax is one nineteenth of the amount, e.g. JE 190 gives 10.
                    se = je / 19;
                }
                else if (Invoice.zyfpLx == ZYFP_LX.JSP)
                {
                    // Example: JE 1035 gives 1035 / 1.035 * 0.015 = 15.
                    se = je / 1.035 * 0.015;
                }
                else if (Invoice.zyfpLx == ZYFP_LX.JSC && Mxxx[i][SPXX.FPHXZ] != "1")
                {
                    // On non-discount rows of this kind, the deduction must be strictly below the
                    // amount; JE 100 with KCE 100 fails.
                    if ((je - Double.Parse(Mxxx[i][SPXX.KCE])) <= 0)
                    {
                        errorMessage = "校验失败:" + Invoice.xsdjbh + ":扣除额必须小于含税金额";
                        return false;
                    }
                    // Example: JE 100, KCE 40, SLV 0.06 gives (100 - 40) * 0.06 = 3.6.
                    se = (je - Double.Parse(Mxxx[i][SPXX.KCE])) * Double.Parse(Mxxx[i][SPXX.SLV]);
                }
                else
                {
                    // SLV is parsed as a fraction here, so JE 200 with SLV 0.13 gives 26.
                    se = je * Double.Parse(Mxxx[i][SPXX.SLV]);
                }

                // Replaces any supplied tax with the recomputed value at two decimals, e.g. 3.6
                // becomes "3.60".
                Mxxx[i][SPXX.SE] = se.ToString("F2");

                string zkde = "-*-";
                // FPHXZ "1" on the current row marks it as a discount row. The rows it discounts
                // are also set to "1" below, but they come earlier, so the loop has already passed
                // them.
                if (Mxxx[i][SPXX.FPHXZ] == "1")
                {
                    #region 各种情况赋值到 zkde
                    Mxxx[i][SPXX.SL] = Mxxx[i][SPXX.DJ] = Mxxx[i][SPXX.JLDW] = Mxxx[i][SPXX.GGXH] = "";
                    int zkh;
                    if (isCommon)
                    {
                        // In this mode the discount row's name must hold the count of preceding
                        // rows it discounts. The name is then rewritten to a percentage label.
                        if (!isdyqd || isdzfpqd)
                        {
                            if (!Int32.TryParse(Mxxx[i][SPXX.SPMC], out zkh))
                            {
                                errorMessage = "校验失败:" + Invoice.xsdjbh + ":对应正数行不明确";
                                return false;
                            }
                            if (Mxxx[i][SPXX.SPMC] == "1")
                            {
                                if (Invoice.zyfpLx == ZYFP_LX.JSC)
                                {
                                    // The discounted row's amount, minus its deduction, plus the
                                    // negative discount must stay positive. For example, 100 - 40
                                    // + (-70) = -10 fails.
                                    decimal cSeSum = decimal.Parse(Mxxx[i - 1][SPXX.JE]);
                                    decimal cDiscount = decimal.Parse(Mxxx[i - 1][SPXX.KCE]);
                                    decimal orgcSe = decimal.Parse(Mxxx[i][SPXX.JE]);
                                    if (cSeSum - cDiscount + orgcSe <= 0)
                                    {
                                        errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣必须小于被折扣行的金额或者折扣行UPC比对出错";
                                        return false;
                                    }
                                }
                                // Example: discount JE -10 on a previous row of 200 gives 5.00,
                                // and the name becomes the label followed by "5.00%".
                                zkde = (-Double.Parse(Mxxx[i][SPXX.JE]) / Double.Parse(Mxxx[i - 1][SPXX.JE]) * 100).ToString("F2");
                                Mxxx[i][SPXX.SPMC] = "折扣" + zkde + "%";
                                Mxxx[i - 1][SPXX.FPHXZ] = "1";
                            }
                            else
                            {
                                double zk3 = 0;
                                // A count of n needs rows i-n through i-1 to exist. For example,
                                // with i = 2 and n = 3 the check fails.
                                int zkh2 = Int32.Parse(Mxxx[i][SPXX.SPMC]);
                                if (i < zkh2)
                                {
                                    errorMessage = "校验失败:" + Invoice.xsdjbh + ":对应正数行不明确";
                                    return false;
                                }
                                // Walks from row i-n up to i-1. Each row must be non-negative and
                                // have exactly the same rate string. Each is summed into zk3 and
                                // marked as discounted.
                                for (; zkh2 > 0; zkh2--)
                                {
                                    if (Mxxx[i - zkh2][SPXX.JE].Contains("-"))
                                    {
                                        errorMessage = "校验失败:" + Invoice.xsdjbh + ":对应正数行不明确";
                                        return false;
                                    }
                                    if (Mxxx[i - zkh2][SPXX.SLV] != Mxxx[i][SPXX.SLV])
                                    {
                                        errorMessage = "校验失败:" + Invoice.xsdjbh + ":税率不一致";
                                        return false;
                                    }
                                    zk3 += Double.Parse(Mxxx[i - zkh2][SPXX.JE]);
                                    Mxxx[i - zkh2][SPXX.FPHXZ] = "1";
                                }
                                // Example: rows of 100 and 300 with a discount of -40 give 40 /
                                // 400 * 100 = 10.00. The new name embeds the count 2 and "10.00%".
                                zkde = (-Double.Parse(Mxxx[i][SPXX.JE]) / zk3 * 100).ToString("F2");
                                Mxxx[i][SPXX.SPMC] = "折扣" + Mxxx[i][SPXX.SPMC] + "扣" + zkde + "%";
                            }
                        }
                        else
                        {
                            // Here the name must already be in labelled form. The first accepted
                            // form, as in the import's check, reads a positive single digit after
                            // "折扣行" as the count; the second form uses a count of 1.
                            string b = Mxxx[i][SPXX.SPMC];
                            // Names shorter than five characters are rejected first.
                            if (b.Length < 5)
                            {
                                errorMessage = "校验失败:" + Invoice.xsdjbh + "：折扣";
                                return false;
                            }
                            else if (b.Substring(0, 3) == "折扣行" && Int32.TryParse(b.Substring(3, 1), out zkh) && zkh > 0)
                            {
                            }
                            else if (b.Substring(0, 2) == "折让" && (b.Substring(2, 1) == ":" || b.Substring(2, 1) == "："))
                            {
                                zkh = 1;
                            }
                            else
                            {
                                errorMessage = "校验失败:" + Invoice.xsdjbh + "：折扣";
                                return false;
                            }
                            // Marks the count preceding rows as discounted, without the amount or
                            // rate checks that the other branch performs.
                            for (; zkh > 0; zkh--)
                            {
                                Mxxx[i - zkh][SPXX.FPHXZ] = "1";
                            }
                        }
                    }
                    else
                    {
                        //当该笔交易含折扣行时
                        if (Invoice.zyfpLx == ZYFP_LX.JSC)
                        {
                            // Non-common mode allows only one discounted row, directly above. For
                            // this kind, its amount minus its deduction plus the discount must
                            // stay positive.
                            decimal cSeSum = decimal.Parse(Mxxx[i - 1][SPXX.JE]);
                            decimal cDiscount = decimal.Parse(Mxxx[i - 1][SPXX.KCE]);
                            decimal orgcSe = decimal.Parse(Mxxx[i][SPXX.JE]);
                            if (cSeSum - cDiscount + orgcSe <= 0)
                            {
                                errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣必须小于被折扣行的金额或者折扣行UPC比对出错";
                                return false;
                            }
                        }
                        // A previous row already marked is either a discount row or already
                        // discounted, so a second discount on it is rejected.
                        if (Mxxx[i - 1][SPXX.FPHXZ] == "1")
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":重纳折扣";
                            return false;
                        }
                        // The discount row must match the row above on name, code, tax item,
                        // preference flag and text, zero-rate flag and rate. Each mismatch returns
                        // its own message.
                        if (Mxxx[i][SPXX.SPMC] != Mxxx[i - 1][SPXX.SPMC])
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行与被折扣行票名称不一致";
                            return false;
                        }
                        if (Mxxx[i][SPXX.FLBM] != Mxxx[i - 1][SPXX.FLBM])
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行与被折扣行商品编码不一致";
                            return false;
                        }
                        if (Mxxx[i][SPXX.SPSM] != Mxxx[i - 1][SPXX.SPSM])
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行与被折扣行商品税目不一致";
                            return false;
                        }
                        if (Mxxx[i][SPXX.XSYH] != Mxxx[i - 1][SPXX.XSYH])
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行与被折扣行优惠政策标识不一致";
                            return false;
                        }
                        if (Mxxx[i][SPXX.YHSM] != Mxxx[i - 1][SPXX.YHSM])
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行与被折扣行优惠政策说明不一致";
                            return false;
                        }
                        if (Mxxx[i][SPXX.LSLVBS] != Mxxx[i - 1][SPXX.LSLVBS])
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行与被折扣行零税率标识不一致";
                            return false;
                        }
                        if (Mxxx[i][SPXX.SLV] != Mxxx[i - 1][SPXX.SLV])
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行与被折扣行税率不一致";
                            return false;
                        }
                        // A sum of exactly zero passes, but 100 + (-120) fails.
                        if (Double.Parse(Mxxx[i][SPXX.JE]) + Double.Parse(Mxxx[i - 1][SPXX.JE]) < 0)
                        {
                            errorMessage = "校验失败:" + Invoice.xsdjbh + ":折扣行金额大于被折扣行金额";
                            return false;
                        }
                        // Marks the discounted row so a later discount row cannot target it again.
                        Mxxx[i - 1][SPXX.FPHXZ] = "1";
                    }
                    #endregion
                }
                #endregion
            }
            // These kinds require one rate across all rows. Other kinds still return true when sLv
            // is empty.
            if ((Invoice.zyfpLx == ZYFP_LX.PTP && Invoice.sLv == "") || (Invoice.zyfpLx == ZYFP_LX.JSP && Invoice.sLv == ""))
            {
                errorMessage = "校验失败:" + Invoice.xsdjbh + ":发票税率不一致";
                return false;
            }
            else if (Invoice.sLv == "" && Invoice.zyfpLx == ZYFP_LX.JSC)
            {
                errorMessage = "校验失败:" + Invoice.xsdjbh + ":差额征税为报表联，不允许税率不一致";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true and records value when the file is empty or more than seven whole days have
        /// passed since the stored date. Otherwise it writes the stored date back unchanged.
        /// </summary>
        public bool IsUploadDue(DateTime value)
        {
            bool str = false;
            // The directory is created first so that OpenOrCreate below can succeed on first use.
            string dir = Path.Combine(PropertyUtil.GetValue(Const.FPDY_DATAPATH_KEY_NAME), "FpUpdate");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string file = dir + @"\uptime.log";
            // On first use OpenOrCreate yields an empty file, which takes the else branch and
            // stores value.
            FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            String s1 = String.Empty;
            if (fs.Length != 0)
            {
                byte[] dec_data = InvoiceHandler.AES_crypt(data, false);

                s1 = Encoding.Default.GetString(dec_data);
                // ParseExact throws when the decrypted text is not in yyyy-MM-dd form, and then
                // nothing is written.
                DateTime d1 = DateTime.ParseExact(s1, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture);
                TimeSpan ts = value - d1;
                // Days truncates, so a gap of seven days and 23 hours counts as 7 and returns
                // false. Stored day D with value D+8 returns true.
                int days = ts.Days;
                if (days > 7)
                {
                    s1 = value.ToString("yyyy-MM-dd");
                    str = true;
                }
            }
            else
            {
                s1 = value.ToString("yyyy-MM-dd");
                str = true;
            }
            // The date is re-encrypted and written from offset 0 on every call, in both branches.
            byte[] b1 = InvoiceHandler.AES_crypt(Encoding.Default.GetBytes(s1), true);
            fs.Seek(0, SeekOrigin.Begin);
            fs.Write(b1, 0, b1.Length);
            fs.Close();
            return str;
        }

        /// <summary>
        /// Sends tax code, machine, region, date and the first adapter's MAC as one pipe-joined
        /// string, encrypted with a hybrid scheme. Any failure, including a non-zero status, ends
        /// the method silently. It returns nothing to the caller.
        /// </summary>
        public void SetBillingDate(DateTime value)
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string taxCode = taxCard.TaxCode;
                string machineCode = taxCard.Machine.ToString();
                string regionCode = taxCard.RegionCode;
                string time = value.ToString("yyyy-MM-dd");
                string mac = "";
                NetworkInterface[] netCard = NetworkInterface.GetAllNetworkInterfaces();
                mac += netCard[0].GetPhysicalAddress().ToString();
                string data = taxCode + "|" + machineCode + "|" + regionCode + "|" + time + "|" + mac;
                // Invoice.TypeByte must supply at least 32 bytes, or Array.Copy throws and the
                // catch below returns.
                byte[] bKey = Alritec.Fwkp.BusinessObject.Invoice.TypeByte;
                byte[] key = new byte[32];
                Array.Copy(bKey, 0, key, 0, 32);
                byte[] IV = new byte[16];
                // The first 16 key bytes are passed as the IV and the last 16 as the seed for
                // AES_Crypt.Encrypt.
                Array.Copy(key, 0, IV, 0, 16);
                byte[] seed = new byte[16];
                Array.Copy(key, 16, seed, 0, 16);
                byte[] part2 = AES_Crypt.Encrypt(Encoding.Default.GetBytes(data), IV, seed);
                byte[] part1 = RSA_Crypt.Encrypt(InvoiceHandler.publicKey_dotnet_2, key);
                // The request body is the RSA-encrypted key followed by the AES-encrypted data.
                byte[] byteReq = new byte[part2.Length + part1.Length];
                Array.Copy(part1, 0, byteReq, 0, part1.Length);
                Array.Copy(part2, 0, byteReq, part1.Length, part2.Length);

                Alritec.Framework.Plugin.Core.Http.WebClient client = new Alritec.Framework.Plugin.Core.Http.WebClient();
                int status = -1;
                string url = "http://invoice-service.example/open/operator.do?method=downloadTaxClock";
                byte[] respByte = client.Post_Byte(url, byteReq, ref status);
                String respStr = "";
                // Only status 0 is treated as success; any other status returns at once.
                if (status == 0)
                {
                    // The response is read as a 128-byte RSA block holding a 32-byte key, then AES
                    // data. A response shorter than 128 bytes throws, and the catch handles it.
                    byte[] part1Dec = new byte[128];
                    byte[] part2Dec = new byte[respByte.Length - 128];
                    Array.Copy(respByte, 0, part1Dec, 0, 128);
                    Array.Copy(respByte, 128, part2Dec, 0, part2Dec.Length);
                    byte[] xIV = new byte[16];
                    byte[] xseed = new byte[16];
                    byte[] xkey = new byte[32];
                    xkey = RSA_Crypt.Decrypt(InvoiceHandler.privateKey_dotnet_1, part1Dec);
                    Array.Copy(xkey, 0, xIV, 0, 16);
                    Array.Copy(xkey, 16, xseed, 0, 16);
                    byte[] resultData = AES_Crypt.Decrypt(part2Dec, xIV, xseed, null);
                    respStr = Encoding.Default.GetString(resultData);
                }
                else
                {
                    return;
                }
            }
            catch (Exception){ return; }
        }

        /// <summary>
        /// Remarks without the marker return true with the invoice unchanged.
        /// </summary>
        public bool CanCancel(InvoiceInfo fpxx)
        {
            string str = fpxx.bz;
            if (str.Contains("创新专票"))
            {
                // An empty sLv means ProcessInvoice found mixed rates, so this kind of invoice is
                // refused.
                if (fpxx.sLv == "")
                {
                    return false;
                }
                else
                {
                    // The kind is switched before the remaining checks, so it stays JSC even when
                    // false is returned below.
                    fpxx.zyfpLx = ZYFP_LX.JSC;
                    int flagSt = fpxx.bz.IndexOf("创新专票");
                    int flagEn = fpxx.bz.IndexOf(";", flagSt);
                    // IndexOf returns -1 when no ';' follows the marker, which fails this test.
                    if (flagEn <= flagSt)
                    {
                        return false;
                    }
                    // Skips the four-character marker plus one separator. For example, marker,
                    // separator, "50;" yields "50".
                    string jsHint = fpxx.bz.Substring(flagSt + 5, flagEn - flagSt - 5);
                    // Removes the marker segment, including its ';', from the remarks.
                    fpxx.bz = fpxx.bz.Remove(flagSt, flagEn - flagSt + 1);
                    List<Dictionary<SPXX, string>> Mxxx = new List<Dictionary<SPXX, string>>();
                    Mxxx = (fpxx.Mxxx.Count == 0 ? fpxx.Qdxx : fpxx.Mxxx);
                    // The deduction goes into the first row's KCE, negated for red invoices, e.g.
                    // "-50".
                    Mxxx[0][SPXX.KCE] = fpxx.isRed ? '-' + jsHint : jsHint;
                }
            }
            return true;
        }
    }
}
