/*
 * Reads one invoice into an InvoiceInfo, either from the local SQLite database or from a file or
 * XML text. QueryInvoice picks a loader by invoice type. For four of the types it calls
 * queryEleFpxx, which returns cachedInvoice when type, code and number all match. Otherwise
 * queryEleFpxx runs a header query, an item query and, only when the header's list flag is set, a
 * list query, all with one shared parameter dictionary. FindInvoice and LoadInvoice both build an
 * XmlDocument and pass it to ParseRedInvoiceXml2 when a certain node exists, or to
 * ParseRedInvoiceFlat when it does not.
 */
using System;
using System.Collections;
using Alritec.Fwkp.BusinessObject;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Dao;
using log4net;
using ResourceStrings;

namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : App.InvoiceServices.IInvoiceService
    {
        /// <summary>
        /// Returns null and sets lastError when the header query finds no rows. Otherwise it
        /// returns the filled InvoiceInfo and sets lastError to the success value.
        /// </summary>
        private InvoiceInfo queryEleFpxx(InvoiceType2 fplx, string fpdm, int fphm)
        {
            // The number is compared as an integer, so a cached fphm stored with leading zeros
            // still matches: "00001234" parses to 1234 and equals an fphm of 1234.
            if (cachedInvoice != null && cachedInvoice.fplx == fplx && cachedInvoice.fpdm.Equals(fpdm) && int.Parse(cachedInvoice.fphm)==fphm)
            {
                return cachedInvoice;
            }
            string strFplx = Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(fplx);
            // fphm is turned back into text with a format string from the table, so the stored
            // number text follows that format and not the caller's spelling.
            InvoiceInfo fxx = new InvoiceInfo(fplx, fpdm, fphm.ToString(StringTable.KKhhxK0eFw(30636)));
            //查出电子发票数据
            Dictionary<string,object> param = new Dictionary<string,object>();
            // The header, item and list queries below all reuse this same dictionary of type text,
            // code and number.
            param.Add(StringTable.KKhhxK0eFw(23468), strFplx);
            param.Add(StringTable.KKhhxK0eFw(24006), fpdm);
            param.Add(StringTable.KKhhxK0eFw(23994), fphm);
            IBaseDAO dao = BaseDAOFactory.GetBaseDAOSQLite();
            ArrayList ret = dao.querySQL(StringTable.KKhhxK0eFw(30644), param);
            //判断是否有数据
            if (ret.Count > 0)
            {
                // Only the first row is used. Every key read below must exist in the row and hold
                // a non-null value where ToString is called, or an exception propagates to
                // QueryInvoice's catch, which returns null.
                Dictionary<string,object> tmp = ret[0] as Dictionary<string,object>;
                fxx.xsdjbh = tmp[StringTable.KKhhxK0eFw(30930)].ToString();
                fxx.kpjh = ParseInt(tmp[StringTable.KKhhxK0eFw(30702)]);
                fxx.jqbh = tmp[StringTable.KKhhxK0eFw(27910)].ToString();
                fxx.jmbbh = tmp[StringTable.KKhhxK0eFw(30946)].ToString();
                // The raw date is normalised to text, parsed back, and cut to its date part, so
                // any time of day is dropped from kprq.
                string kpsj = ToolUtil.FormatDateTimeEx(tmp[StringTable.KKhhxK0eFw(23496)]);
                DateTime kprqDate = ParseDateTime(kpsj);
                fxx.kprq = kprqDate.Date.ToString(StringTable.KKhhxK0eFw(21234));
                logger.Debug(StringTable.KKhhxK0eFw(31334) + tmp[StringTable.KKhhxK0eFw(23496)].ToString() + StringTable.KKhhxK0eFw(31362) + fxx.kprq);

                fxx.bsq = ParseInt(tmp[StringTable.KKhhxK0eFw(30960)]);
                fxx.jym = tmp[StringTable.KKhhxK0eFw(27964)].ToString();
                fxx.zfbz = ParseBool(tmp[StringTable.KKhhxK0eFw(23764)]);
                fxx.bsbz = ParseBool(tmp[StringTable.KKhhxK0eFw(30970)]);
                fxx.dybz = ParseBool(tmp[StringTable.KKhhxK0eFw(30982)]);
                fxx.xfbz = ParseBool(tmp[StringTable.KKhhxK0eFw(30994)]);
                fxx.mw = tmp[StringTable.KKhhxK0eFw(30714)].ToString();
                fxx.hxm = tmp[StringTable.KKhhxK0eFw(31180)].ToString();
                // hzfw is true exactly when hxm is non-empty.
                fxx.hzfw = (fxx.hxm.Length > 0);

                fxx.redNum = tmp[StringTable.KKhhxK0eFw(31006)].ToString();
                fxx.gfmc = tmp[StringTable.KKhhxK0eFw(23568)].ToString();
                fxx.gfsh = tmp[StringTable.KKhhxK0eFw(23556)].ToString().Trim();
                fxx.gfdzdh = tmp[StringTable.KKhhxK0eFw(30734)].ToString();
                fxx.gfyhzh = tmp[StringTable.KKhhxK0eFw(30878)].ToString();
                fxx.xfmc = tmp[StringTable.KKhhxK0eFw(23636)].ToString();
                fxx.xfsh = tmp[StringTable.KKhhxK0eFw(23624)].ToString();
                fxx.xfdzdh = tmp[StringTable.KKhhxK0eFw(30846)].ToString();
                fxx.xfyhzh = tmp[StringTable.KKhhxK0eFw(30862)].ToString();
                // je is parsed as a decimal and reformatted before it is stored. isRed then
                // reparses that text, so an amount of -100 marks the invoice red.
                fxx.je = ParseDecimal(tmp[StringTable.KKhhxK0eFw(23532)]).ToString(StringTable.KKhhxK0eFw(9366));
                fxx.isRed = (ParseDouble(fxx.je) < 0);

                fxx.sLv = tmp[StringTable.KKhhxK0eFw(3860)].ToString();
                fxx.se = ParseDecimal(tmp[StringTable.KKhhxK0eFw(23544)]).ToString(StringTable.KKhhxK0eFw(9366));
                fxx.zyspmc = tmp[StringTable.KKhhxK0eFw(31022)].ToString();
                fxx.zyspsm = tmp[StringTable.KKhhxK0eFw(3870)].ToString();
                fxx.bz = tmp[StringTable.KKhhxK0eFw(23674)].ToString();
                fxx.kpr = tmp[StringTable.KKhhxK0eFw(23734)].ToString();
                fxx.fhr = tmp[StringTable.KKhhxK0eFw(23724)].ToString();
                fxx.skr = tmp[StringTable.KKhhxK0eFw(23714)].ToString();
                fxx.yysbz = tmp[StringTable.KKhhxK0eFw(31056)].ToString();
                fxx.ssyf = ParseInt(tmp[StringTable.KKhhxK0eFw(31070)]);
                fxx.bmbbbh = tmp[StringTable.KKhhxK0eFw(31140)].ToString();

                //转换增值税专用发票类型
                if (fxx.sLv == StringTable.KKhhxK0eFw(2762))
                {
                    // ERRORZY is set before the yysbz rules, so any of those rules that match
                    // afterwards overwrite it.
                    fxx.zyfpLx = ZYFP_LX.ERRORZY;
                }
                // The rules read positions 2, 5 and 8, hence the ten-character minimum. A null or
                // shorter yysbz leaves zyfpLx as it was.
                if(fxx.yysbz != null && fxx.yysbz.Length >= 10)
                {
                    if(fxx.fplx == InvoiceType2.ZYFP)
                    {
                        if(fxx.yysbz.Substring(2,1)==StringTable.KKhhxK0eFw(7596))
                        {
                            fxx.zyfpLx = ZYFP_LX.QDP;   //清单
                        }
                        else
                        {
                            // YBZZS needs both position 8 to be '0' and sLv to equal a second
                            // table value. Otherwise zyfpLx keeps its earlier value.
                            if(fxx.yysbz[8]=='0' && fxx.sLv==StringTable.KKhhxK0eFw(2726))
                                fxx.zyfpLx = ZYFP_LX.YBZZS; //一般增值税
                        }
                    }
                    else if(fxx.fplx == InvoiceType2.PTFP || fxx.fplx == InvoiceType2.DZFP)
                    {
                        // Position 5 is checked only for PTFP and DZFP. For JSFP the type-specific
                        // rules are skipped.
                        if(fxx.yysbz.Substring(5,1)==StringTable.KKhhxK0eFw(3416))
                        {
                            fxx.zyfpLx = ZYFP_LX.JSFPP;     //机动车发票
                        }
                        else if(fxx.yysbz.Substring(5,1)==StringTable.KKhhxK0eFw(6214))
                        {
                            fxx.zyfpLx = ZYFP_LX.ESCFP;     //二手车发票
                        }
                    }
                    // This check runs last and applies to every type, so it wins. For example, a
                    // ZYFP marked QDP by position 2 becomes CEZZS when position 8 is '2'.
                    if(fxx.yysbz[8]=='2')       //差额征税
                    {
                        fxx.zyfpLx = ZYFP_LX.CEZZS;     //差额征收
                    }
                }
                // When the column is non-null, TryParse leaves 0 on unparsable text. invQryNo is
                // parsed only when its own column is also non-null; otherwise it is left
                // untouched.
                var keyFlag = tmp[StringTable.KKhhxK0eFw(31082)];
                if (keyFlag != null)
                {
                    ulong.TryParse(keyFlag.ToString(), out fxx.keyFlagNo);
                    if (tmp[StringTable.KKhhxK0eFw(31094)] != null)
                        Int64.TryParse(tmp[StringTable.KKhhxK0eFw(31094)].ToString(), out fxx.invQryNo);
                }
                else
                {
                    // A null column resets both numbers to 0.
                    fxx.keyFlagNo = 0;
                    fxx.invQryNo = 0;
                }

                //获取清单标志
                bool qdbz = ParseBool(tmp[StringTable.KKhhxK0eFw(31264)]);
                //获取明细及清单
                fxx.Qdxx = null;
                // Mxxx always gets a list, possibly empty. Qdxx stays null unless the list flag is
                // set, so "no list" differs from an empty list.
                fxx.Mxxx = new List<Dictionary<InvoiceItemField,string>>();
                // ret is reused for the item rows. The header row is still held in tmp.
                ret = dao.querySQL(StringTable.KKhhxK0eFw(31206), param);
                // BuildGoodsLists fills the passed list in place.
                BuildGoodsLists(ret, fxx.Mxxx);
                if (qdbz)
                {
                    ret = dao.querySQL(StringTable.KKhhxK0eFw(31276), param);
                    fxx.Qdxx = new List<Dictionary<InvoiceItemField,string>>();
                    BuildGoodsLists(ret, fxx.Qdxx);
                }
                //带上电子发票冲红时的标识
                int zt = ParseInt(tmp[StringTable.KKhhxK0eFw(31104)]);
                fxx.bszt = zt;
                fxx.sign = tmp[StringTable.KKhhxK0eFw(31116)].ToString();
                // zfsj is kept as normalised text and is not parsed into a DateTime.
                fxx.zfsj = ToolUtil.FormatDateTimeEx(tmp[StringTable.KKhhxK0eFw(31128)].ToString());
                // Runs only after every field above is filled. Because fxx is passed by ref, the
                // call may also replace the object itself.
                ParseInvoiceFlags(ref fxx);
                
                // redNum is read again after ParseInvoiceFlags, so the returned value is the
                // column's value even if that call changed it.
                fxx.redNum = tmp[StringTable.KKhhxK0eFw(31006)].ToString();
                lastError = StringTable.KKhhxK0eFw(4794);
            }
            else
            {
                fxx = null;
                lastError = StringTable.KKhhxK0eFw(31156);
            }
            ret = null;
            return fxx;
        }

        /// <summary>
        /// Types outside the listed cases return null without touching lastError. Any exception
        /// from a loader is logged, sets lastError and yields null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public InvoiceInfo QueryInvoice(InvoiceType2 fplx, string fpdm, int fphm)
        {
            try{
                switch (fplx)
                {
                    case InvoiceType2.ZYFP:
                    case InvoiceType2.PTFP:
                    case InvoiceType2.JSFP:
                    case InvoiceType2.DZFP:
                        return queryEleFpxx(fplx, fpdm, fphm);
                    case InvoiceType2.JDCFP:
                        // JDCFP and HYFP skip the shared cache check and go to their own loaders.
                        return LoadVehicleInvoice(fplx, fpdm, fphm);
                    case InvoiceType2.HYFP:
                        return LoadGeneralInvoice(fplx, fpdm, fphm);
                    default:
                        return null;
                }
            }catch(Exception e){
                lastError = StringTable.KKhhxK0eFw(5870);
                logger.Error(StringTable.KKhhxK0eFw(31378) + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Chooses how to load the file by its extension and returns null on any failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public InvoiceInfo FindInvoice(string filename)
        {
            try
            {
                int n = filename.LastIndexOf('.');
                // A name needs a dot that is not its last character. "name." has n equal to
                // Length-1, and a name with no dot has n of -1; both fall through to return null.
                if (n > -1 && n < filename.Length - 1)
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external resources the document refers to are not fetched
                    // while it loads.
                    doc.XmlResolver = null;
                    // The extension keeps its leading dot and is compared in upper case, so the
                    // match ignores letter case.
                    string str = filename.Substring(n);
                    string str_content;
                    if (str.ToUpper() == StringTable.KKhhxK0eFw(9828))
                    {
                        doc.Load(filename);
                    }
                    else if (str.ToUpper() == StringTable.KKhhxK0eFw(31406))
                    {
                        // For this extension the file's content comes back from PadNumber as XML
                        // text. A null or empty result returns null without setting lastError.
                        str_content = PadNumber(filename, 1);
                        if (string.IsNullOrEmpty(str_content))
                        {
                            return null;
                        }
                        doc.LoadXml(str_content);
                    }
                    else
                    {
                        return null;
                    }
                    
                    // The same node test as in LoadInvoice, so a file and the same XML text go to
                    // the same parser.
                    XmlNode node = doc.SelectSingleNode(StringTable.KKhhxK0eFw(31418));
                    if(node != null)
                    {
                        return ParseRedInvoiceXml2(doc);
                    }
                    else
                    {
                        return ParseRedInvoiceFlat(doc);
                    }
                }
            }catch(Exception e){
                // Catches both load and parse failures, so the caller only ever sees null plus
                // lastError.
                logger.Error(StringTable.KKhhxK0eFw(31484) + e.ToString());
                lastError = StringTable.KKhhxK0eFw(31516);
            }
            return null;
        }
        /// <summary>
        /// Unlike FindInvoice there is no try/catch here, so malformed XML throws to the caller.
        /// Null or empty text returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public InvoiceInfo LoadInvoice(string xml)
        {
            if (String.IsNullOrEmpty(xml))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlNode node = doc.SelectSingleNode(StringTable.KKhhxK0eFw(31418));
            if (node != null)
            {
                return ParseRedInvoiceXml2(doc);
            }
            else
            {
                return ParseRedInvoiceFlat(doc);
            }
        }
    }
}
