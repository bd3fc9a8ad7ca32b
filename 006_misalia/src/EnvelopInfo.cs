/*
 * Request envelope with public fields for taxpayer, invoicing clerk and device details, sent
 * through DataContract serialization with each field name as its member name.
 */
using System.Runtime.Serialization;

namespace misalia
{
    [DataContract]
    class EnvelopInfo
    {
        [DataMember]
        public string c_s_l;
        [DataMember]
        public string jy_lsh;
        [DataMember]
        public string kpr_dm;
        [DataMember]
        public string kpr_mc;
        [DataMember]
        public string kpylx;
        [DataMember]
        public string nsrmc;
        [DataMember]
        public string nsrsbh;
        [DataMember]
        public string qd_bs;
        [DataMember]
        public string yxsj;
        [DataMember]
        public string dqmyw;
        [DataMember]
        public string rzqmz;
        [DataMember]
        public string jqm;

        /// <summary>
        /// Every field except c_s_l is set here: most start empty and qd_bs starts as "10130",
        /// while c_s_l stays null until a caller assigns it.
        /// </summary>
        public EnvelopInfo()
        {
            jy_lsh = "";
            kpr_dm = "";

            kpr_mc = "";
            kpylx = "";
            nsrmc = "";
            nsrsbh = "";
            qd_bs = "10130";
            yxsj = "";
            dqmyw = "";
            rzqmz = "";
            jqm = "";
        }
    }
}
