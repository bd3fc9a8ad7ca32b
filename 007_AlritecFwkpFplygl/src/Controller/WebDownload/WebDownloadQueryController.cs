/*
 * Opens the online-download query input dialog modally and leaves all querying to that dialog.
 * Otherwise the controller only logs any business or system exception by its message and passes it
 * to the shared error handler, so nothing propagates to the caller.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Form.WebDownload;
using log4net;

namespace Alritec.Fwkp.Fplygl.Controller.WebDownload
{
    public class WebDownloadQueryController
    {
        private ILog log;
        #region 构造函数
        public WebDownloadQueryController()
        {
            this.log = LogUtil.GetLogger<WebDownloadQueryController>();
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
                using (WebDownloadQueryInput webDownloadQueryInput = new WebDownloadQueryInput())
                {
                // The dialog result is not examined; the method ends the same way however the
                // dialog is closed.
                webDownloadQueryInput.ShowDialog();
                }
            }
            #region 异常处理
            catch (BaseException biz)//业务异常
            {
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
