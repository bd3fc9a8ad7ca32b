/*
 * The list of successful online applications the confirm and revoke windows share: a toolbar with
 * the Revoke button (hidden until a window shows it) and a grid with one row per application in
 * volumeList order: invType, BDH (the type code of its first volume), qshm (its first number),
 * fpzs (its count), applyNum, applyTime, dealTime and status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fplygl.GeneralStructure;

namespace Alritec.Fwkp.Fplygl.Form.Abstract
{
    public class WebApplySuccessList : DockForm
    {
        protected List<WebApplyVolumeSetInfo> volumeList = new List<WebApplyVolumeSetInfo>();
        protected CustomStyleDataGrid csdg_StatusVolume;
        protected ToolStripButton tool_Revoke;

        public WebApplySuccessList()
        {
            ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top };
            tool_Revoke = new ToolStripButton { Name = "tool_Revoke", Text = "冲红", Visible = false };
            tool_Revoke.Click += (sender, e) => tool_Revoke_Click(sender, e);
            toolStrip.Items.Add(tool_Revoke);
            csdg_StatusVolume = new CustomStyleDataGrid
            {
                Name = "csdg_StatusVolume",
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
            };
            ClientSize = new Size(800, 400);
            Controls.Add(csdg_StatusVolume);
            Controls.Add(toolStrip);
        }

        protected virtual void tool_Revoke_Click(object sender, EventArgs e)
        {
        }

        /// <summary>Fills volumeList with the applications the window lists.</summary>
        protected virtual void ShowListWithFilteredQuery()
        {
        }

        protected void BindData(List<WebApplyVolumeSetInfo> volumes)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "invType", "BDH", "qshm", "fpzs", "applyNum", "applyTime", "dealTime", "status" })
            {
                table.Columns.Add(column);
            }
            foreach (WebApplyVolumeSetInfo info in volumes)
            {
                WebApplySingleVolumeInfo first = info.volumes.Count > 0 ? info.volumes[0] : new WebApplySingleVolumeInfo { typeCode = info.typeCode, count = info.applyAmount };
                table.Rows.Add(info.invType, first.typeCode, first.startNum, first.count, info.applyNum, info.applyTime, info.dealTime, info.applyStatus + " " + info.applyStatusMsg);
            }
            csdg_StatusVolume.DataSource = table;
        }
    }
}
