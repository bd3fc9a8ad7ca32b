/*
 * Adds an allocation status string to the download amount data.
 */
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fplygl.GeneralStructure 
{
    public class WebExtensionStatusInfo : WebDownloadAmountInfo 
    {
        public string allocStatus; 
    }
}
