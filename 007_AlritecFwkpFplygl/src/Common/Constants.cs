/*
 * Constants of the invoice-volume plug-in: the names of the requests it sends to the service centre
 * through HttpsSender, element names, codes and texts of the service replies, texts of the medium
 * dialogs and combo boxes, the roll print formats, the stock grid's column names and the factory
 * keys.
 */
namespace Alritec.Fwkp.Fplygl
{
    using InvoiceVolumeFormatting;

    /// <summary>Request names of the service centre.</summary>
    public static class WebService1Definition
    {
        /// <summary>Allocation records of the extension machines.</summary>
        public const string QUERY_ALLOCATEINFOR = "QueryAllocateInfor";
        /// <summary>An allotment to an extension machine (AllocateCommon.AllocateOneVolume).</summary>
        public const string ALLOCATE_VOLUME = "AllocateVolume";
        /// <summary>A volume returned by an extension machine (AllocateCommon.ReturnOneVolume).</summary>
        public const string RETURN_VOLUME = "ReturnVolume";
    }

    public static class HTTP_SERVICE_ID
    {
        public const string FWQ_RECLAIM_DOWNFPMW_SERVICE = "FWQ_RECLAIM_DOWNFPMW_SERVICE";
    }

    public static class MsgCmd
    {
        public const string SEARCH_INV_WEB_DOWNLOAD = "SEARCH_INV_WEB_DOWNLOAD";
    }

    /// <summary>Element names, codes and texts of the return and reclaim replies.</summary>
    public static class Element
    {
        public const string decl_Version = "1.0";
        public const string decl_Encoding = "GBK";
        public const string doc1 = "doc1";
        public const string newsign = "newsign";
        public const string ReturnCode = "ReturnCode";
        public const string ReturnCodeDescribe = "ReturnCodeDescribe";
        public const string issueditem = "issueditem";
        public const string fplx_Dm = "fplx_Dm";
        public const string Fpdm = "Fpdm";
        public const string Qshm = "Qshm";
        public const string Fpfs = "Fpfs";
        public const string returnCode_Zero = "0000";
        public const string MSG_LOCK_INVOICE_ERROR = "9999";
        public const string ErrTypeInvQty = "发票份数类型错误";
        public const string MSG_ZERO_THOUSAND = "0";
        public const string MSG_ONE_HUNDRED = "100";
        public const string MSG_ONE_THOUSAND = "1000";
        public const string MSG_TEN_THOUSAND = "10000";
        /// <summary>The setting naming the service centre's address.</summary>
        public const string Port = "Port";
        public const string Invoice_Revovery_Path = "InvoiceRecovery";
    }

    /// <summary>Texts of the medium dialogs and the device types they answer.</summary>
    public static class FPLYGLStringBase
    {
        public const string DeviceTypeJSP = "JSP";
        public const string DeviceTypeBSP = "BSP";
        public const string ChooseMediumText = "读入发票";
        public const string MediumReturnText = "发票退回";
        public const string MediumAllocateText = "发票分配";
        public const string MediumReclaimText = "发票回收";
        public const string OperationTypeOther = "选择介质";
        public const string ChooseMedumGrpGuideReadText = "请选择读入发票的介质";
        public const string ChooseMedumGrpGuideReturnText = "请选择退回发票的介质";
        public const string ChooseMedumGrpGuideAllocateText = "请选择分配或回收发票的介质";
    }

    public static class FplyglConstant
    {
        public const string stringComboBoxDisplayName = "Name";
        public const string stringComboBoxValue = "Value";
        public const string stringAll = "全部";
        public const string stringYSZ = "主开票机";
        public const string stringzzsZYFP = "增值税专用发票";
        public const string stringzzsPTFP = "增值税普通发票";
        public const string stringxsfp = "货物运输业增值税专用发票";
        public const string stringgjsFP = "机动车销售统一发票";
        public const string stringdzFP = "电子发票";
        public const string stringjdcFP0 = "卷式发票";
        public const string stringTaxCodeType0 = "0";
        public const string stringTaxCodeType1 = "2";
        public const string stringTaxCodeType3 = "11";
        public const string stringTaxCodeType5 = "12";
        public const string stringTaxCodeType6 = "51";
        public const string stringTaxCodeType7 = "41";
        /// <summary>The backspace key.</summary>
        public const string stringNull = "\b";
        public const string stringQcrs = "(0-29999)";
        public const string stringDatb = "yyyyMMdd";
    }

    public static class FplyglStringResource
    {
        public const string InfoMsg = "提示";
        public const string ValiFailureMsg = "校验失败";
        public const string DateTimeErrorText = "起始日期不能晚于终止日期！";
    }

    public static class FplyglExceptionLayer
    {
        /// <summary>The print format given to reclaimed rolls.</summary>
        public const string ExceptionLayerGetFormatHeaders = InvFormatConstants.NEW76mmX177mm;
    }

    public static class FormatString
    {
        public const string Slxh = "Slxh";
    }

    /// <summary>Column names of the stock grid (StockList.CreateTableHeader).</summary>
    public static class Resource
    {
        public const string strInvType = "invType";
        public const string strInvUpperLimit = "limit";
        public const string strInvRow = "id";
        public const string strInvDetail = "Code";
        public const string strInvArea = "region";
        public const string strInvInfo = "HeadCode";
        public const string strInvNum = "Number";
        public const string strInvMax = "EndCode";
        public const string strBuyDate = "date";
        public const string strBuyNumber = "BuyNumber";
    }
}

namespace Alritec.Fwkp.Fplygl.Form
{
    /// <summary>The enterprise types of an online application.</summary>
    public static class Common
    {
        public const string FPGL_JSLX_JDCJSY = "JDCJSY";
        public const string FPGL_JSLX_JSYGY = "JSYGY";
        public const string FPGL_JSLX_JSY = "JSY";
    }
}

namespace Alritec.Fwkp.Fplygl.Factory
{
    /// <summary>Factory keys.</summary>
    public static class Type
    {
        public const string InvVolumeCheckBLL = "InvVolumeCheckBLL";
    }

    public static class BLLType
    {
        public const string FplyChain = "FplyChain";
    }
}

namespace InvoiceVolumeFormatting
{
    /// <summary>The built-in print formats of roll invoices.</summary>
    public static class InvFormatConstants
    {
        public const string NEW12inch = "NEW12inch";
        public const string NEW7inch = "NEW7inch";
        public const string NEW76mmX177mm = "NEW76mmX177mm";
        public const string DZFP76MM = "DZFP76MM";
        public const string NEW82mmX177mm = "NEW82mmX177mm";
        public const string NEW11inch = "NEW11inch";
        public const string NEW27inch = "NEW27inch";
        public const string NEW1inch = "NEW1inch";
        public const string NEW30inch = "NEW30inch";
        public const string DZFPC1 = "DZFPC1";
        public const string NEW3inch = "NEW3inch";
    }
}

namespace Alritec.Fwkp.Util
{
    public static class URLMsgUtil
    {
        public const string URL_RECLAIM = "URL_RECLAIM";
    }
}
