/*
 * Drives the issuing of one motor-vehicle sales invoice. It fills buyer fields from a registry
 * lookup or from the matched autocomplete row, and copies seller, tax office, rate and total into
 * the shared currentInvoice2. It asks the user to confirm an unregistered vehicle code or a
 * missing buyer tax number, submits the invoice to the tax card and prints it. It then asks the
 * user to confirm the next invoice code and number, or closes the form. Can_print, set by the
 * mouse handlers on the print button, decides whether the billing date is refreshed from the tax
 * clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Fwkp.Print;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.Framework.MainForm;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using log4net;
using App.Invoicing;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class JDCInvoiceForm_new : Alritec.Framework.Plugin.Core.Controls.DockForm
    {
        /// <summary>
        /// 领购单位索引变更事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnComboSelectionChanged(object sender, EventArgs e)
        {
            // Fills the buyer data from the picked row, except when its 成品油 field is empty outside
            // restricted mode. In that case the buyer is registered through CPYRegister with the
            // row's name and tax number, and the returned data is applied instead.
            AlritecMultiCombox AlritecMultiCombox = sender as AlritecMultiCombox;
            if (AlritecMultiCombox != null)
            {
                Dictionary<string, string> selectDict = AlritecMultiCombox.SelectDict;
                if (selectDict["成品油"].ToString() == "" && !IsRestrictedMode())
                {
                    object[] array = ServiceFactory.InvokePubService("CPYRegister", new object[]
                    {
                        selectDict["名称"],
                        "",
                        selectDict["纳税人识别号"],
                        true
                    });
                    // A null result means no registry data came back, so the typed text is
                    // cleared; the null array is still handed to ApplyInvoiceData.
                    if (array == null)
                    {
                        AlritecMultiCombox.Text = "";
                    }
                    ApplyInvoiceData(array);
                    return;
                }
                // The ten values are passed in this order, matching the arrays built from table
                // rows in ComCL_leave.
                ApplyInvoiceData(new object[]
                {
                    selectDict["名称"],
                    selectDict["单价"],
                    selectDict["开票限额"],
                    selectDict["代征免征"],
                    selectDict["纳税人识别号"],
                    selectDict["成品油"],
                    selectDict["电话号码"],
                    selectDict["银行账号"],
                    selectDict["地址"],
                    selectDict["开户银行"]
                });
            }
        }

        /// <summary>
        /// 购货单位保存联动
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComCL_leave(object sender, EventArgs e)
        {
            // Restricted mode skips all lookups when the buyer box loses focus.
            if (IsRestrictedMode())
            {
                return;
            }
            AlritecMultiCombox AlritecMultiCombox = sender as AlritecMultiCombox;
            if (AlritecMultiCombox.Text != "")
            {
                string name = AlritecMultiCombox.Text.Trim();
                DataTable dataTable = QueryAutoCompleteTable(AlritecMultiCombox.Text.ToString());
                // No autocomplete match: the typed name alone is sent to CPYRegister, with an
                // empty tax number and a false flag. This happens only while invoiceCode is empty.
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    if (invoiceCode == null || invoiceCode == "")
                    {
                        string xfmc = AlritecMultiCombox.Text;
                        object[] array = ServiceFactory.InvokePubService("CPYRegister", new object[]
                        {
                            xfmc,
                            "",
                            "",
                            false
                        });
                        if (array == null)
                        {
                            AlritecMultiCombox.Text = "";
                        }
                        ApplyInvoiceData(array);
                    }
                }
                else if (invoiceCode == null || invoiceCode == "")
                {
                    // The first row whose name equals the trimmed text exactly and whose 成品油 field
                    // is filled is applied directly, and the method returns without any registry
                    // call.
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        if (dataTable.Rows[i]["成品油"].ToString() != "" && name == dataTable.Rows[i]["名称"].ToString())
                        {
                            ApplyInvoiceData(new object[]
                            {
                                dataTable.Rows[i]["名称"],
                                dataTable.Rows[i]["单价"],
                                dataTable.Rows[i]["开票限额"],
                                dataTable.Rows[i]["代征免征"],
                                dataTable.Rows[i]["纳税人识别号"],
                                dataTable.Rows[i]["成品油"],
                                dataTable.Rows[i]["电话号码"],
                                dataTable.Rows[i]["银行账号"],
                                dataTable.Rows[i]["地址"],
                                dataTable.Rows[i]["开户银行"]
                            });
                            return;
                        }
                    }
                    // Only row 0 is compared here. If it matches by name, it is registered with
                    // its own tax number and a true flag, like a pick from the list.
                    if (name == dataTable.Rows[0]["名称"].ToString())
                    {
                        object[] array = ServiceFactory.InvokePubService("CPYRegister", new object[]
                        {
                            dataTable.Rows[0]["名称"],
                            "",
                            dataTable.Rows[0]["纳税人识别号"],
                            true
                        });
                        if (array == null)
                        {
                            AlritecMultiCombox.Text = "";
                        }
                        ApplyInvoiceData(array);
                        return;
                    }
                    // No row matched the trimmed name, so the name is registered on its own, as in
                    // the empty-table case.
                    object[] array2 = ServiceFactory.InvokePubService("CPYRegister", new object[]
                    {
                        name,
                        "",
                        "",
                        false
                    });
                    if (array2 == null)
                    {
                        AlritecMultiCombox.Text = "";
                    }
                    ApplyInvoiceData(array2);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TrySetInvoiceData()
        {
            // Form fields are read into the invoice first; the seller and tax office values below
            // come from labels and are written afterwards.
            ReadFormIntoInvoice();
            currentInvoice2.Xfmc = SellerNameLabel.Text;
            currentInvoice2.Xfsh = SellerTaxIdLabel.Text;
            currentInvoice2.Zgswjg_mc = TaxBureauNameLabel.Text;
            currentInvoice2.Zgswjg_dm = TaxBureauCodeLabel.Text;
            // The total is set only after the rate is accepted, since the rate must be in place
            // first. On rejection the invoice's error code and parameters are shown, and false
            // stops the issuing.
            bool flag = currentInvoice2.SetFpSLv(invoiceHelper.GetSLValue(RateCombo.Text));
            if (flag)
            {
                currentInvoice2.SetJshj(TotalAmountBox.Text);
            }
            if (!flag)
            {
                MessageManager.ShowMsgBox(currentInvoice2.GetCode(), currentInvoice2.Params);
            }
            return flag;
        }

        /// <summary>
        /// 按下试打鼠标抬起事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckPrintButtonHover(object sender, MouseEventArgs e)
        {
            // Runs on mouse up. Can_print becomes true only when the stored mouse-down point lies
            // inside the print button's content area, so a press dragged off the button does not
            // count. Focus then moves to FocusLabel.
            if (!PrintButton.ContentRectangle.Contains(Mouse_Location))
            {
                Can_print = false;
            }
            else
            {
                Can_print = true;
                FocusLabel.Focus();
            }
        }

        /// <summary>
        /// 获取按下试打的坐标
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StoreMouseLocation(object sender, MouseEventArgs e)
        {
            // Saved on mouse down for CheckPrintButtonHover to test on mouse up.
            Mouse_Location = e.Location;
        }

        /// <summary>
        /// Losing focus clears Can_print, so a later issue refreshes an outdated billing date
        /// again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearPrintable(object sender, EventArgs e)
        {
            // 试打按钮失去焦点
            Can_print = false;
        }

        /// <summary>
        /// 开具发票保存开票内容和打印
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IssueInvoice(object sender, EventArgs e)
        {
            // The billing date is moved to the tax card clock only when it is outdated and the
            // print button was not armed.
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            DateTime taxClock = taxCard.TaxClock;
            if (!Can_print && invoiceService.IsUploadDue(taxClock))
            {
                invoiceService.SetBillingDate(taxClock);
            }
            // In list mode the already selected currentInvoice is reprinted, and none of the
            // checks or submission below run.
            if (this.isListActive)
            {
                PrintInvoice(this.currentInvoice);
                return;
            }
            if (!currentInvoice2.IsRed)
            {
                IInvoiceService mapper = new InvoiceDataMapper();
                // For a blue invoice with a vehicle code, the user must answer Yes when that code
                // is not registered, or issuing stops.
                if (currentInvoice2.Clsbdh_cjhm.Length != 0 && !mapper.IsCodeRegistered(currentInvoice2.Clsbdh_cjhm))
                {
                    DialogResult dialogResult = MessageManager.ShowMsgBox(Resources.JDCInvoice_CJH_Prompt, new string[]
                    {
                        currentInvoice2.Clsbdh_cjhm
                    });
                    if (dialogResult != DialogResult.Yes)
                    {
                        return;
                    }
                }
            }
            if (!TrySetInvoiceData())
            {
                return;
            }
            // A buyer tax number that is null or only whitespace needs a Yes answer to go on.
            if (currentInvoice2.Gfsh == null || currentInvoice2.Gfsh.Trim() == "")
            {
                DialogResult dialogResult = MessageManager.ShowMsgBox(Resources.Invoice_DJ_NoGFJBR);
                if (dialogResult != DialogResult.Yes)
                {
                    return;
                }
            }
            // A red invoice with a non-empty invoiceCode2 is checked against that code's amounts
            // by CheckRedJe first.
            if (currentInvoice2.IsRed && this.invoiceCode2 != "")
            {
                if (!invoiceHelper.CheckRedJe(this.invoiceCode2, currentInvoice2))
                {
                    return;
                }
            }
            // The detail is kept only for "自然人", and the payee type then follows from it. For
            // example, "自然人" with an empty detail turns into "法人", and any other payee type loses
            // its detail.
            projectDescriptionDetail = ((payeeName == "自然人") ? projectDescriptionDetail : "");
            payeeName = ((projectDescriptionDetail == "") ? "法人" : "自然人");
            currentInvoice2.Zyspmc = ((invoiceCode != null) ? invoiceCode : "");
            currentInvoice2.Zyspsm = string.Concat(new string[]
            {
                invoiceDate,
                "-",
                projectDescriptionDetail
            });
            currentInvoice2.Skr = string.Concat(new string[]
            {
                payeeName,
                "-",
                payeeSuffix
            });
            // Restricted mode blanks these four fields, overriding the values just composed.
            if (IsRestrictedMode())
            {
                currentInvoice2.Bmbbbh = "";
                currentInvoice2.Zyspmc = "";
                currentInvoice2.Zyspsm = "";
                currentInvoice2.Skr = "";
            }
            // With an empty detail, Zyspsm is invoiceDate plus "-". So "X-" becomes "X", and a
            // lone "-" becomes empty.
            if (currentInvoice2.Zyspsm.EndsWith("-"))
            {
                currentInvoice2.Zyspsm = currentInvoice2.Zyspsm.Remove(currentInvoice2.Zyspsm.Length - 1);
            }
            // A null result means the invoice data failed its checks; its error code is shown and
            // nothing is submitted.
            InvoiceInfo fpData = currentInvoice2.GetFpData();
            if (fpData == null)
            {
                MessageManager.ShowMsgBox(currentInvoice2.GetCode(), currentInvoice2.Params);
                return;
            }
            // Rate, bank and account are stored as properties, to be used as defaults for the next
            // invoice.
            PropertyUtil.SetValue("pp_FPKJ_XSDWSSL", currentInvoice2.SLv);
            PropertyUtil.SetValue("pp_FPKJ_XSDWKHYH", currentInvoice2.Khyh);
            PropertyUtil.SetValue("pp_FPKJ_XSDWYHZH", currentInvoice2.Zh);
            if (fpData.sLv == "13")
            {
                fpData.sLv = "0.17";
            }
            if (!TrySubmitCardInvoice(fpData))
            {
                return;
            }
            // Printing, clearing the carried-over fields and the optional buyer save happen only
            // after a successful validation. The next-number prompt runs either way.
            if (invoiceService.ValidateInvoice(fpData))
            {
                FPDJHelper fPDJHelper;
                // An import file path records the bill number against that import.
                if (importFilePath != "")
                {
                    fPDJHelper = new FPDJHelper();
                    fPDJHelper.InsertYkdj(importFilePath, fpData.xsdjbh);
                }
                PrintInvoice(fpData);
                invoiceCode = "";
                invoiceDate = "";
                projectDescriptionDetail = "";
                payeeName = "";
                payeeSuffix = "";
                if (AutoPrintMenuItem.Checked)
                {
                    SaveBuyerInfo(true);
                }
            }
            else
            {
                MessageManager.ShowMsgBox("保存发票出错");
            }
            PromptStartConfirm();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PromptStartConfirm()
        {
            // Whatever the outcome, the form then stops waiting to start.
            isAwaitingStart = false;
            if (invoiceService.CanIssue(currentInvoice2.Fplx))
            {
                InvoiceType2 fplx = currentInvoice2.Fplx;
                string[] array = invoiceService.GetInvoiceCodes(fplx);
                // A usable result holds exactly two entries, the invoice code and then the number.
                // They become the next invoice once the user confirms.
                if (array != null && array.Length == 2)
                {
                    if (new StartConfirmForm(currentInvoice2.Fplx, array).ShowDialog() == DialogResult.OK)
                    {
                        currentInvoice2.Fpdm = array[0];
                        currentInvoice2.Fphm = array[1];
                        LoadRateItems(false);
                        ResetFormState(false);
                        if (!InvoiceNoTextBox.Enabled)
                        {
                            SetInputEnabled(true);
                        }
                        return;
                    }
                    // Cancelling the confirmation closes the form.
                    DetachAndClose();
                    return;
                }
                else
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                    // For that one error code the form stays open after the message; every other
                    // error closes it.
                    if (invoiceService.GetErrorCode() != "NEW_READ_EXCEPTION_91500004")
                    {
                        DetachAndClose();
                        return;
                    }
                }
            }
            else
            {
                MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                DetachAndClose();
            }
        }

        /// <summary>
        /// 开具发票打印过程
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrintInvoice(InvoiceInfo invoiceInfo)
        {
            try
            {
                // int.Parse throws if the invoice number is not numeric; the catch below then logs
                // it and shows the same printer-status message.
                IPrint fPPrint = new FPPrint(BusinessObject.Invoice.FPLX2Str(currentInvoice2.Fplx), invoiceInfo.fpdm, int.Parse(invoiceInfo.fphm));
                fPPrint.Print(true);
                string isPrint = fPPrint.IsPrint;
                // Only "OK" and the void-success text count as a normal print state; anything else
                // only warns, since the invoice has already been issued.
                if (!(isPrint == "OK") && !(isPrint == "已经作废成功"))
                {
                    MessageManager.ShowMsgBox("发票已打印成功，验证打印机状态失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("不可预知打印异常：" + ex.Message);
                MessageManager.ShowMsgBox("发票已打印成功，验证打印机状态失败");
            }
        }

        /// <summary>
        /// 保存开票内容
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TrySubmitCardInvoice(InvoiceInfo invoiceInfo)
        {
            bool result = false;
            try
            {
                // The hash string is turned into UTF-16 bytes, two per character. The first 32
                // bytes become the key and the next 16 the IV, so at least 24 characters are
                // needed. A shorter string makes Array.Copy throw, which is caught, leaving result
                // false.
                string s = "PublicKeyHMACMD5" + currentInvoice2.Fpdm + currentInvoice2.Fphm;
                byte[] bytes = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(s));
                byte[] array = new byte[32];
                Array.Copy(bytes, 0, array, 0, 32);
                byte[] array2 = new byte[16];
                Array.Copy(bytes, 32, array2, 0, 16);
                // The buyer name is sent as base64 of an encrypted string. That string holds the
                // base64 of the encrypted 16-character timestamp (yyyyMMddHHmmssff), a dash, and
                // the name.
                byte[] bytes2 = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssff")), array, array2);
                invoiceInfo.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(Convert.ToBase64String(bytes2) + "-" + currentInvoice2.Gfmc), array, array2));
                result = currentInvoice2.MakeCardInvoice(invoiceInfo, false);
            }
            catch (Exception value)
            {
                logger.Error(value);
            }
            // A failure shows the invoice's error code. For the two quota-exceeded codes, an
            // upload is started and the form is closed.
            if (!result)
            {
                MessageManager.ShowMsgBox(currentInvoice2.GetCode());
                if (currentInvoice2.GetCode().StartsWith("ERROR_CODE_FPKJ_QJEXCEED") || currentInvoice2.GetCode().StartsWith("ERROR_CODE_FPKJ_QJKJEXCEED"))
                {
                    FormMain.CallUpload();
                    DetachAndClose();
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetachAndClose()
        {
            // The closing handler is removed before Close, so OnFormClosing does not run for
            // closes started here.
            this.FormClosing -= OnFormClosing;
            base.Close();
        }
    }
}
