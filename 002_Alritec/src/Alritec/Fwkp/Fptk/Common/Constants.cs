/*
 * 开票插件的常量与开关：提示信息、服务名、标记与格式（各窗口、导入与打印共用）
 */
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fptk
{
    /// <summary>商品编码与金融统一版的开关</summary>
    public static class FLBM_lock
    {
        /// <summary>是否启用商品和服务税收分类编码（设置 FLBM，默认启用）</summary>
        public static bool isFlbm()
        {
            return PropertyUtil.GetValue("FLBM", "1") == "1";
        }

        /// <summary>是否已购买金融企业税收分类统一版：购买校验保持有效，本程序不含购买凭据</summary>
        public static bool isCes()
        {
            return false;
        }
    }

    /// <summary>货运发票窗口的常量</summary>
    public static class HYFPConst
    {
        public const string INTERFACE_GET_FLBM = "Alritec.GoodsCoding.GetFLBM";
        public const string INTERFACE_GET_YHZCMC = "Alritec.GoodsCoding.GetYHZCMC";
        public const string MSG_NOTEXIT_YHZCMC = "优惠政策名称不存在";
        public const string FILE_DOWN = "XML文件(*.xml)|*.xml";
        public const string MUILT_AUTO_IMPORT_RESULT = "{0} 单据号：{1} 结果：{2} {3}";
        public const string MUILT_AUTO_Save_RESULT = "{0} 单据号：{1} 发票已写入金税卡，保存失败";
        public const string INVOICE_CODE_INIT = "";
        public const string INVOICE_NO_INIT = "";
    }

    /// <summary>机动车与货运发票窗口的常量</summary>
    public static class Constants
    {
        public const string STR_ZERO = "0";
        public const string JDCCXFP = "12";
        public const string FPLX_ZYFP = "0";
        public const string FPLX_PTFP = "2";
        public const string FPLXName_P = "0";
        public const string FPLXName_Z = "1";
        public const string FPLXName_OK = "2";
        public const string FPLXName_M = "免税";
        public const string ZXLX_WK = "3";
        public const string MSG_ERR = "错误";
        public const string FPLX_ZYFPZXGGS = "普通发票商品须选择征收率";
        public const string HYXX_ZYFP_FORMAT = "开具红字货物运输业增值税专用发票信息表编号：";
    }

    /// <summary>税率选项中的文字税率</summary>
    public static class StaticConstant
    {
        public const string gc_s_slv1 = "出口零税率";
        public const string gc_s_slv5 = "免税";
        public const string gc_s_slv17 = "普通零税率";
        public const string gc_s_slv18 = "不征税";
    }

    public static class MSG_CONSTS
    {
        public const string NSRSB_NOTLEGAL = "纳税人识别号不合法";
    }

    /// <summary>发票事件代码</summary>
    public static class INVOICEEVENTID
    {
        public const string INVOICE_S_30010 = "INVOICE_S_30010";
    }

    /// <summary>签名开票文件解析结果（表头与明细）的键</summary>
    public static class InvoiceAnalyze
    {
        public const string AMOUNTUNIT = "AMOUNTUNIT";
        public const string DEQUIPMENTNUM = "DEQUIPMENTNUM";
        public const string ELEMENT_DW = "ELEMENT_DW";
        public const string ELEMENT_FPHXZ = "ELEMENT_FPHXZ";
        public const string ELEMENT_GGXH = "ELEMENT_GGXH";
        public const string ELEMENT_HSDJ = "ELEMENT_HSDJ";
        public const string ELEMENT_JE = "ELEMENT_JE";
        public const string ELEMENT_LSLBS = "ELEMENT_LSLBS";
        public const string ELEMENT_MACHINECODE = "ELEMENT_MACHINECODE";
        public const string ELEMENT_PAYERNAME = "ELEMENT_PAYERNAME";
        public const string ELEMENT_SE = "ELEMENT_SE";
        public const string ELEMENT_SL = "ELEMENT_SL";
        public const string ELEMENT_SLV = "ELEMENT_SLV";
        public const string ELEMENT_SPBH = "ELEMENT_SPBH";
        public const string ELEMENT_SPMC = "ELEMENT_SPMC";
        public const string ELEMENT_SPSM = "ELEMENT_SPSM";
        public const string ELEMENT_YFPHXZ = "ELEMENT_YFPHXZ";
        public const string ELEMENT_ZKBZ = "ELEMENT_ZKBZ";
        public const string ICCRAD = "ICCRAD";
        public const string INVOICECODE = "INVOICECODE";
        public const string INVOICECOUNT = "INVOICECOUNT";
        public const string INVOICEMODEL = "INVOICEMODEL";
        public const string INVOICENUM = "INVOICENUM";
        public const string ONLINEDATE = "ONLINEDATE";
        public const string PLAINENCRYPTED = "PLAINENCRYPTED";
        public const string SOFTWARE = "SOFTWARE";
        public const string STATETAXAUTHORITY = "STATETAXAUTHORITY";
        public const string TAXCERTIFICATENUMBER = "TAXCERTIFICATENUMBER";
        public const string TAXCODE = "TAXCODE";
    }

    public static class ConstValue
    {
        /// <summary>税额与金额×税率之差的容许值</summary>
        public const string SE_TOLERANCE = "0.06";
    }

    public static class DjParse
    {
        public const string FILE_TYPE = "单据文件(*.xml;*.txt)|*.xml;*.txt";
    }

    public static class QueryFp
    {
        /// <summary>已开发票查询服务</summary>
        public const string ServiceName = "QueryFp";
    }

    /// <summary>导入单据中空的单据序号</summary>
    public static class QuotedPrintable
    {
        public const string NULL = "";
        public const string NULL2 = "null";
    }

    /// <summary>开票数据的格式与标记</summary>
    public static class FPKJXXData
    {
        public const string FORMATMONEY = "0.00";
        public const string NET_ERR_FLAG = "NET_ERR";
    }
}

namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>客户信息的列名</summary>
    public static class KHXX
    {
        public const string KHMC = "KHMC";
        public const string KHSH = "KHSH";
        public const string DZDH = "DZDH";
        public const string YHZH = "YHZH";
    }
}

namespace Alritec.Fwkp.CommonLibrary
{
    /// <summary>客户、商品编码库提供的服务名</summary>
    public static class CommonLibraryModuleName
    {
        public const string DATA_AUTOACCESS = "CommonLibrary.DataAutoAccess";
        public const string OPEN_SELECT_FORM = "CommonLibrary.OpenSelectForm";
        public const string AUTO_MATCH_CODES = "CommonLibrary.AutoMatchCodes";
        public const string GFXX_ZZS_STATIC = "CommonLibrary.GfxxZzs";
        public const string GFXX_BZ_STATIC = "CommonLibrary.GfxxBz";
        public const string GFMC_AUTO_COMPLETE = "CommonLibrary.GfmcAutoComplete";
    }
}

namespace Alritec.Fwkp.Print.Model
{
    public static class DotMatrixPrintModelConstDef
    {
        /// <summary>打印与记录用的日期时间格式</summary>
        public const string MODEL_BDSC = "yyyy-MM-dd HH:mm:ss";
    }
}

namespace Business.Helper
{
    public static class Global
    {
        /// <summary>计算税额用的临时商品行的税目</summary>
        public const string draft = "";
    }
}

namespace Alritec.Fwkp.Fptk
{
    using Alritec.Fwkp.BusinessObject;

    /// <summary>红字发票相关的显示</summary>
    public static class HzfpHelper
    {
        /// <summary>发票的主要信息（种类、代码、号码、日期、购方、金额、税额），每项一行；没有发票时为空</summary>
        public static string GetInvMainInfo(InvoiceType2 fplx, InvoiceInfo fpxx)
        {
            if (fpxx == null)
            {
                return "";
            }
            return "发票种类：" + BusinessObject.Invoice.FPLX2Str(fplx) + "\r\n发票代码：" + fpxx.fpdm + "\r\n发票号码：" + fpxx.fphm
                + "\r\n开票日期：" + fpxx.kprq + "\r\n购方名称：" + fpxx.gfmc + "\r\n购方税号：" + fpxx.gfsh
                + "\r\n金额：" + fpxx.je + "\r\n税额：" + fpxx.se;
        }
    }
}
