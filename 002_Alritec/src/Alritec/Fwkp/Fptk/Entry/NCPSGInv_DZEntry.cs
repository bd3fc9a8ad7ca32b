/*
 * Guards and launches the electronic agricultural-purchase invoice window. RunCommand runs a chain
 * of early-return checks: an instance already showing, the classification-code check, an open
 * sales form from NCPXSInvEntry, and an open traditional purchase form from NCPSGInvEntry. After
 * that, InvoiceDataMapper must allow issuing and supply invoice codes, and the user must confirm
 * them. Only then is InvoiceForm_DZ built and shown modally. Any exception is logged and reported
 * rather than rethrown, while SetValid separately decides whether the command is available.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Framework.Plugin.Core;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.MainForm.UpDown;
using log4net;
using App.Invoicing;
using App.InvoiceServices;
using System.Runtime.CompilerServices;

namespace Alritec.Fwkp.Fptk.Entry
{
    public class NCPSGInv_DZEntry : AbstractCommand
    {
        /// <summary>
        /// Static and shared, and the checks call HasShow() on it, so a closed form still held here
        /// does not block opening a new one.
        /// </summary>
        internal static InvoiceForm_DZ ActiveInvoiceForm = null;

        private ILog logger = LogUtil.GetLogger<NCPSGInv_DZEntry>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            try
            {
                if (ActiveInvoiceForm != null && ActiveInvoiceForm.HasShow())
                {
                    return;
                }

                SPFLService sPFLService = new SPFLService();
                // Issuing is refused only when FLBM_lock.isFlbm() is true and SPFLService's
                // maximum BMBBBH equals this literal; if either is false the flow continues.
                if (FLBM_lock.isFlbm() && sPFLService.GetMaxBMBBBH() == "1.1.0")
                {
                    MessageManager.ShowMsgBox("正在进行内置分类编码升级，不能开票");
                    return;
                }

                // The window is blocked while another command's form is showing, so the guarded
                // windows never run at the same time.
                if (NCPXSInvEntry.activeForm != null && NCPXSInvEntry.activeForm.HasShow())
                {
                    MessageManager.ShowMsgBox("已有销售单窗体打开，不能再打开收购单窗口", "发票开票");
                    return;
                }

                if (NCPSGInvEntry.activeZzsForm != null && NCPSGInvEntry.activeZzsForm.HasShow())
                {
                    MessageManager.ShowMsgBox("农产品收购发票(带底纹传统)窗体已打开，请先关闭，再执行本操作。", "发票开票");
                    return;
                }

                IInvoiceService invoiceService = new InvoiceDataMapper();
                // When CanIssue fails, the mapper's GetMsg() text is shown as the reason and
                // nothing opens.
                if (invoiceService.CanIssue(InvoiceType2.DZFP))
                {
                    string[] array = invoiceService.GetInvoiceCodes(InvoiceType2.DZFP);
                    // A null array means no codes were returned, and GetMsg() is shown instead,
                    // the same as a CanIssue failure.
                    if (array != null)
                    {
                        StartConfirmForm startConfirmForm = new StartConfirmForm(InvoiceType2.DZFP, array);
                        if (startConfirmForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Uses the first two entries of the array, so a non-null array must
                            // hold at least two. A shorter one throws and ends in the catch block.
                            ActiveInvoiceForm = new InvoiceForm_DZ(InvoiceType2.DZFP, ZYFP_LX.NCP_SG, array[0], array[1]);
                            // A form reporting InitSuccess false stays referenced in
                            // ActiveInvoiceForm but is never shown.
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
            catch (Exception arg)
            {
                logger.Error("分票时发生错误：" + arg);
                // Shows the message identified by this key with the exception text as its only
                // argument.
                MessageManager.ShowMsgBox("invoiceForm.RunCommand_Exception", new string[1]
                {
                    arg.ToString()
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool SetValid()
        {
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            // The taxpayer type must carry both the ISPTFPDZ and ISNCPSG flags.
            bool flag = taxCard.QYLX.ISPTFPDZ && taxCard.QYLX.ISNCPSG;
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            string value = PropertyUtil.GetValue("InvoiceFormDefaultMode", "INVOICEPERSON");
            // Enabled only in hard-disk mode, with both flags set, when the mapper reports not
            // online and the InvoiceFormDefaultMode property reads INVOICEPERSON.
            bool result = taxCard.TaxMode == CTaxCardMode.TAX_CARD_MODE_HDISK && flag && !invoiceService.IsOnline() && value == "INVOICEPERSON";
            return result;
        }
    }
}
