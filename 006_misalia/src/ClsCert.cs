/*
 * Holds basic details of a certificate: the public key, issuer name, serial number, thumbprint and
 * validity dates, as plain read-write properties with no validation. String values are kept in
 * Object fields, and each getter casts them back to string.
 */
using System;
using System.Runtime.CompilerServices;

namespace misalia
{
    class ClsCert
    {
        private Object pubkey;//公钥
        private Object issuerName;//颁发者名称
        private Object serialNumber;//颁发者序列号
        private Object thumbprint;//证书编号
        /// <summary>
        /// The constructor does not set the dates, so they read as DateTime.MinValue until
        /// assigned, and nothing requires FromDate to come before ToDate.
        /// </summary>
        private DateTime fromDate;//开始日期
        private DateTime toDate;//有效日期

        /// <summary>
        /// 公钥
        /// </summary>
        public string Pubkey
        {
            // The cast always succeeds, because only strings or null are ever stored in pubkey.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (string)pubkey; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { pubkey = value; }
        }

        /// <summary>
        /// 颁发者名称
        /// </summary>
        public string IssuerName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (string)issuerName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { issuerName = value; }
        }

        /// <summary>
        /// 颁发者序列号
        /// </summary>
        public string SerialNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (string)serialNumber; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { serialNumber = value; }
        }

        /// <summary>
        /// 证书编号
        /// </summary>
        public string Thumbprint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (string)thumbprint; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { thumbprint = value; }
        }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime FromDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fromDate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { fromDate = value; }
        }

        /// <summary>
        /// 有效日期
        /// </summary>
        public DateTime ToDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return toDate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { toDate = value; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClsCert()
        {
            // Starting the string fields as empty strings means a fresh instance returns "" rather
            // than null from each getter, though setting null later makes that getter return null.
            pubkey = "";
            issuerName = "";
            thumbprint = "";
            serialNumber = "";
        }
    }
}
