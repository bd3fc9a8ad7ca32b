using Alritec.Fwkp.Fptk.Form;

namespace Alritec.Fwkp.Fptk.Entry
{
    /// <summary>普通发票填开：其他入口据此判断普通发票窗口是否正在开具</summary>
    public class CommonInvEntry
    {
        internal static InvoiceForm_ZZS sGkqobClZc;
    }
}
