using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Entry;
using Alritec.Fwkp.Fptk.Form;
using Microsoft.Win32;
using Xunit;
using static Tests.WinForms;
using Model = Alritec.Fwkp.BusinessObject.Invoice;

namespace Tests.Fptk
{
    /// <summary>
    /// The freight (货运) and motor-vehicle (机动车) invoices, on a card written by each test with
    /// both kinds in stock. From the menu each entry stops where it formats the kind by a hidden
    /// format string (S5870); each test goes on behind it with the form the entry opens, driving
    /// its buttons, fields and grid as a user would.
    /// </summary>
    public class HyJdcTests
    {
        const string CodesFailed = "S5870", HyCode = "1100251111", JdcCode = "011002500012", Number = "00012001";
        static readonly string Dir = Application.StartupPath;
        static readonly ToolStripMenuItem Plugin = StartHost("Alritec.Fwkp.Fptk");

        public HyJdcTests()
        {
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"), "<TaxCard TaxCode=\"110101201707010057\" Corporation=\"北京测试运输有限公司\" TaxMode=\"tacmNormal\" "
                + "ISTDQY=\"0\" Clock=\"2025-05-06 09:30:00\" ZGJGDMMC=\"11101010000,北京市东城区税务局\" Machine=\"0\" QYLX=\"\">"
                + $"<InvType Code=\"11\" CSDate=\"2025-05-02\" RepInfo=\"0\" LockDate=\"2025-05-15\" CurCode=\"{HyCode}\" CurNum=\"{Number}\" EndNum=\"00012100\" SQSL=\"0.09,0.06\" />"
                + $"<InvType Code=\"12\" CSDate=\"2025-05-02\" RepInfo=\"0\" LockDate=\"2025-05-15\" CurCode=\"{JdcCode}\" CurNum=\"{Number}\" EndNum=\"00012100\" SQSL=\"0.09\" /></TaxCard>");
            PropertyUtil.SetValue("MaxBMBBBH", "33.0");
            PropertyUtil.SetValue(AlritecPlanningProperty.INOVICE_RECORD, Dir);
        }

        /// <summary>The card's current number of a kind.</summary>
        static string CardNumber(int kind)
        {
            XmlDocument card = new XmlDocument();
            card.Load(Path.Combine(Dir, "TaxCard.xml"));
            return ((XmlElement)card.SelectSingleNode($"/TaxCard/InvType[@Code='{kind}']")).GetAttribute("CurNum");
        }

        /// <summary>Runs the command from the host menu; returns what its message boxes showed.</summary>
        static string Run(string command)
        {
            return Answer(() => Commands(Plugin).Single(i => i.Text == command).PerformClick());
        }

