/*
 * Stand-in for the host platform's utilities (Alritec.Framework.Plugin.Core.Util, .Https, .Crypto,
 * Alritec.Framework.Startup.Login), written for this project: only the members the joined plug-ins
 * call.
 * - PropertyUtil: the settings file HostSettings.xml beside the program (<Item Key= Value=/>),
 *   read once, changed in memory by SetValue, written by Save.
 * - LogUtil: log4net loggers writing to Log/Host.log beside the program.
 * - MessageManager: a dialog showing the message, its {0}, {1} ... filled with the arguments (a
 *   code without them is followed by its arguments, one a line), with the buttons 确定 (OK),
 *   是 (Yes) and 否 (No): the host's message table, which gives each message its text and the
 *   buttons it offers, is not rebuilt, so the user answers a question with 是 or 确定 as it asks.
 *   GetMessageInfo gives the code itself.
 * - HttpsSender: posts the message (UTF-8 text/xml) to the server named by the setting TaxServerUrl
 *   (default http://127.0.0.1:18080/): a relative url is taken under it, an absolute one keeps only
 *   its path. Returns 0 and the answer's body, 250 when the server answers with an error status,
 *   777 when it cannot be reached. TestConnect tries the upload server address it is given: a TCP
 *   connect (5 s at most) to its host and port, or to the HTTP proxy when one is named: 0 when it
 *   connects, 777 and the reason when it does not, 1 for an address that is not an absolute URL, a
 *   SOCKS proxy or a proxy port that is not a number.
 * - IniFileUtil: ini files (UTF-8); a relative path is taken under the program folder.
 * - StringUtils.GetSubString/ToolUtil.GetBytes: GBK text, cut at a byte count without splitting a
 *   character.
 * - MessageBoxHelper: a message box, logged; ExceptionHandler (namespace Plugin.Core): logs the
 *   error.
 * - UserLoginUtil: the login window's remembered password (RemaindUser/RemaindPassword settings).
 * - MD5_Crypt: upper-case hex MD5 of the UTF-8 text.
 * - UserInfo: the logged-in user; the stand-in has no login window, so the user is the one last
 *   named (setting LoginName), "admin" at first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Alritec.Framework.Plugin.Core.Util
{
    public static partial class PropertyUtil
    {
        static readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostSettings.xml");
        static XmlDocument doc;

        static XmlDocument Doc
        {
            get
            {
                if (doc == null)
                {
                    doc = new XmlDocument();
                    if (File.Exists(file))
                    {
                        doc.Load(file);
                    }
                    else
                    {
                        doc.LoadXml("<Settings />");
                    }
                }
                return doc;
            }
        }

        public static string GetValue(string key)
        {
            return GetValue(key, "");
        }

        /// <summary>The setting's value; defaultValue when it is not set.</summary>
        public static string GetValue(string key, string defaultValue)
        {
            XmlElement item = Item(key, false);
            return item == null ? defaultValue : item.GetAttribute("Value");
        }

        public static void SetValue(string key, string value)
        {
            Item(key, true).SetAttribute("Value", value);
        }

        public static void Save()
        {
            Doc.Save(file);
        }

        static XmlElement Item(string key, bool create)
        {
            foreach (XmlElement item in Doc.DocumentElement.SelectNodes("Item"))
            {
                if (item.GetAttribute("Key") == key)
                {
                    return item;
                }
            }
            if (!create)
            {
                return null;
            }
            XmlElement added = doc.CreateElement("Item");
            added.SetAttribute("Key", key);
            return (XmlElement)doc.DocumentElement.AppendChild(added);
        }
    }

    public static partial class LogUtil
    {
        static LogUtil()
        {
            FileAppender appender = new FileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "Host.log"),
                Layout = new PatternLayout("%date %-5level %logger - %message%newline%exception")
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
        }

        public static ILog GetLogger<T>()
        {
            return LogManager.GetLogger(typeof(T));
        }

        internal static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }
    }

    public static partial class MessageManager
    {
        public static DialogResult ShowMsgBox(string code, params string[] args)
        {
            string text = args == null || args.Length == 0 ? code : code.Contains("{0}") ? string.Format(code, args) : code + "\n" + string.Join("\n", args);
            LogUtil.GetLogger("MessageManager").Info("MessageBox: " + text);
            using (Form box = new Form { Text = "Host", ClientSize = new Size(420, 180), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                box.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(8) });
                box.Controls.Add(ok);
                box.Controls.Add(new Button { Text = "否", DialogResult = DialogResult.No, Dock = DockStyle.Bottom });
                box.Controls.Add(new Button { Text = "是", DialogResult = DialogResult.Yes, Dock = DockStyle.Bottom });
                box.AcceptButton = ok;
                return box.ShowDialog();
            }
        }

        public static DialogResult ShowMsgBox(string code, string arg, string[] args)
        {
            string[] all = new string[(args == null ? 0 : args.Length) + 1];
            all[0] = arg;
            args?.CopyTo(all, 1);
            return ShowMsgBox(code, all);
        }
    }

    public static class IniFileUtil
    {
        static readonly Encoding Utf8 = new UTF8Encoding(false);

        public static string ReadIniData(string section, string key, string noText, string iniFilePath)
        {
            string[] lines = File.Exists(Full(iniFilePath)) ? File.ReadAllLines(Full(iniFilePath), Utf8) : new string[0];
            int at = Find(lines, section, key);
            return at < 0 ? noText : lines[at].Substring(lines[at].IndexOf('=') + 1).Trim();
        }

        public static bool WriteIniData(string section, string key, string value, string iniFilePath)
        {
            List<string> lines = new List<string>(File.Exists(Full(iniFilePath)) ? File.ReadAllLines(Full(iniFilePath), Utf8) : new string[0]);
            int at = Find(lines.ToArray(), section, key);
            if (at >= 0)
            {
                lines[at] = key + "=" + value;
            }
            else
            {
                int head = lines.FindIndex(l => l.Trim() == "[" + section + "]");
                if (head < 0)
                {
                    lines.Add("[" + section + "]");
                    head = lines.Count - 1;
                }
                lines.Insert(head + 1, key + "=" + value);
            }
            File.WriteAllLines(Full(iniFilePath), lines, Utf8);
            return true;
        }

        static string Full(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        /// <summary>The line of the key in the section; -1 when there is none.</summary>
        static int Find(string[] lines, string section, string key)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    inSection = line == "[" + section + "]";
                }
                else if (inSection && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim() == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public static partial class ToolUtil
    {
        public static byte[] GetBytes(string text)
        {
            return Encoding.GetEncoding("GBK").GetBytes(text ?? "");
        }
    }

    public static class StringUtils
    {
        /// <summary>The longest start of the text whose GBK form holds at most length bytes.</summary>
        public static string GetSubString(string text, int length)
        {
            int bytes = 0;
            for (int i = 0; i < (text ?? "").Length; i++)
            {
                bytes += ToolUtil.GetBytes(text[i].ToString()).Length;
                if (bytes > length)
                {
                    return text.Substring(0, i);
                }
            }
            return text;
        }
    }

    public static partial class MessageBoxHelper
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            LogUtil.GetLogger("MessageBoxHelper").Info("MessageBox: " + text);
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }

    public static class UserLoginUtil
    {
        /// <summary>Forgets the password the login window remembers, when it is that user's.</summary>
        public static void UpdateRemaindPasswrodByName(string name)
        {
            if (PropertyUtil.GetValue("RemaindUser") == name)
            {
                PropertyUtil.SetValue("RemaindPassword", "");
            }
        }
    }
}

namespace Alritec.Framework.Plugin.Core
{
    using Alritec.Framework.Plugin.Core.Util;

    public static class ExceptionHandler
    {
        public static void HandleError(Exception e)
        {
            LogUtil.GetLogger("ExceptionHandler").Error(e.Message, e);
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Crypto
{
    public static class MD5_Crypt
    {
        public static string GetHashStr(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "");
            }
        }
    }
}

namespace Alritec.Framework.Startup.Login
{
    using Alritec.Framework.Plugin.Core.Util;

    public static class UserInfo
    {
        /// <summary>The logged-in user's name (setting LoginName; "admin" before any is named).</summary>
        public static string Yhmc
        {
            get { return PropertyUtil.GetValue("LoginName") == "" ? "admin" : PropertyUtil.GetValue("LoginName"); }
            set { PropertyUtil.SetValue("LoginName", value); }
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Https
{
    using Alritec.Framework.Plugin.Core.Util;

    public static class HttpsSender
    {
        public static int SendMsg(string url, string msg, ref string reply)
        {
            string answer = reply;
            int code = Post(url, msg, ref answer);
            reply = code == 0 ? answer : reply;
            return code;
        }

        /// <summary>Whether the upload server (AcceptWebServer), or the proxy the parameters name, takes a connection.</summary>
        public static int TestConnect(Dictionary<string, object> param, ref string reason)
        {
            Func<string, string> value = key => param.ContainsKey(key) ? Convert.ToString(param[key]) : "";
            int port = 0;
            Uri address;
            if (!Uri.TryCreate(value("AcceptWebServer"), UriKind.Absolute, out address) || value("ProxyType") == "SOCKS"
                || (value("ProxyType") != "" && !int.TryParse(value("ProxyPort"), out port)))
            {
                reason = address == null ? "地址无效：" + value("AcceptWebServer") : value("ProxyType") == "SOCKS" ? "SOCKS代理不可用" : "代理端口无效";
                return 1;
            }
            try
            {
                using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient())
                {
                    if (!client.ConnectAsync(port > 0 ? value("ProxyHost") : address.Host, port > 0 ? port : address.Port).Wait(5000))
                    {
                        throw new TimeoutException("连接超时");
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                reason = (e.InnerException ?? e).Message;
                LogUtil.GetLogger("HttpsSender").Error("TestConnect " + address + ": " + reason);
                return 777;
            }
        }

        static int Post(string url, string msg, ref string reply)
        {
            string server = PropertyUtil.GetValue("TaxServerUrl");
            Uri absolute;
            Uri target = new Uri(new Uri(server == "" ? "http://127.0.0.1:18080/" : server),
                Uri.TryCreate(url, UriKind.Absolute, out absolute) ? absolute.PathAndQuery : url);
            ILog log = LogUtil.GetLogger("HttpsSender");
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
                request.Method = "POST";
                request.Proxy = null;
                request.Timeout = 15000;
                request.ContentType = "text/xml; charset=utf-8";
                byte[] body = Encoding.UTF8.GetBytes(msg ?? "");
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    reply = reader.ReadToEnd();
                }
                log.Info("POST " + target + " answered");
                return 0;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                log.Error("POST " + target + ": " + e.Message);
                using (StreamReader reader = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8))
                {
                    reply = reader.ReadToEnd();
                }
                return 250;
            }
            catch (Exception e)
            {
                log.Error("POST " + target + ": " + e.Message);
                reply = e.Message;
                return 777;
            }
        }
    }
}
