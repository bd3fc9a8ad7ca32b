/*
 * Shows online invoice allocations in a read-only grid. The form is built from its XML layout, the
 * allocation list is copied row by row into an all-string DataTable, and that table is bound to
 * the grid. The order of allocList becomes the row order, and an empty list gives an empty grid.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    public partial class WebExtensionStatusQueryResult : DockForm
    {
        public WebExtensionStatusQueryResult(List<WebExtensionStatusInfo> allocList)
        {
            // This has to run first, because it looks up the grid from the XML loader; until then
            // dataGridViewExtensionQuery is null and binding would fail.
            InitializeCustomComponent();

            DataTable dt = InitDataGridViewData();

            // A null allocList throws here. Each of the eight fields is copied into the column of
            // the same name.
            foreach (WebExtensionStatusInfo addressEntity in allocList)
            {
                DataRow dr = dt.NewRow();
                dr["machineNum"] = addressEntity.machineNum;
                dr["typeName"] = addressEntity.typeName;
                dr["typeCode"] = addressEntity.typeCode;
                dr["startNum"] = addressEntity.startNum;
                dr["endNum"] = addressEntity.endNum;
                dr["count"] = addressEntity.count;
                dr["buyDate"] = addressEntity.buyDate;
                dr["allocStatus"] = addressEntity.allocStatus;

                dt.Rows.Add(dr);
            }

            dataGridViewExtensionQuery.DataSource = dt;
        }

        /// <summary>
        /// The column names are the same keys that InitializeCustomGridComponent uses to set fill
        /// weights, so renaming one here means renaming it there too. Every column is typed string,
        /// so count and buyDate show as text.
        /// </summary>
        private DataTable InitDataGridViewData()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("machineNum", typeof(string));
            dt.Columns.Add("typeName", typeof(string));
            dt.Columns.Add("typeCode", typeof(string));
            dt.Columns.Add("startNum", typeof(string));
            dt.Columns.Add("endNum", typeof(string));
            dt.Columns.Add("count", typeof(string));
            dt.Columns.Add("buyDate", typeof(string));
            dt.Columns.Add("allocStatus", typeof(string));

            return dt;
        }
    }
}
