/*
 * Loads a saved invoice into the shared _fpxx model, checks its goods lines, issues it on the tax
 * card, prints it and advances to the next invoice code and number. FetchInvoiceDetails asks a
 * public service which invoice to load, adjusts its lines and copies them into _fpxx. IssueInvoice
 * reads and edits _fpxx, encrypts the buyer name into the outgoing data, and on success calls
 * PrintInvoice, PostInvoiceToServer and ApplyIssuedNumbers in that order. The mouse handlers set
 * Can_print, which IssueInvoice reads to decide whether to set the billing date from the tax
 * clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Print;
using Alritec.Framework.Plugin.Core.Util;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.CheckQZD;
using Alritec.Framework.MainForm;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Crypto;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_JS : InvoiceForm
    {
        /// <summary>
        /// Replaces the form's contents with an invoice chosen through the public service.
        /// isCancelled is true while loading and set back to false on every exit.
        /// </summary>
        private void FetchInvoiceDetails(object sender, EventArgs e)
        {
            // Detaches the goods-name handlers so that filling the grid does not fire them. The
            // finally block attaches them again once, so they are never registered twice.
            this._spmcBt.Leave -= new EventHandler(this._spmcBt_leave);
            this._spmcBt.OnTextChanged -= new EventHandler(this._spmcBt_TextChanged);
            try
            {
                string mlt = ResourceStrings.StringTable.KKhhxK0eFw(6014);
                // The service gets the invoice type as a string and the special-invoice kind, and
                // is expected to return three values.
                object[] objs = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(mlt, new object[]{ BusinessObject.Invoice.FPLX2Str(this._fpxx.Fplx), this._fpxx.ZyfpLx });
                this.isCancelled = true;
                if (objs!=null && objs.Length==3)
                {
                    // An empty first value means nothing was chosen, so the form is left
                    // unchanged.
                    if (objs[0].Equals(""))
                    {
                        this.isCancelled = false;
                        return;
                    }
                    // objs[1] is the invoice code and objs[2] its number. int.Parse throws on a
                    // non-numeric number, and the catch below logs it.
                    InvoiceInfo fpxx = this.invoiceService.QueryInvoice(this._fpxx.Fplx, objs[1] as string, int.Parse(objs[2] as string));
                    if (fpxx != null)
                    {
                        string qtbh = string.Empty;
                        // Lines beyond six are refused unless the print template matches one
                        // particular value. The list flag is then cleared and the form is
                        // refreshed.
                        if (fpxx.Mxxx.Count > 6 && this._fpxx.dy_mb != ResourceStrings.StringTable.KKhhxK0eFw(24924))
                        {
                            MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(6086), new string[] {ResourceStrings.StringTable.KKhhxK0eFw(35868) });
                            this.isCancelled = false;
                            this.RefreshData(false);
                            this._fpxx.SetQdbz(false);
                            return;
                        }
                        for (int i = 0; i < fpxx.Mxxx.Count; i++)
                        {
                            // Trailing zeros are trimmed before the prefix test, so for example
                            // "1234000" is tested as "1234".
                            qtbh = fpxx.Mxxx[i][InvoiceItemField.Spmlbm].TrimEnd(new char[] { '0' });
                            // Lines whose trimmed category code has this prefix get fixed values
                            // in four fields: Fl, Spsm, Yhzcbs and Lslvbs.
                            if (qtbh.StartsWith(ResourceStrings.StringTable.KKhhxK0eFw(4960)))
                            {
                                fpxx.Mxxx[i][InvoiceItemField.Fl] = ResourceStrings.StringTable.KKhhxK0eFw(2720);
                                fpxx.Mxxx[i][InvoiceItemField.SPSM] = ResourceStrings.StringTable.KKhhxK0eFw(3416);
                                fpxx.Mxxx[i][InvoiceItemField.YHZCBS] = ResourceStrings.StringTable.KKhhxK0eFw(4916);
                                fpxx.Mxxx[i][InvoiceItemField.LSLVBS] = ResourceStrings.StringTable.KKhhxK0eFw(6214);
                            }
                            qtbh = string.Empty;
                        }
                        // Clears the current lines before copying, so the loaded invoice replaces
                        // the old one rather than adding to it.
                        this._fpxx.DelSpxxAll();
                        this._fpxx.CopyFpxx(fpxx);
                        if (isWM())
                        {
                            ShowInvoiceData(fpxx);
                        }
                        else
                        {
                            // With no coding-table version, the invoice is queried again. _fpxx
                            // then holds the lines as the service returns them, without the edits
                            // made in the loop above.
                            if (fpxx.bmbbbh == "" || fpxx.bmbbbh == null)
                            {
                                fpxx = this.invoiceService.QueryInvoice(this._fpxx.Fplx, objs[1] as string, int.Parse(objs[2] as string));
                                this._fpxx.DelSpxxAll();
                                this._fpxx.CopyFpxx(fpxx);
                                List<Dictionary<InvoiceItemField, string>> spxxList = this._fpxx.GetSpxxs();
                                for (int i = 0; i < spxxList.Count; i++)
                                {
                                    // Any line whose Xsyh equals this value stops the load, and
                                    // the form is reset the same way as for too many lines.
                                    if (spxxList[i][InvoiceItemField.XSYH] == ResourceStrings.StringTable.KKhhxK0eFw(6246))
                                    {
                                        MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(6086), new string[] {ResourceStrings.StringTable.KKhhxK0eFw(6252) });
                                        this.isCancelled = false;
                                        this.RefreshData(false);
                                        this._fpxx.SetQdbz(false);
                                        return;
                                    }
                                }
                                // The coding dialog edits _fpxx directly. Only OK keeps the loaded
                                // invoice; any other result resets the form.
                                Add_SPFLBM frmFLBM = new Add_SPFLBM(this._fpxx,false);
                                if (frmFLBM.ShowDialog() == DialogResult.OK)
                                {
                                    ShowInvoiceData(fpxx);
                                    this.isCancelled = false;
                                }
                                else
                                {
                                    this.isCancelled = false;
                                    this.RefreshData(false);
                                    this._fpxx.SetQdbz(false);
                                    return;
                                }
                            }
                            else
                            {
                                // When a version is present, reset_fpxx(false) runs before the
                                // data is shown.
                                base.reset_fpxx(false);
                                ShowInvoiceData(fpxx);
                            }
                        }
                    }
                }
                // Reached when the service returns something other than three values, or when the
                // query finds no invoice.
                this.isCancelled = false;
            }
            catch (Exception ex)
            {
                // Errors are only logged. The user gets no message and the form keeps whatever was
                // loaded before the failure.
                log.Error(ex.Message, ex);
                this.isCancelled = false;
            }
            finally
            {
                this._spmcBt.OnTextChanged += new EventHandler(this._spmcBt_TextChanged);
                this._spmcBt.Leave += new EventHandler(this._spmcBt_leave);
            }
        }

        /// <summary>
        /// Only ever sets the list flag; it never clears it. Nothing changes when Qdxx is null or
        /// empty.
        /// </summary>
        private void UpdateQdbzFlag(InvoiceInfo fpxx)
        {
            if (fpxx.Qdxx != null && fpxx.Qdxx.Count > 0)
            {
                this._fpxx.SetQdbz(true);
            }
        }

 
        /// <summary>
        /// Splits on Environment.NewLine, which is "\r\n" on Windows, drops empty pieces and joins
        /// the rest. "a\r\n\r\nb" becomes "ab", but a lone "\n" is kept. Null input throws.
        /// </summary>
        private string RemoveLineBreaks(string text)
        {
            string xsyf = text;
            string[] split = xsyf.Split(new string[] { System.Environment.NewLine }
                                    , StringSplitOptions.RemoveEmptyEntries);
            string newString = string.Join("", split);
            return newString;
        }

        /// <summary>
        /// Puts the notes prefix built from bzinfo and str at the front of the notes box text and
        /// returns the result. The box itself is not changed.
        /// </summary>
        private string MergeInvoiceNotes(string str,string bzinfo)
        {
            string result = notesTextBox.Text;
            string dkinvnotes = NotesUtil.GetDKInvNotes(bzinfo, str);
            // With no prefix to add, the existing text comes back unchanged.
            if (!string.IsNullOrEmpty(dkinvnotes))
            {
                if (result.Trim() == "")
                {
                    result = dkinvnotes;
                }
                else
                {
                    // Text that already starts with the new prefix is left alone, so running this
                    // again does not add a second copy.
                    if (!result.StartsWith(dkinvnotes))
                    {
                        string oldprefec;
                        string oldspceial_prefe;
                        // Splits the existing notes into an old prefix, special prefix and a flag.
                        // When the flag matches, the old prefix is rebuilt and replaced in place.
                        string old_qy = NotesUtil.GetDKQYFromInvNotes(result, out oldprefec, out oldspceial_prefe);
                        if (old_qy.Equals(ResourceStrings.StringTable.KKhhxK0eFw(4794)))
                        {
                            string old_DKInvNotes = NotesUtil.GetDKInvNotes(oldprefec, oldspceial_prefe);
                            result = result.Replace(old_DKInvNotes, dkinvnotes);
                        }
                        else
                        {
                            // Otherwise the new prefix and a separator go in front of the old
                            // text, which is kept whole.
                            result = dkinvnotes + ResourceStrings.StringTable.KKhhxK0eFw(9310) + result;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a notes message for str, or "" when str is null or empty or NotesUtil finds
        /// nothing.
        /// </summary>
        private string GetNotesInfo(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                int value = 0;
                // The mode passed to NotesUtil.GetInfo is 1 for ZYFP invoices and 0 for every
                // other type.
                if (this._fpxx.Fplx == InvoiceType2.ZYFP)
                    value = 1;
                string msg = NotesUtil.GetInfo(str, value, ResourceStrings.StringTable.KKhhxK0eFw(2774));
                if (msg != string.Empty)
                {
                    return msg;
                }
            }
            return "";
        }
        /// <summary>
        /// Uses the location stored by TrackMouseLocation rather than e.Location. Can_print is true
        /// only when the button is released over the print button's content area.
        /// </summary>
        private void OnPrintAreaMouseUp(object sender, MouseEventArgs e)
        {
            if (printButton.ContentRectangle.Contains(Mouse_Location) == false)
            {
                Can_print = false;
            }
            else
            {
                Can_print = true;
                // Commits the grid's pending edit and moves focus to the label, so the cell value
                // is in _fpxx before IssueInvoice reads it.
                base._CommitEditGrid();
                fieldLabel1.Focus();
            }
        }
        private void TrackMouseLocation(object sender, MouseEventArgs e)
        {
            Mouse_Location = e.Location;
        }
        /// <summary>
        /// Leaving the print area always clears Can_print, so a later issue is not treated as
        /// coming from a click there.
        /// </summary>
        private void OnPrintAreaLeave(object sender, EventArgs e)
        {
            Can_print = false;
        }

        /// <summary>
        /// Runs checks in a fixed order and returns at the first one that fails: empty lines,
        /// read-only category, red-invoice amount, line coding, goods names, buyer data, sales
        /// totals and buyer tax-number length. It then issues, prints, reports and moves to the
        /// next number.
        /// </summary>
        private void IssueInvoice(object sender, EventArgs e)
        {
            TaxCard card = TaxCardFactory.CreateTaxCard();
            DateTime taxtime = card.TaxClock;
            // The tax card's clock is read first. It becomes the billing date only when Can_print
            // is false and IsUploadDue accepts it.
            if (Can_print == false && this.invoiceService.IsUploadDue(taxtime))
            {
                this.invoiceService.SetBillingDate(taxtime);
            }
            if (_fpxx.GetSpxxs().Count == 0)
            {
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9318));
                return;
            }
            // _onlyShow skips these checks, as well as the card issue, validation and the
            // follow-up steps further down.
            if (!_onlyShow )
            {
                // In read-only mode a category must be chosen (SelectedIndex -1 means none).
                if (this.IsReadOnlyMode && categoryCombo.SelectedIndex == -1)
                {
                    MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(6876));
                    return;
                }
                // Only red JSFP invoices go through ValidateAmount.
                if (_fpxx.IsRed)
                {
                    if (_fpxx.Fplx == InvoiceType2.JSFP)
                    {
                        if (!this.ValidateAmount())
                        {
                            return;
                        }
                    }
                }
            }
           
            // In isWM mode every line has its coding fields cleared and Xsyh reset, and the
            // version is blanked, so no coding check applies.
            if (isWM())
            {
                _fpxx.Bmbbbh = "";
                int total = _fpxx.GetSpxxs().Count;
                for (int i = 0; i < total; i++)
                {
                    _fpxx.SetLslvbs(i, "");
                    _fpxx.SetYhsm(i, "");
                    _fpxx.SetXsyh(i, ResourceStrings.StringTable.KKhhxK0eFw(2720));
                    _fpxx.SetFlbm(i, "");
                    _fpxx.SetSpbh(i, "");
                }
            }
            else
            {
                List<Dictionary<InvoiceItemField, string>> SpxxList = _fpxx.GetSpxxs();
                int i = 0;
                while (i < SpxxList.Count)
                {
                    if (SpxxList[i][InvoiceItemField.XSYH] != ResourceStrings.StringTable.KKhhxK0eFw(2720) &&
                        SpxxList[i][InvoiceItemField.XSYH] != ResourceStrings.StringTable.KKhhxK0eFw(7596) &&
                        SpxxList[i][InvoiceItemField.XSYH] != ResourceStrings.StringTable.KKhhxK0eFw(6246))
                    {
                        i = i + 1;
                        continue;
                    }
                    else if (SpxxList[i][InvoiceItemField.Spmlbm] == "")
                    {
                        MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9382), new string[] { (i + 1).ToString() });
                        return;
                    }

                    i = i + 1;
                }
            }

            // Runs for every line in both modes. A goods name rejected by isXT stops the issue.
            List<Dictionary<InvoiceItemField, string>> spxxs = _fpxx.GetSpxxs();
            for (int i = 0; i < spxxs.Count; i++)
            {
                if (isXT(spxxs[i][InvoiceItemField.SPMC].ToString()))
                {
                    MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(35898));
                    return;
                }
                // Yhsm is cleared when Spsm has this value, and Xsyh is reset when Yhzcbs is
                // empty, so these fields stay consistent before GetFpData builds the data.
                if (spxxs[i][InvoiceItemField.SPSM] == ResourceStrings.StringTable.KKhhxK0eFw(2720))
                {
                    _fpxx.SetYhsm(i, "");
                }


                if (spxxs[i][InvoiceItemField.YHZCBS] == "")
                {
                    _fpxx.SetXsyh(i, ResourceStrings.StringTable.KKhhxK0eFw(2720));
                }
            }
            // GetFpData returns null when the data is invalid. The reason is then available from
            // GetCode and Params.
            InvoiceInfo fpdata = _fpxx.GetFpData();
            if (fpdata == null)
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                // For this code, Params[0] is a 1-based line number. For example "3" shows line
                // index 2 in the grid, and 0 shows nothing.
                if (_fpxx.GetCode() == ResourceStrings.StringTable.KKhhxK0eFw(9406))
                {
                    int wzIndex = int.Parse(_fpxx.Params[0]);
                    if (wzIndex > 0)
                        _ShowDataGrid(_DataGridView, _fpxx.GetSpxx(wzIndex - 1), wzIndex - 1);
                }
                return;
            }
            else
            {
                // Recomputes this season's and this month's totals and adds this invoice's amount,
                // before the card issue.
                if (card.IsQZD())
                {
                    CheckInvoiceQZD check = new CheckInvoiceQZD();
                    check.FPStatics();
                    check.FPStaticsByMonth();
                    // For example, a month total of 28000 plus je 2500 gives yf 30500, which is
                    // above 30000 and brings up the prompt. Only Yes goes on.
                    double sj = InvoiceQZD.AllFPCurrentSeasonTotalAmount1 + Convert.ToDouble(fpdata.je);
                    double yf = InvoiceQZD.AllFPCurrentMonthTotalAmount1 + Convert.ToDouble(fpdata.je);
                    // Logs the earlier totals by subtracting je back out, followed by je.
                    log.Error(ResourceStrings.StringTable.KKhhxK0eFw(9418) + (sj - Convert.ToDouble(fpdata.je)).ToString() + ResourceStrings.StringTable.KKhhxK0eFw(9452) + fpdata.je);
                    log.Error(ResourceStrings.StringTable.KKhhxK0eFw(9458) + (yf - Convert.ToDouble(fpdata.je)).ToString() + ResourceStrings.StringTable.KKhhxK0eFw(9452) + fpdata.je);
                    if (sj > 90000d || yf > 30000d)
                    {
                        DialogResult dr = MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9490), new string[] {
                            yf.ToString(),sj.ToString()
                        });
                        if (dr != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }
                // Buyer tax numbers of length 15, 17, 18 or 20 pass without a prompt. Any other
                // length, empty included, needs a Yes to continue.
                if (_fpxx.Gfsh.Length != 15 && _fpxx.Gfsh.Length != 17 && _fpxx.Gfsh.Length != 18 && _fpxx.Gfsh.Length != 20)
                {
                    DialogResult dr = MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9514), new string[] {
                        ResourceStrings.StringTable.KKhhxK0eFw(35922)
                    });
                    if (dr != DialogResult.Yes)
                    {
                        return;
                    }
                }
                // The key material comes from a fixed prefix plus the invoice code and number, so
                // each invoice number gets its own key and IV.
                string serectKey = ResourceStrings.StringTable.KKhhxK0eFw(6944) + _fpxx.Fpdm + _fpxx.Fphm;
                // The hash string is converted to UTF-16 bytes, two per character. It needs at
                // least 24 characters for the 48 bytes copied below, otherwise Array.Copy throws.
                byte[] bigArray = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(serectKey));
                // Bytes 0 to 31 are the AES key and bytes 32 to 47 the IV.
                byte[] key = new byte[32];
                Array.Copy(bigArray, 0, key, 0, 32);
                byte[] iv = new byte[16];
                Array.Copy(bigArray, 32, iv, 0, 16);
                // The local DateTime.Now, not the tax clock, is formatted and encrypted. Its
                // Base64 form is embedded with the buyer name.
                byte[] EncryptiontimeArray = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(System.DateTime.Now.ToString(ResourceStrings.StringTable.KKhhxK0eFw(1040))), key, iv);

                // fpdata.gfmc is replaced by Base64 of AES(Base64(encrypted time) + separator +
                // buyer name), before the data is written to the card.
                fpdata.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(Convert.ToBase64String(EncryptiontimeArray)
                    + ResourceStrings.StringTable.KKhhxK0eFw(6986) + _fpxx.Gfmc),key,iv));
                // When _onlyShow is set, the card issue and validation are skipped and the invoice
                // goes straight to printing.
                if (_onlyShow || this._fpxx.MakeCardInvoice(fpdata, false))
                {
                    this.log.Error(ResourceStrings.StringTable.KKhhxK0eFw(9582) + fpdata.retCode);
                    // Printing and the steps after it run only when ValidateInvoice accepts the
                    // issued data.
                    if (_onlyShow || this.invoiceService.ValidateInvoice(fpdata))
                    {
                        this.PrintInvoice(fpdata);

                        // The reviewer and payee names are saved as properties after printing.
                        PropertyUtil.SetValue(ResourceStrings.StringTable.KKhhxK0eFw(9604), this.ReviewerCombo.Text);
                        PropertyUtil.SetValue(ResourceStrings.StringTable.KKhhxK0eFw(9630), this.PayeeCombo.Text);
                        // A record is inserted only when customerName is not empty.
                        if (!_onlyShow && customerName != "")
                        {
                            FPDJHelper yk = new FPDJHelper();
                            yk.InsertYkdj(customerName, fpdata.xsdjbh);
                        }
                        // Posting happens only when online. PostInvoiceToServer shows its own
                        // result message.
                        if (!_onlyShow && this.invoiceService.IsOnline())
                        {
                            this.PostInvoiceToServer(fpdata);
                        }
                        if (!_onlyShow && this.autoPrintMenuItem.Checked)
                        {
                            this.PublishSelectedItems(true);
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9696));
                    }



                    // This runs after the card issue succeeds, whether or not validation passed,
                    // and moves to the next number or closes the form.
                    if (!_onlyShow)
                    {
                        if ( this.invoiceService.CanIssue(this._fpxx.Fplx))
                        {
                            // When the number just used equals JSFPJSelect.endnum, a new roll is
                            // chosen. Cancelling closes the form.
                            if (int.Parse(this._fpxx.Fphm) == JSFPJSelect.endnum)
                            {
                                JSFPJSelect jSFPJSelect = new JSFPJSelect(InvoiceType2.JSFP);
                                if (jSFPJSelect.ShowDialog() != DialogResult.OK)
                                {
                                    // Removing the handler first means the form closes without
                                    // running _InvoiceForm_FormClosing.
                                    this.FormClosing -= new FormClosingEventHandler(this._InvoiceForm_FormClosing);
                                    this.Close();
                                    return;
                                };
                            }
                            InvoiceType2 fpLx = this._fpxx.Fplx;
                            // A two-element result holds the next code and number, and the user
                            // confirms them before they are applied.
                            string[] startInfo = this.invoiceService.GetInvoiceCodes(fpLx);
                            if (startInfo != null && startInfo.Length == 2)
                            {
                                StartConfirmForm frm = new StartConfirmForm(this._fpxx.Fplx, startInfo);
                                if (frm.ShowDialog() == DialogResult.OK)
                                {
                                    this.ApplyIssuedNumbers(startInfo);
                                }
                                else
                                {
                                    this.FormClosing -= new FormClosingEventHandler(this._InvoiceForm_FormClosing);
                                    this.Close();
                                }
                            }
                            else
                            {
                                // With no next number, the form stays open only when the message
                                // equals this value.
                                string result = this.invoiceService.GetErrorCode();
                                MessageManager.ShowMsgBox(result);
                                if (result != ResourceStrings.StringTable.KKhhxK0eFw(5570))
                                {
                                    this.FormClosing -= new FormClosingEventHandler(this._InvoiceForm_FormClosing);
                                    this.Close();
                                }
                            }

                        }
                        else
                        {
                            // CanIssue refused further issuing, so the message is shown and the
                            // form always closes.
                            MessageManager.ShowMsgBox(this.invoiceService.GetErrorCode());
                            this.FormClosing -= new FormClosingEventHandler(this._InvoiceForm_FormClosing);
                            this.Close();
                        }
                    }
                }
                else
                {
                    // A card failure shows the error code. Codes with either prefix start an
                    // upload and close the form.
                    MessageManager.ShowMsgBox(this._fpxx.GetCode());
                    if (this._fpxx.GetCode().StartsWith(ResourceStrings.StringTable.KKhhxK0eFw(9720)) ||
                        this._fpxx.GetCode().StartsWith(ResourceStrings.StringTable.KKhhxK0eFw(9738)))
                    {
                        FormMain.CallUpload();
                        this.FormClosing -= new FormClosingEventHandler(this._InvoiceForm_FormClosing);
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the issued invoice as Base64-encoded XML. Success, failure and exceptions each
        /// show their own message, but an empty buffer shows nothing.
        /// </summary>
        private void PostInvoiceToServer(InvoiceInfo fpdata)
        {
            // An empty address stops the post with a message and no request is made.
            string url = PropertyUtil.GetValue(ResourceStrings.StringTable.KKhhxK0eFw(9840));
            if (url.Trim() == "")
            {
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(35938));
                return;
            }
            try
            {
                XmlProcessor xmlProc = new XmlProcessor();

                System.Xml.XmlDocument fpdj = xmlProc.CreateDKFPXml(fpdata);

                Alritec.Framework.Plugin.Core.Http.WebClient client = new Alritec.Framework.Plugin.Core.Http.WebClient();
                int statusCode = 0;

                byte[] buffer = ToolUtil.GetBytes(fpdj.OuterXml);
                if (buffer != null && buffer.Length > 0)
                {
                    string str = Convert.ToBase64String(buffer);
                    // statusCode is passed by ref and filled by the client. Zero is the only value
                    // treated as success below.
                    string result = client.Post(url, str, ref statusCode);
                    // A non-empty reply is Base64-decoded to text. Invalid Base64 throws and is
                    // reported as an exception.
                    if (result != null && result.Length > 0)
                    {
                        byte[] Result = Convert.FromBase64String(result);
                        result = ToolUtil.GetString(Result);
                    }
                    // statusCode is then reused for the parsed reply. For example, a status of 0
                    // with reply "1" counts as success, while "0" or any non-numeric text counts
                    // as failure.
                    if (statusCode == 0 && int.TryParse(result, out statusCode) && statusCode >= 1)
                    {
                        MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9890), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9914)});
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9890), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9922) });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from building the XML or from the request, shows this message and
                // is logged.
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9890), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9930) });
                log.Error(ex);
            }
        }

        /// <summary>
        /// Prints the issued invoice by type, code and number. Any print status outside two
        /// accepted values, or any exception, shows the same message.
        /// </summary>
        private void PrintInvoice(InvoiceInfo fpdata)
        {
            try
            {
                // int.Parse throws on a non-numeric number, and the catch reports it as a print
                // failure.
                FPPrint print = new FPPrint(BusinessObject.Invoice.FPLX2Str(this._fpxx.Fplx),
                    fpdata.fpdm, int.Parse(fpdata.fphm));
                print.Print(true);
                string msg = print.IsPrint;
                // print.IsPrint holds the result after Print(true). Only these two values count as
                // printed.
                if (msg != ResourceStrings.StringTable.KKhhxK0eFw(4794) && msg != ResourceStrings.StringTable.KKhhxK0eFw(9938))
                {
                    MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9950));
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ResourceStrings.StringTable.KKhhxK0eFw(9974) + ex.Message);
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9950));
            }
        }
        /// <summary>
        /// Loads the next code and number into _fpxx. startInfo must have at least two elements.
        /// </summary>
        private void ApplyIssuedNumbers(string[] startInfo)
        {
            this._fpxx.Fpdm = startInfo[0];
            this._fpxx.Fphm = startInfo[1];
            this.RefreshData(false);
            this._SetHsjxx(this._DataGridView, true);
            // Clears this column's Tag after the refresh.
            this._DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3860)].Tag = null;
            if (this._DataGridView.RowCount > 0)
            {
                // Needs at least five columns. The current cell moves to the fifth column from the
                // end and then to the first cell.
                this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 5, 0];
                this._DataGridView.CurrentCell = this._DataGridView[0, 0];
            }
            // The list button always ends up hidden.
            this._QingdanButton.Visible = true;
            this._QingdanButton.Visible = (false);
        }
    }
}
