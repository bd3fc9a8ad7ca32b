/*
 * Gives the medium return window its tab and window title; the command then loads it.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fplygl.Controller.Medium
{
    public class MediumReturnController
    {
        private log4net.ILog log = LogUtil.GetLogger<MediumReturnController>();

        public void Execute(DockForm dockForm4MediumReturn)
        {
            try
            {
                dockForm4MediumReturn.TabText = FPLYGLStringBase.MediumReturnText;
                dockForm4MediumReturn.Text = FPLYGLStringBase.MediumReturnText;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
    }
}
