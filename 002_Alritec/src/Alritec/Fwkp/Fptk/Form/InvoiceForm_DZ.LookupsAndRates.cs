/*
 * Lets a user fill in an electronic VAT invoice: it finds goods and parties through the common
 * library service and checks every tax-rate change against the invoice model `_fpxx`. The goods
 * lookups send the service a rate filter and a mode string, both worked out from the invoice's
 * mixed-rate state, red flag and row count. The seller lookups fill the address and note text
 * boxes, and the buyer lookups fill the combo boxes. `currentSlv` holds the last accepted rate
 * item. It is written only at the end of a change that passes every check, and `RestoreLastSlv`,
 * the red-invoice default rate and the row-removal handler all read it back. Row deletion and
 * current-cell moves also keep the rate combo box and the tax-inclusive display in step with the
 * grid.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using Alritec.Framework.Plugin.Core.Controls;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Util;
using BusinessObject = Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : Alritec.Fwkp.Fptk.Common.Forms.InvoiceForm
    {
        /// <summary>
        /// Builds the goods-name autocomplete list. The service gets the typed text together with a
        /// rate filter and a mode string, and only the first returned element is used, as a
        /// `DataTable`.
        /// </summary>
        protected override DataTable _SpmcOnAutoCompleteDataSource(CustomStyleDataGrid dataGrid, string str)
        {
            double spsl;
            // `&&` binds tighter than `||`, so the middle branch reads (one goods row and untagged
            // `Spslv` column) or `SupportMulti`. For example, a mixed-rate invoice with 2 rows
            // takes the first branch and filters by `SLv`. A normal invoice with 1 row and a null
            // column tag gets -1. `double.Parse` throws a `FormatException` when `SLv` is not
            // numeric text.
            if (_fpxx.ZyfpLx == ZYFP_LX.HH && (_fpxx.GetSpxxs().Count > 1 || _fpxx.IsRed))
            {
                spsl = double.Parse(_fpxx.SLv);
            }
            else if (_fpxx.GetSpxxs().Count == 1 && dataGrid.Columns["Spslv"].Tag == null || _fpxx.SupportMulti)
            {
                spsl = -1;
            }
            else
            {
                spsl = double.Parse(_fpxx.SLv);
            }
            // Detail mode wins over the mixed-rate check, so a mixed-rate invoice in detail mode
            // still sends "WM". Every other case sends an empty string.
            string type = "";
            if (isDetailMode)
            {
                type = "WM";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.HH)
            {
                type = "HH";
            }
            // `as` yields null when the first element is not a `DataTable`, so callers must handle
            // null both here and for an empty result.
            object[] retValue = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(CommonLibrary.CommonLibraryModuleName.DATA_AUTOACCESS, new object[] { str, 20, "", spsl, type, "" });
            if (retValue != null && retValue.Length > 0)
            {
                DataTable datatable = retValue[0] as DataTable;
                return datatable;
            }
            return null;
        }

        /// <summary>
        /// Opens the goods selection form, then may re-resolve the chosen item through
        /// `AUTO_MATCH_CODES` before handing the final array, which may be null, to
        /// `ApplyGoodsRow`.
        /// </summary>
        protected override void _SpmcSelect(CustomStyleDataGrid parent, int type, int showDisableSLv)
        {
            // The Leave handler stays detached while the selection form and the matching calls
            // run, and it is attached again only after the row is applied.
            _spmcBt.Leave -= _spmcBt_leave;
            string value = this._spmcBt.Text;
            double spsl;
            // Uses the same rate-filter rule as the autocomplete source, including the operator
            // precedence of the middle branch.
            if (_fpxx.ZyfpLx == ZYFP_LX.HH && (_fpxx.GetSpxxs().Count > 1 || _fpxx.IsRed))
            {
                spsl = double.Parse(_fpxx.SLv);
            }
            else if (_fpxx.GetSpxxs().Count == 1 && parent.Columns["Spslv"].Tag == null || _fpxx.SupportMulti)
            {
                spsl = -1;
            }
            else
            {
                spsl = double.Parse(_fpxx.SLv);
            }
            string type1 = "";
            if (isWM())
            {
                type1 = "WM";
            }
            else if (_fpxx.ZyfpLx == ZYFP_LX.HH)
            {
                type1 = "HH";
            }
            // The third slot is this method's `type` parameter, and the mode string `type1` goes
            // last.
            object[] param1 = new object[] { value, spsl, type, showDisableSLv, "", type1 };
            object[] ret = ServiceFactory.InvokePubService(CommonLibrary.CommonLibraryModuleName.OPEN_SELECT_FORM, param1);
            // Outside WM mode, an empty element 11 means the selection is matched again using
            // elements 1 and 0. The result of that call replaces `ret` completely.
            if (!isWM() && ret != null && ret.Length > 11 && ret[11].ToString() == "")
            {
                param1 = new object[] { ret[1].ToString(), "", ret[0].ToString(), true };
                ret = ServiceFactory.InvokePubService(CommonLibrary.CommonLibraryModuleName.AUTO_MATCH_CODES, param1);
            }

            if (ret != null)
            {
                // A second re-match runs when element 16 trims to "N" and element 3 is empty. It
                // is keyed only by element 11, and its result replaces `ret` once more.
                if (ret[16].ToString().Trim() == "N" && ret[3].ToString() == "")
                {
                    param1 = new object[] { "", "", "", "", ret[11].ToString() };
                    ret = ServiceFactory.InvokePubService(CommonLibrary.CommonLibraryModuleName.AUTO_MATCH_CODES, param1);
                }
            }

            this.ApplyGoodsRow(parent, ret);
            _spmcBt.Leave += _spmcBt_leave;
        }

        /// <summary>
        /// Seller lookup by value and type. The result is loaded only when the service returns
        /// something.
        /// </summary>
        protected override void _XfxxSelect(string value, int type)
        {
            string dispatchName = CommonLibrary.CommonLibraryModuleName.GFXX_ZZS_STATIC;
            object[] param = new object[] { value, type, "CommonLibrary" };
            object[] retValue = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(dispatchName, param);
            if (retValue != null)
                LoadAgencyInfo(retValue);
        }

        /// <summary>
        /// Copies a party result array into the address box, the note box and the invoice model.
        /// </summary>
        private void LoadAgencyInfo(object[] ret)
        {
            // The change handlers are detached so that these programmatic text writes do not start
            // the user-edit logic. They are bound again on every path, even when `ret` is too
            // short.
            UnbindChangeHandlers();

            // At least three elements are needed. Element 3, if present, is ignored here.
            if (ret != null && ret.Length > 2)
            {
                string qymc = ret[0].ToString();
                string qysh = ret[1].ToString();
                string dzdh = RemoveEmptyLines(ret[2].ToString());
                cmbGFYHZH.Text = dzdh;
                buyerTextBox.Text = MergeDkNotes(qymc, qysh);
                // Read back from the text box right after it is set, so the model field matches
                // the displayed value.
                _fpxx.Xfdzdh = cmbGFYHZH.Text;
                _fpxx.Dk_qymc = qymc;
                _fpxx.Dk_qysh = qysh;
                // The note field takes the merged name and tax-number text that was just put into
                // `buyerTextBox`.
                _fpxx.Bz = buyerTextBox.Text;
            }

            BindChangeHandlers();
        }

        /// <summary>
        /// Seller-name autocomplete. The dispatch and the return handling are the same as in the
        /// buyer version below.
        /// </summary>
        protected override DataTable _XfxxOnAutoCompleteDataSource(string str)
        {
            string dispatchName = CommonLibrary.CommonLibraryModuleName.GFMC_AUTO_COMPLETE;
            object[] param = new object[] { str, 20, "CommonLibrary" };
            object[] retValue = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(dispatchName, param);
            if (retValue != null && retValue.Length > 0)
            {
                DataTable datatable = retValue[0] as DataTable;
                return datatable;
            }
            return null;
        }

        /// <summary>
        /// Turns a stored customer record into the four-element array shape the service returns,
        /// then loads it like a looked-up seller. The dictionary indexer throws
        /// `KeyNotFoundException` if any of the four keys is missing.
        /// </summary>
        protected override void _XfxxSetValue(Dictionary<string, string> khxx)
        {
            object[] ret = new object[4];
            ret[0] = khxx[BusinessObject.KHXX.KHMC];
            ret[1] = khxx[BusinessObject.KHXX.KHSH];
            ret[2] = khxx[BusinessObject.KHXX.DZDH];
            ret[3] = khxx[BusinessObject.KHXX.YHZH];
            LoadAgencyInfo(ret);
        }

        /// <summary>
        /// Buyer lookup. Unlike the seller path, the result goes to `FillComboBoxes`.
        /// </summary>
        protected override void _GfxxSelect(string value, int type)
        {
            string dispatchName = CommonLibrary.CommonLibraryModuleName.GFXX_BZ_STATIC;
            object[] param = new object[] { value, type, "CommonLibrary" };
            object[] retValue = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(dispatchName, param);
            if (retValue != null)
                FillComboBoxes(retValue);
        }

        protected override DataTable _GfxxOnAutoCompleteDataSource(string str)
        {
            string dispatchName = CommonLibrary.CommonLibraryModuleName.GFMC_AUTO_COMPLETE;
            object[] param = new object[] { str, 20, "CommonLibrary" };
            object[] retValue = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(dispatchName, param);
            if (retValue != null && retValue.Length > 0)
            {
                DataTable datatable = retValue[0] as DataTable;
                return datatable;
            }
            return null;
        }

        /// <summary>
        /// Builds the same four-element name, tax number, address/phone and bank account array as
        /// the seller version, but for the buyer combo boxes.
        /// </summary>
        protected override void _GfxxSetValue(Dictionary<string, string> khxx)
        {
            object[] ret = new object[4];
            ret[0] = khxx[BusinessObject.KHXX.KHMC];
            ret[1] = khxx[BusinessObject.KHXX.KHSH];
            ret[2] = khxx[BusinessObject.KHXX.DZDH];
            ret[3] = khxx[BusinessObject.KHXX.YHZH];
            FillComboBoxes(ret);
        }

        /// <summary>
        /// Validates a rate selection in stages. Any rejection puts the combo back to `currentSlv`
        /// and returns early, so `currentSlv` changes only when every check passes.
        /// </summary>
        protected override void _comboBox_SLV_SelectedIndexChanged(object sender, EventArgs e)
        {
            Alritec.Fwkp.Fptk.Common.Forms.SLV slv = comboBox_SLV.SelectedItem as Alritec.Fwkp.Fptk.Common.Forms.SLV;

            if (slv == null)
            {
                logger.Error("SLV为空");
                return;
            }

            // A red special invoice that has a red invoice code may not switch between mixed-rate
            // and non-mixed-rate items. The comparison is always against the last accepted item,
            // not the model.
            if (_fpxx.IsRed && this._fpxx.Fplx == InvoiceType2.ZYFP && RedInvoiceCode.Trim() != "")
            {
                bool bIsOldHhfp = false;
                if (currentSlv != null && ((Common.Forms.SLV)currentSlv).Zyfplx == ZYFP_LX.HH)
                {
                    bIsOldHhfp = true;
                }

                if ((bIsOldHhfp && slv.Zyfplx != ZYFP_LX.HH) || (!bIsOldHhfp && slv.Zyfplx == ZYFP_LX.HH))
                {
                    MessageManager.ShowMsgBox("INP-242308");
                    RestoreLastSlv();
                    return;
                }
            }


            // Switching to mixed-rate on a special invoice, or from a mixed-rate invoice back to
            // normal, has to be accepted by the model. On refusal, the model's own code and
            // parameters are shown.
            if ((slv.Fplx == InvoiceType2.ZYFP && slv.Zyfplx == ZYFP_LX.HH)
                || (_fpxx.ZyfpLx == ZYFP_LX.HH && slv.Zyfplx == ZYFP_LX.PT)
                )
            {
                if (false == _fpxx.SetZyfpLx(slv.Zyfplx))
                {
                    MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                    RestoreLastSlv();
                    return;
                }

            }

            // The base handler reports its result through the model's code. Any value other than
            // `VALIDATE_SUCCESS` undoes the selection.
            base._comboBox_SLV_SelectedIndexChanged(sender, e);
            if (_fpxx.GetCode() != InvoiceForm.VALIDATE_SUCCESS)
            {
                RestoreLastSlv();
                return;
            }

            if (_fpxx.Fplx == InvoiceType2.ZYFP)
            {
                // The combo box is expected to be hosted inside the grid, so its parent is cast
                // straight to the grid type.
                CustomStyleDataGrid dgv = (CustomStyleDataGrid)((AlritecCMB)sender).Parent;

                // Tax-inclusive mode is switched on only for a special invoice with a mixed-rate
                // item, and off for every other item.
                if (slv != null && slv.Fplx == InvoiceType2.ZYFP && slv.Zyfplx == ZYFP_LX.HH)
                {
                    ApplyTaxInclusiveMode(dgv, true);
                }
                else
                {
                    ApplyTaxInclusiveMode(dgv, false);
                }
            }

            // The base handler may have reset the column states, so the read-only columns of a red
            // invoice are applied again.
            if (_fpxx.IsRed)
            {
                _SetDataGridReadOnlyColumns(_DataGridView);
            }

            if (_ChaeButton.Checked)
            {
                // When no rate has been accepted yet, the fallback is item 1 if the combo has more
                // than one item, otherwise item 0. If the list is empty, `currentSlv` stays null
                // and the cast below fails.
                if (currentSlv == null && this.comboBox_SLV.Items.Count > 1)
                {
                    currentSlv = (SLV)this.comboBox_SLV.Items[1];
                }
                else if (currentSlv == null && this.comboBox_SLV.Items.Count == 1)
                {
                    currentSlv = (SLV)this.comboBox_SLV.Items[0];
                }
                string old_slv_str = ((SLV)currentSlv).ToString();
                if (slv.ToString() == ""
                    || slv.ToString() == "2"
                    || slv.ToString() == "")
                {
                    MessageManager.ShowMsgBox("INP-242187", new string[] { "货物名称或税率" });
                    RestoreLastSlv();
                    return;
                }
                // Once more than one goods row exists, any rate different from the last accepted
                // one is refused.
                if (slv.ToString() != old_slv_str && _fpxx.GetSpxxs().Count > 1)
                {
                    MessageManager.ShowMsgBox("INP-242187", new string[] { ",且有操作过明细" });
                    RestoreLastSlv();
                    return;
                }
            }

            // Reached only after all checks pass, and this is the one place a user's selection
            // becomes the restore point.
            currentSlv = this.comboBox_SLV.SelectedItem;
        }

        /// <summary>
        /// Puts the combo back to the last accepted item with the handler detached, so the revert
        /// does not run validation again. When `currentSlv` is null, the rejected item stays
        /// selected.
        /// </summary>
        private void RestoreLastSlv()
        {
            if (currentSlv != null)
            {
                comboBox_SLV.SelectedIndexChanged -= new EventHandler(_comboBox_SLV_SelectedIndexChanged);
                comboBox_SLV.SelectedItem = currentSlv;
                comboBox_SLV.SelectedIndexChanged += new EventHandler(_comboBox_SLV_SelectedIndexChanged);
            }
        }

        protected override string _SetDefaultSpsLv()
        {
            // A red invoice whose last accepted rate is mixed-rate defaults new rows to that
            // item's value instead of the base default.
            if (_fpxx.IsRed && currentSlv != null && ((Common.Forms.SLV)currentSlv).Zyfplx == ZYFP_LX.HH)
            {
                return ((Common.Forms.SLV)currentSlv).DataValue;
            }
            else
            {
                return base._SetDefaultSpsLv();
            }
        }

        protected override void _dataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            CustomStyleDataGrid dgv = sender as CustomStyleDataGrid;
            // The base removal logic runs first, so the row and model counts checked below are
            // already up to date.
            base._dataGridView_RowsRemoved(sender, e);
            bool bIsHit = false;
            if (this._fpxx.IsRed && this._fpxx.Fplx == InvoiceType2.ZYFP && RedInvoiceCode.Trim() != "")
            {
                if (currentSlv != null && ((Common.Forms.SLV)currentSlv).Zyfplx == ZYFP_LX.HH)
                {
                    bIsHit = true;
                }
            }
            // Tax-inclusive mode is switched off only when the grid and the detail list are both
            // empty. A red special invoice with a code under a mixed-rate item keeps its mode.
            if (!bIsHit && 
                dgv != null && 
                dgv.Rows.Count == 0 && 
                this._fpxx.GetMxxxs().Count == 0)
            {
                ApplyTaxInclusiveMode(dgv, false);
            }
        }

        /// <summary>
        /// Returns true when the current row may be deleted. Rows of certain line natures need a
        /// Yes in a confirmation, and one nature can never be deleted.
        /// </summary>
        protected override bool _CheckDelSPRow(CustomStyleDataGrid dataGrid)
        {
            if (dataGrid != null && dataGrid.CurrentRow != null && dataGrid.CurrentRow.Index > -1)
            {
                List<Dictionary<InvoiceItemField, string>> spxxList = null;
                // This reduces to: use the goods list unless there is no list grid and `Qdbz` is
                // set. For example, with `_DataGridView_qd` null and `Qdbz` true, the detail list
                // is used.
                if ((this._DataGridView_qd == null
                    && (!this._fpxx.Qdbz))
                    || this._DataGridView_qd != null)
                {
                    spxxList = _fpxx.GetSpxxs();
                }
                else
                {
                    spxxList = _fpxx.GetMxxxs();
                }

                // With no items in the list, deletion is allowed without asking the base check.
                if (spxxList == null || spxxList.Count == 0) return true;

                // The grid row index is used directly as the list position, so the grid and the
                // list must be in the same order.
                Dictionary<InvoiceItemField, string> spxx = spxxList[dataGrid.CurrentRow.Index];
                if (spxx != null)
                {
                    string xx = spxx[InvoiceItemField.FPHXZ];
                    // `ToString("d")` gives the enum's underlying integer as text, which matches
                    // how the line nature is stored in the item.
                    if (xx == FPHXZ.SXED.ToString("d"))
                    {
                        if (MessageManager.ShowMsgBox("INP-242033") == System.Windows.Forms.DialogResult.Yes)
                        {
                            //要删除
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (xx == FPHXZ.ZKXED.ToString("d"))
                    {
                        if (MessageManager.ShowMsgBox("INP-242034") == System.Windows.Forms.DialogResult.Yes)
                        {
                            //要删除
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (xx == FPHXZ.DZFYXSE.ToString("d"))
                    {
                        if (MessageManager.ShowMsgBox("INP-242035") == System.Windows.Forms.DialogResult.Yes)
                        {
                            //要删除
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (xx == FPHXZ.DLZZSXSE.ToString("d"))
                    {
                        // This line nature can never be deleted from here. The message is shown
                        // and false is returned whatever the user does.
                        MessageManager.ShowMsgBox("INP-242036");
                        return false;
                    }
                }
            }
            // Line natures not handled above, and grids with no valid current row, fall through to
            // the base rule.
            return base._CheckDelSPRow(dataGrid);
        }

        protected override void _dataGridView_CurrentCellChanged(object sender, EventArgs e)
        {
            CustomStyleDataGrid dataGridView1 = (CustomStyleDataGrid)sender;
            if (dataGridView1.CurrentCell != null)
            {
                int RowIndex = dataGridView1.CurrentCell.RowIndex;//行索引
                DataGridViewColumn Column = dataGridView1.CurrentCell.OwningColumn;
                // May return null for a row that has no goods data yet. Null blocks only the
                // rate-list fill further down.
                Dictionary<InvoiceItemField, string> spxx = _fpxx.GetSpxx(RowIndex);

                // The rate items are rebuilt on every cell move, so the list always matches the
                // invoice's current type.
                comboBox_SLV.Items.Clear();
                comboBox_SLV.Items.AddRange(base.GetSlvList(this._fpxx.Fplx));

                if (RowIndex >= 0 && dataGridView1.Rows[RowIndex].Cells["Spslv"].Value != null)
                {
                    // The handler is detached while the rate text is set, so moving between rows
                    // does not run the rate-change validation or overwrite `currentSlv`.
                    comboBox_SLV.SelectedIndexChanged -= new EventHandler(this._comboBox_SLV_SelectedIndexChanged);
                    comboBox_SLV.Text = dataGridView1.Rows[RowIndex].Cells["Spslv"].Value.ToString();
                    comboBox_SLV.SelectedIndexChanged += new EventHandler(this._comboBox_SLV_SelectedIndexChanged);
                }

                // The per-row rate list is filled only when the rate column itself is entered on a
                // row that has goods data.
                if (Column.Name.Equals("Spslv") && RowIndex > -1 && spxx != null)
                {
                    FillSlvComboBox(RowIndex);
                }
            }
            // The base handler runs last, even when there is no current cell.
            base._dataGridView_CurrentCellChanged(sender, e);
        }

    }
}
