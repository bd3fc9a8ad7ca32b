using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using Xunit;
using static Tests.WinForms;

namespace Tests.Fptk
{
    /// <summary>
    /// The paper VAT invoice form (special, SNY, farm sale, farm purchase) as its entries open it after
    /// the start confirmation, on a card with the special (0) and ordinary (2) kinds: buyer, goods
    /// lines and subtype filled in through the form's own controls and handlers, then issued on the
    /// card. Saving the issued invoice runs hidden statements, so it fails as without them; the
    /// steps behind it run from there.
    /// </summary>
    public class ZzsTests
    {
        /// <summary>The errors of the hidden save and of the hidden format of the next codes; the seller's bank account setting (a hidden name).</summary>
        const string SaveFailed = "INP-241103", CodesFailed = "S5870", BankSetting = "S10496";
        static readonly string Dir = Application.StartupPath;
        static readonly ToolStripMenuItem Plugin = StartHost("Alritec.Fwkp.Fptk");

        public ZzsTests()
        {
            Card("");
            PropertyUtil.SetValue("MaxBMBBBH", "33.0");
        }

        static void Card(string attributes, string lockDate = "2025-05-15", string reportDate = "2025-05-02")
        {
            string kinds = string.Concat(new[] { "0", "2" }.Select(k => $"<InvType Code=\"{k}\" CSDate=\"{reportDate}\" LockDate=\"{lockDate}\" RepInfo=\"0\" "
                + $"CurCode=\"11002511{k}0\" CurNum=\"00012001\" EndNum=\"00012100\" SQSL=\"0.13,0.09,0.06{(k == "2" ? ",0" : "")}\" />"));
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"), "<TaxCard TaxCode=\"110101201707010057\" Corporation=\"北京测试商贸有限公司\" TaxMode=\"tacmNormal\" "
                + "ISTDQY=\"0\" Clock=\"2025-05-06 09:30:00\" ZGJGDMMC=\"11101010000,北京市东城区税务局\" Machine=\"0\" QYLX=\"NCPSG,NCPXS,SNY\" "
                + $"Address=\"北京市东城区1号\" Telephone=\"010-12345678\" BankAccount=\"工行 0200001&#10;建行 1100002\" {attributes}>{kinds}</TaxCard>");
        }

        /// <summary>The card's current number of the kind.</summary>
        static string Number(InvoiceType2 kind)
        {
            return XElement.Load(Path.Combine(Dir, "TaxCard.xml")).Elements("InvType").Single(k => (string)k.Attribute("Code") == ((int)kind).ToString()).Attribute("CurNum").Value;
        }

        /// <summary>The form of the kind and subtype with the card's current code and number, shown.</summary>
        static InvoiceForm_ZZS Open(InvoiceType2 kind, ZYFP_LX subtype)
        {
            InvCodeNum current = TaxCardFactory.CreateTaxCard().GetCurrentInvCode(kind);
            InvoiceForm_ZZS form = null;
            Answering(() =>
            {
                form = new InvoiceForm_ZZS(kind, subtype, current.InvTypeCode, current.InvNum);
                form.Show();
                Application.DoEvents();
            });
            return form;
        }

        static Control Control(Form form, string name)
        {
            return form.Controls.Find(name, true).Single();
        }

        static string Click(Form form, string button)
        {
            ToolStripItem item = form.Controls.Find("toolStrip1", true).Concat(form.Controls.Find("toolStrip2", true)).SelectMany(s => ((ToolStrip)s).Items.Find(button, true)).Single();
            return Answering(() => item.PerformClick());
        }

        static CustomStyleDataGrid Grid(Form form)
        {
            return (CustomStyleDataGrid)Control(form, "InvoiceItemGrid");
        }

        static string Row(Form form, int row)
        {
            return string.Join("|", Grid(form).Rows[row].Cells.Cast<DataGridViewCell>().Take(8).Select(c => c.Value));
        }

