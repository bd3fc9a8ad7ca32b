/*
 * One online application as the service centre lists it: invoice type, type code and name, the
 * amount applied for, time and number of the application, its status and status text, time and
 * number of its handling, whether it was confirmed, and the volumes issued for it.
 */
using System;
using System.Collections.Generic;

namespace Alritec.Fwkp.Fplygl.GeneralStructure
{
    public class WebApplyVolumeSetInfo
    {
        public String invType = String.Empty;
        public String typeCode = String.Empty;
        public String typeName = String.Empty;
        public String applyAmount = String.Empty;
        public String applyTime = String.Empty;
        public String applyNum = String.Empty;
        public String applyStatus = String.Empty;
        public String applyStatusMsg = String.Empty;
        public String dealTime = String.Empty;
        public String dealNum = String.Empty;
        public Boolean isConfirmed;
        public List<WebApplySingleVolumeInfo> volumes = new List<WebApplySingleVolumeInfo>();
    }
}
