/*
 * Command entry for media reclaim. RunCommand just creates a MediumReclaimController and runs it,
 * logging and handling any exception. SetValid decides validity from the tax card: it returns
 * false outside special tax mode or when PopUpBox.CheckMainMachine fails. When
 * PopUpBox.NoHaveFen_KaiPiaoJi returns false, the result depends on the card's SQInfo.DHYBZ; a
 * check that throws gives false, and every other case ends in true.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.Fwkp.Fplygl.Controller.Medium;
using Alritec.Fwkp.Fplygl.Common;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.Medium
{
    public sealed class MediumReclaimEntry : AbstractCommand
    {
        private ILog logger;

        public MediumReclaimEntry()
        {
            logger = LogUtil.GetLogger<MediumReclaimEntry>();
        }

        protected override void RunCommand()
        {
            try
            {
                MediumReclaimController dakaController = new MediumReclaimController();
                dakaController.Execute();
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
                else if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    //禁用主开票机功能
                    return false;
                }
                else if (!PopUpBox.NoHaveFen_KaiPiaoJi(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    // Only the mixed-control and non-tax codes "002" and "008" give true; for
                    // example, "1" or an empty string gives false. A null DHYBZ makes Equals
                    // throw, which is caught below and then ends in false.
                    string dhybz = TaxCardProvider.GetTaxCard().SQInfo.DHYBZ;
                    if (dhybz.Equals("002")
                        || dhybz.Equals("008"))
                    {
                        return true;
                    }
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
            // Reached when NoHaveFen_KaiPiaoJi returns true.
            return true;
        }
    }
}
