/*
 * Builds, checks, issues and prints one freight-transport invoice held in the shared invoice
 * field, and loads red or earlier invoices into the same form. Submitting runs item and buyer
 * checks, encrypts the buyer name in TryMakeCardInvoice, prints, then ShowStartConfirm either
 * starts a fresh invoice through PrepareNewInvoice or closes the form. PrepareNewInvoice replaces
 * the invoice object through CreateInvoice but carries over its code, number, date, tax office and
 * machine fields. The import handlers set isImportRunning and isAutoImportPending, which
 * OnSubmitClick reads and ShowStartConfirm resets. Loaded invoices pass through ApplyLoadedInvoice
 * or LoadRedInvoice, which refill the grid and lock controls as needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using log4net;

using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Print;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.CommonEle;

using Alritec.FTaxBase;


using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Startup.Login;

using Alritec.Framework.MainForm;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 合运票开具界面.
    /// </summary>
    public partial class HYInvoiceForm : DockForm
    {
        #region Methods
        // * 完成票
        /// <summary>
        /// 完成票.
        /// </summary>
        /// <param name="sender">触发控件.</param>
        private void OnSubmitClick(object sender, EventArgs e)
        {
            // An invoice with no item rows is refused before any other check runs.
            if (invoice.GetSpxxs().Count == 0)
            {
                MessageManager.ShowMsgBox("PTBW-11304");
                return;
            }
            // Once closeConfirmed is set, submitting only reprints invoiceDetail and skips the
            // checks and issuing below.
            if (closeConfirmed)
            {
                DoConfirmAndPrint(invoiceDetail);
                return;
            }

            // For a red invoice with a limit, the absolute tax-exclusive total may not exceed
            // invoiceAmount; e.g. a total of -120.00 against 100 gives 120 > 100, so the message
            // shows -100.00 and -120.00 and nothing is issued.
            if (invoice.IsRed && invoiceAmount != string.Empty)
            {
                if (Math.Abs(decimal.Parse(invoice.GetHjJeNotHs())).CompareTo(decimal.Parse(invoiceAmount)) > 0)
                {
                    MessageManager.ShowMsgBox("COMMON-11020", new string[] { 
                    decimal.Negate(decimal.Parse(invoiceAmount)).ToString("0.00"),
                    invoice.GetHjJeNotHs()
                });
                    return;

                }
            }

            // When the FLBM_lock check is off, or an import lacked Bmbbbh, every row's
            // classification, preferential and code fields are cleared along with Bmbbbh, so no
            // partial code data is sent.
            if (!FLBM_lock.isFlbm() || isAutoImportPending)
            {
                invoice.Bmbbbh = "";
                int spCount = invoice.GetSpxxs().Count;
                for (int p = 0; p < spCount; p++)
                {
                    invoice.SetLslvbs(p, "");
                    invoice.SetYhsm(p, "");
                    invoice.SetXsyh(p, "0");

                    invoice.SetFlbm(p, "");
                    invoice.SetSpbh(p, "");
                }
            }

            // Unless IsLicenseBlocked is true, every row needs an SPFLBM; the message gives the
            // 1-based row, e.g. index 2 reports row 3.
            if (!IsLicenseBlocked())
            {
                List<System.Collections.Generic.Dictionary<InvoiceItemField, string>> spxxs = invoice.GetSpxxs();
                for (int i = 0; i < spxxs.Count; i++)
                {
                    if (spxxs[i][InvoiceItemField.FLBM] == "")
                    {
                        MessageManager.ShowMsgBox("INP-242202", new string[] { (i + 1).ToString() });
                        return;
                    }
                }
            }
            // Xsyh is reset to "0" on every row; Yhsm is also cleared when the row's YHZCBS does
            // not match the invoice tax rate under yhzc_contain_slv.
            List<System.Collections.Generic.Dictionary<InvoiceItemField, string>> list = invoice.GetSpxxs();
            for (int i = 0; i < list.Count; i++)
            {
                invoice.SetXsyh(i, "0");
                if (!yhzc_contain_slv((string)list[i][InvoiceItemField.YHZCBS], invoice.SLv, false))
                {
                    invoice.SetYhsm(i, "");
                    invoice.SetXsyh(i, "0");
                }
                if(list[i][InvoiceItemField.YHZCBS] == "")
                {
                    invoice.SetXsyh(i, "0");
                }
            }
            #region 封装发票信息.
            // A null result means the invoice data failed its own checks; the code and parameters
            // it reports are shown.
            InvoiceInfo fpxx = invoice.GetFpData();
            if (fpxx == null)
            {
                MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
                return;
            }
            else
            {
                // A buyer tax number of 15, 17, 18 or 20 characters passes silently; any other
                // length, e.g. 16, asks the user and only Yes continues.
                if (invoice.Gfsh.Length != 15 && invoice.Gfsh.Length != 17 &&
                    invoice.Gfsh.Length != 18 && invoice.Gfsh.Length != 20)
                {
                    DialogResult ret = MessageManager.ShowMsgBox("INP-2421108", new string[] { "保存" });

                    if (ret != DialogResult.Yes)
                    {
                        return;
                    }
                }
            }

            #endregion

            // The tax rate is stored before issuing so the next form can start with it.
            PropertyUtil.SetValue("InvoicesForm.一般票税率", invoice.SLv);
            // Issuing writes the card invoice first; saving, the optional Ykdj record and printing
            // happen only when it succeeds.
            if (TryMakeCardInvoice(fpxx))
            {
                #region 存储界面值
                if (invoiceService.ValidateInvoice(fpxx))
                {
                    // When r1WcVCEReg is non-empty, it is recorded against the invoice's xsdjbh.
                    if (r1WcVCEReg != "")
                    {
                        FPDJHelper fpdjHelper = new FPDJHelper();
                        fpdjHelper.InsertYkdj(r1WcVCEReg, fpxx.xsdjbh);
                    }

                    DoConfirmAndPrint(fpxx);
                    // The two combo texts are stored after printing so the next invoice defaults
                    // to them.
                    PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(16032), categoryCombo.Text);
                    PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(16062), cmbReviewer.Text);
                }
                else
                {
                    MessageManager.ShowMsgBox("INP-2421104");
                }
                #endregion

                // ShowStartConfirm runs after every successful issue, even when ValidateInvoice
                // fails.
                ShowStartConfirm();
            }
        }

        // * 开具发票
        /// <summary>
        /// 开具发票.
        /// </summary>
        /// <param name="fpxx">保存的发票信息.</param>
        private bool TryMakeCardInvoice(InvoiceInfo fpxx)
        {
            // Returns true only when MakeCardInvoice succeeds; any exception, including one from
            // the encryption steps, is logged and counts as failure.
            bool isOccueSuccess = false;
            try
            {
                // The key and IV come from a hash string over a fixed prefix plus the invoice code
                // and number, so each invoice number gets its own pair.
                string str = "wlfpzs" + invoice.Fpdm + invoice.Fphm;
                byte[] keyAndIv1 = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(str));
                // Bytes 0 to 31 form the key and 32 to 47 the IV, so the UTF-16 hash string must
                // be at least 24 characters or Array.Copy throws.
                byte[] keyTemp1 = new byte[32];
                Array.Copy(keyAndIv1, 0, keyTemp1, 0, 32);
                byte[] ivTemp1 = new byte[16];
                Array.Copy(keyAndIv1, 32, ivTemp1, 0, 16);
                byte[] authorizationIssueTime1 = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), keyTemp1, ivTemp1);
                // The buyer name sent is the encrypted issue time in Base64, a "+", then the name,
                // all encrypted again with the same key and IV and Base64-encoded.
                fpxx.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(Convert.ToBase64String(authorizationIssueTime1) + "+" + invoice.Gfmc), keyTemp1, ivTemp1));

                isOccueSuccess = invoice.MakeCardInvoice(fpxx, false);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            // On failure the device's error code is shown; for the two listed code prefixes the
            // blank invoice data is uploaded and the form closes.
            if (!isOccueSuccess)
            {
                MessageManager.ShowMsgBox(invoice.GetCode());

                // 删除空票信息并同步服务器
                if (invoice.GetCode().StartsWith("2421402")
                    || invoice.GetCode().StartsWith("2421403"))
                {
                    // 上传并删除空票信息
                    FormMain.CallUpload();
                    // 关闭form
                    CloseForm();
                }
            }

            return isOccueSuccess;
        }

        // * 打印
        /// <summary>
        /// 打印发票.
        /// </summary>
        /// <param name="fpxx">发票信息</param>
        private void DoConfirmAndPrint(InvoiceInfo fpxx)
        {
            try
            {
                // The invoice number is parsed as an int, so a non-numeric fphm throws and ends in
                // the print error message.
                IPrint fpp = new FPPrint(BusinessObject.Invoice.FPLX2Str(invoice.Fplx), fpxx.fpdm, int.Parse(fpxx.fphm));
                fpp.Print(true);
                string s = fpp.IsPrint;
                // Only "0000" and "-1" count as a finished print; any other status shows the
                // error.
                if (s != "0000" && s != "-1")
                {
                    MessageManager.ShowMsgBox("打印出错.");
                }
            }
            catch (Exception e)
            {
                log.Error("Messgae:" + e.Message);
                MessageManager.ShowMsgBox("打印出错.");
            }
        }

        // * 确认下一张发票号码.
        /// <summary>
        /// 确认下一张发票号码.
        /// </summary>
        private void ShowStartConfirm()
        {
            // Both import flags are cleared so the next invoice does not inherit the last import's
            // state.
            isAutoImportPending = false; 

            isImportRunning = false; 

            if (invoiceService.CanIssue(invoice.Fplx))
            {
                InvoiceType2 fplx = invoice.Fplx;
                string[] sa = invoiceService.GetInvoiceCodes(fplx);
                // A usable next code and number come back as a two-element array: code at index 0,
                // number at 1.
                if (sa != null && sa.Length == 2)
                {
                    // Confirming takes the next code and number and starts a blank invoice;
                    // cancelling closes the form.
                    if (new StartConfirmForm(invoice.Fplx, sa).ShowDialog() == DialogResult.OK)
                    {
                        // Set the invoice code and number
                        invoice.Fpdm = sa[0];
                        invoice.Fphm = sa[1];

                        PrepareNewInvoice(false);
                    }
                    else
                    {
                        CloseForm();
                    }
                }
                else
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());

                    // Error code "2403018" is shown but leaves the form open; any other error
                    // closes it.
                    if (invoiceService.GetErrorCode() != "2403018")
                    {
                        CloseForm();
                    }
                }
            }
            else
            {
                MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                CloseForm();
            }
        }

        // * 关闭发票开具界面.
        /// <summary>
        /// 关闭发票开具界面.
        /// </summary>
        private void CloseForm()
        {
            // The closing handler is detached first so OnFormClosing does not run when the form
            // closes itself.
            this.FormClosing -= new FormClosingEventHandler(OnFormClosing);
            this.Close();
        }

        // * 初始化商品信息表格.
        /// <summary>
        /// 初始化商品信息表格.
        /// </summary>
        /// <param name="isRedInvoice">是否为红票.</param>
        private void PrepareNewInvoice(bool isRedInvoice)
        {
            itemGrid.Rows.Clear();
            itemGrid.ReadOnly = false;
            //获取发票票种
            string fplx = PropertyUtil.GetValue("InvoicesForm.InvoiceType", "0");
            // These values are kept because CreateInvoice replaces the invoice object, and are
            // copied back onto it.
            string fpdm = invoice.Fpdm;
            string fphm = invoice.Fphm;
            string kprq = invoice.Kprq;
            string swjgzzjgdm = invoice.Zgswjg_dm;
            string swjgmc = invoice.Zgswjg_mc;
            string jqbh = invoice.Jqbh;

            //重置发票数据
            this.CreateInvoice(isRedInvoice, fplx, invoice.Fplx);
            invoice.Fpdm = fpdm;
            invoice.Fphm = fphm;
            invoice.Jqbh = jqbh;
            invoice.Zgswjg_mc = swjgmc;
            invoice.Zgswjg_dm = swjgzzjgdm;
            invoice.Kprq = kprq;

            //默认常用数据
            invoice.Xfsh = invoiceService.GetTaxCode();
            invoice.Xfmc = invoiceService.GetCorporation();
            invoice.Kpr = UserInfo.Yhmc;
            invoice.Skr = categoryCombo.Text;
            invoice.Fhr = cmbReviewer.Text;

            string slv = "";
            // The blank row takes the tax rate of the selected rate item, or an empty rate when
            // none is selected.
            if (InvoiceTypeCombo.SelectedItem != null)
            {
                slv = invoiceHelper.GetSLValue(InvoiceTypeCombo.Text);
            }

            //添加一条空的商品记录，UI方便显示，发票操作件可直接操作.
            invoice.AddSpxx(new Spxx("","", slv));   

            // Clearing invoiceAmount removes the red-invoice limit checked in OnSubmitClick.
            invoiceAmount = string.Empty;

            ClearBuyerInfo();
            RefreshForm();
            RefreshTotals();

            AddRowButton.Enabled = true;
            DeleteRowButton.Enabled = true;

            RedInvoiceButton.Checked = isRedInvoice;
            ModeToggleButton.Enabled = true;
            ModeToggleButton.Checked = fplx.Equals("3");
            RedInvoiceButton.Checked = isRedInvoice;

            // File or service import stays disabled while a red invoice is being prepared.
            if(isRedInvoice)
            {
                btnImport.Enabled = false;
            }
            else
            {
                btnImport.Enabled = true;
            }

            // The rate combo is re-enabled only for a blue invoice that is not in closeConfirmed
            // mode.
            if (!closeConfirmed && !isRedInvoice)
            {
                InvoiceTypeCombo.Enabled = true;
            }

            //重置界面控件
            SetPageStatic(true);
        }

        // * 初始化发票数据.
        /// <summary>
        /// 初始化发票数据.
        /// </summary>
        private void CreateInvoice(bool isRedInvoice, string type, InvoiceType2 fplxtype)
        {
            //生成加密key和IV
            byte[] keyAndIv = BusinessObject.Invoice.TypeByte;
            // Invoice.TypeByte must hold at least 48 bytes: the first 32 form the AES key and the
            // next 16 the IV.
            byte[] keyTemp = new byte[32];
            Array.Copy(keyAndIv, 0, keyTemp, 0, 32);
            byte[] ivTemp = new byte[16];
            Array.Copy(keyAndIv, 32, ivTemp, 0, 16);
            byte[] authorizationIssueTime = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("InitData" + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), keyTemp, ivTemp); 
            // The static flag is cleared before the new Invoice is built.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            invoice = new BusinessObject.Invoice(
                isRedInvoice, 
                false, 
                type.Equals("3"), 
                fplxtype, 
                authorizationIssueTime,
                null
            );
            // The new invoice starts with the highest Bmbbbh from GetMaxBmbbbh.
            invoice.Bmbbbh = GetMaxBmbbbh();
        }

        // * 重置发票相关参数信息
        /// <summary>
        /// 重置发票相关参数信息
        /// </summary>
        private void ClearBuyerInfo()
        {
            // Only buyer, consignee, shipper, memo and transport fields are cleared; seller and
            // device fields stay.
            invoice.Gfmc = "";
            invoice.Gfsh = "";
            invoice.Shrmc = "";
            invoice.Shrsh = "";
            invoice.Fhrmc = "";
            invoice.Fhrsh = "";
            invoice.Bz = "";
            invoice.Yshwxx = "";
            invoice.Ccdw = "";
            invoice.Czch = "";
            invoice.Qyd_jy_ddd = "";

        }

        // * 结束表格编辑
        /// <summary>
        /// 结束表格编辑.
        /// </summary>
        private void CommitGridEdit()
        {
            itemGrid.EndEdit();
        }

        // * 重选货物信息表
        /// <summary>
        /// 重选货物信息表.
        /// </summary>
        private void OnLoadFromServiceClick(object sender, EventArgs e)
        {
            // Import flags are cleared and the goods-name Leave handler is detached while the grid
            // is rebuilt; the finally block reattaches it even after the early return or an
            // exception.
            isAutoImportPending = false;
            isImportRunning = false;
            goodsNameCombo.Leave -= new EventHandler(_SpmcBt_leave);
            try
            {
                #region 根据监听重选表格的主体代码块
                object[] returnVaule = ServiceFactory.InvokePubService(
                    ResourceStrings.StringTable.GetString(6014),
                    new object[] { BusinessObject.Invoice.FPLX2Str(invoice.Fplx), ZYFP_LX.XXZYFP }
                );

                // The service must return three items: a non-empty first value and an integer
                // invoice number at index 2, with the code at index 1.
                if (returnVaule != null && returnVaule.Length == 3)
                {
                    int number;
                    // 得到返回值相关开票相关参数
                    if (returnVaule[0] != null
                        && returnVaule[0].ToString() != ""
                        && returnVaule[2] != null
                        && int.TryParse(returnVaule[2].ToString(), out number))
                    {
                        InvoiceInfo item = invoiceService.QueryInvoice(invoice.Fplx, returnVaule[1] as string, int.Parse(returnVaule[2] as string));

                        if (item != null)
                        {
                            // The current rows are removed before the queried invoice is copied
                            // in, so nothing mixes with it.
                            invoice.DelSpxxAll();
                            invoice.CopyFpxx(item);
                            // Without the license block, an invoice lacking Bmbbbh must first get
                            // its codes in Add_SPFLBM; cancelling that dialog drops the load and
                            // starts a blank invoice.
                            if (IsLicenseBlocked())
                            {
                                ApplyLoadedInvoice(item);
                            }
                            else
                            {
                                // 无编码版本号需要完善相关编码
                                if (item.bmbbbh == "" || item.bmbbbh == null)
                                {
                                    Add_SPFLBM s = new Add_SPFLBM(invoice, false);
                                    if (s.ShowDialog() == DialogResult.OK)
                                    {
                                        // 添加成功
                                        ApplyLoadedInvoice(item);
                                    }
                                    else
                                    {
                                        // 放弃添加, 重新开具
                                        PrepareNewInvoice(false);
                                        return;
                                    }
                                }
                                else
                                {
                                    reset_fpxx();
                                    ApplyLoadedInvoice(item);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageManager.ShowMsgBox(ex.Message);
            }
            finally
            {
                goodsNameCombo.Leave += new EventHandler(_SpmcBt_leave);
            }
        }

        // * 重置货物信息表
        /// <summary>
        /// 重置货物信息表.
        /// </summary>
        /// <param name="item">发票信息</param>
        private void ApplyLoadedInvoice(InvoiceInfo item)
        {
            if (InvoiceTypeCombo.Items.Count > 0)
            {
                //税率是不是属于商品中一个
                if (InvoiceTypeCombo.Items.Contains(SlListGetTag(item.sLv, 0)) == false)
                {
                    MessageManager.ShowMsgBox("INP-2422119", new String[] { "恢复后的票种" });

                    //重开本票
                    PrepareNewInvoice(false);
                    return;
                }
            }

            invoice.Bmbbbh = GetMaxBmbbbh();

            // A code other than "0000" means copying the loaded data failed; its message is shown
            // and a blank invoice replaces it.
            if (invoice.GetCode() != "0000")
            {
                MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
                PrepareNewInvoice(false);
            }
            else
            {
                RefreshSellerInfo();
                itemGrid.Rows.Clear();
                FillFormFromInvoice();
                LoadItemRows();
                if (itemGrid.RowCount > 0)
                {
                    // The last cell of the last row is made current so editing resumes at the end.
                    itemGrid.CurrentCell = itemGrid[itemGrid.ColumnCount - 1, itemGrid.RowCount - 1];
                }
                if (goodsNameCombo != null)
                {
                    goodsNameCombo.Visible = false;
                }

            }
        }

        // * 刷新销方信息
        /// <summary>
        /// 刷新销方信息.
        /// </summary>
        private void RefreshSellerInfo()
        {
            if (invoice != null)
            {
                invoice.Xfmc = invoiceService.GetCorporation();
                invoice.Xfsh = invoiceService.GetTaxCode();
                string[] swjg = invoiceService.GetAllInvoiceTypes();
                // The tax office code and name are taken from indexes 0 and 1 only when the helper
                // returns an array.
                if (swjg != null)
                {
                    invoice.Zgswjg_dm = swjg[0];
                    invoice.Zgswjg_mc = swjg[1];
                }
                invoice.Jqbh = invoiceService.GetMachineCode();
            }
        }

        // * 按发票信息填写界面
        /// <summary>
        /// 按发票信息填写界面.
        /// </summary>
        private void FillFormFromInvoice()
        {
            // Text-change events are detached while fields are filled so the handlers do not react
            // to the loaded values.
            UnsubscribeTextEvents();
            ShowSellerFields();
            ShowBuyerFields();
            ShowMemoFields();
            categoryCombo.Text = invoice.Skr;
            cmbReviewer.Text = invoice.Fhr;
            if (InvoiceTypeCombo.Items.Count > 0)
            {
                // The stored rate is a fraction shown as a percent, e.g. "0.11" becomes "11.00%".
                InvoiceTypeCombo.Text = (double.Parse(invoice.SLv) * 100).ToString("0.00") + "%";
            }
            SubscribeTextEvents();
        }

        // * 加载商品行
        /// <summary>
        /// 加载商品行.
        /// </summary>
        private void LoadItemRows()
        {
            List<Dictionary<InvoiceItemField, string>> spxxs = invoice.GetSpxxs();
            if (spxxs != null)
            {
                // Each stored item is drawn into the grid row with the same index.
                for (int count = spxxs.Count, i = 0; i < count; i++)
                {
                    RefreshGridRow(spxxs[i], i);
                }
            }
        }
        #endregion

        #region Event Method

        /// <summary>
        /// 查询发票是否已作废.
        /// </summary>
        private void OnCheckInvalidated(object sender, EventArgs e)
        {
            // The service reports whether the selected invoice was voided; its first result is
            // read as a boolean.
            object[] result = ServiceFactory.InvokePubService(
                ResourceStrings.StringTable.GetString(16414),
                new object[] { BusinessObject.Invoice.FPLX2Str(invoiceDetail.fplx), invoiceDetail.fpdm, invoiceDetail.fphm, 0 }
            );
            if (result != null && result.Length > 0 && result[0] != null)
            {
                bool isInvalidated = Convert.ToBoolean(result[0]);
                // A voided invoice disables btnInvalidate and sets column 3 of the selected record
                // to "3"; otherwise the button is enabled and the column set to "0".
                if (isInvalidated)
                {
                    MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(16526));
                    btnInvalidate.Enabled = false;
                    DataRecords[SelectedIndex][3] = "3";
                }
                else
                {
                    btnInvalidate.Enabled = true;
                    DataRecords[SelectedIndex][3] = "0";
                }
            }
        }

        /// <summary>
        /// 从服务导入红字信息.
        /// </summary>
        private void OnLoadFromPubService(object sender, EventArgs e)
        {
            // isImportRunning is cleared first and set again only after a red invoice number comes
            // back.
            isImportRunning = false;
            isAutoImportPending = false;
            object[] result = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(16550), null);
            if (result != null && result.Length > 0)
            {
                string redNum = result[0].ToString();
                // An empty number returns without resetting the form.
                if (!(redNum.Length > 0))
                {
                    return;
                }
                InvoiceInfo fpxx = invoiceService.LoadRedInvoice(redNum);
                // An empty Bmbbbh marks the import as pending, so OnSubmitClick later clears the
                // classification fields.
                if (fpxx != null && fpxx.bmbbbh == "")
                {
                    isAutoImportPending = true;
                }
                isImportRunning = true;
                LoadRedInvoice(fpxx);
            }
            else
            {
                ResetLoadState();
            }
        }

        /// <summary>
        /// 从文件导入红字信息.
        /// </summary>
        private void OnLoadFromFileClick(object sender, EventArgs e)
        {
            isImportRunning = false;
            isAutoImportPending = false;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = ResourceStrings.StringTable.GetString(5634);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The chosen file is loaded the same way as the service import, including the
                // Bmbbbh check.
                InvoiceInfo fpxx = invoiceService.LoadInvoiceByCode(dialog.FileName);
                if (fpxx != null && fpxx.bmbbbh == "")
                {
                    isAutoImportPending = true;
                }
                isImportRunning = true;
                LoadRedInvoice(fpxx);
            }
            else
            {
                isAutoImportPending = false;
                ResetLoadState();
            }
        }

        /// <summary>
        /// 恢复导入状态.
        /// </summary>
        private void ResetLoadState()
        {
            isAutoImportPending = false;
            RedInvoiceButton.Checked = false;
            isAutoImportPending = false;
            // The red state is reset, and only a red invoice is replaced by a blank blue one; a
            // blue one keeps its content.
            if (invoice.IsRed)
            {
                PrepareNewInvoice(false);
            }
        }

        /// <summary>
        /// 校验红字信息表编号.
        /// </summary>
        private bool ValidateRedNum(string redNum)
        {
            if (redNum == null)
            {
                return false;
            }
            try
            {
                // The number must be accepted for this freight invoice type; otherwise the
                // helper's error is shown with the number and false returned.
                if (!invoiceService.IsInvoiceIssued(redNum, InvoiceType2.HYFP))
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), new string[] { redNum });
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and reported with the number, and the check fails.
                log.Error(ResourceStrings.StringTable.GetString(5846) + ex.ToString());
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(5870), new string[] { redNum });
                return false;
            }
            return true;
        }

        /// <summary>
        /// 按导入的信息开具红票.
        /// </summary>
        private void LoadRedInvoice(InvoiceInfo fpxx)
        {
            invoiceAmount = string.Empty;
            bool isValid = true;
            // Checks run in order and stop at the first failure: missing data, the red number,
            // then the original blue invoice code and number.
            if (fpxx == null)
            {
                isValid = false;
                MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
            }
            else if (!ValidateRedNum(fpxx.redNum))
            {
                isValid = false;
            }
            else if (!ValidateSelectedInvoice(fpxx.fplx, fpxx.blueFpdm, fpxx.blueFphm))
            {
                isValid = false;
            }

            if (!isValid)
            {
                ResetLoadState();
            }
            else
            {
                // A blank red invoice is prepared and Hsjbz turned off before the helper fills it
                // from the loaded data.
                PrepareNewInvoice(true);
                invoice.Hsjbz = false;
                SetModeHsjbz(false);
                if (invoiceService.IfLegalInvoice(fpxx, invoice))
                {
                    reset_fpxx();
                    RefreshSellerInfo();
                    RefreshForm();
                    SetPageStatic(false);
                    // After a successful fill the grid, row buttons, goods combo and rate combo
                    // are locked so the imported lines cannot be changed.
                    itemGrid.ReadOnly = true;
                    AddRowButton.Enabled = false;
                    DeleteRowButton.Enabled = false;
                    goodsNameCombo.Visible = false;
                    InvoiceTypeCombo.Enabled = false;
                }
                else
                {
                    // If the fill fails, the helper's error is shown and a blank blue invoice
                    // replaces it.
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    PrepareNewInvoice(false);
                }
            }
        }

        #endregion
    }
}
