/*
 * Loads an invoice into the form, either by parsing a file the user picks or by converting a
 * taxpayer-agent invoice chosen in WSPZCXForm, then rebuilds the item grid from _fpxx. Both entry
 * handlers detach the _spmcBt Leave handler for their whole run and reattach it in finally. After
 * a successful load they repeat the same display sequence: clear rows, LoadAllControls,
 * _ShowDataGridMxxx, select the last cell, hide _spmcBt, and set the difference, list and
 * tax-inclusive controls from _fpxx. NormalizeInvoiceData rewrites discount rows before the agent
 * invoice is converted, and DKSlv_isvalid checks the resulting rate mix afterwards. The mouse
 * handlers share Mouse_Location and Can_print to decide whether a release over btnSave counts as a
 * print click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup.Login;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using ResourceStrings;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 电子发票开具窗体
    /// </summary>
    public partial class InvoiceForm_DZ : Alritec.Fwkp.Fptk.Common.Forms.InvoiceForm
    {
        /// <summary>
        /// Only the first record returned by FPDJHelper is used. It is parsed against the current
        /// invoice type, the rates from _fpxx.GetSqSLv() and ZyfpLx, and then written into the form
        /// by ApplyDjfp.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImportFromFile(object sender, EventArgs e)
        {
            // These resets run before the dialog opens, so cancelling the dialog still leaves the
            // cached values cleared.
            ClearCachedValues();
            clearedBmbbbh = false;
            // The handler is removed here and added back in finally, so every early return below
            // restores it exactly once.
            _spmcBt.Leave -= new System.EventHandler(this._spmcBt_leave);
            try
            {
                // Creating the folder first ensures the dialog's InitialDirectory points at a
                // folder that exists.
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }

                OpenFileDialog VFileDlg = new OpenFileDialog();
                VFileDlg.InitialDirectory = archiveFolder;
                VFileDlg.Filter = StringTable.GetString(6300);


                if (VFileDlg.ShowDialog() == DialogResult.OK)
                {
                    // The chosen path is stored in the invoiceCode field, so it stays set even
                    // when a later check rejects the file.
                    invoiceCode = VFileDlg.FileName;

                    string fileName = Path.GetFileName(invoiceCode);
                    // A file whose name begins with string 6588 is parsed only after the user
                    // answers Yes to a confirmation; any other answer ends the import.
                    if (fileName.StartsWith(StringTable.GetString(6588)))
                    {
                        System.Windows.Forms.DialogResult dr = MessageManager.ShowMsgBox(StringTable.GetString(6596));
                        if (dr != System.Windows.Forms.DialogResult.Yes)
                            return;
                    }
                    string msg = "";
                    FPDJHelper pARSE_DJ = new FPDJHelper();
                    // The parser reports problems through msg rather than by throwing, and any
                    // non-empty msg stops the import before the form is changed.
                    List<DeclarationRecord> tmp = pARSE_DJ.ParseDjFileManual_DK(_fpxx.Fplx, VFileDlg.FileName, out msg, _fpxx.GetSqSLv(), _fpxx.ZyfpLx);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MessageManager.ShowMsgBox(StringTable.GetString(6334), new string[] { msg });
                        return;
                    }
                    if (tmp.Count > 0)
                    {
                        if (tmp[0] != null)
                        {
                            // At most 100 detail rows are accepted. A record with 101 rows is
                            // rejected before RefreshData runs, so the form keeps its current
                            // content.
                            if (tmp[0].Fpxx.Mxxx.Count > 100)
                            {
                                MessageManager.ShowMsgBox(StringTable.GetString(6334), new string[] { StringTable.GetString(50440) });
                                return;
                            }
                            // The form is reset to a non-red state before ApplyDjfp writes the
                            // imported record into it.
                            RefreshData(false);
                            DeclarationRecord djfp = tmp[0];
                            if (djfp != null && djfp.Fpxx != null)
                            {
                                // ApplyDjfp's result picks the path. True rebuilds the grid from
                                // the updated invoice. False resets the form again and shows
                                // invoiceService's last error, or its node name and invoice
                                // numbers when there is no error text.
                                bool result = ApplyDjfp(djfp, false);
                                if (result)
                                {
                                    // Clearing first makes _ShowDataGridMxxx show only the
                                    // imported items instead of adding them after the old rows.
                                    _DataGridView.Rows.Clear();
                                    LoadAllControls();
                                    _ShowDataGridMxxx(_DataGridView);
                                    if (_DataGridView.RowCount > 0)
                                    {
                                        // Selects the last column of the last row, so 3 rows and 8
                                        // columns gives cell [7,2]. The row-count check is needed
                                        // because an empty grid has no such cell.
                                        _DataGridView.CurrentCell = _DataGridView[_DataGridView.ColumnCount - 1, _DataGridView.RowCount - 1];
                                    }
                                    if (_spmcBt != null) _spmcBt.Visible = false;
                                    // ZYFP_WLCE checks _ChaeButton and disables _QingdanButton.
                                    // ZYFP_PTFP switches tax-inclusive display on, and every other
                                    // type switches it off.
                                    if (_fpxx.ZyfpLx == ZYFP_LX.ZYFP_WLCE)
                                    {
                                        _ChaeButton.Checked = true;
                                        _QingdanButton.Enabled = false;
                                    }
                                    if (_fpxx.ZyfpLx == ZYFP_LX.ZYFP_PTFP)
                                    {
                                        ApplyTaxInclusiveMode(_DataGridView, true);
                                    }
                                    else
                                    {
                                        ApplyTaxInclusiveMode(_DataGridView, false);
                                    }
                                    // An invoice whose list flag Qdbz is set cannot have rows
                                    // added by hand.
                                    if (_fpxx.Qdbz)
                                    {
                                        _AddRowButton.Enabled = false;
                                    }
                                }
                                else
                                {
                                    RefreshData(false);
                                    if (invoiceService.GetLastError() != "")
                                    {
                                        MessageManager.ShowMsgBox(StringTable.GetString(6532), new string[] { invoiceService.GetLastError() });
                                    }
                                    else
                                    {
                                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the parser returned no records and no message.
                        MessageManager.ShowMsgBox(StringTable.GetString(6334), new string[] { StringTable.GetString(6556) });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the Leave handler is
                // reattached exactly once.
                _spmcBt.Leave += new System.EventHandler(this._spmcBt_leave);
            }
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NormalizeInvoiceData(InvoiceInfo fpxx)
        {
            // The rate check uses sLv as it arrives, before the loop below overwrites it. Only a
            // parsed value exactly equal to 0.015 switches the type to ZYFP_JZ_50_15.
            double dSlv;
            if (double.TryParse(fpxx.sLv, out dSlv) && dSlv == 0.015)
            {
                fpxx.zyfpLx = ZYFP_LX.ZYFP_JZ_50_15;
            }
            // Rows come from Mxxx, or from Qdxx when Mxxx is empty. The chosen list is changed in
            // place, so the edits below are visible through fpxx.
            List<Dictionary<InvoiceItemField, string>> planed_spxx = new List<Dictionary<InvoiceItemField, string>>();
            if (fpxx.Mxxx.Count == 0)
            {
                planed_spxx = fpxx.Qdxx;
            }
            else
            {
                planed_spxx = fpxx.Mxxx;
            }
            String weilizeshe;
            // sLv starts as the first row's rate and is blanked as soon as any row's rate differs.
            // Rates 0.13, 0.13, 0.09 therefore end as "". The chosen list must hold at least one
            // row.
            fpxx.sLv = planed_spxx[0][InvoiceItemField.SLV];
            for (int i = 0; i < planed_spxx.Count; i++)
            {
                if (fpxx.sLv != planed_spxx[i][InvoiceItemField.SLV])
                {
                    fpxx.sLv = "";
                }
                // A discount row, marked by FPHXZ equal to string 6246, loses its price, quantity,
                // item code and XH. Its ZKH is rewritten into text around a percentage, and every
                // row it discounts gets FPHXZ 7596.
                if (planed_spxx[i][InvoiceItemField.FPHXZ] == StringTable.GetString(6246))
                {
                    planed_spxx[i][InvoiceItemField.DJ] = "";
                    planed_spxx[i][InvoiceItemField.SL] = "";
                    planed_spxx[i][InvoiceItemField.SPBM] = "";
                    planed_spxx[i][InvoiceItemField.XH] = "";
                    if (planed_spxx[i][InvoiceItemField.ZKH] == StringTable.GetString(3416))
                    {
                        // When ZKH equals string 3416, the discount applies to the single row
                        // above it, at -JE / previous JE × 100. A row of -10 under a row of 200
                        // gives 5, formatted with string 7570 and wrapped in strings 7578 and
                        // 7588.
                        weilizeshe = ((-double.Parse(planed_spxx[i][InvoiceItemField.JE])) / double.Parse(planed_spxx[i - 1][InvoiceItemField.JE]) * 100).ToString(StringTable.GetString(7570));
                        planed_spxx[i][InvoiceItemField.ZKH] = StringTable.GetString(7578) + weilizeshe + StringTable.GetString(7588);
                        planed_spxx[i - 1][InvoiceItemField.FPHXZ] = StringTable.GetString(7596);
                    }
                    else
                    {
                        double hhje = 0;
                        // In every other case ZKH is parsed as a row count n. The n rows directly
                        // above are summed and marked. With n = 2, amounts of 100 and 300 above a
                        // row of -40 give hhje = 400 and a rate of 10. A non-numeric ZKH throws
                        // here.
                        int hhs = int.Parse(planed_spxx[i][InvoiceItemField.ZKH]);
                        while (hhs > 0)
                        {
                            hhje += double.Parse(planed_spxx[i - hhs][InvoiceItemField.JE]);
                            planed_spxx[i - hhs][InvoiceItemField.FPHXZ] = StringTable.GetString(7596);
                            hhs--;
                        }
                        weilizeshe = ((-double.Parse(planed_spxx[i][InvoiceItemField.JE])) / hhje * 100).ToString(StringTable.GetString(7570));
                        // The original count is kept inside the new ZKH text, between strings 7602
                        // and 7614, ahead of the percentage.
                        planed_spxx[i][InvoiceItemField.ZKH] = StringTable.GetString(7602) + planed_spxx[i][InvoiceItemField.ZKH] + StringTable.GetString(7614) + weilizeshe + StringTable.GetString(7588);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the distinct SLV values of _fpxx's items. If the only rate is string 2762, the
        /// invoice type is set to ZYFP_JZ_50_15 (a side effect) and the check passes. That rate
        /// mixed with any other fails, and every other mix passes. An empty item list gives no
        /// keys, so the first row is never read and the result is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DKSlv_isvalid()
        {
            List<Dictionary<InvoiceItemField, string>> planed_spxx = _fpxx.GetSpxxs();
            Dictionary<string, int> type_count = new Dictionary<string, int>();
            foreach (Dictionary<InvoiceItemField, string> item in planed_spxx)
            {
                // Each rate is added only once with the value 1. Only the set of keys matters, not
                // the counts.
                if (!type_count.ContainsKey(item[InvoiceItemField.SLV]))
                {
                    type_count.Add(item[InvoiceItemField.SLV], 1);
                }
            }
            if (type_count.Count == 1 && planed_spxx[0][InvoiceItemField.SLV] == StringTable.GetString(2762))
            {
                _fpxx.SetZyfpLx(ZYFP_LX.ZYFP_JZ_50_15);
                return true;
            }
            if (type_count.Count >= 2 && type_count.Keys.Contains(StringTable.GetString(2762)))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenInvoiceSelection(object a, EventArgs b)
        {
            // This is the same detach and reattach pattern as the file import, with the reattach
            // in finally.
            WSPZCXForm FM = null;
            _spmcBt.Leave -= new System.EventHandler(this._spmcBt_leave);
            try
            {
                ClearCachedValues();
                // The dialog receives the current invoice type and whether the invoice is red, so
                // the invoice it returns matches what the form is issuing.
                FM = new WSPZCXForm(invoiceType);
                FM.IsRed = _fpxx.IsRed;
                if (FM.ShowDialog() == DialogResult.OK)
                {
                    // The notes text and RedInvoiceCode are read before RefreshData resets the
                    // form. The notes supply the reversal number later, and RedInvoiceCode is
                    // written back after a red invoice is opened.
                    string inv_notes = buyerTextBox.Text;
                    string tblueInvoiceCodeNum = this.RedInvoiceCode;
                    RefreshData(FM.IsRed);

                    TaxAgentInvoice invSeed = FM.selectedInvoice;
                    // The selected invoice's fpdm and fphm are kept in dkNumber and buyerName.
                    this.dkNumber = invSeed.fpxx.fpdm;
                    this.buyerName = invSeed.fpxx.fphm;
                    // The same 100-row limit as the file import applies, but here RefreshData has
                    // already reset the form.
                    if (invSeed.fpxx.Mxxx.Count > 100)
                    {
                        MessageManager.ShowMsgBox(StringTable.GetString(6334), new string[] { StringTable.GetString(50440) });
                        return;
                    }
                    if (invSeed != null && invSeed.fpxx != null)
                    {
                        if (invoiceType == InvoiceType2.JDCFP)
                        {
                            _SetHsjxx(_DataGridView, true);
                        }

                        // The selected invoice is normalized and given the form's invoice type,
                        // the form's old items are removed, and the list flag is set from the row
                        // count before CanCancel is asked.
                        InvoiceInfo fpxx = invSeed.fpxx;
                        NormalizeInvoiceData(fpxx);
                        fpxx.fplx = _fpxx.Fplx;

                        _fpxx.DelSpxxAll();
                        MarkListFlagByCount(fpxx);
                        bool resultDK;
                        // If CanCancel refuses the invoice, message 7620 is shown, the form is
                        // reset and nothing is loaded.
                        if (!invoiceService.CanCancel(fpxx))
                        {
                            MessageBox.Show(StringTable.GetString(7620));
                            RefreshData(false);
                            return;
                        }
                        else
                        {
                            resultDK = false;
                            //红字代开
                            if (fpxx.isRed)
                            {
                                // The reversal number comes from the notes captured earlier. ZYFP
                                // stores it whole in redNum. JDC splits it into blue code and
                                // number: 20 characters give 12 + 8 and 18 characters give 10 + 8.
                                // Any other length, or a missing number for either type, stops
                                // with a message. Other types continue without a number.
                                string declareNumber = ExtractRedNumber(inv_notes);
                                if (!string.IsNullOrEmpty(declareNumber))
                                {
                                    if (_fpxx.Fplx == InvoiceType2.ZYFP)
                                    {
                                        fpxx.redNum = declareNumber;
                                    }
                                    else if (_fpxx.Fplx == InvoiceType2.JDCFP)
                                    {
                                        if (declareNumber.Length == 20)
                                        {
                                            fpxx.blueFpdm = declareNumber.Substring(0, 12);
                                            fpxx.blueFphm = declareNumber.Substring(12);
                                        }
                                        else if (declareNumber.Length == 18)
                                        {
                                            fpxx.blueFpdm = declareNumber.Substring(0, 10);
                                            fpxx.blueFphm = declareNumber.Substring(10);
                                        }
                                        else
                                        {
                                            MessageManager.ShowMsgBox(StringTable.GetString(7650));
                                            return;
                                        }
                                    }

                                }
                                else
                                {
                                    if (_fpxx.Fplx == InvoiceType2.ZYFP)
                                    {
                                        MessageManager.ShowMsgBox(StringTable.GetString(7672));
                                        return;
                                    }
                                    else  if (_fpxx.Fplx == InvoiceType2.JDCFP)
                                    {
                                        MessageManager.ShowMsgBox(StringTable.GetString(7650));
                                        return;
                                    }
                                }
                                // OpenInvoice receives both the selected invoice and _fpxx. The
                                // party fields it leaves on fpxx are copied into _fpxx, and its
                                // remark is appended on a new line.
                                fpxx.xfsh = _fpxx.Xfsh;
                                resultDK = invoiceService.CheckInvoice(fpxx, _fpxx);
                                _fpxx.Gfdzdh = fpxx.gfdzdh;
                                _fpxx.Gfyhzh = fpxx.gfyhzh;
                                _fpxx.Dk_qysh = fpxx.dkqysh;
                                _fpxx.Dk_qymc = fpxx.dkqymc;
                                _fpxx.Xfyhzh = fpxx.xfyhzh;
                                _fpxx.Bz += System.Environment.NewLine + fpxx.bz;

                                this.RedInvoiceCode = tblueInvoiceCodeNum;
                            }
                            else
                            {
                                // For a non-red invoice, the remark is Base64-encoded. The first
                                // 32 bytes of TypeByte become the AES key and the next 16 the IV,
                                // so TypeByte must hold at least 48 bytes. The encrypted text
                                // built from string 3408 and the current time is passed to the
                                // Invoice constructor.
                                fpxx.bz = Convert.ToBase64String(ToolUtil.GetBytes(fpxx.bz));
                                byte[] key = Alritec.Fwkp.BusinessObject.Invoice.TypeByte;
                                byte[] finalKey = new byte[32];
                                System.Array.Copy(key, 0, finalKey, 0, 32);

                                byte[] finalIV = new byte[16];
                                System.Array.Copy(key, 32, finalIV, 0, 16);

                                //AES加密
                                byte[] mmByte = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(StringTable.GetString(3408) + DateTime.Now.ToString(StringTable.GetString(1040))), finalKey, finalIV);
                                Alritec.Fwkp.BusinessObject.Invoice.IsGfSqdFp_Static = false;
                                // The form's current code, number and date are carried into the
                                // fresh Invoice, which replaces _fpxx entirely.
                                fpxx.fpdm = _fpxx.Fpdm;
                                fpxx.fphm = _fpxx.Fphm;
                                fpxx.kprq = _fpxx.Kprq;
                                _fpxx = new Alritec.Fwkp.BusinessObject.Invoice(false, fpxx, mmByte, null);
                                _fpxx.Dk_qysh = fpxx.dkqysh;
                                _fpxx.Dk_qymc = fpxx.dkqymc;
                                _fpxx.Xfyhzh = fpxx.xfyhzh;
                                // Success here means GetCode returns string 4794.
                                resultDK = _fpxx.GetCode() == StringTable.GetString(4794);
                            }
                            if (resultDK)
                            {
                                // After success, the issuer becomes the logged-in user, the remark
                                // is upper-cased, and more than 8 items sets the list flag.
                                _fpxx.Kpr = UserInfo.Yhmc;
                                _fpxx.Bz = _fpxx.Bz.ToUpper();
                                if (_fpxx.GetSpxxs().Count > 8)
                                {
                                    _fpxx.SetQdbz(true);
                                }
                                // A failing rate mix shows message 7486, resets the form and
                                // stops loading.
                                if (!DKSlv_isvalid())
                                {
                                    MessageBox.Show(StringTable.GetString(7486));
                                    RefreshData(false);
                                    return;
                                }

                                FillPartyInfo();
                                // Xfyhzh is overwritten with wspzhm, replacing the value set from
                                // xfyhzh above.
                                _fpxx.Xfyhzh = fpxx.wspzhm;
                                // The seller address is taken from the second entry of
                                // QueryBuyerInfo, with line breaks removed, when more than two
                                // entries come back. A non-blank address on the selected invoice
                                // overrides it.
                                string[] sArray = QueryBuyerInfo(fpxx.dkqysh, true);
                                if (sArray.Length > 2)
                                {
                                    string address = RemoveEmptyLines(sArray[1]);
                                    _fpxx.Xfdzdh = address;
                                }
                                if (fpxx.xfdzdh.Trim() != string.Empty)
                                {
                                    _fpxx.Xfdzdh = fpxx.xfdzdh;
                                }
                                _DataGridView.Rows.Clear();
                                LoadAllControls();
                                // The notes are set after LoadAllControls, so the merged agent
                                // notes are what remain in the box.
                                buyerTextBox.Text = MergeDkNotes(fpxx.dkqymc, fpxx.dkqysh);
                                _ShowDataGridMxxx(_DataGridView);
                                if (_DataGridView.RowCount > 0)
                                {
                                    _DataGridView.CurrentCell = _DataGridView[_DataGridView.ColumnCount - 1, _DataGridView.RowCount - 1];
                                }
                                if (_spmcBt != null) _spmcBt.Visible = false;

                                if (_fpxx.ZyfpLx == ZYFP_LX.ZYFP_WLCE)
                                {
                                    _QingdanButton.Enabled = false;
                                    _ChaeButton.Checked = true;
                                }
                                if (_fpxx.ZyfpLx == ZYFP_LX.ZYFP_PTFP)
                                {
                                    ApplyTaxInclusiveMode(_DataGridView, true);
                                }
                                else
                                {
                                    ApplyTaxInclusiveMode(_DataGridView, false);
                                }
                                if (_fpxx.Qdbz)
                                {
                                    _AddRowButton.Enabled = false;
                                }
                            }
                            else
                            {
                                // On failure, invoiceService's node name and invoice numbers are
                                // shown and the form is reset.
                                MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                                RefreshData(false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                _spmcBt.Leave += new System.EventHandler(this._spmcBt_leave);
                if (FM != null) FM.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RemoveEmptyLines(string add)
        {
            // Splits on Environment.NewLine, drops empty pieces and joins with no separator, so
            // every line break is removed: "A\r\n\r\nB" becomes "AB".
            string add1 = add;
            string[] _1 = { Environment.NewLine };
            string[] a = add1.Split(_1, StringSplitOptions.RemoveEmptyEntries);
            string add2 = String.Join("", a);
            return add2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string MergeDkNotes(string name, string taxCode)
        {
            // Starts from the current notes text. A blank box takes the generated agent line, and
            // text that already begins with that line is returned unchanged. Otherwise an agent
            // line found in the notes (parse result 4794) is replaced by the new one, or the new
            // line is put in front with separator 9310. An empty generated line leaves the text as
            // it is.
            string name1 = buyerTextBox.Text;
            string name2 = NotesUtil.GetDKInvNotes(taxCode, name);
            if (!string.IsNullOrEmpty(name2))
            {
                if (name1.Trim() == "")
                {
                    name1 = name2;
                }
                else if (!name1.StartsWith(name2))
                {
                    string qysh;
                    string qymc;
                    string GetDKQYstr = NotesUtil.GetDKQYFromInvNotes(name1, out qysh, out qymc);
                    if (GetDKQYstr.Equals(StringTable.GetString(4794)))
                    {
                        string oldStr = NotesUtil.GetDKInvNotes(qysh, qymc);
                        name1 = name1.Replace(oldStr, name2);
                    }
                    else
                    {
                        name1 = name2 + StringTable.GetString(9310) + name1;
                    }
                }
            }
            return name1;
        }

        /// <summary>
        /// 获得冲红发票代码号码
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ExtractRedNumber(string vInvList)
        {
            // GetInfo is called with type 1 for ZYFP and 0 for every other invoice type. Empty
            // notes or an empty lookup result both give "".
            if (!string.IsNullOrEmpty(vInvList))
            {
                int type = 0;
                if (_fpxx.Fplx == InvoiceType2.ZYFP)
                {
                    type = 1;
                }
                string fphm = NotesUtil.GetInfo(vInvList, type, "");
                if (fphm != string.Empty)
                    return fphm;
            }
            return "";
        }

        /// <summary>
        /// 鼠标点击事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnPrintAreaMouseUp(object sender, MouseEventArgs e)
        {
            // Uses the position last stored by TrackMouseLocation. A release inside btnSave's
            // content rectangle allows printing, commits the grid's pending edit and moves focus
            // to focusLabel. A release anywhere else blocks printing.
            if (!(btnSave.ContentRectangle.Contains(Mouse_Location)))
            {
                Can_print = false;
            }
            else
            {
                Can_print = true;
                _CommitEditGrid();
                focusLabel.Focus();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TrackMouseLocation(object sender, MouseEventArgs e)
        {
            // Updated on every move, so the mouse-up check compares against the latest pointer
            // position.
            Mouse_Location = e.Location;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPrintAreaLeave(object sender, EventArgs e)
        {
            // Leaving the area always blocks printing until the next release over btnSave.
            Can_print = false;
        }
    }
}
