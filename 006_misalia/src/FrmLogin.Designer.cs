namespace misalia
{
    partial class FrmLogin
    {
        private System.Windows.Forms.PictureBox picSqzn;

        /// <summary>
        /// 初始化登录界面控件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.picTop = new System.Windows.Forms.PictureBox();
            this.picGnys = new System.Windows.Forms.PictureBox();
            this.picGnck = new System.Windows.Forms.PictureBox();
            this.picQx = new System.Windows.Forms.PictureBox();
            this.txtSh = new System.Windows.Forms.TextBox();
            this.txtDm = new System.Windows.Forms.TextBox();
            this.txtMm = new System.Windows.Forms.TextBox();
            this.chkJzmm = new System.Windows.Forms.CheckBox();
            this.picDl = new System.Windows.Forms.PictureBox();
            this.picWjmm = new System.Windows.Forms.PictureBox();
            this.picSqzn = new System.Windows.Forms.PictureBox();
            this.picZxkf = new System.Windows.Forms.PictureBox();
            this.picCjwt = new System.Windows.Forms.PictureBox();
            this.picYnjd = new System.Windows.Forms.PictureBox();
            this.picXtsz = new System.Windows.Forms.PictureBox();
            this.cProgress = new DevComponents.DotNetBar.Controls.CircularProgress();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 标题栏：拖动、最小化、关闭
            this.picTop.BackColor = System.Drawing.Color.SteelBlue;
            this.picTop.SetBounds(0, 0, 400, 40);
            this.picTop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picTop_MouseDown);
            this.picTop.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picTop_MouseMove);
            this.picTop.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picTop_MouseUp);
            this.picGnys.BackColor = System.Drawing.Color.LightSteelBlue;
            this.picGnys.SetBounds(340, 10, 20, 20);
            this.picGnys.Click += new System.EventHandler(this.picGnys_Click);
            this.picGnck.BackColor = System.Drawing.Color.IndianRed;
            this.picGnck.SetBounds(368, 10, 20, 20);
            this.picGnck.Click += new System.EventHandler(this.picGnck_Click);
            // 登录信息
            this.txtSh.SetBounds(100, 60, 200, 21);
            this.txtDm.SetBounds(100, 95, 200, 21);
            this.txtDm.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDm_KeyPress);
            this.txtDm.TextChanged += new System.EventHandler(this.txtDm_TextChanged);
            this.txtMm.SetBounds(100, 130, 200, 21);
            this.txtMm.PasswordChar = '*';
            this.txtMm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtMm_KeyDown);
            this.chkJzmm.SetBounds(100, 160, 100, 20);
            this.chkJzmm.Text = "记住密码";
            this.picDl.BackColor = System.Drawing.Color.SteelBlue;
            this.picDl.SetBounds(100, 190, 90, 30);
            this.picDl.Click += new System.EventHandler(this.picDl_Click);
            this.picQx.BackColor = System.Drawing.Color.Gray;
            this.picQx.SetBounds(210, 190, 90, 30);
            this.picQx.Click += new System.EventHandler(this.picQx_Click);
            this.cProgress.SetBounds(310, 190, 30, 30);
            // 帮助链接与系统设置
            this.picWjmm.SetBounds(20, 250, 50, 20);
            this.picWjmm.Click += new System.EventHandler(this.picWjmm_Click);
            this.picSqzn.SetBounds(80, 250, 50, 20);
            this.picSqzn.Click += new System.EventHandler(this.picSqzn_Click);
            this.picZxkf.SetBounds(140, 250, 50, 20);
            this.picZxkf.Click += new System.EventHandler(this.picZxkf_Click);
            this.picCjwt.SetBounds(200, 250, 50, 20);
            this.picCjwt.Click += new System.EventHandler(this.picCjwt_Click);
            this.picYnjd.SetBounds(260, 250, 50, 20);
            this.picYnjd.Click += new System.EventHandler(this.picYnjd_Click);
            this.picXtsz.BackColor = System.Drawing.Color.LightGray;
            this.picXtsz.SetBounds(320, 250, 60, 20);
            this.picXtsz.Click += new System.EventHandler(this.picXtsz_Click);
            foreach (System.Windows.Forms.PictureBox link in new[] { this.picWjmm, this.picSqzn, this.picZxkf, this.picCjwt, this.picYnjd })
            {
                link.BackColor = System.Drawing.Color.Gainsboro;
            }
            // 登录报文由隐藏的浏览器提交
            this.webBrowser1.SetBounds(0, 0, 1, 1);
            this.webBrowser1.Visible = false;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 定时释放内存
            this.timer1.Interval = 60000;
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            boosterService.timer = this.timer1;
            // FrmLogin
            this.ClientSize = new System.Drawing.Size(400, 290);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "登录";
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.picGnys, this.picGnck, this.picTop, this.txtSh, this.txtDm, this.txtMm, this.chkJzmm, this.picDl, this.picQx, this.cProgress, this.picWjmm, this.picSqzn, this.picZxkf, this.picCjwt, this.picYnjd, this.picXtsz, this.webBrowser1 });
            this.Load += new System.EventHandler(this.FrmLogin_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmLogin_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
