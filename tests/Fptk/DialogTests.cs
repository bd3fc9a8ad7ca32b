using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using Xunit;
using static Tests.WinForms;

namespace Tests.Fptk
{
    /// <summary>
    /// The dialogs 002's invoice forms open, each made as its form makes it and driven through its
    /// own buttons, on a card written by each test and the server stand-in (as the tax bureau) on a
    /// free port holding the taxpayer's invoices and the tax office's tax-agent invoices. The local
    /// invoice query reads by hidden SQL: without it nothing is found; the tests that go on behind
    /// that step hand the query its answer through the mapper's cache.
    /// </summary>
    public class DialogTests : IClassFixture<DialogTests.Bureau>
    {
        const string TaxCode = "110101201707010057";
        static readonly string Dir = Application.StartupPath;
        static readonly ToolStripMenuItem Plugin = StartHost("Alritec.Fwkp.Fptk");

        /// <summary>The server stand-in with a data folder of these tests.</summary>
        public sealed class Bureau : IDisposable
        {
            readonly TaxServerProcess server = new TaxServerProcess();
            public readonly string Data = Path.Combine(Dir, "TaxServerFptk");

            public Bureau()
            {
                PropertyUtil.SetValue("TaxServerUrl", server.Start(Data));
            }

            public void Dispose()
            {
                server.Dispose();
            }
        }

        public DialogTests(Bureau bureau)
        {
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"), $"<TaxCard TaxCode=\"{TaxCode}\" Corporation=\"北京测试商贸有限公司\" TaxMode=\"tacmNormal\" "
                + "ISTDQY=\"0\" Clock=\"2025-05-06 09:30:00\" ZGJGDMMC=\"11101010000,北京市东城区税务局\" Machine=\"0\" InvControlNum=\"499000152106\" QYLX=\"\">"
                + string.Concat(new[] { 0, 2, 11, 12, 41, 51 }.Select(k => $"<InvType Code=\"{k}\" CSDate=\"2025-05-02\" LockDate=\"2025-05-15\" RepInfo=\"0\" "
                    + $"CurCode=\"{(k < 12 ? "11002511" + k.ToString("00") : "0110025" + k.ToString("00000"))}\" CurNum=\"00012001\" EndNum=\"00012100\" SQSL=\"{(k == 12 ? "0.13" : "0.13,0.09,0.06")}\" />"))
                + "</TaxCard>");
            Directory.CreateDirectory(Path.Combine(bureau.Data, "makeinv"));
            Directory.CreateDirectory(Path.Combine(bureau.Data, "fptk"));
            File.WriteAllText(Path.Combine(bureau.Data, "makeinv", TaxCode + ".xml"), "<Taxpayer>"
                + "<Invoice fpdm=\"1100251130\" fphm=\"00012001\" fplxdm=\"0\" kplsh=\"K1\" kprq=\"2025-05-01\" gfmc=\"买方\" gfsh=\"91110108MA01ABCD2X\" je=\"1000.00\" se=\"130.00\" zt=\"1\" />"
                + "</Taxpayer>");
            File.WriteAllText(Path.Combine(bureau.Data, "fptk", "dkfp.xml"), "<TaxAgentInvoices>"
                + Agent("3411000000000001", "2025-05-03", "500.00", "65.00")
                + Agent("3411000000000002", "2025-04-20", "800.00", "104.00")
                + "</TaxAgentInvoices>");
            Stored(null);
            PropertyUtil.SetValue("FLBM", "1");
        }

