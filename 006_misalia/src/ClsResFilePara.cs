/*
 * Response envelope for file replies, where DataContract serialization maps the private
 * packageInfo field, exposed through PackageInfo, to a ClsFileResult.
 */
using System.Runtime.Serialization;

namespace misalia
{
    /// <summary>
    /// 文件返回报文类
    /// </summary>
   [DataContract]
   class ClsResFilePara : ClsInfoBase
    {
        /// <summary>
        /// 报文主体
        /// </summary>
        [DataMember]
        private ClsFileResult packageInfo;
        internal ClsFileResult PackageInfo
        {
            get { return packageInfo; }
            set { packageInfo = value; }
        }
    }
}
