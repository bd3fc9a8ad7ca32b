/*
 * Runs a menu command that opens the roll-invoice issuing window as a chain of modal steps:
 * optional amount warning, classification-code check, stock check, invoice selection, start
 * confirmation and finally the issuing form. Any failed check shows a message and returns before
 * later dialogs open. One static field holds the last created form, so a second click while it is
 * still showing does nothing. Availability is decided separately by SetValid.
 */
using System;
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Form;
using App.Invoicing;
using App.InvoiceServices;
using Alritec.Fwkp.BusinessObject;
using Alritec.FTaxBase;

using log4net;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core.CheckQZD;
namespace Alritec.Fwkp.Fptk.Entry
{
    public sealed class RollInvEntry : AbstractCommand
    {
        /// <summary>
        /// Static, so every instance of this command shares it; it stays set after the form closes.
        /// </summary>
        internal static InvoiceForm_JS CurrentInvoiceForm = null;//发票填开
        private ILog logger;
        #region method

        [MethodImpl(MethodImplOptions.NoInlining)]
protected override void RunCommand()
        {            
            try
            {
                // Returns silently while an earlier issuing form is still shown, so only one can
                // be open.
                if (null != CurrentInvoiceForm && CurrentInvoiceForm.HasShow())
                {
                    return;
                }

                SPFLService service = new SPFLService();
                TaxCard cardTemp = TaxCardFactory.CreateTaxCard();
                if (cardTemp.IsQZD())
                {
                    //检查本季度和本月的开票金额是否超限
                    CheckInvoiceQZD checkInvoiceQZD = new CheckInvoiceQZD();
                    checkInvoiceQZD.FPStatics();
                    checkInvoiceQZD.FPStaticsByMonth();
                    // The totals are read from static fields of InvoiceQZD after the two
                    // statistics calls.
                    double spotalmount = InvoiceQZD.AllFPCurrentSeasonTotalAmount1;
                    double tolalmonth = InvoiceQZD.AllFPCurrentMonthTotalAmount1;
                    // Only a warning; flow continues afterwards. A month total of 30000.01
                    // triggers it, exactly 30000 does not. Arguments go month first, then season.
                    if (spotalmount > 90000 || tolalmonth > 30000)
                    {
                        //报警信息
                        MessageManager.ShowMsgBox("INP-260130", 
                            new string[] { tolalmonth.ToString(), spotalmount.ToString() });
                    }
                }
                //分类编码版本为空时,要先维护分类编码
                if (FLBM_lock.isFlbm() && service.GetMaxBMBBBH() == "")
                {
                    // Blocks issuing when the check is on and the stored code version is an empty
                    // string.
                    MessageManager.ShowMsgBox("INP-250130");
                    return;
                }
                IInvoiceService invoiceService = new InvoiceDataMapper();
                // CanIssue false, a null code list or a null second lookup each show the service's
                // error code.
                if (invoiceService.CanIssue(InvoiceType2.JSFP))
                {
                    string[] sInfo = invoiceService.GetInvoiceCodes(InvoiceType2.JSFP);
                
                    if (null != sInfo)
                    {
                        JSFPJSelect JskpType = new JSFPJSelect(InvoiceType2.JSFP);
                        // Cancelling the selection dialog ends the command with no message.
                        if (JskpType.ShowDialog() == DialogResult.OK)
                        {                            
                            // Codes are fetched again after the selection dialog, so the values
                            // used come from the state after selecting.
                            String[] FPHMInfo = invoiceService.GetInvoiceCodes(InvoiceType2.JSFP);
                            if (null != FPHMInfo)
                            {
                                StartConfirmForm startconfirm = new StartConfirmForm(InvoiceType2.JSFP, FPHMInfo);
                                if (startconfirm.ShowDialog() == DialogResult.OK)
                                {
                                    // Assumes the returned array has at least two elements, passed
                                    // in order as the form's two code arguments.
                                    CurrentInvoiceForm = new InvoiceForm_JS(InvoiceType2.JSFP, ZYFP_LX.ZYFP, FPHMInfo[0], FPHMInfo[1]);
                                    // If initialization fails, no form is shown and no message is
                                    // given here.
                                    if (CurrentInvoiceForm.InitSuccess)
                                    {
                                        CurrentInvoiceForm.ShowDialog();
                                    }
                                }
                            }
                            else
                            {
                                MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                                return;
                            }
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                        return;
                    }
                }
                else
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    return;
                }
                
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged in full and also shown to the user.
                logger.Error("卷票填开错误:" + ex.ToString());
                MessageManager.ShowMsgBox("INP-250131", new string[] {ex.ToString()});
            }
        }
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
protected override bool SetValid()
        {
            TaxCard card = TaxCardFactory.CreateTaxCard();
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            string version = PropertyUtil.GetValue("GROUP_QUANDIE_TEST", "0");
            // Enabled only in tax-card mode, with the company-type flag set, and with
            // GROUP_QUANDIE_TEST unset or "0".
            bool bvalue = card.TaxMode == CTaxCardMode.MODE_TAXCARD
                           && card.QYLX.ISPTFPJSP && version == "0";
            return bvalue;
        }
        #region .ctor
        [MethodImpl(MethodImplOptions.NoInlining)]
public RollInvEntry()
        {
            // The logger is created here; the catch block in RunCommand depends on it being set.
            logger = LogUtil.GetLogger<RollInvEntry>();
        }
        #endregion

    }
}
