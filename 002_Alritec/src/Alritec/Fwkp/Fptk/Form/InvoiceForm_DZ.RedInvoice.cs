/*
 * Converts the form's current invoice (_fpxx) into a red invoice and resets the form when that
 * fails. The two dialog handlers build the red invoice locally through Invoice.GetRedInvoice. The
 * file and service handlers instead pass an InvoiceInfo to ApplyRedInvoiceSource, which checks it
 * with VerifyRedNumber and CheckBlueInvoice before invoiceService fills _fpxx. Every path starts
 * with ClearCachedValues. On success it calls RefreshData(true) before loading new data; on cancel
 * or failure it calls RefreshData(false), clears btnRefresh.Checked or clearedBmbbbh, and nulls
 * the "je" column Tag. The remaining methods manage blank tax rate entries and send buyer or
 * seller details to a save service.
 */
namespace Alritec.Fwkp.Fptk.Form
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows.Forms;
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Fwkp.Fptk;
    using Alritec.Fwkp.Fptk.Common.Forms;
    using Alritec.Fwkp.BusinessObject;
    using Alritec.Fwkp.CommonLibrary;

    public partial class InvoiceForm_DZ : InvoiceForm
    {
        // Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleRedRequestClick(object sender, EventArgs e)
        {
            // Marks the red mode button as active before the dialog opens, so it already reads as
            // pressed while the user is choosing.
            this.btnRefresh.Checked = true;

            // The application dialog always opens with the ZYFP invoice type, whatever type _fpxx
            // currently has.
            RedInvoiceDialog redDialog = new RedInvoiceDialog(InvoiceType2.ZYFP); // 打开红字发票申请单申请表
            redDialog.isSpecialMode = isDetailMode;

            // Cached values from an earlier attempt are cleared before any new red data is loaded,
            // so none of them leak into this invoice.
            ClearCachedValues();
            if (redDialog.ShowDialog() == DialogResult.OK)
            {
                // Clears the previous blue invoice data first; everything below writes into the
                // cleared form.
                this.RefreshData(true);

                // 获得返回发票打印数据  

                InvoiceInfo mzpt = redDialog.invoiceInfo;

                if (mzpt != null)
                {
                    // RedInvoiceCode takes the amount (je) of the returned application; the file
                    // and service paths reset it to empty instead.
                    RedInvoiceCode = mzpt.je;   //获取红字申请单金额
                    #region 设置当前发票为红票
                    // The key and IV are cut from Invoice.TypeByte: bytes 0 to 31 form the 32 byte
                    // key and bytes 32 to 47 the 16 byte IV, so TypeByte must hold at least 48
                    // bytes or Array.Copy throws.
                    byte[] key = BusinessObject.Invoice.TypeByte;
                    byte[] bKey = new byte[32];
                    Array.Copy(key, 0, bKey, 0, 32);
                    byte[] iv = new byte[16];
                    Array.Copy(key, 32, iv, 0, 16);
                    // The header passed to the Invoice constructor is "GF" plus today's date in
                    // yyyyddMM order, encoded as UTF-16 and then AES encrypted.
                    byte[] header = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("GF" + DateTime.Now.ToString("yyyyddMM")), bKey, iv);
                    // 红字发票，生成红字发票信息
                    BusinessObject.Invoice.IsGfSqdFp_Static = false;
                    // The blue invoice details (mzpt) and the current tax inclusive flag feed the
                    // Invoice object that produces the red copy.
                    BusinessObject.Invoice invoice = new BusinessObject.Invoice(_fpxx.Hsjbz, mzpt, header);
                    // Code, number and issue date are saved here because _fpxx is about to be
                    // replaced by redInv, and the form's own values must carry over to it.
                    string fpdm = _fpxx.Fpdm;
                    string fphm = _fpxx.Fphm;
                    string kprq = _fpxx.Kprq;
                    // GetRedInvoice builds the reversing invoice, using the same tax inclusive
                    // flag as the current form.
                    BusinessObject.Invoice redInv = invoice.GetRedInvoice(_fpxx.Hsjbz);
                    // A null result or any code other than "0" shows the code and its parameters
                    // to the user; a null result then ends the handler.
                    if ((redInv == null) || (invoice.GetCode() != "0"))
                    {
                        Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
                    }
                    if (redInv == null)
                    {
                        return;
                    }
                    // The form's working invoice becomes the red one, and the saved code, number
                    // and date are then written back onto it.
                    _fpxx = redInv;
                    _fpxx.Fpdm = fpdm;
                    _fpxx.Fphm = fphm;
                    _fpxx.Kprq = kprq;
                    // The issuer is always the logged-in user, while the reviewer and payee come
                    // from the application data.
                    _fpxx.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;       //设置开票人
                    _fpxx.Fhr = mzpt.fhr;  //复核人
                    _fpxx.Skr = mzpt.skr;  //收款人
                    _fpxx.Gfmc = invoice.Gfmc;
                    // Party details are filled first and the seller address is cleared afterwards,
                    // so whatever FillPartyInfo puts there does not remain.
                    FillPartyInfo();
                    ClearSellerAddress();
                    #endregion
                    // 开票明细中没有明细的情况
                    if (_fpxx.GetSpxxs().Count == 0)
                    {
                        // With no item lines the grid is emptied, so rows from the earlier invoice
                        // are not shown.
                        this._DataGridView.Rows.Clear();
                    }
                    // 根据价税合计、新金额和发票类型设置新金额
                    this._ShowDataGridMxxx(this._DataGridView);
                    // Hides the item name button and selects the last column of the first row,
                    // when there is a row.
                    _spmcBt.Visible = false;
                    if (this._DataGridView.Rows.Count > 0)
                        this._DataGridView.Rows[0].Cells[this._DataGridView.ColumnCount - 1].Selected = true;//默认选择最后一列
                    // Sets all four buyer combo boxes to EditStyle.AE after the red data is
                    // loaded.
                    this.buyerNameCombo.Edit = EditStyle.AE;
                    this.buyerTaxIdCombo.Edit = EditStyle.AE;
                    this.buyerAddressCombo.Edit = EditStyle.AE;
                    this.buyerBankCombo.Edit = EditStyle.AE;

                    // 发票明细中含价税合计
                    if (_fpxx.ZyfpLx == ZYFP_LX.HHZFP)
                    {
                        // Only the HHZFP type switches the grid to tax inclusive mode, takes the
                        // ZYFP tax rate from _GetSLv and tags the "je" column with "2". The other
                        // paths clear that tag back to null.
                        this.ApplyTaxInclusiveMode(this._DataGridView, true);
                        this.currentSlv = this._GetSLv(InvoiceType2.ZYFP, "1", 0);
                        this._DataGridView.Columns["je"].Tag = "2";

                    }
                    else
                    {
                        this.ApplyTaxInclusiveMode(this._DataGridView, false);
                    }

                    // For WLZKHH the difference button is shown as checked; it is then disabled
                    // for every type, so the user cannot change it on a red invoice.
                    if (_fpxx.ZyfpLx == ZYFP_LX.WLZKHH)
                    {
                        base._ChaeButton.Checked = true;
                    }

                    this._ChaeButton.Enabled = false;

                    // For these four types the difference category is read back from the text
                    // ending of zyspmc.
                    if (mzpt.zyfpLx == ZYFP_LX.BH
                        || mzpt.zyfpLx == ZYFP_LX.XJCY
                        || mzpt.zyfpLx == ZYFP_LX.YHCYSW
                        || mzpt.zyfpLx == ZYFP_LX.YJSE)
                    {
                        //如果是差额发票需要把差额类型保存过来
                        string m_ChaeType = mzpt.zyspmc;
                        // Suffixes map to indexes 0 to 3 in this order. A name that matches none
                        // of them leaves the combo box selection unchanged.
                        if (m_ChaeType.EndsWith("扣除额"))
                        {
                            this.chaeTypeCombo.SelectedIndex = 0;
                        }
                        else if (m_ChaeType.EndsWith("预缴税额"))
                        {
                            this.chaeTypeCombo.SelectedIndex = 1;
                        }
                        else if (m_ChaeType.EndsWith("减按计税"))
                        {
                            this.chaeTypeCombo.SelectedIndex = 2;
                        }
                        else if (m_ChaeType.EndsWith("差额征收"))
                        {
                            this.chaeTypeCombo.SelectedIndex = 3;
                        }
                    }
                }
                else
                {
                    // An OK dialog that returns no invoice data still goes on to write the notes
                    // and blue references below, from the dialog's codes.
                    RedInvoiceCode = string.Empty;
                    this._DataGridView.Columns["je"].Tag = null;
                }

                // The notes are built from the access code, which is also stored as RedNum next to
                // the blue invoice code and number.
                _fpxx.Bz = NotesUtil.GetRedInvNotes(redDialog.accessCode);
                _fpxx.RedNum = redDialog.accessCode;
                _fpxx.BlueFpdm = redDialog.invoiceCode;
                _fpxx.BlueFphm = redDialog.invoiceNumber;
                this.LoadAllControls();
            }
            else
            {
                // Cancelling the dialog restores the earlier data and clears the "je" tag.
                // btnRefresh stays checked on this path.
                this.RefreshData(false);
                this._DataGridView.Columns["je"].Tag = null;
            }
            // After any outcome, the current cell moves to the last column of row 0, but only if
            // the grid has rows.
            if (this._DataGridView.RowCount > 0) this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, 0];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOpenRedFileClick(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Offers xml files first, with an option for all files.
            openFileDialog.Filter = "xml文件|*.xml|所有文件|*.*";
            ClearCachedValues();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // invoiceService.FindInvoice reads the chosen file; a null result is reported
                // inside ApplyRedInvoiceSource.
                InvoiceInfo mzpt = invoiceService.FindInvoice(openFileDialog.FileName);
                this.ApplyRedInvoiceSource(mzpt);
            }
            else
            {
                // On cancel the red mode flags are reset, and the form is restored only if it
                // already holds a red invoice.
                this.btnRefresh.Checked = false;
                this.clearedBmbbbh = false;
                if (_fpxx.IsRed) this.RefreshData(false);// 还原
            }
            if (this._DataGridView.RowCount > 0) this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, 0];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyRedInvoiceSource(InvoiceInfo redInvoice)
        {
            // Empties RedInvoiceCode at the start, so file and service sources never keep an
            // amount from an earlier application.
            RedInvoiceCode = string.Empty;
            bool ok = true;
            // Checks run in this order and stop at the first failure: missing data (service error
            // shown), red number not valid, then blue invoice not reversible. Each check shows its
            // own message.
            if (redInvoice == null)
            {
                Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(this.invoiceService.GetErrorCode(), this.invoiceService.GetErrorParams());
                ok = false;
            }
            else if (!this.VerifyRedNumber(redInvoice.redNum, redInvoice.fplx, false))
            {
                ok = false;
            }
            else if (!this.CheckBlueInvoice(redInvoice.fplx, redInvoice.blueFpdm, redInvoice.blueFphm))
            {
                ok = false;
            }

            // On failure the form state is the same as after a cancelled file dialog.
            if (!ok)
            {
                this.btnRefresh.Checked = false;
                this.clearedBmbbbh = false;
                if (_fpxx.IsRed) this.RefreshData(false);// 还原
            }
            else
            {
                // After a successful check the form is cleared and the tax inclusive flag is
                // turned off, both on _fpxx and in the grid, before the service fills it.
                this.RefreshData(true); // 之前的蓝票清零
                _fpxx.Hsjbz = false;
                this._SetHsjxx(this._DataGridView, false);
                // Only when online are the generated red notes put in front of the source's own
                // notes.
                if (this.invoiceService.IsOnline())
                {
                    redInvoice.bz = NotesUtil.GetRedZyInvNotes(redInvoice.redNum, "") + redInvoice.bz;
                }
                // FillRedInvoice writes the source into _fpxx. If it returns false, the service
                // error is shown and the form is restored.
                if (this.invoiceService.IfLegalInvoice(redInvoice, _fpxx))
                {
                    this.FillPartyInfo();
                    this.ClearSellerAddress();
                    this.LoadAllControls();
                    // WLZKHH red invoices keep the difference button checked and disable the list
                    // button.
                    if (_fpxx.ZyfpLx == ZYFP_LX.WLZKHH)
                    {
                        base._ChaeButton.Checked = true;
                        base._QingdanButton.Enabled = false;
                    }
                    this._ChaeButton.Enabled = false;
                    // QueryBuyerInfo returns either three values or none, so the check on length
                    // below is true only when a record was found. Values 1 and 2 are then passed
                    // on as address and bank options.
                    string[] v2 = this.QueryBuyerInfo(redInvoice.gfsh, false);
                    if (v2.Length > 2)
                    {
                        this.LoadBuyerAddressOptions(v2[1]);
                        this.LoadBuyerBankOptions(v2[2]);
                    }
                    this._ShowDataGridMxxx(this._DataGridView);

                    this.buyerNameCombo.Edit = EditStyle.AE;
                    this.buyerTaxIdCombo.Edit = EditStyle.AE;
                    // Red invoices loaded this way are locked: the grid is read-only and rows
                    // cannot be added or deleted.
                    this._DataGridView.ReadOnly = true;
                    this._AddRowButton.Enabled = false;
                    this._DelRowButton.Enabled = false;
                    _spmcBt.Visible = false;
                }
                else
                {
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(this.invoiceService.GetErrorCode(), this.invoiceService.GetErrorParams());
                    this.RefreshData(false);
                }

            }
        }
        /// <summary>
        /// Calls one of two public services depending on b, with a, 1 and "1" as arguments, and
        /// returns Spbm, Hsbz and Lslv from the first row. It returns an empty array when there is
        /// no result, no DataTable or no rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] QueryBuyerInfo(string a, bool b)
        {
            List<string> list = new List<string>();
            object[] v0 = null;
            if (b)
            {
                v0 = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("FP_SelectProductList", new object[] { a, 1, "1" });
            }
            else
            {
                v0 = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("FP_SelectProductInfoByName", new object[] { a, 1, "1" });
            }
            if (v0 != null && v0.Length > 0)
            {
                DataTable dataTable = v0[0] as DataTable;
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    list.Add(dataTable.Rows[0]["Spbm"].ToString());
                    list.Add(dataTable.Rows[0]["Hsbz"].ToString());
                    list.Add(dataTable.Rows[0]["Lslv"].ToString());
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Returns false only when the blue invoice is found and fails a check. A number that is
        /// not an integer, or a lookup that finds nothing, lets it pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckBlueInvoice(InvoiceType2 invoiceType, string blueCode, string blueNumber)
        {
            int num;
            if (int.TryParse(blueNumber, out num))
            {
                InvoiceInfo mzpt = this.invoiceService.QueryInvoice(invoiceType, blueCode, num);
                if (mzpt != null)
                {
                    // A buyer name equal to this fixed text, or a buyer tax id of "0", marks an
                    // invoice that has already been reversed.
                    if (mzpt.gfmc == "作废打印冲红" || mzpt.gfsh == "0")
                    {
                        Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("该蓝字发票已经开具过红字发票，不是正常的蓝字发票，请选择其他的发票冲红。");
                        return false;
                    }
                    // A negative amount means the invoice is already a reversal, for example je
                    // "-100.00" compares below 0.00 and is rejected.
                    if (decimal.Parse(mzpt.je).CompareTo(decimal.Parse("0.00")) < 0)
                    {
                        Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("该发票已经红冲过,不能再次红冲", new string[] { "提示" });
                        return false;
                    }
                    // Cancelled (voided) blue invoices are rejected last.
                    if (mzpt.zfbz)
                    {
                        Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("该发票已经作废，不能红冲", new string[] { "提示" });
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// The QREDRequestInfo service returns the request number as its first element. An empty
        /// number does nothing, while no data at all resets the red mode state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLoadFromServiceClick(object sender, EventArgs e)
        {
            ClearCachedValues();
            object[] data = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("QREDRequestInfo", null);
            if (data != null && data.Length > 0)
            {
                string num = data[0].ToString();
                if (num.Length > 0)
                {
                    InvoiceInfo mydInvoice = invoiceService.LoadInvoice(num);
                    this.ApplyRedInvoiceSource(mydInvoice);
                }
            }
            else
            {
                this.btnRefresh.Checked = false;
                this.clearedBmbbbh = false;
                if (_fpxx.IsRed) this.RefreshData(false);// 还原
            }
        }
        /// <summary>
        /// A null red number fails without any message. Otherwise the service must confirm the
        /// number is issued for this invoice type; errors are logged and reported, and the check
        /// returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool VerifyRedNumber(string redNum, InvoiceType2 invoiceType, bool flag)
        {
            if (redNum == null)
            {
                return false;
            }
            try
            {
                if (!invoiceService.IsInvoiceIssued(redNum, invoiceType))
                {
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), redNum);
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("检查红字发票出错：" + e.ToString());
                Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("【红票】获取编号[" + redNum + "]的发票失败，建议进行<发票校验>", redNum);
                return false;
            }

            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleRedInvoiceMenuClick(object sender, EventArgs e)
        {
            // The item name button's Leave handler is detached while dialogs run and is attached
            // again in finally, even on the early return or an exception.
            this._spmcBt.Leave -= new EventHandler(this._spmcBt_leave);
            try
            {
                // For ZYFP the button does not start red issuing here; it shows a copy, paste and
                // delete menu under the button and returns.
                if (_fpxx.Fplx == InvoiceType2.ZYFP)
                {
                    ContextMenuStrip contextMenu = new ContextMenuStrip();
                    List<ToolStripItem> middleList = new List<ToolStripItem>();
                    middleList.Add(this.menuItemCopy);
                    middleList.Add(this.menuItemPaste);
                    middleList.Add(this.menuItemDelete);
                    contextMenu.Items.AddRange(middleList.ToArray());
                    contextMenu.Show(this, new Point(this.btnRefresh.Bounds.X, this.btnRefresh.Bounds.Bottom));
                    return;
                }
                this.ClearCachedValues();
                // Runs only when red mode is not active yet. Pressing the button again while it is
                // checked goes to the else branch, which resets the form.
                if (!this.btnRefresh.Checked)
                {
                    this.btnRefresh.Checked = true;
                    InvoiceVerifyForm _fptk_pp = new InvoiceVerifyForm(_fpxx.Fplx);
                    // The verify dialog opens with the invoice type and mixed type of the current
                    // invoice.
                    _fptk_pp.mixedInvoiceType = _fpxx.ZyfpLx;
                    if (_fptk_pp.ShowDialog() == DialogResult.OK)
                    {
                        this.RefreshData(true);
                        // 获得返回发票打印数据
                        InvoiceInfo mzpt = _fptk_pp.selectedInvoice;
                        this.clearedBmbbbh = false;
                        // clearedBmbbbh is set only when the selected invoice has no code version,
                        // and Bmbbbh is then set to empty; every failure path resets the flag.
                        if (mzpt != null)
                        {
                            // 企业编码
                            if (mzpt.bmbbbh == null || mzpt.bmbbbh == "")
                            {
                                _fpxx.Bmbbbh = "";
                                this.clearedBmbbbh = true;
                            }
                            else
                            {
                                _fpxx.Bmbbbh = mzpt.bmbbbh;
                            }
                            RedInvoiceCode = mzpt.je;   //获取红字申请单金额
                            #region 设置当前发票为红票
                            byte[] key = BusinessObject.Invoice.TypeByte;
                            byte[] bKey = new byte[32];
                            Array.Copy(key, 0, bKey, 0, 32);
                            byte[] iv = new byte[16];
                            Array.Copy(key, 32, iv, 0, 16);
                            byte[] header = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("GF" + DateTime.Now.ToString("yyyyddMM")), bKey, iv);
                            // 红字发票，生成红字发票信息
                            BusinessObject.Invoice.IsGfSqdFp_Static = false;
                            BusinessObject.Invoice invoice = new BusinessObject.Invoice(_fpxx.Hsjbz, mzpt, header);
                            string fpdm = _fpxx.Fpdm;
                            string fphm = _fpxx.Fphm;
                            string kprq = _fpxx.Kprq;
                            BusinessObject.Invoice redInv = invoice.GetRedInvoice(_fpxx.Hsjbz);
                            if ((redInv == null) || (invoice.GetCode() != "0"))
                            {
                                Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
                            }
                            if (redInv == null)
                            {
                                return;
                            }
                            _fpxx = redInv;
                            _fpxx.Fpdm = fpdm;
                            _fpxx.Fphm = fphm;
                            _fpxx.Kprq = kprq;
                            // For DZFP invoices that are not WLZKHH, the type becomes the form's
                            // zyfpType instead of the one copied from the blue invoice.
                            if (_fpxx.Fplx == InvoiceType2.DZFP && _fpxx.ZyfpLx != ZYFP_LX.WLZKHH)
                            {
                                _fpxx.SetZyfpLx(this.zyfpType);
                            }
                            _fpxx.Gfmc = invoice.Gfmc;
                            FillPartyInfo();
                            ClearSellerAddress();
                            _fpxx.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;       //设置开票人
                            _fpxx.Fhr = mzpt.fhr;  //复核人
                            _fpxx.Skr = mzpt.skr;  //收款人
                            #endregion

                            // 开票明细中没有明细的情况
                            if (_fpxx.GetSpxxs().Count == 0)
                            {
                                this._DataGridView.Rows.Clear();
                            }
                            this.reset_fpxx(false);
                            // 根据价税合计、新金额和发票类型设置新金额
                            this._ShowDataGridMxxx(this._DataGridView);
                            _spmcBt.Visible = false;
                            if (this._DataGridView.Rows.Count > 0)
                                this._DataGridView.Rows[0].Cells[this._DataGridView.ColumnCount - 1].Selected = true;//默认选择最后一列
                            // 发票明细中含价税合计
                            if (_fpxx.Fplx == InvoiceType2.ZYFP)
                            {
                                if (_fpxx.ZyfpLx == ZYFP_LX.HHZFP)
                                {
                                    this.ApplyTaxInclusiveMode(this._DataGridView, true);
                                    this.currentSlv = this._GetSLv(InvoiceType2.ZYFP, "1", 0);
                                    this._DataGridView.Columns["je"].Tag = "2";

                                }
                                else
                                {
                                    this.ApplyTaxInclusiveMode(this._DataGridView, false);
                                }
                            }
                            // When checkBuyerTaxId is set, the seller combo boxes are set to AE in
                            // place of the buyer ones, the same swap SubmitItemRow makes.
                            if (this.checkBuyerTaxId)
                            {
                                this.sellerNameCombo.Edit = EditStyle.AE;
                                this.sellerTaxIdCombo.Edit = EditStyle.AE;
                                this.cmbGFYHZH.Edit = EditStyle.AE;
                                this.sellerBankCombo.Edit = EditStyle.AE;
                            }
                            else
                            {
                                this.buyerNameCombo.Edit = EditStyle.AE;
                                this.buyerTaxIdCombo.Edit = EditStyle.AE;
                                this.buyerAddressCombo.Edit = EditStyle.AE;
                                this.buyerBankCombo.Edit = EditStyle.AE;
                            }
                            this._ChaeButton.Enabled = false;
                        }
                        else
                        {
                            this._DataGridView.Columns["je"].Tag = null;
                            RedInvoiceCode = string.Empty;
                        }
                        // Here the notes come from the blue invoice code and number, unlike the
                        // application path, which uses the access code.
                        _fpxx.Bz = NotesUtil.GetRedInvNotes(_fptk_pp.invoiceCode, _fptk_pp.invoiceNumber);

                        _fpxx.BlueFpdm = _fptk_pp.invoiceCode;
                        _fpxx.BlueFphm = _fptk_pp.invoiceNumber;
                        this.LoadAllControls();

                        // Runs after LoadAllControls, so the checked difference button is set
                        // after the controls are reloaded.
                        if (_fpxx.ZyfpLx == ZYFP_LX.WLZKHH)
                        {
                            base._ChaeButton.Checked = true;
                        }
                    }
                    else
                    {
                        this.RefreshData(false);
                        this._DataGridView.Columns["je"].Tag = null;
                    }
                }
                else
                {
                    this.clearedBmbbbh = false;
                    this.RefreshData(false);
                    this._DataGridView.Columns["je"].Tag = null;
                }
                if (this._DataGridView.RowCount > 0) this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, 0];
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
                Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(ex.Message);
                this.clearedBmbbbh = false;
                this.RefreshData(false);
                this._DataGridView.Columns["je"].Tag = null;
            }
            finally
            {
                this._spmcBt.Leave += new EventHandler(this._spmcBt_leave);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSlvItem()
        {
            // Inserting at Count adds the entry at the end. Whether a matching entry counts as
            // present depends on how SLV defines equality.
            int num = this.comboBox_SLV.Items.Count;
            SLV value = new SLV(_fpxx.Fplx, ZYFP_LX.PTZYFP, "", "", "");
            if (!this.comboBox_SLV.Items.Contains(value))
            {
                this.comboBox_SLV.Items.Insert(num, value);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveEmptySlvItem()
        {
            // Only the last entry is looked at, and it is removed only if it is an SLV whose
            // DataValue is empty.
            if (this.comboBox_SLV.Items.Count > 0)
            {
                int num = this.comboBox_SLV.Items.Count - 1;
                SLV sLV = this.comboBox_SLV.Items[num] as SLV;
                if (sLV != null && sLV.DataValue == "")
                {
                    this.comboBox_SLV.Items.RemoveAt(num);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSubmitClick(object sender, EventArgs e)
        {
            // Always adds new buyer details; the update path needs SubmitItemRow(true).
            SubmitItemRow(false);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SubmitItemRow(bool save)
        {
            // Name, tax id, address and bank are packed in this order, taken from the seller
            // fields when checkBuyerTaxId is set and from the buyer fields otherwise.
            object[] data = new object[4];
            if (this.checkBuyerTaxId)
            {
                data[0] = this.sellerNameCombo.Text;
                data[1] = this.sellerTaxIdCombo.Text;
                data[2] = this.cmbGFYHZH.Text;
                data[3] = this.sellerBankCombo.Text;
            }
            else
            {
                data[0] = this.buyerNameCombo.Text;
                data[1] = this.buyerTaxIdCombo.Text;
                data[2] = this.buyerAddressCombo.Text;
                data[3] = this.buyerBankCombo.Text;
            }
            // For ZYFP an empty buyer tax id blocks saving and only shows a prompt. This check
            // reads the buyer field even when seller fields were packed.
            if (_fpxx.Fplx == InvoiceType2.ZYFP && this.buyerTaxIdCombo.Text.Trim() == "")
            {
                Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("请选择购方单位,或者点击重新选择按钮打开添加购方信息窗口!");
            }
            else if (save)
            {
                Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("FP_UpdateGFInfo", data);
            }
            else
            {
                Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("FP_AddGFInfo", data);
            }
        }
    }
}
