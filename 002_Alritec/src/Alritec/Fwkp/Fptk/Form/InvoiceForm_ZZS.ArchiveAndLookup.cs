/*
 * Fills the invoice entry form from one of two sources: a zip archive that is checked, unpacked
 * and parsed into header and detail dictionaries, or an invoice the user picks in a lookup dialog.
 * Both paths pass the detail rows through ProcessDiscountLines and then split. Red invoices get
 * their original-invoice reference from the notes and must pass invoiceService's check. Blue
 * ones are rebuilt as a new Invoice whose GetCode must return "0000". On success, both paths stamp
 * the issuer, switch to list mode above eight items, sync party data and rebind the grid, mutating
 * or replacing the shared _fpxx field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup.Login;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Imports an invoice from a zip file the user chooses. Both settings read at the start
        /// must be non-empty and IsCertificateFileValid must pass; otherwise the same message is
        /// shown and no dialog opens. Every failure after the file is chosen shows a message and
        /// returns. Any exception inside the try is logged and shown with the load-failure message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImportInvoiceFile()
        {
            certificatePath = PropertyUtil.GetValue("PDFFilePath");
            certificatePassword = PropertyUtil.GetValue("PDFFileName");
            if (certificatePassword.Length == 0 || certificatePath.Length == 0)
            {
                MessageManager.ShowMsgBox("INP-243136");
            }
            else if (!IsCertificateFileValid(certificatePath))
            {
                MessageManager.ShowMsgBox("INP-243136");
            }
            else
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "zip文件(*.zip)|*.zip";
                // sf is the folder under UserPath that SignAndExportFile writes into and
                // LoadInvoiceItemsFromFile reads from, so both calls must receive the same path.
                string sf = PropertyUtil.GetValue("UserPath") + "\\DecompressFile\\";
                string currentDirectory = null;
                try
                {
                    if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    string fileName = openFileDialog.FileName;
                    // The chosen archive is checked before anything is unpacked, and a rejected
                    // file stops the import with its own message.
                    if (!IsTaxCodeFileValid(fileName))
                    {
                        MessageManager.ShowMsgBox("INP-243137");
                        return;
                    }
                    string msg = "";
                    // The working directory is switched to the COMP folder under UserPath for the
                    // export and load steps. Each branch below sets it back to the saved value
                    // before any form work.
                    currentDirectory = Directory.GetCurrentDirectory();
                    string path = PropertyUtil.GetValue("UserPath") + "\\COMP";
                    Directory.SetCurrentDirectory(path);
                    // On failure, msg carries the reason, which is shown as the argument of the
                    // message.
                    if (!SignAndExportFile(fileName, sf, out msg))
                    {
                        MessageManager.ShowMsgBox("INP-243138", new string[]
                        {
                                msg
                        });
                        Directory.SetCurrentDirectory(currentDirectory);
                    }
                    else
                    {
                        // fpxx_zb receives the header fields and list_mx one dictionary per detail
                        // row. Both are filled through ref by LoadInvoiceItemsFromFile and then
                        // mapped onto a new InvoiceInfo by FillInvoice.
                        Dictionary<string, string> fpxx_zb = new Dictionary<string, string>();
                        List<Dictionary<string, string>> list_mx = new List<Dictionary<string, string>>();
                        if (!LoadInvoiceItemsFromFile(sf, ref fpxx_zb, ref list_mx))
                        {
                            MessageManager.ShowMsgBox("INP-243139");
                            Directory.SetCurrentDirectory(currentDirectory);
                        }
                        else
                        {
                            Directory.SetCurrentDirectory(currentDirectory);
                            InvoiceInfo fpxx = new InvoiceInfo();
                            if (!FillInvoice(fpxx_zb, list_mx, ref fpxx))
                            {
                                MessageManager.ShowMsgBox("INP-243139");
                            }
                            else if (!ValidateInvoiceNotNull(fpxx))
                            {
                                MessageManager.ShowMsgBox("INP-243139");
                            }
                            else
                            {
                                // Discount rows are relabelled before the form is reset, so the
                                // rows later bound to the grid already carry their ratio names.
                                ProcessDiscountLines(fpxx);
                                ResetInvoiceForm(fpxx.isRed);
                                // The imported invoice takes the form's current invoice kind, and
                                // the form's existing items are cleared before the new ones
                                // arrive.
                                fpxx.fplx = _fpxx.Fplx;
                                _fpxx.DelSpxxAll();
                                MarkAttachedListFlag(fpxx);
                                bool flag = false;
                                if (fpxx.isRed)
                                {
                                    // For a red invoice, the reference to the original is read
                                    // from the notes. Special invoices keep the whole text as
                                    // redNum. Ordinary ones split it: a 20-character text gives a
                                    // 12-character code and an 8-character number, and an
                                    // 18-character text gives 10 and 8. Any other length leaves
                                    // the code and number fields as they were.
                                    string text = GetNotesInfo(fpxx.bz);
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        if (_fpxx.Fplx == InvoiceType2.ZYFP)
                                        {
                                            fpxx.redNum = text;
                                        }
                                        else if (_fpxx.Fplx == InvoiceType2.PTFP)
                                        {
                                            if (text.Length == 20)
                                            {
                                                fpxx.blueFpdm = text.Substring(0, 12);
                                                fpxx.blueFphm = text.Substring(12);
                                            }
                                            else if (text.Length == 18)
                                            {
                                                fpxx.blueFpdm = text.Substring(0, 10);
                                                fpxx.blueFphm = text.Substring(10);
                                            }
                                        }
                                    }
                                    fpxx.xfsh = this._fpxx.Xfsh;
                                    // The buyer check's result becomes flag, which decides between
                                    // the success block and the hint message further down.
                                    flag = this.invoiceService.CheckInvoice(fpxx, this._fpxx);
                                    // Agent, bank and notes fields are copied onto the form only
                                    // when the provider reports that it is online.
                                    if (this.invoiceService.IsOnline())
                                    {
                                        this._fpxx.Dk_qysh = fpxx.dkqysh;
                                        this._fpxx.Dk_qymc = fpxx.dkqymc;
                                        this._fpxx.Xfyhzh = fpxx.xfyhzh;
                                        _fpxx.Bz = fpxx.bz;
                                    }
                                    // When an ordinary red invoice still lacks the original code
                                    // or number, the user must pick the original in
                                    // InvoiceAuthForm, prefilled with whatever was found.
                                    // Cancelling that dialog ends the import.
                                    if (fpxx.isRed && _fpxx.Fplx == InvoiceType2.PTFP && (fpxx.blueFpdm.Length == 0 || fpxx.blueFphm.Length == 0))
                                    {
                                        InvoiceAuthForm searchFP = new InvoiceAuthForm(_fpxx.Fplx);
                                        searchFP.SpecialInvoiceType = _fpxx.ZyfpLx;
                                        searchFP.InvoiceCode = fpxx.blueFpdm;
                                        searchFP.InvoiceNumber = fpxx.blueFphm;
                                        if (searchFP.ShowDialog() == DialogResult.OK)
                                        {
                                            string str = "";
                                            string str2 = "";
                                            // The notes are cut 32 characters after the start of
                                            // the marker, and the original-invoice reference is
                                            // inserted there, keeping the text on both sides. If
                                            // the notes lack the marker or are shorter than that,
                                            // they are replaced by the reference alone.
                                            int index = fpxx.bz.IndexOf("红字发票信息表编号：");
                                            if (index >= 0 && fpxx.bz.Length >= index + 32)
                                            {
                                                str = fpxx.bz.Substring(0, index + 32);
                                                str2 = fpxx.bz.Substring(index + 32, fpxx.bz.Length - (index + 32));
                                                fpxx.bz = str + NotesUtil.GetRedInvNotes(searchFP.InvoiceCode, searchFP.InvoiceNumber) + str2;
                                            }
                                            else
                                            {
                                                fpxx.bz = NotesUtil.GetRedInvNotes(searchFP.InvoiceCode, searchFP.InvoiceNumber);
                                            }
                                            fpxx.blueFpdm = searchFP.InvoiceCode;
                                            fpxx.blueFphm = searchFP.InvoiceNumber;
                                            _fpxx.Bz = fpxx.bz;
                                            // The form's notes are capped at 230 characters.
                                            if (_fpxx.Bz.Length > 230)
                                            {
                                                _fpxx.Bz = _fpxx.Bz.Substring(0, 230);
                                            }
                                            fpxx.xfsh = this._fpxx.Xfsh;
                                            // The buyer check runs again with the original
                                            // reference now filled in, and its result replaces the
                                            // earlier flag.
                                            flag = this.invoiceService.CheckInvoice(fpxx, this._fpxx);
                                            _fpxx.Gfdzdh = fpxx.gfdzdh;
                                            _fpxx.Gfyhzh = fpxx.gfyhzh;
                                            this._fpxx.Dk_qysh = fpxx.dkqysh;
                                            this._fpxx.Dk_qymc = fpxx.dkqymc;
                                            this._fpxx.Xfyhzh = fpxx.xfyhzh;
                                            BindInvoiceToControls();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    // Blue branch: the notes are Base64-encoded before the Invoice
                                    // constructor receives them.
                                    fpxx.bz = Convert.ToBase64String(ToolUtil.GetBytes(fpxx.bz));
                                    // The first 32 bytes and the following 16 bytes of
                                    // Invoice.TypeByte are passed to AES_Crypt.Encrypt. The data
                                    // encrypted is the Unicode bytes of a fixed sentence plus
                                    // today's date, and the result becomes the new Invoice's
                                    // additional info.
                                    byte[] typeByte = BusinessObject.Invoice.TypeByte;
                                    byte[] array = new byte[32];
                                    Array.Copy(typeByte, 0, array, 0, 32);
                                    byte[] array2 = new byte[16];
                                    Array.Copy(typeByte, 32, array2, 0, 16);
                                    byte[] additionalInfo = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("投标人不得更改发票票面信息" + DateTime.Now.ToString("yyyy年MM月dd日")), array, array2);
                                    BusinessObject.Invoice.IsGfSqdFp_Static = false;
                                    // Code, number and issue date are copied from the current
                                    // invoice before _fpxx is replaced. The new object is built
                                    // only from fpxx, so without this copy it would lose them.
                                    fpxx.fpdm = _fpxx.Fpdm;
                                    fpxx.fphm = _fpxx.Fphm;
                                    fpxx.kprq = _fpxx.Kprq;
                                    _fpxx = new BusinessObject.Invoice(false, fpxx, additionalInfo, null);
                                    // These agent and bank fields are set again on the new object
                                    // after construction.
                                    _fpxx.Dk_qysh = fpxx.dkqysh;
                                    _fpxx.Dk_qymc = fpxx.dkqymc;
                                    _fpxx.Xfyhzh = fpxx.xfyhzh;
                                    // A blue invoice counts as accepted only when the new object's
                                    // GetCode returns "0000".
                                    flag = this._fpxx.GetCode() == "0000";
                                }
                                if (flag)
                                {
                                    // Success steps shared by both branches: the issuer becomes
                                    // the logged-in user's name and the notes are upper-cased.
                                    _fpxx.Kpr = UserInfo.Yhmc;
                                    _fpxx.Bz = _fpxx.Bz.ToUpper();
                                    // More than eight items switches the invoice to list mode,
                                    // which also disables the add-row button further down.
                                    if (_fpxx.GetSpxxs().Count > 8)
                                    {
                                        _fpxx.SetQdbz(true);
                                    }
                                    // A failed agent tax-rate check shows a message and resets the
                                    // form, but the steps below still run.
                                    if (!DKSlv_isvalid())
                                    {
                                        MessageBox.Show("启用代开选项必须填写销售方地址电话类型的代开税率！");
                                        ResetInvoiceForm(false);
                                    }
                                    hasSaved = true;
                                    SyncPartyInfoFromTaxCard();
                                    _fpxx.Xfyhzh = fpxx.wspzhm;
                                    // Seller details are looked up by the agent tax number. The
                                    // second element feeds the address options only when more than
                                    // two elements come back.
                                    string[] array3 = this.GetInvoiceDetails(fpxx.dkqysh, true);
                                    if (array3.Length > 2)
                                    {
                                        this.LoadAddressOptions(array3[1]);
                                    }
                                    // Old grid rows are removed before binding, so the grid shows
                                    // only the imported items.
                                    _DataGridView.Rows.Clear();
                                    this.BindInvoiceToControls();
                                    remarkTextBox.Text = this.MergeInvoiceNotes(fpxx.dkqymc, fpxx.dkqysh);
                                    _ShowDataGridMxxx(_DataGridView);
                                    if (_DataGridView.RowCount > 0)
                                    {
                                        // Moves the grid cursor to the last column of the last
                                        // row.
                                        _DataGridView.CurrentCell = _DataGridView[_DataGridView.ColumnCount - 1, _DataGridView.RowCount - 1];
                                    }
                                    if (_spmcBt != null) _spmcBt.Visible = false;
                                    // HYSY invoices get the alternate grid headers; all others get
                                    // the default ones.
                                    if (_fpxx.ZyfpLx == ZYFP_LX.HYSY)
                                    {
                                        UpdateGridHeaders(_DataGridView, true);
                                    }
                                    else
                                    {
                                        UpdateGridHeaders(_DataGridView, false);
                                    }
                                    if (_fpxx.Qdbz)
                                    {
                                        _AddRowButton.Enabled = false;
                                    }
                                }
                                else
                                {
                                    // A rejected invoice shows the provider's hint message with
                                    // its invoice numbers, and the form is reset as a blue
                                    // invoice.
                                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                                    ResetInvoiceForm(false);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    MessageManager.ShowMsgBox("INP-243139");
                }
                finally
                {
                    if (currentDirectory != null)
                    {
                        Directory.SetCurrentDirectory(currentDirectory);
                    }
                    openFileDialog.Dispose();
                }
            }
        }

        /// <summary>
        /// Prepares detail rows before they reach the form. A tax rate of exactly 0.015 first
        /// switches the special type to JZ_50_15. The header rate is then set from the first row
        /// and cleared to empty if any later row differs. Rows come from Mxxx, or from Qdxx when
        /// Mxxx is empty. At least one row must exist, since row 0 is read unconditionally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessDiscountLines(InvoiceInfo fpxx)
        {
            double num;
            if (double.TryParse(fpxx.sLv, out num) && num == 0.015)
            {
                fpxx.zyfpLx = ZYFP_LX.JZ_50_15;
            }
            List<Dictionary<InvoiceItemField, string>> list = new List<Dictionary<InvoiceItemField, string>>();
            list = ((fpxx.Mxxx.Count == 0) ? fpxx.Qdxx : fpxx.Mxxx);
            string text = "-100";
            fpxx.sLv = list[0][InvoiceItemField.SLV];
            for (int j = 0; j < list.Count; j++)
            {
                if (fpxx.sLv != list[j][InvoiceItemField.SLV])
                {
                    fpxx.sLv = "";
                }
                // FPHXZ "1" marks a discount row. Its quantity, unit price, unit and spec are
                // blanked, and the rows it discounts are re-marked "2".
                if (list[j][InvoiceItemField.FPHXZ] == "1")
                {
                    list[j][InvoiceItemField.SL] = "";
                    list[j][InvoiceItemField.DJ] = "";
                    list[j][InvoiceItemField.JLDW] = "";
                    list[j][InvoiceItemField.GGXH] = "";
                    // A row named 折扣额 discounts only the row just above it. Example: a discount
                    // amount of -10 on a row of 100 gives 10.00000, so the name becomes
                    // *折扣*10.00000%*.
                    if (list[j][InvoiceItemField.SPMC] == "折扣额")
                    {
                        text = (-double.Parse(list[j][InvoiceItemField.JE]) / double.Parse(list[j - 1][InvoiceItemField.JE]) * 100.0).ToString("f5");
                        list[j][InvoiceItemField.SPMC] = "*折扣*" + text + "%*";
                        list[j - 1][InvoiceItemField.FPHXZ] = "2";
                    }
                    else
                    {
                        num = 0.0;
                        // Otherwise the row's name holds how many rows above it are discounted.
                        // Their amounts are summed and each row is marked "2". Example: name "2",
                        // rows above of 60 and 40, discount -10 gives a sum of 100, a ratio of
                        // 10.00000 and the name *折扣*2-10.00000%*. A name that is not an integer
                        // throws here.
                        int num2 = int.Parse(list[j][InvoiceItemField.SPMC]);
                        while (num2 > 0)
                        {
                            num += double.Parse(list[j - num2][InvoiceItemField.JE]);
                            list[j - num2][InvoiceItemField.FPHXZ] = "2";
                            num2--;
                        }
                        text = (-double.Parse(list[j][InvoiceItemField.JE]) / num * 100.0).ToString("f5");
                        Dictionary<InvoiceItemField, string> row = list[j];
                        InvoiceItemField field = InvoiceItemField.SPMC;
                        string[] parts = new string[5]
                        {
                            "*折扣*",
                            list[j][InvoiceItemField.SPMC],
                            "-",
                            text,
                            "%*"
                        };
                        row[field] = string.Concat(parts);
                    }
                }
            }
        }

        /// <summary>
        /// Loads an invoice the user picks in the lookup dialog. The Leave handler of _spmcBt is
        /// detached for the whole call and reattached in finally, so it comes back even when a step
        /// returns early or throws. Exceptions are only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSelectRedInvoiceClick(object sender, EventArgs e)
        {
            _spmcBt.Leave -= _spmcBt_leave;
            WSPZCXForm wSPZCXForm = null;
            try
            {
                ClearSavedInvoiceFields();
                wSPZCXForm = new WSPZCXForm(invoiceType);
                wSPZCXForm.IsRed = _fpxx.IsRed;
                if (wSPZCXForm.ShowDialog() == DialogResult.OK)
                {
                    // The remark text and lastAmount are read before ResetInvoiceForm runs. The
                    // remark supplies the original-invoice reference, and lastAmount is written
                    // back once a red invoice is loaded.
                    string bz = remarkTextBox.Text;
                    string htbbbm = lastAmount;
                    ResetInvoiceForm(wSPZCXForm.IsRed);
                    TaxAgentInvoice selectedInvoice = wSPZCXForm.selectedInvoice;
                    if (selectedInvoice != null && selectedInvoice.fpxx != null)
                    {
                        // buyerName and dkfpCode receive the selected invoice's code and number.
                        buyerName = selectedInvoice.fpxx.fpdm;
                        dkfpCode = selectedInvoice.fpxx.fphm;
                        if (invoiceType == InvoiceType2.PTFP)
                        {
                            // Ordinary invoices switch the grid to tax-inclusive amounts before
                            // loading.
                            _SetHsjxx(_DataGridView, true);
                        }
                        InvoiceInfo fpxx = selectedInvoice.fpxx;
                        ProcessDiscountLines(fpxx);
                        fpxx.fplx = _fpxx.Fplx;
                        _fpxx.DelSpxxAll();
                        MarkDetailFlagIfNeeded(fpxx);
                        // If the provider's CanCancel check fails, the user is told red invoices
                        // need tax-inclusive items and the form is reset.
                        if (!invoiceService.CanCancel(fpxx))
                        {
                            MessageBox.Show("红字发票限制必须开具含税金额类商品");
                            ResetInvoiceForm(false);
                            return;
                        }
                        bool flag = false;
                        if (fpxx.isRed)
                        {
                            // Unlike the import path, the reference comes from the remark the user
                            // typed, and a missing or malformed reference stops the load. Special
                            // invoices need any non-empty text; otherwise message INP-243141 is
                            // shown. Ordinary invoices need 20 or 18 characters, split as in
                            // ImportInvoiceFile; otherwise INP-243140 is shown.
                            string text = GetNotesInfo(bz);
                            if (!string.IsNullOrEmpty(text))
                            {
                                if (_fpxx.Fplx == InvoiceType2.ZYFP)
                                {
                                    fpxx.redNum = text;
                                }
                                else if (_fpxx.Fplx == InvoiceType2.PTFP)
                                {
                                    if (text.Length == 20)
                                    {
                                        fpxx.blueFpdm = text.Substring(0, 12);
                                        fpxx.blueFphm = text.Substring(12);
                                    }
                                    else if (text.Length == 18)
                                    {
                                        fpxx.blueFpdm = text.Substring(0, 10);
                                        fpxx.blueFphm = text.Substring(10);
                                    }
                                    else
                                    {
                                        MessageManager.ShowMsgBox("INP-243140");
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                if (_fpxx.Fplx == InvoiceType2.ZYFP)
                                {
                                    MessageManager.ShowMsgBox("INP-243141");
                                    return;
                                }
                                if (_fpxx.Fplx == InvoiceType2.PTFP)
                                {
                                    MessageManager.ShowMsgBox("INP-243140");
                                    return;
                                }
                            }
                            fpxx.xfsh = this._fpxx.Xfsh;
                            // The buyer check's result decides success. Unlike the import path,
                            // buyer, agent and bank fields are copied here whatever the provider's
                            // online state.
                            flag = this.invoiceService.CheckInvoice(fpxx, this._fpxx);
                            this._fpxx.Gfdzdh = fpxx.gfdzdh;
                            this._fpxx.Gfyhzh = fpxx.gfyhzh;
                            this._fpxx.Dk_qysh = fpxx.dkqysh;
                            this._fpxx.Dk_qymc = fpxx.dkqymc;
                            this._fpxx.Xfyhzh = fpxx.xfyhzh;
                            // The selected invoice's notes are appended on a new line after the
                            // form's existing notes instead of replacing them.
                            _fpxx.Bz = _fpxx.Bz + Environment.NewLine + fpxx.bz;
                            lastAmount = htbbbm;
                        }
                        else
                        {
                            // Same blue rebuild as in ImportInvoiceFile: Base64 notes, encrypted
                            // additional info, and code, number and date carried over from the old
                            // _fpxx.
                            fpxx.bz = Convert.ToBase64String(ToolUtil.GetBytes(fpxx.bz));
                            byte[] typeByte = BusinessObject.Invoice.TypeByte;
                            byte[] array = new byte[32];
                            Array.Copy(typeByte, 0, array, 0, 32);
                            byte[] array2 = new byte[16];
                            Array.Copy(typeByte, 32, array2, 0, 16);
                            byte[] additionalInfo = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("投标人不得更改发票票面信息" + DateTime.Now.ToString("yyyy年MM月dd日")), array, array2);
                            BusinessObject.Invoice.IsGfSqdFp_Static = false;
                            fpxx.fpdm = _fpxx.Fpdm;
                            fpxx.fphm = _fpxx.Fphm;
                            fpxx.kprq = _fpxx.Kprq;
                            _fpxx = new BusinessObject.Invoice(false, fpxx, additionalInfo, null);
                            _fpxx.Dk_qysh = fpxx.dkqysh;
                            _fpxx.Dk_qymc = fpxx.dkqymc;
                            _fpxx.Xfyhzh = fpxx.xfyhzh;
                            flag = this._fpxx.GetCode() == "0000";
                        }
                        if (flag)
                        {
                            _fpxx.Kpr = UserInfo.Yhmc;
                            _fpxx.Bz = _fpxx.Bz.ToUpper();
                            if (_fpxx.GetSpxxs().Count > 8)
                            {
                                _fpxx.SetQdbz(true);
                            }
                            if (!DKSlv_isvalid())
                            {
                                MessageBox.Show("启用代开选项必须填写销售方地址电话类型的代开税率！");
                                ResetInvoiceForm(false);
                            }
                            SyncPartyInfoFromTaxCard();
                            _fpxx.Xfyhzh = fpxx.wspzhm;
                            string[] array3 = this.GetInvoiceDetails(fpxx.dkqysh, true);
                            if (array3.Length > 2)
                            {
                                // The seller address from the lookup has its line breaks removed.
                                // A non-blank address on the selected invoice then takes
                                // precedence over it.
                                string xfdzdh = RemoveLineBreaks(array3[1]);
                                _fpxx.Xfdzdh = xfdzdh;
                            }
                            if (fpxx.xfdzdh.Trim() != string.Empty)
                            {
                                _fpxx.Xfdzdh = fpxx.xfdzdh;
                            }
                            _DataGridView.Rows.Clear();
                            BindInvoiceToControls();
                            remarkTextBox.Text = MergeInvoiceNotes(fpxx.dkqymc, fpxx.dkqysh);
                            _ShowDataGridMxxx(_DataGridView);
                            if (_DataGridView.RowCount > 0)
                            {
                                _DataGridView.CurrentCell = _DataGridView[_DataGridView.ColumnCount - 1, _DataGridView.RowCount - 1];
                            }
                            if (_spmcBt != null) _spmcBt.Visible = false;
                            // CEZS invoices disable the list button and check _ChaeButton.
                            if (_fpxx.ZyfpLx == ZYFP_LX.CEZS)
                            {
                                _QingdanButton.Enabled = false;
                                _ChaeButton.Checked = true;
                            }
                            if (_fpxx.ZyfpLx == ZYFP_LX.HYSY)
                            {
                                UpdateGridHeaders(_DataGridView, true);
                            }
                            else
                            {
                                UpdateGridHeaders(_DataGridView, false);
                            }
                            if (_fpxx.Qdbz)
                            {
                                _AddRowButton.Enabled = false;
                            }
                        }
                        else
                        {
                            MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                            ResetInvoiceForm(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                _spmcBt.Leave += _spmcBt_leave;
                if (wSPZCXForm != null)
                {
                    wSPZCXForm.Dispose();
                }
            }
        }


    }
}
