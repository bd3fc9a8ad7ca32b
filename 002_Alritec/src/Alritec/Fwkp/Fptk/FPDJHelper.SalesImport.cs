/*
 * Reads an XML export of pending bills and turns each bill that passes every check into a Djfp
 * carrying an InvoiceInfo, skipping and logging the ones that fail. The file is first checked as a
 * whole: the optional Invoice root, then the count in root/data/Head against the number of
 * root/data/djxx nodes. Each bill is then read in fixed order: header fields, remarks and people,
 * version, the ddztxm marker, and then every Lines/Line goods row. errorTip is the shared signal:
 * each check sets it and jumps out, and the value left after the line loop decides whether the
 * bill is kept. Rejections are written to Form.AutoImport.writer, stamped with the tax card clock
 * and the current bill number held in DjhHex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using log4net;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using System.Runtime.CompilerServices;
using App.Invoicing;
using ResourceStrings;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        /// <summary>
        /// Returns the accepted bills, possibly none. On return errorTip holds a whole-file error,
        /// the exception text, or the state left by the last bill processed, which is "" if that
        /// bill was accepted. sqslv only feeds the allowed-rate lookup, and zyfplx is the platform
        /// kind that the ddztxm and rate rules test against.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Alritec.Fwkp.Fptk.Form.DeclarationRecord> ParseDjFile(Alritec.Fwkp.BusinessObject.InvoiceType2 fplx, string djFileName,
            out string errorTip,string sqslv,ZYFP_LX zyfplx)
        {
            // An out parameter must be assigned on every path, including the early returns below.
            errorTip = "";
            // Returned on every path, including early returns and the catch, so callers always get
            // a list and never null.
            List<Alritec.Fwkp.Fptk.Form.DeclarationRecord> djfps = new List<Alritec.Fwkp.Fptk.Form.DeclarationRecord>();

            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            // Allowed rates for this run. Each line's jshj must appear here (see flag below), and
            // a bill whose ddztxm equals resource 3416 needs 1 or 0.015 in this list.
            List<double> dzslList = invoiceService.GetTaxRates(sqslv, false, false);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch DTDs or other external resources
                // referenced by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(djFileName);

                // The root check applies only when IsFlbmDisabled() is false. Failing it rejects
                // the whole file and returns the empty list.
                if (!IsFlbmDisabled())
                {
                    XmlNode rootNode = xmlDoc.SelectSingleNode("Invoice");
                    if (rootNode == null)
                    {
                        errorTip = "文件中没有<Invoice>标记或不是正确的Invoice格式";
                        Form.AutoImport.writer.WriteLine(string.Format("[{0}]解析导入单据  {1}  出错. 说明:{2}", taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), djFileName, errorTip));
                        return djfps;
                    }
                }

                // djCount stays 0 when Head is missing, empty or not an integer. Any file that
                // still has djxx nodes then fails the count comparison below. For example, Head
                // "3" with two djxx nodes rejects the whole file, not just one bill.
                int djCount = 0;
                XmlNode djnNode = xmlDoc.SelectSingleNode("root/data/Head");
                if (djnNode != null && djnNode.InnerXml != "")
                {
                    int.TryParse(djnNode.InnerXml, out djCount);
                }

                XmlNodeList djNodeList = xmlDoc.SelectNodes("root/data/djxx");
                if (djNodeList == null || djNodeList.Count == 0)
                {
                    errorTip = "文件解析不正确，单据数量为0";
                    Form.AutoImport.writer.WriteLine(string.Format("[{0}]解析导入单据  {1}  出错. 说明:{2}", taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), djFileName, errorTip));
                    return djfps;
                }
                if (!(djNodeList.Count == djCount))
                {
                    errorTip = "文件解析不正确，单据数量与数据文件头不匹配";
                    Form.AutoImport.writer.WriteLine(string.Format("[{0}]解析导入单据  {1}  出错. 说明:{2}", taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), djFileName, errorTip));
                    return djfps;
                }

                // Distinct jshj values seen on the current bill's lines. It decides fpxx.sLv once
                // all lines pass.
                List<double> djslList = new List<double>();
                // Keeps only the text after the last backslash, so "C:\in\a.xml" becomes "a.xml".
                // With no backslash, LastIndexOf gives -1 and the whole name is kept.
                string djFName = djFileName.Substring(djFileName.LastIndexOf("\\") + 1);

                foreach (XmlNode djNode in djNodeList)
                {
                    // Cleared per bill so the test after the line loop reflects only this bill's
                    // failures.
                    errorTip = "";
                    djslList.Clear();
                    // DjhHex is shared with the log lines. It is blanked until this bill's number
                    // is known, so a Head failure is not logged under the previous bill's number.
                    DjhHex = "";
                   

                    // Without a usable Head the bill has no number. It is logged without one and
                    // skipped.
                    XmlNode cNode = djNode.SelectSingleNode("Head");
                    if (cNode == null)
                    {
                        errorTip = string.Format("xml文件没有包括元素<Head>DjhHX");
                        Form.AutoImport.writer.WriteLine(string.Format("[{0}] {1}", taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), errorTip));
                        continue;
                    }
                    else if (cNode.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("xml文件<Head>元素内容为空值DjhHX");
                        Form.AutoImport.writer.WriteLine(string.Format("[{0}] {1}", taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), errorTip));
                        continue;
                    }
                    // djh identifies the bill in every later message and becomes the Djfp key and
                    // fpxx.xsdjbh.
                    string djh = djNode.SelectSingleNode("Head").InnerXml;
                    DjhHex = djh;
                    // fplx fixes the invoice type for every bill in this file. The two other
                    // fields start empty.
                    InvoiceInfo fpxx = new InvoiceInfo(fplx, "", "");

                    //gfmc
                    cNode = djNode.SelectSingleNode("ghfmc");
                    // From here each header element must exist, or the bill is logged and skipped.
                    // An element that exists but is empty is accepted.
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<ghfmc>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else
                    {
                        // InnerXml returns markup, not decoded text, so an escaped "&amp;" in the
                        // file is stored as "&amp;" rather than "&". The same holds for every
                        // InnerXml value read below.
                        fpxx.gfmc = djNode.SelectSingleNode("ghfmc").InnerXml;
                    }

                    //xfsh
                    cNode = djNode.SelectSingleNode("xfsh");
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<xfsh>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else
                    {
                        fpxx.xfsh = djNode.SelectSingleNode("xfsh").InnerXml;
                    }

                    //xfyhzh
                    cNode = djNode.SelectSingleNode("xfyhzh");
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<xfyhzh>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else
                    {
                        fpxx.xfyhzh = djNode.SelectSingleNode("xfyhzh").InnerXml;
                    }

                    //xfdzdh
                    cNode = djNode.SelectSingleNode("xfdzdh");
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<xfdzdh>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else
                    {
                        fpxx.xfdzdh = djNode.SelectSingleNode("xfdzdh").InnerXml;
                    }


                    //bz
                    cNode = djNode.SelectSingleNode("bz");
                    // Remarks follow the same rule: the element must be present, but an empty
                    // value is kept as "".
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<bz>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else
                    {
                        fpxx.bz = djNode.SelectSingleNode("bz").InnerXml;
                    }

                    //kpr
                    cNode = djNode.SelectSingleNode("kpr");
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<kpr>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else
                    {
                        fpxx.kpr = djNode.SelectSingleNode("kpr").InnerXml;
                    }

                    //skr
                    cNode = djNode.SelectSingleNode("skr");
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<skr>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else
                    {
                        fpxx.skr = djNode.SelectSingleNode("skr").InnerXml;
                    }

                     //bmbbbh

                    if (!IsFlbmDisabled())
                    {
                        // The version element is required only when classification codes are in
                        // use. It must be non-empty and no longer than MaxVersionByteCount as
                        // measured by ToolUtil.GetByteCount, which can differ from the character
                        // count.
                        cNode = djNode.SelectSingleNode("bmbbbh");
                        if (cNode == null)
                        {
                            errorTip = string.Format("{0}单据xml文件没有包括元素<bmbbbh>", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            continue;
                        }
                        else
                        {
                            fpxx.bmbbbh = djNode.SelectSingleNode("bmbbbh").InnerXml;
                        }
                        if (fpxx.bmbbbh == "" || ToolUtil.GetByteCount(fpxx.bmbbbh) > MaxVersionByteCount)
                        {
                            errorTip = string.Format("{0}单据xml文件<bmbbbh>的值不正确", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            continue;
                        }
                    }

                    // ddztxm is required whatever the classification setting. Its value is also
                    // kept in ptInfo for the per-line rate rules.
                    cNode = djNode.SelectSingleNode("ddztxm");
                    if (cNode == null)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括元素<ddztxm>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }
                    else if (djNode.SelectSingleNode("ddztxm").InnerXml == StringTable.GetString(3416))
                    {
                        // For this marker value the allowed-rate list must offer 1 or 0.015;
                        // otherwise the bill cannot pass.
                        if (!dzslList.Contains(1) && !dzslList.Contains(0.015))
                        {
                            errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            continue;
                        }
                    }

                    string ptInfo = djNode.SelectSingleNode("ddztxm").InnerXml;
                    // For this marker value the code needs FLBM_lock.isCes() to be true and the
                    // run to be ZYYD or PTSJ_JR. When both hold, the bill's zyfpLx is forced to
                    // PTSJ_JR before any line is read.
                    if (ptInfo == StringTable.GetString(6214))
                    {
                        if (FLBM_lock.isCes() == false)
                        {
                            errorTip = string.Format("{0}xml文件<ddztxm>项表示平台统一下的货运订单，未购买金融企业税收分类统一版", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            continue;
                        }
                        else if (zyfplx != ZYFP_LX.ZYYD && zyfplx != ZYFP_LX.PTSJ_JR)
                        {
                            errorTip = string.Format("{0}xml文件<ddztxm>项表示平台统一下的货运订单，开票只能为金融平台或者专用发票平台", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            continue;
                        }
                        else
                            fpxx.zyfpLx = ZYFP_LX.PTSJ_JR;
                    }

                    // A bill without Line elements is refused.
                    XmlNodeList spNodeList = djNode.SelectNodes("Lines/Line");
                    if (spNodeList == null || spNodeList.Count == 0)
                    {
                        errorTip = string.Format("{0}单据xml文件没有包括谊素<Lines><Line>", djh);
                        Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                        continue;
                    }

                    // One dictionary per goods line, keyed by InvoiceItemField. A line's
                    // dictionary is added only after every check on it passes, at the end of the
                    // loop body.
                    fpxx.Mxxx = new List<Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string>>();
                    // Any failure inside this loop sets errorTip and breaks. Later lines of the
                    // same bill are not examined, and the whole bill is dropped after the loop.
                    foreach (XmlNode spNode in spNodeList)
                    {
                        Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string> sp = new Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string>();

                        // djhh, xmmc, jldw and ggxh only need to exist. Their text is stored as
                        // is, even when empty.
                        cNode = spNode.SelectSingleNode("djhh");
                        if (cNode == null)
                        {
                            errorTip = string.Format("{0}文件<line>谊素中没有<djhh>元素", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        sp.Add(InvoiceItemField.djhh, cNode.InnerXml);

                        cNode = spNode.SelectSingleNode("xmmc");
                        if (cNode == null)
                        {
                            errorTip = string.Format("{0}文件<line>谊素中没有<xmmc>元素", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        sp.Add(InvoiceItemField.xmmc, spNode.SelectSingleNode("xmmc").InnerXml);

                        cNode = spNode.SelectSingleNode("jldw");
                        if (cNode == null)
                        {
                            errorTip = string.Format("{0}文件<line>谊素中没有<jldw>元素", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        sp.Add(InvoiceItemField.JLDW, spNode.SelectSingleNode("jldw").InnerXml);

                        cNode = spNode.SelectSingleNode("ggxh");
                        if (cNode == null)
                        {
                            errorTip = string.Format("{0}文件<line>谊素中没有<ggxh>元素", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        sp.Add(InvoiceItemField.GGXH, spNode.SelectSingleNode("ggxh").InnerXml);

                        // With classification codes enabled, each line must carry a valid code,
                        // name, tax flag, goods remark, preference code and jshj. These values may
                        // be adjusted together before they are stored.
                        if (!IsFlbmDisabled())
                        {
                            cNode = spNode.SelectSingleNode("flbm");
                            if (cNode == null)
                            {
                                errorTip = string.Format("{0}文件<line>谊素中没有<flbm>元素", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string flbm = cNode.InnerXml;

                            // The code must pass IsValidTaxCode. It is stored under
                            // InvoiceItemField.fplx, not under a code field.
                            if (!IsValidTaxCode(flbm))
                            {
                                errorTip = string.Format("{0}文件<line>谊素中<flbm>元素的值格式不正确", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }

                            cNode = spNode.SelectSingleNode("spmc");
                            if (cNode == null)
                            {
                                errorTip = string.Format("{0}文件<line>谊素中没有<spmc>元素", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string spmc = cNode.InnerXml;
                            // The goods name limit is in bytes via ToolUtil.GetByteCount, so the
                            // usable length depends on the characters used, not just their count.
                            if (ToolUtil.GetByteCount(spmc) > MaxGoodsNameByteCount)
                            {
                                errorTip = string.Format("{0}文件<line>谊素中<spmc>元素的值超出长度限制", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }

                            cNode = spNode.SelectSingleNode(StringTable.GetString(44226));
                            if (cNode == null)
                            {
                                errorTip = string.Format(StringTable.GetString(44246), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string sl = cNode.InnerXml.ToString();
                            // sl may only be empty, resource 2720 or resource 3416. Empty is
                            // normalised to resource 2720 so later steps always see a concrete
                            // value.
                            if (sl != "" && sl != StringTable.GetString(2720) && sl != StringTable.GetString(3416))
                            {
                                errorTip = string.Format(StringTable.GetString(44328), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            if (sl == "")
                            {
                                sl = StringTable.GetString(2720);
                            }

                            cNode = spNode.SelectSingleNode(StringTable.GetString(44364));
                            if (cNode == null)
                            {
                                errorTip = string.Format(StringTable.GetString(44380), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string spbm = cNode.InnerXml;
                            // The goods remark is limited by MaxGoodsRemarkByteCount in the same
                            // byte measure.
                            if (ToolUtil.GetByteCount(spbm) > MaxGoodsRemarkByteCount)
                            {
                                errorTip = string.Format(StringTable.GetString(44458), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }

                            cNode = spNode.SelectSingleNode(StringTable.GetString(44488));
                            if (cNode == null)
                            {
                                errorTip = string.Format(StringTable.GetString(44502), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            string zxbm = cNode.InnerXml;
                            // zxbm accepts exactly four resource values or empty. Anything else
                            // rejects the bill.
                            if (zxbm != StringTable.GetString(2720) && zxbm != StringTable.GetString(3416) && zxbm != StringTable.GetString(6214) && zxbm != StringTable.GetString(7596) && zxbm != "")
                            {
                                errorTip = string.Format(StringTable.GetString(44578), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }

                            cNode = spNode.SelectSingleNode("jshj");
                            string jshjValue = cNode?.InnerXml;
                            // CheckElement returns "" when jshj is acceptable and a message
                            // otherwise; that message becomes the bill's errorTip.
                            errorTip = CheckNodeNoDot(djh, cNode, "jshj");
                            if (errorTip != "")
                            {
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }

                            // Trailing zeros are removed before the code is compared with resource
                            // 10942, so a code padded with zeros still matches. Such codes, and
                            // any starting with "3040", are refused when the invoice type is ZYFP.
                            if ((flbm.StartsWith("3040") || flbm.TrimEnd('0') == StringTable.GetString(10942)) && fplx == InvoiceType2.ZYFP)
                            {
                                errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            // A code starting with "3040" must carry a jshj of exactly zero. When
                            // it does, zxbm is then overwritten with resource 6214, whatever the
                            // file said. A blank jshj is left to the rate check further down.
                            if (flbm.StartsWith("3040") && double.TryParse(jshjValue, out double jshjRate) && jshjRate != 0)
                            {
                                errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            if (flbm.StartsWith("3040") && double.TryParse(jshjValue, out jshjRate) && jshjRate == 0)
                            {
                                zxbm = StringTable.GetString(6214);
                            }

                            // Must run after the "3040" override so ResolveTaxCodes sees the
                            // forced zxbm. zxbm, spbm and sl come back by ref and are stored in
                            // their possibly adjusted form.
                            ResolveTaxCodes(spNode.SelectSingleNode("jshj").InnerXml, ref zxbm, ref spbm, ref sl);

                            sp.Add(InvoiceItemField.fplx, flbm);
                            sp.Add(InvoiceItemField.SPMC, spmc);
                            sp.Add(InvoiceItemField.SL, sl);
                            sp.Add(InvoiceItemField.SPBM, spbm);
                            sp.Add(InvoiceItemField.zxbm, zxbm);
                        }
                        else
                        {
                            // Without classification codes the same keys are filled with
                            // placeholders. Every line dictionary therefore has the same key set
                            // either way.
                            sp.Add(InvoiceItemField.SPMC, "");
                            sp.Add(InvoiceItemField.fplx, "");
                            sp.Add(InvoiceItemField.SL, StringTable.GetString(2720));
                            sp.Add(InvoiceItemField.SPBM, "");
                            sp.Add(InvoiceItemField.zxbm, "");
                        }

                        cNode = spNode.SelectSingleNode("slv");
                        // slv must pass CheckElement. A blank value becomes resource 2720, and a
                        // value containing "%" rejects the bill.
                        errorTip = CheckNodeNoDot(djh, cNode, "slv");
                        if (errorTip != "")
                        {
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        string strSlv = cNode.InnerXml.Trim();
                        if (strSlv == "")
                        {
                            strSlv = StringTable.GetString(2720);
                        }
                        if (strSlv.Contains("%"))
                        {
                            errorTip = StringTable.GetString(44628);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }

                        cNode = spNode.SelectSingleNode("je");
                        errorTip = CheckNodeNoDot(djh, cNode, "je");
                        if (errorTip != "")
                        {
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        // je is trimmed, and the resource 2720 text is stored as "", so that
                        // marker never reaches xmje as a literal. se below is treated the same
                        // way.
                        sp.Add(InvoiceItemField.xmje, spNode.SelectSingleNode("je").InnerXml.Trim() == StringTable.GetString(2720) ? "" : spNode.SelectSingleNode("je").InnerXml.Trim());

                        cNode = spNode.SelectSingleNode("se");
                        errorTip = CheckNodeNoDot(djh, cNode, "se");
                        if (errorTip != "")
                        {
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        sp.Add(InvoiceItemField.SE, spNode.SelectSingleNode("se").InnerXml.Trim() == StringTable.GetString(2720) ? "" : spNode.SelectSingleNode("se").InnerXml.Trim());

                        cNode = spNode.SelectSingleNode("dj");
                        // dj must pass CheckElement and also be non-blank, because it is later
                        // parsed as a number for spsmz and the size comparison.
                        errorTip = CheckNodeNoDot(djh, cNode, "dj");
                        if (errorTip != "")
                        {
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        if (cNode.InnerXml.Trim() == "")
                        {
                            errorTip = string.Format("{0}文件<line>谊素中<dj>元素值为空", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }

                        string dj = spNode.SelectSingleNode("dj").InnerXml.Trim();
                        cNode = spNode.SelectSingleNode("jshj");
                        errorTip = CheckNodeNoDot(djh, cNode, "jshj");
                        if (errorTip != "")
                        {
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        string jshjText = spNode.SelectSingleNode("jshj").InnerXml.Trim();
                        // jshj is the line's rate as a number. Text that does not parse as a
                        // double rejects the bill through the else branch.
                        double jshj = -1;
                        if (double.TryParse(jshjText, out jshj))
                        {
                            // A JSFPJXS run only accepts a rate of zero on every line.
                            if (jshj != 0 && zyfplx == ZYFP_LX.JSFPJXS)
                            {
                                errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确，统一版建税发票金额限制为零", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            // A rate of 0.015 is allowed only on bills whose ptInfo equals
                            // resource 3416. A rate of 0.05 on such a bill is refused when the
                            // invoice type is PTFP.
                            if (jshj == 0.015 && ptInfo != StringTable.GetString(3416))
                            {
                                errorTip = string.Format(StringTable.GetString(44776), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            if (jshj == 0.05 && ptInfo == StringTable.GetString(3416) && fplx == InvoiceType2.PTFP)
                            {
                                errorTip = string.Format(StringTable.GetString(44820), djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }
                            if (jshj == 0.015 && ptInfo == StringTable.GetString(3416))
                            {
                                if (fpxx.zyfpLx == ZYFP_LX.JSFPPT || fpxx.zyfpLx == ZYFP_LX.ZYYD)
                                {
                                    fpxx.zyfpLx = ZYFP_LX.JSFPPT;
                                }
                                else
                                {
                                    errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确,该文件发票类型不是平台开票", djh);
                                    Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                    break;

                                }
                            }
                            if (jshj == 0.05 && ptInfo == StringTable.GetString(3416))
                            {
                                if (fpxx.zyfpLx == ZYFP_LX.JSFPZY || fpxx.zyfpLx == ZYFP_LX.ZYYD)
                                {
                                    fpxx.zyfpLx = ZYFP_LX.JSFPZY;
                                }
                                else
                                {
                                    errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确,该文件发票类型不是平台开票", djh);
                                    Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                    break;

                                }
                            }

                            // The list stays distinct, so two lines at 0.13 count once when sLv is
                            // chosen.
                            if (!djslList.Contains(jshj))
                            {
                                djslList.Add(jshj);
                            }
                            // The rate must be in the allowed list. Zero is refused for ZYFP. A
                            // bill set to JSFPZY may only use 0.05, and one set to JSFPPT only
                            // 0.015. For example, 0 on a ZYFP bill fails even when 0 is in
                            // dzslList.
                            bool flag = dzslList.Contains(jshj)
                                && (jshj != 0 || fplx != InvoiceType2.ZYFP)
                                && (fpxx.zyfpLx != ZYFP_LX.JSFPZY || jshj == 0.05)
                                && (fpxx.zyfpLx != ZYFP_LX.JSFPPT || jshj == 0.015);
                            if (!flag)
                            {
                                errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确", djh);
                                Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                                break;
                            }

                        }
                        else
                        {
                            errorTip = string.Format("{0}文件<line>谊素中<jshj>元素的值不正确", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;
                        }
                        sp.Add(InvoiceItemField.DJ, dj);
                        // hsbz is resource 6246 when dj contains "%" and resource 2720 otherwise.
                        sp.Add(InvoiceItemField.HSBZ, dj.Contains("%") ? StringTable.GetString(6246) : StringTable.GetString(2720));
                        sp.Add(InvoiceItemField.SLV, jshjText);
                      
                        // spsmz is dj times jshj, formatted with two decimals. For example, dj
                        // "100" and jshj "0.13" give "13.00".
                        string spsmz = (double.Parse(dj) * double.Parse(jshjText)).ToString("0.00");
                        sp.Add(InvoiceItemField.spsmz, spsmz);

                        sp.Add(InvoiceItemField.KCE, "");
                        sp.Add(InvoiceItemField.LSLVBS, StringTable.GetString(9866));
                        // The trimmed slv text is stored under spje and is then compared against
                        // dj.
                        sp.Add(InvoiceItemField.SPJE, strSlv);

                        // |dj| must be strictly greater than |slv|. For example, dj 10 with slv 10
                        // is rejected, while dj 10 with slv -9 passes. On rejection the dictionary
                        // already holds its entries but is never added to Mxxx.
                        if (Math.Abs(double.Parse(dj)) <= Math.Abs(double.Parse(strSlv)))
                        {
                            errorTip = string.Format("{0}文件<line>谊素中<dj>元素的值必须大于<jshj>", djh);
                            Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"), DjhHex, errorTip));
                            break;

                        }
                        fpxx.Mxxx.Add(sp);
                    }

                    // A non-empty errorTip means some line failed. The bill's InvoiceInfo is
                    // discarded and nothing of it is returned.
                    if (errorTip != "")
                    {
                        continue;
                    }
                    else
                    {
                        // A single distinct rate becomes sLv in "F3" form, so 0.13 becomes
                        // "0.130". Mixed rates, or no lines at all, leave sLv as "".
                        if (djslList.Count == 1)
                        {
                            fpxx.sLv = djslList[0].ToString("F3");
                        }
                        else
                        {
                            fpxx.sLv = "";
                        }
                        // The bill number is used both as the Djfp key and as xsdjbh, and the Djfp
                        // remembers which file it came from.
                        Alritec.Fwkp.Fptk.Form.DeclarationRecord djfp = new DeclarationRecord(djh);
                        djfp.File = djFName;
                        fpxx.xsdjbh = djh;
                        djfp.Fpxx = fpxx;
                        djfps.Add(djfp);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a load or number parse failure, stops the remaining
                // bills. Bills accepted before it stay in the returned list, and the message is
                // logged and shown under code JXFP-000223.
                errorTip = "解析文件出错，信息：" + ex.Message;
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("JXFP-000223", new string[1] { errorTip });
            }
            return djfps;
        }
    }
}
