/*
 * 机动车合格证读取组件（COM，按 CLSID 创建）的接口：连接组件、读出条码信息。
 */
namespace VCertificate
{
    public interface VehCert
    {
        string Veh_Connect { get; set; }
        string Veh_Tmxx { get; }
        void ViewBarcodeInfo(string title);
    }
}

namespace VehCertI
{
    public interface VCertificateI
    {
        string Connect { get; set; }
        string BarcodeInfo { get; }
        void ViewBarcodeInfoByWindow();
    }
}
