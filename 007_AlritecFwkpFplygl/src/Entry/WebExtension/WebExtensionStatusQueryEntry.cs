/*
 * Runs a menu command that checks the tax clock and, only if that check passes, hands off to a
 * status-query controller. It also decides whether the command is enabled, based on the tax card's
 * state. Errors in either path are logged and passed to ExceptionHandler.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Controller.WebExtension;
using InvoiceVolume.Utilities;
using Resources;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.WebExtension
{
    public sealed class WebExtensionStatusQueryEntry : AbstractCommand
    {
        private log4net.ILog log;
        protected override void RunCommand()
        {
            try
            {
                // If the tax clock check fails, a message box is shown and the command returns
                // before any controller is created.
                if (!InvoiceHelper.CheckTaxClockAllowed(StringTable.GetString(19722), StringTable.GetString(19742)))
                {
                    MessageManager.ShowMsgBox(
                        StringTable.GetString(19678),
                        new[] { StringTable.GetString(16278) });
                    return;
                }
                var controller = new WebExtensionStatusQueryController();
                controller.Execute();
            }
            catch (BaseException ex)
            {
                // BaseException is caught before the general Exception, and both are handled
                // alike; log is set in the constructor before either method can run.
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        protected override bool SetValid()
        {
            try
            {
                // The command is enabled only in special tax mode and when the card's QYLX.ISTDQY
                // flag is false.
                if (!TaxCardProvider.IsSpecialTaxMode()) return false;
                if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY) return false;
            }
            catch (BaseException ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            // A check that throws returns false above and leaves the command disabled.
            return true;
        }

        public WebExtensionStatusQueryEntry()
        {
            this.log = LogUtil.GetLogger<WebExtensionStatusQueryEntry>();
        }
    }
}