        /// <summary>A tax-agent invoice of agent 91110105MA02EFGH3Y with one line.</summary>
        static string Agent(string number, string day, string amount, string tax)
        {
            return $"<fpxxHz wspzhm=\"{number}\" fpdm=\"1100251130\" fphm=\"{number.Substring(8)}\" kprq=\"{day}\" dkqysh=\"91110105MA02EFGH3Y\" dkqymc=\"代开企业\" "
                + $"gmfsh=\"91110108MA01ABCD2X\" gmfmc=\"买方\" gmfdzdh=\"北京\" gmfyhzh=\"银行 1\" xfyhzh=\"银行 2\" bz=\"代开\" zgswjgdm=\"11101010000\" zgswjgmc=\"东城\" "
                + $"skr=\"收\" fhr=\"复\" kpr=\"开\" tsnsrsbh=\"{TaxCode}\" jshj=\"{amount}\" sl=\"0.13\" hjse=\"{tax}\" sfykphz=\"N\">"
                + $"<fyxmxx spmc=\"咨询服务\" ggxh=\"\" spdw=\"次\" sl=\"1\" je=\"{amount}\" hsdj=\"{amount}\" se=\"{tax}\" /></fpxxHz>";
        }

        /// <summary>The local store's answer to the invoice query, whose SQL is hidden: the invoice the mapper holds in its cache.</summary>
        static void Stored(InvoiceInfo invoice)
        {
            typeof(InvoiceShowForm).Assembly.GetType("App.Invoicing.InvoiceDataMapper").GetField("cachedInvoice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, invoice);
        }

        /// <summary>A blue special invoice of the card's seller with one line.</summary>
        static InvoiceInfo Blue(InvoiceType2 kind, string je = "100.00")
        {
            InvoiceInfo fp = new InvoiceInfo(kind, "1100251130", "00012001") { kprq = "2025-05-06", gfmc = "买方公司", gfsh = "91110108MA01ABCD2X",
                je = je, se = "13.00", xfmc = "北京测试商贸有限公司", xfsh = TaxCode, sLv = "0.13", bz = "", jym = "12345678901234567890" };
            fp.Mxxx.Add(new Dictionary<InvoiceItemField, string> { { InvoiceItemField.SPMC, "钢材" }, { InvoiceItemField.SL, "2" }, { InvoiceItemField.DJ, "50" },
                { InvoiceItemField.JE, je }, { InvoiceItemField.SLV, "0.13" }, { InvoiceItemField.SE, "13.00" } });
            return fp;
        }

        /// <summary>Shows the dialog beside the test (as its form shows it, but not modal) and returns it.</summary>
        static T Open<T>(T dialog) where T : Form
        {
            Answering(() =>
            {
                dialog.Show();
                Application.DoEvents();
            });
            return dialog;
        }

        /// <summary>Clicks the dialog's button; returns what the message boxes showed.</summary>
        static string Click(Form dialog, string button)
        {
            return Drive(() => Get<Button>(dialog, button).PerformClick());
        }

        /// <summary>
        /// Runs the action; each modal window it opens (not those open before) in turn gets the next
        /// step, and those after the steps are closed with 确定; returns their titles and texts.
        /// </summary>
        static string Drive(Action action, params Action<Form>[] steps)
        {
            string texts = "";
            int next = 0;
            int level = ++driving;
            List<Form> seen = Application.OpenForms.Cast<Form>().ToList();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (level != driving || top == null || seen.Contains(top))
                {
                    return;
                }
                seen.Add(top);
                texts += top.Text + "\n" + Texts(top);
                Action<Form> step = next < steps.Length ? steps[next++] : (form => form.DialogResult = DialogResult.OK);
                top.BeginInvoke(new Action(() => step(top)));
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                driving--;
            }
            return texts;
        }

        /// <summary>How many drivers run, one inside another's step; only the innermost answers.</summary>
        static int driving;

        static string Texts(Control parent)
        {
            return string.Concat(parent.Controls.Cast<Control>().Select(c => c.Text + "\n" + Texts(c)));
        }

        /// <summary>The step that answers a question with 是.</summary>
        static void Yes(Form box)
        {
            box.Controls.OfType<Button>().Single(b => b.Text == "是").PerformClick();
        }

        /// <summary>Types the text into the box and lets the dialog's key handler see it.</summary>
        static void Type(Form dialog, string box, string text, string keyUp = null)
        {
            Get<TextBox>(dialog, box).Text = text;
            if (keyUp != null)
            {
                Call(dialog, keyUp, null, null);
            }
        }

