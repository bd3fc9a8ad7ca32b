/*
 * Lists invoice volumes after (or before) a volume operation: a title for the operation, a grid
 * and the answer buttons. Before a return, an extension download or a reclaim the dialog asks
 * (是/否: Yes/No); after any other operation it only tells (确定: OK). InsertInvVolume takes the
 * volumes themselves, or one row of a stock grid, whose columns it shows as they are.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Form.Commonly
{
    public class InvInfoMsg : DockForm
    {
        private readonly DataGridView grid;

        public InvInfoMsg(OperationType operation)
        {
            Name = "InvInfoMsg";
            Text = Title(operation);
            ClientSize = new Size(640, 300);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            grid = new DataGridView
            {
                Name = "dgv_InvInfo",
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            bool asks = operation == OperationType.mediumReturn || operation.ToString().EndsWith("Confirm");
            if (asks)
            {
                buttons.Controls.Add(new Button { Name = "btn_No", Text = "否", DialogResult = DialogResult.No });
                buttons.Controls.Add(new Button { Name = "btn_Yes", Text = "是", DialogResult = DialogResult.Yes });
            }
            else
            {
                buttons.Controls.Add(new Button { Name = "btn_OK", Text = "确定", DialogResult = DialogResult.OK });
            }
            Controls.Add(grid);
            Controls.Add(buttons);
        }

        public void InsertInvVolume(List<InvVolumeApp> volumes)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "发票种类", "发票代码", "起始号码", "终止号码", "份数" })
            {
                table.Columns.Add(column);
            }
            foreach (InvVolumeApp volume in volumes)
            {
                table.Rows.Add(InvoiceHelper.GetInvTypeName(volume.InvType), volume.TypeCode, volume.HeadCode.ToString().PadLeft(8, '0'),
                    (volume.HeadCode + volume.Number - 1).ToString().PadLeft(8, '0'), volume.Number.ToString());
            }
            grid.DataSource = table;
        }

        public void InsertInvVolume(DataGridViewRow row)
        {
            DataTable table = new DataTable();
            List<object> values = new List<object>();
            foreach (DataGridViewCell cell in row.Cells)
            {
                if (cell.OwningColumn.Visible)
                {
                    table.Columns.Add(cell.OwningColumn.Name).Caption = cell.OwningColumn.HeaderText;
                    values.Add(cell.Value);
                }
            }
            table.Rows.Add(values.ToArray());
            grid.DataSource = table;
        }

        private static string Title(OperationType operation)
        {
            switch (operation)
            {
                case OperationType.mediumRead:
                    return "读入发票信息";
                case OperationType.mediumReturn:
                    return "确认退回发票";
                case OperationType.mediumReclaim:
                    return "回收发票信息";
                case OperationType.mediumRevoke:
                    return "介质状态重置，收回发票信息";
                case OperationType.webDownload:
                    return "下载发票信息";
                case OperationType.webExtensionAllocate:
                    return "分配发票信息";
                case OperationType.webExtensionDownloadConfirm:
                    return "确认下载发票";
                case OperationType.webExtensionDownloadSuccess:
                    return "下载发票成功";
                case OperationType.webExtensionReturnConfirm:
                    return "确认退回发票";
                case OperationType.webExtensionReturnSuccess:
                    return "退回发票成功";
                case OperationType.webExtensionReclaimConfirm:
                    return "确认回收发票";
                case OperationType.webExtensionReclaimSuccess:
                    return "回收发票成功";
                default:
                    return "发票信息";
            }
        }
    }
}
