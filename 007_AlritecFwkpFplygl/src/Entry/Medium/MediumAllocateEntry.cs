/*
 * Menu command that opens the intermediate-store invoice allocation form and hands it to its
 * controller. SetValid decides whether the command is available. It needs special tax mode and a
 * passing CheckMainMachine. When NoHaveFen_KaiPiaoJi returns false, only a DHYBZ value of QLZ or
 * ZLZ keeps it enabled.
 */
using System;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.Medium;
using log4net;
using Alritec.Framework.Plugin.Core;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Fplygl.Form.Medium;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Factory;
using TaxCardAccess;
using TaxCardAccess2;

namespace Alritec.Fwkp.Fplygl.Entry.Medium
{
    /// <summary>
    /// 中间库_发票分配入口
    /// </summary>
    public sealed class MediumAllocateEntry : AbstractCommand
    {
        /// <summary>
        /// 日志
        /// </summary>
        private ILog log;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MediumAllocateEntry()
        {
            log = LogUtil.GetLogger<MediumAllocateEntry>();
        }

        /// <summary>
        /// 命令
        /// </summary>
        protected override void RunCommand()
        {
            try
            {
                // Returns without opening the form when CheckInvStockAvailable reports true.
                if (TaxCardHelper.GetInstance().CheckInvStockAvailable())
                {
                    return;
                }
                // ShowForm may return null, and then no controller runs.
                DockForm form = base.ShowForm<MediumAllocate>();
                if (form != null)
                {
                    MediumAllocateController controller = new MediumAllocateController();
                    controller.Execute(form);
                }
            }
            catch (BaseException exc)
            {
                // Both handlers log the message and pass the exception to the shared handler, so a
                // failure is reported and not thrown to the caller.
                log.Error(exc.Message);
                ExceptionHandler.HandleError(exc);
            }
            catch (Exception exc)
            {
                log.Error(exc.Message);
                ExceptionHandler.HandleError(exc);
            }
        }

        /// <summary>
        /// 命令执行有效性检查
        /// </summary>
        /// <returns>命令执行有效性检查的结果</returns>
        protected override bool SetValid()
        {
            try
            {
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }
                // Fails when the main-machine check on the tax card and its state info does not
                // pass.
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    return false;
                }
                if (!PopUpBox.NoHaveFen_KaiPiaoJi(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    // Read only when NoHaveFen_KaiPiaoJi returns false; e.g. "QLZ" enables the
                    // command and any other value disables it.
                    string dhybz = TaxCardProvider.GetTaxCard().SQInfo.DHYBZ;
                    if (dhybz.Equals("QLZ") || dhybz.Equals("ZLZ"))
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            catch (BaseException exc)
            {
                log.Error(exc.Message);
                ExceptionHandler.HandleError(exc);
            }
            catch (Exception exc)
            {
                log.Error(exc.Message);
                ExceptionHandler.HandleError(exc);
            }
            // Reached only after an exception has been logged and reported, and the command then
            // stays disabled.
            return false;
        }
    }
}
