using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Controller.WebDownload;
using Alritec.Fwkp.Fplygl.Form.WebApply;
using WebApplyAddressStorage;
using Xunit;

namespace Tests.Fplygl
{
    /// <summary>
    /// 007's online jobs on the server stand-in: each test writes the taxpayer's file
    /// (TaxServer/fplygl/&lt;tax code&gt;.xml) and the card, runs the job from the host menu, or
    /// from just behind the licence-like check that stops its menu entry, and reads both back.
    /// </summary>
    public partial class FplyglTests
    {
        static string Served => Path.Combine(Dir, "TaxServer", "fplygl", "110101201707010057.xml");

        const string MoreKinds = "<InvType Code=\"11\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" />"
            + "<InvType Code=\"12\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" />";

        static void Taxpayer(string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Served));
            File.WriteAllText(Served, "<Taxpayer>" + content + "</Taxpayer>");
        }

        /// <summary>The server's elements of the name: the attributes asked for, each element's in one line.</summary>
        static string[] Server(string name, params string[] attributes) => XDocument.Load(Served).Root.Elements(name)
            .Select(e => string.Join(" ", attributes.Select(a => (string)e.Attribute(a)))).ToArray();

        static string Offer(int kind, string code, int head, int number, string state, string date = "20250505") =>
            $"<Offer InvType=\"{kind}\" TypeCode=\"{code}\" HeadCode=\"{head}\" Number=\"{number}\" Date=\"{date}\" State=\"{state}\" />";

        static string Allotment(int machine, int kind, string code, int head, int number, string state) =>
            $"<Allotment Machine=\"{machine}\" InvType=\"{kind}\" TypeCode=\"{code}\" HeadCode=\"{head}\" Number=\"{number}\" Date=\"20250505\" State=\"{state}\" />";

        static T Named<T>(Control parent, string name) where T : Control => Find<T>(parent, c => c.Name == name);

        static Action<Form> Set(string name, string value) => form => Named<Control>(form, name).Text = value;

        static void Press(Form form, string name) => form.Controls.OfType<ToolStrip>().Concat(form.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>()))
            .SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Name == name).PerformClick();

        /// <summary>The longest start of the text within the limit of bytes in the default code page.</summary>
        static string Fits(string text, int limit) =>
            Enumerable.Range(0, text.Length + 1).Select(n => text.Substring(0, n)).Last(t => System.Text.Encoding.Default.GetByteCount(t) <= limit);

        static void Choose(ComboBox box, string text) =>
            box.SelectedIndex = box.Items.Cast<DataRowView>().Select(r => r[box.DisplayMember].ToString()).ToList().IndexOf(text);

        [Fact]
        public void OnlineApplicationForTwoKindsIsRecordedByTheServer()
        {
            Card(MoreKinds);
            Taxpayer("<Apply Kind=\"ZYFP\" Name=\"增值税专用发票\" TypeCode=\"1100251130\" Limit=\"100\" />"
                + "<Apply Kind=\"PTFP\" Name=\"增值税普通发票\" TypeCode=\"1100251140\" Limit=\"100\" />"
                + "<Apply Kind=\"JDC\" Name=\"机动车销售统一发票\" TypeCode=\"1100251230\" Limit=\"100\" />"
                + "<Apply Kind=\"HY\" Name=\"货物运输业增值税专用发票\" TypeCode=\"1100251220\" Limit=\"60\" />");
            string replies = Path.Combine(Dir, "WebApply");
            Directory.CreateDirectory(replies);
            PropertyUtil.SetValue("WebApplyPath", replies);
            new WebApplyAddressStore().Reset();
            foreach (string kind in new[] { "JDC", "HY" })
            {
                Run("WebApply_MenuEntry");
                WebApplyInput window = Window<WebApplyInput>();
                Drive(() => WinForms.Call(Named<Label>(window, "lbJFQYTJLS"), "OnClick", EventArgs.Empty), Click("确定"));
                WinForms.Call(Named<Label>(window, "llSelectAddress"), "OnClick", EventArgs.Empty);
                Choose(Named<ComboBox>(window, "cmbSelectFP"), "JDC");
                Assert.Equal(kind == "JDC" ? "100" : "70", Named<Label>(window, "lbFPKSHM").Text);
                Choose(Named<ComboBox>(window, "cmbSelectFP"), kind);
                Set("txtFPQSHM", kind == "JDC" ? "30" : "20")(window);
                Set("txtLXR", "张三，张三，张三，张三，")(window);
                Assert.Equal(Fits("张三，张三，张三，张三，", 20), Named<Control>(window, "txtLXR").Text);
                Set("txtLXR", "张三")(window);
                Set("txtLXDH", "13800000000")(window);
                if (kind == "JDC")
                {
                    Named<RadioButton>(window, "rdoisjz").Checked = true;
                    Drive(() => Named<Button>(window, "btnSelect").PerformClick(), form =>
                    {
                        Press(form, "tsbAdd");
                        Set("txt_receiverName", "李四")(form);
                        Set("txt_cellphone", "13900000000")(form);
                        string longAddress = string.Concat(Enumerable.Repeat("东城区，", 60));
                        Set("txt_address", longAddress)(form);
                        Assert.Equal(Fits(longAddress, 200), Named<Control>(form, "txt_address").Text);
                        Set("txt_address", "北京市东城区1号")(form);
                        Named<Button>(form, "btn_state").PerformClick();
                        DataGridView grid = Named<DataGridView>(form, "dgv_addressInfo");
                        grid.CurrentCell = grid.Rows[0].Cells[1];
                        Press(form, "tsbQuery");
                    });
                    Assert.Contains("收票方：李四", Named<Label>(window, "lbXZDGR").Text);
                }
                Assert.Contains("INP-100106", Drive(() => Named<Button>(window, "btnConfirm").PerformClick(), Click("确定")));
            }
            Assert.Equal(new[] { "JDC 30 1 mail 李四 北京市东城区1号 13900000000", "HY 20 1 local " }, Server("Application", "Kind", "Count", "Status", "Delivery", "Address"));
            Assert.Equal("1", PropertyUtil.GetValue("AgreeWebApplyProtocol"));
        }

        const string Applications = "<Apply Kind=\"JDC\" Name=\"机动车销售统一发票\" TypeCode=\"1100251230\" Limit=\"100\" />"
            + "<Application Id=\"SQ202504200001\" Kind=\"JDC\" TypeCode=\"1100251230\" Count=\"10\" Time=\"20250420100000\" Status=\"2\" Confirmed=\"N\" />"
            + "<Application Id=\"SQ202505030002\" Kind=\"JDC\" TypeCode=\"1100251230\" Count=\"30\" Time=\"20250503100000\" Status=\"1\" Confirmed=\"N\" />";

        [Fact]
        public void ApplicationStatusQueryListsTheServersApplicationsFromTheChosenDay()
        {
            Card("");
            Taxpayer(Applications);
            Assert.Contains("INF_FPGL_Entry_Init_01", Run("WebApplyStatusQueryEntry", Click("确定")));
            string refused = Drive(() => new Alritec.Fwkp.Fplygl.Controller.WebApply.WebApplyStatusQueryController(), Click("确定"), Click("确定"));
            Assert.Contains("H7450", refused);
            string listed = "";
            Drive(() => new WebApplyStatusQuery(false).ShowDialog(), form =>
            {
                Named<CheckBox>(form, "checkBoxStartTimeInvoiceStatusQuery").Checked = true;
                Named<DateTimePicker>(form, "dateTimePickerStartInvoiceStatusQuery").Value = new DateTime(2025, 5, 1);
                Named<CheckBox>(form, "checkBoxEndTimeInvoiceStatusQuery").Checked = true;
                Named<DateTimePicker>(form, "dateTimePickerEndInvoiceStatusQuery").Value = new DateTime(2025, 5, 31);
                Named<Button>(form, "buttonQueryStatusQuery").PerformClick();
                DataGridView grid = Named<DataGridView>(form, "dataGridViewInvoiceStatusQuery");
                listed = Describe(grid);
                WinForms.Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(grid.Columns["Detail"].Index, 0));
                form.Close();
            }, detail => detail.Close());
            Assert.Contains("1  —  网络发票申请 SQ202505030002  H6990 1100251230 机动车销售统一发票 30 2025-05-03 10:00:00", listed);
            Assert.DoesNotContain("SQ202504200001", listed);
        }

        [Fact]
        public void SuccessRevokeStopsWhereTheKindsAreHiddenLabels()
        {
            Card("");
            Taxpayer(Applications);
            Assert.Contains("无网上发票申领冲红权限！", Run("WebApplySuccessConfirmEntry", Click("确定")));
            Assert.Contains("H7450", Drive(() => new Alritec.Fwkp.Fplygl.Controller.WebApply.WebApplySuccessRevokeController().Execute(), Click("确定"), Click("确定")));
            bool dataExist = true;
            Assert.Contains("无成功发票可以冲红！", Drive(() => new WebApplySuccessRevoke(out dataExist), Click("确定")));
            Assert.False(dataExist);
        }

        [Fact]
        public void WebDownloadListsTheOfferAndTakesTwoElectronicVolumesForTheCountAsked()
        {
            Card("<InvType Code=\"51\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" /><Stock />", dhybz: "1");
            Taxpayer(Offer(0, "1100251130", 3001, 50, "Offered") + Offer(0, "1100251130", 3101, 50, "Downloaded")
                + Offer(51, "1100251160", 7001, 6, "Offered") + Offer(51, "1100251160", 8001, 10, "Offered"));
            Assert.Contains("INP-243516", Run("WebDownloadEntry", Click("确定")));
            string listed = "";
            string shown = Drive(() => new WebDownloadController().Execute(), list =>
            {
                Named<CheckBox>(list, "Cbtn_starttime").Checked = true;
                Named<CheckBox>(list, "Cbtn_endtime").Checked = true;
                Named<DateTimePicker>(list, "Dtp_start").Value = new DateTime(2025, 5, 5);
                Named<DateTimePicker>(list, "Dtp_end").Value = new DateTime(2025, 5, 6);
                Named<Button>(list, "Btn_continue").PerformClick();
                listed = Describe(Named<DataGridView>(list, "gkbzDataGridView"));
                Assert.Throws<FormatException>(() => Named<Button>(list, "Btn_OK").PerformClick());
                Named<Button>(list, "Btn_cancel").PerformClick();
            }, manual =>
            {
                Choose(Named<ComboBox>(manual, "cmbFpHZYS"), "卷式普票");
                Set("edtInvCount", Named<TextBox>(manual, "edtInvHead").Text)(manual);
                Named<Button>(manual, "btnOK").PerformClick();
            }, Click("确定"));
            Assert.Contains("\nTrue H3046 1100251130 H7016 50\n\n", listed);
            Assert.Contains("H426 1100251160 00007001 00007006 6\nH426 1100251160 00008001 00008004 4", shown);
            Assert.Equal(new[] { "51 1100251160 7001 6", "51 1100251160 8001 4" }, Held("Stock/Volume"));
            Assert.Empty(Held("Unlock"));
            Assert.Equal(new[] { "3001 50 Offered", "3101 50 Downloaded", "7001 6 Downloaded", "8001 4 Downloaded", "8005 6 Offered" },
                Server("Offer", "HeadCode", "Number", "State"));
        }

        [Fact]
        public void ManualDownloadTakesPartOfAnOfferedVolumeAndRefusesNumbersOutsideIt()
        {
            Card("<Stock />", dhybz: "1");
            Taxpayer(Offer(0, "1100251130", 3001, 50, "Offered"));
            Action<Form> manual(string head) => form =>
            {
                Choose(Named<ComboBox>(form, "cmbFpHZYS"), "专用");
                Set("edtInvCode", "1100251130")(form);
                Set("edtInvHead", head)(form);
                Set("edtInvCount", "10")(form);
                Named<Button>(form, "btnOK").PerformClick();
            };
            Action<Form> cancel = list => Named<Button>(list, "Btn_cancel").PerformClick();
            Assert.Contains("发票号码不在可下载的发票段内", Drive(() => new WebDownloadController().Execute(), cancel, manual("3045"), Click("确定")));
            Assert.Empty(Held("Stock/Volume"));
            Assert.Equal(new[] { "3001 50 Offered" }, Server("Offer", "HeadCode", "Number", "State"));
            Assert.Contains("H3046 1100251130 00003011 00003020 10", Drive(() => new WebDownloadController().Execute(), cancel, manual("3011"), Click("确定")));
            Assert.Equal(new[] { "0 1100251130 3011 10" }, Held("Stock/Volume"));
            Assert.Equal(new[] { "3001 10 Offered", "3011 10 Downloaded", "3021 30 Offered" }, Server("Offer", "HeadCode", "Number", "State"));
        }

        [Fact]
        public void CancelledDownloadListOpensTheManualDialogOnACardWithoutDownloadFlag()
        {
            Card("<Stock />", kinds: "<InvType Code=\"0\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" />");
            Taxpayer(Offer(0, "1100251130", 3001, 50, "Offered"));
            Assert.Contains("INP-243516", Run("WebDownloadEntry", Click("确定")));
            string listed = "";
            int kinds = -1;
            Drive(() => new WebDownloadController().Execute(), list =>
            {
                Named<Button>(list, "Btn_continue").PerformClick();
                listed = Describe(Named<DataGridView>(list, "gkbzDataGridView"));
                Named<Button>(list, "Btn_cancel").PerformClick();
            }, manual =>
            {
                Assert.Equal("手动分发发票卷", manual.Text);
                kinds = Named<ComboBox>(manual, "cmbFpHZYS").Items.Count;
                Named<Button>(manual, "btnOK").PerformClick();
                Named<Button>(manual, "btnCancel").PerformClick();
            });
            Assert.Contains("\nTrue H3046 1100251130 H7016 50\n", listed);
            Assert.Equal(0, kinds);
            Assert.Empty(Held("Stock/Volume"));
        }

        [Fact]
        public void DownloadQueryListsTheVolumesDownloadedInTheChosenDays()
        {
            Card("");
            Taxpayer(Offer(0, "1100251130", 3001, 50, "Downloaded") + Offer(0, "1100251130", 2001, 50, "Downloaded", "20250420")
                + Offer(2, "1100251140", 5001, 100, "Offered") + Allotment(1, 0, "1100251130", 3001, 20, "Downloaded"));
            string listed = "";
            Run("WebDownloadQueryEntry", input => Named<Button>(input, "btnNext").PerformClick(), result =>
            {
                listed = Describe(result);
                result.Close();
            });
            Assert.Contains("\n0 H3046 1100251130 00003001 00003050 50 2025-05-05\n1 H3046 1100251130 00003001 00003020 20 2025-05-05\n", listed);
            Assert.DoesNotContain("00002001", listed);
        }

        const string SubMachineStock = "<Stock><Volume InvType=\"0\" TypeCode=\"1100251130\" HeadCode=\"1001\" Number=\"20\" BuyNumber=\"20\" BuyDate=\"2025-05-05\" Status=\"1\" /></Stock>";

        [Fact]
        public void AllotmentToAnExtensionMachineIsConfirmedByTheServerAndTheWindowRefusesMoreThanTheVolume()
        {
            Card("<Stock><Volume InvType=\"0\" TypeCode=\"1100251130\" HeadCode=\"1021\" Number=\"30\" BuyNumber=\"50\" BuyDate=\"2025-04-01\" Status=\"1\" /></Stock>"
                + "<Machine No=\"1\">" + Volume(0, "1100251130", 1001, 20, "") + "</Machine>"
                + "<Unlock Area=\"Allot\" Kind=\"0\" TypeCode=\"1100251130\" HeadCode=\"1001\" Count=\"20\" Machine=\"1\" />", kinds: Kinds.Replace("RepInfo=\"0\"", "RepInfo=\"1\""));
            Taxpayer("");
            string allotted = Drive(() => new Alritec.Fwkp.Fplygl.Controller.WebExtension.AllocateSynController().Run(), Click("是"), Click("确定"));
            Assert.Contains("分配发票信息\n\nH3046 1100251130 00001001 00001020 20", allotted);
            Assert.Empty(Held("Unlock"));
            Assert.Equal(new[] { "1 0 1100251130 1001 20 Allotted" }, Server("Allotment", "Machine", "InvType", "TypeCode", "HeadCode", "Number", "State"));
            Alritec.Fwkp.Fplygl.Form.WebExtension.WebExtensionAllocate window = new Alritec.Fwkp.Fplygl.Form.WebExtension.WebExtensionAllocate();
            window.Show();
            new Alritec.Fwkp.Fplygl.Controller.WebExtension.WebExtensionAllocateController().Execute(window);
            DataGridView grid = Named<DataGridView>(window, "csdg_Stock");
            grid.CurrentCell = grid.Rows[0].Cells[0];
            Action<Form> allot(string count) => input =>
            {
                Set("FPHM_Z", count)(input);
                Set("FPFS", "1")(input);
                Named<Button>(input, "ButtonConfirm").PerformClick();
            };
            string shown = Drive(() => Press(window, "tool_Choose"), allot("31"), Click("确定"), allot("20"), Click("确定"), Click("确定"), Click("取消"));
            Assert.Contains("FPL103", shown);
            Assert.Contains("TCD_9312", shown);
            Assert.Contains("H3046\n00000000\n00000000\n00000029", shown);
            Assert.Equal(new[] { "0 1100251130 1021 30" }, Held("Stock/Volume"));
            Assert.Equal(new[] { "0 1100251130 1001 20" }, Held("Machine/Volume"));
            window.Close();
        }

        [Fact]
        public void ExtensionMachineConfirmsTheAllottedVolumeItReadAndListsThoseWaiting()
        {
            Card("<Stock /><Unlock Area=\"Download\" Kind=\"0\" TypeCode=\"1100251130\" HeadCode=\"1001\" Count=\"20\" Machine=\"0\" />", "Machine=\"1\"");
            Taxpayer(Allotment(1, 0, "1100251130", 1001, 20, "Sent") + Allotment(1, 0, "1100251130", 1021, 10, "Allotted") + Allotment(2, 0, "1100251130", 1031, 10, "Allotted"));
            Assert.Contains("其他行业政务发票，不支持此功能！", Run("WebExtensionDownloadEntry", Click("确定")));
            string listed = "";
            string shown = Drive(() => new Alritec.Fwkp.Fplygl.Controller.WebExtension.WebExtensionDownloadController().Execute(), Click("是"), Click("确定"), form =>
            {
                Named<CheckBox>(form, "XFKTimeChk").Checked = true;
                Named<CheckBox>(form, "KPRQChk").Checked = true;
                Named<DateTimePicker>(form, "XFKStartTimePicker").Value = new DateTime(2025, 5, 5);
                Named<DateTimePicker>(form, "XFKEndTimePicker").Value = new DateTime(2025, 5, 6);
                Named<Button>(form, "ExtensionDownLoadBtn").PerformClick();
                DataGridView grid = Named<DataGridView>(form, "DataGridFPGL");
                listed = Describe(grid);
                grid.Rows[0].Cells["chk"].Value = true;
                Assert.Throws<FormatException>(() => Named<Button>(form, "OKBtn").PerformClick());
                form.Close();
            });
            Assert.Contains("下载发票成功\n\nH3046 1100251130 00001001 00001020 20", shown);
            Assert.Contains("\nFalse H3046 1100251130 H7016 10\n\n", listed);
            Assert.Equal(new[] { "0 1100251130 1001 20" }, Held("Stock/Volume"));
            Assert.Empty(Held("Unlock"));
            Assert.Equal(new[] { "1 1001 Downloaded", "1 1021 Allotted", "2 1031 Allotted" }, Server("Allotment", "Machine", "HeadCode", "State"));
        }

        [Fact]
        public void ExtensionMachineReturnsAVolumeToItsMainMachine()
        {
            Card("<Stock><Volume InvType=\"0\" TypeCode=\"1100251130\" HeadCode=\"1021\" Number=\"10\" BuyNumber=\"10\" BuyDate=\"2025-05-05\" Status=\"1\" />"
                + "<Volume InvType=\"0\" TypeCode=\"1100251130\" HeadCode=\"1041\" Number=\"5\" BuyNumber=\"5\" BuyDate=\"2025-05-05\" Status=\"0\" /></Stock>"
                + "<Unlock Area=\"SubReturn\" Kind=\"0\" TypeCode=\"1100251130\" HeadCode=\"1001\" Count=\"20\" Machine=\"1\" />", "Machine=\"1\"");
            Taxpayer(Allotment(1, 0, "1100251130", 1001, 20, "Downloaded") + Allotment(1, 0, "1100251130", 1021, 10, "Downloaded"));
            Assert.Contains("INP-243515", Run("WebExtensionReturnEntry", Click("确定")));
            Assert.Contains("退回发票成功\n\nH3046 1100251130 00001001 00001020 20", Drive(() => new Alritec.Fwkp.Fplygl.Command.ReturnSession().ReturnPositiveInvoice(), Click("是"), Click("确定")));
            Assert.Empty(Held("Unlock"));
            Assert.Equal(new[] { "1 1001 20 Returned", "1 1021 10 Downloaded" }, Server("Allotment", "Machine", "HeadCode", "Number", "State"));
            Alritec.Fwkp.Fplygl.Form.WebExtension.WebExtensionReturn window = new Alritec.Fwkp.Fplygl.Form.WebExtension.WebExtensionReturn();
            window.Show();
            new Alritec.Fwkp.Fplygl.Controller.WebExtension.WebExtensionReturnController().Execute(window);
            DataGridView grid = Named<DataGridView>(window, "csdg_Stock");
            Assert.Contains("H3046 0.00 1100251130  H7016 10 00001030", Describe(grid));
            WinForms.Get<ToolStripComboBox>(window, "tool_cmb_Month").SelectedIndex = 5;
            Assert.Contains("00001030", Describe(grid));
            Assert.DoesNotContain("00001045", Describe(grid));
            grid.CurrentCell = grid.Rows[0].Cells[0];
            Drive(() => Press(window, "tool_Return"));
            Assert.Equal(new[] { "0 1100251130 1021 10", "0 1100251130 1041 5" }, Held("Stock/Volume"));
            window.Close();
        }

        [Fact]
        public void AllotmentStatusQueryListsTheServersAllotmentsNotReturned()
        {
            Card("");
            Taxpayer(Allotment(1, 0, "1100251130", 1001, 20, "Downloaded") + Allotment(1, 2, "1100251140", 2001, 50, "Returned")
                + Allotment(2, 0, "1100251130", 1021, 10, "Allotted"));
            Assert.Contains("S19678", Run("WebExtensionStatusQueryEntry", Click("确定")));
            string listed = "";
            Drive(() => new Alritec.Fwkp.Fplygl.Controller.WebExtension.WebExtensionStatusQueryController().Execute(), input =>
            {
                Choose(Named<ComboBox>(input, "CMBXQZT"), "未取消");
                Named<Button>(input, "btnQuery").PerformClick();
                Named<Button>(input, "btnCancel").PerformClick();
            }, result =>
            {
                listed = Describe(result);
                result.Close();
            });
            Assert.Contains("\n1 增值税专用发票 1100251130 00001001 00001020 20 2025-05-05 已下载\n2 增值税专用发票 1100251130 00001021 00001030 10 2025-05-05 已分配\n", listed);
            Assert.DoesNotContain("已退回", listed);
        }

        [Fact]
        public void ReclaimConfirmsTheVolumeGivenBackAndListsTheMainMachinesRemainingVolumes()
        {
            Card("<Stock><Volume InvType=\"0\" TypeCode=\"1100251130\" HeadCode=\"3001\" Number=\"50\" BuyNumber=\"50\" BuyDate=\"2025-05-05\" Status=\"1\" /></Stock>"
                + "<Machine No=\"1\" /><Unlock Area=\"MainReturn\" Kind=\"0\" TypeCode=\"1100251130\" HeadCode=\"1001\" Count=\"50\" Machine=\"0\" />");
            Taxpayer(Offer(0, "1100251130", 1001, 50, "Reclaiming") + Offer(0, "1100251130", 3001, 50, "Downloaded")
                + Allotment(1, 0, "1100251130", 3001, 20, "Downloaded") + Offer(2, "1100251140", 5001, 100, "Offered"));
            string listed = "";
            string shown = Drive(() => new Alritec.Fwkp.Fplygl.Controller.WebExtension.WebExtensionReclaimController().Execute(), Click("是"), Click("确定"), form =>
            {
                Named<Button>(form, "button2").PerformClick();
                DataGridView grid = Named<DataGridView>(form, "dataGridViewReclaim");
                listed = Describe(grid);
                grid.Rows[0].Cells["选择"].Value = true;
                Assert.Throws<FormatException>(() => Named<Button>(form, "buttonReclaim").PerformClick());
                form.Close();
            });
            Assert.Contains("回收发票成功\n\nH3046 1100251130 00001001 00001050 50", shown);
            Assert.Contains("\nFalse 0 H3046 1100251130 H7016 H7016 30 2025-05-05 公共人员\n\n", listed);
            Assert.Equal(new[] { "0 1100251130 3001 50" }, Held("Stock/Volume"));
            Assert.Empty(Held("Unlock"));
            Assert.Equal(new[] { "1001 Reclaimed", "3001 Downloaded", "5001 Offered" }, Server("Offer", "HeadCode", "State"));
        }
    }
}
