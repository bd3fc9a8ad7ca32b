/*
 * Resolves one issued invoice, identified by type, code and number, into an InvoiceInfo, either by
 * returning the in-memory cachedInvoice or by querying the local SQLite store. Both loaders follow
 * the same path: check the cache, build a three-entry parameter dictionary, run a header query and
 * copy the first result row's columns into the new object. The vehicle loader copies vehicle and
 * seller fields and leaves the item and list collections null. The general loader copies
 * consignor, consignee and carrier fields and runs further queries, with the same parameters, to
 * fill the item and list collections. Both finish by setting the status fields, calling
 * ParseInvoiceFlags, and writing lastError.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using ResourceStrings;



namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : App.InvoiceServices.IInvoiceService
    {

        /// <summary>
        /// Returns a vehicle InvoiceInfo, or null when no row matches. On a cache hit lastError is
        /// left unchanged; otherwise it is always overwritten. The result is not written back to
        /// cachedInvoice here, so a later call for the same invoice queries the database again
        /// unless something else fills the cache.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private InvoiceInfo LoadVehicleInvoice(InvoiceType2 a, string b, int e)
        {
            //查询内存缓存，命中则直接返回
            if (cachedInvoice != null && cachedInvoice.fplx == a && cachedInvoice.fpdm.Equals(b) && int.Parse(cachedInvoice.fphm) == e)
            {
                // The cache hit compares the number as an integer, so leading zeros do not matter:
                // a cached fphm of "00012345" parses to 12345 and matches e = 12345. The cached
                // object itself is returned, not a copy, so a caller that changes it also changes
                // the cache.
                return cachedInvoice;
            }
            else
            {
                // The query binds the invoice type as the string form of a, not as the enum value.
                string invoiceTypeStr = Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(a);

                // The number is stored on the new object as text, formatted from e with a format
                // taken from the string table.
                InvoiceInfo Fpxx = new InvoiceInfo(a, b, e.ToString(StringTable.KKhhxK0eFw(30636)));

                string strsql;
                // These three parameters, type string, code b and integer number e, must carry the
                // names the header query expects; the general loader reuses this same dictionary
                // for its item and list queries.
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add(StringTable.KKhhxK0eFw(23468), invoiceTypeStr);
                dict.Add(StringTable.KKhhxK0eFw(24006), b);
                dict.Add(StringTable.KKhhxK0eFw(23994), e);

                IBaseDAO baseDao = BaseDAOFactory.GetBaseDAOSQLite();
                strsql = StringTable.KKhhxK0eFw(30644);

                // Only the first returned row is read; any further rows are ignored.
                ArrayList invList = baseDao.querySQL(strsql, dict);
                if (invList.Count > 0)
                {
                    Dictionary<string, object> fpxx = invList[0] as Dictionary<string, object>;

                    //发票主信息
                    //--发票信息
                    string kprq = ToolUtil.FormatDateTimeEx(fpxx[StringTable.KKhhxK0eFw(23496)]);
                    // The raw issue date is normalised by FormatDateTimeEx, parsed back, cut to
                    // its date part and then formatted again, so any time of day is dropped from
                    // kprq.
                    Fpxx.kprq = ParseDateTime(kprq).Date.ToString(StringTable.KKhhxK0eFw(23508));
                    Fpxx.kpjh = ParseInt(fpxx[StringTable.KKhhxK0eFw(30702)]);
                    Fpxx.jqbh = fpxx[StringTable.KKhhxK0eFw(27910)].ToString();
                    Fpxx.mw = fpxx[StringTable.KKhhxK0eFw(30714)].ToString();
                    //--购买方信息
                    Fpxx.gfmc = fpxx[StringTable.KKhhxK0eFw(23568)].ToString();
                    Fpxx.sfzhm = fpxx[StringTable.KKhhxK0eFw(30722)].ToString();
                    // The buyer tax number is trimmed, unlike the other text columns, so padding
                    // stored with it does not reach the caller.
                    Fpxx.gfsh = fpxx[StringTable.KKhhxK0eFw(23556)].ToString().Trim();
                    //--机动车信息
                    Fpxx.cllx = fpxx[StringTable.KKhhxK0eFw(30734)].ToString();//车辆类型(中文描述)
                    Fpxx.cpxh = fpxx[StringTable.KKhhxK0eFw(30750)].ToString();//厂牌型号
                    Fpxx.cd = fpxx[StringTable.KKhhxK0eFw(30762)].ToString();//产地
                    Fpxx.hgzh = fpxx[StringTable.KKhhxK0eFw(30778)].ToString();//合格证号
                    Fpxx.jkzmsh = fpxx[StringTable.KKhhxK0eFw(30786)].ToString();//进口证明书号
                    Fpxx.sjdh = fpxx[StringTable.KKhhxK0eFw(30798)].ToString();//商检单号
                    Fpxx.fdjhm = fpxx[StringTable.KKhhxK0eFw(30808)].ToString();//发动机号码
                    Fpxx.clsbdh = fpxx[StringTable.KKhhxK0eFw(29320)].ToString();//车辆识别代号
                    Fpxx.sccjmc = fpxx[StringTable.KKhhxK0eFw(21648)].ToString();//生产厂家名称
                    //--销方信息
                    Fpxx.xfmc = fpxx[StringTable.KKhhxK0eFw(23636)].ToString();
                    Fpxx.xfdh = fpxx[StringTable.KKhhxK0eFw(30818)].ToString();
                    Fpxx.xfsh = fpxx[StringTable.KKhhxK0eFw(23624)].ToString();
                    Fpxx.xfzh = fpxx[StringTable.KKhhxK0eFw(30830)].ToString();
                    Fpxx.xfdz = fpxx[StringTable.KKhhxK0eFw(30846)].ToString();
                    Fpxx.xfyh = fpxx[StringTable.KKhhxK0eFw(30862)].ToString();

                    Fpxx.sLv = fpxx[StringTable.KKhhxK0eFw(3860)].ToString();
                    // Amounts are read as decimals and written back as text with one shared
                    // string-table format, so se and je come out in the same shape.
                    Fpxx.se = ParseDecimal(fpxx[StringTable.KKhhxK0eFw(23544)]).ToString(StringTable.KKhhxK0eFw(9366));//税额
                    Fpxx.zgswjgmc = fpxx[StringTable.KKhhxK0eFw(30878)].ToString();//主管税务机关名称
                    Fpxx.zgswjgdm = fpxx[StringTable.KKhhxK0eFw(30894)].ToString();//主管税务机关代码
                    Fpxx.je = ParseDecimal(fpxx[StringTable.KKhhxK0eFw(23532)]).ToString(StringTable.KKhhxK0eFw(9366));//合计金额
                    Fpxx.dw = fpxx[StringTable.KKhhxK0eFw(30906)].ToString();//单位
                    Fpxx.xcrs = fpxx[StringTable.KKhhxK0eFw(30920)].ToString();//限乘人数
                    Fpxx.bz = fpxx[StringTable.KKhhxK0eFw(23674)].ToString();
                    Fpxx.kpr = fpxx[StringTable.KKhhxK0eFw(23734)].ToString();
                    Fpxx.fhr = fpxx[StringTable.KKhhxK0eFw(23724)].ToString();
                    Fpxx.skr = fpxx[StringTable.KKhhxK0eFw(23714)].ToString();
                    Fpxx.xsdjbh = fpxx[StringTable.KKhhxK0eFw(30930)].ToString();//销售单据号
                    Fpxx.jmbbh = fpxx[StringTable.KKhhxK0eFw(30946)].ToString();//锁版本号
                    Fpxx.bsq = ParseInt(fpxx[StringTable.KKhhxK0eFw(30960)]);//报税期
                    Fpxx.jym = fpxx[StringTable.KKhhxK0eFw(27964)].ToString();//校验码
                    // The four flags, zfbz, bsbz, dybz and xfbz, are each converted from their
                    // columns by ParseBool.
                    Fpxx.zfbz = ParseBool(fpxx[StringTable.KKhhxK0eFw(23764)]);
                    Fpxx.bsbz = ParseBool(fpxx[StringTable.KKhhxK0eFw(30970)]);
                    Fpxx.dybz = ParseBool(fpxx[StringTable.KKhhxK0eFw(30982)]);
                    Fpxx.xfbz = ParseBool(fpxx[StringTable.KKhhxK0eFw(30994)]);
                    Fpxx.redNum = fpxx[StringTable.KKhhxK0eFw(31006)].ToString();
                    Fpxx.je = ParseDecimal(fpxx[StringTable.KKhhxK0eFw(23532)]).ToString(StringTable.KKhhxK0eFw(9366));
                    // isRed is taken from the formatted je text rather than the raw column:
                    // "-100.00" gives -100, so the invoice is red; a zero total is not red.
                    Fpxx.isRed = ParseDouble(Fpxx.je) < 0;//总金额小于零,判断为红票
                    Fpxx.zyspmc = fpxx[StringTable.KKhhxK0eFw(31022)].ToString();//主要商品名称
                    Fpxx.zyspsm = fpxx[StringTable.KKhhxK0eFw(31038)].ToString();//主要商品说明

                    Fpxx.yysbz = fpxx[StringTable.KKhhxK0eFw(31056)].ToString();//营业税标志
                    Fpxx.ssyf = ParseInt(fpxx[StringTable.KKhhxK0eFw(31070)]);//所属月份

                    // Both serial numbers are read only when this column is present. A value that
                    // does not parse as ulong leaves keyFlagNo at 0, because TryParse writes 0 on
                    // failure.
                    object keyFlagValue = fpxx[StringTable.KKhhxK0eFw(31082)];
                    if (keyFlagValue != null)
                    {
                        //税控盘物理流水
                        ulong.TryParse(keyFlagValue.ToString(), out Fpxx.keyFlagNo);
                        //查询流水号
                        if (fpxx[StringTable.KKhhxK0eFw(31094)] != null)
                            long.TryParse(fpxx[StringTable.KKhhxK0eFw(31094)].ToString(), out Fpxx.invQryNo);
                    }
                    else
                    {
                        // With no flag column value, both serial numbers are forced to 0, so
                        // callers can treat 0 as meaning no serial.
                        Fpxx.keyFlagNo = 0;
                        Fpxx.invQryNo = 0;
                    }

                    // Callers must expect null item and list collections for this invoice type.
                    Fpxx.Qdxx = null;//机动车无清单
                    Fpxx.Mxxx = null;//机动车无明细
                    // bszt is set before ParseInvoiceFlags runs, as is sign on the next lines.
                    int reportStatus = ParseInt(fpxx[StringTable.KKhhxK0eFw(31104)]);
                    Fpxx.bszt = reportStatus;
                    Fpxx.sign = fpxx[StringTable.KKhhxK0eFw(31116)].ToString();
                    Fpxx.zfsj = ToolUtil.FormatDateTimeEx(fpxx[StringTable.KKhhxK0eFw(31128)].ToString());
                    // Passed by ref, so the call may replace the object this method goes on to
                    // fill and return; bmbbbh and redNum are set on whatever object it leaves in
                    // Fpxx.
                    ParseInvoiceFlags(ref Fpxx);
                    Fpxx.bmbbbh = fpxx[StringTable.KKhhxK0eFw(31140)].ToString();
                    Fpxx.redNum = fpxx[StringTable.KKhhxK0eFw(31006)].ToString();
                    // lastError is written only after every field is copied; a column missing from
                    // the row stops the method before this point.
                    lastError = StringTable.KKhhxK0eFw(4794);
                }
                else
                {
                    // No matching row returns null, and lastError gets a different string-table
                    // entry than on success.
                    Fpxx = null;
                    lastError = StringTable.KKhhxK0eFw(31156);
                }
                return Fpxx;
            }
        }



        /// <summary>
        /// Returns a general InvoiceInfo with its item and list collections filled from separate
        /// queries, or null when no header row matches. The cache handling and the lastError
        /// behaviour follow the same rules as the vehicle loader.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private InvoiceInfo LoadGeneralInvoice(InvoiceType2 a, string b, int e)
        {
            //查询内存缓存，命中则直接返回
            if (cachedInvoice != null && cachedInvoice.fplx == a && cachedInvoice.fpdm.Equals(b) && int.Parse(cachedInvoice.fphm) == e)
            {
                // Same integer comparison of fphm as above, so "0007" matches e = 7.
                return cachedInvoice;
            }
            else
            {
                string invoiceTypeStr = Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(a);

                // The number text uses the same string-table format as the vehicle loader, so both
                // produce fphm in one shape.
                InvoiceInfo Fpxx = new InvoiceInfo(a, b, e.ToString(StringTable.KKhhxK0eFw(30636)));

                string strsql;
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add(StringTable.KKhhxK0eFw(23468), invoiceTypeStr);
                dict.Add(StringTable.KKhhxK0eFw(24006), b);
                dict.Add(StringTable.KKhhxK0eFw(23994), e);

                IBaseDAO baseDao = BaseDAOFactory.GetBaseDAOSQLite();
                strsql = StringTable.KKhhxK0eFw(30644);

                ArrayList invList = baseDao.querySQL(strsql, dict);
                if (invList.Count > 0)
                {
                    // As in the vehicle loader, only the first header row is used.
                    Dictionary<string, object> fpxx = invList[0] as Dictionary<string, object>;

                    //发票主信息
                    //--发票信息
                    string kprq = ToolUtil.FormatDateTimeEx(fpxx[StringTable.KKhhxK0eFw(23496)]);
                    // The date format comes from a different string-table entry than the vehicle
                    // loader's, so kprq may be formatted differently for the two types.
                    Fpxx.kprq = ParseDateTime(kprq).Date.ToString(StringTable.KKhhxK0eFw(21234));
                    Fpxx.cyrmc = fpxx[StringTable.KKhhxK0eFw(23636)].ToString();              //查验人姓名
                    Fpxx.cyrnsrsbh = fpxx[StringTable.KKhhxK0eFw(23624)].ToString();        //查验人纳税人识别号
                    Fpxx.mw = fpxx[StringTable.KKhhxK0eFw(30714)].ToString();
                    Fpxx.hxm = fpxx[StringTable.KKhhxK0eFw(31180)].ToString();           //核销码
                    //--购买方信息
                    Fpxx.spfmc = fpxx[StringTable.KKhhxK0eFw(23568)].ToString();            //收票方名称
                    // Only this party number is trimmed; the other party fields are copied as
                    // stored.
                    Fpxx.spfnsrsbh = fpxx[StringTable.KKhhxK0eFw(23556)].ToString().Trim();  //收票方纳税人识别号 去掉前导后导空格
                    //--销方信息
                    Fpxx.shrmc = fpxx[StringTable.KKhhxK0eFw(30734)].ToString();              //收货人名称
                    Fpxx.shrnsrsbh = fpxx[StringTable.KKhhxK0eFw(30778)].ToString();      //收货人纳税人识别号
                    Fpxx.fhrmc = fpxx[StringTable.KKhhxK0eFw(30846)].ToString();            //发货人名称
                    Fpxx.fhrnsrsbh = fpxx[StringTable.KKhhxK0eFw(30786)].ToString();      //发货人纳税人识别号
                    Fpxx.qyd = fpxx[StringTable.KKhhxK0eFw(30862)].ToString();
                    Fpxx.yshwxx = fpxx[StringTable.KKhhxK0eFw(31190)].ToString();
                    //明细信息
                    Fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                    // invList is reused for the item rows; the header row has already been taken
                    // into fpxx, so replacing the list does not lose it.
                    invList = baseDao.querySQL(StringTable.KKhhxK0eFw(31206), dict);    //根据发票信息取出明细信息
                    BuildGoodsLists(invList, Fpxx.Mxxx);

                    // The column value must be a boxed bool, since it is cast directly rather than
                    // parsed.
                    bool isContainsQd = (bool)fpxx[StringTable.KKhhxK0eFw(31264)]; //是否包含清单
                    Fpxx.Qdxx = null;
                    if (isContainsQd)
                    {
                        // The list query runs only when the flag is true; otherwise Qdxx stays
                        // null rather than an empty list, so callers must check for null.
                        invList = baseDao.querySQL(StringTable.KKhhxK0eFw(31276), dict); //根据发票信息取出清单信息
                        Fpxx.Qdxx = new List<Dictionary<InvoiceItemField, string>>();
                        BuildGoodsLists(invList, Fpxx.Qdxx);
                    }

                    // je is set before isRed is computed, because the red test reads the formatted
                    // text rather than the raw column.
                    Fpxx.je = ParseDecimal(fpxx[StringTable.KKhhxK0eFw(23532)]).ToString(StringTable.KKhhxK0eFw(9366));//合计金额
                    Fpxx.sLv = fpxx[StringTable.KKhhxK0eFw(3860)].ToString();
                    Fpxx.se = ParseDecimal(fpxx[StringTable.KKhhxK0eFw(23544)]).ToString(StringTable.KKhhxK0eFw(9366));//税额
                    Fpxx.kpjh = ParseInt(fpxx[StringTable.KKhhxK0eFw(30702)]);
                    Fpxx.jqbh = fpxx[StringTable.KKhhxK0eFw(27910)].ToString();
                    Fpxx.czch = fpxx[StringTable.KKhhxK0eFw(30798)].ToString();            //车船号
                    Fpxx.ccdw = fpxx[StringTable.KKhhxK0eFw(30906)].ToString();
                    Fpxx.zgswjgmc = fpxx[StringTable.KKhhxK0eFw(30878)].ToString();        //主管税务机关名称
                    Fpxx.zgswjgdm = fpxx[StringTable.KKhhxK0eFw(30894)].ToString();        //主管税务机关代码


                    Fpxx.xsdjbh = fpxx[StringTable.KKhhxK0eFw(30930)].ToString();            //销售单据编号
                    Fpxx.jmbbh = fpxx[StringTable.KKhhxK0eFw(30946)].ToString();             //锁版本号
                    Fpxx.bsq = ParseInt(fpxx[StringTable.KKhhxK0eFw(30960)]);                 //报送期
                    Fpxx.jym = fpxx[StringTable.KKhhxK0eFw(27964)].ToString();               //校验码
                    // A negative total marks a red invoice: je "-58.50" gives -58.5 < 0; "0.00"
                    // gives false.
                    Fpxx.isRed = ParseDouble(Fpxx.je) < 0;                                                 //总金额小于零,判断为红票
                    Fpxx.sLv = fpxx[StringTable.KKhhxK0eFw(3860)].ToString();
                    Fpxx.se = ParseDecimal(fpxx[StringTable.KKhhxK0eFw(23544)]).ToString(StringTable.KKhhxK0eFw(9366));//税额
                    Fpxx.zyspmc = fpxx[StringTable.KKhhxK0eFw(31022)].ToString();             //主要商品名称
                    Fpxx.zyspsm = fpxx[StringTable.KKhhxK0eFw(3870)].ToString();             //主要商品说明
                    Fpxx.bz = fpxx[StringTable.KKhhxK0eFw(23674)].ToString();
                    Fpxx.kpr = fpxx[StringTable.KKhhxK0eFw(23734)].ToString();
                    Fpxx.fhr = fpxx[StringTable.KKhhxK0eFw(23724)].ToString();
                    Fpxx.skr = fpxx[StringTable.KKhhxK0eFw(23714)].ToString();
                    Fpxx.yysbz = fpxx[StringTable.KKhhxK0eFw(31056)].ToString();               //营业税标志
                    Fpxx.ssyf = ParseInt(fpxx[StringTable.KKhhxK0eFw(31070)]);                 //所属月份
                    // Same rule as the vehicle loader: the serial numbers are parsed only when
                    // this column is present, with 0 on parse failure and 0 for both when it is
                    // absent.
                    object keyFlagValue = fpxx[StringTable.KKhhxK0eFw(31082)];
                    if (keyFlagValue != null)
                    {
                        //税控盘物理流水
                        ulong.TryParse(keyFlagValue.ToString(), out Fpxx.keyFlagNo);
                        //查询流水号
                        if (fpxx[StringTable.KKhhxK0eFw(31094)] != null)
                            long.TryParse(fpxx[StringTable.KKhhxK0eFw(31094)].ToString(), out Fpxx.invQryNo);
                    }
                    else
                    {
                        Fpxx.keyFlagNo = 0;
                        Fpxx.invQryNo = 0;
                    }

                    Fpxx.zfbz = ParseBool(fpxx[StringTable.KKhhxK0eFw(23764)]);                //作废标志
                    Fpxx.bsbz = ParseBool(fpxx[StringTable.KKhhxK0eFw(30970)]);                //报送标志
                    Fpxx.dybz = ParseBool(fpxx[StringTable.KKhhxK0eFw(30982)]);                //打印标志
                    Fpxx.xfbz = ParseBool(fpxx[StringTable.KKhhxK0eFw(30994)]);                //下发标志
                    int reportStatus = ParseInt(fpxx[StringTable.KKhhxK0eFw(31104)]);
                    Fpxx.bszt = reportStatus;
                    Fpxx.sign = fpxx[StringTable.KKhhxK0eFw(31116)].ToString();
                    // Here ParseInvoiceFlags runs before zfsj, bmbbbh and redNum are set, so those
                    // fields are assigned on the object it leaves in Fpxx.
                    ParseInvoiceFlags(ref Fpxx);
                    Fpxx.zfsj = ToolUtil.FormatDateTimeEx(fpxx[StringTable.KKhhxK0eFw(31128)].ToString());
                    Fpxx.bmbbbh = fpxx[StringTable.KKhhxK0eFw(31140)].ToString();
                    Fpxx.redNum = fpxx[StringTable.KKhhxK0eFw(31006)].ToString();
                    // lastError is written only after the header, item and list data are all in
                    // place.
                    lastError = StringTable.KKhhxK0eFw(4794);
                }
                else
                {
                    // No header row means no item or list queries are run; the caller gets null
                    // and the not-found entry in lastError.
                    Fpxx = null;
                    lastError = StringTable.KKhhxK0eFw(31156);
                }
                return Fpxx;
            }
        }


    }
}
