using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static Tests.WinForms;

namespace Tests.misalia
{
    /// <summary>The updater applies the list misalia writes, from the server stand-in.</summary>
    public class UpdaterTests : IDisposable
    {
        readonly TaxServerProcess server = new TaxServerProcess();
        readonly string config = Path.Combine(Application.StartupPath, "AppConfig.xml");
        readonly string list = Path.Combine(Application.StartupPath, "update_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        readonly string target = Path.Combine(Application.StartupPath, "payload.txt");
        readonly string saved;

        public UpdaterTests()
        {
            saved = File.ReadAllText(config);
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(data, "update", "1.0.1"));
            File.WriteAllText(Path.Combine(data, "update", "1.0.1", "payload.txt"), "new");
            Uri url = new Uri(server.Start(data));
            File.WriteAllText(config, "<Root><SysVersion>1.0.0</SysVersion><UIP>127.0.0.1</UIP><UPORT>" + url.Port + "</UPORT></Root>");
            File.WriteAllText(target, "old");
        }

        public void Dispose()
        {
            File.WriteAllText(config, saved);
            File.Delete(list);
            File.Delete(target);
            server.Dispose();
        }

        string Apply()
        {
            using (global::Update.Update updater = new global::Update.Update())
            {
                Call(updater, "ReadCfg");
                Call(updater, "updateFiles");
                Assert.Equal(File.Exists(list), Get<bool>(updater, "flag"));
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            return doc.SelectSingleNode("//Root/SysVersion").InnerText;
        }

        [Fact]
        public void UpdaterDownloadsEachListedFileAndRecordsTheNewVersion()
        {
            File.WriteAllText(list, "1.0.1@1.0.1/payload.txt#payload.txt@");
            Assert.Equal("1.0.1", Apply());
            Assert.Equal("new", File.ReadAllText(target));
        }

        [Fact]
        public void WithoutAListNothingIsReplaced()
        {
            File.Delete(list);
            Assert.Equal("1.0.0", Apply());
            Assert.Equal("old", File.ReadAllText(target));
        }
    }
}
