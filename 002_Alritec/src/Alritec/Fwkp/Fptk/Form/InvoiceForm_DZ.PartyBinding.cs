/*
 * Keeps the form's party, payee, reviewer and remark controls in step with the invoice object
 * _fpxx, in both directions. When the user types, a change handler trims the text into the
 * matching _fpxx property and writes back any value the setter altered. When the controls are
 * filled from _fpxx, ShowPartyInfo and LoadAllControls detach those handlers first, so the bulk
 * writes do not flow back into _fpxx. OnInvoiceLoaded runs after an invoice arrives: it checks the
 * code from _fpxx, fills party data from invoiceService, adjusts the special type, shows the
 * fields and rebuilds the item grid. The Load...Options methods turn newline-separated text into
 * drop-down sources, and the Save... handlers store choices through PropertyUtil so later loads
 * can preselect them.
 */
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using System;
using System.Data;
using System.Runtime.CompilerServices;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : InvoiceForm
    {
		/// <summary>
		/// Stores the seller bank text under the PropertyUtil key that LoadSellerBankOptions reads
		/// back to pick its default entry. It is skipped when checkBuyerTaxId is set, because in
		/// that mode LoadSellerBankOptions fills buyerBankCombo and sellerBankCombo is not the list
		/// being chosen from.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveSellerBank(object sender, EventArgs e)
        {
            if (!this.checkBuyerTaxId)
            {
                PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(10496), sellerBankCombo.Text);
            }
        }

		/// <summary>
		/// Stores the reviewer text under its own PropertyUtil key, whatever the value of
		/// checkBuyerTaxId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveReviewer(object sender, EventArgs e)
        {
            PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(9604), reviewerCombo.Text);
        }

		/// <summary>
		/// Stores the payee text under its own PropertyUtil key, whatever the value of
		/// checkBuyerTaxId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void SavePayee(object sender, EventArgs e)
        {
            PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(9630), payeeCombo.Text);
        }

		/// <summary>
		/// Stores the menuItemExport state as one of two fixed strings rather than a boolean, so
		/// readers of this key must compare against those same strings.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveDetailOption(object sender, EventArgs e)
        {
            PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(2688), menuItemExport.Checked ? ResourceStrings.StringTable.GetString(3416) : ResourceStrings.StringTable.GetString(2720));
        }
		/// <summary>
		/// Attaches one sync handler per field. Each call must be paired with UnbindChangeHandlers:
		/// binding twice in a row would attach every handler twice and run each sync twice per
		/// edit.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void BindChangeHandlers()
        {
            buyerNameCombo.OnTextChanged += OnBuyerNameChanged;
            buyerTaxIdCombo.OnTextChanged += OnBuyerTaxIdChanged;
            buyerAddressCombo.OnTextChanged += OnBuyerAddressChanged;
            buyerBankCombo.OnTextChanged += OnBuyerBankChanged;
            sellerNameCombo.OnTextChanged += OnSellerNameChanged;
            sellerTaxIdCombo.OnTextChanged += OnSellerTaxIdChanged;
            // cmbGFYHZH is the control whose text is kept in step with _fpxx.Xfdzdh.
            cmbGFYHZH.OnTextChanged += OnSellerAddressChanged;
            sellerBankCombo.OnTextChanged += OnSellerBankChanged;
            payeeCombo.OnTextChanged += OnPayeeChanged;
            reviewerCombo.OnTextChanged += OnReviewerChanged;
            buyerTextBox.TextChanged += OnRemarkChanged;
        }

		/// <summary>
		/// Detaches exactly the handlers that BindChangeHandlers attaches. It is called before bulk
		/// writes to the controls, so that setting Text does not push half-filled or trimmed values
		/// back into _fpxx.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void UnbindChangeHandlers()
        {
            buyerNameCombo.OnTextChanged -= OnBuyerNameChanged;
            buyerTaxIdCombo.OnTextChanged -= OnBuyerTaxIdChanged;
            buyerAddressCombo.OnTextChanged -= OnBuyerAddressChanged;
            buyerBankCombo.OnTextChanged -= OnBuyerBankChanged;
            sellerNameCombo.OnTextChanged -= OnSellerNameChanged;
            sellerTaxIdCombo.OnTextChanged -= OnSellerTaxIdChanged;
            cmbGFYHZH.OnTextChanged -= OnSellerAddressChanged;
            sellerBankCombo.OnTextChanged -= OnSellerBankChanged;
            payeeCombo.OnTextChanged -= OnPayeeChanged;
            reviewerCombo.OnTextChanged -= OnReviewerChanged;
            buyerTextBox.TextChanged -= OnRemarkChanged;
        }

		/// <summary>
		/// Trims the text, stores it in _fpxx.Gfmc, then reads the property back. Only if the
		/// stored value differs from what was assigned is the control overwritten and the caret
		/// moved to the end. Example: typing "abc " stores "abc", the read-back equals "abc", and
		/// the box keeps showing the trailing space. Writing Text here raises OnTextChanged again;
		/// the re-entered call stores the same value, so it stops once the setter returns its input
		/// unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerNameChanged(object sender, EventArgs e)
        {
            string text = buyerNameCombo.Text.Trim();
            _fpxx.Gfmc = text;
            if (_fpxx.Gfmc != text)
            {
                buyerNameCombo.Text = _fpxx.Gfmc;
                buyerNameCombo.SelectionStart = buyerNameCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same trim, store and read-back cycle as OnBuyerNameChanged, bound to Gfsh.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerTaxIdChanged(object sender, EventArgs e)
        {
            string text = buyerTaxIdCombo.Text.Trim();
            _fpxx.Gfsh = text;
            if (_fpxx.Gfsh != text)
            {
                buyerTaxIdCombo.Text = _fpxx.Gfsh;
                buyerTaxIdCombo.SelectionStart = buyerTaxIdCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle, bound to Gfdzdh. LoadBuyerAddressOptions and LoadSellerAddressOptions also
		/// set Gfdzdh directly after changing the list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerAddressChanged(object sender, EventArgs e)
        {
            string text = buyerAddressCombo.Text.Trim();
            _fpxx.Gfdzdh = text;
            if (_fpxx.Gfdzdh != text)
            {
                buyerAddressCombo.Text = _fpxx.Gfdzdh;
                buyerAddressCombo.SelectionStart = buyerAddressCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle, bound to Gfyhzh. The bank list loaders also write this property directly
		/// after selecting an entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerBankChanged(object sender, EventArgs e)
        {
            string text = buyerBankCombo.Text.Trim();
            _fpxx.Gfyhzh = text;
            if (_fpxx.Gfyhzh != text)
            {
                buyerBankCombo.Text = _fpxx.Gfyhzh;
                buyerBankCombo.SelectionStart = buyerBankCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle, bound to Xfmc.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerNameChanged(object sender, EventArgs e)
        {
            string text = sellerNameCombo.Text.Trim();
            _fpxx.Xfmc = text;
            if (_fpxx.Xfmc != text)
            {
                sellerNameCombo.Text = _fpxx.Xfmc;
                sellerNameCombo.SelectionStart = sellerNameCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle, bound to Xfsh.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerTaxIdChanged(object sender, EventArgs e)
        {
            string text = sellerTaxIdCombo.Text.Trim();
            _fpxx.Xfsh = text;
            if (_fpxx.Xfsh != text)
            {
                sellerTaxIdCombo.Text = _fpxx.Xfsh;
                sellerTaxIdCombo.SelectionStart = sellerTaxIdCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle for cmbGFYHZH and Xfdzdh. This handler updates Xfdzdh even while offline,
		/// unlike SetSellerAddress and ClearSellerAddress.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerAddressChanged(object sender, EventArgs e)
        {
            string text = cmbGFYHZH.Text.Trim();
            _fpxx.Xfdzdh = text;
            if (_fpxx.Xfdzdh != text)
            {
                cmbGFYHZH.Text = _fpxx.Xfdzdh;
                cmbGFYHZH.SelectionStart = cmbGFYHZH.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle for sellerBankCombo and Xfyhzh. SaveSellerBank is the separate handler that
		/// persists the choice.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerBankChanged(object sender, EventArgs e)
        {
            string text = sellerBankCombo.Text.Trim();
            _fpxx.Xfyhzh = text;
            if (_fpxx.Xfyhzh != text)
            {
                sellerBankCombo.Text = _fpxx.Xfyhzh;
                sellerBankCombo.SelectionStart = sellerBankCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle, bound to Fhr.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReviewerChanged(object sender, EventArgs e)
        {
            string text = reviewerCombo.Text.Trim();
            _fpxx.Fhr = text;
            if (_fpxx.Fhr != text)
            {
                reviewerCombo.Text = _fpxx.Fhr;
                reviewerCombo.SelectionStart = reviewerCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle, bound to Skr.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPayeeChanged(object sender, EventArgs e)
        {
            string text = payeeCombo.Text.Trim();
            _fpxx.Skr = text;
            if (_fpxx.Skr != text)
            {
                payeeCombo.Text = _fpxx.Skr;
                payeeCombo.SelectionStart = payeeCombo.Text.Length;
            }
        }

		/// <summary>
		/// Same cycle for the multi-line buyerTextBox, bound to Bz. It uses the standard
		/// TextChanged event rather than OnTextChanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRemarkChanged(object sender, EventArgs e)
        {
            string text = buyerTextBox.Text.Trim();
            _fpxx.Bz = text;
            if (_fpxx.Bz != text)
            {
                buyerTextBox.Text = _fpxx.Bz;
                buyerTextBox.SelectionStart = buyerTextBox.Text.Length;
            }
        }
        /// <summary>
        /// Prepares the form for a newly loaded invoice. The order matters: party data and the
        /// remark are fixed up in _fpxx before ShowPartyInfo copies them to the controls, and the
        /// grid is rebuilt before the current cell and the tax mode are set on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnInvoiceLoaded(InvoiceInfo invoice)
        {
            _fpxx.Bmbbbh = base.getbmbbbh();
            // If _fpxx reports any code other than the expected one, the user sees the message
            // with its params, the data is refreshed, and nothing below runs, so the controls and
            // the grid keep their previous state.
            if (_fpxx.GetCode() != ResourceStrings.StringTable.GetString(4794))
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                this.RefreshData(false);
                return;
            }

            // Overwrites the name, tax number and machine code fields with values from
            // invoiceService, so values held by the loaded invoice for those fields do not
            // survive.
            FillPartyInfo();
            //增票选项
            if (_fpxx.Fplx == InvoiceType2.ZYFP_XXFW)
            {
                // Only when the form's own zyfpType is fpLX_ZYFP_PTFP_DZFP and the incoming
                // invoice carries the listed zyfpLx is the invoice switched to the form's type. In
                // every other combination the type it arrived with is kept.
                if (this.zyfpType == ZYFP_LX.fpLX_ZYFP_PTFP_DZFP)
                {
                    if (invoice.zyfpLx == ZYFP_LX.fpLX_ZYFP_DZZZS_PT_BSP)
                    {
                        _fpxx.SetZyfpLx(this.zyfpType);
                    }
                }
            }
            if (_fpxx.Fplx == InvoiceType2.ZYFP_PTFP)
            {
                if (this.zyfpType == ZYFP_LX.fpLX_ZYFP_PTFP_DZFP)
                {
                    if (invoice.zyfpLx == ZYFP_LX.fpLX_ZYFP_XXFW_DZFP_QDBSP || invoice.zyfpLx == ZYFP_LX.fpLX_ZYFP_QYDJ_FWGL || invoice.zyfpLx == ZYFP_LX.fpLX_ZYFP_QYDJ_NFPC || invoice.zyfpLx == ZYFP_LX.fpLX_ZYFP_QYDJ_GRSDSY)
                    {
                        _fpxx.SetZyfpLx(this.zyfpType);
                    }
                }

            }
            // For this type, while offline, part of the remark is cut out before it is shown. This
            // assumes Bz is not null, since IndexOf on a null string throws.
            if (_fpxx.ZyfpLx == ZYFP_LX.fpLX_ZYFP_FWKH)
            {
                if (!this.invoiceService.IsOnline())
                {
                    int index = _fpxx.Bz.IndexOf(ResourceStrings.StringTable.GetString(10520));
                    if (index >= 0)
                    {
                        // The end marker is searched for starting at the start marker's position,
                        // so only an end that follows the start counts.
                        int lastIndex = _fpxx.Bz.IndexOf(ResourceStrings.StringTable.GetString(10532), index);
                        if (lastIndex >= 0)
                        {
                            // Removes the span from the start marker through the character where
                            // the end marker begins. Example: start found at 4 and end at 9 gives
                            // Remove(4, 6), which drops characters 4 to 9.
                            _fpxx.Bz = _fpxx.Bz.Remove(index, lastIndex - index + 1);
                        }
                    }
                }
            }
            // Shows the fields with the handlers detached, so these writes do not re-trim the
            // values back into _fpxx.
            ShowPartyInfo();
            //更新界面
            this._DataGridView.Rows.Clear();
            // The rows are cleared before the base class fills the grid from _fpxx, so a reload
            // does not add to the old rows.
            base._ShowDataGridMxxx(this._DataGridView);
            if (this._spmcBt != null)
            {
                this._spmcBt.Visible = false;
            }
            if (this._DataGridView.RowCount > 0)
            {
                // Puts the current cell on the last column of the last row. The row count check
                // prevents an index error on an empty grid.
                this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, this._DataGridView.RowCount - 1];
            }
            if (_fpxx.ZyfpLx == ZYFP_LX.fpLX_ZYFP_XXFW_DZFP)
            {
                // The mode is set to true only for fpLX_ZYFP_XXFW_DZFP and to false for every
                // other type, so each load resets whatever was applied before.
                this.ApplyTaxInclusiveMode(base._DataGridView, true);
            }
            else
            {
                this.ApplyTaxInclusiveMode(base._DataGridView, false);
            }
            // When the invoice has a non-empty Qdxx list, adding rows by hand is disabled.
            if (invoice.Qdxx != null && invoice.Qdxx.Count > 0)
            {
                base._AddRowButton.Enabled = false;
            }

            // gridLoaded is set only after the grid is filled and configured, so the early return
            // above leaves it unchanged.
            this.gridLoaded = true;

            // For fpLX_ZYFP_FWKH, _ChaeButton is forced on and _QingdanButton is disabled after
            // the grid is ready.
            if (_fpxx.ZyfpLx == ZYFP_LX.fpLX_ZYFP_FWKH)
            {
                base._ChaeButton.Checked = true;
                base._QingdanButton.Enabled = false;
            }
        }

		/// <summary>
		/// Writes the address into _fpxx only while invoiceService reports online; offline the call
		/// leaves Xfdzdh unchanged. This matches ShowPartyInfo, which only shows the seller address
		/// while online.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSellerAddress(string address)
        {
            if (this.invoiceService.IsOnline())
            {
                _fpxx.Xfdzdh = address;
            }
        }
		/// <summary>
		/// Follows the same online-only rule as SetSellerAddress: Xfdzdh is emptied only while
		/// online.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearSellerAddress()
        {
            if (this.invoiceService.IsOnline())
            {
                _fpxx.Xfdzdh = "";
            }
        }
		/// <summary>
		/// Does nothing when _fpxx is null. When zyfpType is fpLX_ZYFP_B2B_OTHER, the two
		/// invoiceService values go into the Gf... pair; otherwise they go into the Xf... pair.
		/// Jqbh is always set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void FillPartyInfo()
        {
            if (_fpxx != null)
            {
                if (this.zyfpType == ZYFP_LX.fpLX_ZYFP_B2B_OTHER)
                {
                    _fpxx.Gfmc = this.invoiceService.GetCorporation();
                    _fpxx.Gfsh = this.invoiceService.GetTaxCode();
                }
                else
                {
                    _fpxx.Xfmc = this.invoiceService.GetCorporation();
                    _fpxx.Xfsh = this.invoiceService.GetTaxCode();
                }
               
                _fpxx.Jqbh = this.invoiceService.GetMachineCode();
            }
        }

		/// <summary>
		/// Copies _fpxx into the controls between unbind and rebind, so the writes do not trigger
		/// the sync handlers; an exception in between would leave them detached. With
		/// checkBuyerTaxId set it shows the seller fields and the buyer bank. Otherwise it shows
		/// the buyer fields and the seller bank, plus the seller address only while online. Payee,
		/// reviewer and remark are shown in both cases.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowPartyInfo()
        {
            this.UnbindChangeHandlers();
            if (this.checkBuyerTaxId)
            {
                sellerNameCombo.Text = _fpxx.Xfmc;
                sellerTaxIdCombo.Text = _fpxx.Xfsh;
                sellerBankCombo.Text = _fpxx.Xfyhzh;
                cmbGFYHZH.Text = _fpxx.Xfdzdh;
                buyerBankCombo.Text = _fpxx.Gfyhzh;
            }
            else
            {
                buyerNameCombo.Text = _fpxx.Gfmc;
                buyerTaxIdCombo.Text = _fpxx.Gfsh;
                buyerBankCombo.Text = _fpxx.Gfyhzh;
                buyerAddressCombo.Text = _fpxx.Gfdzdh;
                sellerBankCombo.Text = _fpxx.Xfyhzh;
                if (this.invoiceService.IsOnline())
                {
                    cmbGFYHZH.Text = _fpxx.Xfdzdh;
                }
            }
            payeeCombo.Text = _fpxx.Skr;
            reviewerCombo.Text = _fpxx.Fhr;
            buyerTextBox.Text = _fpxx.Bz;
            this.BindChangeHandlers();
        }
		/// <summary>
		/// Writes every field and label from _fpxx with no mode or online checks, inside the same
		/// unbind and rebind pair as ShowPartyInfo.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadAllControls()
        {
            this.UnbindChangeHandlers();
            invoiceCodeLabel.Text = _fpxx.Fpdm;
            invoiceNumberLabel.Text = _fpxx.Fphm;
            BaMacRJqD1.Text = _fpxx.Kprq;
            buyerTaxIdCombo.Text = _fpxx.Gfsh;
            buyerNameCombo.Text = _fpxx.Gfmc;
            buyerAddressCombo.Text = _fpxx.Gfdzdh;
            buyerBankCombo.Text = _fpxx.Gfyhzh;
            sellerNameCombo.Text = _fpxx.Xfmc;
            sellerTaxIdCombo.Text = _fpxx.Xfsh;
            cmbGFYHZH.Text = _fpxx.Xfdzdh;
            sellerBankCombo.Text = _fpxx.Xfyhzh;
            reviewerCombo.Text = _fpxx.Fhr;
            payeeCombo.Text = _fpxx.Skr;
            issuerLabel.Text = _fpxx.Kpr;
            buyerTextBox.Text = _fpxx.Bz;
            this.BindChangeHandlers();
        }

        /// <summary>
        /// Splits the text on newlines, dropping blank lines, into a one-column table that becomes
        /// the buyer bank list. It always picks the first entry and then copies the combo text into
        /// Gfyhzh explicitly. A null argument leaves both the list and _fpxx unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadBuyerBankOptions(string dzsyh)
        {
            if (dzsyh != null)
            {
                string[] array = dzsyh.Split(new string[]
                {
                    Environment.NewLine
                }, StringSplitOptions.RemoveEmptyEntries);
                DataTable dataTable = new DataTable();
                DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2676));
                dataTable.Columns.Add(column);
                for (int i = 0; i < array.Length; i++)
                {
                    dataTable.Rows.Add(new object[]
                    {
                        array[i]
                    });
                }
                buyerBankCombo.DataSource = dataTable;
                if (dataTable.Rows.Count > 0)
                {
                    buyerBankCombo.SelectedIndex = 0;
                }
                _fpxx.Gfyhzh = buyerBankCombo.Text;
            }
        }

        /// <summary>
        /// Builds the bank list like LoadBuyerBankOptions but preselects the entry equal to the
        /// value saved by SaveSellerBank. Example: the text "A\r\nB\r\n\r\nC" with "C" saved gives
        /// rows A, B, C and selects index 2. If the saved value is not found, index 0 is selected;
        /// with no rows, nothing is selected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSellerBankOptions(string value)
        {
            if (value != null)
            {
                string value2 = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(10496), "");
                int num = -1;
                string[] array = value.Split(new string[]
                {
                    Environment.NewLine
                }, StringSplitOptions.RemoveEmptyEntries);
                DataTable dataTable = new DataTable();
                DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2676));
                dataTable.Columns.Add(column);
                for (int i = 0; i < array.Length; i++)
                {
                    dataTable.Rows.Add(new object[]
                    {
                            array[i]
                    });
                    // The loop keeps overwriting num, so if the same line appears twice, the later
                    // occurrence is selected.
                    if (array[i].Equals(value2))
                    {
                        num = i;
                    }
                }
                // checkBuyerTaxId decides which combo and which _fpxx field receive this list, the
                // buyer bank or the seller bank.
                if (this.checkBuyerTaxId)
                {
                    buyerBankCombo.DataSource = dataTable;
                    if (num >= 0)
                    {
                        buyerBankCombo.SelectedIndex = num;
                    }
                    else if (dataTable.Rows.Count > 0)
                    {
                        buyerBankCombo.SelectedIndex = 0;
                    }
                    _fpxx.Gfyhzh = buyerBankCombo.Text;
                }
                else
                {
                    sellerBankCombo.DataSource = dataTable;
                    if (num >= 0)
                    {
                        sellerBankCombo.SelectedIndex = num;
                    }
                    else if (dataTable.Rows.Count > 0)
                    {
                        sellerBankCombo.SelectedIndex = 0;
                    }
                    _fpxx.Xfyhzh = sellerBankCombo.Text;
                }
            }
        }

        /// <summary>
        /// Builds the buyer address list the same way as LoadBuyerBankOptions: blank lines are
        /// dropped, the first entry is picked, and Gfdzdh is then set from the combo text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadBuyerAddressOptions(string dzdh)
        {
            if (dzdh != null)
            {
                string[] array = dzdh.Split(new string[]
                {
                    Environment.NewLine
                }, StringSplitOptions.RemoveEmptyEntries);
                DataTable dataTable = new DataTable();
                DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2522));
                dataTable.Columns.Add(column);
                for (int i = 0; i < array.Length; i++)
                {
                    dataTable.Rows.Add(new object[]
                    {
                        array[i]
                    });
                }
                buyerAddressCombo.DataSource = dataTable;
                if (dataTable.Rows.Count > 0)
                {
                    buyerAddressCombo.SelectedIndex = 0;
                }
                _fpxx.Gfdzdh = buyerAddressCombo.Text;
            }
        }

        /// <summary>
        /// Uses the same preselect logic as LoadSellerBankOptions, but reads a different saved key.
        /// No method here writes that key, and checkBuyerTaxId again decides whether
        /// buyerAddressCombo or cmbGFYHZH is filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSellerAddressOptions(string value)
        {
            if (value != null)
            {
                string value2 = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(10538), "");
                int num = -1;
                string[] array = value.Split(new string[]
                {
                    Environment.NewLine
                }, StringSplitOptions.RemoveEmptyEntries);
                DataTable dataTable = new DataTable();
                DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2522));
                dataTable.Columns.Add(column);
                for (int i = 0; i < array.Length; i++)
                {
                    dataTable.Rows.Add(new object[]
                    {
                            array[i]
                    });
                    if (array[i].Equals(value2))
                    {
                        num = i;
                    }
                }
                if (this.checkBuyerTaxId)
                {
                    buyerAddressCombo.DataSource = dataTable;
                    if (num >= 0)
                    {
                        buyerAddressCombo.SelectedIndex = num;
                    }
                    else if (dataTable.Rows.Count > 0)
                    {
                        buyerAddressCombo.SelectedIndex = 0;
                    }
                    _fpxx.Gfdzdh = buyerAddressCombo.Text;
                }
                else
                {
                    cmbGFYHZH.DataSource = dataTable;
                    if (num >= 0)
                    {
                        cmbGFYHZH.SelectedIndex = num;
                    }
                    else if (dataTable.Rows.Count > 0)
                    {
                        cmbGFYHZH.SelectedIndex = 0;
                    }
                    _fpxx.Xfdzdh = cmbGFYHZH.Text;
                }
            }
        }
    }
}
