using Alritec.Framework.MainForm;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>货运发票窗口的其余成员</summary>
    public partial class HYInvoiceForm
    {
        /// <summary>导入单据的销方税号：有时开具后记下该单据已开（导入时没有取得，保持为空）</summary>
        private string r1WcVCEReg = "";

        private AlritecLBL readOnlyHint => componentLoader.GetControlByName<AlritecLBL>("readOnlyHint");

        /// <summary>取不到可用的发票号码：请主程序上传已开发票（并删除空白票信息）</summary>
        private void OnInvoiceNumberUnavailable()
        {
            FormMain.CallUpload();
        }

        /// <summary>商品行的增、复制、删菜单是否可用（查看发票时不可用）</summary>
        private void PrintEtcItem(bool editable)
        {
            AddItemMenu.Visible = editable;
            CopyItemMenu.Visible = editable;
            DeleteItemMenu.Visible = editable;
        }
    }
}
