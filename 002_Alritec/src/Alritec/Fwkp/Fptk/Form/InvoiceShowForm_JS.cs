/*
 * Shows one issued invoice at a time from a caller-supplied list of string records, querying each
 * through an IInvoiceService and mirroring it into read-only controls that are looked up by name
 * from an XML-described layout. The constructor wires the controls and loads the record at the
 * given index; Page Down and Page Up move CurrentIndex and rerun InitialData, which wraps the
 * queried InvoiceInfo in an Invoice held as CurrentInvoice and fills labels, totals and the item
 * grid from it. Grid rows are written by FillSPGrid, which formats each item's rate through p_Slv
 * and refreshes the totals after every row. While the item-list window opened by birthButton_Click
 * exists, sgchipGrid points at its grid and sends the tax toggle and statistics handlers there;
 * clearing it afterwards sends them back to sPGrid. Printing and the returned-mark service call
 * take their keys from InputInvoice, and the returned-mark call writes its outcome back into the
 * caller's record list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using log4net;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Print;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.Fwkp.Fptk.Common.Forms;
using App.Invoicing;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// The caller reads how the form ended through DialogResult: OK from the confirm button, or
    /// Ignore when paging reaches a record whose type this form does not display in place.
    /// </summary>
    public class InvoiceShowForm_JS : DockForm
    {
        private IContainer components;
        /// <summary>
        /// Hosts the whole layout. Every other control field is fetched from it by name in
        /// InitializeControls, so a name changed in the layout file must be changed there too.
        /// </summary>
        private XmlComponentLoader uiLoader;
        private AlritecLBL fphmTitleTextBox;
        private AlritecLBL fpdmTextBox;
        private AlritecLBL kprqTextBox;
        private AlritecLBL fphmTextBox;
        private AlritecLBL jqbhTextBox;
        private AlritecLBL dyaLabel;
        private AlritecCMB dyacmbBox;
        private AlritecLBL jvcodeLBL;
        private AlritecTXT bzTextBox;
        private AlritecLBL kprTextBox;
        private ToolStripButton okButton;
        private ToolStripButton printButton;
        private ToolStripSeparator fillLabel2;
        private ToolStripButton currSelectButton;
        private ToolStripButton cancelButton;
        private ToolStripDropDownButton toolFPDY;
        private ToolStripMenuItem HZQD_BSDY;
        private ToolStripMenuItem LJDY;
        private ToolStripButton qujianButton;
        private ToolStripButton saveButton;
        private ToolStripButton birthButton;
        private ToolStripButton editButton;
        private ToolStripButton addButton;
        private ToolStripButton deleteButton;
        private CustomStyleDataGrid sPGrid;
        private ToolStripButton statisticsButton;
        private ToolStripButton switchIsContainTaxButton;
        private AlritecPNL jpg;
        private AlritecLBL dxLabel;
        private AlritecLBL hjjeLable;
        private AlritecLBL hjseLabel;
        private AlritecLBL hjhslLabel;
        private AlritecLBL jsLabel;
        private AlritecLBL fplxLabel;
        private AlritecLBL bzLabel;
        private AlritecMultiCombox gfdzCMB;
        private AlritecMultiCombox gfshCMB;
        private AlritecMultiCombox gfmcCMB;
        private AlritecMultiCombox xfnsrsbhCMB;
        private AlritecMultiCombox xfmcCMB;
        private AlritecMultiCombox gfyhzhCMB;
        private AlritecMultiCombox xfyhzhCMB;
        private AlritecMultiCombox xfdzCMB;
        private AlritecMultiCombox fhrCMB;
        private AlritecMultiCombox skrCMB;
        private ToolStripButton filterButton;
        private ToolStripDropDownButton nsrtsDDB;
        private ToolStripMenuItem biaocunMenuItem;
        private ToolStripMenuItem fuzhileftMenuItem;
        private ToolStripMenuItem ljdyButton;
        private ToolStripDropDownButton hkckDDB;
        private ToolStripMenuItem bszdyMenuItem;
        private ToolStripMenuItem hzqdbszdyMenuItem;
        private ToolStripMenuItem ljbszdyMenuItem;
        private ToolStripButton btnglgl;
        private ToolStripButton btnGlpici;
        private AlritecPNL contentPnl;
        private ToolStrip toolStrip1;
        private AlritecLBL fphmLabel;
        private AlritecPNL mainPnl;
        private AlritecPIC picErr1;
        private AlritecPIC picErr2;
        private ILog log;
        /// <summary>
        /// Rate choices built by GetSLV from the invoice's rate string; rebuilt each time
        /// InitialData loads a record.
        /// </summary>
        private List<SLV> sqslv;
        /// <summary>
        /// Display model built from InputInvoice in InitialData. Totals, item rows, the tax toggle
        /// and the print check all read from it.
        /// </summary>
        protected BusinessObject.Invoice CurrentInvoice;
        private InvoiceType2 fplx;
        /// <summary>
        /// Created in the constructor before the first InitialData call, which needs it for
        /// FormatNumber; paging queries through it as well.
        /// </summary>
        private IInvoiceService invoiceService;
        /// <summary>
        /// Set by InitialData when position 5 of yysbz is "2"; GetSLV then offers only the single
        /// 免税 rate for PTFP invoices.
        /// </summary>
        private bool isShowSqdhzd;
        /// <summary>
        /// Reset at the start of every InitialData call and set when yysbz marks a ZYFP invoice. It
        /// selects the window title, shows the category combo and decides whether a 0.05 rate can
        /// produce the HYSY choice in GetSLV.
        /// </summary>
        private bool isZzsqdfp;
        /// <summary>
        /// One tooltip serves both paging directions, so a single Hide call clears whichever
        /// message is showing.
        /// </summary>
        private ToolTip _tooltip;
        /// <summary>
        /// Non-null only while birthButton_Click builds and shows the list window;
        /// DisableHSCheckBox touches the list window's toggle only during that span.
        /// </summary>
        private QingDanTianKai QingDanDY;
        /// <summary>
        /// The list window's tax toggle, taken over in CheckForList so its clicks reach
        /// button3_Click.
        /// </summary>
        private ToolStripButton qdContainTaxButton;
        /// <summary>
        /// Index into InvoiceRecords of the invoice on screen. KeyUP keeps it within 0 to Count -
        /// 1, and the caller can read it after the form closes.
        /// </summary>
        internal int CurrentIndex;
        /// <summary>
        /// Caller-owned list. Each entry holds the type text at [0], the query keys at [1] and [2]
        /// ([2] must parse as int), and "1" at [3] when already returned. tuigui_Click writes [3]
        /// back in place, so the caller sees the change.
        /// </summary>
        internal List<string[]> InvoiceRecords;
        /// <summary>
        /// Raw query result for the current record. Printing and the returned-mark service take
        /// their keys from it rather than from CurrentInvoice.
        /// </summary>
        private InvoiceInfo InputInvoice;
        /// <summary>
        /// Null except while the list window is open. button3_Click and statisticsButton_Click test
        /// it to decide which grid they act on.
        /// </summary>
        private CustomStyleDataGrid sgchipGrid;

        /// <summary>
        /// Disposes the container only for explicit disposal; when called with disposing false only
        /// the base class runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds only the loader and the form chrome. The loader fills the client area and reads
        /// the real control layout from the XML file named here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InvoiceShowForm_JS));
            this.uiLoader = new XmlComponentLoader();
            base.SuspendLayout();
            this.uiLoader.BackColor = Color.Transparent;
            this.uiLoader.Dock = DockStyle.Fill;
            this.uiLoader.Location = new Point(0, 0);
            this.uiLoader.Name = "uiLoader";
            this.uiLoader.Size = new Size(548, 702);
            this.uiLoader.TabIndex = 0;
            this.uiLoader.XMLPath = @"..\config\components\InvoiceShowForm_JS.xml";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(548, 702);
            base.Controls.Add(this.uiLoader);
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(550, 540);
            base.Name = "InvoiceShowForm_JS";
            base.TabText = "发票详情";
            this.Text = "发票详情";
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Must run before any control field is used: it runs InitializeComponent, fetches every
        /// control from the loader by name, fixes read-only and visibility defaults and subscribes
        /// the toolbar handlers exactly once.
        /// </summary>
        private void InitializeControls()
        {
            this.InitializeComponent();
            this.okButton = this.uiLoader.GetControlByName<ToolStripButton>("okButton");
            this.qujianButton = this.uiLoader.GetControlByName<ToolStripButton>("qujianButton");
            this.qujianButton.CheckOnClick = false;
            this.toolFPDY = this.uiLoader.GetControlByName<ToolStripDropDownButton>("toolFPDY");
            this.HZQD_BSDY = this.uiLoader.GetControlByName<ToolStripMenuItem>("HZQD_BSDY");
            this.LJDY = this.uiLoader.GetControlByName<ToolStripMenuItem>("LJDY");
            this.saveButton = this.uiLoader.GetControlByName<ToolStripButton>("saveButton");
            this.saveButton.Visible = false;
            this.biaocunMenuItem = this.uiLoader.GetControlByName<ToolStripMenuItem>("biaocunMenuItem");
            this.fuzhileftMenuItem = this.uiLoader.GetControlByName<ToolStripMenuItem>("fuzhileftMenuItem");
            this.ljdyButton = this.uiLoader.GetControlByName<ToolStripMenuItem>("ljdyButton");
            this.filterButton = this.uiLoader.GetControlByName<ToolStripButton>("filterButton");
            this.nsrtsDDB = this.uiLoader.GetControlByName<ToolStripDropDownButton>("nsrtsDDB");
            this.nsrtsDDB.Visible = false;
            this.hkckDDB = this.uiLoader.GetControlByName<ToolStripDropDownButton>("hkckDDB");
            this.bszdyMenuItem = this.uiLoader.GetControlByName<ToolStripMenuItem>("bszdyMenuItem");
            this.hzqdbszdyMenuItem = this.uiLoader.GetControlByName<ToolStripMenuItem>("hzqdbszdyMenuItem");
            this.ljbszdyMenuItem = this.uiLoader.GetControlByName<ToolStripMenuItem>("ljbszdyMenuItem");
            this.printButton = this.uiLoader.GetControlByName<ToolStripButton>("printButton");
            this.cancelButton = this.uiLoader.GetControlByName<ToolStripButton>("cancelButton");
            this.currSelectButton = this.uiLoader.GetControlByName<ToolStripButton>("currSelectButton");
            this.btnglgl = this.uiLoader.GetControlByName<ToolStripButton>("btnglgl");
            this.btnGlpici = this.uiLoader.GetControlByName<ToolStripButton>("btnGlpici");
            this.fphmTitleTextBox = this.uiLoader.GetControlByName<AlritecLBL>("fphmTitleTextBox");
            this.fpdmTextBox = this.uiLoader.GetControlByName<AlritecLBL>("fpdmTextBox");
            this.kprqTextBox = this.uiLoader.GetControlByName<AlritecLBL>("kprqTextBox");
            this.fphmTextBox = this.uiLoader.GetControlByName<AlritecLBL>("fphmTextBox");
            this.jqbhTextBox = this.uiLoader.GetControlByName<AlritecLBL>("jqbhTextBox");
            this.dyaLabel = this.uiLoader.GetControlByName<AlritecLBL>("dyaLabel");
            this.dyaLabel.Visible = false;
            this.jvcodeLBL = this.uiLoader.GetControlByName<AlritecLBL>("jvcodeLBL");
            this.jvcodeLBL.Visible = false;
            this.fphmLabel = this.uiLoader.GetControlByName<AlritecLBL>("fphmLabel");
            this.dyacmbBox = this.uiLoader.GetControlByName<AlritecCMB>("dyacmbBox");
            this.gfshCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("gfshCMB");
            this.gfmcCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("gfmcCMB");
            this.gfdzCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("gfdzCMB");
            this.gfdzCMB.Visible = false;
            this.gfyhzhCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("gfyhzhCMB");
            this.gfyhzhCMB.Visible = false;
            this.hjseLabel = this.uiLoader.GetControlByName<AlritecLBL>("hjseLabel");
            this.hjhslLabel = this.uiLoader.GetControlByName<AlritecLBL>("hjhslLabel");
            this.hjjeLable = this.uiLoader.GetControlByName<AlritecLBL>("hjjeLable");
            this.dxLabel = this.uiLoader.GetControlByName<AlritecLBL>("dxLabel");
            this.bzTextBox = this.uiLoader.GetControlByName<AlritecTXT>("bzTextBox");
            // The remark box and its caption are shown only for the 76mm and 57mm print templates;
            // any other template hides both.
            this.bzTextBox.Visible = InvoiceForm_JS.PrintTemplate == "76mm" || InvoiceForm_JS.PrintTemplate == "57mm";
            this.xfnsrsbhCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("xfnsrsbhCMB");
            this.xfmcCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("xfmcCMB");
            this.xfyhzhCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("xfyhzhCMB");
            this.xfyhzhCMB.Visible = false;
            this.xfdzCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("xfdzCMB");
            this.xfdzCMB.Visible = false;
            this.kprTextBox = this.uiLoader.GetControlByName<AlritecLBL>("kprTextBox");
            this.kprTextBox.Visible = false;
            this.fhrCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("fhrCMB");
            this.fhrCMB.Visible = false;
            this.fhrCMB.IsSelectAll = true;
            // The two person combos get one header-less column as wide as the control, so their
            // drop-downs list plain values.
            this.fhrCMB.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "", this.fhrCMB.Width));
            this.fhrCMB.DrawHead = false;
            this.skrCMB = this.uiLoader.GetControlByName<AlritecMultiCombox>("skrCMB");
            this.skrCMB.IsSelectAll = true;
            this.skrCMB.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "", this.skrCMB.Width));
            this.skrCMB.DrawHead = false;
            this.birthButton = this.uiLoader.GetControlByName<ToolStripButton>("birthButton");
            this.birthButton.Visible = false;
            this.editButton = this.uiLoader.GetControlByName<ToolStripButton>("editButton");
            this.addButton = this.uiLoader.GetControlByName<ToolStripButton>("addButton");
            this.deleteButton = this.uiLoader.GetControlByName<ToolStripButton>("deleteButton");
            this.sPGrid = this.uiLoader.GetControlByName<CustomStyleDataGrid>("sPGrid");
            this.statisticsButton = this.uiLoader.GetControlByName<ToolStripButton>("statisticsButton");
            this.switchIsContainTaxButton = this.uiLoader.GetControlByName<ToolStripButton>("switchIsContainTaxButton");
            this.switchIsContainTaxButton.Visible = false;
            this.jpg = this.uiLoader.GetControlByName<AlritecPNL>("jpg");
            this.jsLabel = this.uiLoader.GetControlByName<AlritecLBL>("jsLabel");
            this.jsLabel.Visible = false;
            this.fplxLabel = this.uiLoader.GetControlByName<AlritecLBL>("fplxLabel");
            this.fplxLabel.Visible = false;
            this.bzLabel = this.uiLoader.GetControlByName<AlritecLBL>("bzLabel");
            this.bzLabel.Visible = InvoiceForm_JS.PrintTemplate == "76mm" || InvoiceForm_JS.PrintTemplate == "57mm";
            this.statisticsButton.Visible = false;
            this.switchIsContainTaxButton.CheckOnClick = true;
            this.gfdzCMB.IsSelectAll = true;
            this.gfdzCMB.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "MC", this.gfdzCMB.Width));
            this.gfdzCMB.DrawHead = false;
            this.dyacmbBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // These four entries are matched by suffix against the first item name in InitialData;
            // an entry changed here needs the same change there.
            this.dyacmbBox.Items.AddRange(new object[] { "*农副产品*", "*林产品*", "*煤*", "*木制品*" });
            this.dyacmbBox.Visible = false;
            this.bzTextBox.AcceptsTab = false;
            this.bzTextBox.AcceptsReturn = true;
            this.bzTextBox.ScrollBars = ScrollBars.Vertical;
            this.gfmcCMB.Edit = EditStyle.ReadOnly;
            this.gfshCMB.Edit = EditStyle.ReadOnly;
            this.gfdzCMB.Edit = EditStyle.ReadOnly;
            this.gfyhzhCMB.Edit = EditStyle.ReadOnly;
            this.xfmcCMB.Edit = EditStyle.ReadOnly;
            this.xfnsrsbhCMB.Edit = EditStyle.ReadOnly;
            this.xfdzCMB.Edit = EditStyle.ReadOnly;
            this.xfyhzhCMB.Edit = EditStyle.ReadOnly;
            // Each handler is subscribed here once. DisableHSCheckBox removes and re-adds
            // button3_Click on the tax toggle and relies on this single subscription.
            this.printButton.Click += this.printButton_Click;
            this.qujianButton.Click += this.tuigui_Click;
            this.switchIsContainTaxButton.Click += this.button3_Click;
            this.birthButton.Click += this.birthButton_Click;
            this.okButton.Click += this.okButton_Click;
            this.birthButton.ToolTipText = "查看销货清单";
            this.statisticsButton.Click += this.statisticsButton_Click;
            this.printButton.ToolTipText = "打印发票";
            this.toolStrip1 = this.uiLoader.GetControlByName<ToolStrip>("toolStrip1");
            ControlStyleUtil.SetToolStripStyle(this.toolStrip1);
            this.sPGrid.RowHeadersVisible = false;
            this.sPGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.sPGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.sPGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.mainPnl = this.uiLoader.GetControlByName<AlritecPNL>("mainPnl");
            this.contentPnl = this.uiLoader.GetControlByName<AlritecPNL>("contentPnl");
            this.picErr1 = this.uiLoader.GetControlByName<AlritecPIC>("picErr1");
            this.picErr1.BackColor = Color.Transparent;
            this.picErr1.SizeMode = PictureBoxSizeMode.Zoom;
            this.picErr1.Visible = false;
            this.picErr2 = this.uiLoader.GetControlByName<AlritecPIC>("picErr2");
            this.picErr2.BackColor = Color.Transparent;
            this.picErr2.SizeMode = PictureBoxSizeMode.Zoom;
            this.picErr2.Visible = false;
            // Background set here once; UpdateBackground clears it for every invoice type other
            // than ZYFP.
            this.contentPnl.BackgroundImage = (Image)Resources.ImageResource20();
            this.contentPnl.BackgroundImageLayout = ImageLayout.Zoom;
            this.mainPnl.AutoScroll = true;
            // Scroll bars appear once the panel is narrower than 548 or shorter than 650 pixels,
            // for example with the form at its 550x540 minimum size.
            this.mainPnl.AutoScrollMinSize = new Size(548, 650);
            this.okButton.Margin = new Padding(20, 1, 0, 2);
        }

        /// <summary>
        /// flag decides whether the returned-mark button is shown at all. index must be a valid
        /// position in data, because data[index] is read before any control is built.
        /// </summary>
        internal InvoiceShowForm_JS(bool flag, int index, List<string[]> data)
        {
            this.components = null;
            this.log = LogUtil.GetLogger<InvoiceShowForm_JS>();
            this._tooltip = new System.Windows.Forms.ToolTip();
            this.InvoiceRecords = data;
            this.CurrentIndex = index;
            string[] item = data[index];
            this.InitializeControls();
            // KeyPreview lets the form's KeyDown handler see Page Up and Page Down even when a
            // child control has focus.
            base.KeyPreview = true;
            this.KeyDown += KeyUP;
            this.Resize += InvoiceShowForm_Resize;

            this.fuzhileftMenuItem.Visible = false;
            this.filterButton.Visible = false;
            this.currSelectButton.Visible = false;
            this.cancelButton.Visible = false;
            this.toolFPDY.Visible = false;
            this.hkckDDB.Visible = false;
            this.btnglgl.Visible = false;
            this.btnGlpici.Visible = false;
            this.birthButton.Visible = false;
            this.fhrCMB.Edit = EditStyle.ReadOnly;
            this.skrCMB.Edit = EditStyle.ReadOnly;
            this.bzTextBox.ReadOnly = true;
            this.printButton.Enabled = true;
            this.qujianButton.Visible = flag;
            this.hjhslLabel.Visible = false;
            this.hjseLabel.Visible = false;
            this.saveButton.Visible = false;
            // Applies read-only styling to the main grid before its SLV column is hidden;
            // FillSPGrid still writes the rate into that hidden column.
            this.staticsShow(this.sPGrid);
            this.sPGrid.Columns["SLV"].Visible = false;

            this.InitialUIStata();

            // Must exist before InitialData, which formats the number through it.
            this.invoiceService = new InvoiceDataMapper();
            // Record [0] is parsed into a type, [1] is passed through, [2] is parsed as int and
            // throws FormatException if it is not numeric, and [3] goes to InitialData as the
            // returned flag.
            this.InputInvoice = this.invoiceService.QueryInvoice(BusinessObject.Invoice.ParseFPLX(item[0]), item[1], int.Parse(item[2]));
            this.InitialData(this.InputInvoice, item[3]);
        }

        /// <summary>
        /// Looks for the first installed font family whose name starts with the prefix and keeps
        /// its full name in a local. The loop stops at the first match, and with no match the
        /// prefix itself stays.
        /// </summary>
        private void InitialUIStata()
        {
            string fontname = "仿宋";
            FontFamily[] ffs = System.Drawing.FontFamily.Families;
            FontFamily ff;
            for (int i = 0; i < ffs.Length; i++)
            {
                ff = ffs[i];
                if (ff.Name.StartsWith(fontname))
                {
                    fontname = ff.Name;
                    break;
                }
            }
        }

        /// <summary>
        /// Repaints the grid and keeps contentPnl centred horizontally. For example, a form width
        /// of 700 and a panel width of 548 give X = (700 - 548) / 2 = 76. The vertical position is
        /// left unchanged.
        /// </summary>
        private void InvoiceShowForm_Resize(object sender, EventArgs e)
        {
            this.sPGrid.Invalidate();
            if (this.contentPnl != null)
            {
                this.contentPnl.Location = new Point((base.Width - this.contentPnl.Width) / 2, this.contentPnl.Location.Y);
            }
        }

        /// <summary>
        /// Keys.Next is Page Down and Keys.Prior is Page Up. At either end of the list the handler
        /// only shows a two-second tooltip and returns, leaving CurrentIndex and the display
        /// untouched; for example, with 3 records and CurrentIndex 2, Page Down shows the "no next"
        /// tip.
        /// </summary>
        private void KeyUP(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            bool flag = false;
            if (key == Keys.Next)
            {
                if (this.CurrentIndex < this.InvoiceRecords.Count - 1)
                {
                    // The index moves before the type check below, so on the Ignore path the form
                    // closes with CurrentIndex already at the record it could not show.
                    this.CurrentIndex++;
                    this._tooltip.Hide(this.fphmTitleTextBox);
                }
                else
                {
                    this._tooltip.Show("没有下一张发票了！", this.fphmTitleTextBox, new Point(0, 55), 2000);
                    return;
                }
                flag = true;
                this._tooltip.Show("查看下一张发票！", this.fphmTitleTextBox, new Point(0, 55));
            }
            if (key == Keys.Prior)
            {
                if (this.CurrentIndex > 0)
                {
                    this.CurrentIndex--;
                    this._tooltip.Hide(this.fphmTitleTextBox);
                }
                else
                {
                    this._tooltip.Show("没有上一张发票了！", this.fphmTitleTextBox, new Point(0, 55), 2000);
                    return;
                }
                flag = true;
                this._tooltip.Show("查看上一张发票！", this.fphmTitleTextBox, new Point(0, 55));
            }
            // flag is set only when the index actually moved; every other key falls through with
            // no effect.
            if (flag)
            {
                string[] array = this.InvoiceRecords[this.CurrentIndex];
                InvoiceType2 fPLX = BusinessObject.Invoice.ParseFPLX(array[0]);
                // Only ZYFP and JSFP records are reloaded in place. The rows are cleared first
                // because FillSPGrid only adds rows, so a longer previous invoice would otherwise
                // leave its extra rows behind.
                if (fPLX == InvoiceType2.ZYFP || fPLX == InvoiceType2.JSFP)
                {
                    this.InputInvoice = this.invoiceService.QueryInvoice(fPLX, array[1], int.Parse(array[2]));
                    this.sPGrid.Rows.Clear();
                    this.InitialData(this.InputInvoice, array[3]);
                    this._tooltip.Hide(this.fphmTitleTextBox);
                    return;
                }
                // Any other type ends the form with DialogResult.Ignore, leaving CurrentIndex on
                // that record.
                base.DialogResult = DialogResult.Ignore;
                base.Close();
            }
        }

        /// <summary>
        /// The window title comes from the fplx parameter together with isZzsqdfp or zyfpLx, while
        /// the number's placement uses this.fplx. InitialData assigns both flags and this.fplx
        /// before calling, so the two agree. Types other than ZYFP and JSFP leave the title as it
        /// was.
        /// </summary>
        private void SetFphmTitleText(string number, InvoiceType2 fplx, ZYFP_LX zyfpLx)
        {
            string text = this.invoiceService.FormatNumber(number);
            if (fplx == InvoiceType2.ZYFP)
            {
                if (this.isZzsqdfp)
                {
                    this.Text = "专用发票打印详情-清单";
                }
                else
                {
                    this.Text = "专用发票打印详情";
                }
            }
            else if (fplx == InvoiceType2.JSFP)
            {
                if (zyfpLx == ZYFP_LX.NCP_SG)
                {
                    this.Text = "农产品销售发票详情-红字信息表";
                }
                else if (zyfpLx == ZYFP_LX.NCP_XS)
                {
                    this.Text = "农产品销售发票详情-专用发票存根联";
                }
                else
                {
                    this.Text = "农产品销售发票详情";
                }
            }
            this.fphmTitleTextBox.Text = text;
            if (this.fplx == InvoiceType2.ZYFP)
            {
                // Offsets depend on the type and on whether the formatted text has three
                // characters. For example, with fphmLabel at X = 400, a three-character ZYFP
                // number goes to X = 270 and any other length goes to X = 274.
                if (this.fphmTitleTextBox.Text.Length == 3)
                {
                    this.fphmTitleTextBox.Location = new Point(this.fphmLabel.Location.X - 130, this.fphmTitleTextBox.Location.Y);
                }
                else
                {
                    this.fphmTitleTextBox.Location = new Point(this.fphmLabel.Location.X - 126, this.fphmTitleTextBox.Location.Y);
                }
                this.fphmTitleTextBox.ForeColor = Color.Black;
            }
            else
            {
                if (this.fphmTitleTextBox.Text.Length == 3)
                {
                    this.fphmTitleTextBox.Location = new Point(this.fphmLabel.Location.X - 144, this.fphmTitleTextBox.Location.Y);
                }
                else
                {
                    this.fphmTitleTextBox.Location = new Point(this.fphmLabel.Location.X - 127, this.fphmTitleTextBox.Location.Y);
                }
                // Non-ZYFP numbers are drawn in brown instead of black.
                this.fphmTitleTextBox.ForeColor = Color.FromArgb(148, 72, 12);
            }

            // A two-character text gets "0" inserted after its first character, so "12" becomes
            // "102".
            if (text.Length == 2)
            {
                text = text.Substring(0, 1) + "0" + text.Substring(1);
            }
            this.fphmLabel.Text = text;
            this.fphmLabel.Text = "";
        }

        /// <summary>
        /// All four totals come from CurrentInvoice, not from the grid. The net figure is the total
        /// with tax minus the tax, for example 113.00 - 13.00 = 100.00. Both strings must parse as
        /// decimal, or FormatException is thrown. The amount in words is built from the total with
        /// tax.
        /// </summary>
        private void SetAmount()
        {
            this.hjseLabel.Text = "总计 ﹀" + this.CurrentInvoice.GetHjSe();
            this.hjjeLable.Text = "总计 ﹀" + this.CurrentInvoice.GetHjJeHs();
            this.hjhslLabel.Text = "总计 ﹀" + decimal.Subtract(decimal.Parse(this.CurrentInvoice.GetHjJeHs()), decimal.Parse(this.CurrentInvoice.GetHjSe())).ToString();
            this.dxLabel.Text = ToolUtil.RMBToDaXie(decimal.Parse(this.CurrentInvoice.GetHjJeHs()));
        }

        /// <summary>
        /// Sets the invoice's Hsjbz flag first, then refills every item row of the given grid from
        /// GetSpxx.
        /// </summary>
        private void SwitchIsContainTax(CustomStyleDataGrid sPGrid, bool isNewVal)
        {
            this.CurrentInvoice.Hsjbz = isNewVal;
            this.FillSPXXViaContainTax(sPGrid);
        }

        /// <summary>
        /// Writes item i into row i for i from 0 to Count - 1. Rows are added as needed, but rows
        /// beyond Count are never removed.
        /// </summary>
        private void FillSPXXViaContainTax(CustomStyleDataGrid sPGrid)
        {
            int count = this.CurrentInvoice.GetSpxxs().Count;
            for (int i = 0; i < count; i++)
            {
                this.FillSPGrid(sPGrid, this.CurrentInvoice.GetSpxx(i), i);
            }
        }

        /// <summary>
        /// Same walk for the detail rows from GetMxxxs; a null list leaves the grid unchanged.
        /// </summary>
        private void FillMxxxViaContainTax(CustomStyleDataGrid sPGrid)
        {
            List<Dictionary<InvoiceItemField, string>> mxxxs = this.CurrentInvoice.GetMxxxs();
            if (mxxxs != null)
            {
                int count = mxxxs.Count;
                for (int i = 0; i < count; i++)
                {
                    this.FillSPGrid(sPGrid, mxxxs[i], i);
                }
            }
        }

        /// <summary>
        /// Grows the grid until row index exists; with 0 rows and index 2, three rows are added.
        /// Each cell is filled by column name: SLV and FPHXZ get formatted values, and every other
        /// column must be named after an InvoiceItemField member.
        /// </summary>
        private void FillSPGrid(CustomStyleDataGrid sPGrid, Dictionary<InvoiceItemField, string> spxx, int index)
        {
            while (sPGrid.Rows.Count - 1 < index)
            {
                sPGrid.Rows.Add();
            }
            InvoiceType2 fplx = this.CurrentInvoice.Fplx;
            // Rate text is p_Slv's ShowValue with state 0; for example, "0.13" is formatted as a
            // percentage.
            string text = this.p_Slv(fplx, spxx[InvoiceItemField.SLV], 0).ShowValue;
            // FPHXZ values below 0.009 in magnitude are blanked, so "0.004" and "-0.001" show as
            // empty. A non-empty value must parse as double.
            string text2 = (spxx[InvoiceItemField.FPHXZ].Length > 0 && Math.Abs(double.Parse(spxx[InvoiceItemField.FPHXZ])) < 0.009) ? "" : spxx[InvoiceItemField.FPHXZ];
            DataGridViewRow dataGridViewRow = sPGrid.Rows[index];
            for (int i = 0; i < dataGridViewRow.Cells.Count; i++)
            {
                string name = sPGrid.Columns[i].Name;
                try
                {
                    if (name.Equals("SLV"))
                    {
                        dataGridViewRow.Cells["SLV"].Value = text;
                    }
                    else if (name.Equals("FPHXZ"))
                    {
                        dataGridViewRow.Cells["FPHXZ"].Value = text2;
                    }
                    else
                    {
                        // Enum.Parse throws ArgumentException for a column name that is not an
                        // InvoiceItemField member. That is logged below, and the loop goes on to
                        // the next cell.
                        dataGridViewRow.Cells[name].Value = spxx[(InvoiceItemField)Enum.Parse(typeof(InvoiceItemField), name)];
                    }
                }
                catch (ArgumentException ex)
                {
                    this.log.Error("发票详情添加信息商品信息时出现问题！", ex);
                }
            }
            // Totals are recomputed after every row; they do not depend on what the grid holds.
            this.SetAmount();
        }

        /// <summary>
        /// Runs for the first record and on every page change. It resets the per-invoice flags and
        /// visibility, classifies the invoice from yysbz, builds CurrentInvoice and fills every
        /// control. cyys is the record's [3] field.
        /// </summary>
        private void InitialData(InvoiceInfo fpxx, string cyys)
        {
            this.dyaLabel.Visible = false;
            this.dyacmbBox.Visible = false;
            this.fplxLabel.Visible = false;
            this.isZzsqdfp = false;
            this.fplx = fpxx.fplx;
            // A non-empty yysbz must have at least three characters, or Substring throws. "6" at
            // position 2 marks a ZYFP invoice as XT_YCL and switches on the category combo.
            if (fpxx.fplx == InvoiceType2.ZYFP && !string.IsNullOrEmpty(fpxx.yysbz) && fpxx.yysbz.Substring(2, 1) == "6")
            {
                fpxx.zyfpLx = ZYFP_LX.XT_YCL;
                this.isZzsqdfp = true;
            }
            if (fpxx.fplx == InvoiceType2.JSFP)
            {
                // For JSFP, position 5 selects NCP_XS ("1") or NCP_SG ("2"); any other value keeps
                // the zyfpLx that came with the query result.
                if (!string.IsNullOrEmpty(fpxx.yysbz) && fpxx.yysbz.Substring(5, 1) == "1")
                {
                    fpxx.zyfpLx = ZYFP_LX.NCP_XS;
                }
                else if (!string.IsNullOrEmpty(fpxx.yysbz) && fpxx.yysbz.Substring(5, 1) == "2")
                {
                    fpxx.zyfpLx = ZYFP_LX.NCP_SG;
                    this.isShowSqdhzd = true;
                }
            }
            // Must follow the fplx assignment above, because UpdateBackground, staticsShow and
            // SetFphmTitleText read this.fplx.
            this.UpdateBackground();
            this.staticsShow(this.sPGrid);
            this.SetFphmTitleText(fpxx.fpdm, fpxx.fplx, fpxx.zyfpLx);
            string type = "1";
            // Key and IV are the first 32 bytes and the next 16 bytes of Invoice.TypeByte, so it
            // must hold at least 48 bytes. The encrypted payload is "0" followed by today's date
            // in UTF-16, and it is handed to the Invoice constructor.
            byte[] bytes = BusinessObject.Invoice.TypeByte;
            byte[] key = new byte[32];
            Array.Copy(bytes, 0, key, 0, 32);
            byte[] iv = new byte[16];
            Array.Copy(bytes, 32, iv, 0, 16);
            byte[] status = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("0" + DateTime.Now.ToString("yyyy-MM-dd")), key, iv);
            // Static flag shared by all Invoice instances; it is reset before construction so a
            // value left by an earlier invoice does not carry over.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            // The first argument is always true here; the current print template is passed
            // through.
            this.CurrentInvoice = new BusinessObject.Invoice(type.Equals("1"), fpxx, status, InvoiceForm_JS.PrintTemplate);
            // Must run after CurrentInvoice is assigned, because GetSLV returns an empty list
            // while it is null.
            this.sqslv = this.GetSLV();
            this.fpdmTextBox.Text = this.CurrentInvoice.Fpdm;
            this.kprqTextBox.Text = this.CurrentInvoice.Kprq;
            this.fphmTextBox.Text = this.CurrentInvoice.Fphm;
            this.jqbhTextBox.Text = this.CurrentInvoice.Jqbh;
            this.gfshCMB.Text = this.CurrentInvoice.Gfsh;
            this.gfmcCMB.Text = this.CurrentInvoice.Gfmc;
            this.gfdzCMB.Text = this.CurrentInvoice.Gfdzdh;
            this.gfyhzhCMB.Text = this.CurrentInvoice.Gfyhzh;
            this.xfnsrsbhCMB.Text = this.CurrentInvoice.Xfsh;
            this.xfmcCMB.Text = this.CurrentInvoice.Xfmc;
            this.xfdzCMB.Text = this.CurrentInvoice.Xfdzdh;
            this.xfyhzhCMB.Text = this.CurrentInvoice.Xfyhzh;
            this.skrCMB.Text = this.CurrentInvoice.Skr;
            this.fhrCMB.Text = this.CurrentInvoice.Fhr;
            this.kprTextBox.Text = this.CurrentInvoice.Kpr;
            this.bzTextBox.Text = this.CurrentInvoice.Bz;
            // Only the exact text "1" counts as returned. It disables the returned-mark button and
            // shows picErr1; any other value enables the button and hides picErr1.
            bool returned = cyys.Equals("1");
            this.qujianButton.Enabled = !returned;
            this.picErr1.Visible = returned;
            this.SetAmount();
            if (!this.CurrentInvoice.Qdbz)
            {
                this.birthButton.Enabled = false;
            }
            else
            {
                this.birthButton.Enabled = true;
            }
            // Refills the grid using the invoice's own tax flag, leaving the flag unchanged.
            this.SwitchIsContainTax(this.sPGrid, this.CurrentInvoice.Hsjbz);
            // HYSY invoices get a fixed, checked toggle; all others keep the toggle usable and in
            // step with Hsjbz.
            if (this.CurrentInvoice.ZyfpLx == ZYFP_LX.HYSY)
            {
                this.DisableHSCheckBox(this.sPGrid, true);
            }
            else
            {
                this.DisableHSCheckBox(this.sPGrid, false);
            }

            // For isZzsqdfp invoices, the disabled combo shows which of its four entries the first
            // item name ends with. No items, a null first item or no matching suffix leaves it
            // empty.
            if (this.isZzsqdfp)
            {
                this.dyaLabel.Visible = true;
                this.dyacmbBox.Visible = true;
                this.dyacmbBox.Enabled = false;
                string text = "";
                List<Dictionary<InvoiceItemField, string>> spxxs = this.CurrentInvoice.GetSpxxs();
                if (spxxs != null && spxxs.Count > 0 && spxxs[0] != null)
                {
                    string text2 = spxxs[0][InvoiceItemField.SPMC];
                    if (text2.EndsWith("*农副产品*"))
                    {
                        text = "*农副产品*";
                    }
                    else if (text2.EndsWith("*林产品*"))
                    {
                        text = "*林产品*";
                    }
                    else if (text2.EndsWith("*煤*"))
                    {
                        text = "*煤*";
                    }
                    else if (text2.EndsWith("*木制品*"))
                    {
                        text = "*木制品*";
                    }
                }
                this.dyacmbBox.Text = text;
            }
            if (fpxx.fplx == InvoiceType2.JSFP)
            {
                this.picErr2.Visible = false;
                this.jvcodeLBL.Visible = true;
                // jym must have at least 20 characters. It is shown as four groups of five, so
                // "12345678901234567890" becomes "12345-67890-12345-67890".
                this.jvcodeLBL.Text = fpxx.jym.Substring(0, 5) + "-" + fpxx.jym.Substring(5, 5) + "-" + fpxx.jym.Substring(10, 5) + "-" + fpxx.jym.Substring(15, 5);
                if (fpxx.zyfpLx == ZYFP_LX.NCP_SG)
                {
                    this.fplxLabel.Visible = true;
                    this.fplxLabel.Text = "红字信息表";
                }
                else if (fpxx.zyfpLx == ZYFP_LX.NCP_XS)
                {
                    this.fplxLabel.Visible = true;
                    this.fplxLabel.Text = "专用发票存根联";
                }
                else
                {
                    this.fplxLabel.Visible = false;
                }
            }
            else
            {
                this.jsLabel.Visible = false;
            }

            // The editing buttons are hidden again on every load.
            this.deleteButton.Visible = false;
            this.editButton.Visible = false;
            this.addButton.Visible = false;
        }

        /// <summary>
        /// Reads this.fplx: a ZYFP invoice keeps the background image, and every other type clears
        /// it.
        /// </summary>
        private void UpdateBackground()
        {
            if (fplx == InvoiceType2.ZYFP)
            {
                return;
            }
            this.contentPnl.BackgroundImage = null;
        }

        /// <summary>
        /// With state true, the given grid's headers are fixed to quantity and untaxed amount, and
        /// the main tax toggle is checked and disabled. With state false, the toggle is re-enabled
        /// and follows Hsjbz.
        /// </summary>
        private void DisableHSCheckBox(CustomStyleDataGrid grid, bool state)
        {
            if (state)
            {
                grid.Columns["SL"].HeaderText = "数量";
                grid.Columns["JE"].HeaderText = "未税金额";
                // Removing button3_Click before re-adding it leaves exactly one subscription when
                // one existed before, so repeated loads do not stack handlers.
                this.switchIsContainTaxButton.Click -= new EventHandler(this.button3_Click);
                this.switchIsContainTaxButton.Checked = true;
                this.switchIsContainTaxButton.Enabled = false;
                this.switchIsContainTaxButton.Click += new EventHandler(this.button3_Click);
                // The list-window part runs only for Qdbz invoices while QingDanDY exists, which
                // is only during CreatQingDan; its headers are written to sPGrid.
                if (this.CurrentInvoice.Qdbz)
                {
                    if (this.QingDanDY != null)
                    {
                        this.sPGrid.Columns["SL"].HeaderText = "数量";
                        this.sPGrid.Columns["JE"].HeaderText = "未税金额";
                        this.QingDanDY.checkButton.Click -= new EventHandler(this.button3_Click);
                        this.QingDanDY.checkButton.Checked = true;
                        this.QingDanDY.checkButton.Enabled = false;
                        this.QingDanDY.checkButton.Click += new EventHandler(this.button3_Click);
                    }
                }
            }
            else
            {
                this.switchIsContainTaxButton.Enabled = true;
                this.switchIsContainTaxButton.Checked = this.CurrentInvoice.Hsjbz;
                if (this.CurrentInvoice.Qdbz)
                {
                    if (this.QingDanDY != null)
                    {
                        // The amount header follows the tax flag: taxed amount when Hsjbz is true,
                        // untaxed otherwise.
                        if (this.CurrentInvoice.Hsjbz)
                        {
                            this.sPGrid.Columns["SL"].HeaderText = "数量";
                            this.sPGrid.Columns["JE"].HeaderText = "含税金额";
                        }
                        else
                        {
                            this.sPGrid.Columns["SL"].HeaderText = "数量";
                            this.sPGrid.Columns["JE"].HeaderText = "未税金额";
                        }
                        this.QingDanDY.checkButton.Enabled = true;
                        this.QingDanDY.checkButton.Checked = this.CurrentInvoice.Hsjbz;
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to print an invoice with no items. Otherwise it prints by the type string and
        /// the keys of InputInvoice, and int.Parse on fphm throws for non-numeric text, which the
        /// catch below handles.
        /// </summary>
        private void printButton_Click(object sender, EventArgs e)
        {
            if (this.CurrentInvoice.GetSpxxs().Count == 0)
            {
                MessageManager.ShowMsgBox("发票没有商品信息，无法打印！");
            }
            else
            {
                try
                {
                    IPrint print = new FPPrint(BusinessObject.Invoice.FPLX2Str(this.CurrentInvoice.Fplx), this.InputInvoice.fpdm, int.Parse(this.InputInvoice.fphm));
                    print.Print(true);
                    string isPrint = print.IsPrint;
                    // IsPrint "0000" or "0001" counts as success; any other code shows the failure
                    // message.
                    if (isPrint != "0000" && isPrint != "0001")
                    {
                        MessageManager.ShowMsgBox("发票打印失败！");
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, and the user sees the same failure
                    // text as for a bad return code.
                    this.log.Error("打印发票异常：" + ex.Message);
                    MessageManager.ShowMsgBox("发票打印失败！");
                }
            }
        }

        /// <summary>
        /// Calls the named public service with the type string, the two keys and 0. A non-null
        /// first result is converted to bool: true disables the button and writes "1" into the
        /// record's [3], false keeps it enabled and writes "0". A null or empty result changes
        /// nothing. picErr1 is only refreshed when InitialData next runs for this record.
        /// </summary>
        private void tuigui_Click(object sender, EventArgs e)
        {
            string name = "Fpgl.GetJdcdk";
            object[] args = new object[]
            {
                BusinessObject.Invoice.FPLX2Str(this.InputInvoice.fplx),
                this.InputInvoice.fpdm,
                this.InputInvoice.fphm,
                0
            };
            object[] array = ServiceFactory.InvokePubService(name, args);
            if (array != null && array.Length > 0 && array[0] != null)
            {
                bool flag = Convert.ToBoolean(array[0]);
                if (flag)
                {
                    MessageManager.ShowMsgBox("退柜操作已成功！");
                    this.qujianButton.Enabled = false;
                    this.InvoiceRecords[this.CurrentIndex][3] = "1";
                    return;
                }
                this.qujianButton.Enabled = true;
                this.InvoiceRecords[this.CurrentIndex][3] = "0";
            }
        }

        /// <summary>
        /// Uses the list window's grid while it exists; otherwise it uses the main grid.
        /// </summary>
        private void statisticsButton_Click(object sender, EventArgs e)
        {
            if (this.sgchipGrid == null) this.sPGrid.Statistics(this); else this.sgchipGrid.Statistics(this);
        }

        /// <summary>
        /// Closes with DialogResult.OK so the caller can tell this from the Ignore result of
        /// paging.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        /// <summary>
        /// Only invoices with Qdbz react. The steps run in this order: build the list window, which
        /// sets sgchipGrid; fill the main grid with detail rows and lock it; fill the list grid
        /// with item rows; show the window modally. Afterwards QingDanDY and sgchipGrid are cleared
        /// so the handlers act on sPGrid again.
        /// </summary>
        private void birthButton_Click(object sender, EventArgs e)
        {
            if (this.CurrentInvoice.Qdbz)
            {
                this.CreatQingDan();
                this.FillMxxxViaContainTax(this.sPGrid);
                this.sPGrid.ReadOnly = true;
                this.editButton.Enabled = false;
                this.deleteButton.Enabled = false;
                this.addButton.Enabled = false;
                this.FillSPXXViaContainTax(this.sgchipGrid);
                if (this.QingDanDY != null)
                {
                    this.QingDanDY.ShowDialog();
                    this.QingDanDY.Dispose();
                    this.QingDanDY = null;
                }
                this.sgchipGrid = null;
            }
        }

        //生成清单界面引用生成清单专用代码
        private void CreatQingDan()
        {
            // QingDanDY must be assigned before DisableHSCheckBox runs, because that method reads
            // it.
            QingDanDY = new QingDanTianKai(true, CurrentInvoice.Fpdm, CurrentInvoice.Fphm, true);
            QingDanDY.Fplx = CurrentInvoice.Fplx;
            if (CurrentInvoice.ZyfpLx == ZYFP_LX.HYSY)
            {
                this.DisableHSCheckBox(QingDanDY.dataGrid, true);
            }
            else
            {
                this.DisableHSCheckBox(QingDanDY.dataGrid, false);
            }
            // Must come last: it makes sgchipGrid non-null, which redirects button3_Click and
            // statistics to the list grid.
            this.CheckForList(QingDanDY, QingDanDY.dataGrid, QingDanDY.checkButton, QingDanDY.removeButton, QingDanDY.addButton, QingDanDY.editButton);
        }

        /// <summary>
        /// Takes over the list window's tax toggle: it sets Checked from Hsjbz, subscribes
        /// button3_Click, stores the grid in sgchipGrid and applies the read-only grid styling.
        /// </summary>
        private void CheckForList(System.Windows.Forms.Form qdfp, CustomStyleDataGrid grid, ToolStripButton sshestax, ToolStripButton removeButton, ToolStripButton addButton, ToolStripButton editButton)
        {
            this.qdContainTaxButton = sshestax;
            this.qdContainTaxButton.Checked = this.CurrentInvoice.Hsjbz;
            this.qdContainTaxButton.Click += new EventHandler(this.button3_Click);
            this.sgchipGrid = grid;
            this.staticsShow(this.sgchipGrid);
        }

        /// <summary>
        /// Makes the grid read-only and unsortable, with no new-row line. The grid colour follows
        /// this.fplx: DodgerBlue for JSFP and black otherwise.
        /// </summary>
        private void staticsShow(CustomStyleDataGrid grid)
        {
            grid.RowHeadersWidth = 25;
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                grid.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            grid.AllowUserToAddRows = false;
            grid.ReadOnly = true;
            grid.GridStyle = CustomStyle.invWare;
            grid.BorderStyle = BorderStyle.FixedSingle;
            if (this.fplx == InvoiceType2.JSFP)
            {
                grid.GridColor = Color.DodgerBlue;
            }
            else
            {
                grid.GridColor = Color.Black;
            }
        }

        /// <summary>
        /// With no list window, the main toggle's Checked value becomes Hsjbz and the main grid is
        /// refilled. With the list window open, the current flag is inverted instead, so true
        /// becomes false, and the list grid is refilled.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (this.sgchipGrid == null) this.SwitchIsContainTax(this.sPGrid, this.switchIsContainTaxButton.Checked); else this.SwitchIsContainTax(this.sgchipGrid, !this.CurrentInvoice.Hsjbz);
        }

        /// <summary>
        /// Splits GetSqSLv by ';' and uses only the first two segments, each split by ','. Numbers
        /// are deduplicated and sorted in descending order, and non-numeric pieces are dropped; for
        /// example, "0.13,0.09;0.05,0.13" gives 0.13, 0.09, 0.05. The result is empty when
        /// CurrentInvoice is null or the string is empty.
        /// </summary>
        private List<SLV> GetSLV()
        {
            List<SLV> list = new List<SLV>();
            string text = "";
            if (this.CurrentInvoice != null)
            {
                text = this.CurrentInvoice.GetSqSLv();
                bool flag = false;
                bool flag2 = false;
                string[] array = text.Split(new char[]
                {
                    ';'
                }, StringSplitOptions.RemoveEmptyEntries);
                List<string> list2 = new List<string>();
                if (array.Length >= 1)
                {
                    string[] tempsl = array[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    list2.AddRange(tempsl.ToList());
                    // flag2 records whether the first segment contains either marker text, and
                    // flag records the same for the second segment; both matter only for the 0.05
                    // rate.
                    flag2 = (array[0].Contains("普通货物及劳务") || array[0].Contains("免税货物及劳务"));
                }
                if (array.Length >= 2)
                {
                    string[] tempsl = array[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    list2.AddRange(tempsl.ToList());
                    flag = (array[1].Contains("普通货物及劳务") || array[1].Contains("免税货物及劳务"));
                }
                List<double> list3 = new List<double>();
                foreach (string s in list2)
                {
                    double num = 0.0;
                    if (double.TryParse(s, out num))
                    {
                        list3.Add(num);
                    }
                }
                list3 = list3.GroupBy((double a) => a).Select((IGrouping<double, double> p) => p.Key).ToList<double>();
                list3.Sort();
                list3.Reverse();
                // For ZYFP, 0.05 yields the HYSY entry only when isZzsqdfp is false and the second
                // segment has a marker, and yields the plain entry when the first segment has one;
                // with no marker, 0.05 adds nothing. 0.0 maps to 免税, 0.015 to 老股票, and any other
                // rate to a percentage, so 0.13 gives "13%".
                if (this.CurrentInvoice.Fplx == InvoiceType2.ZYFP)
                {
                    foreach (double num2 in list3)
                    {
                        if (num2 == 0.05)
                        {
                            if (!this.isZzsqdfp && flag)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.HYSY, "普通货物及劳务", "免税货物及劳务", ""));
                            }
                            if (flag2)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, "普通货物及劳务", "普通货物及劳务", "普通货物及劳务"));
                            }
                        }
                        else if (num2 == 0.0)
                        {
                            list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, "免税", "免税", "免税"));
                        }
                        else if (num2 == 0.015)
                        {
                            list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, "老股票", "老股票", ""));
                        }
                        else
                        {
                            string text2 = (num2 * 100).ToString() + "%";
                            list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, num2.ToString(), text2, text2));
                        }
                    }
                }
                else if (this.CurrentInvoice.Fplx == InvoiceType2.PTFP)
                {
                    // For PTFP, isShowSqdhzd yields a single 免税 entry whatever the rates are.
                    // Otherwise the mapping follows ZYFP without the HYSY branch. Any other type
                    // returns the empty list.
                    if (isShowSqdhzd)
                    {
                        list.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.NCP_SG, "免税", "免税", "免税"));
                    }
                    else
                    {
                        foreach (double num2 in list3)
                        {
                            if (num2 == 0.05 && flag2)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, "普通货物及劳务", "普通货物及劳务", "普通货物及劳务"));
                            }
                            else if (num2 == 0.0)
                            {
                                list.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.ZYFP, "免税", "免税", "免税"));
                            }
                            else if (num2 == 0.015)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, "老股票", "老股票", ""));
                            }
                            else
                            {
                                string text2 = (num2 * 100).ToString() + "%";
                                list.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.ZYFP, num2.ToString(), text2, text2));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Maps one item's rate text to an SLV. The two product texts are treated as 免税. 免税货物及劳务,
        /// and 普通货物及劳务 on a HYSY ZYFP invoice, give the HYSY entry, and 老股票 gives JZ_50_15. With
        /// state 0, numeric text becomes a percentage, so "0.13" yields "13%"; other text is used
        /// unchanged for all three values. A non-zero state returns null.
        /// </summary>
        private SLV p_Slv(InvoiceType2 fplx, string slv, int state)
        {
            if (slv == "非稀土产品" || slv == "稀土产品")
            {
                slv = "免税";
            }
            if (slv == "免税货物及劳务")
            {
                return new SLV(InvoiceType2.ZYFP, ZYFP_LX.HYSY, "普通货物及劳务", "免税货物及劳务", "免税货物及劳务");
            }
            if ((slv == "普通货物及劳务" || slv == "免税货物及劳务") && fplx == InvoiceType2.ZYFP && this.CurrentInvoice.ZyfpLx == ZYFP_LX.HYSY)
            {
                return new SLV(InvoiceType2.ZYFP, ZYFP_LX.HYSY, "普通货物及劳务", "免税货物及劳务", "免税货物及劳务");
            }
            if (slv == "老股票")
            {
                return new SLV(fplx, ZYFP_LX.JZ_50_15, "老股票", "老股票", "老股票");
            }
            if (state == 0)
            {
                double num = 0.0;
                if (double.TryParse(slv, out num))
                {
                    string text = (slv.Length == 0) ? "" : (num * 100).ToString() + "%";
                    return new SLV(fplx, ZYFP_LX.ZYFP, (slv.Length == 0) ? "" : num.ToString(), text, text);
                }
                return new SLV(fplx, ZYFP_LX.ZYFP, slv, slv, slv);
            }
            return null;
        }
    }
}
