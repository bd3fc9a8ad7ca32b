using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 补录商品编码：列出发票的商品行，为没有税收分类编码的行填写编码（与商品编号），确定后写入
    /// 发票；每行都有编码才能确定。onlyFirst 时只补第一行（其余行随它开具）
    /// </summary>
    public class Add_SPFLBM : BaseForm
    {
        private readonly BusinessObject.Invoice invoice;
        private readonly DataGridView grid = new DataGridView { Name = "grid", Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };

        public Add_SPFLBM(BusinessObject.Invoice invoice, bool onlyFirst)
        {
            this.invoice = invoice;
            Text = "补录商品编码";
            ClientSize = new Size(560, 300);
            StartPosition = FormStartPosition.CenterScreen;
            grid.Columns.Add("SPMC", "商品名称");
            grid.Columns.Add("FLBM", "税收分类编码");
            grid.Columns.Add("SPBH", "商品编号");
            grid.Columns[0].ReadOnly = true;
            int count = onlyFirst ? System.Math.Min(1, invoice.GetSpxxs().Count) : invoice.GetSpxxs().Count;
            for (int i = 0; i < count; i++)
            {
                var sp = invoice.GetSpxx(i);
                grid.Rows.Add(sp[InvoiceItemField.SPMC], sp[InvoiceItemField.FLBM], sp[InvoiceItemField.SPBH]);
            }
            Button ok = new Button { Name = "ok", Text = "确定", Dock = DockStyle.Bottom };
            ok.Click += (sender, e) => Save();
            Controls.Add(grid);
            Controls.Add(ok);
        }

        private void Save()
        {
            grid.EndEdit();
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (string.IsNullOrEmpty(row.Cells[1].Value as string))
                {
                    MessageManager.ShowMsgBox("商品编码不能为空", new string[] { (row.Index + 1).ToString() });
                    return;
                }
            }
            foreach (DataGridViewRow row in grid.Rows)
            {
                invoice.SetFlbm(row.Index, (string)row.Cells[1].Value);
                invoice.SetSpbh(row.Index, row.Cells[2].Value as string ?? "");
            }
            DialogResult = DialogResult.OK;
        }
    }
}
