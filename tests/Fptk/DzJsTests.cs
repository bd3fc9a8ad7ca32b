using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Entry;
using Alritec.Fwkp.Fptk.Form;
using Microsoft.Win32;
using Model = Alritec.Fwkp.BusinessObject.Invoice;
using Xunit;
using static Tests.WinForms;

namespace Tests.Fptk
{
    /// <summary>
    /// 002's electronic and roll invoices and the statement interface, on a card written by each
    /// test (electronic kind 51, roll kind 41, ordinary kind 2). From the host menu each entry stops
    /// where the card's current code and number are formatted by a hidden string (FptkTests); these
    /// tests open the forms with the card's code and number as the entries do next and drive their
    /// buttons and grid cells. Host message boxes are answered 是 unless a test says otherwise.
    /// </summary>
    public class DzJsTests : IDisposable
    {
        static readonly string Dir = Application.StartupPath;
        static readonly ToolStripMenuItem Plugin = StartHost("Alritec.Fwkp.Fptk");

        public DzJsTests()
        {
            Card("");
            PropertyUtil.SetValue("MaxBMBBBH", "33.0");
        }

        /// <summary>The options a test set (detail list, auto print, commodity codes) back to their defaults.</summary>
        public void Dispose()
        {
            PropertyUtil.SetValue("S2688", "S2720");
            PropertyUtil.SetValue("FLBM", "1");
        }

        static void Card(string attributes)
        {
            string kinds = string.Concat(new[] { "51:011002500511", "41:011002500411", "2:1100251230" }.Select(k => k.Split(':')).Select(k =>
                $"<InvType Code=\"{k[0]}\" CSDate=\"2025-05-02\" LockDate=\"2025-05-15\" RepInfo=\"0\" CurCode=\"{k[1]}\" CurNum=\"00012001\" EndNum=\"00012100\" SQSL=\"0.13,0.09,0.06\" />"));
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"), "<TaxCard TaxCode=\"110101201707010057\" Corporation=\"北京测试商贸有限公司\" TaxMode=\"tacmNormal\" "
                + "ISTDQY=\"0\" Clock=\"2025-05-06 09:30:00\" ZGJGDMMC=\"11101010000,北京市东城区税务局\" Machine=\"0\" InvControlNum=\"499000152106\" "
                + $"QYLX=\"NCPSG,NCPXS\" {attributes}>{kinds}</TaxCard>");
        }

        static InvCodeNum Current(InvoiceType2 kind) => TaxCardFactory.CreateTaxCard().GetCurrentInvCode(kind);

        /// <summary>The electronic form the entries open after their stop, with the card's code and number.</summary>
        static InvoiceForm_DZ Dz(ZYFP_LX kind)
        {
            InvCodeNum current = Current(InvoiceType2.DZFP);
            InvoiceForm_DZ form = new InvoiceForm_DZ(InvoiceType2.DZFP, kind, current.InvTypeCode, current.InvNum);
            form.Show();
            return form;
        }

        static InvoiceForm_JS Js()
        {
            InvCodeNum current = Current(InvoiceType2.JSFP);
            InvoiceForm_JS form = new InvoiceForm_JS(InvoiceType2.JSFP, ZYFP_LX.ZYFP, current.InvTypeCode, current.InvNum);
            form.Show();
            return form;
        }

