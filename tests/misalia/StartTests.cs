using System;
using System.IO;
using System.Windows.Forms;
using misalia;
using Xunit;
using static Tests.WinForms;

namespace Tests.misalia
{
    public class StartTests
    {
        /// <summary>Program.Main's own start steps on a copy of the shipped settings file.</summary>
        internal static string Start()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.Copy(Path.Combine(Application.StartupPath, "XmlFile", "ContentModel.xml"), path);
            ClsPublic.xmlAdaptor = new XmlControlAdaptor();
            ClsPublic.xmlAdaptor.XmlPath = path;
            CallStatic(typeof(Program), "GetIpPortPair");
            ClsPublic.Pub_Protocol = CallStatic(typeof(Program), "GetProtocol");
            return path;
        }

        [Fact]
        public void StartReadsAddressesAndProtocolFromContentModel()
        {
            Start();
            Assert.Equal("127.0.0.1", ClsAddress.Zip);
            Assert.Equal(18080, ClsAddress.Zport);
            Assert.Equal(61613, ClsAddress.Bport);
            Assert.Equal("http", ClsPublic.Pub_Protocol);
        }

        [Fact]
        public void SettingsDialogSavesAddressesThatTheNextStartReads()
        {
            Start();
            using (FrmSetting setting = new FrmSetting())
            {
                setting.Show();
                Assert.Equal("127.0.0.1:18080", Get<TextBox>(setting, "txtZdz").Text);
                Get<TextBox>(setting, "txtZdz").Text = "127.0.0.2:19090";
                Get<TextBox>(setting, "txtBdz").Text = "127.0.0.3:61614";
                Get<TextBox>(setting, "txtUdz").Text = "127.0.0.4:19091";
                string shown = Answering(() => Call(setting, "btnQd_Click", null, EventArgs.Empty));
                Assert.Contains("设置成功", shown);
            }
            ClsAddress.Zip = "";
            string path = ClsPublic.xmlAdaptor.XmlPath;
            ClsPublic.xmlAdaptor = new XmlControlAdaptor();
            ClsPublic.xmlAdaptor.XmlPath = path;
            CallStatic(typeof(Program), "GetIpPortPair");
            Assert.Equal("127.0.0.2", ClsAddress.Zip);
            Assert.Equal(19090, ClsAddress.Zport);
            Assert.Equal("127.0.0.3", ClsAddress.Bip);
            Assert.Equal(19091, ClsAddress.Uport);
        }

        [Fact]
        public void SettingsDialogNamesABadPortAndSavesNothing()
        {
            Start();
            using (FrmSetting setting = new FrmSetting())
            {
                setting.Show();
                Get<TextBox>(setting, "txtZdz").Text = "127.0.0.2:19090";
                Get<TextBox>(setting, "txtBdz").Text = "127.0.0.3:abc";
                string shown = Answering(() => Call(setting, "btnQd_Click", null, EventArgs.Empty));
                Assert.Contains("布控模块的端口格式错误", shown);
                Assert.DoesNotContain("设置成功", shown);
            }
            Assert.Equal("127.0.0.1", ClsAddress.Zip);
        }

        [Fact]
        public void LoginWindowStaysOpenWhenNoServerAnswersTheUpdateCheck()
        {
            Start();
            ClsAddress.Zport = TaxServerProcess.FreePort();
            using (FrmLogin login = new FrmLogin())
            {
                login.Show();
                Get<System.Threading.Thread>(login, "thread").Join();
                Assert.True(login.Visible);
                login.Hide();
            }
        }

        [Fact]
        public void LoginWindowRestoresTheSavedUnitCodeCodeAndPassword()
        {
            Start();
            // no update check: the window starts one on opening, and no server answers it here
            ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/SecurityLogonUrl/ThunderPhoenix", "0");
            using (FrmLogin first = new FrmLogin())
            {
                Get<TextBox>(first, "txtSh").Text = "91120000MA05";
                Get<TextBox>(first, "txtDm").Text = "1001";
                Get<TextBox>(first, "txtMm").Text = "secret";
                Get<CheckBox>(first, "chkJzmm").Checked = true;
                Call(first, "SaveXmlConfig");
            }
            using (FrmLogin next = new FrmLogin())
            {
                next.Show();
                // the check reads the setting on its own thread: it must end before another test replaces the settings
                Get<System.Threading.Thread>(next, "thread").Join();
                Assert.Equal("91120000MA05", Get<TextBox>(next, "txtSh").Text);
                Assert.Equal("1001", Get<TextBox>(next, "txtDm").Text);
                Assert.Equal("secret", Get<TextBox>(next, "txtMm").Text);
                Assert.True(Get<CheckBox>(next, "chkJzmm").Checked);
                next.Hide();
            }
        }
    }
}
