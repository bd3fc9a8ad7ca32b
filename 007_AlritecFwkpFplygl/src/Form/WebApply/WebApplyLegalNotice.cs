/*
 * Shows the agreement dialog, whose layout is loaded from an XML description. It pre-sets the
 * agree checkbox from the stored AgreeWebApplyProtocol setting and writes the checkbox state back
 * when the user confirms. Confirm closes with DialogResult.Yes and cancel with DialogResult.No, so
 * a caller opens it modally and branches on the result.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fplygl.Form.WebApply
{
	public class WebApplyLegalNotice : DockForm
	{
		private IContainer components;
		protected XmlComponentLoader xmlComponentLoader1;
		private AlritecCHK chk_agree;
		private AlritecBTN btn_ok;
		private AlritecBTN btn_cancel;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Alritec.Fwkp.Fplygl.Form.WebApply.WebApplyLegalNotice));
			this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
			this.SuspendLayout();
			// 
			// xmlComponentLoader1
			// 
			this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
			this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
			this.xmlComponentLoader1.Name = "xmlComponentLoader1";
			this.xmlComponentLoader1.Size = new System.Drawing.Size(275, 225);
			this.xmlComponentLoader1.TabIndex = 6;
			this.xmlComponentLoader1.XMLPath = "Fplygl/FormBizXml/WebApplyLegalNotice.xml";
			// 
			// WebApplyLegalNotice
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(275, 225);
			this.Controls.Add(this.xmlComponentLoader1);
			this.Name = "WebApplyLegalNotice";
			this.TabText = "WebApplyLegalNotice";
			this.Text = "在线申领协议";
			this.ResumeLayout(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponentData()
		{
			this.InitializeComponent();
			// These controls exist only after InitializeComponent has loaded the XML, so the name
			// lookups and the event wiring below must come after that call.
			this.chk_agree = this.xmlComponentLoader1.GetControlByName<AlritecCHK>("chk_agree");
			this.btn_ok = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_ok");
			this.btn_cancel = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_cancel");

			this.btn_ok.Click += new EventHandler(btn_ok_Click);
			this.btn_cancel.Click += new EventHandler(btn_cancel_Click);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WebApplyLegalNotice(bool disableDisagree = false)
		{
			this.components = null;
			this.InitializeComponentData();

			string value = PropertyUtil.GetValue("AgreeWebApplyProtocol");
			bool bIsChecked = false;
			// Only the stored value "0" leaves the box unchecked. A missing or empty value, or any
			// other value, checks it: "1" and "" both give Checked = true.
			if (string.IsNullOrEmpty(value))
			{
				bIsChecked = false;
			}
			else
			{
				bIsChecked = value.Equals("0");
			}
			if (bIsChecked)
			{
				this.chk_agree.Checked = false;
			}
			else
			{
				this.chk_agree.Checked = true;
			}

			// 按钮使能
			this.btn_cancel.Enabled = !disableDisagree;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btn_ok_Click(object sender, EventArgs e)
		{
			// The value is saved as "1" when checked and "0" otherwise, matching what the
			// constructor reads. The setting is written even when the box is unchecked, and the
			// dialog still closes with Yes.
			string value = "0";
			if (this.chk_agree.Checked)
			{
				value = "1";
			}
			PropertyUtil.SetValue("AgreeWebApplyProtocol", value);
			this.DialogResult = DialogResult.Yes;
			this.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btn_cancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.No;
			this.Close();
		}
	}
}
