/*
 * Hosts the service's web page inside a borderless fixed-size window and manages how that window
 * closes, minimizes and logs out. On load, the serialized parameters passed to the constructor are
 * turned into res. Three of their values are base64-encoded onto the main URL, and the envelope
 * is posted there as JSON in the request body. Whether a close request ends the program, hides the
 * window for logout, or is ignored depends on zxhqhFlag and zxFlag. FormClosing reads those flags,
 * and the close, logout, minimize and tray handlers set them. The queue consumer fills msgQueue,
 * and GetMsg drains it one message per call into a tray balloon.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Drawing;
using System.Security.Permissions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using misalia.Card;
using log4net;
using Apache.NMS;

namespace misalia
{
    [ComVisible(true), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class FrmMain : Form
    {
        #region 定义变量

        /// <summary>
        /// Built identically in both constructors from ClsPublic's protocol and ClsAddress's service
        /// IP and port, and later extended by CalcSecondUrl.
        /// </summary>
        private string strMainUrl = "";//主网址
        private string strSecondUrl = "";//二级网址
        /// <summary>
        /// Only the two-argument constructor sets this, and FrmMain_Load deserializes it into res.
        /// </summary>
        private string msg;//消息
        private string copyright = "示例科技-税控保障服务系统";
        private string currentVersion = "V2.0";
        private string servicePhone = "400-000-0000";
        private string serviceWeb = "http://www.vendor.example";
        
        /// <summary>
        /// Holds the negated cursor position inside the title picture at mouse-down, so adding it
        /// to the screen cursor position gives the new window location.
        /// </summary>
        private Point mouseOff;//鼠标移动位置变量
        private bool leftFlag = false;//标签是否为左键

        private ClsResPara res = new ClsResPara();//开票保障接口信息
        /// <summary>
        /// Set true only by logout, which makes FormClosing skip SysClose.
        /// </summary>
        private bool zxFlag = false;
        /// <summary>
        /// Starts true, so FormClosing returns early on any close request until the close button
        /// clears it; minimizing and tray restore set it true again.
        /// </summary>
        private bool zxhqhFlag = true;

        private ClsAmqConsumer consumer;

        //MQ消息接收
        private Queue<string> msgQueue = new Queue<string>();
        private Thread msgThread;
        private bool isRunFlag = true;

        private Thread workThread;
        private static readonly ILog log = LogManager.GetLogger("MyLogger");

        private ITaxCardService cardService;

        // 自动上传发票
        private Thread uploadInvThread;
        private bool uploadInvStartFlag = false;
        private bool uploadInvRunningFlag = true;

        AutoResetEvent autoEvent = new AutoResetEvent(false);
        private bool IsNeedSuspend = false;

        private IContainer components;
        private Panel pnlBottom;
        private PictureBox picUKey;
        private Label lblBottom;
        private Button btnZxh;
        private Button btnGb;
        private Button btnSd;
        private PictureBox picTitle;
        private MyWebBrowser webBrowser1;
        private NotifyIcon notify;
        private System.Windows.Forms.Timer timerMsg;
        private RichTextBox richInput;
        private RichTextBox richOutput;
        private Button button1;
        private Button button2;

        #endregion

        #region 窗体构造
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();

            strMainUrl = ClsPublic.Pub_Protocol + "://" + ClsAddress.Zip + ":" + ClsAddress.Zport + "/INV/SP.aspx?Service=GetView_CK_YCDK";
        }

        /// <summary>
        /// 带参构造函数
        /// </summary>
        /// <param name="version">Version</param>
        /// <param name="message">Message</param>
        public FrmMain(string version, string message)
        {
            InitializeComponent();

            currentVersion = version;
            msg = message;

            strMainUrl = ClsPublic.Pub_Protocol + "://" + ClsAddress.Zip + ":" + ClsAddress.Zport + "/INV/SP.aspx?Service=GetView_CK_YCDK";
        }
        #endregion

        /// <summary>
        /// Asks for confirmation first; on Cancel nothing changes and the window stays open.
        /// </summary>
        private void SysClose()
        {
            int flag = 0;
            try
            {
                DialogResult result = MessageBox.Show("程序正在执行中，是否直接退出程序？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (result == DialogResult.OK)
                {
                    flag = 1;

                    // The browser is disposed and nulled before the windows are hidden and closed.
                    webBrowser1.Dispose(); webBrowser1 = null;

                    log.Info("开票保障税盾系统VM版退出");

                    // Clears the run flags that any loop checking isRunFlag or
                    // uploadInvRunningFlag watches.
                    isRunFlag = false;
                    uploadInvRunningFlag = false;

                    this.Hide();
                    this.zxhqhFlag = true;
                    this.Close();
                    Program.frmLogin.Dispose(); Program.frmLogin.Close();

                    ClsPublic.ProcessClose();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            finally
            {
                try
                {
                    // flag becomes 1 only after the user confirms, so a cancelled dialog or an
                    // earlier exception leaves the process running.
                    if (flag == 1)
                    {
                        Environment.Exit(0);

                        ClsPublic.ProcessClose();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                }
            }
        }


        #region 鼠标或键盘事件
        private void btnGb_Click(object sender, EventArgs e)
        {
            // Clearing both flags lets a later close request reach SysClose; SysClose itself sets
            // zxhqhFlag before it closes the window, so that FormClosing returns early.
            this.zxhqhFlag = false;
            this.zxFlag = false;

            SysClose();
        }

        private void btnZxh_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        //计算二级网址
        private string CalcSecondUrl()
        {
            // For example, jy_lsh "A1", qd_bs "2" and yxsj "3" are joined as "A1,2,3", encoded,
            // and appended as the Lsh_Qdbs_Yxsj query parameter.
            string s = CommonHelper.Base64UtfStringEncode(res.EnvelopInfo.jy_lsh + "," + res.EnvelopInfo.qd_bs + "," + res.EnvelopInfo.yxsj);
            string seconUrl = strMainUrl + "&Lsh_Qdbs_Yxsj=" + s;

            return seconUrl;
        }

        //导航出错时
        private void webBrowser1_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            WebControl.VramBlackOut(webBrowser1);
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            WebControl webCnt;
            string targetFrame;
            string htmltext;
            string htmltxt;
            string postData;
            string headers;
            ASCIIEncoding Encoding;
            byte[] encodeBytes;

            try
            {
                // Forces the window to 1024 by 714 whatever size the designer left.
                if (this.Width != 1024)
                {
                    this.Width = 1024;
                }

                if (this.Height != 714)
                {
                    this.Height = 714;
                }

                // Exposes this form to page script, which relies on the class being ComVisible.
                webBrowser1.ObjectForScripting = this;

                webCnt = new WebControl();
                webCnt.SetWebBrowserPara(webBrowser1);

                res = ClsJsonTools.JsonToObject(msg);

                strSecondUrl = CalcSecondUrl();

                log.Info("保障二级网址" + strSecondUrl);

                // The envelope, as JSON, becomes the POST body; ASCIIEncoding turns any non-ASCII
                // character into '?'.
                htmltxt = ClsJsonTools.ObjectToJson(ClsPublic.Pub_Envelop);
                targetFrame = null;
                htmltext = "" + htmltxt;
                postData = htmltext;
                headers = "";

                Encoding = new ASCIIEncoding();
                encodeBytes = Encoding.GetBytes(postData);

                log.Info("" + htmltext);

                // A null target frame loads into this browser, and the empty header string adds no
                // extra headers.
                webBrowser1.Navigate(strSecondUrl, targetFrame, encodeBytes, headers);

                lblBottom.Text = copyright + " 保障版" + currentVersion + "　" + servicePhone + "　" + serviceWeb;

                StartMQ();

                Application.DoEvents();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }
        #endregion

        #region 滚动窗口
        private void webBrowser1_NewWindow(object sender, CancelEventArgs e)
        {
            // Cancelling stops the page from opening new windows.
            e.Cancel = true;
        }

        private void picTitle_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.leftFlag = true;
                // For example, pressing at (30,10) stores (-30,-10); with the cursor later at
                // screen (500,300), MouseMove puts the window at (470,290).
                this.mouseOff = new Point(-e.X, -e.Y);
            }
        }

        private void picTitle_MouseMove(object sender, MouseEventArgs e)
        {
            Point mouseSet;
            if (this.leftFlag)
            {
                mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);
                Location = mouseSet;
            }
        }

        private void picTitle_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;
            }
        }
        #endregion

        #region 登录注销
        private void btnSd_Click(object sender, EventArgs e)
        {
            try
            {
                // Choosing Cancel returns with all flags unchanged.
                DialogResult result = MessageBox.Show("返回后程序仍在执行，是否确认注销账户？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                if (result != DialogResult.OK)
                {
                    return;
                }

                // With zxFlag true and zxhqhFlag false, FormClosing cancels without calling
                // SysClose, so the form is only hidden while the login form is shown.
                zxhqhFlag = false;
                zxFlag = true;

                isRunFlag = false;

                log.Info("");

                if (consumer != null)
                {
                    consumer.Stop();
                }

                Program.frmLogin.Visible = true;

                this.Close();
                this.Hide();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close request is cancelled; the program ends only through Environment.Exit in
            // SysClose.
            e.Cancel = true;

            if (this.zxhqhFlag) return;

            if (zxFlag == false)
            {
                SysClose();
            }
        }
        #endregion

        private void webBrowser1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            try
            {
                // Browser shortcuts are enabled only for Ctrl+C and Ctrl+V and re-evaluated on
                // each key, so every other shortcut stays disabled.
                if (e.Control && ((e.KeyCode == Keys.C) || (e.KeyCode == Keys.V)))
                {
                    webBrowser1.WebBrowserShortcutsEnabled = true;
                }
                else
                {
                    webBrowser1.WebBrowserShortcutsEnabled = false;
                }
            }
            catch (Exception)
            {
                webBrowser1.WebBrowserShortcutsEnabled = false;
            }
        }

        private void FrmMain_SizeChanged(object sender, EventArgs e)
        {
            // Once minimized, the window leaves the taskbar and can only be brought back by
            // double-clicking the tray icon.
            if (this.WindowState == FormWindowState.Minimized)
            {
                zxhqhFlag = true;
                this.ShowInTaskbar = false;
            }
        }

        private void notify_DoubleClick(object sender, EventArgs e)
        {
            // Restoring from minimized also puts the window back on the taskbar.
            if (this.WindowState == FormWindowState.Minimized)
            {
                zxhqhFlag = true;
                this.Show();
                WindowState = FormWindowState.Normal;
                this.ShowInTaskbar = true;
            }
            else
            {
                this.Show();
            }
        }

        private void StartMQ()
        {
            // The consumer receives the same queue instance that GetMsg reads.
            consumer = new ClsAmqConsumer(msgQueue);
            consumer.Begin();
        }

        private void GetMsg()
        {
            string str = "";
            try
            {
                // Shows at most one queued message per call, as a balloon with a 1000 ms timeout
                // hint.
                Application.DoEvents();
                if (msgQueue.Count > 0)
                {
                    lock (msgQueue)
                    {
                        str = msgQueue.Dequeue();
                    }

                    notify.ShowBalloonTip(1000, "开票保障提示", str, ToolTipIcon.Info);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }
    }
}
