/*
 * Handles leaving the goods-name editor in the invoice grid. Unless isWM() is true, it matches the
 * typed name against the grid's autocomplete table. It then either commits a catalogue row
 * straight to the grid, or asks the "TM3" public service for goods data and commits that reply
 * through CommitGoodsRow. FillCombos loads two newline-separated lists into buyer combo boxes.
 * isExitFile records a registered PDF reader path in ExecutablePath, and OpenExecutablePath starts
 * whatever path is held there.
 */
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Fwkp.Fptk.Common.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.BusinessObject;
using System.Data;
using System.IO;
using Microsoft.Win32;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.MainForm;
using log4net;
using System.Diagnostics;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_JS : InvoiceForm
    {      
        /// <summary>
        /// Does nothing while isWM() is true. All decisions read the current row's item fields
        /// (spxx), and the row is left unchanged whenever FPHXZ holds a value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _spmcBt_leave(object sender, EventArgs e)
        {
            if (!isWM())
            {
                // With no parent the editor is not hosted in the grid, so there is no current row
                // to fill.
                if (_spmcBt.Parent == null)
                    return;
                // The parent must be a CustomStyleDataGrid; any other host throws
                // InvalidCastException here.
                CustomStyleDataGrid parenDGV = (CustomStyleDataGrid)(_spmcBt.Parent);
                int index_r = parenDGV.CurrentCell.RowIndex;
                Dictionary<InvoiceItemField, string> spxx = _fpxx.GetSpxx(index_r);
                // An empty name is left alone: there is no lookup and no row change.
                if (_spmcBt.Text != "")
                {
                    string code = _GetSpmcText();
                    // Searches the detail-list grid when _DataGridView_qd exists, otherwise the
                    // main grid.
                    DataTable dataTable = _SpmcOnAutoCompleteDataSource((_DataGridView_qd == null ? _DataGridView : _DataGridView_qd), code);
                    if (dataTable == null || dataTable.Rows.Count == 0)
                    {
                        // With no autocomplete match, the service is asked only when the row
                        // already has an SPMC and no FPHXZ.
                        if (spxx == null)
                            return;
                        if (spxx[InvoiceItemField.FPHXZ] != null && spxx[InvoiceItemField.FPHXZ] != "")
                        {
                        }
                        else if (spxx[InvoiceItemField.SPMC] != null && spxx[InvoiceItemField.SPMC] != "")
                        {
                            string name = _spmcBt.Text;
                            object[] param = new object[] { name, "", "", false };
                            // Sends the raw editor text with false as the fourth argument, the
                            // same shape used for an unmatched name at the end of the method.
                            object[] ret = ServiceFactory.InvokePubService("TM3", param);
                            // A null reply clears the editor text, and CommitGoodsRow is still
                            // called with that null reply.
                            if (ret == null)
                                _spmcBt.Text = "";
                            CommitGoodsRow(parenDGV, ret);
                        }
                    }
                    else if (spxx == null || (spxx[InvoiceItemField.FPHXZ] != null && spxx[InvoiceItemField.FPHXZ] != ""))
                    {
                    }
                    else
                    {
                        
                        // Takes the first row whose SPMC equals the typed name exactly and whose
                        // HWLXDM is non-empty. Example: typing A with rows (A, empty HWLXDM) and
                        // (A, HWLXDM X) picks the second row.
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            if (dataTable.Rows[i]["HWLXDM"].ToString() != "" && code == dataTable.Rows[i]["SPMC"].ToString())
                            {
                                // When SPLXDM is 1 and cs is empty, the row's own values are not
                                // used. The service is asked instead, with HWLXDM as the fifth
                                // argument.
                                if (dataTable.Rows[i]["SPLXDM"].ToString() == "1" && dataTable.Rows[i]["cs"].ToString() == "")
                                {
                                    object[] param =
                                    new object[] { "", "", "", "", dataTable.Rows[i]["HWLXDM"] };
                                    object[] ret = ServiceFactory.InvokePubService("TM3", param);
                                    if (ret == null)
                                        _spmcBt.Text = "";
                                    CommitGoodsRow(parenDGV, ret);
                                }
                                else
                                {
                                    // Commits the table values directly as sixteen entries in this
                                    // fixed order. HWLXDM appears both second and twelfth.
                                    CommitGoodsRow(parenDGV, new object[] {
                                    dataTable.Rows[i]["SPMC"],
                                    dataTable.Rows[i]["HWLXDM"],
                                    dataTable.Rows[i]["CJSJ"],
                                    dataTable.Rows[i]["SPLXDM"],
                                    dataTable.Rows[i]["GHSMC"],
                                    dataTable.Rows[i]["GHSDM"],
                                    dataTable.Rows[i]["SWJG"], 
                                    dataTable.Rows[i]["cs"], 
                                    dataTable.Rows[i]["cjjbr"], 
                                    dataTable.Rows[i]["sphscs"],
                                    dataTable.Rows[i]["je"],
                                    dataTable.Rows[i]["HWLXDM"],
                                    dataTable.Rows[i]["bsflm"],
                                    dataTable.Rows[i]["login_unit"],
                                    dataTable.Rows[i]["login_user"],
                                    dataTable.Rows[i]["login_time"]
                                    });
                                }
                                // Stops after the first exact match, so later rows with the same
                                // name never override it.
                                return;
                            }
                        }



                            // Reached only when no row passed the loop test. If row 0 matches the
                            // name here, its HWLXDM must be empty, so the SPLXDM 1 branch sends an
                            // empty HWLXDM to the service.
                            if (code == dataTable.Rows[0]["spmc"].ToString())
                        {
                            if (dataTable.Rows[0]["SPLXDM"].ToString() == "1" && dataTable.Rows[0]["cs"].ToString() == "")
                            {
                                object[] param =
                                new object[] { "", "", "", "", dataTable.Rows[0]["HWLXDM"] };
                                object[] ret = ServiceFactory.InvokePubService("TM3", param);
                                if (ret == null)
                                    _spmcBt.Text = "";
                                CommitGoodsRow(parenDGV, ret);
                            }
                            else
                            {
                                // Otherwise asks by name and HWLXDM, with true as the fourth
                                // argument.
                                object[] param = new object[] { dataTable.Rows[0]["SPMC"], "", dataTable.Rows[0]["HWLXDM"], true };
                                object[] ret = ServiceFactory.InvokePubService("TM3", param);
                                if (ret == null)
                                    _spmcBt.Text = "";
                                CommitGoodsRow(parenDGV, ret);
                            }
                        }
                        else
                        {

                            // The first table row has a different name, so the typed text is sent
                            // alone, as in the no-match path.
                            object[] param = new object[] { code, "", "", false };
                            object[] ret = ServiceFactory.InvokePubService("TM3", param);
                            if (ret == null)
                                _spmcBt.Text = "";
                            CommitGoodsRow(parenDGV, ret);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read-only; returns whatever initSuccess holds when read.
        /// </summary>
        public bool InitSuccess
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.initSuccess;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenExecutablePath(object sender, EventArgs e)
        {
            // Nothing is started while ExecutablePath is empty, for example when isExitFile found
            // no reader.
            if (this.ExecutablePath != "")
            {
                Process.Start(ExecutablePath);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillCombos(object[] o)
        {
            // An array that is not exactly four long is ignored, and the combos keep their
            // contents. o[0] and o[1] become plain text; o[2] and o[3] are newline-separated
            // lists.
            if (o.Length == 4)
            {
                String bbb_19 = o[0].ToString();
                String ccc_19 = o[1].ToString();
                String aaa_19 = o[2].ToString();

                // RemoveEmptyEntries drops blank lines. With NewLine as \r\n, a\r\n\r\nb yields a
                // and b.
                string[] array = aaa_19.Split(new string[]
                {
                    Environment.NewLine
                }, StringSplitOptions.RemoveEmptyEntries);
                DataTable table = new DataTable();
                DataColumn column = new DataColumn("ykfp_code", typeof(string));
                table.Columns.Add(column);
                for (int i = 0; i < array.Length; i++)
                {
                    table.Rows.Add(new object[]
                    {
                        array[i]
                    });
                }
                String aaa_20 = o[3].ToString();

                string[] array_1 = aaa_20.Split(new string[]
                {
                    Environment.NewLine
                }, StringSplitOptions.RemoveEmptyEntries);
                DataTable table_1 = new DataTable();
                DataColumn column_1 = new DataColumn("ykfp_num", typeof(string));
                table_1.Columns.Add(column_1);
                for (int i = 0; i < array_1.Length; i++)
                {
                    table_1.Rows.Add(new object[]
                    {
                        array_1[i]
                    });
                }
                this.BuyerNameCombo.Text = o[0].ToString();
                this.BuyerTaxIdCombo.Text = o[1].ToString();
                // The text is cleared before binding and then set to the first list entry, or to
                // empty when the list has none. The combo therefore shows the new data rather than
                // stale text.
                this.BuyerAddressCombo.Text = "";
                this.BuyerAddressCombo.DataSource = table;
                this.BuyerAddressCombo.Text = ((array.Length > 0) ? array[0] : "");
                this.BuyerBankCombo.Text = "";
                this.BuyerBankCombo.DataSource = table_1;
                this.BuyerBankCombo.Text = ((array_1.Length > 0) ? array_1[0] : "");
            }
        }
        
        /// <summary>
        /// Opens the App Paths registration for AcroRd32.exe under HKLM read-only. Returns false
        /// when the key or its Path value is missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool isExitFile()
        {
            RegistryKey localHKEY = Registry.LocalMachine;
            
            RegistryKey runKey = localHKEY.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\AcroRd32.exe", false);

            if (runKey == null) return false;  //判断是否安装pdf阅读器   
            object o = runKey.GetValue("Path");
            if (o == null) return false;
            // The Path value is the reader's folder; ExecutablePath is set only when the reader is
            // found in it. On any false return it keeps its previous value.
            string reader = Path.Combine(o.ToString(), "AcroRd32.exe");
            if (File.Exists(reader))
            {
                this.ExecutablePath = reader;
                return true;
            }
            return false; 

        }

        /// <summary>
        /// True when WmForced is set or FLBM_lock.isFlbm() returns false; _spmcBt_leave does
        /// nothing while this is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool isWM()
        {
            bool isIplimit = !FLBM_lock.isFlbm();
            return this.WmForced || isIplimit;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double Identity(double value)
        {
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double GetGroupKey(IGrouping<double, double> group)
        {
            return group.Key;
        }
    }
}