        /// <summary>
        /// Runs the action; each modal window it opens gets the next step: a text clicks that
        /// button of a message box, an Action&lt;Form&gt; acts on the window; with no step left a
        /// window is answered OK. Returns the texts of the message boxes.
        /// </summary>
        static string Answer(Action action, params object[] steps)
        {
            string texts = "";
            int next = 0;
            Form last = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (top == null || top == last)
                {
                    return;
                }
                last = top;
                FieldInfo text = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                texts += text == null ? string.Concat(top.Controls.OfType<Label>().Select(l => l.Text + "\n")) : text.GetValue(top) + "\n";
                object step = next < steps.Length ? steps[next++] : "确定";
                top.BeginInvoke(new Action(() =>
                {
                    if (step is Action<Form>)
                    {
                        ((Action<Form>)step)(top);
                        return;
                    }
                    Button button = top.Controls.OfType<Button>().FirstOrDefault(b => b.Text == (string)step);
                    if (button != null)
                    {
                        button.PerformClick();
                    }
                    else
                    {
                        top.DialogResult = DialogResult.OK;
                    }
                    last = null;
                }));
            };
            timer.Start();
            try
            {
                action();
                Application.DoEvents();
            }
            finally
            {
                timer.Stop();
            }
            return texts;
        }

        static T Shown<T>(Func<T> make) where T : Form
        {
            T form = null;
            Answer(() =>
            {
                form = make();
                form.Show();
            });
            return form;
        }

        /// <summary>Clicks the tool-strip item the form holds in that field or property.</summary>
        static void Click(Form form, string item)
        {
            PropertyInfo property = form.GetType().GetProperty(item, BindingFlags.NonPublic | BindingFlags.Instance);
            (property == null ? Get<ToolStripItem>(form, item) : (ToolStripItem)property.GetValue(form)).PerformClick();
        }

        static void Type(Form form, string control, string text)
        {
            Get<Control>(form, control).Text = text;
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>Types the text into a grid cell and ends the edit.</summary>
        static void Edit(DataGridView grid, int row, int column, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }

        static string Rows(DataGridView grid)
        {
            return string.Join(";", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["MC"].Value + "," + r.Cells["JE"].Value));
        }

        static string Label(Form form, string name)
        {
            return Get<Control>(form, name).Text;
        }

        /// <summary>The freight form as the entry opens it, with the buyer, consignee, shipper and route filled in.</summary>
        static HYInvoiceForm Freight()
        {
            HYInvoiceForm form = Shown(() => new HYInvoiceForm(InvoiceType2.HYFP, HyCode, Number));
            Type(form, "PrimaryCodeCombo", "北京收票商贸有限公司");
            Type(form, "PrimaryNameCombo", "91110105000000000A");
            Type(form, "SecondaryCodeCombo", "天津收货有限公司");
            Type(form, "SecondaryNameCombo", "91120000000000000B");
            Type(form, "TertiaryCodeCombo", "河北发货有限公司");
            Type(form, "TertiaryNameCombo", "91130000000000000C");
            Type(form, "quantityText", "北京-天津");
            Type(form, "remarkText", "钢材20吨");
            Type(form, "phoneText", "京A12345");
            Type(form, "addressText", "20");
            return form;
        }

        /// <summary>Two cargo lines: the fee item names and amounts typed into the grid, a third line added and deleted.</summary>
        static DataGridView TwoCargoLines(HYInvoiceForm form)
        {
            DataGridView grid = Get<DataGridView>(form, "itemGrid");
            Edit(grid, 0, 0, "运费");
            Edit(grid, 0, 1, "1000");
            Click(form, "AddRowButton");
            Edit(grid, 1, 0, "装卸费");
            Edit(grid, 1, 1, "200");
            Click(form, "AddRowButton");
            Click(form, "DeleteRowButton");
            return grid;
        }

        static void Close(Form form)
        {
            Answer(form.Close, "是");
        }

        [Fact]
        public void FreightLinesAreAddedDeletedTotalledAndShownTaxInclusive()
        {
            Assert.Contains(CodesFailed, Run("CargoInvEntry"));
            HYInvoiceForm form = Freight();
            Assert.Equal("S15694", form.Text);
            Assert.Equal("9%", Label(form, "InvoiceTypeCombo"));
            DataGridView grid = TwoCargoLines(form);
            Assert.Equal("运费,1000.00;装卸费,200.00", Rows(grid));
            Assert.Equal("金额合计：1200.00", Label(form, "pictureLabel"));
            Assert.Equal("金额合计：108.00", Label(form, "totalTaxLabel"));
            Assert.Equal("壹仟叁佰零捌元整", Label(form, "statusLabel"));
            Click(form, "ModeToggleButton");
            Assert.Equal("运费,1090.00;装卸费,218.00", Rows(grid));
            Assert.Equal("金额合计：1308.00", Label(form, "checkCodeLabel"));
            Click(form, "ModeToggleButton");
            Assert.Contains("金额：1200.00", Answer(() => Click(form, "hiddenToolButton")));
            Model invoice = Get<Model>(form, "invoice");
            Assert.Equal(new[] { "北京收票商贸有限公司", "天津收货有限公司", "91120000000000000B", "河北发货有限公司", "北京-天津", "钢材20吨", "京A12345", "20" },
                new[] { invoice.Gfmc, invoice.Shrmc, invoice.Shrsh, invoice.Fhrmc, invoice.Qyd_jy_ddd, invoice.Yshwxx, invoice.Czch, invoice.Ccdw });
            Close(form);
        }

        [Fact]
        public void FreightInvoiceIsWrittenToTheCardBehindTheHiddenPolicyQuery()
        {
            IBaseDAO db = BaseDAOFactory.GetBaseDAOSQLite();
            db.updateSQL("CREATE TABLE IF NOT EXISTS GoodsCoding (mc TEXT, bm TEXT, flbm TEXT, hsbz TEXT, yhsm TEXT); DELETE FROM GoodsCoding;"
                + "INSERT INTO GoodsCoding VALUES ('运费', '3040502', '3040502', '1', ''), ('装卸费', '3040503', '3040503', '0', '');", null);
            db.updateSQL(File.ReadAllText(Path.Combine(Dir, "lib", "Fptk", "Fptk.sql")) + "DELETE FROM BV_FYXM; INSERT INTO BV_FYXM (fplx, fyxmh, xh, jsmc, jc) VALUES (0, '3040502', 1, '运费', 'HY+DL');", null);
            HYInvoiceForm form = Freight();
            DataGridView grid = TwoCargoLines(form);
            Assert.Equal("INP-242202\n1\n", Answer(() => Click(form, "enabledToolButton")));

            ComboBox goods = Get<ComboBox>(form, "goodsNameCombo");
            foreach (int row in new[] { 0, 1 })
            {
                grid.CurrentCell = grid.Rows[row].Cells[0];
                goods.Text = (string)grid.Rows[row].Cells[0].Value;
                Call(form, "OnDetailClick", goods, EventArgs.Empty);
            }
            Dictionary<string, object> fee = (Dictionary<string, object>)db.querySQL("select hsbz, kce from BV_FYXM where fyxmh='3040502'", null)[0];
            Assert.Equal("1 DL", fee["hsbz"] + " " + fee["kce"]);
            Model invoice = Get<Model>(form, "invoice");
            Assert.Equal("3040502000000000000 DL 0;3040503000000000000  1", string.Join(";", invoice.GetSpxxs().Select(
                sp => sp[InvoiceItemField.FLBM] + " " + sp[InvoiceItemField.YHSM] + " " + sp[InvoiceItemField.XSYH])));

            // The policy check of each line runs a hidden statement (S17214) and fails as it would without it.
            Assert.Contains("S17214", Assert.ThrowsAny<Exception>(() => Click(form, "enabledToolButton")).Message);
            InvoiceInfo issued = invoice.GetFpData();
            Assert.True((bool)Call(form, "TryMakeCardInvoice", issued));
            Assert.Equal("00012002", CardNumber(11));
            Assert.Equal(new[] { "1200.00", "108.00", HyCode, Number }, new[] { issued.je, issued.se, issued.fpdm, issued.fphm });
            Assert.NotEmpty(issued.jym);
            // Saving runs the hidden statement S30394, so it reports failure as it would without it.
            Assert.False(new App.Invoicing.InvoiceDataMapper().ValidateInvoice(issued));
            Assert.Contains("打印出错.", Answer(() => Call(form, "DoConfirmAndPrint", issued), (Action<Form>)(preview => preview.Close())));
            // The next number is asked for through the same hidden format as the entry's; the form closes.
            Assert.Equal(CodesFailed + "\n", Answer(() => Call(form, "ShowStartConfirm")));
            Assert.True(form.IsDisposed);
        }

        /// <summary>An issued freight invoice as the invoice query gives it, its lines keyed as the loader keys them.</summary>
        static InvoiceInfo IssuedFreight()
        {
            InvoiceInfo info = new InvoiceInfo(InvoiceType2.HYFP, HyCode, Number)
            {
                kprq = "2025-05-06", gfmc = "北京收票商贸有限公司", gfsh = "91110105000000000A", shrmc = "天津收货有限公司", fhrmc = "河北发货有限公司",
                qyd = "北京-天津", sLv = "0.09", je = "1200.00", se = "108.00", bmbbbh = "33.0", fhr = "李四", skr = "王五"
            };
            foreach (string[] line in new[] { new[] { "运费", "1000.00", "90.00" }, new[] { "装卸费", "200.00", "18.00" } })
            {
                info.Mxxx.Add(new Dictionary<InvoiceItemField, string> { { InvoiceItemField.SPMC, line[0] }, { InvoiceItemField.JE, line[1] }, { InvoiceItemField.SE, line[2] },
                    { InvoiceItemField.SLV, "0.09" }, { InvoiceItemField.YHZCBS, "" }, { InvoiceItemField.YHZCMC, "" } });
            }
            return info;
        }

        [Fact]
        public void IssuedFreightInvoiceLoadsBehindTheHiddenQuery()
        {
            HYInvoiceForm form = Freight();
            DataGridView grid = Get<DataGridView>(form, "itemGrid");
            // The loader asks a hidden service (S6014) for the invoice to load: without it nothing changes.
            Assert.Equal("", Answer(() => Click(form, "btnImport")));
            Assert.Equal(",", Rows(grid));
            // The viewer queries the invoice by a hidden statement and has nothing to show.
            Assert.Contains("LoadInvoice", Assert.Throws<NullReferenceException>(() => new HYInvoiceForm(false, 0, new List<string[]> { new[] { "11", HyCode, Number, "0" } })).StackTrace);

            InvoiceInfo item = IssuedFreight();
            Model invoice = Get<Model>(form, "invoice");
            invoice.DelSpxxAll();
            invoice.CopyFpxx(item);
            Assert.Equal("", Answer(() =>
            {
                Call(form, "reset_fpxx");
                Call(form, "ApplyLoadedInvoice", item);
            }));
            Assert.Equal("运费,1000.00;装卸费,200.00", Rows(grid));
            Assert.Equal("天津收货有限公司", Label(form, "SecondaryCodeCombo"));
            Assert.Equal("金额合计：1200.00", Label(form, "pictureLabel"));

            Assert.Equal("", Answer(() => Call(form, "LoadInvoice", item, "查看")));
            Assert.Equal("查看发票", form.Text);
            Assert.True(form.Controls.Find("readOnlyHint", true).Single().Visible);
            Assert.Equal("李四", Label(form, "cmbReviewer"));
            Close(form);
        }

        [Fact]
        public void FreightFormClosesOnlyWhenTheUserConfirms()
        {
            HYInvoiceForm form = Freight();
            Assert.Equal("S17190\n", Answer(() => Click(form, "marginToolButton"), "否"));
            Assert.True(form.Visible);
            Answer(() => Click(form, "marginToolButton"), "是");
            Assert.True(form.IsDisposed);
        }

        /// <summary>The vehicle form as the entry opens it, with the buyer and the vehicle filled in, rate 9% and the total typed.</summary>
        static JDCInvoiceForm_new Vehicle(string buyerTaxCode)
        {
            JDCInvoiceForm_new form = Shown(() => new JDCInvoiceForm_new(InvoiceType2.JDCFP, JdcCode, Number));
            Type(form, "CodeCombo", "张三");
            Type(form, "NameCombo", buyerTaxCode);
            Type(form, "NumberCombo", "110101199001011234");
            Type(form, "MultiCombo3", "轿车");
            Type(form, "InvoiceNoTextBox", "BJ7000");
            Type(form, "DateBox", "北京");
            Type(form, "secondaryText", "WDZ123456");
            Type(form, "amountText", "LSVAA4182E2000001");
            Type(form, "comboBox1", "E12345");
            Type(form, "AmountBox", "北京汽车制造厂");
            Type(form, "quantityText", "5");
            ComboBox rate = Get<ComboBox>(form, "RateCombo");
            rate.SelectedIndex = rate.Items.Cast<object>().ToList().FindIndex(item => item.ToString() == "9%");
            TextBox total = Get<TextBox>(form, "TotalAmountBox");
            total.Text = "109000";
            Call(total, "OnLostFocus", EventArgs.Empty);
            return form;
        }

        [Fact]
        public void VehicleLayoutChoiceIsWrittenAndOpensTheChosenForm()
        {
            Assert.Contains(CodesFailed, Run("VehicleInvEntry"));
            string record = Path.Combine(Dir, "invoiceRecord.xml");
            File.Delete(record);
            JDCVersionSet choice = Shown(() => new JDCVersionSet(JdcCode, Number, JDCVersion.NULL));
            Get<RadioButton>(choice, "radioButton_old").Checked = true;
            Get<CheckBox>(choice, "checkBox").Checked = true;
            Assert.Contains("INP-200309", Answer(() => Get<Button>(choice, "ok").PerformClick(), "确定", (Action<Form>)(form => form.Close()), "是"));
            Assert.IsType<JDCInvoiceForm_old>(VehicleInvEntry.OldJdcForm);
            Assert.Equal("机动车销售统一发票电子发票", VehicleInvEntry.OldJdcForm.Text);
            Assert.Equal(JDCVersion.Old, CallStatic(typeof(VehicleInvEntry), "SavedVersion"));

            // The form's version menu offers the choice again; choosing the new layout closes the form.
            JDCInvoiceForm_new vehicle = Vehicle("");
            Answer(() => Click(vehicle, "versionMenuItem"), (Action<Form>)(form => Get<Button>(form, "ok").PerformClick()), "确定", "是");
            Assert.True(vehicle.IsDisposed);
            Assert.Equal("1", File.ReadAllText(record).Split('>')[2].Split('<')[0]);
            Assert.Equal(JDCVersion.New, CallStatic(typeof(VehicleInvEntry), "SavedVersion"));
        }

        [Fact]
        public void VehicleInvoiceIsWrittenToTheCard()
        {
            JDCInvoiceForm_new form = Vehicle("");
            Assert.Equal(new[] { "￥100000.00", "￥9000.00", "壹拾万零玖仟元整" }, new[] { Label(form, "label11"), Label(form, "label10"), Label(form, "label9") });
            // Without the buyer's tax number the user is asked; declining issues nothing.
            Assert.Contains("单据没有购方经办人，是否继续？", Answer(() => Click(form, "PrintButton"), "是", "否"));
            Assert.Equal(Number, CardNumber(12));

            Type(form, "NameCombo", "91110105000000000A");
            // The VIN lookup is a hidden statement (S29330): without it the code asks whether to go on.
            // Saving runs the hidden statement S30394 and the next number the entry's hidden format.
            Assert.Equal("车辆识别代号/车架号码已开具过发票，是否继续？\nLSVAA4182E2000001\n保存发票出错\n" + CodesFailed + "\n",
                Answer(() => Click(form, "PrintButton"), "是"));
            Assert.Equal("00012002", CardNumber(12));
            Assert.True(form.IsDisposed);
            InvoiceInfo issued = Get<Model>(form, "currentInvoice2").GetFpData();
            Assert.Equal(new[] { "100000.00", "9000.00", "0.09", "张三", "91110105000000000A", "轿车", "LSVAA4182E2000001", "北京测试运输有限公司", "110101201707010057" },
                new[] { issued.je, issued.se, issued.sLv, issued.gfmc, issued.gfsh, issued.cllx, issued.clsbdh, issued.xfmc, issued.xfsh });
            Assert.Contains("发票已打印成功，验证打印机状态失败", Answer(() => Call(form, "PrintInvoice", issued), (Action<Form>)(preview => preview.Close())));
        }

        [Fact]
        public void RatesOfATaxReliefCodeAreOfferedAndItsListedRateIsTakenAsCovered()
        {
            IBaseDAO db = BaseDAOFactory.GetBaseDAOSQLite();
            db.updateSQL(File.ReadAllText(Path.Combine(Dir, "lib", "Fptk", "Fptk.sql")) + "DELETE FROM fplxyhsl; INSERT INTO fplxyhsl (yhzc_code, yhzc_mc, slvs) VALUES ('JM01', '减免', '9%,5%');", null);
            JDCInvoiceForm_new form = Vehicle("");
            // The relief code as a chosen row gives it (its element 9); the rate list is then rebuilt.
            Set(form, "projectDescriptionDetail", "JM01");
            Call(form, "LoadRateItems", false);
            ComboBox rate = Get<ComboBox>(form, "RateCombo");
            Assert.Equal("9% 5%", string.Join(" ", rate.Items.Cast<object>()));
            rate.SelectedIndex = 0;
            Assert.Equal("0", Get<string>(form, "payeeName"));
            db.updateSQL("DELETE FROM fplxyhsl", null);
            // A vehicle file's import reads the allowed rates by a hidden statement (S17214) and says that it failed.
            File.WriteAllText(Path.Combine(Dir, "机动车.xml"), "<root />");
            Assert.Contains("SQL logic error", Answer(() => Click(form, "toolMenuItem7"), (Action<Form>)(files => Choose(files, Path.Combine(Dir, "机动车.xml"))), "确定"));
            Close(form);
        }

        [Fact]
        public void IdCardReaderFillsTheBuyerOrSaysWhyItCannot()
        {
            JDCInvoiceForm_new form = Shown(() => new JDCInvoiceForm_new(InvoiceType2.JDCFP, JdcCode, Number));
            string reader = Path.Combine(Dir, "termb_card.txt");
            // The reader's button is hidden while the tools are not registered; behind that check it reads the card on the reader.
            File.WriteAllText(reader, "port=1003\nname=李四\nid=110101198002023456\n", Encoding.GetEncoding("GBK"));
            Assert.Equal("", Answer(() => Click(form, "toolButton7")));
            Assert.Equal(new[] { "李四", "110101198002023456" }, new[] { Label(form, "CodeCombo"), Label(form, "NumberCombo") });
            Assert.Equal("110101198002023456", Get<Model>(form, "currentInvoice2").Sfzh_zzjgdm);
            File.WriteAllText(reader, "port=1003\n");
            Assert.Equal("读取卡失败\n", Answer(() => Click(form, "toolButton7")));
            File.Delete(reader);
            Assert.Equal("读取卡连接失败\n", Answer(() => Click(form, "toolButton7")));
            Close(form);
        }

        [Fact]
        public void QiangSetSavesTheBackupConnectionAndFlagsAndReadsThemBack()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Alritec\Fptk\Connect"))
            {
                key.SetValue("1", "Data Source=backup1.db");
                key.SetValue("2", "Data Source=backup2.db");
            }
            PropertyUtil.SetValue("BeiyongSelect", "");
            JDCInvoiceForm_new form = Shown(() => new JDCInvoiceForm_new(InvoiceType2.JDCFP, JdcCode, Number));
            Assert.Contains("未选择配置!", Answer(() => Click(form, "toolMenuItem5"), (Action<Form>)(set => Get<Button>(set, "btn_set").PerformClick()), "确定",
                (Action<Form>)(set => set.Close())));
            Answer(() => Click(form, "toolMenuItem5"), (Action<Form>)(set =>
            {
                Get<ComboBox>(set, "cmbBeiyongStr").SelectedItem = "Data Source=backup2.db";
                Get<CheckBox>(set, "cbN50").Checked = true;
                Get<CheckBox>(set, "cbN56").Checked = false;
                Get<CheckBox>(set, "cbN90").Checked = true;
                Get<Button>(set, "btn_set").PerformClick();
            }));
            Assert.Equal(new[] { "Data Source=backup2.db", "5" }, new[] { PropertyUtil.GetValue("BeiyongSelect"), PropertyUtil.GetValue("QiangDuN") });
            string shown = "";
            Answer(() => Click(form, "toolMenuItem5"), (Action<Form>)(set =>
            {
                shown = Get<ComboBox>(set, "cmbBeiyongStr").Text + " " + string.Concat(new[] { "cbN50", "cbN56", "cbN90" }.Select(box => Get<CheckBox>(set, box).Checked ? "1" : "0"));
                Get<Button>(set, "btn_exit").PerformClick();
            }));
            Assert.Equal("Data Source=backup2.db 101", shown);
            Close(form);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Alritec\Fptk\Connect");
        }

        [Fact]
        public void IssuedVehicleInvoiceLoadsBehindTheHiddenQuery()
        {
            JDCInvoiceForm_new form = Shown(() => new JDCInvoiceForm_new(InvoiceType2.JDCFP, JdcCode, Number));
            // The loader asks a hidden service (S6014) for the invoice to load: without it nothing changes.
            Assert.Equal("", Answer(() => Click(form, "toolButton3")));
            // The viewer queries the invoice by a hidden statement and has nothing to show.
            Assert.Contains("LoadInvoice", Assert.Throws<NullReferenceException>(() => new JDCInvoiceForm_new(false, 0, new List<string[]> { new[] { "12", JdcCode, Number, "1" } })).StackTrace);

            InvoiceInfo item = new InvoiceInfo(InvoiceType2.JDCFP, JdcCode, Number)
            {
                kprq = "2025-05-06", gfmc = "张三", gfsh = "91110105000000000A", sfzhm = "110101199001011234", cllx = "轿车", cpxh = "BJ7000",
                clsbdh = "LSVAA4182E2000001", sLv = "0.09", je = "100000.00", se = "9000.00", bmbbbh = "33.0", skr = "", zyspmc = "", zyspsm = "", dw = "", mw = "密文"
            };
            item.Mxxx.Add(new Dictionary<InvoiceItemField, string> { { InvoiceItemField.JE, item.je }, { InvoiceItemField.SE, item.se }, { InvoiceItemField.SLV, item.sLv } });
            Model invoice = Get<Model>(form, "currentInvoice2");
            invoice.DelSpxxAll();
            invoice.CopyFpxx(item);
            // Behind the check of the copy's result against a hidden code (S4794) the loaded invoice is shown.
            Answer(() =>
            {
                Call(form, "FillBuyerFields", item);
                Call(form, "FillSellerInfo");
                Call(form, "RefreshInvoiceView", false);
            });
            Assert.Equal(new[] { "北京测试运输有限公司", "110101201707010057", "张三", "轿车", "LSVAA4182E2000001", "109000.00" }, new[] { Label(form, "SellerNameLabel"),
                Label(form, "SellerTaxIdLabel"), Label(form, "CodeCombo"), Label(form, "MultiCombo3"), Label(form, "amountText"), Label(form, "TotalAmountBox") });
            Answer(() => Call(form, "LoadInvoice", item, "1"));
            Assert.Equal(new[] { "密文", "9%" }, new[] { Label(form, "label14"), Label(form, "RateCombo") });
            Assert.True(Get<Control>(form, "pictureBox1").Visible);
            Close(form);
        }

        [Fact]
        public void VehicleFormClosesOnlyWhenTheUserConfirms()
        {
            JDCInvoiceForm_new form = Vehicle("91110105000000000A");
            // Saving the buyer calls a service by a hidden name (S22530); the certificate reader's component is a hidden setting (S13256).
            Assert.Equal("", Answer(() => Click(form, "toolMenuItem2")) + Answer(() => Click(form, "toolMenuItem3")));
            Assert.Equal("INP-200309\n", Answer(() => Click(form, "toolButton1"), "否"));
            Assert.True(form.Visible);
            Answer(() => Click(form, "toolButton1"), "是");
            Assert.True(form.IsDisposed);
        }
    }
}
