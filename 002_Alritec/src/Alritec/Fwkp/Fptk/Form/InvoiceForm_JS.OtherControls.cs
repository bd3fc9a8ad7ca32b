using System.Windows.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 卷票窗口的其余控件：InitializeControls 取得而未声明的，以及其他各部分使用而没有哪一部分取得的
    /// （按名称从版式取得）
    /// </summary>
    public partial class InvoiceForm_JS
    {
        private ToolStripButton toolButton2;

        private ToolStripButton hiddenToolItem => _xmlComponentLoader.GetControlByName<ToolStripButton>("hiddenToolItem");
        private ToolStripButton visibleToolItem => _xmlComponentLoader.GetControlByName<ToolStripButton>("visibleToolItem");
        private ToolStripButton maPBbebs9F => _xmlComponentLoader.GetControlByName<ToolStripButton>("maPBbebs9F");
    }
}
