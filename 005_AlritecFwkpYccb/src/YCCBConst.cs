/*
 * Constants of the remote reporting service (YCCBService): the keys and kinds of its result, the
 * date formats, and the pieces of its failure text.
 */
namespace Alritec.Fwkp.Yccb
{
    public static class YCCBConst
    {
        #region 返回结果

        public const string MSGTYPE = "MSGTYPE";
        public const string MESSAGE = "MESSAGE";
        public const string INFORMATION = "INFORMATION";
        public const string WARING = "WARNING";
        public const string DIAGNOSIS_SUCCESS = "远程抄报成功!";
        public const string CONNECT_WBFWQ_FAIL = "连接外部服务器失败,错误代码:";

        #endregion

        #region 日期格式

        public const string TAXCLOCK = "yyyy-MM-dd";
        public const string DT_FORMAT = "yyyy-MM-dd";

        #endregion

        #region 提示信息

        public const string SPACE = " ";
        public const string BUCHANG = "\r\n";
        public const string XGFPLXCSRQ = "相关发票类型抄报情况:";
        public const string FPXZPTJDATE = " 电子增值税发票未抄报;";
        public const string FPSPCSJDATE = " 增值税发票未抄报;";
        public const string FPXZPTSTDATE = " 电子增值税发票已抄报;";
        public const string FPSPSTDATE = " 增值税发票已抄报;";
        public const string JXSTDATE = " 货物运输业增值税专用发票已抄报;";
        public const string JDCFPLXSC = "机动车销售统一发票";
        public const string XGFPLXSCRQ = " 机动车销售统一发票";
        public const string JDCFPLXSC_EXISTS = "、机动车销售统一发票";
        public const string XGFPLXPTDKDATE = " 增值税电子普通发票";
        public const string PTDKFPLXSC_EXISTS = "、增值税电子普通发票";
        public const string UNZERO_FPLXLOST = "未抄报;";
        public const string UNZERO_INV_FORMAT = "已抄报;";
        public const string FPJSCJDATE = " 增值税普通发票(卷票)未抄报;";
        public const string FPJSSTDATE = " 增值税普通发票(卷票)已抄报;";

        #endregion
    }
}
