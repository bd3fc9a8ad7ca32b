/*
 * Shows the online-application status query dialog from the constructor itself. After a key-file
 * check passes, it reads a configured tax code, compares it with the special tax value from
 * CommonControl, and passes the result to the form, which is shown modally.
 */
using System;
using Alritec.Fwkp.Fplygl.Control;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.Framework.Plugin.Core;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Controller.WebApply
{
    /// <summary>
    /// 在线申请状态查询controller
    /// </summary>
    public class WebApplyStatusQueryController
    {
        private static readonly ILog logger = LogUtil.GetLogger<WebApplyStatusQueryController>();
        /// <summary>
        /// 构造方法
        /// </summary>
        public WebApplyStatusQueryController()
        { 
            // When CheckKeyFile returns false, no dialog is shown and the constructor ends.
            if (!InvoiceHelper.CheckKeyFile(Kernel.CommonInfo.Global.SupportMillionBatch))
                return;

            string taxCode = Invoices.WebAddressHelper.ReadConfigValue();
            // String.Equals compares ordinally and case-sensitively, so taxCodeSp is true only for
            // an exact match.
            bool taxCodeSp = taxCode.Equals(CommonControl.Instance().GetSpecailTax());

            Form.WebApply.WebApplyStatusQuery window = new Form.WebApply.WebApplyStatusQuery(taxCodeSp);

            // Because this runs in the constructor, creating the controller blocks until the
            // dialog is closed.
            window.ShowDialog();
        }
        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            try
            {
            }
            catch(Alritec.Framework.Plugin.Core.BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch(Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
    }
}
