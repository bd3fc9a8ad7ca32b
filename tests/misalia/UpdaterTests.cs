using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using misalia;
using Xunit;
using static Tests.WinForms;

namespace Tests.misalia
{
    /// <summary>misalia's update check on the server stand-in writes the list, the updater applies it.</summary>
    public class UpdaterTests : IDisposable
    {
        const string Name = "更新说明.txt";
        readonly TaxServerProcess server = new TaxServerProcess();
        readonly string config = Path.Combine(Application.StartupPath, "AppConfig.xml");
        readonly string list = Path.Combine(Application.StartupPath, "update_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        readonly string target = Path.Combine(Application.StartupPath, Name);
        readonly string saved;

        public UpdaterTests()
        {
            saved = File.ReadAllText(config);
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(data, "update", "1.0.1"));
            File.WriteAllText(Path.Combine(data, "update", "1.0.1", Name), "new");
            File.WriteAllText(Path.Combine(data, "update", "forced.txt"), "1.0.1\n");
            Uri url = new Uri(server.Start(data));
            StartTests.Start();
            ClsAddress.Zport = url.Port;
            File.WriteAllText(config, "<Root><SysVersion>1.0.0</SysVersion><UIP>127.0.0.1</UIP><UPORT>" + url.Port + "</UPORT></Root>");
            File.WriteAllText(target, "old");
            File.Delete(list);
        }

        public void Dispose()
        {
            File.WriteAllText(config, saved);
            File.Delete(list);
            File.Delete(target);
            server.Dispose();
        }

        /// <summary>The check as the login window starts it on opening, no taxpayer or password typed yet; a login started meanwhile, so it does not start the updater and end the program.</summary>
        internal static void CheckUpdate(FrmLogin login, string version)
        {
            ClsTaxpayer.Sh = "";
            ClsTaxpayer.Pass = "";
            typeof(FrmLogin).GetField("version", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, version);
            typeof(FrmLogin).GetField("IsLogin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, true);
            Call(login, "CheckUpdate");
        }

        string Apply()
        {
            using (global::Update.Update updater = new global::Update.Update())
            {
                Call(updater, "ReadCfg");
                Assert.Contains("FilePath=", Answering(() => Call(updater, "updateFiles")));
                Assert.True(Get<bool>(updater, "finished"));
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            return doc.SelectSingleNode("//Root/SysVersion").InnerText;
        }

        [Fact]
        public void ForcedUpdateIsListedByMisaliaAndAppliedByTheUpdater()
        {
            using (FrmLogin login = new FrmLogin())
            {
                CheckUpdate(login, "1.0.0");
            }
            Assert.Equal("1.0.1", Apply());
            Assert.Equal("new", File.ReadAllText(target));
        }

        [Fact]
        public void WithoutAListNothingIsReplacedAndTheUpdaterEnds()
        {
            Assert.Equal("1.0.0", Apply());
            Assert.Equal("old", File.ReadAllText(target));
        }
    }
}
