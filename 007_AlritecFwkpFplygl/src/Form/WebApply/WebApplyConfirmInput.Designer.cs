using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Alritec.Fwkp.Fplygl.Form.WebApply
{
    partial class WebApplyConfirmInput
    {
        private System.ComponentModel.IContainer components = null;
        protected Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader xmlComponentLoader1;
        private ToolStrip toolStrip;
        private ToolStripButton btnNewLine;
        private ToolStripButton btnDeleteLine;
        private ToolStripButton btnClear;
        private ToolStripButton btnDisplay;
        private AlritecBTN btnSave;
        private AlritecBTN btnBack;
        private CustomStyleDataGrid dataGridView;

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
            System.ComponentModel.ComponentResourceManager res = new System.ComponentModel.ComponentResourceManager(typeof(WebApplyConfirmInput));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(428, 339);
            this.xmlComponentLoader1.TabIndex = 5;
            this.xmlComponentLoader1.XMLPath = "Fplygl/XML/WebApply/applyEleLineData.xml";
            // 
            // WebApplyConfirmInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 339);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebApplyEleLineInfo";
            this.TabText = "WebApplyEleLineInfo";
            this.Text = "明细申请信息确认";
            this.ResumeLayout(false);
        }

        private void initDataGridView()
        {
            dataGridView.AllowUserToDeleteRows = false;
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            dataGridView.Columns[FormatString.Slxh].Visible = false;
        }

        private void initControls()
        {
            InitializeComponent();

            this.toolStrip = xmlComponentLoader1.GetControlByName<ToolStrip>("toolStrip");
            this.btnNewLine = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnNewLine");
            this.btnDeleteLine = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnDeleteLine");
            this.btnClear = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnClear");
            this.btnDisplay = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnDisplay");
            this.btnSave = xmlComponentLoader1.GetControlByName<AlritecBTN>("btnSave");
            this.btnBack = xmlComponentLoader1.GetControlByName<AlritecBTN>("btnBack");
            this.dataGridView = xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>("dataGridView");

            btnNewLine.Click += btnNewLine_Click;
            btnDeleteLine.Click += btnDeleteLine_Click;
            btnClear.Click += toolBack_Click;
            btnDisplay.Click += toolSave_Click;
            btnSave.Click += btnSave_Click;
            btnBack.Click += btnBack_Click;

            this.dataGridView.EditingControlShowing += dataGridView_EditingControlShowing;
            this.btnNewLine.Margin = new System.Windows.Forms.Padding(20, 1, 0, 2);
            ControlStyleUtil.SetToolStripStyle(this.toolStrip);
            initDataGridView();
        }

        private void dataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            TextBoxRegex textBoxRegex = (TextBoxRegex)e.Control;
            textBoxRegex.KeyPress -= new KeyPressEventHandler(dataGridView_KeyPress);
            textBoxRegex.KeyPress += new KeyPressEventHandler(dataGridView_KeyPress);
            textBoxRegex.RegexText = "^[0-9]{1,15}$";
        }

        private void dataGridView_MouseClick(object sender, MouseEventArgs e)
        {
        }

        private void dataGridView_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\b"))
            {
                e.Handled = false;
            }
            else
            {
                if (!char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
                if (!char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                }
                else
                {
                    int limitWay = 0;
                    string name = dataGridView.CurrentCell.OwningColumn.Name;
                    if (name == "BeginNum")
                    {
                        if ("04" == strType ||
                            "05" == strType ||
                            "13" == strType)
                        {
                            limitWay = 12;
                        }
                        else
                        {
                            limitWay = 10;
                        }
                    }
                    else if (name == "EndNum" ||
                             name == "Count")
                    {
                        limitWay = 8;
                    }
                    else
                    {
                        limitWay = 12;
                    }
                    TextBox textBox = (TextBox)sender;
                    if (textBox.Text.Length >= limitWay
                        && textBox.SelectedText.Length == 0)
                    {
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
