/*
 * Menu command for the supplementary return flow. RunCommand passes a clock check, runs a
 * ReturnSession, and stops if the stock check for FormPlatForm.gSBBH reports a block. It then
 * shows the WebExtensionReturn form and hands it to its controller. SetValid enables the entry in
 * the special tax mode on devices that are not main machines, unless OnlyElectric_KaiPiaoJi holds.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fplygl.Controller.WebExtension;
using Alritec.Fwkp.Fplygl.Form.WebExtension;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Fplygl.Controller.WebDownload;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.Form.WebDownload;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.FTaxBase;
using InvoiceVolume.Utilities;
using TaxCardAccess;
using TaxCardAccess2;
using Alritec.Fwkp.Fplygl.Command;

namespace Alritec.Fwkp.Fplygl.Entry.WebExtension
{
    /// <summary>
    /// 漏票发票入口    
    /// 状态检查为：金税盘、Ukey需要插入，如果税号变化需要重插。
    /// </summary>
    public sealed class WebExtensionReturnEntry : AbstractCommand
    {
        private ILog log4netAdp = LogUtil.GetLogger<WebExtensionReturnEntry>();

        protected override void RunCommand()
        {
            try
            {
                // Always uses JSP_PASSWD, whatever the Machine value. On failure the message gets
                // the menu name as its argument, and nothing else runs.
                bool check = InvoiceHelper.CheckTaxClockAllowed(Strings.JSP_PASSWD, Strings.ERROR_KEYENCRYPT);
                if (!check)
                {
                    MessageManager.ShowMsgBox("INP-243515", new[] { "补录发票-审核通过发票打印" });
                    return;
                }

                // The positive-invoice return runs before the stock check, so it is offered even when that
                // check then ends the command.
                ReturnSession returnSession = new ReturnSession();
                returnSession.ReturnPositiveInvoice();
                if (TaxCardHelper.GetInstance().CheckStockBlockedByType11Or51(FormPlatForm.gSBBH))
                {
                    return;
                }

                // A null form skips creating the controller.
                DockForm df = ShowForm<WebExtensionReturn>();
                if (df != null)
                {
                    WebExtensionReturnController webExtensionReturnController = new WebExtensionReturnController();
                    webExtensionReturnController.Execute(df);
                }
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

                // Inverted compared with the download entries: a main machine gets false at the
                // end, and a non-main machine gets true unless OnlyElectric_KaiPiaoJi holds.
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    if (PopUpBox.OnlyElectric_KaiPiaoJi(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (BaseException ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                // Both catch blocks return false, so an error while reading the card leaves the
                // entry disabled.
                return false;
            }
            catch (Exception ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
        }
    }
}
