/*
 * Turns a sales-document XML file into draft invoices, checking each document in file order and
 * stopping at the first error. ParseDjFileManual loads the file and compares the declared Count
 * with the actual DATA nodes. For each document it reads the buyer fields, the code-table version
 * when required, the goods type and every item line, and builds an InvoiceInfo whose item lines
 * are dictionaries keyed by InvoiceItemField. IsFlbmDisabled decides whether the goods-code fields
 * are required, and the rates parsed from sqslv gate every item rate. Errors travel out through
 * errorTip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using App.Invoicing;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {

        /// <summary>
        /// 根据XML文件解析成对象
        /// </summary>
        /// <param name="fplx">发票类型</param>
        /// <param name="djFileName">xml文件名称</param>
        /// <param name="errorTip">解析过程中的错误提示</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DeclarationRecord> ParseDjFileManual(InvoiceType2 fplx, string djFileName, out string errorTip, string sqslv,ZYFP_LX zyfplx)
        {
            // An empty errorTip means success; every failure path below sets it to a non-empty
            // message before leaving a loop or returning.
            errorTip = "";
            // Documents are appended as they pass, so on an error the caller gets the documents
            // parsed before the failing one along with errorTip.
            List<DeclarationRecord> list = new List<DeclarationRecord>();
            InvoiceDataMapper helper= new InvoiceDataMapper();
            // The authorized rate list built from sqslv; every parsed item rate must appear in it,
            // and the goods-type check below also consults it.
            List<double> sqsllist= helper.GetTaxRates(sqslv, false, false);

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver the loader does not fetch external resources, such as DTDs or
                // entities, that the file references.
                doc.XmlResolver = null;
                doc.Load(djFileName);

                int dqszfsl = 0;
                // When goods-code handling is on, a missing XSDJ node gets its own message.
                // Otherwise a missing node falls through to the DATA lookup below, which reports
                // that no documents were found.
                if (!IsFlbmDisabled())
                {
                    XmlNode node = doc.SelectSingleNode("business/body/datas/XSDJ");
                    if (node == null)
                    {
                        errorTip = "不存在节点：business/body/datas/XSDJ";
                        return list;
                    }
                }

                XmlNode zsfsl = doc.SelectSingleNode("business/body/Count");
                if (zsfsl != null && zsfsl.InnerXml != "")
                {
                    // If Count is missing, empty or not an integer, dqszfsl stays 0. A file with
                    // DATA nodes then fails the count comparison; for example, 3 DATA nodes
                    // against 0 gives the count-mismatch error.
                    int.TryParse(zsfsl.InnerXml, out dqszfsl);
                }

                XmlNodeList nodeList = doc.SelectNodes("business/body/datas/XSDJ/DATA");
                if (nodeList == null || nodeList.Count == 0)
                {
                    errorTip = "找不到任何单据数据";
                    return list;
                }
                if (nodeList.Count != dqszfsl)
                {
                    errorTip = "实发单据数量与【单据总数量】不相符";
                    return list;
                }
                List<double> sllist = new List<double>();

                // Keeps only the part after the last backslash. With no backslash, LastIndexOf
                // returns -1 and the +1 makes it 0, so the whole path is kept.
                string Filename = djFileName.Substring(djFileName.LastIndexOf("\\") + 1);
                foreach (XmlNode dataNode in nodeList)
                {
                    // sllist collects the distinct item rates of the current document only, so it
                    // is reset for each DATA node.
                    sllist.Clear();
                    XmlNode node = dataNode.SelectSingleNode("XSDJBH");
                    if (node == null)
                    {
                        errorTip = string.Format("不存在节点：{0}", "XSDJBH");
                        // Breaking the outer loop here skips the catch and returns the documents
                        // already added, together with this message.
                        break;
                    }

                    // The bill number is checked after trimming, but billid below keeps the
                    // untrimmed text.
                    if (node.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("单据编号为空", new object[0]);
                        break;
                    }

                    string billid = dataNode.SelectSingleNode("XSDJBH").InnerXml;
                    // Each document gets a fresh InvoiceInfo, so the invoice kind set by earlier
                    // documents never carries over.
                    InvoiceInfo fp = new InvoiceInfo(fplx,"",""); 
  

                    node = dataNode.SelectSingleNode("GFMC");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}",billid,"GFMC");
                        break;
                    }
                    fp.gfmc = dataNode.SelectSingleNode("GFMC").InnerXml;

                    node = dataNode.SelectSingleNode("GFSH");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}", billid, "GFSH");
                        break;
                    }
                    fp.gfsh =dataNode.SelectSingleNode("GFSH").InnerXml;
                    node = dataNode.SelectSingleNode("GFYHZH");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}", billid, "GFYHZH");
                        break;
                    }
                    fp.gfyhzh = dataNode.SelectSingleNode("GFYHZH").InnerXml;
                    node = dataNode.SelectSingleNode("GFDZDH");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}", billid, "GFDZDH");
                        break;
                    }
                    fp.gfdzdh = dataNode.SelectSingleNode("GFDZDH").InnerXml;
                    node = dataNode.SelectSingleNode("BZ");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}", billid, "BZ");
                        break;
                    }
                    fp.bz = dataNode.SelectSingleNode("BZ").InnerXml;
                    node = dataNode.SelectSingleNode("FHR");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}", billid, "FHR");
                        break;
                    }
                    fp.fhr = dataNode.SelectSingleNode("FHR").InnerXml;
                    node = dataNode.SelectSingleNode("SKR");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}", billid, "SKR");
                        break;
                    }
                    fp.skr = dataNode.SelectSingleNode("SKR").InnerXml;

                    if (!IsFlbmDisabled())
                    {
                        node = dataNode.SelectSingleNode("BMBBBH");
                        if (node == null)
                        {
                            errorTip = string.Format("{0}不存在节点：{1}", billid, "BMBBBH");
                            break;
                        }
                        fp.bmbbbh = dataNode.SelectSingleNode("BMBBBH").InnerXml;
                        // The version number must be non-empty and its byte count, as measured by
                        // ToolUtil.GetByteCount, must not exceed MaxVersionByteCount.
                        if (fp.bmbbbh == "" || ToolUtil.GetByteCount(fp.bmbbbh) > MaxVersionByteCount)
                        {
                            errorTip = string.Format("{0}编码表版本号不合法,请核查！", billid);
                            break;
                        }
                    }
                    
                    node = dataNode.SelectSingleNode("HYLX");
                    if (node == null)
                    {
                        errorTip = string.Format("{0}不存在节点：{1}", billid, "HYLX");
                        break;

                    }
                    // A document of the 废旧物质 goods type is accepted only when the authorized rates
                    // include 1 or 0.015.
                    if (dataNode.SelectSingleNode("HYLX").InnerXml == "废旧物质")
                    {
                        if (!sqsllist.Contains(1) && !sqsllist.Contains(0.015))
                        {
                            errorTip = string.Format("发票【{0}】的适用税率不是单据对应的税率", billid);
                            break;
                        }
                    }
                   
                    string hytype = dataNode.SelectSingleNode("HYLX").InnerXml;
                    // A 成品油 document needs FLBM_lock.isCes() to be true and zyfplx to be HY or
                    // CPY. Only then is the invoice kind set to CPY; otherwise the document is
                    // rejected.
                    if (hytype == "成品油")
                    {
                        if(!FLBM_lock.isCes())
                        {                                                                     
                            errorTip = string.Format("发票【{0}】为成品油发票，请确认是否满足相应条件,确认满足后请在【设置】——【扩展功能】——【超级某种开关】中开启【开具成品油发票】的功能！", billid);
                            break;
                        }
                        else
                        {
                            if (!(zyfplx==ZYFP_LX.HY || zyfplx== ZYFP_LX.CPY))
                            {
                                errorTip = string.Format("发票【{0}】为成品油发票，只能作用于普通发票或者空白农产品发票", billid);
                                break;
                            }
                            else
                            {
                                fp.zyfpLx = ZYFP_LX.CPY;
                            }
                        }
                    }


                    // When a document has no XSDJMX children, SelectNodes returns an empty list
                    // rather than null, so the count refuses such a document.
                    XmlNodeList nodeList1 = dataNode.SelectNodes("DGXX/XSDJMX");
                    if (nodeList1 == null || nodeList1.Count == 0)
                    {
                        errorTip = string.Format("发票【{0}】不存在清单详细信息", billid);
                        break;
                    }
                    fp.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                    // A break inside this loop leaves only the item loop; the check on errorTip
                    // after the loop then stops the outer loop as well.
                    foreach (XmlNode nodei in nodeList1)
                    {

                        Dictionary<InvoiceItemField, string> dic = new Dictionary<InvoiceItemField, string>();

                        node = nodei.SelectSingleNode("HWMC");
                        if (node == null)
                        {
                            errorTip = string.Format("发票【{0}】不存在清单详细信息HWMC节点", billid);
                            break;
                        }
                        dic.Add(InvoiceItemField.SPMC, node.InnerXml);

                        node = nodei.SelectSingleNode("SKDW");
                        if (node == null)
                        {
                            errorTip = string.Format("发票【{0}】不存在清单详细信息SKDW节点", billid);
                            break;
                        }
                        dic.Add(InvoiceItemField.SKDW, nodei.SelectSingleNode("SKDW").InnerXml);

                        node = nodei.SelectSingleNode("GGXH");
                        if (node == null)
                        {
                            errorTip = string.Format("发票【{0}】不存在清单详细信息GGXH节点", billid);
                            break;
                        }
                        dic.Add(InvoiceItemField.GGXH, nodei.SelectSingleNode("GGXH").InnerXml);

                        node = nodei.SelectSingleNode("PH");
                        if (node == null)
                        {
                            errorTip = string.Format("发票【{0}】不存在清单详细信息PH节点", billid);
                            break;
                        }
                        dic.Add(InvoiceItemField.PH, nodei.SelectSingleNode("PH").InnerXml);

                        // With goods codes enabled, each item must carry SPBM, QYMC, ZXBM, YHZCBS,
                        // YHZCBS_FL and HYLX, and each is checked before anything is added to the
                        // dictionary.
                        if (!IsFlbmDisabled())
                        {
                            node = nodei.SelectSingleNode("SPBM");
                            if (node == null)
                            {
                                errorTip = string.Format("发票【{0}】不存在清单详细信息SPBM节点", billid);
                                break;
                            }
                            string spbm = node.InnerXml;
                            if (!IsValidTaxCode(spbm))
                            {
                                errorTip = string.Format("发票【{0}】商品编码不合法", billid);
                                break;
                            }
                            node = nodei.SelectSingleNode("QYMC");
                            if (node == null)
                            {
                                errorTip = string.Format("发票【{0}】不存在清单详细信息QYMC节点", billid);
                                break;
                            }
                            string qymc = node.InnerXml;
                            if (ToolUtil.GetByteCount(qymc) > MaxGoodsNameByteCount)
                            {
                                errorTip = string.Format("发票【{0}】扩展名称不合法", billid);
                                break;
                            }

                            node = nodei.SelectSingleNode("ZXBM");
                            if (node == null)
                            {
                                errorTip = string.Format("发票【{0}】不存在清单详细信息ZXBM节点", billid);
                                break;
                            }
                            string zxbm = nodei.SelectSingleNode("ZXBM").InnerXml;
                            // The zero-rate flag may only be empty, "0" or 废旧物质; an empty value is
                            // then normalized to "0".
                            if(zxbm!="" && zxbm!= "0" && zxbm != "废旧物质")
                            {
                                errorTip= string.Format("发票【{0}】零税率标志不合法，只能为空，0，免税", billid);
                                break;
                            }

                            if(zxbm == "")
                            {
                                zxbm = "0";
                            }
                            node = nodei.SelectSingleNode("YHZCBS");
                            if (node == null)
                            {
                                errorTip = string.Format("发票【{0}】不存在清单详细信息YHZCBS节点", billid);
                                break;
                            }
                            string yhzcbs = nodei.SelectSingleNode("YHZCBS").InnerXml;
                            if (ToolUtil.GetByteCount(yhzcbs) > MaxGoodsRemarkByteCount)
                            {
                                errorTip = string.Format("发票【{0}】优惠标识名称不合法", billid);
                                break;
                            }
                            node = nodei.SelectSingleNode("YHZCBS_FL");
                            if (node == null)
                            {
                                errorTip = string.Format("发票【{0}】不存在清单详细信息YHZCBS_FL节点", billid);
                                break;
                            }
                            string yhzcbs_fl = nodei.SelectSingleNode("YHZCBS_FL").InnerXml;
                            // The allowed classification values are empty, "0", 废旧物质, 成品油 and 不征税.
                            if (yhzcbs_fl != "" && yhzcbs_fl != "0" && yhzcbs_fl != "废旧物质" && yhzcbs_fl != "成品油" && yhzcbs_fl != "不征税" && yhzcbs_fl != "")
                            {
                                errorTip = string.Format("发票【{0}】优惠标识分类标志不合法", billid);
                                break;
                            }

                            node = nodei.SelectSingleNode("HYLX");
                            string hylx= node == null ? "" : node.InnerXml;
                            // Check_CDATA's return value replaces errorTip; an empty result is
                            // treated as success, and only then does parsing continue.
                            errorTip = CheckNodeNoDot(billid, node, "HYLX");
                            if (errorTip != "")
                            {
                                break;
                            }
                            // These codes are rejected on a ZYFP invoice. TrimEnd removes trailing
                            // zeros only, so "30405070" becomes "3040507" and matches, while
                            // "3040507" with a nonzero digit appended does not.
                            if ((spbm.StartsWith("1081400") || spbm.TrimEnd('0') == "3040507") && fplx == InvoiceType2.ZYFP)
                            {
                                errorTip = string.Format("发票【{0}】的适用税率不是单据对应的税率", billid);
                                break;
                            }
                            // The item HYLX text is read as the rate here. Because of
                            // short-circuiting it is parsed only for codes starting with 1081400,
                            // and text that is not a number throws a FormatException, which the
                            // outer catch turns into a parse error.
                            if (spbm.StartsWith("1081400")&& Convert.ToDouble(hylx)!=0)
                            {
                                errorTip = string.Format("发票【{0}】的适用税率不是单据对应的税率", billid);
                                break;
                            }

                            // Codes starting with 1081400 that reach this point have a zero rate,
                            // and they are classified as 成品油.
                            if (spbm.StartsWith("1081400") && Convert.ToDouble(hylx) == 0)
                            {
                                yhzcbs_fl = "成品油";
                            }

                            // ResolveTaxCodes receives the item rate text and may rewrite the
                            // classification, the remark and the zero-rate flag through ref before
                            // they are stored.
                            ResolveTaxCodes(nodei.SelectSingleNode("HYLX").InnerXml, ref yhzcbs_fl, ref yhzcbs, ref zxbm);
                            dic.Add(InvoiceItemField.SPBM, spbm);
                            dic.Add(InvoiceItemField.QYSPMC, qymc);
                            // The keys are stored as written here: the zero-rate flag goes under
                            // YHZCBS_FL and the classification goes under YHZCLX.
                            dic.Add(InvoiceItemField.YHZCBS_FL, zxbm);
                            dic.Add(InvoiceItemField.YHZCBS, yhzcbs);
                            dic.Add(InvoiceItemField.YHZCLX, yhzcbs_fl);
                        }
                        else
                        {
                            // With goods codes disabled, the same keys are filled with defaults,
                            // so every item dictionary has the same shape either way.
                            dic.Add(InvoiceItemField.QYSPMC, "");
                            dic.Add(InvoiceItemField.SPBM, "");
                            dic.Add(InvoiceItemField.YHZCBS_FL, "0");
                            dic.Add(InvoiceItemField.YHZCBS, "");
                            dic.Add(InvoiceItemField.YHZCLX, "");
                        }


                        node = nodei.SelectSingleNode("HSJBZ");
                        errorTip = CheckNodeNoDot(billid, node, "HSJBZ");
                        if (errorTip != "")
                        {
                            break;
                        }
                        // An empty tax-inclusive flag defaults to "0". A value containing '?' is
                        // rejected with the message about replaced special characters.
                        string hsjbz = node.InnerXml.Trim();
                        if (hsjbz == "")
                        {
                            hsjbz = "0";
                        }
                        else
                        {
                            if (hsjbz.Contains("?"))
                            {
                                errorTip = "单据特殊字符（*）被替换为空格" +
                                    "\n若要开具含特殊字符（*）的发票," +
                                    "\n请使用“批量开票导入模板”或手动开具";
                                break;
                            }
                        }


                        node = nodei.SelectSingleNode("DW");
                        errorTip = CheckNodeNoDot(billid, node, "DW");
                        if (errorTip != "")
                        {
                            break;
                        }
                        // A unit of "0" is stored as an empty string; any other value is stored
                        // trimmed.
                        dic.Add(InvoiceItemField.DW, node.InnerXml.Trim() == "0" ? "" : nodei.SelectSingleNode("DW").InnerXml.Trim());

                        node = nodei.SelectSingleNode("JLDW");
                        errorTip = CheckNodeNoDot(billid, node, "JLDW");
                        if (errorTip != "")
                        { 
                            break;
                        }
                        dic.Add(InvoiceItemField.JLDW, node.InnerXml.Trim() == "0" ? "" : nodei.SelectSingleNode("JLDW").InnerXml.Trim());

                        node = nodei.SelectSingleNode("SL");
                        errorTip = CheckNodeNoDot(billid, node, "SL");
                        if (errorTip != "")
                        {
                            break;
                        }

                        // SL must be non-empty after trimming. The trimmed text is stored as SPSL,
                        // and it also decides the SL_BZ flag below.
                        if (node.InnerXml.Trim() == "")
                        {
                            errorTip = string.Format("发票【{0}】清单详细信息SL节点为空",billid);
                            break;
                        }
                        string Slv= nodei.SelectSingleNode("SL").InnerXml.Trim();

                        // This repeats the HYLX check so that it also runs when goods codes are
                        // disabled and the earlier check was skipped.
                        node = nodei.SelectSingleNode("HYLX");
                        errorTip = CheckNodeNoDot(billid, node, "HYLX");
                        if (errorTip != "")
                        {
                            break;
                        }

                        // DJ holds the item's HYLX text, which is used as the item's tax rate from
                        // here on and stored under SLV.
                        string DJ = nodei.SelectSingleNode("HYLX").InnerXml.Trim();
                       

                        double slv = -1;
                        if (double.TryParse(DJ, out slv))
                        {
                            // When zyfplx is CES, any nonzero item rate is rejected.
                            if(slv!=0 && zyfplx== ZYFP_LX.CES)
                            {
                                errorTip = string.Format("发票【{0}】是成品油零售时，单据的税率存在错误，只能为13%",billid);
                                break;
                            }

                            // A 0.015 rate requires the document goods type to be 废旧物质. The
                            // comparison is exact, and it matches because the text "0.015" parses
                            // to the same double as the literal.
                            if (slv == 0.015 && hytype != "废旧物质")
                            {
                                errorTip = string.Format("发票【{0}】的回收类型错误，当前税率为1.5%，回收类型只能为废旧类型", billid);
                                break;
                            }

                            if (slv == 0.05 && hytype== "废旧物质" && fplx== InvoiceType2.PTFP)
                            {
                                errorTip = string.Format("发票【{0}】的回收类型错误，当前税率为5%，回收类型不能为废旧物质", billid);
                                break;
                            }

                            // The first 0.015 废旧物质 item switches a PTFP or HY invoice to PTFP. If
                            // a later item is 0.05 废旧物质, the kind is then PTFP rather than ZZSZYFP
                            // or HY, so the 票种不一致 error follows.
                            if (slv == 0.015 && hytype == "废旧物质")
                            {
                                if (fp.zyfpLx == ZYFP_LX.PTFP || fp.zyfpLx == ZYFP_LX.HY)
                                {
                                    fp.zyfpLx = ZYFP_LX.PTFP;
                                }
                                else
                                {
                                    errorTip = string.Format("发票【{0}】的票种不一致", billid);
                                    break;
                                }
                            }

                            // This is the mirror of the rule above: a 0.05 废旧物质 item moves a
                            // ZZSZYFP or HY invoice to ZZSZYFP and rejects any other kind.
                            if (slv == 0.05 && hytype == "废旧物质")
                            {
                                if (fp.zyfpLx == ZYFP_LX.ZZSZYFP || fp.zyfpLx == ZYFP_LX.HY)
                                {
                                    fp.zyfpLx = ZYFP_LX.ZZSZYFP;
                                }
                                else
                                {
                                    errorTip = string.Format("发票【{0}】的票种不一致", billid);
                                    break;
                                }
                            }

                            // The rate is recorded before the check below; if that check fails,
                            // the loop breaks anyway, so the extra entry is never used.
                            if (!sllist.Contains(slv))
                            {
                                sllist.Add(slv);
                            }

                            // Rejects a rate that is not authorized, a zero rate on ZYFP, a
                            // ZZSZYFP invoice whose rate is not 0.05, and a PTFP invoice whose
                            // rate is not 0.015. A kind set by an earlier item therefore binds
                            // every later item.
                            if (!sqsllist.Contains(slv)
                                || (slv == 0 && fplx == InvoiceType2.ZYFP)
                                || (fp.zyfpLx == ZYFP_LX.ZZSZYFP && slv != 0.05)
                                || (fp.zyfpLx == ZYFP_LX.PTFP && slv != 0.015))
                            {
                                errorTip = string.Format("发票【{0}】的适用税率不是单据对应的税率", billid);
                                 break;
                            }
                        }
                        else
                        {
                            // A rate that does not parse as a number gets the same wrong-rate
                            // message as an unauthorized rate.
                            errorTip = string.Format("发票【{0}】的适用税率不是单据对应的税率", billid);
                             break;
                        }
                         
                        dic.Add(InvoiceItemField.SPSL, Slv);
                        // SL_BZ is "1" when the quantity text contains '?', and "0" otherwise.
                        dic.Add(InvoiceItemField.SL_BZ, Slv.Contains("?") ? "1" : "0");
                        dic.Add(InvoiceItemField.SLV, DJ);
                        // Unit price and amount are left empty, and every item gets the fixed
                        // line-type code FPHXZ04.
                        dic.Add(InvoiceItemField.DJ, "");
                        dic.Add(InvoiceItemField.JE, "");
                        dic.Add(InvoiceItemField.FPHXZ, "FPHXZ04");
                        dic.Add(InvoiceItemField.HSJBZ, hsjbz);
                        fp.Mxxx.Add(dic);

                    }

                    // Catches a break from the item loop, so a document with a bad item is neither
                    // finished nor added.
                    if (errorTip != "")
                    {
                        break;
                    }

                    // A rate is set at invoice level only when all items share exactly one rate.
                    // Mixed rates, or no items at all, leave it empty.
                    if(sllist.Count == 1)
                    {
                        fp.sLv = sllist[0].ToString();
                    }
                    else
                    {
                        fp.sLv = "";
                    }

                    // The result wraps the invoice with its bill number and the source file name,
                    // and the bill number is also written into the invoice.
                    DeclarationRecord djfp = new DeclarationRecord(billid);

                    djfp.File = Filename;
                    fp.xsdjbh = billid;
                    djfp.Fpxx = fp;
                    list.Add(djfp);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a load failure or a numeric conversion error, ends
                // parsing. The message is prefixed and logged, and the documents already added are
                // still returned.
                errorTip ="解析错误："+ ex.Message;
                log.Error(ex.Message);
            }
            return list;
        }



    }
}
