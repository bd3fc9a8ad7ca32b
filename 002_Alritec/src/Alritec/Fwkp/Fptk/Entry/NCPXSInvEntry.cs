/*
 * Menu command that opens the invoice form for the ZYFP type with the NCP kind. SetValid enables
 * the command only for a particular tax-card mode and set of flags, while offline, and when a
 * configured value matches. RunCommand stops if that form is already showing, if the
 * classification lock is on and the code-table version equals a fixed value, or if either of two
 * other invoice windows is open. Otherwise it fetches the next code and number, asks the user to
 * confirm and shows the form modally. The form is kept in the static activeForm so later runs can
 * check it, and errors are logged and shown rather than thrown.
 */
namespace Alritec.Fwkp.Fptk.Entry
{
    using Alritec.Fwkp.BusinessObject;
    using Alritec.Fwkp.Fptk.Form;
    using Alritec.Framework.MainForm.UpDown;
    using Alritec.Framework.Plugin.Core;
    using Alritec.Framework.Plugin.Core.Command;
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.FTaxBase;
    using App.Invoicing;
    using App.InvoiceServices;
    using kZbye5dvXD8RwE6BFH;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class NCPXSInvEntry : AbstractCommand
    {
        internal static InvoiceForm_ZZS activeForm;
        private log4net.ILog logger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            try
            {
                // Running again while the form is showing returns silently, with no message.
                if (activeForm != null && activeForm.HasShow())
                {
                    return;
                }
                SPFLService service = new SPFLService();
                // Because of the short-circuit, the version query runs only when isFlbm returns
                // true.
                if (FLBM_lock.isFlbm() && (service.GetMaxBMBBBH() == StringTable.KKhhxK0eFw(11180)))
                {
                    MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(11190));
                    return;
                }

                if (NCPSGInvEntry.activeZzsForm != null && NCPSGInvEntry.activeZzsForm.HasShow())
                {
                    // Both window checks use the same message and differ only in the first
                    // argument, which names the window that is open.
                    MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(11214), new string[] { StringTable.KKhhxK0eFw(3764), StringTable.KKhhxK0eFw(3776) });
                    return;
                }
                if (CommonInvEntry.sGkqobClZc != null && CommonInvEntry.sGkqobClZc.HasShow())
                {
                    MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(11214), new string[] { StringTable.KKhhxK0eFw(11238), StringTable.KKhhxK0eFw(3776) });
                    return;
                }
                IInvoiceService invoiceService = new InvoiceDataMapper();
                if (invoiceService.CanIssue(InvoiceType2.ZYFP))
                {
                    string[] strArray = invoiceService.GetInvoiceCodes(InvoiceType2.ZYFP);
                    if (strArray != null)
                    {
                        StartConfirmForm form = new StartConfirmForm(InvoiceType2.ZYFP, strArray);
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // The form is built only after the user confirms. If its setup fails,
                            // InitSuccess is false and it is never shown, but activeForm still
                            // refers to it for the next run's HasShow check.
                            activeForm = new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.NCP_XS, strArray[0], strArray[1]);
                            if (activeForm.InitSuccess)
                            {
                                activeForm.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        // Both failure paths show the text that the service returns from
                        // Anaf8NlWiP.
                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    }
                }
                else
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from the dialogs, is logged in full and shown to
                // the user.
                this.logger.Error(StringTable.KKhhxK0eFw(17274) + exception.ToString());
                MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(3028), new string[] { exception.ToString() });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool SetValid()
        {
            try
            {
                TaxCard card = TaxCardFactory.CreateTaxCard();
                // The card must carry both flags. The configured value must equal the fixed
                // string, the card must be in common-invoice mode and the service must be offline.
                // Any exception leaves the command disabled.
                bool flag = card.QYLX.ISPTFP && card.QYLX.ISNCPXS;
                InvoiceDataMapper invoiceService = new InvoiceDataMapper();
                string str = PropertyUtil.GetValue(StringTable.KKhhxK0eFw(11284), StringTable.KKhhxK0eFw(2720));
                return ((((card.TaxMode == CTaxCardMode.COMMON_INVOICE_MODE) && flag) && !invoiceService.IsOnline()) && (str == StringTable.KKhhxK0eFw(2720)));
            }
            catch (Exception exception)
            {
                this.logger.Error(StringTable.KKhhxK0eFw(17310) + exception.ToString());
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NCPXSInvEntry()
        {
            this.logger = LogUtil.GetLogger<NCPXSInvEntry>();
        }
    }
}
