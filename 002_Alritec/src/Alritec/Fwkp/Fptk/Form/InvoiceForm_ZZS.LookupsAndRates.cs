/*
 * Extends the general invoice form with VAT-specific behaviour: it keeps the tax-inclusive toggle
 * images in step, fills item, buyer and seller data from public services invoked through
 * ServiceFactory, and guards changes in the tax-rate combo. Both item lookups first derive a rate
 * filter and a default unit from the invoice's special kind, then hand the returned row to
 * ApplyItemRow. Rate changes are checked against the difference-taxation button, red invoices and
 * the SPE and CEMENT kinds. Any rejection rolls the combo back to cachedResult, the last accepted
 * item, which is updated only after the base handler succeeds. Seller and buyer selections share
 * one four-element array shape, whether it comes from a service call or an autocomplete
 * dictionary.
 */
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Print;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.BusinessObject;
using ServiceFactory = Alritec.Framework.Plugin.Core.Service.ServiceFactory;
using System.Data;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Controls;
using System;
using System.Drawing;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Runs the base handler first, then puts the same image on the main toggle button and,
        /// when the list grid exists, on the list panel's check button, so both buttons always
        /// reflect the same hsjbz state.
        /// </summary>
        protected override void _SetHsjxx(CustomStyleDataGrid dataGridView1, bool hsjbz)
        {
            base._SetHsjxx(dataGridView1, hsjbz);
            if (hsjbz)
            {
                _HsjbzButton.Image = (Image)Resources.ImageResource12();
                if (_DataGridView_qd != null)
                {
                    listFillPanel.checkButton.Image = (Image)Resources.ImageResource12();
                }

            }
            else
            {
                _HsjbzButton.Image = (Image)Resources.ImageResource18();
                if (_DataGridView_qd != null)
                {
                    listFillPanel.checkButton.Image = (Image)Resources.ImageResource18();
                }
            }
        }

        // 更新用户名
        protected override void _FormMain_UpdateUserNameEvent(string yhmc)
        {
            this.drawerLabel.Text = yhmc;
            // _fpxx can be null here; the label is updated regardless, and the invoice's Kpr is
            // set only when an invoice exists.
            if (_fpxx != null)
            {
                _fpxx.Kpr = yhmc;
            }
        }

        /// 键盘事件
        protected override void _InvoiceForm_KeyDown(object sender, KeyEventArgs e)
        {
            // The base handler always runs first; only Return gets extra handling here.
            base._InvoiceForm_KeyDown(sender, e);
            switch (e.KeyCode)
            {
                case Keys.Return:
                    // On Return in either buyer combo, the buyer lookup runs only when that
                    // combo's text is empty, passing the empty text with type 1.
                    if (ProductCategoryCombo.Focused || ProductNameCombo.Focused)
                    {
                        if (ProductCategoryCombo.Focused)
                        {
                            if (ProductCategoryCombo.Text == "")
                                _GfxxSelect(ProductCategoryCombo.Text, 1);
                        }
                        else if (ProductNameCombo.Focused)
                        {
                            if (ProductNameCombo.Text == "")
                                _GfxxSelect(ProductNameCombo.Text, 1);
                        }
                    }
                    // The seller lookup on Return also requires invoiceService.IsOnline() to be
                    // true, and likewise runs only when the combo is empty.
                    if (invoiceService.IsOnline() && ProductUnitAltCombo.Focused)
                    {
                        if (ProductUnitAltCombo.Text == "")
                            _XfxxSelect(ProductUnitAltCombo.Text, 1);
                    }
                    break;

            }
        }

        // 商品和服务名称选择框，信息选择后反填明细
        protected override void _SpmcOnSelectValue(CustomStyleDataGrid dataGrid, Dictionary<string, string> value)
        {
            // ApplyItemRow receives both this array and the service result in _SpmcSelect, so
            // these sixteen positions must stay in the order it reads them; a key missing from
            // value throws KeyNotFoundException.
            ApplyItemRow(dataGrid, new object[] { value["SPMC"],
                value["SPBM"],
                value["DJ"],
                value["JE"],
                value["SL"],
                value["SE"],
                value["JLDW"],
                value["GGXH"],
                value["SPSM"],
                value["YHZCMC"],
                value["YHZCBS"],
                value["LSLVBS"],
                value["YHZCSM"],
                value["FPHXZ"],
                value["SPDM"],
                value["QYSPBM"] });
        }
        // 商品和服务名称自动完成
        protected override System.Data.DataTable _SpmcOnAutoCompleteDataSource(CustomStyleDataGrid dataGrid, string str)
        {
            // The rate filter sl is 0.05 for an SPE invoice that already has more than one item or
            // is red; otherwise it is -1 or the invoice's current rate.
            double sl;
            if (_fpxx.ZyfpLx == ZYFP_LX.SPE && (_fpxx.GetSpxxs().Count > 1 || _fpxx.IsRed))
            {
                sl = 0.05;
            }
            else
            {
                // Because && binds tighter than ||, bSLegal is true when there is exactly one item
                // and the SL column has no Tag, or whenever SupportMulti is set. Example: two
                // items with SupportMulti false gives the parsed SLv, and a non-numeric SLv throws
                // FormatException.
                bool bSLegal = _fpxx.GetSpxxs().Count == 1 && dataGrid.Columns["SL"].Tag == null || _fpxx.SupportMulti;
                sl = bSLegal ? -1 : double.Parse(_fpxx.SLv);
            }
            // Default unit for the lookup: clearUnitOnNameChange takes precedence over the invoice
            // kind, and kinds not listed leave dw empty.
            string dw = "";
            if (clearUnitOnNameChange)
            {
                dw = "次";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.SPE)
            {
                dw = "千克";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.CEMENT)
            {
                dw = "吨";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.ELECTRICITY || _fpxx.ZyfpLx == ZYFP_LX.TAP_WATER)
            {
                dw = "立方米";
            }
            // The query asks for at most 20 rows; a null result, an empty array or a table with no
            // rows all give null.
            object[] objs = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4072), new object[] { str, 20, "", sl, dw, ResourceStrings.StringTable.KKhhxK0eFw(3416) });
            if (objs != null && objs.Length > 0)
            {
                DataTable dt = objs[0] as DataTable;
                if (dt.Rows.Count > 0)
                {
                    return dt;
                }
            }
            return null;
        }

        // 在商品和服务名称上按下选择信息
        protected override void _SpmcSelect(CustomStyleDataGrid parent, int type, int showDisableSLv)
        {
            // The Leave handler is detached for the whole lookup and reattached after
            // ApplyItemRow, so _spmcBt_leave is not raised while this call runs.
            _spmcBt.Leave -= new EventHandler(this._spmcBt_leave);

            string code;
            code = _spmcBt.Text;
            // The rate filter and unit are derived exactly as in _SpmcOnAutoCompleteDataSource, so
            // a change to one must be mirrored in the other.
            double sl;
            if (_fpxx.ZyfpLx == ZYFP_LX.SPE && (_fpxx.GetSpxxs().Count > 1 || _fpxx.IsRed))
            {
                sl = 0.05;
            }
            else
            {
                bool bSLegal = _fpxx.GetSpxxs().Count == 1 && parent.Columns["SL"].Tag == null || _fpxx.SupportMulti;
                sl = bSLegal ? -1 : double.Parse(_fpxx.SLv);
            }
            string dw = "";
            if (clearUnitOnNameChange)
            {
                dw = "次";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.SPE)
            {
                dw = "千克";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.CEMENT)
            {
                dw = "吨";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.ELECTRICITY || _fpxx.ZyfpLx == ZYFP_LX.TAP_WATER)
            {
                dw = "立方米";
            }
            object[] result = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4136), new object[] { code, sl, type, showDisableSLv, "", dw });


            // Outside restricted mode, when element 11 of the result is empty, the item is looked
            // up again with elements 1 and 0 and true, and that second result replaces the first.
            if (!IsRestrictedMode())
            {
                if (result != null && result.Length >= 11 && result[11].ToString() == "")
                {
                    result = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4192), new object[] { result[1].ToString(), "", result[0].ToString(), true });
                }
            }
            if (result != null)
            {
                // A second follow-up: when element 16, trimmed, equals a fixed resource string and
                // element 3 is empty, the same service is called again with only element 11
                // filled, and that result replaces the first.
                if (result[16].ToString().Trim() == ResourceStrings.StringTable.KKhhxK0eFw(4248) && result[3].ToString() == "")
                {
                    result = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4192), new object[] { "", "", "", "", result[11].ToString() });
                }
            }
            // ApplyItemRow is reached whether or not the lookup returned a result.
            ApplyItemRow(parent, result);
            _spmcBt.Leave += new EventHandler(this._spmcBt_leave);
        }

        // 销方信息选择。
        protected override void _XfxxSelect(string value, int type)
        {
            object[] objs = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4262), new object[] { value, type, ResourceStrings.StringTable.KKhhxK0eFw(4322) });
            // A null service result leaves the seller fields untouched.
            if (objs != null)
                FillSellerInfo(objs);
        }
        // 销方信息显示
        private void FillSellerInfo(object[] khxx)
        {
            // TextChanged subscriptions are removed while the fields are written and restored
            // afterwards, including when fewer than three elements arrive and nothing is written.
            UnsubscribeTextChanged();
            if (khxx != null && khxx.Length > 2)
            {
                // Element 0 goes to Dk_qymc and element 1 to Dk_qysh; element 2, with its line
                // breaks removed, goes to the address combo.
                string qymc = khxx[0].ToString();
                string qysh = khxx[1].ToString();
                string dzdh = RemoveLineBreaks(khxx[2].ToString());

                ProductUnitAltCombo.Text = dzdh;
                this.remarkTextBox.Text = MergeInvoiceNotes(qymc, qysh);
                // Xfdzdh is read back from the combo rather than taken from dzdh, so it stores
                // whatever text the combo holds after the assignment; Bz likewise copies the
                // remark box after it is set.
                _fpxx.Xfdzdh = ProductUnitAltCombo.Text;
                _fpxx.Dk_qymc = qymc;
                _fpxx.Dk_qysh = qysh;
                _fpxx.Bz = this.remarkTextBox.Text;
            }
            SubscribeTextChanged();
        }
        // 销方信息自动完成。
        protected override System.Data.DataTable _XfxxOnAutoCompleteDataSource(string str)
        {
            object[] objs = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4356), new object[] { str, 20, ResourceStrings.StringTable.KKhhxK0eFw(4322) });
            if (objs != null && objs.Length > 0)
            {
                DataTable dt = objs[0] as DataTable;
                // Unlike the item lookup, an empty table is returned as it is rather than as null.
                return dt;
            }
            return null;
        }
        // 销方选中信息设置。
        protected override void _XfxxSetValue(Dictionary<string, string> khxx)
        {
            // The elements are BMB_BBH, MC, DZDH and BZ, so FillSellerInfo stores BMB_BBH as
            // Dk_qymc and MC as Dk_qysh; a missing key throws KeyNotFoundException.
            object[] result = new object[] { khxx["BMB_BBH"], khxx["MC"], khxx["DZDH"], khxx["BZ"] };
            FillSellerInfo(result);
        }
        // 购方信息选择
        protected override void _GfxxSelect(string value, int type)
        {
            // Follows the same pattern as the seller lookup, but a non-null result goes to
            // LoadGoodsOptions.
            object[] objs = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4424), new object[] { value, type, ResourceStrings.StringTable.KKhhxK0eFw(4322) });
            if (objs != null)
                LoadGoodsOptions(objs);
        }
        // 购方信息自动完成
        protected override System.Data.DataTable _GfxxOnAutoCompleteDataSource(string str)
        {
            object[] objs = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4480), new object[] { str, 20, ResourceStrings.StringTable.KKhhxK0eFw(4322) });
            if (objs != null && objs.Length > 0)
            {
                DataTable dt = objs[0] as DataTable;
                return dt;
            }
            return null;
        }
        // 购方选中信息设置
        protected override void _GfxxSetValue(Dictionary<string, string> khxx)
        {
            // Uses the same four keys in the same order as _XfxxSetValue.
            object[] result = new object[] { khxx["BMB_BBH"], khxx["MC"], khxx["DZDH"], khxx["BZ"] };
            LoadGoodsOptions(result);
        }

        // 选择折扣方式
        protected override void _comboBox_SLV_SelectedIndexChanged(object sender, EventArgs e)
        {
            SLV zkfs = comboBox_SLV.SelectedItem as SLV;
            // A selection that is not an SLV is logged and ignored, with no rollback.
            if (zkfs == null)
            {
                logger.Error("税率折扣方式为空。");
                return;
            }
            if (_ChaeButton.Checked)
            {
                // When no rate has been accepted yet, cachedResult defaults to the second combo
                // item.
                if (cachedResult == null)
                {
                    cachedResult = comboBox_SLV.Items[1] as SLV;
                }
                string temp = cachedResult.ToString();
                // With the difference-taxation button checked, a selection whose text is 差额征税,
                // 差额免税 or empty is refused and the combo is restored.
                if (zkfs.ToString() == "差额征税" || zkfs.ToString() == "差额免税" || zkfs.ToString() == "")
                {
                    MessageManager.ShowMsgBox("INP-231005", new string[] { "差额发票目前只支持差额征税!" });
                    RestoreSlvSelection();
                    return;
                }
                // Switching to a rate other than the cached one is also refused once the invoice
                // has more than one item.
                if (zkfs.ToString() != temp.ToString() && _fpxx.GetSpxxs().Count > 1)
                {
                    MessageManager.ShowMsgBox("INP-231005", new string[] { "差额发票不能使用折扣行!" });
                    RestoreSlvSelection();
                    return;
                }
            }
            // Because && binds tighter than ||, both clauses require clearUnitOnNameChange.
            if (clearUnitOnNameChange && zkfs.ToString() == "差额征税" || clearUnitOnNameChange && zkfs.ToString() == "差额免税")
            {
                MessageManager.ShowMsgBox("INP-231005", new string[] { "农产品目前只支持普通税率!" });
                RestoreSlvSelection();
                return;

            }
            // For a red special invoice with a non-blank lastAmount, the SPE kind is locked.
            // Example: a cached kind of SPE and a new kind of NORMAL give bSPE true with zkfs not
            // SPE, so the change is rolled back.
            if (_fpxx.IsRed && _fpxx.Fplx == InvoiceType2.ZYFP && lastAmount.Trim() != "")
            {
                bool bSPE = false;
                if (cachedResult != null && ((SLV)cachedResult).Zyfplx == ZYFP_LX.SPE)
                {
                    bSPE = true;
                }
                if (bSPE && zkfs.Zyfplx != ZYFP_LX.SPE ||
                    !bSPE && zkfs.Zyfplx == ZYFP_LX.SPE)
                {
                    MessageManager.ShowMsgBox("FPQD-000156");
                    RestoreSlvSelection();
                    return;
                }
            }
            // The same lock applies to CEMENT on any red invoice, not only on special ones.
            if (_fpxx.IsRed && lastAmount.Trim() != "")
            {
                bool bCement = false;
                if (cachedResult != null && ((SLV)cachedResult).Zyfplx == ZYFP_LX.CEMENT)
                {
                    bCement = true;
                }
                if (bCement && zkfs.Zyfplx != ZYFP_LX.CEMENT ||
                    !bCement && zkfs.Zyfplx == ZYFP_LX.CEMENT)
                {
                    MessageManager.ShowMsgBox("INP-231005", new string[] { ResourceStrings.StringTable.KKhhxK0eFw(4728) });
                    RestoreSlvSelection();
                    return;
                }
            }
            // Entering SPE, or leaving SPE for the plain ZYFP, changes the invoice kind. With exactly
            // one item, the kind is first reset to ZYFP; a false return from SetZyfpLx shows the
            // invoice's code and params and rolls the combo back.
            if ((zkfs.Fplx == InvoiceType2.ZYFP && zkfs.Zyfplx == ZYFP_LX.SPE) || (_fpxx.ZyfpLx == ZYFP_LX.SPE && zkfs.Zyfplx == ZYFP_LX.ZYFP))
            {
                if (_fpxx.GetSpxxs().Count == 1)
                {
                    _fpxx.SetZyfpLx(ZYFP_LX.ZYFP);
                }
                bool bResult = _fpxx.SetZyfpLx(zkfs.Zyfplx);
                if (!bResult)
                {

                    MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                    RestoreSlvSelection();
                    return;
                }
            }
            // The same reset-then-set sequence runs when either the new rate or the invoice is
            // CEMENT.
            if (zkfs.Zyfplx == ZYFP_LX.CEMENT || _fpxx.ZyfpLx == ZYFP_LX.CEMENT)
            {
                if (_fpxx.GetSpxxs().Count == 1)
                {
                    _fpxx.SetZyfpLx(ZYFP_LX.ZYFP);
                }
                bool bResult = _fpxx.SetZyfpLx(zkfs.Zyfplx);
                if (!bResult)
                {
                    MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                    RestoreSlvSelection();
                    return;
                }
            }
            // The base handler runs only after every check has passed; a code other than "0000"
            // afterwards means it failed, and the combo rolls back without updating cachedResult.
            base._comboBox_SLV_SelectedIndexChanged(sender, e);
            if (_fpxx.GetCode() != "0000")
            {
                RestoreSlvSelection();
                return;

            }
            // The combo's parent is cast directly, so the combo must be hosted inside a
            // CustomStyleDataGrid.
            CustomStyleDataGrid fatherGd = (CustomStyleDataGrid)(((AlritecCMB)sender).Parent);
            // Headers switch to the SPE layout only for a special invoice whose new rate is a
            // special SPE item; any other accepted rate restores the normal headers.
            if (_fpxx.Fplx == InvoiceType2.ZYFP && zkfs != null && zkfs.Fplx == InvoiceType2.ZYFP && zkfs.Zyfplx == ZYFP_LX.SPE)
            {
                UpdateGridHeaders(fatherGd, true);
            }
            else
            {
                UpdateGridHeaders(fatherGd, false);
            }
            if (_fpxx.IsRed)
            {
                // Red invoices have their read-only columns applied again after the header change.
                _SetDataGridReadOnlyColumns(_DataGridView);
            }
            // Only an accepted change updates cachedResult, which every rollback returns to.
            cachedResult = comboBox_SLV.SelectedItem;
        }

        // 重新载入折扣选项
        void RestoreSlvSelection()
        {
            // When no rate has been accepted yet, nothing is restored. The handler is detached
            // while the index is set, so the rollback does not run the validation again.
            if (cachedResult != null)
            {
                this.comboBox_SLV.SelectedIndexChanged -= _comboBox_SLV_SelectedIndexChanged;
                if (cachedResult.ToString() == "差额免税")
                {
                    // A cached 差额免税 is restored by position, as the last combo item, rather than
                    // by object reference.
                    comboBox_SLV.SelectedIndex = comboBox_SLV.Items.Count - 1;
                }
                else
                {
                    this.comboBox_SLV.SelectedItem = cachedResult;
                }
                this.comboBox_SLV.SelectedIndexChanged += _comboBox_SLV_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// For a red invoice whose last accepted rate is SPE, the default item rate is that rate's
        /// DataValue; otherwise the base default applies.
        /// </summary>
        protected override string _SetDefaultSpsLv()
        {
            if (_fpxx.IsRed && cachedResult != null && ((SLV)cachedResult).Zyfplx == ZYFP_LX.SPE)
            {
                return ((SLV)cachedResult).DataValue;
            }
            else
            {
                return base._SetDefaultSpsLv();
            }
        }

        /// <summary>
        /// After the base removal logic runs, restores the normal headers once both the grid and
        /// the invoice's detail list are empty. The exception is a red special invoice with a
        /// non-blank lastAmount whose accepted rate is SPE, where the SPE headers are kept.
        /// </summary>
        protected override void _dataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            CustomStyleDataGrid fatherGd = sender as CustomStyleDataGrid;
            base._dataGridView_RowsRemoved(sender, e);
            bool bSPE = false;
            if (_fpxx.IsRed && _fpxx.Fplx == InvoiceType2.ZYFP && lastAmount.Trim() != "")
            {
                if (cachedResult != null && ((SLV)cachedResult).Zyfplx == ZYFP_LX.SPE)
                {
                    bSPE = true;
                }
            }
            if (!bSPE && fatherGd != null && fatherGd.Rows.Count == 0 && _fpxx.GetMxxxs().Count == 0)
            {
                UpdateGridHeaders(fatherGd, false);
            }
        }
    }
}
