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
        protected string nsrsbh;
        // 税控盘编号
        protected string skpbh;
        // 税控盘口令
        protected string skpkl;
        // 数字证书密码
        protected string keypwd;
        // 税务服务器IP
        protected string svrIp;
        // 税务服务器端口
        protected string svrPort;
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string Nsrsbh { get=>nsrsbh; set=>nsrsbh=value; }
        /// <summary>
        /// 税控盘编号
        /// </summary>
        public string Skpbh { get=>skpbh; set=>skpbh=value; }
        /// <summary>
        /// 税控盘口令
        /// </summary>
        public string Skpkl { get=>skpkl; set=>skpkl=value; }
        /// <summary>
        /// 数字证书密码
        /// </summary>
        public string Keypwd { get=>keypwd; set=>keypwd=value; }
        /// <summary>
        /// 税务服务器IP
        /// </summary>
        public string SvrIp { get=>svrIp; set=>svrIp=value; }
        /// <summary>
        /// 税务服务器端口
        /// </summary>
        public string SvrPort { get=>svrPort; set=>svrPort=value; }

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
