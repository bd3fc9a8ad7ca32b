/*
 * Holds the outcome of a batch invoice upload as two lists: one of successful invoice
 * code-plus-number strings and one of failed-invoice records. A subclass adds taxpayer, machine
 * and report identifiers for an acknowledged report. The constructor creates both lists empty, so
 * readers can iterate them without a null check unless a setter assigns null.
 */
using System.Collections.Generic;

namespace misalia.Card.Bean
{
    /// <summary>
    /// 批量上传接口返回对象
    /// </summary>
    class ClsBatchData
    {
        #region 声明变量

        //成功的发票代码+发票号码
        protected List<string> succ = null;
        //失败的发票记录
        protected List<ClsErrInv> err = null;
        #endregion

        #region 声明属性
        /// <summary>
        /// 成功的发票代码+发票号码
        /// </summary>
        public List<string> Succ
        {
            get { return succ; }
            set { succ = value; }
        }
        /// <summary>
        /// 失败的发票记录数组
        /// </summary>
        internal List<ClsErrInv> Err
        {
            get { return err; }
            set { err = value; }
        }


        #endregion

        #region 实现默认构造函数
        /// <summary>
        /// 初始化一个BatchData对象
        /// </summary>
        public ClsBatchData()
        {
            // ClsAcceptData inherits this constructor, so acknowledged-report objects also start
            // with empty lists rather than null.
            succ = new List<string>();
            err = new List<ClsErrInv>();
        }
        #endregion
    }

    /// <summary>
    /// 发票报送成功的Data
    /// </summary>
    class ClsAcceptData : ClsBatchData
    {
        #region 声明变量

        /// <summary>
        /// These three strings are all that separates an acknowledged report from a plain batch
        /// result. They stay null until assigned, since no constructor sets them.
        /// </summary>
        private string nsrsbh, kpjh, sbbh = null;
        #endregion

        #region 属性定义
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string Nsrsbh
        {
            get { return nsrsbh; }
            set { nsrsbh = value; }
        }
        /// <summary>
        /// 开票机号
        /// </summary>
        public string Kpjh
        {
            get { return kpjh; }
            set { kpjh = value; }
        }
        /// <summary>
        /// 上报编号
        /// </summary>
        public string Sbbh
        {
            get { return sbbh; }
            set { sbbh = value; }
        }

        
        #endregion
    }
}
