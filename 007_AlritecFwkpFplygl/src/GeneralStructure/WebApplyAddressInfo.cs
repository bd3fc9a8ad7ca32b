/*
 * Carries the delivery details for a web application: receiver, postcode, address, landline,
 * cellphone, memo and an isSyn flag. The strings start empty and isSyn starts false.
 */
using System;

namespace Alritec.Fwkp.Fplygl.GeneralStructure
{
    public class WebApplyAddressInfo
    {
        public String receiverName;
        public String postcode;
        public String address;
        public String landline;
        public String cellphone;
        public String memo;
        public Boolean isSyn;

        public WebApplyAddressInfo()
        {
            receiverName = String.Empty;
            postcode = String.Empty;
            address = String.Empty;
            landline = String.Empty;
            cellphone = String.Empty;
            memo = String.Empty;
            isSyn = false;
        }
    }
}
