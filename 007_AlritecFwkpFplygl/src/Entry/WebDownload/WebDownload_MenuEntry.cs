/*
 * Decides whether the online download command is enabled, using only the tax-card state. It is
 * disabled outside the special tax mode. On a machine that fails the main-machine check it is
 * enabled only when InvoiceHelper reports an unsupported invoice type. On a main machine it is
 * disabled when the card's ISTDQY flag is set. Any exception is logged and passed to
 * ExceptionHandler, after which the method returns false.
 */
using System;

using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using log4net;

using Alritec.Fwkp.Fplygl.Common;

using InvoiceVolume.Utilities;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.WebDownload
{
    /// <summary>
    /// MenuEntry
    /// </summary>
    public sealed class WebDownload_MenuEntry : AbstractCommand
    {

        /// <summary>
        /// 日志记录对象
        /// </summary>
        private readonly ILog logger;

        public WebDownload_MenuEntry()
        {
            logger = LogUtil.GetLogger<WebDownload_MenuEntry>();
        }

        /// <summary>
        /// 控制是否可用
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

                // 非主开票机，直接指向下步操作
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    // The non-main path ends here with either result, so the ISTDQY check below
                    // applies only to main machines.
                    bool result = InvoiceHelper.HasUnsupportedInvType();
                    if (result)
                    {
                        return true;
                    }

                    return false;
                }

                if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY)
                {
                    return false;
                }
            }
            catch (BaseException ex)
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

            return true;
        }
    }
}
