/*
 * Opens the revoke dialog for approved web applications, but only after two checks: a key-file
 * check through InvoiceHelper.CheckKeyFile and a configuration value read by
 * WebAddressHelper.ReadConfigValue. If either check blocks, the method returns without building a
 * form. The form's constructor reports through isOpen whether the dialog should be shown modally.
 * Any exception is logged and then passed to ExceptionHandler.
 */
using System;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.Form.WebApply;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Invoices;
using InvoiceVolume.Utilities;
using Resources;
using log4net;

namespace Alritec.Fwkp.Fplygl.Controller.WebApply
{
    public class WebApplySuccessRevokeController
    {
        private ILog logger;

        public WebApplySuccessRevokeController()
        {
            this.logger = LogUtil.GetLogger<WebApplySuccessRevokeController>();
        }
        public void Execute()
        {
            try
            {
                // When the key-file check fails, this returns without showing a message of its
                // own.
                if (!InvoiceHelper.CheckKeyFile(StringTable.GetString(19576))) return;
                String testFlag = WebAddressHelper.ReadConfigValue();
                // When the configured value equals string-table entry 20330, a message box is
                // shown and the dialog is never built.
                if (testFlag.Equals(StringTable.GetString(20330)))
                {
                    MessageManager.ShowMsgBox(StringTable.GetString(20350), new string[] { StringTable.GetString(20374) });
                    return;
                }
                bool isOpen = false;
                WebApplySuccessRevoke form = new WebApplySuccessRevoke(out isOpen);
                if (isOpen)
                {
                    form.ShowDialog();
                }

            }
            catch (BaseException Baseexc)
            {
                logger.Error(Baseexc.Message);
                ExceptionHandler.HandleError(Baseexc);
            }
            catch (Exception ExcepExc)
            {
                logger.Error(ExcepExc.Message);
                ExceptionHandler.HandleError(ExcepExc);
            }
        }
    }
}
