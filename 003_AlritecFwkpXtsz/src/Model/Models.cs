namespace Alritec.Fwkp.Xtsz.Model
{
    /// <summary>
    /// 企业税务信息：本机数据库表 QYXX 的一行，以企业编号 QYBH 为键
    /// </summary>
    public class SysTaxInfoModel
    {
        /// <summary>企业编号</summary>
        public string QYBH { get; set; }
        /// <summary>企业名称</summary>
        public string QYMC { get; set; }
        /// <summary>营业地址</summary>
        public string YYDZ { get; set; }
        /// <summary>电话号码</summary>
        public string DHHM { get; set; }
        /// <summary>银行账户</summary>
        public string YHZH { get; set; }
    }

    /// <summary>
    /// 电子底账信息：上传服务器、代理及上传策略，Config 读写其 XML 文件
    /// </summary>
    public class DZDZInfoModel
    {
        /// <summary>上传服务器地址</summary>
        public string AcceptWebServer { get; set; } = "";
        public bool IsUseProxy { get; set; }
        /// <summary>代理类别：HTTP 或 SOCKS</summary>
        public string ProxyType { get; set; } = "";
        public string ProxyHost { get; set; } = "";
        public string ProxyPort { get; set; } = "";
        public bool IsAuthConfirm { get; set; }
        /// <summary>代理认证：BASIC 或 NTLM</summary>
        public string ProxyAuthType { get; set; } = "";
        public string ProxyAuthUser { get; set; } = "";
        public string ProxyAuthPassword { get; set; } = "";
        /// <summary>开具后立即上传</summary>
        public bool UploadNowFlag { get; set; }
        /// <summary>按时间间隔上传</summary>
        public bool IntervalFlag { get; set; }
        /// <summary>上传间隔（分钟）</summary>
        public int IntervalTime { get; set; }
        /// <summary>累积张数锁定</summary>
        public bool AccumulateFlag { get; set; }
        public int AccumulateNum { get; set; }
        /// <summary>底账数据量</summary>
        public int DataSize { get; set; }
    }

    /// <summary>
    /// 金税卡上的企业信息
    /// </summary>
    public class CorporationInfo
    {
        /// <summary>企业名称</summary>
        public string m_strCorpName = "";
        /// <summary>企业代码（税号）</summary>
        public string m_strCorpCode = "";
        /// <summary>企业编号，本机企业信息的键</summary>
        public string m_strSignCode = "";
        public string m_strAddress = "";
        public string m_strTelephone = "";
        public string m_strBankAccount = "";
    }
}
