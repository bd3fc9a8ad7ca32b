/*
 * Lets the user hand back the invoice volume selected in the inherited stock grid. A toolbar
 * Return click or a grid double-click runs ReturnStock. ReturnStock asks for confirmation, shows
 * the row in an InvInfoMsg dialog and builds an InvVolumeApp from the row's cells.
 * ReturnStockHandler then picks a medium and calls InvReturn on the tax card. On success it
 * deletes local records for invoice type 41 and re-runs the inherited query to refresh the list.
 * SelectedItems carries the row's SelectedAttr value from ReturnStock to ReturnStockHandler, so
 * the two must run in that order.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.Factory;
using Alritec.Fwkp.Fplygl.Form.Abstract;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using InvoiceVolumeFormatting;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fplygl.Form.Medium
{
    public class MediumReturn: StockList
    {
        /// <summary>
        /// Designer container; it stays null if construction fails before InitializeComponent, and
        /// Dispose skips it in that case.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Resolved by the name "InvInfo" through BLLFactory; it is used only to delete local
        /// records after a successful return.
        /// </summary>
        private readonly IVolumeFormatStore invInfoService;

        private log4net.ILog LOGGER;

        /// <summary>
        /// Components are released only on an explicit dispose, not from finalization, and the base
        /// form always gets its turn.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "MediumReturn";
        }

        public MediumReturn()
        {
            this.components = null;
            invInfoService = BLLFactory.CreateInstant<IVolumeFormatStore>("InvInfo");
            this.LOGGER = LogUtil.GetLogger<MediumReturn>();
            try
            {
                InitializeComponent();
                // The inherited Return tool is shown only on this screen, and the button and a row
                // double-click both start the same return flow.
                tool_Return.Visible = true;
                tool_Return.Click += new EventHandler(OnHTMLButtonClick);
                csdg_Stock.DoubleClick += new EventHandler(OnHTMLButtonClick);
                strDaYinTitle = "票源退回清单";
                Name = "MediumReturn";
            }
            catch (BaseException ex)
            {
                // Construction errors are logged and reported rather than thrown, so the form is
                // still created, possibly without its handlers attached.
                LOGGER.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex2)
            {
                LOGGER.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
            }
        }

        /// <summary>
        /// Shared by both events so that an exception never reaches the message loop; the boolean
        /// from ReturnStock is discarded.
        /// </summary>
        private void OnHTMLButtonClick(object sender, EventArgs e)
        {
            try
            {
                ReturnStock();
            }
            catch (BaseException ex)
            {
                LOGGER.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex2)
            {
                LOGGER.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
            }
        }

        /// <summary>
        /// Hàm thực hiện việc Hàm thu hồi chức năng
        /// </summary>
        /// <returns></returns>
        private bool ReturnStock()
        {
            try
            {
                // Kiểm tra danh sách hàng hóa
                DataGridViewRow currentRow = csdg_Stock.CurrentRow;
                // An empty grid or a grid with no current row ends the flow at once with false.
                if (currentRow != null && csdg_Stock.RowCount > 0)
                {
                    // Cleared first so the list holds exactly one key, the current row's
                    // SelectedAttr, which ReturnStockHandler reads as element 0; a null cell value
                    // throws here and is reported by the catch below.
                    SelectedItems.Clear();
                    SelectedItems.Add(currentRow.Cells["SelectedAttr"].Value.ToString().Trim());
                    if (SelectedItems.Count > 0)
                    {
                        if (DialogResult.Yes == MessageManager.ShowMsgBox("Thực sự muốn thu hồi ?"))
                        {
                            // Filled from the same row, so the user reviews the volume before any
                            // medium is chosen.
                            InvInfoMsg invInfoMsg = new InvInfoMsg(OperationType.mediumReturn);
                            invInfoMsg.InsertInvVolume(currentRow);
                            // Cell text is converted directly, so StartNo must fit a UInt32 and
                            // Counts a UInt16 (0 to 65535). For example, Counts "120" gives Number
                            // 120, while "70000" throws OverflowException and the method returns
                            // false before the tax card is contacted.
                            InvVolumeApp invVolume = new InvVolumeApp
                            {
                                InvType = InvoiceHelper.ParseInvTypeCode(currentRow.Cells["InvType"].Value.ToString()),
                                TypeCode = currentRow.Cells["InvCode"].Value.ToString(),
                                HeadCode = Convert.ToUInt32(currentRow.Cells["StartNo"].Value.ToString()),
                                Number = Convert.ToUInt16(currentRow.Cells["Counts"].Value.ToString())
                            };
                            // Declining this dialog or the earlier prompt ends the flow, yet the
                            // method still returns true.
                            if (DialogResult.Yes == invInfoMsg.ShowDialog())
                            {
                                ReturnStockHandler(invVolume);
                            }
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox("请先选择发票");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (BaseException ex)
            {
                LOGGER.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex2)
            {
                LOGGER.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
                return false;
            }
            return true;
        }

        private void ReturnStockHandler(InvVolumeApp invVolume)
        {
            try
            {
                string medium = string.Empty;
                // When TBRegFlag is 1, the user picks a device in ChooseMedium and cancelling
                // aborts the return; any other value uses medium "2" without asking.
                if (1 == base.TaxCardInstance.StateInfo.TBRegFlag)
                {
                    ChooseMedium chooseMedium = new ChooseMedium(OperationType.mediumReturn);
                    if (DialogResult.OK != chooseMedium.ShowDialog())
                    {
                        return;
                    }
                    medium = chooseMedium.GetDeviceType();
                }
                else
                {
                    medium = "2";
                }
                // SelectedItems[0] must parse as an Int32, or Convert throws before InvReturn
                // runs.
                bool success = base.TaxCardInstance.InvReturn(Convert.ToInt32(SelectedItems[0]), medium);
                int retCode = base.TaxCardInstance.RetCode;
                // A nonzero RetCode shows the card's ErrCode text and closes the whole form, so
                // the steps below run only when RetCode is 0.
                if (0 != retCode)
                {
                    MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                    base.Close();
                    return;
                }
                if (success)
                {
                    // Only invoice type 41 has its local records removed; other types keep theirs.
                    if (41 == invVolume.InvType)
                    {
                        invInfoService.DeleteVolumeFormat(invVolume);
                    }
                    // The confirmation text depends on Machine: 0 gets one message, and any other
                    // value gets the other.
                    if (0 == base.TaxCardInstance.Machine)
                    {
                        MessageManager.ShowMsgBox("票源退回成功，清单已上报！");
                    }
                    else
                    {
                        MessageManager.ShowMsgBox("票源退回成功，该发票已自动上报。");
                    }
                    // Calls the inherited query handler with null arguments to reload the grid
                    // after the volume is gone.
                    QueryIndexChanged(null, null);
                }
                else
                {
                    // Reached when RetCode is 0 but InvReturn reported failure; the check may show
                    // ErrCode, and the handler ends either way.
                    if (!CheckFpRecoveredFunction())
                    {
                        return;
                    }
                }
            }
            catch (BaseException ex)
            {
                LOGGER.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex2)
            {
                LOGGER.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
            }
        }

        /// <summary>
        /// Returns false when the card's RetCode is 9103 or when reading it throws; taxStateInfo is
        /// never read.
        /// </summary>
        public bool YiMan_ChunChuCard(TaxCard taxcard, TaxStateInfo taxStateInfo)
        {
            try
            {
                if (9103 == taxcard.RetCode)
                {
                    return false;
                }
            }
            catch (BaseException ex)
            {
                LOGGER.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex2)
            {
                LOGGER.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false on every path. A positive RetCode shows ErrCode at once; otherwise ErrCode
        /// is shown unless the card reports 9103.
        /// </summary>
        private bool CheckFpRecoveredFunction()
        {
            try
            {
                int retCode = base.TaxCardInstance.RetCode;
                if (0 < retCode)
                {
                    MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                    return false;
                }
                if (!YiMan_ChunChuCard(base.TaxCardInstance, new TaxStateInfo()))
                {
                    return false;
                }
                MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                return false;
            }
            catch (BaseException ex)
            {
                LOGGER.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex2)
            {
                LOGGER.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
                return false;
            }
        }
    }
}
