/*
 * Two menu commands for the web invoice download: one starts the download, the other queries its
 * results afterwards. Both run their work through a controller and catch every exception, logging
 * it and passing it to ExceptionHandler. Their SetValid checks require the special tax mode first.
 * The download entry is also enabled on non-main machines that have an unsupported invoice type,
 * while the query entry is enabled only on main machines. On a main machine, both are disabled
 * when ISTDQY is set.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fplygl.Controller.WebDownload;
using Alritec.Fwkp.Fplygl.Form.WebDownload;
using Alritec.Framework.Plugin.Core;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.FTaxBase;
using InvoiceVolume.Utilities;
using TaxCardAccess;

namespace Alritec.Fwkp.Fplygl.Entry.WebDownload
{
    /// <summary>
    /// Web入口 指令对应菜单为：发票管理-发票读取-发票下载
    /// 状态检查为：金税盘、Ukey需要插入，如果税号变化需要重插。
    /// </summary>
    public sealed class WebDownloadEntry : AbstractCommand
    {

        /// <summary>
        /// Created together with the command object, so RunCommand reads Machine from this instance
        /// and not from TaxCardProvider.
        /// </summary>
        private TaxCard taxCard = TaxCardFactory.CreateTaxCard();
        private ILog log4netAdp = LogUtil.GetLogger<WebDownloadEntry>();
        protected override void RunCommand()
        {
            try
            {
                bool check = false;
                // Machine 0 selects the JSP_PASSWD check and any other value selects UKEY_PASSWD,
                // both with the same error string.
                if (0 == taxCard.Machine)//选择金税盘：
                {
                    check = InvoiceHelper.CheckTaxClockAllowed(Strings.JSP_PASSWD, Strings.ERROR_KEYENCRYPT);
                }
                else
                {
                    check = InvoiceHelper.CheckTaxClockAllowed(Strings.UKEY_PASSWD, Strings.ERROR_KEYENCRYPT);
                }
                // A failed clock check shows the message and returns before any controller is
                // created.
                if (!check)
                {
                    MessageManager.ShowMsgBox("INP-243516");
                    return;
                }

                WebDownloadController webDownloadController = new WebDownloadController();
                webDownloadController.Execute();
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
                // For a non-main machine the result depends only on HasUnsupportedInvType. The
                // ISTDQY test below applies to main machines alone.
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    bool hasUnsupportedInvType = InvoiceHelper.HasUnsupportedInvType();
                    if (hasUnsupportedInvType)
                    {
                        return true;
                    }
                    return false;
                }
                else if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY)
                {
                    return false;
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

            // A failure in the checks returns false above and disables the entry.
            return true;
        }
    }


    /// <summary>
    /// Web下载后的查询
    /// </summary>
    public sealed class WebDownloadQueryEntry : AbstractCommand
    {
        private ILog log4netAdp = LogUtil.GetLogger<WebDownloadQueryEntry>();

        protected override void RunCommand()
        {
            try
            {
                WebDownloadQueryController webDownloadQueryController = new WebDownloadQueryController();
                webDownloadQueryController.Execute();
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

                // Unlike WebDownloadEntry, a non-main machine is always disabled here, whatever
                // invoice types it has.
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    return false;
                }
                else if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY)
                {
                    return false;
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

            // As above, a caught exception returns false.
            return true;
        }
    }
}
