/*
 * Groups the shared login data for a tax-control disk: the taxpayer number, disk number and
 * password, certificate password and tax server IP and port, all held as strings.
 */
using System;

namespace misalia.Bean
{
    /// <summary>
    /// 通用类
    /// </summary>
    class ClsCommon
    {
        // 纳税人识别号
        protected object nsrsbh;
        // 税控盘编号
        protected object skpbh;
        // 税控盘口令
        protected object skpkl;
        // 数字证书密码
        protected object keypwd;
        // 税务服务器IP
        protected object svrIp;
        // 税务服务器端口
        protected object svrPort;
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string Nsrsbh { get=>((System.String)nsrsbh);set=>nsrsbh=((object)(value)); }
        /// <summary>
        /// 税控盘编号
        /// </summary>
        public string Skpbh { get=>((System.String)skpbh);set=>skpbh=((object)(value)); }
        /// <summary>
        /// 税控盘口令
        /// </summary>
        public string Skpkl { get=>((System.String)skpkl);set=>skpkl=((object)(value)); }
        /// <summary>
        /// 数字证书密码
        /// </summary>
        public string Keypwd { get=>((System.String)keypwd);set=>keypwd=((object)(value)); }
        /// <summary>
        /// 税务服务器IP
        /// </summary>
        public string SvrIp { get=>((System.String)svrIp);set=>svrIp=((object)(value)); }
        /// <summary>
        /// 税务服务器端口
        /// </summary>
        public string SvrPort { get=>((System.String)svrPort);set=>svrPort=((object)(value)); }

        /// <summary>
        /// The fields are protected, so derived classes can read or set them directly without the
        /// properties. The constructor gives each field an empty string, so the getters of a new
        /// instance return "" rather than null.
        /// </summary>
        public ClsCommon()
        {
            nsrsbh = "";
            skpbh = "";
            skpkl = "";
            keypwd = "";
            svrIp = "";
            svrPort = "";
        }
    }
}
