using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.BusinessObject;
using App.InvoiceServices;
using App.Invoicing;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 手工导入：从导入文件的单据（DjfpList）中选一张开票（Djfp）；选中红字单据时同时查出它所冲的
    /// 蓝字发票（blueFpxx）。mode 1 时只列红字单据
    /// </summary>
    public class ManualImport : BaseForm
    {
        /// <summary>最近选中的红字单据所冲的蓝字发票；没有时为 null</summary>
        public static InvoiceInfo blueFpxx;

        public List<DeclarationRecord> DjfpList { get; } = new List<DeclarationRecord>();
        public List<DeclarationRecord> AllDjfpList { get; } = new List<DeclarationRecord>();
        public DeclarationRecord Djfp { get; private set; }

        private readonly InvoiceType2 fplx;
        private readonly int mode;
        private readonly ListBox list = new ListBox { Name = "djList", Dock = DockStyle.Fill };

        public ManualImport(InvoiceType2 fplx, int mode)
        {
            this.fplx = fplx;
            this.mode = mode;
            Text = "选择单据";
            ClientSize = new Size(360, 300);
            StartPosition = FormStartPosition.CenterScreen;
            Button ok = new Button { Name = "ok", Text = "确定", Dock = DockStyle.Bottom };
            ok.Click += (sender, e) => Pick(list.SelectedItem as DeclarationRecord);
            list.DoubleClick += (sender, e) => Pick(list.SelectedItem as DeclarationRecord);
            Controls.Add(list);
            Controls.Add(ok);
            Load += (sender, e) =>
            {
                foreach (DeclarationRecord record in DjfpList)
                {
                    if (mode != 1 || (record.Fpxx != null && record.Fpxx.isRed))
                    {
                        list.Items.Add(record);
                    }
                }
                if (list.Items.Count > 0)
                {
                    list.SelectedIndex = 0;
                }
            };
        }

        private void Pick(DeclarationRecord record)
        {
            if (record == null)
            {
                return;
            }
            Djfp = record;
            blueFpxx = null;
            int number;
            if (record.Fpxx != null && record.Fpxx.isRed && int.TryParse(record.Fpxx.blueFphm, out number))
            {
                IInvoiceService invoiceService = new InvoiceDataMapper();
                blueFpxx = invoiceService.QueryInvoice(fplx, record.Fpxx.blueFpdm, number);
            }
            DialogResult = DialogResult.OK;
        }
    }
}
