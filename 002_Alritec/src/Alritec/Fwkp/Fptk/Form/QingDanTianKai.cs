/*
 * Shows an invoice's goods list from an XML-described layout, either editable or read-only, and
 * tells the caller how it was closed. The constructor builds the controls, looks each one up by
 * name, then sets visibility and read-only state from its flags. Entering a cell updates a row
 * counter in the status bar, and printing picks a print style from Fplx and the invoice number.
 * Both close buttons set DialogResult to OK, so after the dialog returns the caller reads IsToMX
 * to tell which one was used.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Print;

namespace Alritec.Fwkp.Fptk.Form
{
    public class QingDanTianKai : BaseForm
    {
        private log4net.ILog logger = LogUtil.GetLogger<QingDanTianKai>();

        /// <summary>
        /// Decides the print style. Any value other than PTFP, ZYFP or JDCFP makes printing do
        /// nothing, so it should be set before the print button is used.
        /// </summary>
        private InvoiceType2 fplx;

        private IContainer components = null;
        private XmlComponentLoader xmlComponentLoader1;
        private AlritecLBL lblFpdm;
        private AlritecLBL lblFphm;
        internal CustomStyleDataGrid dataGrid;
        private ToolStripButton btnMX;
        private ToolStripButton btnPrint;
        private ToolStripSeparator Separator;
        internal ToolStripButton addButton;
        internal ToolStripButton editButton;
        internal ToolStripButton removeButton;
        internal ToolStripButton checkButton;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel tslbCount;
        private ToolStrip toolStrip1;
        private ToolStripButton btnHide;

        public InvoiceType2 Fplx
        {
            get { return fplx; }
            set { fplx = value; }
        }

        /// <summary>
        /// Set only by the two close handlers. It stays false if the dialog is closed any other
        /// way.
        /// </summary>
        private bool isToMX = false;

        public bool IsToMX
        {
            get { return isToMX; }
        }

        public QingDanTianKai(bool readOnly, String fpdm, String fphm, bool isdzfp = false)
        {
            // Must run first: it loads the layout, assigns every control field used below and
            // leaves the print button disabled, so only the read-only branch enables it.
            InitializeComponent();
            dataGrid.GridStyle = CustomStyle.AutoGreen;
            dataGrid.ImeMode = ImeMode.NoControl;
            dataGrid.KeyDown += new KeyEventHandler(gdBlank_KeyDown);
            dataGrid.CellEnter += new DataGridViewCellEventHandler(gdBlank_CellEnter);
            lblFpdm.Text = fpdm;
            lblFphm.Text = fphm;


            // isdzfp hides printing in both modes, even when the read-only branch enables the
            // button.
            if (isdzfp)
            {
                btnPrint.Visible = false;
                Separator.Visible = false;
            }
            if (readOnly)
            {
                addButton.Visible = false;
                editButton.Visible = false;
                removeButton.Visible = false;
                btnPrint.Enabled = true;
                dataGrid.ReadOnly = true;
                btnHide.Visible = false;

                this.Text = "发票详细信息";
            }
            else
            {
                // In editable mode only this caption changes; the editing buttons stay as the
                // layout loaded them.
                btnMX.Text = "转赋税(&M)";
            }
        }

        void gdBlank_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // e.RowIndex is zero-based, so entering the third of ten rows shows row 3 of 10.
            int num = dataGrid.RowCount;
            int num1 = e.RowIndex;
            tslbCount.Text = string.Format("第{0}行/共计{1}行", num1 + 1, num);
        }

        private void gdBlank_KeyDown(object sender, KeyEventArgs e)
        {
            // Every Delete keypress in the grid is marked handled; other keys are left alone.
            if (e.KeyValue == (int)Keys.Delete) e.Handled = true;
        }

        private void btnHide_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog, and IsToMX reads false.
            isToMX = false;
            DialogResult = DialogResult.OK;
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // An empty list, an unknown invoice type or an invoice number that does not parse as
            // an int all return without printing or any message. For example, "00012345" parses to
            // 12345.
            if (dataGrid.Rows.Count <= 0) return;
            string PrintStyle = "";

            if (fplx == InvoiceType2.PTFP)
            {
                PrintStyle = Print.PrintConst.Print_Styple_PTQD;
            }
            else if (fplx == InvoiceType2.ZYFP)
            {
                PrintStyle = Print.PrintConst.Print_Styple_ZYQD;
            }
            else if (fplx == InvoiceType2.JDCFP)
            {
                PrintStyle = Print.PrintConst.Print_Styple_JDCQD;
            }
            int num;
            if (PrintStyle != "" && int.TryParse(lblFphm.Text, out num))
            {
                DoPrint(PrintStyle, lblFpdm.Text, num);
            }

        }

        private void DoPrint(string strPrintStyle, string strFpdm, int iFphm)
        {
            string tips = "";
            try
            {
                //实例化打印对象
                IPrint printfp = FPPrint.Create(strPrintStyle, strFpdm, iFphm, false);
                // After printing, IsPrint gives the outcome. BlankNotPrint is the only value that
                // raises no message, BlankHasPrinted gets its own tip, and any other value is
                // reported as a print failure.
                printfp.Print(true);
                if (printfp.IsPrint == Print.PrintConst.BlankHasPrinted)
                {
                    tips = "抄报未打印，请重新打印抄报";
                }
                else if (printfp.IsPrint != Print.PrintConst.BlankNotPrint)
                {
                    tips = "发票打印失败";
                }

            }
            catch (Exception e)
            {
                // Any exception from creating or running the printer is logged and reported as a
                // failure, instead of reaching the button handler.
                logger.Error("QingDanPrint" + e.Message);
                tips = "发票打印失败";
            }
            if (!string.IsNullOrEmpty(tips))
            {
                // The number is padded back to eight digits for the message, so 12345 shows as
                // 00012345.
                MessageManager.ShowMsgBox("INP-234006", "", new string[2] { iFphm.ToString("00000000"), tips });
            }
        }

        private void btnMX_Click(object sender, EventArgs e)
        {
            if (dataGrid.Rows.Count > 0)
            {
                // Moving the current cell ends any edit in progress, so a half-typed value is
                // committed before the dialog closes.
                dataGrid.CurrentCell = dataGrid[0, 0];
            }

            // IsToMX becomes true.
            isToMX = true;
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeDesigner()
        {
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.Text = "清单填开";
            string mainPath = PropertyUtil.GetValue("MAIN_PATH");
            // The layout is read from the MAIN_PATH setting plus Bin\Xml. Every control name
            // looked up in InitializeComponent must exist in that XML.
            this.xmlComponentLoader1.XMLPath = mainPath + @"\Bin\Xml\QingDanTianKai.xml";
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.ClientSize = new Size(804, 495);
            this.Controls.Add(this.xmlComponentLoader1);
            this.Name = "QingDanTianKai";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "清单填开";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Loads the layout first, then fetches each control by its XML name. addButton, editButton
        /// and removeButton map to differently named entries.
        /// </summary>
        private void InitializeComponent()
        {
            InitializeDesigner();
            dataGrid = xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>("gdBlank");
            lblFpdm = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblFpdm");
            lblFphm = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblFphm");
            btnMX = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnMX");
            btnPrint = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnPrint");
            addButton = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnToMX");
            editButton = xmlComponentLoader1.GetControlByName<ToolStripButton>("btn_chayue");
            removeButton = xmlComponentLoader1.GetControlByName<ToolStripButton>("btn_kucun");
            checkButton = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnCheck");
            statusStrip1 = xmlComponentLoader1.GetControlByName<StatusStrip>("statusStrip1");
            tslbCount = xmlComponentLoader1.GetControlByName<ToolStripStatusLabel>("tslbCount");
            btnHide = xmlComponentLoader1.GetControlByName<ToolStripButton>("btnHide");
            Separator = xmlComponentLoader1.GetControlByName<ToolStripSeparator>("Separator");
            toolStrip1 = xmlComponentLoader1.GetControlByName<ToolStrip>("toolStrip1");
            ControlStyleUtil.SetToolStripStyle(toolStrip1);
            checkButton.CheckOnClick = true;
            btnPrint.Enabled = false;
            btnMX.Click += new EventHandler(btnMX_Click);
            btnPrint.Click += new EventHandler(btnPrint_Click);
            btnHide.Click += new EventHandler(btnHide_Click);
        }

    }
}
