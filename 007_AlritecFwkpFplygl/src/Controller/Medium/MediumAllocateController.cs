/*
 * Sets the tab title of a dock form and runs its form action after casting it to MediumAllocate;
 * any error, including a failed cast, is logged and handed to ExceptionHandler.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Resources;

namespace Alritec.Fwkp.Fplygl.Controller.Medium
{
    public class MediumAllocateController
    {
        private log4net.ILog log;

        public MediumAllocateController()
        {
            this.log = LogUtil.GetLogger<MediumAllocateController>();
        }

        public void Execute(DockForm dockForm4MediumAllocate)
        {
            try
            {
                // The title is set before the cast, so a form of another type still gets the new
                // tab text before the cast throws.
                dockForm4MediumAllocate.TabText = StringTable.GetString(19762);
                ((Form.Medium.MediumAllocate)dockForm4MediumAllocate).FormAction();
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
