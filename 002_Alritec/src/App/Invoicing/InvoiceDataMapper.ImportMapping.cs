/*
 * Maps imported invoice data onto an Invoice being edited and loads that data from XML, reporting
 * failures through the shared lastError and lastErrorParams fields instead of exceptions.
 * CopyInvoiceData and CheckInvoice each clear the target's items before rebuilding them, so the
 * Invoice's own checks run on every added line. CheckInvoice does the full mapping: party details,
 * notes, payee, reviewer, item rows, discount rows, then list rows. PadNumber turns an encrypted
 * import file into text, LoadInvoiceByCode and LoadRedInvoice both hand an XmlDocument to
 * ParseRedInvoiceXml, and GetInvoiceTypes reads the invoice types authorised on the tax card.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Fwkp.Fptk;
using Alritec.FTaxBase;
using App.InvoiceServices;


namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : IInvoiceService
    {
        /// <summary>
        /// Replaces all items of fpEdit with one fixed-name line that carries the imported rate and
        /// the absolute amount and tax, after the seller tax number matches. For example, je
        /// "-100.50" and se "-13.07" give Je "100.50" and Se "13.07". Returns false with lastError
        /// "xfsh" on a mismatch, with the Invoice's code and params when AddSpxx rejects the line,
        /// or with "customError" when any step throws, such as a null xfsh or an unparsable amount.
        /// </summary>
        public bool CopyInvoiceData(InvoiceInfo fpxx, Alritec.Fwkp.BusinessObject.Invoice fpEdit)
        {
            //字段校验
            try
            {
                if (!fpxx.xfsh.Equals(fpEdit.Xfsh))
                {
                    lastError = "xfsh";
                    return false;
                }
                fpEdit.RedNum = fpxx.redNum;
                fpEdit.Bz = fpxx.bz;
                fpEdit.Gfmc = fpxx.gfmc;
                fpEdit.Gfsh = fpxx.gfsh;
                // The single summary line is only added after this, so it is always the only item
                // on fpEdit.
                fpEdit.DelSpxxAll();
                Spxx spxx = new Spxx("金额为0", "", fpxx.sLv);
                Decimal je_ = Convert.ToDecimal(fpxx.je);
                Decimal se_ = Convert.ToDecimal(fpxx.se);

                spxx.Je = Math.Abs(je_).ToString();
                spxx.Se = Math.Abs(se_).ToString();
                if (fpEdit.AddSpxx(spxx) < 0)
                {
                    lastError = fpEdit.GetCode();
                    lastErrorParams = fpEdit.Params;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("导入开票文件：" + ex.ToString());
                lastError = "customError";
                return false;
            }

        }
        /// <summary>
        /// Decrypts the file at the given path with IDEAXT and returns the result as text, or an
        /// empty string when anything throws. encType selects one of two fixed key strings. The key
        /// is expanded into encryption subkeys and then into the reverse subkeys before any block
        /// is processed.
        /// </summary>
        public string PadNumber(string file, int encType)
        {
            string cryptKey = "";
            string ret = "";
            Byte[] buf = new Byte[8];
            IDEAXT newIDEAXT = new IDEAXT();
            if (encType == 0)
                cryptKey = "莱莱电子税控开票系统";
            else if (encType == 1)
                cryptKey = "FBI WARNING! COPY IS IL.E.GAL!";
            byte[] key = ToolUtil.GetBytes(cryptKey);
            newIDEAXT.encrypt_subkey(key);
            newIDEAXT.uncrypt_subkey();

            try
            {
                int len;
                byte[] data;
                byte[] outData;

                using (FileStream fs = File.Open(file, System.IO.FileMode.Open, FileAccess.Read))
                {
                    len = (int)fs.Length;
                    data = new Byte[len];
                    outData = new Byte[len];
                    fs.Read(data, 0, len);
                    int i;
                    // Only whole 8-byte blocks are processed. For a 20-byte file, blocks 0 and 1
                    // fill bytes 0–15, and bytes 16–19 of outData stay zero.
                    for (i = 0; i < (int)(len / 8); i++)
                    {
                        byte[] temp = new byte[8];
                        System.Array.Copy(data, i * 8, temp, 0, 8);
                        newIDEAXT.encrypt(temp, buf);
                        int j;
                        for (j = 0; j < 8; j++)
                        {
                            outData[8 * i + j] = buf[j];
                        }
                    }
                    fs.Close();
                    // ToolUtil converts the whole buffer to text, including any zero tail bytes.
                    ret = ToolUtil.GetString(outData);
                }
                // The last match of the closing request tag is found without regard to case. The
                // text is then cut at the end of that tag, and everything after it is dropped.
                // Without the tag the result is empty.
                int count = ret.LastIndexOf("</REQUEST_COMMON_MAKEBILL>", StringComparison.CurrentCultureIgnoreCase);
                ret = count < 0 ? "" : ret.Substring(0, count + "</REQUEST_COMMON_MAKEBILL>".Length);
            }
            catch
            {
                ret = "";
            }
            return ret;
        }
        /// <summary>
        /// Rebuilds fpEdit from fpxx. Party data, notes, payee and reviewer are copied first, then
        /// every item row, then every list row, so that the Invoice's own checks run on each line.
        /// Returns true on success. On the first rejected row it sets lastError and lastErrorParams
        /// from the Invoice, or from its own codes, and returns false. The Hsjbz flag saved at the
        /// start is written back before a successful return.
        /// </summary>
        public bool CheckInvoice(InvoiceInfo fpxx, Alritec.Fwkp.BusinessObject.Invoice fpEdit, bool isLimitNegativeItem = false)
        {
            try
            {
                #region 收款人，复核人
                // For ordinary, electronic and roll invoices of type ZYSGFP, the imported buyer
                // name, tax number, address and bank details fill the seller side. All other
                // invoices fill the buyer side.
                if ((fpEdit.Fplx == InvoiceType2.PTFP || fpEdit.Fplx == InvoiceType2.DZFP || fpEdit.Fplx == InvoiceType2.JSFP) && fpEdit.ZyfpLx == ZYFP_LX.ZYSGFP)
                {
                    fpEdit.Xfmc = fpxx.gfmc;
                    fpEdit.Xfsh = fpxx.gfsh;
                    fpEdit.Xfdzdh = fpxx.gfdzdh;
                    fpEdit.Xfyhzh = fpxx.gfyhzh;
                }
                else
                {
                    fpEdit.Gfmc = fpxx.gfmc;
                    fpEdit.Gfsh = fpxx.gfsh;
                    fpEdit.Gfdzdh = fpxx.gfdzdh;
                    fpEdit.Gfyhzh = fpxx.gfyhzh;
                }
                fpEdit.Bz = fpxx.bz;

                fpEdit.Skr = fpxx.skr;
                fpEdit.Fhr = fpxx.fhr;
                // Outside online mode the imported code-table version is taken. Inside online mode
                // the agent company fields and the seller bank account are taken instead.
                if (!IsOnline())
                    fpEdit.Bmbbbh = fpxx.bmbbbh;
                fpEdit.Xsdjbh = fpxx.xsdjbh;
                if (IsOnline())
                {
                    fpEdit.Dk_qysh = fpxx.dkqysh;
                    fpEdit.Dk_qymc = fpxx.dkqymc;
                    fpEdit.Xfyhzh = fpxx.xfyhzh;
                }
                #endregion
                //删掉之前所有的商品信息
                fpEdit.DelSpxxAll();
                bool ret = true;
                // Saved so it can be restored at the end, because the temporary tax calculation
                // below switches Hsjbz to false.
                bool hsjbz = fpEdit.Hsjbz;
                ZYFP_LX lx = fpxx.zyfpLx;
                // For HYSY the special type is applied and its result is kept in ret. In every
                // other case Hsjbz is written back with its own value.
                if (lx == ZYFP_LX.HYSY)
                {
                    ret = fpEdit.SetZyfpLx(lx);
                }
                else
                {
                    fpEdit.Hsjbz = hsjbz;
                }
                //抵扣发票的税率处理
                if (fpxx.sLv == "抵扣")
                    fpEdit.SetZyfpLx(ZYFP_LX.ZYDKFP);

                // When the imported rate is the deduction marker, the type was just set to ZYDKFP.
                // List rows are handled only inside this block, so they are added only when at
                // least one item row exists.
                if (fpxx.Mxxx != null && fpxx.Mxxx.Count > 0)
                {
                    for (int i = 0; i < fpxx.Mxxx.Count; i++)
                    {
                        int ret_detail = -1;
                        // Each row first asks the Invoice whether one more line fits. If not, the
                        // Invoice's error code is returned.
                        if (!fpEdit.CanAddSpxx(1, false))
                        {
                            lastError = fpEdit.GetCode();
                            lastErrorParams = fpEdit.Params;
                            return false;
                        }
                        Dictionary<InvoiceItemField, string> dic = fpxx.Mxxx[i];
                        // Non-empty amount and tax are rounded to 2 decimals before parsing, so a
                        // value such as "10.456" is handled as "10.46".
                        if (dic[InvoiceItemField.JE] != "" && dic[InvoiceItemField.JE] != null)
                        {
                            dic[InvoiceItemField.JE] = RoundToDecimals(dic[InvoiceItemField.JE], 2);
                        }
                        if (dic[InvoiceItemField.SE] != "" && dic[InvoiceItemField.SE] != null)
                        {
                            dic[InvoiceItemField.SE] = RoundToDecimals(dic[InvoiceItemField.SE], 2);
                        }
                        decimal valueTemp;
                        // A negative amount makes the row a discount line, unless the caller
                        // passed isLimitNegativeItem. With that flag, negative rows take the
                        // normal item path.
                        if (decimal.TryParse(dic[InvoiceItemField.JE], out valueTemp) && valueTemp < 0 && !isLimitNegativeItem)
                        {
                            if (fpEdit.Fplx == InvoiceType2.DZFP)
                            {
                                String spMC = dic[InvoiceItemField.SPMC];
                                // On electronic invoices the row name encodes the discount. A name
                                // shorter than 5 characters is rejected with a 1-based row number
                                // in the message.
                                if (spMC.Length < 5)
                                {
                                    lastError = "commoditySheet";
                                    lastErrorParams = new string[] { "第" + (i + 1).ToString() + "行商品名称不符合规则" };
                                    return false;
                                }
                                else
                                {
                                    int zklx = 0;
                                    if (spMC.Substring(0, 3) == "折扣行" && int.TryParse(spMC.Substring(3, 1), out zklx) && zklx > 0)
                                    {

                                    }
                                    else if (spMC.Substring(0, 2) == "折让" && (spMC.Substring(2, 1) == ":" || spMC.Substring(2, 1) == "："))
                                    {
                                        // A name whose first two characters are 折让 and whose third
                                        // is an ASCII or full-width colon gives a discount type of
                                        // 1.
                                        zklx = 1;
                                    }
                                    else
                                    {
                                        lastError = "commoditySheet";
                                        lastErrorParams = new string[] { "第" + (i + 1).ToString() + "行商品名称不符合规则" };
                                        return false;
                                    }
                                    // The discount rate is requested for index i - 1, the row
                                    // before this one. A null result means the Invoice refused,
                                    // and its own error code is reported.
                                    string tlv = fpEdit.GetZkLv(i - 1, zklx, dic[InvoiceItemField.JE]);
                                    if (tlv == null)
                                    {
                                        lastError = fpEdit.GetCode();
                                        lastErrorParams = fpEdit.Params;
                                        return false;
                                    }
                                    // With no imported tax, the Invoice computes the discount tax.
                                    // Otherwise the imported tax is passed through.
                                    if (dic[InvoiceItemField.SE] == "")
                                    {
                                        ret_detail = fpEdit.AddZkxx(i - 1, zklx, tlv, dic[InvoiceItemField.JE]);
                                    }
                                    else
                                    {
                                        ret_detail = fpEdit.AddZkxx(i - 1, zklx, tlv, dic[InvoiceItemField.JE], dic[InvoiceItemField.SE]);
                                    }

                                }
                            }
                            else
                            {
                                // On other invoice types the name must be a positive integer,
                                // which becomes the discount type. For example, "2" gives zklx 2,
                                // while "0" or "A" fails with commtityIndex and the 1-based row
                                // number. The imported tax is not used on this path.
                                int zklx = 0;
                                if (int.TryParse(dic[InvoiceItemField.SPMC], out zklx) && zklx > 0)
                                {
                                    string tlv = fpEdit.GetZkLv(i - 1, zklx, dic[InvoiceItemField.JE]);
                                    if (tlv == null)
                                    {
                                        lastError = fpEdit.GetCode();
                                        lastErrorParams = fpEdit.Params;
                                        return false;
                                    }
                                    ret_detail = fpEdit.AddZkxx(i - 1, zklx, tlv, dic[InvoiceItemField.JE]);

                                }
                                else
                                {
                                    lastError = "commtityIndex";
                                    lastErrorParams = new string[] { (i + 1).ToString() };
                                    return false;
                                }
                            }

                        }
                        else
                        {
                            // The row's HSJBZ marker "hsjbzTrueFlag" forces a tax-inclusive price.
                            // Without it, only HYSY invoices use one.
                            bool isLimitPriceFlag = false;
                            if (dic[InvoiceItemField.HSJBZ] == "hsjbzTrueFlag")
                            {
                                isLimitPriceFlag = true;
                            }
                            else
                            {
                                isLimitPriceFlag = (lx == ZYFP_LX.HYSY ? true : false);
                            }
                            Spxx spxx = new Spxx(dic[InvoiceItemField.SPMC], "", dic[InvoiceItemField.SLV], dic[InvoiceItemField.GGXH], dic[InvoiceItemField.JLDW], dic[InvoiceItemField.DJ], isLimitPriceFlag, lx);
                            spxx.SL = dic[InvoiceItemField.SL];
                            spxx.Je = dic[InvoiceItemField.JE];
                            // Commodity code, classification code, preferential flags and
                            // zero-rate marker are copied only when FLBM_lock reports that
                            // classification codes are enabled.
                            if (FLBM_lock.isFlbm())
                            {
                                spxx.Spbh = dic[InvoiceItemField.SPBH];
                                spxx.Flbm = dic[InvoiceItemField.FLBM];
                                spxx.Xsyh = dic[InvoiceItemField.XSYH];
                                spxx.Yhsm = dic[InvoiceItemField.YHSM];
                                spxx.Lslvbs = dic[InvoiceItemField.LSLBS];
                            }
                            // When the tax is blank, it is worked out by the Invoice. A draft line
                            // with the row's rate is added, then named and given the price flag
                            // and amount with Hsjbz off, and its computed SE is read back. After
                            // that the draft is deleted and the real Spxx is added with that tax.
                            if (dic[InvoiceItemField.SE] == "")
                            {
                                ret_detail = fpEdit.AddSpxx(Business.Helper.Global.draft, dic[InvoiceItemField.SLV], fpEdit.ZyfpLx);

                                if (ret_detail >= 0)
                                {
                                    bool temp = fpEdit.Hsjbz;
                                    fpEdit.Hsjbz = false;
                                    // The results of SetSpmc and SetDjHsjbz are overwritten. Only
                                    // the result of SetJe decides whether the import stops.
                                    ret = fpEdit.SetSpmc(i, dic[InvoiceItemField.SPMC].ToString());
                                    ret = fpEdit.SetDjHsjbz(i, isLimitPriceFlag);
                                    ret = fpEdit.SetJe(i, dic[InvoiceItemField.JE]);
                                    if (!ret)
                                    {
                                        lastError = fpEdit.GetCode();
                                        lastErrorParams = fpEdit.Params;
                                        fpEdit.Hsjbz = temp;
                                        fpEdit.DelSpxx(ret_detail);
                                        return false;
                                    }
                                    Dictionary<InvoiceItemField, string> ret_temp = fpEdit.GetSpxx(ret_detail);
                                    String se = ret_temp[InvoiceItemField.SE];
                                    spxx.Se = se;
                                    fpEdit.Hsjbz = temp;
                                    fpEdit.DelSpxx(ret_detail);
                                    if (ret_detail == 0)
                                    {
                                        fpEdit.SetZyfpLx(lx);
                                    }
                                    ret_detail = fpEdit.AddSpxx(spxx);
                                }

                            }
                            else
                            {
                                spxx.Se = dic[InvoiceItemField.SE];
                                ret_detail = fpEdit.AddSpxx(spxx);
                            }
                            if (ret_detail < 0)
                            {
                                lastError = fpEdit.GetCode();
                                lastErrorParams = fpEdit.Params;
                                return false;
                            }
                        }

                        // This also catches a false ret left by SetZyfpLx for HYSY, so a refused
                        // type change stops the import at the first row.
                        if ((ret_detail < 0)||!ret)
                        {
                            lastError = fpEdit.GetCode();
                            lastErrorParams = fpEdit.Params;
                            return false;
                        }
                    }

                    #region 清单
                    // List rows follow the item rows with the same capacity check. Amounts are not
                    // rounded here. Every negative amount becomes a discount whose type is the
                    // integer row name, with no electronic-invoice name format and no
                    // isLimitNegativeItem exception.
                    if (fpxx.Qdxx != null && fpxx.Qdxx.Count > 0)
                    {
                        for (int i = 0; i < fpxx.Qdxx.Count; i++)
                        {
                            int ret_detail = -1;
                            if (!fpEdit.CanAddSpxx(1, false))
                            {
                                lastError = fpEdit.GetCode();
                                lastErrorParams = fpEdit.Params;
                                return false;
                            }
                            Dictionary<InvoiceItemField, string> dic = fpxx.Qdxx[i];
                            decimal valueTemp;
                            if (decimal.TryParse(dic[InvoiceItemField.JE], out valueTemp) && valueTemp < 0)
                            {
                                int zklx = 0;
                                if (int.TryParse(dic[InvoiceItemField.SPMC], out zklx) && zklx > 0)
                                {
                                    string tlv = fpEdit.GetZkLv(i - 1, zklx, dic[InvoiceItemField.JE]);
                                    ret_detail = fpEdit.AddZkxx(i - 1, zklx, tlv, dic[InvoiceItemField.JE]);
                                }
                                else
                                {
                                    lastError = "commtityIndex";
                                    lastErrorParams = new string[] { (i + 1).ToString() };
                                    return false;
                                }
                            }
                            else
                            {
                                bool isLimitPriceFlag = false;
                                // For list rows the tax-inclusive price flag depends only on
                                // whether the invoice is HYSY. The row's HSJBZ marker is ignored.
                                isLimitPriceFlag = (lx == ZYFP_LX.HYSY ? true : false);
                                Spxx spxx = new Spxx(dic[InvoiceItemField.SPMC], "", dic[InvoiceItemField.SLV], dic[InvoiceItemField.GGXH], dic[InvoiceItemField.JLDW], dic[InvoiceItemField.DJ], isLimitPriceFlag, lx);
                                spxx.SL = dic[InvoiceItemField.SL];
                                spxx.Je = dic[InvoiceItemField.JE];
                                if (FLBM_lock.isFlbm())
                                {
                                    spxx.Spbh = dic[InvoiceItemField.SPBH];
                                    spxx.Flbm = dic[InvoiceItemField.FLBM];
                                    spxx.Xsyh = dic[InvoiceItemField.XSYH];
                                    spxx.Yhsm = dic[InvoiceItemField.YHSM];
                                    spxx.Lslvbs = dic[InvoiceItemField.LSLBS];
                                }
                                if (dic[InvoiceItemField.SE] == "")
                                {
                                    // Same draft-line tax calculation as for item rows, except
                                    // that Hsjbz is left as it is while the amount is set.
                                    ret_detail = fpEdit.AddSpxx(Business.Helper.Global.draft, dic[InvoiceItemField.SLV], fpEdit.ZyfpLx);

                                    if (ret_detail >= 0)
                                    {
                                        ret = fpEdit.SetSpmc(ret_detail, dic[InvoiceItemField.SPMC].ToString());
                                        ret = fpEdit.SetDjHsjbz(ret_detail, isLimitPriceFlag);
                                        ret = fpEdit.SetJe(ret_detail, dic[InvoiceItemField.JE]);
                                        if (!ret)
                                        {
                                            lastError = fpEdit.GetCode();
                                            lastErrorParams = fpEdit.Params;
                                            fpEdit.DelSpxx(ret_detail);
                                            return false;
                                        }
                                        Dictionary<InvoiceItemField, string> ret_temp = fpEdit.GetSpxx(ret_detail);
                                        String se = ret_temp[InvoiceItemField.SE];
                                        spxx.Se = se;
                                        fpEdit.DelSpxx(ret_detail);
                                        if (ret_detail == 0)
                                        {
                                            fpEdit.SetZyfpLx(lx);
                                        }
                                        ret_detail = fpEdit.AddSpxx(spxx);
                                    }
                                }
                                else
                                {
                                    spxx.Se = dic[InvoiceItemField.SE];
                                    ret_detail = fpEdit.AddSpxx(spxx);
                                }

                                if (ret_detail < 0)
                                {
                                    lastError = fpEdit.GetCode();
                                    lastErrorParams = fpEdit.Params;
                                    return false;
                                }

                            }

                            if ((ret_detail < 0) || !ret)
                            {
                                lastError = fpEdit.GetCode();
                                lastErrorParams = fpEdit.Params;
                                return false;
                            }
                        }
                    }
                    #endregion
                }
                // Restores the price mode saved before the rows were added.
                fpEdit.Hsjbz = hsjbz;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing dictionary key or a bad number inside the
                // Invoice, is reported as customError with the exception message and logged in
                // full.
                lastError = "customError";
                lastErrorParams = new string[] { "invalid date:" + ex.Message };
                logger.Error("导入开票文件：" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Returns the string form of each authorised invoice type on the tax card, in card order.
        /// The list is empty when the card has no authorisation list.
        /// </summary>
        public List<string> GetInvoiceTypes()
        {
            List<String> ret = new List<string>();
            TaxCard taxcard = TaxCardFactory.CreateTaxCard();
            
            List<PZSQType> pzsqs = taxcard.SQInfo.PZSQType;
            if (pzsqs != null)
            {
                foreach (PZSQType pzsq in pzsqs)
                {
                    ret.Add(pzsq.invType.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// Loads and parses a file only when its extension is .xml, compared without regard to
        /// case. For example, "a.b.XML" gives ".XML" and is parsed, "data.txt" returns null, and a
        /// path ending in a dot or having no dot returns null without an error code.
        /// </summary>
        public InvoiceInfo LoadInvoiceByCode(string xmlFilePath)
        {
            try
            {
                int index = xmlFilePath.LastIndexOf('.');
                if ((index > -1) && (index < (xmlFilePath.Length - 1)))
                {
                    XmlDocument fpXmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    fpXmlDoc.XmlResolver = null;
                    string fileType = xmlFilePath.Substring(index);
                    if (fileType.ToUpper() == ".XML")
                    {
                        fpXmlDoc.Load(xmlFilePath);
                        return ParseRedInvoiceXml(fpXmlDoc);
                    }
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Load or parse failures are logged and reported as invalidFileType, and null is
                // returned.
                logger.Error("导入开票文件：" + ex.ToString());
                lastError = "invalidFileType";
            }
            return null;
        }

        /// <summary>
        /// Parses invoice XML given as text with the same parser as LoadInvoiceByCode. Null or
        /// empty input returns null. Malformed XML is not caught here, so the XmlException reaches
        /// the caller.
        /// </summary>
        public InvoiceInfo LoadRedInvoice(string xmlContent)
        {
            if (String.IsNullOrEmpty(xmlContent))
                return null;
            XmlDocument fpXmlDoc = new XmlDocument();
            fpXmlDoc.XmlResolver = null;
            fpXmlDoc.LoadXml(xmlContent);
            return ParseRedInvoiceXml(fpXmlDoc);
        }
    }
}
