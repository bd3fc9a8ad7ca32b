/*
 * Menu command that starts the extension invoice download only when an industry check passes.
 * Whether the command is enabled depends on the tax device mode and the machine's role. Errors in
 * either step are logged and passed to ExceptionHandler instead of propagating to the menu
 * framework.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.WebExtension;
using InvoiceVolume.Utilities;
using TaxCardAccess;
using log4net;
using System;
using System.Runtime.CompilerServices;

namespace Alritec.Fwkp.Fplygl.Entry.WebExtension
{
    public sealed class WebExtensionDownloadEntry : AbstractCommand
	{
		private ILog log = LogUtil.GetLogger<WebExtensionDownloadEntry>();

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void RunCommand()
		{
			try
			{
				// The check result chooses between showing a message box and running the
				// controller, so nothing is downloaded when it is false.
				bool flag = InvoiceHelper.CheckTaxClockAllowed("20.60.01.00.02", "dwlx_industry");
				if (!flag)
				{
					MessageManager.ShowMsgBox("FPMM-016", new string[]
					{
						"其他行业政务发票，不支持此功能！"
					});
				}
				else
				{
					WebExtensionDownloadController webExtensionDownloadController = new WebExtensionDownloadController();
					webExtensionDownloadController.Execute();
				}
			}
			catch (BaseException e)
			{
				this.log.Error(e.Message);
				ExceptionHandler.HandleError(e);
			}
			catch (Exception e2)
			{
				this.log.Error(e2.Message);
				ExceptionHandler.HandleError(e2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool SetValid()
		{
			bool result;
			try
			{
				// The command is enabled only in special tax mode, on a machine that
				// CheckMainMachine rejects and for which OnlyElectric_KaiPiaoJi is false. For
				// example, special mode, not the main machine and OnlyElectric_KaiPiaoJi false
				// gives true.
				if (!TaxCardProvider.IsSpecialTaxMode())
				{
					result = false;
					return result;
				}
				if (!PopUpBox.CheckMainMachine(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
				{
					if (PopUpBox.OnlyElectric_KaiPiaoJi(TaxCardProvider.GetTaxCard(), TaxCardProvider.GetTaxStateInfo()))
					{
						result = false;
						return result;
					}
				}
				else
				{
					result = false;
					return result;
				}
			}
			catch (BaseException e)
			{
				this.log.Error(e.Message);
				ExceptionHandler.HandleError(e);
				// A failure during these checks leaves the command disabled, because false is
				// returned after the error is handled.
				return false;
			}
			catch (Exception e2)
			{
				this.log.Error(e2.Message);
				ExceptionHandler.HandleError(e2);
				return false;
			}
			result = true;
			return result;
		}
	}
}
