/*
 * A command that builds an invoice print model from a fixed code string, a STRTABLE text and a
 * fixed number, then calls Print(true) on it straight away.
 */
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Print;

namespace Alritec.Fwkp.Xtsz.Entry
{
    public sealed class JDCOldPrintSetEntry : AbstractCommand
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            IPrint InvoicePrint = FPModelPrint.Create("400020051358", STRTABLE.ZH_2791, 593803, true);
            InvoicePrint.Print(true);
        }
    }
}
