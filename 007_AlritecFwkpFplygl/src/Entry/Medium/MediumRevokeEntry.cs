/*
 * Menu command for the medium state reset. Running it hands all work to MediumRevokeController,
 * and SetValid decides when it is enabled. The entry needs the special tax mode and a main
 * machine; when NoHaveFen_KaiPiaoJi fails, the DHYBZ code of the card's SQInfo decides. Any
 * exception in either method is logged and passed to ExceptionHandler instead of propagating.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fplygl.Controller;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Fplygl.Controller.Medium;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.Medium
{
    /// <summary>
    /// 发票介质状态重置入口 指令对应菜单为：发票介质-介质状态重置
    /// </summary>
    public sealed class MediumRevokeEntry : AbstractCommand
    {
        private ILog log4netAdp = LogUtil.GetLogger<MediumRevokeEntry>();

        /// <summary>
        /// Controller failures are logged and reported here instead of propagating to the command
        /// framework.
        /// </summary>
        protected override void RunCommand()
        {
            try
            {
                MediumRevokeController mediumRevokeController = new MediumRevokeController();
                mediumRevokeController.Execute();
            }
            catch (BaseException ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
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

                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    return false;
                }

                // Without a nonzero IsWithChild and a positive MachineNumber, only the two DHYBZ
                // codes below keep the entry enabled. With both, the method falls through to true.
                if (!PopUpBox.NoHaveFen_KaiPiaoJi(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    string dhyBz = TaxCardProvider.GetTaxCard().SQInfo.DHYBZ;
                    if (dhyBz.Equals("002") || dhyBz.Equals("008")) //混合管控 非税
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                
            }
            catch (BaseException ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }

            // Reached when every check passes; an error during the checks disables the entry.
            return true;
        }
    }

}
