/*
 * Fills the motor-vehicle invoice form from an ID card reader or a delimited buyer string, and
 * imports invoice data from XML declaration files, either by hand or through the AutoImport
 * dialog. Card reading probes connection numbers with CVR_InitComm and copies the ID number and
 * name into two combo boxes. SetBuyerValue splits a buyer string into fixed positions, writes them
 * to the form, then resolves the buyer through the History_Gfs table or the GetCodeByInfo public
 * service. Both import paths copy a DeclarationRecord's InvoiceInfo into currentInvoice2.
 * FillSellerInfo2 moves to the next invoice code and number, or writes "00000000" to both when
 * none is available, and the auto-import code checks for that marker. MultiCombo3's Leave handler
 * is detached for each import and reattached in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Fwkp.Print;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Startup.Login;
using log4net;
using System.Threading;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class JDCInvoiceForm_new : DockForm
    {
        #region readerMsg

        /// <summary>
        /// Connects to the reader, authenticates the card and reads its content, then fetches the
        /// ID number and name into 30-byte buffers. Result 1 means success for each native call;
        /// any other value, or any exception, ends in a message box and the form is left unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReadIdCardClick(object sender, EventArgs e)
        {
            try
            {
                // InitCardReader shows its own connection-failure message, so this path returns
                // quietly.
                if (!InitCardReader())
                {
                    return;
                }
                int authen_ret = CVR_Authenticate();
                if (authen_ret == 1)
                {
                    int ret = CVR_Read_Content(4);

                    if (ret == 1)
                    {
                        // Passing ref to element 0 gives the native call the start of the buffer,
                        // and the length is passed by ref next to it.
                        byte[] grsfztmp = new byte[30];

                        int grsfzlen = 30;
                        GetPeopleIDCode(ref grsfztmp[0], ref grsfzlen);

                        byte[] grsfztmp1 = new byte[30];
                        // The length is reset to 30 because the previous call received it by ref
                        // and may have changed it.
                        grsfzlen = 30;
                        GetPeopleName(ref grsfztmp1[0], ref grsfzlen);

                        // Removes NUL padding from the fixed-size buffers before trimming, so
                        // unused bytes don't reach the text boxes.
                        string grsfz = ToolUtil.GetString(grsfztmp).Replace("\0", "").Trim();
                        string grsfz1 = ToolUtil.GetString(grsfztmp1).Replace("\0", "").Trim();

                        // The ID number goes into NumberCombo and the name into CodeCombo.
                        NumberCombo.Text = grsfz;
                        CodeCombo.Text = grsfz1;

                    }
                    else
                    {
                        MessageManager.ShowMsgBox("读取身份证信息失败");
                    }
                }
                else
                {
                    MessageManager.ShowMsgBox("读取卡失败");
                }
            }
            catch (Exception ex)
            {
                MessageManager.ShowMsgBox(ex.ToString());
            }
        }

        /// <summary>
        /// Splits buyer on "&amp;&amp;&amp;&amp;&amp;&amp;" and uses fixed indexes: i == 1 is the
        /// ID-card layout and needs at least 41 fields (index 40), and i == 2 is the QR-code layout
        /// and needs at least 9 (index 8). A shorter string throws ArgumentOutOfRangeException. Any
        /// other i skips all field writes but still runs the lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetBuyerValue(string buyer, int i)
        {
            // A null or empty buyer returns before any control is touched.
            if (buyer == null || buyer.Length <= 0) return;
            bool isselcard = false;
            bool isselcode = false;
            // Without a parseable buyerTwo setting only the name part is shown, because isselcard
            // and isselcode start false and isselname starts true.
            bool isselname = true;

            //开票界面选购货单位栏中基础配置对3者显示设置
            string stdIsYZM = PropertyUtil.GetValue("buyerTwo");
            int ibuyerTwo = 0;

            // buyerTwo is a bit mask: 4 selects the card part, 2 the code part and 1 the name
            // part. For example, "5" sets card and name but not code.
            if (int.TryParse(stdIsYZM, out ibuyerTwo))
            {
                if ((ibuyerTwo & 4) > 0)
                    isselcard = true;
                else
                    isselcard = false;

                if ((ibuyerTwo & 2) > 0)
                    isselcode = true;
                else
                    isselcode = false;

                if ((ibuyerTwo & 1) > 0)
                    isselname = true;
                else
                    isselname = false;
            }

            string[] byMc = { "&&&&&&" };
            List<string> byo = new List<string>();

            // StringSplitOptions.None keeps empty fields, so each value keeps its index even when
            // a neighbour is blank.
            string[] arr = buyer.Split(byMc, StringSplitOptions.None);
            foreach (string s in arr)
            {
                byo.Add(s);
            }

            // All field writes below sit between UnbindTextChanged and BindTextChanged; keep any
            // new assignment inside that pair.
            UnbindTextChanged();

            string strbuyer = "";
            // The displayed buyer text joins the selected parts in a fixed order: card, then code,
            // then name. With buyerTwo = 6 and i == 1 this gives byo[6] + byo[5].
            if (i == 1)//身份证识读
            {
                AmountBox.Text = byo[3];
                secondaryText.Text = byo[1];
                MultiCombo3.Text = byo[5];
                if (isselcard)
                    strbuyer += byo[6];
                if (isselcode)
                    strbuyer += byo[5];
                if (isselname)
                strbuyer += byo[7];
                InvoiceNoTextBox.Text = strbuyer; 
                amountText.Text = byo[12];
                comboBox1.Text = byo[14];
                textBox14.Text = byo[36];
                quantityText.Text = byo[40];
                remarkText.Text = "";
            }
            else if (i == 2)//二维码
            {
                // The QR layout has no secondary text or fields for textBox14 and quantityText, so
                // those are cleared, and the remark comes from index 8.
                AmountBox.Text = byo[0];
                secondaryText.Text = "";
                MultiCombo3.Text = byo[2];
                if (isselcard)
                    strbuyer += byo[1];
                if (isselcode)
                    strbuyer += byo[2];
                if (isselname)
                    strbuyer += byo[3];
                InvoiceNoTextBox.Text = strbuyer;
                amountText.Text = byo[4];
                comboBox1.Text = byo[5];
                textBox14.Text = "";
                quantityText.Text = "";
                remarkText.Text = byo[8];
            }

            BindTextChanged();

            //从历史购方单位加载购方单位代码（客户代码）
            if (!IsRestrictedMode())
            {
                // Looks for an exact match on four control values: tax code from MultiCombo3, name
                // from InvoiceNoTextBox, phone from DateBox and address from AmountBox.
                IBaseDAO systemdao = FptkDb.Open();
                var aPara = new Dictionary<string, object> { { "Taxcode", MultiCombo3.Text }, { "Name", InvoiceNoTextBox.Text }, { "Phone", DateBox.Text }, { "Address", AmountBox.Text } };
                ArrayList arrylist = systemdao.querySQL(@"select [Name],[Taxcode],[Phone],[Address],[Bank_Name],[Bank_Account],[Email],[Is_Hide],[Bank_Account_No] 
  from History_Gfs where [Taxcode]=@Taxcode and [Name]=@Name and [Phone]=@Phone and [Address]=@Address", aPara);
                if (arrylist != null && arrylist.Count > 0)
                {
                    List<Object> objs = new List<Object>();

                    // Each row adds ten values in a fixed order, so several matching rows end up
                    // one after another in a single flat array passed to ApplyInvoiceData.
                    foreach (Dictionary<string, Object> dic in arrylist)
                    {
                        objs.Add(dic["Taxcode"].ToString());
                        objs.Add(dic["Name"].ToString());
                        objs.Add(dic["Phone"].ToString());
                        objs.Add(dic["Address"].ToString());
                        objs.Add(dic["Bank_Name"].ToString());
                        objs.Add(dic["Bank_Account"].ToString());
                        objs.Add(dic["Bank_Account_No"].ToString());
                        objs.Add(dic["Email"].ToString());
                        objs.Add(dic["Is_Hide"].ToString());
                        // The tenth value is read from a column whose name comes from string table
                        // entry 4028.
                        objs.Add(dic[ResourceStrings.StringTable.GetString(4028)].ToString());
                    }

                    object[] buyerlist = objs.ToArray();
                    this.ApplyInvoiceData(buyerlist);
                }
                else
                {
                    // With no history match, the same four values are joined with the buyer
                    // separator and sent to GetCodeByInfo. A null reply clears the tax code box,
                    // and ApplyInvoiceData is still called with that null.
                    string name = MultiCombo3.Text + "&&&&&&" + InvoiceNoTextBox.Text + "&&&&&&" + DateBox.Text + "&&&&&&" + AmountBox.Text;
                    const string fun = "GetCodeByInfo";

                    object[] args = { name };
                    object[] buyerlist = ServiceFactory.InvokePubService(fun, args);
                    if (null == buyerlist) MultiCombo3.Text = "";
                    this.ApplyInvoiceData(buyerlist);
                }
            }
        }

        /// <summary>
        /// Tries CVR_InitComm with 1001 through 1016 first, then 1 through 4, and stops at the
        /// first call that returns 1. For example, if 1003 succeeds, the loop breaks there and the
        /// second loop is skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InitCardReader()
        {
            int ret = 0;
            int ret1 = 0;
            for (int I = 1001; I <= 1016; I++)
            {
                ret = CVR_InitComm(I);
                if (ret == 1)
                {
                    break;
                }
            }
            if (ret != 1)
            {
                for (int k = 1; k <= 4; k++)
                {
                    ret1 = CVR_InitComm(k);
                    if (ret1 == 1)
                        break;
                }
            }
            // ret1 stays 0 when the first loop succeeded, so this reports failure only when both
            // loops failed.
            if (ret != 1 && ret1 != 1)
            {
                MessageManager.ShowMsgBox("读取卡连接失败");
                return false;
            }
            else
                return true;
        }

        #endregion

        #region 多种导入方式

        /// <summary>
        /// Opens the import settings dialog modally for the motor-vehicle invoice type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnImportSetClick(object sender, EventArgs e)
        {
            ImportSet set = new Form.ImportSet(InvoiceType2.JDCFP);
            set.ShowDialog();
        }

        /// <summary>
        /// Parses a chosen XML file into declaration records using the current authorized tax
        /// rates. A single record is applied directly; several records are shown in ManualImport
        /// for the user to choose one. The Leave handler is restored in finally on every exit,
        /// including the early return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnImportFileClick(object sender, EventArgs e)
        {
            MultiCombo3.Leave -= new EventHandler(ComCL_leave);
            try
            {
                OpenFileDialog open = new OpenFileDialog();
                open.Filter = "xml文件(*.xml)|*.xml";
                if (open.ShowDialog() == DialogResult.OK)
                {
                    string msg;
                    FPDJHelper helper = new FPDJHelper();
                    List<DeclarationRecord> lstDj = helper.ParseJDCDjFileManual(open.FileName, out msg, currentInvoice2.GetSqSLv());

                    // A non-empty parse message is shown under code E06 and stops the import
                    // before any record is applied.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MessageManager.ShowMsgBox("E06", new string[] { msg });
                        return;
                    }
                    if (lstDj.Count > 0)
                    {
                        ManualImport manualImport = new ManualImport(InvoiceType2.JDCFP, 0);
                        manualImport.DjfpList.AddRange(lstDj);
                        manualImport.AllDjfpList.AddRange(lstDj);
                        DeclarationRecord djfp = null;
                        // A cancelled ManualImport leaves djfp null, so nothing is applied and the
                        // form is not reset.
                        if (lstDj.Count == 1)
                        {
                            djfp = lstDj[0];
                        }
                        else if (manualImport.ShowDialog() == DialogResult.OK)
                        {
                            ResetFormState(false);
                            djfp = manualImport.Djfp;
                        }
                        if (djfp != null && djfp.Fpxx != null)
                        {
                            // On success the goods fields are split again and input is enabled. On
                            // failure the invoice's error code and parameters are shown, and the
                            // form is reset.
                            bool bGetfpsl = ApplyDjfpToInvoice(djfp);
                            if (bGetfpsl)
                            {
                                SplitGoodsFields(currentInvoice2.Skr, currentInvoice2.Zyspmc, currentInvoice2.Zyspsm);
                                SetInputEnabled(true);
                                SetReadOnly(false);
                            }
                            else
                            {
                                MessageManager.ShowMsgBox(currentInvoice2.GetCode(), currentInvoice2.Params);
                                ResetFormState(false);
                            }
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox("E06", new string[] { "未读取到机动车发票信息" });
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown, then the form is reset so no half-applied
                // record stays on screen.
                logger.Error(ex.Message, ex);
                MessageManager.ShowMsgBox(ex.Message);
                ResetFormState(false);
            }
            finally
            {
                MultiCombo3.Leave += new EventHandler(ComCL_leave);
            }
        }

        /// <summary>
        /// Copies the record's fields into currentInvoice2; the seller phone, account, address and
        /// bank (xf*) go into Dh, Zh, Dz and Khyh. It then sets the tax rate and, if that is
        /// accepted, sets the total to je + se. For example, je "100.00" and se "13.00" give
        /// "113.00". Non-numeric amounts make Decimal.Parse throw. Returns false when either setter
        /// rejects its value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool ApplyDjfpToInvoice(DeclarationRecord djfp)
        {
            bool flag = true;

            // The file name is kept in importFilePath, which AutoImportjdcfp later passes to
            // InsertYkdj.
            importFilePath = djfp.File;//记录发票导入文件名
            InvoiceInfo fpxx = djfp.Fpxx;
            currentInvoice2.Bmbbbh = fpxx.bmbbbh;
            currentInvoice2.Gfmc = fpxx.gfmc;
            currentInvoice2.Gfsh = fpxx.gfsh;
            currentInvoice2.Sfzh_zzjgdm = fpxx.sfzhm;
            currentInvoice2.Cllx = fpxx.cllx;
            currentInvoice2.Cpxh = fpxx.cpxh;
            currentInvoice2.Cd = fpxx.cd;
            currentInvoice2.Hgzh = fpxx.hgzh;
            currentInvoice2.Jkzmsh = fpxx.jkzmsh;
            currentInvoice2.Sjdh = fpxx.sjdh;
            currentInvoice2.Fdjhm = fpxx.fdjhm;
            currentInvoice2.Clsbdh_cjhm = fpxx.clsbdh;
            currentInvoice2.Dh = fpxx.xfdh;
            currentInvoice2.Zh = fpxx.xfzh;
            currentInvoice2.Dz = fpxx.xfdz;
            currentInvoice2.Khyh = fpxx.xfyh;
            currentInvoice2.Dw = fpxx.dw;
            currentInvoice2.Xcrs = fpxx.xcrs;
            currentInvoice2.Sccjmc = fpxx.sccjmc;
            currentInvoice2.Zyspmc = fpxx.zyspmc;
            currentInvoice2.Zyspsm = fpxx.zyspsm;
            currentInvoice2.Skr = fpxx.skr;
            currentInvoice2.Hjje = fpxx.je;
            currentInvoice2.Hjse = fpxx.se;
            currentInvoice2.Xsdjbh = fpxx.xsdjbh;
            //设置值表Invoice.Fpsl
            bool SetFpfpsl = currentInvoice2.SetFpSLv(invoiceHelper.GetSLValue(fpxx.sLv));
            //根据值表Invoice.Fpsl显示货单内容
            if (SetFpfpsl)
            {
                SplitGoodsFields(currentInvoice2.Skr, currentInvoice2.Zyspmc, currentInvoice2.Zyspsm);
                // SetFpfpsl is reused, so a rejected rate or a rejected total both lead to the
                // failure branch.
                SetFpfpsl = currentInvoice2.SetJshj((Decimal.Parse(fpxx.je) + Decimal.Parse(fpxx.se)).ToString());
            }

            if (!SetFpfpsl)
            {
                flag = false;
            }

            string errMsg;
            if (!flag)
            {
                // Clearing Fpxx marks the record as failed: RefreshImportState then resets the
                // form, and the auto-import callback skips it.
                djfp.Fpxx = null;
                errMsg = FPDJHelper.GetErrorMessage(currentInvoice2.GetCode(), currentInvoice2.Params);
                AutoImport.resultMessage = string.Format("[{0}] 代机动车销售统一发票({1})({2}) 导入失败! ({3})",
                                                       TaxCardInstance.TaxClock.ToString("HH:mm:ss"), djfp.Djh, 0, errMsg);
            }
            return flag;
        }

        /// <summary>
        /// A record that still has its Fpxx makes the form editable; a null or failed record resets
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RefreshImportState(DeclarationRecord djfp)
        {
            if (djfp != null && djfp.Fpxx != null)
            {
                SetReadOnly(false);
            }
            else
            {
                ResetFormState(false);
            }
        }


        /// <summary>
        /// Runs the AutoImport dialog with this form attached and checks the current code and
        /// number before and after. Only a Cancel result is handled afterwards. The Leave handler
        /// is restored and the dialog disposed in finally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAutoImportClick(object sender, EventArgs e)
        {
            MultiCombo3.Leave -= new EventHandler(ComCL_leave);
            AutoImport auto = null;
            try
            {
                auto = new AutoImport(InvoiceType2.JDCFP, currentInvoice2.GetSqSLv(), currentInvoice2.ZyfpLx);
                // hasConfigError is static and read right after construction, so it reflects this
                // dialog's setup.
                if (!AutoImport.hasConfigError)
                {
                    string fpdm = currentInvoice2.Fpdm;

                    string fphm = currentInvoice2.Fphm;
                    auto.CurFpdm = fpdm;
                    auto.CurFphm = fphm;
                    auto.FPTKForm = this;
                    DialogResult result = auto.ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        SetInputEnabled(true);
                        // An unchanged code and number means no invoice was issued, so the form is
                        // left as it is.
                        if (fpdm == auto.CurFpdm && fphm == auto.CurFphm)
                        {
                            return;
                        }
                        // "00000000" is the marker FillSellerInfo2 writes when no next invoice
                        // number was available. The form closes in that case; DetachAndClose is
                        // also called unless the service error is INVOICE_S_30010.
                        if (auto.CurFpdm == "00000000" || auto.CurFphm == "00000000")//未自动添加空白票成功
                        {
                            string rtnmessage = invoiceService.GetErrorCode();
                            MessageManager.ShowMsgBox(rtnmessage, invoiceService.GetErrorParams());
                            if (rtnmessage != INVOICEEVENTID.INVOICE_S_30010)
                            {
                                DetachAndClose();
                            }
                            base.Close();
                            return;//空白票未领购
                        }
                        // After issuing, the next code and number are loaded and the inputs are
                        // cleared for the next invoice.
                        FillSellerInfo2();
                        ClearInputFields();
                        RefreshInvoiceView();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
                MessageManager.ShowMsgBox(ex.Message);
            }
            finally
            {
                MultiCombo3.Leave += new EventHandler(ComCL_leave);
                if (auto != null)
                {
                    auto.Dispose();
                }
            }
        }


        /// <param name="impForm">导入窗口</param>
        /// <param name="djfp">导入的单据</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AutoImportjdcfp(AutoImport impForm, DeclarationRecord djfp)
        {
            //导入按钮请求数据成功
            if (djfp != null && djfp.Fpxx != null)
            {
                string errMsg;
                // "00000000" in the code or number means no blank invoice is available, so the
                // record fails with the service's error code and AutoImport.success is set to
                // false.
                if (currentInvoice2.Fpdm != "00000000" && currentInvoice2.Fphm != "00000000")
                {
                    AutoImport.success = true;
                    InvoiceInfo fpxx = currentInvoice2.GetFpData();
                    if (fpxx != null)
                    {
                        // Hashes a fixed prefix plus the invoice code and number, and uses the
                        // hash string's UTF-16 bytes: the first 32 bytes are the key and the next
                        // 16 the IV. Array.Copy needs at least 48 bytes, so the hash string must
                        // be at least 24 characters long.
                        string keySource = "<AES_KEY_PREFIX>" + currentInvoice2.Fpdm + currentInvoice2.Fphm;
                        Byte[] md5str = System.Text.Encoding.Unicode.GetBytes(Alritec.Framework.Plugin.Core.Crypto.MD5_Crypt.GetHashStr(keySource));
                        Byte[] tmpstr1 = new Byte[32];
                        Array.Copy(md5str, 0, tmpstr1, 0, 32);
                        Byte[] tmpstr2 = new Byte[16];
                        Array.Copy(md5str, 32, tmpstr2, 0, 16);
                        // The current time is encrypted, its Base64 is joined with "&" and the
                        // buyer name, and that text is encrypted again. The Base64 of the result
                        // replaces gfmc in the data being issued.
                        Byte[] data1 = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), tmpstr1, tmpstr2);
                        fpxx.gfmc = Convert.ToBase64String(Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(Convert.ToBase64String(data1) + "&" + currentInvoice2.Gfmc), tmpstr1, tmpstr2));
                        
                        // The marked 4% rate label is reduced to plain "4%" before the invoice is
                        // issued.
                        if (fpxx.sLv == "4%*标识")
                            fpxx.sLv = "4%";

                        // After MakeCardInvoice, ValidateInvoice decides the message: success with
                        // code and number, or issued with a failed tax-control write. In both
                        // cases the next number is loaded and pushed to impForm, so
                        // OnAutoImportClick can see that something changed.
                        if (currentInvoice2.MakeCardInvoice(fpxx, false))
                        {
                            if (invoiceService.ValidateInvoice(fpxx))
                            {
                                // Blocks the calling thread for 100 ms before the source document
                                // is recorded.
                                Thread.Sleep(100);
                                if (importFilePath != "")
                                {
                                    FPDJHelper helper = new FPDJHelper();
                                    helper.InsertYkdj(importFilePath, fpxx.xsdjbh);
                                }
                                AutoImport.resultMessage = string.Format("[{0}] 代机动车销售统一发票({1})({2}) {3} {4} 开票成功!",
                                                                     TaxCardInstance.TaxClock.ToString("HH:mm:ss"), djfp.Djh,                                     
                                                                         1, currentInvoice2.Fpdm, currentInvoice2.Fphm);
                            }
                            else
                            {
                                AutoImport.resultMessage = string.Format("[{0}] 代机动车销售统一发票({1}) 开票成功，税控数据写盘失败!",
                                                               TaxCardInstance.TaxClock.ToString("HH:mm:ss"), djfp.Djh);
                            }
                            FillSellerInfo2();
                            impForm.CurFpdm = currentInvoice2.Fpdm;
                            impForm.CurFphm = currentInvoice2.Fphm;
                        }
                        else
                        {
                            errMsg = FPDJHelper.GetErrorMessage(currentInvoice2.GetCode(), currentInvoice2.Params);
                            AutoImport.resultMessage = string.Format("[{0}] 代机动车销售统一发票({1})({2}) 导入失败! ({3})",
                                                               TaxCardInstance.TaxClock.ToString("HH:mm:ss"), djfp.Djh, 0, errMsg);
                            // Error codes starting with E104, or equal to E109, set the static
                            // stopRequested flag.
                            if (currentInvoice2.GetCode().StartsWith("E104") || currentInvoice2.GetCode() == "E109")
                            {
                                AutoImport.stopRequested = true;
                            }
                        }
                    }
                    else
                    {
                        // GetFpData returned null, so the invoice's own error code is reported.
                        errMsg = FPDJHelper.GetErrorMessage(currentInvoice2.GetCode(), currentInvoice2.Params);
                        AutoImport.resultMessage = string.Format("[{0}] 代机动车销售统一发票({1})({2}) 导入失败! ({3})",
                                                           TaxCardInstance.TaxClock.ToString("HH:mm:ss"),
                                                               djfp.Djh, 0, errMsg);
                    }
                }
                else//未初始化时无发票号码
                {
                    AutoImport.success = false;
                    errMsg = FPDJHelper.GetErrorMessage(invoiceService.GetErrorCode(), currentInvoice2.Params);

                    AutoImport.resultMessage = string.Format("[{0}] 代机动车销售统一发票({1})({2}) 导入失败! ({3})",
                                                       TaxCardInstance.TaxClock.ToString("HH:mm:ss"),
                                                           djfp.Djh, 0, errMsg);
                }


            }
        }

        /// <summary>
        /// Does nothing when the service cannot issue this type. Otherwise it asks for the next
        /// code and number; with exactly two entries it rebuilds the invoice through CreateInvoice
        /// and writes back the billing date, machine number, tax office and version flag it read
        /// before that call. The issuer comes from the logged-in user and the seller fields from
        /// the text boxes. Any other reply sets both code and number to "00000000".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillSellerInfo2()
        {
            if (invoiceService.CanIssue(currentInvoice2.Fplx))
            {
                InvoiceType2 fplx = currentInvoice2.Fplx;
                string[] codes = invoiceService.GetInvoiceCodes(fplx);
                if (codes != null && codes.Length == 2)
                {
                    string kprq = currentInvoice2.Kprq;
                    string fpdm = currentInvoice2.Fpdm;
                    string fphm = currentInvoice2.Fphm;
                    string zgswjgDm = currentInvoice2.Zgswjg_dm;
                    string zgswjgMc = currentInvoice2.Zgswjg_mc;
                    string jqbh = currentInvoice2.Jqbh;
                    bool jdcVerNew = currentInvoice2.Jdc_ver_new;
                    CreateInvoice(false, currentInvoice2.Fplx);
                    currentInvoice2.Fpdm = codes[0];
                    currentInvoice2.Fphm = codes[1];
                    currentInvoice2.Jqbh = jqbh;
                    currentInvoice2.Kprq = kprq;
                    currentInvoice2.Zgswjg_mc = zgswjgMc;
                    currentInvoice2.Zgswjg_dm = zgswjgDm;
                    currentInvoice2.Kpr = UserInfo.Yhmc;
                    currentInvoice2.Jdc_ver_new = jdcVerNew;
                    currentInvoice2.Dz = sellerAddressText.Text;
                    currentInvoice2.Dh = sellerPhoneText.Text;
                    currentInvoice2.Khyh = sellerBankText.Text;
                    currentInvoice2.Zh = sellerAccountText.Text;
                }
                else
                {
                    currentInvoice2.Fpdm = "00000000";
                    currentInvoice2.Fphm = "00000000";
                }
            }
        }
        #endregion

        /// <summary>
        /// Closes the form with an OK dialog result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConfirmClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.OK;
            base.Close();
        }
    }
}
