/*
 * Defines a data contract that adds eleven string fields to ClsUpdateBase. DataMember sits on the
 * private fields, so serialization reads and writes the fields directly. The public properties are
 * plain pass-throughs to those same fields.
 */
using System.Runtime.Serialization;

namespace misalia
{
    /// <summary>
    /// 信息更新数据类
    /// </summary>
    [DataContract]
    class ClsUpdateData : ClsUpdateBase
    {
        #region public data
        /// <summary>
        /// DataContractSerializer names each member after its field by default, so renaming a field
        /// changes the serialized name.
        /// </summary>
        [DataMember]
        private string yxbz;
        [DataMember]
        private string czrmc;
        [DataMember]
        private string khd_lx;
        [DataMember]
        private string qzsj_bz;
        [DataMember]
        private string fpsj_bz;
        [DataMember]
        private string xy;
        [DataMember]
        private string czr_dm;
        [DataMember]
        private string zczdbbh;
        [DataMember]
        private string sxsj;
        [DataMember]
        private string md5_jym;
        /// <summary>
        /// Fields have no initializers, so they remain null until set or deserialized. A member
        /// absent from the input also stays null.
        /// </summary>
        [DataMember]
        private string czrsj;

        /// <summary>
        /// The properties carry no DataMember attribute and are not serialized separately. Values
        /// assigned through them reach the output via the underlying fields.
        /// </summary>
        public string Yxbz
        {
            get { return yxbz; }
            set { yxbz = value; }
        }
        public string Czrmc
        {
            get { return czrmc; }
            set { czrmc = value; }
        }
        public string Khd_lx
        {
            get { return khd_lx; }
            set { khd_lx = value; }
        }
        public string Qzsj_bz
        {
            get { return qzsj_bz; }
            set { qzsj_bz = value; }
        }
        public string Fpsj_bz
        {
            get { return fpsj_bz; }
            set { fpsj_bz = value; }
        }
        public string Xy
        {
            get { return xy; }
            set { xy = value; }
        }
        public string Czr_dm
        {
            get { return czr_dm; }
            set { czr_dm = value; }
        }
        public string Zczdbbh
        {
            get { return zczdbbh; }
            set { zczdbbh = value; }
        }
        public string Sxsj
        {
            get { return sxsj; }
            set { sxsj = value; }
        }
        public string Md5_jym
        {
            get { return md5_jym; }
            set { md5_jym = value; }
        }
        public string Czrsj
        {
            get { return czrsj; }
            set { czrsj = value; }
        }
        #endregion
    }
}
