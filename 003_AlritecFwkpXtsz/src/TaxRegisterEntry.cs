/*
 * A command that creates a new TaxRegisterForm and calls Register on it. SetValid reports whether
 * the tax card created by TaxCardFactory is in CTAX_CARD_FPKJ mode.
 */
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Xtsz.Forms;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Xtsz
{
    public sealed class TaxRegisterEntry : AbstractCommand
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            TaxRegisterForm frm = new TaxRegisterForm();
            frm.Register();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool SetValid()
        {
            TaxCard taxcard = TaxCardFactory.CreateTaxCard();
            // A fresh tax card is created on every call. The method returns true only for
            // CTAX_CARD_FPKJ, and every other mode yields false.
            return (taxcard.TaxMode == CTaxCardMode.CTAX_CARD_FPKJ);
        }
    }
}
