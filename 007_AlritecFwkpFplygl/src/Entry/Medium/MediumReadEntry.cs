/*
 * Runs the medium-read controller when the command fires, and decides whether the command is
 * enabled from the tax card's mode; both methods share the logger created in the constructor.
 */
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Controller.Medium;
using log4net;

namespace Alritec.Fwkp.Fplygl.Entry.Medium
{
    public sealed class MediumReadEntry : AbstractCommand
    {
        private ILog logger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            try
            {
                // A fresh controller is built on every run, so nothing carries over between
                // invocations.
                var mediumReadController = new MediumReadController();
                mediumReadController.Execute();
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (global::System.Exception ex2)
            {
                logger.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool SetValid()
        {
            try
            {
                // Only a successful check reporting a non-special mode disables the command.
                if (!TaxCardAccess.TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (global::System.Exception ex2)
            {
                logger.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
            }
            // Reached when the mode check throws, so the command stays enabled after the error is
            // reported.
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MediumReadEntry()
        {
            logger = LogUtil.GetLogger<MediumReadEntry>();
        }
    }
}
