/*
 * Collects one manual request for invoice volumes and hands it back to the caller through public
 * fields once the dialog closes with OK. The constructor builds the form from an XML layout, then
 * fills the type list from the tax card's flags. Picking a type switches the dialog between two
 * modes. For the roll type, the device is asked how many invoices it can still take, and that
 * figure is shown in the head box. The OK handler checks the input against the mode and either
 * builds one volume from the boxes or asks DownloadCommon for a list of volumes.
 */
namespace Alritec.Fwkp.Fplygl.Form.WebDownload
{
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.FTaxBase;
    using Alritec.Fwkp.Fplygl.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;

    public class WebDownloadManual : DockForm
    {
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN btnOK;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN btnCancel;
        private Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblAppNumCount;
        private Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblCodeWarning;
        private Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblHeadWarning;
        private Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblHeadTip;
        private Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblHeadCount;
        private Alritec.Framework.Plugin.Core.Controls.TextBoxRegex txtInvCode;
        private Alritec.Framework.Plugin.Core.Controls.TextBoxRegex txtInvHead;
        private Alritec.Framework.Plugin.Core.Controls.TextBoxRegex txtInvCount;
        private Alritec.Framework.Plugin.Core.Controls.AlritecCMB cmbInvType;
        private log4net.ILog log;
        private IContainer components;
        protected XmlComponentLoader xmlComponentLoader1;
        /// <summary>
        /// Set to true only when OK completes for the roll type; the caller reads this with
        /// electricApplyNum and singleInvVolume.
        /// </summary>
        public bool isElectricDownload;
        public int electricApplyNum;
        public List<InvVolumeApp> singleInvVolume;
        /// <summary>
        /// Set whenever the roll-count query fails, so the caller can tell that the device reported
        /// a problem even if the user then cancels.
        /// </summary>
        public bool errRetCode;

        /// <summary>
        /// The order of calls matters here. InitializeParam must run first, because cmbInvType and
        /// the other controls stay null until they are fetched from the XML loader.
        /// LoadInvoiceTypes runs last, after the event handlers are attached.
        /// </summary>
        public WebDownloadManual()
        {
            this.singleInvVolume = new List<InvVolumeApp>();
            this.isElectricDownload = false;
            this.electricApplyNum = 0;
            this.errRetCode = false;
            this.log = LogUtil.GetLogger<WebDownloadManual>();
            this.components = null;
            this.InitializeParam();
            // DropDownList stops the user from typing free text, so SelectedValue is always one of
            // the VALUE strings from LoadInvoiceTypes.
            this.cmbInvType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.LoadInvoiceTypes();
        }

        /// <summary>
        /// Backspace is always let through. Any other key is dropped once the text reaches 8 bytes
        /// as ToolUtil.GetBytes counts them, unless some text is selected and would be replaced by
        /// the key.
        /// </summary>
        private void CountKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\x0008"))
            {
                e.Handled = false;
            }
            else if ((ToolUtil.GetBytes(this.txtInvCount.Text).Length >= 8) && (this.txtInvCount.SelectedText.Length <= 0))
            {
                e.Handled = true;
            }
        }

