/*
 * Lets the user pick from roll or ordinary invoices: the device's current invoice code for that
 * kind is read first, and on failure its error is shown and the dialog skipped. The one-element
 * result is true only when the JSFPJSelect dialog returns OK; other kinds, a wrong argument count
 * or a device error give false.
 */
using Alritec.Fwkp.BusinessObject;
using System;
using System.Runtime.CompilerServices;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fptk.Form;

namespace Invoice.Selection
{
    internal sealed class InvoiceSelectionService : Alritec.Framework.Plugin.Core.Service.AbstractService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override object[] doService(object[] obj)
        {
            Object[] arrObj = new object[1];
            arrObj[0] = false;

            if (obj.Length != 1) return arrObj;

            InvoiceType2 fplx = Alritec.Fwkp.BusinessObject.Invoice.ParseFPLX(obj[0].ToString());
            // Ordinary invoices query the device as common; only roll invoices switch to
            // volticket.
            InvoiceType fpzl = InvoiceType.common;
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            if (fplx == InvoiceType2.JSFP || fplx == InvoiceType2.PTFP)
            {
                if (fplx == InvoiceType2.JSFP) fpzl = InvoiceType.volticket;
                taxCard.GetCurrentInvCode(fpzl);
                if (taxCard.RetCode != 0)
                {
                    MessageManager.ShowMsgBox(taxCard.ErrCode);
                    arrObj[0] = false;
                    return arrObj;
                }

                using (JSFPJSelect form = new JSFPJSelect(fplx))
                {
                    if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        arrObj[0] = true;
                    }
                }
            }
            return arrObj;
        }
    }
}
