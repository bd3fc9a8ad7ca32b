/*
 * Specialises the general invoice form for value-added-tax invoices. _GetSLvList rebuilds the
 * common and special tax-rate choices from the taxpayer's authorised rate string.
 * _SetReadOnlyColumns and _AddSpxx lock columns and fix the unit when the clearUnitOnNameChange
 * mode is on. OnRedInvoiceButtonClick builds a red invoice from the original that RedInvoiceDialog
 * returns. OnImportFileClick2 instead loads one from an XML file through ParseFpxxFromXml, and
 * only after ValidateRedNum accepts its red number. Both paths replace _fpxx, redraw the grid
 * through the base form's helpers and switch the product combos to ComboBox editing so lines
 * cannot be retyped.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using System.Xml;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Fwkp.CommonLibrary;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        #region 系统函数
        /// <summary>
        /// Reads IsToMX back from the list-entry window, so sender must be a QingDanTianKai or the
        /// cast throws InvalidCastException. The base closing logic runs whether or not CheckFpData
        /// passes. A failed check shows a message only for two specific result codes; any other
        /// failure closes silently.
        /// </summary>
        protected override void QingdanFormClosing(object sender, FormClosingEventArgs e)
        {
            QingDanTianKai qd = (QingDanTianKai)sender;
            this.QdToMx = qd.IsToMX;
            if(_fpxx.CheckFpData())
            {
                base.QingdanFormClosing(sender, e);
            }
            else
            {
                if(_fpxx.GetCode() == ResourceStrings.StringTable.KKhhxK0eFw(5038) || _fpxx.GetCode() == ResourceStrings.StringTable.KKhhxK0eFw(5050))
                {
                    MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                }
                base.QingdanFormClosing(sender, e);
            }
           
        }

       /// <summary>
       /// Starts from the base dictionary and refills its COMMON and SPECIAL lists in place, so
       /// both keys must already exist or the lookup throws KeyNotFoundException. The authorised
       /// string has the current rates before the first ';' and the earlier rates after it, each
       /// comma-separated. For "0.13,0.05;0.17", allSlvs is [0.13, 0.05, 0.17], and bHas0 and
       /// bHas17dyl record whether each section contains either of two marker values. If _fpxx is
       /// null, the base lists are returned untouched. If the string is empty, both lists are left
       /// empty.
       /// </summary>
       protected override Dictionary<InvoiceType2, List<SLV>> _GetSLvList()
        {
            Dictionary<InvoiceType2, List<SLV>> dics = base._GetSLvList();
            string sqslv = "";
            if (this._fpxx != null)
            {
                sqslv = this._fpxx.GetSqSLv();
                bool bHas17dyl = false;
                bool bHas0 = false;
                string[] slvs = sqslv.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                List<string> allSlvs = new List<string>();
                List<double> doubleSlvs = new List<double>();
                if (slvs.Length >= 1)
                {
                    string[] dqslvs = slvs[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    allSlvs.AddRange(dqslvs.ToList());
                    bHas0 = slvs[0].Contains(ResourceStrings.StringTable.KKhhxK0eFw(2726)) | slvs[0].Contains(ResourceStrings.StringTable.KKhhxK0eFw(4980));
                }
                if (slvs.Length >= 2)
                {
                    string[] qqslvs = slvs[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    allSlvs.AddRange(qqslvs.ToList());
                    bHas17dyl = slvs[1].Contains(ResourceStrings.StringTable.KKhhxK0eFw(2726)) | slvs[1].Contains(ResourceStrings.StringTable.KKhhxK0eFw(4980));
                }
                foreach (string s in allSlvs)
                {
                    double a = 0;
                    if (Double.TryParse(s, out a))
                    {
                        doubleSlvs.Add(a);
                    }
                }

                List<SLV> dy = dics[InvoiceType2.PTFP];
                List<SLV> zy = dics[InvoiceType2.ZYFP];
                dy.Clear();
                zy.Clear();
                // Drops duplicate rates by exact double equality and keeps the first of each
                // group, so "0.13" listed in both sections appears once.
                doubleSlvs = doubleSlvs.GroupBy(p => p).Select(g => g.First()).ToList();
                // Sorting ascending and then reversing puts the highest rate first, e.g. [0.17,
                // 0.13, 0.05], which is the order the choices are offered in.
                doubleSlvs.Sort();
                doubleSlvs.Reverse();
                if (!string.IsNullOrEmpty(sqslv))
                {
                    if (_fpxx.Fplx == InvoiceType2.PTFP)
                    {
                        foreach (double d_slv in doubleSlvs)
                        {
                            double slvCha = (double)d_slv;
                            // An exact comparison works here because a parsed "0.05" yields the
                            // same double as the literal. On common invoices a 0.05 rate never
                            // gets a plain percentage entry; it only adds the flag-gated entries
                            // below.
                            if (slvCha == 0.05)
                            {
                                // The SPECIAL_FP entry needs the earlier-rate marker and is
                                // suppressed whenever clearUnitOnNameChange mode is on.
                                if (!clearUnitOnNameChange && bHas17dyl)
                                {
                                    dy.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.SPECIAL_FP, ResourceStrings.StringTable.KKhhxK0eFw(2726), ResourceStrings.StringTable.KKhhxK0eFw(4586), ""));
                                }
                                if (bHas0)
                                {
                                    dy.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.ZYFP, ResourceStrings.StringTable.KKhhxK0eFw(2726), ResourceStrings.StringTable.KKhhxK0eFw(4994), ResourceStrings.StringTable.KKhhxK0eFw(4994)));
                                }
                            }
                            else if (slvCha == 0.00)
                            {
                                dy.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.ZYFP, ResourceStrings.StringTable.KKhhxK0eFw(5008), ResourceStrings.StringTable.KKhhxK0eFw(4926), ResourceStrings.StringTable.KKhhxK0eFw(4926)));
                            }
                            else
                            {
                                // The label is the rate times 100 plus a suffix. .NET Framework's
                                // default double formatting keeps 15 significant digits, so
                                // 0.13*100 shows as "13" rather than 13.000000000000002, while the
                                // stored value stays "0.13".
                                string text = (slvCha*100).ToString() + ResourceStrings.StringTable.KKhhxK0eFw(5002);
                                dy.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.ZYFP, slvCha.ToString(), text, text));
                            }
                        }
                    }
                    else if (_fpxx.Fplx == InvoiceType2.ZYFP)
                    {
                        // When every rate is zero, the special list holds only this single
                        // SPECIAL_GTJS zero-rate entry, and the authorised rates are ignored.
                        if (isAllZeroRate)
                        {
                            zy.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.SPECIAL_GTJS, ResourceStrings.StringTable.KKhhxK0eFw(5008), ResourceStrings.StringTable.KKhhxK0eFw(4926), ResourceStrings.StringTable.KKhhxK0eFw(4926)));
                        }               
                        else
                        {
                            foreach (double d_slv in doubleSlvs)
                            {
                                double slvCha = (double)d_slv;
                                // As in the common branch, a 0.05 rate with bHas0 gets the
                                // marked entry, here in zy. A 0.05 rate without bHas0 falls
                                // through to the else and gets an ordinary percentage entry in zy.
                                if (slvCha == 0.05 && bHas0)
                                {
                                    zy.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, ResourceStrings.StringTable.KKhhxK0eFw(2726), ResourceStrings.StringTable.KKhhxK0eFw(4994), ResourceStrings.StringTable.KKhhxK0eFw(4994)));
                                }
                                else if (slvCha == 0.00)
                                {
                                    zy.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, ResourceStrings.StringTable.KKhhxK0eFw(5008), ResourceStrings.StringTable.KKhhxK0eFw(4926), ResourceStrings.StringTable.KKhhxK0eFw(4926)));
                                }
                                else
                                {
                                    string text = (slvCha * 100).ToString() + ResourceStrings.StringTable.KKhhxK0eFw(5002);
                                    zy.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, slvCha.ToString(), text, text));
                                }
                            }
                        }
                    }

                }
            }

            return dics;
        }

        /// <summary>
        /// Orders numeric strings from largest to smallest, with nulls last and unparsable text
        /// counted as 0. For "0.17" against "0.13", b.CompareTo(a) is 0.13.CompareTo(0.17) = -1, so
        /// "0.17" sorts first.
        /// </summary>
        private static int CompareNumericStringsDescending(string s1, string s2)
        {
            if (s1 == null)
            {
                if (s2 == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            if (s2 == null)
            {
                return -1;
            }
            double a = 0;
            double b = 0;
            double.TryParse(s1, out a);
            double.TryParse(s2, out b);
            return b.CompareTo(a);
        }

        /// <summary>
        /// Appends further column names to the base read-only list. Blue (non-red) invoices lock
        /// one more set, and clearUnitOnNameChange mode locks another; the base string always comes
        /// first.
        /// </summary>
        protected override string _SetReadOnlyColumns()
        {
            string str = base._SetReadOnlyColumns();
            if (!_fpxx.IsRed)
            {
                str += ResourceStrings.StringTable.KKhhxK0eFw(5062);
            }

            if (clearUnitOnNameChange)
            {
                str += ResourceStrings.StringTable.KKhhxK0eFw(5072);
            }

            return str;
        }

        /// <summary>
        /// After the base adds a row, special mode forces that row's unit of measure to a fixed
        /// value and redraws just that row. The list grid is used when it exists, otherwise the
        /// main grid. A negative index means the row was appended, so the target is the grid's last
        /// row: with 4 rows, pos is 3.
        /// </summary>
        protected override bool _AddSpxx(int index)
        {
            bool flag = base._AddSpxx(index);
            if (clearUnitOnNameChange)
            {
                CustomStyleDataGrid dataGridView;
                if (_DataGridView_qd == null) dataGridView = _DataGridView;
                else dataGridView = _DataGridView_qd;

                int pos = 0;
                if (index < 0)
                {
                    pos = dataGridView.Rows.Count - 1;
                }
                else
                {
                    pos = index;
                }
                _fpxx.SetJLdw(pos, ResourceStrings.StringTable.KKhhxK0eFw(3644));
                _ShowDataGrid(dataGridView, _fpxx.GetSpxx(pos), pos);
            }

            return flag;
        }

        /// <summary>
        /// A product-name change is reported as an error only while isAutoIssue is set.
        /// </summary>
        protected override bool _SpmcChangeError()
        {
            if (isAutoIssue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Centres the panel horizontally and keeps its vertical position; a form 1000 wide with a
        /// 600-wide panel puts it at x = 200. The base resize handler is not called.
        /// </summary>
        protected override void _InvoiceForm_Resize(object sender, EventArgs e)
        {
            if (centerPanel != null)
            {
                centerPanel.Location = new Point((Width - centerPanel.Width) / 2, centerPanel.Location.Y);
            }
        }

        private void OnSpecialCheckBoxChanged(object sender, EventArgs e)
        {
            // An Indeterminate check state counts as false, like Unchecked.
            Dyts6rqrBT = confirmCheckBox.CheckState == CheckState.Checked;
        }

        private void OnConfirmClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Import flow: pick the file, parse it and validate its red number. Then the buyer and
        /// notes fields are overwritten, the form is reset, the data is copied into _fpxx and the
        /// grid is locked. deleteButton is unchecked at the end, including after a cancelled
        /// dialog, but not when parsing fails and the method returns early.
        /// </summary>
        private void OnImportFileClick2(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = ResourceStrings.StringTable.KKhhxK0eFw(5086);
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                InvoiceInfo newfp = ParseFpxxFromXml(ofd.FileName);
                if (newfp == null)
                {
                    MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(5136));
                    return;
                }
                if (ValidateRedNum(newfp))
                {
                    newfp.gfsh = ResourceStrings.StringTable.KKhhxK0eFw(5160);
                    newfp.gfmc = ResourceStrings.StringTable.KKhhxK0eFw(5194);
                    // The notes are formatted from the red number and the original invoice's code
                    // and number taken from the file.
                    newfp.bz = String.Format(ResourceStrings.StringTable.KKhhxK0eFw(5216), newfp.redNum, newfp.fpdm, newfp.fphm);

                    // The reset runs before the copy so lines from the previous invoice do not
                    // survive. Tax-inclusive pricing is turned off, and the grid is switched to
                    // match, before any amounts arrive.
                    ResetInvoiceForm(false);
                    _fpxx.Hsjbz = false;
                    _SetHsjxx(_DataGridView, false);
                    if (invoiceService.CopyInvoiceData(newfp, _fpxx))
                    {
                        BindInvoiceToControls();
                        _ShowDataGridMxxx(_DataGridView);
                        // Imported lines must stay as they came from the file, so the combos are
                        // limited to ComboBox editing, the grid becomes read-only and adding rows
                        // is disabled.
                        ProductNameCombo.Edit = EditStyle.ComboBox;
                        ProductCategoryCombo.Edit = EditStyle.ComboBox;
                        ProductUnitCombo.Edit = EditStyle.ComboBox;
                        ProductQuantityCombo.Edit = EditStyle.ComboBox;
                        _DataGridView.ReadOnly = true;
                        _AddRowButton.Enabled = false;
                        _spmcBt.Visible = false;
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    }
                }

            }
            deleteButton.Checked = false;
        }

        /// <summary>
        /// Gets the file's XML text through invoiceService.PadNumber(filepath, 0) and returns
        /// null when that text is empty. Setting XmlResolver to null stops LoadXml resolving
        /// external resources. Any expected node that is missing raises a NullReferenceException,
        /// and a non-numeric kpjh raises a FormatException. Both are caught, logged and turned into
        /// a null result, which the caller reports as a load failure.
        /// </summary>
        private InvoiceInfo ParseFpxxFromXml(string filepath)
        {
            try
            {
                string string_result = invoiceService.PadNumber(filepath, 0);
                if (string.IsNullOrEmpty(string_result))
                {
                    return null;
                }
                InvoiceInfo fp = new InvoiceInfo(InvoiceType2.PTFP, "", "");
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(string_result);
                XmlNode bodyNode = xmlDoc.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5338));
                fp.fpdm = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5362)).InnerText;
                fp.fphm = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5374)).InnerText;
                fp.gfsh = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5386)).InnerText;
                fp.gfmc = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5406)).InnerText;
                fp.xfsh = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5424)).InnerText;
                fp.xfmc = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5444)).InnerText;
                fp.je = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5462)).InnerText;
                fp.sLv = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5470)).InnerText;
                fp.se = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5478)).InnerText;
                fp.kprq = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5486)).InnerText;
                // An empty value leaves kpjh at its default instead of failing Convert.ToInt32.
                string kpjh = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5498)).InnerText;
                if (!string.IsNullOrEmpty(kpjh))
                {
                    fp.kpjh = Convert.ToInt32(kpjh);
                }
                fp.redNum = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5510)).InnerText;
                string spxxStr = bodyNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(5524)).InnerText;
                return fp;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.KKhhxK0eFw(5536) + ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// 检查输入值是否合法，不合法给出提示，由调用者处理后续操作
        /// </summary>
        private bool ValidateRedNum(InvoiceInfo redfp)
        {
            // Trims the number and rejects it when its first six characters match a fixed prefix.
            // It also rejects it when invoiceService.IsNumberUsed returns false. Each rejection
            // shows a message carrying the number, and the caller then stops the import. A null
            // redNum would throw here, but ParseFpxxFromXml always sets it from InnerText.
            string redNumStr = redfp.redNum.Trim();
            if (redNumStr.Length >= 6 && redNumStr.Substring(0, 6) == ResourceStrings.StringTable.KKhhxK0eFw(5570))
            {
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(5586), new string[] { redNumStr });
                return false;
            }
            if (!invoiceService.IsNumberUsed(redNumStr))
            {
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(5610), new string[] { redNumStr });
                return false;
            }
            return true;
        }

        private void ClearSavedInvoiceFields()
        {
            // Clears the file path, buyer name and code kept from an earlier invoice so they
            // cannot carry into the next red invoice.
            SelectedFilePath = string.Empty;
            buyerName = string.Empty;
            dkfpCode = string.Empty;
        }

        /// <summary>
        /// 开红票
        /// </summary>
        /// <param name="sender">按钮</param>
        /// <param name="e">不使用</param>
        private void OnRedInvoiceButtonClick(object sender, EventArgs e)
        {
            // Red-invoice flow: the dialog supplies the original invoice's data, and
            // Invoice.GetRedInvoice derives the red invoice from it. The form's own code, number
            // and date are then put back, and the grid and rate choices are set up for the invoice
            // kind.
            RedInvoiceButton.Checked = true;
            RedInvoiceDialog fillRev_Invoice_form = new RedInvoiceDialog(_fpxx.Fplx);

            fillRev_Invoice_form.isSpecialMode = clearUnitOnNameChange;
            // flbmOverride starts false on each run and is set again below only when the original
            // has no code version.
            flbmOverride = false;
            ClearSavedInvoiceFields();
            DialogResult result = fillRev_Invoice_form.ShowDialog();
            if (result == DialogResult.OK)
            {
                ResetInvoiceForm(true);
                InvoiceInfo fpxxFromRedForm = fillRev_Invoice_form.invoiceInfo;
                if (fpxxFromRedForm != null)
                {
                    lastAmount = fpxxFromRedForm.je;
                    // The key is the first 32 bytes of Invoice.TypeByte and the IV the next 16, so
                    // TypeByte must hold at least 48 bytes or Array.Copy throws ArgumentException.
                    // The encrypted token combines a fixed text with the current time and is
                    // handed to the Invoice constructor.
                    byte[] typeBytes = BusinessObject.Invoice.TypeByte;
                    byte[] key = new byte[32];
                    Array.Copy(typeBytes, 0, key, 0, 32);
                    byte[] iv = new byte[16];
                    Array.Copy(typeBytes, 32, iv, 0, 16);
                    byte[] token = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.KKhhxK0eFw(3408) + DateTime.Now.ToString(ResourceStrings.StringTable.KKhhxK0eFw(1040))), key, iv);
                    // IsGfSqdFp_Static is static, so clearing it affects every Invoice, not just
                    // the one built next.
                    BusinessObject.Invoice.IsGfSqdFp_Static = false;
                    BusinessObject.Invoice bluefpFPLX07 = new BusinessObject.Invoice(_fpxx.Hsjbz, fpxxFromRedForm, token, (string)null);
                    // The current code, number and date are saved before _fpxx is replaced and are
                    // restored after it, so the red invoice keeps this form's numbering.
                    string fpdm = _fpxx.Fpdm;
                    string fphm = _fpxx.Fphm;
                    string kprq = _fpxx.Kprq;
                    BusinessObject.Invoice invObj = bluefpFPLX07.GetRedInvoice(_fpxx.Hsjbz);
                    // A null result or any code other than the expected one shows the error; only
                    // a non-null result continues into the assignment below.
                    if (invObj == null || bluefpFPLX07.GetCode() != ResourceStrings.StringTable.KKhhxK0eFw(4794))
                    {
                        MessageManager.ShowMsgBox(bluefpFPLX07.GetCode(), bluefpFPLX07.Params);
                    }
                    if (invObj == null)
                    {
                        fillRev_Invoice_form.Dispose();
                        return;
                    }

                    _fpxx = invObj;
                    // A missing or empty code version is stored as "" and sets flbmOverride.
                    if (fpxxFromRedForm.bmbbbh == null || fpxxFromRedForm.bmbbbh == "")
                    {
                        _fpxx.Bmbbbh = "";
                        flbmOverride = true;
                    }
                    else
                    {
                        _fpxx.Bmbbbh = fpxxFromRedForm.bmbbbh;
                    }

                    _fpxx.Fpdm = fpdm;
                    _fpxx.Fphm = fphm;
                    _fpxx.Kprq = kprq;
                    _fpxx.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
                    _fpxx.Fhr = fpxxFromRedForm.fhr;
                    _fpxx.Skr = fpxxFromRedForm.skr;
                    _fpxx.Gfmc = bluefpFPLX07.Gfmc;

                    // Party details are refreshed from the tax card and the seller address is
                    // cleared before the grid is redrawn.
                    SyncPartyInfoFromTaxCard();
                    ClearSellerAddress();
                    // When there are no items, the old grid rows are cleared so none are left
                    // behind.
                    if (_fpxx.GetSpxxs().Count == 0)
                    {
                        _DataGridView.Rows.Clear();
                    }

                    reset_fpxx(_fpxx.ZyfpLx == ZYFP_LX.SPECIAL_FP);

                    _ShowDataGridMxxx(_DataGridView);
                    _spmcBt.Visible = false;
                    // Selects the last column of the first row, if a row exists.
                    if (_DataGridView.Rows.Count > 0) _DataGridView.Rows[0].Cells[_DataGridView.ColumnCount - 1].Selected = true;
                    ProductNameCombo.Edit = EditStyle.ComboBox;
                    ProductCategoryCombo.Edit = EditStyle.ComboBox;
                    ProductUnitCombo.Edit = EditStyle.ComboBox;
                    ProductQuantityCombo.Edit = EditStyle.ComboBox;

                    string orgslvstr;
                    // For SPECIAL_FP, the grid headers switch, a fixed rate is cached through
                    // _GetSLv and one column is tagged. Other kinds get the normal headers.
                    if (_fpxx.ZyfpLx == ZYFP_LX.SPECIAL_FP)
                    {
                        UpdateGridHeaders(_DataGridView, true);
                        orgslvstr = ResourceStrings.StringTable.KKhhxK0eFw(4586);
                        cachedResult = _GetSLv(InvoiceType2.PTFP, orgslvstr, 0);
                        _DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3860)].Tag = ResourceStrings.StringTable.KKhhxK0eFw(3416);
                    }
                    else
                    {
                        UpdateGridHeaders(_DataGridView, false);
                    }
                    if (_fpxx.ZyfpLx == ZYFP_LX.QUICK_FP)
                    {
                        orgslvstr = ResourceStrings.StringTable.KKhhxK0eFw(2762);
                        cachedResult = _GetSLv(InvoiceType2.PTFP, orgslvstr, 0);
                    }
                    // A SHIYOUQI original turns the difference option on. Then the button is
                    // disabled for every red invoice, so the state cannot be toggled.
                    if (_fpxx.ZyfpLx == ZYFP_LX.SHIYOUQI)
                    {
                        _ChaeButton.Checked = true;
                    }

                    _ChaeButton.Enabled = false;

                    string spmc;
                    // For these four kinds, the ending of zyspmc picks zyfpTypeCombo's index, from 0
                    // to 3. If none of the four endings matches, the current selection stays as it
                    // is.
                    if (fpxxFromRedForm.zyfpLx == ZYFP_LX.USEDCAR ||
                        fpxxFromRedForm.zyfpLx == ZYFP_LX.TDYYSF ||
                        fpxxFromRedForm.zyfpLx == ZYFP_LX.XsjMotor ||
                        fpxxFromRedForm.zyfpLx == ZYFP_LX.Traffic)
                    {
                        spmc = fpxxFromRedForm.zyspmc;
                        if (spmc.EndsWith(ResourceStrings.StringTable.KKhhxK0eFw(1810)))
                        {
                            zyfpTypeCombo.SelectedIndex = 0;
                        }
                        else if (spmc.EndsWith(ResourceStrings.StringTable.KKhhxK0eFw(1824)))
                        {
                            zyfpTypeCombo.SelectedIndex = 1;
                        }
                        else if (spmc.EndsWith(ResourceStrings.StringTable.KKhhxK0eFw(1846)))
                        {
                            zyfpTypeCombo.SelectedIndex = 2;
                        }
                        else if (spmc.EndsWith(ResourceStrings.StringTable.KKhhxK0eFw(1860)))
                        {
                            zyfpTypeCombo.SelectedIndex = 3;
                        }
                    }
                }
                else
                {
                    // The dialog returned OK without invoice data. The form keeps the freshly
                    // reset _fpxx, which still receives the notes and numbers below.
                    lastAmount = string.Empty;
                    _DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3860)].Tag = null;
                }
                // The notes are built from the access code, which is also stored as the red number
                // along with the original invoice's code and number, before binding to the
                // controls.
                _fpxx.Bz = NotesUtil.GetRedInvNotes(fillRev_Invoice_form.accessCode);
                _fpxx.RedNum = fillRev_Invoice_form.accessCode;
                _fpxx.BlueFpdm = fillRev_Invoice_form.invoiceCode;
                _fpxx.BlueFphm = fillRev_Invoice_form.invoiceNumber;
                BindInvoiceToControls();
            }
            else
            {
                // On cancel the form is reset and the column tag is cleared, so no red-invoice
                // state remains.
                ResetInvoiceForm(false);

                _DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3860)].Tag = null;
            }
            // Puts the current cell on the last column of the first row whenever the grid has
            // rows.
            if (_DataGridView.RowCount>0)
            _DataGridView.CurrentCell = _DataGridView[_DataGridView.ColumnCount - 1, 0];
            fillRev_Invoice_form.Dispose();
        }
        #endregion
    }
}
