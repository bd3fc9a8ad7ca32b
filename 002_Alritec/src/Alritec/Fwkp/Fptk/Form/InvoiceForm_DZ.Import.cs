/*
 * Imports invoice data into the electronic-invoice form and turns it into an invoice that is ready
 * to issue. There are three entry points. ImportFromService loads a blue original named in a
 * service reply. OnManualImportClick parses a picked .cer file and lets the user choose one
 * record. OnAutoImportClick hands the form to an AutoImport dialog that works from the current
 * code and number. The manual path goes through ApplyDjfp, which rewrites the parties and the
 * remark, has invoiceService process the data and replaces _fpxx with a new Invoice. Each handler
 * detaches the _spmcBt Leave handler while it works and reattaches it in finally, early returns
 * included.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : InvoiceForm
    {
        #region 事件
        /// <summary>
        /// Loads a blue invoice chosen through a public service. The reply must be an array of
        /// exactly three elements: element 0 empty means nothing was chosen, element 1 is the
        /// invoice code and element 2 is parsed as the number.
        /// </summary>
        private void ImportFromService(object sender, EventArgs e)
        {
            // Both _spmcBt handlers stay detached while CopyFpxx and the reloads change the form,
            // so their code does not react to those changes.
            this._spmcBt.Leave -= new System.EventHandler(this._spmcBt_leave);
            this._spmcBt.OnTextChanged -= new System.EventHandler(this._spmcBt_TextChanged);
            try
            {
                ClearCachedValues();
                string serviceId = ResourceStrings.StringTable.KKhhxK0eFw(6014);
                // The request carries the invoice type as a string from Invoice.FPLX2Str and the
                // special-invoice kind, sent to the service id read from the resource table.
                object[] result = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(serviceId, new object[] { BusinessObject.Invoice.FPLX2Str(this._fpxx.Fplx), this._fpxx.ZyfpLx });
                // isImporting is raised before the reply is examined; the end of the try block and
                // the catch lower it again.
                isImporting = true;
                // A null reply, or one that is not exactly three long, skips all loading and only
                // lowers isImporting.
                if (result != null && result.Length == 3)
                {
                    if (result[0].Equals(""))
                    {
                        isImporting = false;
                        return;
                    }
                    // int.Parse throws on a non-numeric element 2, which lands in the catch and is
                    // only logged.
                    InvoiceInfo blueFpxx = this.invoiceService.QueryInvoice(this._fpxx.Fplx, result[1] as string, int.Parse(result[2] as string));
                    if (blueFpxx != null)
                    {
                        // In red mode, character 8 of the blue invoice's yysbz must be '2', so
                        // yysbz needs at least nine characters.
                        if (this._ChaeButton.Checked && blueFpxx.yysbz[8] != '2')
                        {
                            MessageManager.ShowMsgBox("INP-2421200190", new string[] { "蓝字发票不作废，不能开具红字发票" });
                            isImporting = false;
                            return;
                        }

                        string gdsFlag = string.Empty;
                        // TrimEnd('0') drops trailing zeros, so a padded code such as
                        // 1090605030000 becomes 109060503 and still matches the prefix test.
                        for (int i = 0; i < blueFpxx.Mxxx.Count; i++)
                        {
                            gdsFlag = blueFpxx.Mxxx[i][InvoiceItemField.SPBM].TrimEnd('0');
                            // A ZYFP blue invoice with such an item is refused outright, and the
                            // form is reset to a non-red, non-list state.
                            if (gdsFlag.StartsWith("109060503") && blueFpxx.fplx == InvoiceType2.ZYFP)
                            {
                                MessageManager.ShowMsgBox("INP-2421200190", new string[] { "出口发票对应的蓝票为退税发票，不能直接开具红字发票" });
                                this.isImporting = false;
                                this.RefreshData(false);
                                this._fpxx.SetQdbz(false);
                                return;
                            }
                            else if (gdsFlag.StartsWith("109060503"))
                            {
                                // For other types the item is kept but zeroed, with two decimals
                                // for JE and ZKH and six for NCSE and SE.
                                blueFpxx.Mxxx[i][InvoiceItemField.JE] = "0.00";
                                blueFpxx.Mxxx[i][InvoiceItemField.NCSE] = "0.000000";
                                blueFpxx.Mxxx[i][InvoiceItemField.SE] = "0.000000";
                                blueFpxx.Mxxx[i][InvoiceItemField.ZKH] = "0.00";
                            }
                            gdsFlag = string.Empty;
                        }

                        this._fpxx.DelSpxxAll();
                        this._fpxx.CopyFpxx(blueFpxx);
                        // When isWM() is true the copy is shown at once; otherwise bmbbbh decides
                        // whether item codes must be completed first.
                        if (isWM())
                        {
                            OnInvoiceLoaded(blueFpxx);
                        }
                        else
                        {
                            // An empty or null bmbbbh queries the blue invoice again and copies it
                            // afresh before its item codes are checked and completed.
                            if (blueFpxx.bmbbbh == null || blueFpxx.bmbbbh == "")
                            {
                                blueFpxx = this.invoiceService.QueryInvoice(this._fpxx.Fplx, result[1] as string, int.Parse(result[2] as string));
                                this._fpxx.DelSpxxAll();
                                this._fpxx.CopyFpxx(blueFpxx);
                                List<Dictionary<InvoiceItemField, string>> spxxs = this._fpxx.GetSpxxs();
                                for (int k = 0; k < spxxs.Count; k++)
                                {
                                    // Only a QYSPBM of exactly twelve spaces rejects the import; a
                                    // blank of any other width passes.
                                    if (spxxs[k][InvoiceItemField.QYSPBM] == "            ")
                                    {
                                        MessageManager.ShowMsgBox("INP-2421200190", new string[] { "商品编码不正确或者该发票为未归并发票！" });
                                        isImporting = false;
                                        RefreshData(false);
                                        this._fpxx.SetQdbz(false);
                                        return;
                                    }
                                }
                                // Only OK from the code-completion dialog loads the invoice; any
                                // other result resets the form like the other rejections.
                                Add_SPFLBM addSPBM = new Add_SPFLBM(this._fpxx, false);
                                if (DialogResult.OK == addSPBM.ShowDialog())
                                {
                                    isImporting = false;
                                    this.OnInvoiceLoaded(blueFpxx);
                                }
                                else
                                {
                                    isImporting = false;
                                    RefreshData(false);
                                    this._fpxx.SetQdbz(false);
                                    return;
                                }
                            }
                            else 
                            {
                                // With bmbbbh present, reset_fpxx(false) runs before the blue
                                // invoice is loaded into the controls.
                                this.reset_fpxx(false);
                                this.OnInvoiceLoaded(blueFpxx);
                            }
                        }
                    }
                }
                isImporting = false;
            }
            catch (Exception ex)
            {
                // Errors are only logged: the user sees no message and the form keeps whatever
                // state it had reached.
                logger.Error(ex.Message, ex);
                isImporting = false;
            }
            finally
            {
                this._spmcBt.Leave += new System.EventHandler(this._spmcBt_leave);
                this._spmcBt.OnTextChanged += new System.EventHandler(this._spmcBt_TextChanged);
            }
        }
        private void OnImportSettingsClick(object sender, EventArgs e)
        {
            // Shows the import settings for DZFP modally; the dialog result is not read.
            ImportSet importSet = new ImportSet(InvoiceType2.DZFP);
            importSet.ShowDialog();
        }

        /// <summary>
        /// Imports from a .cer file. FPDJHelper parses it with the current type, tax rate and
        /// special kind, ManualImport lets the user pick one DeclarationRecord, and ApplyDjfp turns
        /// that record into the form's invoice.
        /// </summary>
        private void OnManualImportClick(object sender, EventArgs e)
        {
            this._spmcBt.Leave -= new System.EventHandler(this._spmcBt_leave);
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "凭证文件(*.cer)|*.cer";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string errorMessage = "";
                    FPDJHelper helper = new FPDJHelper();
                    List<DeclarationRecord> list = helper.ParseDZDjFileManual(this._fpxx.Fplx, openFileDialog.FileName, out errorMessage, this._fpxx.GetSqSLv(), this._fpxx.ZyfpLx);
                    // A non-empty errorMessage wins over the list; the picker opens only when
                    // there is no error and at least one record.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        MessageManager.ShowMsgBox("INP-442243[45271]错误", new string[] { errorMessage });
                    }
                    else
                    {
                        if (list.Count > 0)
                        {
                            // The picker gets 1 when zyfpType is ZKP and 0 otherwise, and both
                            // DjfpList and AllDjfpList start with the same records.
                            ManualImport manualImport = new ManualImport(this._fpxx.Fplx, zyfpType == ZYFP_LX.ZKP ? 1 : 0);
                            manualImport.DjfpList.AddRange(list);
                            manualImport.AllDjfpList.AddRange(list);

                            if (manualImport.ShowDialog() == DialogResult.OK)
                            {
                                DeclarationRecord manDjfp = manualImport.Djfp;
                                // RefreshData takes the picked record's red flag, so the form is
                                // switched to red or blue before ApplyDjfp runs.
                                this.RefreshData(manDjfp.Fpxx.isRed);
                                if (manDjfp != null && manDjfp.Fpxx != null)
                                {
                                    bool flag = false;
                                    if (manDjfp.Fpxx.isRed)
                                    {
                                        // For a red record the blue invoice comes from
                                        // ManualImport's static blueFpxx; its je is stored in
                                        // RedInvoiceCode before ApplyDjfp runs with isRed true.
                                        InvoiceInfo fpxx = ManualImport.blueFpxx;
                                        if (fpxx != null)
                                        {
                                            RedInvoiceCode = fpxx.je;
                                        }
                                        flag = ApplyDjfp(manDjfp, true);
                                    }
                                    else
                                    {
                                        flag = ApplyDjfp(manDjfp);
                                    }
                                    // On success the grid is rebuilt from the new _fpxx, and the
                                    // last cell of the last row becomes current.
                                    if (flag)
                                    {
                                        //显示明细
                                        this._DataGridView.Rows.Clear();
                                        LoadAllControls();
                                        this._ShowDataGridMxxx(this._DataGridView);
                                        if (this._DataGridView.RowCount > 0)
                                        {
                                            this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, this._DataGridView.RowCount - 1];
                                        }
                                        //清单隐藏
                                        if (this._spmcBt != null)
                                            this._spmcBt.Visible = false;
                                        // ZKGXHZPZD forces red mode and disables the list button.
                                        // HYSY turns tax-inclusive display on, and every other
                                        // kind turns it off.
                                        if(this._fpxx.ZyfpLx==ZYFP_LX.ZKGXHZPZD)
                                        {
                                            this._ChaeButton.Checked = true;
                                            this._QingdanButton.Enabled = false;
                                        }

                                        if(this._fpxx.ZyfpLx==ZYFP_LX.HYSY)
                                        {
                                            ApplyTaxInclusiveMode(this._DataGridView, true);
                                        }
                                        else
                                        {
                                            ApplyTaxInclusiveMode(this._DataGridView, false);
                                        }
                                        // A list invoice (Qdbz) cannot get rows added by hand.
                                        if (this._fpxx.Qdbz)
                                        {
                                            this._AddRowButton.Enabled = false;
                                        }
                                    }
                                    else
                                    {
                                        // On failure the form resets to blue and shows
                                        // invoiceService's last error. If that is empty, it shows
                                        // the message built from GetErrorCode and GetErrorParams.
                                        RefreshData(false);
                                        if (invoiceService.GetLastError() != "")
                                        {
                                            MessageManager.ShowMsgBox(invoiceService.GetLastError());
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
                            MessageManager.ShowMsgBox("INP-442243[45271]错误", new string[] { "该文件不包含发票信息" });
                        }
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
                this._spmcBt.Leave += new System.EventHandler(this._spmcBt_leave);
            }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 导入后更新数据
        /// </summary>
        internal void LoadImportedDjfp(DeclarationRecord manDjfp)
        {
            // _spmcBt is hidden while the controls and grid are rebuilt, and finally shows it
            // again even when an exception is caught and logged.
            _spmcBt.Visible = false;
            try
            {
                if (manDjfp != null && manDjfp.Fpxx != null)
                {
                    
                    this._DataGridView.Rows.Clear();
                    LoadAllControls();
                    // Buyer-side import loads the bank options from Gfyhzh, which ApplyDjfp filled
                    // with the record's old seller bank account; seller-side import uses Xfyhzh.
                    if (checkBuyerTaxId)
                    {
                        LoadSellerBankOptions(_fpxx.Gfyhzh);
                    }
                    else
                    {
                        LoadSellerBankOptions(_fpxx.Xfyhzh);
                    }
                    this._ShowDataGridMxxx(this._DataGridView);
                }
                else
                {
                    // A null record or a null Fpxx, which ApplyDjfp leaves after a processing
                    // failure, resets the form instead.
                    this.RefreshData(false);
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
            }
            finally
            {
                _spmcBt.Visible = true;
            }
        }

        /// <summary>
        /// 导入数据处理
        /// </summary>
        /// <param name="manDjfp">商品数据</param>
        /// <param name="isRed">是否红发票</param>
        internal bool ApplyDjfp(DeclarationRecord manDjfp, bool isRed = false)
        {
            // Builds the form's invoice from an imported record. It rewrites the parties, remark
            // and issuer, has invoiceService process the record, then wraps it in a new Invoice
            // and checks the code request. On a processing or code failure it clears manDjfp.Fpxx
            // and fills AutoImport's static result fields.
            bool ret = true;

            importFilePath = manDjfp.File;
            InvoiceInfo autoFpxx = manDjfp.Fpxx;
            string gfyhzh = string.Empty;
            string xfyhzh = string.Empty;
            // The form's items are cleared first, so a rejected import still leaves an empty item
            // list.
            this._fpxx.DelSpxxAll();
            if (isRed)
            {
                _fpxx.IsRed = isRed;
            }

            //是否从购方导入
            if (checkBuyerTaxId)
            {
                // Buyer-side import swaps the parties. gfyhzh temporarily holds the old seller
                // address and xfyhzh the old seller bank account, saved before the seller fields
                // are overwritten and then given to the buyer. The form's current buyer name and
                // tax id become the buyer, and zyfpLx is forced to ZKP.
                gfyhzh = autoFpxx.xfdzdh;
                xfyhzh = autoFpxx.xfyhzh;
                autoFpxx.xfmc = autoFpxx.gfmc;
                autoFpxx.xfsh = autoFpxx.gfsh;
                autoFpxx.xfdzdh = autoFpxx.gfdzdh;
                autoFpxx.xfyhzh = autoFpxx.gfyhzh;
                autoFpxx.zyfpLx = ZYFP_LX.ZKP;
                autoFpxx.gfmc = this._fpxx.Gfmc;
                autoFpxx.gfsh = this._fpxx.Gfsh;
                autoFpxx.gfdzdh = gfyhzh;
                autoFpxx.gfyhzh = xfyhzh;

                //自开票对金额必须为0
                List<Dictionary<InvoiceItemField, string>> listDic = autoFpxx.Mxxx;
                // Every item's JE must parse to 0. A line with JE "12.50" returns false at once,
                // before invoiceService is called, and Double.Parse throws on an empty or
                // non-numeric JE.
                for (int i = 0; i < listDic.Count; i++)
                {
                    if (Double.Parse(listDic[i][InvoiceItemField.JE]) != 0)
                    {
                        return false;
                    }
                }
            }
            if (invoiceService.IsOnline())
            {
                string newBz = string.Format("交易双方:销方:{0},{1}", autoFpxx.xfsh, autoFpxx.xfmc);
                // The remark gets a leading line with the seller tax id and name unless it already
                // contains either one; an empty tax id always counts as contained, so no line is
                // added.
                if (!autoFpxx.bz.Contains(autoFpxx.xfsh) && !autoFpxx.bz.Contains(autoFpxx.xfmc))
                {
                    autoFpxx.bz = newBz + System.Environment.NewLine + autoFpxx.bz;
                }
            }
            // Seller-side import keeps the form's own seller name and tax id, while the record's
            // address and bank account overwrite the form's.
            if (!checkBuyerTaxId)
            {
                this._fpxx.Xfdzdh = autoFpxx.xfdzdh;
                this._fpxx.Xfyhzh = autoFpxx.xfyhzh;
                autoFpxx.xfmc = this._fpxx.Xfmc;
                autoFpxx.xfsh = this._fpxx.Xfsh;
            }
            // Code, number and issue date come from the form's current invoice, and the issuer is
            // the logged-in user's name.
            autoFpxx.fpdm = this._fpxx.Fpdm;
            autoFpxx.fphm = this._fpxx.Fphm;
            autoFpxx.kprq = this._fpxx.Kprq;
            autoFpxx.kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;

            string remark = autoFpxx.bz;
            string xsyp = string.Empty;
            // Text from the first "限售:" onward is passed through GetSafeString with 113 and
            // rejoined to the text before it. remark keeps this plain form for the final Bz.
            if (remark.Contains("限售:"))
            {
                xsyp = remark.Substring(remark.IndexOf("限售:"));
                remark = remark.Substring(0, remark.IndexOf("限售:")) + FPDJHelper.GetSafeString(xsyp, 113);
                autoFpxx.bz = remark;
            }

            // invoiceService receives the remark Base64-encoded, while the finished invoice uses
            // the plain remark saved above.
            autoFpxx.bz = Convert.ToBase64String(Alritec.Framework.Plugin.Core.Util.ToolUtil.GetBytes(autoFpxx.bz));

            // Invoice.TypeByte must hold at least 48 bytes: bytes 0–31 are the AES key and 32–47
            // the IV. They encrypt the UTF-16 bytes of "GPrint01" followed by today as yyyyMMdd,
            // and the result goes to the new Invoice.
            byte[] FPZLM = BusinessObject.Invoice.TypeByte;
            byte[] PZJM_LEY = new byte[32];
            Array.Copy(FPZLM, 0, PZJM_LEY, 0, 32);
            byte[] PZJM_OFFSET = new byte[16];
            Array.Copy(FPZLM, 32, PZJM_OFFSET, 0, 16);
            byte[] PZJM_Other = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes("GPrint01" + System.DateTime.Now.ToString("yyyyMMdd")), PZJM_LEY, PZJM_OFFSET);

            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            // When ProcessInvoice returns false, the result fields record the tax clock as
            // yyyyMMdd HH:mm, the record's Djh, status 0 and the last error.
            if (!invoiceService.ProcessInvoice(autoFpxx, isWM(), true, true))
            {
                manDjfp.Fpxx = null;
                string resultString = invoiceService.GetLastError();
                AutoImport.resultMessage = string.Format("金税卡时间:{0},单据号{1}申请防伪码状态:{2},返回错误:{3}", TaxCardInstance.TaxClock.ToString("yyyyMMdd HH:mm"), manDjfp.Djh, 0, resultString); ;
                AutoImport.resultStatus = "INP-442243[45347]";
                AutoImport.resultDetail = resultString;
                return false;
            }
            else
            {
                // _fpxx is replaced by a new Invoice, so any reference to the old object stops
                // reflecting the form; the machine code and Xsdjbh are copied onto the new one.
                this._fpxx = new BusinessObject.Invoice(false, autoFpxx, PZJM_Other, null);
                this._fpxx.Jqbh = invoiceService.GetMachineCode();
                this._fpxx.Xsdjbh = autoFpxx.xsdjbh;
                // Success needs GetCode to return exactly "防伪税控系统成功"; any other text makes ret
                // false.
                ret = this._fpxx.GetCode() == "防伪税控系统成功";  // Alritec.Fwkp.BusinessObject.Invoice.GetCode()
                if (ret)
                {
                    if (isRed)
                    {
                        // A red invoice's Bz is the red notes for the blue code and number, then
                        // "#", then the plain remark.
                        this._fpxx.Bz = Alritec.Fwkp.CommonLibrary.NotesUtil.GetRedInvNotes(autoFpxx.blueFpdm, autoFpxx.blueFphm) + "#" + remark;
                        this._fpxx.BlueFpdm = autoFpxx.blueFpdm;
                        this._fpxx.BlueFphm = autoFpxx.blueFphm;
                    }
                    else
                    {
                        this._fpxx.Bz = remark;
                    }
                }
                else
                {
                    manDjfp.Fpxx = null;
                    // A failed code request builds its error text with GetErrorMessage and fills
                    // the same static result fields as a processing failure.
                    string resultString = FPDJHelper.GetErrorMessage(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                    AutoImport.resultMessage = string.Format("金税卡时间:{0},单据号{1}申请防伪码状态:{2},返回错误:{3}", TaxCardInstance.TaxClock.ToString("yyyyMMdd HH:mm"), manDjfp.Djh, 0, resultString); ;
                    AutoImport.resultStatus = "INP-442243[45347]";
                    AutoImport.resultDetail = resultString;
                }
            }
            return ret;
        }

        /// <summary>
        /// 判断是否是清单票
        /// </summary>
        /// <param name="autoFpxx"></param>
        private void MarkListFlagByCount(InvoiceInfo autoFpxx)
        {
            // Sets the list flag from the item count. If CompanyType is not 0, only a DZFP with
            // more than 7 items qualifies; if it is 0, any type with more than 8 does. For
            // example, 8 DZFP items qualify only when CompanyType is non-zero, and the flag is
            // never cleared.
            bool isQdp = false;

            if (TaxCardInstance.StateInfo.CompanyType != 0)
            {
                if (this._fpxx.Fplx == InvoiceType2.DZFP && autoFpxx.Mxxx.Count > 7)
                {
                    isQdp = true;
                }
            }
            else
            {
                if (autoFpxx.Mxxx.Count > 8)
                {
                    isQdp = true;
                }
            }

            if (isQdp)
            {
                this._fpxx.SetQdbz(true);
            }
        }


        /// <summary>
        /// 是否为清单发票
        /// </summary>
        private void MarkListFlagByQdxx(InvoiceInfo autoFpxx)
        {
            // Any Qdxx entry sets the list flag; an existing flag is never cleared.
            if (autoFpxx.Qdxx != null && autoFpxx.Qdxx.Count > 0)
            {
                this._fpxx.SetQdbz(true);
            }
        }

        /// <summary>
        /// Runs the AutoImport dialog with this form and the current code and number. After Cancel,
        /// the code and number it hands back decide what the form does next.
        /// </summary>
        private void OnAutoImportClick(object sender, EventArgs e)
        {
            this._spmcBt.Leave -= new System.EventHandler(this._spmcBt_leave);
            AutoImport frmFPDRAutoEx = null;
            try
            {
                // In detail mode, having no chaeTypeCombo selection stops the import with a message
                // that the bound invoice stock is used up.
                if (isDetailMode && this.chaeTypeCombo.SelectedIndex == -1)
                {
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("绑定的票库已经全部使用，请重新选择票库");
                    return;
                }
                frmFPDRAutoEx = new AutoImport(this._fpxx.Fplx, this._fpxx.GetSqSLv(), this._fpxx.ZyfpLx);
                // hasConfigError is static and is read right after construction; when it is set,
                // no dialog is shown.
                if (!AutoImport.hasConfigError)
                {
                    string fpdmNow = this._fpxx.Fpdm;
                    string fphmNow = this._fpxx.Fphm;
                    frmFPDRAutoEx.CurFpdm = fpdmNow;
                    frmFPDRAutoEx.CurFphm = fphmNow;
                    frmFPDRAutoEx.FPTKForm = this;
                    if (frmFPDRAutoEx.ShowDialog() == DialogResult.Cancel)
                    {
                        // An unchanged code and number make the form reset to blue and return.
                        if (fpdmNow == frmFPDRAutoEx.CurFpdm && fphmNow == frmFPDRAutoEx.CurFphm)
                        {
                            //未修改发票代码号码
                            this.RefreshData(false);
                            return;
                        }
                        else if (frmFPDRAutoEx.CurFpdm == "" || frmFPDRAutoEx.CurFphm == "")
                        {
                            //未设置之前发票代码或者号码
                            string sLastErrorInfo = invoiceService.GetErrorCode();
                            Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(sLastErrorInfo);
                            // The last error is shown and the form closes in every case. For any
                            // error other than the uninitialised-or-wrong-password text, the
                            // closing handler is detached first.
                            if (sLastErrorInfo != "防伪税控系统未初始化，或密码错误.")
                            {
                                this.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this._InvoiceForm_FormClosing);
                                this.Close();
                            }
                            this.Close();
                            return;
                        }
                        else
                        {
                            //发票代码满号
                            CreateInvoiceFromDevice();
                            LoadAllControls();
                            LoadSellerBankOptions(_fpxx.Xfyhzh);
                            this._DataGridView.Rows.Clear();
                            this._SetHsjxx(this._DataGridView, this._fpxx.Hsjbz);
                            return;
                        }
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
                this._spmcBt.Leave += new System.EventHandler(this._spmcBt_leave); 
                if (frmFPDRAutoEx != null)
                {
                    frmFPDRAutoEx.Dispose();
                }
            }
        }
        #endregion
    }
}
