/*
 * Menu command that opens the online allocation window for invoice volumes. RunCommand checks the
 * tax clock first, then runs AllocateSynController so that any pending automatic allocation is
 * offered, then asks TaxCardHelper whether the device stock blocks the operation, and only then
 * shows the WebExtensionAllocate form and hands it to its controller. SetValid decides whether the
 * command is enabled from the tax card's mode, the main-machine check and the enterprise type
 * flag.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Res;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.WebExtension;
using Alritec.Fwkp.Fplygl.Form.WebExtension;
using InvoiceVolume.Utilities;
using Resources;
using TaxCardAccess;
using TaxCardAccess2;
using log4net;

namespace Alritec.Fwkp.Fplygl.Entry.WebExtension
{
    /// <summary>
    /// ΧψΆΥΙΰ°φ·Ϋ Ϋ
    /// </summary>
    public sealed class WebExtensionAllocateEntry: AbstractCommand
    {
        private static readonly ILog LOG = LogUtil.GetLogger<WebExtensionAllocateEntry>();//»’÷ΨΥθ―”
        /// <summary>
        /// ΧνΦ”ΚΡΤ§”Ο Ϊάε
        /// </summary>
        protected override void RunCommand()
        {
            // Every step below runs inside one try, so an exception from the allocation dialog or
            // the stock check is logged and passed to ExceptionHandler, and the window is not
            // opened.
            try
            {
                //Φλ≤ιΥυ”–ΤßΒΡΉ€Κœ–‘,»γΙϊ ß–ßΤ§,Β·≥ωΧ· Ψ
                if (!InvoiceHelper.CheckTaxClockAllowed(StringTable.GetString(19722), StringTable.GetString(19742)))
                {
                    MessageManager.ShowMsgBox("INF000015", new string[] { StringTable.GetString(23912) });
                    return;
                }
                // Runs before the stock check, so the check sees the device state after any
                // automatic allocation the user accepted.
                AllocateSynController syn = new AllocateSynController();
                syn.Run();
                // True means the stock could not be read, or holds only type 11 volumes; an empty
                // stock counts as well. The helper has already shown the message, so the command
                // just stops.
                if (TaxCardHelper.GetInstance().CheckStockBlockedByType11(StringTable.GetString(21802)))
                {
                    return;
                }
                //ΥΔ–¬ΚσΒΡΫγΟφ ΐΨίΥΉ¥φ
                DockForm form = ShowForm<WebExtensionAllocate>();
                // ShowForm may return null, and then no controller is attached.
                if (form != null)
                {
                    WebExtensionAllocateController controller = new WebExtensionAllocateController();
                    controller.Execute(form);
                }
            }
            catch (BaseException e)
            {
                LOG.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
            catch (Exception e)//ΉήΜί≤ΩΆ≥≥ΐ―”
            {
                LOG.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
        }
        /// <summary>
        /// Φλ≤ι≤ζ…ΧΤς “Ζώ≈δ÷Ο
        /// </summary>
        /// <returns>»γ ”Ζώ ± θΖΜο true ¥ζ±μ…ΧΤς“ – ≈δ÷ΟΆξ≥…,
        /// ΖώΦ¥÷ΧΆ≥ “ – ≈δ÷Ο Η≤ΜΡή…Ε≥ΐ―”</returns>
        protected override bool SetValid()
        {
            // Returns false as soon as one of the three conditions fails. If a check throws, the
            // error is reported and the method returns false.
            try
            {
                //Φλ≤ι…ΧΤς “≈δ÷Ο
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }
                //ΡήΖώΫχ––Νς≤ιœύΙΊΒΡΤ§”Οάύ–Ά≤Ο»έ
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(),
                    TaxCardProvider.GetTaxStateInfo()))
                {
                    return false; 
                }
                //ΫΜΥΑΥ°ΥΔΤ§≤Μ…ΧΤς“
                if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY)
                {
                    return false;
                }
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            catch (Exception ee)//ΉήΜί≤ΩΆ≥≥ΐ―”
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            return true;
        }
    }
}
