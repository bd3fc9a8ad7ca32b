/*
 * Defines the reply envelopes and their payloads. Two envelopes pair a code and message with a
 * data object, which casting properties expose as ClsAcceptData or ClsBatchData. ClsBaseResult
 * supplies a return code and message, and ClsUploadResult and ClsStatusResult extend it with their
 * own fields. ClsErrInv describes one failed invoice and is what ClsBatchData collects in its
 * error list. Constructors set text fields to empty strings so a fresh reply reads as empty rather
 * than null, except the status fields, which no constructor sets.
 */
namespace misalia.Card.Bean
{
    /// <summary>
    /// /发票回传接口返回的Json数据结构
    /// </summary>
    class ClsAlritecAccept
    {
        //报送状态码
        private string code = null;
        //报送返回信息
        private string mess = null;
        //报送成功的结果集
        private object data = null;

        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Mess
        {
            get { return mess; }
            set { mess = value; }
        }

        internal ClsAcceptData Data
        {
            // The cast holds because the only setter takes a ClsAcceptData. A null assigned
            // through the setter comes back as null rather than throwing.
            get { return (ClsAcceptData)data; }
            set { data = value; }
        }

        public ClsAlritecAccept()
        {
            code = "";
            mess = "";
            // A fresh envelope already carries an acceptance payload with empty success and error
            // lists, so Data is non-null until replaced.
            data = new ClsAcceptData();
        }
    }

    /// <summary>
    /// 发票上传接口返回的Json数据结构
    /// </summary>
    class ClsAlritecUpload
    {
        //上传状态码
        private string code = null;
        //上传返回信息
        private string mess = null;
        //成功的发票代码+发票号码集合
        private object data = null;

        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Mess
        {
            get { return mess; }
            set { mess = value; }
        }

        internal ClsBatchData Data
        {
            // This follows the acceptance envelope's pattern: the typed setter guarantees the
            // cast, and the constructor's default payload means Data.Succ and Data.Err can be read
            // on a new instance.
            get { return (ClsBatchData)data; }
            set { data = value; }
        }

        public ClsAlritecUpload()
        {
            code = "";
            mess = "";
            data = new ClsBatchData();
        }
    }

    /// <summary>
    ///上传发票成功的接口响应数据对象
    /// </summary>
    class ClsUploadResult : ClsBaseResult
    {
        /// <summary>
        /// 本次上传成功的明细
        /// </summary>
        protected object zs;
        /// <summary>
        /// Zs reads null on a new instance, since neither this class nor ClsBaseResult's
        /// constructor assigns zs.
        /// </summary>
        public string Zs
        {
            get { return (string)zs; }
            set { zs = value; }
        }
        /// <summary>
        /// 返回内容（Base64）
        /// </summary>
        protected object content;
        public string Content
        {
            get { return (string)content; }
            set { content = value; }
        }
        /// <summary>
        /// 发票号码
        /// </summary>
        protected object fphm;
        public string Fphm
        {
            get { return (string)fphm; }
            set { fphm = value; }
        }
    }

    /// <summary>
    ///接口响应基础数据对象
    /// </summary>
    class ClsBaseResult
    {
        /// <summary>
        /// 返回码
        /// </summary>
        protected object returnCode;
        /// <summary>
        /// 返回消息
        /// </summary>
        protected object returnMsg;

        public string ReturnCode
        {
            // The cast succeeds for anything stored through the setter, which only takes strings.
            // The field is protected, so a subclass writing a non-string to it directly would make
            // this getter throw.
            get { return (string)returnCode; }
            set { returnCode = value; }
        }
        public string ReturnMsg
        {
            get { return (string)returnMsg; }
            set { returnMsg = value; }
        }

        public ClsBaseResult()
        {
            // Starting both values as empty strings lets callers compare ReturnCode on a
            // never-filled reply without a null check.
            returnCode = "";
            returnMsg = "";
        }
    }

    /// <summary>
    /// 上传发票失败的相关信息
    /// </summary>
    class ClsErrInv
    {
        //发票代码
        private string fpdm = null;
        //发票号码
        private string fphm = null;
        //错误码
        private string code = null;
        //错误信息
        private string mess = null;

        public string Fpdm
        {
            get { return fpdm; }
            set { fpdm = value; }
        }
        public string Fphm
        {
            get { return fphm; }
            set { fphm = value; }
        }

        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Mess
        {
            get { return mess; }
            set { mess = value; }
        }

        /// <summary>
        /// With empty defaults, a record missing a field still yields strings. For example, Fpdm +
        /// Fphm gives just the number when the code was never set.
        /// </summary>
        public ClsErrInv()
        {
            fpdm = "";
            fphm = "";
            code = "";
            mess = "";
        }
    }

    /// <summary>
    ///查询报送状态接口响应对象
    /// </summary>
    class ClsStatusResult : ClsBaseResult
    {
        /// <summary>
        /// 税号
        /// </summary>
        private object nsrsbh;
        /// <summary>
        /// 企业名称
        /// </summary>
        private object nsrmc;
        /// <summary>
        /// 税控设备到期日期
        /// </summary>
        private object sksbdqrq;
        /// <summary>
        /// 金税盘生成时间
        /// </summary>
        private object scjzrq;
        /// <summary>
        /// 离线时限
        /// </summary>
        private object lxsx;
        /// <summary>
        /// 金税盘/设备号
        /// </summary>
        private object jqbh;
        /// <summary>
        /// 版本号
        /// </summary>
        private object bspbh;
        /// <summary>
        /// 离线额度
        /// </summary>
        private object lxxe;
        /// <summary>
        /// 电子发票开票额度
        /// </summary>
        private object dzkpxe;
        /// <summary>
        /// 服务器时间
        /// </summary>
        private object ssrq;
        /// <summary>
        /// 抄税起始日期
        /// </summary>
        private object csqsrq;

        public string Nsrsbh
        {
            get { return (string)nsrsbh; }
            set { nsrsbh = value; }
        }
        public string Nsrmc
        {
            get { return (string)nsrmc; }
            set { nsrmc = value; }
        }
        /// <summary>
        /// Dates, limits and quotas are all held as strings here, so comparing dates or amounts
        /// needs the caller to parse them first.
        /// </summary>
        public string Sksbdqrq
        {
            get { return (string)sksbdqrq; }
            set { sksbdqrq = value; }
        }
        public string Scjzrq
        {
            get { return (string)scjzrq; }
            set { scjzrq = value; }
        }
        public string Lxsx
        {
            get { return (string)lxsx; }
            set { lxsx = value; }
        }
        public string Jqbh
        {
            get { return (string)jqbh; }
            set { jqbh = value; }
        }
        public string Bspbh
        {
            get { return (string)bspbh; }
            set { bspbh = value; }
        }
        public string Lxxe
        {
            get { return (string)lxxe; }
            set { lxxe = value; }
        }
        public string Dzkpxe
        {
            get { return (string)dzkpxe; }
            set { dzkpxe = value; }
        }
        public string Ssrq
        {
            get { return (string)ssrq; }
            set { ssrq = value; }
        }
        public string Csqsrq
        {
            get { return (string)csqsrq; }
            set { csqsrq = value; }
        }

        
    }
}