        [Fact]
        public void RedInvoiceFromTheVatFormStopsAtTheHiddenCodeCheckAndBehindItIsFilledFromTheOriginal()
        {
            InvoiceForm_ZZS form = null;
            Drive(() =>
            {
                form = new InvoiceForm_ZZS(InvoiceType2.PTFP, ZYFP_LX.ZYFP, "1100251102", "00012001");
                form.Show();
                Application.DoEvents();
            });
            string refused = "", notFound = "", found = "";
            bool blocked = false;
            Drive(() => Get<ToolStripMenuItem>(form, "ImportFileMenuItem").PerformClick(), window =>
            {
                RedInvoiceDialog dialog = (RedInvoiceDialog)window;
                Type(dialog, "txtSetPwd", "5100000000000001");
                Type(dialog, "txtCheckPwd", "5100000000000001");
                refused = Click(dialog, "btnContinue");

                // behind the stop: the dialog's own way past the code check, taken when it comes back from the result
                dialog.GetType().GetField("currentStep", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dialog, 2);
                dialog.ConfirmInput();
                Type(dialog, "txtInvoiceCode", "1100251130");
                Type(dialog, "txtInvoiceNumber", "00012001");
                Click(dialog, "btnContinue");
                notFound = Get<TextBox>(dialog, "txtCheck").Text;

                Stored(Blue(InvoiceType2.PTFP, "-100.00"));
                Click(dialog, "btnReturn");
                Click(dialog, "btnContinue");
                blocked = !Get<Button>(dialog, "btnContinue").Enabled;

                Stored(Blue(InvoiceType2.PTFP));
                Click(dialog, "btnReturn");
                Click(dialog, "btnContinue");
                found = Get<TextBox>(dialog, "txtCheck").Text;
                Click(dialog, "btnContinue");
            });
            Assert.Contains("S29296", refused);
            Assert.Contains("税局中没有查询到此原发票号码和代码对应的正确发票", notFound);
            Assert.True(blocked);
            Assert.Contains("发票号码：00012001", found);
            Alritec.Fwkp.BusinessObject.Invoice red = Get<Alritec.Fwkp.BusinessObject.Invoice>(form, "_fpxx");
            Assert.True(red.IsRed);
            Assert.Equal(new[] { "1100251102", "00012001", "1100251130" }, new[] { red.Fpdm, red.Fphm, red.BlueFpdm });
            Assert.Equal("-100.00", red.GetSpxxs()[0][InvoiceItemField.JE]);
            Answering(form.Close);
        }

        [Fact]
        public void VerifyDialogChecksAnInvoiceNotFoundLocallyWithTheBureau()
        {
            InvoiceVerifyForm dialog = Open(new InvoiceVerifyForm(InvoiceType2.ZYFP));
            Type(dialog, "txt_fpdm", "1100251130");
            Type(dialog, "Text_check1", "1100251130");
            Type(dialog, "txt_fphm", "00012001");
            Type(dialog, "Text_check2", "00012002", "txt_fphm_KeyUp");
            Assert.False(Get<Button>(dialog, "btn_next").Enabled);
            Type(dialog, "Text_check2", "00012001", "txt_fphm_KeyUp");
            Click(dialog, "btn_next");
            Assert.Contains("未找到符合条件的发票", Get<TextBox>(dialog, "Text_messageshow").Text);
            Assert.True(Get<Button>(dialog, "btn_next").Enabled);

            Click(dialog, "btn_Return");
            Type(dialog, "txt_fphm", "00012009");
            Type(dialog, "Text_check2", "00012009", "txt_fphm_KeyUp");
            Click(dialog, "btn_next");
            Assert.Equal("线上未查询到此发票", Get<TextBox>(dialog, "Text_messageshow").Text);
            Assert.False(Get<Button>(dialog, "btn_next").Enabled);
            Answering(dialog.Close);
        }

