/*
 * Lists the medium volumes the card refused to read (type, code, first number, count), with an OK
 * button.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.FTaxBase;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Form.Commonly
{
    public class InvErrMsg : DockForm
    {
        private readonly DataGridView grid;

        public InvErrMsg()
        {
            Name = "InvErrMsg";
            Text = "未读入的发票";
            ClientSize = new Size(560, 260);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            grid = new DataGridView { Name = "dgv_InvErr", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            Button ok = new Button { Name = "btn_OK", Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(grid);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public void InsertData(List<NoReadInvStock> volumes)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "发票种类", "发票代码", "起始号码", "份数" })
            {
                table.Columns.Add(column);
            }
            foreach (NoReadInvStock volume in volumes)
            {
                table.Rows.Add(InvoiceHelper.GetInvTypeName(volume.InvType), volume.TypeCode, volume.HeadCode.ToString().PadLeft(8, '0'), volume.Number.ToString());
            }
            grid.DataSource = table;
        }
    }
}
