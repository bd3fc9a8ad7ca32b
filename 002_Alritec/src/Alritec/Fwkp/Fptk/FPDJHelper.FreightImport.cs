/*
 * Parses an XML file of freight-invoice documents (Root/DJXX) into a list of Djfp bills, each
 * wrapping an InvoiceInfo header plus one field dictionary per goods line. ParseHYDjFile walks
 * every document in order and checks each required header node, its amounts and its tax rate, then
 * checks each goods group; the first failing check writes a timestamped line to AutoImport.writer
 * and drops that document. The shared field DjhHex holds the current document number, so the log
 * lines written while that document is checked can carry it. Only fully valid documents reach the
 * returned list, and any exception ends the whole file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO;
using Alritec.Framework.Plugin.Core;
using System.Windows.Forms;
using Alritec.Fwkp.Print;
using log4net;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Fwkp.CommonLibrary;
using Alritec.FTaxBase;
using App.Invoicing;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {        
        /// <summary>
        /// 解析xml_
        /// 返回解析出来的单据集合
        /// errorTip参数传出错误原因
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DeclarationRecord> ParseHYDjFile(string djFileName, out string errorTip, string sqslv)
        {
            // An out parameter must be assigned on every path; it starts empty and, after the
            // loop, holds only the error of the last document that was processed, because it is
            // reset for each document.
            errorTip = "";
            List<DeclarationRecord> returnList = new List<DeclarationRecord>();
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            // Allowed tax rates for this run, taken from GetTaxRates with sqslv; every document's
            // SLV is later checked against this list before it is accepted.
            List<Double> se0 = invoiceService.GetTaxRates(sqslv, true, false);
            try
            {
                //导入Xml
                XmlDocument doc = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external resources such as DTDs or
                // entities that the file refers to; references to them are not followed when
                // loading.
                doc.XmlResolver = null;
                // Load throws on a missing or malformed file; the catch at the bottom turns that
                // into errorTip, a log entry and a message box, and an empty list is returned.
                doc.Load(djFileName);
                //获取所有的单据
                XmlNodeList xnlDJs = doc.SelectNodes("/Root/DJXX");
                // SelectNodes returns an empty list when nothing matches, so the Count check is
                // the case that rejects a file with no DJXX elements.
                if (xnlDJs == null || xnlDJs.Count==0)
                {
                    errorTip = "该文件没有任何单据信息";
                    // Log lines have the form "[HH:mm:ss]message", with the time taken from
                    // taxCard.TaxClock; once a document number is known, later lines use
                    // "[time][DjhHex]message".
                    AutoImport.writer.WriteLine(string.Format("[{1}]{0}", errorTip, taxCard.TaxClock.ToString("HH:mm:ss")));
                    return returnList;
                }
                //文件名
                string fileName = djFileName.Substring(djFileName.LastIndexOf("\\") + 1);
                // Each DJXX is checked on its own; a failed check writes one log line and moves on
                // to the next document, so one bad document does not stop the others.
                foreach (XmlNode xn in xnlDJs)
                {
                    //复位
                    errorTip = "";
                    //【DJH】单据号从xml文件中获取,新格式直接从xml中获取单号
                    DjhHex = "";
                    XmlNode xn1 = xn.SelectSingleNode("DJH");
                    // A missing node and a node that is blank after trimming are rejected with
                    // different messages.
                    if (xn1 == null)
                    {
                        errorTip = string.Format("找不到[DJH]节点对应的值");
                        AutoImport.writer.WriteLine(string.Format("[{1}]{0}", errorTip, taxCard.TaxClock.ToString("HH:mm:ss")));
                        continue;
                    }
                    else if (xn1.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("[DJH]节点的值不能为空");
                        AutoImport.writer.WriteLine(string.Format("[{1}]{0}", errorTip, taxCard.TaxClock.ToString("HH:mm:ss")));
                        continue;
                    }
                    //单据号到此到已经可以确保
                    string djh = xn.SelectSingleNode("DJH").InnerXml;
                    DjhHex = djh;
                    //每张单据对应的发票信息
                    BusinessObject.InvoiceInfo fpxx;
                    //【XSDJBH】销售单据编号
                    xn1 = xn.SelectSingleNode("XSDJBH");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[XSDJBH]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    // InnerXml returns the node's markup, so an escaped character such as &amp; is
                    // kept in escaped form; XSDJBH and KPR only have to exist and may be empty.
                    string xsdjbh = xn.SelectSingleNode("XSDJBH").InnerXml;
                    //【KPR】开票人
                    xn1 = xn.SelectSingleNode("KPR");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[KPR]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    string kpr = xn.SelectSingleNode("KPR").InnerXml;
                    // The header is created as a freight invoice (InvoiceType2.HYFP) before the
                    // remaining header fields are filled in one by one.
                    fpxx = new InvoiceInfo(InvoiceType2.HYFP, xsdjbh, kpr);
                    // The code-table version and the per-line code fields are read only when
                    // IsFlbmDisabled returns false; otherwise the lines get fixed blank values
                    // further down.
                    if (!IsFlbmDisabled())
                    {
                        //【BMBBH】编码表号
                        xn1 = xn.SelectSingleNode("BMBBH");
                        if (xn1 == null)
                        {
                            errorTip = string.Format("[{0}]找不到[BMBBH]节点对应的值", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            continue;
                        }
                        fpxx.bmbbbh = xn1.InnerXml;
                        // An empty BMBBH, or one whose byte count from ToolUtil.GetByteCount
                        // exceeds MaxVersionByteCount, fails this check.
                        if (fpxx.bmbbbh == "" || ToolUtil.GetByteCount(fpxx.bmbbbh) > MaxVersionByteCount)
                        {
                            errorTip = string.Format("[{0}]节点[BMBBH]的长度大于8", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            continue;
                        }
                    }
                    //【SHRMC】
                    xn1 = xn.SelectSingleNode("SHRMC");
                    // The six party name and tax-number nodes (SHRMC through SPFNSRSBH) must
                    // exist, but their text is not checked for length or content here.
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[SHRMC]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.shrmc = xn.SelectSingleNode("SHRMC").InnerXml;
                    //【SHRNSRSBH】
                    xn1 = xn.SelectSingleNode("SHRNSRSBH");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[SHRNSRSBH]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.shrnsrsbh = xn.SelectSingleNode("SHRNSRSBH").InnerXml;
                    //【FHRMC】
                    xn1 = xn.SelectSingleNode("FHRMC");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[FHRMC]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.fhrmc = xn.SelectSingleNode("FHRMC").InnerXml;
                    //【FHRNSRSBH】
                    xn1 = xn.SelectSingleNode("FHRNSRSBH");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[FHRNSRSBH]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.fhrnsrsbh = xn.SelectSingleNode("FHRNSRSBH").InnerXml;
                    //【SPFMC】
                    xn1 = xn.SelectSingleNode("SPFMC");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[SPFMC]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.spfmc = xn.SelectSingleNode("SPFMC").InnerXml;
                    //【SPFNSRSBH】
                    xn1 = xn.SelectSingleNode("SPFNSRSBH");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[SPFNSRSBH]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.spfnsrsbh = xn.SelectSingleNode("SPFNSRSBH").InnerXml;
                    //【JE】
                    xn1 = xn.SelectSingleNode("JE");
                    decimal JE;
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[JE]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else if (xn1.InnerText.Trim() == "" || !Decimal.TryParse(xn1.InnerText.Trim(), out JE))
                    {
                        errorTip = string.Format("[{0}]中[JE]节点的值无效", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    // The header amount is kept as trimmed text; it is parsed again further down
                    // when the totals are compared, which relies on the check just made.
                    fpxx.je = xn.SelectSingleNode("JE").InnerXml.Trim();
                    //【SLV】
                    xn1 = xn.SelectSingleNode("SLV");
                    decimal SLV;
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[SLV]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else if (xn1.InnerText.Trim() == "" || !Decimal.TryParse(xn1.InnerText.Trim(), out SLV))
                    {
                        errorTip = string.Format("[{0}]中[SLV]节点的值无效", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    // The tax rate is kept as trimmed text and copied to every goods line as that
                    // line's SLV, so all lines of one document share the header rate.
                    fpxx.sLv = xn.SelectSingleNode("SLV").InnerXml.Trim();
                    //【SRV和分机盘外发票计算限额SLV的差距解决】
                    double SLVTemp;
                    // The rate must equal one of the allowed values as a double, e.g. with 0.11 in
                    // the list both "0.11" and "0.110" pass while "0.12" is rejected.
                    if (double.TryParse(fpxx.sLv, out SLVTemp) && !se0.Contains(SLVTemp))
                    {
                        errorTip = string.Format("[{0}]中[SLV]的值非法,不被支持", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    //【SE】
                    xn1 = xn.SelectSingleNode("SE");
                    decimal SE;
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[SE]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else if (xn1.InnerText.Trim() == "" || !Decimal.TryParse(xn1.InnerText.Trim(), out SE))
                    {
                        errorTip = string.Format("[{0}]中[SE]节点的值无效", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    // SE is parsed for validation only; the stored value is again the trimmed
                    // text.
                    fpxx.se = xn.SelectSingleNode("SE").InnerXml.Trim();
                    //【JSHJ】
                    xn1 = xn.SelectSingleNode("JSHJ");
                    decimal JSHJ;
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[JSHJ]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else if (xn1.InnerText.Trim() == "" || !Decimal.TryParse(xn1.InnerText.Trim(), out JSHJ))
                    {
                        errorTip = string.Format("[{0}]中[JSHJ]节点的值无效", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    //2091594 【批量导入】金额合计与含税金额合计不符问题修复 2016年01月06日
                    if (decimal.Subtract(decimal.Add(decimal.Parse(fpxx.je), decimal.Parse(fpxx.se)), JSHJ) != 0)
                    {
                        errorTip = string.Format("[{0}]中发票金额合计和税额合计的和与含税金额合计不符", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    //【SKR】
                    xn1 = xn.SelectSingleNode("SKR");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[SKR]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.skr = xn.SelectSingleNode("SKR").InnerXml;
                    //【FHR】
                    xn1 = xn.SelectSingleNode("FHR");
                    if (xn1 == null)
                    {
                        errorTip = string.Format("[{0}]找不到[FHR]节点对应的值", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    fpxx.fhr = xn.SelectSingleNode("FHR").InnerXml;

                    if (!string.IsNullOrEmpty(errorTip))
                    {
                        continue;
                    }
                    // Goods lines are the MXGROUP children of MXXX; a document without any is
                    // refused.
                    XmlNodeList xnlDJspmxs = xn.SelectNodes("MXXX/MXGROUP");
                    if (xnlDJspmxs == null || xnlDJspmxs.Count == 0)
                    {
                        errorTip = string.Format("找不到[DJH]为{0}对应的单据商品", djh);
                        AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    //单据对应的商品集合
                    fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                    // Each goods group is checked in order; a failure sets errorTip and breaks out
                    // of this inner loop only, and the errorTip check after it then skips the
                    // whole document.
                    foreach (XmlNode xnspmx in xnlDJspmxs)
                    {
                        //一条商品信息
                        Dictionary<InvoiceItemField, string> spmx = new Dictionary<InvoiceItemField, string>();
                        //节点检测
                        //【SPMC】
                        xn1 = xnspmx.SelectSingleNode("SPMC");
                        if (xn1 == null)
                        {
                            errorTip = string.Format("[{0}]中找不到[SPMC]节点对应的值", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        else if (xn1.InnerText.Trim() == "")
                        {
                            errorTip = string.Format("[{0}]中[SPMC]节点的值不能为空", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        // The name is stored as raw InnerXml, not the trimmed text that was
                        // checked for emptiness.
                        spmx.Add(InvoiceItemField.SPMC, xnspmx.SelectSingleNode("SPMC").InnerXml);
                        if (!IsFlbmDisabled())
                        {
                            //【FPHXZ】
                            xn1 = xnspmx.SelectSingleNode("FPHXZ");
                            if (xn1 == null)
                            {
                                errorTip = string.Format("[{0}]中找不到[FPHXZ]节点对应的值", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string FPHXZ;
                            FPHXZ = xn1.InnerXml;
                            // What IsValidTaxCode accepts is defined there; a value it rejects
                            // drops the document.
                            if (!IsValidTaxCode(FPHXZ))
                            {
                                errorTip = string.Format("[{0}]中[FPHXZ]节点的值无效", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            //【SPSL】
                            xn1 = xnspmx.SelectSingleNode("SL");
                            if (xn1 == null)
                            {
                                errorTip = string.Format("[{0}]中找不到[SL]节点对应的值", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string SL;
                            SL = xn1.InnerXml;
                            // SL is limited by the byte count from ToolUtil.GetByteCount, compared
                            // against MaxGoodsNameByteCount.
                            if (ToolUtil.GetByteCount(SL) > MaxGoodsNameByteCount)
                            {
                                errorTip = string.Format("[{0}]中[SPSL]的长度大于{1}", djh, MaxGoodsNameByteCount);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            //【YHSMBSY】
                            xn1 = xnspmx.SelectSingleNode("YHSMBSY");
                            if (xn1 == null)
                            {
                                errorTip = string.Format("[{0}]中找不到[YHSMBSY]节点对应的值", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string YHSMBSY;
                            YHSMBSY = xn1.InnerXml;
                            // Only "0", "1" or empty are accepted, and empty becomes "0", so the
                            // stored flag is always "0" or "1".
                            if (YHSMBSY != "0" && YHSMBSY != "1" && YHSMBSY != "")
                            {
                                errorTip = string.Format("[{0}]中[YHSMBSY]节点的值无效", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            else if (YHSMBSY == "")
                            {
                                YHSMBSY = "0";
                            }
                            //【LSLVBS】
                            xn1 = xnspmx.SelectSingleNode("LSLVBS");
                            if (xn1 == null)
                            {
                                errorTip = string.Format("[{0}]中找不到[LSLVBS]节点对应的值", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string LSLVBS;
                            LSLVBS = xn1.InnerXml;
                            // LSLVBS is limited by byte count against MaxGoodsRemarkByteCount, the
                            // same limit used in the error text.
                            if (ToolUtil.GetByteCount(LSLVBS) > MaxGoodsRemarkByteCount)
                            {
                                errorTip = string.Format("[{0}]中[LSLVBS]的长度大于{1}", djh, MaxGoodsRemarkByteCount);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            //【ZKH】
                            xn1 = xnspmx.SelectSingleNode("ZKH");
                            if (xn1 == null)
                            {
                                errorTip = string.Format("[{0}]中找不到[ZKH]节点对应的值", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string ZKH;
                            ZKH = xn1.InnerXml;
                            // ZKH accepts "0", "1", "Y", "N" or empty; ResolveTaxCodes receives it
                            // as given.
                            if (ZKH != "0" && ZKH != "1" && ZKH != "Y" && ZKH != "N" && ZKH != "")
                            {
                                errorTip = string.Format("[{0}]中[ZKH]节点的值无效", djh);
                                AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            // ZKH, LSLVBS and YHSMBSY are passed by ref together with the header
                            // rate, so whatever values ResolveTaxCodes leaves in them are the ones
                            // stored below; it must run before the Add calls.
                            ResolveTaxCodes(fpxx.sLv, ref ZKH, ref LSLVBS, ref YHSMBSY);
                            spmx.Add(InvoiceItemField.FPHXZ, FPHXZ);
                            spmx.Add(InvoiceItemField.SPSL, SL);
                            spmx.Add(InvoiceItemField.YHSMBS, YHSMBSY);
                            spmx.Add(InvoiceItemField.LSLVBS, LSLVBS);
                            // The ZKH value is stored under InvoiceItemField.XSYH.
                            spmx.Add(InvoiceItemField.XSYH, ZKH);
                        }
                        else
                        {
                            // When the code fields are not read, the same keys are still added
                            // with blanks and YHSMBS "0", so every line dictionary has the same
                            // set of keys in both modes.
                            spmx.Add(InvoiceItemField.FPHXZ, "");
                            spmx.Add(InvoiceItemField.SPSL, "");
                            spmx.Add(InvoiceItemField.YHSMBS, "0");
                            spmx.Add(InvoiceItemField.LSLVBS, "");
                            spmx.Add(InvoiceItemField.XSYH, "");
                        }
                        //【JE】
                        xn1 = xnspmx.SelectSingleNode("JE");
                        // The line amount only has to be non-blank here; unlike the header JE it
                        // is not checked as a number, though HSJG below parses it.
                        if (xn1 == null)
                        {
                            errorTip = string.Format("[{0}]中找不到[JE]节点对应的值", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        else if (xn1.InnerText.Trim() == "")
                        {
                            errorTip = string.Format("[{0}]中[JE]节点的值无效", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        // The line amount is stored under WSJG as trimmed text, and under JE with an
                        // empty SPSM, as the freight form reads an imported line.
                        spmx.Add(InvoiceItemField.WSJG, xnspmx.SelectSingleNode("JE").InnerXml.Trim());
                        spmx[InvoiceItemField.JE] = spmx[InvoiceItemField.WSJG];
                        spmx[InvoiceItemField.SPSM] = "";
                        //【SE】
                        xn1 = xnspmx.SelectSingleNode("SE");
                        if (xn1 == null)
                        {
                            errorTip = string.Format("[{0}]中找不到[SE]节点对应的值", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        else if (xn1.InnerText.Trim() == "" || !Decimal.TryParse(xn1.InnerText.Trim(), out SE))
                        {
                            errorTip = string.Format("[{0}]中[SE]节点的值无效", djh);
                            AutoImport.writer.WriteLine(string.Format("[{0}][{1}]{2}", taxCard.TaxClock.ToString("HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        // Add throws on a repeated key, which cannot happen here because each key
                        // is added once per fresh dictionary.
                        spmx.Add(InvoiceItemField.SPSE, xnspmx.SelectSingleNode("SE").InnerXml.Trim());
                        // The indexer is used for SLV and HSJG, so these assignments set the key
                        // whether or not it already exists.
                        spmx[InvoiceItemField.SLV] = fpxx.sLv;
                        //2091594 【批量导入】金额合计与含税金额合计不符问题修复 2016年01月06日
                        spmx[InvoiceItemField.HSJG] = (decimal.Add(decimal.Parse(xnspmx.SelectSingleNode("JE").InnerXml), decimal.Parse(xnspmx.SelectSingleNode("SE").InnerXml))).ToString();
                        // This format carries no discount, goods code, spec or unit, so those
                        // fields are set to empty strings, the line kind to FPHXZ.SPXX, and KCE to
                        // "0".
                        spmx.Add(InvoiceItemField.SPZKJE, string.Empty);
                        spmx.Add(InvoiceItemField.SPZKLX, string.Empty);
                        spmx.Add(InvoiceItemField.SPBH, string.Empty);
                        spmx.Add(InvoiceItemField.SPGGXH, string.Empty);
                        spmx.Add(InvoiceItemField.SPJLDW, string.Empty);
                        spmx.Add(InvoiceItemField.SPHXZ, BusinessObject.FPHXZ.SPXX.ToString());
                        spmx.Add(InvoiceItemField.KCE, "0");
                        fpxx.Mxxx.Add(spmx);
                    }
                    // Any line failure left errorTip set, so the document is dropped after the
                    // inner loop instead of being half-added.
                    if (errorTip != "")
                    {
                        continue;
                    }
                    // A bill is created only after every header and line check has passed for this
                    // document.
                    DeclarationRecord djfp = new DeclarationRecord(djh);
                    // The sales document number on the header is replaced with the document number
                    // read from DJH.
                    fpxx.xsdjbh = djh;
                    // Each bill remembers the bare file name it came from.
                    djfp.File = fileName;
                    djfp.Fpxx = fpxx;
                    returnList.Add(djfp);
                }
            }
            catch (System.Exception ex)
            {
                // errorTip is overwritten with the exception message, and a message box is shown
                // in addition to the log entry.
                errorTip = "读取文件失败！(" + ex.Message;
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("提示", new string[] { errorTip });
            }
            // The list may be empty or partial; rejected documents show up only as lines in
            // AutoImport.writer and, for the last document, in errorTip.
            return returnList;
        }
    }
}
