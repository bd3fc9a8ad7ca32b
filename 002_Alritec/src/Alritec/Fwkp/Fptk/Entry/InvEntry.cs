/*
 * Menu command whose only shown behaviour is visibility: it is offered when the tax card runs in
 * CTM_DZFP mode.
 */
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Fptk.Entry
{

    #region 电子发票纸质发票开具
    public class InvEntry : AbstractCommand
    {
        protected override bool SetValid()
        {
            TaxCard oTaxCard = TaxCardFactory.CreateTaxCard();
            bool bVisible = (oTaxCard.TaxMode == CTaxCardMode.CTM_DZFP);
            return bVisible;
        }
    }
    #endregion
}
