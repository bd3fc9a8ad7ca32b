/*
 * Runs a two-step Windows Forms wizard that takes an invoice code and number, each typed twice
 * into masked digit-only boxes, and decides whether that invoice may be used. Every key release in
 * the four boxes re-runs txt_fphm_KeyUp. That handler enables Next only when both entries are
 * well-formed, match their confirmation copies and differ from the pair loaded into currentInvoiceCodes at load
 * time. Next goes through showform: step 1 copies the entries into invoiceCode and invoiceNumber,
 * looks the invoice up locally and judges it with FpshWrong, or falls back to the online check in
 * CheckInvoiceOnline when it is not found. Next from step 1 closes the dialog with OK.
 */
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Properties;
using App.InvoiceServices;
using App.Invoicing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// Wizard state lives in currentStep, and the control fields are bound by name from the XML
    /// layout in InitializeControls, so they stay null until that call.
    /// </summary>
    public class InvoiceVerifyForm : BaseForm
    {
        /// <summary>
        /// InitializeControls must run first because the text box fields are only assigned there;
        /// the length limits of 12 for the code and 8 for the number then cap both the main and the
        /// confirmation boxes, and all four are masked with '*'.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal InvoiceVerifyForm(InvoiceType2 fplx)
        {
            this.currentStep = 0;
            this.normalColor = Color.FromArgb(165, 180, 191);
            this.highlightColor = Color.FromArgb(255, 150, 50);
            this.currentInvoiceCodes = null;
            this.lastInput = string.Empty;
            this.invoiceCode = string.Empty;
            this.invoiceNumber = string.Empty;
            this.selectedInvoice = null;
            this.components = null;
            this.InitializeControls();
            this.invoiceType = fplx;
            this.txt_fpdm.MaxLength = 12;
            this.txt_fphm.MaxLength = 8;
            this.Text_check1.MaxLength = 12;
            this.Text_check2.MaxLength = 8;
            this.txt_fphm.PasswordChar = '*';
            this.txt_fpdm.PasswordChar = '*';
            this.Text_check2.PasswordChar = '*';
            this.Text_check1.PasswordChar = '*';
            this.txt_fpdm.Focus();
        }

        /// <summary>
        /// Shows the input step before currentInvoiceCodes is loaded, so the first button evaluation done by
        /// showform(0) runs without the currentInvoiceCodes comparison; later key releases see it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvoiceVerifyForm_Load(object sender, EventArgs e)
        {
            this.showform(0);
            IInvoiceService invoiceService = new InvoiceDataMapper();
            this.currentInvoiceCodes = invoiceService.GetInvoiceCodes(this.invoiceType);
        }

        /// <summary>
        /// Dispatches a step index: 0 shows input, 1 runs the lookup and shows the result, 2
        /// accepts the dialog, and any other value does nothing. btn_next and btn_Return pass
        /// currentStep plus or minus one, so from step 1 Next gives 2 and Return gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void showform(int index)
        {
            switch (index)
            {
                case 0:
                    this.ShowInputStep();
                    // ShowInputStep just disabled Next; re-running the key handler with null
                    // arguments restores its state from the text still in the boxes, which works
                    // because the handler never reads its arguments.
                    this.txt_fphm_KeyUp(null, null);
                    break;
                case 1:
                    this.ShowResultStep();
                    break;
                case 2:
                    this.AcceptDialog();
                    break;
            }
        }

        /// <summary>
        /// Resets to the first tab and step indicator; Return is hidden because there is no earlier
        /// step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowInputStep()
        {
            this.tabControl1.SelectedIndex = 0;
            this.picChangShi(0);
            this.btn_Return.Visible = false;
            this.btn_next.Visible = true;
            this.btn_next.Enabled = false;
            this.btn_next.Text = "拆    分";
            this.currentStep = 0;
        }

        /// <summary>
        /// Sets the step indicator: 0 highlights only the first label and sets both pictures, 1
        /// highlights both labels and swaps only picture1, and other values leave everything
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void picChangShi(int temp)
        {
            if (temp == 0)
            {
                this.picture2.BackgroundImage = Resources.ImageResource31();
                this.picture1.BackgroundImage = Resources.ImageResource36();
                this.label_zhuanzhang.BackColor = this.highlightColor;
                this.label_tuigui.BackColor = this.normalColor;
            }
            else if (temp == 1)
            {
                this.picture1.BackgroundImage = Resources.ImageResource33();
                this.label_zhuanzhang.BackColor = this.highlightColor;
                this.label_tuigui.BackColor = this.highlightColor;
            }
        }

        /// <summary>
        /// Snapshots the typed code and number, then decides the result text and whether Next may
        /// confirm. A found invoice is judged by FpshWrong and enables the details button; an
        /// unfound one goes to the online check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowResultStep()
        {
            this.Text_messageshow.ReadOnly = true;
            this.button2.Enabled = false;
            this.invoiceNumber = this.txt_fphm.Text;
            this.invoiceCode = this.txt_fpdm.Text;
            int num = 0;
            IInvoiceService invoiceService;
            // The local query runs only when the number parses as an int; the key handler checks
            // int.TryParse on the number before enabling Next when both boxes are filled.
            if (int.TryParse(this.invoiceNumber, out num))
            {
                invoiceService = new InvoiceDataMapper();
                this.selectedInvoice = invoiceService.QueryInvoice(this.invoiceType, this.invoiceCode, num);
            }
            string text;
            bool flag2 = this.selectedInvoice != null;
            if (flag2)
            {
                // FpshWrong returns an empty string when the invoice qualifies; any other text is
                // the reason shown, and it blocks Next.
                text = this.FpshWrong();
                flag2 = (text != "");
                if (flag2)
                {
                    this.lbl_msg.Text = "此发票不能转账/退还";
                    this.Text_messageshow.Text = string.Format("{0}", text);
                    this.btn_next.Enabled = false;
                }
                else
                {
                    this.lbl_msg.Text = "此发票不能转账/退还";
                    // A qualifying invoice shows its main details from HzfpHelper.GetInvMainInfo
                    // instead of a reason.
                    this.Text_messageshow.Text = HzfpHelper.GetInvMainInfo(this.invoiceType, this.selectedInvoice);
                    this.btn_next.Enabled = true;
                }
                // Details can only be viewed for a locally found invoice; button2 was disabled at
                // the start of this method.
                this.button2.Enabled = true;
            }
            else
            {
                // With no local record only the online check can block, and it returns an empty
                // string for the types it does not cover.
                text = this.CheckInvoiceOnline();
                flag2 = (text != "");
                if (flag2)
                {
                    this.lbl_msg.Text = "此发票不能转账/退还";
                    this.Text_messageshow.Text = string.Format("{0}", text);
                    this.btn_next.Enabled = false;
                }
                else
                {
                    this.lbl_msg.Text = "此发票不能转账/退还";
                    this.Text_messageshow.Text = "未找到符合条件的发票\r\n已打印的错误发票未上传此处无法查询";
                    // Next stays enabled so the user can still confirm an invoice that was not
                    // found locally and raised no online objection.
                    this.btn_next.Enabled = true;
                }
            }
            this.tabControl1.SelectedIndex = 1;
            this.picChangShi(1);
            this.btn_Return.Visible = true;
            this.btn_next.Visible = true;
            this.btn_Return.Text = "返    回";
            this.btn_next.Text = "拆    分";
            // currentStep is set last so btn_Return and btn_next compute the neighbouring steps
            // from 1.
            this.btn_next.Focus();
            this.currentStep = 1;
        }

        /// <summary>
        /// Checks an invoice online and returns an error text, or an empty string when nothing is
        /// against it. Only ZYFP and DZFP invoices are checked, and only when
        /// TaxCardInstance.QYLX.ISTDQY is false; every other case returns empty without sending a
        /// request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CheckInvoiceOnline()
        {
            string empty = string.Empty;
            bool flag = (this.invoiceType == InvoiceType2.ZYFP || this.invoiceType == InvoiceType2.DZFP) && !TaxCardInstance.QYLX.ISTDQY;
            if (flag)
            {
                string text = "";
                // int.Parse throws if invoiceNumber is not an integer; formatting num back drops
                // leading zeros, so a typed 00012345 is sent as 12345.
                int num = int.Parse(this.invoiceNumber);
                InvoiceDataMapper invoiceService = new InvoiceDataMapper();
                string taxCode = invoiceService.GetTaxCode();
                // The request is built as one XML string: a head with the seller's tax code, machine
                // number and machine code, then the code and number under invoiceCheck, then the
                // type code chosen just below.
                string request = "<Package><Version>1.0.0</Version>" + "<Head><Method>SendInvoiceCheck</Method>" + "<TerminalMachine>" + taxCode + "</TerminalMachine>" + "<MachineNumber>" + TaxCardInstance.Machine + "</MachineNumber>" + "<UUID>" + invoiceService.GetMachineCode() + "</UUID></Head>" + "<Request><invoiceCheck><fpdm>" + this.invoiceCode + "</fpdm>" + "<fphm>" + string.Format("{0}", num) + "</fphm></invoiceCheck>" + "<fplxdm>";
                string typeCode;
                if (this.invoiceType != InvoiceType2.ZYFP)
                {
                    typeCode = "02";
                }
                else
                {
                    typeCode = "51";
                }
                request = request + typeCode + "</fplxdm>" + "<machineIdentity></machineIdentity></Request></Package>";
                // SendMsg fills text with the response through the ref argument; a return of 0 is
                // treated as success, and any other value is reported as 核验失败.
                int num2 = HttpsSender.SendMsg("INVOICE_CHECK_SERVER", request, ref text);
                bool flag2 = num2 == 0;
                if (flag2)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // Clearing XmlResolver stops LoadXml from resolving external entities or DTDs
                    // referenced by the response.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(text);
                    XmlNode xmlNode = xmlDocument.SelectSingleNode("response");
                    // Both nodes are read before any branch runs; a response missing response,
                    // cspInv/hjje or cspInvQry/code is reported as a failed check.
                    XmlNode hjjeNode = xmlNode == null ? null : xmlNode.SelectSingleNode("cspInv/hjje");
                    XmlNode codeNode = xmlNode == null ? null : xmlNode.SelectSingleNode("cspInvQry/code");
                    if (hjjeNode == null || codeNode == null)
                    {
                        return "核验失败";
                    }
                    string innerText = hjjeNode.InnerText;
                    string text5 = codeNode.InnerText;
                    bool flag3 = text5.Trim().Equals("0");
                    if (flag3)
                    {
                        // With code 0, an empty hjje counts as a pass. A value that parses to 0 or
                        // less, or fails to parse and leaves num3 at 0, reports the invoice as not
                        // found online. For example, hjje 120.50 passes, while hjje -3 or abc does
                        // not.
                        bool flag4 = innerText.Trim().Equals("");
                        if (!flag4)
                        {
                            decimal num3;
                            decimal.TryParse(innerText, out num3);
                            bool flag5 = num3 <= 0m;
                            if (flag5)
                            {
                                empty = "线上未查询到此发票";
                            }
                        }
                    }
                    else
                    {
                        // Any code other than 0, such as 1, is reported as a failed check.
                        empty = "核验失败";
                    }
                }
                else
                {
                    empty = "核验失败";
                }
            }
            return empty;
        }

        /// <summary>
        /// Returns why a locally found invoice can't be used, or an empty string if it can. Checks
        /// run in order: amount, void flag, then a type-specific rule. decimal.Parse throws if je
        /// is not numeric.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FpshWrong()
        {
            string empty = string.Empty;
            // CompareTo is negative only when je is below 0.1, so je 0.05 fails while 0.10 and 0.1
            // pass because they compare equal.
            bool flag = decimal.Parse(this.selectedInvoice.je).CompareTo(decimal.Parse("0.1")) < 0;
            if (flag)
            {
                empty = "金额小于0.1";
            }
            else
            {
                bool zfbz = this.selectedInvoice.zfbz;
                if (zfbz)
                {
                    empty = "发票已作废";
                }
                else
                {
                    // This tests the invoice's own type, while the else branch tests the dialog's
                    // invoiceType.
                    bool flag2 = this.selectedInvoice.fplx == InvoiceType2.ZYFP || this.selectedInvoice.fplx == InvoiceType2.DZFP;
                    if (flag2)
                    {
                        // Pairs mixedInvoiceType with the invoice's zyfpLx: HY rejects only ZZ
                        // invoices, TH accepts only TH, ZZ accepts only ZZ, and any other
                        // mixedInvoiceType accepts all. For example, mixedInvoiceType TH with
                        // zyfpLx ZZ fails the second term.
                        bool flag3 = (this.mixedInvoiceType != ZYFP_LX.HY || this.selectedInvoice.zyfpLx != ZYFP_LX.ZZ)
                            && (this.mixedInvoiceType != ZYFP_LX.TH || this.selectedInvoice.zyfpLx == ZYFP_LX.TH)
                            && (this.mixedInvoiceType != ZYFP_LX.ZZ || this.selectedInvoice.zyfpLx == ZYFP_LX.ZZ);
                        bool flag4 = !flag3;
                        if (flag4)
                        {
                            empty = "转账发票种类不符";
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        // For JDCFP, the result of CalculateTax for the code and number decides: a
                        // nonzero amount refuses and zero passes. Other invoice types reach the
                        // end with the empty string and so pass.
                        bool flag5 = this.invoiceType != InvoiceType2.JDCFP;
                        if (!flag5)
                        {
                            IInvoiceService invoiceService = new InvoiceDataMapper();
                            decimal num = invoiceService.CalculateTax(this.selectedInvoice.fpdm, this.selectedInvoice.fphm);
                            bool flag6 = num != 0m;
                            if (flag6)
                            {
                                empty = "已编写发票没有开票信息不能转账";
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }
                }
            }
            return empty;
        }

        /// <summary>
        /// Setting DialogResult closes a form shown with ShowDialog and returns OK to its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AcceptDialog()
        {
            base.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Lets only digits and editing keys through in all four boxes. Backspace (8), the arrow
        /// keys (37 to 40), Delete (46) and Ctrl (17) always pass. Of the other keys, only top-row
        /// digits 48 to 57 and numpad digits 96 to 105 pass, and none passes with Shift held. Shift
        /// with an editing key still passes because that branch is checked first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void text_KeyDown(object sender, KeyEventArgs e)
        {
            bool flag = e.KeyValue == 8 || (e.KeyValue >= 37 && e.KeyValue <= 40) || e.KeyValue == 46 || e.KeyValue == 17;
            if (flag)
            {
                e.SuppressKeyPress = false;
            }
            else
            {
                bool flag2 = (e.KeyValue < 48 || e.KeyValue > 57) && (e.KeyValue < 96 || e.KeyValue > 105);
                if (flag2)
                {
                    e.SuppressKeyPress = true;
                }
                bool shift = e.Shift;
                if (shift)
                {
                    e.SuppressKeyPress = true;
                }
            }
        }

        /// <summary>
        /// Recomputes whether Next is enabled after every key release in any of the four boxes.
        /// Each failing check disables it and returns, so the final confirmation comparison only
        /// runs when all earlier checks passed. Text is trimmed for the checks but compared
        /// untrimmed at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_fphm_KeyUp(object sender, KeyEventArgs e)
        {
            string text = this.txt_fphm.Text.Trim();
            string text2 = this.txt_fpdm.Text.Trim();
            // For these four types the number must be non-empty and not all zeros: trimming '0'
            // from 000 leaves an empty string and disables Next, while 00012345 leaves 12345 and
            // passes.
            bool flag = this.invoiceType == InvoiceType2.ZYFP || this.invoiceType == InvoiceType2.JDCFP || this.invoiceType == InvoiceType2.DZFP || this.invoiceType == InvoiceType2.JSFP;
            if (flag)
            {
                bool flag2;
                if (text != "")
                {
                    string text3 = text;
                    char[] array = new char[1];
                    int num = 0;
                    array[num] = '0';
                    flag2 = (text3.Trim(array) != "");
                }
                else
                {
                    flag2 = false;
                }
                bool flag3 = !flag2;
                if (flag3)
                {
                    this.btn_next.Enabled = false;
                    return;
                }
                bool flag4 = !this.IsInvoiceCodeValid();
                if (flag4)
                {
                    this.btn_next.Enabled = false;
                    return;
                }
            }
            // When both boxes are filled, the code must be exactly 10 or 12 digits and the number
            // must parse as an int; setting Enabled true here is provisional, because the checks
            // below can still clear it.
            bool flag5 = text2 != "" && text != "";
            if (flag5)
            {
                Regex regex = new Regex("^([0-9]{12}|[0-9]{10})$");
                Regex regex2 = new Regex("[0-9]");
                int num2;
                bool flag6 = regex.IsMatch(text2) && regex2.IsMatch(text) && int.TryParse(text, out num2);
                if (flag6)
                {
                    this.btn_next.Enabled = true;
                }
                else
                {
                    this.btn_next.Enabled = false;
                    return;
                }
            }
            bool flag7 = this.invoiceType == InvoiceType2.ZYFP || this.invoiceType == InvoiceType2.JDCFP || this.invoiceType == InvoiceType2.DZFP || this.invoiceType == InvoiceType2.JSFP;
            if (flag7)
            {
                // currentInvoiceCodes is used only when it holds exactly two entries, a code and a number, and
                // matching both disables Next. The number is compared as an integer, so 00012345
                // matches a stored 12345; currentInvoiceCodes[1] must itself parse or int.Parse throws.
                bool flag8 = this.currentInvoiceCodes != null && this.currentInvoiceCodes.Length == 2;
                if (flag8)
                {
                    int num3;
                    bool flag9 = int.TryParse(text, out num3) && this.currentInvoiceCodes[0] == text2 && int.Parse(this.currentInvoiceCodes[1]) == num3;
                    if (flag9)
                    {
                        this.btn_next.Enabled = false;
                        return;
                    }
                }
            }
            // The confirmation boxes must equal the main boxes exactly, character for character.
            bool flag10 = this.Text_check1.Text.Equals(this.txt_fpdm.Text) && this.Text_check2.Text.Equals(this.txt_fphm.Text);
            if (flag10)
            {
                this.btn_next.Enabled = true;
            }
            else
            {
                this.btn_next.Enabled = false;
            }
        }

        /// <summary>
        /// Checks the trimmed code against the length rule for the dialog's invoice type. The code
        /// must not be empty or all zeros; ZYFP and JSFP need 10 or 12 characters, DZFP and JDCFP
        /// exactly 12, and other types any length. Digits are enforced separately by the regex in
        /// the key handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInvoiceCodeValid()
        {
            string text = this.txt_fpdm.Text.Trim();
            bool flag;
            if (text.Length != 0)
            {
                string text2 = text;
                char[] array = new char[1];
                int num = 0;
                array[num] = '0';
                flag = (text2.Trim(array) != "");
            }
            else
            {
                flag = false;
            }
            bool flag2 = !flag;
            bool result;
            if (flag2)
            {
                result = false;
            }
            else
            {
                bool flag3 = this.invoiceType == InvoiceType2.ZYFP && text.Length != 12 && text.Length != 10;
                if (flag3)
                {
                    result = false;
                }
                else
                {
                    bool flag4 = this.invoiceType == InvoiceType2.DZFP && text.Length != 12;
                    if (flag4)
                    {
                        result = false;
                    }
                    else
                    {
                        bool flag5 = this.invoiceType == InvoiceType2.JSFP && text.Length != 12 && text.Length != 10;
                        if (flag5)
                        {
                            result = false;
                        }
                        else
                        {
                            bool flag6 = this.invoiceType == InvoiceType2.JDCFP && text.Length != 12;
                            if (flag6)
                            {
                                result = false;
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Return is hidden on step 0, so in use this goes from step 1 back to step 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_Return_Click(object sender, EventArgs e)
        {
            this.showform(this.currentStep - 1);
        }

        /// <summary>
        /// From step 0 this runs the lookup (step 1); from step 1 it accepts the dialog (step 2).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_next_Click(object sender, EventArgs e)
        {
            this.showform(this.currentStep + 1);
        }

        /// <summary>
        /// Cancel closes the dialog without accepting, at any step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_exit_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Opens a viewer for the entered invoice, chosen by the dialog's invoice type; the list
        /// carries one row of type name, code, number and an empty fourth entry. JDCFP picks the
        /// new or old layout from selectedInvoice.isNewJdcfp, so it needs a found invoice. Types
        /// not listed open nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_show_Click(object sender, EventArgs e)
        {
            List<string[]> list = new List<string[]>();
            string[] array = new string[]
            {
                Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(this.invoiceType),
                this.invoiceCode,
                this.invoiceNumber,
                ""
            };
            list.Add(array);
            BaseForm aBaseForm = null;
            bool flag = this.invoiceType == InvoiceType2.ZYFP;
            if (flag)
            {
                aBaseForm = new InvoiceShowForm(false, 0, list);
            }
            else
            {
                bool flag2 = this.invoiceType == InvoiceType2.DZFP;
                if (flag2)
                {
                    aBaseForm = new InvoiceShowForm_DZ(false, 0, list);
                }
                else
                {
                    bool flag3 = this.invoiceType == InvoiceType2.JSFP;
                    if (flag3)
                    {
                        aBaseForm = new InvoiceShowForm_JS(false, 0, list);
                    }
                    else
                    {
                        bool flag4 = this.invoiceType == InvoiceType2.JDCFP;
                        if (flag4)
                        {
                            bool isNewJdcfp = this.selectedInvoice.isNewJdcfp;
                            if (isNewJdcfp)
                            {
                                aBaseForm = new JDCInvoiceForm_new(false, 0, list);
                            }
                            else
                            {
                                aBaseForm = new JDCInvoiceForm_old(false, 0, list);
                            }
                        }
                    }
                }
            }
            bool flag5 = aBaseForm != null;
            if (flag5)
            {
                // The viewer's result is not used; the call only blocks until the viewer is
                // closed.
                DialogResult dialogResult = aBaseForm.ShowDialog();
                aBaseForm.Dispose();
            }
        }

        /// <summary>
        /// Disposes the components container only on an explicit dispose, then lets the base form
        /// release its own resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            bool flag = disposing && this.components != null;
            if (flag)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hosts the whole layout in one XmlComponentLoader filling a fixed 594 by 372 client area.
        /// The controls come from the embedded XML named by XMLPath, and Load is wired here to
        /// InvoiceVerifyForm_Load.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InvoiceVerifyForm));
            this.alritecSmartPannel1 = new XmlComponentLoader();
            base.SuspendLayout();
            this.alritecSmartPannel1.BackColor = Color.Transparent;
            this.alritecSmartPannel1.Dock = DockStyle.Fill;
            this.alritecSmartPannel1.Location = new Point(0, 0);
            this.alritecSmartPannel1.Name = "alritecSmartPannel1";
            this.alritecSmartPannel1.Size = new Size(594, 372);
            this.alritecSmartPannel1.TabIndex = 0;
            this.alritecSmartPannel1.Tag = resources.GetObject("$this.Tag");
            this.alritecSmartPannel1.XMLPath = "Alritec.Fwkp.Fptk.Resources.HZFPTK_PP.xml";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.ClientSize = new Size(594, 372);
            base.Controls.Add(this.alritecSmartPannel1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "HZFPTK_PP";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.Tag = resources.GetObject("$this.Tag");
            this.Text = "红字发票用途变更";
            this.Load += new EventHandler(this.InvoiceVerifyForm_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Builds the layout, then binds each control field by the name used in the XML, so a
        /// renamed element leaves its field null. All four boxes share the same KeyDown filter and
        /// KeyUp re-evaluation, so typing in a confirmation box also updates Next.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeControls()
        {
            this.InitializeComponent();
            this.siPanel1 = this.alritecSmartPannel1.GetControlByName<AlritecPNL>("pannel1");
            this.lbl_msg = this.alritecSmartPannel1.GetControlByName<AlritecLBL>("label_message");
            this.Text_check1 = this.alritecSmartPannel1.GetControlByName<NoPasteText>("Text_check1");
            this.Text_check2 = this.alritecSmartPannel1.GetControlByName<NoPasteText>("Text_check2");
            this.txt_fpdm = this.alritecSmartPannel1.GetControlByName<NoPasteText>("txt_fpdm");
            this.txt_fphm = this.alritecSmartPannel1.GetControlByName<NoPasteText>("txt_fphm");
            this.Text_messageshow = this.alritecSmartPannel1.GetControlByName<AlritecTXT>("Text_messageshow");
            this.btn_Return = this.alritecSmartPannel1.GetControlByName<AlritecBTN>("btn_Return");
            this.btn_next = this.alritecSmartPannel1.GetControlByName<AlritecBTN>("btn_next");
            this.btn_exit = this.alritecSmartPannel1.GetControlByName<AlritecBTN>("btn_exit");
            this.label_tuigui = this.alritecSmartPannel1.GetControlByName<AlritecLBL>("label_tuigui");
            this.label_zhuanzhang = this.alritecSmartPannel1.GetControlByName<AlritecLBL>("label_zhuanzhang");
            this.tabControl1 = this.alritecSmartPannel1.GetControlByName<AlritecTAB>("tabControl1");
            this.tabPage2 = this.alritecSmartPannel1.GetControlByName<TabPage>("tabPage2");
            this.tabPage1 = this.alritecSmartPannel1.GetControlByName<TabPage>("tabPage1");
            this.picture2 = this.alritecSmartPannel1.GetControlByName<PictureBox>("picture2");
            this.picture1 = this.alritecSmartPannel1.GetControlByName<PictureBox>("picture1");
            this.button2 = this.alritecSmartPannel1.GetControlByName<AlritecBTN>("button2");
            this.Text_messageshow.ScrollBars = ScrollBars.Vertical;
            this.btn_exit.Click += new EventHandler(this.btn_exit_Click);
            this.btn_next.Click += new EventHandler(this.btn_next_Click);
            this.btn_Return.Click += new EventHandler(this.btn_Return_Click);
            this.button2.Click += new EventHandler(this.btn_show_Click);
            this.txt_fphm.KeyDown += new KeyEventHandler(this.text_KeyDown);
            this.txt_fpdm.KeyDown += new KeyEventHandler(this.text_KeyDown);
            this.Text_check2.KeyDown += new KeyEventHandler(this.text_KeyDown);
            this.Text_check1.KeyDown += new KeyEventHandler(this.text_KeyDown);
            this.txt_fphm.KeyUp += new KeyEventHandler(this.txt_fphm_KeyUp);
            this.txt_fpdm.KeyUp += new KeyEventHandler(this.txt_fphm_KeyUp);
            this.Text_check2.KeyUp += new KeyEventHandler(this.txt_fphm_KeyUp);
            this.Text_check1.KeyUp += new KeyEventHandler(this.txt_fphm_KeyUp);
            // These initial step images are replaced by picChangShi(0) when the form loads.
            this.picture2.BackgroundImage = Resources.ImageResource34();
            this.picture2.BackgroundImageLayout = ImageLayout.Stretch;
            this.picture1.BackgroundImage = Resources.ImageResource36();
            this.picture1.BackgroundImageLayout = ImageLayout.Stretch;
        }

        /// <summary>
        /// Current wizard step: 0 for input and 1 for result; step 2 is never stored because it
        /// closes the dialog.
        /// </summary>
        private int currentStep;

        /// <summary>
        /// Step label colours: highlightColor marks reached steps and normalColor the others.
        /// </summary>
        private Color normalColor;

        private Color highlightColor;

        /// <summary>
        /// The dialog's invoice type, fixed at construction; it selects the length rules, the
        /// online check, the FpshWrong branch and the viewer.
        /// </summary>
        private InvoiceType2 invoiceType;

        /// <summary>
        /// Compared with the invoice's zyfpLx in FpshWrong for ZYFP and DZFP invoices.
        /// </summary>
        internal ZYFP_LX mixedInvoiceType;

        /// <summary>
        /// Code and number pair loaded at form load; when it has exactly two entries, that same
        /// pair cannot be entered.
        /// </summary>
        private string[] currentInvoiceCodes = null;

        internal string lastInput;

        /// <summary>
        /// Copied from the boxes when the result step runs, then used by the online check and the
        /// details viewer.
        /// </summary>
        internal string invoiceCode;

        internal string invoiceNumber;

        /// <summary>
        /// Invoice found by the local query in ShowResultStep, or null when the query returned
        /// none.
        /// </summary>
        internal InvoiceInfo selectedInvoice;

        private IContainer components = null;

        private XmlComponentLoader alritecSmartPannel1;

        private AlritecPNL siPanel1;

        private AlritecLBL lbl_msg;

        private NoPasteText Text_check1;

        private NoPasteText Text_check2;

        private NoPasteText txt_fpdm;

        private NoPasteText txt_fphm;

        private AlritecTXT Text_messageshow;

        private AlritecBTN btn_Return;

        private AlritecBTN btn_next;

        private AlritecBTN btn_exit;

        private AlritecLBL label_tuigui;

        private AlritecLBL label_zhuanzhang;

        private PictureBox picture2;

        private PictureBox picture1;

        private AlritecTAB tabControl1;

        private TabPage tabPage1;

        private TabPage tabPage2;

        private AlritecBTN button2;
    }
}
