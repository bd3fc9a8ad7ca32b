/*
 * Holds one invoice request: header fields for the seller, buyer, signers, original-invoice
 * reference and totals, plus a list of ClsDetail line items. Text fields follow one pattern: an
 * object field that starts as an empty string and a string property that casts it back with as.
 * Unset fields therefore read as empty text, and null assignments read back as null. The totals
 * are plain stored text and are not derived from the line items, so whoever fills the record must
 * keep them consistent with Detail.
 */
using System.Collections.Generic;

namespace misalia.Bean
{
    class ClsInvoice
    {
        /// <summary>
        /// 发票请求流水号
        /// </summary>
        private object fpqqlsh = "";
        public string Fpqqlsh
        {
            get { return fpqqlsh as string; }
            set { fpqqlsh = value; }
        }
        /// <summary>
        /// 税控设备码码;安全模式为"IC-"+设备编号,企业模式为"",其他暂未使用
        /// </summary>
        private object sksbmm = "";
        public string Sksbmm
        {
            get { return sksbmm as string; }
            set { sksbmm = value; }
        }
        /// <summary>
        /// 加密字符
        /// </summary>
        private object zsmm = "";
        public string Zsmm
        {
            get { return zsmm as string; }
            set { zsmm = value; }
        }
        /// <summary>
        /// 开票类型 0 蓝票，其他红票
        /// </summary>
        private object kplx = "";
        public string Kplx
        {
            get { return kplx as string; }
            set { kplx = value; }
        }
        /// <summary>
        /// 冲红发票蓝票版本号
        /// </summary>
        private object bmb_bbh = "";
        public string Bmb_bbh
        {
            get { return bmb_bbh as string; }
            set { bmb_bbh = value; }
        }
        /// <summary>
        /// 销方纳税人识别号
        /// </summary>
        private object xsf_nsrsbh = "";
        public string Xsf_nsrsbh
        {
            get { return xsf_nsrsbh as string; }
            set { xsf_nsrsbh = value; }
        }
        /// <summary>
        /// 销方名称
        /// </summary>
        private object xsf_mc = "";
        public string Xsf_mc
        {
            get { return xsf_mc as string; }
            set { xsf_mc = value; }
        }
        /// <summary>
        /// 销方地址、电话
        /// </summary>
        private object xsf_dzdh = "";
        public string Xsf_dzdh
        {
            get { return xsf_dzdh as string; }
            set { xsf_dzdh = value; }
        }
        /// <summary>
        /// 销方银行账号
        /// </summary>
        private object xsf_yhzh = "";
        public string Xsf_yhzh
        {
            get { return xsf_yhzh as string; }
            set { xsf_yhzh = value; }
        }
        /// <summary>
        /// 购方纳税人识别号
        /// </summary>
        private object gmf_nsrsbh = "";
        public string Gmf_nsrsbh
        {
            get { return gmf_nsrsbh as string; }
            set { gmf_nsrsbh = value; }
        }
        /// <summary>
        /// 购方名称
        /// </summary>
        private object gmf_mc = "";
        public string Gmf_mc
        {
            get { return gmf_mc as string; }
            set { gmf_mc = value; }
        }
        /// <summary>
        /// 购方地址、电话
        /// </summary>
        private object gmf_dzdh = "";
        public string Gmf_dzdh
        {
            get { return gmf_dzdh as string; }
            set { gmf_dzdh = value; }
        }
        /// <summary>
        /// 购方银行账号
        /// </summary>
        private object gmf_yhzh = "";
        public string Gmf_yhzh
        {
            get { return gmf_yhzh as string; }
            set { gmf_yhzh = value; }
        }
        /// <summary>
        /// 开票人
        /// </summary>
        private object kpr = "";
        public string Kpr
        {
            get { return kpr as string; }
            set { kpr = value; }
        }
        /// <summary>
        /// 收款人
        /// </summary>
        private object skr = "";
        public string Skr
        {
            get { return skr as string; }
            set { skr = value; }
        }
        /// <summary>
        /// 复核人
        /// </summary>
        private object fhr = "";
        public string Fhr
        {
            get { return fhr as string; }
            set { fhr = value; }
        }
        /// <summary>
        /// 原发票代码
        /// </summary>
        private object yfp_dm = "";
        public string Yfp_dm
        {
            get { return yfp_dm as string; }
            set { yfp_dm = value; }
        }
        /// <summary>
        /// 原发票号码
        /// </summary>
        private object yfp_hm = "";
        public string Yfp_hm
        {
            get { return yfp_hm as string; }
            set { yfp_hm = value; }
        }
        /// <summary>
        /// 价税合计
        /// </summary>
        private object jshj = "";
        public string Jshj
        {
            get { return jshj as string; }
            set { jshj = value; }
        }
        /// <summary>
        /// 合计金额
        /// </summary>
        private object hjje = "";
        public string Hjje
        {
            get { return hjje as string; }
            set { hjje = value; }
        }
        /// <summary>
        /// 合计税额
        /// </summary>
        private object hjse = "";
        public string Hjse
        {
            get { return hjse as string; }
            set { hjse = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        private object bz = "";
        public string Bz
        {
            get { return bz as string; }
            set { bz = value; }
        }

        /// <summary>
        /// 发票明细
        /// </summary>
        private List<ClsDetail> detail = new List<ClsDetail>();
        /// <summary>
        /// The setter stores the caller's list reference and the getter returns that same instance,
        /// so items added by any holder appear in this invoice; assigning null makes Detail return
        /// null.
        /// </summary>
        internal List<ClsDetail> Detail
        {
            get { return detail; }
            set { detail = value; }
        }
    }
}
