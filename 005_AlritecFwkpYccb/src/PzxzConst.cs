/*
 * Constants of ReportStatusForm: its type and titles, and the names of the controls it takes from
 * its layout PzxzForm.xml.
 */
namespace Alritec.Fwkp.Yccb
{
    public static class PzxzConst
    {
        /// <summary>窗体类型: 发票抄报凭证</summary>
        public const string FP_CBPZ = "FP_CBPZ";
        public const string PZXZ = "抄报凭证下载";
        public const string XZ = "下载";

        public const string TAB_PAGE_EX1 = "tabPageEx1";
        public const string TAB_PAGE_EX2 = "tabPageEx2";
        public const string TAB_PAGE_EX3 = "tabPageEx3";
        public const string ALRITEC_LBL_1 = "alritecLBL1";
        public const string ALRITEC_LBL_2 = "alritecLBL2";
        public const string ALRITEC_LBL_3 = "alritecLBL3";
        public const string ALRITEC_PNL_1 = "alritecPNL1";
        public const string ALRITEC_PNL_2 = "alritecPNL2";
        public const string ALRITEC_PNL_3 = "alritecPNL3";
        public const string ALRITEC_PNL_4 = "alritecPNL4";
        public const string ALRITEC_PNL_5 = "alritecPNL5";
        public const string ALRITEC_PNL_6 = "alritecPNL6";
        public const string ALRITEC_RTX_1 = "alritecRTX1";
        public const string ALRITEC_RTX_2 = "alritecRTX2";
        public const string ALRITEC_RTX_3 = "alritecRTX3";
    }
}
