using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.MainForm;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Form.Abstract;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.Form.Medium;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Tests.Fplygl
{
    /// <summary>
    /// 007's local jobs as the host window joins them (its menu, its services), on a card state
    /// file written by each test: volumes in the card, on the medium and on extension machine 1.
    /// </summary>
    public partial class FplyglTests : IClassFixture<FplyglTests.Centre>
    {
        static readonly string Dir = Application.StartupPath;
        static readonly ToolStripMenuItem Plugin = StartHost();
        const string Kinds = "<InvType Code=\"0\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" />"
            + "<InvType Code=\"2\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" />";
        const string Stock = "<Stock>" + "<Volume InvType=\"0\" TypeCode=\"1100251130\" HeadCode=\"1001\" Number=\"50\" BuyNumber=\"50\" BuyDate=\"2025-04-01\" Status=\"1\" />"
            + "<Volume InvType=\"2\" TypeCode=\"1100251140\" HeadCode=\"2001\" Number=\"100\" BuyNumber=\"100\" BuyDate=\"2025-05-02\" Status=\"1\" /></Stock>";

        /// <summary>The server stand-in as the service centre, one for all these tests.</summary>
        public sealed class Centre : IDisposable
        {
            readonly TaxServerProcess server = new TaxServerProcess();

            public Centre()
            {
                PropertyUtil.SetValue("TaxServerUrl", server.Start(Path.Combine(Application.StartupPath, "TaxServer")));
                PropertyUtil.SetValue("FwkpDir", Application.StartupPath);
            }

            public void Dispose()
            {
                server.Dispose();
            }
        }

        static ToolStripMenuItem StartHost()
        {
            FormMain main = new FormMain();
            main.MainMenuStrip = Host.Program.BuildMenu(Dir);
            main.Controls.Add(main.MainMenuStrip);
            main.Show();
            return main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "Alritec.Fwkp.Fplygl");
        }

        static IEnumerable<ToolStripItem> Items()
        {
            Plugin.ShowDropDown();
            Plugin.HideDropDown();
            return Plugin.DropDownItems.Cast<ToolStripItem>();
        }

        static void Card(string content, string attributes = "", string mode = "tacmNormal", string dhybz = "", string kinds = Kinds)
        {
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"), $"<TaxCard TaxCode=\"110101201707010057\" Corporation=\"测试\" TaxMode=\"{mode}\" ISTDQY=\"0\" "
                + $"Clock=\"2025-05-06 09:30:00\" ZGJGDMMC=\"11101010000,东城区税务局\" DHYBZ=\"{dhybz}\" {attributes}>{kinds}{content}</TaxCard>");
        }

        static string Volume(int kind, string code, int head, int number, string state) =>
            $"<Volume InvType=\"{kind}\" TypeCode=\"{code}\" HeadCode=\"{head}\" Number=\"{number}\" BuyNumber=\"{number}\" BuyDate=\"2025-05-05\" Status=\"1\" State=\"{state}\" />";

        /// <summary>The volumes of the card's area: "kind code head number state" each.</summary>
        static string[] Held(string area)
        {
            XmlDocument card = new XmlDocument();
            card.Load(Path.Combine(Dir, "TaxCard.xml"));
            return card.DocumentElement.SelectNodes(area).Cast<XmlElement>()
                .Select(v => string.Join(" ", new[] { "InvType", "Kind", "TypeCode", "HeadCode", "Number", "Count", "State" }.Select(v.GetAttribute).Where(a => a != "")))
                .ToArray();
        }

        /// <summary>
        /// Runs the action; each modal window it opens in turn, a window that comes back after
        /// another included, is handed to the next step. Returns every such window's texts.
        /// </summary>
        static string Drive(Action action, params Action<Form>[] steps)
        {
            string texts = "";
            int next = 0;
            Form last = null;
            Exception failure = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (top == null || top == last)
                {
                    return;
                }
                last = top;
                texts += Describe(top) + "\n";
                if (next < steps.Length)
                {
                    // run after the tick returns, so that a window the step opens gets its own turn
                    Action<Form> step = steps[next++];
                    top.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            step(top);
                        }
                        catch (Exception ex)
                        {
                            failure = failure ?? ex;
                            top.DialogResult = DialogResult.Cancel;
                        }
                    }));
                }
                else
                {
                    texts += "[unexpected]\n";
                    top.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            if (failure != null)
            {
                throw new Exception(texts, failure);
            }
            Assert.True(steps.Length == next, texts);
            return texts;
        }

        static string Describe(Control control)
        {
            string text = control.Text + "\n";
            if (control is DataGridView grid)
            {
                text += string.Join("\n", grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value)))) + "\n";
            }
            return text + string.Concat(control.Controls.Cast<Control>().Select(Describe));
        }

        static Action<Form> Click(string text) => form => Find<Button>(form, b => b.Text == text).PerformClick();

        static T Find<T>(Control parent, Func<T, bool> match) where T : Control =>
            parent.Controls.OfType<T>().FirstOrDefault(match) ?? parent.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);

        /// <summary>Clicks the menu command; the plug-in windows it leaves open are closed afterwards.</summary>
        static string Run(string command, params Action<Form>[] steps)
        {
            ToolStripItem item = Items().Single(i => i.Text == command);
            Assert.True(item.Enabled, command);
            return Drive(() => item.PerformClick(), steps);
        }

        static T Window<T>() where T : Form => Application.OpenForms.OfType<T>().Last();

        static void CloseWindows()
        {
            foreach (Form form in Application.OpenForms.OfType<StockList>().ToList())
            {
                form.Close();
            }
        }

        [Fact]
        public void MenuHoldsTheCommandsEnabledAsTheCardAllows()
        {
            string[] medium = { "MediumAllocateEntry", "MediumReclaimEntry", "MediumRevokeEntry" };
            string[] subMachine = { "WebExtensionDownloadEntry", "WebExtensionReturnEntry" };
            string[] gated = { "AccessToTest", "Medium_MenuEntry", "MediumReadEntry", "MediumReturnEntry", "WebApply_MenuEntry", "WebApplyStatusQueryEntry",
                "WebApplySuccessConfirmEntry", "WebDownload_MenuEntry", "WebDownloadEntry", "WebDownloadQueryEntry", "WebExtensionAllocateEntry",
                "WebExtensionStatusQueryEntry", "ReclaimCommand" };
            string[] free = { "AllocateSynController", "EmailSetEntry", "SetVolticketFormatEntry", "StockQueryEntry" };
            Card("<Machine No=\"1\" />");
            Assert.Equal(medium.Concat(subMachine).Concat(gated).Concat(free).OrderBy(t => t), Items().Select(i => i.Text).OrderBy(t => t));
            Assert.Equal(medium.Concat(gated).Concat(free).OrderBy(t => t), Items().Where(i => i.Enabled).Select(i => i.Text).OrderBy(t => t));
            Card("<Machine No=\"1\" />", "Machine=\"1\"");
            Assert.Equal(subMachine.Concat(new[] { "AccessToTest", "Medium_MenuEntry", "MediumReadEntry", "MediumReturnEntry", "WebExtensionStatusQueryEntry" }).Concat(free).OrderBy(t => t),
                Items().Where(i => i.Enabled).Select(i => i.Text).OrderBy(t => t));
            Card("", dhybz: "002");
            Assert.Equal(new[] { "MediumReclaimEntry", "MediumRevokeEntry" }, Items().Where(i => i.Enabled && medium.Contains(i.Text)).Select(i => i.Text).OrderBy(t => t));
            Card("<Machine No=\"1\" />", mode: "tacmNone");
            Assert.Equal(free, Items().Where(i => i.Enabled).Select(i => i.Text).OrderBy(t => t));
        }

        [Fact]
        public void StockQueryListsTheVolumesInTheCard()
        {
            Card(Stock);
            Run("StockQueryEntry");
            StockQuery window = Window<StockQuery>();
            Assert.Equal("发票库存查询", window.Text);
            Assert.Contains("0 H3046 1100251130  00001001 50 2025-04-01 50 00001050", Describe(window));
            Assert.Contains("1 H3064 1100251140  00002001 100 2025-05-02 100 00002100", Describe(window));
            CloseWindows();
        }

        [Fact]
        public void MediumReadTakesTheBoughtVolumesAndListsThoseTheCardHolds()
        {
            Card(Stock + "<Medium>" + Volume(0, "1100251130", 1041, 20, "Bought") + Volume(2, "1100251150", 3001, 10, "Bought")
                + Volume(41, "1100251160", 5001, 30, "Bought") + Volume(2, "1100251170", 4001, 5, "Allotted") + "</Medium>");
            string shown = Run("MediumReadEntry", Click("是"), Click("确定"), form =>
            {
                Assert.Equal("临时使用其他票样的发票种类", form.Text);
                Assert.Contains("VehicleInvPrint 1100251160 00005001 00005030 30 20250505", Describe(form));
                Click("取消")(form);
            }, Click("确定"));
            Assert.Contains("INF000035", shown);
            Assert.Contains("H3064 1100251150 00003001 00003010 10", shown);
            Assert.Contains("未读入的发票", shown);
            Assert.Contains("H3046 1100251130 00001041 20", shown);
            Assert.Equal(new[] { "0 1100251130 1001 50", "2 1100251140 2001 100", "2 1100251150 3001 10", "41 1100251160 5001 30" }, Held("Stock/Volume"));
            Assert.Equal(new[] { "0 1100251130 1041 20 Bought", "2 1100251170 4001 5 Allotted" }, Held("Medium/Volume"));
        }

        [Fact]
        public void RollFormatDialogRunsUpToItsHiddenQuery()
        {
            Card(Stock);
            MemoryAppender log = new MemoryAppender();
            Logger root = ((Hierarchy)LogManager.GetRepository()).Root;
            root.AddAppender(log);
            try
            {
                Run("SetVolticketFormatEntry");
            }
            finally
            {
                root.RemoveAppender(log);
            }
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage.Contains("near \"S14092\": syntax error"));
        }

        [Fact]
        public void MediumAllotWritesTheCountToTheMediumAndRefusesMoreThanTheVolumeHolds()
        {
            Card(Stock + "<Medium /><Machine No=\"1\" />");
            Run("MediumAllocateEntry");
            MediumAllocate window = Window<MediumAllocate>();
            ToolStripButton allot = (ToolStripButton)window.Controls.OfType<ToolStrip>().Single().Items["tool_Choose"];
            Action<Form> count(string value) => form => Find<TextBox>(form, t => t.Name == "dJZat7L2xH").Text = value;
            string refused = Drive(() => allot.PerformClick(), form => { count("60")(form); Find<Button>(form, b => b.Name == "a48ampt60s").PerformClick(); },
                Click("确定"), Click("取消"));
            Assert.Contains("S14724", refused);
            Assert.Empty(Held("Medium/Volume"));
            string shown = Drive(() => allot.PerformClick(), form => { count("20")(form); Find<Button>(form, b => b.Name == "a48ampt60s").PerformClick(); },
                Click("确定"), Click("确定"), Click("确定"));
            Assert.Contains("00001001\n份数：\n20", shown);
            Assert.Equal(new[] { "0 1100251130 1021 30", "2 1100251140 2001 100" }, Held("Stock/Volume"));
            Assert.Equal(new[] { "0 1100251130 1001 20 Allotted" }, Held("Medium/Volume"));
            Assert.Contains("0 H3046 1100251130  00001021 30", Describe(window));
            CloseWindows();
        }

        [Fact]
        public void MediumReturnWritesTheChosenVolumeToTheMedium()
        {
            Card(Stock + "<Medium />");
            Run("MediumReturnEntry");
            MediumReturn window = Window<MediumReturn>();
            Assert.Single(Application.OpenForms.OfType<MediumReturn>());
            Assert.Equal("发票缴销", window.Text);
            DataGridView grid = Find<DataGridView>(window, g => true);
            grid.CurrentCell = grid.Rows[1].Cells[0];
            string shown = Drive(() => window.Controls.OfType<ToolStrip>().Single().Items["tool_Return"].PerformClick(), Click("是"), Click("是"), Click("确定"));
            Assert.Contains("1 H3064 1100251140  00002001 100", shown);
            Assert.Contains("票源退回成功，清单已上报！", shown);
            Assert.Equal(new[] { "0 1100251130 1001 50" }, Held("Stock/Volume"));
            Assert.Equal(new[] { "2 1100251140 2001 100 Returned" }, Held("Medium/Volume"));
            Assert.Single(grid.Rows.Cast<DataGridViewRow>());
            CloseWindows();
        }

        [Fact]
        public void MediumReclaimTakesBackWhatExtensionMachinesPutOnTheMedium()
        {
            Card(Stock + "<Medium>" + Volume(2, "1100251140", 2101, 40, "Reclaim") + Volume(0, "1100251130", 1051, 10, "Returned") + "</Medium><Machine No=\"1\" />");
            string shown = Run("MediumReclaimEntry", Click("是"), Click("确定"), Click("确定"));
            Assert.Contains("回收发票信息", shown);
            Assert.Contains("H3064 1100251140 00002101 00002140 40", shown);
            Assert.Equal(new[] { "0 1100251130 1001 50", "2 1100251140 2001 100", "2 1100251140 2101 40" }, Held("Stock/Volume"));
            Assert.Equal(new[] { "0 1100251130 1051 10 Returned" }, Held("Medium/Volume"));
        }

        [Fact]
        public void MediumRevokeTakesBackWhatThisCardWroteToTheMedium()
        {
            Card("<Medium>" + Volume(2, "1100251140", 2101, 40, "Reclaim") + Volume(0, "1100251130", 1051, 10, "Returned")
                + Volume(2, "1100251140", 2001, 100, "Allotted") + "</Medium><Machine No=\"1\" />");
            string shown = Run("MediumRevokeEntry", Click("是"), Click("确定"), Click("确定"));
            Assert.Contains("H3046 1100251130 00001051 00001060 10", shown);
            Assert.Equal(new[] { "0 1100251130 1051 10", "2 1100251140 2001 100" }, Held("Stock/Volume"));
            Assert.Equal(new[] { "2 1100251140 2101 40 Reclaim" }, Held("Medium/Volume"));
            Card("<Machine No=\"1\" />");
            Assert.Contains("TCD_9201", Run("MediumRevokeEntry", Click("是"), Click("确定"), Click("确定")));
        }

        [Fact]
        public void EmailExportSettingIsSaved()
        {
            Card(Stock);
            Run("EmailSetEntry", form =>
            {
                Find<TextBox>(form, t => t.Name == "EmailRecipient").Text = "tax@example.com";
                Click("确定")(form);
            });
            Assert.Equal("tax@example.com", PropertyUtil.GetValue("EmailRecipient"));
        }

        [Fact]
        public void AccessToTestSaysTheUploadTrialIsClosed()
        {
            Card(Stock);
            Assert.Contains("试传税控盘功能已暂时关闭！", Run("AccessToTest", Click("确定")));
        }

        [Fact]
        public void CommandsBehindTheDriverVersionCheckShowItsRefusal()
        {
            Card(Stock + "<Machine No=\"1\" />");
            Assert.Contains("INF000015\nS23912", Run("WebExtensionAllocateEntry", Click("确定")));
            Assert.Contains("无网上发票回收权限！", Run("ReclaimCommand", Click("确定")));
        }

        [Fact]
        public void StockAndAllocationServicesAnswerFromTheCard()
        {
            Card(Stock + "<Machine No=\"1\">" + Volume(2, "1100251140", 2101, 40, "") + "</Machine>");
            string stock = (string)ServiceFactory.InvokePubService("GetStockInfoService", new object[0])[0];
            Assert.Contains("<ErrCode>0000</ErrCode>", stock);
            Assert.Contains("<Info><invType>2</invType><fpdm>1100251140</fpdm><invStart>2001</invStart><invNum>100</invNum><BuyDate>20250502</BuyDate><Count>1</Count></Info>", stock);
            Assert.Contains("<errorCode>9014</errorCode>", (string)ServiceFactory.InvokePubService("AllocateExcuteService", "0", "81", "1", "1001", "1010")[0]);
            Assert.Contains("<errorCode>TCD_9312</errorCode>", (string)ServiceFactory.InvokePubService("AllocateExcuteService", "0", "82", "1", "1001", "1010")[0]);
            Assert.Contains("<ReturnCode>9999</ReturnCode><ReturnCodeDescribe>发票份数类型错误</ReturnCodeDescribe>", (string)ServiceFactory.InvokePubService("ReturnExcuteService", "5", "1100251140", "2101", "40", "1")[0]);
            string returned = (string)ServiceFactory.InvokePubService("ReturnExcuteService", "100", "1100251140", "2101", "40", "1")[0];
            Assert.Contains("<ReturnCode>9999</ReturnCode>", returned);
            Assert.Equal(new[] { "2 1100251140 2101 40" }, Held("Unlock[@Area='SubReturn']"));
            Assert.Empty(Held("Machine/Volume"));
        }

        [Fact]
        public void ServicesAskingTheCentreAnswerFromTheServersFile()
        {
            Card("<Stock><Volume InvType=\"0\" TypeCode=\"1100251130\" HeadCode=\"1001\" Number=\"40\" BuyNumber=\"50\" BuyDate=\"2025-05-05\" Status=\"1\" /></Stock><Machine No=\"1\" />");
            Taxpayer(Offer(0, "1100251130", 1001, 50, "Downloaded") + Offer(0, "1100251130", 3001, 50, "Offered")
                + Allotment(1, 0, "1100251130", 1041, 10, "Allotted") + Allotment(1, 2, "1100251140", 2001, 20, "Downloaded"));
            string records = (string)ServiceFactory.InvokePubService("QueryAllocateInfoService", "1", "1", "0", "2025-05-01", "2025-05-06")[0];
            Assert.Contains("<record><machineNum>1</machineNum><typeName>增值税普通发票</typeName><typeCode>1100251140</typeCode><startNum>00002001</startNum>"
                + "<endNum>00002020</endNum><count>20</count><buyDate>2025-05-05</buyDate><allocStatus>已下载</allocStatus></record>", records);
            Assert.DoesNotContain("00001041", records);
            string waiting = (string)ServiceFactory.InvokePubService("DownloadQueryService", "0", "1")[0];
            Assert.Contains("<typeCode>1100251130</typeCode><startNum>00001041</startNum><endNum>00001050</endNum><count>10</count>", waiting);
            Assert.DoesNotContain("00002001", waiting);
            Assert.Contains("<issueditem><fplx_Dm>0</fplx_Dm><Fpdm>1100251130</Fpdm><Qshm>1001</Qshm><Fpfs>40</Fpfs></issueditem></newsign>",
                (string)ServiceFactory.InvokePubService("ReclaimQueryService", "2025-05-01", "2025-05-06", "0", "0", "")[0]);
            Assert.Contains("<RETURNCODE>0000</RETURNCODE><RETURNMESSAGE></RETURNMESSAGE><FPXX><FPLXDM>0</FPLXDM><FPZLDM>1100251130</FPZLDM><FPQSH>1001</FPQSH><FPFS>40</FPFS></FPXX>",
                (string)ServiceFactory.InvokePubService("ReclaimExcuteService", "0", "1100251130", "1001", "40")[0]);
            Assert.Contains("<ReturnCode>0000</ReturnCode><ReturnMessage></ReturnMessage><LocalInfo><InvoiceType>0</InvoiceType><TypeCode>1100251130</TypeCode>"
                + "<InvoiceCode>3011</InvoiceCode><InvoiceNum>10</InvoiceNum></LocalInfo>", (string)ServiceFactory.InvokePubService("DownloadExcuteService", "0", "1100251130", "3011", "10")[0]);
            Assert.Equal(new[] { "0 1100251130 3011 10" }, Held("Stock/Volume"));
            Assert.Empty(Held("Unlock"));
            Assert.Equal(new[] { "1001 40 Reclaimed", "1041 10 Downloaded", "3001 10 Offered", "3011 10 Downloaded", "3021 30 Offered" }, Server("Offer", "HeadCode", "Number", "State"));
        }
    }
}
