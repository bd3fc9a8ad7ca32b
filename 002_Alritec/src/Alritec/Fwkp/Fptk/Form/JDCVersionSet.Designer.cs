using System.ComponentModel;
using log4net;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fptk.Form
{
    partial class JDCVersionSet
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        /// 
        private ILog log = LogUtil.GetLogger<JDCVersionSet>();


        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JDCVersionSet));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(344, 212);
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.XMLPath = "Res\\ModuleXML\\JDCVersionSet.xml";
            // 
            // JDCVersionSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 212);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JDCVersionSet";
            this.TabText = "提示";
            this.Text = "提示";
            this.ResumeLayout(false);

        }

        #endregion

        private Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader xmlComponentLoader1;
        private Alritec.Framework.Plugin.Core.Controls.AlritecRDO radioButton_new;
        private Alritec.Framework.Plugin.Core.Controls.AlritecRDO radioButton_old;
        private Alritec.Framework.Plugin.Core.Controls.AlritecCHK checkBox;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN ok;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN cancle;
    }
}
