/*
 * Prepares the invoice allocation page by setting the given dock form's tab text to the allocation
 * caption and calling FormAction on it as a WebExtensionAllocate. Only TabText is set, not Text.
 * Any other form type makes the as-cast yield null, so the call throws and the second catch logs
 * and handles the NullReferenceException.
 */
using System;
using Alritec.Fwkp.Fplygl.Form.WebExtension;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using log4net;

namespace Alritec.Fwkp.Fplygl.Controller.WebExtension
{
    public class WebExtensionAllocateController
    {
        private ILog logger;

        public WebExtensionAllocateController()
        {
            logger = LogUtil.GetLogger<WebExtensionAllocateController>();
        }

        public void Execute(DockForm dockForm4WebReturn)
        {
            try
            {
                dockForm4WebReturn.TabText = "发票分配";
                (dockForm4WebReturn as WebExtensionAllocate).FormAction();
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
