using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Common.Forms
{
    /// <summary>
    /// 税率下拉框的一项：适用的发票种类与专用发票类型、写入发票的税率值（DataValue，如 0.13）、
    /// 显示文字（ShowValue，如 13%）与说明
    /// </summary>
    public class SLV
    {
        public InvoiceType2 Fplx { get; private set; }
        public ZYFP_LX Zyfplx { get; private set; }
        public string DataValue { get; private set; }
        public string ShowValue { get; private set; }
        public string Description { get; private set; }

        public SLV(InvoiceType2 fplx, ZYFP_LX zyfplx, string dataValue, string showValue, string description)
        {
            Fplx = fplx;
            Zyfplx = zyfplx;
            DataValue = dataValue;
            ShowValue = showValue;
            Description = description;
        }

        public override string ToString()
        {
            return ShowValue;
        }
    }
}
