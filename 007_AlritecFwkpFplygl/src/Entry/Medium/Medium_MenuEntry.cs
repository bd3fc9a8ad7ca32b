/*
 * Menu entry whose only logic is its enabled state: it is disabled only when the tax device is not
 * in special tax mode.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using System.Runtime.CompilerServices;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.Medium
{
    public sealed class Medium_MenuEntry : AbstractCommand
    {
        private ILog log = LogUtil.GetLogger<Medium_MenuEntry>();
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool SetValid()
        {
            try
            {
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }
            }
            catch (BaseException e)
            {
                // Errors from the mode check are logged and handled, then execution falls through
                // to return true, so the entry stays enabled.
                this.log.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
            catch (Exception err)
            {
                this.log.Error(err.Message);
                ExceptionHandler.HandleError(err);
            }
            return true;
        }
    }
}
