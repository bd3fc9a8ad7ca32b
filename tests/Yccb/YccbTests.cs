using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.MainForm;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Yccb;
using Xunit;
using static Tests.WinForms;

namespace Tests.Yccb
{
    /// <summary>
    /// 005's jobs as the host window joins them (its menu, its services), on a card state file
    /// written by each test and a bureau on a free port answering as the server stand-in must.
    /// </summary>
    public class YccbTests
    {
        const string Due = "0 2025-04-03 0,2 2025-04-03 0";
        static readonly string Dir = Application.StartupPath;
        static readonly string Bureau = StartBureau();
        static readonly ToolStripMenuItem Plugin = StartHost();

        static ToolStripMenuItem StartHost()
        {
            PropertyUtil.SetValue("TaxServerUrl", Bureau);
            FormMain main = new FormMain();
            main.MainMenuStrip = Host.Program.BuildMenu(Dir);
            main.Controls.Add(main.MainMenuStrip);
            main.Show();
            return main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "Alritec.Fwkp.Yccb");
        }

        static IEnumerable<ToolStripItem> Items()
        {
            Plugin.ShowDropDown();
            Plugin.HideDropDown();
            return Plugin.DropDownItems.Cast<ToolStripItem>();
        }

        static string Click(string command)
        {
            ToolStripItem item = Items().Single(i => i.Text == command);
            return Answering(() => item.PerformClick());
        }

