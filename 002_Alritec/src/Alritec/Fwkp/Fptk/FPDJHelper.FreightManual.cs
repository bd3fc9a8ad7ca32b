/*
 * Turns a freight voucher XML file into invoice records, and records failed write-off entries in a
 * shared import result document. ParseHYDjFileManual loads the file and reads the root dj element.
 * It checks header fields and then each qdmx item line in a fixed order, and stops at the first
 * problem, leaving its message in errorTip. Only a voucher that passes every check is wrapped in a
 * Djfp and returned, so an empty list with a non-empty errorTip means failure. hx_Insert writes
 * into the static AutoImport.xmlDocument and AutoImport.xmlRoot, which must already be set before
 * it is called.
 */
using System;
using System.Collections.Generic;
using Alritec.Fwkp.Fptk.Form;
using System.Xml;
using App.Invoicing;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        /// <summary>
        /// Adds one HYZF record for a failed write-off entry to the shared import document. Only
        /// HYDJH, zt and cwxx get values; the other children stay empty so every record has the
        /// same fields in the same order.
        /// </summary>
        public void hx_Insert(string hxdjh, string hxerror)
        {
            //数据插入
            System.Xml.XmlNode xml_parent = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("HYZF");
            // The parent is attached before its children are filled, which is harmless because the
            // DOM is live and the children show up under it wherever it sits.
            Alritec.Fwkp.Fptk.Form.AutoImport.xmlRoot.AppendChild(xml_parent);
            System.Xml.XmlElement xml_item1 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("HYDJH");
            // A null or empty hxdjh leaves HYDJH as an empty element rather than omitting it.
            if (hxdjh != null && hxdjh != "")
                xml_item1.InnerText = hxdjh;
            xml_parent.AppendChild(xml_item1);
            System.Xml.XmlElement xml_item2 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("XXLY");
            xml_parent.AppendChild(xml_item2);
            System.Xml.XmlElement xml_item3 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("FPZL");
            xml_parent.AppendChild(xml_item3);
            System.Xml.XmlElement xml_item4 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("FPDM");
            xml_parent.AppendChild(xml_item4);
            System.Xml.XmlElement xml_item5 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("FPHM");
            xml_parent.AppendChild(xml_item5);
            System.Xml.XmlElement xml_item6 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("KPHJJE");
            xml_parent.AppendChild(xml_item6);
            System.Xml.XmlElement xml_item7 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("KPHJSE");
            xml_parent.AppendChild(xml_item7);
            System.Xml.XmlElement xml_item8 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("KPR");
            xml_parent.AppendChild(xml_item8);
            System.Xml.XmlElement xml_item10 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("KPRQ");
            xml_parent.AppendChild(xml_item10);
            System.Xml.XmlElement xml_item12 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("zt");
            // Every record written here gets this same fixed zt value, whatever the error.
            xml_item12.InnerText = "2";
            xml_parent.AppendChild(xml_item12);
            System.Xml.XmlElement xml_item13 = Alritec.Fwkp.Fptk.Form.AutoImport.xmlDocument.CreateElement("cwxx");
            // The caller's error text goes into cwxx unchanged.
            xml_item13.InnerText = hxerror;
            xml_parent.AppendChild(xml_item13);
        }
        /// <summary>
        /// Returns at most one Djfp per call. On any failure the list comes back empty and errorTip
        /// holds the reason, so callers must check errorTip and not rely on the list count alone.
        /// </summary>
        public List<Alritec.Fwkp.Fptk.Form.DeclarationRecord> ParseHYDjFileManual(string djFileName, out string errorTip, string sqslv)
        {
            errorTip = "";
            List<Alritec.Fwkp.Fptk.Form.DeclarationRecord> djlist = new List<Alritec.Fwkp.Fptk.Form.DeclarationRecord>();

            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            // The permitted rates for sqslv, computed once before the file is read; the header SL
            // value must match one of these exactly. This call sits outside the try, so its
            // exceptions reach the caller instead of landing in errorTip.
            List<double> slv = invoiceService.GetTaxRates(sqslv, true, false);
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the file are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(djFileName);
                // An absolute path to the document element, so this matches either the single root
                // dj or nothing; the loop below runs at most once per file.
                XmlNodeList djNodes = doc.SelectNodes("/dj");      //定义xml文档中结点的搜索路径

                if (djNodes == null || djNodes.Count == 0)    //如果没有结点
                {
                    errorTip = "没有找到任何单据";
                    return djlist;
                }
                // Keeps only the part after the last backslash; with no backslash LastIndexOf
                // gives -1, so the whole path is kept.
                string fileName = djFileName.Substring(djFileName.LastIndexOf(@"\") + 1);

                foreach (XmlNode djNode in djNodes)            //循环djFileName文档中的结点
                {
                    #region 解析每张单据
                    // Each break below leaves this outer loop, so later checks and the Djfp
                    // creation are skipped and the list stays as built so far.
                    XmlNode nd = djNode.SelectSingleNode("XSDJBH");  //获取单据编号结点
                    if (nd == null)
                    {
                        errorTip = string.Format("单据编号节点不存在");
                        break;
                    }
                    if (nd.InnerXml.Trim() == "")               //如果为空
                    {
                        errorTip = string.Format("单据编号节点必须填写");
                        break;
                    }
                    // Every field is looked up a second time after the null check, so the
                    // existence check and the stored value always come from the same element name.
                    string xsdjbh = djNode.SelectSingleNode("XSDJBH").InnerXml;
                    nd = djNode.SelectSingleNode("FPZL");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的发票种类节点不存在", xsdjbh);
                        break;
                    }
                    string fplx = djNode.SelectSingleNode("FPZL").InnerXml;

                    nd = djNode.SelectSingleNode("KPRQ");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的开票日期节点不存在", xsdjbh);
                        break;
                    }
                    string kprq = djNode.SelectSingleNode("KPRQ").InnerXml;
                    // Invoice type is fixed to HYFP; FPZL and KPRQ are only required to exist, not
                    // checked for content.
                    InvoiceInfo fpxx = new InvoiceInfo(Alritec.Fwkp.BusinessObject.InvoiceType2.HYFP, fplx, kprq);//建立单据信息
                    //服务名称
                    if (!IsFlbmDisabled())
                    {
                        // When classification codes are enabled, the header FWMC value is stored
                        // as the code version and must be non-empty and within MaxVersionByteCount
                        // bytes as measured by ToolUtil.GetByteCount.
                        nd = djNode.SelectSingleNode("FWMC");
                        if (nd == null)
                        {
                            errorTip = string.Format("单据【{0}】的服务名称节点不存在", xsdjbh);
                            break;
                        }

                        fpxx.bmbbbh = nd.InnerXml;
                        if (fpxx.bmbbbh == "" || (ToolUtil.GetByteCount(fpxx.bmbbbh) > this.MaxVersionByteCount))
                        {
                            errorTip = string.Format("单据【{0}】的编码版本号有误", xsdjbh);
                            break;
                        }
                    }

                    nd = djNode.SelectSingleNode("GMFMC");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的购买方名称节点不存在", xsdjbh);
                        break;
                    }
                    // Party names and tax numbers only need their nodes present; empty values pass
                    // through.
                    fpxx.shrmc = djNode.SelectSingleNode("GMFMC").InnerXml;
                    nd = djNode.SelectSingleNode("GMFNSRDZDAH");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的购买方纳税人识别号节点不存在", xsdjbh);
                        break;
                    }
                    fpxx.shrnsrsbh = djNode.SelectSingleNode("GMFNSRDZDAH").InnerXml;
                    nd = djNode.SelectSingleNode("XSFMC");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的销售方名称节点不存在", xsdjbh);
                        break;
                    }
                    fpxx.fhrmc = djNode.SelectSingleNode("XSFMC").InnerXml;
                    nd = djNode.SelectSingleNode("XSFNSRDZDAH");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的销售方纳税人识别号节点不存在", xsdjbh);
                        break;
                    }
                    fpxx.fhrnsrsbh = djNode.SelectSingleNode("XSFNSRDZDAH").InnerXml;

                    nd = djNode.SelectSingleNode("SPRMC");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的商品方名称节点不存在", xsdjbh);
                        break;
                    }
                    fpxx.spfmc = djNode.SelectSingleNode("SPRMC").InnerXml;
                    nd = djNode.SelectSingleNode("SPRNSRDZDAH");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的商品方纳税人识别号节点不存在", xsdjbh);
                        break;
                    }
                    fpxx.spfnsrsbh = djNode.SelectSingleNode("SPRNSRDZDAH").InnerXml;

                    nd = djNode.SelectSingleNode("HJJE");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的金额节点不存在", xsdjbh);
                        break;
                    }
                    decimal decimaltest;
                    // The amount must parse as a decimal, but the stored value is the trimmed
                    // text, not the parsed number.
                    if (nd.InnerText.Trim() == "" || !decimal.TryParse(nd.InnerText.Trim(), out decimaltest))
                    {
                        errorTip = string.Format("单据【{0}】的金额节点无法得到金额", xsdjbh);
                        break;
                    }
                    fpxx.je = djNode.SelectSingleNode("HJJE").InnerXml.Trim();

                    //税率
                    nd = djNode.SelectSingleNode("SL");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的税率节点不存在", xsdjbh);
                        break;
                    }
                    if (nd.InnerText.Trim() == "" || !decimal.TryParse(nd.InnerText.Trim(), out decimaltest))
                    {
                        errorTip = string.Format("单据【{0}】的税率节点无法得到税率", xsdjbh);
                        break;
                    }
                    // The rate is first checked as a decimal, then parsed as a double and looked
                    // up in slv by exact equality. For example "0.11" and "0.110" both give 0.11
                    // and pass if 0.11 is listed, while "0.1100001" is rejected.
                    fpxx.sLv = djNode.SelectSingleNode("SL").InnerXml.Trim();
                    double test;
                    if (double.TryParse(fpxx.sLv, out test) && !slv.Contains(test))
                    {
                        errorTip = string.Format("单据【{0}】的税率不对", xsdjbh);
                        break;
                    }

                    //税额
                    nd = djNode.SelectSingleNode("HJSE");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的税额节点不存在", xsdjbh);
                        break;
                    }
                    if (nd.InnerText.Trim() == "" || !decimal.TryParse(nd.InnerText.Trim(), out decimaltest))
                    {
                        errorTip = string.Format("单据【{0}】的税额节点无法得到税额", xsdjbh);
                        break;
                    }
                    fpxx.se = djNode.SelectSingleNode("HJSE").InnerXml.Trim();

                    //价税合计
                    nd = djNode.SelectSingleNode("JSHJ");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的价税合计节点不存在", xsdjbh);
                        break;
                    }
                    if (nd.InnerText.Trim() == "" || !decimal.TryParse(nd.InnerText.Trim(), out decimaltest))
                    {
                        errorTip = string.Format("单据【{0}】的价税合计节点无法得到价税合计", xsdjbh);
                        break;
                    }
                    // decimaltest still holds the JSHJ value from the parse just above. Compare
                    // ignores scale, so HJJE 100.00 plus HJSE 11.00 matches JSHJ 111 but not
                    // 111.01; there is no rounding tolerance.
                    if (decimal.Compare(decimal.Add(decimal.Parse(fpxx.je), decimal.Parse(fpxx.se)), decimaltest) != 0)
                    {
                        errorTip = string.Format("单据【{0}】的金额+税额与价税和不等", xsdjbh);
                        break;
                    }

                    //收款人
                    nd = djNode.SelectSingleNode("SKR");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的收款人节点不存在", xsdjbh);
                        break;
                    }
                    fpxx.skr = djNode.SelectSingleNode("SKR").InnerXml;
                    //复核人
                    nd = djNode.SelectSingleNode("FHR");
                    if (nd == null)
                    {
                        errorTip = string.Format("单据【{0}】的复核人节点不存在", xsdjbh);
                        break;
                    }
                    fpxx.fhr = djNode.SelectSingleNode("FHR").InnerXml;

                    if (!string.IsNullOrEmpty(errorTip)) break;

                    //清单
                    XmlNodeList nodeList = djNode.SelectNodes("qdmx");
                    // SelectNodes gives an empty list when nothing matches, so the count refuses
                    // a voucher with no qdmx elements.
                    if (nodeList == null || nodeList.Count == 0)
                    {
                        errorTip = string.Format("单据【{0}】的清单不存在", xsdjbh);
                        break;
                    }

                    // Mxxx is replaced here, so any item list set by the InvoiceInfo constructor
                    // is discarded.
                    fpxx.Mxxx = new List<Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string>>();
                    foreach (XmlNode qd in nodeList)            //循环djFileName文档中的结点
                    {
                        // One dictionary per item line. Add throws on a repeated key, so each
                        // field may be added only once per line; the later fields use the indexer.
                        Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string> spBatch = new Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string>();//建立商品信息

                        //项目名称
                        nd = qd.SelectSingleNode("XMMC");
                        if (nd == null)
                        {
                            errorTip = string.Format("单据【{0}】的项目名称节点不存在", xsdjbh);
                            break;
                        }
                        // The name must be non-blank, but it is stored untrimmed.
                        if (nd.InnerText.Trim() == "")
                        {
                            errorTip = string.Format("单据【{0}】的项目名称无法得到项目名称", xsdjbh);
                            break;
                        }
                        spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.SPMC, qd.SelectSingleNode("XMMC").InnerXml);
                        //编码版本号和服务名称
                        if (!IsFlbmDisabled())
                        {
                            nd = qd.SelectSingleNode("FWMC");
                            if (nd == null)
                            {
                                errorTip = string.Format("单据【{0}】的服务名称节点不存在", xsdjbh);
                                break;
                            }
                            string fwmc = nd.InnerXml;
                            // The item FWMC is the classification code and must pass
                            // IsValidTaxCode; the header FWMC above is checked only for length.
                            if (!IsValidTaxCode(fwmc))
                            {
                                errorTip = string.Format("单据【{0}】的服务名称不正确", xsdjbh);
                                break;
                            }
                            nd = qd.SelectSingleNode("BMBBBH");
                            if (nd == null)
                            {
                                errorTip = string.Format("单据【{0}】的编码版本号节点不存在", xsdjbh);
                                break;
                            }
                            string bmbbbh = nd.InnerXml;
                            // BMBBBH may be empty; only its byte length is limited, here by
                            // MaxGoodsNameByteCount.
                            if ((ToolUtil.GetByteCount(bmbbbh) > this.MaxGoodsNameByteCount))
                            {
                                errorTip = string.Format("单据【{0}】的编码版本号超长", xsdjbh);
                                break;
                            }
                            nd = qd.SelectSingleNode("GGXH");
                            if (nd == null)
                            {
                                errorTip = string.Format("单据【{0}】的规格型号节点不存在", xsdjbh);
                                break;
                            }
                            string ggxh = nd.InnerXml.ToString();
                            // Only "", "无" and "NULL" pass, so any real model text rejects the
                            // voucher.
                            if (ggxh != "" && ggxh != "无" && ggxh != "NULL")
                            {
                                errorTip = string.Format("单据【{0}】的规格型号不正确", xsdjbh);
                                break;
                            }
                            // An empty value is turned into "无", so "" and "无" are stored the same
                            // way while "NULL" is kept as written.
                            if (ggxh == "")
                                ggxh = "无";
                            nd = qd.SelectSingleNode("ZXBZ");
                            if (nd == null)
                            {
                                errorTip = string.Format("单据【{0}】的折行备注节点不存在", xsdjbh);
                                break;
                            }
                            string zxbz = nd.InnerXml;
                            if (ToolUtil.GetByteCount(zxbz) > this.MaxGoodsRemarkByteCount)
                            {
                                errorTip = string.Format("单据【{0}】的折行备注超长", xsdjbh);
                                break;
                            }

                            nd = qd.SelectSingleNode("HXZ");
                            if (nd == null)
                            {
                                errorTip = string.Format("单据【{0}】的核销标记节点不存在", xsdjbh);
                                break;
                            }
                            string hxbj = nd.InnerXml.ToString();
                            // Allowed markers are "无", "NULL", "-1", "2" and the empty string;
                            // anything else ends the parse.
                            if (hxbj != "无" && hxbj != "NULL" && hxbj != "-1" && hxbj != "2" && hxbj != "")
                            {
                                errorTip = string.Format("单据【{0}】的核销标记不正确", xsdjbh);
                                break;
                            }
                            // ResolveTaxCodes takes hxbj, zxbz and ggxh by ref, so the values
                            // stored below are the ones left after this call, not the raw XML
                            // text.
                            ResolveTaxCodes(fpxx.sLv, ref hxbj, ref zxbz, ref ggxh);
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.FWMC, fwmc);
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.SPBM, bmbbbh);
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.GGXH, ggxh);
                            // The ZXBZ text is stored under the DW field.
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.DW, zxbz);
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.HXZ, hxbj);
                        }
                        else
                        {
                            // With classification codes disabled the item FWMC, BMBBBH, GGXH, ZXBZ
                            // and HXZ elements are not read at all, and fixed defaults fill the
                            // same five keys so later code finds them on every line.
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.SPBM, "");
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.FWMC, "");
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.GGXH, "无");
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.DW, "");
                            spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.HXZ, "");
                        }
                        //计量单位
                        nd = qd.SelectSingleNode("JLDW");
                        if (nd == null)
                        {
                            errorTip = string.Format("单据【{0}】的计量单位节点不存在", xsdjbh);
                            break;
                        }
                        if (nd.InnerText.Trim() == "")
                        {
                            errorTip = string.Format("单据【{0}】的计量单位无法得到计量单位", xsdjbh);
                            break;
                        }
                        // The unit must be non-blank and is stored trimmed.
                        spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.JLDW, qd.SelectSingleNode("JLDW").InnerXml.Trim());
                        //项目数量
                        nd = qd.SelectSingleNode("SL");
                        if (nd == null)
                        {
                            errorTip = string.Format("单据【{0}】的项目数量节点不存在", xsdjbh);
                            break;
                        }
                        // The item SL is a quantity, a different element from the header SL rate
                        // though it has the same name.
                        if (nd.InnerText.Trim() == "" || !decimal.TryParse(nd.InnerText.Trim(), out decimaltest))
                        {
                            errorTip = string.Format("单据【{0}】的项目数量无法得到项目数量", xsdjbh);
                            break;
                        }
                        spBatch.Add(Alritec.Fwkp.BusinessObject.InvoiceItemField.SL, qd.SelectSingleNode("SL").InnerXml.Trim());
                        //税率
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.SLV] = fpxx.sLv;

                        // JE is quantity times the voucher rate, not an amount from the file. For
                        // example SL 3 with rate 0.11 gives "0.33". decimal.Parse accepts
                        // surrounding spaces, so the untrimmed text is fine after the trimmed
                        // check above.
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.JE] = Decimal.Multiply(Decimal.Parse(qd.SelectSingleNode("SL").InnerXml), Decimal.Parse(fpxx.sLv)).ToString();
                        //单价等字段都没有，先暂留空字符串
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.DJ] = string.Empty;
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.HSDJ] = string.Empty;
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.SPSM] = string.Empty;
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.SE] = string.Empty;
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.HSJE] = string.Empty;
                        // Stored as the enum member's name string, not its numeric value.
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.HSJBZ] = FPHXZ.FP_ZHCX.ToString();
                        spBatch[Alritec.Fwkp.BusinessObject.InvoiceItemField.XH] = "无";
                        fpxx.Mxxx.Add(spBatch);
                    }
                    #endregion

                    // A break inside the item loop only leaves that loop, so this check is what
                    // stops the voucher from being added after a bad item line.
                    if (errorTip != "") break;
                    // 创建单据(还未做数据和有效性校验)
                    DeclarationRecord djTemp = new DeclarationRecord(xsdjbh);

                    fpxx.xsdjbh = xsdjbh;
                    // The Djfp records only the file name, not its directory.
                    djTemp.File = fileName;
                    djTemp.Fpxx = fpxx;
                    djlist.Add(djTemp);

                }
            }
            catch (Exception exp)
            {
                // Load errors, malformed XML and any parse failure inside the try end here. Their
                // message replaces errorTip, and the list built so far is still returned.
                errorTip = exp.Message;
            }
            return djlist;
        }
    }
}
