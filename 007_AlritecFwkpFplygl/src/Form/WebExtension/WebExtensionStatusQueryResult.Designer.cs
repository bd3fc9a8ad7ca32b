namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    partial class WebExtensionStatusQueryResult
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader xmlComponentLoader1;
        private Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dataGridViewExtensionQuery;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebExtensionStatusQueryResult));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(801, 339);
            this.xmlComponentLoader1.TabIndex = 6;
            this.xmlComponentLoader1.XMLPath = "Config\\fpdyGUI&子菜单\\网版签开\\WebExtensionStatusQueryResult.xml";
            // 
            // WebExtensionStatusQueryResult
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(801, 339);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebExtensionStatusQueryResult";
            this.TabText = "WebExtensionStatusQueryResult";
            this.Text = "网版状态查询";
            this.ResumeLayout(false);

        }
        #endregion

        private void InitializeCustomComponent()
        {
            InitializeComponent();

            dataGridViewExtensionQuery = xmlComponentLoader1.GetControlByName<Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid>("CustomStyleDataGridView1"); ;

            InitializeCustomGridComponent();
        }

        private void InitializeCustomGridComponent()
        {
            dataGridViewExtensionQuery.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;

            dataGridViewExtensionQuery.Columns["machineNum"].FillWeight = 9;
            dataGridViewExtensionQuery.Columns["typeName"].FillWeight = 18;
            dataGridViewExtensionQuery.Columns["typeCode"].FillWeight = 10;
            dataGridViewExtensionQuery.Columns["startNum"].FillWeight = 9;
            dataGridViewExtensionQuery.Columns["endNum"].FillWeight = 9;
            dataGridViewExtensionQuery.Columns["count"].FillWeight = 8;
            dataGridViewExtensionQuery.Columns["buyDate"].FillWeight = 9;
            dataGridViewExtensionQuery.Columns["allocStatus"].FillWeight = 11;
            
            dataGridViewExtensionQuery.ReadOnly = true;
        }
    }
}
