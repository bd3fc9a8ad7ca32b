/*
 * Holds process-wide static values: a config file path and a print folder path under the DATAPATH
 * property, one shared TaxCard, and a log flag that starts false.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

namespace Alritec.Fwkp.Fplygl.Common
{
    public class ShareVariables
    {
        /// <summary>
        /// These static initializers run once, when the class is first used.
        /// </summary>
        public static string cofPath = Path.Combine(Alritec.Framework.Plugin.Core.Util.PropertyUtil.GetValue("DATAPATH"), "InvCheck.cof");
        public static string logPath = Path.Combine(Alritec.Framework.Plugin.Core.Util.PropertyUtil.GetValue("DATAPATH"), "PRINT");
        public static TaxCard staticTaxCardInstance = TaxCardFactory.CreateTaxCard();
        public static bool staticLogFlog = false;
    }
}
