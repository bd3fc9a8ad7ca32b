/*
 * A command that wraps one STRTABLE text as a single-element header array, passes it to a new
 * HZFPSQDModelPrint, and calls Print(true) on that model.
 */
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Xtsz.Forms;
using Alritec.Fwkp.Print;
using System.Windows.Forms;

namespace Alritec.Fwkp.Xtsz.Entry
{
    public sealed class ZYXXBPrintSetEntry : AbstractCommand
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            string[] KPLXHead = { STRTABLE.ZH_2627 };
            IPrint HZFPSQDPrint = new HZFPSQDModelPrint(KPLXHead);
            HZFPSQDPrint.Print(true);
        }
    }
}
