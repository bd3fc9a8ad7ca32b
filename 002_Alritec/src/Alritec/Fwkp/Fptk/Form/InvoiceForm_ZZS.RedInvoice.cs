/*
 * Builds a red (credit) invoice from a blue invoice chosen from a file, from a history list or,
 * for non-JSP types, from a verification dialog. The file and history handlers load an InvoiceInfo
 * through invoiceService and give it the form's special subtype. They pass it to ApplyInvoice,
 * which runs ValidateRedNumber and then ValidateRedInvoice, fills _fpxx, binds the controls and
 * locks the grid. OnRedButtonClick takes the dialog path instead and builds the red invoice with
 * Invoice.GetRedInvoice. The handlers share state in the fields _fpxx, flbmOverride,
 * hasSelectedFile and lastAmount, and every failure path unchecks RedInvoiceButton and resets a
 * red form. SubmitProductRow sends four combo texts to a public service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Framework.Startup.Login;

namespace Alritec.Fwkp.Fptk.Form
{

    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Loads a blue invoice from the file the user picks and hands it to ApplyInvoice;
        /// cancelling the dialog rolls back the red state instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnImportFileClick(object sender, EventArgs e)
        {
            // hasSelectedFile is set again only after a file is chosen, so a cancelled dialog
            // leaves it false.
            hasSelectedFile = false;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "静态工具jk";
            // Saved fields are cleared before the dialog opens, so they are gone even if the user
            // cancels.
            ClearSavedInvoiceFields();
            if (DialogResult.OK == openFileDialog.ShowDialog())
            {
                InvoiceInfo fpxx = invoiceService.FindInvoice(openFileDialog.FileName);
                // A loaded invoice with an empty bmbbbh sets flbmOverride; a null result skips
                // this, and ApplyInvoice reports the error.
                bool flag = fpxx != null && fpxx.bmbbbh == "";
                if (flag)
                {
                    flbmOverride = true;
                }
                hasSelectedFile = true;
                // When the form is in ZPZFP, ZPZXFP, ZPFDZFP or ZPFDZXFP, the loaded invoice takes
                // the form's subtype, so the fill keeps the mode the form is already in.
                bool flag2 = fpxx != null && (this._fpxx.ZyfpLx == ZYFP_LX.ZPZFP || this._fpxx.ZyfpLx == ZYFP_LX.ZPZXFP || this._fpxx.ZyfpLx == ZYFP_LX.ZPFDZFP || this._fpxx.ZyfpLx == ZYFP_LX.ZPFDZXFP);
                if (flag2)
                {
                    fpxx.zyfpLx = this._fpxx.ZyfpLx;
                }
                this.ApplyInvoice(fpxx);
            }
            else
            {
                // Cancel path: uncheck the red button, clear flbmOverride and reset the form only
                // when it currently holds a red invoice.
                this.RedInvoiceButton.Checked = false;
                this.flbmOverride = false;
                bool isRed = this._fpxx.IsRed;
                if (isRed)
                {
                    this.ResetInvoiceForm(false);
                }
            }
            // Puts the current cell in the last column of the first row; the row check is needed
            // because indexing row 0 of an empty grid throws.
            bool flag3 = this._DataGridView.RowCount > 0;
            if (flag3)
            {
                this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, 0];
            }
        }

        /// <summary>
        /// Shows a message and rolls back if the invoice is null or fails a check; otherwise it
        /// fills the form from the invoice and locks it. Its callers are the file and history
        /// handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyInvoice(InvoiceInfo fpxx)
        {
            // lastAmount is always cleared here; only the dialog path in OnRedButtonClick sets it.
            this.lastAmount = string.Empty;
            bool flag = true;
            bool flag2 = fpxx == null;
            if (flag2)
            {
                // A null invoice means the provider could not read one, so the message comes from
                // its last error code and invoice numbers.
                MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                flag = false;
            }
            else
            {
                // The red number is checked first, and ValidateRedInvoice runs only if that
                // passes, so at most one failure message appears.
                bool flag3 = !this.ValidateRedNumber(fpxx.redNum, fpxx.fplx, false);
                if (flag3)
                {
                    flag = false;
                }
                else
                {
                    bool flag5 = !this.ValidateRedInvoice(fpxx.fplx, fpxx.blueFpdm, fpxx.blueFphm);
                    if (flag5)
                    {
                        flag = false;
                    }
                }
            }
            // Any failure rolls back the same way as a cancelled file dialog.
            bool flag6 = !flag;
            if (flag6)
            {
                this.RedInvoiceButton.Checked = false;
                this.flbmOverride = false;
                bool isRed = this._fpxx.IsRed;
                if (isRed)
                {
                    this.ResetInvoiceForm(false);
                }
            }
            else
            {
                // The form is reset with true before Hsjbz is forced to false and the grid is
                // switched by _SetHsjxx(false), so the fill runs with that setting.
                this.ResetInvoiceForm(true);
                this._fpxx.Hsjbz = false;
                base._SetHsjxx(this._DataGridView, false);
                bool flag7 = invoiceService.IsOnline();
                if (flag7)
                {
                    // Only when online, notes built from redNum are put in front of the invoice's
                    // own bz, e.g. notes "N" and bz "B" give "NB".
                    fpxx.bz = NotesUtil.GetRedZyInvNotes(fpxx.redNum, "静态工具kj") + fpxx.bz;
                }
                // TryFillInvoice writes fpxx into _fpxx; on false the provider's error is shown
                // and the form is reset below.
                bool flag8 = invoiceService.YN_TCFP_RedInvoice(fpxx, this._fpxx);
                if (flag8)
                {
                    this.SyncPartyInfoFromTaxCard();
                    this.ClearSellerAddress();
                    // reset_fpxx and UpdateGridHeaders both get true only for the YWZFP subtype.
                    this.reset_fpxx(_fpxx.ZyfpLx == ZYFP_LX.YWZFP);
                    this.BindInvoiceToControls();
                    bool flag9 = this._fpxx.ZyfpLx == ZYFP_LX.YWZFP;
                    if (flag9)
                    {
                        this.UpdateGridHeaders(this._DataGridView,true);
                    }
                    else
                    {
                        this.UpdateGridHeaders(this._DataGridView, false);
                    }
                    // CHP checks _ChaeButton and disables _QingdanButton, and _ChaeButton is
                    // disabled in every case, so the mode stays fixed for the red invoice.
                    bool flag10 = this._fpxx.ZyfpLx == ZYFP_LX.CHP;
                    if (flag10)
                    {
                        this._ChaeButton.Checked = true;
                        this._QingdanButton.Enabled = false;
                    }
                    this._ChaeButton.Enabled = false;
                    // GetInvoiceDetails returns either three entries or none, so the Length > 2
                    // test skips loading addresses and bank accounts when no row was found.
                    string[] array = this.GetInvoiceDetails(fpxx.gfsh, false);
                    bool flag11 = array.Length > 2;
                    if (flag11)
                    {
                        this.LoadBuyerAddresses(array[1]);
                        this.LoadBuyerBankAccounts(array[2]);
                    }
                    // After the rows are shown, the name and category combos, the grid and the row
                    // buttons are locked; the return skips the error branch below.
                    this._ShowDataGridMxxx(this._DataGridView);
                    this.ProductNameCombo.Edit = EditStyle.CANTEDIT;
                    this.ProductCategoryCombo.Edit = EditStyle.CANTEDIT;
                    this._DataGridView.ReadOnly = true;
                    this._AddRowButton.Enabled = false;
                    this._DelRowButton.Enabled = false;
                    this._spmcBt.Visible = false;
                    return;
                }
                MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                this.ResetInvoiceForm(false);
            }
        }

        /// <summary>
        /// Queries a public service with the tax number and returns the 职务, 性别 and 备注 fields of the
        /// first row, in that order. It returns an empty array when the result is null or empty,
        /// the first item is not a DataTable, or the table has no rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] GetInvoiceDetails(string taxNumber, bool useAlternate)
        {
            List<string> list = new List<string>();
            object[] array = null;
            if (useAlternate)
            {
                array = ServiceFactory.InvokePubService("静态工具jk", new object[]
                {
                    taxNumber,
                    1,
                    "静态工具kj"
                });
            }
            else
            {
                array = ServiceFactory.InvokePubService("静态工具jk", new object[]
                {
                    taxNumber,
                    1,
                    "静态工具kj"
                });
            }
            bool flag = array != null && array.Length > 0;
            if (flag)
            {
                DataTable dataTable = array[0] as DataTable;
                bool flag2 = dataTable != null && dataTable.Rows.Count > 0;
                if (flag2)
                {
                    list.Add(dataTable.Rows[0]["职务"].ToString());
                    list.Add(dataTable.Rows[0]["性别"].ToString());
                    list.Add(dataTable.Rows[0]["备注"].ToString());
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Checks the blue invoice that the red one refers to and returns false after showing a
        /// message if it must not be credited. A blueNumber that is not an integer skips the query
        /// and passes, e.g. "00012345" queries 12345 while "A1" passes unchecked, and a blue
        /// invoice the query does not find also passes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateRedInvoice(InvoiceType2 invoiceType, string blueCode, string blueNumber)
        {
            int num = 0;
            bool flag = !int.TryParse(blueNumber, out num);
            bool result;
            if (flag)
            {
                result = true;
            }
            else
            {
                InvoiceInfo fpxx = this.invoiceService.QueryInvoice(invoiceType, blueCode, num);
                bool flag2 = fpxx != null;
                if (flag2)
                {
                    // Rejected first if the buyer name or the buyer tax number is empty.
                    bool flag3 = fpxx.gfmc == "" || fpxx.gfsh == "";
                    if (flag3)
                    {
                        MessageManager.ShowMsgBox("静态工具kj");
                        result = false;
                        return result;
                    }
                    // Rejected when the amount je is below a fixed threshold; je must be a decimal
                    // string, since decimal.Parse throws on anything else.
                    bool flag4 = decimal.Parse(fpxx.je).CompareTo(decimal.Parse("静态工具kj")) < 0;
                    if (flag4)
                    {
                        MessageManager.ShowMsgBox("静态工具kj", new string[]
                        {
                            "静态工具kj"
                        });
                        result = false;
                        return result;
                    }
                    // Rejected last when zfbz is set on the blue invoice.
                    bool zfbz = fpxx.zfbz;
                    if (zfbz)
                    {
                        MessageManager.ShowMsgBox("静态工具kj", new string[]
                        {
                            "静态工具kj"
                        });
                        result = false;
                        return result;
                    }
                }
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Takes a history key from a public service called with no arguments, loads that invoice
        /// and then goes the same way as the file import.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSelectHistoryClick(object sender, EventArgs e)
        {
            ClearSavedInvoiceFields();
            hasSelectedFile = false;
            object[] array = ServiceFactory.InvokePubService("静态工具jk", null);
            bool flag = array != null && array.Length > 0;
            if (flag)
            {
                string text = array[0].ToString();
                // An empty key returns at once and leaves the red button and form as they are,
                // unlike a null or empty result array, which rolls back below.
                bool flag2 = text.Length <= 0;
                if (flag2)
                {
                    return;
                }
                InvoiceInfo fpxx = invoiceService.LoadInvoice(text);
                bool flag3 = fpxx != null && fpxx.bmbbbh == "";
                if (flag3)
                {
                    flbmOverride = true;
                }
                hasSelectedFile = true;
                bool flag4 = fpxx != null && (this._fpxx.ZyfpLx == ZYFP_LX.ZPZFP || this._fpxx.ZyfpLx == ZYFP_LX.ZPZXFP || this._fpxx.ZyfpLx == ZYFP_LX.ZPFDZFP || this._fpxx.ZyfpLx == ZYFP_LX.ZPFDZXFP);
                if (flag4)
                {
                    fpxx.zyfpLx = this._fpxx.ZyfpLx;
                }
                this.ApplyInvoice(fpxx);
                return;
            }
            this.RedInvoiceButton.Checked = false;
            this.flbmOverride = false;
            bool isRed = this._fpxx.IsRed;
            if (isRed)
            {
                this.ResetInvoiceForm(false);
            }
        }

        /// <summary>
        /// Returns false for a null redNumber without a message. Otherwise it asks the provider
        /// whether the number is issued, and on false or on an exception it shows a message naming
        /// redNumber; exceptions are also logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateRedNumber(string redNumber, InvoiceType2 invoiceType, bool silent)
        {
            bool result;
            bool flag = redNumber == null;
            if (flag)
            {
                result = false;
            }
            else
            {
                try
                {
                    bool flag2 = !this.invoiceService.IsInvoiceIssued(redNumber, invoiceType);
                    if (flag2)
                    {
                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), new string[]
                        {
                            redNumber
                        });
                        result = false;
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("静态工具kj" + ex.ToString());
                    MessageManager.ShowMsgBox("静态工具kj", new string[]
                    {
                        redNumber
                    });
                    result = false;
                    return result;
                }
                result = true;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRedButtonClick(object sender, EventArgs e)
        {
            // The _spmcBt Leave handler is detached for the whole method so the dialog and grid
            // rebuild cannot fire it; finally attaches it again.
            this._spmcBt.Leave -= this._spmcBt_leave;
            try
            {
                // For JSP the button only opens a menu below itself with the three sources, and
                // the menu items' handlers do the work.
                bool flag = base._fpxx.Fplx == InvoiceType2.JSFP;
                if (flag)
                {
                    ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
                    contextMenuStrip.Items.AddRange(new ToolStripItem[]
                    {
                        this.ImportFileMenuItem,
                        this.SelectHistoryMenuItem,
                        this.historyDataMenuItem
                    });
                    contextMenuStrip.Show(this, new Point(this.RedInvoiceButton.Bounds.X, this.RedInvoiceButton.Bounds.Bottom));
                }
                else
                {
                    this.ClearSavedInvoiceFields();
                    // Clicking while unchecked starts a red invoice through the verification
                    // dialog; clicking while checked clears it in the else branch.
                    bool flag2 = !this.RedInvoiceButton.Checked;
                    if (flag2)
                    {
                        this.RedInvoiceButton.Checked = true;
                        // The dialog gets the form's subtype. After OK, selectedInvoice may still
                        // be null, and then only the dialog's blue code and number are used.
                        InvoiceVerifyForm verifyForm = new InvoiceVerifyForm(this._fpxx.Fplx);
                        verifyForm.mixedInvoiceType = this._fpxx.ZyfpLx;
                        bool flag3 = verifyForm.ShowDialog() == DialogResult.OK;
                        if (flag3)
                        {
                            this.ResetInvoiceForm(true);
                            InvoiceInfo selectedInvoice = verifyForm.selectedInvoice;
                            this.flbmOverride = false;
                            bool flag4 = selectedInvoice != null;
                            if (flag4)
                            {
                                // A null or empty bmbbbh both set _fpxx.Bmbbbh to "" and turn
                                // flbmOverride on.
                                bool flag5 = selectedInvoice.bmbbbh == null || selectedInvoice.bmbbbh == "";
                                if (flag5)
                                {
                                    this._fpxx.Bmbbbh = "";
                                    this.flbmOverride = true;
                                }
                                else
                                {
                                    this._fpxx.Bmbbbh = selectedInvoice.bmbbbh;
                                }
                                // lastAmount keeps the blue invoice's amount je on this path;
                                // every other path clears it.
                                this.lastAmount = selectedInvoice.je;
                                // The first 32 bytes of Invoice.TypeByte become the AES key and
                                // the next 16 bytes the IV, so TypeByte needs at least 48 bytes or
                                // Array.Copy throws. A timestamped text encrypted with them is
                                // passed to the Invoice constructor.
                                byte[] typeByte = BusinessObject.Invoice.TypeByte;
                                byte[] array = new byte[32];
                                Array.Copy(typeByte, 0, array, 0, 32);
                                byte[] array2 = new byte[16];
                                Array.Copy(typeByte, 32, array2, 0, 16);
                                byte[] array3 = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(" C#ceTestj: " + DateTime.Now.ToString("静态工具kj")), array, array2);
                                // This static flag is set on the Invoice type, not on one
                                // instance, before the blue invoice is built.
                                BusinessObject.Invoice.IsGfSqdFp_Static = false;
                                BusinessObject.Invoice invoice = new BusinessObject.Invoice(this._fpxx.Hsjbz, selectedInvoice, array3, null);
                                // The form's code, number and date are saved before _fpxx is
                                // replaced and copied back, so the red invoice keeps the form's
                                // own values.
                                string fpdm = this._fpxx.Fpdm;
                                string fphm = this._fpxx.Fphm;
                                string kprq = this._fpxx.Kprq;
                                BusinessObject.Invoice redInvoice = invoice.GetRedInvoice(this._fpxx.Hsjbz);
                                bool flag6 = redInvoice == null || invoice.GetCode() != "";
                                if (flag6)
                                {
                                    MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
                                }
                                if (redInvoice == null)
                                {
                                    return;
                                }
                                this._fpxx = redInvoice;
                                this._fpxx.Fpdm = fpdm;
                                this._fpxx.Fphm = fphm;
                                this._fpxx.Kprq = kprq;
                                // ZYFP invoices other than CHP take currentZyfpLx, and then a rate
                                // that parses to exactly 0.015 switches the subtype to YSFWZYFP,
                                // e.g. SLv "0.015" gives YSFWZYFP and "0.03" keeps the earlier
                                // subtype.
                                bool flag7 = this._fpxx.Fplx == InvoiceType2.ZYFP && this._fpxx.ZyfpLx != ZYFP_LX.CHP;
                                if (flag7)
                                {
                                    this._fpxx.SetZyfpLx(this.currentZyfpLx);
                                }
                                double num = 0.0;
                                bool flag8 = double.TryParse(this._fpxx.SLv, out num) && num == 0.015;
                                if (flag8)
                                {
                                    this._fpxx.SetZyfpLx(ZYFP_LX.YSFWZYFP);
                                }
                                this._fpxx.Gfmc = invoice.Gfmc;
                                this.SyncPartyInfoFromTaxCard();
                                this.ClearSellerAddress();
                                // The issuer comes from the logged-in user, while the reviewer and
                                // payee are copied from the blue invoice.
                                this._fpxx.Kpr = UserInfo.Yhmc;
                                this._fpxx.Fhr = selectedInvoice.fhr;
                                this._fpxx.Skr = selectedInvoice.skr;
                                // With no product lines the grid rows are cleared first, so
                                // _ShowDataGridMxxx does not leave old rows behind.
                                bool flag9 = this._fpxx.GetSpxxs().Count == 0;
                                if (flag9)
                                {
                                    this._DataGridView.Rows.Clear();
                                }
                                this.reset_fpxx(_fpxx.ZyfpLx == ZYFP_LX.YWZFP);
                                this._ShowDataGridMxxx(this._DataGridView);
                                this._spmcBt.Visible = false;
                                bool flag10 = this._DataGridView.Rows.Count > 0;
                                if (flag10)
                                {
                                    this._DataGridView.Rows[0].Cells[this._DataGridView.ColumnCount - 1].Selected = true;
                                }
                                // isAllZeroRate chooses which set of four combos gets locked, the
                                // same set SubmitProductRow reads.
                                bool flag11 = this.isAllZeroRate;
                                if (flag11)
                                {
                                    this.ProductNameAltCombo.Edit = EditStyle.CANTEDIT;
                                    this.ProductCategoryAltCombo.Edit = EditStyle.CANTEDIT;
                                    this.ProductUnitAltCombo.Edit = EditStyle.CANTEDIT;
                                    this.ProductQuantityAltCombo.Edit = EditStyle.CANTEDIT;
                                }
                                else
                                {
                                    this.ProductNameCombo.Edit = EditStyle.CANTEDIT;
                                    this.ProductCategoryCombo.Edit = EditStyle.CANTEDIT;
                                    this.ProductUnitCombo.Edit = EditStyle.CANTEDIT;
                                    this.ProductQuantityCombo.Edit = EditStyle.CANTEDIT;
                                }
                                // For YSFWZYFP the rate from _GetSLv is kept in cachedResult.
                                bool flag12 = this._fpxx.ZyfpLx == ZYFP_LX.YSFWZYFP;
                                if (flag12)
                                {
                                    this.cachedResult = this._GetSLv(this._fpxx.Fplx, "静态工具kj", 0);
                                }
                                this._ChaeButton.Enabled = false;
                            }
                            else
                            {
                                // With no invoice selected, the Tag of this grid column is cleared
                                // and lastAmount is reset.
                                this._DataGridView.Columns["静态工具kj"].Tag = null;
                                this.lastAmount = string.Empty;
                            }
                            // In both branches Bz is replaced by notes built from the dialog's
                            // blue code and number, and those are also stored as BlueFpdm and
                            // BlueFphm.
                            this._fpxx.Bz = NotesUtil.GetRedInvNotes(verifyForm.invoiceCode, verifyForm.invoiceNumber);
                            this._fpxx.BlueFpdm = verifyForm.invoiceCode;
                            this._fpxx.BlueFphm = verifyForm.invoiceNumber;
                            this.BindInvoiceToControls();
                            bool flag13 = this._fpxx.ZyfpLx == ZYFP_LX.CHP;
                            if (flag13)
                            {
                                this._ChaeButton.Checked = true;
                            }
                        }
                        else
                        {
                            this.ResetInvoiceForm(false);
                            this._DataGridView.Columns["静态工具kj"].Tag = null;
                        }
                    }
                    else
                    {
                        // Unchecking: clear flbmOverride, reset the form and clear the column Tag,
                        // the same as a cancelled dialog.
                        this.flbmOverride = false;
                        this.ResetInvoiceForm(false);
                        this._DataGridView.Columns["静态工具kj"].Tag = null;
                    }
                    bool flag14 = this._DataGridView.RowCount > 0;
                    if (flag14)
                    {
                        this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, 0];
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every exit, including after an exception caught above, so the Leave
                // handler is always attached again.
                this._spmcBt.Leave += this._spmcBt_leave;
            }
        }

        /// <summary>
        /// Appends an SLV for the current invoice type with BZFP and empty strings unless Contains
        /// already finds an equal item; inserting at Count adds it at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSlvItem()
        {
            int count = this.comboBox_SLV.Items.Count;
            SLV value = new SLV(this._fpxx.Fplx, ZYFP_LX.BZFP, "", "", "");
            bool flag = !this.comboBox_SLV.Items.Contains(value);
            if (flag)
            {
                this.comboBox_SLV.Items.Insert(count, value);
            }
        }

        /// <summary>
        /// Looks only at the last item and removes it when it is an SLV with an empty DataValue;
        /// earlier items are never touched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveEmptySlvItem()
        {
            bool flag = this.comboBox_SLV.Items.Count > 0;
            if (flag)
            {
                int num = this.comboBox_SLV.Items.Count - 1;
                SLV sLV = this.comboBox_SLV.Items[num] as SLV;
                bool flag2 = sLV != null && sLV.DataValue == "";
                if (flag2)
                {
                    this.comboBox_SLV.Items.RemoveAt(num);
                }
            }
        }

        /// <summary>
        /// The save button submits with is_save false, which selects the second service call in
        /// SubmitProductRow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSaveClick(object sender, EventArgs e)
        {
            this.SubmitProductRow(false);
        }

        /// <summary>
        /// Reads name, category, unit and quantity from the alternate combos when isAllZeroRate is
        /// set and from the main combos otherwise, then sends them as four objects to a public
        /// service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SubmitProductRow(bool is_save)
        {
            object[] array = new object[4];
            bool flag = this.isAllZeroRate;
            if (flag)
            {
                array[0] = this.ProductNameAltCombo.Text;
                array[1] = this.ProductCategoryAltCombo.Text;
                array[2] = this.ProductUnitAltCombo.Text;
                array[3] = this.ProductQuantityAltCombo.Text;
            }
            else
            {
                array[0] = this.ProductNameCombo.Text;
                array[1] = this.ProductCategoryCombo.Text;
                array[2] = this.ProductUnitCombo.Text;
                array[3] = this.ProductQuantityCombo.Text;
            }
            // For JSP a blank or whitespace-only category shows a message and nothing is sent.
            bool flag2 = this._fpxx.Fplx == InvoiceType2.JSFP && this.ProductCategoryCombo.Text.Trim() == "";
            if (flag2)
            {
                MessageManager.ShowMsgBox("静态工具kj");
            }
            else
            {
                bool flag3 = is_save;
                if (flag3)
                {
                    ServiceFactory.InvokePubService("静态工具jk", array);
                }
                else
                {
                    ServiceFactory.InvokePubService("静态工具jk", array);
                }
            }
        }
    }
}
