/*
 * Command entry for the web application status query. RunCommand first asks
 * InvoiceHelper.CheckTaxClockAllowed with two string-table entries. If that check refuses, it
 * shows a message instead of opening anything; otherwise a fresh WebApplyStatusQueryController
 * runs. SetValid returns false outside special tax mode, on a machine that fails
 * PopUpBox.CheckMainMachine, when the card's QYLX.ISTDQY is set or when a check throws, and
 * returns true in every other case.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.Fwkp.Fplygl.Controller.WebApply;
using Alritec.Fwkp.Fplygl.Common;
using InvoiceVolume.Utilities;
using Resources;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.WebApply
{
    public sealed class WebApplyStatusQueryEntry : AbstractCommand
    {
        private ILog logger;

        public WebApplyStatusQueryEntry()
        {
            logger = LogUtil.GetLogger<WebApplyStatusQueryEntry>();
        }

        protected override void RunCommand()
        {
            try
            {
                if (!InvoiceHelper.CheckTaxClockAllowed(StringTable.GetString(7888), StringTable.GetString(7908)))
                    MessageManager.ShowMsgBox("INF_FPGL_Entry_Init_01");
                else
                {
                    WebApplyStatusQueryController webApplyController = new WebApplyStatusQueryController();
                    webApplyController.Execute();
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

        /// <summary>
        /// The checks run in order and stop at the first false, so CheckMainMachine and the QYLX
        /// lookup are never reached outside special tax mode.
        /// </summary>
        protected override bool SetValid()
        {
            try
            {
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }
                else if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    //禁用主开票机功能
                    return false;
                }
                else if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY)
                {
                    return false;
                }
            }
            catch (BaseException Baseexc)
            {
                logger.Error(Baseexc.Message);
                ExceptionHandler.HandleError(Baseexc);
                return false;
            }
            catch (Exception ExcepExc)
            {
                logger.Error(ExcepExc.Message);
                ExceptionHandler.HandleError(ExcepExc);
                return false;
            }
            // A check that throws is logged and handled and makes the command invalid, so only
            // passing all checks reaches this line.
            return true;
        }
    }
}
