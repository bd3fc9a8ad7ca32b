/*
 * Allows only one running copy, then points the shared XML adaptor at the settings file in the
 * startup folder and loads addresses, ports and protocol into static fields before opening the
 * login window. Each reader catches its own errors and falls back to a default: an empty string,
 * -1 or "0". A bad or missing key therefore never stops startup; only exceptions outside the
 * readers reach the handler in Main, which logs them and shows them.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using System.Diagnostics;

namespace misalia
{
    static class Program
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static FrmLogin frmLogin;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        static void Main()
        {
            try
            {
                // The count includes this process, so more than one process with the same name
                // means another copy is already running.
                if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
                {
                    MessageBox.Show("软件已运行");
                    return;
                }
                ClsPublic.xmlAdaptor.XmlPath = Application.StartupPath + @"\XmlFile\ContentModel.xml";
                GetIpPortPair();
                ClsPublic.Pub_Protocol = GetProtocol();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // The form is kept in a static field; Application.Run blocks until the form
                // closes.
                frmLogin = new FrmLogin();
                Application.Run(frmLogin);
            }
            catch (System.Exception e)
            {
                log.Error("主窗体加载出现异常:" + e.Message);
                MessageBox.Show(e.Message);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool GetIpPortPair()
        {
            // GetIp already returns a trimmed value, and an empty one when the lookup fails, so
            // this Trim never sees null.
            ClsAddress.Zip = GetIp("主站主IP").Trim();
            ClsAddress.Zport = GetPort("主站主端口");
            ClsAddress.Bip = GetIp("应答机主IP").Trim();
            ClsAddress.Bport = GetPort("应答机主端口");
            ClsAddress.Uip = GetIp("视频转发主IP").Trim();
            ClsAddress.Uport = GetPort("视频转发主端口");
            ClsAddress.ForgetUrl = GetIp("界面URL").Trim();
            ClsAddress.ApplyUrl = GetIp("应答URL").Trim();
            ClsAddress.FundemoUrl = GetIp("视频方案URL").Trim();
            ClsAddress.FunviewUrl = GetIp("视频查看URL").Trim();
            ClsAddress.OnlineUrl = GetIp("上线确认URL").Trim();
            ClsAddress.QuestUrl = GetIp("专题QuestURL").Trim();
            ClsAddress.AnswerUrl = GetIp("专题AnswerURL").Trim();
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetIp(object settingName)
        {
            string strIp = "";
            try
            {
                strIp = ClsPublic.xmlAdaptor.GetElementValue("配置Pub_Address", "配置IP" + (string)settingName).Trim();
            }
            catch (System.Exception)
            {
            }
            return strIp;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetPort(object settingName)
        {
            try
            {
                string strPort = "";
                // The key is built with the same prefix GetIp uses, plus the setting's name.
                strPort = ClsPublic.xmlAdaptor.GetElementValue("配置Pub_Address", "配置IP" + (string)settingName).Trim();
                // An empty value skips the conversion and returns -1. Text that fails to convert
                // throws, is caught and also gives -1. For example, "80a" gives -1, while "8080"
                // gives 8080.
                if (strPort.Length > 0)
                {
                    return Convert.ToInt32(strPort);
                }
            }
            catch (System.Exception)
            {
            }
            return -1;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetProtocol()
        {
            // This default is returned unchanged when the lookup throws.
            string strPro = "0";
            try
            {
                strPro = ClsPublic.xmlAdaptor.GetElementValue("配置Pub_Address", "配置协议").Trim();
            }
            catch (System.Exception)
            {
            }
            return strPro;
        }
    }
}
