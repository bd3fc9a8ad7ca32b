/*
 * Menu command for returning invoice media. It returns at once, opening nothing, when
 * CheckInvStockAvailable reports true. Otherwise it asks ShowForm for one MediumReturn form: it
 * goes to MediumReturnController.Execute, and is then retitled and told to run FormAction.
 * SetValid only checks special tax mode.
 */
using System;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.Medium;
using Alritec.Fwkp.Fplygl.Entry.Medium;
using Alritec.Fwkp.Fplygl.Form.Medium;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using TaxCardAccess;
using TaxCardAccess2;


namespace Alritec.Fwkp.Fplygl.Entry.Medium
{
    /// <summary>
    /// 票源维护发票缴销
    /// </summary>
    public sealed class MediumReturnEntry:AbstractCommand
    {
        private log4net.ILog log = LogUtil.GetLogger<MediumReturnEntry>();
        /// <summary>
        /// 发票缴销
        /// </summary>
        protected override void RunCommand()
        {
            try
            {
                if (TaxCardHelper.GetInstance().CheckInvStockAvailable())
                {
                    return;
                }
                // A null form skips the controller and the retitling below.
                DockForm form = ShowForm<MediumReturn>();
                if (form != null)
                {
                    MediumReturnController contoller = new MediumReturnController();
                    contoller.Execute(form);
                }
                DockForm formAME = form;
                if (null != formAME)
                {
                    MediumReturn ME = formAME as MediumReturn;
                    // TabText and Text are both set so the docked tab and the window caption
                    // match.
                    ME.TabText = "发票缴销";
                    ME.Text = "发票缴销";
                    ME.FormAction();
                }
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

        protected override bool SetValid()
        {
            try
            {
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }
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
            // Exceptions are logged and handled, after which the command is still reported valid.
            return true;
        }
    }
}
