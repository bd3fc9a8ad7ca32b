/*
 * Drives the login window from load to exit. On load it resets the shared login fields, restores
 * saved settings, places the caret, exposes the form to the embedded browser's script, wires the
 * login timeout and starts the update check on its own thread. A login result reaches CheckResult,
 * which opens FrmMain when code is "M000" and shows message otherwise. SysClose asks before
 * exiting, and only after confirmation does it stop the notifier and the update thread and close
 * the form.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using DevComponents.DotNetBar.Controls;
using DevComponents.DotNetBar;
using System.Runtime.ExceptionServices;
using System.Security;

namespace misalia
{
    #region 登录界面

    [ComVisible(true), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class FrmLogin : Form
    {
        /// <summary>
        /// SetLastError = true keeps the Win32 error code available through
        /// Marshal.GetLastWin32Error when this call returns false.
        /// </summary>
        [DllImport( "KERNEL32.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError = true)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        #region 变量定义

        string strMainUrl;
        /// <summary>
        /// Shared by the URL builders below, each of which overwrites strMainUrl as a side effect.
        /// </summary>
        string strFirstUrl;
        //登录返回码
        string code;
        //登录返回信息
        string data;
        //如果错误，返回错误信息
        string message;
        //版权信息
        string copyright;
        //系统版本
        string version;
        //服务电话
        string servicePhone;
        //官网地址
        string serviceWeb;        
        //登录超时处理
        System.Timers.Timer timerLogin = new System.Timers.Timer(15000);        
        /// <summary>
        /// Set when the left button goes down on picTop and read while the mouse moves, to drag the window.
        /// </summary>
        private Point mouseOff;//鼠标移动位置变量
        private bool leftFlag;//标签是否为左键
        //更新检测线程
        private Thread thread;
        //登录标志
        private bool IsLogin = false;
        //退出系统标志
        private bool IsExitFlag=true;
        //日志
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #region 窗体控件

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox picQx;
        private System.Windows.Forms.TextBox txtMm;
        private System.Windows.Forms.CheckBox chkJzmm;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.TextBox txtDm;
        private System.Windows.Forms.PictureBox picZxkf;
        private System.Windows.Forms.PictureBox picCjwt;
        private System.Windows.Forms.PictureBox picYnjd;
        private System.Windows.Forms.PictureBox picXtsz;
        private System.Windows.Forms.PictureBox picWjmm;
        internal DevComponents.DotNetBar.Controls.CircularProgress cProgress;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.PictureBox picGnck;
        private System.Windows.Forms.PictureBox picGnys;
        private System.Windows.Forms.PictureBox picDl;
        private System.Windows.Forms.TextBox txtSh;
        private System.Windows.Forms.PictureBox picTop;
        
        #endregion

        #endregion

        #region 构造

        /// <summary>
        /// Every text field is given its starting value before InitializeComponent builds the
        /// controls. code starts as "M102005", so CheckResult takes the error branch until code is
        /// set to "M000".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FrmLogin()
        {
            //联系电话
            servicePhone = "ADMIN_PHONE";
            //官网
            serviceWeb = "WEBURL";
            //系统首页
            strMainUrl = "";
            strFirstUrl = "";
            //返回码
            code = "M102005";
            //返回数据
            data = "";
            //错误信息
            message = "";
            //版权信息
            copyright = "COPYRIGHT";
            //系统版本
            version = "";
            InitializeComponent();
        }

        #endregion

        #region 设置登录模式
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetLoginPara()
        {
            try
            {
                // If read returns null, Trim throws; the catch below logs it and InitField,
                // GetXmlConfig and the caret move are all skipped.
                ClsPublic.Pub_BeginningPhrase = ClsPublic.xmlAdaptor.GetElementValue("配置Pub_Address/LoginPara", "BeginningPhrase").Trim();
                InitField();
                GetXmlConfig();
                // A saved login name puts the caret in txtMm. With no saved name it goes to txtDm,
                // so the user starts on the first empty field.
                if (this.txtDm.Text.Length > 0)
                {
                    MoveCurorLast(this.txtMm);
                }
                else
                {                    
                    MoveCurorLast(this.txtDm);
                }               
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(ex.ToString());
            }
        }
        #endregion

        #region 窗体加载

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FrmLogin_Load(object sender, EventArgs e)
        {
            try
            {
                // The progress spinner stays hidden until a login attempt shows it again.
                this.cProgress.IsRunning = false;
                this.cProgress.Visible = false;
                // The caret is placed again after SetLoginPara returns, so it ends up in the right
                // field even if SetLoginPara stopped early on an exception.
                SetLoginPara();
                if (this.txtDm.Text.Length > 0)
                {
                    MoveCurorLast(this.txtMm);
                }
                else
                {
                    MoveCurorLast(this.txtDm);
                }
                // WebBrowser accepts an ObjectForScripting only from a COM-visible class, which is
                // why the class carries ComVisible(true).
                this.webBrowser1.ObjectForScripting = this;
                WebControl webControl = new WebControl();
                webControl.SetWebBrowserPara(this.webBrowser1);
                this.toolTip1.SetToolTip(this.picQx, ClsPublic.CPMSG0067);
                this.toolTip1.SetToolTip(this.picDl, ClsPublic.CPMSG0066);
                this.toolTip1.SetToolTip(this.picGnck, ClsPublic.CPMSG0064);
                this.toolTip1.SetToolTip(this.picGnys, ClsPublic.CPMSG0063);
                // System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI
                // thread.
                this.timerLogin.Elapsed += new System.Timers.ElapsedEventHandler(LoginElapsed);
                // New threads are foreground by default, so this one can keep the process running
                // until it ends or StopThread aborts it.
                this.thread = new Thread(new ThreadStart(CheckUpdate));
                this.thread.Start();
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(ex.ToString());
            }
        }
        #endregion        

        #region 停止线程

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StopThread()
        {
            try
            {
                // Does nothing if the thread was never created or has already finished. Any
                // exception from Abort is swallowed.
                if (thread != null)
                {
                    if (thread.IsAlive == true)
                    {
                        thread.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
        
        #region url
        /// <summary>
        /// 获取登录url
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetFirstUrl()
        {
            string url;
            strMainUrl = ClsPublic.Pub_Protocol + "://" + ClsAddress.Zip + ":" + ClsAddress.Zport;
            url = (string)strMainUrl.Clone();
            return url;
        }

        /// <summary>
        /// 获取检测更新url
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetUpdateUrl()
        {
            string url;
            strMainUrl = ClsPublic.Pub_Protocol + "://" + ClsAddress.Zip + ":" + ClsAddress.Zport;
            url = (string)strMainUrl.Clone();
            return url;
        }

        /// <summary>
        /// 获取更新文件url
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetUpdateFileUrl()
        {
            string url;
            strMainUrl = ClsPublic.Pub_Protocol + "://" + ClsAddress.Zip + ":" + ClsAddress.Zport;
            url = (string)strMainUrl.Clone();
            return url;
        }
        
        #endregion

        #region 将文本光标移至文本框末尾

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MoveCurorLast(TextBox sender)
        {
            this.ActiveControl = sender;
            // Selecting zero characters at TextLength puts the caret after the last character. For
            // "abc" the caret goes to index 3.
            sender.Select(sender.TextLength, 0);
            sender.Focus();
        }
        #endregion        

        #region 系统关闭事件

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SysClose()
        {
            int Flag=0;
            try
            {
                // When IsExitFlag is false, the form closes without asking. It starts as true.
                if (!IsExitFlag)
                {
                    return;
                }
                DialogResult dr;
                dr = MessageBox.Show(ClsPublic.CPMSG0067, ClsPublic.CPMSG0078, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.OK)
                {
                    // Flag is set before the cleanup steps, so the finally block still runs
                    // ControlMaxNoFocus(0) even if one of them throws.
                    Flag = 1;   
                    StopNotifyMessage();
                    StopThread();
                    log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType).Info(ClsPublic.CPMSG0071);
                    // Hide runs before Close so the window disappears before the form is disposed.
                    this.Hide();
                    IsExitFlag = false;
                    this.Close();
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(ex.ToString());
            }
            finally
            {
                try
                {
                    if (Flag == 1)
                    {
                        ControlMaxNoFocus(0);                        
                        GC.Collect();
                    }
                }
                catch (Exception ex)
                {
                    log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(ex.ToString());
                }
            }
        }        

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void picQx_Click(object sender, EventArgs e)
        {
            SysClose();
        }
        #endregion

        #region 操作结果判断

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckResult(string res)
        {
            Form frm=null;
            try
            {
                this.cProgress.Visible = false;
                this.cProgress.IsRunning = false;
                // Only "M000" counts as success. Any other code shows the server's message and
                // leaves the login form open.
                if (this.code == "M000")
                {
                    // Settings are saved before FrmMain opens. The login form is only hidden, not
                    // closed, so it stays alive behind the main window.
                    SaveXmlConfig();
                    log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Info(string.Format("code={0}&data={1}", this.code, this.data));
                    frm = new FrmMain(version, res);
                    this.Hide();
                    frm.Show();
                }
                else
                {
                    MessageBox.Show(this.message, ClsPublic.CPMSG0004, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(ex.ToString());
            }
        }

        #endregion

        #region 登录超时处理


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoginElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Calling Stop and clearing Enabled both turn off the timer, so Elapsed does not
                // fire again.
                timerLogin.Stop();
                timerLogin.Enabled = false;
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new ElapsedEventHandler(LoginElapsed), sender, e);
                    return;
                }
                this.cProgress.Visible = false;
                MessageBox.Show("服务器处理超时，请稍后再试！", ClsPublic.CPMSG0004, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(ex.ToString());
            }
        }

        #endregion
        
        #region 初始化全局

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitField()
        {
            // Clears the shared code and data left over from an earlier attempt before new
            // settings are read.
            ClsPublic.Pub_Code = "";
            ClsPublic.Pub_Data = "";
        }
        
        #endregion

        #region 保存配置
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveXmlConfig()
        {
            try
            {
                // The path is built from Application.StartupPath, so config.ini is always beside
                // the executable.
                ClsIniUtil iniUtil = new ClsIniUtil(Application.StartupPath + @"\config.ini");
                // Both branches save the code and the unit code where GetXmlConfig reads them.
                // The checkbox decides whether the password is kept, and what goes under
                // AUTOLOGIN: an empty string when checked, the Base64 form of "True" when
                // unchecked.
                iniUtil.writeDictStr("登录配置", "记住密码", this.chkJzmm.Checked ? "是" : "否");
                iniUtil.writeDictStr("登录配置", "密码", this.chkJzmm.Checked ? CommonHelper.Base64UtfStringEncode(this.txtMm.Text) : "");
                if (this.chkJzmm.Checked)
                {
                    iniUtil.writeDictStr("登录配置", "URL", this.txtDm.Text);
                    iniUtil.writeDictStr("登录配置", "单位代码", this.txtSh.Text);
                    XMLHelper.AddReg("AUTOLOGIN", "");
                }
                else
                {
                    XMLHelper.AddReg("AUTOLOGIN", CommonHelper.Base64UtfStringEncode("True"));
                    iniUtil.writeDictStr("登录配置", "URL", this.txtDm.Text);
                    iniUtil.writeDictStr("登录配置", "单位代码", this.txtSh.Text);
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(ex.ToString());
            }
        }

        #endregion
    }

    #endregion
}