        [Fact]
        public void AuthDialogTakesThePrefilledCodeAndAsksTheBureau()
        {
            InvoiceAuthForm dialog = new InvoiceAuthForm(InvoiceType2.PTFP) { SpecialInvoiceType = ZYFP_LX.ZYFP, InvoiceCode = "1100251130", InvoiceNumber = "" };
            Open(dialog);
            Assert.Equal("1100251130", Get<TextBox>(dialog, "txtPwKeyRepeat").Text);
            Type(dialog, "txtAdminPwKey", "00012001");
            Type(dialog, "txtAdminPwKeyRepeat", "00012001", "NumText_KeyUp");
            Click(dialog, "btnSubmit");
            Assert.Equal("未找到发票信息，点击确定进入下一步", Get<TextBox>(dialog, "txtDetail").Text);
            Click(dialog, "btnSubmit");
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.Equal("00012001", dialog.InvoiceNumber);

            dialog = Open(new InvoiceAuthForm(InvoiceType2.PTFP) { InvoiceCode = "1100251130", InvoiceNumber = "00012005" });
            Call(dialog, "NumText_KeyUp", null, null);
            Click(dialog, "btnSubmit");
            Assert.Equal("退回功能不能对处于未订阅企业版状态下的发票操作!", Get<TextBox>(dialog, "txtDetail").Text);
            Answering(dialog.Close);
        }

