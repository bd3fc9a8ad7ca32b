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

        /// <summary>种类、类型、税率值与显示文字都相同的两项相同（下拉框据此查找一个税率是否在列）</summary>
        public override bool Equals(object obj)
        {
            SLV other = obj as SLV;
            return other != null && other.Fplx == Fplx && other.Zyfplx == Zyfplx && other.DataValue == DataValue && other.ShowValue == ShowValue;
        }

        public override int GetHashCode()
        {
            return (DataValue ?? "").GetHashCode();
        }
    }
}
