/*
 * Shows the online-application success dialog. The form's constructor reports through an out flag
 * whether the dialog applies, and the dialog is shown modally only when that flag is set. Errors
 * are logged and reported.
 */
using System;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.Framework.Plugin.Core;

namespace Alritec.Fwkp.Fplygl.Controller.WebApply
{
    /// <summary>
    /// 在线申请成功提示窗口controller
    /// </summary>
    public class WebApplySuccessConfirmController
    {
        private static readonly ILog logger = LogUtil.GetLogger<WebApplySuccessConfirmController>();
        /// <summary>
        /// 构造方法
        /// </summary>
        public WebApplySuccessConfirmController()
        {
        }
        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            try
            {
                // This starts false, so the dialog stays hidden unless the form's constructor sets
                // it.
                bool millionOnline = false;
                Alritec.Fwkp.Fplygl.Form.WebApply.WebApplySuccessRevoke window = new Form.WebApply.WebApplySuccessRevoke(out millionOnline);
                if (millionOnline)
                {
                    // ShowDialog blocks until the user closes the window.
                    window.ShowDialog();
                }
            }
            catch (Alritec.Framework.Plugin.Core.BaseException ex)
            {
                // Both catch branches log and report the error in the same way.
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
    }
}
