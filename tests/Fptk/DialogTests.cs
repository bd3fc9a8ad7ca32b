using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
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
                    + $"CurCode=\"{(k < 12 ? "11002511" + k.ToString("00") : "0110025" + k.ToString("00000"))}\" CurNum=\"00012001\" EndNum=\"00012100\" SQSL=\"0.13;0.09;0.06\" />"))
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
                je = je, se = "13.00", xfmc = "北京测试商贸有限公司", xfsh = TaxCode, sLv = "0.13", bz = "" };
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
            return Answering(() => Get<Button>(dialog, button).PerformClick());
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
        public void RedInvoiceDialogStopsAtTheHiddenCodeCheckAndBehindItTakesTheOriginalInvoice()
        {
            RedInvoiceDialog dialog = Open(new RedInvoiceDialog(InvoiceType2.ZYFP));
            Type(dialog, "txtSetPwd", "5100000000000001");
            Type(dialog, "txtCheckPwd", "5100000000000001");
            Assert.Contains("S29296", Click(dialog, "btnContinue"));
            Assert.Equal(0, Get<int>(dialog, "currentStep"));

            // behind the stop: the dialog's own way past the code check, taken when it comes back from the result
            dialog.GetType().GetField("currentStep", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dialog, 2);
            dialog.ConfirmInput();
            Assert.Equal("5100000000000001", dialog.accessCode);
            Type(dialog, "txtInvoiceCode", "1100251130");
            Type(dialog, "txtInvoiceNumber", "00012001");
            Click(dialog, "btnContinue");
            Assert.Contains("税局中没有查询到此原发票号码和代码对应的正确发票", Get<TextBox>(dialog, "txtCheck").Text);

            Stored(Blue(InvoiceType2.ZYFP, "-100.00"));
            Click(dialog, "btnReturn");
            Click(dialog, "btnContinue");
            Assert.Contains("原发票金额不能为负数", Get<TextBox>(dialog, "txtCheck").Text);
            Assert.False(Get<Button>(dialog, "btnContinue").Enabled);

            Stored(Blue(InvoiceType2.ZYFP));
            Click(dialog, "btnReturn");
            Click(dialog, "btnContinue");
            Assert.Contains("发票号码：00012001", Get<TextBox>(dialog, "txtCheck").Text);
            Click(dialog, "btnContinue");
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.Equal("100.00", dialog.invoiceInfo.je);
            Answering(dialog.Close);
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
    }
}
