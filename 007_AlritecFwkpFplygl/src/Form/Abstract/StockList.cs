/*
 * The stock list the volume windows share: a toolbar with the invoice type, year and month
 * filters and the Choose and Return buttons (hidden until a window shows them), and a grid of the
 * card's volumes. FormAction reads the region names, fills the type filter and loads the grid
 * through FlushGridData. The base InsertData and QueryIndexChanged list every volume with invoices
 * left in the columns SelectedAttr (its index in the card's list), InvType, InvCode, InvArea,
 * StartNo, Counts, BuyDate, BuyNumber, EndNo and UpLimit; the extension windows override them
 * with the CreateTableHeader columns. A filter change is ignored until InitializeQueryComponents
 * has filled the year and month filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using InvoiceVolume.Utilities;
using log4net;

namespace Alritec.Fwkp.Fplygl.Form.Abstract
{
    public class StockList : DockForm
    {
        private const string All = "全部";

        protected List<InvVolumeApp> _ListModel = new List<InvVolumeApp>();
        protected CustomStyleDataGrid csdg_Stock;
        protected ToolStripComboBox tool_cmb_InvType;
        protected ToolStripComboBox tool_cmb_Year;
        protected ToolStripComboBox tool_cmb_Month;
        protected ToolStripButton tool_Choose;
        protected ToolStripButton tool_Return;

        /// <summary>The cells of the row a window acts on.</summary>
        protected List<object> SelectedItems = new List<object>();

        /// <summary>The title of the printed list.</summary>
        protected string strDaYinTitle = string.Empty;

        /// <summary>Region code to region name (InvoiceHelper.QuerySettings); null when it could not be read.</summary>
        protected Dictionary<string, object> regionDict;

        protected bool queryInitialized;

        private readonly ILog logger = LogUtil.GetLogger<StockList>();

        public StockList()
        {
            ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top };
            tool_cmb_InvType = new ToolStripComboBox { Name = "tool_cmb_InvType", DropDownStyle = ComboBoxStyle.DropDownList };
            tool_cmb_Year = new ToolStripComboBox { Name = "tool_cmb_Year", DropDownStyle = ComboBoxStyle.DropDownList };
            tool_cmb_Month = new ToolStripComboBox { Name = "tool_cmb_Month", DropDownStyle = ComboBoxStyle.DropDownList };
            tool_Choose = new ToolStripButton { Name = "tool_Choose", Text = "选择", Visible = false };
            tool_Return = new ToolStripButton { Name = "tool_Return", Text = "退回", Visible = false };
            toolStrip.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripLabel("发票种类"), tool_cmb_InvType, new ToolStripLabel("年份"), tool_cmb_Year,
                new ToolStripLabel("月份"), tool_cmb_Month, new ToolStripSeparator(), tool_Choose, tool_Return
            });
            csdg_Stock = new CustomStyleDataGrid
            {
                Name = "csdg_Stock",
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
            };
            foreach (ToolStripComboBox filter in new[] { tool_cmb_InvType, tool_cmb_Year, tool_cmb_Month })
            {
                filter.SelectedIndexChanged += (sender, e) => QueryIndexChanged(sender, e);
            }
            ClientSize = new Size(900, 480);
            Controls.Add(csdg_Stock);
            Controls.Add(toolStrip);
        }

        /// <summary>Loads the window: region names, type filter, the card's volumes.</summary>
        public void FormAction()
        {
            queryInitialized = false;
            regionDict = InvoiceHelper.QuerySettings();
            InitializeQueryInvType();
            FlushGridData();
        }

        protected virtual void FlushGridData()
        {
            _ListModel = TaxCardInstance.GetInvStock();
            if (0 < TaxCardInstance.RetCode)
            {
                MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                Close();
                return;
            }
            InsertData(_ListModel);
        }

        protected virtual bool CheckEmpty(List<InvVolumeApp> ListModel)
        {
            if (ListModel == null || ListModel.Count <= 0)
            {
                MessageManager.ShowMsgBox("发票库存为空！");
                return false;
            }
            return true;
        }

        protected virtual void InsertData(List<InvVolumeApp> ListModel)
        {
            try
            {
                if (null != csdg_Stock.DataSource)
                {
                    ((DataTable)csdg_Stock.DataSource).Clear();
                }
                if (!CheckEmpty(ListModel))
                {
                    return;
                }
                csdg_Stock.DataSource = StockTable(ListModel, false);
                InitializeQueryComponents(ListModel.Where(v => v.Number > 0).Select(v => v.BuyDate.Year).DefaultIfEmpty(int.MaxValue).Min());
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        protected virtual void QueryIndexChanged(object sender, EventArgs e)
        {
            if (!queryInitialized)
            {
                return;
            }
            try
            {
                _ListModel = TaxCardInstance.GetInvStock();
                if (0 < TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    Close();
                    return;
                }
                csdg_Stock.DataSource = StockTable(_ListModel, true);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>The type filter: all, then each kind on the card by its type name.</summary>
        protected virtual void InitializeQueryInvType()
        {
            tool_cmb_InvType.Items.Clear();
            tool_cmb_InvType.Items.Add(All);
            foreach (InvTypeInfo kind in TaxCardInstance.StateInfo.InvTypeInfo)
            {
                tool_cmb_InvType.Items.Add(InvoiceHelper.GetInvTypeName(kind.InvType));
            }
            tool_cmb_InvType.SelectedIndex = 0;
        }

        /// <summary>The columns of the extension windows' stock table.</summary>
        protected DataTable CreateTableHeader()
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "id", "invType", "limit", "Code", "region", "HeadCode", "Number", "EndCode", "date", "BuyNumber" })
            {
                table.Columns.Add(column);
            }
            return table;
        }

        protected bool InvTypeMatched(string invTypeName) => Matched(tool_cmb_InvType, invTypeName);

        protected bool InvYearMatched(string year) => Matched(tool_cmb_Year, year);

        protected bool InvMonthMatched(string month) => Matched(tool_cmb_Month, month);

        /// <summary>The highest amount of one invoice of the type the card allows.</summary>
        protected string GetInvUpLimit(string invTypeName)
        {
            InvSQInfo sqInfo = new InvSQInfo { PZSQType = TaxCardInstance.SQInfo.PZSQType };
            return InvoiceHelper.GetAmountLimit(sqInfo, invTypeName).ToString("0.00");
        }

        /// <summary>Fills the year filter from the earliest purchase year to the card's year and the month filter; filter changes count from now on.</summary>
        protected void InitializeQueryComponents(int minYear)
        {
            queryInitialized = false;
            tool_cmb_Year.Items.Clear();
            tool_cmb_Year.Items.Add(All);
            for (int year = minYear; year <= TaxCardInstance.GetCardClock().Year; year++)
            {
                tool_cmb_Year.Items.Add(year.ToString());
            }
            tool_cmb_Month.Items.Clear();
            tool_cmb_Month.Items.Add(All);
            for (int month = 1; month <= 12; month++)
            {
                tool_cmb_Month.Items.Add(month.ToString());
            }
            tool_cmb_Year.SelectedIndex = 0;
            tool_cmb_Month.SelectedIndex = 0;
            queryInitialized = true;
        }

        private static bool Matched(ToolStripComboBox filter, string value) => filter.SelectedIndex <= 0 || filter.Text == value;

        /// <summary>The volumes with invoices left, the filters applied when asked.</summary>
        private DataTable StockTable(List<InvVolumeApp> ListModel, bool filtered)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "SelectedAttr", "InvType", "InvCode", "InvArea", "StartNo", "Counts", "BuyDate", "BuyNumber", "EndNo", "UpLimit" })
            {
                table.Columns.Add(column);
            }
            for (int i = 0; i < ListModel.Count; i++)
            {
                InvVolumeApp volume = ListModel[i];
                string typeName = InvoiceHelper.GetInvTypeName(volume.InvType);
                if (volume.Number <= 0 || '0' == volume.Status
                    || (filtered && !(InvTypeMatched(typeName) && InvYearMatched(volume.BuyDate.Year.ToString()) && InvMonthMatched(volume.BuyDate.Month.ToString()))))
                {
                    continue;
                }
                table.Rows.Add(i.ToString(), typeName, volume.TypeCode, InvoiceHelper.GetRegionPrefix(volume, regionDict),
                    volume.HeadCode.ToString().PadLeft(8, '0'), volume.Number.ToString(), volume.BuyDate.ToString("yyyy-MM-dd"),
                    volume.BuyNumber.ToString(), (volume.HeadCode + volume.Number - 1).ToString().PadLeft(8, '0'), GetInvUpLimit(typeName));
            }
            return table;
        }
    }
}
