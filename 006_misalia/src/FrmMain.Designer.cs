namespace misalia
{
    partial class FrmMain
    {
        #region===================Windows窗体设计器生成的代码==========================
        /// <summary>
        ///初始化信息
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.picTitle = new System.Windows.Forms.PictureBox();
            this.btnSd = new System.Windows.Forms.Button();
            this.btnZxh = new System.Windows.Forms.Button();
            this.btnGb = new System.Windows.Forms.Button();
            this.webBrowser1 = new misalia.MyWebBrowser();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.picUKey = new System.Windows.Forms.PictureBox();
            this.lblBottom = new System.Windows.Forms.Label();
            this.richInput = new System.Windows.Forms.RichTextBox();
            this.richOutput = new System.Windows.Forms.RichTextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.notify = new System.Windows.Forms.NotifyIcon(this.components);
            this.timerMsg = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.picTitle)).BeginInit();
            this.pnlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picUKey)).BeginInit();
            this.SuspendLayout();
            // 
            // picTitle
            // 
            this.picTitle.Controls.Add(this.btnSd);
            this.picTitle.Controls.Add(this.btnZxh);
            this.picTitle.Controls.Add(this.btnGb);
            this.picTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.picTitle.Location = new System.Drawing.Point(0, 0);
            this.picTitle.Name = "picTitle";
            this.picTitle.Size = new System.Drawing.Size(1024, 40);
            this.picTitle.TabIndex = 0;
            this.picTitle.TabStop = false;
            this.picTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picTitle_MouseDown);
            this.picTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picTitle_MouseMove);
            this.picTitle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picTitle_MouseUp);
            // 
            // btnSd
            // 
            this.btnSd.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnSd.Location = new System.Drawing.Point(880, 8);
            this.btnSd.Name = "btnSd";
            this.btnSd.Size = new System.Drawing.Size(60, 24);
            this.btnSd.TabIndex = 0;
            this.btnSd.Text = "注销";
            this.btnSd.UseVisualStyleBackColor = true;
            this.btnSd.Click += new System.EventHandler(this.btnSd_Click);
            // 
            // btnZxh
            // 
            this.btnZxh.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnZxh.Location = new System.Drawing.Point(946, 8);
            this.btnZxh.Name = "btnZxh";
            this.btnZxh.Size = new System.Drawing.Size(32, 24);
            this.btnZxh.TabIndex = 1;
            this.btnZxh.Text = "_";
            this.btnZxh.UseVisualStyleBackColor = true;
            this.btnZxh.Click += new System.EventHandler(this.btnZxh_Click);
            // 
            // btnGb
            // 
            this.btnGb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnGb.Location = new System.Drawing.Point(984, 8);
            this.btnGb.Name = "btnGb";
            this.btnGb.Size = new System.Drawing.Size(32, 24);
            this.btnGb.TabIndex = 2;
            this.btnGb.Text = "×";
            this.btnGb.UseVisualStyleBackColor = true;
            this.btnGb.Click += new System.EventHandler(this.btnGb_Click);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 40);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(1024, 646);
            this.webBrowser1.TabIndex = 1;
            this.webBrowser1.NavigateError += new System.EventHandler<misalia.WebBrowserNavigateErrorEventArgs>(this.webBrowser1_NavigateError);
            this.webBrowser1.NewWindow += new System.ComponentModel.CancelEventHandler(this.webBrowser1_NewWindow);
            this.webBrowser1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.webBrowser1_PreviewKeyDown);
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.picUKey);
            this.pnlBottom.Controls.Add(this.lblBottom);
            this.pnlBottom.Controls.Add(this.richInput);
            this.pnlBottom.Controls.Add(this.richOutput);
            this.pnlBottom.Controls.Add(this.button1);
            this.pnlBottom.Controls.Add(this.button2);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 686);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(1024, 28);
            this.pnlBottom.TabIndex = 2;
            // 
            // picUKey
            // 
            this.picUKey.Location = new System.Drawing.Point(6, 4);
            this.picUKey.Name = "picUKey";
            this.picUKey.Size = new System.Drawing.Size(20, 20);
            this.picUKey.TabIndex = 0;
            this.picUKey.TabStop = false;
            // 
            // lblBottom
            // 
            this.lblBottom.AutoSize = true;
            this.lblBottom.Location = new System.Drawing.Point(32, 7);
            this.lblBottom.Name = "lblBottom";
            this.lblBottom.Size = new System.Drawing.Size(0, 12);
            this.lblBottom.TabIndex = 1;
            // 
            // richInput
            // 
            this.richInput.Location = new System.Drawing.Point(560, 2);
            this.richInput.Name = "richInput";
            this.richInput.Size = new System.Drawing.Size(150, 24);
            this.richInput.TabIndex = 2;
            this.richInput.Text = "";
            this.richInput.Visible = false;
            // 
            // richOutput
            // 
            this.richOutput.Location = new System.Drawing.Point(716, 2);
            this.richOutput.Name = "richOutput";
            this.richOutput.Size = new System.Drawing.Size(150, 24);
            this.richOutput.TabIndex = 3;
            this.richOutput.Text = "";
            this.richOutput.Visible = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(872, 2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(70, 24);
            this.button1.TabIndex = 4;
            this.button1.Text = "初始化";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(948, 2);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(70, 24);
            this.button2.TabIndex = 5;
            this.button2.Text = "挂起";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Visible = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // notify
            // 
            this.notify.Icon = System.Drawing.SystemIcons.Application;
            this.notify.Text = "开票保障";
            this.notify.Visible = true;
            this.notify.DoubleClick += new System.EventHandler(this.notify_DoubleClick);
            // 
            // timerMsg: 每秒显示一条队列消息
            // 
            this.timerMsg.Interval = 1000;
            this.timerMsg.Enabled = true;
            this.timerMsg.Tick += (s, e) => GetMsg();
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 714);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.picTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "开票保障";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.SizeChanged += new System.EventHandler(this.FrmMain_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.picTitle)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picUKey)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
