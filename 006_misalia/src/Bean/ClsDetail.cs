/*
 * Holds one invoice line item as a set of text properties that ClsInvoice collects in its Detail
 * list. Every property keeps its value in an object field that starts as an empty string, and the
 * getter reads it back with an as-string cast. An unset property therefore reads as empty text,
 * and assigning null makes it read as null. Quantities, prices, amounts, rates and tax are all
 * kept as text, with no parsing or arithmetic here.
 */
namespace misalia.Bean
{
    class ClsDetail
    {
        /// <summary>
        /// 主键
        /// </summary>
        private object fphxz = "";
        public string Fphxz
        {
            get { return fphxz as string; }
            set { fphxz = value; }
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        private object spbm = "";
        public string Spbm
        {
            get { return spbm as string; }
            set { spbm = value; }
        }
        /// <summary>
        /// 自行编码
        /// </summary>
        private object zxbm = "";
        public string Zxbm
        {
            get { return zxbm as string; }
            set { zxbm = value; }
        }
        /// <summary>
        /// 优惠政策标识
        /// </summary>
        private object yhzcbs = "";
        public string Yhzcbs
        {
            get { return yhzcbs as string; }
            set { yhzcbs = value; }
        }
        /// <summary>
        /// 零税率标识:空:非零税率；0：出口退税；1：免税；2:不征收；3普通零税率
        /// </summary>
        private object lslbs = "";
        public string Lslbs
        {
            get { return lslbs as string; }
            set { lslbs = value; }
        }
        /// <summary>
        /// 增值税特殊管理
        /// </summary>
        private object zzstsgl = "";
        public string Zzstsgl
        {
            get { return zzstsgl as string; }
            set { zzstsgl = value; }
        }
        /// <summary>
        /// 项目名称
        /// </summary>
        private object xmmc = "";
        public string Xmmc
        {
            get { return xmmc as string; }
            set { xmmc = value; }
        }
        /// <summary>
        /// 规格型号
        /// </summary>
        private object ggxh = "";
        public string Ggxh
        {
            get { return ggxh as string; }
            set { ggxh = value; }
        }
        /// <summary>
        /// 单位
        /// </summary>
        private object dw = "";
        public string Dw
        {
            get { return dw as string; }
            set { dw = value; }
        }
        /// <summary>
        /// 项目数量
        /// </summary>
        private object xmsl = "";
        public string Xmsl
        {
            get { return xmsl as string; }
            set { xmsl = value; }
        }
        /// <summary>
        /// 项目单价
        /// </summary>
        private object xmdj = "";
        public string Xmdj
        {
            get { return xmdj as string; }
            set { xmdj = value; }
        }
        /// <summary>
        /// 项目金额
        /// </summary>
        private object xmje = "";
        public string Xmje
        {
            get { return xmje as string; }
            set { xmje = value; }
        }
        /// <summary>
        /// 税率
        /// </summary>
        private object sl = "";
        public string Sl
        {
            get { return sl as string; }
            set { sl = value; }
        }
        /// <summary>
        /// 税额
        /// </summary>
        private object se = "";
        public string Se
        {
            get { return se as string; }
            set { se = value; }
        }
    }
}
