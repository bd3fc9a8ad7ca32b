using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using misalia;
using Xunit;
using static Tests.WinForms;

namespace Tests.misalia
{
    /// <summary>
    /// Log in and the update check against the server stand-in. Under Mono the hidden WebBrowser
    /// loads no page, so the reply that webBrowser1_DocumentCompleted would read is fetched by the
    /// form's own PostNet and taken through the handler's decoding steps to CheckResult.
    /// </summary>
    public class LoginTests : IDisposable
    {
        readonly TaxServerProcess server = new TaxServerProcess();
        readonly string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly FrmLogin login;

        public LoginTests()
        {
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "users.txt"), "91110000000000000X,1001,123456,示例纳税人有限公司,开票员一\n");
            Uri url = new Uri(server.Start(data));
            StartTests.Start();
            ClsAddress.Zport = url.Port;
            login = new FrmLogin();
            Get<TextBox>(login, "txtSh").Text = "91110000000000000X";
            Get<TextBox>(login, "txtDm").Text = "1001";
        }

        public void Dispose()
        {
            login.Dispose();
            server.Dispose();
        }

        string LogIn(string password)
        {
            Get<TextBox>(login, "txtMm").Text = password;
            Call(login, "sysLogin");
            Get<System.Timers.Timer>(login, "timerLogin").Stop();
            string reply = (string)Call(login, "PostNet", Call(login, "GetFirstUrl"), "data=" + ClsPackage.BuildReqPara());
            string reData = login.DecodeBase64(reply).Replace(ClsPublic.Pub_ResHeader, "").Replace(ClsPublic.Pub_ResFooter, "").Replace("\n", "");
            ClsResPara res = (ClsResPara)typeof(FrmLogin).GetMethod("DeserializeJson", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(ClsResPara)).Invoke(null, new object[] { reData });
            typeof(FrmLogin).GetField("code", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, res.PackageInfo.Code);
            typeof(FrmLogin).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, res.PackageInfo.Message);
            ClsPublic.Pub_Envelop = res.EnvelopInfo;
            return Answering(() => Call(login, "CheckResult", reData));
        }

        [Fact]
        public void LogInOpensTheMainWindowOnTheEnvelopeTheServerGave()
        {
            LogIn("123456");
            FrmMain main = Application.OpenForms.OfType<FrmMain>().Single();
            try
            {
                string second = Get<string>(main, "strSecondUrl");
                Assert.StartsWith("http://127.0.0.1:" + ClsAddress.Zport + "/INV/SP.aspx?Service=GetView_CK_YCDK&Lsh_Qdbs_Yxsj=", second);
                Assert.Equal("91110000000000000X", ((EnvelopInfo)ClsPublic.Pub_Envelop).nsrsbh);
            }
            finally
            {
                main.Hide();
                main.Dispose();
            }
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessageAndKeepsTheLoginWindow()
        {
            string shown = LogIn("654321");
            Assert.Contains("密码错误", shown);
            Assert.Empty(Application.OpenForms.OfType<FrmMain>());
        }

        [Fact]
        public void LoginWindowOpensAndStaysWithTheServerOfferingAnOptionalUpdate()
        {
            string list = Path.Combine(Application.StartupPath, "update_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            File.Delete(list);
            Directory.CreateDirectory(Path.Combine(data, "update", "1.0.1"));
            File.WriteAllText(Path.Combine(data, "update", "1.0.1", "payload.txt"), "new");
            // as the program opens the window: no taxpayer or password typed yet
            ClsTaxpayer.Sh = "";
            ClsTaxpayer.Pass = "";
            login.Show();
            Get<System.Threading.Thread>(login, "thread").Join();
            Assert.False(File.Exists(list));
            Assert.True(login.Visible);
            login.Hide();
        }
    }
}
