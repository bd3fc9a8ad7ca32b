using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup.Login;
using Alritec.Fwkp.Xtsz.BLL;
using Alritec.Fwkp.Xtsz.Common;
using Alritec.Fwkp.Xtsz.Forms;
using Alritec.Fwkp.Xtsz.Model;
using Xunit;
using static Tests.WinForms;

namespace Tests.Xtsz
{
    /// <summary>
    /// 003's jobs as the host window joins them (its menu, its start), on a card written by each
    /// test, a fresh local database and the server stand-in on a free port.
    /// </summary>
    public class XtszTests : IClassFixture<XtszTests.Server>
    {
        const string TaxCode = "110101201707010057";
        static readonly string Dir = Application.StartupPath;
        static readonly MenuStrip Menu = StartHost();

        /// <summary>The server stand-in, one for all these tests.</summary>
        public sealed class Server : IDisposable
        {
            readonly TaxServerProcess server = new TaxServerProcess();
            public readonly string Url;

            public Server()
            {
                Url = server.Start(Path.Combine(Dir, "TaxServer"));
            }

            public void Dispose()
            {
                server.Dispose();
            }
        }

        readonly string live;

        /// <summary>A first start: card in normal mode, no database, no saved settings of 003.</summary>
        public XtszTests(Server server)
        {
            live = server.Url + "dzdz";
            PropertyUtil.SetValue("TaxServerUrl", server.Url);
            foreach (string key in new[] { "QYSDZP", "Logical.Combine", "AccountDate", "LoginName", "XXSZInitDate", "FPKJ_YMJZRQ" })
            {
                PropertyUtil.SetValue(key, "");
            }
            PropertyUtil.SetValue("passFirstSetPwd", "true");
            foreach (string file in new[] { "Host.db", "DZDZInfo.xml", "testwebaddr.ini" })
            {
                File.Delete(Path.Combine(Dir, file));
            }
            typeof(ParaSetForm).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Card("tacmNormal");
        }

        static MenuStrip StartHost()
        {
            Form main = new Form { Width = 720 };
            main.MainMenuStrip = Host.Program.BuildMenu(Dir);
            main.Controls.Add(main.MainMenuStrip);
            main.Show();
            return main.MainMenuStrip;
        }

