using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Alritec.Framework.Plugin.Core.Util;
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
    }
}
