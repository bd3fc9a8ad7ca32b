/*
 * Plain data holders, with no behaviour, for one tax-agent invoice entry and the original invoice
 * code and number pairs it lists.
 */
using System.Collections.Generic;
using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Form
{
    public class TaxAgentInvoice
    {
        public InvoiceInfo fpxx;

        public int index;

        public string InvoiceType;

        public string VoidFlag;

        public string BuyerName;

        public string TaxpayerId;

        public string IsIssued;

        /// <summary>
        /// Each entry pairs one original invoice code with its number.
        /// </summary>
        public List<OriginalInvoiceCode> ykfpDmHms;
       
    }
    public class OriginalInvoiceCode
    {
        public string InvoiceNumber;
        public string InvoiceCode;
       
    }
}
