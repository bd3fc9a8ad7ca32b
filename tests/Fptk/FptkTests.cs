using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using Xunit;
using static Tests.WinForms;

namespace Tests.Fptk
{
    /// <summary>
    /// 002's entries as the host window lists and runs them, on a card written by each test with
    /// every invoice kind in stock. Each entry asks the invoice service for the card's current
    /// code and number; that step formats the kind by a hidden format string, so from the menu it
    /// stops with the service's error. Each test then opens what the entry opens next with the
    /// card's code and number: the start confirmation, then the entry's form.
    /// </summary>
    public class FptkTests
    {
        /// <summary>The error GetInvoiceCodes leaves when its hidden format string fails.</summary>
        const string CodesFailed = "S5870";
        static readonly string Dir = Application.StartupPath;
        static readonly ToolStripMenuItem Plugin = StartHost("Alritec.Fwkp.Fptk");

        public FptkTests()
        {
            Card("0,2,11,12,41,51");
            PropertyUtil.SetValue("MaxBMBBBH", "33.0");
            PropertyUtil.SetValue(AlritecPlanningProperty.INOVICE_RECORD, Dir);
            File.Delete(Path.Combine(Dir, "invoiceRecord.xml"));
        }

        static void Card(string kinds)
        {
            string lines = string.Concat(kinds.Split(',').Select(k => $"<InvType Code=\"{k}\" CSDate=\"2025-05-02\" LockDate=\"2025-05-15\" RepInfo=\"0\" "
                + $"CurCode=\"{Code(int.Parse(k))}\" CurNum=\"00012001\" EndNum=\"00012100\" SQSL=\"{(k == "12" ? "0.13" : "0.13,0.09,0.06")}\" />"));
            File.WriteAllText(Path.Combine(Dir, "TaxCard.xml"), "<TaxCard TaxCode=\"110101201707010057\" Corporation=\"北京测试商贸有限公司\" TaxMode=\"tacmNormal\" "
                + "ISTDQY=\"0\" Clock=\"2025-05-06 09:30:00\" ZGJGDMMC=\"11101010000,北京市东城区税务局\" Machine=\"0\" InvControlNum=\"499000152106\" "
                + $"QYLX=\"NCPSG,NCPXS,SNY\">{lines}</TaxCard>");
        }

        /// <summary>The card's current code of a kind: ten digits for paper kinds, twelve for the others.</summary>
        static string Code(int kind)
        {
            return kind == 0 || kind == 2 || kind == 11 ? "11002511" + kind.ToString("00") : "0110025" + kind.ToString("00000");
        }

        static IEnumerable<ToolStripItem> Items()
        {
            return Commands(Plugin);
        }

        /// <summary>Runs the command from the host menu; returns what its message boxes showed.</summary>
        static string Run(string command)
        {
            ToolStripItem item = Items().Single(i => i.Text == command);
            Assert.True(item.Enabled);
            return Answering(() => item.PerformClick());
        }

        /// <summary>
        /// Makes and shows the form, returns its title and the texts of all its controls after
        /// what its message boxes showed, and closes it.
        /// </summary>
        static string Shown(Func<Form> make)
        {
            return Shown(make, out string cutOff);
        }

        /// <summary>As Shown; cutOff names the tool-strip items on the overflow and the strips and grids not inside the window.</summary>
        static string Shown(Func<Form> make, out string cutOff)
        {
            Form form = null;
            string texts = "", cut = "";
            string boxes = Answering(() =>
            {
                form = make();
                form.Show();
                Application.DoEvents();
                texts = form.Text + "\n" + Texts(form);
                List<Control> shown = All(form).Where(c => c.Visible && (c is ToolStrip || c is DataGridView)).ToList();
                cut = string.Join(" ", shown.OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Where(i => i.Available && i.IsOnOverflow).Select(i => i.Name)
                    .Concat(shown.Where(c => !form.ClientRectangle.Contains(form.RectangleToClient(c.RectangleToScreen(c.ClientRectangle)))).Select(c => c.Name)));
            });
            Answering(form.Close);
            cutOff = cut;
            return boxes + texts;
        }

        static string Texts(Control parent)
        {
            return string.Concat(parent.Controls.Cast<Control>().Select(c => c.Text + "\n" + Texts(c)));
        }

