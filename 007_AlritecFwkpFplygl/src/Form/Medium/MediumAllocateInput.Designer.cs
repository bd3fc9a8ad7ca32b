using System;

namespace Alritec.Fwkp.Fplygl.Form.Medium
{
    partial class MediumAllocateInput
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblBeginNo;
        Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblEndNo;
        Alritec.Framework.Plugin.Core.Controls.AlritecLBL lblBeginNo1;
        Alritec.Framework.Plugin.Core.Controls.TextBoxRegex txtCount;
        Alritec.Framework.Plugin.Core.Controls.AlritecBTN btnSave;
        Alritec.Framework.Plugin.Core.Controls.AlritecBTN btnCancel;
        Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader xmlComponentLoader;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.xmlComponentLoader = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader
            // 
            this.xmlComponentLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader.Name = "NfCaBtRDBE";
            this.xmlComponentLoader.Size = new System.Drawing.Size(430, 278);
            this.xmlComponentLoader.TabIndex = 0;
            this.xmlComponentLoader.XMLPath = "mediumAllocateInput.xml";
            // 
            // MediumAllocateInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(430, 278);
            this.Controls.Add(this.xmlComponentLoader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "MediumAllocateInput";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "发票分配";
            this.ResumeLayout(false);
        }

        private void InitializeComponent_ProcessCode1()
        {
            this.InitializeComponent();
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.lblBeginNo = this.xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>("xK1afpWSed");
            this.lblEndNo = this.xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>("ONQag7Dlw9");
            this.lblBeginNo1 = this.xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>("cSCae25PjT");
            this.txtCount = this.xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.TextBoxRegex>("dJZat7L2xH");
            #region  绑事件

            this.btnSave = this.xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecBTN>("a48ampt60s");
            this.btnCancel = this.xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecBTN>("U1lac5ePEK");
            
            //绑事件
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.txtCount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtCount_KeyPress);
            #endregion
        }

        #endregion
    }
}
