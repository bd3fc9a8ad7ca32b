/*
 * Menu command that opens the report status window when run; it is enabled only when the tax card is in normal mode
 * and QYLX.ISTDQY is false.
 */
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Yccb;

public class MenuControl : AbstractCommand
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void RunCommand()
	{
		ShowForm<ReportStatusForm>(PzxzConst.FP_CBPZ);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override bool SetValid()
	{
		TaxCard val = TaxCardFactory.CreateTaxCard();
		if (val.TaxMode == CTaxCardMode.tacmNormal)
		{
			return !val.QYLX.ISTDQY;
		}
		// Any other mode disables the command, whatever the flag says.
		return false;
	}
}
