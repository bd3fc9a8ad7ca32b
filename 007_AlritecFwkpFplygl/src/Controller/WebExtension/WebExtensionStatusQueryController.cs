/*
 * Shows the extension-status query input dialog modally and lets that dialog do the querying.
 * Exceptions raised while it is open are logged by message and handed to the shared error handler
 * instead of reaching the caller.
 */
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Fplygl.Form.WebExtension;
using log4net;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fplygl.Controller.WebExtension
{
    /// <summary>
    /// 网络发票扩展接口状态查询控制类
    /// </summary>
    public class WebExtensionStatusQueryController
    {
        private ILog log;
        #region 构造函数
        public WebExtensionStatusQueryController()
        {
            this.log = LogUtil.GetLogger<WebExtensionStatusQueryController>();
        }
        #endregion

        #region 执行
        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            try
            {
                using (WebExtensionStatusQueryInput webExtensionStatusQueryRetMedium = new WebExtensionStatusQueryInput())
                {
                // ShowDialog blocks until the window closes, so Execute returns only after the
                // user has finished with the query.
                DialogResult result = webExtensionStatusQueryRetMedium.ShowDialog();

                if (DialogResult.OK != result)
                {
                    return;
                }
                }
            }
            #region 异常处理
            catch (BaseException biz)//业务异常
            {
                // Only the message text is logged; the exception object itself, with its stack
                // trace, goes to the handler.
                log.Error(biz.Message);
                Alritec.Framework.Plugin.Core.ExceptionHandler.HandleError(biz); //显示个性化的错误信息，个性化错误由业务层决定
            }
            catch (System.Exception sys)//系统异常
            {
                log.Error(sys.Message);
                Alritec.Framework.Plugin.Core.ExceptionHandler.HandleError(sys); //显示个性化的错误信息，个性化错误由业务层决定
            }
            #endregion
        }
        #endregion
    }
}