        /// <summary>Types a goods line as a user would: the cells edited, the name typed into its box, the rate picked from its list.</summary>
        static void Line(Form form, int row, string name, string spec, string unit, string quantity, string price, string rate)
        {
            CustomStyleDataGrid grid = Grid(form);
            string[] values = { spec, unit, quantity, price };
            for (int i = 0; i < values.Length; i++)
            {
                grid.CurrentCell = grid[i + 1, row];
                grid.BeginEdit(true);
                grid.EditingControl.Text = values[i];
                grid.EndEdit();
            }
            grid.CurrentCell = grid[0, row];
            AlritecMultiCombox names = Get<AlritecMultiCombox>(form, "_spmcBt");
            names.Text = name;
            Call(form, "_spmcBt_leave", names, EventArgs.Empty);
            grid.CurrentCell = grid[6, row];
            ComboBox rates = Get<ComboBox>(form, "comboBox_SLV");
            rates.SelectedItem = rates.Items.Cast<object>().First(r => r.ToString() == rate);
        }

        /// <summary>An invoice with two goods lines at 13% and 9% (the rate list writes each with a hidden suffix) for the buyer typed in.</summary>
        static void Fill(Form form, string buyer, string taxCode)
        {
            Control(form, "InvoiceNumberComboBox").Text = buyer;
            Control(form, "InvoiceCodeComboBox").Text = taxCode;
            Line(form, 0, "钢材", "Q235", "吨", "2", "1000", "13S5002");
            Click(form, "AddRowButton");
            Line(form, 1, "小麦", "", "千克", "100", "3", "9S5002");
            // the focus changes of the typing are handled before the next step, as between a user's actions
            Application.DoEvents();
        }

