/*
 * Keeps the credit-invoice form's buyer, seller, payee, reviewer and remark controls in step with
 * the shared invoice object _fpxx, and checks the credit amount before issuing. Each text-changed
 * handler copies the trimmed control value into _fpxx, and writes back whatever _fpxx stored if
 * that differs. The load methods detach those handlers with UnbindTextChangedHandlers, set every
 * control from _fpxx, then reattach them, so loading does not echo back into _fpxx. The Fill
 * methods turn newline-separated text into one-column tables for the drop-down lists, some
 * preselecting a value that PropertyUtil remembers and the Save handlers update. ValidateAmount
 * compares the amount with the original invoice's remaining balance, taken from PendingNote plus a
 * local figure or from an online XML reply.
 */
namespace Alritec.Fwkp.Fptk.Form
{
    using System;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;
    using Alritec.Framework.Plugin.Core.Https;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.Fwkp.BusinessObject;
    using Alritec.Fwkp.Fptk.Common.Forms;
    using ResourceStrings;

    public partial class InvoiceForm_JS : InvoiceForm
    {
        /// <summary>
        /// Returns true when the credit amount may be issued. The amount excluding tax is compared
        /// by absolute value, so -300 is checked as 300. If PendingNote holds a number, remaining
        /// is that number plus invoiceService.CalculateTax for the original invoice code and number,
        /// e.g. 500 + (-200) = 300. A remaining of zero or less, or an amount above it (350 &gt;
        /// 300), shows a message and fails. Otherwise the check is skipped in the QYLX.ISTDQY or
        /// IsHeaderChanged case, and an online query decides.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateAmount()
        {
            decimal amount;
            decimal pendingAmount;
            // TryParse sets its out value to zero when parsing fails, so an unparseable total is
            // checked as 0.
            decimal.TryParse(this._fpxx.GetHjJeNotHs(), out amount);
            decimal absAmount = Math.Abs(amount);
            // With short-circuiting, a non-numeric PendingNote falls through to the skip or online
            // path rather than failing here.
            if ((this.PendingNote != "") && decimal.TryParse(this.PendingNote, out pendingAmount))
            {
                decimal issuedAmount = this.invoiceService.CalculateTax(this._fpxx.BlueFpdm, this._fpxx.BlueFphm);
                decimal remaining = pendingAmount + issuedAmount;
                if ((remaining <= 0M) || (absAmount.CompareTo(Math.Abs(remaining)) > 0))
                {
                    string sMsg = StringTable.GetString(9342);
                    // The message gets the negated remaining balance, formatted with a pattern
                    // from the string table, followed by the signed amount as typed.
                    string[] args = new string[] { decimal.Negate(remaining).ToString(StringTable.GetString(9366)), amount.ToString() };
                    MessageManager.ShowMsgBox(sMsg, args);
                    return false;
                }
                return true;
            }
            // The local balance is not available on this path, and in these two cases the amount
            // is accepted without asking the server.
            if (TaxCardInstance.QYLX.ISTDQY || this.IsHeaderChanged)
            {
                return true;
            }
            string response = "";
            int blueNumber;
            // A non-numeric original invoice number becomes 0 before it is formatted into the
            // request.
            int.TryParse(this._fpxx.BlueFphm, out blueNumber);
            // The request joins fixed string-table pieces with the seller tax ID, the tax card
            // Machine value, the machine code, the original invoice code and number, and one piece
            // chosen by whether Fplx is ZYFP_hw.
            string request = new StringBuilder().Append(StringTable.GetString(9992)).Append(StringTable.GetString(10068)).Append(StringTable.GetString(10098)).Append(this._fpxx.Xfsh).Append(StringTable.GetString(10118)).Append(StringTable.GetString(10140)).Append(TaxCardInstance.Machine).Append(StringTable.GetString(10156)).Append(StringTable.GetString(10174)).Append(this.invoiceService.GetMachineCode()).Append(StringTable.GetString(10190)).Append(StringTable.GetString(10208)).Append(this._fpxx.BlueFpdm).Append(StringTable.GetString(10228)).Append(StringTable.GetString(10250)).Append(string.Format(StringTable.GetString(10270), blueNumber)).Append(StringTable.GetString(10298)).Append(StringTable.GetString(10320)).Append((this._fpxx.Fplx == InvoiceType2.ZYFP_hw) ? StringTable.GetString(10342) : StringTable.GetString(35962)).Append(StringTable.GetString(10348)).Append(StringTable.GetString(10366)).ToString();
            // Any non-zero return from SendMsg counts as a failed query and shows a message. The
            // reply is parsed only when SendMsg returns zero.
            if (HttpsSender.SendMsg(StringTable.GetString(10400), request, ref response) != 0)
            {
                MessageManager.ShowMsgBox(StringTable.GetString(10472));
                return false;
            }
            XmlDocument document = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external resources that the
            // reply refers to.
            document.XmlResolver = null;
            document.LoadXml(response);
            // One node is selected from the reply. Two child texts are read from it: the balance
            // value and a result code.
            XmlNode node = document.SelectSingleNode(StringTable.GetString(10412));
            string innerText = node.SelectSingleNode(StringTable.GetString(10440)).InnerText;
            string resultCode = node.SelectSingleNode(StringTable.GetString(10452)).InnerText;
            // A result code other than the success value that ShowInvoiceData also checks for
            // gives the same query-failed message.
            if (!resultCode.Trim().Equals(StringTable.GetString(4794)))
            {
                MessageManager.ShowMsgBox(StringTable.GetString(10472));
                return false;
            }
            // A reply equal to this string-table value accepts the amount without any numeric
            // comparison.
            if (innerText.Trim().Equals(StringTable.GetString(10464)))
            {
                return true;
            }
            decimal onlineRemaining;
            // The rule is the same as in the local branch, applied to the server's figure. A reply
            // of 300 with an amount of -350 fails because 350 > 300, and an unparseable reply
            // becomes 0 and fails.
            decimal.TryParse(innerText, out onlineRemaining);
            if ((onlineRemaining <= 0M) || (absAmount.CompareTo(Math.Abs(onlineRemaining)) > 0))
            {
                string sMsg = StringTable.GetString(9342);
                string[] args = new string[] { decimal.Negate(onlineRemaining).ToString(StringTable.GetString(9366)), amount.ToString() };
                MessageManager.ShowMsgBox(sMsg, args);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the buyer bank account under the key that FillBankAccountList reads, but only in
        /// buyer mode. The seller handler writes the same key only outside buyer mode, so only the
        /// combo for the current mode updates it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveBuyerBankAccount(object a, EventArgs b)
        {
            if (this.IsBuyerMode)
            {
                PropertyUtil.SetValue(StringTable.GetString(10496), this.BuyerBankCombo.Text);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveSellerBankAccount(object a, EventArgs b)
        {
            if (!this.IsBuyerMode)
            {
                PropertyUtil.SetValue(StringTable.GetString(10496), this.cmbSellerBankAccount.Text);
            }
        }

        /// <summary>
        /// SaveReviewer and SavePayee store the current combo text under their own keys each time
        /// they run, in either mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveReviewer(object a, EventArgs b)
        {
            PropertyUtil.SetValue(StringTable.GetString(9604), this.ReviewerCombo.Text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SavePayee(object a, EventArgs b)
        {
            PropertyUtil.SetValue(StringTable.GetString(9630), this.PayeeCombo.Text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveAutoFillSetting(object a, EventArgs b)
        {
            // Stores one of two fixed string-table values, chosen by whether autoPrintMenuItem is
            // checked.
            PropertyUtil.SetValue(StringTable.GetString(2688), this.autoPrintMenuItem.Checked ? StringTable.GetString(3416) : StringTable.GetString(2720));
        }

        /// <summary>
        /// Subscribes one handler per editable control, and UnbindTextChangedHandlers removes
        /// exactly the same set. Every load method calls the two as a pair, so text set in code
        /// does not reach _fpxx. Calling this twice without unbinding in between would subscribe
        /// each handler twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BindTextChangedHandlers()
        {
            this.BuyerNameCombo.OnTextChanged += new EventHandler(this.OnBuyerNameChanged);
            this.BuyerTaxIdCombo.OnTextChanged += new EventHandler(this.OnBuyerTaxIdChanged);
            this.BuyerAddressCombo.OnTextChanged += new EventHandler(this.OnBuyerAddressChanged);
            this.BuyerBankCombo.OnTextChanged += new EventHandler(this.OnBuyerBankAccountChanged);
            this.cmbSellerName.OnTextChanged += new EventHandler(this.OnSellerNameChanged);
            this.cmbSellerTaxId.OnTextChanged += new EventHandler(this.OnSellerTaxIdChanged);
            this.cmbSellerAddress.OnTextChanged += new EventHandler(this.OnSellerAddressChanged);
            this.cmbSellerBankAccount.OnTextChanged += new EventHandler(this.OnSellerBankAccountChanged);
            this.PayeeCombo.OnTextChanged += new EventHandler(this.OnPayeeChanged);
            this.ReviewerCombo.OnTextChanged += new EventHandler(this.OnReviewerChanged);
            this.notesTextBox.TextChanged += new EventHandler(this.OnRemarkChanged);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnbindTextChangedHandlers()
        {
            this.BuyerNameCombo.OnTextChanged -= new EventHandler(this.OnBuyerNameChanged);
            this.BuyerTaxIdCombo.OnTextChanged -= new EventHandler(this.OnBuyerTaxIdChanged);
            this.BuyerAddressCombo.OnTextChanged -= new EventHandler(this.OnBuyerAddressChanged);
            this.BuyerBankCombo.OnTextChanged -= new EventHandler(this.OnBuyerBankAccountChanged);
            this.cmbSellerName.OnTextChanged -= new EventHandler(this.OnSellerNameChanged);
            this.cmbSellerTaxId.OnTextChanged -= new EventHandler(this.OnSellerTaxIdChanged);
            this.cmbSellerAddress.OnTextChanged -= new EventHandler(this.OnSellerAddressChanged);
            this.cmbSellerBankAccount.OnTextChanged -= new EventHandler(this.OnSellerBankAccountChanged);
            this.PayeeCombo.OnTextChanged -= new EventHandler(this.OnPayeeChanged);
            this.ReviewerCombo.OnTextChanged -= new EventHandler(this.OnReviewerChanged);
            this.notesTextBox.TextChanged -= new EventHandler(this.OnRemarkChanged);
        }

        /// <summary>
        /// Copies the trimmed buyer name into _fpxx and reads it back. If the setter stored
        /// something else, the control is rewritten with that value and the caret moved to the end;
        /// this raises the handler again, and the second pass finds a match and stops. Typing "ABC
        /// " stores "ABC" but leaves the control showing "ABC ", since only a mismatch with the
        /// trimmed text rewrites it. The handlers below follow the same pattern for their own
        /// field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerNameChanged(object a, EventArgs b)
        {
            string text = this.BuyerNameCombo.Text.Trim();
            this._fpxx.Gfmc = text;
            if (this._fpxx.Gfmc != text)
            {
                this.BuyerNameCombo.Text = this._fpxx.Gfmc;
                this.BuyerNameCombo.SelectionStart = this.BuyerNameCombo.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerTaxIdChanged(object a, EventArgs b)
        {
            string text = this.BuyerTaxIdCombo.Text.Trim();
            this._fpxx.Gfsh = text;
            if (this._fpxx.Gfsh != text)
            {
                this.BuyerTaxIdCombo.Text = this._fpxx.Gfsh;
                this.BuyerTaxIdCombo.SelectionStart = this.BuyerTaxIdCombo.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerAddressChanged(object a, EventArgs b)
        {
            string text = this.BuyerAddressCombo.Text.Trim();
            this._fpxx.Gfdzdh = text;
            if (this._fpxx.Gfdzdh != text)
            {
                this.BuyerAddressCombo.Text = this._fpxx.Gfdzdh;
                this.BuyerAddressCombo.SelectionStart = this.BuyerAddressCombo.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuyerBankAccountChanged(object a, EventArgs b)
        {
            string text = this.BuyerBankCombo.Text.Trim();
            this._fpxx.Gfyhzh = text;
            if (this._fpxx.Gfyhzh != text)
            {
                this.BuyerBankCombo.Text = this._fpxx.Gfyhzh;
                this.BuyerBankCombo.SelectionStart = this.BuyerBankCombo.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerNameChanged(object a, EventArgs b)
        {
            string text = this.cmbSellerName.Text.Trim();
            this._fpxx.Xfmc = text;
            if (this._fpxx.Xfmc != text)
            {
                this.cmbSellerName.Text = this._fpxx.Xfmc;
                this.cmbSellerName.SelectionStart = this.cmbSellerName.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerTaxIdChanged(object a, EventArgs b)
        {
            string text = this.cmbSellerTaxId.Text.Trim();
            this._fpxx.Xfsh = text;
            if (this._fpxx.Xfsh != text)
            {
                this.cmbSellerTaxId.Text = this._fpxx.Xfsh;
                this.cmbSellerTaxId.SelectionStart = this.cmbSellerTaxId.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerAddressChanged(object a, EventArgs b)
        {
            string text = this.cmbSellerAddress.Text.Trim();
            this._fpxx.Xfdzdh = text;
            if (this._fpxx.Xfdzdh != text)
            {
                this.cmbSellerAddress.Text = this._fpxx.Xfdzdh;
                this.cmbSellerAddress.SelectionStart = this.cmbSellerAddress.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSellerBankAccountChanged(object a, EventArgs b)
        {
            string text = this.cmbSellerBankAccount.Text.Trim();
            this._fpxx.Xfyhzh = text;
            if (this._fpxx.Xfyhzh != text)
            {
                this.cmbSellerBankAccount.Text = this._fpxx.Xfyhzh;
                this.cmbSellerBankAccount.SelectionStart = this.cmbSellerBankAccount.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReviewerChanged(object a, EventArgs b)
        {
            string text = this.ReviewerCombo.Text.Trim();
            this._fpxx.Fhr = text;
            if (this._fpxx.Fhr != text)
            {
                this.ReviewerCombo.Text = this._fpxx.Fhr;
                this.ReviewerCombo.SelectionStart = this.ReviewerCombo.Text.Length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPayeeChanged(object a, EventArgs b)
        {
            string text = this.PayeeCombo.Text.Trim();
            this._fpxx.Skr = text;
            if (this._fpxx.Skr != text)
            {
                this.PayeeCombo.Text = this._fpxx.Skr;
                this.PayeeCombo.SelectionStart = this.PayeeCombo.Text.Length;
            }
        }

        /// <summary>
        /// The remark box uses the standard TextChanged event, so leading and trailing spaces and
        /// line breaks are trimmed before being stored in Bz.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRemarkChanged(object a, EventArgs b)
        {
            string text = this.notesTextBox.Text.Trim();
            this._fpxx.Bz = text;
            if (this._fpxx.Bz != text)
            {
                this.notesTextBox.Text = this._fpxx.Bz;
                this.notesTextBox.SelectionStart = this.notesTextBox.Text.Length;
            }
        }

        /// <summary>
        /// Stores getbmbbbh's result on _fpxx, then checks _fpxx.GetCode(). Any code other than the
        /// success value is shown with _fpxx.Params, and RefreshData(false) is called. On success
        /// the seller fields are reset, the editable controls reloaded and the grid rebuilt, and
        /// HasPendingEdit is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowInvoiceData(InvoiceInfo fpxx)
        {
            this._fpxx.Bmbbbh = base.getbmbbbh();
            if (this._fpxx.GetCode() != StringTable.GetString(4794))
            {
                MessageManager.ShowMsgBox(this._fpxx.GetCode(), this._fpxx.Params);
                this.RefreshData(false);
            }
            else
            {
                this.ResetSellerInfo();
                this.LoadEditableFields();
                // The rows are cleared first, so the grid holds only what _ShowDataGridMxxx adds
                // for this invoice.
                this._DataGridView.Rows.Clear();
                base._ShowDataGridMxxx(this._DataGridView);
                if (this._spmcBt != null)
                {
                    this._spmcBt.Visible = false;
                }
                if (this._DataGridView.RowCount > 0)
                {
                    // Moves the current cell to the last column of the last row, guarded because
                    // indexing an empty grid would throw.
                    this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, this._DataGridView.RowCount - 1];
                }
                this.UpdateColumnHeaders(this._DataGridView, false);
                // When the passed invoice has entries in Qdxx, adding rows by hand is disabled.
                if ((fpxx.Qdxx != null) && (fpxx.Qdxx.Count > 0))
                {
                    this._AddRowButton.Enabled = false;
                }
                this.HasPendingEdit = true;
            }
        }

        /// <summary>
        /// Changes _fpxx.Xfdzdh only while invoiceService.IsOnline() is true; offline the call leaves it
        /// as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSellerAddress(string a)
        {
            if (this.invoiceService.IsOnline())
            {
                this._fpxx.Xfdzdh = a;
            }
        }

        /// <summary>
        /// Has the same online condition as SetSellerAddress and clears the address instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearSellerAddress()
        {
            if (this.invoiceService.IsOnline())
            {
                this._fpxx.Xfdzdh = "";
            }
        }

        /// <summary>
        /// Overwrites Xfmc, Xfsh and Jqbh on _fpxx from invoiceService, and does nothing when no invoice
        /// object exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetSellerInfo()
        {
            if (this._fpxx != null)
            {
                this._fpxx.Xfmc = this.invoiceService.GetCorporation();
                this._fpxx.Xfsh = this.invoiceService.GetTaxCode();
                this._fpxx.Jqbh = this.invoiceService.GetMachineCode();
            }
        }

        /// <summary>
        /// Reloads only the editable controls from _fpxx, with the handlers detached. Seller name
        /// and tax ID are not set here, and the seller address is set only while online, matching
        /// SetSellerAddress.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadEditableFields()
        {
            this.UnbindTextChangedHandlers();
            this.BuyerNameCombo.Text = this._fpxx.Gfmc;
            this.BuyerTaxIdCombo.Text = this._fpxx.Gfsh;
            this.BuyerBankCombo.Text = this._fpxx.Gfyhzh;
            this.BuyerAddressCombo.Text = this._fpxx.Gfdzdh;
            this.cmbSellerBankAccount.Text = this._fpxx.Xfyhzh;
            if (this.invoiceService.IsOnline())
            {
                this.cmbSellerAddress.Text = this._fpxx.Xfdzdh;
            }
            this.PayeeCombo.Text = this._fpxx.Skr;
            this.ReviewerCombo.Text = this._fpxx.Fhr;
            this.notesTextBox.Text = this._fpxx.Bz;
            this.BindTextChangedHandlers();
        }

        /// <summary>
        /// Like LoadEditableFields, but it also fills the read-only labels from Fpdm, Fphm, Jqbh,
        /// Kprq and Kpr, and sets every seller field, including the address without an online
        /// check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadAllFields()
        {
            this.UnbindTextChangedHandlers();
            this.fieldLabel2.Text = this._fpxx.Fpdm;
            this.fieldLabel5.Text = this._fpxx.Fphm;
            this.fieldLabel6.Text = this._fpxx.Jqbh;
            this.fieldLabel3.Text = this._fpxx.Kprq;
            this.BuyerTaxIdCombo.Text = this._fpxx.Gfsh;
            this.BuyerNameCombo.Text = this._fpxx.Gfmc;
            this.BuyerAddressCombo.Text = this._fpxx.Gfdzdh;
            this.BuyerBankCombo.Text = this._fpxx.Gfyhzh;
            this.cmbSellerName.Text = this._fpxx.Xfmc;
            this.cmbSellerTaxId.Text = this._fpxx.Xfsh;
            this.cmbSellerAddress.Text = this._fpxx.Xfdzdh;
            this.cmbSellerBankAccount.Text = this._fpxx.Xfyhzh;
            this.ReviewerCombo.Text = this._fpxx.Fhr;
            this.PayeeCombo.Text = this._fpxx.Skr;
            this.fieldLabel9.Text = this._fpxx.Kpr;
            this.notesTextBox.Text = this._fpxx.Bz;
            this.BindTextChangedHandlers();
        }

        /// <summary>
        /// Splits vpInfo on Environment.NewLine, dropping empty entries, into a one-column table
        /// bound to BuyerBankCombo. It selects the first row and copies the combo's text into
        /// _fpxx.Gfyhzh; for "A\r\n\r\nB" the list is A, B and A is chosen. A null vpInfo changes
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillBuyerBankAccounts(string vpInfo)
        {
            if (vpInfo != null)
            {
                string[] separator = new string[] { Environment.NewLine };
                string[] strArray = vpInfo.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                DataTable table = new DataTable();
                DataColumn column = new DataColumn(StringTable.GetString(2676));
                table.Columns.Add(column);
                for (int i = 0; i < strArray.Length; i++)
                {
                    table.Rows.Add(new object[] { strArray[i] });
                }
                // Binding a new DataTable replaces the earlier list. The combo's text then follows
                // the selected row, which is what gets copied into _fpxx.
                this.BuyerBankCombo.DataSource = table;
                if (table.Rows.Count > 0)
                {
                    this.BuyerBankCombo.SelectedIndex = 0;
                }
                this._fpxx.Gfyhzh = this.BuyerBankCombo.Text;
            }
        }

        /// <summary>
        /// Builds the same list, but preselects the entry equal to the bank account remembered
        /// through PropertyUtil, the key the two bank Save handlers write. IsBuyerMode decides
        /// which combo gets the table and which _fpxx field gets the shown text. With B stored and
        /// lines A, B, C, index 1 is selected; with no match the first row is used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillBankAccountList(string vpInfo)
        {
            if (vpInfo != null)
            {
                string str = PropertyUtil.GetValue(StringTable.GetString(10496), "");
                int index = -1;
                string[] separator = new string[] { Environment.NewLine };
                string[] strArray = vpInfo.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                DataTable table = new DataTable();
                DataColumn column = new DataColumn(StringTable.GetString(2676));
                table.Columns.Add(column);
                for (int i = 0; i < strArray.Length; i++)
                {
                    table.Rows.Add(new object[] { strArray[i] });
                    // The loop keeps going after a match, so when lines repeat the last matching
                    // index wins.
                    if (strArray[i].Equals(str))
                    {
                        index = i;
                    }
                }
                // In buyer mode only BuyerBankCombo and Gfyhzh change, and otherwise only the
                // seller combo and Xfyhzh.
                if (this.IsBuyerMode)
                {
                    this.BuyerBankCombo.DataSource = table;
                    if (index >= 0)
                    {
                        this.BuyerBankCombo.SelectedIndex = index;
                    }
                    else if (table.Rows.Count > 0)
                    {
                        this.BuyerBankCombo.SelectedIndex = 0;
                    }
                    this._fpxx.Gfyhzh = this.BuyerBankCombo.Text;
                }
                else
                {
                    this.cmbSellerBankAccount.DataSource = table;
                    if (index >= 0)
                    {
                        this.cmbSellerBankAccount.SelectedIndex = index;
                    }
                    else if (table.Rows.Count > 0)
                    {
                        this.cmbSellerBankAccount.SelectedIndex = 0;
                    }
                    this._fpxx.Xfyhzh = this.cmbSellerBankAccount.Text;
                }
            }
        }

        /// <summary>
        /// Works like FillBuyerBankAccounts for addresses: the first entry is selected, no
        /// remembered value is consulted, and the result is copied into _fpxx.Gfdzdh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillBuyerAddresses(string vpInfo)
        {
            if (vpInfo != null)
            {
                string[] separator = new string[] { Environment.NewLine };
                string[] strArray = vpInfo.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                DataTable table = new DataTable();
                DataColumn column = new DataColumn(StringTable.GetString(2522));
                table.Columns.Add(column);
                for (int i = 0; i < strArray.Length; i++)
                {
                    table.Rows.Add(new object[] { strArray[i] });
                }
                this.BuyerAddressCombo.DataSource = table;
                if (table.Rows.Count > 0)
                {
                    this.BuyerAddressCombo.SelectedIndex = 0;
                }
                this._fpxx.Gfdzdh = this.BuyerAddressCombo.Text;
            }
        }

        /// <summary>
        /// Preselects the seller address stored under its own PropertyUtil key and falls back to
        /// the first row. It always targets cmbSellerAddress and copies its text into _fpxx.Xfdzdh,
        /// with no online check, unlike SetSellerAddress.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillSellerAddresses(string vpInfo)
        {
            if (vpInfo != null)
            {
                string str = PropertyUtil.GetValue(StringTable.GetString(10538), "");
                int index = -1;
                string[] separator = new string[] { Environment.NewLine };
                string[] strArray = vpInfo.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                DataTable table = new DataTable();
                DataColumn column = new DataColumn(StringTable.GetString(2522));
                table.Columns.Add(column);
                for (int i = 0; i < strArray.Length; i++)
                {
                    table.Rows.Add(new object[] { strArray[i] });
                    if (strArray[i].Equals(str))
                    {
                        index = i;
                    }
                }
                // If the remembered value matches no line, index stays -1, so the else branch
                // picks row 0. An empty table leaves the selection untouched.
                this.cmbSellerAddress.DataSource = table;
                if (index >= 0)
                {
                    this.cmbSellerAddress.SelectedIndex = index;
                }
                else if (table.Rows.Count > 0)
                {
                    this.cmbSellerAddress.SelectedIndex = 0;
                }
                this._fpxx.Xfdzdh = this.cmbSellerAddress.Text;
            }
        }
    }
}
