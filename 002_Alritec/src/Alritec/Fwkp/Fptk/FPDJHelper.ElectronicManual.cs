/*
 * Converts each /Kp/Fpsj/Fp order in an exported XML file into a Djfp that wraps an InvoiceInfo
 * with header fields and a list of line dictionaries. Orders are checked one at a time in file
 * order: header fields first, then red/blue consistency and totals, then every Mxxx line, then
 * line count and the sum of line amounts. The first failure stops the whole parse and leaves its
 * message in errorTip. Any exception is caught, logged and shown in a message box. The returned
 * list holds only the orders that passed before the stop.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using App.Invoicing;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {

        #region 地方版本电子底单-手动入库

        /// <summary>解析金税盘电子底单文件
        /// 
        /// </summary>
        /// <param name="fplx">发票类型</param>
        /// <param name="djFileName">电子底单文件名称</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DeclarationRecord> ParseDZDjFileManual(InvoiceType2 fplx, string djFileName, out string errorTip, string sqslv, ZYFP_LX zyfplx)
        {
            // Callers must check errorTip as well as the list, because a failure still returns the
            // orders accepted before it. An empty errorTip with a non-empty list means every order
            // passed.
            errorTip = "";
            List<DeclarationRecord> djfps = new List<DeclarationRecord>();

            // 获取综合税率
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            // Allowed tax rates derived from sqslv; every line rate checked further down must be
            // one of these values.
            List<double> combinetax1_lv = invoiceService.GetTaxRates(sqslv, false, false);

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities, so the file is
                // parsed from its own contents only.
                doc.XmlResolver = null;
                doc.Load(djFileName);
                XmlNodeList fpNodeList = doc.SelectNodes(@"/Kp/Fpsj/Fp");
                // A file with no Fp nodes returns an empty list with a message rather than
                // throwing.
                if (fpNodeList == null || fpNodeList.Count == 0)
                {
                    errorTip = @"电子底单信息中没有任何发票信息！";
                    return djfps;
                }

                // Created before the order loop and cleared for each order, so it collects the
                // distinct line rates of the current order. It decides fpxx.sLv below.
                List<double> sqsl_list = new List<double>();
                // Keeps only the part after the last backslash; with no backslash LastIndexOf
                // gives -1, so the whole name is kept (e.g. "D:\\in\\a.xml" becomes "a.xml").
                string fileNameStr = djFileName.Substring(djFileName.LastIndexOf(@"\") + 1);
                foreach (XmlNode fpNode in fpNodeList)
                {
                    // Reset per order so a message means the current order failed. DjhHex is
                    // cleared here and then set to the current order number once it is read.
                    errorTip = @"";
                    DjhHex = "";
                    sqsl_list.Clear();
                    // An Fp without an Fpt child leaves fpt null, so the next call throws and ends
                    // in the catch block instead of producing a message.
                    XmlNode fpt = fpNode.SelectSingleNode(@"Fpt");
                    XmlNode xsdjybsbz = fpt.SelectSingleNode(@"Xsdjybsbz");
                    // The order number must be present and non-blank; every later message names
                    // it. Each break here ends the whole foreach, not just this order.
                    if (xsdjybsbz == null)
                    {
                        errorTip = string.Format("未找到销售订单流水编号标识项！");
                        break;
                    }
                    else if (xsdjybsbz.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("未找到销售订单流水编号！");
                        break;
                    }
                    string djlsh = fpt.SelectSingleNode(@"Xsdjybsbz").InnerXml;
                    DjhHex = djlsh;
                    // The header Lslvbz value must be exactly "0" or "1" after trimming. It is
                    // kept as hzxxbz and acts as the red/blue switch below: "1" needs a source
                    // invoice code and number and a negative amount, "0" needs a non-negative
                    // amount.
                    XmlNode lslvbz = fpt.SelectSingleNode(@"Lslvbz");
                    if (lslvbz == null)
                    {
                        errorTip = string.Format("编号{0}的订单信息中，未找到零税率标志信息！", djlsh);
                        break;
                    }
                    else if (lslvbz.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("编号{0}的订单信息中，未找到零税率标志！", djlsh);
                        break;
                    }
                    else if (lslvbz.InnerXml.Trim() != "0" && lslvbz.InnerXml.Trim() != "1")
                    {
                        errorTip = String.Format("编号{0}的订单信息中，零税率标志非法！", djlsh);
                        break;
                    }
                    string hzxxbz = fpt.SelectSingleNode(@"Lslvbz").InnerXml;
                    // The Fplydm element must always exist, but its content is only checked when
                    // hzxxbz is "1". In that case it must be non-blank, pass MatchesPattern and be
                    // exactly 12 characters long.
                    XmlNode fplydm = fpt.SelectSingleNode(@"Fplydm");
                    if (fplydm == null)
                    {
                        errorTip = string.Format("编号{0}的订单信息中，未找到红字的发票代码信息！", djlsh);
                        break;
                    }
                    else if (hzxxbz == @"1" && (fplydm.InnerText.Trim() == "" || (fplydm.InnerText.Trim() != "" && !MatchesPattern(fplydm.InnerText.Trim()))))
                    {
                        errorTip = string.Format("编号{0}的订单信息中，红字的发票代码信息非法！", djlsh);
                        break;
                    }
                    else if (hzxxbz == @"1" && fplydm.InnerText.Trim().Length != 12)
                    {
                        errorTip = string.Format("编号{0}的订单信息中，红字的发票代码长度不是12位！", djlsh);
                        break;
                    }

                    string fpdm = fpt.SelectSingleNode(@"Fplydm").InnerXml;
                    // The same rules apply to Fplyhm when hzxxbz is "1", except the length limit
                    // is at most 8 characters rather than exactly 12.
                    XmlNode fplyhm = fpt.SelectSingleNode(@"Fplyhm");
                    if (fplyhm == null)
                    {
                        errorTip = string.Format("编号{0}的订单信息中，未找到红字的发票号码信息！", djlsh);
                        break;
                    }
                    else if (hzxxbz == @"1" && (fplyhm.InnerText.Trim() == "" || (fplyhm.InnerText.Trim() != "" && !MatchesPattern(fplyhm.InnerText.Trim()))))
                    {
                        errorTip = string.Format("编号{0}的订单信息中，红字的发票号码信息非法！", djlsh);
                        break;
                    }
                    else if (hzxxbz == @"1" && fplyhm.InnerText.Trim().Length > 8)
                    {
                        errorTip = string.Format("编号{0}的订单信息中，红字的发票号码长度大于8位！", djlsh);
                        break;
                    }

                    string fphm = fpt.SelectSingleNode(@"Fplyhm").InnerXml;
                    // The source code and number are stored as the blue invoice reference; for
                    // blue orders they are whatever the file holds, possibly empty.
                    InvoiceInfo fpxx = new InvoiceInfo(fplx, "", "");
                    fpxx.blueFpdm = fpdm;
                    fpxx.blueFphm = fphm;

                    #region 检查必须校验的数据
                    // 编码表版本号

                    if (!IsFlbmDisabled())
                    {
                        // This check, and the goods-code branch for each line, only run when
                        // IsFlbmDisabled returns false. The version must then be non-empty and
                        // within MaxVersionByteCount bytes.
                        XmlNode bmbbbhXml = fpt.SelectSingleNode(@"Bmbbbh");
                        if (bmbbbhXml == null)
                        {
                            errorTip = string.Format("编号{0}的订单信息中，未找到编码表版本号！", djlsh);
                            break;
                        }
                        fpxx.bmbbbh = bmbbbhXml.InnerXml;
                        if (fpxx.bmbbbh == "" || ToolUtil.GetByteCount(fpxx.bmbbbh) > MaxVersionByteCount)
                        {
                            errorTip = String.Format("编号{0}的订单信息中，编码表版本号非法！", djlsh);
                            break;
                        }
                    }

                    // 销方税号
                    if (fpt.SelectSingleNode(@"Xfsh") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到销方税号项！", djlsh);
                        break;
                    }
                    // Seller and buyer fields, like the drawer, payee and reviewer below, only
                    // need their element to exist. Empty content is accepted and stored untrimmed
                    // as InnerXml.
                    fpxx.xfsh = fpt.SelectSingleNode(@"Xfsh").InnerXml;

                    // 销方名称
                    if (fpt.SelectSingleNode(@"Xfmc") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到销方名称项！", djlsh);
                        break;
                    }
                    fpxx.xfmc = fpt.SelectSingleNode(@"Xfmc").InnerXml;

                    // 销方地址电话
                    if (fpt.SelectSingleNode(@"Xfdzdh") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到销方地址电话项！", djlsh);
                        break;
                    }
                    fpxx.xfdzdh = fpt.SelectSingleNode(@"Xfdzdh").InnerXml;

                    // 销方银行账号
                    if (fpt.SelectSingleNode(@"Xfyhzh") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到销方银行账号项！", djlsh);
                        break;
                    }
                    fpxx.xfyhzh = fpt.SelectSingleNode(@"Xfyhzh").InnerXml;

                    // 购方税号
                    if (fpt.SelectSingleNode(@"Gfsh") == null)
                    {
                        errorTip = string.Format("编号{0}的订单信息中，未找到购方税号项！", djlsh);
                        break;
                    }
                    fpxx.gfsh = fpt.SelectSingleNode(@"Gfsh").InnerXml;

                    // 购方名称
                    if (fpt.SelectSingleNode(@"Gfmc") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到购方名称项！", djlsh);
                        break;
                    }
                    fpxx.gfmc = fpt.SelectSingleNode(@"Gfmc").InnerXml;

                    // 购方地址电话
                    if (fpt.SelectSingleNode(@"Gfdzdh") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到购方地址电话项！", djlsh);
                        break;
                    }
                    fpxx.gfdzdh = fpt.SelectSingleNode(@"Gfdzdh").InnerXml;

                    // 购方银行账号
                    if (fpt.SelectSingleNode(@"Gfyhzh") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到购方银行账号项！", djlsh);
                        break;
                    }
                    fpxx.gfyhzh = fpt.SelectSingleNode(@"Gfyhzh").InnerXml;

                    // 开票人
                    if (fpt.SelectSingleNode(@"Kpr") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到开票人项！", djlsh);
                        break;
                    }
                    fpxx.kpr = fpt.SelectSingleNode(@"Kpr").InnerXml;

                    // 收款人
                    if (fpt.SelectSingleNode(@"Skr") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到收款人项！", djlsh);
                        break;
                    }
                    fpxx.skr = fpt.SelectSingleNode(@"Skr").InnerXml;

                    // 复核人
                    if (fpt.SelectSingleNode(@"Fhr") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到复核人项！", djlsh);
                        break;
                    }
                    fpxx.fhr = fpt.SelectSingleNode(@"Fhr").InnerXml;

                    // 备注
                    if (fpt.SelectSingleNode(@"Bz") == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到备注项！", djlsh);
                        break;
                    }
                    // The byte limit applies to the trimmed text, but the value stored is the
                    // untrimmed InnerXml.
                    if (ToolUtil.GetByteCount(fpt.SelectSingleNode(@"Bz").InnerText.Trim()) > 130)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，备注长度大于130个字节！", djlsh);
                        break;
                    }
                   
                    fpxx.bz = fpt.SelectSingleNode(@"Bz").InnerXml;

                    // 金额
                    XmlNode jeXML = fpt.SelectSingleNode(@"Je");
                    // Je, Se and Jshj must each exist and parse as decimal. decimal_none is only
                    // scratch output for TryParse, so after Jshj is checked it holds the parsed
                    // total.
                    if (jeXML == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到金额项！", djlsh);
                        break;
                    }
                    decimal decimal_none;
                    if (jeXML.InnerText.Trim() == "" || !Decimal.TryParse(jeXML.InnerText.Trim(), out decimal_none))
                    {
                        errorTip = String.Format("编号{0}的订单信息中，金额为空或内容非法！", djlsh);
                        break;
                    }
                    fpxx.je = fpt.SelectSingleNode(@"Je").InnerXml.Trim();
                    // A red order (hzxxbz "1") must have a minus sign in Je and a blue one ("0")
                    // must not. For example, Lslvbz "1" with Je "-50.00" is red, while Lslvbz "0"
                    // with Je "-50.00" fails.
                    if (fpxx.je.Contains("-") && hzxxbz == @"1")
                    {
                        fpxx.isRed = true;
                    }
                    else if (!fpxx.je.Contains("-") && hzxxbz == @"0")
                    {
                        fpxx.isRed = false;
                    }
                    else
                    {
                        errorTip = String.Format("编号{0}的订单信息中，金额信息和发票类型不满足集成规范，蓝字为非负数字，红字为负数字！", djlsh);
                        break;
                    }

                    // 税额
                    XmlNode seXML = fpt.SelectSingleNode(@"Se");
                    if (seXML == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到税额项！", djlsh);
                        break;
                    }
                    if (seXML.InnerText.Trim() == "" || !Decimal.TryParse(seXML.InnerText.Trim(), out decimal_none))
                    {
                        errorTip = String.Format("编号{0}的订单信息中，税额为空或内容非法！", djlsh);
                        break;
                    }
                    fpxx.se = fpt.SelectSingleNode(@"Se").InnerXml.Trim();

                    // 价税合计
                    XmlNode jshjXML = fpt.SelectSingleNode(@"Jshj");
                    if (jshjXML == null)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，未找到价税合计项！", djlsh);
                        break;
                    }
                    if (jshjXML.InnerText.Trim() == "" || !Decimal.TryParse(jshjXML.InnerText.Trim(), out decimal_none))
                    {
                        errorTip = String.Format("编号{0}的订单信息中，价税合计为空或内容非法！", djlsh);
                        break;
                    }
                    // decimal_none still holds the parsed Jshj, so the test is exact decimal
                    // equality. Je 100.00 with Se 13.00 passes against Jshj 113.00 but fails
                    // against 113.01.
                    if (decimal.Compare(decimal.Add(decimal.Parse(fpxx.je), decimal.Parse(fpxx.se)), decimal_none) != 0)
                    {
                        errorTip = String.Format("编号{0}的订单信息中，金额+税额不等于价税合计！", djlsh);
                        break;
                    }
                    #endregion 检查必须校验的数据

                    if (!String.IsNullOrEmpty(errorTip))
                    {
                        break; //跳出外层循环
                    }

                    #region 明细校验
                    // An order with no Mxxx children gets an empty list and is refused as having
                    // no details.
                    XmlNodeList mxNodeList = fpNode.SelectNodes(@"Mxxx");
                    if (mxNodeList == null || mxNodeList.Count == 0)
                    {
                        errorTip = String.Format(@"编号{0}的订单信息中，订单明细为空！", djlsh);
                        break;
                    }
                    // hjje sums the line amounts for comparison with the header Je. mxrecordnum
                    // counts lines fully accepted.
                    decimal hjje = 0;
                    int mxrecordnum = 0;

                    // Each line becomes a dictionary keyed by InvoiceItemField. Dictionary.Add
                    // throws on a duplicate key, so each key is added exactly once per line in
                    // either branch below.
                    fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                    foreach (XmlNode mx in mxNodeList)
                    {
                        Dictionary<InvoiceItemField, string> mxxx = new Dictionary<InvoiceItemField, string>();

                        //明细 行性质
                        XmlNode hangXingZhi = mx.SelectSingleNode(@"Hxz");
                        // Only the presence of Hxz is required; its value is not stored.
                        if (hangXingZhi == null)
                        {
                            errorTip = String.Format("编号{0}的订单信息中，未找到行性质项！", djlsh);
                            break;
                        }
                        
                        // The goods code, name, zero-rate flag and preferential policy fields are
                        // only read and validated in this branch. Otherwise placeholders keep the
                        // same set of keys.
                        if (!IsFlbmDisabled())
                        {
                            //明细 SPBM
                            XmlNode spbmXML = mx.SelectSingleNode(@"Spbm");
                            if (spbmXML == null)
                            {
                                errorTip = String.Format("编号{0}的订单信息中，未找到商品编码项！", djlsh);
                                break;
                            }
                            string spbm = spbmXML.InnerXml;
                            // Any code that IsValidTaxCode rejects stops the parse for the whole
                            // file.
                            if (!IsValidTaxCode(spbm))
                            {
                                errorTip = String.Format(@"编号{0}的订单信息中，不能转换的自动发票！", djlsh);
                                break;
                            }

                            // 明细 商品名称
                            XmlNode spmcXML = mx.SelectSingleNode(@"Spmc");
                            if (spmcXML == null)
                            {
                                errorTip = String.Format("编号{0}的订单信息中，未找到商品名称项！", djlsh);
                                break;
                            }
                            string spmc = mx.SelectSingleNode(@"Spmc").InnerXml;
                            if (ToolUtil.GetByteCount(spmc) > MaxGoodsNameByteCount)
                            {
                                errorTip = String.Format("编号{0}的订单信息中，商品名称长度大于92个字节！", djlsh);
                                break;
                            }

                            // 明细 零税率标志XML
                            XmlNode lslvbzXML = mx.SelectSingleNode(@"Lslvbz");
                            if (lslvbzXML == null)
                            {
                                errorTip = String.Format("编号{0}的订单信息中，未找到明细零税率标志XML项！", djlsh);
                                break;
                            }
                            string mxLslvbz = mx.SelectSingleNode(@"Lslvbz").InnerXml.ToString();
                            // A blank line flag is allowed and treated as "0"; anything other than
                            // "", "0" or "1" is rejected.
                            if (mxLslvbz != "" && mxLslvbz != "0" && mxLslvbz != "1")
                            {
                                errorTip = String.Format(ResourceStrings.StringTable.GetString(48104), djlsh);
                                break;
                            }
                            if (mxLslvbz == "")
                            {
                                mxLslvbz = "0";
                            }

                            // 明细 优惠政策说明
                            XmlNode yhzcmcXML = mx.SelectSingleNode(ResourceStrings.StringTable.GetString(16902));
                            // The element names for the policy description and flag come from the
                            // string table. The description is limited to MaxGoodsRemarkByteCount
                            // bytes.
                            if (yhzcmcXML == null)
                            {
                                errorTip = String.Format(ResourceStrings.StringTable.GetString(48136), djlsh);
                                break;
                            }
                            string yhzcmc = mx.SelectSingleNode(ResourceStrings.StringTable.GetString(16902)).InnerXml;
                            if (ToolUtil.GetByteCount(yhzcmc) > MaxGoodsRemarkByteCount)
                            {
                                errorTip = String.Format(ResourceStrings.StringTable.GetString(48268), djlsh);
                                break;
                            }

                            // 明细 优惠政策标识
                            XmlNode yhbzXML = mx.SelectSingleNode(ResourceStrings.StringTable.GetString(33826));
                            if (yhbzXML == null)
                            {
                                errorTip = String.Format(ResourceStrings.StringTable.GetString(48300), djlsh);
                                break;
                            }
                            string yhbz = mx.SelectSingleNode(ResourceStrings.StringTable.GetString(33826)).InnerXml;
                            // yhbz may only be "0", "1", empty or one of two string-table values.
                            // The message reports the line as mxrecordnum + 1, so the first line
                            // is reported as 1.
                            if (yhbz != "0" && yhbz != "1" && yhbz != ResourceStrings.StringTable.GetString(6214) && yhbz != ResourceStrings.StringTable.GetString(7596) && yhbz != "")
                            {
                                errorTip = String.Format("编号{0}的订单信息中，行[{1}]的优惠政策标识无效！", djlsh, mxrecordnum + 1);
                                break;
                            }

                            XmlNode mxSlXml = mx.SelectSingleNode(@"Sl");
                            string mxSl = mx.SelectSingleNode(@"Sl").InnerXml;
                            errorTip = ValidateDecimalNodeRequired(djlsh, mxSlXml, @"Sl");
                            if (errorTip != "")
                            {
                                break;
                            }
                            // For codes starting with the string-table prefix, the rate must be
                            // zero. A zero rate then replaces yhbz with a fixed string-table value
                            // before ResolveTaxCodes runs.
                            if (spbm.StartsWith(ResourceStrings.StringTable.GetString(4960)) && Convert.ToDouble(mxSl) != 0)
                            {
                                errorTip = String.Format("编号{0}的订单信息中，明细栏中Sl属性值非法,发票类型与衬票类型信息不匹配", djlsh);
                                break;
                            }
                            if (spbm.StartsWith(ResourceStrings.StringTable.GetString(4960)) && Convert.ToDouble(mxSl) == 0)
                            {
                                yhbz = ResourceStrings.StringTable.GetString(6214);
                            }
                            // ResolveTaxCodes can rewrite yhbz, yhzcmc and mxLslvbz from the rate
                            // text through the ref parameters. Only the adjusted values are stored
                            // in the dictionary.
                            ResolveTaxCodes(mx.SelectSingleNode(@"Sl").InnerXml, ref yhbz, ref yhzcmc, ref mxLslvbz);
                            mxxx.Add(InvoiceItemField.SPBM, spbm);
                            mxxx.Add(InvoiceItemField.SPSM, spmc);
                            mxxx.Add(InvoiceItemField.LSLVBZ, mxLslvbz);
                            mxxx.Add(InvoiceItemField.FP_YHBZDESC, yhzcmc);
                            mxxx.Add(InvoiceItemField.FP_YHBZ, yhbz);
                        }
                        else
                        {
                            // When IsFlbmDisabled is true, fixed placeholders are stored instead,
                            // with LSLVBZ always "0".
                            mxxx.Add(InvoiceItemField.SPSM, "");
                            mxxx.Add(InvoiceItemField.SPBM, "");
                            mxxx.Add(InvoiceItemField.LSLVBZ, "0");
                            mxxx.Add(InvoiceItemField.FP_YHBZDESC, "");
                            mxxx.Add(InvoiceItemField.FP_YHBZ, "");
                        }

                        // 明细 自定义项
                        XmlNode zdyxmXML = mx.SelectSingleNode(@"Zdyxm");
                        // Zdyxm, Ggxh and Dw only need to exist; their raw InnerXml is stored as
                        // is.
                        if (zdyxmXML == null)
                        {
                            errorTip = String.Format("编号{0}的订单信息中，未找到自定义项XML项！", djlsh);
                            break;
                        }
                        mxxx.Add(InvoiceItemField.ZDYLZW, mx.SelectSingleNode(@"Zdyxm").InnerXml);

                        // 明细 规格型号
                        if (mx.SelectSingleNode(@"Ggxh") == null)
                        {
                            errorTip = String.Format("编号{0}的订单信息中，未找到规格型号XML项！", djlsh);
                            break;
                        }
                        mxxx.Add(InvoiceItemField.GGXH, mx.SelectSingleNode(@"Ggxh").InnerXml);

                        // 明细 单位
                        if (mx.SelectSingleNode(@"Dw") == null)
                        {
                            errorTip = String.Format("编号{0}的订单信息中，未找到单位XML项！", djlsh);
                            break;
                        }
                        mxxx.Add(InvoiceItemField.DW, mx.SelectSingleNode(@"Dw").InnerXml);

                        // 明细 数量
                        XmlNode mxSlNode = mx.SelectSingleNode(ResourceStrings.StringTable.GetString(48852));
                        // ValidateDecimalNodeRequired returns "" on success and a message
                        // otherwise. Assigning its result overwrites errorTip, so each call both
                        // checks the value and sets the stop reason.
                        errorTip = ValidateDecimalNodeRequired(djlsh, mxSlNode, ResourceStrings.StringTable.GetString(48852));
                        if (errorTip != "")
                        {
                            break;
                        }
                        mxxx.Add(InvoiceItemField.SL, mx.SelectSingleNode(ResourceStrings.StringTable.GetString(48852)).InnerXml.Trim());

                        // 明细 单价
                        XmlNode mxDjNode = mx.SelectSingleNode(ResourceStrings.StringTable.GetString(48864));
                        errorTip = ValidateDecimalNodeRequired(djlsh, mxDjNode, ResourceStrings.StringTable.GetString(48864));
                        if (errorTip != "")
                        {
                            break;
                        }
                        mxxx.Add(InvoiceItemField.DJ, mx.SelectSingleNode(ResourceStrings.StringTable.GetString(48864)).InnerXml.Trim());

                        // 明细行金额不能为空
                        XmlNode mxJeXml = mx.SelectSingleNode(@"Je");
                        errorTip = ValidateDecimalNodeRequired(djlsh, mxJeXml, @"Je");
                        if (errorTip != "")
                        {
                            break;
                        }
                        if (mxJeXml.InnerXml.Trim() == "")
                        {
                            errorTip = String.Format("编号{0}的订单信息中，明细项目金额为null！", djlsh);
                            break;
                        }
                        string je = mx.SelectSingleNode(@"Je").InnerXml.Trim();
                        // The amount is added to the running total before the rate checks; a line
                        // that fails later still ends the parse, so the partial total is never
                        // used.
                        hjje += Decimal.Parse(je);

                        //明细sl属性检查
                        XmlNode spslXmlNode = mx.SelectSingleNode(@"Sl");
                        errorTip = ValidateDecimalNodeRequired(djlsh, spslXmlNode, @"Sl");
                        if (errorTip != "")
                        {
                            break;
                        }
                        string spslvalue = mx.SelectSingleNode(@"Sl").InnerXml.Trim();
                        double spslint = -1;
                        // The rate must parse as double. For ZYFP_LX.FP_FYFP every line rate must
                        // be 0, so a line rate of 0.13 under that type stops the parse.
                        if (double.TryParse(spslvalue, out spslint))
                        {
                            if (spslint != 0 && zyfplx == ZYFP_LX.FP_FYFP)
                            {
                                errorTip = String.Format("编号{0}的订单信息中，非农产品免税发票，不能有非0的明细税率", djlsh);
                                break;
                            }
                            if (!sqsl_list.Contains(spslint))
                                sqsl_list.Add(spslint);
                            // The rate must equal one of the allowed rates exactly. 0.015 is
                            // rejected even if GetTaxRates returned it. The rate has already been
                            // added to sqsl_list at this point.
                            if (!combinetax1_lv.Contains(spslint) || spslint == 0.015)
                            {
                                errorTip = String.Format("编号{0}的订单信息中，明细栏中Sl属性值非法,发票类型与衬票类型信息不匹配", djlsh);
                                break;
                            }
                        }
                        else
                        {
                            errorTip = String.Format("编号{0}的订单信息中，明细栏中Sl属性值非法,发票类型与衬票类型信息不匹配", djlsh);
                            break;
                        }

                        //明细se属性检查
                        XmlNode seMxxmNode = mx.SelectSingleNode(@"Se");
                        errorTip = ValidateDecimalNodeRequired(djlsh, seMxxmNode, @"Se");
                        if (errorTip != "")
                        {
                            break;
                        }
                        string secvalue = mx.SelectSingleNode(@"Se").InnerXml.Trim();
                        // Red orders mark every line "0". Blue orders give a line with a minus
                        // sign in its amount a different marker from the string table.
                        mxxx.Add(InvoiceItemField.SPJE, je);
                        if (fpxx.isRed)
                        {
                            mxxx.Add(InvoiceItemField.FPHXZ, "0");
                        }
                        else
                        {
                            mxxx.Add(InvoiceItemField.FPHXZ, je.Contains("-") ? ResourceStrings.StringTable.GetString(6246) : "0");
                        }
                        mxxx.Add(InvoiceItemField.SPSL, spslvalue);
                        mxxx.Add(InvoiceItemField.SPSE, secvalue);
                        mxxx.Add(InvoiceItemField.XH, "");
                        // XH is left empty and HSJBZ is a fixed string-table value for every line.
                        mxxx.Add(InvoiceItemField.HSJBZ, ResourceStrings.StringTable.GetString(9866));
                        fpxx.Mxxx.Add(mxxx);

                        // Incremented only after the dictionary is added, so it equals the number
                        // of lines stored.
                        mxrecordnum++;
                    }
                    // A break inside the line loop only leaves that loop; this check carries the
                    // stop out to the order loop.
                    if (errorTip != "")
                    {
                        break;
                    }
                    // 明细校验规则: 不能大于100行
                    if (mxrecordnum > 100)
                    {
                        // 100 lines are accepted and 101 are rejected. The count is only checked
                        // after all lines have been read.
                        errorTip = @"发票明细项目不能大于99行";
                        break;
                    }
                    // Compares the header Je with the summed line amounts, passing 2 to CheckErr.
                    // A mismatch stops the parse with this order's number.
                    if (!CheckErr(fpxx.je, hjje.ToString(), 2, @"发票金额合计和明细行商品金额合计的金额不一致，禁止开票。"))
                    {
                        errorTip = String.Format("编号{0}的订单信息中，发票金额合计和明细行商品金额合计的金额不一致，禁止开票。", djlsh);
                        break;
                    }
                    if (sqsl_list.Count == 1)
                    {
                        // sLv is set only when exactly one distinct rate has been seen so far
                        // across this and earlier orders; otherwise it is left empty. The string
                        // table supplies the number format.
                        fpxx.sLv = sqsl_list[0].ToString(ResourceStrings.StringTable.GetString(7570));
                    }
                    else
                    {
                        fpxx.sLv = "";
                    }
                    // Only an order that reaches this point is wrapped and added, keyed by its
                    // order number and tagged with the bare file name.
                    DeclarationRecord fp = new DeclarationRecord(djlsh);

                    fpxx.xsdjbh = djlsh;
                    fp.File = fileNameStr;
                    fp.Fpxx = fpxx;
                    #endregion 明细校验
                    djfps.Add(fp);
                }
            }
            catch (Exception ex)
            {
                // Load errors, a missing Fpt or Sl node, and parse failures all end here. The
                // message is logged and shown, and the orders accepted before the exception are
                // still returned.
                errorTip = @"解析电子底单文件出错，详细原因：\n" + ex.Message;
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("INP-161218", new string[] { errorTip });
            }
            // Reached on success, after any break, and after the catch block, so the caller always
            // receives a list that is never null.
            return djfps;
        }
    
        #endregion 地方版本电子底单-手动入库

    }
}
