/*
 * Carries one taxpayer's identity together with the device, certificate and registration
 * credentials and the tax server address, all as instance strings. It only holds these values and
 * has no validation or behaviour of its own.
 */
using System;

namespace misalia.Bean
{
    /// <summary>
    /// Each value is kept in an object field and cast to string when read. Since the setters accept
    /// only strings, those casts always succeed.
    /// </summary>
    class ClsTaxCard
    {
        // 纳税人识别号
        private object nsrsbh;
        // 纳税人名称
        private object nsrmc;
        // 设备编号
        private object sbbh;
        // 设备类型
        private object sblx;
        // 设备密码
        private object sbmm;
        // 证书密码
        private object zsmm;
        // 注册码 
        private object zcm;
        // 税务服务器IP
        private object svrIp;
        // 税务服务器端口
        private object svrPort;
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string Nsrsbh { get=>((System.String)nsrsbh); set=>nsrsbh =((object ) (value)); }
        /// <summary>
        /// 纳税人名称
        /// </summary>
        public string Nsrmc { get=>((System.String)nsrmc); set=>nsrmc =((object ) (value)); }
        /// <summary>
        /// 设备编号
        /// </summary>
        public string Sbbh { get=>((System.String)sbbh); set=>sbbh=((object ) (value)); }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string Sblx { get=>((System.String)sblx); set=>sblx=((object ) (value)); }
        /// <summary>
        /// 设备密码
        /// </summary>
        public string Sbmm { get=>((System.String)sbmm); set=>sbmm=((object ) (value)); }
        /// <summary>
        /// 证书密码
        /// </summary>
        public string Zsmm { get=>((System.String)zsmm); set=>zsmm=((object ) (value)); }
        /// <summary>
        /// 注册码
        /// </summary>
        public string Zcm { get=>((System.String)zcm); set=>zcm=((object ) (value)); }
        /// <summary>
        /// 税务服务器IP
        /// </summary>
        public string SvrIp { get=>((System.String)svrIp); set=>svrIp=((object ) (value)); }
        /// <summary>
        /// 税务服务器端口
        /// </summary>
        public string SvrPort { get=>((System.String)svrPort); set=>svrPort=((object ) (value)); }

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
