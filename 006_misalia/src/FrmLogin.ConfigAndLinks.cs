/*
 * Login form logic for loading saved settings, decoding server replies and handling the form's
 * link and button clicks. GetXmlConfig fills the login fields from config.ini and reads the
 * version from AppConfig.xml. When the browser control finishes loading the check response, the
 * handler stops the login timer and base64-decodes the page text. It then strips the response
 * header, footer and newlines, and parses the JSON into typed objects. It stores the code, data,
 * message and envelope fields before passing the cleaned JSON on to CheckResult. The picture click
 * handlers build portal URLs for OpenUrl, minimize the form, open settings or shut the program
 * down.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Timers;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using DevComponents.DotNetBar;
using log4net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;


namespace misalia
{
    public partial class FrmLogin : Form
    {
        /// <summary>
        /// 读取xml配置文件
        /// </summary>
        private void GetXmlConfig()
        {
            // Any failure while reading the ini or XML file is logged and swallowed, so the fields
            // and version keep whatever values they already had.
            try
            {
                string rememberPassword;
                ClsIniUtil clsIniUtil = new ClsIniUtil(Application.StartupPath + @"\config.ini");

                rememberPassword = clsIniUtil.IniReadValue("登录配置", "记住密码");
                // Only the exact value "是" checks the box; any other returned value leaves it
                // unchecked.
                if (rememberPassword == "是")
                {
                    chkJzmm.Checked = true;
                }
                else
                {
                    chkJzmm.Checked = false;
                }
                // Saved credentials are restored only when remember-password is on; the password
                // is stored base64-encoded and is decoded as UTF-8.
                if (chkJzmm.Checked)
                {
                    txtSh.Text = clsIniUtil.IniReadValue("登录配置", "单位代码");
                    txtMm.Text = DecodeBase64(clsIniUtil.IniReadValue("登录配置", "密码"));
                    txtDm.Text = clsIniUtil.IniReadValue("登录配置", "URL");
                }

                // If the root has no SysVersion element, Element returns null and reading Value
                // throws, which the catch below logs.
                version = System.Xml.Linq.XDocument.Load(Application.StartupPath + @"\AppConfig.xml").Root.Element("SysVersion").Value;
                
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// 指定字符编码进行解码
        /// </summary>
        /// <param name="encode">字符编码 以Unicode格式需要传英文的UnicodeEncoding</param>
        /// <param name="result">待解码的base 64格式字符串</param>
        /// <returns></returns>
        public string DecodeBase64(Encoding encode, string result)
        {
            string decode = "";
            byte[] bytes;
            // This conversion sits outside the try, so malformed base64 throws FormatException to
            // the caller. Only a GetString failure falls back to returning the input unchanged.
            // Example: "aGk=" with UTF-8 decodes to "hi".
            bytes = Convert.FromBase64String(result);
            try
            {
                decode = encode.GetString(bytes);
            }
            catch
            {
                decode = result;
            }
            return decode;
        }
        /// <summary>
        /// base 64 解码 采用UTF8字符编码
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public string DecodeBase64(string result)
        {
            return DecodeBase64(Encoding.UTF8, result);
        }
        /// <summary>
        /// 解码升级包返回参数
        /// </summary>
        /// <param name="retStr">After decrypting the string returned by the server</param>
        /// <returns></returns>
        private ClsResUpdatePara FormatUpdateRes(string retStr)
        {
            ClsResUpdatePara ret;
            // The header and footer markers and all newlines are removed before parsing. For
            // example, header + "{...}\n" + footer becomes "{...}".
            retStr = retStr.Replace(ClsPublic.Pub_ResHeader, "");
            retStr = retStr.Replace(ClsPublic.Pub_ResFooter, "");
            retStr = retStr.Replace("\n", "");//把加在返回参数报文头和报文尾去掉
            ret = new ClsResUpdatePara();
            ret = DeserializeJson<ClsResUpdatePara>(retStr);//解析出返回的Json字符串
            return ret;
        }


        /// <summary>
        /// 解码文件返回参数
        /// </summary>
        /// <param name="retStr">After decrypting the string returned by the server</param>
        /// <returns></returns>
        private ClsResFilePara FormatFileRes(string retStr)
        {
            ClsResFilePara ret;
            // Uses the same cleanup as FormatUpdateRes, but targets the file-response type.
            retStr = retStr.Replace(ClsPublic.Pub_ResHeader, "");
            retStr = retStr.Replace(ClsPublic.Pub_ResFooter, "");
            retStr = retStr.Replace("\n", "");//把加在返回参数报文头和报文尾去掉
            ret = new ClsResFilePara();
            ret = DeserializeJson<ClsResFilePara>(retStr);//解析出返回的Json字符串
            return ret;
        }

        /// <summary>
        /// 将Json字符串解析为指定类型
        /// </summary>
        private static T DeserializeJson<T>(string json)
        {
            // The JSON text is turned into UTF-8 bytes in memory so that
            // DataContractJsonSerializer can read it as a stream; malformed JSON throws.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // The timer is stopped first so the login-timeout handler cannot fire while the
                // response is being processed.
                timerLogin.Stop();//关闭登录超时判断
                timerLogin.Enabled = false;
                string encodedText;
                ClsResPara retObject;
                
                
                encodedText = webBrowser1.DocumentText; //提取网络返回字符串
                log.Info("zdmURL" + encodedText);
                
                // Decoding has to come first, because the header and footer markers are only
                // visible in the decoded text.
                string reData = DecodeBase64(encodedText); //将提取字符解码base64得到需要的JSon数据
                reData = reData.Replace( ClsPublic.Pub_ResHeader, "" );
                reData = reData.Replace( ClsPublic.Pub_ResFooter, "" );  // 2022年9月 报文尾经化成换行  此处去掉报文尾
                reData = reData.Replace( "\n", "" );                    // 去掉ff报文外的换行等空行
                log.Info("/check方法﹣响应" + reData);

                retObject = new ClsResPara();
                retObject = DeserializeJson<ClsResPara>(reData); //将Json数据解析ClsResPara类型数据
                // PackageInfo is dereferenced without a check, so if it is missing, control goes
                // to the catch below.
                if (retObject != null)
                {
                    //保存Envelop
                    ClsPublic.Pub_Envelop = retObject.EnvelopInfo;
                    // These fields hold the reply for CheckResult and the rest of the form.
                    code = retObject.PackageInfo.Code;
                    data = retObject.PackageInfo.Data;
                    message = retObject.PackageInfo.Message;
                    log.Info("验证码﹣响应" + code);

                    // CheckResult receives the cleaned JSON string, not the parsed object.
                    CheckResult(reData);
                }
                
            }
            catch (Exception ex)
            {
                // On any failure, the progress indicator is hidden, the user is alerted and the
                // exception is logged.
                cProgress.Visible = false;
                MessageBoxEx.Show( null, "获取页面数据衰败！", "提醒" );
                log.Error("验证" + ex.ToString());
            }
        }
        private void picWjmm_Click(object sender, EventArgs e)
        {
            string url;

            // Query parameters from ClsPublic.toParamStr are appended to the reset-password page
            // address.
            url = @"http://portal.example:1299/sjczsysajcx/reguser/resetpwd.do" + ClsPublic.toParamStr();
            OpenUrl(url);

        }

        private void picSqzn_Click(object sender, EventArgs e)
        {
            string url = "";
            // The admin flag picks the frameset page; otherwise the blankset page is opened, both
            // under the Pub_Adaptor base.
            if (ClsPublic.isAdminSys)
            {
                url = ClsPublic.Pub_Adaptor + "/page/form/frameset.do?web=true";
            }
            else
            {
                url = ClsPublic.Pub_Adaptor + "/page/form/blankset.do?web=true";
            }
            OpenUrl(url);

        }

        private void picGnys_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void picGnck_Click(object sender, EventArgs e)
        {
            SysClose();//关闭程序
        }

        private void picZxkf_Click(object sender, EventArgs e)
        {
            string url;
            // The unit code is passed as the UnitCode query parameter.
            url = @"http://portal.example:1299/customerservice/user/login?UnitCode=" + ClsPublic.Pub_UnitCode0; ;

            OpenUrl( url );
        }

        private void picCjwt_Click(object sender, EventArgs e)
        {
            string url = @"http://portal.example:2729/customerservice/login/send_email?UnitCode=" + ClsPublic.Pub_UnitCode0; ;
            OpenUrl( url );
        }

        private void picYnjd_Click(object sender, EventArgs e)
        {
            string url;
            url = "http://portal.example:7854/ynjd/sjzsysajcx/outinterface!login.do" + ClsPublic.toParamStr();
            OpenUrl( url );
        }

        private void picXtsz_Click(object sender, EventArgs e)
        {
            var frmSetting = new FrmSetting();
            // ShowDialog blocks until the settings form is closed.
            frmSetting.ShowDialog();
        }

        private void FrmLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The close is cancelled so that shutdown always goes through SysClose instead of the
            // form closing by itself.
            e.Cancel = true;
            SysClose();//关闭程序
        }
    }
}
