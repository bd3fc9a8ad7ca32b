/*
 * Queries the status of online invoice supply requests and shows the results. The constructor
 * takes the controls from an XML-described layout, fills the invoice kind and status drop-downs
 * and presets the date range. The query button gathers the filters into a
 * WebApplyStatusQueryCondition and passes it with the volumeSetInfos list to
 * QueryConfirmCommon.QueryController, which fills the list. Each list entry then becomes one row
 * of a DataTable bound to the grid. When a Detail cell is clicked, the list is indexed by grid
 * row, so grid order and list order must match. Each handler logs its errors and passes them to
 * ExceptionHandler instead of letting them leave the UI event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using log4net;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Fwkp.Fplygl.Common;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Form.WebApply
{
    /// <summary>
    /// Docked form whose state is the bound controls, the last query's results and the admin flag
    /// that is handed on to the detail window.
    /// </summary>
    public class WebApplyStatusQuery : DockForm
    {
        /// <summary>
        /// Stays null unless components are added to it, which is why Dispose checks it before
        /// disposing.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        //布局
        protected XmlComponentLoader xmlComponentLoader1;
        //日期选择起始
        private DateTimePicker dateTimePickerStart;
        //日期选择结束
        private DateTimePicker dateTimePickerEnd;
        //时间复选框
        private AlritecCHK checkBoxStart;
        /// <summary>
        /// The two check boxes decide whether each date bound is sent; an unchecked box turns that
        /// bound into an empty string in the query condition.
        /// </summary>
        private AlritecCHK checkBoxEnd;
        //种类
        private AlritecCMB comboBoxType;
        //状态
        private AlritecCMB comboBoxStatus;
        //查询
        private AlritecBTN buttonQuery;
        //查询列表
        private CustomStyleDataGrid dataGridViewQuery;
        //日志
        private ILog logger = LogUtil.GetLogger<WebApplyStatusQuery>();
        //查询结果
        private List<WebApplyVolumeSetInfo> volumeSetInfos = new List<WebApplyVolumeSetInfo>();
        //是否机构管理员
        private bool isJSAdmin = false;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are disposed only on an explicit Dispose; the base form then
            // releases its own resources either way.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 控件
        /// <summary>
        /// Creates only the XML component loader; every other control used by this form is built
        /// from the layout file named in XMLPath and fetched later by name.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebApplyStatusQuery));
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(811, 509);
            this.xmlComponentLoader1.TabIndex = 4;
            this.xmlComponentLoader1.XMLPath = "xmlconfig/Fplygl/Form/WebApply/WebApplyStatusQuery.xml";
            // 
            // WebApplyStatusQuery
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(811, 509);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.Name = "WebApplyStatusQuery";
            this.TabText = "WebApplyStatusQuery";
            this.Text = "发票网络申请结果查询";
            this.ResumeLayout(false);

        }
        //网格初始化
        private void InitDataGridView()
        {
            // The grid is display-only: rows cannot be deleted or edited, and a click selects the
            // whole row.
            dataGridViewQuery.AllowUserToDeleteRows = false;
            dataGridViewQuery.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridViewQuery.ReadOnly = true;
            // Sorting is turned off on every column, so grid row N always matches
            // volumeSetInfos[N] when the Detail cell is clicked.
            for (int i = 0, j = dataGridViewQuery.Columns.Count; i < j; i++)
            {
                dataGridViewQuery.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            //隐藏申请份数和已经处理的份数两列
            dataGridViewQuery.Columns["ApplyNum"].Visible = false;
            // ApplyNum and DealNum are hidden but still filled in each row, so they stay in the
            // bound table.
            dataGridViewQuery.Columns["DealNum"].Visible = false;

            //调整各列宽度
            dataGridViewQuery.Columns["Status"].Width = 150;
            // Widths are also set for the hidden columns, so they keep a sensible size if they are
            // ever made visible.
            dataGridViewQuery.Columns["ApplyNum"].Width = 80;
            dataGridViewQuery.Columns["DealNum"].Width = 80;
            dataGridViewQuery.Columns["InvType"].Width = 100;
            dataGridViewQuery.Columns["TypeCode"].Width = 100;
            dataGridViewQuery.Columns["TypeName"].Width = 100;
            dataGridViewQuery.Columns["ApplyAmount"].Width = 80;
            dataGridViewQuery.Columns["ApplyTime"].Width = 80;
            dataGridViewQuery.Columns["DealTime"].Width = 100;
            dataGridViewQuery.Columns["Detail"].Width = 100;
         }

        private void InitControls()
        {
            // Must run first, because the loader that every GetControlByName call below reads from
            // is created here.
            this.InitializeComponent();

            dateTimePickerStart = xmlComponentLoader1.GetControlByName<DateTimePicker>("dateTimePickerStartInvoiceStatusQuery");
            dateTimePickerEnd = xmlComponentLoader1.GetControlByName<DateTimePicker>("dateTimePickerEndInvoiceStatusQuery");
            checkBoxStart = xmlComponentLoader1.GetControlByName<AlritecCHK>("checkBoxStartTimeInvoiceStatusQuery");
            checkBoxEnd = xmlComponentLoader1.GetControlByName<AlritecCHK>("checkBoxEndTimeInvoiceStatusQuery");
            buttonQuery = xmlComponentLoader1.GetControlByName<AlritecBTN>("buttonQueryStatusQuery");
            comboBoxType = xmlComponentLoader1.GetControlByName<AlritecCMB>("comboBoxInvStatusQueryInvType");
            comboBoxStatus = xmlComponentLoader1.GetControlByName<AlritecCMB>("comboBoxInvStatusQueryStatus");
            // The grid has to be fetched before InitDataGridView and the event bindings below,
            // which would otherwise dereference a null field.
            dataGridViewQuery = xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>("dataGridViewInvoiceStatusQuery");

            // DropDownList stops free typing, so SelectedValue is always one of the Value strings
            // from the bound tables.
            comboBoxType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxStatus.DropDownStyle = ComboBoxStyle.DropDownList;

            //初始化网格
            InitDataGridView();

            //事件绑定
            checkBoxStart.CheckedChanged += new EventHandler(checkBoxStart_CheckedChanged);
            checkBoxEnd.CheckedChanged += new EventHandler(checkBoxEnd_CheckedChanged);
            buttonQuery.Click += new EventHandler(Button_Query_Click);
            // CellContentClick fires on the cell text, such as the Detail link text, not on every
            // click inside the cell.
            dataGridViewQuery.CellContentClick += new DataGridViewCellEventHandler(dataGridViewQuery_CellContentClick);
        }

        #endregion

        #region 初始化
        public WebApplyStatusQuery(bool isJSAdmin)
        {
            // Kept only to be passed on to each detail window opened from the grid.
            this.isJSAdmin = isJSAdmin;

            //初始化控件
            InitControls();

            //填充发票类型
            InitQueryInvTypeComboBox();

            //填充发票状态
            InitQueryStatusComboBox();

            //日期初始化
            DateTime from = System.DateTime.Now;
            DateTime to = System.DateTime.Now;
            // The out parameters overwrite both Now values, so the pickers start at the range the
            // helper returns.
            InvoiceHelper.GetCardMonthRange(out from, out to);
            this.dateTimePickerStart.Value = from;
            this.dateTimePickerEnd.Value = to;
        }
        /// <summary>
        /// 查询条件发票类型加载
        /// </summary>
        private void InitQueryInvTypeComboBox()
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Name");
                dt.Columns.Add("Value");

                // The first row shows the whole list and carries an empty Value, so choosing it
                // sends an empty invType in the query.
                DataRow row = dt.NewRow();
                row["Name"] = "全部";
                row["Value"] = "";
                dt.Rows.Add(row);

                //专票
                if (this.TaxCardInstance.QYLX.ISZYFP)
                {
                    // Each invoice kind is added only when the matching TaxCardInstance.QYLX flag
                    // is true, so the list depends on the card in use.
                    row = dt.NewRow();
                    row["Name"] = "增值税专用发票";
                    row["Value"] = "0";
                    dt.Rows.Add(row);
                }

                //普票
                if (this.TaxCardInstance.QYLX.ISPTFP)
                {
                    row = dt.NewRow();
                    row["Name"] = "增值税普通发票";
                    row["Value"] = "2";
                    dt.Rows.Add(row);
                }

                //货运
                if (this.TaxCardInstance.QYLX.ISHY)
                {
                    row = dt.NewRow();
                    row["Name"] = "货物运输业增值税专用发票";
                    row["Value"] = "10";
                    dt.Rows.Add(row);
                }

                //机动车
                if (this.TaxCardInstance.QYLX.ISJDC)
                {
                    row = dt.NewRow();
                    row["Name"] = "机动车销售统一发票";
                    row["Value"] = "12";
                    dt.Rows.Add(row);
                }

                //卷式发票纸质
                if (this.TaxCardInstance.QYLX.ISPTFPJSP)
                {
                    row = dt.NewRow();
                    row["Name"] = "增值税卷式普通发票(纸质)";
                    row["Value"] = "14";
                    dt.Rows.Add(row);
                }

                //卷式发票电子
                if (this.TaxCardInstance.QYLX.ISPTFPDZ)
                {
                    row = dt.NewRow();
                    row["Name"] = "增值税卷式电子发票";
                    row["Value"] = "26";
                    dt.Rows.Add(row);
                }

                // ValueMember and DisplayMember are set before DataSource, so the first binding
                // already uses the right columns.
                comboBoxType.ValueMember = "Value";
                comboBoxType.DisplayMember = "Name";
                comboBoxType.DataSource = dt;
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                // Plain exceptions are wrapped in a BaseException that carries the message and the
                // LogUtil.Ex2Str text before being handled.
                ExceptionHandler.HandleError(new BaseException(ex.Message, LogUtil.Ex2Str(ex)));
            }
        }

        /// <summary>
        /// 查询条件发票状态加载
        /// </summary>
        private void InitQueryStatusComboBox()
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Name");
                dt.Columns.Add("Value");

                // As with the kind list, the first row has an empty Value, so no status filter is
                // sent.
                DataRow row = dt.NewRow();
                row["Name"] = "全部";
                row["Value"] = "";
                dt.Rows.Add(row);

                row = dt.NewRow();
                row["Name"] = "网络发票申请";
                row["Value"] = "1";
                dt.Rows.Add(row);

                row = dt.NewRow();
                row["Name"] = "网络发票领购";
                row["Value"] = "2";
                dt.Rows.Add(row);

                // The display order differs from the value order: the last row shown carries the
                // value "0".
                row = dt.NewRow();
                row["Name"] = "领购成功";
                row["Value"] = "0";
                dt.Rows.Add(row);

                comboBoxStatus.ValueMember = "Value";
                comboBoxStatus.DisplayMember = "Name";
                comboBoxStatus.DataSource = dt;
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
        #endregion

        #region 控件事件

        //启用或禁用开始时间控件
        private void checkBoxStart_CheckedChanged(object sender, EventArgs e)
        {
            // The picker is usable only while its check box is ticked; the query reads the box,
            // not the picker's Enabled state.
            this.dateTimePickerStart.Enabled = this.checkBoxStart.Checked;
        }

        //启用或禁用结束时间控件
        private void checkBoxEnd_CheckedChanged(object sender, EventArgs e)
        {
            this.dateTimePickerEnd.Enabled = this.checkBoxEnd.Checked;
        }

        //查询
        private void Button_Query_Click(object sender, EventArgs e)
        {
            try
            {
                //输入信息验证
                if (this.checkBoxStart.Checked && this.checkBoxEnd.Checked)
                {
                    // The order check applies only when both bounds are ticked, and it compares
                    // full DateTime values, including the time of day, even though only the date
                    // is sent.
                    if (dateTimePickerStart.Value > dateTimePickerEnd.Value)
                    {
                        MessageManager.ShowMsgBox("开始时间晚于结束时间，请重试！");
                        return;
                    }
                }
                //获取输入条件
                WebApplyStatusQueryCondition condition = new WebApplyStatusQueryCondition();
                if (this.checkBoxStart.Checked)
                {
                    // Only the date part is sent, in yyyy-MM-dd form; an unticked box sends an
                    // empty string instead.
                    condition.startTime = this.dateTimePickerStart.Value.ToString("yyyy-MM-dd");
                }
                else
                {
                    condition.startTime = string.Empty;
                }
                if (this.checkBoxEnd.Checked)
                {
                    condition.endTime = this.dateTimePickerEnd.Value.ToString("yyyy-MM-dd");
                }
                else
                {
                    condition.endTime = string.Empty;
                }
                // If the combo binding failed earlier, SelectedValue is null and ToString throws;
                // the general catch below then handles it.
                condition.invType = this.comboBoxType.SelectedValue.ToString();
                condition.status = this.comboBoxStatus.SelectedValue.ToString();

                // The shared list is emptied first, so after the call it holds only this query's
                // results, which the Detail click depends on.
                volumeSetInfos.Clear();
                //联网获取
                QueryConfirmCommon.QueryController(condition, volumeSetInfos, false);

                // The column names must match the grid column names used in InitDataGridView and
                // in the Detail lookup.
                DataTable dt = new DataTable();
                dt.Columns.Add("Status", typeof(System.String));
                dt.Columns.Add("ApplyNum", typeof(System.String));
                dt.Columns.Add("InvType", typeof(System.String));
                dt.Columns.Add("TypeCode", typeof(System.String));
                dt.Columns.Add("TypeName", typeof(System.String));
                dt.Columns.Add("DealNum", typeof(System.String));
                dt.Columns.Add("ApplyAmount", typeof(System.String));
                dt.Columns.Add("ApplyTime", typeof(System.String));
                dt.Columns.Add("DealTime", typeof(System.String));
                dt.Columns.Add("Detail", typeof(System.String));

                //绑定到显示网格
                foreach (WebApplyVolumeSetInfo volumeSetInfo in volumeSetInfos)
                {
                    var tempRow = dt.NewRow();

                    // The status code and its message are shown in one cell, for example code 1
                    // with message m gives "1  —  m".
                    tempRow["Status"] = volumeSetInfo.applyStatus + "  —  " + volumeSetInfo.applyStatusMsg;
                    tempRow["ApplyNum"] = volumeSetInfo.applyNum;
                    tempRow["TypeCode"] = volumeSetInfo.typeCode;
                    tempRow["TypeName"] = volumeSetInfo.typeName;
                    tempRow["InvType"] = volumeSetInfo.invType;
                    tempRow["DealNum"] = volumeSetInfo.dealNum;
                    tempRow["ApplyAmount"] = volumeSetInfo.applyAmount;
                    tempRow["ApplyTime"] = volumeSetInfo.applyTime;
                    tempRow["DealTime"] = volumeSetInfo.dealTime;

                    // Every row gets the same Detail text; clicking it is what opens the detail
                    // window.
                    tempRow["Detail"] = "详情";

                    dt.Rows.Add(tempRow);

                }
                // Replacing the DataSource discards the previous results in the grid.
                dataGridViewQuery.DataSource = dt;
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        //查看详情
        private void dataGridViewQuery_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Clicks on any column other than Detail are ignored.
                if (e.ColumnIndex != dataGridViewQuery.Columns["Detail"].Index)
                {
                    return;
                }
                int rowIndex = e.RowIndex;
                // The header row reports index -1, and the bounds check also guards against a grid
                // that no longer matches the list.
                if (rowIndex < 0 || rowIndex >= volumeSetInfos.Count)
                {
                    return;
                }
                // The window gets the selected entry's volumes, its isConfirmed flag and invType,
                // and the admin flag given to this form.
                WebApplyStatusDetail detail = new WebApplyStatusDetail(
                    volumeSetInfos[rowIndex].volumes, volumeSetInfos[rowIndex].isConfirmed, volumeSetInfos[rowIndex].invType, isJSAdmin);
                // Opened modally, so this form waits until the detail window is closed.
                detail.ShowDialog();
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
        #endregion

    }
}
