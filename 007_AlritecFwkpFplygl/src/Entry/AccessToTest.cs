/*
 * Command whose RunCommand only shows a fixed message box saying the trial-upload function for the
 * tax-control disk is temporarily closed. SetValid returns false outside special tax mode and true
 * otherwise, including after an exception in that check has been logged and handled.
 */
using System;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using TaxCardAccess;
using log4net;

namespace Alritec.Fwkp.Fplygl.Entry
{
    public sealed class AccessToTest : AbstractCommand
    {
        TaxCard taxCard = TaxCardFactory.CreateTaxCard();
        private ILog logger;

        public AccessToTest()
        {
            logger = LogUtil.GetLogger<AccessToTest>();
        }

        protected override void RunCommand()
        {
            try
            {
                // The message key INF_FPGL_Entry_AccessToTest_01 is passed with the notice text as
                // its single argument.
                MessageManager.ShowMsgBox("INF_FPGL_Entry_AccessToTest_01", new string[] { "试传税控盘功能已暂时关闭！" });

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

        protected override bool SetValid()
        {
            try
            {
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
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
            return true;
        }
    }
}
