/*
 * Opens the electronic invoice issuing dialog, but only after a chain of guard checks. RunCommand
 * returns early if an InvoiceForm_DZ is already showing. It warns when QZD totals pass a
 * threshold, and stops when FLBM_lock is set without a code table or when either
 * agricultural-product form is open. It then asks the invoice service whether DZFP can be issued,
 * fetches invoice codes and confirms them in StartConfirmForm before building the invoice form.
 * SetValid decides whether the command is offered at all.
 */
using System;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Fptk.Form;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.Framework.MainForm.UpDown;
using App.Invoicing;
using App.InvoiceServices;

using CheckQZDUtil = Alritec.Framework.Plugin.Core.Util.InvoiceQZD;
using Alritec.Framework.Plugin.Core.CheckQZD;

namespace Alritec.Fwkp.Fptk.Entry
{
    public sealed class ElectronInvEntry : AbstractCommand  //电子发票
    {
        private ILog log = LogUtil.GetLogger<ElectronInvEntry>();
        /// <summary>
        /// Static, so every instance of this command sees the same form; RunCommand reads it to
        /// refuse opening a second electronic invoice form while one is still shown.
        /// </summary>
        internal static InvoiceForm_DZ ActiveInvoiceForm;
        protected override void RunCommand()
        {
            try
            {
                if (ActiveInvoiceForm != null && ActiveInvoiceForm.HasShow())
                {
                    return;
                }
                SPFLService bmsl = new SPFLService();
                TaxCard oTaxCard = TaxCardFactory.CreateTaxCard();
                //企业E信通已使用金额控制提示
                if (oTaxCard.IsQZD())
                {
                    // FPStatics and FPStaticsByMonth run before the CheckQZDUtil totals are read
                    // on the next lines, so this order must be kept.
                    CheckInvoiceQZD single = new CheckInvoiceQZD();
                    single.FPStatics();
                    single.FPStaticsByMonth();
                    double dblseason = CheckQZDUtil.AllFPCurrentSeasonTotalAmount1;
                    double dblmonth = CheckQZDUtil.AllFPCurrentMonthTotalAmount1;
                    // Only warns and continues: a month total of 30000.01 shows the message, while
                    // exactly 30000 with a season of 90000 does not; the month value is passed
                    // before the season value.
                    if (dblseason > 90000 || dblmonth > 30000)
                    {
                        MessageManager.ShowMsgBox("INP-241020", new string[] {
                    dblmonth.ToString(),
                    dblseason.ToString()
                });
                    }
                }
                //选择编码简化方式后避免简易开票违反编码规则
                if (FLBM_lock.isFlbm() && bmsl.GetMaxBMBBBH() == "无")
                {
                    // Reached when FLBM_lock is set and GetMaxBMBBBH returns "无"; issuing stops
                    // here.
                    MessageManager.ShowMsgBox("INP-241437");
                    return;
                }

                // Electronic invoicing is refused while either agricultural-product form is
                // showing; both cases share INP-242430, filled with the blocking form's title and
                // the registration label.
                if (NCPXSInvEntry.activeForm != null && NCPXSInvEntry.activeForm.HasShow())
                {
                    MessageManager.ShowMsgBox("INP-242430", new string[] { "“农产品销售发票”", "“农产品登记”" });
                    return;
                }
                if (NCPSGInvEntry.activeZzsForm != null && NCPSGInvEntry.activeZzsForm.HasShow())
                {
                    MessageManager.ShowMsgBox("INP-242430", new string[] { "“农产品收购发票”", "“农产品登记”" });
                    return;
                }

                IInvoiceService invoiceService = new InvoiceDataMapper();

                // A failed CanIssue and a null code array are both reported through GetErrorCode.
                if (invoiceService.CanIssue(InvoiceType2.DZFP))
                {
                    string[] strFPHM = invoiceService.GetInvoiceCodes(InvoiceType2.DZFP);
                    if (strFPHM != null)
                    {
                        StartConfirmForm oForm = new StartConfirmForm(InvoiceType2.DZFP,strFPHM);
                        if (oForm.ShowDialog() == DialogResult.OK)
                        {
                            // The first two entries of strFPHM become the form's two code
                            // arguments; the form is shown only when its initialisation succeeded.
                            ActiveInvoiceForm = new InvoiceForm_DZ(InvoiceType2.DZFP, ZYFP_LX.ZYFP, strFPHM[0], strFPHM[1]);
                            if (ActiveInvoiceForm.InitSuccess)
                            {
                                ActiveInvoiceForm.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    }
                }
                else
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                }
            }
            catch (Exception ex)
            {
                log.Error("电子发票开票异常:" + ex.ToString());
                MessageManager.ShowMsgBox("INP-242114", new string[] { ex.ToString() });
            }
        }
        /// <summary>
        /// The command is visible only when the card is in CTM_DZFP mode, QYLX.ISPTFPDZ holds and
        /// ElectronInvVisble is exactly "false"; an unset property defaults to "false", so any
        /// other stored value hides it.
        /// </summary>
        protected override bool SetValid()
        {
            TaxCard oTaxCard = TaxCardFactory.CreateTaxCard();
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            String strValue = PropertyUtil.GetValue("ElectronInvVisble", "false");
            bool bVisible = (oTaxCard.TaxMode == CTaxCardMode.CTM_DZFP) && oTaxCard.QYLX.ISPTFPDZ && (strValue == "false");
            return bVisible;
        }
    }
}