        /// <summary>
        /// Runs the action; each modal window it opens is handled by the next step given: a text
        /// clicks the button of that text, an Action&lt;Form&gt; runs. Without steps left a host
        /// message box is answered 是 and any other window closed. Returns what the windows showed.
        /// </summary>
        static string Drive(Action action, params object[] steps)
        {
            string texts = "";
            Queue<object> step = new Queue<object>(steps);
            HashSet<Form> seen = new HashSet<Form>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (top != null && seen.Add(top))
                {
                    texts += top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(top) + Texts(top) + "\n";
                    object next = step.Count > 0 ? step.Dequeue() : top.Text == "Host" ? "是" : null;
                    top.BeginInvoke(next is string ? Find(top, (string)next).PerformClick : next == null ? top.Close : (Action)(() => ((Action<Form>)next)(top)));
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
            return texts;
        }

        static Button Find(Control parent, string text)
        {
            return parent.Controls.OfType<Button>().FirstOrDefault(c => c.Text == text) ?? parent.Controls.Cast<Control>().Select(c => Find(c, text)).FirstOrDefault(c => c != null);
        }

        static string Texts(Control parent)
        {
            return string.Concat(parent.Controls.Cast<Control>().Select(c => c.Text + "\n" + Texts(c)));
        }

        static void Click(Form form, string button)
        {
            Get<ToolStripItem>(form, button).PerformClick();
        }

        /// <summary>Types text into a grid cell as the user does: select the cell, edit, leave.</summary>
        static void Cell(DataGridView grid, int column, int row, string text)
        {
            grid.CurrentCell = grid[column, row];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }

        /// <summary>
        /// The buyer and two goods lines: 办公用品 2 at 100 and 打印纸 for an amount of 50, at the
        /// default rate (13%).
        /// </summary>
        static void Fill(Form form, string buyer, string taxNumber, string name = "buyerNameCombo", string tax = "buyerTaxIdCombo")
        {
            Get<AlritecMultiCombox>(form, name).Text = buyer;
            Get<AlritecMultiCombox>(form, tax).Text = taxNumber;
            DataGridView grid = Get<CustomStyleDataGrid>(form, "_DataGridView");
            Cell(grid, 0, 0, "办公用品");
            Cell(grid, 3, 0, "2");
            Cell(grid, 4, 0, "100");
            Get<ToolStripButton>(form, "_AddRowButton").PerformClick();
            Cell(grid, 0, 1, "打印纸");
            Cell(grid, 5, 1, "50");
        }

        static string CurNum(int kind)
        {
            XmlDocument card = new XmlDocument();
            card.Load(Path.Combine(Dir, "TaxCard.xml"));
            return ((XmlElement)card.SelectSingleNode($"/TaxCard/InvType[@Code='{kind}']")).GetAttribute("CurNum");
        }

        [Fact]
        public void ElectronicFormTakesRatesDiscountsAndTaxInclusivePrices()
        {
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            Fill(form, "上海购方贸易有限公司", "91310115000000000X");
            CustomStyleDataGrid grid = Get<CustomStyleDataGrid>(form, "_DataGridView");
            grid.CurrentCell = grid[6, 1];
            ComboBox rates = Get<ComboBox>(form, "comboBox_SLV");
            Assert.Equal("13% 9% 6%", string.Join(" ", rates.Items.Cast<object>()));
            rates.SelectedIndex = 1;
            grid.CurrentCell = grid[1, 0];
            Drive(() => Click(form, "_ZhekouButton"), (Action<Form>)(box => { box.Controls.OfType<TextBox>().Single().Text = "20"; Find(box, "确定").PerformClick(); }));
            Assert.Contains("合计：230.00\n", Texts(form));
            Assert.Contains("合计：27.90\n", Texts(form));
            Assert.Contains("合计：257.90\n贰佰伍拾柒元玖角\n", Texts(form));
            Assert.Contains("金额：230.00\n税额：27.90\n", Drive(() => Click(form, "_StatisticButton")));
            Click(form, "_HsjbzButton");
            Assert.Equal("113 226.00 13% 26.00 | -22.60 13% -2.60 | 54.50 9% 4.50", string.Join(" | ", grid.Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Skip(4).Take(4).Select(c => c.Value).Where(v => v + "" != "")))));
            form.Close();
        }

        [Fact]
        public void DeleteWithNoCurrentLineLeavesTheElectronicFormsLines()
        {
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            CustomStyleDataGrid grid = Get<CustomStyleDataGrid>(form, "_DataGridView");
            int lines = grid.Rows.Count;
            grid.CurrentCell = null;
            Assert.Null(Record.Exception(() => Drive(() => Click(form, "_DelRowButton"))));
            Assert.Equal(lines, grid.Rows.Count);
            form.Close();
        }

        [Fact]
        public void ElectronicFormsImportIsRefusedByTheRegistrationCheck()
        {
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            string boxes = Drive(() => Click(form, "btnImport"));
            Assert.Contains("S7192", boxes);
            Assert.DoesNotContain("INP-331121", boxes);
            // behind it: the file's invoice goes onto the form's, amounts in cents, the tax of lines
            // without one worked out, the list lines after the item lines
            InvoiceInfo file = new InvoiceInfo(InvoiceType2.DZFP, "", "") { gfmc = "上海购方贸易有限公司", gfsh = "91310115000000000X", sLv = "0.13", zyfpLx = ZYFP_LX.ZYFP };
            file.Mxxx.Add(FileLine("办公用品", "100.456"));
            file.Qdxx.Add(FileLine("打印纸", "50.00"));
            Model invoice = Get<Model>(form, "_fpxx");
            Assert.True(new App.Invoicing.InvoiceDataMapper().CheckInvoice(file, invoice));
            Assert.Equal("办公用品 100.46 13.06 | 打印纸 50.00 6.50", string.Join(" | ", invoice.GetSpxxs().Select(sp => sp[InvoiceItemField.SPMC] + " " + sp[InvoiceItemField.JE] + " " + sp[InvoiceItemField.SE])));
            form.Close();
        }

        /// <summary>A goods line of an import file at 13% without its tax.</summary>
        static Dictionary<InvoiceItemField, string> FileLine(string name, string amount)
        {
            Dictionary<InvoiceItemField, string> line = Enum.GetValues(typeof(InvoiceItemField)).Cast<InvoiceItemField>().Distinct().ToDictionary(f => f, f => "");
            line[InvoiceItemField.SPMC] = name;
            line[InvoiceItemField.JE] = amount;
            line[InvoiceItemField.SLV] = "0.13";
            return line;
        }

        [Fact]
        public void ElectronicEntryRefusesWhileTheFarmPurchaseFormIsOpen()
        {
            InvCodeNum ordinary = Current(InvoiceType2.PTFP);
            NCPSGInvEntry.activeZzsForm = new InvoiceForm_ZZS(InvoiceType2.PTFP, ZYFP_LX.NCP_SG, ordinary.InvTypeCode, ordinary.InvNum);
            NCPSGInvEntry.activeZzsForm.Show();
            ToolStripItem entry = Commands(Plugin).Single(i => i.Text == "ElectronInvEntry");
            Assert.Contains("INP-242430\n“农产品收购发票”\n“农产品登记”", Drive(entry.PerformClick));
            NCPSGInvEntry.activeZzsForm.Close();
            Assert.Contains("S5870", Drive(entry.PerformClick));
        }

        [Fact]
        public void ElectronicInvoiceIsWrittenToTheCardThenStopsAtTheHiddenSaveAndViewer()
        {
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            Fill(form, "上海购方贸易有限公司", "3101150000");
            string texts = Texts(form);
            Assert.Contains("合计：250.00\n", texts);
            Assert.Contains("合计：32.50\n", texts);
            Assert.Contains("合计：282.50\n贰佰捌拾贰元伍角\n", texts);
            Assert.Contains("S9514\nS9560", Drive(() => Click(form, "btnSave"), "否"));
            Assert.Equal("00012001", CurNum(51));
            // the card writes the invoice; its save runs hidden SQL (S30342) and fails with S9696; the
            // viewer asks for the issued invoice by hidden SQL (S30644), gets none and throws
            Exception viewer = null;
            Assert.Contains("S9696", Drive(() => viewer = Record.Exception(() => Click(form, "btnSave"))));
            Assert.Equal("00012002", CurNum(51));
            Assert.IsType<NullReferenceException>(viewer);
            Assert.Contains("InvoiceShowForm_DZ", viewer.StackTrace);
            // behind the stops: the next code and number the card gives
            InvCodeNum next = Current(InvoiceType2.DZFP);
            Call(form, "RefreshAfterRed", (object)new[] { next.InvTypeCode, next.InvNum });
            Assert.Contains("00012002\n", Texts(form));
            Assert.Contains("合计：0.00\n", Texts(form));
            form.Close();
        }

        [Fact]
        public void ElectronicInvoiceOverTheMonthlyLimitAsksBeforeTheCard()
        {
            Card("QZD=\"1\"");
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            Fill(form, "上海购方贸易有限公司", "91310115000000000X");
            Cell(Get<CustomStyleDataGrid>(form, "_DataGridView"), 5, 1, "29850");
            Assert.Contains("S9490\n30050\n30050", Drive(() => Click(form, "btnSave"), "否"));
            Assert.Equal("00012001", CurNum(51));
            form.Close();
        }

        [Fact]
        public void ElectronicFarmPurchaseFormPutsTheCompanyOnTheBuyerSide()
        {
            InvoiceForm_DZ form = Dz(ZYFP_LX.NCP_SG);
            Assert.Equal("110101201707010057", Get<AlritecMultiCombox>(form, "buyerTaxIdCombo").Text);
            Assert.Equal("北京测试商贸有限公司", Get<AlritecMultiCombox>(form, "buyerNameCombo").Text);
            Get<AlritecMultiCombox>(form, "sellerNameCombo").Text = "张三";
            Get<AlritecMultiCombox>(form, "sellerTaxIdCombo").Text = "11010119500101";
            Cell(Get<CustomStyleDataGrid>(form, "_DataGridView"), 0, 0, "稻谷");
            Cell(Get<CustomStyleDataGrid>(form, "_DataGridView"), 5, 0, "1000");
            Assert.Contains("S9514\nS9538", Drive(() => Click(form, "btnSave"), "否"));
            Assert.Equal("00012001", CurNum(51));
            form.Close();
        }

        [Fact]
        public void LoadingAnIssuedElectronicInvoiceStopsAtTheHiddenQueryService()
        {
            InvoiceForm_DZ issued = Dz(ZYFP_LX.ZYFP);
            Fill(issued, "上海购方贸易有限公司", "91310115000000000X");
            InvoiceInfo invoice = Get<Model>(issued, "_fpxx").GetFpData();
            issued.Close();
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            // the query service's name is hidden (S6014): nothing is loaded; behind the query (hidden
            // SQL S30644) the loaded invoice is compared with a hidden success code (S4794) and refused
            Assert.Equal("", Drive(() => Click(form, "btnPrint")));
            Assert.DoesNotContain("上海购方贸易有限公司", Texts(form));
            Get<Model>(form, "_fpxx").CopyFpxx(invoice);
            Assert.Contains("0000", Drive(() => Call(form, "OnInvoiceLoaded", invoice)));
            Assert.Single(Get<Model>(form, "_fpxx").GetSpxxs());
            form.Close();
        }

        [Fact]
        public void SavedBuyerIsOfferedWhenTheNextBuyerNameIsTyped()
        {
            string name = "苏州买方" + DateTime.Now.Ticks;
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            Fill(form, name, "91320500000000000Y");
            Get<AlritecMultiCombox>(form, "buyerAddressCombo").Text = "苏州市人民路1号 0512-1234567";
            Click(form, "btnPrintSetting");
            form.Close();
            form = Dz(ZYFP_LX.ZYFP);
            AlritecMultiCombox buyer = Get<AlritecMultiCombox>(form, "buyerNameCombo");
            buyer.Focus();
            buyer.Text = name.Substring(4);
            Assert.Equal(new[] { name, "91320500000000000Y", "苏州市人民路1号 0512-1234567", "" }, buyer.DataSource.Rows[0].ItemArray);
            form.Close();
        }

        [Fact]
        public void DetailOptionIsKeptForTheNextFormAndTheCloseButtonClosesIt()
        {
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            Click(form, "menuItemExport");
            form.Close();
            form = Dz(ZYFP_LX.ZYFP);
            Assert.True(Get<ToolStripMenuItem>(form, "menuItemExport").Checked);
            Click(form, "btnQuery");
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void RollInvoiceIsWrittenToTheCardThenStopsAtTheHiddenSaveAndNextNumber()
        {
            PropertyUtil.SetValue("FLBM", "0");
            InvoiceForm_JS form = Js();
            Click(form, "autoPrintMenuItem");
            Assert.Equal("S3416", PropertyUtil.GetValue("S2688"));
            Fill(form, "上海购方贸易有限公司", "3101150000", "BuyerNameCombo", "BuyerTaxIdCombo");
            Assert.Contains("合计税额:28.76\n合计金额:221.24\n价税合计:250.00\n贰佰伍拾元整\n", Texts(form));
            Assert.Contains("S9514\nS35922", Drive(() => Click(form, "printButton"), "否"));
            Assert.Equal("00012001", CurNum(41));
            // save: hidden SQL (S30342), S9696; next number: hidden format (S29812), S5870, the form closes
            Assert.Contains("S9696\n确定\n否\n是\n\nS5870", Drive(() => Click(form, "printButton")).Replace("Host\n", ""));
            Assert.Equal("00012002", CurNum(41));
            Assert.True(form.IsDisposed);
            form = Js();
            Assert.Contains("00012002", Texts(form));
            form.Close();
        }

        [Fact]
        public void RollLoadStopsAtTheHiddenQueryServiceAndPublishingTheBuyerAtItsPlaceholder()
        {
            InvoiceForm_JS form = Js();
            Fill(form, "上海购方贸易有限公司", "91310115000000000X", "BuyerNameCombo", "BuyerTaxIdCombo");
            InvoiceInfo invoice = Get<Model>(form, "_fpxx").GetFpData();
            // as in the electronic form: hidden service (S6014), hidden SQL, hidden success code; the
            // publish service is named by a placeholder no host serves
            Assert.Equal("", Drive(() => Click(form, "toolButton6")));
            Assert.Equal(2, Get<Model>(form, "_fpxx").GetSpxxs().Count);
            Get<Model>(form, "_fpxx").CopyFpxx(invoice);
            Assert.Contains("0000", Drive(() => Call(form, "ShowInvoiceData", invoice)));
            Assert.Single(Get<Model>(form, "_fpxx").GetSpxxs());
            Assert.Equal("", Drive(() => Click(form, "menuItem2")));
            Click(form, "toolButton1");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void PdfReaderButtonStartsTheRegisteredReader()
        {
            string folder = Path.Combine(Dir, "PdfReader"), started = Path.Combine(folder, "started");
            Directory.CreateDirectory(folder);
            File.Delete(started);
            File.WriteAllText(Path.Combine(folder, "AcroRd32.exe"), "#!/bin/sh\necho \"$0\" > " + started + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "AcroRd32.exe")).WaitForExit();
            const string key = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\AcroRd32.exe";
            Registry.LocalMachine.CreateSubKey(key).SetValue("Path", folder);
            try
            {
                InvoiceForm_JS form = Js();
                Assert.True(Get<ToolStripButton>(form, "toolButton4").Available);
                Click(form, "toolButton4");
                for (int i = 0; i < 50 && !File.Exists(started); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal(Path.Combine(folder, "AcroRd32.exe"), File.ReadAllText(started).Trim());
                form.Close();
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void StatementInterfaceStopsAtTheHiddenCodeFormatAndBehindItWritesTheCard()
        {
            string statement = "<business><body><billData><parentData><field><Djh>DZD001</Djh><Sfkhc>N</Sfkhc><Fpdm/><Fphm/><Version>33.0</Version>"
                + "<Xfsh/><Xfmc/><Xfdzdh>北京市东城区1号</Xfdzdh><Xfyhzh/><Gfsh>91310115000000000X</Gfsh><Gfmc>上海购方贸易有限公司</Gfmc><Gfdzdh/><Gfyhzh/>"
                + "<Kpr/><Skr/><Fhr/><Bz>对账单</Bz><Je>250.00</Je><Se>32.50</Se><Hjje>282.50</Hjje></field></parentData><mxxx>"
                + Line("办公用品", "100", "2", "200.00", "26.00") + Line("打印纸", "", "", "50.00", "6.50") + "</mxxx></billData></body></business>";
            XmlDocument request = new XmlDocument();
            request.LoadXml(statement);
            // MakeInv's call stops where the card's code and number are formatted (S29812)
            Assert.Equal("S5870", MakeElectricalInvoice.MakeInv.MakeInvoive(request).SelectSingleNode("/business/itemData/Cljg").InnerText);
            string output;
            bool result;
            Interface_DZ statements = new Interface_DZ(statement, out output, out result);
            Assert.False(result);
            // behind it: the seller, the statement, the card write; the save's SQL is hidden (S30342)
            InvCodeNum current = Current(InvoiceType2.DZFP);
            Assert.Null(Call(statements, "FwxxCheck", InvoiceType2.DZFP, current.InvTypeCode, current.InvNum));
            Model seller = Get<Model>(statements, "invoice");
            Assert.Equal("110101201707010057 北京测试商贸有限公司", seller.Xfsh + " " + seller.Xfmc);
            object[] parse = { InvoiceType2.DZFP, statement, null };
            List<DeclarationRecord> records = (List<DeclarationRecord>)statements.GetType().GetMethod("ParseDZDjFile").Invoke(statements, parse);
            Assert.Equal("", parse[2]);
            Assert.Equal("0.13", records.Single().Fpxx.sLv);
            Assert.False((bool)Call(statements, "ImportDZInvoice", records));
            Assert.Equal("00012002", CurNum(51));
            Assert.Contains("<Cljg>开具PDF稅票文件失败！</Cljg>", Get<XmlDocument>(statements, "xmldoc").InnerXml);

            // several statements in one message: one lacking its code version is reported and the next ones are still read, each with its own rate
            string bill = statement.Replace("<business><body>", "").Replace("</body></business>", "");
            parse[1] = "<business><body>" + bill.Replace("DZD001", "DZD000").Replace("<Version>33.0</Version>", "") + bill.Replace("DZD001", "DZD002")
                + bill.Replace("DZD001", "DZD003").Replace("<Sl>0.13</Sl>", "<Sl>0.09</Sl>") + "</body></business>";
            records = (List<DeclarationRecord>)statements.GetType().GetMethod("ParseDZDjFile").Invoke(statements, parse);
            Assert.Equal("DZD002 0.13 DZD003 0.09", string.Join(" ", records.Select(r => r.Djh + " " + r.Fpxx.sLv)));
            // each of them is issued and answered: the first on the card, the next from the card's current code and number, read where the hidden format stops it (S5870)
            current = Current(InvoiceType2.DZFP);
            Assert.Null(Call(statements, "FwxxCheck", InvoiceType2.DZFP, current.InvTypeCode, current.InvNum));
            Assert.False((bool)Call(statements, "ImportDZInvoice", records));
            Assert.Equal("00012003", CurNum(51));
            string[] answers = Get<XmlDocument>(statements, "xmldoc").SelectNodes("/business/itemData/Cljg").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            Assert.Equal(new[] { "开具PDF稅票文件失败！", "S5870" }, answers.Skip(answers.Length - 2));

            // with codes off, a discount line already labelled with its count, as the import names it, marks the line above
            InvoiceInfo listed = new InvoiceInfo(InvoiceType2.DZFP, "DZD004", "");
            listed.Mxxx.Add(FileLine("办公用品", "100.00"));
            listed.Mxxx.Add(FileLine("折扣行1(10%)", "-10.00"));
            listed.Mxxx[1][InvoiceItemField.FPHXZ] = "1";
            Assert.True(new App.Invoicing.InvoiceDataMapper().ProcessInvoice(listed, true, true, false));
            Assert.Equal("1", listed.Mxxx[0][InvoiceItemField.FPHXZ]);
            listed.Mxxx[0][InvoiceItemField.FPHXZ] = "";
            listed.Mxxx[1][InvoiceItemField.SPMC] = "折让：10.00";
            Assert.True(new App.Invoicing.InvoiceDataMapper().ProcessInvoice(listed, true, true, false));
        }

        [Fact]
        public void AutoImportIssuesTheElectronicFormThroughTheStatementInterface()
        {
            InvoiceForm_DZ form = Dz(ZYFP_LX.ZYFP);
            Fill(form, "上海购方贸易有限公司", "91310115000000000X");
            AutoImport import = null;
            Drive(() => import = new AutoImport(InvoiceType2.DZZZS_ZYFP, "", ZYFP_LX.ZYFP));
            form.AutoImportDzfp(import, new DeclarationRecord("DJ0001") { Fpxx = Get<Model>(form, "_fpxx").GetFpData() });
            Assert.False(AutoImport.success);
            Assert.Equal("20250506    单据DJ0001开具失败  开具PDF稅票文件失败！", AutoImport.resultMessage);
            Assert.Equal("00012002", CurNum(51));
            import.Close();
            form.Close();
        }

        static string Line(string name, string price, string quantity, string amount, string tax)
        {
            return $"<mxxxData><Qdxmmc/><Flbm>1090101000000000000</Flbm><Spbm/><Zxbmbbh>N</Zxbmbbh><Yhsm/><Hsbz>N</Hsbz><Spmc>{name}</Spmc><Ggxh/><Jldw/>"
                + $"<Dj>{price}</Dj><Spsl>{quantity}</Spsl><Je>{amount}</Je><Sl>0.13</Sl><Se>{tax}</Se></mxxxData>";
        }
    }
}
