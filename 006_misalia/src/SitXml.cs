using System;

namespace misalia
{
    class SitXml
    {
        /// <summary>
        /// 服务器证书的主题名：主站地址
        /// </summary>
        public static string GetVerifyPeerDefault()
        {
            return ClsAddress.Zip;
        }
    }
}
