/*
 * Prepares a dock form for online stock return by clearing its caption, setting its tab title and
 * running its form action as a WebExtensionReturn; errors are logged and handed to
 * ExceptionHandler.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Resources;

namespace Alritec.Fwkp.Fplygl.Controller.WebExtension
{
    public class WebExtensionReturnController
    {
        private TaxCard taxCard;
        private log4net.ILog log;

        public WebExtensionReturnController()
        {
            this.taxCard = TaxCardFactory.CreateTaxCard();
            this.log = LogUtil.GetLogger<WebExtensionReturnController>();
        }

        public void Execute(DockForm dockForm4WebReturn)
        {
            try
            {
                // Text is cleared so only TabText labels the form; both are set before the cast,
                // which throws for any other form type and is caught below.
                dockForm4WebReturn.Text = "";
                dockForm4WebReturn.TabText = StringTable.GetString(19784);
                ((Form.WebExtension.WebExtensionReturn)dockForm4WebReturn).FormAction();
            }
            catch (BaseException ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
    }
}
