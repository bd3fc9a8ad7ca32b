/*
 * Lets the user hand part of one purchased invoice batch from the tax card to a chosen storage
 * medium. The constructor takes the selected batch row, shows its first and last number and puts
 * the whole batch size in the count box. The save handler then runs a fixed sequence: validate the
 * count, ask for confirmation, pick a medium, and call the tax card. After a successful handover
 * of invoice type 41, the stored format row for the batch is replaced by one that covers only the
 * numbers left over.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Fwkp.Fplygl.Factory;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.FTaxBase;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InvoiceVolume.Utilities;
using InvoiceVolumeFormatting;
using Resources;
using log4net;

namespace Alritec.Fwkp.Fplygl.Form.Medium
{
    public partial class MediumAllocateInput : BaseForm
    {
        #region 全局变量

        /// <summary>
        /// String copies of the selected row's cells. Index 0 goes to InvAllot, 1 is parsed as the
        /// invoice type code, 2 is the type code, 4 is the start number, 5 is the count, 6 is the
        /// buy date and 7 is the buy number.
        /// </summary>
        private List<object> oSelectedItems = new List<object>();

        private readonly IVolumeFormatStore bll;

        private ILog logger = LogUtil.GetLogger<MediumAllocateInput>();

        #endregion

        #region 初始化方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MediumAllocateInput(List<object> oSelectedItems)
        {
            // The store is created before the try block, so a factory failure reaches the caller
            // instead of being logged here.
            this.bll = BLLFactory.CreateInstant<IVolumeFormatStore>("FPGLInvVolumeBLL");
            try
            {
                InitializeComponent_ProcessCode1();
                foreach (var item in oSelectedItems)
                {
                    // The cells are copied as strings, while the parsing below reads the caller's
                    // list directly.
                    this.oSelectedItems.Add(item.ToString());
                }
                // The regex, the KeyPress filter and the nine-digit limit together keep the count
                // a non-negative value within int range (at most 999,999,999).
                txtCount.RegexText = "^[0-9]+[0-9]*$";
                txtCount.MaxLength = 9;

                // For example, a start of 1000 is shown as "00001000"; numbers already eight
                // digits or longer are left as they are.
                string StartNo = Convert.ToString(InvoiceHelper.ParseIntSafe(oSelectedItems[4].ToString().Trim()));
                if (StartNo.Length < 8)
                {
                    StartNo = StartNo.PadLeft(8, '0');
                }
                lblBeginNo.Text = StartNo;

                // The last number is start + count - 1, so start 1000 with count 50 gives
                // "00001049".
                string EndNumber = Convert.ToString(InvoiceHelper.ParseIntSafe(oSelectedItems[4].ToString().Trim()) +
                    InvoiceHelper.ParseIntSafe(oSelectedItems[5].ToString().Trim()) - 1);
                if (EndNumber.Length < 8)
                {
                    EndNumber = EndNumber.PadLeft(8, '0');
                }
                lblEndNo.Text = EndNumber;
                // The second start label is the value actually sent to InvAllot.
                lblBeginNo1.Text = StartNo;
                // The count defaults to the whole batch.
                this.txtCount.Text = Convert.ToString(InvoiceHelper.ParseIntSafe(oSelectedItems[5].ToString()));
            }
            catch (BaseException ex)
            {
                // Errors are logged and shown, and the form still opens with whatever fields were
                // already filled.
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        #endregion

        #region 自定义方法

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckInput()
        {
            try
            {
                int beginNo = InvoiceHelper.ParseIntSafe(lblBeginNo.Text.Trim());
                int endNo = InvoiceHelper.ParseIntSafe(lblEndNo.Text.Trim());
                int count = InvoiceHelper.ParseIntSafe(txtCount.Text.Trim());
                // The upper limit is the batch size taken from the labels: 1049 - 1000 + 1 = 50,
                // so a count of 60 is rejected.
                int maxCount = endNo - beginNo + 1;
                if (count <= 0)
                {
                    txtCount.Focus();
                    MessageManager.ShowMsgBox(StringTable.GetString(14700));
                    return false;
                }
                if (count > maxCount)
                {
                    txtCount.Focus();
                    MessageManager.ShowMsgBox(StringTable.GetString(14724));
                    return false;
                }
            }
            catch (BaseException ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            return true;
        }

        #endregion

        #region 控件事件方法

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A failed check returns without setting DialogResult, so the dialog stays open
                // for correction.
                if (!CheckInput())
                {
                    return;
                }
                // If the user declines here, the handler returns with the dialog still open.
                if (DialogResult.OK == MessageManager.ShowMsgBox(StringTable.GetString(14676)))
                {
                    string deviceType = string.Empty;
                    ChooseMedium chooseMedium = new ChooseMedium(OperationType.mediumAllocate);
                    // Cancelling the medium choice returns with the dialog still open.
                    if (DialogResult.OK == chooseMedium.ShowDialog())
                    {
                        deviceType = chooseMedium.GetDeviceType();
                        chooseMedium.Dispose();
                    }
                    else
                    {
                        chooseMedium.Dispose();
                        return;
                    }

                    if (TaxCardInstance.InvAllot(InvoiceHelper.ParseIntSafe(this.oSelectedItems[0].ToString()), lblBeginNo1.Text.Trim(),
                        InvoiceHelper.ParseIntSafe(txtCount.Text.Trim()), deviceType))
                    {
                        MediumAllocateSuccess allocateSuccess = new MediumAllocateSuccess(this.oSelectedItems[4].ToString(), txtCount.Text.Trim());
                        allocateSuccess.ShowDialog();
                        allocateSuccess.Dispose();

                        // Only invoice type code 41 keeps a format row in the local store, so only
                        // that type gets it rewritten.
                        if (41 == InvoiceHelper.ParseInvTypeCode(this.oSelectedItems[1].ToString()))
                        {
                            string typeCode = this.oSelectedItems[2].ToString();
                            // HeadCode is start + count - buy number; with 1000, 50 and 50 it is
                            // 1000. Together with TypeCode it identifies the stored row.
                            uint headCode = Convert.ToUInt32(this.oSelectedItems[4]) + Convert.ToUInt32(this.oSelectedItems[5]) - Convert.ToUInt32(this.oSelectedItems[7]);
                            uint volumeEndNo = Convert.ToUInt32(this.oSelectedItems[4]) + Convert.ToUInt32(this.oSelectedItems[5]) - 1u;

                            InvVolumeApp volume = new InvVolumeApp();
                            volume.TypeCode = typeCode;
                            volume.HeadCode = headCode;
                            volume.Number = Convert.ToUInt16(this.oSelectedItems[5]);
                            volume.BuyNumber = Convert.ToInt32(this.oSelectedItems[7]);
                            // The format must be read before the row is deleted, because it is
                            // copied onto the remainder row.
                            string volumeFormat = bll.GetVolumeFormat(volume);

                            // With start 1000 and 20 allocated, the last handed-over number is
                            // 1019.
                            uint allocatedEndNo = Convert.ToUInt32(this.oSelectedItems[4]) + Convert.ToUInt32(txtCount.Text) - 1u;
                            bll.DeleteVolumeFormat(volume);

                            // If the whole batch was handed over, the old row is deleted and
                            // nothing is written back.
                            if (allocatedEndNo < volumeEndNo)
                            {
                                InvVolumeApp remainVolume = new InvVolumeApp();
                                remainVolume.BuyDate = Convert.ToDateTime(this.oSelectedItems[6]);
                                // Continuing the example, 1049 - 1019 = 30 numbers remain,
                                // starting at 1020.
                                remainVolume.BuyNumber = (int)(volumeEndNo - allocatedEndNo);
                                remainVolume.HeadCode = allocatedEndNo + 1u;
                                remainVolume.InvType = InvoiceHelper.ParseInvTypeCode(this.oSelectedItems[1].ToString());
                                remainVolume.Number = (ushort)(volumeEndNo - allocatedEndNo);
                                remainVolume.TypeCode = this.oSelectedItems[2].ToString();
                                bll.SetVolumeFormat(remainVolume, volumeFormat);
                            }
                        }
                    }
                    else
                    {
                        // A zero return code means nothing to report, so the dialog stays open
                        // without a message.
                        if (0 == TaxCardInstance.RetCode)
                        {
                            return;
                        }
                        MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            catch (BaseException ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            // Reached after a successful handover or after a caught exception; both of these
            // close the dialog with OK.
            this.DialogResult = DialogResult.OK;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.DialogResult = DialogResult.Cancel;
            }
            catch (BaseException ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txtCount_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Backspace and other control characters at or below space are passed through
                // untouched.
                if (e.KeyChar <= ' ')
                {
                    return;
                }
                if (!char.IsDigit(e.KeyChar))
                {
                    // Any other non-digit is swallowed before it reaches the text box.
                    e.Handled = true;
                    return;
                }
            }
            catch (BaseException ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        #endregion
    }
}
