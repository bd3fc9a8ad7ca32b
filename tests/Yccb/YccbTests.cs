using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
    /// written by each test and the server stand-in run on a free port as the bureau.
    /// </summary>
    public class YccbTests : IClassFixture<YccbTests.Bureau>
    {
        const string Due = "0 2025-04-03 0,2 2025-04-03 0";
        static readonly string Dir = Application.StartupPath;
        static readonly ToolStripMenuItem Plugin = StartHost("Alritec.Fwkp.Yccb");
        readonly string bureau;

        /// <summary>The server stand-in, one for all these tests.</summary>
        public sealed class Bureau : IDisposable
        {
            readonly TaxServerProcess server = new TaxServerProcess();
            public readonly string Url;

            public Bureau()
            {
                Url = server.Start(Path.Combine(Application.StartupPath, "TaxServer"));
            }

            public void Dispose()
            {
                server.Dispose();
            }
        }

        public YccbTests(Bureau server)
        {
            bureau = server.Url;
            PropertyUtil.SetValue("TaxServerUrl", bureau);
        }

        static IEnumerable<ToolStripItem> Items()
        {
            return Commands(Plugin);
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
                PropertyUtil.SetValue("TaxServerUrl", bureau);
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
