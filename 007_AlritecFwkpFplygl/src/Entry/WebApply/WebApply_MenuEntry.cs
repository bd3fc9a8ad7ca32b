/*
 * Decides whether the online invoice application menu entry is enabled: only in special tax mode,
 * on a card that passes the main-machine check, and when QYLX.ISTDQY is false. Running it opens
 * the online application, for the tax office's administrator when link.xml names its office.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.FTaxBase;
using TaxCardAccess;
using log4net;

namespace Alritec.Fwkp.Fplygl.Entry.WebApply
{
	public sealed class WebApply_MenuEntry : AbstractCommand
	{
		private ILog logger;

		protected override bool SetValid()
		{
			// Any exception is logged, passed to ExceptionHandler and leaves the entry disabled.
			try
            {
                if (!TaxCardProvider.IsSpecialTaxMode())
                {
                    return false;
                }
                if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
                {
                    return false;
                }
                if (TaxCardProvider.GetTaxCard().QYLX.ISTDQY)
                {
                    return false;
                }
                return true;
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (System.Exception ex2)
            {
                logger.Error(ex2.Message);
                ExceptionHandler.HandleError(ex2);
                return false;
            }
		}

		protected override void RunCommand()
		{
			try
			{
				ShowForm<Form.WebApply.WebApplyInput>(Invoices.WebAddressHelper.ReadConfigValue().Equals(Control.CommonControl.Instance().GetSpecailTax()));
			}
			catch (System.Exception ex)
			{
				logger.Error(ex.Message);
				ExceptionHandler.HandleError(ex);
			}
		}

		public WebApply_MenuEntry()
		{
			logger = LogUtil.GetLogger<WebApply_MenuEntry>();
		}
	}
}
