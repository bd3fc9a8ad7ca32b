/*
 * Declares the operations a device wrapper must provide, each returning its reply as a string.
 * Most take the same four leading strings (nsrsbh, skpbh, skpmm, zsmm), and the members that reach
 * a server also take svrIp and svrPort.
 */
namespace misalia.Card
{
    interface ITaxCardService
    {

        /// <summary>
        /// Aqmdr is the only member that takes just an XML payload, without the four leading
        /// strings.
        /// </summary>
        string Aqmdr(string xmlIn);

        /// <summary>
        /// Fpcx takes fpdm and fphm as separate strings and has no XML payload.
        /// </summary>
        string Fpcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpdm, string fphm);

        /// <summary>
        /// Fpkj and Fphc share one signature, passing fpqqlsh ahead of the XML payload.
        /// </summary>
        string Fpkj(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn);

        // 发票红冲
        string Fphc(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn);

        // 设备状态查询
        string Sbztcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn);

        // 发票库存查询
        string Fpkccx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn);

        // 网络购票
        string Wlgp(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn);

        //发票上传
        string Fpsc(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn);

        // 发票上传结果
        string Fpscjg(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn);

        /// <summary>
        /// Sjcb and Jkfx, like the three members above, take svrIp and svrPort as strings rather
        /// than typed values.
        /// </summary>
        string Sjcb(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn);

        string Jkfx(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn);
    }
}
