/*
 * Shows a list of download records in a read-only grid. The constructor builds the form, looks up
 * the grid inside the XML-loaded layout and styles it, then copies each record into a string-typed
 * DataTable and binds that table to the grid. The grid's columns are looked up by the same names
 * the table uses, so those names must match the layout's column names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Fwkp.Fplygl.Form.WebDownload
{
    public class WebDownloadQueryResult : DockForm
    {
        /// <summary>
        /// This stays null here, so Dispose skips it and only the base disposal runs.
        /// </summary>
        private IContainer components = null;
        protected XmlComponentLoader xmlComponentLoader1;
        private CustomStyleDataGrid dataGridList;

        #region Constructor Method

        public WebDownloadQueryResult(List<WebDownloadAmountInfo> downList)
        {
            // InitializeComponent must come first, because it creates xmlComponentLoader1, which
            // InitUI uses to find the grid.
            this.InitializeComponent();
            this.InitUI();
            DataTable tb = this.CreateTable();
            DataRow row;
            // An empty list leaves a table with columns but no rows; a null list throws.
            foreach(WebDownloadAmountInfo info in downList)
            {
                row = tb.NewRow();
                row["机器"] = info.machineNum;
                row["票种"] = info.typeName;
                row["代码"] = info.typeCode;
                row["开始号码"] = info.startNum;
                row["结束号码"] = info.endNum;
                row["数量"] = info.count;
                row["购票日期"] = info.buyDate;
                tb.Rows.Add(row);
            }
            // Binding comes after styling, so the fill weights are set on columns that already
            // exist in the layout.
            this.dataGridList.DataSource = tb;
        }

        #endregion

        #region Member Method

        private void InitUI()
        {
            // The grid is taken from the loader's layout rather than created here, and
            // dataGridList stays null until this runs.
            this.dataGridList = this.xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>(Resources.StringTable.hNs1b1ABIH(11150));
            this.InitGridStyle();
        }

        private void InitGridStyle()
        {
            this.dataGridList.AllowUserToDeleteRows = false;
            // Fill mode shares the width by FillWeight; the weights add up to 100, so the type
            // column gets about 34%.
            this.dataGridList.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridList.ReadOnly = true;
            this.dataGridList.Columns["机器"].FillWeight = 5f;
            this.dataGridList.Columns["票种"].FillWeight = 34f;
            this.dataGridList.Columns["代码"].FillWeight = 17f;
            this.dataGridList.Columns["开始号码"].FillWeight = 11f;
            this.dataGridList.Columns["结束号码"].FillWeight = 11f;
            this.dataGridList.Columns["数量"].FillWeight = 8f;
            this.dataGridList.Columns["购票日期"].FillWeight = 14f;
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        private DataTable CreateTable()
        {
            // Every column is a string, so counts sort as text, e.g. "10" comes before "9".
            DataTable dt = new DataTable();
            dt.Columns.Add("机器", typeof(string));
            dt.Columns.Add("票种", typeof(string));
            dt.Columns.Add("代码", typeof(string));
            dt.Columns.Add("开始号码", typeof(string));
            dt.Columns.Add("结束号码", typeof(string));
            dt.Columns.Add("数量", typeof(string));
            dt.Columns.Add("购票日期", typeof(string));
            return dt;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = Resources.StringTable.hNs1b1ABIH(0);
            this.xmlComponentLoader1.Size = new Size(720, 390);
            this.xmlComponentLoader1.TabIndex = 5;
            this.xmlComponentLoader1.XMLPath = Resources.StringTable.hNs1b1ABIH(10804);
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(720, 390);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.Name = Resources.StringTable.hNs1b1ABIH(11096);
            this.TabText = Resources.StringTable.hNs1b1ABIH(11096);
            this.Text = Resources.StringTable.hNs1b1ABIH(11134);
            this.ResumeLayout(false);
        }
    }
}
