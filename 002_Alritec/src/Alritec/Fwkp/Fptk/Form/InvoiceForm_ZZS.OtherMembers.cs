using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 专普票窗口的其余成员：InitializeControls 取得而未声明的控件，其他各部分使用而没有哪一部分取得的
    /// 控件（按名称从版式取得），以及提示信息与签名文件中的标记
    /// </summary>
    public partial class InvoiceForm_ZZS
    {
        private const string INFO_LOADDJFAIL = "导入单据失败";
        private const string INFO_CANTCHAE = "该发票不能开具差额";
        private const string INFO_DECLARE_FORMAT = "单据格式不正确";
        private const string INFO_NOT_KUCUN = "没有可用的发票库存";
        private const string SI_NULL = "";
        private const string TAXCODE_MARK = "<TAXNO>";
        private const string NAME_MARK = "<QYMC:>";
        private const string LINE_MARK = "<LINE>";
        private const string MIWEN = "<MIWEN>";
        private const string TAXCODE_LABEL = "纳税人识别号：";
        private const string NAME_LABEL = "企业名称：";

        private AlritecCMB zyfpTypeCombo;
        private ToolStripMenuItem historyDataMenuItem;
        private ToolStripButton smartBillButton;
        private ToolStripButton redButton;
        private AlritecLBL numberLabel;
        private AlritecLBL remarkInfoLabel;

        /// <summary>特殊发票复选框是否选中</summary>
        private bool Dyts6rqrBT;

        private AlritecCMB comboBox_ZyfpSpLx => _xmlComponentLoader.GetControlByName<AlritecCMB>("comboBox_ZyfpSpLx");
        private ToolStripButton button5 => _xmlComponentLoader.GetControlByName<ToolStripButton>("button5");
        private ToolStripButton syncGfxxButton => _xmlComponentLoader.GetControlByName<ToolStripButton>("syncGfxxButton");
        private AlritecLBL lbl_kprq => _xmlComponentLoader.GetControlByName<AlritecLBL>("lbl_kprq");
    }
}
