/*
 * Turns one InvoiceInfo into an XmlDocument with a gb2312 declaration and a single kpda root
 * element, filled with invoice-level elements and a hylist of hyxx item elements. Both
 * CreateDKFPXml overloads pick a layout by fp.fplx: ZYFP gets one element order, and every other
 * type gets another order with extra always-empty elements. The second overload writes the same
 * content plus cxfphm, cxfpdm and djskflag. Each hyxx comes from Createmxxx, and the kplx number
 * comes from FormatFpLx. Any exception while building is logged and the call returns null, so
 * callers never get back a partly built document.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;

#endregion

namespace Alritec.Fwkp.Fptk
{
    /// <summary>
    /// 由发票流水号生成Xml。
    /// </summary>
    public class XmlProcessor
    {
        /// <summary>
        /// 实例化Log4Net接口
        /// </summary>
        private readonly log4net.ILog log = LogUtil.GetLogger<XmlProcessor>();


        /// <summary>
        /// 根据流水号号段生成打开发票的XML字符串
        /// </summary>
        /// <param name="fp">要生成Xml的发票。</param>
        /// <returns>Xml字符串。</returns>
        public XmlDocument CreateDKFPXml(InvoiceInfo fp)
        {
            // A null invoice returns null before any document exists. A failure later on also
            // returns null.
            if (fp == null)
            {
                return null;
            }
            // Every node below is created by this document, because XmlDocument only accepts child
            // nodes that belong to the same document.
            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmldecl;
            // XmlDocument requires the declaration to be its first child, so it is appended before
            // the root element.
            xmldecl = doc.CreateXmlDeclaration("1.0", "gb2312", "");
            doc.AppendChild(xmldecl);
            XmlNode root;
            // Everything after the declaration runs inside this try. If any step throws, the steps
            // after it are skipped and the partly built document is discarded.
            try
            {
                // Only ZYFP takes this layout. JSFP, JDCPFP, PTFP and any other value of fplx all
                // fall to the else layout below.
                if (fp.fplx == InvoiceType2.ZYFP)
                {
                    // The root is appended to the document before its children. A document may
                    // hold only one root element, so this happens once per call.
                    root = doc.CreateNode(System.Xml.XmlNodeType.Element, "kpda", "");
                    doc.AppendChild(root);
                    XmlNode fphm;
                    // The element names are the strings passed to CreateElement, not the local
                    // variable names. For example, fp.fphm is written as lzhm and fp.fpdm as lzdm.
                    fphm = doc.CreateElement("lzhm");
                    fphm.InnerText = fp.fphm;
                    root.AppendChild(fphm);

                    XmlNode fpdm;
                    fpdm = doc.CreateElement("lzdm");
                    fpdm.InnerText = fp.fpdm;
                    root.AppendChild(fpdm);

                    XmlNode xfyhzh;
                    xfyhzh = doc.CreateElement("xfyhzh");
                    xfyhzh.InnerText = fp.xfyhzh;
                    root.AppendChild(xfyhzh);

                    XmlNode fplx;
                    fplx = doc.CreateElement("kplx");
                    // In this branch fplx is always ZYFP, so FormatFpLx returns 1 and kplx always
                    // holds "1".
                    fplx.InnerText = FormatFpLx(fp.fplx).ToString();
                    root.AppendChild(fplx);

                    XmlNode zsfs;
                    zsfs = doc.CreateElement("zsfs");
                    // zsfs is written as the fixed text Y in every layout, whatever the invoice
                    // holds.
                    zsfs.InnerText = "Y";
                    root.AppendChild(zsfs);

                    XmlNode kjrq;
                    kjrq = doc.CreateElement("kprq");
                    // Convert.ToDateTime throws a FormatException on unparseable input, and the
                    // catch block then stops the build here. The pattern uses a 24-hour clock, so
                    // a time of five past two in the afternoon is written as 14:05:00.
                    DateTime temp = Convert.ToDateTime(fp.kprq);
                    kjrq.InnerText = temp.ToString("yyyy-MM-dd HH:mm:ss");
                    root.AppendChild(kjrq);

                    XmlNode je;
                    je = doc.CreateElement("je");
                    je.InnerText = fp.je;
                    root.AppendChild(je);

                    XmlNode se;
                    // The slv element gets fp.sLv, and the se element gets fp.se through the local
                    // variable sdj.
                    se = doc.CreateElement("slv");
                    se.InnerText = fp.sLv;
                    root.AppendChild(se);

                    XmlNode sdj;
                    sdj = doc.CreateElement("se");
                    sdj.InnerText = fp.se;
                    root.AppendChild(sdj);

                    XmlNode gfsh;
                    gfsh = doc.CreateElement("gfsh");
                    gfsh.InnerText = fp.gfsh;
                    root.AppendChild(gfsh);


                    XmlNode gfmc;
                    gfmc = doc.CreateElement("gfmc");
                    gfmc.InnerText = fp.gfmc;
                    root.AppendChild(gfmc);

                    XmlNode gfdz;
                    gfdz = doc.CreateElement("gfdzdh");
                    gfdz.InnerText = fp.gfdzdh;
                    root.AppendChild(gfdz);

                    XmlNode gfyhzh;
                    gfyhzh = doc.CreateElement("gfyhzh");
                    gfyhzh.InnerText = fp.gfyhzh;
                    root.AppendChild(gfyhzh);

                    XmlNode xfsh;
                    xfsh = doc.CreateElement("xfsh");
                    xfsh.InnerText = fp.xfsh;
                    root.AppendChild(xfsh);

                    XmlNode xfmc;
                    xfmc = doc.CreateElement("xfmc");
                    xfmc.InnerText = fp.xfmc;
                    root.AppendChild(xfmc);

                    XmlNode xfdz;
                    xfdz = doc.CreateElement("xfdzdh");
                    xfdz.InnerText = fp.xfdzdh;
                    root.AppendChild(xfdz);

                    XmlNode bz;
                    bz = doc.CreateElement("bz");
                    // fp.bz must be valid Base64. A null or malformed value throws, so the
                    // document ends just before bz and has no staff fields and no hylist. The
                    // decoded bytes are passed to ToolUtil.GetString.
                    bz.InnerText = ToolUtil.GetString(Convert.FromBase64String(fp.bz));
                    root.AppendChild(bz);

                    XmlNode zfsj;
                    zfsj = doc.CreateElement("zfsj");
                    // zfsj, zfr and cphr are always written as empty elements in this layout, so
                    // the element is present even though it has no content.
                    zfsj.InnerText = "";
                    root.AppendChild(zfsj);

                    XmlNode zfr;
                    zfr = doc.CreateElement("zfr");
                    zfr.InnerText = "";
                    root.AppendChild(zfr);

                    XmlNode skr;
                    skr = doc.CreateElement("skr");
                    skr.InnerText = fp.skr;
                    root.AppendChild(skr);

                    XmlNode fhr;
                    fhr = doc.CreateElement("fhr");
                    fhr.InnerText = fp.fhr;
                    root.AppendChild(fhr);

                    XmlNode kpr;
                    kpr = doc.CreateElement("kpr");
                    kpr.InnerText = fp.kpr;
                    root.AppendChild(kpr);

                    XmlNode cphr;
                    cphr = doc.CreateElement("cphr");
                    cphr.InnerText = "";
                    root.AppendChild(cphr);

                    XmlNode zfbz;
                    zfbz = doc.CreateElement("zfbz");
                    // Only this layout takes zfbz from the invoice: Y when fp.zfbz is true, N
                    // otherwise.
                    zfbz.InnerText = fp.zfbz ? "Y" : "N";
                    root.AppendChild(zfbz);

                    XmlNode mxlist;
                    mxlist = doc.CreateElement("hylist");
                    // hylist is appended before any items are added, so an invoice with no items
                    // still produces an empty hylist element.
                    root.AppendChild(mxlist);
                    // Qdxx takes precedence over Mxxx. Mxxx is used only when Qdxx is null or has
                    // no entries. For example, 3 Qdxx entries and 10 Mxxx entries produce 3 hyxx
                    // elements, all taken from Qdxx.
                    if (fp.Qdxx != null && fp.Qdxx.Count > 0)
                    {
                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Qdxx)
                        {
                            XmlNode mxp;
                            // Createmxxx returns a node that is not yet attached, so appending
                            // here fixes the item order to the order of the list.
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                    else if (fp.Mxxx != null && fp.Mxxx.Count > 0)
                    {
                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Mxxx)
                        {
                            XmlNode mxp;
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                }
                else
                {
                    // This layout matches the ZYFP one up to xfmc. After that it writes a
                    // different set and order of elements, and some of them are always empty.
                    root = doc.CreateNode(System.Xml.XmlNodeType.Element, "kpda", "");
                    doc.AppendChild(root);
                    XmlNode fphm;
                    fphm = doc.CreateElement("lzhm");
                    fphm.InnerText = fp.fphm;
                    root.AppendChild(fphm);

                    XmlNode fpdm;
                    fpdm = doc.CreateElement("lzdm");
                    fpdm.InnerText = fp.fpdm;
                    root.AppendChild(fpdm);

                    XmlNode xfyhzh;
                    xfyhzh = doc.CreateElement("xfyhzh");
                    xfyhzh.InnerText = fp.xfyhzh;
                    root.AppendChild(xfyhzh);

                    XmlNode fplx;
                    fplx = doc.CreateElement("kplx");
                    fplx.InnerText = FormatFpLx(fp.fplx).ToString();
                    root.AppendChild(fplx);

                    XmlNode zsfs;
                    zsfs = doc.CreateElement("zsfs");
                    zsfs.InnerText = "Y";
                    root.AppendChild(zsfs);

                    XmlNode kjrq;
                    kjrq = doc.CreateElement("kprq");
                    DateTime temp = Convert.ToDateTime(fp.kprq);
                    kjrq.InnerText = temp.ToString("yyyy-MM-dd HH:mm:ss");
                    root.AppendChild(kjrq);

                    XmlNode je;
                    je = doc.CreateElement("je");
                    je.InnerText = fp.je;
                    root.AppendChild(je);

                    XmlNode se;
                    se = doc.CreateElement("slv");
                    se.InnerText = fp.sLv;
                    root.AppendChild(se);

                    XmlNode sdj;
                    sdj = doc.CreateElement("se");
                    sdj.InnerText = fp.se;
                    root.AppendChild(sdj);

                    XmlNode gfsh;
                    gfsh = doc.CreateElement("gfsh");
                    gfsh.InnerText = fp.gfsh;
                    root.AppendChild(gfsh);

                    XmlNode gfmc;
                    gfmc = doc.CreateElement("gfmc");
                    gfmc.InnerText = fp.gfmc;
                    root.AppendChild(gfmc);

                    XmlNode gfdz;
                    gfdz = doc.CreateElement("gfdzdh");
                    gfdz.InnerText = fp.gfdzdh;
                    root.AppendChild(gfdz);

                    XmlNode gfyhzh;
                    gfyhzh = doc.CreateElement("gfyhzh");
                    gfyhzh.InnerText = fp.gfyhzh;
                    root.AppendChild(gfyhzh);

                    XmlNode xfsh;
                    xfsh = doc.CreateElement("xfsh");
                    xfsh.InnerText = fp.xfsh;
                    root.AppendChild(xfsh);

                    XmlNode xfmc;
                    xfmc = doc.CreateElement("xfmc");
                    xfmc.InnerText = fp.xfmc;
                    root.AppendChild(xfmc);

                    XmlNode xfdz2;
                    xfdz2 = doc.CreateElement("xfdz");
                    xfdz2.InnerText = fp.xfdzdh;
                    root.AppendChild(xfdz2);

                    XmlNode xfyhzh2;
                    xfyhzh2 = doc.CreateElement("xfdzdh");
                    xfyhzh2.InnerText = fp.xfdzdh;
                    root.AppendChild(xfyhzh2);

                    XmlNode bz;
                    bz = doc.CreateElement("bz");
                    bz.InnerText = ToolUtil.GetString(Convert.FromBase64String(fp.bz));
                    root.AppendChild(bz);

                    XmlNode cphr;
                    cphr = doc.CreateElement("cphr");
                    cphr.InnerText = "";
                    root.AppendChild(cphr);

                    XmlNode ghdwsh;
                    // ghdwsh, ghdwmc, yfpdm and yfphm are only emitted in this layout, and always
                    // with empty text.
                    ghdwsh = doc.CreateElement("ghdwsh");
                    ghdwsh.InnerText = "";
                    root.AppendChild(ghdwsh);

                    XmlNode ghdwmc;
                    ghdwmc = doc.CreateElement("ghdwmc");
                    ghdwmc.InnerText = "";
                    root.AppendChild(ghdwmc);

                    XmlNode yfpdm = doc.CreateElement("yfpdm");
                    yfpdm.InnerText = "";
                    root.AppendChild(yfpdm);

                    XmlNode yfphm = doc.CreateElement("yfphm");
                    yfphm.InnerText = "";
                    root.AppendChild(yfphm);

                    XmlNode skr;
                    skr = doc.CreateElement("skr");
                    skr.InnerText = fp.skr;
                    root.AppendChild(skr);

                    XmlNode fhr;
                    fhr = doc.CreateElement("fhr");
                    fhr.InnerText = fp.fhr;
                    root.AppendChild(fhr);

                    XmlNode kpr;
                    kpr = doc.CreateElement("kpr");
                    kpr.InnerText = fp.kpr;
                    root.AppendChild(kpr);

                    XmlNode zfbz;
                    zfbz = doc.CreateElement("zfbz");
                    // Here zfbz is always N and fp.zfbz is not read.
                    zfbz.InnerText = "N";
                    root.AppendChild(zfbz);

                    // In this layout zfsj and zfr come after zfbz, while the ZYFP layout places
                    // them before skr. Elements appear in the order they are appended.
                    XmlNode zfsj;
                    zfsj = doc.CreateElement("zfsj");
                    zfsj.InnerText = "";
                    root.AppendChild(zfsj);

                    XmlNode zfr;
                    zfr = doc.CreateElement("zfr");
                    zfr.InnerText = "";
                    root.AppendChild(zfr);

                    XmlNode mxlist;
                    mxlist = doc.CreateElement("hylist");
                    root.AppendChild(mxlist);
                    // Same choice of item source as the ZYFP branch: Qdxx if it has entries,
                    // otherwise Mxxx, otherwise an empty hylist.
                    if (fp.Qdxx != null && fp.Qdxx.Count > 0)
                    {
                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Qdxx)
                        {
                            XmlNode mxp;
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                    else if (fp.Mxxx != null && fp.Mxxx.Count > 0)
                    {

                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Mxxx)
                        {
                            XmlNode mxp;
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The partial document is discarded and
                // null is returned, so the caller can tell the build failed.
                log.Error("XML参数生成失败" + e.Message);
                return null;
            }
            // A document is returned only when every step succeeded.
            return doc;
        }

        /// <summary>
        /// 根据流水号号段生成打开发票的XML字符串
        /// </summary>
        /// <param name="fp">要生成Xml的发票。</param>
        /// <param name="cxfphm">指向发票号码</param>
        /// <param name="cxfpdm">指向发票代码</param>
        /// <param name="sgkp">税控开关</param>
        /// <returns>Xml字符串。</returns>
        public XmlDocument CreateDKFPXml(InvoiceInfo fp, string cxfphm, string cxfpdm, string sgkp = "Y")
        {
            // A null invoice returns null, as in the first overload.
            if (fp == null)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "gb2312", "");
            doc.AppendChild(xmldecl);
            XmlNode root;
            try
            {
                // Both layouts repeat the first overload's layouts, with cxfphm and cxfpdm right
                // after lzdm and one extra djskflag element.
                if (fp.fplx == InvoiceType2.ZYFP)
                {
                    root = doc.CreateNode(System.Xml.XmlNodeType.Element, "kpda", "");
                    doc.AppendChild(root);
                    XmlNode fphm;
                    fphm = doc.CreateElement("lzhm");
                    fphm.InnerText = fp.fphm;
                    root.AppendChild(fphm);

                    XmlNode fpdm;
                    fpdm = doc.CreateElement("lzdm");
                    fpdm.InnerText = fp.fpdm;
                    root.AppendChild(fpdm);

                    XmlNode cxfp;
                    // cxfphm and cxfpdm are written exactly as passed, with no check on their
                    // content.
                    cxfp = doc.CreateElement("cxfphm");
                    cxfp.InnerText = cxfphm;
                    root.AppendChild(cxfp);

                    XmlNode cxdm;
                    cxdm = doc.CreateElement("cxfpdm");
                    cxdm.InnerText = cxfpdm;
                    root.AppendChild(cxdm);

                    XmlNode xfyhzh;
                    xfyhzh = doc.CreateElement("xfyhzh");
                    xfyhzh.InnerText = fp.xfyhzh;
                    root.AppendChild(xfyhzh);

                    XmlNode fplx;
                    fplx = doc.CreateElement("kplx");
                    fplx.InnerText = FormatFpLx(fp.fplx).ToString();
                    root.AppendChild(fplx);

                    XmlNode zsfs;
                    zsfs = doc.CreateElement("zsfs");
                    zsfs.InnerText = "Y";
                    root.AppendChild(zsfs);

                    XmlNode kjrq;
                    kjrq = doc.CreateElement("kprq");
                    // Date parsing and formatting follow the same rules as the first overload, so
                    // a failure here leaves kpda holding only the elements appended before kprq.
                    DateTime temp = Convert.ToDateTime(fp.kprq);
                    kjrq.InnerText = temp.ToString("yyyy-MM-dd HH:mm:ss");
                    root.AppendChild(kjrq);

                    XmlNode je;
                    je = doc.CreateElement("je");
                    je.InnerText = fp.je;
                    root.AppendChild(je);

                    XmlNode se;
                    se = doc.CreateElement("slv");
                    se.InnerText = fp.sLv;
                    root.AppendChild(se);

                    XmlNode sdj;
                    sdj = doc.CreateElement("se");
                    sdj.InnerText = fp.se;
                    root.AppendChild(sdj);

                    XmlNode gfsh;
                    gfsh = doc.CreateElement("gfsh");
                    gfsh.InnerText = fp.gfsh;
                    root.AppendChild(gfsh);

                    XmlNode gfmc;
                    gfmc = doc.CreateElement("gfmc");
                    gfmc.InnerText = fp.gfmc;
                    root.AppendChild(gfmc);

                    XmlNode gfdz;
                    gfdz = doc.CreateElement("gfdzdh");
                    gfdz.InnerText = fp.gfdzdh;
                    root.AppendChild(gfdz);

                    XmlNode gfyhzh;
                    gfyhzh = doc.CreateElement("gfyhzh");
                    gfyhzh.InnerText = fp.gfyhzh;
                    root.AppendChild(gfyhzh);

                    XmlNode xfsh;
                    xfsh = doc.CreateElement("xfsh");
                    xfsh.InnerText = fp.xfsh;
                    root.AppendChild(xfsh);

                    XmlNode xfmc;
                    xfmc = doc.CreateElement("xfmc");
                    xfmc.InnerText = fp.xfmc;
                    root.AppendChild(xfmc);

                    XmlNode xfdz;
                    xfdz = doc.CreateElement("xfdzdh");
                    xfdz.InnerText = fp.xfdzdh;
                    root.AppendChild(xfdz);

                    // 添加税控开关
                    XmlNode sgkpkg;
                    // djskflag gets sgkp verbatim. Callers that omit the argument get Y.
                    sgkpkg = doc.CreateElement("djskflag");
                    sgkpkg.InnerText = sgkp;
                    root.AppendChild(sgkpkg);

                    XmlNode bz;
                    bz = doc.CreateElement("bz");
                    // The same Base64 requirement on fp.bz applies. A failure here leaves djskflag
                    // as the last element of kpda.
                    bz.InnerText = ToolUtil.GetString(Convert.FromBase64String(fp.bz));
                    root.AppendChild(bz);

                    XmlNode zfsj;
                    zfsj = doc.CreateElement("zfsj");
                    zfsj.InnerText = "";
                    root.AppendChild(zfsj);

                    XmlNode zfr;
                    zfr = doc.CreateElement("zfr");
                    zfr.InnerText = "";
                    root.AppendChild(zfr);

                    XmlNode skr;
                    skr = doc.CreateElement("skr");
                    skr.InnerText = fp.skr;
                    root.AppendChild(skr);

                    XmlNode fhr;
                    fhr = doc.CreateElement("fhr");
                    fhr.InnerText = fp.fhr;
                    root.AppendChild(fhr);

                    XmlNode kpr;
                    kpr = doc.CreateElement("kpr");
                    kpr.InnerText = fp.kpr;
                    root.AppendChild(kpr);

                    XmlNode cphr;
                    cphr = doc.CreateElement("cphr");
                    cphr.InnerText = "";
                    root.AppendChild(cphr);

                    XmlNode zfbz;
                    zfbz = doc.CreateElement("zfbz");
                    // As in the first overload, only the ZYFP layout reflects fp.zfbz.
                    zfbz.InnerText = fp.zfbz ? "Y" : "N";
                    root.AppendChild(zfbz);

                    XmlNode mxlist;
                    mxlist = doc.CreateElement("hylist");
                    root.AppendChild(mxlist);
                    // Qdxx wins over Mxxx whenever it has at least one entry.
                    if (fp.Qdxx != null && fp.Qdxx.Count > 0)
                    {
                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Qdxx)
                        {
                            XmlNode mxp;
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                    else if (fp.Mxxx != null && fp.Mxxx.Count > 0)
                    {
                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Mxxx)
                        {
                            XmlNode mxp;
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                }
                else
                {
                    // The non-ZYFP layout of this overload has the extra elements in the same
                    // positions, relative to the ZYFP layout, as in the first overload.
                    root = doc.CreateNode(System.Xml.XmlNodeType.Element, "kpda", "");
                    doc.AppendChild(root);
                    XmlNode fphm;
                    fphm = doc.CreateElement("lzhm");
                    fphm.InnerText = fp.fphm;
                    root.AppendChild(fphm);

                    XmlNode fpdm;
                    fpdm = doc.CreateElement("lzdm");
                    fpdm.InnerText = fp.fpdm;
                    root.AppendChild(fpdm);

                    XmlNode cxfp;
                    cxfp = doc.CreateElement("cxfphm");
                    cxfp.InnerText = cxfphm;
                    root.AppendChild(cxfp);

                    XmlNode cxdm;
                    cxdm = doc.CreateElement("cxfpdm");
                    cxdm.InnerText = cxfpdm;
                    root.AppendChild(cxdm);

                    XmlNode xfyhzh;
                    xfyhzh = doc.CreateElement("xfyhzh");
                    xfyhzh.InnerText = fp.xfyhzh;
                    root.AppendChild(xfyhzh);

                    XmlNode fplx;
                    fplx = doc.CreateElement("kplx");
                    fplx.InnerText = FormatFpLx(fp.fplx).ToString();
                    root.AppendChild(fplx);

                    XmlNode zsfs;
                    zsfs = doc.CreateElement("zsfs");
                    zsfs.InnerText = "Y";
                    root.AppendChild(zsfs);

                    XmlNode kjrq;
                    kjrq = doc.CreateElement("kprq");
                    DateTime temp = Convert.ToDateTime(fp.kprq);
                    kjrq.InnerText = temp.ToString("yyyy-MM-dd HH:mm:ss");
                    root.AppendChild(kjrq);

                    XmlNode je;
                    je = doc.CreateElement("je");
                    je.InnerText = fp.je;
                    root.AppendChild(je);

                    XmlNode se;
                    se = doc.CreateElement("slv");
                    se.InnerText = fp.sLv;
                    root.AppendChild(se);

                    XmlNode sdj;
                    sdj = doc.CreateElement("se");
                    sdj.InnerText = fp.se;
                    root.AppendChild(sdj);

                    XmlNode gfsh;
                    gfsh = doc.CreateElement("gfsh");
                    gfsh.InnerText = fp.gfsh;
                    root.AppendChild(gfsh);

                    XmlNode gfmc;
                    gfmc = doc.CreateElement("gfmc");
                    gfmc.InnerText = fp.gfmc;
                    root.AppendChild(gfmc);

                    XmlNode gfdz;
                    gfdz = doc.CreateElement("gfdzdh");
                    gfdz.InnerText = fp.gfdzdh;
                    root.AppendChild(gfdz);

                    XmlNode gfyhzh;
                    gfyhzh = doc.CreateElement("gfyhzh");
                    gfyhzh.InnerText = fp.gfyhzh;
                    root.AppendChild(gfyhzh);

                    XmlNode xfsh;
                    xfsh = doc.CreateElement("xfsh");
                    xfsh.InnerText = fp.xfsh;
                    root.AppendChild(xfsh);

                    XmlNode xfmc;
                    xfmc = doc.CreateElement("xfmc");
                    xfmc.InnerText = fp.xfmc;
                    root.AppendChild(xfmc);

                    XmlNode xfdz2;
                    xfdz2 = doc.CreateElement("xfdz");
                    xfdz2.InnerText = fp.xfdzdh;
                    root.AppendChild(xfdz2);

                    XmlNode xfyhzh2;
                    xfyhzh2 = doc.CreateElement("xfdzdh");
                    xfyhzh2.InnerText = fp.xfdzdh;
                    root.AppendChild(xfyhzh2);

                    // 添加税控开关
                    XmlNode sgkpkg;
                    // In this layout djskflag comes after the second xfdzdh element and just
                    // before bz.
                    sgkpkg = doc.CreateElement("djskflag");
                    sgkpkg.InnerText = sgkp;
                    root.AppendChild(sgkpkg);

                    XmlNode bz;
                    bz = doc.CreateElement("bz");
                    bz.InnerText = ToolUtil.GetString(Convert.FromBase64String(fp.bz));
                    root.AppendChild(bz);

                    XmlNode cphr;
                    cphr = doc.CreateElement("cphr");
                    cphr.InnerText = "";
                    root.AppendChild(cphr);

                    XmlNode ghdwsh;
                    ghdwsh = doc.CreateElement("ghdwsh");
                    ghdwsh.InnerText = "";
                    root.AppendChild(ghdwsh);

                    XmlNode ghdwmc;
                    ghdwmc = doc.CreateElement("ghdwmc");
                    ghdwmc.InnerText = "";
                    root.AppendChild(ghdwmc);

                    // The four always-empty elements appear here too, between ghdwmc and skr.
                    XmlNode yfpdm = doc.CreateElement("yfpdm");
                    yfpdm.InnerText = "";
                    root.AppendChild(yfpdm);

                    XmlNode yfphm = doc.CreateElement("yfphm");
                    yfphm.InnerText = "";
                    root.AppendChild(yfphm);

                    XmlNode skr;
                    skr = doc.CreateElement("skr");
                    skr.InnerText = fp.skr;
                    root.AppendChild(skr);

                    XmlNode fhr;
                    fhr = doc.CreateElement("fhr");
                    fhr.InnerText = fp.fhr;
                    root.AppendChild(fhr);

                    XmlNode kpr;
                    kpr = doc.CreateElement("kpr");
                    kpr.InnerText = fp.kpr;
                    root.AppendChild(kpr);

                    XmlNode zfbz;
                    zfbz = doc.CreateElement("zfbz");
                    // zfbz is fixed to N here as well, whatever fp.zfbz holds.
                    zfbz.InnerText = "N";
                    root.AppendChild(zfbz);

                    XmlNode zfsj;
                    zfsj = doc.CreateElement("zfsj");
                    zfsj.InnerText = "";
                    root.AppendChild(zfsj);

                    XmlNode zfr;
                    zfr = doc.CreateElement("zfr");
                    zfr.InnerText = "";
                    root.AppendChild(zfr);

                    XmlNode mxlist;
                    mxlist = doc.CreateElement("hylist");
                    root.AppendChild(mxlist);
                    // Items are chosen the same way: Qdxx first, Mxxx only as a fallback.
                    if (fp.Qdxx != null && fp.Qdxx.Count > 0)
                    {
                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Qdxx)
                        {
                            XmlNode mxp;
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                    else if (fp.Mxxx != null && fp.Mxxx.Count > 0)
                    {

                        foreach (Dictionary<InvoiceItemField, string> sp in fp.Mxxx)
                        {
                            XmlNode mxp;
                            mxp = Createmxxx(fp, doc, sp);
                            mxlist.AppendChild(mxp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged, as in the first overload, and null is returned instead
                // of the partial document.
                log.Error("XML参数生成失败" + e.Message);
                return null;
            }
            return doc;
        }

        /// <summary>
        /// 生成打开发票的详细信息节点。
        /// </summary>
        /// <param name="fp">所属发票。</param>
        /// <param name="doc">Xml文档。</param>
        /// <param name="sp">商品行信息。</param>
        /// <returns>商品行节点。</returns>
        private XmlNode Createmxxx(InvoiceInfo fp, XmlDocument doc, Dictionary<InvoiceItemField, string> sp)
        {
            // Every node is created from the caller's doc, so the returned hyxx can be appended
            // into that document's hylist.
            XmlNode hyxx, spmc, spdm, hsbz, jehsl, sl, dj, slv, dw;
            hyxx = doc.CreateElement("hyxx");
            spmc = doc.CreateElement("spmc");
            // The dictionary indexer throws KeyNotFoundException for a missing key. That exception
            // reaches the caller's catch block, so hylist keeps only the items appended before the
            // failing one.
            spmc.InnerText = sp[InvoiceItemField.NAME];
            hyxx.AppendChild(spmc);

            spdm = doc.CreateElement("spdm");
            spdm.InnerText = sp[InvoiceItemField.CODE];
            hyxx.AppendChild(spdm);

            hsbz = doc.CreateElement("hsbz");
            // hsbz and JE are copied as raw strings from the item, with no formatting.
            hsbz.InnerText = sp[InvoiceItemField.HSBZ];
            hyxx.AppendChild(hsbz);

            jehsl = doc.CreateElement("jehsl");
            jehsl.InnerText = sp[InvoiceItemField.JE];
            hyxx.AppendChild(jehsl);

            sl = doc.CreateElement("sl");
            sl.InnerText = sp[InvoiceItemField.SL];
            hyxx.AppendChild(sl);

            dj = doc.CreateElement("dj");
            // The comparison is an exact string match, so only "2" selects Get_Print_Dj, called on
            // the owning invoice with this item and the argument 1. Values such as " 2" take the
            // item's DJ. A missing HSJBZ key throws.
            dj.InnerText = sp[InvoiceItemField.HSJBZ] == "2" ? fp.Get_Print_Dj(sp, 1) : sp[InvoiceItemField.DJ];
            hyxx.AppendChild(dj);

            slv = doc.CreateElement("slv");
            slv.InnerText = sp[InvoiceItemField.SLV];
            hyxx.AppendChild(slv);

            dw = doc.CreateElement("dw");
            dw.InnerText = sp[InvoiceItemField.DW];
            hyxx.AppendChild(dw);

            // The node is returned detached. The caller decides where it goes and appends it,
            // which sets the position of each item in hylist.
            return hyxx;
        }

        /// <summary>
        /// 将发票类型转换为Xml报文中的数值型。
        /// </summary>
        /// <param name="fplx">发票类型。</param>
        /// <returns>Xml报文中定义的发票类型。</returns>
        private int FormatFpLx(InvoiceType2 fplx)
        {
            // ZYFP maps to 1 and JSFP maps to 2. JDCPFP, PTFP and any other value all reach 0, so
            // only two types give a nonzero code. CreateDKFPXml writes the result with ToString,
            // so JSFP appears as "2" in kplx.
            if (fplx == InvoiceType2.ZYFP)
            {
                return 1;
            }

            if (fplx == InvoiceType2.JSFP)
            {
                return 2;
            }

            if (fplx == InvoiceType2.JDCPFP)
            {
                return 0;
            }

            if (fplx == InvoiceType2.PTFP)
            {
                return 0;
            }
            // This final return covers every type not tested above, so an unknown type yields 0
            // and never throws.
            return 0;
        }
    }
}
