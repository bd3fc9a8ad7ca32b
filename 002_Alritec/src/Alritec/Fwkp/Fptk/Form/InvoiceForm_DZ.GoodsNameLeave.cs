/*
 * Handles the goods-name cell losing focus in the invoice grid and fills that row's goods details.
 * When the row has no classification code, it looks the typed name up in the autocomplete source.
 * It then passes either the matched row's fields or the reply of the AfterGetSpmcPrice public
 * service to ApplyGoodsRow. isWM gates the whole lookup. FillComboBoxes takes a four-element array
 * and fills either the seller or the buyer combos, binding newline-separated lists to
 * single-column tables. Two static helpers add and divide decimal strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Service;


namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : InvoiceForm
    {
        #region Public Properties (1)

        /// <summary>
        /// Exposes initSucceeded read-only; this class offers no setter for it.
        /// </summary>
        public bool InitSuccess
        {
            get { return initSucceeded; }
        }

        #endregion Public Properties

        #region Public Methods (1)

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _spmcBt_leave(object sender, EventArgs e)
        {
            // The lookup runs only when isWM is false, which means FLBM_lock.isFlbm() returned
            // true and clearedBmbbbh is false.
            if (!isWM())
            {
                // Without a parent there is no grid row to fill, and dgv.CurrentCell below would
                // throw, so the handler stops quietly.
                if (this._spmcBt.Parent == null)
                {
                    return;
                }
                Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dgv = (Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid)this._spmcBt.Parent;

                int rowid = dgv.CurrentCell.RowIndex;
               

                // Holds the current row's goods fields keyed by InvoiceItemField; it may be null,
                // which both branches below check before indexing it.
                Dictionary<InvoiceItemField, string> dicSpxx = this._fpxx.GetSpxx(rowid);
                // Empty cell text skips every lookup, so the row is left as it is.
                if (this._spmcBt.Text != "")
                {
                    string condition = _GetSpmcText();
                    // Uses _DataGridView_qd when it exists and otherwise the main grid as the
                    // context for the autocomplete query.
                    Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dgvs = base._DataGridView_qd == null ? base._DataGridView : base._DataGridView_qd;
                    DataTable autoCompleteDataSource = this._SpmcOnAutoCompleteDataSource(dgvs, condition);
                    // When there are no candidate products, the handler only acts on a row whose
                    // FLBM is null or empty.
                    if ((autoCompleteDataSource == null) || (autoCompleteDataSource.Rows.Count == 0))
                    {
                        if (dicSpxx == null)
                        {
                            return;
                        }
                        if ((dicSpxx[InvoiceItemField.FLBM] == null) || (dicSpxx[InvoiceItemField.FLBM] == ""))
                        {
                            // With neither a classification code nor a goods name, the row gets
                            // SetXsyh with "0" and nothing is looked up.
                            if ((dicSpxx[InvoiceItemField.SPMC] == null) || (dicSpxx[InvoiceItemField.SPMC] == ""))
                            {
                                this._fpxx.SetXsyh(rowid, "0");
                                return;
                            }
                            // Asks the service by the typed text with false as the last argument.
                            // A null reply clears the cell text, but that reply is still handed to
                            // ApplyGoodsRow.
                            object[] values = new object[] { this._spmcBt.Text, "", "", false };
                            object[] obj2 = ServiceFactory.InvokePubService("AfterGetSpmcPrice", values);
                            if (obj2 == null)
                            {
                                this._spmcBt.Text = "";
                            }
                            ApplyGoodsRow(dgv, obj2);
                        }
                    }
                    else if ((dicSpxx != null) && ((dicSpxx[InvoiceItemField.FLBM] == null) || (dicSpxx[InvoiceItemField.FLBM] == "")))
                    {
                        // Scans the candidates for a non-empty mc equal to the condition. The
                        // first exact match wins and ends the handler.
                        for (int i = 0; i < autoCompleteDataSource.Rows.Count; i++)
                        {
                            if ((autoCompleteDataSource.Rows[i]["mc"].ToString() != "") && (condition == autoCompleteDataSource.Rows[i]["mc"].ToString()))
                            {
                                // A match with Zklx "0" and an empty Dj has no usable price, so it
                                // is priced through the service by name, passed in the fifth slot.
                                if ((autoCompleteDataSource.Rows[i]["Zklx"].ToString()
                                    == "0") && (autoCompleteDataSource.Rows[i]["Dj"].ToString() == ""))
                                {
                                    object[] objs = new object[] { "", "", "", "", autoCompleteDataSource.Rows[i]["mc"] };
                                    object[] obj2 = ServiceFactory.InvokePubService("AfterGetSpmcPrice", objs);
                                    if (obj2 == null)
                                    {
                                        this._spmcBt.Text = "";
                                    }
                                    ApplyGoodsRow(dgv, obj2);
                                    return;
                                }
                                Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid grd = dgv;
                                // Builds a 16-slot array straight from the matched row. Mc, Ggxh,
                                // Jldw, Dj and Sl each appear twice, so slot positions must be
                                // kept when editing.
                                object[] values = new object[]{
                                    autoCompleteDataSource.Rows[i]["Spbm"], autoCompleteDataSource.Rows[i]["Mc"], autoCompleteDataSource.Rows[i]["Ggxh"], autoCompleteDataSource.Rows[i]["Dj"], autoCompleteDataSource.Rows[i]["Jldw"], autoCompleteDataSource.Rows[i]["Sl"], autoCompleteDataSource.Rows[i]["Zklx"], autoCompleteDataSource.Rows[i]["Zke"], autoCompleteDataSource.Rows[i]["Bbh"], autoCompleteDataSource.Rows[i]["BblastUpdate"], autoCompleteDataSource.Rows[i]["Mc"], autoCompleteDataSource.Rows[i]["Ggxh"], autoCompleteDataSource.Rows[i]["Jldw"], autoCompleteDataSource.Rows[i]["Dj"], autoCompleteDataSource.Rows[i]["Sl"], autoCompleteDataSource.Rows[i]["Hsbz"]
                                 };
                                ApplyGoodsRow(grd, values);
                                return;
                            }
                        }
                        // This is reached only when the loop found no exact match. The first
                        // candidate is used if its mc equals the condition; otherwise the typed
                        // condition goes to the service as a plain lookup with false.
                        if (condition == autoCompleteDataSource.Rows[0]["mc"].ToString())//输出第一行数据
                        {
                             if ((autoCompleteDataSource.Rows[0]["Zklx"].ToString()== "0") && (autoCompleteDataSource.Rows[0]["Dj"].ToString() == ""))
                                  {
                                    object[] objs = new object[] { "", "", "", "", autoCompleteDataSource.Rows[0]["mc"] };
                                    object[] obj2 = ServiceFactory.InvokePubService("AfterGetSpmcPrice", objs);
                                    if (obj2 == null)
                                    {
                                        this._spmcBt.Text = "";
                                    }
                                    ApplyGoodsRow(dgv, obj2);

                                  }
                              else           
                                 {
                                    // This call sends the name first, then an empty string, then
                                    // Spbm and true, a different layout from the other service
                                    // calls here.
                                    object[] values = new object[] {
                                        autoCompleteDataSource.Rows[0]["mc"], "", autoCompleteDataSource.Rows[0]["Spbm"], true };
                                    object[] obj2 = ServiceFactory.InvokePubService("AfterGetSpmcPrice", values);
                                    if (obj2 == null)
                                    {
                                        this._spmcBt.Text = "";
                                    }
                                    ApplyGoodsRow(dgv, obj2);
                                }
                         }
                        else
                        {
                            object[] values = new object[] { condition, "", "", false };
                            object[] obj2 = ServiceFactory.InvokePubService("AfterGetSpmcPrice", values);
                            if (obj2 == null)
                            {
                                this._spmcBt.Text = "";
                            }
                            ApplyGoodsRow(dgv, obj2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 计算数据返回字符串
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="Value2"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string AddToString(string value1, string Value2)
        {
            // Parsing follows the current culture and throws FormatException on text that is not a
            // number, for example "1.5" plus "2.25" returns "3.75".
            decimal d = decimal.Parse(value1);
            decimal num2 = decimal.Parse(Value2);
            return decimal.Add(d, num2).ToString();
        }
        /// <summary>
        /// 保留有效小数位数
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string DivideDecimalStringsRounded(string value1, string value2, int decimals)
        {
            // A zero divisor throws DivideByZeroException. The quotient is rounded half away from
            // zero and then formatted with N, which adds group separators: "10000" / "3" with 2
            // decimals gives 3333.333…, rounded to 3333.33, shown as "3,333.33" under a
            // comma-grouping culture.
            decimal d = decimal.Parse(value1);
            decimal num2 = decimal.Parse(value2);
            return decimal.Round(decimal.Divide(d, num2), decimals, MidpointRounding.AwayFromZero).ToString("N" + decimals);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillComboBoxes(object[] value)
        {
            // Any array whose length is not four is ignored and no combo changes.
            if (value.Length == 4)
            {
                string gynf = value[0].ToString();
                string xzPayMode =value[1].ToString();
                string Flights = value[2].ToString();            
                // Splits on Environment.NewLine and drops empty lines; each remaining line becomes
                // one row of a single-column table bound as a combo DataSource.
                string[] FlightsArr = Flights.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
               
                DataTable FlightDataTable = new DataTable();
                DataColumn cm = new DataColumn("Flights");
                FlightDataTable.Columns.Add(cm);
                for (int i = 0; i < FlightsArr.Length; i++)
                {
                    FlightDataTable.Rows.Add(new object[] { FlightsArr[i] });

                }
                string WayBills = value[3].ToString();
                string[] WayBillsArr = WayBills.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
               

                DataTable WayBillsDataTable = new DataTable();
                DataColumn dc = new DataColumn("WayBills");
                WayBillsDataTable.Columns.Add(dc);
                for (int i = 0; i < WayBillsArr.Length; i++)
                {
                    WayBillsDataTable.Rows.Add(new object[] { WayBillsArr[i] });

                }

                // When checkBuyerTaxId is true, the seller controls are filled; when it is false,
                // the buyer controls are.
                if (checkBuyerTaxId)
                {                   
                    this.sellerNameCombo.Text = value[0].ToString();
                    this.sellerTaxIdCombo.Text = value[1].ToString();

                    // Text is cleared before rebinding and then set to the first line, so an empty
                    // list leaves the combo blank instead of showing stale text.
                    this.cmbGFYHZH.Text = "";
                    this.cmbGFYHZH.DataSource = FlightDataTable;
                    this.cmbGFYHZH.Text = FlightsArr.Length > 0 ? FlightsArr[0] : "";

                    this.sellerBankCombo.Text = "";
                    this.sellerBankCombo.DataSource = WayBillsDataTable;
                    this.sellerBankCombo.Text = WayBillsArr.Length > 0 ? WayBillsArr[0] : "";
                }
                else
                {
                    this.buyerNameCombo.Text = value[0].ToString();
                    this.buyerTaxIdCombo.Text = value[1].ToString();

                    this.buyerAddressCombo.Text = "";
                    this.buyerAddressCombo.DataSource = FlightDataTable;
                    this.buyerAddressCombo.Text = FlightsArr.Length > 0 ? FlightsArr[0] : "";

                    this.buyerBankCombo.Text = "";
                    this.buyerBankCombo.DataSource = WayBillsDataTable;
                    this.buyerBankCombo.Text = WayBillsArr.Length > 0 ? WayBillsArr[0] : "";
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool isWM()
        {
            // Returns true when clearedBmbbbh is set, or else when FLBM_lock.isFlbm() is false;
            // _spmcBt_leave skips its lookup whenever this is true.
            bool flag = !FLBM_lock.isFlbm();
            return (this.clearedBmbbbh ? true : flag);
        }

        #endregion Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double PassThrough(double value)
        {
            return value;
        }

        /// <summary>
        /// Returns the key that all values in a grouping of doubles share.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double GetGroupKey(IGrouping<double, double> group)
        {
            return group.Key;
        }
    }
}
