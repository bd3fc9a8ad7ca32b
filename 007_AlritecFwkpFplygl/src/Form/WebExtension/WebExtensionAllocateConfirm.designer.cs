using System.Text;
using Alritec.Framework.Plugin.Core.Controls;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Resources;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    public partial class WebExtensionAllocateConfirm
    {
        private System.ComponentModel.IContainer components = null;
        protected Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader xmlComponentLoader1;
        private AlritecLBL btnPrev;
        private AlritecLBL lblBack;
        private AlritecBTN btnCancel;
        private AlritecBTN btnDetermine;

        #region Ήν‘δΗ¥ Φςά‡ 

        /// <summary>
        /// «εάμΥυ”–’Φ”ΟΒΡ◊ ‘¥°Θ°
        /// </summary>
        /// <param name="disposing">»γ”–”ΠΗΟ Õ∑≈ΙήάμΒΡ◊ ‘¥κΩΣΖ«Βυ£Καφ»Γ true£ΜΖώ‘Τ»Γ false°Θ</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// …Ϋ÷ΈΆΦ◊ι÷ß÷ß≥÷ - ≤Μ“Σ”Ο¥ζάκ–όΗ ¥ Φςά‡°£
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebExtensionAllocateConfirm));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(250, 208);
            this.xmlComponentLoader1.TabIndex = 8;
            this.xmlComponentLoader1.XMLPath = StringTable.GetString(23976);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(250, 208);
            this.Controls.Add(this.xmlComponentLoader1);
            this.Name = "WebExtensionAllocateConfirm";
            this.TabText = "ΝμΖΌ";
            this.Text = "ΝμΖΌ";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Φ”‘ΊΩΊ÷Τάύ
        /// </summary>
        private void InitializeParamForSuperClass()
        {
            this.InitializeComponent();
            this.btnPrev = xmlComponentLoader1.GetControlByName<AlritecLBL>("LblNumber");                // ¥ζ÷ά…ηΝς
            this.lblBack = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblBack");             // ΫπΕν
            this.btnCancel = xmlComponentLoader1.GetControlByName<AlritecBTN>("btnAllocateCancel");        // »Γœϊ
            this.btnDetermine = xmlComponentLoader1.GetControlByName<AlritecBTN>("BtnAllocateYes");  // »Ζ∂®
            this.btnCancel.Click += btnReadAllotCancel_Click;
            this.btnDetermine.Click += btnReadAllot_Click;
        }
    }
}
