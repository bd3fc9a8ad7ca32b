/*
 * Request envelope whose serialized packageInfo field, set through PackageInfo, carries the
 * taxpayer login data filled in by ClsPackage.BuildReqPara.
 */
using System.Runtime.Serialization;

namespace misalia
{
    /// <summary>
    /// 请求报文类
    /// </summary>
   [DataContract]
   class ClsReqPara : ClsInfoBase
    {
        /// <summary>
        /// 报文主体
        /// </summary>
        [DataMember]
        private PackageInfo packageInfo;
        internal PackageInfo PackageInfo
        {
            get { return packageInfo; }
            set { packageInfo = value; }
        }
    }
}
