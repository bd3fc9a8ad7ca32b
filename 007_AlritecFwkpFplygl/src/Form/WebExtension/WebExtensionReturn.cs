/*
 * Lists the invoice volumes held on the tax card in a grid and returns the chosen one from the
 * sub-machine. FlushGridData reads the stock from TaxCardInstance. InsertData turns it into a
 * DataTable bound to csdg_Stock and sets up the query filters from the earliest purchase year.
 * QueryIndexChanged later rebuilds the same table through the type, year and month filters. The
 * Return button or a grid double-click confirms the selected row, and ReturnBLL then talks to the
 * card. Every card call is followed by a RetCode check, and its ErrCode is shown when the check
 * fails.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

using Alritec.Fwkp.Fplygl.Form.Abstract;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.GeneralStructure;

using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Factory;

using Alritec.Fwkp.Fplygl.Common;


using Alritec.FTaxBase;
using InvoiceVolume.Utilities;
using InvoiceVolumeFormatting;
using log4net;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    /// <summary>
    /// Stock-list form specialised for returns: it adds the Return action and replaces the grid
    /// fill and the query so the list reflects the card's current stock after each return.
    /// </summary>
    public class WebExtensionReturn : WebExtensionStockList
    {
        /// <summary>
        /// Holder-chain store from the BLL factory, used only when a Vehicle volume is returned.
        /// </summary>
        private readonly IVolumeFormatStore _bllInvoiceHolderChain;

        /// <summary>
        /// Designer container; InitializeComponent adds nothing to it, so it stays null and Dispose
        /// skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public WebExtensionReturn()
        {
            _bllInvoiceHolderChain = BLLFactory.CreateInstant<IVolumeFormatStore>(BLLType.FplyChain);

            // The logger is assigned before the try block so that both catch handlers below can
            // write to it.
            _log = LogUtil.GetLogger<WebExtensionAllocate>();

            try
            {
                // Goes through the wrapper so the designer layout and the FormClosing hook are
                // applied before the toolbar wiring below.
                InitializeComponent_2();

                this.tool_Return.Visible = true;
                // The button click and a grid double-click both run the same handler, so
                // double-clicking a row starts a return.
                this.tool_Return.Click += new EventHandler(tool_Return_Click);
                this.csdg_Stock.DoubleClick += new EventHandler(tool_Return_Click);

                // strDaYinTitle gets the same caption as the form Text.
                strDaYinTitle = "领用库存查询";
            }
            catch (BaseException ex)
            {
                // A failure during construction is logged and handed to ExceptionHandler instead
                // of being rethrown, so the form still exists with whatever wiring finished.
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            
        }

        /// <summary>
        /// Reloads the whole stock from the card and fills the grid through InsertData.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void FlushGridData()
        {
            _ListModel = this.TaxCardInstance.GetInvStock();
            // A positive RetCode means the card read failed: the error is shown and the form
            // closes without touching the grid.
            if (this.TaxCardInstance.RetCode > 0)
            {
                MessageManager.ShowMsgBox(this.TaxCardInstance.ErrCode);
                this.Close();
            }
            else
            {
                this.InsertData(_ListModel);
            }
        }

        /// <summary>
        /// Rebuilds the grid from ListModel and then seeds the query controls with the earliest
        /// purchase year among the rows that were added.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InsertData(List<InvVolumeApp> ListModel)
        {
            try
            {
                // Empties the previously bound table first, so an empty list leaves an empty grid
                // and not stale rows.
                if (null != this.csdg_Stock.DataSource)
                {
                    ((System.Data.DataTable)this.csdg_Stock.DataSource).Clear();
                }

                if (!this.CheckEmpty(ListModel))
                    return;

                System.Data.DataTable table = this.CreateTableHeader();

                // Starts at int.MaxValue so the first listed volume sets it. If every entry is
                // skipped, int.MaxValue is passed on unchanged.
                int lowerYear = int.MaxValue;

                // j advances with i on every pass, skipped entries included, so the strInvRow cell
                // always holds the entry's index in ListModel. The return path later hands that
                // index to the card.
                int j = 0;
                for (int i = 0; i < ListModel.Count; i++, j++)
                {
                    // Entries with type codes 11 and 51 are never listed here.
                    if (11 == ListModel[i].InvType
                        || 51 == ListModel[i].InvType)
                        continue;
                    int iNumber = ListModel[i].Number;
                    // Volumes with Status '0' or no remaining invoices are left out.
                    if ('0' == ListModel[i].Status || iNumber <= 0)
                        continue;
  
                    System.Data.DataRow row = table.NewRow();
                    string invTypeName = InvoiceHelper.GetInvTypeName(ListModel[i].InvType);

                    row[Resource.strInvType] = invTypeName;
                    row[Resource.strInvUpperLimit] = this.GetInvUpLimit(invTypeName);
                    row[Resource.strInvRow] = Convert.ToString(j);
                    row[Resource.strInvDetail] = ListModel[i].TypeCode;
                    row[Resource.strInvArea] = InvoiceHelper.GetRegionPrefix(ListModel[i], this.regionDict);
                    row[Resource.strInvInfo] = InvoiceHelper.FormatCodeNumber(ListModel[i].HeadCode);
                    row[Resource.strInvNum] = Convert.ToString(iNumber);
                    // Last invoice number = HeadCode + Number - 1, zero-padded to eight digits.
                    // For example, HeadCode 1000 with Number 25 gives 1024, shown as "00001024".
                    row[Resource.strInvMax] = (ListModel[i].HeadCode + ListModel[i].Number - 1).ToString().PadLeft(8, '0');
                    row[Resource.strBuyDate] = ListModel[i].BuyDate.ToString("yyyy-MM-dd");
                    row[Resource.strBuyNumber] = ListModel[i].BuyNumber.ToString();

                    if (ListModel[i].BuyDate.Year < lowerYear)
                        lowerYear = ListModel[i].BuyDate.Year;

                    table.Rows.Add(row);

                }

                this.csdg_Stock.DataSource = table;

                // Passes the earliest year on so the year filter can offer the range from that
                // year onward.
                this.InitializeQueryComponents(lowerYear);

            }
            catch (BaseException ex)
            {
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        
        /// <summary>
        /// Fills the type filter with five fixed names; index 0 ("全部") is selected so no type is
        /// filtered out at first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeQueryInvType()
        {
            this.tool_cmb_InvType.Items.Clear();
            this.tool_cmb_InvType.Items.Add("全部");
            this.tool_cmb_InvType.Items.Add("增值税专用发票");
            this.tool_cmb_InvType.Items.Add("普通发票");
            this.tool_cmb_InvType.Items.Add("卷式发票");
            this.tool_cmb_InvType.Items.Add("收购发票");
            this.tool_cmb_InvType.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles a return request for the current grid row: confirm, run ReturnBLL, then refresh
        /// the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void tool_Return_Click(object sender, EventArgs e)
        {
            try
            {
                DataGridViewRow dgr = this.csdg_Stock.CurrentRow;//取得当前选定行

                // Nothing happens when no row is current or the grid is empty.
                if (dgr == null || this.csdg_Stock.RowCount <= 0)
                {
                    return;
                }

                // Records the row's strInvRow value, which is its ListModel index, in the base
                // class's selection list.
                SelectedItems.Add(dgr.Cells[Resource.strInvRow].Value.ToString().Trim());   //选中发票行的索引列表
                // This ListModel index is what ReturnBLL passes to the sub-machine return call as
                // tableRow.
                int index = Convert.ToInt32(dgr.Cells[Resource.strInvRow].Value);       //选中发票行对应发票结构体的索引

                if (this.SelectedItems.Count <= 0)
                {
                    MessageManager.ShowMsgBox("请选择需要归还的发票，然后点击“入库”按钮！");
                    return;
                }

                // The confirmation dialog shows the selected row; the return goes ahead only on
                // Yes.
                InvInfoMsg msgInfo = new InvInfoMsg(OperationType.webExtensionReturnConfirm);
                msgInfo.InsertInvVolume(dgr);
                // Rebuilds the volume from the displayed cells. A non-numeric code cell, or a
                // count above 65535 for ToUInt16, throws and is handled by the catch blocks below.
                InvVolumeApp InvApp = new InvVolumeApp();
                InvApp.InvType = InvoiceHelper.ParseInvTypeCode(dgr.Cells[Resource.strInvType].Value.ToString());
                InvApp.TypeCode = dgr.Cells[Resource.strInvDetail].Value.ToString();
                InvApp.HeadCode = Convert.ToUInt32(dgr.Cells[Resource.strInvInfo].Value.ToString());
                InvApp.Number = Convert.ToUInt16(dgr.Cells[Resource.strInvNum].Value.ToString());
                //弹出Form
                if (DialogResult.Yes == msgInfo.ShowDialog())
                {
                    // After the return, the query is re-run with the current filters so the grid
                    // shows the card's updated stock.
                    ReturnBLL(InvApp, index);
                    this.QueryIndexChanged(null, null);

                }
            }
            catch (BaseException ex)
            {
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Returns one volume in two steps. First any pending unlocked volume the card reports is
        /// returned, then the selected volume is returned after the monthly limit checks for its
        /// type. Each volume that comes back from ReturnOneVolume with true is collected and shown
        /// together at the end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReturnBLL(InvVolumeApp invVolIndex, int tableRow)
        {
            List<InvVolumeApp> listInvVolume = new List<InvVolumeApp>();

            // failed starts true so the second step runs when the first is skipped. After each
            // ReturnOneVolume call it holds that call's result, and false stops the second step.
            bool failed = true;
            bool isWarn = false;
            string warningMsg = string.Empty;

            // Asks the card for a pending unlocked volume; any nonzero RetCode shows the error and
            // ends the method without returning anything.
            UnlockInvoice taxUnlockInvoice = this.TaxCardInstance.NRetInvGetSubUnlocks();

            if (0 != this.TaxCardInstance.RetCode)
            {
                MessageManager.ShowMsgBox(this.TaxCardInstance.ErrCode);
            }
            else
            {
                // When CheckJyInvUnlock on the buffer is false, the pending volume is returned
                // before the selected one.
                bool isJuan = InvoiceHelper.CheckJyInvUnlock(taxUnlockInvoice.Buffer);

                if (!isJuan)
                {
                    InvVolumeApp tempInvVol = new InvVolumeApp();

                    // Outcome handling: true lists the volume as returned; otherwise isWarn shows
                    // the card's ErrCode, and anything else shows warningMsg.
                    failed = AllocateCommon.ReturnOneVolume(taxUnlockInvoice, out isWarn, out warningMsg);
                    if (failed)
                    {
                        tempInvVol.InvType = Convert.ToByte(taxUnlockInvoice.Kind);
                        tempInvVol.TypeCode = taxUnlockInvoice.TypeCode;
                        tempInvVol.HeadCode = Convert.ToUInt32(taxUnlockInvoice.Number);
                        tempInvVol.Number = Convert.ToUInt16(taxUnlockInvoice.Count);

                        listInvVolume.Add(tempInvVol);
                    }
                    else if (isWarn)
                    {
                        MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(warningMsg);
                    }
                }

                if (failed)
                {
                    InvVolumeApp tempInvVol = new InvVolumeApp();
                    // Selects which monthly limit flags to check from the type parsed off the grid
                    // row; types matching no branch go straight to the return call.
                    InvoiceType dstInvoiceType = (InvoiceType)invVolIndex.InvType;

                    if (InvoiceType.SpecialVAT == dstInvoiceType
                        || InvoiceType.CommonVAT == dstInvoiceType)
                    {
                        // For the two VAT kinds, the card-wide flags decide: any nonzero value
                        // shows the message and nothing is returned.
                        if (TaxCardInstance.StateInfo.IsLockReached != 0)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }

                        if (TaxCardInstance.StateInfo.IsRepReached != 0)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }
                    }
                    else if (InvoiceType.Roll == dstInvoiceType)
                    {
                        // Defaults of 2 mean that when InvTypeInfo has no entry for the code,
                        // neither check below fires and the return goes ahead.
                        ushort islock = 2;
                        ushort isrep = 2;
                        ushort jsprep = 2;
                        // Only the first InvTypeInfo entry with type code 11 is used.
                        for (int i = 0; i < TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (11 == TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                islock = TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                                isrep = TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                                jsprep = TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                                break;
                            }
                        }

                        // A value of exactly 1 blocks the return; other values let it through.
                        if (1 == islock)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }

                        if (1 == isrep)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }
                    }
                    else if (InvoiceType.OrdinaryRoll == dstInvoiceType)
                    {
                        // Same lookup and blocking rule as the Roll branch, keyed on type code 12.
                        ushort islock = 2;
                        ushort isrep = 2;
                        ushort jsprep = 2;
                        for (int i = 0; i < TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (12 == TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                islock = TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                                isrep = TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                                jsprep = TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                                break;
                            }
                        }

                        if (1 == islock)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }

                        if (1 == isrep)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }
                    }
                    else if (InvoiceType.Electronic == dstInvoiceType)
                    {
                        // Same lookup and blocking rule, keyed on type code 51.
                        ushort islock = 2;
                        ushort isrep = 2;
                        ushort jsprep = 2;
                        for (int i = 0; i < TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (51 == TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                islock = TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                                isrep = TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                                jsprep = TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                                break;
                            }
                        }

                        if (1 == islock)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }

                        if (1 == isrep)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }
                    }
                    else if (InvoiceType.Vehicle == dstInvoiceType)
                    {
                        // Same lookup and blocking rule, keyed on the vehicle type code 12.
                        ushort islock = 2;
                        ushort isrep = 2;
                        ushort jsprep = 2;
                        for (int i = 0; i < TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (12 == TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                islock = TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                                isrep = TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                                jsprep = TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                                break;
                            }
                        }

                        if (1 == islock)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }

                        if (1 == isrep)
                        {
                            MessageManager.ShowMsgBox("超出月锁死次数。");
                            return;
                        }
                    }

                    // tableRow is the ListModel index taken from the grid's strInvRow cell, so it
                    // points at the volume's position in the card's stock list.
                    UnlockInvoice taxUnlockSubInvoice = this.TaxCardInstance.NRetInvSubMachineReturnInvVol(tableRow);
                    if (0 != this.TaxCardInstance.RetCode)
                    {
                        MessageManager.ShowMsgBox(this.TaxCardInstance.ErrCode);
                        return;
                    }

                    // Overwrites the first step's result with the outcome for the selected volume.
                    failed = AllocateCommon.ReturnOneVolume(taxUnlockSubInvoice, out isWarn, out warningMsg);
                    // This chain update runs whenever isWarn is false, whatever value failed has.
                    if (!isWarn && InvoiceType.Vehicle == dstInvoiceType)
                    {
                        _bllInvoiceHolderChain.DeleteVolumeFormat(invVolIndex);
                    }

                    // Same outcome handling as the first step; a true result adds this volume to
                    // the success list.
                    if (failed)
                    {
                        tempInvVol.InvType = Convert.ToByte(taxUnlockSubInvoice.Kind);
                        tempInvVol.TypeCode = taxUnlockSubInvoice.TypeCode;
                        tempInvVol.HeadCode = Convert.ToUInt32(taxUnlockSubInvoice.Number);
                        tempInvVol.Number = Convert.ToUInt16(taxUnlockSubInvoice.Count);

                        listInvVolume.Add(tempInvVol);
                    }
                    else if (isWarn)
                    {
                        MessageManager.ShowMsgBox(this.TaxCardInstance.ErrCode);
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(warningMsg);
                    }
                }

                // The success dialog appears only when at least one volume was returned and lists
                // all of them, at most two.
                if (listInvVolume.Count > 0)
                {
                    InvInfoMsg msgInfo = new InvInfoMsg(OperationType.webExtensionReturnSuccess);
                    msgInfo.InsertInvVolume(listInvVolume);
                    msgInfo.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Re-reads the stock from the card on every filter change instead of filtering the cached
        /// list, so the grid matches the card after a return.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void QueryIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Does nothing until queryInitialized is true.
                if (false == this.queryInitialized)
                    return;

                _ListModel = this.TaxCardInstance.GetInvStock();
                // A failed read shows the error and closes the form, as FlushGridData does.
                if (0 < this.TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(this.TaxCardInstance.ErrCode);
                    this.Close();
                    return;
                }

                if (null != this.csdg_Stock.DataSource)
                {
                    ((System.Data.DataTable)this.csdg_Stock.DataSource).Clear();
                }

                System.Data.DataTable table = this.CreateTableHeader();

                int j = 0;
                // The same type codes, statuses and empty volumes are skipped as in InsertData.
                // j again equals i, so strInvRow stays the ListModel index.
                for (int i = 0; i < _ListModel.Count; i++, j++)
                {
                    if (11 == _ListModel[i].InvType
                        || 51 == _ListModel[i].InvType)
                        continue;
                    if ('0' == _ListModel[i].Status || _ListModel[i].Number <= 0)
                        continue;

                    System.Data.DataRow row = table.NewRow();
                    string invTypeName = InvoiceHelper.GetInvTypeName(_ListModel[i].InvType);
                    // A row is dropped as soon as its type name fails the selected type filter.
                    if (this.InvTypeMatched(invTypeName))
                    {
                        row[Resource.strInvType] = invTypeName;
                    }
                    else
                        continue;

                    DateTime buyDate = _ListModel[i].BuyDate;
                    // Year and month are compared as unpadded strings through the base-class
                    // matchers.
                    if (this.InvYearMatched(buyDate.Year.ToString()) && this.InvMonthMatched(buyDate.Month.ToString()))
                    {
                        row[Resource.strBuyDate] = buyDate.ToString("yyyy-MM-dd");
                    }
                    else
                        continue;

                    row[Resource.strInvUpperLimit] = this.GetInvUpLimit(invTypeName);
                    row[Resource.strInvRow] = Convert.ToString(j);
                    row[Resource.strInvDetail] = _ListModel[i].TypeCode;
                    row[Resource.strInvArea] = InvoiceHelper.GetRegionPrefix(_ListModel[i], this.regionDict);
                    row[Resource.strInvInfo] = InvoiceHelper.FormatCodeNumber(_ListModel[i].HeadCode);
                    row[Resource.strInvNum] = Convert.ToString(_ListModel[i].Number);
                    row[Resource.strInvMax] = (_ListModel[i].HeadCode + _ListModel[i].Number - 1).ToString().PadLeft(8, '0');
                    row[Resource.strBuyNumber] = _ListModel[i].BuyNumber.ToString();
                    table.Rows.Add(row);

                }

                // The year range is not recalculated here; the query controls keep the range set
                // by InsertData.
                this.csdg_Stock.DataSource = table;
            }
            catch (BaseException ex)
            {
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Wrapper the constructor calls to apply the designer layout.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent_2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the form size and captions and hooks FormClosing; it adds no controls of its own,
        /// since the grid and toolbar come from the base form.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebExtensionReturn));
            this.SuspendLayout();
            // 
            // WebExtensionReturn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1527, 753);
            this.Name = "WebExtensionReturn";
            this.TabText = "领用库存查询";
            this.Text = "领用库存查询";
            this.FormClosing += new FormClosingEventHandler(this.WebExtensionReturn_FormClosing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Frees the designer container when it exists, then lets the base form release its own
        /// resources.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Logger assigned in the constructor and used by every catch block in this form.
        /// </summary>
        private ILog _log;

        /// <summary>
        /// Hides the form as closing starts. e.Cancel is not set, so the close itself still
        /// proceeds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WebExtensionReturn_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Hide();
        }

    }
}