        static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>
        /// The start confirmation and then the form show the card's current code and number of the
        /// kind; the form opens showing its tool strips and grid whole.
        /// </summary>
        static void OpensWithCardCode(InvoiceType2 kind, Func<string, string, Form> form)
        {
            InvCodeNum current = TaxCardFactory.CreateTaxCard().GetCurrentInvCode(kind);
            string confirm = Shown(() => new StartConfirmForm(kind, new[] { current.InvTypeCode, current.InvNum }));
            Assert.Contains(current.InvTypeCode, confirm);
            Assert.Contains(current.InvNum, confirm);
            string shown = Shown(() => form(current.InvTypeCode, current.InvNum), out string cutOff);
            Assert.Contains(current.InvTypeCode, shown);
            Assert.Contains(current.InvNum, shown);
            Assert.Equal("", cutOff);
        }

        /// <summary>The rates the form offers in its first goods line's rate cell.</summary>
        static string Rates(InvoiceType2 kind, Func<string, string, Form> make)
        {
            InvCodeNum current = TaxCardFactory.CreateTaxCard().GetCurrentInvCode(kind);
            Form form = null;
            string rates = "";
            Answering(() =>
            {
                form = make(current.InvTypeCode, current.InvNum);
                form.Show();
                DataGridView grid = Get<DataGridView>(form, "_DataGridView");
                grid.CurrentCell = grid[6, 0];
                rates = string.Join(" ", Get<ComboBox>(form, "comboBox_SLV").Items.Cast<object>());
            });
            Answering(form.Close);
            return rates;
        }

        [Fact]
        public void FormsOfferTheShippedCardsRates()
        {
            File.Copy(Path.Combine(Dir, "Shipped", "TaxCard.xml"), Path.Combine(Dir, "TaxCard.xml"), true);
            Assert.Equal("13S5002 9S5002 6S5002", Rates(InvoiceType2.ZYFP, (code, number) => new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, code, number)));
            Assert.Equal("13% 9% 6% 3%", Rates(InvoiceType2.DZFP, (code, number) => new InvoiceForm_DZ(InvoiceType2.DZFP, ZYFP_LX.ZYFP, code, number)));
        }

        [Fact]
        public void MenuListsTheEntriesEachEnabledByTheCard()
        {
            Assert.Equal(new[] { "CargoInvEntry", "ElectronInvEntry", "InvEntry", "NCPSGInvEntry", "NCPSGInv_DZEntry", "NCPXSInvEntry", "RollInvEntry",
                "SNYInvEntry", "SpecialInvEntry", "VehicleInvEntry", "WSPZCXEntry" }, Items().Select(i => i.Text).OrderBy(t => t, StringComparer.Ordinal));
            Assert.All(Items(), i => Assert.True(i.Enabled, i.Text));
            Card("0,2");
            Assert.Equal(new[] { "InvEntry", "NCPSGInvEntry", "NCPXSInvEntry", "SNYInvEntry", "SpecialInvEntry", "WSPZCXEntry" },
                Items().Where(i => i.Enabled).Select(i => i.Text).OrderBy(t => t, StringComparer.Ordinal));
        }

