/*
 * Backs the entry screen for one invoice type by overriding grid and layout hooks of the base
 * InvoiceForm, and it keeps all invoice data in the shared _fpxx object. Grid events go one way: a
 * cell edit goes to the matching _fpxx setter, and moving to the rate column rebuilds comboBox_SLV
 * from the rates held in _fpxx. The red-invoice handler replaces _fpxx with a reversing invoice
 * built from the invoice picked in a verify dialog, then reloads the grid and fields from it. The
 * total labels and the buyer-publishing methods read back from _fpxx and from the buyer combos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Service;


namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_JS : InvoiceForm
    {
        #region Method

        #region DataGrid

        /// <summary>
        /// Asks for confirmation before deleting some lines, based on the row's FPHXZ value. For
        /// "3", "4" and "1" the user's Yes or No answer decides the result directly. For "5" a
        /// message is shown and deletion is always refused. Any other value, and an empty line
        /// list, fall through or return true without asking.
        /// </summary>
        protected override bool _CheckDelSPRow(CustomStyleDataGrid dataGrid)
        {
            if (dataGrid != null && dataGrid.CurrentRow != null && dataGrid.CurrentRow.Index > -1)
            {
                List<Dictionary<InvoiceItemField, string>> spxxs = null;
                // Because && binds tighter than ||, this takes the goods lines in every case
                // except one: when there is no _DataGridView_qd grid and Qdbz is set, the detail
                // lines from GetMxxxs are used instead.
                if (this._DataGridView_qd == null && !_fpxx.Qdbz || this._DataGridView_qd != null)
                {
                    spxxs = _fpxx.GetSpxxs();
                }
                else
                {
                    spxxs = _fpxx.GetMxxxs();
                }

                if (spxxs == null || spxxs.Count == 0)
                    return true;

                // The grid row index is used directly as the position in the chosen line list, so
                // grid rows and list entries must stay in the same order.
                Dictionary<InvoiceItemField, string> sp = spxxs[dataGrid.CurrentRow.Index];
                if (sp != null)
                {

                    string hzxx = sp[InvoiceItemField.FPHXZ];
                    if (hzxx == "3")
                    {
                        if (MessageManager.ShowMsgBox("INP-322509") == DialogResult.Yes)
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (hzxx == "4")
                    {
                        if (MessageManager.ShowMsgBox("INP-322510") == DialogResult.Yes)
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (hzxx == "1")
                    {
                        if (MessageManager.ShowMsgBox("INP-322515") == DialogResult.Yes)
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (hzxx == "5")
                    {
                        MessageManager.ShowMsgBox("INP-322521");
                        return false;
                    }
                }
            }
            return base._CheckDelSPRow(dataGrid);
        }

        protected override void _dataGridView_CurrentCellChanged(object sender, EventArgs e)
        {
            CustomStyleDataGrid dataGridView = (CustomStyleDataGrid)sender; //拿到控件

            if (dataGridView.CurrentCell != null)
            {
                //获取条目，列名
                int rowIndex = dataGridView.CurrentCell.RowIndex;
                DataGridViewColumn dgvc = dataGridView.CurrentCell.OwningColumn;
                Dictionary<InvoiceItemField, string> sp = _fpxx.GetSpxx(rowIndex);

                // Resets the dropdown to the general rate list for the invoice type on every cell
                // move. LoadSlvItems below narrows it only when the rate column itself gets focus.
                comboBox_SLV.Items.Clear();
                comboBox_SLV.Items.AddRange(GetSlvList(_fpxx.Fplx));


                //设置税率文本框文字
                if (rowIndex >= 0 && dataGridView.Rows[rowIndex].Cells["XSD_SL"].Value != null)
                {
                    // The handler is detached while Text is set, so showing the row's current rate
                    // does not fire the rate-change logic and write the rate back into the line.
                    comboBox_SLV.SelectedIndexChanged -= new EventHandler(_comboBox_SLV_SelectedIndexChanged);
                    comboBox_SLV.Text = dataGridView.Rows[rowIndex].Cells["XSD_SL"].Value.ToString();
                    comboBox_SLV.SelectedIndexChanged += new EventHandler(_comboBox_SLV_SelectedIndexChanged);
                }

                #region 加载税率下拉框

                // The row-specific list needs both a real data row (sp not null) and the XSD_SL
                // column, so new or header rows keep the general list.
                if (dgvc.Name.Equals("XSD_SL") && rowIndex > -1 && sp != null)
                {
                    LoadSlvItems(rowIndex);
                }
                #endregion
            }



            base._dataGridView_CurrentCellChanged(sender, e);
        }
        /// <summary>
        /// 加载税率下拉框
        /// </summary>
        /// <param name="rowIndex"></param>
        private void LoadSlvItems(int rowIndex)
        {
            // Builds the rate choices for one line by merging three sources: rates from the line's
            // YBHJE text via yhzc2slv, the authorized rates from GetSqSLv, and rates from GetSYSlv
            // for the line's XSSYHZC value. Duplicates are removed and the list is sorted from
            // high to low. A zero rate becomes one or more labelled entries instead of "0%".
            List<Dictionary<InvoiceItemField, string>> spxxs = _fpxx.GetSpxxs();
            Dictionary<InvoiceItemField, string> sp = spxxs[rowIndex];
            string ybhje = sp[InvoiceItemField.YBHJE];
            string xssyhzc = sp[InvoiceItemField.XSSYHZC];
            // When invoiceService.IsOnline() is true, the line's own YBHJE and XSSYHZC values are
            // ignored, so the list rests only on the authorized rates.
            if (invoiceService.IsOnline())
            {
                ybhje = "";
                xssyhzc = "";
            }
            string je = sp[InvoiceItemField.JE];



            bool containsysl = false;
            string slvs = "";
            slvs = _fpxx.GetSqSLv();

            // containsysl records whether any of these three marker entries is among the
            // authorized rates. It is later the only way a zero rate gets the "☆免税" entry apart
            // from the YBHJE text.
            string[] tss = slvs.Split(',');
            if (tss.Contains("1E-'")
               || tss.Contains("9E-5")
                || tss.Contains("-1E-'"))
            {
                containsysl = true;

            }


            string[] tss2 = GetSYSlv(xssyhzc, false);
            // An XSSYHZC value starting with "***" drops both the authorized and the GetSYSlv
            // rates and clears containsysl, leaving only what yhzc2slv gives.
            if (xssyhzc.StartsWith("***"))
            {
                tss = new string[0];
                tss2 = new string[0];
                containsysl = false;
            }
            List<string> slvMerge = new List<string>();
            slvMerge.AddRange(yhzc2slv(ybhje));
            slvMerge.AddRange(tss.ToList());
            slvMerge.AddRange(tss2.ToList());

            List<double> mergedlist = new List<double>();


            foreach (string test in slvMerge)
            {
                double ds = 0d;
                // Entries that fail double.TryParse are silently dropped here, so only numeric
                // texts reach the list.
                if (double.TryParse(test, out ds))
                {
                    mergedlist.Add(ds);
                }
            }
            // GroupBy keeps one copy of each distinct value. For example, "0.13", "0.06" and
            // "0.13" become 0.13 and 0.06, which the Sort and Reverse below turn into descending
            // order.
            mergedlist = mergedlist.GroupBy(p => p).Select(s => s.Key).ToList();
            comboBox_SLV.Items.Clear();
            List<Alritec.Fwkp.Fptk.Common.Forms.SLV> lst = new List<SLV>();
            if (_fpxx != null)
            {
                mergedlist.Sort();
                mergedlist.Reverse();
                foreach (double slv in mergedlist)
                {
                    double d = (double)slv;
                    if (d == 0)
                    {
                        // With isFlbm() false a zero rate always gives a single "免税" entry.
                        // Otherwise zero can give none or up to three entries, depending on what
                        // the YBHJE text contains and on containsysl. All of them carry "1E-'" as
                        // the data value.
                        if (!FLBM_lock.isFlbm())
                        {
                            lst.Add(new Alritec.Fwkp.Fptk.Common.Forms.SLV(InvoiceType2.JSFP, ZYFP_LX.FZYFP, "1E-'", "免税", "免税"));
                        }
                        else
                        {
                            if (ybhje.Contains("免税") || containsysl)
                            {
                                lst.Add(new Alritec.Fwkp.Fptk.Common.Forms.SLV(InvoiceType2.JSFP, ZYFP_LX.FZYFP, "1E-'", "☆免税", "☆免税"));
                            }
                            if (ybhje.Contains("免税"))
                            {
                                lst.Add(new Alritec.Fwkp.Fptk.Common.Forms.SLV(InvoiceType2.JSFP, ZYFP_LX.FZYFP, "1E-'", "免税", "免税"));
                            }
                            if (ybhje.Contains("不征收"))
                            {
                                lst.Add(new Alritec.Fwkp.Fptk.Common.Forms.SLV(InvoiceType2.JSFP, ZYFP_LX.FZYFP, "1E-'", "不征收", "不征收"));
                            }
                        }
                    }
                    else if (d == 0.015)//去除1.5%税率
                    {
                        continue;
                    }
                    else
                    {
                        // Shows the rate as a percentage, while the raw double text is kept as the
                        // data value. For example, 0.06 becomes "6%" with data value "0.06".
                        string slstr = (d * 100).ToString() + "%";
                        lst.Add(new Alritec.Fwkp.Fptk.Common.Forms.SLV(InvoiceType2.JSFP, ZYFP_LX.FZYFP, d.ToString(), slstr, slstr)); 
                    }
                }
            }
            comboBox_SLV.Items.AddRange(lst.ToArray());
        }

        /// <summary>
        /// Sends the edited cell's text to the _fpxx setter that matches the column position (0
        /// name through 7 tax). So reordering grid columns changes which field each column writes.
        /// </summary>
        protected override void _dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            CustomStyleDataGrid dataGridView = (CustomStyleDataGrid)sender;

            int dvrowindex = e.RowIndex;
            int dvcolumnindex = e.ColumnIndex;
            object value = dataGridView.Rows[dvrowindex].Cells[dvcolumnindex].Value;
            string str = (value == null) ? "" : value.ToString();
            bool ret = false;
            switch (dvcolumnindex)
            {
                case 0:
                    // A blank name or one that is only "***" is stored as empty.
                    if (str.Trim() == "" || str.Trim() == "***")
                    {
                        str = "";
                    }
                    ret = _fpxx.SetSpmc(dvrowindex, str);
                    if (this.IsReadOnlyMode)
                    {
                        // In read-only mode, setting a name also forces the unit to "项".
                        _fpxx.SetJLdw(dvrowindex, "项");
                    }
                    break;
                case 1:
                    ret = _fpxx.SetGgxh(dvrowindex, str);
                    break;
                case 2:
                    ret = _fpxx.SetJLdw(dvrowindex, str);
                    break;
                case 3:
                    ret = _fpxx.SetSL(dvrowindex, str);
                    break;
                case 4:
                    ret = _fpxx.SetDj(dvrowindex, str);
                    break;
                case 5:
                    ret = _fpxx.SetJe(dvrowindex, str);
                    break;
                case 6:
                    ret = _fpxx.SetSLv(dvrowindex, str);
                    break;
                case 7:
                    ret = _fpxx.SetSe(dvrowindex, str);
                    break;
                default:
                    break;
            }
            // On failure, the setter's code and parameters left in _fpxx produce the error
            // message.
            if (!ret)
            {
                Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
            }

            // cellEndEdit keeps the setter's outcome so the base handler can act on whether the
            // edit was accepted.
            this.cellEndEdit = ret;
            base._dataGridView_CellEndEdit(sender, e);

        }

        protected override void _SetHzxx()
        {
            fieldLabel12.Text = "合计税额:" + _fpxx.GetHjSe();
            fieldLabel11.Text = "价税合计:" + _fpxx.GetHjJeHs();
            // The amount without tax is derived as total including tax minus total tax, for
            // example 113.00 - 13.00 = 100.00. Both getters must return text that decimal.Parse
            // accepts.
            differenceLabel.Text = "合计金额:" + (decimal.Subtract(decimal.Parse(_fpxx.GetHjJeHs()), decimal.Parse(_fpxx.GetHjSe())).ToString());
            chineseTotalLabel.Text = ToolUtil.RMBToDaXie(decimal.Parse(_fpxx.GetHjJeHs()));
        }

        protected override Dictionary<InvoiceType2, List<SLV>> _GetSLvList()
        {
            // Clears both the ZYFP and JSFP lists from the base, then refills only JSFP from the
            // authorized rates. ZYFP is returned empty, and nothing is added when GetSqSLv gives
            // an empty string.
            Dictionary<InvoiceType2, List<SLV>> dicts = base._GetSLvList();
            string slv = "";
            if (_fpxx != null)
            {
                slv = _fpxx.GetSqSLv();
                List<SLV> qylist = dicts[InvoiceType2.ZYFP];
                List<SLV> dklist = dicts[InvoiceType2.JSFP];
                qylist.Clear();
                dklist.Clear();
                if (!string.IsNullOrEmpty(slv))
                {
                    string[] tss = slv.Split(',');

                    List<string> mergedlist = new List<string>(tss);
                    // Sorts rate texts by numeric value, highest first, with nulls last. A text
                    // that does not parse compares as 0.
                    mergedlist.Sort(new Comparison<string>((str1, str2) =>
                    {
                        if (str1 == null)
                            if (str2 == null)
                                return 0;
                            else
                                return 1;
                        else if (str2 == null)
                            return -1;
                        else
                        {
                            double num1;
                            double.TryParse(str1, out num1);
                            double num2;
                            double.TryParse(str2, out num2);

                            return num2.CompareTo(num1);
                        }
                    }));
                    foreach (string test in mergedlist)
                    {
                        double d = 1;
                        if (double.TryParse(test, out d))
                        {
                            // Example: "0.03,0,0.13" yields "13%", "3%", then "☆免税", the zero rate
                            // with data value "1E-'". Non-zero entries keep the original text as
                            // the data value.
                            if (d == 0)

                            {
                                dklist.Add(new SLV(InvoiceType2.JSFP, ZYFP_LX.FZYFP, "1E-'", "☆免税", "☆免税"));
                            }
                            else
                            {
                                string slstr = (d * 100).ToString() + "%";
                                dklist.Add(new SLV(InvoiceType2.JSFP, ZYFP_LX.FZYFP, test, slstr, slstr));
                            }
                        }
                    }
                }
            }
            return dicts;
        }

        protected override string _SetReadOnlyColumns()
        {
            string colnames = base._SetReadOnlyColumns();
            // The rate column is left editable only on red invoices; for all others it joins the
            // comma-separated read-only list.
            if (!_fpxx.IsRed)
            {
                colnames += ",XSD_SL";
            }
            return colnames;
        }


        protected override bool _AddSpxx(int index)
        {
            bool list = base._AddSpxx(index);
            return list;
        }

        protected override bool _SpmcChangeError()
        {
            // A name-change error is reported only while isCancelled is set.
            if (this.isCancelled)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 窗口布局

        protected override void _InvoiceForm_Resize(object sender, EventArgs e)
        {
            if (this.centeredPanel != null)
            {
                // Centres the panel horizontally and keeps its vertical position. For example, a
                // width of 1000 and a panel of 800 give X = 100.
                this.centeredPanel.Location = new Point((this.Width - this.centeredPanel.Width) / 2, this.centeredPanel.Location.Y);
            }
        }
        #endregion

        private void OnOkClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #region 红字发票

        private void OnRedInvoiceClick(object sender, EventArgs e)
        {
            // The name button's Leave handler is detached for the whole switch and reattached in
            // finally, so it comes back even after the early return or an exception.
            _spmcBt.Leave -= new EventHandler(this._spmcBt_leave);
            try
            {
                // Only an unchecked button starts a red invoice. Clicking while checked goes to
                // the else branch, which resets WmForced and refreshes back to a normal invoice.
                if (!RedInvoiceButton.Checked)
                {
                    RedInvoiceButton.Checked = true;
                    InvoiceVerifyForm verifyForm = new InvoiceVerifyForm(_fpxx.Fplx);
                    verifyForm.mixedInvoiceType = _fpxx.ZyfpLx;
                    if (verifyForm.ShowDialog() == DialogResult.OK)
                    {
                        RefreshData(true);
                        InvoiceInfo blueInvoice = verifyForm.selectedInvoice;
                        WmForced = false;
                        if (blueInvoice != null)
                        {
                            // A source invoice without bmbbbh sets WmForced and clears the code
                            // version on the current invoice. Otherwise the source's version is
                            // carried over.
                            if (string.IsNullOrEmpty(blueInvoice.bmbbbh))
                            {
                                _fpxx.Bmbbbh = "";
                                WmForced = true;
                            }
                            else
                            {
                                _fpxx.Bmbbbh = blueInvoice.bmbbbh;
                            }
                            PendingNote = blueInvoice.je;

                            // The first 32 bytes of Invoice.TypeByte form the AES key and the next
                            // 16 the IV. They encrypt a fixed prefix joined with the current time,
                            // as UTF-16 bytes, into the token the Invoice constructor receives.
                            byte[] typeBytes = BusinessObject.Invoice.TypeByte;
                            byte[] key = new byte[32];
                            Array.Copy(typeBytes, 0, key, 0, 32);
                            byte[] iv = new byte[16];
                            Array.Copy(typeBytes, 32, iv, 0, 16);
                            byte[] token = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(string.Concat("<TOKEN_PREFIX>", DateTime.Now.ToString("<DATE_FORMAT>"))), key, iv);

                            BusinessObject.Invoice.IsGfSqdFp_Static = false;
                            BusinessObject.Invoice sourceInvoice = new BusinessObject.Invoice(true, blueInvoice, token, PrintTemplate);
                            // The current code, number and date are saved before _fpxx is
                            // replaced, then written onto the red invoice so it keeps this
                            // screen's numbering.
                            string fpdm = _fpxx.Fpdm;
                            string fphm = _fpxx.Fphm;
                            string kprq = _fpxx.Kprq;
                            BusinessObject.Invoice redInvoice = sourceInvoice.GetRedInvoice(true);
                            // Both a null result and any code other than "0000" count as failure:
                            // the message is shown and the screen goes back to a normal invoice.
                            if (redInvoice == null || sourceInvoice.GetCode() != "0000")
                            {
                                MessageManager.ShowMsgBox(sourceInvoice.GetCode(), sourceInvoice.Params);
                                RefreshData(false);
                                return;
                            }
                            _fpxx = redInvoice;
                            _fpxx.Fpdm = fpdm;
                            _fpxx.Fphm = fphm;
                            _fpxx.Kprq = kprq;
                            _fpxx.SetZyfpLx(SpecialInvoiceKind);
                            _fpxx.Gfmc = sourceInvoice.Gfmc;
                            ResetSellerInfo();
                            ClearSellerAddress();
                            _fpxx.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
                            _fpxx.Fhr = blueInvoice.fhr;
                            _fpxx.Skr = blueInvoice.skr;
                            // When the red invoice has no goods lines, leftover grid rows are
                            // cleared so no lines from the earlier invoice stay shown.
                            if (_fpxx.GetSpxxs().Count == 0)
                            {
                                _DataGridView.Rows.Clear();
                            }
                            reset_fpxx(false);
                            _ShowDataGridMxxx(_DataGridView);
                            _spmcBt.Visible = false;
                            if (_DataGridView.Rows.Count > 0)
                            {
                                _DataGridView.Rows[0].Cells[_DataGridView.ColumnCount - 5].Selected = true;
                            }
                            // Resetting each buyer combo's Edit to the default EditStyle changes
                            // how those fields are edited now that the buyer comes from the source
                            // invoice.
                            BuyerNameCombo.Edit = default(EditStyle);
                            BuyerTaxIdCombo.Edit = default(EditStyle);
                            BuyerAddressCombo.Edit = default(EditStyle);
                            BuyerBankCombo.Edit = default(EditStyle);
                        }
                        else
                        {
                            _DataGridView.Columns["XSD_SL"].Tag = null;
                            PendingNote = string.Empty;
                        }
                        // The note and the BlueFpdm/BlueFphm link are set from the verify form
                        // after any confirmed dialog, including when no invoice was selected.
                        _fpxx.Bz = NotesUtil.GetRedInvNotes(verifyForm.invoiceCode, verifyForm.invoiceNumber);
                        _fpxx.BlueFpdm = verifyForm.invoiceCode;
                        _fpxx.BlueFphm = verifyForm.invoiceNumber;
                        LoadAllFields();
                    }
                    else
                    {
                        RefreshData(false);
                        _DataGridView.Columns["XSD_SL"].Tag = null;
                    }
                }
                else
                {
                    WmForced = false;
                    RefreshData(false);
                    _DataGridView.Columns["XSD_SL"].Tag = null;
                }
                if (_DataGridView.RowCount > 0)
                {
                    // Moves focus to row 0 of the column fifth from the right, the same column
                    // selected after loading.
                    _DataGridView.CurrentCell = _DataGridView[_DataGridView.ColumnCount - 5, 0];
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _spmcBt.Leave += new EventHandler(this._spmcBt_leave);
            }
        }
        #endregion

        #region 税率下拉框空项

        private void AddEmptySlvItem()
        {
            // Appends an entry with empty value and labels at the end of the list, unless one that
            // compares equal is already present.
            int count = comboBox_SLV.Items.Count;
            SLV emptySlv = new SLV(_fpxx.Fplx, ZYFP_LX.FZYFP, "", "", "");
            if (!comboBox_SLV.Items.Contains(emptySlv))
            {
                comboBox_SLV.Items.Insert(count, emptySlv);
            }
        }

        private void RemoveEmptySlvItem()
        {
            // Looks only at the last item, which is where AddEmptySlvItem puts the empty entry. An
            // empty item anywhere else is left in place.
            if (comboBox_SLV.Items.Count > 0)
            {
                int lastIndex = comboBox_SLV.Items.Count - 1;
                SLV lastSlv = comboBox_SLV.Items[lastIndex] as SLV;
                if (lastSlv != null && lastSlv.DataValue == "")
                {
                    comboBox_SLV.Items.RemoveAt(lastIndex);
                }
            }
        }
        #endregion

        #region 购方信息发布

        private void OnPublishButtonClick(object sender, EventArgs e)
        {
            PublishSelectedItems(false);
        }

        private void PublishSelectedItems(bool primary)
        {
            // The order of name, tax ID, address and bank is the order the receiving service gets.
            object[] buyer = new object[4];
            buyer[0] = BuyerNameCombo.Text;
            buyer[1] = BuyerTaxIdCombo.Text;
            buyer[2] = BuyerAddressCombo.Text;
            buyer[3] = BuyerBankCombo.Text;
            // primary picks the first service name; the publish button always uses the second.
            if (primary)
            {
                ServiceFactory.InvokePubService("<PUBLISH_SERVICE_1>", buyer);
            }
            else
            {
                ServiceFactory.InvokePubService("<PUBLISH_SERVICE_2>", buyer);
            }
        }
        #endregion

        #endregion
    }
}
