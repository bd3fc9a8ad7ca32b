/*
 * Specialises the base invoice form for VAT invoices by overriding its grid hooks. When the
 * current cell moves, the tax-rate combo box is rebuilt from the invoice object _fpxx.
 * FillSlvComboBox merges three sources into one descending list of SLV entries with no duplicates:
 * the authorised rates, the rates tied to the classification code and the rates from the
 * preferential-policy text. Deleting a row first checks the line kind of the current row, then
 * asks for confirmation or refuses. Edited cells are written back through the _fpxx setter that
 * matches their column index, and the totals and goods-list dialog are driven from the same _fpxx.
 */
namespace Alritec.Fwkp.Fptk.Form
{
    using Alritec.Fwkp.BusinessObject;
    using Alritec.Fwkp.Fptk.Common.Forms;
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Framework.Plugin.Core.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Returns true to allow deleting the current row and false to keep it. Rows whose line
        /// kind is not one of the four special kinds fall through to the base check. A null or
        /// empty list of lines allows deletion at once.
        /// </summary>
        protected override bool _CheckDelSPRow(CustomStyleDataGrid dataGrid)
        {
            if (dataGrid != null && dataGrid.CurrentRow != null && dataGrid.CurrentRow.Index > -1)
            {
                List<Dictionary<InvoiceItemField, string>> spxxs = null;
                // The lines come from GetSpxxs when a goods-list grid exists, or when none exists
                // and the invoice has no list flag. Only a list-flagged invoice without that grid
                // reads GetMxxxs. The grid row index is then used directly as an index into that
                // list, so grid rows must match list entries one to one.
                if (base._DataGridView_qd == null && !_fpxx.Qdbz || base._DataGridView_qd != null)
                {
                    spxxs = _fpxx.GetSpxxs();
                }
                else
                {
                    spxxs = _fpxx.GetMxxxs();
                }
                if (spxxs == null || spxxs.Count == 0) return true;
                Dictionary<InvoiceItemField, string> dictionary = spxxs[dataGrid.CurrentRow.Index];
                if (dictionary != null)
                {
                    string str = dictionary[InvoiceItemField.FPHXZ];
                    // Line kinds are compared against the enum member's ToString, so the FPHXZ
                    // field holds the member name as text.
                    if (str == FPHXZ.FPHXZ_QDZK.ToString())
                    {
                        // Three of the kinds ask for confirmation and allow deletion only on Yes.
                        // The fourth kind below only shows a message and always blocks deletion.
                        if (MessageManager.ShowMsgBox("ФњвЊЩОГ§етЬѕКьзжааУДЃП") == DialogResult.Yes)
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (str == FPHXZ.FPHXZ_QDZK_BTYZH.ToString())
                    {
                        if (MessageManager.ShowMsgBox("ФњвЊЩОГ§етЬѕДЙЯђзжааБЛЭГвЛеўКХЪЕЯнЖдВПЗжУДЃП") == DialogResult.Yes)
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (str == FPHXZ.FPHXZ_DiJiaKouChu.ToString())
                    {
                        if (MessageManager.ShowMsgBox("ФњвЊЩОГ§етЬѕЕЧМЧЕФПлГ§ЯюУДЃП") == DialogResult.Yes)
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (str == FPHXZ.FPHXZ_YiJiaKouChu.ToString())
                    {
                        MessageManager.ShowMsgBox("2.0°цПЊЦБНчУцВЛвЊВНВЛФмЩОГ§1ЛђЖржжОйОпЕўМгЕтЬѕУћЯюЃЌЧыБЃГжОпЕўЖдгІ");
                        return false;
                    }
                }
            }
            return base._CheckDelSPRow(dataGrid);
        }

        /// <summary>
        /// Rebuilds the rate combo box for the newly focused cell. The SelectedIndexChanged handler
        /// is removed first, so clearing and refilling Items and setting Text do not fire it. It is
        /// added back after the base handler on every path, including when no cell is current.
        /// </summary>
        protected override void _dataGridView_CurrentCellChanged(object sender, EventArgs e)
        {
            comboBox_SLV.SelectedIndexChanged -= new EventHandler(this._comboBox_SLV_SelectedIndexChanged);
            CustomStyleDataGrid grid = (CustomStyleDataGrid)sender;
            if (grid.CurrentCell != null)
            {
                int currentCellRow = grid.CurrentCell.RowIndex;
                DataGridViewColumn owningColumn = grid.CurrentCell.OwningColumn;
                comboBox_SLV.Visible = true;
                Dictionary<InvoiceItemField, string> dictionary = _fpxx.GetSpxx(currentCellRow);
                comboBox_SLV.Items.Clear();
                // The combo box is first filled with the generic list for the invoice type and
                // then shows the row's current rate text. Only when the focus is on the Slv column
                // is that list replaced by the row-specific one from FillSlvComboBox.
                comboBox_SLV.Items.AddRange(GetSlvList(_fpxx.Fplx));
                if ((currentCellRow >= 0) && (grid.Rows[currentCellRow].Cells["Slv"].Value != null))
                {
                    this.comboBox_SLV.Text = grid.Rows[currentCellRow].Cells["Slv"].Value.ToString();
                }
                if (owningColumn.Name.Equals("Slv") && (currentCellRow > -1) && (dictionary != null))
                {
                    FillSlvComboBox(currentCellRow);
                }              
                // For this invoice type, items matching one of the three fixed labels, or the
                // empty entry on a non-red TDYH invoice, are stripped. num2 counts the matches,
                // num3 is the index of the first one, and RemoveAt(num3) is repeated num2 times.
                // For example, items [17%, 13%, X, Y] where X and Y match give num2 = 2 and num3 =
                // 2, and two removals at index 2 leave [17%, 13%].
                if (this._fpxx.Fplx == InvoiceType2.ZYFP)
                {
                    int num2 = 0;
                    foreach (object obj2 in this.comboBox_SLV.Items)
                    {
                        if ((((obj2.ToString() == "ВЛЙщДЋ") || (obj2.ToString() == "СуЫЈТЪ")) || (obj2.ToString() == "УтЫЈ")) || (!this._fpxx.IsRed && (obj2.ToString() == "") && this._fpxx.ZyfpLx == ZYFP_LX.TDYH))
                        {
                            num2++;
                        }
                    }
                    int num3 = 0;
                    foreach (object obj3 in this.comboBox_SLV.Items)
                    {
                        if ((((obj3.ToString() == "ВЛЙщДЋ") || (obj3.ToString() == "СуЫЈТЪ")) || (obj3.ToString() == "УтЫЈ")) || (!this._fpxx.IsRed && (obj3.ToString() == "") && this._fpxx.ZyfpLx == ZYFP_LX.TDYH))
                        {
                            break;
                        }
                        num3++;
                    }
                    for (int i = 0; i < num2; i++)
                    {
                        this.comboBox_SLV.Items.RemoveAt(num3);
                    }
                }               
            }
            base._dataGridView_CurrentCellChanged(sender, e);
            comboBox_SLV.SelectedIndexChanged += new EventHandler(this._comboBox_SLV_SelectedIndexChanged);
        }

        /// <summary>
        /// Builds the SLV entries offered for one row of the GetSpxxs list and, as a side effect,
        /// sets isReadOnly and firstSlvIsExempt. Returns without changing anything when _fpxx is
        /// null. rowIndex must be a valid index into that list.
        /// </summary>
        private void FillSlvComboBox(int rowIndex)
        {
            if (_fpxx == null)
            {
                return;
            }
            List<Dictionary<InvoiceItemField, string>> list = _fpxx.GetSpxxs();
            Dictionary<InvoiceItemField, string> dictionary = list[rowIndex];
            // On a red invoice, a row whose name equals the fixed marker text has five fields
            // reset before rates are worked out: policy text, model, classification code,
            // zero-rate flag and preference flag.
            bool isNeedRed = dictionary[InvoiceItemField.SPMC].ToString() == "***НшжУЛАЧУЩ***" &&  _fpxx.IsRed;
            if(isNeedRed)
            {
                _fpxx.SetYhsm(rowIndex,"");
                _fpxx.SetGgxh(rowIndex, "");
                _fpxx.SetFlbm(rowIndex, "");
                _fpxx.SetLslvbs(rowIndex, "");
                _fpxx.SetXsyh(rowIndex, "0");
            }
            // The list is read again so that the values below reflect the resets just made.
            list = _fpxx.GetSpxxs();
            dictionary = list[rowIndex];
            string text = dictionary[InvoiceItemField.YHSM];
            string FLBM = dictionary[InvoiceItemField.FLBM];
            // When the buyer info provider is online or initialised, the policy text and
            // classification code are kept only if the code, with trailing zeros trimmed, starts
            // with the checked prefix. Otherwise both are blanked, so the later policy and code
            // lookups run on empty values.
            if (invoiceService.IsOnline() || invoiceService.IsInitialized())
            {
                if (!FLBM.TrimEnd(new[] { '0' }).StartsWith("30401010303"))
                {
                    text = "";
                    FLBM = "";
                }
            }
            string spsm = dictionary[InvoiceItemField.SPSM];
            string sQSLv = "";
            sQSLv = _fpxx.GetSqSLv();
            this.isReadOnly = false;
            this.firstSlvIsExempt = false;
            // The authorised-rate string is split on ';' into groups, and each group on ',' into
            // rate strings. If the first group contains a 3% label it sets firstSlvIsExempt, and
            // if the second does it sets isReadOnly. flag records whether the whole string
            // contains 'NA' or '0'.
            string[] separator = sQSLv.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            bool flag = false;
            if (sQSLv.Contains("NA") || sQSLv.Contains("0"))
            {
                flag = true;
            }
            string[] yhzcStrlist = base.GetSYSlv(FLBM, false);
            // A code starting with the checked prefix (untrimmed here) drops all authorised and
            // code-based rates and clears flag, leaving only the rates from the policy text.
            if (FLBM.StartsWith("30401010303"))
            {
                separator = new string[0];
                yhzcStrlist = new string[0];
                flag = false;
            }           
            var str3 = new List<string>();
            if (separator.Length >= 1)
            {
                str3.AddRange(separator[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>());
                this.firstSlvIsExempt = separator[0].Contains("3%") || separator[0].Contains("Гў3%");
            }
            if (separator.Length >= 2)
            {
                str3.AddRange(separator[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>());
                this.isReadOnly = separator[1].Contains("3%") || separator[1].Contains("Гў3%");
            }
            // Rates from the policy text and from the classification code are appended. A '3%' in
            // either of them also sets firstSlvIsExempt.
            List<string> list2 = base.yhzc2slv(text);
            if (list2.Contains("3%") || yhzcStrlist.Contains("3%"))
            {
                this.firstSlvIsExempt = true;
            }
            str3.AddRange(list2);
            str3.AddRange(yhzcStrlist.ToList<string>());
            // Only strings that parse as double are kept, so labels such as '3%' only influence
            // the flags. The distinct values are then sorted in descending order. For example,
            // groups '0.13,0.03' and '0.13' give [0.13, 0.03].
            var source = new List<double>();
            foreach (string str5 in str3)
            {
                double result = 0.0;
                if (double.TryParse(str5, out result))
                {
                    source.Add(result);
                }
            }
            source = (from d in source group d by d into u select u.Key).ToList();
            comboBox_SLV.Items.Clear();
            var slvList = new List<SLV>();
            source.Sort();
            source.Reverse();
            // Each value maps to one SLV entry. 0.05 yields a 3% entry only when firstSlvIsExempt
            // is set, and 0.015 yields a 1.5% entry of kind JDYH. Any other value v is labelled
            // v*100 followed by '%', so 0.13 gives '13%'. For this type, 0 is skipped, a red
            // invoice gets a leading empty entry, and isReadOnly appends a JM entry at the end.
            if (this._fpxx.Fplx == InvoiceType2.ZYFP)
            {
                if (_fpxx.IsRed)
                {
                    slvList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.TDYH, "", "", ""));
                }
                foreach (double num in source)
                {
                    double slvDouble = num;
                    if (slvDouble == 0.05)
                    {
                        if (firstSlvIsExempt)
                        {
                            slvList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.TDYH, "3%", "3%", "3%"));
                        }
                    }
                    else if (slvDouble == 0.0)
                    {
                        continue;
                    }
                    else if (slvDouble == 0.015)
                    {
                        slvList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.JDYH, slvDouble.ToString(), "1.5%", "1.5%"));
                    }
                    else
                    {
                        string str6 = (slvDouble * 100.0).ToString() + "%";
                        slvList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.TDYH, slvDouble.ToString(), str6, str6));
                    }
                }
                if (this.isReadOnly)
                {
                    slvList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.JM, "3%", "Гў3%", "Гў3%"));
                }
            }
            else if (this._fpxx.Fplx == InvoiceType2.PTFP)
            {
                // For the other type, isAllZeroRate replaces the rate-by-rate mapping. The entries
                // then depend on FLBM_lock.isFlbm(), the code prefix and which fixed labels appear
                // in the policy text, or in the row's stored policy text once the provider is
                // initialised. The red-invoice empty entry is added only when isAllZeroRate is
                // false.
                if (_fpxx.IsRed && !isAllZeroRate)
                {
                    slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "", "", ""));
                }
                if (isAllZeroRate)
                {
                    if (FLBM_lock.isFlbm())
                    {
                        if (!FLBM.StartsWith("30401010303"))
                        {
                            slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.MFMZWT, "УтЫЈ", "УтЫЈ", "УтЫЈ"));
                        }
                        if (text.Contains("ВЛЙщДЋ") || (invoiceService.IsInitialized() && dictionary[InvoiceItemField.YHSM].Contains("ВЛЙщДЋ")))
                        {
                            slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "УтЫЈ", "ВЛЙщДЋ", "ВЛЙщДЋ"));
                        }
                        if (text.Contains("СуЫЈТЪ") || (invoiceService.IsInitialized() && dictionary[InvoiceItemField.YHSM].Contains("СуЫЈТЪ")))
                        {
                            slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "УтЫЈ", "СуЫЈТЪ", "СуЫЈТЪ"));
                        }
                    }
                    else
                    {
                        slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.MFMZWT, "УтЫЈ", "ВЛЙщДЋ", "ВЛЙщДЋ"));
                    }
                }
                else
                {
                    foreach (double num in source)
                    {
                        double slvDouble = num;
                        if (slvDouble == 0.05)
                        {
                            if (firstSlvIsExempt)
                            {
                                slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "3%", "3%", "3%"));
                            }
                        }
                        else if (slvDouble == 0.0)
                        {                            
                            // A zero rate gives the single fixed entry when FLBM_lock.isFlbm() is
                            // false or the provider is initialised, as long as the code lacks the
                            // checked prefix. Otherwise it gives up to three entries, chosen by
                            // flag and by the labels found in the policy text.
                            if ((!FLBM_lock.isFlbm() || invoiceService.IsInitialized()) && !FLBM.StartsWith("30401010303"))
                            {
                                slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "УтЫЈ", "ВЛЙщДЋ", "ВЛЙщДЋ"));
                            }
                            else
                            {
                                if (text.Contains("3%") || flag)
                                {
                                    slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "УтЫЈ", "УтЫЈ", "УтЫЈ"));
                                }
                                if (text.Contains("ВЛЙщДЋ"))
                                {
                                    slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "УтЫЈ", "ВЛЙщДЋ", "ВЛЙщДЋ"));
                                }
                                if (text.Contains("СуЫЈТЪ"))
                                {
                                    slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, "УтЫЈ", "СуЫЈТЪ", "СуЫЈТЪ"));
                                }
                            }                         
                        }
                        else if (slvDouble == 0.015)
                        {
                            slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.JDYH, slvDouble.ToString(), "1.5%", "1.5%"));
                        }
                        else
                        {
                            string str6 = (slvDouble * 100.0).ToString() + "%";
                            slvList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.TDYH, slvDouble.ToString(), str6, str6));
                        }
                    }
                }
            }
            // Items was cleared above, so this row-specific list replaces the generic one filled
            // in _dataGridView_CurrentCellChanged.
            comboBox_SLV.Items.AddRange(slvList.ToArray());
        }

        /// <summary>
        /// Writes the edited cell's text back to _fpxx through the setter for its column index, 0
        /// to 7. When the setter returns false, it shows the invoice object's error code and
        /// parameters. The result is stored in cellEndEdit before the base handler runs. A column
        /// index outside 0 to 7 leaves flag false and so also shows the message.
        /// </summary>
        protected override void _dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            CustomStyleDataGrid grid = (CustomStyleDataGrid)sender;
            int rowIndex = e.RowIndex;
            int columnIndex = e.ColumnIndex;
            object obj2 = grid.Rows[rowIndex].Cells[columnIndex].Value;
            string str = obj2 == null ? "" : obj2.ToString();
            bool flag = false;
            switch (columnIndex)
            {
                case 0:
                    // A blank or '0' name is stored as empty. When clearUnitOnNameChange is set,
                    // the unit is reset to a fixed text whether or not SetSpmc succeeded.
                    if ((str.Trim() == "") || (str.Trim() == "0"))
                    {
                        str = "";
                    }
                    flag = _fpxx.SetSpmc(rowIndex, str);
                    if (clearUnitOnNameChange)
                    {
                        _fpxx.SetJLdw(rowIndex, "Ка");
                    }
                    break;
                case 1:
                    flag = _fpxx.SetGgxh(rowIndex, str);
                    break;
                case 2:
                    flag = _fpxx.SetJLdw(rowIndex, str);
                    break;
                case 3:
                    flag = _fpxx.SetSL(rowIndex, str);
                    break;
                case 4:
                    flag = _fpxx.SetDj(rowIndex, str);
                    break;
                case 5:
                    flag = _fpxx.SetJe(rowIndex, str);
                    break;
                case 6:
                    // For this invoice type with kind JM, SetZyfpLx runs first. If it fails, the
                    // rate is not set and the error message is shown.
                    if (this._fpxx.Fplx == InvoiceType2.ZYFP)
                    {
                        ZYFP_LX zyfplx = _fpxx.ZyfpLx;
                        if (zyfplx == ZYFP_LX.JM)
                        {
                            flag = _fpxx.SetZyfpLx(zyfplx);
                            if (!flag)
                            {
                                break;
                            }
                        }                      
                    }
                    flag = _fpxx.SetSLv(rowIndex, str);
                    break;
                case 7:
                    // An empty tax amount is stored as '0'.
                    if (str == "")
                        str = "0";
                    flag = _fpxx.SetSe(rowIndex, str);
                    break;

            }
            if (!flag)
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
            }
            this.cellEndEdit = flag;
            base._dataGridView_CellEndEdit(sender, e);
        }

        /// <summary>
        /// Each total label gets a fixed prefix followed by a total from _fpxx. The last label
        /// shows the tax-inclusive total converted by ToolUtil.RMBToDaXie, so GetHjJeHs must return
        /// text that decimal.Parse accepts, or this throws.
        /// </summary>
        protected override void _SetHzxx()
        {
            buyerLabel.Text = "КЯМЦ" + _fpxx.GetHjJe();
            taxAmountLabel.Text = "КЯМЦ" + _fpxx.GetHjSe();
            priceLabel.Text = "КЯМЦ" + _fpxx.GetHjJeHs();
            quantityLabel.Text = ToolUtil.RMBToDaXie(decimal.Parse(_fpxx.GetHjJeHs()));
            buyerLabel.Invalidate();
        }

        /// <summary>
        /// Creates the goods-list panel for the invoice's code and number and passes it the invoice
        /// type. It uses the JM headers only when the kind is JM, then hands the panel's grid and
        /// buttons to the base form.
        /// </summary>
        protected override void _InitQingdanForm()
        {
            listFillPanel = new QingDanTianKai(_onlyShow, _fpxx.Fpdm, _fpxx.Fphm, false);
            listFillPanel.Fplx = _fpxx.Fplx;
            if (_fpxx.ZyfpLx == ZYFP_LX.JM)
            {
                UpdateGridHeaders(listFillPanel.dataGrid, true);
            }
            else
            {
                UpdateGridHeaders(listFillPanel.dataGrid, false);
            }
            base._SetQingdanFormProp(listFillPanel, listFillPanel.dataGrid, listFillPanel.checkButton, listFillPanel.removeButton, listFillPanel.addButton, listFillPanel.editButton);
        }

        /// <summary>
        /// Shows the panel modally and then drops the reference, so showing it again needs
        /// _InitQingdanForm first. Nothing happens when no panel was created.
        /// </summary>
        protected override void _ShowQingdanForm()
        {
            if (listFillPanel != null)
            {
                listFillPanel.ShowDialog();
                listFillPanel.Dispose();
                listFillPanel = null;
            }
        }
    }
}
