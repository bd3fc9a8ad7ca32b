/*
 * Holds one invoice volume's type code, start number, end number and count as strings, each
 * starting empty rather than null.
 */
using System;

namespace Alritec.Fwkp.Fplygl.GeneralStructure
{
    public class WebApplySingleVolumeInfo
    {
        public String typeCode;
        public String startNum;
        public String endNum;
        public String count;

       public WebApplySingleVolumeInfo()
        {
            typeCode = String.Empty;
            startNum = String.Empty;
            endNum = String.Empty;
            count = String.Empty;
        }
    }
}
