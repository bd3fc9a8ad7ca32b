/*
 * Reads an XML file of electronic sales documents, checks each one and turns the valid ones into
 * Djfp records that carry an InvoiceInfo and its goods lines. ParseDZDjFile walks the document
 * nodes in order, checking for each the header fields, the red-invoice references, seller and
 * buyer details, amounts, and then every goods line. Each goods line's tax rate is matched against
 * the authorised rates parsed from sqslv. A failed check writes a message through hx_Insert, keyed
 * by the document number, and most checks then skip to the next document. Accepted documents are
 * appended to the returned list. An exception stops the import, shows a message box and returns
 * whatever was collected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;

using Alritec.Framework.Plugin.Core.Util;

using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;

using App.Invoicing;
using ResourceStrings;


namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        /// <summary>
        /// Returns the documents that passed every check. errorTip is reset for each document, so
        /// on return it holds one of three things: the last examined document's message, an empty
        /// string when that document passed, or the exception text when loading or reading threw.
        /// fplx goes into each new InvoiceInfo, sqslv supplies the authorised tax rates, and zyfplx
        /// only matters for the TDYS zero-rate rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DeclarationRecord> ParseDZDjFile(InvoiceType2 fplx, string djFileName, out string errorTip, String sqslv, ZYFP_LX zyfplx)
        {
            // The out parameter must be assigned before any return, including the early return for
            // a file that has no documents.
            errorTip = "";

            List<DeclarationRecord> djfpList = new List<DeclarationRecord>();
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            // The authorised rates are parsed once from sqslv and act as the whitelist that each
            // goods line's rate must appear in, further down.
            List<double> slvList = invoiceService.GetTaxRates(sqslv, false, false);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // refers to, so everything has to be inside the file itself.
                xmlDoc.XmlResolver = null;
                // Load throws on a missing file or malformed XML. That lands in the catch at the
                // bottom, which reports the failure and returns the still empty list.
                xmlDoc.Load(djFileName);

                //读取销货单节点
                XmlNodeList djList = xmlDoc.SelectNodes(StringTable.GetString(45186));
                // A file without any document node is logged once with an empty document number,
                // because no number is known yet, and it yields an empty list.
                if (djList == null || djList.Count == 0)
                {
                    errorTip = StringTable.GetString(45248);      //没有可导入的电子单据数据
                    hx_Insert("", errorTip);
                    return djfpList;
                }

                // Holds the distinct line tax rates of the document being read, cleared for each.
                // When it holds exactly one value, that rate becomes fpxx.sLv further down.
                List<double> slvListForCheck = new List<double>();//用作检查电子单据号内部是否包含不同税率的数据

                // Keeps only the text after the last separator from entry 9782. If the separator
                // is absent, LastIndexOf returns -1, the start index becomes 0 and the whole path
                // is kept.
                String fileName = djFileName.Substring(djFileName.LastIndexOf(StringTable.GetString(9782)) + 1);

                foreach (XmlNode xmlNode in djList)
                {
                    // Both values are cleared for each document, so an error or number left over
                    // from the previous document cannot leak into this one's checks or log
                    // entries.
                    errorTip = "";
                    DjhHex = "";
                    slvListForCheck.Clear();

                    XmlNode node;
                    #region 销售单据表头部分
                    // All header fields are read from this child node. Goods lines are read from
                    // the document node itself further down.
                    XmlNode xsdjbhNode = xmlNode.SelectSingleNode(StringTable.GetString(35252));
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(27892));
                    // The document number is checked first. Both of its failures are logged with
                    // an empty number, because there is nothing to identify the document by yet.
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(45344), new object[0]);
                        hx_Insert("", errorTip);
                        continue;
                    }

                    if (node.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format(StringTable.GetString(45400), new object[0]);
                        hx_Insert("", errorTip);
                        continue;
                    }
                    // From here on every log entry carries djh, and DjhHex is set to the same
                    // number for the rest of this document.
                    String djh = xsdjbhNode.SelectSingleNode(StringTable.GetString(27892)).InnerXml;
                    DjhHex = djh;

                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(45458));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(45470), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    if (node.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format(StringTable.GetString(45526), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    // After trimming, the type code must equal entry 2720 or entry 3416. Entry
                    // 3416 is the value that turns on the red-invoice reference checks below and,
                    // together with the amount, sets isRed.
                    if (node.InnerXml.Trim() != StringTable.GetString(2720)
                        && node.InnerXml.Trim() != StringTable.GetString(3416))
                    {
                        errorTip = string.Format(StringTable.GetString(45582), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    String lxdm = xsdjbhNode.SelectSingleNode(StringTable.GetString(45458)).InnerXml;
                    #endregion

                    #region 红票部分
                    // Both red-reference nodes must exist on every document, but their content is
                    // only checked when lxdm is entry 3416.
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(45642));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(45658), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    // For a red document the referenced invoice code must be non-empty and satisfy
                    // MatchesPattern. The inner non-empty test is already implied by the first
                    // operand, so the condition amounts to "empty or not matching".
                    if (lxdm == StringTable.GetString(3416)
                        && (node.InnerText.Trim() == "" ||
                            (node.InnerText.Trim() != "" && !MatchesPattern(node.InnerText.Trim()))))
                    {
                        errorTip = string.Format(StringTable.GetString(45718), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // The referenced code must then be exactly 12 characters after trimming; for
                    // example, 11 or 13 characters are rejected.
                    if (lxdm == StringTable.GetString(3416) && node.InnerText.Trim().Length != 12)
                    {
                        errorTip = string.Format(StringTable.GetString(45780), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    String blueFpdm = xsdjbhNode.SelectSingleNode(StringTable.GetString(45642)).InnerXml;

                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(45852));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(45868), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }


                    // The referenced invoice number gets the same empty and pattern checks as the
                    // referenced code.
                    if (lxdm == StringTable.GetString(3416) && (node.InnerText.Trim() == "" ||
                        (node.InnerText.Trim() != "" && !MatchesPattern(node.InnerText.Trim()))))
                    {
                        errorTip = string.Format(StringTable.GetString(45928), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // Unlike the code, the number only has an upper bound: up to 8 characters
                    // passes and 9 is rejected.
                    if (lxdm == StringTable.GetString(3416) && node.InnerText.Trim().Length > 8)
                    {
                        errorTip = string.Format(StringTable.GetString(45990), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    String blueFphm = xsdjbhNode.SelectSingleNode(StringTable.GetString(45852)).InnerXml;


                    // The InvoiceInfo is built only now, after the basic header checks, so
                    // documents rejected above never create one.
                    InvoiceInfo fpxx = new InvoiceInfo(fplx, "", "");
                    fpxx.blueFpdm = blueFpdm;//红票的发票代码，如果对应蓝票，可以不填，这里直接赋值
                    fpxx.blueFphm = blueFphm;//如果是蓝票，不会报表头错误，因为该值为空，这里直接赋值


                    // The version field and the detailed goods-code checks apply only when
                    // IsFlbmDisabled returns false. Otherwise the goods lines get blank code
                    // fields below.
                    if (!IsFlbmDisabled())
                    {
                        node = xsdjbhNode.SelectSingleNode(StringTable.GetString(33484));
                        if (node == null)
                        {
                            errorTip = string.Format(StringTable.GetString(46056), new object[0]);
                            hx_Insert(djh, errorTip);
                            continue;
                        }

                        fpxx.bmbbbh = node.InnerXml;
                        // An empty version is rejected, and so is one longer than
                        // MaxVersionByteCount bytes. The limit counts bytes as
                        // ToolUtil.GetByteCount reports them, not characters.
                        if (fpxx.bmbbbh == "" || ToolUtil.GetByteCount(fpxx.bmbbbh) > MaxVersionByteCount)
                        {
                            errorTip = string.Format(StringTable.GetString(46112), djh);
                            hx_Insert(djh, errorTip);
                            continue;
                        }
                    }
                    #endregion

                    #region 商购方信息
                    // Seller and buyer fields only have to exist. Their contents are copied as
                    // found, with no length or format check here.
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35306));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46144), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.xfsh = xsdjbhNode.SelectSingleNode(StringTable.GetString(35306)).InnerXml;//销方税号
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35330));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46212), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.xfmc = xsdjbhNode.SelectSingleNode(StringTable.GetString(35330)).InnerXml;//销方名称
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35346));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46272), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.xfdzdh = xsdjbhNode.SelectSingleNode(StringTable.GetString(35346)).InnerXml;//销方地址电话
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35366));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46336), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.xfyhzh = xsdjbhNode.SelectSingleNode(StringTable.GetString(35366)).InnerXml;//销方银行账号

                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35386));//购方税号
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46400), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.gfsh = xsdjbhNode.SelectSingleNode(StringTable.GetString(35386)).InnerXml;
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35444));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46468), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.gfmc = xsdjbhNode.SelectSingleNode(StringTable.GetString(35444)).InnerXml;
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35460));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46528), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.gfdzdh = xsdjbhNode.SelectSingleNode(StringTable.GetString(35460)).InnerXml;
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(35480));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46592), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.gfyhzh = xsdjbhNode.SelectSingleNode(StringTable.GetString(35480)).InnerXml;
                    #endregion

                    #region 金额信息
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(23734));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46656), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.kpr = xsdjbhNode.SelectSingleNode(StringTable.GetString(23734)).InnerXml;
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(23714));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46710), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.skr = xsdjbhNode.SelectSingleNode(StringTable.GetString(23714)).InnerXml;
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(23724));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46764), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.fhr = xsdjbhNode.SelectSingleNode(StringTable.GetString(23724)).InnerXml;
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(23674));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46818), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // The remark is limited to 130 bytes, measured by ToolUtil.GetByteCount on the
                    // trimmed text, so multibyte characters use up the limit faster than their
                    // character count suggests.
                    if (ToolUtil.GetByteCount(node.InnerText.Trim()) > 130)
                    {
                        errorTip = string.Format(StringTable.GetString(46870), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.bz = xsdjbhNode.SelectSingleNode(StringTable.GetString(23674)).InnerXml;
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(23532));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(46928), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    decimal je;
                    // The amount must parse as a decimal, and an empty value is rejected before
                    // parsing is tried. The later decimal.Parse on fpxx.je relies on this check.
                    if (node.InnerText.Trim() == "" || !decimal.TryParse(node.InnerText.Trim(), out je))
                    {
                        errorTip = string.Format(StringTable.GetString(46984), djh);//销货单中金额格式不对
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.je = xsdjbhNode.SelectSingleNode(StringTable.GetString(23532)).InnerXml.Trim();

                    // Amount and type must agree. An amount containing entry 27012 with type 3416
                    // gives a red invoice, and an amount without it with type 2720 gives a blue
                    // one. Both mixed combinations reach the error branch.
                    if (fpxx.je.Contains(StringTable.GetString(27012)) && lxdm == StringTable.GetString(3416))
                    {
                        fpxx.isRed = true;
                    }
                    else if (!fpxx.je.Contains(StringTable.GetString(27012)) && lxdm == StringTable.GetString(2720))
                    {
                        fpxx.isRed = false;
                    }
                    else
                    {
                        errorTip = string.Format(StringTable.GetString(47042), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(23544));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(47074), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    decimal se;
                    // The tax uses the same empty-then-parse test as the amount.
                    if (node.InnerText.Trim() == "" || !decimal.TryParse(node.InnerText.Trim(), out se))
                    {
                        errorTip = string.Format(StringTable.GetString(47130), djh);//税额格式不正确
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    fpxx.se = xsdjbhNode.SelectSingleNode(StringTable.GetString(23544)).InnerXml.Trim();

                    node = xsdjbhNode.SelectSingleNode(StringTable.GetString(33558));
                    if (node == null)
                    {
                        errorTip = string.Format(StringTable.GetString(47188), djh);
                        hx_Insert(djh, errorTip);
                        continue;
                    }

                    decimal jshj;
                    if (node.InnerText.Trim() == "" || !decimal.TryParse(node.InnerText.Trim(), out jshj))
                    {
                        errorTip = string.Format(StringTable.GetString(47244), djh);//价税合计格式不正确
                        hx_Insert(djh, errorTip);

                        continue;
                    }

                    // decimal.Compare ignores trailing zeros, so 100.00 plus 13.00 matches a total
                    // written as 113 or 113.000, while 113.01 is rejected. No rounding tolerance
                    // is allowed here.
                    if (decimal.Compare((decimal.Parse(fpxx.je) + decimal.Parse(fpxx.se)), jshj) != 0)
                    {
                        errorTip = string.Format(StringTable.GetString(47302), djh);//税额+金额<>价税合计
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    #endregion
                    if (!string.IsNullOrEmpty(errorTip))
                    {
                        continue;
                    }

                    XmlNodeList wareList = xmlNode.SelectNodes(StringTable.GetString(47380));
                    if (wareList == null || wareList.Count == 0)
                    {
                        errorTip = string.Format(StringTable.GetString(47452), djh);//货物明细不存在，不符合接口文件格式
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // seHeji sums the tax across goods lines and mxxxCount counts the lines that
                    // were fully accepted. Both start at zero for every document.
                    decimal seHeji = 0;
                    int mxxxCount = 0;

                    fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();

                    // Every failure inside this loop breaks out with errorTip set. The check after
                    // the loop then skips the whole document, so one bad line discards all of that
                    // document's lines.
                    foreach (XmlNode ware in wareList)
                    {
                        // On every path through the loop each field key is added exactly once.
                        // Dictionary.Add would throw on a repeated key, and the outer catch would
                        // then end the import.
                        Dictionary<InvoiceItemField, string> spxx = new Dictionary<InvoiceItemField, string>();//详单项
                        node = ware.SelectSingleNode(StringTable.GetString(32720));
                        if (node == null)
                        {
                            errorTip = string.Format(StringTable.GetString(47568), djh);//商品名称不存在
                            hx_Insert(djh, errorTip);
                            break;
                        }

                        if (!IsFlbmDisabled())
                        {
                            node = ware.SelectSingleNode(StringTable.GetString(32060));
                            if (node == null)
                            {
                                errorTip = string.Format(StringTable.GetString(47696), djh);//商品代码不存在
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            string spdm = node.InnerXml;
                            // The goods code must pass IsValidTaxCode. spdm is kept for the prefix
                            // test on entry 4960 below.
                            if (!IsValidTaxCode(spdm))
                            {
                                errorTip = string.Format(StringTable.GetString(39662), djh);
                                hx_Insert(djh, errorTip);
                                break; ;
                            }

                            node = ware.SelectSingleNode(StringTable.GetString(33798));
                            if (node == null)
                            {
                                errorTip = string.Format(StringTable.GetString(47822), djh);//商品简称不存在
                                hx_Insert(djh, errorTip);
                                break;
                            }

                            string spjc = ware.SelectSingleNode(StringTable.GetString(33798)).InnerXml;

                            // The short name is limited to MaxGoodsNameByteCount bytes, counted
                            // with ToolUtil.GetByteCount.
                            if (ToolUtil.GetByteCount(spjc) > MaxGoodsNameByteCount)
                            {
                                errorTip = string.Format(StringTable.GetString(47948), djh);
                                hx_Insert(djh, errorTip);
                                break; ;
                            }

                            node = ware.SelectSingleNode(StringTable.GetString(33810));
                            if (node == null)
                            {
                                errorTip = string.Format(StringTable.GetString(47974), djh);//关系标志有误
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            string ghmc = ware.SelectSingleNode(StringTable.GetString(33810)).InnerXml.ToString();
                            // The flag may be empty, entry 2720 or entry 3416. An empty flag falls
                            // back to entry 2720, so the stored value is never blank.
                            if (ghmc != "" && ghmc != StringTable.GetString(2720) && ghmc != StringTable.GetString(3416))
                            {
                                errorTip = string.Format(StringTable.GetString(48104), djh);//关系标志有误
                                hx_Insert(djh, errorTip);
                                break; ;
                            }
                            if (ghmc == "")
                            {
                                ghmc = StringTable.GetString(2720);
                            }

                            node = ware.SelectSingleNode(StringTable.GetString(16902));
                            if (node == null)
                            {
                                errorTip = string.Format(StringTable.GetString(48136), djh);//商品规格不存在
                                hx_Insert(djh, errorTip);
                                break;
                            }

                            string spggxh = ware.SelectSingleNode(StringTable.GetString(16902)).InnerXml;

                            // The specification follows the same byte-count rule as the short
                            // name, checked against MaxGoodsRemarkByteCount.
                            if (ToolUtil.GetByteCount(spggxh) > MaxGoodsRemarkByteCount)
                            {
                                errorTip = string.Format(StringTable.GetString(48268), djh);
                                hx_Insert(djh, errorTip);
                                break; ;
                            }

                            node = ware.SelectSingleNode(StringTable.GetString(33826));
                            if (node == null)
                            {
                                errorTip = string.Format(StringTable.GetString(48300), djh);
                                hx_Insert(djh, errorTip);
                                break; ;
                            }

                            string spdw = ware.SelectSingleNode(StringTable.GetString(33826)).InnerXml;
                            // The accepted unit values are empty or entries 2720, 3416, 6214 and
                            // 7596.
                            if (spdw != StringTable.GetString(2720) && spdw != StringTable.GetString(3416) && spdw != StringTable.GetString(6214)
                                && spdw != StringTable.GetString(7596) && spdw != "")
                            {
                                errorTip = string.Format(StringTable.GetString(48428), djh);//商品单位不合规则
                                hx_Insert(djh, errorTip); break;
                            }

                            node = ware.SelectSingleNode(StringTable.GetString(11156));
                            string spsl = ware.SelectSingleNode(StringTable.GetString(11156)).InnerXml;
                            // ValidateDecimalNodeRequired reports through its return value: an
                            // empty string means the node passed, and anything else is the message
                            // to log.
                            errorTip = ValidateDecimalNodeRequired(djh, node, StringTable.GetString(11156));
                            if (errorTip != "")
                            {
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            // Codes starting with entry 4960 must have zero in the value read as
                            // spsl. A non-zero value is rejected, and a zero forces the unit to
                            // entry 6214 before ResolveTaxCodes runs. A blank value is left to the
                            // rate check further down.
                            if (spdm.StartsWith(StringTable.GetString(4960)) && double.TryParse(spsl, out double spslRate) && spslRate != 0)
                            {
                                errorTip = string.Format(StringTable.GetString(38970), djh);
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            if (spdm.StartsWith(StringTable.GetString(4960)) && double.TryParse(spsl, out spslRate) && spslRate == 0)
                            {
                                spdw = StringTable.GetString(6214);
                            }
                            // ResolveTaxCodes receives the same node's text and may rewrite the
                            // unit, specification and flag through its ref parameters, so the
                            // values stored next are the resolved ones.
                            ResolveTaxCodes(ware.SelectSingleNode(StringTable.GetString(11156)).InnerXml, ref spdw, ref spggxh, ref ghmc);
                            spxx.Add(InvoiceItemField.SPDM, spdm);
                            spxx.Add(InvoiceItemField.SPMC, spjc);
                            spxx.Add(InvoiceItemField.GHMC, ghmc);
                            spxx.Add(InvoiceItemField.SPGGXH, spggxh);
                            spxx.Add(InvoiceItemField.SPDW, spdw);
                        }
                        else
                        {
                            // Without the code checks, every line still carries the five code
                            // fields. They are blank except the flag, which gets the same entry
                            // 2720 default as an empty flag above.
                            spxx.Add(InvoiceItemField.SPMC, "");
                            spxx.Add(InvoiceItemField.SPDM, "");
                            spxx.Add(InvoiceItemField.GHMC, StringTable.GetString(2720));
                            spxx.Add(InvoiceItemField.SPGGXH, "");
                            spxx.Add(InvoiceItemField.SPDW, "");
                        }
                        node = ware.SelectSingleNode(StringTable.GetString(48458));
                        if (node == null)
                        {
                            errorTip = string.Format(StringTable.GetString(48470), djh);//商品单价没填写
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        // Unit price, quantity and line amount only have to exist. Their text is
                        // stored untrimmed and is not parsed.
                        spxx.Add(InvoiceItemField.SPDJ, ware.SelectSingleNode(StringTable.GetString(48458)).InnerXml);

                        node = ware.SelectSingleNode(StringTable.GetString(3882));
                        if (node == null)
                        {
                            errorTip = string.Format(StringTable.GetString(48596), djh);//商品数量没填写
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        spxx.Add(InvoiceItemField.SPSL, ware.SelectSingleNode(StringTable.GetString(3882)).InnerXml);

                        node = ware.SelectSingleNode(StringTable.GetString(48722));
                        if (node == null)
                        {
                            errorTip = string.Format(StringTable.GetString(48730), djh);//商品金额没填写
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        spxx.Add(InvoiceItemField.HJJE, ware.SelectSingleNode(StringTable.GetString(48722)).InnerXml);

                        {
                            node = ware.SelectSingleNode(StringTable.GetString(48852));
                            // JE, SE, the tax node 48876, the rate and the tax-inclusive amount
                            // all go through ValidateDecimalNodeRequired before their text is
                            // used.
                            errorTip = ValidateDecimalNodeRequired(djh, node, StringTable.GetString(48852));
                            if (errorTip != "")
                            {
                                hx_Insert(djh, errorTip);
                                break;
                            }
                        }

                        spxx.Add(InvoiceItemField.JE, ware.SelectSingleNode(StringTable.GetString(48852)).InnerXml.Trim());

                        node = ware.SelectSingleNode(StringTable.GetString(48864));
                        errorTip = ValidateDecimalNodeRequired(djh, node, StringTable.GetString(48864));
                        if (errorTip != "")
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        spxx.Add(InvoiceItemField.SE, ware.SelectSingleNode(StringTable.GetString(48864)).InnerXml.Trim());

                        node = ware.SelectSingleNode(StringTable.GetString(48876));
                        errorTip = ValidateDecimalNodeRequired(djh, node, StringTable.GetString(48876));
                        if (errorTip != "")
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }

                        // The tax text is also refused when blank, so decimal.Parse below only
                        // sees text that passed this test and the required-decimal check.
                        if (node.InnerXml.Trim() == "")
                        {
                            errorTip = string.Format(StringTable.GetString(48888), djh);
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        string hjse = ware.SelectSingleNode(StringTable.GetString(48876)).InnerXml.Trim();

                        // Running total of line tax in decimal. For lines of 13.00 and 6.50 it
                        // reaches 19.50, and this total is what CheckErr receives after the loop.
                        seHeji = decimal.Add(seHeji, decimal.Parse(hjse));

                        node = ware.SelectSingleNode(StringTable.GetString(11156));
                        errorTip = ValidateDecimalNodeRequired(djh, node, StringTable.GetString(11156));
                        if (errorTip != "")
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        string slv = ware.SelectSingleNode(StringTable.GetString(11156)).InnerXml.Trim();
                        double slvInDouble = -1;

                        // A rate that does not parse as a double is rejected with the same message
                        // as an unauthorised rate.
                        if (double.TryParse(slv, out slvInDouble))
                        {
                            // For the TDYS invoice kind, only a rate of zero is allowed.
                            if (slvInDouble != 0 && zyfplx == ZYFP_LX.TDYS)
                            {
                                errorTip = string.Format(StringTable.GetString(44744), djh);//授权与电子单据税率不一致
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            // The rate is recorded before the authorisation test, so a rejected
                            // rate is still counted in slvListForCheck.
                            if (!slvListForCheck.Contains(slvInDouble))
                            {
                                slvListForCheck.Add(slvInDouble);//用于检查是否是有多个税率
                            }
                            // The rate must appear in the authorised list from sqslv, and 0.015 is
                            // refused even when it is listed. Contains uses exact double equality,
                            // so a parsed value matches only an identical double in the list.
                            if (!slvList.Contains(slvInDouble) || slvInDouble == 0.015)
                            {
                                errorTip = string.Format(StringTable.GetString(38970), djh);//销票未授权该税率
                                hx_Insert(djh, errorTip);
                                break;
                            }
                        }
                        else
                        {
                            errorTip = string.Format(StringTable.GetString(38970), djh);
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        node = ware.SelectSingleNode(StringTable.GetString(17470));
                        errorTip = ValidateDecimalNodeRequired(djh, node, StringTable.GetString(17470));
                        if (errorTip != "")
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        string hshj = ware.SelectSingleNode(StringTable.GetString(17470)).InnerXml.Trim();

                        // HSBZ receives the line tax text. HSJBZ is entry 2720 on red invoices. On
                        // blue ones it is entry 6246 when that tax text contains entry 27012, and
                        // entry 2720 otherwise.
                        spxx.Add(InvoiceItemField.HSBZ, hjse);
                        if (fpxx.isRed)//如果是红票，含税标志显示为否
                        {
                            spxx.Add(InvoiceItemField.HSJBZ, StringTable.GetString(2720));
                        }
                        else
                        {
                            spxx.Add(InvoiceItemField.HSJBZ, hjse.Contains(StringTable.GetString(27012)) ?
                                                 StringTable.GetString(6246) : StringTable.GetString(2720));
                        }


                        // SL keeps the rate text as written rather than the parsed double. SPBM is
                        // always blank here, and SPSM is fixed to entry 9866.
                        spxx.Add(InvoiceItemField.SL, slv);
                        spxx.Add(InvoiceItemField.HSJJE, hshj);//含税金额
                        spxx.Add(InvoiceItemField.SPBM, "");
                        spxx.Add(InvoiceItemField.SPSM, StringTable.GetString(9866));

                        fpxx.Mxxx.Add(spxx);

                        // Only lines that reached the end of the loop are counted, so the count
                        // equals fpxx.Mxxx.Count.
                        mxxxCount++;
                    }
                    // errorTip is non-empty here only when the goods loop broke, and that drops
                    // the whole document.
                    if (errorTip != "")
                    {
                        continue;
                    }

                    // A document may have at most 100 goods lines: 100 passes, while 101 is logged
                    // with entry 49014 and skipped.
                    if (mxxxCount > 100)
                    {
                        hx_Insert(djh, StringTable.GetString(49014));
                        continue;
                    }
                    // CheckErr is given the header tax, the summed line tax, 2 and entry 49062.
                    // A false result logs entry 49074 and skips the document.
                    if (!CheckErr(fpxx.se, seHeji.ToString(), 2, StringTable.GetString(49062)))
                    {
                        hx_Insert(djh, string.Format(StringTable.GetString(49074), djh));//明细中税额的和与票税额的和不相等,请检查或咨询税控服务商。
                        continue;
                    }


                    // sLv is filled only when exactly one distinct rate has been recorded, and
                    // that rate is formatted with entry 7570. With two or more rates, or none, sLv
                    // is left empty.
                    if (slvListForCheck.Count == 1)
                    {
                        fpxx.sLv = slvListForCheck[0].ToString((StringTable.GetString(7570)));
                    }
                    else
                    {
                        fpxx.sLv = "";
                    }

                    // A document becomes a Djfp only after every check above has passed. It
                    // carries the number, the file name without its path, and the filled
                    // InvoiceInfo.
                    DeclarationRecord djfp = new DeclarationRecord(djh);

                    fpxx.xsdjbh = djh;
                    djfp.File = fileName;
                    djfp.Fpxx = fpxx;

                    djfpList.Add(djfp);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while reading a document, ends the whole
                // import. The message is logged, shown in a box and left in errorTip. Documents
                // accepted before the exception stay in the returned list.
                errorTip = StringTable.GetString(40352) + ex.Message;
                log.Error(ex.Message);
                MessageManager.ShowMsgBox(StringTable.GetString(33140), new string[] { errorTip }); //"导入失败！出现不可恢复的异常情况"
            }

            // Only accepted documents are returned. Rejected ones are known only through the
            // hx_Insert entries.
            return djfpList;
        }
    }
}
