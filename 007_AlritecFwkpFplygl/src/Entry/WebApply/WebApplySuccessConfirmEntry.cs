/*
 * Menu command that opens the list of successfully applied online invoices, gated by the
 * fpcx_kjqsh10010/kjqshconfirm permission. Without that permission the user sees a message and
 * nothing opens; with it, control passes to WebApplySuccessRevokeController. SetValid applies the
 * same three device checks as the reclaim command: special tax mode, the main-machine check and a
 * false QYLX.ISTDQY flag.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.WebApply;
using Alritec.Framework.Plugin.Core.Util;
using InvoiceVolume.Utilities;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.WebApply
{
    /// <summary>
    /// 网上申领发票成功冲红入口
    /// </summary>
    public sealed class WebApplySuccessConfirmEntry : AbstractCommand
    {
        private log4net.ILog log = LogUtil.GetLogger<WebApplySuccessConfirmEntry>();
        /// <summary>
        /// 成功发票列表
        /// </summary>
        protected override void RunCommand()
        {
            try
            {                

                //检测是否有权限
                bool authority = InvoiceHelper.CheckTaxClockAllowed("fpcx_kjqsh10010", "kjqshconfirm");
                // The permission is checked again on every run, separately from the validity
                // checks in SetValid.
                if (!authority)
                {
                    MessageManager.ShowMsgBox("无网上发票申领冲红权限！"); 
                    return;
                }
                WebApplySuccessRevokeController controller = new WebApplySuccessRevokeController();
                //执行
                controller.Execute();                
            }
            catch (BaseException ee)
            {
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
                // makes SetValid return false.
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
            // A caught exception returns false above, so only passing all checks returns true.
            return true;
        }
    }
}
