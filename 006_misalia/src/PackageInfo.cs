using System;
using System.Runtime.Serialization;

namespace misalia
{
    /// <summary>
    /// POJO类 请求报文主体：纳税人识别号、开票人代码/电话、密码摘要、证书
    /// </summary>
    [DataContract]
    class PackageInfo
    {
        [DataMember]
        private String nsrsbh;
        [DataMember]
        private String kpr_dm;
        [DataMember]
        private String kpr_dh;
        [DataMember]
        private String kpr_mm;
        [DataMember]
        private String cert;

        public String Nsrsbh
        {
            get { return nsrsbh; }
            set { nsrsbh = value; }
        }

        public String Kpr_dm
        {
            get { return kpr_dm; }
            set { kpr_dm = value; }
        }

        public String Kpr_dh
        {
            get { return kpr_dh; }
            set { kpr_dh = value; }
        }

        public String Kpr_mm
        {
            get { return kpr_mm; }
            set { kpr_mm = value; }
        }

        public String Cert
        {
            get { return cert; }
            set { cert = value; }
        }
    }
}
