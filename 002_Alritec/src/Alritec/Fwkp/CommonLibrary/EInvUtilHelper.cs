using System;
using System.Linq;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.CommonLibrary
{
    public static class EInvUtilHelper
    {
        /// <summary>金税卡上有这一种类（其值为卡的种类代码）的授权</summary>
        public static bool VerifyedArrive(TaxCard taxCard, Enum kind)
        {
            int code = Convert.ToInt32(kind);
            return taxCard.SQInfo.PZSQType.Any(k => (int)k.invType == code);
        }
    }
}
