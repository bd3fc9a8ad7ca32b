/*
 * Looks up the goods name typed in goodsNameCombo through the public service, writes the returned
 * fields into the invoice model and redraws the matching itemGrid row and the total labels. Rows
 * are always changed in the invoice model first, and itemGrid only mirrors lines the model has
 * accepted. Import runs either through a file dialog and ManualImport, or through the AutoImport
 * dialog, which calls AutoImporthyfp for each record. Both import paths detach the goodsNameCombo
 * Leave handler while they run and reattach it in finally. LoadDjfpIntoInvoice copies a
 * DeclarationRecord into the invoice and keeps its file path in mImportPath for AutoImporthyfp.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.Fwkp.BusinessObject;
using System.Threading;
using Alritec.Framework.Dao;
using Alritec.Fwkp.Print.Model;
using Alritec.Fwkp.Print;
using App.Invoicing;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class HYInvoiceForm : DockForm
    {
        #region 成员声明

        /// <summary>
        /// Set from the record's File by LoadDjfpIntoInvoice. AutoImporthyfp passes it to
        /// InsertYkdj after a successful make, and skips that step only when it is the empty
        /// string.
        /// </summary>
        private string mImportPath;

        #endregion

        #region 获取商品和服务税率
        /// <summary>
        /// Queries INTERFACE_GET_FLBM with the combo text, 0 and MODEL_BDSC. If IsLicenseBlocked()
        /// is false and the third returned element is empty, it queries again with the first two
        /// results, an empty string and true, and uses that second answer instead. The result,
        /// which may be null, goes to ShowSpmcSlv. Any exception, including one thrown inside
        /// ShowSpmcSlv, is only logged, so the grid stays as it was.
        /// </summary>
        private void SearchGoods()
        {
            try
            {
                string spmc = goodsNameCombo.Text;
                object[] obj = new object[] { spmc, 0, DotMatrixPrintModelConstDef.MODEL_BDSC };
                object[] obj1 = ServiceFactory.InvokePubService(HYFPConst.INTERFACE_GET_FLBM, obj);

                if (!IsLicenseBlocked() && obj1 != null && obj1.Length > 2 && obj1[2].ToString() == "")
                {
                    object[] OldObj = new object[] { obj1[0].ToString(), "", obj1[1].ToString(), true };
                    object[] NewObj = ServiceFactory.InvokePubService(HYFPConst.INTERFACE_GET_FLBM, OldObj);
                    obj1 = NewObj;
                }

                ShowSpmcSlv(obj1);
            }
            catch (Exception exp)
            {
                log.Error(exp);
            }
        }
        #endregion

        #region 更新费用项目的含税标志和扣除额
        /// <summary>
        /// Derives the tax-inclusive flag (index 3) and the deduction type (index 6) of spxx from
        /// the jc column of BV_FYXM rows whose fyxmh equals spxx[2]. It then writes both back to
        /// the row matched by fyxmh = spxx[1] and jsmc = spxx[0]. The array is changed in place, so
        /// the caller sees the new values. Any exception, including too short an array, returns
        /// false.
        /// </summary>
        public bool Update_FYXM(object[] spxx)
        {
            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                IBaseDAO dao = FptkDb.Open();
                param.Add("ID", spxx[2].ToString());
                ArrayList list = dao.querySQL("select jsmc,jc,fjsmc from BV_FYXM where fplx=0 and fyxmh=@ID order by xh desc;", param);

                // When the query returns no rows the flag stays 0, while spxx[6] keeps its
                // incoming value.
                spxx[3] = "0";//是否含税：默认是不含税
                // Rows arrive ordered by xh descending and each row overwrites both fields, so the
                // last row read, the one with the lowest xh, decides what is stored.
                foreach (Dictionary<string, object> mylist in list)
                {
                    bool bNext = false;
                    string strvalue = mylist["jc"].ToString();
                    // Example: jc "HY+A1" splits into HY and A1. HY is skipped, so the flag
                    // becomes 1 and the type A1. A jc of "HY" or an empty jc yields no other part,
                    // so the flag resets to 0 and the type to empty.
                    string[] arr = strvalue.Split(new string[] { "+", "plus", "PLUS" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < arr.Length; i++)
                    {
                        if (arr[i] != "HY")
                        {
                            spxx[3] = "1";//含税
                            spxx[6] = arr[i];//获取扣除额类型
                            bNext = true;
                            break;
                        }

                    }
                    if (!bNext)
                    {
                        spxx[3] = "0";
                        spxx[6] = "";
                    }
                }

                // The parameters are rebuilt for the update. ID now comes from spxx[1], whereas
                // the select used spxx[2].
                param.Clear();
                param.Add("hsbz", spxx[3].ToString());
                param.Add("kce", spxx[6].ToString());
                param.Add("ID", spxx[1].ToString());
                param.Add("fyxmh", spxx[0].ToString());

                dao.updateSQL("UPDATE BV_FYXM SET hsbz=@hsbz,kce=@kce where fplx=0 and fyxmh=@ID AND jsmc=@fyxmh;", param);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region 获取商品树选项后所作动作
        /// <summary>
        /// Applies one lookup result to the current grid row. It expects at least seven elements: 0
        /// name, 1 spbh, 2 flbm, 3 tax-inclusive flag, 6 yhsm. With null or a shorter array it only
        /// refocuses the grid. When IsLicenseBlocked() is false, it fills a missing deduction type
        /// through Update_FYXM. It also clears the combo text and stops if INTERFACE_GET_YHZCMC
        /// reports the flbm as not present.
        /// </summary>
        private void ShowSpmcSlv(object[] shuxp)
        {
            // With the license blocked, flbm, the flag and yhsm are blanked, so only the name and
            // spbh reach the row. The blank flag is not 1, so Xsyh becomes 1.
            if (IsLicenseBlocked() && shuxp != null && shuxp.Length > 6)
            {
                shuxp[2] = "";
                shuxp[3] = "";
                shuxp[6] = "";
            }

            // CurrentCell is read without a check, so a current cell must exist when this runs.
            int rowIndex = itemGrid.CurrentCell.RowIndex;
            if (shuxp != null && shuxp.Length > 6)
            {
                if (!IsLicenseBlocked())
                {
                    if (shuxp[3].ToString() == "1")//含税价 要判断当前是否解析过
                    {
                        if (shuxp[6].ToString().Trim() == "")
                        {
                            if (!Update_FYXM(shuxp))
                            {
                                MessageBox.Show("解析过程出错!");
                            }
                        }
                    }

                    //读取优惠政策名称
                    object[] objyhzc = ServiceFactory.InvokePubService(HYFPConst.INTERFACE_GET_YHZCMC, new object[] { shuxp[2].ToString(), false });
                    if (objyhzc != null)
                    {
                        // bool.Parse throws unless the first element's text is true or false. The
                        // exception then reaches SearchGoods' catch, which logs it.
                        bool ispre = bool.Parse(objyhzc[0].ToString());
                        if (!ispre)
                        {
                            goodsNameCombo.Text = "";
                            MessageManager.ShowMsgBox(HYFPConst.MSG_NOTEXIT_YHZCMC, new string[] { Resources.YXMBH, Resources.GOODSNAME });
                            return;
                        }
                    }
                }

                invoice.SetSpmc(rowIndex, shuxp[0].ToString());
                invoice.SetSpbh(rowIndex, shuxp[1].ToString());

                //设置优惠政策
                invoice.SetYhsm(rowIndex, shuxp[6].ToString());

                string flbm = shuxp[2].ToString();
                // Example: flbm 1010101 becomes 1010101000000000000, which is 19 characters.
                // Longer codes are kept as they are, and a blocked license keeps the empty value.
                if (!IsLicenseBlocked() && flbm.Length < 19)
                {
                    flbm = flbm.PadRight(19, '0');
                }

                invoice.SetFlbm(rowIndex, flbm);
                invoice.SetLslvbs(rowIndex, "");


                // Xsyh is set opposite to the flag: 0 when the flag is 1, and 1 for any other
                // value.
                if (shuxp[3].ToString() == "1")
                    invoice.SetXsyh(rowIndex, "0");
                else
                    invoice.SetXsyh(rowIndex, "1");

                // The redraw comes after all setters, so the row shows the model's final state.
                // The cursor then moves to the JE column.
                RefreshGridRow(invoice.GetSpxx(rowIndex), rowIndex);

                itemGrid.CurrentCell = itemGrid.Rows[rowIndex].Cells["JE"];
            }
            itemGrid.Focus();
        }


        #endregion

        #region 添加行
        /// <summary>
        /// Creates a blank Spxx at the rate of the selected InvoiceTypeCombo entry. A negative
        /// index appends the line, and any other index inserts it at that position. The model is
        /// asked through CanAddSpxx and changed first. The grid gets a row only when AddSpxx or
        /// InsertSpxx returns a non-negative value, and only then is the result true. A refused
        /// check or a refused insert shows the model's code and params, but a refused append shows
        /// nothing.
        /// </summary>
        private bool AddOrInsertItem(int index)
        {
            bool AddResult = false;

            if (invoice.CanAddSpxx(1, false))
            {
                if (index < 0)
                {
                    Spxx spxx = new Spxx("", "", invoiceHelper.GetSLValue(InvoiceTypeCombo.Text));
                    int L = invoice.AddSpxx(spxx);
                    if (L >= 0)
                    {
                        // The new grid row's index is used to fetch the model line, so grid rows
                        // and model lines must stay aligned one to one.
                        int rowindex = itemGrid.Rows.Add();
                        RefreshGridRow(invoice.GetSpxx(rowindex), rowindex);
                        AddResult = true;
                    }
                }
                else
                {
                    Spxx spxx = new Spxx("", "", invoiceHelper.GetSLValue(InvoiceTypeCombo.Text));
                    int L = invoice.InsertSpxx(index, spxx);
                    if (L >= 0)
                    {
                        itemGrid.Rows.Insert(index);
                        RefreshGridRow(invoice.GetSpxx(index), index);
                        AddResult = true;
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
                    }
                }
            }
            else
            {
                MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
            }

            return AddResult;
        }

        #endregion

        #region 画行

        /// <summary>
        /// Copies one model line into grid row index, filling only the MC and JE columns.
        /// CurrentCellChanged is detached while rows are added and cells are written. It is
        /// reattached after the totals are recalculated.
        /// </summary>
        private void RefreshGridRow(Dictionary<InvoiceItemField, string> spxx, int index)
        {
            if (spxx == null)
                return;
            this.itemGrid.CurrentCellChanged -= new System.EventHandler(this.OnGoodsCurrentCellChanged);
            // Pads the grid with empty rows until index exists. Example: with 2 rows and index 4,
            // three rows are added.
            while (itemGrid.Rows.Count - 1 < index)
            {
                itemGrid.Rows.Add();
            }
            DataGridViewRow row = itemGrid.Rows[index];

            for (int j = 0; j < row.Cells.Count; j++)
            {
                string name = itemGrid.Columns[j].Name;

                try
                {
                    if (name == "MC")
                    {
                        row.Cells[name].Value = spxx[InvoiceItemField.SPMC];
                    }
                    else if (name == "JE")
                    {
                        //金额的负号不显示
                        string Value = spxx[InvoiceItemField.JE];
                        // Example: -120.50 is shown as 120.50, while the model keeps the negative
                        // value.
                        Value = Value.TrimStart('-');
                        row.Cells[name].Value = Value;
                    }
                }
                catch (System.ArgumentException e)
                {
                    // An ArgumentException raised while filling a cell is logged and only that
                    // cell is skipped. Other exceptions leave the method.
                    log.Error("单元格赋值出错：", e);
                }
            }
            RefreshTotals();
            itemGrid.CurrentCellChanged += new System.EventHandler(this.OnGoodsCurrentCellChanged);
        }

        #endregion

        #region 重算数据并设置控件
        /// <summary>
        /// Writes the model's totals for amount, tax and tax-inclusive amount into three labels.
        /// The tax-inclusive total is also converted by RMBToDaXie into statusLabel. decimal.Parse
        /// throws if GetHjJeHs returns text that is not a number.
        /// </summary>
        private void RefreshTotals()
        {
            pictureLabel.Text = "金额合计：" + invoice.GetHjJe();
            totalTaxLabel.Text = "金额合计：" + invoice.GetHjSe();
            string sTotal = invoice.GetHjJeHs();
            checkCodeLabel.Text = "金额合计：" + sTotal;
            statusLabel.Text = ToolUtil.RMBToDaXie(decimal.Parse(sTotal));
        }

        #endregion

        #region 控件事件
        /// <summary>
        /// Stores cmbReviewer's text under the EquipmentInfo property key.
        /// </summary>
        private void SaveFirstComboValue(object sender, EventArgs e)
        {
            PropertyUtil.SetValue("EquipmentInfo", cmbReviewer.Text);
        }
        /// <summary>
        /// Stores categoryCombo's text under the BuyerAddress key.
        /// </summary>
        private void cmbBuyer_TextChanged(object sender, EventArgs e)
        {
            PropertyUtil.SetValue("BuyerAddress", categoryCombo.Text);
        }
        /// <summary>
        /// Sets the selected type's rate on the whole invoice and then on each line in order. The
        /// first line the model refuses ends the handler with a message. Earlier lines then keep
        /// the new rate and later ones keep the old one, and neither the reload nor the totals run.
        /// The rows are reloaded only when ModeToggleButton is checked.
        /// </summary>
        private void OnTaxRateChanged(object sender, EventArgs e)
        {
            if (InvoiceTypeCombo.SelectedItem != null)
            {
                currentCode = invoiceHelper.GetSLValue(InvoiceTypeCombo.Text);
                invoice.SetFpSLv(currentCode);
                for (int i = 0; i < invoice.GetSpxxs().Count; i++)
                {
                    bool bSuc = invoice.SetSLv(i, currentCode);

                    if (!bSuc)
                    {
                        MessageManager.ShowMsgBox(invoice.GetCode());
                        return;
                    }
                }
                if (ModeToggleButton.Checked)
                {
                    LoadItemRows();
                }
                RefreshTotals();
            }
        }
        #endregion

        #region 导入配置
        /// <summary>
        /// Shows the HYFP import settings dialog modally; nothing is read back from it.
        /// </summary>
        private void OnImportSetClick(object sender, EventArgs e)
        {
            ImportSet form = new ImportSet(InvoiceType2.HYFP);
            form.ShowDialog();
        }
        #endregion

        #region 按钮动作

        private void OnImportFileClick(object sender, EventArgs e)
        {
            // Both import flags are cleared before a manual import starts.
            isAutoImportPending = false;
            isImportRunning = false;

            //导入期间取消商品名称的Leave事件
            goodsNameCombo.Leave -= new EventHandler(this._SpmcBt_leave);

            // _SpmcBt_leave is detached just above so that focus moves during the dialogs do not
            // run it. finally reattaches it on every exit, including the early returns. Any
            // exception ends the import without a message.
            try
            {
                OpenFileDialog filedig = new OpenFileDialog();
                filedig.Filter = HYFPConst.FILE_DOWN;
                if (filedig.ShowDialog() == DialogResult.OK)
                {
                    string err;
                    FPDJHelper pdx = new FPDJHelper();
                    // GetSqSLv supplies the rates the parser may accept. A non-empty err ends the
                    // import even if some records were parsed.
                    List<DeclarationRecord> djfp = pdx.ParseHYDjFileManual(filedig.FileName, out err, invoice.GetSqSLv());
                    if (!string.IsNullOrEmpty(err))
                    {
                        MessageManager.ShowMsgBox(Resources.BDRFPInfoDesired, new string[] { err });
                        return;
                    }
                    if (djfp.Count > 0)
                    {
                        // The same records fill both DjfpList and AllDjfpList. The chosen record
                        // is read back from Djfp after OK.
                        ManualImport manualImbill = new ManualImport(InvoiceType2.HYFP, 0);
                        manualImbill.DjfpList.AddRange(djfp);
                        manualImbill.AllDjfpList.AddRange(djfp);
                        DialogResult DR = manualImbill.ShowDialog();
                        if (DR == DialogResult.OK)
                        {
                            // The form is reset before loading and reset again when loading fails,
                            // so no partly loaded invoice stays on screen.
                            PrepareNewInvoice(false);

                            //获取发票对象
                            DeclarationRecord djfp1 = manualImbill.Djfp;

                            if (djfp1 != null && djfp1.Fpxx != null)
                            {
                                bool result = LoadDjfpIntoInvoice(djfp1);

                                if (result)
                                {
                                    SetInputsEnabled(true);
                                    itemGrid.Rows.Clear();
                                    FillFormFromInvoice();
                                    LoadItemRows();
                                    if (itemGrid.RowCount > 0)
                                    {
                                        // This runs only when rows exist, because the indexer
                                        // throws on an empty grid.
                                        itemGrid.CurrentCell = this.itemGrid[itemGrid.ColumnCount - 1, itemGrid.RowCount - 1]; //为使单元格触发CurrentCellChanged事件
                                    }
                                    if (null != goodsNameCombo)
                                        goodsNameCombo.Visible = false;
                                }
                                else
                                {
                                    MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
                                    PrepareNewInvoice(false);
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(Resources.BDRFPInfoDesired, new string[] { Resources.NODated });
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                goodsNameCombo.Leave += new EventHandler(this._SpmcBt_leave);
            }
        }

        /// <summary>
        /// Redraws the form from the invoice while the record still has Fpxx, and otherwise resets
        /// to a new invoice. LoadDjfpIntoInvoice sets Fpxx to null on failure, which selects the
        /// reset branch.
        /// </summary>
        internal void RefreshAfterImport(DeclarationRecord djfp)
        {
            if (djfp != null && djfp.Fpxx != null)
            {
                itemGrid.Rows.Clear();
                FillFormFromInvoice();
                LoadItemRows();
            }
            else
            {
                PrepareNewInvoice(false);
            }
        }


        /// <summary>
        /// Replaces every line and the header fields of invoice with the record's data. Each line's
        /// Se is computed as Je times the invoice rate sLv. The first line the model rejects ends
        /// the loop. The totals are still copied, Fpxx is set to null, and AutoImport.resultMessage
        /// gets the error with status 0. Returns whether every line was added.
        /// </summary>
        internal bool LoadDjfpIntoInvoice(DeclarationRecord djfp1)
        {
            bool result = true;
            mImportPath = djfp1.File;
            InvoiceInfo fpxx = djfp1.Fpxx;

            invoice.DelSpxxAll();
            invoice.Bmbbbh = fpxx.bmbbbh;
            invoice.Shrmc = fpxx.shrmc;
            invoice.Shrsh = fpxx.shrnsrsbh;
            invoice.Fhrmc = fpxx.fhrmc;
            invoice.Fhrsh = fpxx.fhrnsrsbh;
            invoice.Gfmc = fpxx.spfmc;
            invoice.Gfsh = fpxx.spfnsrsbh;
            invoice.Bz = fpxx.bz;
            invoice.Skr = fpxx.skr;
            invoice.Fhr = fpxx.fhr;
            invoice.Xsdjbh = fpxx.xsdjbh;

            // 截取每行信息
            foreach (var mxxx in fpxx.Mxxx)
            {
                Spxx spxx = new Spxx(mxxx[InvoiceItemField.SPMC], mxxx[InvoiceItemField.SPSM], fpxx.sLv);

                if (mxxx[InvoiceItemField.JE] != "" && mxxx[InvoiceItemField.JE] != null)
                {
                    // The rounded text is written back into mxxx, so the record itself also holds
                    // the two-decimal value.
                    mxxx[InvoiceItemField.JE] = InvoiceDataMapper.RoundToDecimals(mxxx[InvoiceItemField.JE], 2);
                }

                // With the license blocked, spbh, flbm, xsyh and yhsm stay at their Spxx defaults.
                if (!IsLicenseBlocked())
                {
                    spxx.Spbh = mxxx[InvoiceItemField.SPBH];
                    spxx.Flbm = mxxx[InvoiceItemField.FLBM];
                    spxx.Xsyh = mxxx[InvoiceItemField.XSYH];
                    spxx.Yhsm = mxxx[InvoiceItemField.YHSM];
                }

                spxx.Je = mxxx[InvoiceItemField.JE];
                // Example: Je 100.00 at rate 0.09 gives 9.0000, which is then formatted with
                // FORMATMONEY. A blank or null Je makes decimal.Parse throw out of this method.
                spxx.Se = decimal.Multiply(decimal.Parse(spxx.Je), decimal.Parse(spxx.SLv)).ToString(FPKJXXData.FORMATMONEY);

                int ret = invoice.AddSpxx(spxx);
                if (ret < 0)
                {
                    result = false;
                    break;
                }
            }
            // The header totals are copied from the file as given, not summed from the lines
            // loaded. They are set even after a failure.
            invoice.Hjje = fpxx.je;
            invoice.Hjse = fpxx.se;
            if (!result)
            {
                djfp1.Fpxx = null;
                string error = FPDJHelper.GetErrorMessage(invoice.GetCode(), invoice.Params);
                AutoImport.resultMessage = string.Format(HYFPConst.MUILT_AUTO_IMPORT_RESULT, TaxCardInstance.TaxClock.ToString(DotMatrixPrintModelConstDef.MODEL_BDSC), djfp1.Djh, 0, error);//错误讯息
            }
            return result;
        }

        /// <summary>
        /// Starts batch import. AutoImport gets the current code and number and this form, and
        /// AutoImporthyfp updates CurFpdm and CurFphm after each make. Only a Cancel result is
        /// handled. If both values are unchanged, the handler returns without a redraw. If either
        /// equals its INIT constant, the service error is shown, OnInvoiceNumberUnavailable runs
        /// unless the code is 0711, and the form closes. Otherwise the grid is cleared and the
        /// header is refilled.
        /// </summary>
        private void OnAutoImportClick(object sender, EventArgs e)
        {
            isAutoImportPending = false;
            isImportRunning = false;
            goodsNameCombo.Leave -= new EventHandler(this._SpmcBt_leave);
            AutoImport impForm = null;
            try
            {
                impForm = new AutoImport(InvoiceType2.HYFP
                    , invoice.GetSqSLv(), invoice.ZyfpLx
                    );
                // When hasConfigError is set, the dialog is never shown, but finally still
                // disposes it.
                if (!AutoImport.hasConfigError)
                {
                    string autoFpdm = invoice.Fpdm;
                    string autoFphm = invoice.Fphm;
                    impForm.CurFpdm = autoFpdm;
                    impForm.CurFphm = autoFphm;
                    impForm.FPTKForm = this;

                    if (impForm.ShowDialog() == DialogResult.Cancel)
                    {
                        SetInputsEnabled(true);

                        if (autoFpdm == impForm.CurFpdm && autoFphm == impForm.CurFphm)
                        {
                            return;//发票前后没有变化，直接返回
                        }
                        if (impForm.CurFpdm == HYFPConst.INVOICE_CODE_INIT || impForm.CurFphm == HYFPConst.INVOICE_NO_INIT)
                        {
                            string pp = invoiceService.GetErrorCode();
                            MessageManager.ShowMsgBox(pp, invoiceService.GetErrorParams());
                            if (pp != "0711")
                            {
                                OnInvoiceNumberUnavailable();
                            }
                            this.Close();
                            return;
                        }

                        itemGrid.Rows.Clear();
                        FillInvoiceFields();
                        RefreshForm();
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                MessageManager.ShowMsgBox(ex.Message);
            }
            finally
            {
                // The Leave handler is restored and the dialog disposed on every path, including
                // the early returns and the Close.
                goodsNameCombo.Leave += new EventHandler(this._SpmcBt_leave);
                if (impForm != null)
                {
                    impForm.Dispose();
                }
            }
        }
        #endregion

        #region 自动导入的回调方法
        /// <summary>
        /// 自动导入一张单据后做的动作
        /// </summary>
        /// <param name="impForm"></param>
        /// <param name="djfp"></param>
        public void AutoImporthyfp(AutoImport impForm, DeclarationRecord djfp)
        {
            // Does nothing when the record or its Fpxx is null, so success and resultMessage keep
            // their earlier values. LoadDjfpIntoInvoice has already set the message in that case.
            if (djfp != null && djfp.Fpxx != null)
            {
                // A code or number still at its INIT constant sets success to false and reports
                // the service error code. Otherwise success becomes true even if the make fails
                // later, and the outcome is carried only in resultMessage.
                if (invoice.Fpdm != HYFPConst.INVOICE_CODE_INIT && invoice.Fphm != HYFPConst.INVOICE_NO_INIT)
                {
                    AutoImport.success = true;
                    InvoiceInfo fpxx = invoice.GetFpData();

                    if (fpxx != null)
                    {
                        //以发票代码和号码生成密钥，加密购方名称
                        string keySource = "KEY_PREFIX_PLACEHOLDER" + invoice.Fpdm + invoice.Fphm;
                        // The UTF-16 bytes of the hash string give the AES key from bytes 0-31,
                        // which are the first 16 characters, and the IV from bytes 32-47, which
                        // are characters 16 to 23. The string must therefore have at least 24
                        // characters. Both values change with the invoice code and number.
                        byte[] hash = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(keySource));
                        byte[] key = new byte[32];
                        Array.Copy(hash, 0, key, 0, 32);
                        byte[] iv = new byte[16];
                        Array.Copy(hash, 32, iv, 0, 16);
                        // gfmc becomes Base64 of the encrypted text made of the Base64 encrypted
                        // current time, a "|" and the buyer name, all using the same key and IV.
                        // It is set on fpxx before MakeCardInvoice uses it.
                        byte[] stamp = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmss")), key, iv);
                        fpxx.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(Convert.ToBase64String(stamp) + "|" + invoice.Gfmc), key, iv));
                        // After a successful make, ValidateInvoice decides between the import
                        // result and the save result message. Both branches then refresh the
                        // fields and advance CurFpdm and CurFphm.
                        if (invoice.MakeCardInvoice(fpxx, false))
                        {
                            if (invoiceService.ValidateInvoice(fpxx))
                            {
                                Thread.Sleep(100);//避免两次开具在同一秒
                                if (mImportPath != "")
                                {
                                    FPDJHelper LauncberDJ = new FPDJHelper();
                                    LauncberDJ.InsertYkdj(mImportPath, fpxx.xsdjbh);
                                }
                                AutoImport.resultMessage = string.Format(HYFPConst.MUILT_AUTO_IMPORT_RESULT, TaxCardInstance.TaxClock.ToString(DotMatrixPrintModelConstDef.MODEL_BDSC), djfp.Djh, 1, invoice.Fpdm, invoice.Fphm);
                            }
                            else
                            {
                                AutoImport.resultMessage = string.Format(HYFPConst.MUILT_AUTO_Save_RESULT, TaxCardInstance.TaxClock.ToString(DotMatrixPrintModelConstDef.MODEL_BDSC), djfp.Djh);
                            }
                            // Refreshes the header for the next invoice and passes the new code
                            // and number to the dialog. OnAutoImportClick compares them with its
                            // starting pair.
                            FillInvoiceFields();

                            impForm.CurFpdm = invoice.Fpdm;//保存当前发票代码和号码
                            impForm.CurFphm = invoice.Fphm;
                        }
                        else
                        {
                            string error = FPDJHelper.GetErrorMessage(invoice.GetCode(), invoice.Params);
                            AutoImport.resultMessage = string.Format(HYFPConst.MUILT_AUTO_IMPORT_RESULT, TaxCardInstance.TaxClock.ToString(DotMatrixPrintModelConstDef.MODEL_BDSC), djfp.Djh, 0, error);//错误讯息

                            // A code that starts with NET_ERR_FLAG, or equals 0731, sets
                            // stopRequested. Other failures only record the message.
                            if (invoice.GetCode().StartsWith(FPKJXXData.NET_ERR_FLAG) || invoice.GetCode() == "0731")
                            {
                                AutoImport.stopRequested = true;
                            }
                        }
                    }
                    else
                    {
                        string error = FPDJHelper.GetErrorMessage(invoice.GetCode(), invoice.Params);
                        AutoImport.resultMessage = string.Format(HYFPConst.MUILT_AUTO_IMPORT_RESULT, TaxCardInstance.TaxClock.ToString(DotMatrixPrintModelConstDef.MODEL_BDSC), djfp.Djh, 0, error);//错误讯息
                    }

                }
                else
                {
                    AutoImport.success = false;
                    string error = FPDJHelper.GetErrorMessage(invoiceService.GetErrorCode(), invoice.Params);
                    AutoImport.resultMessage = string.Format(HYFPConst.MUILT_AUTO_IMPORT_RESULT, TaxCardInstance.TaxClock.ToString(DotMatrixPrintModelConstDef.MODEL_BDSC), djfp.Djh, 0, error);//错误讯息

                }
            }
        }
        #endregion
    }
}
