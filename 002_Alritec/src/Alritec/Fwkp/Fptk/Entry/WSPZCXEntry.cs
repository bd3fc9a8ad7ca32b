/*
 * Opens the WSPZCXForm query window through the base command. The command is enabled only when the
 * tax card from TaxCardFactory reports hard-disk mode.
 */
using Alritec.Fwkp.Fptk.Form;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using log4net;
using App.Invoicing;
using System.Runtime.CompilerServices;

namespace Alritec.Fwkp.Fptk.Entry
{
    public class WSPZCXEntry : AbstractCommand
    {
        private ILog logger = LogUtil.GetLogger<WSPZCXEntry>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            base.ShowForm<WSPZCXForm>(InvoiceType2.ZYFP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool SetValid()
        {
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            var fpcxxfForm_Check = new InvoiceDataMapper();
            // Validity rests only on TaxMode equalling TAX_CARD_MODE_HDISK; every other mode
            // returns false.
            bool retVal = taxCard.TaxMode == CTaxCardMode.TAX_CARD_MODE_HDISK;
            return retVal;
        }
    }
}
