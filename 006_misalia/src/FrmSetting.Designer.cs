namespace misalia
{
    partial class FrmSetting
    {
        #region===================Windows窗体设计器生成的代码==========================
        /// <summary>
        /// 设计器变量
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///初始化信息
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSetting));
            this.btnQd = new System.Windows.Forms.Button();
            this.btnTc = new System.Windows.Forms.Button();
            this.grpSz = new System.Windows.Forms.GroupBox();
            this.txtUdz = new System.Windows.Forms.TextBox();
            this.txtBdz = new System.Windows.Forms.TextBox();
            this.txtZdz = new System.Windows.Forms.TextBox();
            this.lblUdz = new System.Windows.Forms.Label();
            this.lblBdz = new System.Windows.Forms.Label();
            this.lblZdz = new System.Windows.Forms.Label();
            this.grpSz.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnQd
            // 
            this.btnQd.Location = new System.Drawing.Point(269, 134);
            this.btnQd.Name = "btnQd";
            this.btnQd.Size = new System.Drawing.Size(79, 29);
            this.btnQd.TabIndex = 0;
            this.btnQd.Text = "确定(&O)";
            this.btnQd.UseVisualStyleBackColor = true;
            this.btnQd.Click += new System.EventHandler(this.btnQd_Click);
            // 
            // btnTc
            // 
            this.btnTc.Location = new System.Drawing.Point(363, 134);
            this.btnTc.Name = "btnTc";
            this.btnTc.Size = new System.Drawing.Size(79, 29);
            this.btnTc.TabIndex = 1;
            this.btnTc.Text = "退出(&P)";
            this.btnTc.UseVisualStyleBackColor = true;
            this.btnTc.Click += new System.EventHandler(this.btnTc_Click);
            // 
            // grpSz
            // 
            this.grpSz.Controls.Add(this.txtUdz);
            this.grpSz.Controls.Add(this.txtBdz);
            this.grpSz.Controls.Add(this.txtZdz);
            this.grpSz.Controls.Add(this.lblUdz);
            this.grpSz.Controls.Add(this.lblBdz);
            this.grpSz.Controls.Add(this.lblZdz);
            this.grpSz.Location = new System.Drawing.Point(12, 14);
            this.grpSz.Name = "grpSz";
            this.grpSz.Size = new System.Drawing.Size(428, 114);
            this.grpSz.TabIndex = 2;
            this.grpSz.TabStop = false;
            this.grpSz.Text = "设置";
            // 
            // txtUdz
            // 
            this.txtUdz.Location = new System.Drawing.Point(129, 79);
            this.txtUdz.Name = "txtUdz";
            this.txtUdz.Size = new System.Drawing.Size(287, 21);
            this.txtUdz.TabIndex = 5;
            // 
            // txtBdz
            // 
            this.txtBdz.Location = new System.Drawing.Point(129, 50);
            this.txtBdz.Name = "txtBdz";
            this.txtBdz.Size = new System.Drawing.Size(287, 21);
            this.txtBdz.TabIndex = 4;
            // 
            // txtZdz
            // 
            this.txtZdz.Location = new System.Drawing.Point(129, 21);
            this.txtZdz.Name = "txtZdz";
            this.txtZdz.Size = new System.Drawing.Size(287, 21);
            this.txtZdz.TabIndex = 3;
            // 
            // lblUdz
            // 
            this.lblUdz.AutoSize = true;
            this.lblUdz.Location = new System.Drawing.Point(7, 83);
            this.lblUdz.Name = "lblUdz";
            this.lblUdz.Size = new System.Drawing.Size(101, 12);
            this.lblUdz.TabIndex = 2;
            this.lblUdz.Text = "预览模块IP:Port：";
            // 
            // lblBdz
            // 
            this.lblBdz.AutoSize = true;
            this.lblBdz.Location = new System.Drawing.Point(7, 54);
            this.lblBdz.Name = "lblBdz";
            this.lblBdz.Size = new System.Drawing.Size(101, 12);
            this.lblBdz.TabIndex = 1;
            this.lblBdz.Text = "布控模块IP:Port：";
            // 
            // lblZdz
            // 
            this.lblZdz.AutoSize = true;
            this.lblZdz.Location = new System.Drawing.Point(7, 25);
            this.lblZdz.Name = "lblZdz";
            this.lblZdz.Size = new System.Drawing.Size(101, 12);
            this.lblZdz.TabIndex = 0;
            this.lblZdz.Text = "指挥模块IP:Port：";
            // 
            // FrmSetting
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(455, 166);
            this.Controls.Add(this.grpSz);
            this.Controls.Add(this.btnTc);
            this.Controls.Add(this.btnQd);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "通讯设置";
            this.Load += new System.EventHandler(this.FrmSetting_Load);
            this.grpSz.ResumeLayout(false);
            this.grpSz.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion===================Windows窗体设计器生成的代码==========================

        private System.Windows.Forms.Button btnQd;
        private System.Windows.Forms.Button btnTc;
        private System.Windows.Forms.GroupBox grpSz;
        private System.Windows.Forms.TextBox txtUdz;
        private System.Windows.Forms.TextBox txtBdz;
        private System.Windows.Forms.TextBox txtZdz;
        private System.Windows.Forms.Label lblUdz;
        private System.Windows.Forms.Label lblBdz;
        private System.Windows.Forms.Label lblZdz;
    }
}
