/*
 * When the product-name editor loses focus, the current invoice line's tax-policy defaults are
 * looked up and handed to ApplyItemRow. The defaults come from exact-name rows in the list's
 * auto-complete data or from the "SPBM_YHZC_Operator" public service. The lookup runs only when
 * IsRestrictedMode returns false and only for lines whose XH is empty. LoadGoodsOptions splits
 * newline-separated option strings into single-column tables and binds them to one of two
 * combo-box sets, chosen by isAllZeroRate. DKSlv_isvalid checks the distinct SL values across all
 * lines and may set the invoice subtype.
 */
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 农产品纯收购发票窗体
    /// </summary>
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        public override void _spmcBt_leave(object sender, EventArgs e)
        {
            #region
            // Restricted mode skips the whole lookup, so typed names are then left exactly as
            // entered.
            if (this.IsRestrictedMode() == false)
            {
                if (this._spmcBt.Parent == null)
                    return;

                // The editor is expected to be hosted in a CustomStyleDataGrid; any other parent
                // makes this cast throw.
                CustomStyleDataGrid dataGridView = (CustomStyleDataGrid)this._spmcBt.Parent;
                if(dataGridView.CurrentCell==null)
                {
                    return;
                }
                int rowIndex = dataGridView.CurrentCell.RowIndex;
                //此用变量暂存税收策略参数，在下面根据税收策略是否可以重写而进行重写
                Dictionary<InvoiceItemField, string> commodityInfo;
                // The current line's fields may be null; both lookup paths below check for
                // that.
                commodityInfo = this._fpxx.GetSpxx(rowIndex);
                string yhzcmc = "";
                // yhzcmc is the line's YHZCMC with the selected zyfpTypeCombo text removed. For
                // example, if both are "X", yhzcmc becomes "", which later sends the line to the
                // reset branch.
                if (commodityInfo != null && commodityInfo[InvoiceItemField.YHZCMC] != null)
                {
                    yhzcmc = commodityInfo[InvoiceItemField.YHZCMC];
                    if (this.zyfpTypeCombo.SelectedItem != null)
                    {
                        string fenge = this.zyfpTypeCombo.SelectedItem.ToString();
                        yhzcmc = yhzcmc.Replace(fenge, "");
                    }
                }

                // An empty product name skips every lookup and leaves the line unchanged.
                if (this._spmcBt.Text != "")
                {
                    string spmc = this._GetSpmcText();
                    // Matches are searched in the list grid when one exists, otherwise in the main
                    // invoice grid.
                    CustomStyleDataGrid dataGridView_qd = this._DataGridView_qd ?? this._DataGridView;
                    DataTable tab_qd = this._SpmcOnAutoCompleteDataSource(dataGridView_qd, spmc);
                    // No auto-complete match, so the service is queried by the typed text alone.
                    if (tab_qd == null || tab_qd.Rows.Count == 0)
                    {
                        if (commodityInfo == null)
                            return;
                        // Lines that already carry an XH are never overwritten here.
                        if (commodityInfo[InvoiceItemField.XH] == null || commodityInfo[InvoiceItemField.XH] == "")//手动录入的清单 或发票并且 自编码是空值
                        {
                            // With no usable policy name, the line's XSYH is reset to "0" and
                            // nothing else changes. That covers an empty name, the name "6666" on
                            // a red invoice, or a name that the separator strip above made empty.
                            if (commodityInfo[InvoiceItemField.YHZCMC] == null || commodityInfo[InvoiceItemField.YHZCMC] == "" || (this._fpxx.IsRed == true && commodityInfo[InvoiceItemField.YHZCMC] == "6666") || yhzcmc == "")
                            {
                                this._fpxx.SetXsyh(rowIndex, "0");
                                return;
                            }
                            var spmc1 = this._spmcBt.Text;
                            // The four-element form of the service arguments is name, two empty
                            // strings, and a flag. A null result clears the product name, but
                            // ApplyItemRow is still called with it.
                            object[] objArgs = { spmc1, "", "", false };//根据优惠政策参数获取商品、发票行性质和优惠政策缺省配置
                            var objvalue = ServiceFactory.InvokePubService("SPBM_YHZC_Operator", objArgs);
                            if (objvalue == null)
                                this._spmcBt.Text = "";
                            this.ApplyItemRow(dataGridView, objvalue);
                        }
                    }
                    else if (commodityInfo != null && (commodityInfo[InvoiceItemField.XH] == null || commodityInfo[InvoiceItemField.XH] == ""))
                    {
                        // The first row whose SPMC equals the typed name exactly and that has a
                        // non-empty YHZCMC wins, and the handler returns after it.
                        for (int i = 0; i < tab_qd.Rows.Count; i++)
                        {
                            if (tab_qd.Rows[i]["YHZCMC"].ToString() != "" && spmc == tab_qd.Rows[i]["SPMC"].ToString())//首先根据人工输入的商品名称在清单中搜索是否存在数据
                            {
                                // In EDITMODE "3" with no ZCLMC, the row's own values are not
                                // used. The five-element argument form queries the service by the
                                // row's YHZCMC instead.
                                if (tab_qd.Rows[i]["EDITMODE"].ToString() == "3" && tab_qd.Rows[i]["ZCLMC"].ToString() == "")
                                {
                                    object[] objArgs = { "", "", "", "", tab_qd.Rows[i]["YHZCMC"] };//根据优惠政策参数获取商品、发票行性质和优惠政策缺省配置
                                    var objvalue = ServiceFactory.InvokePubService("SPBM_YHZC_Operator", objArgs);
                                    if (objvalue == null) this._spmcBt.Text = "";
                                    this.ApplyItemRow(dataGridView, objvalue);
                                    return;
                                }

                                // ApplyItemRow reads these values by position, so this 16-element
                                // order must stay aligned with what it expects.
                                this.ApplyItemRow(dataGridView, new object[] {tab_qd.Rows[i]["XSYHZC"],
                                    tab_qd.Rows[i]["SPMC"],
                                    tab_qd.Rows[i]["SPBM"],
                                    tab_qd.Rows[i]["ZCLMC"],
                                    tab_qd.Rows[i]["YHZCBS"],
                                    tab_qd.Rows[i]["JLDW"],
                                    tab_qd.Rows[i]["GGXH"],
                                    tab_qd.Rows[i]["DJ"],
                                    tab_qd.Rows[i]["JE"],
                                    tab_qd.Rows[i]["SL"],
                                    tab_qd.Rows[i]["SL_LIST"],
                                    tab_qd.Rows[i]["YHZCMC"],
                                    tab_qd.Rows[i]["SE"],
                                    tab_qd.Rows[i]["FPHXZ"],
                                    tab_qd.Rows[i]["SCBZ"],
                                    tab_qd.Rows[i]["XH"]});
                                return;
                            }
                        }
                        // When no row with a policy name matched, only the first row is
                        // considered, and only if its name equals the typed name.
                        if (spmc == tab_qd.Rows[0]["SPMC"].ToString())
                        {
                            if (tab_qd.Rows[0]["EDITMODE"].ToString() == "3" && tab_qd.Rows[0]["ZCLMC"].ToString() == "")
                            {
                                object[] objArgs1 = { "", "", "", "", tab_qd.Rows[0]["YHZCMC"] };//根据优惠政策参数获取商品、发票行性质和优惠政策缺省配置
                                var objvalue1 = ServiceFactory.InvokePubService("SPBM_YHZC_Operator", objArgs1);
                                if (objvalue1 == null) this._spmcBt.Text = "";
                                this.ApplyItemRow(dataGridView, objvalue1);
                            }
                            else
                            {
                                // The service is asked with the row's name and XSYHZC and the flag
                                // set to true, unlike the typed-name lookups, which pass false.
                                object[] objArgs2 = { tab_qd.Rows[0]["SPMC"], "", tab_qd.Rows[0]["XSYHZC"], true };//根据优惠政策参数获取商品、发票行性质和优惠政策缺省配置
                                var objvalue2 = ServiceFactory.InvokePubService("SPBM_YHZC_Operator", objArgs2);
                                if (objvalue2 == null) this._spmcBt.Text = "";
                                this.ApplyItemRow(dataGridView, objvalue2);
                            }
                        }
                        else
                        {
                            // The first row's name differs from the typed text, so the service is
                            // queried the same way as when nothing matched.
                            object[] objArgs3 = { spmc, "", "", false };//根据优惠政策参数获取商品、发票行性质和优惠政策缺省配置
                            var objvalue3 = ServiceFactory.InvokePubService("SPBM_YHZC_Operator", objArgs3);
                            if (objvalue3 == null) this._spmcBt.Text = "";
                            this.ApplyItemRow(dataGridView, objvalue3);
                        }
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// 根据传入的项目、规格型号、计量单位和数量选项填充对应的下拉列表
        /// </summary>
        private void LoadGoodsOptions(object[] valueArr)
        {
            #region
            // Only four-element arrays are handled; any other length leaves the combos untouched.
            if (valueArr.Length == 4)
            {
                string xm = valueArr[0].ToString();
                string ggxh = valueArr[1].ToString();
                string jsfs = valueArr[2].ToString();
                string sl = valueArr[3].ToString();

                // Blank lines are dropped, so "a\r\n\r\nb" yields two options.
                string[] arrjsfs = jsfs.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                // Each option list becomes a one-column table that serves as the combo's
                // DataSource.
                DataTable tablejsfs = new DataTable();
                DataColumn itemsjsfs = new DataColumn(" ");
                tablejsfs.Columns.Add(itemsjsfs);
                for (int i = 0, j = arrjsfs.Length; i < j; i++)
                {
                    tablejsfs.Rows.Add(arrjsfs[i]);
                }

                string[] arrSL = sl.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                DataTable tableSL = new DataTable();
                DataColumn itemsSL = new DataColumn("SL");
                tableSL.Columns.Add(itemsSL);
                for (int i = 0, j = arrSL.Length; i < j; i++)
                {
                    tableSL.Rows.Add(arrSL[i]);
                }
                // isAllZeroRate decides whether the alternate combo set or the main set receives
                // the values.
                if (this.isAllZeroRate)
                {
                    this.ProductNameAltCombo.Text = valueArr[0].ToString();
                    this.ProductCategoryAltCombo.Text = valueArr[1].ToString();
                    // Text is cleared before binding and assigned after it, so the first option
                    // shows (or "" when the list is empty).
                    this.ProductUnitAltCombo.Text = "";
                    this.ProductUnitAltCombo.DataSource = tablejsfs;
                    this.ProductUnitAltCombo.Text = arrjsfs.Length > 0 ? arrjsfs[0] : "";
                    this.ProductQuantityAltCombo.Text = "";
                    this.ProductQuantityAltCombo.DataSource = tableSL;
                    this.ProductQuantityAltCombo.Text = arrSL.Length > 0 ? arrSL[0] : "";
                }
                else
                {
                    this.ProductNameCombo.Text = valueArr[0].ToString();
                    this.ProductCategoryCombo.Text = valueArr[1].ToString();
                    this.ProductUnitCombo.Text = "";
                    this.ProductUnitCombo.DataSource = tablejsfs;
                    this.ProductUnitCombo.Text = arrjsfs.Length > 0 ? arrjsfs[0] : "";
                    this.ProductQuantityCombo.Text = "";
                    this.ProductQuantityCombo.DataSource = tableSL;
                    this.ProductQuantityCombo.Text = arrSL.Length > 0 ? arrSL[0] : "";
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns true whenever hasSelectedFile or flbmOverride is set. Otherwise it is true only
        /// when FLBM_lock.isFlbm() is false.
        /// </summary>
        public bool IsRestrictedMode()
        {
            bool ret = !FLBM_lock.isFlbm();
            return (hasSelectedFile || flbmOverride) ? true : ret;
        }

        public bool DKSlv_isvalid()
        {
            #region
            List<Dictionary<InvoiceItemField, string>> spxxs = this._fpxx.GetSpxxs();
            // Used as a set of distinct SL values; only the keys are read.
            Dictionary<string, int> dchzslv = new Dictionary<string, int>();
            foreach (Dictionary<InvoiceItemField, string> dic in spxxs)
            {
                if (!dchzslv.ContainsKey(dic[InvoiceItemField.SL]))
                {
                    dchzslv.Add(dic[InvoiceItemField.SL], 1);
                }
            }
            // One distinct key means every line shares spxxs[0]'s SL. When that value is "成品油折扣",
            // the invoice subtype is set to ZYFP as a side effect.
            if (dchzslv.Count == 1 && spxxs[0][InvoiceItemField.SL] == "成品油折扣")
            {
                _fpxx.SetZyfpLx(ZYFP_LX.ZYFP);
                return true;
            }
            // "成品油折扣" mixed with any other SL is rejected. Every other combination returns true
            // without changing anything.
            if (dchzslv.Count >= 2 && dchzslv.Keys.Contains("成品油折扣"))
            {
                return false;
            }
            return true;
            #endregion
        }

        /// <summary>
        /// Callers check this after construction before showing the form.
        /// </summary>
        public bool InitSuccess { get { return initSucceeded; } }

        /// <summary>
        /// These helpers return their argument, or the group's key, unchanged.
        /// </summary>
        private static double IdentityAmount(double value)
        {
            return value;
        }

        private static double GetGroupKey(IGrouping<double, double> group)
        {
            return group.Key;
        }

        private static double IdentityValue(double value)
        {
            return value;
        }

        private static double GetBucketKey(IGrouping<double, double> group)
        {
            return group.Key;
        }
    }
}
