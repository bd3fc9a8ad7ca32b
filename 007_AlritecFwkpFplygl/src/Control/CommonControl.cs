/*
 * Shared settings of the online application windows. GetSpecailTax gives the code of the card's
 * tax office (the code part of the card's ZGJGDMMC): a link.xml naming that code marks the tax
 * office's own administrator.
 */
using Alritec.Framework.Plugin.Core;

namespace Alritec.Fwkp.Fplygl.Control
{
    public class CommonControl
    {
        private static readonly CommonControl instance = new CommonControl();

        public static CommonControl Instance()
        {
            return instance;
        }

        public string GetSpecailTax()
        {
            return TaxCardFactory.CreateTaxCard().SQInfo.ZGJGDMMC.Split(',')[0];
        }
    }
}
