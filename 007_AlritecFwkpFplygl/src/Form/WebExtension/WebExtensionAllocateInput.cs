/*
 * Lets the user pass part of a selected blank invoice volume from the main device to a
 * sub-terminal. The constructor caches the selected row as strings, shows the volume's start and
 * end numbers and prefills the quantity. thisInitial must run first, because every control field
 * is looked up in the XML-loaded layout. KeyPress handlers filter typing, and Allocate_Click
 * validates through checkMsg, asks for confirmation, and first takes any volume waiting in the
 * unlock buffer. It then checks the lock and reporting flags, transfers with NInvAllotToSubMachine
 * and, for type code 41, records the untransferred remainder in blp_XML before showing the
 * gathered volumes.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Factory;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using InvoiceVolumeFormatting;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    /// <summary>
    /// Input dialog; the list handed to the constructor is read by position: 0 type name, 1 type
    /// code, 3 start number, 4 invoice count, 5 buy date.
    /// </summary>
    public class WebExtensionAllocateInput : DockForm
    {
        /// <summary>
        /// Expects at least six items in oSelectedItems; fewer makes the index reads below throw.
        /// </summary>
        public WebExtensionAllocateInput(List<object> oSelectedItems)
        {
            // 基础数据
            this.selectedItems = new List<object>();
            // Logger used by every catch block in this form.
            this.log = LogUtil.GetLogger<WebExtensionAllocateInput>();
            // Volume-format store resolved by the factory key "blp_XML"; only the type-41 branch
            // of Allocate_Click uses it.
            this.blp_XML = BLLFactory.CreateInstant<IVolumeFormatStore>("blp_XML");
            this.components = null;
            // Builds the XML layout and binds the control fields; every txt/lbl access below
            // depends on it having run.
            this.thisInitial();

            // 从下拉菜框体中取得数据,并缓存
            foreach (object i in oSelectedItems)
            {
                // Items are stored as strings, so later Convert calls parse text rather than unbox
                // values.
                this.selectedItems.Add(i.ToString());
            }

            // 给控件赋值
            this.txtFPHM_Z.RegexText = "^[0-9]*$";
            // Eight matches the width of an invoice number; txtFPHM_Z_KeyPress enforces the same
            // limit per key.
            this.txtFPHM_Z.MaxLength = 8;

            this.txtFPFS.RegexText = "^[0-9]*$";
            // Five digits allow up to 99999, but checkMsg further limits the copies to 1-29999.
            this.txtFPFS.MaxLength = 5;

            this.lblInvTypeName.Text = this.selectedItems[0].ToString().Trim();
            // For type code 51 the copies value is fixed: the editable box is hidden and a
            // disabled label shows 1. The visibility of txtFPFS is later the switch that tells
            // Allocate_Click and checkMsg whether a copies value was entered.
            if (51 == InvoiceHelper.ParseInvTypeCode(this.lblInvTypeName.Text))
            {
                this.txtFPFS.Visible = false;
                this.lblFPFS.Visible = true;
                this.lblFPFS.Text = "1";
                this.lblFPFS.Enabled = false;
            }
            else
            {
                // Every other type lets the user type the number of copies.
                this.txtFPFS.Visible = true;
                this.lblFPFS.Visible = false;
            }

            // 将下拉框中选择的发票进行显示
            string FPHM_Q = Convert.ToString(InvoiceHelper.ParseIntSafe(selectedItems[3].ToString().Trim()));// 起始号码
            // ParseIntSafe drops leading zeros, so the number is padded back to eight digits for
            // display, e.g. "00001001" parses to 1001 and is shown again as "00001001".
            if (FPHM_Q.Length < 8)
            {
                FPHM_Q = FPHM_Q.PadLeft(8, '0');
            }
            this.lbFPHM_Q.Text = FPHM_Q;

            // Last number of the volume is start plus count minus one: start 1001, count 50 gives
            // 1050, shown as "00001050".
            string FPHM_Z = Convert.ToString(InvoiceHelper.ParseIntSafe(selectedItems[3].ToString().Trim()) + InvoiceHelper.ParseIntSafe(selectedItems[4].ToString().Trim()) - 1); // 终止号码
            if (FPHM_Z.Length < 8)
            {
                FPHM_Z = FPHM_Z.PadLeft(8, '0');
            }
            this.lbFPHM_Z.Text = FPHM_Z;

            // lblFPHM keeps the start number that Allocate_Click later sends to the device as the
            // first number to transfer.
            this.lblFPHM.Text = FPHM_Q;

            // Prefills the quantity with the whole volume count, e.g. "050" becomes "50"; the box
            // holds a count, not an end number.
            this.txtFPHM_Z.Text = Convert.ToString(InvoiceHelper.ParseIntSafe(selectedItems[4].ToString()));
            // Copies always start empty, so checkMsg forces the user to enter them when the box is
            // visible.
            this.txtFPFS.Text = string.Empty;
        }

        private void txtFPFS_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // The full-width colon is let through before the length and digit checks, so it
                // passes even when the field is already full.
                if (e.KeyChar.ToString().Equals("："))
                {
                    e.Handled = false;
                    return;
                }

                // At five characters with nothing selected every key is swallowed, control keys
                // such as backspace included; with a selection the key may go on to the digit
                // check.
                if (txtFPFS.Text.Length >= 5 && txtFPFS.SelectedText.Length <= 0)
                {
                    e.Handled = true;
                    return;
                }

                // char.IsDigit is false for control keys as well, so any key other than 0-9 that
                // reaches here is suppressed.
                if (!char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                }

                return;
            }
            catch (BaseException ex)
            {
                this.log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex2)
            {
                this.log.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
            }
        }

        /// <summary>
        /// Same filter as txtFPFS_KeyPress, with the eight-character limit that matches MaxLength
        /// set in the constructor.
        /// </summary>
        private void txtFPHM_Z_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (e.KeyChar.ToString().Equals("："))
                {
                    e.Handled = false;
                    return;
                }

                if (txtFPHM_Z.Text.Length >= 8 && txtFPHM_Z.SelectedText.Length <= 0)
                {
                    e.Handled = true;
                    return;
                }

                if (!char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                }

                return;
            }
            catch (BaseException ex)
            {
                this.log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex2)
            {
                this.log.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
            }
        }

        private void Back_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void Allocate_Click(object sender, EventArgs e)
        {
            // Nothing reaches the device unless the quantity and copies pass checkMsg.
            if (!this.checkMsg())
            {
                return;
            }

            // The confirm dialog gets whether copies are editable, the copies text and the
            // quantity, and only an answer of Yes continues.
            WebExtensionAllocateConfirm o = new WebExtensionAllocateConfirm(this.txtFPFS.Visible, this.txtFPFS.Text, this.txtFPHM_Z.Text);
            if (DialogResult.Yes != o.ShowDialog())
            {
                return;
            }

            List<InvVolumeApp> list = new List<InvVolumeApp>();
            bool isSuccess = true;
            bool isError = false;
            string error = string.Empty;
            UnlockInvoice unlockInvoice;
            // Asks the main device for a volume still waiting in its unlock buffer; every
            // TaxCardInstance call is followed by a RetCode check, with ErrCode holding the
            // message key.
            unlockInvoice = base.TaxCardInstance.NInvSearchUnlockFromMain();
            if (0 != base.TaxCardInstance.RetCode)
            {
                // On this failure the dialog stays open and nothing is allocated.
                MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
            }
            else
            {
                // 判断未领缓存是否有卷，有就先领用该卷
                bool bIsEmpty = InvoiceHelper.IsBufferEmpty(unlockInvoice.Buffer);
                if (!bIsEmpty)
                {
                    InvVolumeApp ivApp = new InvVolumeApp();
                    // The buffered volume is taken before the requested transfer; if it fails,
                    // isSuccess stays false and the transfer below is skipped, while isError picks
                    // between the device error and the text in error.
                    isSuccess = AllocateCommon.AllocateOneVolume(unlockInvoice, out isError, out error);
                    if (isSuccess)
                    {
                        ivApp.InvType = Convert.ToByte(unlockInvoice.Kind);
                        ivApp.TypeCode = unlockInvoice.TypeCode;
                        ivApp.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
                        ivApp.Number = Convert.ToUInt16(unlockInvoice.Count);
                        list.Add(ivApp);
                    }
                    else if (isError)
                    {
                        MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(error);
                    }
                }

                // isSuccess is still true here when the buffer was empty, so the transfer runs in
                // that case too.
                if (isSuccess)
                {
                    InvVolumeApp allotvolume = new InvVolumeApp();
                    string type = selectedItems[1].ToString();
                    // lblFPHM holds the zero-padded start number; Convert.ToInt64 turns "00001001"
                    // into 1001.
                    long qHM = Convert.ToInt64(lblFPHM.Text);
                    long num = Convert.ToInt64(txtFPHM_Z.Text);
                    InvoiceType invoicetype = (InvoiceType)InvoiceHelper.ParseInvTypeCode(selectedItems[0].ToString());
                    // Count defaults to 1, which is the fixed value for type code 51 where the
                    // copies box is hidden.
                    int count = 1;
                    if (txtFPFS.Visible)
                    {
                        count = Convert.ToInt32(this.txtFPFS.Text);
                    }
                    else
                    {
                        count = 1;
                    }

                    // Common and special invoices use the device-wide lock and reporting flags;
                    // any nonzero value blocks the transfer.
                    if (InvoiceType.common == invoicetype || InvoiceType.special == invoicetype)
                    {
                        if (0 != base.TaxCardInstance.StateInfo.IsLockReached)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            // Each blocking check returns without showing the summary or closing
                            // the dialog.
                            return;
                        }

                        if (0 != base.TaxCardInstance.StateInfo.IsRepReached)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }
                    }
                    else if (InvoiceType.transportation == invoicetype)
                    {
                        // Per-type flags default to 0x2, so if InvTypeInfo has no entry for this
                        // type no check blocks; only the value 0x01 stops the transfer.
                        ushort isLockTime = 0x2;
                        ushort isRepTime = 0x2;
                        ushort JSPRepInfo = 0x2;
                        // Scans InvTypeInfo for the first entry whose InvType equals the selected
                        // type and copies its flags.
                        for (int i = 0; i < base.TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (((sbyte)InvoiceType.transportation) != base.TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                continue;
                            }

                            isLockTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                            isRepTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                            JSPRepInfo = base.TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                            break;
                        }

                        if (0x01 == isLockTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }

                        if (0x01 == isRepTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }
                    }
                    else if (InvoiceType.vehicle == invoicetype)
                    {
                        // Same per-type lookup and blocking rule as the transportation branch, for
                        // vehicle invoices.
                        ushort isLockTime = 0x2;
                        ushort isRepTime = 0x2;
                        ushort JSPRepInfo = 0x2;
                        for (int i = 0; i < base.TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (((sbyte)InvoiceType.vehicle) != base.TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                continue;
                            }

                            isLockTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                            isRepTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                            JSPRepInfo = base.TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                            break;
                        }

                        if (0x01 == isLockTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }

                        if (0x01 == isRepTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }
                    }
                    else if (InvoiceType.Electronic == invoicetype)
                    {
                        // Same per-type lookup and blocking rule, for electronic invoices.
                        ushort isLockTime = 0x2;
                        ushort isRepTime = 0x2;
                        ushort JSPRepInfo = 0x2;
                        for (int i = 0; i < base.TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (((sbyte)InvoiceType.Electronic) != base.TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                continue;
                            }

                            isLockTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                            isRepTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                            JSPRepInfo = base.TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                            break;
                        }

                        if (0x01 == isLockTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }

                        if (0x01 == isRepTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }
                    }
                    else if (InvoiceType.volticket == invoicetype)
                    {
                        ushort isLockTime = 0x2;
                        ushort isRepTime = 0x2;
                        ushort JSPRepInfo = 0x2;
                        for (int i = 0; i < base.TaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                        {
                            if (((sbyte)InvoiceType.volticket) != base.TaxCardInstance.StateInfo.InvTypeInfo[i].InvType)
                            {
                                continue;
                            }

                            isLockTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime;
                            isRepTime = base.TaxCardInstance.StateInfo.InvTypeInfo[i].IsRepTime;
                            JSPRepInfo = base.TaxCardInstance.StateInfo.InvTypeInfo[i].JSPRepInfo;
                            break;
                        }

                        if (0x01 == isLockTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }

                        if (0x01 == isRepTime)
                        {
                            MessageManager.ShowMsgBox("剩余份数或剩余月份为0，该发票不允许领用！");
                            return;
                        }
                    }

                    // Transfers num invoices starting at qHM with count copies; the returned
                    // UnlockInvoice describes the volume the device hands back for allocation.
                    UnlockInvoice unlockInvoice2 = base.TaxCardInstance.NInvAllotToSubMachine(type, qHM, num, invoicetype, count);
                    if (0 != base.TaxCardInstance.RetCode)
                    {
                        MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                        return;
                    }

                    // isSuccess and isError are overwritten here, so the outcome of the buffered
                    // volume no longer affects the messages below.
                    isSuccess = AllocateCommon.AllocateOneVolume(unlockInvoice2, out isError, out error);
                    // For type code 41 the selected volume is written back to the store whenever
                    // no device error occurred, even when allocation returned false.
                    if (!isError && 41 == InvoiceHelper.ParseInvTypeCode(selectedItems[0].ToString()))
                    {
                        string type2 = selectedItems[1].ToString();
                        // Last number of the selected volume: start 1001, count 50 gives 1050.
                        uint iHeadCode = Convert.ToUInt32(selectedItems[3]) + Convert.ToUInt32(selectedItems[4]) - 1;
                        InvVolumeApp allotBack = new InvVolumeApp();
                        allotBack.TypeCode = type2;
                        allotBack.HeadCode = Convert.ToUInt32(selectedItems[3]);
                        allotBack.Number = Convert.ToUInt16(selectedItems[4]);
                        // The format string is read before the volume is inserted, so the
                        // remainder saved below carries the same format.
                        string shNum = blp_XML.GetVolumeFormat(allotBack);
                        uint ineed = Convert.ToUInt32(selectedItems[3]);
                        // Last number transferred: start 1001 with 20 entered gives 1020.
                        uint itatal = Convert.ToUInt32(selectedItems[3]) + Convert.ToUInt32(this.txtFPHM_Z.Text) - 1;
                        blp_XML.DeleteVolumeFormat(allotBack);
                        // A remainder exists only if fewer than the whole volume were transferred:
                        // with 1050 and 1020 the remainder starts at 1021 and holds 30 invoices;
                        // transferring all 50 gives equal values and nothing is saved.
                        if (itatal < iHeadCode)
                        {
                            InvVolumeApp allotNoback = new InvVolumeApp();
                            allotNoback.BuyDate = Convert.ToDateTime(selectedItems[5]);
                            allotNoback.BuyNumber = (int)(iHeadCode - itatal);
                            allotNoback.HeadCode = itatal + 1;
                            allotNoback.InvType = InvoiceHelper.ParseInvTypeCode(selectedItems[0].ToString());
                            allotNoback.Number = (ushort)(iHeadCode - itatal);
                            allotNoback.TypeCode = selectedItems[1].ToString();
                            blp_XML.SetVolumeFormat(allotNoback, shNum);
                        }
                    }

                    // The transferred volume is added only on success; otherwise the device error
                    // or the text from AllocateOneVolume is shown.
                    if (isSuccess)
                    {
                        allotvolume.InvType = Convert.ToByte(unlockInvoice2.Kind);
                        allotvolume.TypeCode = unlockInvoice2.TypeCode;
                        allotvolume.HeadCode = Convert.ToUInt32(unlockInvoice2.Number);
                        allotvolume.Number = Convert.ToUInt16(unlockInvoice2.Count);
                        list.Add(allotvolume);
                    }
                    else if (isError)
                    {
                        MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(error);
                    }
                }

                // 领用之后缓存列表有数据，则显示发票领用信息
                if (list.Count > 0)
                {
                    // Shows every volume obtained, the buffered one and the transferred one, in
                    // the order they were taken.
                    InvInfoMsg invInfoMsg = new InvInfoMsg(OperationType.webExtensionAllocate);
                    invInfoMsg.InsertInvVolume(list);
                    invInfoMsg.ShowDialog();
                }

                // Reached whenever the unlock-buffer query succeeded and no flag check returned
                // early, even if the list ended up empty.
                base.DialogResult = DialogResult.OK;
                base.Close();
            }
        }

        /// <summary>
        /// Returns true only when the quantity and, if visible, the copies are present and in
        /// range; on failure it focuses the offending box and shows a message.
        /// </summary>
        private bool checkMsg()
        {
            try
            {
                int fphmq; // 发票起始号码
                int fphmz; // 发票终止号码
                int fphms; // 发票数量
                int kszs; // 可售张数
                int fpfs; // 发票份数

                // Empty fields are checked first, because a number cannot be validated before it
                // exists.
                if (txtFPHM_Z.Text.Equals(string.Empty))
                {
                    this.txtFPHM_Z.Focus();
                    MessageManager.ShowMsgBox("INP-431102", new string[]
                    {
                        "可售张数"
                    });
                    return false;
                }

                // When the copies box is hidden (type 51) an empty value is allowed.
                if (this.txtFPFS.Text.Equals(string.Empty) && this.txtFPFS.Visible)
                {
                    this.txtFPFS.Focus();
                    MessageManager.ShowMsgBox("INP-431102", new string[]
                    {
                        "购票份数"
                    });
                    return false;
                }

                // 总量数据
                fphmq = InvoiceHelper.ParseIntSafe(this.lbFPHM_Q.Text.Trim());
                fphmz = InvoiceHelper.ParseIntSafe(this.lbFPHM_Z.Text.Trim());
                kszs = InvoiceHelper.ParseIntSafe(this.txtFPHM_Z.Text.Trim());
                fpfs = InvoiceHelper.ParseIntSafe(this.txtFPFS.Text.Trim());

                // Volume size from the shown labels: 00001001 to 00001050 gives 50 invoices.
                fphms = fphmz - fphmq + 1;
                if (kszs <= 0)
                {
                    this.txtFPHM_Z.Focus();
                    MessageManager.ShowMsgBox("INP-431101", new string[]
                    {
                        "可售张数",
                        "大于0或等于0"
                    });
                    return false;
                }

                // The quantity may not exceed the volume size; with 50 available, entering 60
                // fails with FPL103.
                if (kszs > fphms)
                {
                    this.txtFPHM_Z.Focus();
                    MessageManager.ShowMsgBox("FPL103");
                    return false;
                }

                // The copies must be 1-29999 only when typed by the user; the hidden case keeps
                // the fixed 1.
                if ((fpfs <= 0 || fpfs > 29999) && this.txtFPFS.Visible)
                {
                    this.txtFPFS.Focus();
                    MessageManager.ShowMsgBox("INP-431101", new string[]
                    {
                        "发票份数",
                        "介于1-29999"
                    });
                    return false;
                }
            }
            catch (BaseException ex)
            {
                // Parsing or message errors count as failed validation, so Allocate_Click stops.
                this.log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex2)
            {
                this.log.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
                return false;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is set to null in the constructor and never assigned, so only the base
            // disposal does work.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the XmlComponentLoader is created here; all visible controls come from the XML file
        /// named in XMLPath.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WebExtensionAllocateInput));
            this.xmlComponentLoader1 = new XmlComponentLoader();
            base.SuspendLayout();
            //
            // xmlComponentLoader1
            //
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(363, 269);
            this.xmlComponentLoader1.TabIndex = 7;
            this.xmlComponentLoader1.XMLPath = "Xml\\FPLY_WebExtension\\WebExtensionAllote.xml";
            //
            // WebExtensionAllocateInput
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(363, 269);
            this.Controls.Add(this.xmlComponentLoader1);
            this.Name = "WebExtensionAllocateInput";
            this.TabText = "WebExtensionAllocateInput";
            this.Text = "发票领用";

            base.ResumeLayout(false);
        }

        private void thisInitial()
        {
            // The layout must be loaded before any GetControlByName call can find its controls.
            this.InitializeComponent();

            base.MaximizeBox = false;
            base.MinimizeBox = false;

            // Names passed to GetControlByName must match those in the XML layout; a mismatch
            // leaves the field unusable for the constructor.
            this.lblInvTypeName = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblInvTypeName");
            this.lbFPHM_Q = xmlComponentLoader1.GetControlByName<AlritecLBL>("lbFPHM_Q");
            this.lbFPHM_Z = xmlComponentLoader1.GetControlByName<AlritecLBL>("lbFPHM_Z");
            this.lblFPHM = xmlComponentLoader1.GetControlByName<AlritecLBL>("FPHM");
            this.txtFPHM_Z = xmlComponentLoader1.GetControlByName<TextBoxRegex>("FPHM_Z");
            this.txtFPFS = xmlComponentLoader1.GetControlByName<TextBoxRegex>("FPFS");
            this.lblFPFS = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblFPFS");
            this.ConfirmButton = xmlComponentLoader1.GetControlByName<AlritecBTN>("ButtonConfirm");
            this.CancelButton = xmlComponentLoader1.GetControlByName<AlritecBTN>("ButtonCancle");
            // Handlers are attached after lookup, so they exist only for the controls found in the
            // layout.
            this.txtFPHM_Z.KeyPress += new KeyPressEventHandler(this.txtFPHM_Z_KeyPress);
            this.txtFPFS.KeyPress += new KeyPressEventHandler(this.txtFPFS_KeyPress);
            this.ConfirmButton.Click += new EventHandler(this.Allocate_Click);
            this.CancelButton.Click += new EventHandler(this.Back_Click);
        }

        /// <summary>
        /// Store used to read and write volume formats for the type-41 remainder.
        /// </summary>
        private readonly IVolumeFormatStore blp_XML;

        /// <summary>
        /// Cached copy of the selected row as strings, indexed as described on the class.
        /// </summary>
        private List<object> selectedItems;

        private ILog log;
        protected XmlComponentLoader xmlComponentLoader1;
        private AlritecLBL lblInvTypeName;
        private AlritecLBL lbFPHM_Q;
        private AlritecLBL lbFPHM_Z;
        private AlritecLBL lblFPHM;
        /// <summary>
        /// Despite its name this box holds the number of invoices to transfer.
        /// </summary>
        private TextBoxRegex txtFPHM_Z;
        /// <summary>
        /// Number of copies; hidden for type code 51.
        /// </summary>
        private TextBoxRegex txtFPFS;
        private AlritecLBL lblFPFS;
        private AlritecBTN ConfirmButton;
        private AlritecBTN CancelButton;

        private IContainer components;
    }
}