        /// <summary>Runs an action while each dialog it opens with a text box gets the text typed into it and is confirmed.</summary>
        static void Typing(string text, Action action)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Controls.OfType<TextBox>().Any()).ToList())
                {
                    dialog.Controls.OfType<TextBox>().First().Text = text;
                    dialog.DialogResult = DialogResult.OK;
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
        }

        [Fact]
        public void SpecialInvoiceIsFilledThenWrittenToTheCardUpToItsHiddenSave()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Assert.Equal("110101201707010057", Control(form, "GFMCCB").Text);
            Assert.Equal("北京测试商贸有限公司", Control(form, "GFSLHComboBoxkhsh").Text);
            Fill(form, "上海购方有限公司", "91310000000000001A");
            Assert.Equal("钢材|Q235|吨|2|1000|2000.00|13%|260.00", Row(form, 0));
            Assert.Equal("小麦||千克|100|3|300.00|9%|27.00", Row(form, 1));
            Assert.Equal("2300.00", Control(form, "LblGFXXSM").Text.Substring(4));
            Assert.Equal("287.00", Control(form, "LblGFXXXS").Text.Substring(4));
            Assert.Equal("2587.00", Control(form, "LblXFXXXS").Text.Substring(4));
            Assert.Equal("贰仟伍佰捌拾柒元整", Control(form, "LblXFXXSM").Text);
            string boxes = Click(form, "SaveButton");
            Assert.Equal("00012002", Number(InvoiceType2.ZYFP));
            Assert.True(boxes.IndexOf(SaveFailed) < boxes.IndexOf(CodesFailed), boxes);
            Assert.True(form.IsDisposed);

            // a card authorising 5% with its marker (hidden, S2726) among the current rates offers that rate on the special invoice
            string card = Path.Combine(Dir, "TaxCard.xml");
            File.WriteAllText(card, File.ReadAllText(card).Replace("SQSL=\"0.13,0.09,0.06\"", "SQSL=\"0.13,0.05,S2726\""));
            form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Grid(form).CurrentCell = Grid(form)[6, 0];
            Assert.Equal(new[] { "13S5002", "S4994" }, Get<ComboBox>(form, "comboBox_SLV").Items.Cast<object>().Select(r => r.ToString()));
            Answering(form.Close);
        }

        [Fact]
        public void BehindTheHiddenSaveTheInvoiceIsPrintedAndTheFormMovesToTheCardsNextNumber()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Fill(form, "上海购方有限公司", "91310000000000001A");
            Alritec.Fwkp.BusinessObject.Invoice invoice = Get<Alritec.Fwkp.BusinessObject.Invoice>(form, "_fpxx");
            InvoiceInfo issued = invoice.GetFpData();
            Assert.True(invoice.MakeCardInvoice(issued, false));
            Assert.Contains("发票打印 1100251100 00012001", Answering(() => Call(form, "PrintInvoice", issued)));
            InvCodeNum next = TaxCardFactory.CreateTaxCard().GetCurrentInvCode(InvoiceType2.ZYFP);
            string[] codes = { next.InvTypeCode, next.InvNum };
            Answering(() =>
            {
                Assert.Equal(DialogResult.OK, new StartConfirmForm(InvoiceType2.ZYFP, codes).ShowDialog());
                Call(form, "SetInvoiceCodeAndNumber", new object[] { codes });
            });
            Assert.Equal("00012002", Control(form, "InvoiceTypeCode").Text);
            Assert.Equal("上海购方有限公司", Control(form, "InvoiceNumberComboBox").Text);
            Assert.Equal(1, Grid(form).Rows.Count);
            Assert.Equal("0.00", Get<Alritec.Fwkp.BusinessObject.Invoice>(form, "_fpxx").GetHjJe());
            Answering(form.Close);
        }

        [Fact]
        public void SnyInvoiceAsksForItsSubtypeAndABuyerBeforeTheCardIsWritten()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.SNY);
            Fill(form, "", "91310000000000001A");
            Assert.Contains("INP-210002", Click(form, "SaveButton"));
            Answering(() => ((ComboBox)Control(form, "InvoiceType")).SelectedIndex = 1);
            Assert.Equal(ZYFP_LX.SNY, Get<Alritec.Fwkp.BusinessObject.Invoice>(form, "_fpxx").ZyfpLx);
            Assert.Contains("购方名称不能为空", Click(form, "SaveButton"));
            Assert.Equal("00012001", Number(InvoiceType2.ZYFP));
            Control(form, "InvoiceNumberComboBox").Text = "河北农户合作社";
            Assert.Contains(SaveFailed, Click(form, "SaveButton"));
            Assert.Equal("00012002", Number(InvoiceType2.ZYFP));
        }

        [Fact]
        public void FarmSaleInvoiceIsWrittenToTheSpecialKind()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.NCP_XS);
            Fill(form, "上海购方有限公司", "91310000000000001A");
            Assert.Contains(SaveFailed, Click(form, "SaveButton"));
            Assert.Equal("00012002", Number(InvoiceType2.ZYFP));
            Assert.Equal("00012001", Number(InvoiceType2.PTFP));
        }

        [Fact]
        public void FarmPurchaseInvoiceHasTheCardAsBuyerAndTheFarmerAsSeller()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.PTFP, ZYFP_LX.NCP_SG);
            Assert.Equal("北京测试商贸有限公司", Control(form, "InvoiceNumberComboBox").Text);
            Assert.Equal("110101201707010057", Control(form, "InvoiceCodeComboBox").Text);
            Control(form, "GFSLHComboBoxkhsh").Text = "张三";
            Control(form, "GFMCCB").Text = "130102198001011234";
            Line(form, 0, "玉米", "", "千克", "500", "2", "S4926");
            Assert.Equal("玉米||千克|500|2|1000.00|S5008|0.00", Row(form, 0));
            Assert.Contains(SaveFailed, Click(form, "SaveButton"));
            Assert.Equal("00012002", Number(InvoiceType2.PTFP));
            Assert.Equal("00012001", Number(InvoiceType2.ZYFP));
        }

        [Fact]
        public void IssueStopsAtEachOfTheCodesChecksWithItsMessageAndLeavesTheCardUnwritten()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Click(form, "DeleteRowButton");
            Assert.Contains("INP-210001", Click(form, "SaveButton"));
            Click(form, "AddRowButton");
            Fill(form, "上海购方有限公司", "9131000");
            Assert.Contains("INP-241008\n购方纳税人", Click(form, "SaveButton"));
            Control(form, "InvoiceCodeComboBox").Text = "91310000000000001A";
            Card("QZD=\"1\"");
            Line(form, 0, "钢材", "Q235", "吨", "40", "1000", "13S5002");
            Assert.Contains("INP-241109", Click(form, "SaveButton"));
            Card("", lockDate: "2025-05-01");
            Assert.Contains("TCD_9108", Click(form, "SaveButton"));
            Assert.Equal("00012001", Number(InvoiceType2.ZYFP));
            Answering(form.Close);
            ToolStripItem entry = Commands(Plugin).Single(i => i.Text == "SpecialInvEntry");
            Assert.Contains("S29490", Answering(entry.PerformClick));
            Card("", reportDate: "2025-04-02");
            Assert.Contains("S29514", Answering(entry.PerformClick));
        }

        [Fact]
        public void LoadingAnIssuedInvoiceStopsAtItsHiddenQueryAndBehindItTheFormShowsTheInvoice()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Fill(form, "上海购方有限公司", "91310000000000001A");
            InvoiceInfo issued = Get<Alritec.Fwkp.BusinessObject.Invoice>(form, "_fpxx").GetFpData();
            Click(form, "SaveButton");
            form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Assert.Contains("发票代码\n1100251100\n发票号码\n00012001", Click(form, "RedButton"));
            Assert.Equal("", Control(form, "InvoiceNumberComboBox").Text);
            System.Reflection.FieldInfo cache = typeof(App.Invoicing.InvoiceDataMapper).GetField("cachedInvoice", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            cache.SetValue(null, issued);
            try
            {
                Click(form, "RedButton");
            }
            finally
            {
                cache.SetValue(null, null);
            }
            Assert.Equal("上海购方有限公司", Control(form, "InvoiceNumberComboBox").Text);
            Assert.Equal("钢材|Q235|吨|2|1000|2000.00|13%|260.00", Row(form, 0));
            Assert.Equal("小麦||千克|100|3|300.00|9%|27.00", Row(form, 1));
            Assert.Equal("287.00", Control(form, "LblGFXXXS").Text.Substring(4));
            Answering(form.Close);
        }

        [Fact]
        public void QueryClosedWithoutAnInvoiceLeavesTheGoodsNamesTypeable()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Timer close = new Timer { Interval = 50 };
            close.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
            close.Start();
            try
            {
                form.Controls.Find("toolStrip1", true).Concat(form.Controls.Find("toolStrip2", true)).SelectMany(s => ((ToolStrip)s).Items.Find("RedButton", true)).Single().PerformClick();
            }
            finally
            {
                close.Stop();
            }
            Grid(form).CurrentCell = Grid(form)[0, 0];
            Get<AlritecMultiCombox>(form, "_spmcBt").Text = "钢材";
            Assert.Equal("钢材", Grid(form)[0, 0].Value);
            Answering(form.Close);
        }

        [Fact]
        public void CloseButtonConfirmsAndClosesTheForm()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Click(form, "IssueButton");
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void HostServicesChooseTheRollOfTheOrdinaryKindAndCheckTheNoticeNumberUpToItsHiddenFormat()
        {
            object[] chosen = null;
            Assert.Contains("00012100", Answering(() => chosen = ServiceFactory.InvokePubService("InvoiceSelectionService", "2")));
            Assert.Equal(new object[] { true }, chosen);
            Assert.Equal(new object[] { false }, ServiceFactory.InvokePubService("InvoiceSelectionService", "0"));
            Assert.Equal(new object[] { false }, ServiceFactory.InvokePubService("InvoiceTypeValidationService", "1100251100000001", "ZYFP"));
            Assert.Null(ServiceFactory.InvokePubService("InvoiceTypeValidationService", "1100251100000001", "NOKIND"));
        }

        [Fact]
        public void GoodsLinesTakeADiscountLineTheTaxInclusiveToggleAndDeletionWithTheirTotals()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Fill(form, "上海购方有限公司", "91310000000000001A");
            Grid(form).CurrentCell = Grid(form)[1, 0];
            Typing("200", () => Click(form, "DiscountButton"));
            Assert.Equal("钢材|||||-200.00|13%|-26.00", Row(form, 1));
            Click(form, "ChangeTaxcodeButton");
            Assert.Equal("钢材|Q235|吨|2|1130|2260.00|13%|260.00", Row(form, 0));
            Click(form, "ChangeTaxcodeButton");
            Assert.Equal("钢材|Q235|吨|2|1000|2000.00|13%|260.00", Row(form, 0));
            Grid(form).CurrentCell = Grid(form)[1, 2];
            Click(form, "DeleteRowButton");
            Assert.Equal(2, Grid(form).Rows.Count);
            Assert.Equal("1800.00", Control(form, "LblGFXXSM").Text.Substring(4));
            Assert.Equal("234.00", Control(form, "LblGFXXXS").Text.Substring(4));
            Assert.Contains("金额：1800.00", Click(form, "SummaryButton"));
            Answering(form.Close);
        }

        [Fact]
        public void RateRefusedOnADifferenceInvoiceReturnsToTheLastAcceptedRate()
        {
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Fill(form, "上海购方有限公司", "91310000000000001A");
            ComboBox rates = Get<ComboBox>(form, "comboBox_SLV");
            rates.SelectedItem = rates.Items.Cast<object>().First(r => r.ToString() == "6S5002");
            Get<ToolStripButton>(form, "_ChaeButton").Checked = true;
            string boxes = Answering(() => rates.SelectedItem = rates.Items.Cast<object>().First(r => r.ToString() == "13S5002"));
            Assert.Contains("差额发票不能使用折扣行!", boxes);
            Assert.Equal("6S5002", rates.SelectedItem.ToString());
            Assert.Equal("小麦||千克|100|3|300.00|6%|18.00", Row(form, 1));
            Answering(form.Close);
        }

        [Fact]
        public void BuyerPickedFromTheListFillsTheBuyerAndTheSellersChosenBankAccountIsKept()
        {
            PropertyUtil.SetValue(BankSetting, "");
            InvoiceForm_ZZS form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            DataTable buyers = new DataTable();
            foreach (string column in new[] { "BMB_BBH", "MC", "DZDH", "BZ" })
            {
                buyers.Columns.Add(column);
            }
            buyers.Rows.Add("上海购方有限公司", "91310000000000001A", "上海市1号 021-1234", "中行 3300001");
            AlritecMultiCombox buyer = (AlritecMultiCombox)Control(form, "InvoiceNumberComboBox");
            buyer.DataSource = buyers;
            buyer.SelectedIndex = 0;
            Call(buyer, "OnSelectionChangeCommitted", EventArgs.Empty);
            Alritec.Fwkp.BusinessObject.Invoice invoice = Get<Alritec.Fwkp.BusinessObject.Invoice>(form, "_fpxx");
            Assert.Equal(new[] { "上海购方有限公司", "91310000000000001A", "上海市1号 021-1234", "中行 3300001" }, new[] { invoice.Gfmc, invoice.Gfsh, invoice.Gfdzdh, invoice.Gfyhzh });
            Control(form, "beizhutxt").Text = "合同 A-1";
            Assert.Equal("合同 A-1", invoice.Bz);
            AlritecMultiCombox bank = (AlritecMultiCombox)Control(form, "GFDWMCCB");
            Assert.Equal("工行 0200001", bank.Text);
            bank.SelectedIndex = 1;
            Call(bank, "OnSelectionChangeCommitted", EventArgs.Empty);
            Answering(form.Close);
            form = Open(InvoiceType2.ZYFP, ZYFP_LX.ZYFP);
            Assert.Equal("建行 1100002", Control(form, "GFDWMCCB").Text);
            Answering(form.Close);
        }
    }
}
