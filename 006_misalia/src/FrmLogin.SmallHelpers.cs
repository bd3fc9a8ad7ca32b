/*
 * Small helpers of the login form: opening a link in the default browser, stopping the login
 * timeout and ending the process.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace misalia
{
    public partial class FrmLogin : Form
    {
        /// <summary>
        /// 用默认浏览器打开链接
        /// </summary>
        private void OpenUrl(string strUrl)
        {
            if (strUrl != null && strUrl.Trim().Length != 0)
            {
                Process.Start(strUrl.Trim());
            }
        }

        /// <summary>
        /// 停止登录超时提示
        /// </summary>
        private void StopNotifyMessage()
        {
            timerLogin.Stop();
        }

        /// <summary>
        /// 结束进程
        /// </summary>
        private void ControlMaxNoFocus(int exitCode)
        {
            Environment.Exit(exitCode);
        }
    }
}
