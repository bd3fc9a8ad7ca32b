/*
 * Loads the invoice volume list from the tax card instance into the csdg_Stock grid, and rebuilds
 * the grid when a query selection changes. FlushGridData fetches the list, and if RetCode is
 * positive it closes the form; otherwise it hands the list to InsertData. InsertData keeps volumes
 * whose Status is not '0' and whose Number is positive, then passes the earliest purchase year to
 * InitializeQueryComponents. QueryIndexChanged fetches the list again and keeps only rows whose
 * type name, year and month pass the base matchers. Both paths store the list in _ListModel and
 * build rows on the CreateTableHeader columns.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using InvoiceVolume.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fplygl.Form.Abstract
{
    /// <summary>
    /// Overrides the StockList hooks that load, check, filter and label the volume list.
    /// </summary>
    public class WebExtensionStockList : Alritec.Fwkp.Fplygl.Form.Abstract.StockList
    {
        /// <summary>
        /// Stays null until InitializeComponent creates the container, and Dispose releases it only
        /// when it exists.
        /// </summary>
        private IContainer components = null;
        private ILog log;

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
            this.components = new Container();
            base.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "发票资源";
        }

        public WebExtensionStockList()
        {
            this.components = null;
            // The logger is bound to this type, so both catch blocks below log under its name.
            this.log = LogUtil.GetLogger<Form.Abstract.WebExtensionStockList>();
            this.InitializeComponent();
        }

        protected override void FlushGridData()
        {
            this._ListModel = base.TaxCardInstance.GetInvStock();
            // Any positive RetCode counts as failure: the ErrCode text is shown and the form
            // closes without touching the grid. Zero or a negative value goes on to InsertData.
            if (0 < base.TaxCardInstance.RetCode)
            {
                MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                base.Close();
            }
            else
            {
                this.InsertData(this._ListModel);
            }
        }

        protected override bool CheckEmpty(List<InvVolumeApp> ListModel)
        {
            // A null list and an empty list are handled alike. A message box is shown, and false
            // makes InsertData return after clearing the grid, so the grid stays empty.
            if ((ListModel == null) || (ListModel.Count <= 0))
            {
                MessageManager.ShowMsgBox("\x4ebd\x7968\x8d44\x6e90\x5217\x8868\x4e3a\x7a7a\xff01");
                return false;
            }
            return true;
        }

        protected override void QueryIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Selection changes raised while queryInitialized is false do nothing, so they do
                // not query the device.
                if (!base.queryInitialized)
                {
                    return;
                }
                this._ListModel = base.TaxCardInstance.GetInvStock();
                if (0 < base.TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(base.TaxCardInstance.ErrCode);
                    base.Close();
                }
                else
                {
                    // The old rows are cleared before the new table is built. The cast assumes the
                    // grid's DataSource holds a DataTable.
                    if (null != this.csdg_Stock.DataSource)
                    {
                        ((DataTable)this.csdg_Stock.DataSource).Clear();
                    }
                    DataTable table = base.CreateTableHeader();
                    // volumeIndex always equals i once an iteration ends: skipped rows bump it before
                    // continue, and all other paths bump it at the bottom. The "id" column
                    // therefore holds the volume's index in _ListModel.
                    int volumeIndex = 0;
                    for (int i = 0; i < this._ListModel.Count; i++)
                    {
                        // Volumes with InvType 11 never get a row, but they still advance volumeIndex.
                        if (11 != this._ListModel[i].InvType)
                        {
                            DataRow row = table.NewRow();
                            string typeName = InvoiceHelper.GetInvTypeName(this._ListModel[i].InvType);
                            // The type filter compares the display name from GetInvTypeName, not
                            // the numeric type.
                            if (base.InvTypeMatched(typeName))
                            {
                                row["invType"] = typeName;
                            }
                            else
                            {
                                volumeIndex = volumeIndex + 1;
                                continue;
                            }
                            DateTime buyDate = this._ListModel[i].BuyDate;
                            // Year and month are matched as plain number strings, with no leading
                            // zero. For example, a purchase in March 2019 is tested as "2019" and
                            // "3".
                            if (base.InvYearMatched(buyDate.Year.ToString()) && base.InvMonthMatched(buyDate.Month.ToString()))
                            {
                                row["date"] = buyDate.ToString("d");
                            }
                            else
                            {
                                volumeIndex = volumeIndex + 1;
                                continue;
                            }
                            row["limit"] = GetInvUpLimit(typeName);
                            row["id"] = Convert.ToString(volumeIndex);
                            row["Code"] = this._ListModel[i].TypeCode;
                            row["region"] = InvoiceHelper.GetRegionPrefix(this._ListModel[i], regionDict);
                            row["HeadCode"] = InvoiceHelper.FormatCodeNumber(this._ListModel[i].HeadCode);
                            row["Number"] = Convert.ToString(this._ListModel[i].Number);
                            // EndCode is the last number in the volume. For example, HeadCode 100
                            // with Number 25 gives 100 + 25 - 1 = 124, padded to "00000124".
                            row["EndCode"] = ((this._ListModel[i].HeadCode + this._ListModel[i].Number) - 1).ToString().PadLeft(8, '0');
                            row["BuyNumber"] = this._ListModel[i].BuyNumber.ToString();
                            table.Rows.Add(row);
                        }
                        volumeIndex = volumeIndex + 1;
                    }
                    this.csdg_Stock.DataSource = table;
                }
            }
            catch (BaseException exception)
            {
                // The error is logged and passed to ExceptionHandler. The form stays open, and the
                // grid keeps whatever was assigned before the failure.
                this.log.Error(exception.Message);
                ExceptionHandler.HandleError(exception);
            }
            catch (Exception exception2)
            {
                this.log.Error(exception2.Message);
                ExceptionHandler.HandleError(exception2);
            }
        }

        protected override void InitializeQueryInvType()
        {
            this.tool_cmb_InvType.Items.Clear();
            // The entries are added in a fixed order, and index 0 is selected so the combo starts
            // with a defined choice.
            this.tool_cmb_InvType.Items.Add("\x5168\x90e8");
            this.tool_cmb_InvType.Items.Add("\x4e13\x7968");
            this.tool_cmb_InvType.Items.Add("\x666e\x7968");
            this.tool_cmb_InvType.Items.Add("\x5377\x7968");
            this.tool_cmb_InvType.Items.Add("\x4e8c\x624b\x8f66");
            this.tool_cmb_InvType.Items.Add("\x673a\x52a8\x8f66");
            this.tool_cmb_InvType.SelectedIndex = 0;
        }

        protected override void InsertData(List<InvVolumeApp> ListModel)
        {
            try
            {
                // Starts at int.MaxValue so the first shown volume's year always replaces it. If
                // no row qualifies, it reaches InitializeQueryComponents unchanged.
                int minYear = int.MaxValue;
                if (null != this.csdg_Stock.DataSource)
                {
                    ((DataTable)this.csdg_Stock.DataSource).Clear();
                }
                if (!this.CheckEmpty(ListModel))
                {
                    return;
                }
                DataTable table = base.CreateTableHeader();
                int volumeIndex = 0;
                for (int i = 0; i < ListModel.Count; i++)
                {
                    if (11 != ListModel[i].InvType)
                    {
                        int invSum = ListModel[i].Number;
                        // A volume with Status '0' or a Number of zero or less is left out. Only
                        // the rows that are shown take part in the minimum year.
                        if (('0' != ListModel[i].Status) && (invSum > 0))
                        {
                            DataRow row = table.NewRow();
                            string typeName = InvoiceHelper.GetInvTypeName(ListModel[i].InvType);
                            row["invType"] = typeName;
                            row["limit"] = GetInvUpLimit(typeName);
                            row["id"] = Convert.ToString(volumeIndex);
                            row["Code"] = ListModel[i].TypeCode;
                            row["region"] = InvoiceHelper.GetRegionPrefix(ListModel[i], regionDict);
                            row["HeadCode"] = InvoiceHelper.FormatCodeNumber(ListModel[i].HeadCode);
                            row["Number"] = Convert.ToString(invSum);
                            row["EndCode"] = ((ListModel[i].HeadCode + ListModel[i].Number) - 1).ToString().PadLeft(8, '0');
                            row["date"] = ListModel[i].BuyDate.ToString("d");
                            row["BuyNumber"] = ListModel[i].BuyNumber.ToString();
                            if (ListModel[i].BuyDate.Year < minYear)
                            {
                                minYear = ListModel[i].BuyDate.Year;
                            }
                            table.Rows.Add(row);
                        }
                    }
                    // volumeIndex advances for every list entry, kept or not, so the "id" again matches
                    // the list index.
                    volumeIndex = volumeIndex + 1;
                }
                this.csdg_Stock.DataSource = table;
                // The year filter is set up from the earliest purchase year among the rows shown.
                InitializeQueryComponents(minYear);
            }
            catch (BaseException exception)
            {
                this.log.Error(exception.Message);
                ExceptionHandler.HandleError(exception);
            }
            catch (Exception exception2)
            {
                this.log.Error(exception2.Message);
                ExceptionHandler.HandleError(exception2);
            }
        }
    }
}
