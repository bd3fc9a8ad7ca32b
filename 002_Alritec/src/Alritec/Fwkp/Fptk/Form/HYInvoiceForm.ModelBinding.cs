/*
 * Binds a freight invoice form to an Invoice model and drives its lookups and paging. Thirteen
 * header controls each push their text into one model property through a TextChanged handler,
 * which copies back whatever value the model keeps. RefreshForm and LoadDrawerOptions unhook those
 * handlers before filling the controls and rehook them afterwards, so loading does not echo into
 * the model. LoadInvoice builds a fresh model from a queried InvoiceInfo and repaints the fields.
 * OnFormKeyDown either reuses LoadInvoice to step through DataRecords by SelectedIndex or, on
 * Enter, runs a customer lookup for the focused party combo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Fwkp.Print;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using log4net;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class HYInvoiceForm : DockForm
    {
        /// <summary>
        /// Refills the goods-name combo from the price service, using the combo's current text as
        /// the query; a null result leaves the previous list in place.
        /// </summary>
        private void OnSearchClick(object sender, EventArgs e)
        {
            string text = goodsNameCombo.Text;
            DataTable dataTable = QueryDataTable(text);
            if (dataTable != null)
            {
                goodsNameCombo.DataSource = dataTable;
            }
        }

        /// <summary>
        /// Returns the first element of the service reply as a DataTable. It returns null when the
        /// reply is null or empty, or when that element is not a DataTable, because the as-cast
        /// then yields null. The arguments 20 and "exclude" are passed through unchanged.
        /// </summary>
        private DataTable QueryDataTable(string text)
        {
            object[] source = ServiceFactory.InvokePubService("GetPrice", text, 20, "exclude");
            if (source != null && source.Length > 0)
            {
                DataTable result = source[0] as DataTable;
                return result;
            }
            return null;
        }

        /// <summary>
        /// Pairs each control with a model property by control, not by handler name:
        /// PrimaryCodeCombo feeds Gfmc and quantityText feeds Qyd_jy_ddd, for example. Each call
        /// adds another delegate, so every call here must be matched by one to
        /// UnsubscribeTextEvents or the handlers will run more than once per edit.
        /// </summary>
        private void SubscribeTextEvents()
        {
            PrimaryCodeCombo.OnTextChanged += new EventHandler(OnBuyerNameTextChanged);
            PrimaryNameCombo.OnTextChanged += new EventHandler(OnBuyerTaxNoTextChanged);
            SecondaryCodeCombo.OnTextChanged += new EventHandler(OnSellerNameTextChanged);
            SecondaryNameCombo.OnTextChanged += new EventHandler(OnSellerTaxNoTextChanged);
            TertiaryCodeCombo.OnTextChanged += new EventHandler(OnReviewerNameTextChanged);
            TertiaryNameCombo.OnTextChanged += new EventHandler(OnReviewerTaxNoTextChanged);
            categoryCombo.OnTextChanged += new EventHandler(OnDrawerTextChanged);
            cmbReviewer.OnTextChanged += new EventHandler(OnReviewerTextChanged);
            quantityText.TextChanged += new EventHandler(OnMemoTextChanged);
            remarkText.TextChanged += new EventHandler(OnPayeeTextChanged);
            noteText.TextChanged += new EventHandler(OnNoteTextChanged);
            phoneText.TextChanged += new EventHandler(OnClerkTextChanged);
            addressText.TextChanged += new EventHandler(OnCarrierUnitTextChanged);
        }

        /// <summary>
        /// Removing with a new delegate still works, because delegate equality compares the target
        /// and the method. Called before code writes model values into the controls.
        /// </summary>
        private void UnsubscribeTextEvents()
        {
            PrimaryCodeCombo.OnTextChanged -= new EventHandler(OnBuyerNameTextChanged);
            PrimaryNameCombo.OnTextChanged -= new EventHandler(OnBuyerTaxNoTextChanged);
            SecondaryCodeCombo.OnTextChanged -= new EventHandler(OnSellerNameTextChanged);
            SecondaryNameCombo.OnTextChanged -= new EventHandler(OnSellerTaxNoTextChanged);
            TertiaryCodeCombo.OnTextChanged -= new EventHandler(OnReviewerNameTextChanged);
            TertiaryNameCombo.OnTextChanged -= new EventHandler(OnReviewerTaxNoTextChanged);
            categoryCombo.OnTextChanged -= new EventHandler(OnDrawerTextChanged);
            cmbReviewer.OnTextChanged -= new EventHandler(OnReviewerTextChanged);
            quantityText.TextChanged -= new EventHandler(OnMemoTextChanged);
            remarkText.TextChanged -= new EventHandler(OnPayeeTextChanged);
            noteText.TextChanged -= new EventHandler(OnNoteTextChanged);
            phoneText.TextChanged -= new EventHandler(OnClerkTextChanged);
            addressText.TextChanged -= new EventHandler(OnCarrierUnitTextChanged);
        }

        /// <summary>
        /// Same pattern as the handlers below: store the text in the model, and if the property
        /// then holds a different value, show that value and put the caret at the end. Setting Text
        /// raises TextChanged again, so the handler re-enters and stops once the stored value
        /// equals the text.
        /// </summary>
        private void OnCarrierUnitTextChanged(object sender, EventArgs e)
        {
            string text = addressText.Text;
            invoice.Ccdw = text;
            if (invoice.Ccdw != text)
            {
                addressText.Text = invoice.Ccdw;
                addressText.SelectionStart = addressText.Text.Length;
            }
        }

        /// <summary>
        /// phoneText is stored in Czch, with the same write-back when the model keeps a different
        /// value.
        /// </summary>
        private void OnClerkTextChanged(object sender, EventArgs e)
        {
            string text = phoneText.Text;
            invoice.Czch = text;
            if (invoice.Czch != text)
            {
                phoneText.Text = invoice.Czch;
                phoneText.SelectionStart = phoneText.Text.Length;
            }
        }

        private void OnNoteTextChanged(object sender, EventArgs e)
        {
            string text = noteText.Text;
            invoice.Bz = text;
            if (invoice.Bz != text)
            {
                noteText.Text = invoice.Bz;
                noteText.SelectionStart = noteText.Text.Length;
            }
        }

        /// <summary>
        /// remarkText is stored in Yshwxx.
        /// </summary>
        private void OnPayeeTextChanged(object sender, EventArgs e)
        {
            string text = remarkText.Text;
            invoice.Yshwxx = text;
            if (invoice.Yshwxx != text)
            {
                remarkText.Text = invoice.Yshwxx;
                remarkText.SelectionStart = remarkText.Text.Length;
            }
        }

        private void OnMemoTextChanged(object sender, EventArgs e)
        {
            string text = quantityText.Text;
            invoice.Qyd_jy_ddd = text;
            if (invoice.Qyd_jy_ddd != text)
            {
                quantityText.Text = invoice.Qyd_jy_ddd;
                quantityText.SelectionStart = quantityText.Text.Length;
            }
        }

        /// <summary>
        /// PrimaryCodeCombo is the source for Gfmc. After a write-back, the caret move puts the
        /// caret after the last character, so typing continues at the end.
        /// </summary>
        private void OnBuyerNameTextChanged(object sender, EventArgs e)
        {
            string text = PrimaryCodeCombo.Text;
            invoice.Gfmc = text;
            if (invoice.Gfmc != text)
            {
                PrimaryCodeCombo.Text = invoice.Gfmc;
                PrimaryCodeCombo.SelectionStart = PrimaryCodeCombo.Text.Length;
            }
        }

        private void OnBuyerTaxNoTextChanged(object sender, EventArgs e)
        {
            string text = PrimaryNameCombo.Text;
            invoice.Gfsh = text;
            if (invoice.Gfsh != text)
            {
                PrimaryNameCombo.Text = invoice.Gfsh;
                PrimaryNameCombo.SelectionStart = PrimaryNameCombo.Text.Length;
            }
        }

        /// <summary>
        /// SecondaryCodeCombo feeds Shrmc, and SecondaryNameCombo below feeds Shrsh.
        /// </summary>
        private void OnSellerNameTextChanged(object sender, EventArgs e)
        {
            string text = SecondaryCodeCombo.Text;
            invoice.Shrmc = text;
            if (invoice.Shrmc != text)
            {
                SecondaryCodeCombo.Text = invoice.Shrmc;
                SecondaryCodeCombo.SelectionStart = SecondaryCodeCombo.Text.Length;
            }
        }

        private void OnSellerTaxNoTextChanged(object sender, EventArgs e)
        {
            string text = SecondaryNameCombo.Text;
            invoice.Shrsh = text;
            if (invoice.Shrsh != text)
            {
                SecondaryNameCombo.Text = invoice.Shrsh;
                SecondaryNameCombo.SelectionStart = SecondaryNameCombo.Text.Length;
            }
        }

        /// <summary>
        /// TertiaryCodeCombo feeds Fhrmc, and TertiaryNameCombo below feeds Fhrsh.
        /// </summary>
        private void OnReviewerNameTextChanged(object sender, EventArgs e)
        {
            string text = TertiaryCodeCombo.Text;
            invoice.Fhrmc = text;
            if (invoice.Fhrmc != text)
            {
                TertiaryCodeCombo.Text = invoice.Fhrmc;
                TertiaryCodeCombo.SelectionStart = TertiaryCodeCombo.Text.Length;
            }
        }

        private void OnReviewerTaxNoTextChanged(object sender, EventArgs e)
        {
            string text = TertiaryNameCombo.Text;
            invoice.Fhrsh = text;
            if (invoice.Fhrsh != text)
            {
                TertiaryNameCombo.Text = invoice.Fhrsh;
                TertiaryNameCombo.SelectionStart = TertiaryNameCombo.Text.Length;
            }
        }

        /// <summary>
        /// cmbReviewer writes Fhr. LoadDrawerOptions sets this combo's default text while the
        /// handler is unhooked, so that default reaches the model only on the next edit.
        /// </summary>
        private void OnReviewerTextChanged(object sender, EventArgs e)
        {
            string text = cmbReviewer.Text;
            invoice.Fhr = text;
            if (invoice.Fhr != text)
            {
                cmbReviewer.Text = invoice.Fhr;
                cmbReviewer.SelectionStart = cmbReviewer.Text.Length;
            }
        }

        /// <summary>
        /// categoryCombo writes Skr, and its default from LoadDrawerOptions likewise reaches the
        /// model only on the next edit.
        /// </summary>
        private void OnDrawerTextChanged(object sender, EventArgs e)
        {
            string text = categoryCombo.Text;
            invoice.Skr = text;
            if (invoice.Skr != text)
            {
                categoryCombo.Text = invoice.Skr;
                categoryCombo.SelectionStart = categoryCombo.Text.Length;
            }
        }

        /// <summary>
        /// Sets up a party combo as a two-column dropdown with widths 140 and 200 and no header
        /// row. It uses ByLike autocompletion with AutoIndex 0. The button click, autocomplete and
        /// selection events are routed to the three combo handlers.
        /// </summary>
        protected virtual void SetGfxxControl(AlritecMultiCombox alritecCmb, string showText)
        {
            alritecCmb.IsSelectAll = true;
            alritecCmb.buttonStyle = ButtonStyle.ComboxButton;
            alritecCmb.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "Column1", 140));
            alritecCmb.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "Column2", 200));
            alritecCmb.ShowText = showText;
            alritecCmb.DrawHead = false;
            alritecCmb.AutoIndex = 0;
            alritecCmb.OnButtonClick += OnComboDataRequested;
            alritecCmb.OnAutoComplate += OnComboSearch;
            alritecCmb.OnSelectValue += OnComboDropDownOpened;
            alritecCmb.AutoComplate = AutoComplateStyle.ByLike;
        }

        /// <summary>
        /// Builds one single-column table from the GetPayee list and uses that same instance as the
        /// data source for both categoryCombo and cmbReviewer, so a row change shows in both. Each
        /// combo is then set to its configured default, which is empty when unset. A null reply
        /// leaves both combos untouched. The handlers are unhooked, so the defaults are not written
        /// to the model here.
        /// </summary>
        private void LoadDrawerOptions()
        {
            object[] array = ServiceFactory.InvokePubService("GetPayee", null);
            if (array != null)
            {
                UnsubscribeTextEvents();
                DataTable dataTable = new DataTable();
                DataColumn column = new DataColumn("Column1");
                dataTable.Columns.Add(column);
                List<string> list = array[0] as List<string>;
                foreach (string item in list)
                {
                    dataTable.Rows.Add(item);
                }
                string value = PropertyUtil.GetValue("InvPayeeDefValue", "");
                categoryCombo.DataSource = dataTable;
                categoryCombo.Text = value;
                value = PropertyUtil.GetValue("InvRecheckerDefValue", "");
                cmbReviewer.DataSource = dataTable;
                cmbReviewer.Text = value;
                SubscribeTextEvents();
            }
        }

        /// <summary>
        /// Repaints every field from the current model with the write-back handlers unhooked, so
        /// the controls show exactly what the model holds. Any exception, such as an SLv that does
        /// not parse, is logged and ends the refresh.
        /// </summary>
        private void RefreshForm()
        {
            try
            {
                UnsubscribeTextEvents();
                ShowSellerFields();
                ShowBuyerFields();
                ShowMemoFields();
                categoryCombo.Text = invoice.Skr;
                cmbReviewer.Text = invoice.Fhr;
                // SLv is parsed as a fraction and shown as a whole percentage: "0.09" scales to 9
                // and formats with F0, so the combo shows "9%". Parsing uses the current culture.
                InvoiceTypeCombo.Text = (double.Parse(invoice.SLv) * 100.0).ToString("F0") + "%";
                SetModeHsjbz(invoice.Hsjbz);
                if (itemGrid.RowCount > 0)
                {
                    // Makes the bottom-right cell current so that the last item row is selected.
                    // This is skipped on an empty grid, where the index -1 would throw.
                    itemGrid.CurrentCell = itemGrid[itemGrid.ColumnCount - 1, itemGrid.RowCount - 1];
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            finally
            {
                SubscribeTextEvents();
            }
        }

        /// <summary>
        /// The read-only header values go to labels and a text box that have no write-back handler
        /// wired.
        /// </summary>
        private void ShowSellerFields()
        {
            lblxslx.Text = invoice.Fpdm;
            InvoiceNumberLabel.Text = invoice.Fphm;
            IssueDateLabel.Text = invoice.Kprq;
            remarkLabel.Text = invoice.Jqbh;
            sellerLabel.Text = invoice.Xfmc;
            buyerLabel.Text = invoice.Xfsh;
            noteLabel.Text = invoice.Zgswjg_dm;
            printerLabel.Text = invoice.Zgswjg_mc;
            taxLabel.Text = invoice.Kpr;
        }

        /// <summary>
        /// Fills the six party combos using the same control-to-property pairing as the text
        /// handlers.
        /// </summary>
        private void ShowBuyerFields()
        {
            PrimaryCodeCombo.Text = invoice.Gfmc;
            PrimaryNameCombo.Text = invoice.Gfsh;
            SecondaryCodeCombo.Text = invoice.Shrmc;
            SecondaryNameCombo.Text = invoice.Shrsh;
            TertiaryCodeCombo.Text = invoice.Fhrmc;
            TertiaryNameCombo.Text = invoice.Fhrsh;
        }

        private void ShowMemoFields()
        {
            quantityText.Text = invoice.Qyd_jy_ddd;
            remarkText.Text = invoice.Yshwxx;
            noteText.Text = invoice.Bz;
            phoneText.Text = invoice.Czch;
            addressText.Text = invoice.Ccdw;
        }

        /// <summary>
        /// Replaces the model with one built from the queried invoice and shows it. The first
        /// constructor argument is true only when the taxpayer setting equals "小规模纳税人"; a missing
        /// setting defaults to "一般纳税人", which gives false. A mode text of "查看" disables
        /// invalidation and shows the read-only hint; any other value enables invalidation. The
        /// tax-rate combo is switched to DropDown so it can display a formatted rate that is not in
        /// its list, then disabled.
        /// </summary>
        private void LoadInvoice(InvoiceInfo fpxx, string text)
        {
            string value = PropertyUtil.GetValue("VATTaxpayer", "一般纳税人");
            byte[] typeByte = BusinessObject.Invoice.TypeByte;
            byte[] array = new byte[32];
            // Bytes 0 to 31 and 32 to 47 of Invoice.TypeByte go into separate buffers, which are
            // passed as the second and third arguments of AES_Crypt.Encrypt. TypeByte must hold at
            // least 48 bytes or Array.Copy throws.
            Array.Copy(typeByte, 0, array, 0, 32);
            byte[] array2 = new byte[16];
            Array.Copy(typeByte, 32, array2, 0, 16);
            // The encrypted input includes the time to the second, with a 12-hour hour field, so
            // calls made in different seconds give different key bytes.
            byte[] key = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("InvoiceMainForm.SelectInvoice" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss")), array, array2);
            // This is a static member, so resetting it applies to the Invoice type as a whole, not
            // only to the instance built next.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            invoice = new BusinessObject.Invoice(value == "小规模纳税人", fpxx, key, null);
            ApplyInvoiceCode(fpxx.fplx, fpxx.fpdm);
            Text = "查看发票";
            ShowSellerFields();
            ShowBuyerFields();
            ShowMemoFields();
            cmbReviewer.Text = fpxx.fhr;
            categoryCombo.Text = fpxx.skr;
            InvoiceTypeCombo.DropDownStyle = ComboBoxStyle.DropDown;
            InvoiceTypeCombo.Text = Convert.ToString(SlListGetTag(invoice.SLv, 0));
            // string.Equals here is an ordinal, case-sensitive comparison, and a null mode text
            // throws.
            bool flag = text.Equals("查看");
            btnInvalidate.Enabled = !flag;
            readOnlyHint.Visible = flag;
            RefreshTotals();
            SetModeHsjbz(invoice.Hsjbz);
            InvoiceTypeCombo.Enabled = false;
        }

        /// <summary>
        /// Moves the grid's hosted "Column1" combo over the current row's cell, but only when the
        /// event concerns the column named "Column1". Other columns and a missing combo are
        /// ignored. A current cell is required, because its row index is read without a null check.
        /// The false argument returns the full cell rectangle rather than one clipped to the
        /// visible area.
        /// </summary>
        private void PositionEditorOverCell(DataGridViewColumnEventArgs e)
        {
            DataGridViewColumn column = e.Column;
            AlritecMultiCombox alritecMultiCombox = itemGrid.Controls["Column1"] as AlritecMultiCombox;
            if (column != null && column.Name.Equals("Column1"))
            {
                int columnIndex = column.Index;
                int rowIndex = itemGrid.CurrentCell.RowIndex;
                Rectangle cellDisplayRectangle = itemGrid.GetCellDisplayRectangle(columnIndex, rowIndex, false);
                if (alritecMultiCombox != null)
                {
                    alritecMultiCombox.Left = cellDisplayRectangle.Left;
                    alritecMultiCombox.Top = cellDisplayRectangle.Top;
                    alritecMultiCombox.Width = cellDisplayRectangle.Width;
                    alritecMultiCombox.Height = cellDisplayRectangle.Height;
                }
            }
        }

        /// <summary>
        /// When closeConfirmed is set, PageDown and PageUp move SelectedIndex through DataRecords
        /// and reload the invoice. Otherwise only Enter is handled, as a customer lookup.
        /// </summary>
        private void OnFormKeyDown(object sender, KeyEventArgs args)
        {
            Keys keyCode = args.KeyCode;
            if (closeConfirmed)
            {
                bool flag = false;
                // Example: with three records and SelectedIndex 2, PageDown shows the last-invoice
                // tip for two seconds and returns without reloading. From index 1 it moves to 2
                // and reloads.
                if (keyCode == Keys.PageDown)
                {
                    if (SelectedIndex < DataRecords.Count - 1)
                    {
                        SelectedIndex++;
                        toolTip.Hide(invoiceCodeLabel);
                    }
                    else
                    {
                        toolTip.Show("已经是最后一张快捷发票！", invoiceCodeLabel, new Point(0, 55), 2000);
                        return;
                    }
                    flag = true;
                    toolTip.Show("下一张发票", invoiceCodeLabel, new Point(0, 55));
                }
                if (keyCode == Keys.PageUp)
                {
                    if (SelectedIndex > 0)
                    {
                        SelectedIndex--;
                        toolTip.Hide(invoiceCodeLabel);
                    }
                    else
                    {
                        toolTip.Show("已经是第一张快捷发票！", invoiceCodeLabel, new Point(0, 55), 2000);
                        return;
                    }
                    flag = true;
                    toolTip.Show("上一张发票", invoiceCodeLabel, new Point(0, 55));
                }
                // Each record is read as follows: [0] is the type text, [1] and [2] (parsed as an
                // int) are the query arguments, and [3] is the mode text for LoadInvoice. Only the
                // XHHZD type is reloaded in place. Any other type closes the form with
                // DialogResult.Ignore.
                if (flag)
                {
                    string[] array = DataRecords[SelectedIndex];
                    InvoiceType2 fPLX = BusinessObject.Invoice.ParseFPLX(array[0]);
                    if (fPLX == InvoiceType2.XHHZD)
                    {
                        invoiceDetail = invoiceService.QueryInvoice(fPLX, array[1], int.Parse(array[2]));
                        // Rows are cleared first so that items of the previous invoice do not
                        // remain under the new header.
                        itemGrid.Rows.Clear();
                        LoadInvoice(invoiceDetail, array[3]);
                        // Hides the next/previous tip once the new invoice is shown.
                        toolTip.Hide(invoiceCodeLabel);
                    }
                    else
                    {
                        base.DialogResult = DialogResult.Ignore;
                        Close();
                    }
                }
            }
            else
            {
                if (keyCode == Keys.Return)
                {
                    try
                    {
                        // The lookup runs only from the six party combos; Enter elsewhere does
                        // nothing here. Errors from the service or from FillComboPair are logged,
                        // not raised.
                        if (PrimaryCodeCombo.Focused || PrimaryNameCombo.Focused || SecondaryCodeCombo.Focused || SecondaryNameCombo.Focused || TertiaryCodeCombo.Focused || TertiaryNameCombo.Focused)
                        {
                            AlritecMultiCombox alritecMultiCombox = GetFocusedTextBox();
                            string serivceName = "SelectFPKHCustomerFromInputCode";
                            object[] parameters = new object[3]
                            {
                            alritecMultiCombox.Text,
                            1,
                            "exclude"
                            };
                            object[] customerInfos = ServiceFactory.InvokePubService(serivceName, parameters);
                            FillComboPair(sender, customerInfos);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first focused party combo in a fixed order, or null when none has focus.
        /// OnFormKeyDown calls it only after checking that one of them is focused.
        /// </summary>
        private AlritecMultiCombox GetFocusedTextBox()
        {
            AlritecMultiCombox result = null;
            if (PrimaryCodeCombo.Focused)
            {
                result = PrimaryCodeCombo;
            }
            else if (PrimaryNameCombo.Focused)
            {
                result = PrimaryNameCombo;
            }
            else if (SecondaryCodeCombo.Focused)
            {
                result = SecondaryCodeCombo;
            }
            else if (SecondaryNameCombo.Focused)
            {
                result = SecondaryNameCombo;
            }
            else if (TertiaryCodeCombo.Focused)
            {
                result = TertiaryCodeCombo;
            }
            else if (TertiaryNameCombo.Focused)
            {
                result = TertiaryNameCombo;
            }

            return result;
        }

        /// <summary>
        /// A mouse press on the panel ends any grid edit before moving focus onto the invoice code
        /// label. This commits a pending cell value and takes focus away from the grid and the
        /// combos.
        /// </summary>
        private void OnPanelMouseDown(object sender, MouseEventArgs args)
        {
            CommitGridEdit();
            invoiceCodeLabel.Focus();
        }
    }
}
