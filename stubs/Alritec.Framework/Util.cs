/*
 * Stand-in for the host platform's utilities (Alritec.Framework.Plugin.Core.Util, .Https), written
 * for this project: only the members the joined plug-ins call.
 * - PropertyUtil: the settings file HostSettings.xml beside the program (<Item Key= Value=/>),
 *   read once, changed in memory by SetValue, written by Save.
 * - LogUtil: log4net loggers writing to Log/Host.log beside the program.
 * - MessageManager: a dialog showing the message code and its arguments, one a line (the host's
 *   message table is not rebuilt).
 * - HttpsSender: posts the message (UTF-8 text/xml) to the server named by the setting TaxServerUrl
 *   (default http://127.0.0.1:18080/): a relative url is taken under it, an absolute one keeps only
 *   its path. Returns 0 and the answer's body, 250 when the server answers with an error status,
 *   777 when it cannot be reached.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Alritec.Framework.Plugin.Core.Util
{
    public static class PropertyUtil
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
            XmlElement item = Item(key, false);
            return item == null ? "" : item.GetAttribute("Value");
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

    public static class LogUtil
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

    public static class MessageManager
    {
        public static DialogResult ShowMsgBox(string code, params string[] args)
        {
            string text = code + (args == null || args.Length == 0 ? "" : "\n" + string.Join("\n", args));
            LogUtil.GetLogger("MessageManager").Info("MessageBox: " + text);
            using (Form box = new Form { Text = "Host", ClientSize = new Size(420, 180), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                box.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(8) });
                box.Controls.Add(ok);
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
}

namespace Alritec.Framework.Plugin.Core.Https
{
    using Alritec.Framework.Plugin.Core.Util;

    public static class HttpsSender
    {
        public static int SendMsg(string url, string msg, ref string reply)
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
                return 250;
            }
            catch (Exception e)
            {
                log.Error("POST " + target + ": " + e.Message);
                return 777;
            }
        }
    }
}
