/*
 * Shows the start number and count of a newly allocated invoice volume in a fixed, centered dialog
 * whose only action is a Confirm button that closes it. The constructor builds the XML-loaded
 * layout, looks up the two labels and the button, then writes the caller's strings into the labels
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Data;
using Resources;

namespace Alritec.Fwkp.Fplygl.Form.Medium
{
    public class MediumAllocateSuccess : DockForm
    {
        private IContainer components = null;
        protected XmlComponentLoader xmlComponentLoader1;
        private AlritecLBL lbl_InvStart;
        private AlritecLBL lbl_InvNum;
        private AlritecBTN btn_Confirm;

        #region 构造方法

        /// <summary>
        /// 构造方法 
        /// </summary>
        /// <param name="invStart"></param>
        /// <param name="invNum"></param>
        public MediumAllocateSuccess(string invStart, string invNum)
        {
            // Must come before the label writes, since lbl_InvStart and lbl_InvNum are only
            // assigned from the loaded layout inside Initialize.
            Initialize();
            lbl_InvStart.Text = invStart;
            lbl_InvNum.Text = invNum;
        }
        #endregion

        #region 事件

        #region 确定按钮事件
        /// <summary>
        /// 确定按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Confirm_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #endregion

        #region 初始化

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = StringTable.hNs1b1ABIH(0);
            this.xmlComponentLoader1.Size = new Size(323, 259);
            this.xmlComponentLoader1.TabIndex = 2;
            this.xmlComponentLoader1.XMLPath = StringTable.hNs1b1ABIH(17178);
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(323, 259);
            this.Controls.Add(this.xmlComponentLoader1);
            this.Name = StringTable.hNs1b1ABIH(17446);
            this.TabText = StringTable.hNs1b1ABIH(17446);
            this.Text = StringTable.hNs1b1ABIH(17480);
            this.ResumeLayout(false);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = true;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        private void Initialize()
        {
            InitializeComponent();
            // The labels and the button come from the XML layout, so InitializeComponent has to
            // run first to create the loader.
            lbl_InvStart = xmlComponentLoader1.GetControlByName<AlritecLBL>(StringTable.hNs1b1ABIH(14624));
            lbl_InvNum = xmlComponentLoader1.GetControlByName<AlritecLBL>(StringTable.hNs1b1ABIH(17506));
            btn_Confirm = xmlComponentLoader1.GetControlByName<AlritecBTN>(StringTable.hNs1b1ABIH(5546));
            btn_Confirm.Click += new EventHandler(btn_Confirm_Click);
        }

        #endregion
    }
}