        static ToolStripItem Item(string command)
        {
            ToolStripMenuItem plugin = Menu.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "Alritec.Fwkp.Xtsz");
            plugin.ShowDropDown();
            plugin.HideDropDown();
            return plugin.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == command);
        }

        static void Card(string mode)
        {
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"), $"<TaxCard TaxCode=\"{TaxCode}\" Corporation=\"北京测试商贸有限公司\" TaxMode=\"{mode}\" ISTDQY=\"0\" "
                + "Clock=\"2025-05-06 09:30:00\" RegionCode=\"110101\" EffectDate=\"20250101\" ZGJGDMMC=\"11101010000,北京市东城区税务局\" DHYBZ=\"\" />");
        }

        static string CardValue(string attribute)
        {
            XmlDocument card = new XmlDocument();
            card.Load(Path.Combine(Dir, "TaxCard.xml"));
            return card.DocumentElement.GetAttribute(attribute);
        }

        static SysTaxInfoModel Saved()
        {
            SysTaxInfoModel model = null;
            new ParaSetBLL().GetCorporationInfoFromDB(TaxCode, ref model);
            return model;
        }

        /// <summary>
        /// Runs open, which shows a modal form of type T; once it is up, act runs on it while every
        /// other modal box is answered OK. Returns the boxes' texts; a form act leaves open is disposed
        /// and what act throws is thrown once the form is gone.
        /// </summary>
        static string Drive<T>(Action open, Action<T> act) where T : Form
        {
            string texts = "";
            Exception failure = null;
            Timer starter = new Timer { Interval = 50 };
            Timer closer = new Timer { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !(f is T));
                texts += box == null ? "" : Close(box);
            };
            starter.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    starter.Stop();
                    try
                    {
                        act(form);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    if (form.Visible)
                    {
                        texts += "[left open]\n";
                        form.Dispose();
                    }
                }
            };
            starter.Start();
            closer.Start();
            try
            {
                open();
            }
            finally
            {
                starter.Stop();
                closer.Stop();
            }
            return failure == null ? texts : throw new Exception("in " + typeof(T).Name, failure);
        }

        static string Close(Form box)
        {
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string shown = box.Text + "\n" + (text == null ? "" : text.GetValue(box) + "\n") + string.Concat(box.Controls.Cast<Control>().Select(c => c.Text + "\n"));
            box.DialogResult = DialogResult.OK;
            box.Close();
            return shown;
        }

        static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        [Fact]
        public void SettingsSaveAddressPhoneBankCombineUploadAndTestUrlAndReadThemBack()
        {
            string shown = Drive<ParaSetForm>(() => Item("ParaSetEntry").PerformClick(), form =>
            {
                Get<AlritecTXT>(form, "TXTAddress").Text = "北京市东城区测试路1号";
                Get<AlritecTXT>(form, "TXTTel").Text = "010-12345678";
                Get<AlritecRTX>(form, "RTXAddress").Text = "工商银行东城支行\n0200001234";
                Get<AlritecTXT>(form, "txtWebAddress").Text = "https://upload.example/dzdz";
                Get<CheckBox>(form, "cbUseProxy").Checked = true;
                Get<RadioButton>(form, "rbSocket").Checked = true;
                Get<TextBox>(form, "txtProxyHost").Text = "proxy.example";
                Get<TextBox>(form, "txtProxyPort").Text = "1080";
                Get<TextBox>(form, "TextBoxDZDZ").Text = "https://test.example/";
                Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tpgDZDZSet");
                Get<RadioButton>(form, "DCSetRDO").Checked = true;
                Click(form, "btnSave");
            });
            Assert.Contains("ZY_010001014", shown);
            Assert.DoesNotContain("[left open]", shown);
            Assert.Equal("北京市东城区测试路1号", Saved().YYDZ);
            Assert.Equal("工商银行东城支行\n0200001234", CardValue("BankAccount"));
            Assert.Equal("010-12345678", CardValue("Telephone"));
            Assert.Equal("https://test.example/", IniFileUtil.ReadIniData("TEST", "11", "", "testwebaddr.ini"));

            ParaSetForm next = (ParaSetForm)Activator.CreateInstance(typeof(ParaSetForm), true);
            next.Show();
            Assert.Equal("010-12345678", Get<AlritecTXT>(next, "TXTTel").Text);
            Assert.Equal("https://upload.example/dzdz", Get<AlritecTXT>(next, "txtWebAddress").Text);
            Assert.True(Get<RadioButton>(next, "rbSocket").Checked);
            Assert.True(Get<RadioButton>(next, "DCSetRDO").Checked);
            Assert.Equal("https://test.example/", Get<TextBox>(next, "TextBoxDZDZ").Text);
            next.Close();
            Form wizard = Host.Program.FirstRun();
            Assert.True(Get<RadioButton>(wizard, "roundSocket").Checked);
            wizard.Dispose();
        }

        [Fact]
        public void SettingsRefuseAnEmptyAddressAndSaveNothing()
        {
            string shown = Drive<ParaSetForm>(() => Item("ParaSetEntry").PerformClick(), form =>
            {
                Get<AlritecTXT>(form, "TXTTel").Text = "010-12345678";
                Click(form, "btnSave");
                Click(form, "btnQuit");
            });
            Assert.Contains("ZY_010001010", shown);
            Assert.Equal("", Saved().DHHM);
            Assert.Equal("", CardValue("Telephone"));
        }

        [Fact]
        public void NetworkTestConnectsToTheAddressAndReportsADeadOne()
        {
            string shown = Drive<ParaSetForm>(() => Item("ParaSetEntry").PerformClick(), form =>
            {
                Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tabBankAccount");
                Get<AlritecTXT>(form, "txtWebAddress").Text = live;
                Click(form, "btnTestNet");
                Get<AlritecTXT>(form, "txtWebAddress").Text = "http://127.0.0.1:" + TaxServerProcess.FreePort() + "/dzdz";
                Click(form, "btnTestNet");
                Click(form, "btnQuit");
            });
            Assert.Contains("网络连接测试成功！", shown);
            Assert.Contains("网络连接测试失败！ret=777", shown);
        }

        [Fact]
        public void FirstPasswordGateKeepsSaveAndCloseShutUntilThePasswordIsSet()
        {
            PropertyUtil.SetValue("passFirstSetPwd", "");
            new TaxEntityBLL().SetAdminAndPwd("admin", "1234");
            bool[] enabled = new bool[2];
            string shown = Drive<ParaSetForm>(() => Item("ParaSetEntry").PerformClick(), form =>
            {
                Assert.Equal("tpgVerifyCodeSet", Get<TabControl>(form, "tabControl1").SelectedTab.Name);
                Get<AlritecTXT>(form, "TXTKoufeiLoginPwd").Text = "4321";
                enabled[0] = Get<Button>(form, "btnSave").Enabled;
                Get<AlritecTXT>(form, "TXTKoufeiLoginPwd").Text = "1234";
                enabled[1] = Get<Button>(form, "btnSave").Enabled;
                Click(form, "btnQuit");
                Assert.True(form.Visible);
                PropertyUtil.SetValue("passFirstSetPwd", "true");
                Click(form, "btnQuit");
            });
            Assert.Equal(new[] { false, true }, enabled);
            Assert.Contains("ZY_010001038", shown);
            Assert.DoesNotContain("[left open]", shown);
        }

        [Fact]
        public void HostOpensTheWizardAtItsStartUntilTheSystemIsSetUp()
        {
            Form wizard = Host.Program.FirstRun();
            Assert.IsType<WizardParaSetForm>(wizard);
            Assert.Contains("INP-253120", Answering(() => wizard.Close()));
            Assert.True(wizard.Visible);
            wizard.Dispose();
            PropertyUtil.SetValue("QYSDZP", "1");
            Assert.Null(Host.Program.FirstRun());
        }

        [Fact]
        public void WizardChecksEachPageBeforeMovingOn()
        {
            Config.CreateDZDZXML(new DZDZInfoModel());
            WizardParaSetForm wizard = (WizardParaSetForm)Host.Program.FirstRun();
            TabControl pages = Get<TabControl>(wizard, "wizardTabCtrl");
            Func<string> next = () => Answering(() => Click(wizard, "btnNext"));
            next();
            Get<AlritecTXT>(wizard, "D_n_txtloginname").Text = "admin";
            Get<AlritecTXT>(wizard, "D_n_txtsetpwd").Text = "1234";
            Get<AlritecTXT>(wizard, "D_n_txtcfmpwd").Text = "1234";
            Assert.Contains("INP-253110", next());
            Get<AlritecTXT>(wizard, "D_n_txtloginname").Text = "zhang";
            Get<AlritecTXT>(wizard, "D_n_txtcfmpwd").Text = "4321";
            Assert.False(Get<Button>(wizard, "btnNext").Enabled);
            Get<AlritecTXT>(wizard, "D_n_txtsetpwd").Text = "12";
            Get<AlritecTXT>(wizard, "D_n_txtcfmpwd").Text = "12";
            Assert.Contains("密码长度不能少于4位！", next());
            Get<AlritecTXT>(wizard, "D_n_txtsetpwd").Text = "1234";
            Get<AlritecTXT>(wizard, "D_n_txtcfmpwd").Text = "1234";
            next();
            Assert.Equal("TP_TaxWarn", pages.SelectedTab.Name);
            Assert.Contains("INP-253108", next());
            Get<AlritecTXT>(wizard, "D_n_txtaddress").Text = "北京市东城区测试路1号";
            Get<AlritecTXT>(wizard, "D_n_txtphone").Text = "010-12345678";
            next();
            Assert.Equal("TP_AccountDate", pages.SelectedTab.Name);
            next();
            Assert.Contains("INP-253107", next());
            wizard.Dispose();
        }

        [Fact]
        public void WizardConnectionTestReachesTheUploadAddress()
        {
            WizardParaSetForm wizard = (WizardParaSetForm)Host.Program.FirstRun();
            Get<AlritecTXT>(wizard, "D_n_txtweb").Text = live;
            Assert.Contains("连接测试成功！", Answering(() => Click(wizard, "btnTestConnect")));
            wizard.Dispose();
        }

        [Fact]
        public void WizardCutsALongBankLineFromTheCardAndStillStoresTheCorporation()
        {
            string card = Path.Combine(Dir, "TaxCard.xml");
            File.WriteAllText(card, File.ReadAllText(card).Replace(" />", " BankAccount=\"" + new string('1', 120) + "\" />"));
            Form wizard = null;
            string shown = Answering(() => wizard = Host.Program.FirstRun());
            Assert.Contains("开户银行及账号最大100字节", shown);
            Assert.DoesNotContain("INP-253102", shown);
            Assert.NotNull(Saved());
            wizard.Dispose();
        }

        [Fact]
        public void WizardCompleteSetsTheAdministratorThenStopsAtTheHiddenCleanup()
        {
            WizardParaSetForm wizard = (WizardParaSetForm)Host.Program.FirstRun();
            Get<AlritecTXT>(wizard, "D_n_txtloginname").Text = "zhang";
            Get<AlritecTXT>(wizard, "D_n_txtsetpwd").Text = "1234";
            Get<AlritecTXT>(wizard, "D_n_txtaddress").Text = "北京市东城区测试路1号";
            Get<AlritecTXT>(wizard, "D_n_txtphone").Text = "010-12345678";
            Assert.Contains("INP-253105", Answering(() => Click(wizard, "btnComplete")));
            Assert.True(new TaxEntityBLL().IsMatch("zhang", "1234"));
            Assert.Equal("zhang", UserInfo.Yhmc);
            Assert.NotEqual("1", PropertyUtil.GetValue("QYSDZP"));
            wizard.Dispose();
        }

        [Fact]
        public void ReinitialiseFromTheHostMenuWantsTheAdministratorsPassword()
        {
            new TaxEntityBLL().SetAdminAndPwd("admin", "1234");
            bool[] enabled = new bool[2];
            ToolStripItem reinit = Menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "重新初始化");
            string shown = Drive<InitialForm>(() => reinit.PerformClick(), form =>
            {
                Get<AlritecTXT>(form, "txtPassWord").Text = "4321";
                enabled[0] = Get<Button>(form, "btnOk").Enabled;
                Get<AlritecTXT>(form, "txtPassWord").Text = "1234";
                enabled[1] = Get<Button>(form, "btnOk").Enabled;
                Click(form, "btnOk");
                Click(form, "btnCancel");
            });
            Assert.Equal(new[] { false, true }, enabled);
            Assert.Contains("XXSZ_002", shown);
            Assert.Equal("202505", PropertyUtil.GetValue("XXSZInitDate"));
        }

        [Fact]
        public void TaxRegistrationWantsACodeAndTheCardVerifiesNone()
        {
            Card("tacmNone");
            Assert.False(Item("TaxRegisterEntry").Enabled);
            Card("tacmNormal");
            string shown = Drive<TaxRegisterForm>(() => Item("TaxRegisterEntry").PerformClick(), form =>
            {
                Click(form, "btnRegister");
                Get<TextBox>(form, "txtRegCode").Text = "ABCD-1234";
                Click(form, "btnRegister");
                Click(form, "btnCancel");
            });
            Assert.Contains("请输入注册码！", shown);
            Assert.Contains("税务注册失败，错误代码：TCD_9105", shown);
        }

        [Fact]
        public void PrintSetupEntriesShowThePreviewWhereNoPrinterExists()
        {
            string shown = string.Concat(new[] { "JDCOldPrintSetEntry", "PTFPPrintSetEntry", "ZYXXBPrintSetEntry" }
                .Select(command => Answering(() => Item(command).PerformClick())));
            Assert.Contains("打印预览 - ZH_2791", shown);
            Assert.Contains("打印预览 - ZH_2785", shown);
            Assert.Contains("打印预览 - ZH_2627", shown);
        }
    }
}
