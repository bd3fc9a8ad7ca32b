/*
 * Handles login and self-update for FrmLogin. sysLogin checks the three text boxes txtSh, txtDm
 * and txtMm and stores their trimmed values on ClsTaxpayer. It then posts the built request to the
 * first URL through webBrowser1 and starts timerLogin. CheckUpdate asks an update service whether
 * a forced new version exists, fetches its file list and writes it to a dated file beside the
 * program. Unless IsLogin has been set by a login attempt, it then starts Update.exe and ends the
 * process, with both network exchanges going through PostNet. The picTop mouse handlers share
 * leftFlag and mouseOff so the user can drag the borderless form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using DevComponents.DotNetBar;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using System.Diagnostics;

namespace misalia
{
    /// <summary>
    /// 户口登入
    /// </summary>
    public partial class FrmLogin : Form
    {
        #region timer1_Tick(object sender, EventArgs e)主程序释放内存
        /// <summary>
        /// Periodic memory trim: a full collection first, then SetProcessWorkingSetSize with -1 for
        /// both sizes, which asks Windows to trim as much of the process working set as it can. Any
        /// failure is ignored so the timer keeps ticking.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                GC.Collect();
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region sysLogin()登录验证
        /// <summary>
        /// The boxes are checked in the order txtSh, txtDm, txtMm. The first one that is empty
        /// after trimming gets a message and focus, and nothing is sent. Only when all three are
        /// filled is IsLogin set, which later stops CheckUpdate from launching the updater.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void sysLogin()
        {
            string postData = "";
            byte[] postDataBytes;
            try
            {
                log.Info("开始登录.....");
                if (String.IsNullOrEmpty(txtSh.Text.Trim()))
                {
                    MessageBox.Show("请输入税号。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    txtSh.Focus();
                    return;
                }
                else if (String.IsNullOrEmpty(txtDm.Text.Trim()))
                {
                    MessageBox.Show("请输入代码。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    txtDm.Focus();
                    return;
                }
                else if (String.IsNullOrEmpty(txtMm.Text.Trim()))
                {
                    MessageBox.Show("请输入密码。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    txtMm.Focus();
                    return;
                }
                IsLogin = true;
                cProgress.Visible = true;
                cProgress.IsRunning = true;

                // The values go onto ClsTaxpayer before BuildReqPara runs; CheckUpdate calls
                // BuildReqPara as well.
                ClsTaxpayer.Sh = txtSh.Text.Trim();
                ClsTaxpayer.Pass = txtMm.Text.Trim();
                ClsTaxpayer.StrKPRDM = txtDm.Text.Trim();
                String loginJson = ClsPackage.BuildReqPara();

                strFirstUrl = GetFirstUrl();
                log.Info("readFirstUrl:" + strFirstUrl);
                postData = "data=" + loginJson;
                String headers = "Content-Type: application/x-www-form-urlencoded";
                ASCIIEncoding encoding = new ASCIIEncoding();
                // ASCIIEncoding replaces any character outside 0–127 with '?', so the posted body
                // carries only ASCII bytes.
                postDataBytes = encoding.GetBytes(postData);
                // Passing a byte body and a header string makes the browser control send a
                // form-encoded POST instead of a GET.
                webBrowser1.Navigate(strFirstUrl, null, postDataBytes, headers);

                // With AutoReset true the timer fires every 10 000 ms until it is stopped; Start
                // and Enabled = true both switch it on. Exceptions here, as elsewhere in this
                // method, are only logged.
                timerLogin.AutoReset = true;
                this.timerLogin.Interval = 10000;//设置计时时间  
                timerLogin.Start();
                this.timerLogin.Enabled = true; //启动计时器  
            }
            catch (Exception ee)
            {
                log.Error(ClsPublic.FormatException(ee));
            }
        }
        #endregion

        #region picTop_MouseMove鼠标移动事件
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void picTop_MouseMove(object sender, MouseEventArgs e)
        {
            Point mouseSet;
            if (leftFlag)
            {
                mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);
                Location = mouseSet;
            }
        }
        #endregion
        #region picTop_MouseUp鼠标松开事件
        /// <summary>
        /// Releasing the button ends a drag begun in picTop_MouseDown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void picTop_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;
            }
        }
        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void picDl_Click(object sender, EventArgs e)
        {
            sysLogin();
        }

        #region picTop_MouseDown(object sender, MouseEventArgs e)鼠标左键按下
        /// <summary>
        /// Stores the negated press position inside picTop; picTop_MouseMove adds it to the screen
        /// cursor position to get the new form Location. Pressing at (30, 10) and moving the cursor
        /// to screen (500, 300) puts the form at (470, 290). Only the left button starts a drag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void picTop_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseOff = new Point(-e.X, -e.Y);
                leftFlag = true;
            }
        }
        #endregion

        #region CheckUpdate()版本检查及更新
        /// <summary>
        /// The steps run in a fixed order: version decision, file list, update file, then launcher.
        /// The same "data=" body is posted to both the version URL and the file-list URL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CheckUpdate()
        {
            try
            {
                GC.Collect();
                // A config value that Convert.ToInt32 reads as 0 turns the check off. A value it
                // cannot parse throws FormatException, which the filtered catch does not take, so
                // it leaves this method, as does any exception other than WebException or
                // SerializationException.
                int autoUpdate = Convert.ToInt32(ClsPublic.xmlAdaptor.GetElementValue("配置Pub_Address/SecurityLogonUrl", "ThunderPhoenix").Trim());
                if (autoUpdate == 0)
                {
                    return;
                }

                #region 调用Web Service做版本检查
                String reqData = ClsPackage.BuildReqPara();
                string reqUpdateUrl = GetUpdateUrl();
                log.Info("reqUrl:" + reqUpdateUrl);
                String updateReq = "data=" + reqData;
                log.Info("updateReq:" + updateReq);
                String updateRes = PostNet(reqUpdateUrl, updateReq);
                log.Info("updateRes:" + updateRes);

                ClsResUpdatePara resPara = FormatUpdateRes(updateRes);

                if (!IsNeedUpdate(resPara))
                {
                    return;
                }
                #endregion

                #region 文件列表下载
                // newVersion is the server's version number; it becomes the first field of the
                // update file and the folder part of every entry.
                String newVersion = resPara.PackageInfo.Data.Dqbbh;
                //版本库URL
                string reqUrl = GetUpdateFileUrl();
                log.Info("reqUrl:" + reqUrl);
                log.Info("fileReq:" + updateReq);
                String fileRes = PostNet(reqUrl, updateReq);
                log.Info("fileRes:" + fileRes);
                ClsResFilePara fileResPara = FormatFileRes(fileRes);
                List<ClsFileData> fileList = fileResPara.PackageInfo.Data;
                //构建文件组
                Dictionary<String, String> updateFileList = new Dictionary<String, String>();
                for (int i = 0; i < fileList.Count; i++)
                {
                    // Dictionary.Add throws ArgumentException when two entries share a Gxwjmc, and
                    // that exception is not caught here. An empty list still yields a file holding
                    // just the version.
                    updateFileList.Add(fileList[i].Gxwjmc, newVersion);
                }
                //构建文件
                if (!BuildUpdateFile(newVersion, updateFileList))
                {
                    MessageBox.Show("工具箱自动更新文件生成错误，请以管理员身份运行重启车证宝工具箱。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // Once a login has started, the update file is still written, but Update.exe is
                // not launched and the form stays open.
                if (IsLogin)
                {
                    return;
                }
                IsExitFlag = false;
                // Update.exe is looked for in the startup folder. IsExitFlag is cleared first, and
                // SysCloseWithUpdate then ends this process.
                Process.Start(Path.Combine(Application.StartupPath, "Update.exe"));
                SysCloseWithUpdate();
                #endregion
            }
            catch (Exception e) when (e is WebException || e is System.Runtime.Serialization.SerializationException)
            {
                log.Error("工具箱升级失败: " + e.ToString());
            }
        }
        #endregion

        #region IsNeedUpdate(ClsResUpdatePara resPara)版本决策
        /// <summary>
        /// 取得版本号，如果与URL读出版本不同则启用更新
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Boolean IsNeedUpdate(ClsResUpdatePara resPara)
        {
            // Returns true only when the response exists, its Code is "00", its Dqbbh differs from
            // the local version field, and Qzsj_bz is "1". A local "1.0" against a server "1.1"
            // with Qzsj_bz "0" gives false, so non-forced versions are skipped. Any exception
            // while reading the nested objects, such as a null PackageInfo, is logged and also
            // gives false.
            try
            {
                if (resPara == null)
                {
                    log.Info("工具箱升级返回结果为空");
                    return false;
                }
                else if (resPara.PackageInfo.Code != "00")
                {
                    return false;
                }
                else if (version == resPara.PackageInfo.Data.Dqbbh)
                {
                    return false;
                }
                else if (resPara.PackageInfo.Data.Qzsj_bz == "1")
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                log.Error("工具箱自动更新文件解析错误（文件不合法）：" + e.ToString());
                return false;
            }
        }
        #endregion

        #region BuildUpdateFile(string version, Dictionary<String, String> list)生成升级文件
        /// <summary>
        /// Writes the update description in GB2312 to update_ plus today's date in yyyy-MM-dd form
        /// plus .log, in the startup folder. FileMode.Create replaces a file already written the
        /// same day. Returns false when writing throws or the file is missing afterwards.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool BuildUpdateFile(string version, Dictionary<String, String> list)
        {
            FileStream stream = null;
            StreamWriter sw = null;
            try
            {
                String path = Application.StartupPath
                    + "\\update_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                String fileUpdateContent = version + "@";
                foreach (String key in list.Keys)
                {
                    fileUpdateContent += list[key] + "/" + key + "#" + key + "@";
                }
                fileUpdateContent = fileUpdateContent.Substring(0, fileUpdateContent.Length - 1);
                stream = new FileStream(path, FileMode.Create);
                sw = new StreamWriter(stream, Encoding.GetEncoding("gb2312"));
                sw.Write(fileUpdateContent);
                sw.Flush();
                if (!File.Exists(path))
                {
                    log.Info("下载文件生成错误：" + path + " 不存在");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return false;
            }
            finally
            {
                // Close errors are logged, not rethrown, so the value returned from the try or
                // catch block stands.
                try
                {
                    sw.Close();
                    stream.Close();
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                }
            }
        }
        #endregion

        #region PostNet(string url, string req)网络连接
        /// <summary>
        /// Sends req as an ASCII form-encoded POST with the current Windows credentials and reads
        /// the whole reply. A WebException is logged and the method returns the empty string it
        /// started with; other exceptions reach the caller. Errors during cleanup in the finally
        /// block are swallowed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private String PostNet(String url, String req)
        {
            WebRequest webRequest = null;
            Stream responseStream = null;
            String str = "";
            WebResponse webResponse = null;
            try
            {
                webRequest = WebRequest.Create(url);                //创建Web访问对象
                webRequest.Credentials = CredentialCache.DefaultCredentials;

                webRequest.Method = "POST";                     //登录URL需要Post数据，下载只需要get

                //定义发送Post请求的数据。  
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] data = encoding.GetBytes(req);
                webRequest.ContentType = "application/x-www-form-urlencoded";  //这个一定要写  
                webRequest.ContentLength = data.Length;
                responseStream = webRequest.GetRequestStream();
                responseStream.Write(data, 0, data.Length);
                responseStream.Close();
                //接收文件返回的信息成字符串  
                webResponse = webRequest.GetResponse();
                // The reply is decoded as UTF-8 whatever charset the server declares.
                str = new StreamReader(webResponse.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd();
                webRequest.GetResponse().Close();
            }
            catch (WebException e)
            {
                log.Error("Post请求连接失败" + e.ToString());
            }
            finally
            {
                try
                {
                    responseStream.Close();
                }
                catch (Exception) { }
                try
                {
                    webRequest.GetResponse().Close();
                }
                catch (Exception) { }
            }
            return str;
        }
        #endregion

        #region SysCloseWithUpdate更新成功
        /// <summary>
        /// Stops boosterService, then closes and disposes the form and asks the message loop to
        /// exit. The finally block then calls Environment.Exit(0), so the process ends with code 0
        /// even when one of those steps threw.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SysCloseWithUpdate()
        {
            try
            {
                boosterService.stop();
                log.Info("关闭工具箱 （本地更新检查后更新）");
                this.Close();
                this.Dispose();
                Application.Exit();
            }
            catch (Exception e)
            {
                log.Error(ClsPublic.FormatException(e));
            }
            finally
            {
                try
                {
                    Environment.Exit(0);
                    Application.Exit();
                }
                catch (Exception r)
                {
                    log.Error(ClsPublic.FormatException(r));
                }
            }
        }
        #endregion
        /// <summary>
        /// Lets txtDm accept only digits plus the control codes 8 (Backspace), 1 (Ctrl+A), 3
        /// (Ctrl+C) and 22 (Ctrl+V). Any other key is marked Handled so it never reaches the box.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void txtDm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar))
            {
                return;
            }
            else if (e.KeyChar == 8)
            {
                return;
            }
            else if (e.KeyChar == 1)
            {
                return;
            }
            else if (e.KeyChar == 3)
            {
                return;
            }
            else if (e.KeyChar == 22)
            {
                return;
            }
            else
            {
                e.Handled = true;
            }
        }
    }

}
