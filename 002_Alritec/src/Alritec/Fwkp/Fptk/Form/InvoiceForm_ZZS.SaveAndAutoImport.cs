/*
 * Turns declaration records into issued invoices for this form's auto-import flow.
 * OnAutoImportClick opens the AutoImport dialog with the current invoice code and number.
 * Afterwards it checks whether those values changed, to decide whether to leave the form as is,
 * close it, or reset it. SaveInvoice copies a record onto the form's current invoice `_fpxx` and
 * replaces it. AutoImportZpfp then issues that invoice and calls CreateInvoiceForType to allocate
 * the next blank one. The methods share `_fpxx` and `sellerTaxNo` and report back through the
 * static fields `AutoImport.resultMessage`, `success` and `stopRequested`.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Microsoft.Win32;

using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Framework.Startup.Login;
using Alritec.Fwkp.Fptk.Common.Forms;

using Alritec.Fwkp.BusinessObject;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Builds a new `_fpxx` from `djfp.Fpxx` and returns true only when the rebuilt invoice's
        /// code is "0". Most rejections set `djfp.Fpxx` to null and write a result line from
        /// template 6658: tax-clock date, record number, 0 and the error text. The nonzero-rate
        /// rejection in all-zero-rate mode writes neither.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool SaveInvoice(DeclarationRecord djfp)
        {
            bool result = true;
            // Kept for AutoImportZpfp, which records the issued invoice under this value unless it
            // is an empty string.
            sellerTaxNo = djfp.File;
            InvoiceInfo fpxx = djfp.Fpxx;
            // The current invoice's detail lines are dropped before the imported data is applied.
            // The list flag is then set from the imported line count.
            _fpxx.DelSpxxAll();
            MarkDetailFlagIfNeeded(fpxx);
            // In all-zero-rate mode the imported buyer becomes the seller. The buyer comes from
            // the form's current invoice, which CreateInvoiceForType filled with the own company's
            // data in this mode.
            if(isAllZeroRate)
            {
                fpxx.xfmc = fpxx.gfmc;
                fpxx.xfsh = fpxx.gfsh;
                fpxx.xfdzdh = fpxx.gfdzdh;
                fpxx.xfyhzh = fpxx.gfyhzh;
                fpxx.zyfpLx = ZYFP_LX.NCP_SG;
                fpxx.gfmc = _fpxx.Gfmc;
                fpxx.gfsh = _fpxx.Gfsh;
                fpxx.gfdzdh = _fpxx.Gfdzdh;
                fpxx.gfyhzh = _fpxx.Gfyhzh;
                List<Dictionary<InvoiceItemField, string>> mxxx = fpxx.Mxxx;
                // Every line must have rate 0. A single nonzero rate rejects the whole record.
                foreach(Dictionary<InvoiceItemField,string> spxx in mxxx)
                {
                    if (Double.Parse(spxx[InvoiceItemField.SL]) != 0)
                    {
                        return false;
                    }
                }
            }
            else if (invoiceService.IsInitialized() && !IsRestrictedMode())
            {
                List<Dictionary<InvoiceItemField, string>> mxxx = fpxx.Mxxx;
                foreach (Dictionary<InvoiceItemField, string> spxx in mxxx)
                {
                    // A zero-rate line whose LSLVBS flag is not "2" passes only if KCE, after
                    // trailing zeros are trimmed, starts with "*". For example "*000" gives "*"
                    // and passes, while "0" gives "" and is rejected.
                    if (Double.Parse(spxx[InvoiceItemField.SL]) == 0 && spxx[InvoiceItemField.LSLVBS] != "2")
                    {
                        if (!spxx[InvoiceItemField.KCE].TrimEnd('0').StartsWith("*"))
                        {
                            djfp.Fpxx = null;
                            string errInfo;
                            errInfo = ResourceStrings.StringTable.GetString(6618);
                            invoiceService.ShowMessage(errInfo);
                            string stringFormat = ResourceStrings.StringTable.GetString(6658);
                            object[] formatArgs = new object[4];
                            formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                            formatArgs[1] = djfp.Djh;
                            formatArgs[2] = 0;
                            formatArgs[3] = errInfo;
                            AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
                            return false;
                        }
                    }
                }
                // The seller block is always taken from the form's current invoice in this mode,
                // whatever the record contained.
                fpxx.xfmc = _fpxx.Xfmc;
                fpxx.xfsh = _fpxx.Xfsh;
                fpxx.xfdzdh = _fpxx.Xfdzdh;
                fpxx.xfyhzh = _fpxx.Xfyhzh;
            }
            else
            {
                // The imported seller's tax number and name are prepended to the remark, unless
                // the remark already contains either of them. Only then is the seller replaced.
                string XhsInfo = string.Format("(纳税人识别号:{0} 名称:{1})", fpxx.xfsh, fpxx.xfmc);
                if (!fpxx.bz.Contains(fpxx.xfsh) && !fpxx.bz.Contains(fpxx.xfmc))
                {
                    fpxx.bz = XhsInfo + Environment.NewLine + fpxx.bz;
                }
                fpxx.xfmc = _fpxx.Xfmc;
                fpxx.xfsh = _fpxx.Xfsh;
                // Address/phone and bank account are replaced only when the service is offline;
                // online, the imported values stay.
                if (!invoiceService.IsOnline())
                {
                    fpxx.xfdzdh = _fpxx.Xfdzdh;
                    fpxx.xfyhzh = _fpxx.Xfyhzh;
                }
            }
            // Code, number and date always come from the invoice CreateInvoiceForType allocated,
            // so a record cannot choose its own number.
            fpxx.fpdm = _fpxx.Fpdm;
            fpxx.fphm = _fpxx.Fphm;
            fpxx.kprq = _fpxx.Kprq;
            string bz = fpxx.bz;
            string end = string.Empty;
            // When the remark contains resource 6816, the text from the first occurrence of
            // resource 6832 onward is passed through GetSafeString with 113. The trimmed plain
            // remark is kept in `bz` for the new invoice.
            if (bz.Contains(ResourceStrings.StringTable.GetString(6816)))
            {
                end = bz.Substring(bz.IndexOf(ResourceStrings.StringTable.GetString(6832)));
                bz = bz.Substring(0, bz.IndexOf(ResourceStrings.StringTable.GetString(6832)))
                    + FPDJHelper.GetSafeString(end, 113);
                fpxx.bz = bz;
            }
            // Only the copy sent to ProcessInvoice is Base64-encoded; the plain `bz` is assigned
            // to `_fpxx.Bz` later.
            fpxx.bz = Convert.ToBase64String(ToolUtil.GetBytes(fpxx.bz));
            // The key is bytes 0–31 of TypeByte and the IV is bytes 32–47, so TypeByte needs at
            // least 48 bytes or Array.Copy throws. The encrypted timestamp is passed to the
            // Invoice constructor below.
            byte[] TypeByte = BusinessObject.Invoice.TypeByte;
            byte[] Key = new byte[32];
            Array.Copy(TypeByte, 0, Key, 0, 32);
            byte[] vi = new byte[16];
            Array.Copy(TypeByte, 32, vi, 0, 16);
            byte[] enTime = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.GetString(3408)
                + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), Key, vi);
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            // For these four special types, the form's type is carried onto the imported data and
            // every line's FPHXZ is reset to "0".
            if (_fpxx.ZyfpLx == ZYFP_LX.SLDK || _fpxx.ZyfpLx == ZYFP_LX.ESCFP
                || _fpxx.ZyfpLx == ZYFP_LX.ESCFPWGMQYFPTK || _fpxx.ZyfpLx == ZYFP_LX.ESCFPDSF)
            {
                fpxx.zyfpLx = _fpxx.ZyfpLx;
                List<Dictionary<InvoiceItemField, string>> mxxx = fpxx.Mxxx;
                foreach (Dictionary<InvoiceItemField, string> spxx in mxxx)
                {
                    spxx[InvoiceItemField.FPHXZ] = "0";
                }
            }

            // A false result uses the service's last error text as the reason in the result line.
            if (!invoiceService.ProcessInvoice(fpxx, IsRestrictedMode(),false,false))
            {
                djfp.Fpxx = null;
                string errInfo;
                errInfo = invoiceService.GetLastError();
                string stringFormat = ResourceStrings.StringTable.GetString(6658);
                object[] formatArgs = new object[4];
                formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                formatArgs[1] = djfp.Djh;
                formatArgs[2] = 0;
                formatArgs[3] = errInfo;
                AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
                return false;
            }
            // The line limit is 8 when CompanyType is 0 and 7 otherwise. For example, CompanyType
            // 1 with 9 lines and type ZYFP is rejected here. With any other type it continues and
            // gets the list flag below.
            int count = (TaxCardInstance.StateInfo.CompanyType == 0) ? 8 : 7;
            if (fpxx.Mxxx.Count > count)
            {
                if (TaxCardInstance.StateInfo.CompanyType != 0 && _fpxx.Fplx == InvoiceType2.ZYFP)
                {
                    djfp.Fpxx = null;
                    string errInfo;
                    errInfo = "不能在专票机器上开具9行以上明细的普票";
                    invoiceService.ShowMessage(errInfo);
                    string stringFormat = ResourceStrings.StringTable.GetString(6658);
                    object[] formatArgs = new object[4];
                    formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                    formatArgs[1] = djfp.Djh;
                    formatArgs[2] = 0;
                    formatArgs[3] = errInfo;
                    AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
                    return false;
                }
            }


            // From here on `_fpxx` is the rebuilt invoice. The previous object, with its code and
            // number, is no longer referenced by this form.
            _fpxx = new BusinessObject.Invoice(false, fpxx, enTime, null);
            if (fpxx.Mxxx.Count > count)
            {
                _fpxx.SetQdbz(true);
            }
            _fpxx.Xsdjbh = fpxx.xsdjbh;
            _fpxx.Bz = bz;
            _fpxx.Kpr = UserInfo.Yhmc;
            // A nonzero code is translated with the service's error code and parameters, not the
            // invoice's own.
            result = (_fpxx.GetCode() == "0");
            if (!result)
            {
                djfp.Fpxx = null;
                string errInfo = FPDJHelper.GetErrorMessage(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                string stringFormat = ResourceStrings.StringTable.GetString(6658);
                object[] formatArgs = new object[4];
                formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                formatArgs[1] = djfp.Djh;
                formatArgs[2] = 0;
                formatArgs[3] = errInfo;
                AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
            }
            return result;
        }

        /// <summary>
        /// Sets the list flag on `_fpxx` from the line count. With CompanyType 0 any type with more
        /// than 8 lines is flagged. Otherwise only PTFP with more than 7 lines is flagged. For
        /// example, CompanyType 2 with 8 lines flags PTFP but not ZYFP.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkDetailFlagIfNeeded(InvoiceInfo fpxx)
        {
            bool IsPtfp = TaxCardInstance.StateInfo.CompanyType == 0;
            if (!IsPtfp)
            {
                if (_fpxx.Fplx == InvoiceType2.PTFP && fpxx.Mxxx.Count > 7)
                {
                    _fpxx.SetQdbz(true);
                }
            }
            else
            {
                if (fpxx.Mxxx.Count > 8)
                {
                    _fpxx.SetQdbz(true);
                }
            }
        }
        /// <summary>
        /// Sets the list flag when the data carries a non-empty Qdxx list; null or empty leaves the
        /// flag unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkAttachedListFlag(InvoiceInfo fpxx)
        {
            if (fpxx.Qdxx != null && fpxx.Qdxx.Count > 0)
            {
                _fpxx.SetQdbz(true);
            }
        }
        /// <summary>
        /// Detaching the `_spmcBt` Leave handler keeps it from running during this method. The
        /// finally block re-adds it on every exit, including early returns and caught exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAutoImportClick(object sender, EventArgs e)
        {
            hasSelectedFile = false;
            flbmOverride = false;
            _spmcBt.Leave -= new EventHandler(this._spmcBt_leave);
            try
            {
                // When `clearUnitOnNameChange` is set, a special-invoice type must be selected
                // before importing.
                if (clearUnitOnNameChange && zyfpTypeCombo.SelectedIndex == -1)
                {
                    MessageManager.ShowMsgBox("未选择发票种类！请选择发票种类");
                    return;
                }

                // The dialog is disposed by the using block. Nothing is shown when the static
                // `hasConfigError` is set.
                using (AutoImport autoImport = new AutoImport(_fpxx.Fplx, _fpxx.GetSqSLv(), _fpxx.ZyfpLx))
                {
                if (!AutoImport.hasConfigError)
                {
                    string fpdm = _fpxx.Fpdm;
                    string fphm = _fpxx.Fphm;
                    // AutoImportZpfp writes the next code and number back into these properties
                    // after each issued invoice. Comparing them after the dialog tells whether
                    // anything was issued.
                    autoImport.CurFpdm = fpdm;
                    autoImport.CurFphm = fphm;
                    autoImport.FPTKForm = this;
                    // Follow-up work happens only when the dialog closes with Cancel.
                    if (autoImport.ShowDialog() == DialogResult.Cancel)
                    {
                        // Unchanged code and number mean nothing was issued, so the form stays as
                        // it was.
                        if (fpdm == autoImport.CurFpdm && fphm == autoImport.CurFphm)
                        {
                            return;
                        }
                        else if (autoImport.CurFpdm == "00000000000" || autoImport.CurFphm == "00000000")
                        {
                            string errorCode = invoiceService.GetErrorCode();
                            MessageManager.ShowMsgBox(errorCode);
                            if (errorCode != ResourceStrings.StringTable.GetString(5570))
                            {
                                // For any error code other than resource 5570, the FormClosing
                                // handler is removed first so it does not run on Close.
                                this.FormClosing -= new FormClosingEventHandler(this._InvoiceForm_FormClosing);
                                this.Close();
                            }
                            this.Close();
                            return;
                        }
                        else
                        {
                            // Invoices were issued, so a fresh blank invoice is allocated, bound
                            // to the controls, and the grid is reset.
                            CreateInvoiceForType();
                            BindInvoiceToControls();
                            LoadBankAccountOptions(_fpxx.Xfyhzh);
                            _DataGridView.Rows.Clear();
                            _SetHsjxx(_DataGridView, _fpxx.Hsjbz);
                        }
                    }
                }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown, not rethrown; the finally block still restores
                // the handler.
                logger.Error(ex.Message, ex);
                MessageManager.ShowMsgBox(ex.Message);
            }
            finally
            {
                _spmcBt.Leave += new EventHandler(this._spmcBt_leave);
            }
        }
        /// <summary>
        /// 初始化发票
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateInvoiceForType()
        {
            // When the type cannot be issued, `_fpxx` is left untouched.
            if (invoiceService.CanIssue(_fpxx.Fplx))
            {
                InvoiceType2 fplx = _fpxx.Fplx;
                // Index 0 holds the invoice code and index 1 the number. Null means none remain
                // and leads to the all-zero markers below.
                string[] getFpInfo = invoiceService.GetInvoiceCodes(fplx);

                if (getFpInfo != null)
                {
                    string kprq = _fpxx.Kprq;
                    string taxCode = invoiceService.GetTaxCode();
                    string corporation = invoiceService.GetCorporation();
                    string addressAndPhone = invoiceService.GetAddressAndPhone();
                    string bankAccount = invoiceService.GetBankAccount();
                    // A DaemonPath setting of exactly "2" switches the third constructor argument
                    // on.
                    string txlj = PropertyUtil.GetValue("FPXMXX", "DaemonPath");
                    byte[] TypeByte = BusinessObject.Invoice.TypeByte;
                    byte[] Key = new byte[32];
                    Array.Copy(TypeByte, 0, Key, 0, 32);
                    byte[] vi = new byte[16];
                    Array.Copy(TypeByte, 32, vi, 0, 16);
                    byte[] enTime = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.GetString(3408)
                        + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), Key, vi);
                    BusinessObject.Invoice.IsGfSqdFp_Static = false;
                    BusinessObject.Invoice invoice = new BusinessObject.Invoice(false, false, txlj.Equals("2"), _fpxx.Fplx, enTime, null);//生成Invoice对象
                    invoice.Fpdm = getFpInfo[0];
                    invoice.Fphm = getFpInfo[1];

                    // The own company goes on the buyer side in all-zero-rate mode and on the
                    // seller side otherwise. SaveInvoice relies on this placement.
                    if (isAllZeroRate)
                    {
                        invoice.Gfsh = taxCode;
                        invoice.Gfmc = corporation;
                        invoice.Gfdzdh = addressAndPhone;
                        invoice.Gfyhzh = bankAccount;
                    }
                    else
                    {
                        invoice.Xfsh = taxCode;
                        invoice.Xfmc = corporation;
                        invoice.Xfdzdh = addressAndPhone;
                        invoice.Xfyhzh = bankAccount;
                    }
                    // The issue date carries over from the invoice being replaced.
                    invoice.Kprq = kprq;
                    invoice.Kpr = UserInfo.Yhmc;
                    invoice.Skr = payeeCombo.Text;
                    invoice.Fhr = reviewerCombo.Text;
                    invoice.SetZyfpLx(currentZyfpLx);
                    // Starts the new invoice with one line holding the default tax item and rate.
                    invoice.AddSpxx(_SetDefaultSpsm(), _SetDefaultSpsLv(), currentZyfpLx);//设置默认税率和税目

                    _fpxx = invoice;
                }
                else
                {
                    _fpxx.Fpdm = "00000000000";
                    _fpxx.Fphm = "00000000";
                }
            }
        }

        /// <summary>
        /// Issues the invoice SaveInvoice prepared and writes one result line. Nothing happens, not
        /// even a message, when `djfp` or its data is null. The prepared `djfp.Fpxx` must still be
        /// set, since SaveInvoice nulls it on rejection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AutoImportZpfp(AutoImport impForm, DeclarationRecord djfp)
        {
            if (djfp != null && null != djfp.Fpxx)
            {
                // All-zero code or number means no invoice was allocated, so the import fails
                // without calling the card.
                if (_fpxx.Fpdm != "00000000000" && _fpxx.Fphm != "00000000")
                {
                    // `success` is set before issuing and is not reset by the failure branches
                    // further down.
                    AutoImport.success = true;
                    InvoiceInfo fp = _fpxx.GetFpData();
                    if (null != fp)
                    {
                        // The key material is the UTF-16 bytes of the MD5 hash string of a
                        // resource prefix plus code and number. Bytes 0–31 form the key and bytes
                        // 32–47 the IV, so the hash string needs at least 24 characters.
                        string md5Token = ResourceStrings.StringTable.GetString(6944) + _fpxx.Fpdm + _fpxx.Fphm;
                        byte[] md5Data = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(md5Token));
                        byte[] Key = new byte[32];
                        Array.Copy(md5Data, 0, Key, 0, 32);
                        byte[] vi = new byte[16];
                        Array.Copy(md5Data, 32, vi, 0, 16);
                        byte[] enTime = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), Key, vi);
                        // The buyer name sent to the card is replaced by Base64 AES ciphertext of
                        // the encrypted timestamp, the separator from resource 6986, and the real
                        // buyer name.
                        fp.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(
                            Convert.ToBase64String(enTime) + ResourceStrings.StringTable.GetString(6986) + _fpxx.Gfmc), Key, vi));
                        //发票导入
                        if (_fpxx.MakeCardInvoice(fp, false))
                        {
                            System.Threading.Thread.Sleep(100);
                            // The success line is written only when validation passes. Either way
                            // the next invoice is allocated and its number is handed to the
                            // dialog.
                            if (invoiceService.ValidateInvoice(fp))
                            {
                                System.Threading.Thread.Sleep(100);
                                if (sellerTaxNo != "")
                                {
                                    //写入发票状态
                                    FPDJHelper helper = new FPDJHelper();
                                    helper.InsertYkdj(sellerTaxNo, fp.xsdjbh);
                                }
                                // The arguments fill in tax-clock date, record number, 1, invoice
                                // type text, code and number.
                                string stringFormat = "{0}    合同编号为{1}的{2}" + "{3}发票开具成功" + "  发票代码【{4}】 发票号码【{5}】";
                                object[] formatArgs = new object[6];
                                formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                                formatArgs[1] = djfp.Djh;
                                formatArgs[2] = 1;
                                formatArgs[3] = GetInvoiceTypeText(_fpxx.Fplx);
                                formatArgs[4] = _fpxx.Fpdm;
                                formatArgs[5] = _fpxx.Fphm;
                                AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
                            }
                            else
                            {
                                // Validation failed after issuing; template 7078 takes the date
                                // and record number.
                                AutoImport.resultMessage = string.Format(ResourceStrings.StringTable.GetString(7078),
                                TaxCardInstance.TaxClock.ToString("yyyyMMdd"), djfp.Djh);
                            }
                            // Replaces `_fpxx`, so code and number read after this are the next
                            // blank invoice's.
                            CreateInvoiceForType();
                            impForm.CurFpdm = _fpxx.Fpdm;
                            impForm.CurFphm = _fpxx.Fphm;
                        }
                        else//发票导入失败
                        {
                            // MakeCardInvoice failed; the invoice's own code and parameters give
                            // the reason.
                            string errInfo = FPDJHelper.GetErrorMessage(_fpxx.GetCode(), _fpxx.Params);
                            string stringFormat = ResourceStrings.StringTable.GetString(6658);
                            object[] formatArgs = new object[4];
                            formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                            formatArgs[1] = djfp.Djh;
                            formatArgs[2] = 0;
                            formatArgs[3] = errInfo;
                            AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
                            // Codes starting with "BW1", or equal to "BW44", set `stopRequested`
                            // for the dialog.
                            if (_fpxx.GetCode().StartsWith("BW1") || _fpxx.GetCode() == "BW44")
                            {
                                AutoImport.stopRequested = true;
                            }
                        }
                    }
                    else
                    {
                        // GetFpData returned null; the reason comes from the invoice's current
                        // code.
                        string errInfo = FPDJHelper.GetErrorMessage(_fpxx.GetCode(), _fpxx.Params);
                        string stringFormat = ResourceStrings.StringTable.GetString(6658);
                        object[] formatArgs = new object[4];
                        formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                        formatArgs[1] = djfp.Djh;
                        formatArgs[2] = 0;
                        formatArgs[3] = errInfo;
                        AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
                    }
                }
                else
                {
                    AutoImport.success = false;
                    // The error code comes from the service, while the parameters come from the
                    // invoice.
                    string errInfo = FPDJHelper.GetErrorMessage(invoiceService.GetErrorCode(), _fpxx.Params);
                    string stringFormat = ResourceStrings.StringTable.GetString(6658);
                    object[] formatArgs = new object[4];
                    formatArgs[0] = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
                    formatArgs[1] = djfp.Djh;
                    formatArgs[2] = 0;
                    formatArgs[3] = errInfo;
                    AutoImport.resultMessage = string.Format(stringFormat, formatArgs);
                }
            }
        }

        /// <summary>
        /// Clears saved invoice fields, then starts ImportInvoiceFile only when the registration
        /// file check for resource 2656 passes. Otherwise message 7192 is shown and nothing is
        /// imported.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFormLoadCheckRegistration(object sender, EventArgs e)
        {
            ClearSavedInvoiceFields();
            bool registered = RegisterManager.CheckRegFile(ResourceStrings.StringTable.GetString(2656));
            if (!registered)
            {
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(7192));
            }
            else
            {
                ImportInvoiceFile();
            }
        }
    }
}
