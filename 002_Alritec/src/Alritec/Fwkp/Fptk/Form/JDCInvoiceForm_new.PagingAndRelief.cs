/*
 * Lets the user step through queued rows with PageUp and PageDown, loading each qualifying row
 * into the form and closing the window otherwise; it also confirms closing, keeps a panel
 * horizontally centred and answers tax-rate questions for tax-relief codes. The key handler reads
 * invoiceRows and moves currentIndex, then hands the selected row to QueryInvoice and LoadInvoice.
 * Both rate methods read the whole fplxyhsl table from SQLite and filter it in memory by
 * yhzc_code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Print;
using Alritec.Framework.Dao;
using log4net;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class JDCInvoiceForm_new : DockForm
    {
        #region quick InvoColumate
        
        #region 控件按键事件

        //输入控件按键
        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            Keys keyData = e.KeyCode;
            // Paging works only while isListActive is set; otherwise keys are ignored here.
            if (this.isListActive)
            {
                bool moved = false;
                // Keys.Next is PageDown. At the last row the index stays put, a two-second hint is
                // shown and the method returns before any reload.
                if (keyData == Keys.Next)
                {
                    if (this.currentIndex < this.invoiceRows.Count - 1)
                    {
                        this.currentIndex++;
                        this.hintToolTip.Hide(this.FocusLabel);
                    }
                    else
                    {
                        this.hintToolTip.Show(Alritec.Fwkp.Fptk.CommonEle.Resource.GetStatusText("ALREADY_LAST_ITEM"), this.FocusLabel, new Point(0, 55), 2000);
                        return;
                    }
                    moved = true;
                    // This hint has no duration, so it stays up until the row loads and it is
                    // hidden again.
                    this.hintToolTip.Show(Alritec.Fwkp.Fptk.CommonEle.Resource.GetStatusText("NEXT_ITEM"), this.FocusLabel, new Point(0, 55));
                }
                // Keys.Prior is PageUp and mirrors the branch above, stopping at index 0.
                if (keyData == Keys.Prior)
                {
                    if (this.currentIndex > 0)
                    {
                        this.currentIndex--;
                        this.hintToolTip.Hide(this.FocusLabel);
                    }
                    else
                    {
                        this.hintToolTip.Show(Alritec.Fwkp.Fptk.CommonEle.Resource.GetStatusText("ALREADY_FIRST_ITEM"), this.FocusLabel, new Point(0, 55), 2000);
                        return;
                    }
                    moved = true;
                    this.hintToolTip.Show(Alritec.Fwkp.Fptk.CommonEle.Resource.GetStatusText("PRE_ITEM"), this.FocusLabel, new Point(0, 55));
                }
                if (moved)
                {
                    // Row layout as used here: [0] invoice type, [1] code, [2] number as an int
                    // string, [3] passed on to LoadInvoice, [5] a status string whose fifth
                    // character is tested.
                    string[] strArray = this.invoiceRows[this.currentIndex];
                    InvoiceType2 fplx = BusinessObject.Invoice.ParseFPLX(strArray[0]);
                    string s = strArray[5];
                    // Substring(4, 1) needs s to have at least five characters, or it throws
                    // ArgumentOutOfRangeException. A row that is not JDC, or whose fifth character
                    // is not "2", ends paging: the window closes with DialogResult.Ignore for the
                    // caller to act on.
                    if ((fplx == InvoiceType2.JDCFP) && (s.Substring(4, 1) == "2"))
                    {
                        this.currentInvoice = this.invoiceService.QueryInvoice(fplx, strArray[1], int.Parse(strArray[2]));
                        this.LoadInvoice(this.currentInvoice, strArray[3]);
                        this.hintToolTip.Hide(this.FocusLabel);
                    }
                    else
                    {
                        base.DialogResult = DialogResult.Ignore;
                        base.Close();
                    }
                }
            }
        }

        //表单关闭
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaching ValidateTotalAmountInput first keeps the focus loss caused by closing from
            // running that validation.
            this.TotalAmountBox.LostFocus -= new EventHandler(this.ValidateTotalAmountInput);
            // Outside list mode the user is asked with message INP-200309, and any answer but Yes
            // cancels the close.
            if (!this.isListActive && (MessageManager.ShowMsgBox("INP-200309") != DialogResult.Yes))
            {
                e.Cancel = true;
                this.TotalAmountBox.LostFocus += new EventHandler(this.ValidateTotalAmountInput);
            }
        }

        //表单大小调整 - 使中间panel居中
        private void OnFormResize(object sender, EventArgs e)
        {
            if (this.centeredPanel != null)
            {
                // Only X changes, using integer division: a 1000-pixel form with a 600-pixel panel
                // puts the panel at X 200, and a panel wider than the form gets a negative X.
                this.centeredPanel.Location = new Point((base.Width - this.centeredPanel.Width) / 2, this.centeredPanel.Location.Y);
            }
        }
        #endregion
        
        #endregion

        #region bill_se
        public bool IsRestrictedMode()
        {
            // Restricted when isAwaitingStart is set or FLBM_lock.isFlbm() is false; either one is
            // enough.
            bool wmflag = !(FLBM_lock.isFlbm());
            return isAwaitingStart||wmflag;
        }
        //获取最大的编码版本号
        protected string GetMaxCodeVersion()
        {
            // In restricted mode the version is not queried and an empty string is returned.
            if (IsRestrictedMode())
                return "";
            SPFLService sPFLService = new SPFLService();
            return sPFLService.GetMaxBMBBBH();
        }
        //通过优惠政策获取所有的税率
        public List<string> GetRatesByCategory(string yhzc)
        {
            List<string> slvList = new List<string>();
            // An empty code means no relief, so the list comes back empty and the database is not
            // read.
            if (yhzc == "")//不享受优惠政策
                return slvList;
            string sql = "SELECT * FROM fplxyhsl";
            IBaseDAO dao = FptkDb.Open();
            Dictionary<string, object> parm = new Dictionary<string, object>();
            ArrayList ret = dao.querySQL(sql, parm);
            // Every row with the matching yhzc_code contributes, so duplicate rows add their rates
            // again.
            foreach (Dictionary<string, object> d in ret)
            {
                if (d["yhzc_code"].ToString() == yhzc)//匹配优惠政策编码
                {
                    string slvs = d["slvs"].ToString();//获取此优惠政策编码下所有的税率字符串
                    // Splitting on "%,", space and "%" with empty entries dropped turns "3%,5%"
                    // into "3" and "5", so the percent signs are gone.
                    var arrSlv = slvs.Split(new string[] { "%,", " ", "%" }, StringSplitOptions.RemoveEmptyEntries);//把slv分割成数组
                    var length = arrSlv.Length;
                    for (int i = 0; i < length; i++)
                    {
                        if (arrSlv[i] == "免抵退")
                        {
                            arrSlv[i] = "免抵退税";
                        }
                        // Each entry is parsed as a double,
                        // divided by 100 and added as a string. A part that does not parse throws
                        // FormatException out of this method.
                        var tempSlv = (double.Parse(arrSlv[i])/100.0).ToString();
                        slvList.Add(tempSlv);
                    }
                }

            }
            return slvList;
        }
        //判断优惠政策下是否含有某个税率
        public Boolean yhzc_contain_slv(string yhzc, string slv, Boolean flag)
        {
            // Rates arrive in three forms. "0%0" or "0" become "0", and the placeholder text
            // becomes "免抵退税". When flag is false, a decimal such as "0.13" is scaled to "13";
            // with flag true, any other text is compared without its percent sign, so "13%" is
            // compared as "13".
            if (slv == "0%0" || slv == "0")
            {
                slv = "0";
            }
            else if (slv == "点击选择税率")
            {
                slv = "免抵退税";
            }
            
            else if (!flag) //传来的listslv输入框可编辑，是小数
            {
                slv = ((double.Parse(slv))*100).ToString();
            }
            else
            {
                slv = slv.TrimEnd('%');
            }
            string sql = "SELECT * FROM fplxyhsl";
            IBaseDAO dao = FptkDb.Open();
            Dictionary<string, object> parm = new Dictionary<string, object>();
            ArrayList ret = dao.querySQL(sql, parm);
            foreach (Dictionary<string, object> d in ret)
            {
                string slvs = d["slvs"].ToString();//获取此优惠政策编码下所有的税率字符串
                var arrSlv = slvs.Split(new string[] { "%,", " ", "%" }, StringSplitOptions.RemoveEmptyEntries);//把slv分割成数组
                var length = arrSlv.Length;
                for (int i = 0; i < length; i++)
                {
                    // Renames the entry so it matches the "免抵退税" text that the placeholder maps
                    // to.
                    if (arrSlv[i] == "免抵退")
                    {
                        arrSlv[i] = "免抵退税";
                    }
                }
                // A matching code whose slvs column is empty accepts any rate.
                if (d["yhzc_code"].ToString() == yhzc && (d["slvs"].ToString() == ""))
                {
                    return true;
                }
               
                if (d["yhzc_code"].ToString() == yhzc && arrSlv.Contains(slv))//匹配优惠政策编码
                {
                    return true;
                }
            }
            // Returns false when no row has this code or none of its rows lists the rate.
            return false;
        }
        #endregion

        /// <summary>
        /// Returns its argument unchanged, so it fits any place that wants a double-to-double
        /// selector.
        /// </summary>
        private static double Identity(double value)
        {
            return value;
        }

        /// <summary>
        /// Returns a grouping's key, the value its members were grouped by.
        /// </summary>
        private static double GetGroupKey(IGrouping<double, double> group)
        {
            return group.Key;
        }
    }
}