        static void Card(string kinds, string taxCode = "110101201707010057", string mode = "tacmNormal", string tdqy = "0")
        {
            string lines = string.Concat(kinds.Split(',').Select(k => k.Split(' '))
                .Select(k => $"<InvType Code=\"{k[0]}\" CSDate=\"{k[1]}\" LockDate=\"2025-05-15\" RepInfo=\"{k[2]}\" />"));
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"),
                $"<TaxCard TaxCode=\"{taxCode}\" Corporation=\"测试\" TaxMode=\"{mode}\" ISTDQY=\"{tdqy}\" Clock=\"2025-05-06 09:30:00\">{lines}</TaxCard>");
        }

        static string Kind(int code, string attribute)
        {
            XmlDocument card = new XmlDocument();
            card.Load(Path.Combine(Dir, "TaxCard.xml"));
            return ((XmlElement)card.SelectSingleNode($"//InvType[@Code='{code}']")).GetAttribute(attribute);
        }

        static string Saved(string key)
        {
            XmlDocument settings = new XmlDocument();
            settings.Load(Path.Combine(Dir, "HostSettings.xml"));
            return ((XmlElement)settings.SelectSingleNode($"//Item[@Key='{key}']"))?.GetAttribute("Value");
        }

        /// <summary>The bureau: refuses a tax code not 18 long; clears with the lock date and check the card expects.</summary>
        static string StartBureau()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    Func<string, string> field = name => Regex.Match(body, $"<{name}>(.*?)</{name}>").Groups[1].Value;
                    string code = field("nsrsbh").Length == 18 ? "0000" : "1001", extra = "";
                    if (code == "0000" && context.Request.Url.AbsolutePath == "/yccb/clear")
                    {
                        DateTime csrq = DateTime.Parse(field("csrq"));
                        string sdrq = new DateTime(csrq.Year, csrq.Month, 15).AddMonths(1).ToString("yyyy-MM-dd");
                        byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(field("nsrsbh") + field("fpzl") + field("ssq") + sdrq));
                        extra = $"<sdrq>{sdrq}</sdrq><qkxx>{BitConverter.ToString(hash).Replace("-", "")}</qkxx>";
                    }
                    byte[] reply = Encoding.UTF8.GetBytes($"<business><body><returncode>{code}</returncode><returnmsg>{(code == "0000" ? "成功" : "纳税人识别号不存在")}</returnmsg>{extra}</body></business>");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return prefix;
        }

        [Fact]
        public void MenuHoldsTheCommandsEnabledAsTheCardAllows()
        {
            Card(Due);
            Assert.Equal(new[] { "AuotQkCommand", "JgcxCommand", "MenuControl", "PubService", "YCCBByAuto", "YccbCommand" }, Items().Select(i => i.Text).OrderBy(t => t, StringComparer.Ordinal));
            Assert.All(Items(), i => Assert.True(i.Enabled));
            Card(Due, mode: "tacmNone");
            Assert.Equal(new[] { "PubService" }, Items().Where(i => i.Enabled).Select(i => i.Text));
            Card(Due, tdqy: "1");
            Assert.Equal(new[] { "PubService" }, Items().Where(i => i.Enabled).Select(i => i.Text));
        }

        [Fact]
        public void ManualReportSendsTheDueKindsAndSavesTheDate()
        {
            Card(Due);
            Assert.Contains("INP-631115", Click("YccbCommand"));
            Assert.Equal("1", Kind(2, "RepInfo"));
            Assert.Equal("2025-05-06", Kind(0, "CSDate"));
            Assert.Equal("2025-05-06", Saved(AttributeName.ZPCSDateName));
        }

        [Fact]
        public void ReportTheBureauRefusesShowsEachKindOnceUnderOneCode()
        {
            Card("0 2025-04-03 0,41 2025-04-05 0", taxCode: "123");
            string shown = Click("YccbCommand");
            Assert.Contains("增值税发票  2025-04-03 未抄报;纳税人识别号不存在;", shown);
            Assert.Contains("增值税普通发票(卷票) 2025-04-05 未抄报;纳税人识别号不存在;", shown);
            Assert.Single(Regex.Matches(shown, "INP-641106"));
            Assert.Equal("0", Kind(0, "RepInfo"));
        }

        [Fact]
        public void ReportWithoutTheServerShowsTheConnectionCode()
        {
            Card(Due);
            PropertyUtil.SetValue("TaxServerUrl", "http://127.0.0.1:9/");
            try
            {
                Assert.Contains("TCD_777", Click("YccbCommand"));
            }
            finally
            {
                PropertyUtil.SetValue("TaxServerUrl", Bureau);
            }
            Assert.Equal("0", Kind(0, "RepInfo"));
        }

        [Fact]
        public void AutomaticReportRemindsOnceAtExitThatClearingIsPending()
        {
            Card(Due);
            Assert.Contains("INP-431118", Click("YCCBByAuto"));
            Assert.Equal("", Click("YCCBByAuto"));
            Assert.Single(Regex.Matches(Answering(FormMain.ExecuteBeforeExit), "INP-431127"));
        }

        [Fact]
        public void ReportIsDueOnlyOnceTheEarliestPeriodOpens()
        {
            YCCBByAuto auto = (YCCBByAuto)Items().Single(i => i.Text == "YCCBByAuto").Tag;
            Card("0 2025-05-02 0,2 2025-05-02 0");
            Assert.False(auto.checkIsZQ());
            Card("0 2025-05-02 0,11 2025-04-30 0");
            Assert.True(auto.checkIsZQ());
        }

        [Fact]
        public void ClearingWritesTheBureausAnswerToTheCard()
        {
            Card("0 2025-05-06 1,11 2025-05-06 1");
            Assert.Contains("抄报税成功!", Click("AuotQkCommand"));
            Assert.Equal("0", Kind(11, "RepInfo"));
            Assert.Equal("2025-06-15", Kind(0, "LockDate"));
            Assert.Equal("20250506", Saved(AttributeName.HYQKDateName));
        }

        [Fact]
        public void ResultQueryOfAnUnreportedCardShowsWhatIsMissing()
        {
            Card(Due);
            string shown = Click("JgcxCommand");
            Assert.Contains("报税未完成", shown);
            Assert.Contains("系统最近报税日期是2025年04月03日;请使用发票版盘完成报税操作!未抄报;", shown);
            Assert.Equal("0", Kind(0, "RepInfo"));
        }

        [Fact]
        public void ReportingServiceAnswersThroughTheServiceFactory()
        {
            Card(Due);
            Dictionary<string, object> result = (Dictionary<string, object>)ServiceFactory.InvokePubService("YCCBService")[0];
            Assert.Equal(YCCBConst.INFORMATION, result[YCCBConst.MSGTYPE]);
            Assert.Equal("1", Kind(0, "RepInfo"));
        }

        [Fact]
        public void ClearingServiceAnswersThroughTheServiceFactory()
        {
            Card("2 2025-05-06 1");
            Dictionary<string, object> result = (Dictionary<string, object>)ServiceFactory.InvokePubService("QKService")[0];
            Assert.Equal("0", result["ret"]);
            Assert.Equal("0", Kind(2, "RepInfo"));
        }

        [Fact]
        public void MenuNodeOpensTheReportStatusWindow()
        {
            Card(Due);
            Click("MenuControl");
            ReportStatusForm form = Application.OpenForms.OfType<ReportStatusForm>().Single();
            Assert.Equal(PzxzConst.PZXZ, form.Text);
            form.Close();
        }
    }
}