        private void HeadKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\x0008"))
            {
                e.Handled = false;
            }
            else if ((ToolUtil.GetBytes(this.txtInvHead.Text).Length >= 8) && (this.txtInvHead.SelectedText.Length <= 0))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works the same way as CountKeyPress but stops at 12 bytes. The regex set in
        /// InitializeParam still limits the text itself to 10 digits.
        /// </summary>
        private void CodeKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\x0008"))
            {
                e.Handled = false;
            }
            else if ((ToolUtil.GetBytes(this.txtInvCode.Text).Length >= 12) && (this.txtInvCode.SelectedText.Length <= 0))
            {
                e.Handled = true;
            }
        }

        private void HeadTextChanged(object sender, EventArgs e)
        {
            // Shows the length of txtInvHead padded to two digits: 7 characters display as "07",
            // and 12 stay "12".
            this.lblHeadCount.Text = this.txtInvHead.Text.Length.ToString().PadLeft(2, '0');
        }

        private void CodeTextChanged(object sender, EventArgs e)
        {
            // Despite its name, lblHeadTip shows the length of the invoice code, not of the head
            // number.
            this.lblHeadTip.Text = this.txtInvCode.Text.Length.ToString().PadLeft(2, '0');
        }

        private void LoadInvoiceTypes()
        {
            // Only the first character of DHYBZ is used (none when it is empty); each entry below
            // checks it for '1', for '1' or '0', or not at all.
            char dHYBZ = base.TaxCardInstance.SQInfo.DHYBZ.FirstOrDefault();
            DataTable table = new DataTable();
            table.Columns.Add("TEXT");
            table.Columns.Add("VALUE");
            // Every entry requires Machine to be 0, so on any other machine the list stays empty
            // and SelectedValue stays null.
            if ((base.TaxCardInstance.QYLX.ISZYFP && (0 == base.TaxCardInstance.Machine)) && dHYBZ.Equals('1'))
            {
                DataRow row = table.NewRow();
                row["TEXT"] = "专用";
                row["VALUE"] = "0";
                table.Rows.Add(row);
            }
            if ((base.TaxCardInstance.QYLX.ISPTFP && (0 == base.TaxCardInstance.Machine)) && (dHYBZ.Equals('1') || dHYBZ.Equals('0')))
            {
                DataRow row2 = table.NewRow();
                row2["TEXT"] = "普通";
                row2["VALUE"] = "2";
                table.Rows.Add(row2);
            }
            if ((base.TaxCardInstance.QYLX.ISHY && (0 == base.TaxCardInstance.Machine)) && (dHYBZ.Equals('1') || dHYBZ.Equals('0')))
            {
                DataRow row3 = table.NewRow();
                row3["TEXT"] = "货运";
                row3["VALUE"] = "11";
                table.Rows.Add(row3);
            }
            if ((base.TaxCardInstance.QYLX.ISJDC && (0 == base.TaxCardInstance.Machine)) && dHYBZ.Equals('1'))
            {
                DataRow row4 = table.NewRow();
                row4["TEXT"] = "机动车";
                row4["VALUE"] = "12";
                table.Rows.Add(row4);
            }
            // The roll entry is the only one that ignores dHYBZ; its value "51" is the string that
            // the rest of the dialog compares against to choose roll mode.
            if (base.TaxCardInstance.QYLX.ISPTFPDZ && (0 == base.TaxCardInstance.Machine))
            {
                DataRow row5 = table.NewRow();
                row5["TEXT"] = "卷式普票";
                row5["VALUE"] = 51.ToString();
                table.Rows.Add(row5);
            }
            if ((base.TaxCardInstance.QYLX.ISPTFPJSP && (0 == base.TaxCardInstance.Machine)) && (dHYBZ.Equals('1') || dHYBZ.Equals('0')))
            {
                DataRow row6 = table.NewRow();
                row6["TEXT"] = "客运";
                row6["VALUE"] = 0x29.ToString();
                table.Rows.Add(row6);
            }
            // ValueMember and DisplayMember are set before DataSource, so that SelectedValue
            // yields the VALUE column. Binding the DataSource selects the first row and raises
            // SelectedValueChanged, so the mode is set up straight away.
            this.cmbInvType.ValueMember = "VALUE";
            this.cmbInvType.DisplayMember = "TEXT";
            this.cmbInvType.DataSource = table;
        }

        private void InvTypeSelectedValueChanged(object sender, EventArgs e)
        {
            if (this.cmbInvType.SelectedValue != null)
            {
                this.btnOK.Enabled = true;
                bool fQYLZQ;
                long num;
                // In roll mode no code or head is entered; the head box is reused to show how many
                // invoices the device can still hold, and later it is the upper limit for the
                // count in btnOK_Click.
                if (this.cmbInvType.SelectedValue.ToString() == 51.ToString())
                {
                    this.txtInvCode.Text = string.Empty;
                    this.lblCodeWarning.Visible = false;
                    this.txtInvCode.Visible = false;
                    this.lblHeadTip.Visible = false;
                    this.lblHeadWarning.Text = "00";
                    fQYLZQ = false;
                    num = 0L;
                    fQYLZQ = this.QueryRollCount(out num);
                    if (!fQYLZQ)
                    {
                        // OK is disabled because the count limit is unknown; it is enabled again
                        // when the type changes.
                        this.btnOK.Enabled = false;
                        MessageManager.ShowMsgBox("INP-432319");
                        this.txtInvHead.Text = string.Empty;
                        this.errRetCode = true;
                    }
                    else
                    {
                        this.txtInvHead.Text = num.ToString();
                    }
                    this.txtInvHead.Enabled = false;
                }
                else
                {
                    this.lblCodeWarning.Visible = true;
                    this.txtInvCode.Visible = true;
                    this.lblHeadTip.Visible = true;
                    // The head box is cleared and opened for input again, so a capacity left over
                    // from roll mode is not sent as a head number.
                    this.lblHeadWarning.Text = "00";
                    this.txtInvHead.Text = string.Empty;
                    this.txtInvHead.Enabled = true;
                }
            }
        }

        private bool QueryRollCount(out long tempNum)
        {
            bool flag = false;
            // The roll type is queried with an argument of 1. The call fills tempNum with the
            // count and flag with the device's answer.
            string returnValue = base.TaxCardInstance.CanWriteInvCount(InvoiceType.InvoiceType_CommonRoll, 1, out flag, out tempNum);
            // A nonzero error code makes the returned string itself the message shown, and the
            // method returns false whatever the flag says.
            if (ToolUtil.GetReturnErrCode(returnValue) != 0)
            {
                MessageManager.ShowMsgBox(returnValue);
                this.errRetCode = true;
                return false;
            }
            return flag;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: code and head (not needed for
        /// roll), then count, then the count's range for the mode.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.cmbInvType.SelectedValue == null)
            {
                return;
            }
            /*纸质专票等需要判断起始发票代码批*/
            if (this.cmbInvType.SelectedValue.ToString() != 51.ToString())
            {
                if (this.txtInvCode.Text.Equals(string.Empty))
                {
                    MessageManager.ShowMsgBox("INP-432316");
                    return;
                }
                if (this.txtInvHead.Text.Equals(string.Empty))
                {
                    MessageManager.ShowMsgBox("INP-432317");
                    return;
                }
            }
            if (this.txtInvCount.Text.Equals(string.Empty))
            {
                MessageManager.ShowMsgBox("INP-432318");
                return;
            }
            if (this.cmbInvType.SelectedValue.ToString() == 51.ToString())
            {
                // In roll mode the count must lie from 1 to the capacity shown in txtInvHead. For
                // example, with 300 shown, 301 is rejected.
                if (Convert.ToInt32(this.txtInvCount.Text) <= 0)
                {
                    MessageManager.ShowMsgBox("INF-432322");
                    return;
                }
                if (Convert.ToInt32(this.txtInvCount.Text) > Convert.ToInt32(this.txtInvHead.Text))
                {
                    MessageManager.ShowMsgBox("INF-432323");
                    return;
                }
            }
            else if (Convert.ToInt32(this.txtInvCount.Text) <= 0 || Convert.ToInt32(this.txtInvCount.Text) > 65535)
            {
                MessageManager.ShowMsgBox("INF-432321");
                return;
            }
            this.singleInvVolume.Clear();
            if (this.cmbInvType.SelectedValue.ToString() == 51.ToString())
            {
                // The list is replaced by the volumes that DownloadCommon builds from the roll
                // type, the count and a limit of 65535, so the Clear above matters only for the
                // paper branch.
                this.singleInvVolume = DownloadCommon.GetElectricDownloadVolumes(51, Convert.ToInt32(this.txtInvCount.Text), 0xffff);
                this.isElectricDownload = true;
                this.electricApplyNum = Convert.ToInt32(this.txtInvCount.Text);
            }
            else
            {
                /*纸质专票等流程将下载池数据结构塞入inv中，以便给下载接口使用*/
                InvVolumeApp item = new InvVolumeApp();
                item.InvType = Convert.ToByte(this.cmbInvType.SelectedValue.ToString());
                item.TypeCode = this.txtInvCode.Text;
                // Padding keeps the head number at 8 digits before conversion: "123" becomes
                // "00000123" and then 123.
                item.HeadCode = Convert.ToUInt32(this.txtInvHead.Text.PadLeft(8, '0'));
                item.Number = Convert.ToUInt16(this.txtInvCount.Text);
                this.singleInvVolume.Add(item);
            }
            // Closing with OK is the caller's signal that singleInvVolume and the electric fields
            // hold the request.
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        private void CountTextChanged(object sender, EventArgs e)
        {
            this.lblAppNumCount.Text = this.txtInvCount.Text.Length.ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// components is disposed only when it has been set; the form itself is then disposed by
        /// the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The visible controls come from the XML layout file that the loader fills the form with,
        /// not from code here; the form only sets its size, border and title.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WebDownloadManual));
            this.xmlComponentLoader1 = new XmlComponentLoader();
            base.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new Size(360, 215);
            this.xmlComponentLoader1.TabIndex = 3;
            this.xmlComponentLoader1.XMLPath = "Fwkp\\Fplygl\\Form\\XML\\XmlWebDownLoadManual.xml";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(360, 215);
            base.Controls.Add(this.xmlComponentLoader1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Location = new Point(0, 0);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            base.Name = "standardManualvolume";
            base.TabText = "standardManualvolume";
            this.Text = "手动分发发票卷";
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Fetches each control by the name it has in the XML layout, then wires up the handlers.
        /// Renaming a control in the XML without changing the name here breaks this lookup.
        /// </summary>
        private void InitializeParam()
        {
            this.InitializeComponent();
            this.txtInvCode = this.xmlComponentLoader1.GetControlByName<TextBoxRegex>("edtInvCode");
            this.txtInvHead = this.xmlComponentLoader1.GetControlByName<TextBoxRegex>("edtInvHead");
            this.txtInvCount = this.xmlComponentLoader1.GetControlByName<TextBoxRegex>("edtInvCount");
            this.cmbInvType = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("cmbFpHZYS");
            this.lblCodeWarning = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblCodeWarning");
            this.lblHeadWarning = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblHeadWarning");
            this.lblHeadTip = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblHeadTip");
            this.lblHeadCount = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblHeadCount");
            this.lblAppNumCount = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblAppNumCount");
            this.btnOK = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnOK");
            this.btnCancel = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnCancel");
            this.cmbInvType.SelectedValueChanged += new EventHandler(this.InvTypeSelectedValueChanged);
            this.txtInvCode.KeyPress += new KeyPressEventHandler(this.CodeKeyPress);
            this.txtInvHead.KeyPress += new KeyPressEventHandler(this.HeadKeyPress);
            this.txtInvCount.KeyPress += new KeyPressEventHandler(this.CountKeyPress);
            this.txtInvCode.TextChanged += new EventHandler(this.CodeTextChanged);
            this.txtInvHead.TextChanged += new EventHandler(this.HeadTextChanged);
            this.txtInvCount.TextChanged += new EventHandler(this.CountTextChanged);
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // The patterns allow only digits: up to 10 for the code, and up to 8 for the head and
            // the count. The lazy quantifier changes nothing, because of the anchors.
            this.txtInvCode.RegexText = "^[0-9]{0,10}?$";
            this.txtInvHead.RegexText = "^[0-9]{0,8}?$";
            this.txtInvCount.RegexText = "^[0-9]{0,8}?$";
        }
    }
}
