/*
 * Carries one taxpayer's identity together with the device, certificate and registration
 * credentials and the tax server address, all as instance strings. It only holds these values and
 * has no validation or behaviour of its own.
 */
using System;

namespace misalia.Bean
{
    /// <summary>
    /// Holds the tax device's details, each as a string.
    /// </summary>
    class ClsTaxCard
    {
        // 纳税人识别号
        private string nsrsbh;
        // 纳税人名称
        private string nsrmc;
        // 设备编号
        private string sbbh;
        // 设备类型
        private string sblx;
        // 设备密码
        private string sbmm;
        // 证书密码
        private string zsmm;
        // 注册码 
        private string zcm;
        // 税务服务器IP
        private string svrIp;
        // 税务服务器端口
        private string svrPort;
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string Nsrsbh { get=>nsrsbh; set=>nsrsbh=value; }
        /// <summary>
        /// 纳税人名称
        /// </summary>
        public string Nsrmc { get=>nsrmc; set=>nsrmc=value; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public string Sbbh { get=>sbbh; set=>sbbh=value; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string Sblx { get=>sblx; set=>sblx=value; }
        /// <summary>
        /// 设备密码
        /// </summary>
        public string Sbmm { get=>sbmm; set=>sbmm=value; }
        /// <summary>
        /// 证书密码
        /// </summary>
        public string Zsmm { get=>zsmm; set=>zsmm=value; }
        /// <summary>
        /// 注册码
        /// </summary>
        public string Zcm { get=>zcm; set=>zcm=value; }
        /// <summary>
        /// 税务服务器IP
        /// </summary>
        public string SvrIp { get=>svrIp; set=>svrIp=value; }
        /// <summary>
        /// 税务服务器端口
        /// </summary>
        public string SvrPort { get=>svrPort; set=>svrPort=value; }

        /// <summary>
        /// Every field starts as the empty string, so a new instance returns "" rather than null
        /// from each getter and callers can test Length or concatenate without null checks. The
        /// server port is kept as text here, unlike the long ports in ClsAddress, so it must be
        /// parsed before use.
        /// </summary>
        public ClsTaxCard() {
            nsrsbh = "";
            nsrmc = "";
            sbbh = "";
            sblx = "";
            sbmm = "";
            zsmm = "";
            zcm = "";
            svrIp = "";
            svrPort = "";
        }
    }
}