        [Fact]
        public void TaxAgentQueryFromItsEntryAsksTheBureauAndReturnsTheChosenInvoice()
        {
            Commands(Plugin).Single(i => i.Text == "WSPZCXEntry").PerformClick();
            WSPZCXForm query = Application.OpenForms.OfType<WSPZCXForm>().Last();
            Assert.Contains("请输入发票号码或发票代码", Click(query, "btnQuery"));
            Type(query, "txtinvCode", "91110105MA02EFGH3Y");
            Get<DateTimePicker>(query, "dpBegin").Value = new DateTime(2025, 4, 1);
            Click(query, "btnQuery");
            DataGridView grid = Get<DataGridView>(query, "dataGrid");
            Assert.Equal(new[] { "3411000000000001", "3411000000000002" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
            grid.CurrentCell = grid[0, 1];
            string asked = Drive(() => Get<ToolStripButton>(query, "btnConfirm").PerformClick(), Yes);
            Assert.Contains("您选择的发票号码是3411000000000002，请核对！", asked);
            Assert.Equal(DialogResult.OK, query.DialogResult);
            Assert.Equal("800.00", query.selectedInvoice.fpxx.je);
            Assert.Equal("咨询服务", query.selectedInvoice.fpxx.Mxxx[0][InvoiceItemField.SPMC]);
            Answering(query.Close);
        }

        [Fact]
        public void ViewerPagesPrintsSavesAsImageAndShowsTheList()
        {
            List<string[]> rows = new List<string[]> { new[] { "0", "1100251130", "00012001", "0" }, new[] { "0", "1100251130", "00012002", "0" } };
            Stored(Blue(InvoiceType2.ZYFP));
            InvoiceShowForm viewer = Open(new InvoiceShowForm(true, 0, rows));
            Assert.Equal("00012001", Get<Label>(viewer, "lblFphm").Text);
            Assert.Equal("￥113.00", Get<Label>(viewer, "lblJeHs").Text);
            Assert.Contains("发票打印 1100251130 00012001\n", Drive(() => Get<ToolStripItem>(viewer, "m_Print").PerformClick()));
            Assert.Contains("INP-292107", Drive(() => Get<ToolStripItem>(viewer, "m_Save").PerformClick()));
            Assert.True(File.Exists(Path.Combine(Dir, "Image", "1100251130_00012001.png")));
            Assert.Equal("1", rows[0][3]);

            InvoiceInfo listed = Blue(InvoiceType2.ZYFP, "300.00");
            listed.fphm = "00012002";
            listed.Qdxx.AddRange(Enumerable.Range(0, 9).Select(i => new Dictionary<InvoiceItemField, string> { { InvoiceItemField.SPMC, "钢材" + i },
                { InvoiceItemField.JE, "100.00" }, { InvoiceItemField.SLV, "0.13" }, { InvoiceItemField.SE, "13.00" } }));
            Stored(listed);
            Call(viewer, "InvoiceShowForm_KeyDown", viewer, new KeyEventArgs(Keys.PageDown));
            Assert.Equal("00012002", Get<Label>(viewer, "lblFphm").Text);
            int shown = 0;
            string printed = "";
            Drive(() => Get<ToolStripItem>(viewer, "m_Qingdan").PerformClick(), list =>
            {
                shown = ((QingDanTianKai)list).dataGrid.RowCount;
                printed = Drive(() => Get<ToolStripButton>(list, "btnPrint").PerformClick());
                Get<ToolStripButton>(list, "btnMX").PerformClick();
            });
            Assert.Equal(9, shown);
            Assert.Contains("发票打印 1100251130 00012002", printed);
            Answering(viewer.Close);
        }

        [Fact]
        public void ElectronicRollAndVehicleViewersShowTheInvoiceAndTheElectronicOneMarksIt()
        {
            InvoiceInfo electronic = Blue(InvoiceType2.DZFP);
            electronic.fpdm = "011002500051";
            electronic.yysbz = "0000000000";
            // the fields the mark file writes, as the store holds them
            foreach (string field in new[] { "SPBM", "SerialNumber=1", "ItemName=钢材", "Unit", "Quantity=2", "UnitPrice=50", "Amount=100.00", "TaxRate=0.13",
                "TaxAmount=13.00", "PriceTaxFlag=0", "TaxInclusiveFlag=0", "DeductionAmount", "PreferentialPolicyFlag=0", "ZeroRateFlag", "VatSpecialManagement" })
            {
                electronic.Mxxx[0][(InvoiceItemField)Enum.Parse(typeof(InvoiceItemField), field.Split('=')[0])] = field.Contains("=") ? field.Split('=')[1] : "";
            }
            Stored(electronic);
            InvoiceShowForm_DZ viewer = Open(new InvoiceShowForm_DZ(false, 0, new List<string[]> { new[] { "51", "011002500051", "00012001", "0" } }));
            Assert.Contains("00012001", Texts(viewer));
            Assert.Contains("S17330", Drive(() => Get<ToolStripButton>(viewer, "btnMark").PerformClick()));
            Assert.Contains("S9950", Drive(() => Get<ToolStripButton>(viewer, "btnPrint").PerformClick()));
            Answering(viewer.Close);

            InvoiceInfo roll = Blue(InvoiceType2.JSFP);
            Stored(roll);
            Form shown = Open(new InvoiceShowForm_JS(false, 0, new List<string[]> { new[] { "41", "1100251130", "00012001", "0" } }));
            Assert.Contains("00012001", Texts(shown));
            Answering(shown.Close);
            InvoiceInfo vehicle = Blue(InvoiceType2.JDCFP);
            vehicle.skr = vehicle.zyspmc = vehicle.zyspsm = "";
            Stored(vehicle);
            shown = Open(new JDCInvoiceForm_new(false, 0, new List<string[]> { new[] { "12", "1100251130", "00012001", "0" } }));
            Assert.Contains("00012001", Texts(shown));
            Answering(shown.Close);
        }

        [Fact]
        public void GoodsListFromTheVatFormListsTheLinesAndClosesToTheListOrToTheFace()
        {
            InvoiceForm_ZZS form = null;
            Drive(() =>
            {
                form = new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, "1100251130", "00012001");
                form.Show();
                Application.DoEvents();
            });
            // the eight lines the face holds, as typed; the ninth is added in the list
            Alritec.Fwkp.BusinessObject.Invoice invoice = Get<Alritec.Fwkp.BusinessObject.Invoice>(form, "_fpxx");
            for (int i = 0; i < 8; i++)
            {
                invoice.AddSpxx(new Spxx("钢材" + i, "", "0.13", "", "吨", "10", false, ZYFP_LX.ZYFP));
            }
            int listed = 0;
            Drive(() => Get<ToolStripButton>(form, "_QingdanButton").PerformClick(), list =>
            {
                ((QingDanTianKai)list).addButton.PerformClick();
                listed = ((QingDanTianKai)list).dataGrid.RowCount;
                Get<ToolStripButton>(list, "btnHide").PerformClick();
            });
            Assert.Equal(9, listed);
            Assert.True(invoice.Qdbz);
            Drive(() => Get<ToolStripButton>(form, "_QingdanButton").PerformClick(), list => Get<ToolStripButton>(list, "btnMX").PerformClick());
            Assert.False(invoice.Qdbz);
            Answering(form.Close);
        }

        /// <summary>A freight document of the batch import file: header, one line.</summary>
        static string Freight(string number, string amount)
        {
            return $"<DJXX><DJH>{number}</DJH><XSDJBH>{number}</XSDJBH><KPR>张三</KPR><SHRMC>收货方</SHRMC><SHRNSRSBH>91110108MA01ABCD2X</SHRNSRSBH>"
                + "<FHRMC>发货方</FHRMC><FHRNSRSBH>91110105MA02EFGH3Y</FHRNSRSBH><SPFMC>受票方</SPFMC><SPFNSRSBH>91110108MA01ABCD2X</SPFNSRSBH>"
                + $"<JE>{amount}</JE><SLV>0.09</SLV><SE>9.00</SE><JSHJ>109.00</JSHJ><SKR>李四</SKR><FHR>王五</FHR>"
                + "<MXXX><MXGROUP><SPMC>运输服务</SPMC><JE>100.00</JE><SE>9.00</SE></MXGROUP></MXXX></DJXX>";
        }

        [Fact]
        public void AutoImportFromTheFreightFormReportsTheBadDocumentAndHandsTheGoodOneToTheForm()
        {
            string folder = Path.Combine(Dir, "AutoImportHY");
            string[] dirs = { Path.Combine(folder, "in"), Path.Combine(folder, "out"), Path.Combine(folder, "bak") };
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Array.ForEach(dirs, d => Directory.CreateDirectory(d));
            HYInvoiceForm form = null;
            Drive(() =>
            {
                form = new HYInvoiceForm(InvoiceType2.HYFP, "1100251111", "00012001");
                form.Show();
                Application.DoEvents();
            });
            Drive(() => new ImportSet(InvoiceType2.HYFP).ShowDialog(), settings =>
            {
                string[] values = { dirs[0], dirs[1], dirs[2], "30" };
                foreach (int i in Enumerable.Range(0, 4))
                {
                    settings.Controls.Cast<Control>().Single(c => c.Name == new[] { "inputDir", "outputDir", "backupDir", "Interval" }[i]).Text = values[i];
                }
                settings.Controls.OfType<Button>().Single(b => b.Name == "ok").PerformClick();
            });
            File.WriteAllText(Path.Combine(dirs[0], "发票请求01.txt"), "<Root>" + Freight("D1", "1O0.00") + Freight("D2", "100.00") + "</Root>");

            // without commodity codes (setting FLBM): their line checks match codes by a hidden pattern
            PropertyUtil.SetValue("FLBM", "0");
            AutoImport import = null;
            Drive(() =>
            {
                import = new AutoImport(InvoiceType2.HYFP, "0.13,0.09,0.06", ZYFP_LX.ZYFP) { FPTKForm = form };
                import.Show();
                Get<Button>(import, "btn_Start").PerformClick();
                DateTime end = DateTime.Now.AddSeconds(60);
                while ((!Get<bool>(import, "bSave") || File.Exists(Path.Combine(dirs[0], "发票请求01.txt"))) && DateTime.Now < end)
                {
                    Application.DoEvents();
                }
            });
            PropertyUtil.SetValue("FLBM", "1");
            string log = File.ReadAllText(Path.Combine(dirs[1], "发票请求01.xml"), System.Text.Encoding.GetEncoding("GBK"));
            Assert.Contains("[D1]中[JE]节点的值无效", log);
            Assert.Contains("单据号：D2 发票已写入金税卡，保存失败", log);
            Assert.True(File.Exists(Path.Combine(dirs[2], "发票请求01.txt")));
            Answering(import.Close);
            Answering(form.Close);
        }

        [Fact]
        public void BatchImportGoesOnToTheNextDocumentWhenOneLacksItsCodeVersion()
        {
            string file = Path.Combine(Dir, "发票请求02.txt");
            File.WriteAllText(file, "<Root>" + Freight("D1", "100.00") + Freight("D2", "100.00").Replace("<MXXX>", "<BMBBH>33.0</BMBBH><MXXX>")
                .Replace("<SPMC>运输服务</SPMC>", "<SPMC>运输服务</SPMC><FPHXZ>3010101000000000000</FPHXZ>") + "</Root>");
            MemoryStream log = new MemoryStream();
            AutoImport.writer = new StreamWriter(log);
            string error;
            Assert.Empty(new Alritec.Fwkp.Fptk.FPDJHelper().ParseHYDjFile(file, out error, "0.13,0.09,0.06"));
            AutoImport.writer.Flush();
            string written = System.Text.Encoding.UTF8.GetString(log.ToArray());
            Assert.Contains("[D1]找不到[BMBBH]节点对应的值", written);
            Assert.Contains("[D2]中[FPHXZ]节点的值无效", written);

            // a line's tax-included amount is its amount plus its tax
            PropertyUtil.SetValue("FLBM", "0");
            File.WriteAllText(file, "<Root>" + Freight("D3", "100.00") + "</Root>");
            DeclarationRecord read = new Alritec.Fwkp.Fptk.FPDJHelper().ParseHYDjFile(file, out error, "0.13,0.09,0.06").Single();
            PropertyUtil.SetValue("FLBM", "1");
            Assert.Equal("109.00", read.Fpxx.Mxxx[0][InvoiceItemField.HSJG]);
        }

        [Fact]
        public void TaxAgentXmlCarriesTheSellerAddressAndEachLinesQuantityPriceAndRate()
        {
            InvoiceInfo invoice = Blue(InvoiceType2.PTFP);
            invoice.xfdzdh = "北京东城 010-1";
            invoice.xfyhzh = "工行 0200";
            invoice.bz = Convert.ToBase64String(System.Text.Encoding.GetEncoding("GBK").GetBytes("备注"));
            Dictionary<InvoiceItemField, string> line = invoice.Mxxx[0];
            line[InvoiceItemField.NAME] = "钢材";
            line[InvoiceItemField.CODE] = "";
            line[InvoiceItemField.HSBZ] = "0";
            line[InvoiceItemField.HSJBZ] = "0";
            line[InvoiceItemField.GGXH] = "Q235";
            line[InvoiceItemField.DW] = "吨";
            System.Xml.XmlDocument kpda = new Alritec.Fwkp.Fptk.XmlProcessor().CreateDKFPXml(invoice, "0", "0");
            Assert.Equal("北京东城 010-1", kpda.SelectSingleNode("kpda/xfdzdh").InnerText);
            System.Xml.XmlNode item = kpda.SelectSingleNode("kpda/hylist/hyxx");
            Assert.Equal(new[] { "2", "50", "0.13" }, new[] { "sl", "dj", "slv" }.Select(n => item.SelectSingleNode(n).InnerText));
        }

        [Fact]
        public void AutoImportTakesTheSettingsAndFormOfTheOrdinaryAndElectronicKinds()
        {
            PropertyUtil.SetValue("AutoImport.inputDir", Dir);
            PropertyUtil.SetValue("AutoImport.outputDir", Dir);
            PropertyUtil.SetValue("AutoImport.backupDir", Dir);
            PropertyUtil.SetValue("AutoImport.Interval", "30");
            InvoiceForm_ZZS form = null;
            AutoImport import = null;
            Drive(() =>
            {
                form = new InvoiceForm_ZZS(InvoiceType2.PTFP, ZYFP_LX.ZYFP, "1100251102", "00012001");
                import = new AutoImport(InvoiceType2.PTFP, "0.13", ZYFP_LX.ZYFP) { FPTKForm = form };
            });
            Assert.True(Get<Button>(import, "btn_Start").Enabled);
            Assert.Same(form, import.FPTKForm);

            // a red electronic document whose blue number is no number is refused with that reason, whatever was checked before
            AutoImport.blueFpxx = Blue(InvoiceType2.DZFP);
            Drive(() => import = new AutoImport(InvoiceType2.DZZZS_ZYFP, "0.13", ZYFP_LX.ZYFP));
            DeclarationRecord red = new DeclarationRecord("R1") { Fpxx = new InvoiceInfo(InvoiceType2.DZZZS_ZYFP, "", "") { isRed = true, blueFpdm = "011002500051", blueFphm = "1200A", je = "-500.00" } };
            Assert.Equal("蓝字发票号码格式不正确", import.CheckDZRed(red));
            Assert.Null(AutoImport.blueFpxx);
        }

        [Fact]
        public void CertificateSettingFromTheHostMenuShowsTheStoredCertificateAndTakesANewOne()
        {
            string lockFolder = Path.Combine(Dir, "Lock") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(lockFolder + "EInvoiceBMB");
            File.WriteAllText(lockFolder + "Certificate.cer", "old");
            File.WriteAllText(Path.Combine(Dir, "new.cer"), "new");
            PropertyUtil.SetValue("LockInfoPath", lockFolder);
            PropertyUtil.SetValue("BMB_EXEPath", "Certificate.cer");
            PropertyUtil.SetValue("CertificatePassword", "");
            string tool = lockFolder + "Alritec.Fwkp.Fptk.Tool.GenRSAKey.exe";
            File.Delete(tool);
            ToolStripItem item = Plugin.Owner.Items.Cast<ToolStripItem>().Single(i => i.Text == "数字证书设置");
            string label = null;
            string boxes = "";
            string refused = null;
            Drive(() => item.PerformClick(), form =>
            {
                label = Get<Label>(form, "lblName").Text;
                boxes += Drive(() => Get<Button>(form, "btnSure").PerformClick());
                boxes += Drive(() => Get<Button>(form, "btnHelp").PerformClick(), files => Choose(files, Path.Combine(Dir, "new.cer")));
                Get<TextBox>(form, "txtAport").Text = "123456";
                Get<TextBox>(form, "txtAport1").Text = "654321";
                boxes += Drive(() => Get<Button>(form, "btnSure").PerformClick());
                Get<TextBox>(form, "txtAport1").Text = "123456";
                // without the key-pair tool in that folder no key is made: refused, the password not kept
                refused = Drive(() => Get<Button>(form, "btnSure").PerformClick()) + "[" + PropertyUtil.GetValue("CertificatePassword") + "]";
                File.WriteAllText(tool, "#!/bin/sh\necho RESULT > DecryptResult.txt\n");
                System.Diagnostics.Process.Start("chmod", "+x " + tool).WaitForExit();
                boxes += Drive(() => Get<Button>(form, "btnSure").PerformClick());
                if (form.Visible)
                {
                    form.Close();
                }
            });
            Assert.Equal("Certificate.cer", label);
            Assert.Contains("INP-242437", boxes);
            Assert.Contains("INP-242438", boxes);
            Assert.Contains("INP-242355", refused);
            Assert.EndsWith("[]", refused);
            Assert.Contains("INP-242440", boxes);
            Assert.Equal("123456", PropertyUtil.GetValue("CertificatePassword"));
            Assert.Equal("new", File.ReadAllText(lockFolder + "Certificate.cer"));
        }

        [Fact]
        public void VatFormImportsStopAtTheRegistrationCheckAndTheHiddenRateQuery()
        {
            File.WriteAllText(Path.Combine(Dir, "单据.xml"), "<Invoice />");
            InvoiceForm_ZZS form = null;
            Drive(() =>
            {
                form = new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, "1100251130", "00012001");
                form.Show();
                Application.DoEvents();
            });
            Assert.Contains("S7192", Drive(() => Get<ToolStripButton>(form, "smartBillButton").PerformClick()));
            string boxes = Drive(() => Get<ToolStripMenuItem>(form, "resetMenuItem").PerformClick(), files => Choose(files, Path.Combine(Dir, "单据.xml")));
            Assert.Contains("File name:", boxes);
            Assert.DoesNotContain("选择单据", boxes);
            Answering(form.Close);
        }
    }
}
