/*
 * Wraps one ClsUpdateResult as a serialized private data member of a ClsInfoBase-derived contract,
 * exposed through an internal property.
 */
using System.Runtime.Serialization;

namespace misalia
{
    [DataContract]
    class ClsResUpdatePara : ClsInfoBase
    {
        [DataMember]
        private ClsUpdateResult packageInfo;
        internal ClsUpdateResult PackageInfo
        {
            get { return this.packageInfo; }
            set { this.packageInfo = value; }
        }
    }
}
