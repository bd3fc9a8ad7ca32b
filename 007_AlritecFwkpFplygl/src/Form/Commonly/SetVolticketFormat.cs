/*
 * Shows a grid of invoice rolls in which staff pick a temporary print template for each roll, then
 * saves the choices through the volume-format store. One constructor fills the rows from rolls the
 * caller passes in, all with one default template, and saves them as new mappings. The other
 * constructor first checks the stored templates and writes a fallback for any unknown one, then
 * saves as updates. The OK button's caption, set by each constructor, is what save_Click uses to
 * choose the save path. Controls come from an XML layout loader, and the template combo column is
 * added after the grid is fetched from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Factory;
using Alritec.FTaxBase;
using InvoiceVolume.Utilities;
using InvoiceVolumeFormatting;
using log4net;

namespace Alritec.Fwkp.Fplygl.Form.Commonly
{
    /// <summary>
    /// 票样临时更换窗口
    /// </summary>
    public class SetVolticketFormat : DockForm
    {
        /// <summary>
        /// 票样名称列数据集
        /// </summary>
        private DataGridViewComboBoxColumn dgcVolFormat;       

        /// <summary>
        /// Format store shared by template checking, refresh and both save paths; the factory
        /// builds it with the InvVolumeCheckBLL type, so its behaviour depends on that
        /// implementation.
        /// </summary>
        private readonly IVolumeFormatStore invVolumeBLL = BLLFactory.CreateInstant<IVolumeFormatStore>(Fplygl.Factory.Type.InvVolumeCheckBLL);

        /// <summary>
        /// 日志
        /// </summary>
        private ILog log = LogUtil.GetLogger<SetVolticketFormat>();

        /// <summary>
        /// 设计面板组件
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 卷票临时票样修改窗口构造函数
        /// </summary>
        public SetVolticketFormat(List<InvVolumeApp> invVols, string defaultFormat = "NEW76mmX177mm")
        {
            // Builds the layout, the grid and the combo column before any DataSource is assigned
            // below.
            InitializeComponent();
            this.Text = "临时使用其他票样的发票种类";
            // This caption marks the mode: save_Click compares it with "保存并打印" to choose
            // UpdateNewInvVolume, so the text must stay in step with that check.
            this.ok.Text = "保存并打印";
            // Refresh would replace the caller's rolls with every stored volume and its format, so
            // the button is hidden in this mode.
            this.reflush.Visible = false;
            DataTable items = NewVolTempDataTable();
            foreach (InvVolumeApp invvol in invVols)
            {
                DataRow dr = items.NewRow();
                dr["发票种类"] = invvol.TypeCode;
                // The column named 起始代码 holds HeadCode, zero-padded to 8 digits, e.g. 123
                // becomes "00000123"; the save path parses it back with Convert.ToUInt32 into
                // HeadCode.
                dr["起始代码"] = Convert.ToString(invvol.HeadCode).PadLeft(8, '0');
                dr["起始号码"] = Convert.ToString(InvoiceHelper.GetLastNumber(invvol)).PadLeft(8, '0');
                dr["应开份数"] = invvol.BuyNumber.ToString();
                dr["领取日期"] = invvol.BuyDate.ToString("yyyyMMdd");
                // Every row starts with the same template; the combo column bound to this field
                // lets staff change it row by row.
                dr["票样名称"] = defaultFormat;
                items.Rows.Add(dr);
            }
            // Binding fills the grid columns by name, including the combo column whose
            // DataPropertyName is 票样名称.
            dataGridView1.DataSource = items;
            this.CreateTempVolDgv();
        }

        /// <summary>
        /// 卷票重新登记修改票样时候，查询出的发票使用的票样窗口构造函数
        /// </summary>
        /// <param name="invVols">发票卷列表</param>
        /// <param name="formats">票样列表</param>
        public SetVolticketFormat(List<InvVolumeApp> invVols, List<string> formats)
        {
            InitializeComponent();
            this.Text = "临时使用其他票样的发票种类";
            // "保存" routes save_Click to UpdateRepaidInvVolume.
            this.ok.Text = "保存";
            // Checking may write a fallback template to the store before the form is even shown.
            List<string> seletedFormat = GetstrLstFormat(invVols, formats);
            DataTable VolTemp = WriteToDataTable(invVols, seletedFormat);
            this.dataGridView1.DataSource = VolTemp;
            this.CreateTempVolDgv();
        }
        #region 根据传入参数获得发票发票信息
        /// <summary>
        /// 新卷临时datatable
        /// </summary>
        /// <returns></returns>
        private System.Data.DataTable NewVolTempDataTable()
        {
            // These column names are the keys used by the grid setup, the combo binding and both
            // save methods, so a rename must be made in every place.
            System.Data.DataTable dt = new System.Data.DataTable();
            
            dt.Columns.Add("发票种类", typeof(string));
            dt.Columns.Add("起始代码", typeof(string));
            dt.Columns.Add("起始号码", typeof(string));
            dt.Columns.Add("应开份数", typeof(string));
            dt.Columns.Add("领取日期", typeof(string));
            dt.Columns.Add("票样名称", typeof(string));

            return dt;
        }

        /// <summary>
        /// 获得票样格式列表
        /// </summary>
        /// <param name="invVols"></param>
        /// <param name="volumeFormats"></param>
        /// <returns></returns>
        private List<string> GetstrLstFormat(List<InvVolumeApp> invVols, List<string> volumeFormats)
        {
            //获得员工输入列表框的票样格式
            List<string> types = new List<string>();
            // Built-in templates accepted as valid; a stored template outside this list and the
            // script-print keys gets replaced.
            types.Add(InvFormatConstants.NEW12inch);
            types.Add(InvFormatConstants.NEW7inch);
            types.Add(InvFormatConstants.NEW76mmX177mm);
            types.Add(InvFormatConstants.DZFP76MM);
            types.Add(InvFormatConstants.NEW82mmX177mm);
            types.Add(InvFormatConstants.NEW11inch);
            types.Add(InvFormatConstants.NEW27inch);
            types.Add(InvFormatConstants.NEW1inch);
            types.Add(InvFormatConstants.NEW30inch);
            types.Add(InvFormatConstants.DZFPC1);
            types.Add(InvFormatConstants.NEW3inch);
            // Keys of the script print-template map extend the accepted list; IndexOf keeps
            // duplicates out, and an empty map leaves only the built-ins.
            Dictionary<string, int> jsPrintTemplate = ToolUtil.GetJsPrintTemplate();
            if (jsPrintTemplate.Count > 0)
            {
                foreach (string  s in jsPrintTemplate.Keys)
                {
                    int iFind = types.IndexOf(s);
                    if (iFind == -1)
                    {
                        types.Add(s);
                    }
                }
            }
            //检查发票种类是否可用，如果可用就使用此种类，如果不可用就使用默认种类
            List<string> seleted = new List<string>();
            // volumeFormats is read at the same index as invVols, so it needs at least as many
            // entries, or the indexer throws ArgumentOutOfRangeException.
            for (int i = 0; i < invVols.Count; i++)
            {
                // Example: a roll stored with a template name missing from the list gets NEW12inch
                // written back to the store and also returned, so the store and the grid agree
                // afterwards.
                if (-1 == types.IndexOf(volumeFormats[i]))
                {
                    invVolumeBLL.UpdateVolumeFormat(invVols[i], InvFormatConstants.NEW12inch);
                    seleted.Add(InvFormatConstants.NEW12inch);
                }
                else
                {
                    seleted.Add(volumeFormats[i]);
                }
            }
            // Parallel to invVols: entry i is the template for roll i.
            return seleted;
        }

        /// <summary>
        /// 写数据库到datatable里
        /// </summary>
        /// <param name="invVols"></param>
        /// <param name="formats"></param>
        /// <returns></returns>
        private System.Data.DataTable WriteToDataTable(List<InvVolumeApp> invVols, List<string> formats)
        {
            // Same schema as the first constructor, so the column setup and the save methods work
            // in both modes.
            System.Data.DataTable dt = NewVolTempDataTable();

            for (int i = 0; i < invVols.Count; i++)
            {
                DataRow dr = dt.NewRow();
                dr["发票种类"] = invVols[i].TypeCode;
                dr["起始代码"] = Convert.ToString(invVols[i].HeadCode).PadLeft(8, '0');
                dr["起始号码"] = Convert.ToString(InvoiceHelper.GetLastNumber(invVols[i])).PadLeft(8, '0');
                dr["应开份数"] = invVols[i].BuyNumber.ToString();
                dr["领取日期"] = invVols[i].BuyDate.ToString("yyyyMMdd");
                // formats is indexed like invVols and must be at least as long.
                dr["票样名称"] = formats[i];

                dt.Rows.Add(dr);
            }

            return dt;
        }
        #endregion
        #region 设置dataGridView数据源
        /// <summary>
        /// 实例化界面上控件
        /// </summary>
        private void InitializeComponent()
        {
            this.LoadPanel();
            this.CreateDataGridViewComCol();
            this.dataGridView1.ColumnAdd(this.dgcVolFormat);
        }

        /// <summary>
        /// 创建下拉列表控件
        /// </summary>
        private void CreateDataGridViewComCol()
        {
            // 票样名称
            this.dgcVolFormat = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dgcVolFormat.HeaderText = "票样名称";
            this.dgcVolFormat.Name = "票样名称";
            // The binding reads and writes the 票样名称 table column through this combo column, and
            // the chosen value goes back into the row.
            this.dgcVolFormat.DataPropertyName = "票样名称";
            // The weight 26 sets this column's share of the width against the other fill weights
            // (15, 13, 13, 13, 20).
            this.dgcVolFormat.FillWeight = 26F;
            string displayMember = string.Empty;
            string valueMember = string.Empty;
            // The helper returns the template table along with the names of its display and value
            // columns; a cell value missing from the value column raises the grid's DataError
            // event.
            DataTable formatTable = InvoiceHelper.BuildPrintTemplateTable(out displayMember, out  valueMember);
            this.dgcVolFormat.DisplayMember = displayMember;
            this.dgcVolFormat.ValueMember = valueMember;
            this.dgcVolFormat.DataSource = formatTable;
            this.dgcVolFormat.ReadOnly = false;
        }
        #endregion
        #region 按钮事件处理

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mantain_Click(object sender, EventArgs e)
        {
            // Closes without saving anything.
            this.Close();
        }

        /// <summary>
        /// 从税控设备重新读取临时票样种类
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void reflush_Click(object sender, EventArgs e)
        {
            // Reads the current stock from the tax device and keeps only the rolls of type 41.
            List<InvVolumeApp> volInfoList = InvoiceHelper.FilterByInvType(this.TaxCardInstance.GetInvStock(), 41);
            List<InvVolumeApp> tempVolList = new List<InvVolumeApp>();
            //检查票样是否有效，如果无效，设置为新票样
            foreach (InvVolumeApp invVol in volInfoList)
            {
                InvVolumeApp appInfo = invVol;
                string res = this.invVolumeBLL.GetVolumeFormat(appInfo);
                // Only rolls with no stored template (an empty string) are collected; rolls that
                // already have one keep it.
                if (res.Equals(string.Empty))
                {
                    tempVolList.Add(appInfo);
                }
            }

            if (tempVolList.Count > 0)
            {
                foreach (InvVolumeApp appInfo in tempVolList)
                {
                    InvVolumeApp tempVol = appInfo;
                    // New entries get NEW12inch through SetVolumeFormat, while GetstrLstFormat
                    // repairs existing invalid ones through UpdateVolumeFormat.
                    this.invVolumeBLL.SetVolumeFormat(tempVol, InvFormatConstants.NEW12inch);
                }
            }
            //写数据库，并重新读取临时票样种类
            List<InvVolumeApp> newLst = new List<InvVolumeApp>();
            List<string> newForLst = new List<string>();            
            // The grid is rebuilt from everything the store holds, not only the device rolls read
            // above.
            invVolumeBLL.GetVolumeFormats(out newLst, out newForLst);
            // Checks the templates and may write fallbacks before the grid is bound.
            List<string> strFor = GetstrLstFormat(newLst, newForLst);
            DataTable newVolTemp = WriteToDataTable(newLst, strFor);
            this.dataGridView1.DataSource = newVolTemp;
        }

        /// <summary>
        /// 增加此票样的发票种类
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void save_Click(object sender, EventArgs e)
        {
            bool flag = true;
            //操作卷票临时票样
            if (this.ok.Text.Equals("保存并打印"))
            {
                // The mode comes from the button caption set in the constructor.
                flag = UpdateNewInvVolume();
            }
            //操作重登记临时票样
            else if (ok.Text.Equals("保存"))
            {
                flag = UpdateRepaidInvVolume();
            }

            if (!flag)
            {
                MessageBox.Show("保存失败");
                return;
            }

            // The form closes after a successful save, and also when the caption matches neither
            // branch.
            this.Close();
        }
        #endregion

        /// <summary>
        /// 发票种类票样临时票样对应关系
        /// </summary>
        /// <returns></returns>
        private bool UpdateNewInvVolume()
        {
            // Dictionary.Add throws ArgumentException if two rows build keys that compare equal
            // under InvVolumeApp's equality.
            Dictionary<InvVolumeApp, string> i = new Dictionary<InvVolumeApp, string>();
            InvVolumeApp cur;

            //获得员工提交的格式
            foreach (DataGridViewRow dr in dataGridView1.Rows)
            {
                if (dr.IsNewRow)
                {
                    continue;
                }
                cur = new InvVolumeApp();
                cur.TypeCode = dr.Cells["发票种类"].Value.ToString();
                // Parses the zero-padded text back, e.g. "00000123" gives 123.
                cur.HeadCode = Convert.ToUInt32(dr.Cells["起始代码"].Value);
                // Number and BuyNumber both take the 应开份数 value; ToUInt16 throws OverflowException
                // above 65535.
                cur.Number = Convert.ToUInt16(dr.Cells["应开份数"].Value);
                cur.BuyNumber = Convert.ToUInt16(dr.Cells["应开份数"].Value);
                cur.BuyDate = Convert.ToDateTime(dr.Cells["领取日期"].Value);

                i.Add(cur, dr.Cells["票样名称"].Value.ToString());
            }

            // The store's result goes back to save_Click.
            return this.invVolumeBLL.SetVolumeFormats(i);
        }

        /// <summary>
        /// 发票种类票样临时票样对应关系
        /// </summary>
        /// <returns></returns>
        private bool UpdateRepaidInvVolume()
        {
            // Same row mapping as UpdateNewInvVolume, but without BuyDate, and sent to
            // UpdateVolumeFormats instead of SetVolumeFormats.
            Dictionary<InvVolumeApp, string> i = new Dictionary<InvVolumeApp, string>();
            InvVolumeApp cur;

            //获得员工提交的格式
            foreach (DataGridViewRow dr in dataGridView1.Rows)
            {
                if (dr.IsNewRow)
                {
                    continue;
                }
                cur = new InvVolumeApp();
                cur.TypeCode = dr.Cells["发票种类"].Value.ToString();
                cur.HeadCode = Convert.ToUInt32(dr.Cells["起始代码"].Value);
                cur.Number = Convert.ToUInt16(dr.Cells["应开份数"].Value);
                cur.BuyNumber = Convert.ToUInt16(dr.Cells["应开份数"].Value);

                i.Add(cur, dr.Cells["票样名称"].Value.ToString());
            }

            return this.invVolumeBLL.UpdateVolumeFormats(i);
        }
        /// <summary>
        /// 释放组件
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Releases the component container when disposing from code, then lets the base form
            // clean up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 加载panel
        /// </summary>
        private void CreateTempVolumeControls()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetVolticketFormat));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            // Layout is suspended while sizes and docking are set, and resumed once the loader has
            // been added.
            this.SuspendLayout();
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(600, 350);
            this.xmlComponentLoader1.TabIndex = 2;
            // The loader builds the grid and buttons from this XML layout and fills the whole
            // client area.
            this.xmlComponentLoader1.XMLPath = "Fplygl\\Xml\\SetVolticketFormat.Xml";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 350);
            this.Controls.Add(this.xmlComponentLoader1);
            this.MinimizeBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SetVolticketFormat";
            this.TabText = "SetVolticketFormat";
            this.Text = "临时使用其他票样的发票种类";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets grid behaviour and each column's width share and edit rights by column name; only
        /// the template column stays editable.
        /// </summary>
        private void CreateTempVolDgv()
        {
            #region 发票DataGrad属性
            //不允许删除行
            this.dataGridView1.AllowUserToDeleteRows = false;
            //填充列，填充宽度
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            //整行选择
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            //可编辑
            this.dataGridView1.ReadOnly = false;
            //设置风格
            this.dataGridView1.GridStyle = Alritec.Framework.Plugin.Core.Controls.CustomStyle.Default;
            //设置列属性
            this.dataGridView1.Columns["发票种类"].FillWeight = 15;
            this.dataGridView1.Columns["起始代码"].FillWeight = 13;
            this.dataGridView1.Columns["起始号码"].FillWeight = 13;
            this.dataGridView1.Columns["应开份数"].FillWeight = 13;
            this.dataGridView1.Columns["领取日期"].FillWeight = 20;
            //设置不可修改列属性
            this.dataGridView1.Columns["发票种类"].ReadOnly = true;
            this.dataGridView1.Columns["起始代码"].ReadOnly = true;
            this.dataGridView1.Columns["起始号码"].ReadOnly = true;
            this.dataGridView1.Columns["应开份数"].ReadOnly = true;
            this.dataGridView1.Columns["领取日期"].ReadOnly = true;
            // Hidden columns still hold values, because both save methods read 起始代码 and 应开份数 from
            // the row cells.
            this.dataGridView1.Columns["起始代码"].Visible = false;
            this.dataGridView1.Columns["应开份数"].Visible = false;
            #endregion
        }
        #region 设计界面控件
        
        /// <summary>
        /// Filled by LoadPanel from the controls the XML loader creates.
        /// </summary>
        protected Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader xmlComponentLoader1;
        private Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dataGridView1;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN ok;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN reflush;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN cancel;

        /// <summary>
        /// 设计界面控件
        /// </summary>
        private void LoadPanel()
        {
            // The loader must exist before any control can be looked up by name.
            this.CreateTempVolumeControls();
            // Controls are found by their names in the XML layout, so these names must match the
            // layout file.
            this.dataGridView1 = this.xmlComponentLoader1.GetControlByName<Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid>("dataGridView1");
            this.ok = this.xmlComponentLoader1.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecBTN>("ok");
            this.reflush = this.xmlComponentLoader1.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecBTN>("reflush");
            this.cancel = this.xmlComponentLoader1.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecBTN>("cancel");
            
            // The ok button saves, reflush reloads from the device and store, and cancel closes.
            this.ok.Click += new System.EventHandler(this.save_Click);
            this.reflush.Click += new System.EventHandler(this.reflush_Click);
            this.cancel.Click += new System.EventHandler(this.mantain_Click);
        }
        #endregion
    }
}
