using System.Collections.Generic;
using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>旧版机动车销售统一发票：与新版窗口相同，只是版式不同</summary>
    public class JDCInvoiceForm_old : JDCInvoiceForm_new
    {
        internal JDCInvoiceForm_old(InvoiceType2 fplx, string fpdm, string fphm) : base(fplx, fpdm, fphm)
        {
        }

        internal JDCInvoiceForm_old(bool flag, int index, List<string[]> data) : base(flag, index, data)
        {
        }

        protected override string LayoutPath => "XML/JDCInvoice_old.xml";
    }
}
