/*
 * Response envelope returned by ClsPackage.GetResPara, whose packageInfo field holds the ClsResult
 * status body.
 */
using System.Runtime.Serialization;

namespace misalia
{
    /// <summary>
    /// 返回报文类
    /// </summary>
   [DataContract]
   class ClsResPara: ClsInfoBase
    {
        /// <summary>
        /// 报文主体
        /// </summary>
        [DataMember]
        private ClsResult packageInfo;
		internal ClsResult PackageInfo {
			get { return packageInfo; }
			set { packageInfo = value; }
		}
	}
}