        [Fact]
        public void SpecialInvoiceEntryOpensTheVatForm()
        {
            Assert.Contains(CodesFailed, Run("SpecialInvEntry"));
            OpensWithCardCode(InvoiceType2.ZYFP, (code, number) => new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, code, number));
        }

        [Fact]
        public void SnyEntryOpensTheVatFormForItsKind()
        {
            Assert.Contains(CodesFailed, Run("SNYInvEntry"));
            OpensWithCardCode(InvoiceType2.ZYFP, (code, number) => new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.SNY, code, number));
            // a card without the SNY kind: the form refuses and reports that it did not start
            string card = Path.Combine(Dir, "TaxCard.xml");
            File.WriteAllText(card, File.ReadAllText(card).Replace(",SNY\"", "\""));
            InvoiceForm_ZZS refused = null;
            Answering(() => refused = new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.SNY, Code(0), "00012001"));
            Assert.False(refused.InitSuccess);
            refused.Dispose();
        }

        [Fact]
        public void FarmSaleEntryOpensTheVatFormForFarmSales()
        {
            Assert.Contains(CodesFailed, Run("NCPXSInvEntry"));
            OpensWithCardCode(InvoiceType2.ZYFP, (code, number) => new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.NCP_XS, code, number));
        }

        [Fact]
        public void FarmPurchaseEntryChoosesTheRollThenOpensTheVatForm()
        {
            Assert.Contains(CodesFailed, Run("NCPSGInvEntry"));
            Assert.Contains("00012100", Shown(() => new JSFPJSelect(InvoiceType2.PTFP)));
            OpensWithCardCode(InvoiceType2.PTFP, (code, number) => new InvoiceForm_ZZS(InvoiceType2.PTFP, ZYFP_LX.NCP_SG, code, number));
        }

        [Fact]
        public void ElectronicEntryOpensTheElectronicForm()
        {
            Assert.Contains(CodesFailed, Run("ElectronInvEntry"));
            OpensWithCardCode(InvoiceType2.DZFP, (code, number) => new InvoiceForm_DZ(InvoiceType2.DZFP, ZYFP_LX.ZYFP, code, number));
        }

        [Fact]
        public void ElectronicFarmPurchaseEntryOpensTheElectronicForm()
        {
            Assert.Contains(CodesFailed, Run("NCPSGInv_DZEntry"));
            OpensWithCardCode(InvoiceType2.DZFP, (code, number) => new InvoiceForm_DZ(InvoiceType2.DZFP, ZYFP_LX.NCP_SG, code, number));
        }

        [Fact]
        public void RollEntryChoosesTheRollThenOpensTheRollForm()
        {
            Assert.Contains(CodesFailed, Run("RollInvEntry"));
            Assert.Contains("00012100", Shown(() => new JSFPJSelect(InvoiceType2.JSFP)));
            OpensWithCardCode(InvoiceType2.JSFP, (code, number) => new InvoiceForm_JS(InvoiceType2.JSFP, ZYFP_LX.ZYFP, code, number));
        }

        [Fact]
        public void RollEntryWarnsOfTheMonthsIssuedTotalOverTheLimitAndGoesOn()
        {
            string card = Path.Combine(Dir, "TaxCard.xml");
            File.WriteAllText(card, File.ReadAllText(card).Replace("ISTDQY=\"0\"", "ISTDQY=\"0\" QZD=\"1\""));
            BaseDAOFactory.GetBaseDAOSQLite().updateSQL("CREATE TABLE IF NOT EXISTS FPXX (KPRQ TEXT, JE REAL); DELETE FROM FPXX; INSERT INTO FPXX VALUES (@D, 30000.01)",
                new Dictionary<string, object> { { "D", DateTime.Now.ToString("yyyy-MM-dd") } });
            string boxes = Run("RollInvEntry");
            BaseDAOFactory.GetBaseDAOSQLite().updateSQL("DELETE FROM FPXX", null);
            Assert.Contains("INP-260130", boxes);
            Assert.Contains("30000.01", boxes);
            Assert.Contains(CodesFailed, boxes);
        }

        [Fact]
        public void CargoEntryOpensTheFreightForm()
        {
            Assert.Contains(CodesFailed, Run("CargoInvEntry"));
            OpensWithCardCode(InvoiceType2.HYFP, (code, number) => new HYInvoiceForm(InvoiceType2.HYFP, code, number));
        }

        [Fact]
        public void VehicleEntryLetsTheUserChooseTheLayoutThenOpensTheVehicleForm()
        {
            Assert.Contains(CodesFailed, Run("VehicleInvEntry"));
            Assert.Contains("新版机动车销售统一发票", Shown(() => new JDCVersionSet(Code(12), "00012001", JDCVersion.NULL)));
            OpensWithCardCode(InvoiceType2.JDCFP, (code, number) => new JDCInvoiceForm_new(InvoiceType2.JDCFP, code, number));
            OpensWithCardCode(InvoiceType2.JDCFP, (code, number) => new JDCInvoiceForm_old(InvoiceType2.JDCFP, code, number));
        }

        [Fact]
        public void TaxAgentQueryEntryOpensTheQueryWindow()
        {
            Run("WSPZCXEntry");
            WSPZCXForm form = Application.OpenForms.OfType<WSPZCXForm>().Single();
            Assert.True(form.Visible);
            Answering(form.Close);
        }

        [Fact]
        public void ElectronicGroupEntryRunsWithoutAWindow()
        {
            int open = Application.OpenForms.Count;
            Assert.Equal("", Run("InvEntry"));
            Assert.Equal(open, Application.OpenForms.Count);
        }
    }
}
