/*
 * Extends the shared paging record with two string members, gxwjmc and xh, which serialize
 * alongside the inherited fields in one JSON object.
 */
using System.Runtime.Serialization;

namespace misalia
{
    [DataContract]
    class ClsFileData : ClsUpdateBase
    {
        [DataMember]
        private string gxwjmc;

        [DataMember]
        private string xh;

        public string Gxwjmc
        {
            get { return gxwjmc; }

            set { gxwjmc = value; }
        }

        public string Xh
        {
            get { return xh; }

            set { xh = value; }
        }
    }
}
