/*
 * Menu command that opens online invoice reclaiming after a permission check. RunCommand stops
 * with a warning when the fpcx_kjqsh10010/kjqshhs permission is missing; otherwise it hands
 * control to WebExtensionReclaimController. SetValid returns false unless special tax mode is on,
 * the main-machine check passes and the tax card's QYLX.ISTDQY flag is false.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.WebExtension;
using Alritec.Fwkp.Fplygl.Entry.WebExtension;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using InvoiceVolume.Utilities;
using TaxCardAccess;
namespace ReclaimCommands
{
    /// <summary>
    /// 网上发票回收功能入口
    /// </summary>
    class ReclaimCommand:AbstractCommand
    {
        /// <summary>
        /// Log entries go to the logger for WebExtensionAllocateEntry, not to one for this class.
        /// </summary>
        private log4net.ILog log = LogUtil.GetLogger<WebExtensionAllocateEntry>();

        /// <summary>
        /// 回收操作
        /// </summary>
        protected override void RunCommand()
        {
            try
            {
                //检查是否有网上发票回收权限
                bool authority = InvoiceHelper.CheckTaxClockAllowed("fpcx_kjqsh10010", "kjqshhs");
                if (!authority)
                {
                    //显示无操作权限的警告信息
                    string strMsg = "FPCX_GOUZHI_QUERY_RIGHT";
                    string[] strDesc = new string[] { "无网上发票回收权限！" };
                    MessageManager.ShowMsgBox(strMsg, strDesc);
                    return;
                }
                //实例化网上发票回收控制类
                WebExtensionReclaimController controller = new WebExtensionReclaimController();
                //执行执行器
                controller.Execute();
            }
            catch (BaseException ee)
            {
                // Both exception kinds are logged and passed to the shared handler, so no error
                // escapes the command.
                log.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
            }
            catch (Exception ee)
            {
                log.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
            }
        }
        /// <summary>
        /// 设置有效性
        /// </summary>
        /// <returns></returns>
        protected override bool SetValid()
        {
            try
            {
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }

                // CheckMainMachine receives the current tax card and tax state, and a false result
                // makes the command invalid.
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    return false;
                }
                if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY)
                {
                    return false;
                }
            }
            catch (BaseException ee)
            {
                log.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            catch (Exception ee)
            {
                log.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            // An exception in any check is handled and makes the command invalid; only passing
            // all checks leaves the command valid.
            return true;
        }
    }
}
