using System.Drawing;

namespace Alritec.Fwkp.Fptk.Properties
{
    /// <summary>窗口用到的其余资源（Resources.resx）</summary>
    internal partial class Resources
    {
        internal static string WSPZCXFormXmlPath => ResourceManager.GetString("WSPZCXFormXmlPath", resourceCulture);
        internal static string YXMBH => ResourceManager.GetString("YXMBH", resourceCulture);
        internal static string GOODSNAME => ResourceManager.GetString("GOODSNAME", resourceCulture);
        internal static string BDRFPInfoDesired => ResourceManager.GetString("BDRFPInfoDesired", resourceCulture);
        internal static string NODated => ResourceManager.GetString("NODated", resourceCulture);
        internal static string JDCInvoice_CJH_Prompt => ResourceManager.GetString("JDCInvoice_CJH_Prompt", resourceCulture);
        internal static string Invoice_DJ_NoGFJBR => ResourceManager.GetString("Invoice_DJ_NoGFJBR", resourceCulture);
        internal static string SetReg_Connect => ResourceManager.GetString("SetReg_Connect", resourceCulture);
        internal static string SetReg_BeiyongSelect => ResourceManager.GetString("SetReg_BeiyongSelect", resourceCulture);
        internal static string SetReg_QiangDuN => ResourceManager.GetString("SetReg_QiangDuN", resourceCulture);
        internal static string isNotSelected => ResourceManager.GetString("isNotSelected", resourceCulture);

        internal static Bitmap VfgPisaS72()
        {
            return (Bitmap)ResourceManager.GetObject("VfgPisaS72", resourceCulture);
        }
    }
}
