using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 电子发票窗口的其余成员：InitializeFormControls 取得而未声明的控件，其他各部分使用而没有哪一部分
    /// 取得的控件（按名称从版式取得），自动导入时开具一张单据，以及换用金税卡上的下一代码号码
    /// </summary>
    public partial class InvoiceForm_DZ
    {
        private AlritecPNL pnlTop;
        private ToolStripMenuItem btnPrintSetting;
        private ToolStripMenuItem btnUpload;
        private AlritecLBL lblTopValidDate;
        private AlritecLBL lblTopRemainInvoiceCount;
        private AlritecCMB cmbQDBZ;
        private AlritecLBL lblYfName;
        private AlritecMultiCombox cmbGFYHZH;

        private AlritecCMB chaeTypeCombo => _xmlComponentLoader.GetControlByName<AlritecCMB>("chaeTypeCombo");
        private AlritecLBL BaMacRJqD1 => _xmlComponentLoader.GetControlByName<AlritecLBL>("BaMacRJqD1");
        private AlritecLBL lblHJJE => _xmlComponentLoader.GetControlByName<AlritecLBL>("lblHJJE");

        /// <summary>
        /// 金税卡上本种类的当前代码号码开一张新的空白发票（原代码已用完时）；取不到时提示原因
        /// </summary>
        private void CreateInvoiceFromDevice()
        {
            string[] codes = invoiceService.CanIssue(_fpxx.Fplx) ? invoiceService.GetInvoiceCodes(_fpxx.Fplx) : null;
            if (codes == null)
            {
                MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                return;
            }
            _fpxx.Fpdm = codes[0];
            _fpxx.Fphm = codes[1];
            RefreshData(false);
        }

        /// <summary>
        /// 自动导入：窗口中已载入的单据由对账单开票接口开具（Interface_DZ.AutoImportDzfp：写卡、保存），
        /// 结果写入 AutoImport.resultMessage；开具成功时换用下一代码号码并告知导入窗口
        /// </summary>
        public void AutoImportDzfp(AutoImport impForm, DeclarationRecord djfp)
        {
            string fpdm = _fpxx.Fpdm, fphm = _fpxx.Fphm;
            string error = new Interface_DZ(_fpxx).AutoImportDzfp(djfp);
            string date = TaxCardInstance.TaxClock.ToString("yyyyMMdd");
            AutoImport.success = error == null;
            AutoImport.resultMessage = error == null ? string.Format("{0}    单据{1}开具成功  发票代码【{2}】 发票号码【{3}】", date, djfp.Djh, fpdm, fphm)
                : string.Format("{0}    单据{1}开具失败  {2}", date, djfp == null ? "" : djfp.Djh, error);
            if (error == null)
            {
                CreateInvoiceFromDevice();
                impForm.CurFpdm = _fpxx.Fpdm;
                impForm.CurFphm = _fpxx.Fphm;
            }
        }
    }
}
