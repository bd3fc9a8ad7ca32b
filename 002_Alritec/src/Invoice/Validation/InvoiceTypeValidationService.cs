/*
 * Reports whether an invoice was already issued: the number and kind name arrive as plugin
 * arguments, the kind is parsed into InvoiceType2, and InvoiceDataMapper answers the check.
 */
using Alritec.Fwkp.BusinessObject;
using App.InvoiceServices;
using App.Invoicing;
using System;
using System.Runtime.CompilerServices;

namespace Invoice.Validation
{
    internal sealed class InvoiceTypeValidationService : Alritec.Framework.Plugin.Core.Service.AbstractService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override object[] doService(object[] obj)
        {
            if (obj == null || obj.Length < 2)
            {
                return null;
            }
            string text = obj[0].ToString();
            Alritec.Fwkp.BusinessObject.InvoiceType2 fplx;
            // An unparseable kind returns null, as does a short argument array, so callers must
            // tell null apart from a false result.
            if (Enum.TryParse<Alritec.Fwkp.BusinessObject.InvoiceType2>(obj[1].ToString(), out fplx))
            {
                IInvoiceService invoiceService = new InvoiceDataMapper();
                bool flag = invoiceService.IsInvoiceIssued(text, fplx);
                object[] array = new object[1];
                array[0] = flag;
                return array;
            }
            return null;
        }
    }
}
