/*
 * Runs the stock query command. When the tax card helper's stock check returns false, it opens the
 * StockQuery dock window through the base class and hands that window to a StockQueryController.
 * Failures are logged and passed to ExceptionHandler, and SetValid always enables the command.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core;

namespace Alritec.Fwkp.Fplygl.Entry.Commonly
{
    /// <summary>
    /// 库存查询功能分支
    /// </summary>
    public sealed class StockQueryEntry : AbstractCommand
    {
        /// <summary>
        /// One logger, keyed to this class, is shared by all instances.
        /// </summary>
        private static readonly ILog logger = LogUtil.GetLogger<StockQueryEntry>();
        /// <summary>
        /// 执行
        /// </summary>
        protected override void RunCommand()
        {
            try
            {
                // A true result from CheckInvStockAvailable ends the command here, so no window
                // opens and no controller runs.
                if (TaxCardAccess2.TaxCardHelper.GetInstance().CheckInvStockAvailable())
                {
                    return;
                }
                
                Alritec.Framework.Plugin.Core.Controls.DockForm window = base.ShowForm<Alritec.Fwkp.Fplygl.Form.Commonly.StockQuery>();
                
                // A null window skips the controller, so Execute is never given null.
                if (window != null)
                {
                    Alritec.Fwkp.Fplygl.Controller.Commonly.StockQueryController controller = new Controller.Commonly.StockQueryController();
                    controller.Execute(window);
                }
            }
            catch (Alritec.Framework.Plugin.Core.BaseException ex)
            {
                // BaseException is caught before the general Exception, and both branches log the
                // message and report it the same way.
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
        /// <summary>
        /// 设置按钮的有效性
        /// </summary>
        /// <returns>true：有效，false：无效</returns>
        protected override bool SetValid()
        {
            try
            {
                return true;
            }
            catch (Alritec.Framework.Plugin.Core.BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
        }
    }
}
