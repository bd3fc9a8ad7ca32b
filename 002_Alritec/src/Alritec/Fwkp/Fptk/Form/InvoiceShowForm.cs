/*
 * Shows one stored invoice at a time, chosen from a list of string rows the caller passes in, in a
 * form whose controls come from an XML layout. The constructor looks the controls up by name and
 * hides the editing actions. It then queries the invoice through an IInvoiceService and hands it
 * to ShowFpxx, which builds an Invoice object and fills the header, totals and item grid. Page
 * Down and Page Up move currentIndex through invoiceRows and reload. Toolbar handlers print, call
 * the SaveAsImage service and write its result back into the shared row arrays, and open a
 * detail-list dialog. While that dialog is open, qdDataGrid is set, and several methods check it
 * to decide which grid to update.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Fptk;
using Alritec.Fwkp.Fptk.Properties;
using log4net;
using Alritec.Fwkp.Print;
using App.Invoicing;
using App.InvoiceServices;
using ResourceStrings;
namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// Apart from the form and the XML loader, every control field below is fetched by name from
    /// the loaded layout in InitInvoiceShowForm, so that method must run before any field is
    /// touched.
    /// </summary>
    public class InvoiceShowForm : DockForm
    {
        private IContainer components;
        private XmlComponentLoader xmlComponentLoader;
        private AlritecLBL lblTitle;
        private AlritecLBL lblFpdm;
        private AlritecLBL lblKprq;
        private AlritecLBL lblFphm;
        private AlritecLBL lblJazs;
        private AlritecCMB cmbJazs;
        private AlritecTXT txtBz;
        private AlritecLBL lblKpr;
        private ToolStripButton m_Exit;
        private ToolStripButton m_Print;
        private ToolStripButton m_YiLan;
        private ToolStripButton m_Zuofei;
        private ToolStripDropDownButton m_LeiSi;
        private ToolStripMenuItem m_LeiSi_DeleteInvoice;
        private ToolStripMenuItem m_LeiSi_DeleteRecord;
        private ToolStripButton m_Save;
        private ToolStripButton m_XiuGai_SJFFSQD;
        private ToolStripButton m_Qingdan;
        private ToolStripButton m_Wsbs_1;
        private ToolStripButton m_Wsbs_2;
        private ToolStripButton m_Wsbs_3;
        private CustomStyleDataGrid spxxGrid;
        private ToolStripButton m_Tongji;
        private ToolStripButton m_XHSBZ;
        private AlritecPNL invoicePanel;
        private CheckBox chkBox;
        private AlritecLBL lblDaxie;
        private AlritecLBL lblJeHs;
        private AlritecLBL lblSe;
        private AlritecLBL lblJe;
        private AlritecLBL lblJym;
        private AlritecLBL lblZyfpLx;
        private AlritecMultiCombox cmbGfdzdh;
        private AlritecMultiCombox cmbGfsh;
        private AlritecMultiCombox cmbGfmc;
        private AlritecMultiCombox cmbXfsh;
        private AlritecMultiCombox cmbXfmc;
        private AlritecMultiCombox cmbGfyhzh;
        private AlritecMultiCombox cmbXfyhzh;
        private AlritecMultiCombox cmbXfdzdh;
        private AlritecMultiCombox cmbFhr;
        private AlritecMultiCombox cmbSkr;
        private ToolStripButton m_XiugaiShezhi;
        private ToolStripDropDownButton m_Gengduo;
        private ToolStripMenuItem m_Gengduo_1;
        private ToolStripMenuItem m_SaveAsImage;
        private ToolStripMenuItem m_Gengduo_2;
        private ToolStripDropDownButton m_Bupiao;
        private ToolStripMenuItem m_Bupiao_1;
        private ToolStripMenuItem m_Bupiao_2;
        private ToolStripMenuItem m_Bupiao_3;
        private ToolStripButton m_XiuGai;
        private ToolStripButton m_XiuGai_SQD;
        private ToolStripButton m_XiuGai_ZSHZD;
        private AlritecPNL titlePanel;
        private ToolStrip toolStrip1;
        private AlritecLBL lblFpdmCode;
        private AlritecPNL scrollPanel;
        private AlritecPIC uploadedPicture;
        ILog logger;
        /// <summary>
        /// Rebuilt from the invoice's tax-rate string on every ShowFpxx call.
        /// </summary>
        private List<SLV> slvList;
        /// <summary>
        /// Replaced for each record shown; the display methods read it, so none of them may run
        /// before the first ShowFpxx.
        /// </summary>
        protected BusinessObject.Invoice invoice;
        /// <summary>
        /// Set at the start of ShowFpxx and read by SetTitleStyle, ShowTitle and InitInvoiceShow to
        /// choose colours, background and title placement.
        /// </summary>
        InvoiceType2 _fplx;
        private IInvoiceService invoiceService;
        /// <summary>
        /// Set to true by ShowFpxx when a ZYFP record is classed JMZS; GetPdfSlvsList then returns
        /// a single zero-rate entry instead of walking the rates.
        /// </summary>
        Boolean m_form_is_zsfpjc;
        /// <summary>
        /// Reset on every ShowFpxx and set only for a PTFP record whose yysbz has '3' as its third
        /// character; it shows the disabled cmbJazs and changes the window title.
        /// </summary>
        Boolean m_form_is_jazs;
        ToolTip toolTip1;
        /// <summary>
        /// Created by ShowMx and set back to null once its modal dialog closes in XXR_Click, so it
        /// is non-null only while the detail list is open.
        /// </summary>
        private QingDanTianKai m_CQD_qdkj_Mx;
        private ToolStripButton m_XHSBZ_Qd;
        /// <summary>
        /// Index into invoiceRows of the record on screen; the caller can read it after the form
        /// closes.
        /// </summary>
        internal int currentIndex;
        /// <summary>
        /// Each row is read as [0] type string for Invoice.ParseFPLX, [1] fpdm, [2] fphm as an
        /// integer and [3] a state where "1" disables m_Save and shows uploadedPicture. The list is
        /// stored, not copied, and Copy_Click writes [3] in place, so the caller sees the change.
        /// </summary>
        internal List<string[]> invoiceRows;
        /// <summary>
        /// Raw query result for the current record; printing and SaveAsImage take fpdm and fphm
        /// from here rather than from invoice.
        /// </summary>
        InvoiceInfo m_fpxx;
        /// <summary>
        /// Grid of the open detail-list dialog, or null. ShowSpxx, GotoCata_Click and m_XHSBZ_Click
        /// branch on it.
        /// </summary>
        private CustomStyleDataGrid qdDataGrid;

        /// <summary>
        /// Disposes the designer container only; the controls belong to the form's Controls
        /// collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds only the form and the XML loader. Every other control comes from the layout file
        /// named by XMLPath.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InvoiceShowForm));
            this.xmlComponentLoader = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader.BackColor = Color.Transparent;
            this.xmlComponentLoader.Dock = DockStyle.Fill;
            this.xmlComponentLoader.Location = new Point(0, 0);
            this.xmlComponentLoader.Name = StringTable.GetString(11392);
            this.xmlComponentLoader.Size = new Size(964, 702);
            this.xmlComponentLoader.TabIndex = 0;
            this.xmlComponentLoader.XMLPath = StringTable.GetString(844);
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(964, 702);
            this.Controls.Add(this.xmlComponentLoader);
            this.Icon = (Icon)resources.GetObject(StringTable.GetString(11680));
            this.MinimumSize = new Size(803, 521);
            this.Name = StringTable.GetString(29118);
            this.TabText = StringTable.GetString(17734);
            this.Text = StringTable.GetString(17734);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Calls InitializeComponent first, so that the loader exists before any GetControlByName
        /// lookup.
        /// </summary>
        private void InitInvoiceShowForm()
        {
            InitializeComponent();
            m_Exit = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1140));
            m_Save = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1164));
            // m_Save acts as a plain push button; its Click is routed to Copy_Click further down.
            m_Save.CheckOnClick = false;
            m_LeiSi = xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(StringTable.GetString(1190));
            m_LeiSi_DeleteInvoice = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1212));
            m_LeiSi_DeleteRecord = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1238));
            m_XiuGai_SJFFSQD = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1264));
            m_Gengduo_1 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1290));
            m_SaveAsImage = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1312));
            m_Gengduo_2 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1346));
            m_XiugaiShezhi = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1368));
            m_Gengduo = xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(StringTable.GetString(1392));
            m_Gengduo.Visible = false;
            m_Bupiao = xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(StringTable.GetString(1418));
            m_Bupiao_1 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1444));
            m_Bupiao_2 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1474));
            m_Bupiao_3 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1512));
            m_Print = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1594));
            m_YiLan = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1618));
            m_Zuofei = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1664));
            m_XiuGai = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1546));
            m_XiuGai_SQD = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1568));
            m_XiuGai_ZSHZD = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1642));
            lblTitle = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1688));
            lblFpdm = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1710));
            lblKprq = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1730));
            lblFphm = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1750));
            lblJazs = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1770));
            lblJazs.Visible = false;
            lblFpdmCode = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1124));
            cmbJazs = xmlComponentLoader.GetControlByName<AlritecCMB>(StringTable.GetString(1790));
            cmbGfsh = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1882));
            cmbGfmc = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1904));
            cmbGfdzdh = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1924));
            cmbGfyhzh = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1948));
            lblSe = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1968));
            lblJe = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1990));
            lblJeHs = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2012));
            lblDaxie = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2038));
            txtBz = xmlComponentLoader.GetControlByName<AlritecTXT>(StringTable.GetString(2070));
            cmbXfsh = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2086));
            cmbXfmc = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2108));
            cmbXfyhzh = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2128));
            cmbXfdzdh = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2148));
            lblKpr = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2172));
            cmbFhr = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2188));
            // Payee and reviewer boxes get one header-less column, so they act as single-field
            // text boxes.
            cmbFhr.IsSelectAll = true;
            cmbFhr.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", StringTable.GetString(2206), cmbFhr.Width));
            cmbFhr.DrawHead = false;
            cmbSkr = xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2214));
            cmbSkr.IsSelectAll = true;
            cmbSkr.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", StringTable.GetString(2206), cmbSkr.Width));
            cmbSkr.DrawHead = false;
            m_Qingdan = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2232));
            m_Wsbs_1 = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2260));
            m_Wsbs_2 = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2286));
            m_Wsbs_3 = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2312));
            spxxGrid = xmlComponentLoader.GetControlByName<CustomStyleDataGrid>(StringTable.GetString(2338));
            m_Tongji = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2360));
            m_XHSBZ = xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2386));
            invoicePanel = xmlComponentLoader.GetControlByName<AlritecPNL>(StringTable.GetString(2400));
            chkBox = xmlComponentLoader.GetControlByName<CheckBox>(StringTable.GetString(2448));
            lblJym = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2474));
            lblJym.Visible = false;
            lblZyfpLx = xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2490));
            lblZyfpLx.Visible = false;
            m_Tongji.Visible = false;
            // With CheckOnClick, Checked is already flipped when Click fires, so m_XHSBZ_Click
            // reads the new state.
            m_XHSBZ.CheckOnClick = true;
            cmbGfdzdh.IsSelectAll = true;
            cmbGfdzdh.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", StringTable.GetString(2676), cmbGfdzdh.Width));
            cmbGfdzdh.DrawHead = false;
            cmbJazs.DropDownStyle = ComboBoxStyle.DropDownList;
            // These four codes are the values ShowFpxx matches against the end of the first item's
            // HSJBZ field.
            cmbJazs.Items.AddRange(new object[] { "sz", "sj", "kc", "ks" });
            cmbJazs.Visible = false;
            txtBz.AcceptsTab = false;
            txtBz.AcceptsReturn = true;
            txtBz.ScrollBars = ScrollBars.Vertical;
            // The buyer and seller boxes are display-only in this viewer.
            cmbGfmc.Edit = EditStyle.ReadOnly;
            cmbGfsh.Edit = EditStyle.ReadOnly;
            cmbGfdzdh.Edit = EditStyle.ReadOnly;
            cmbGfyhzh.Edit = EditStyle.ReadOnly;
            cmbXfmc.Edit = EditStyle.ReadOnly;
            cmbXfsh.Edit = EditStyle.ReadOnly;
            cmbXfdzdh.Edit = EditStyle.ReadOnly;
            cmbXfyhzh.Edit = EditStyle.ReadOnly;
            m_Print.Click += new EventHandler(m_Print_Click);
            // The save button runs the SaveAsImage service, not a local save.
            m_Save.Click += new EventHandler(Copy_Click);
            m_XHSBZ.Click += new EventHandler(m_XHSBZ_Click);
            // The detail-list button opens the QingDanTianKai dialog through XXR_Click.
            m_Qingdan.Click += new EventHandler(XXR_Click);
            m_Exit.Click += new EventHandler(m_Exit_Click);
            m_Qingdan.ToolTipText = StringTable.GetString(17838);
            // m_Tongji is hidden above, so this handler is reachable only if something makes it
            // visible again.
            m_Tongji.Click += new EventHandler(GotoCata_Click);
            m_Print.ToolTipText = StringTable.GetString(2644);
            toolStrip1 = xmlComponentLoader.GetControlByName<ToolStrip>(StringTable.GetString(2424));
            ControlStyleUtil.SetToolStripStyle(toolStrip1);
            spxxGrid.RowHeadersVisible = false;
            spxxGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            spxxGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            spxxGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            scrollPanel = xmlComponentLoader.GetControlByName<AlritecPNL>(StringTable.GetString(1108));
            titlePanel = xmlComponentLoader.GetControlByName<AlritecPNL>(StringTable.GetString(1092));
            uploadedPicture = xmlComponentLoader.GetControlByName<AlritecPIC>(StringTable.GetString(15534));
            uploadedPicture.BackColor = Color.Transparent;
            uploadedPicture.SizeMode = PictureBoxSizeMode.Zoom;
            uploadedPicture.Visible = false;
            titlePanel.BackgroundImage = Resources.ImageResource41();
            titlePanel.BackgroundImageLayout = ImageLayout.Zoom;
            // The minimum scroll size matches the design size, so a form smaller than 964 by 650
            // scrolls instead of squeezing the invoice layout.
            scrollPanel.AutoScroll = true;
            scrollPanel.AutoScrollMinSize = new Size(964, 650);
            m_Exit.Margin = new Padding(20, 1, 0, 2);
        }

        /// <summary>
        /// flag decides whether m_Save is visible. data[index] is read before any control is built,
        /// so a bad index throws before the form exists, and strings[2] must parse as an int or the
        /// query line throws.
        /// </summary>
        internal InvoiceShowForm(Boolean flag, int index, List<string[]> data)
        {
            this.components = null;
            this.logger = LogUtil.GetLogger<InvoiceShowForm>();
            this.toolTip1 = new ToolTip();
            invoiceRows = data;
            this.currentIndex = index;
            string[] strings = data[index];
            InitInvoiceShowForm();
            this.KeyPreview = true;//允许窗体捕获击键，然后自己处理。
            this.KeyDown += new KeyEventHandler(InvoiceShowForm_KeyDown);
            this.Resize += new EventHandler(OnFormSize);

            // The toolbar actions hidden here and the read-only settings below keep the form a
            // viewer whatever the XML layout enables.
            this.m_SaveAsImage.Visible = false;
            this.m_XiugaiShezhi.Visible = false;
            this.m_YiLan.Visible = false;
            this.m_Zuofei.Visible = false;
            this.m_LeiSi.Visible = false;
            this.m_Bupiao.Visible = false;
            this.m_XiuGai.Visible = false;
            this.m_XiuGai_SQD.Visible = false;
            this.m_XiuGai_ZSHZD.Visible = false;
            this.cmbFhr.Edit = EditStyle.ReadOnly;
            this.cmbSkr.Edit = EditStyle.ReadOnly;
            this.chkBox.Visible = false;
            this.txtBz.ReadOnly = true;
            this.m_Print.Enabled = true;
            this.m_Save.Visible = flag;
            this.m_XiuGai_SJFFSQD.Visible = false;
            // This runs before ShowFpxx has set _fplx; ShowFpxx styles the grid again for each
            // record's type.
            InitInvoiceShow(spxxGrid);
            LoadFontName();
            // The service is created only after the controls and fonts are ready, because ShowFpxx
            // writes straight into them.
            invoiceService = new InvoiceDataMapper();
            m_fpxx = invoiceService.QueryInvoice(BusinessObject.Invoice.ParseFPLX(strings[0]), strings[1], int.Parse(strings[2]));
            ShowFpxx(m_fpxx, strings[3]);
        }

        /// <summary>
        /// Uses the first installed font family whose name starts with "OCR-B", taking its full
        /// name, for example an installed "OCR-B 10 BT". If none matches, the literal "OCR-B" is
        /// passed to the Font constructor.
        /// </summary>
        private void LoadFontName()
        {
            string fontname = "OCR-B";

            FontFamily font;
            FontFamily[] families = FontFamily.Families;
            for (int i = 0; i < families.Length; i++)
            {
                font = families[i];
                if (font.Name.StartsWith(fontname))
                {
                    fontname = font.Name;
                    break;
                }
            }

            lblTitle.Font = new Font(fontname, 18.75f, FontStyle.Bold);
            this.lblFpdmCode.Font = new Font(fontname, 10f);
        }

        /// <summary>
        /// Invalidates the grid so it repaints, and recentres titlePanel horizontally. For example,
        /// a form 964 wide with a 600-wide panel puts the panel at x = 182.
        /// </summary>
        private void OnFormSize(object sender, EventArgs e)
        {
            this.spxxGrid.Invalidate();
            if (this.titlePanel!=null)
            this.titlePanel.Location = new System.Drawing.Point((this.Width - this.titlePanel.Width) / 2, this.titlePanel.Location.Y);

        }
        /// <summary>
        /// Page Down (Keys.Next) and Page Up (Keys.Prior) move one row. At either end a 2-second
        /// tooltip appears and nothing reloads. Other keys leave bdjudge false and do nothing.
        /// </summary>
        void InvoiceShowForm_KeyDown(object sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            bool bdjudge = false;
            if (key == Keys.Next)
            {
                if (currentIndex < invoiceRows.Count - 1)
                {
                    currentIndex++;
                    toolTip1.Hide(this.lblTitle);
                }
                else
                {
                    // The message says this is already the last record. The early return skips the
                    // reload and leaves currentIndex unchanged.
                    toolTip1.Show("已经是最后一条记录了！", this.lblTitle, new System.Drawing.Point(0, 55), 2000);
                    return;
                }
                bdjudge = true;
                toolTip1.Show("下一条记录", this.lblTitle, new System.Drawing.Point(0, 55));

            }
            if (key == Keys.Prior)
            {
                if (currentIndex > 0)
                {
                    currentIndex--;
                    toolTip1.Hide(this.lblTitle);
                }
                else
                {
                    toolTip1.Show("这已经是第一条记录了！", this.lblTitle, new System.Drawing.Point(0, 55), 2000);
                    return;
                }
                bdjudge = true;
                toolTip1.Show("上一条记录", this.lblTitle, new System.Drawing.Point(0, 55));
            }
            if (bdjudge)
            {
                // Only PTFP and ZYFP rows are shown here. Any other type closes the form with
                // DialogResult.Ignore, and currentIndex is left pointing at that row for the
                // caller.
                string[] indexlist = invoiceRows[currentIndex];
                InvoiceType2 _fplx_new = BusinessObject.Invoice.ParseFPLX(indexlist[0]);
                if (_fplx_new == InvoiceType2.PTFP || _fplx_new == InvoiceType2.ZYFP)
                {
                    this.m_fpxx = invoiceService.QueryInvoice(_fplx_new, indexlist[1], int.Parse(indexlist[2]));
                    // SetRowValues only ever adds rows, so the old rows are cleared first;
                    // otherwise a shorter invoice would keep leftover rows from the previous one.
                    this.spxxGrid.Rows.Clear();
                    ShowFpxx(m_fpxx, indexlist[3]);
                    toolTip1.Hide(this.lblTitle);
                }
                else
                {
                    this.DialogResult = DialogResult.Ignore;
                    this.Close();
                    return;
                }
            }
        }
        /// <summary>
        /// Sets the window text from the type, m_form_is_jazs and zyfplx; a type other than PTFP or
        /// ZYFP leaves it unchanged. It then places lblTitle left of lblFpdmCode at an offset that
        /// depends on type and text length, for example 130 for a 3-character PTFP code, 126
        /// otherwise, and 110 or 106 for other types.
        /// </summary>
        private void ShowTitle(String fpdm, InvoiceType2 fplx, ZYFP_LX zyfplx)
        {
            String ss = invoiceService.FormatNumber(fpdm);
            if (fplx == InvoiceType2.PTFP)
            {
                if (m_form_is_jazs)
                {
                    this.Text = "专票记录 / 普通发票";
                }
                else
                    this.Text = "发票记录 / 普通发票";
            }
            else if (fplx == InvoiceType2.ZYFP)
            {
                if (zyfplx == ZYFP_LX.JMZS)
                {
                    this.Text = "发票记录 / 专用发票（减按征收）";
                }
                else if (zyfplx == ZYFP_LX.HY)
                {
                    this.Text = "发票记录 / 专用发票（货运）";
                }
                else
                {
                    this.Text = "发票记录 / 专用发票";
                }

            }
            lblTitle.Text = ss;
            // Text follows the fplx parameter but placement follows the _fplx field; ShowFpxx sets
            // _fplx from the same fpxx first, so the two agree.
            if (_fplx == InvoiceType2.PTFP)
            {
                if (lblTitle.Text.Length == 3)
                {
                    lblTitle.Location = new Point(this.lblFpdmCode.Location.X - 130, lblTitle.Location.Y);
                }
                else
                {
                    lblTitle.Location = new Point(this.lblFpdmCode.Location.X - 126, lblTitle.Location.Y);
                }
                lblTitle.ForeColor = Color.Black;
            }
            else
            {
                if (lblTitle.Text.Length == 3)
                {
                    lblTitle.Location = new Point(this.lblFpdmCode.Location.X - 110, lblTitle.Location.Y);
                }
                else
                {
                    lblTitle.Location = new Point(this.lblFpdmCode.Location.X - 106, lblTitle.Location.Y);
                }
                lblTitle.ForeColor = Color.FromArgb(28, 96, 205);
            }
            // Only lblFpdmCode gets the hyphen, so "AB" becomes "A-B" there while lblTitle keeps
            // "AB".
            if (ss.Length == 2)
            {
                ss = ss.Substring(0, 1) + "-" + ss.Substring(1);
            }
            this.lblFpdmCode.Text = ss;
        }
        /// <summary>
        /// Totals come from invoice, not from the grid, so repeated calls give the same text. The
        /// amount in words parses GetHjJeHs as a decimal, which throws on an empty or non-numeric
        /// total.
        /// </summary>
        private void ShowFpje()
        {
            this.lblJe.Text = "￥" + invoice.GetHjJe();
            this.lblSe.Text = "￥" + invoice.GetHjSe();
            this.lblJeHs.Text = "￥" + invoice.GetHjJeHs();
            this.lblDaxie.Text = ToolUtil.RMBToDaXie(decimal.Parse(invoice.GetHjJeHs()));
        }
        /// <summary>
        /// bhsjbz picks the suffix for the price headers. Each header keeps only the text before
        /// its first '(' and then gets the suffix, so "单价(x)" becomes "单价含税单价" when bhsjbz is true.
        /// The flag is stored on invoice before rows are refilled, then both toolbar toggles are
        /// synced to it.
        /// </summary>
        private void ShowSpxx(CustomStyleDataGrid DGV, Boolean bhsjbz)
        {
            String tp = (bhsjbz) ? "含税单价" : "不含税单价";
            if (DGV.Columns["unitCost"] != null)
            {
                DataGridViewColumn dgvcUnitCost = DGV.Columns["unitCost"];
                dgvcUnitCost.HeaderText = DGV.Columns["unitCost"].HeaderText.Split('(')[0] + tp;
            }
            if (DGV.Columns["Hsdj"] != null)
            {
                DataGridViewColumn dgvcUnitCost = DGV.Columns["Hsdj"];
                dgvcUnitCost.HeaderText = DGV.Columns["Hsdj"].HeaderText.Split('(')[0] + tp;
            }
            invoice.Hsjbz = bhsjbz;
            // For an invoice with a detail list: while the dialog is open, DGV is its grid and
            // receives the item rows, spxxGrid's headers are updated too, and spxxGrid always
            // receives the detail rows. Without a detail list, DGV receives the item rows.
            if (invoice.Qdbz)
            {
                if (this.qdDataGrid != null)
                {
                    ShowSpxxs(DGV);
                    if (spxxGrid.Columns["unitCost"] != null)
                    {
                        DataGridViewColumn dgvcUnitCost = spxxGrid.Columns["unitCost"];
                        dgvcUnitCost.HeaderText = spxxGrid.Columns["unitCost"].HeaderText.Split('(')[0] + tp;
                    }
                    if (spxxGrid.Columns["Hsdj"] != null)
                    {
                        DataGridViewColumn dgvcUnitCost = spxxGrid.Columns["Hsdj"];
                        dgvcUnitCost.HeaderText = spxxGrid.Columns["Hsdj"].HeaderText.Split('(')[0] + tp;
                    }
                }
                ShowMxxx(spxxGrid);
            }
            else
            {
                ShowSpxxs(DGV);
            }
            m_XHSBZ.Checked = bhsjbz;
            if (bhsjbz)
            {
                m_XHSBZ.Image = Resources.ImageResource12();
                // The dialog's toggle exists only while qdDataGrid is set, so its icon is updated
                // only then.
                if (this.qdDataGrid != null)
                {
                    this.m_CQD_qdkj_Mx.checkButton.Image = Resources.ImageResource12();
                }
            }
            else
            {
                m_XHSBZ.Image = Resources.ImageResource18();
                if (this.qdDataGrid != null)
                {
                    this.m_CQD_qdkj_Mx.checkButton.Image = Resources.ImageResource18();
                }
            }
        }

        /// <summary>
        /// Writes item i to grid row i. The count comes from GetSpxxs, but each value is fetched
        /// with GetSpxx(i).
        /// </summary>
        private void ShowSpxxs(CustomStyleDataGrid DGV)
        {
            List<Dictionary<InvoiceItemField, string>> spxxs = invoice.GetSpxxs();
            int count = spxxs.Count;
            for (int i = 0; i < count; i++)
            {
                SetRowValues(DGV, invoice.GetSpxx(i), i);
            }
        }

        /// <summary>
        /// A null detail list leaves the grid untouched.
        /// </summary>
        private void ShowMxxx(CustomStyleDataGrid DGV)
        {
            List<Dictionary<InvoiceItemField, string>> ss = invoice.GetMxxxs();
            if (ss != null)
            {
                int cishu = ss.Count;
                for (int i = 0; i < cishu; i++)
                {
                    SetRowValues(DGV, ss[i], i);
                }
            }
        }

        /// <summary>
        /// 对表格中第rowIndex行的内容赋值。
        /// </summary>
        /// <param name="spxx"></param>
        /// <param name="rowIndex"></param>
        private void SetRowValues(CustomStyleDataGrid DGV, Dictionary<InvoiceItemField, string> spxx, int rowIndex)
        {
            // Adds rows until rowIndex exists; for example, an empty grid with rowIndex 2 gets
            // three rows.
            while (DGV.Rows.Count - 1 < rowIndex)
            {
                DGV.Rows.Add();
            }
            InvoiceType2 fplxTee = invoice.Fplx;
            // With isInvoiceItem 0, GetIlleagalSLV never returns null. A non-numeric rate such as
            // "免税" comes back unchanged.
            String taxRateTee = GetIlleagalSLV(fplxTee, spxx[InvoiceItemField.SLV], 0).ShowValue;
            // A plain "免税" rate gets a marker from HH_BZ only when FLBM_lock.isFlbm() is true: ""
            // or "3" stays plain, "1" gives "◇免税", "4" gives "◇欠税", and other values stay plain.
            // When the lock is off, it always becomes "◇免税".
            if (taxRateTee != "" && taxRateTee == "免税" && FLBM_lock.isFlbm())
            {
                if (spxx[InvoiceItemField.HH_BZ] == "" || spxx[InvoiceItemField.HH_BZ] == "3")
                    taxRateTee = "免税";

                if (spxx[InvoiceItemField.HH_BZ] == "1")
                    taxRateTee = "◇免税";

                if (spxx[InvoiceItemField.HH_BZ] == "4")
                    taxRateTee = "◇欠税";
            }
            else
                if (taxRateTee != "" && taxRateTee == "免税" && !FLBM_lock.isFlbm())
                {
                    taxRateTee = "◇免税";
                }
            // A tax amount whose absolute value is under 0.009 is shown blank, for example "0.004"
            // shows as empty while "-0.01" is kept. An empty amount stays empty, and a non-numeric
            // one makes double.Parse throw.
            String quanYiJiXie = (spxx[InvoiceItemField.SE].Length > 0 && (Math.Abs(double.Parse(spxx[InvoiceItemField.SE])) < 0.009)) ? "" : spxx[InvoiceItemField.SE];
            DataGridViewRow row = DGV.Rows[rowIndex];
            // Every column other than taxRate and dual7 must be named after an InvoiceItemField
            // member. Only ArgumentException is caught, as Enum.Parse throws for an unknown name,
            // so such a cell is logged and left as it was.
            for (int i = 0; i < row.Cells.Count; i++)
            {
                string columnName = DGV.Columns[i].Name;
                try
                {
                    if (columnName.Equals("taxRate"))
                        row.Cells["taxRate"].Value = taxRateTee;
                    else if (columnName.Equals("dual7"))
                        row.Cells["dual7"].Value = quanYiJiXie;
                    else
                        row.Cells[columnName].Value = spxx[(InvoiceItemField)Enum.Parse(typeof(InvoiceItemField), columnName)];
                }
                catch (ArgumentException ex)
                {
                    logger.Error("在初始化Dictionary<SPXX,string>时发生了错误，请检查SPXX中的内容是否有的三级格式没有创建。",ex);
                }
            }
            // Totals are refreshed after every row; the result is the same each time because
            // ShowFpje reads the invoice.
            ShowFpje();
        }

        /// <summary>
        /// The order matters. Flags are reset, then the subtype is derived from yysbz, the title is
        /// set, and a new Invoice is built. Only after that are the header fields, totals and item
        /// grid filled, and the column headers set last so they override those written by ShowSpxx.
        /// </summary>
        private void ShowFpxx(InvoiceInfo fpxx, String state)
        {
            this.lblJazs.Visible = false;
            this.cmbJazs.Visible = false;
            this.lblZyfpLx.Visible = false;
            this.m_form_is_jazs = false;
            this.m_form_is_zsfpjc = false;
            _fplx = fpxx.fplx;
            // The PTFP check reads yysbz's third character and the ZYFP checks read its sixth; a
            // non-empty yysbz shorter than that makes Substring throw.
            if ((fpxx.fplx == InvoiceType2.PTFP) && !string.IsNullOrEmpty(fpxx.yysbz) && ((fpxx.yysbz).Substring(2, 1) == "3"))
            {
                fpxx.zyfpLx = ZYFP_LX.CPY;
                this.m_form_is_jazs = true;
            }
            if (fpxx.fplx == InvoiceType2.ZYFP)
            {
                if (!string.IsNullOrEmpty(fpxx.yysbz) && ((fpxx.yysbz).Substring(5, 1) == "1"))
                {
                    fpxx.zyfpLx = ZYFP_LX.HY;
                }
                else if (!string.IsNullOrEmpty(fpxx.yysbz) && ((fpxx.yysbz).Substring(5, 1) == "4"))
                {
                    fpxx.zyfpLx = ZYFP_LX.JMZS;
                    m_form_is_zsfpjc = true;
                }
            }
            SetTitleStyle();
            InitInvoiceShow(spxxGrid);
            ShowTitle(fpxx.fpdm, fpxx.fplx, fpxx.zyfpLx);

            //加密
            String KPJH = PropertyUtil.GetValue("KPJH", "01");
            // The first 32 bytes of Invoice.TypeByte become the key and the next 16 the IV, so
            // Invoice.TypeByte must hold at least 48 bytes or Array.Copy throws. The value
            // encrypted is today's date in yyyyMMdd form prefixed with "Invoice".
            Byte[] TypeTmp = BusinessObject.Invoice.TypeByte;
            Byte[] Key = new Byte[32];
            //32字节密钥
            Array.Copy(TypeTmp, 0, Key, 0, 32);
            Byte[] iv = new Byte[16];
            //16字节向量
            Array.Copy(TypeTmp, 32, iv, 0, 16);
            Byte[] TypeByte = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("Invoice" + DateTime.Now.ToString("yyyyMMdd")), Key, iv);
            // The static flag is shared by every Invoice, so it is cleared before constructing
            // this one.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            // The first argument is true only when the KPJH property is exactly "1"; the default
            // "01" gives false.
            invoice = new BusinessObject.Invoice(KPJH.Equals("1"), fpxx, TypeByte, (string)null);
            slvList = GetPdfSlvsList();
            lblFpdm.Text = invoice.Fpdm;
            lblKprq.Text = invoice.Kprq;
            lblFphm.Text = invoice.Fphm;
            cmbGfsh.Text = invoice.Gfsh;
            cmbGfmc.Text = invoice.Gfmc;
            cmbGfdzdh.Text = invoice.Gfdzdh;
            cmbGfyhzh.Text = invoice.Gfyhzh;
            cmbXfsh.Text = invoice.Xfsh;
            cmbXfmc.Text = invoice.Xfmc;
            cmbXfdzdh.Text = invoice.Xfdzdh;
            cmbXfyhzh.Text = invoice.Xfyhzh;
            cmbSkr.Text = invoice.Skr;
            cmbFhr.Text = invoice.Fhr;
            lblKpr.Text = invoice.Kpr;
            txtBz.Text = invoice.Bz;
            // State "1" in the row disables m_Save and shows uploadedPicture; any other value does
            // the opposite.
            bool issp = state.Equals("1");
            this.m_Save.Enabled = !issp;
            this.uploadedPicture.Visible = issp;
            ShowFpje();

            if (!invoice.Qdbz)
            {
                this.m_Qingdan.Enabled = false;
            }
            else
            {
                this.m_Qingdan.Enabled = true;
            }
            ShowSpxx(spxxGrid, invoice.Hsjbz);
            if (invoice.ZyfpLx == ZYFP_LX.SLB)
            {
                SetTaxColumnHeaders(spxxGrid, true);
            }
            else
            {
                SetTaxColumnHeaders(spxxGrid, false);
            }
            // The disabled cmbJazs shows the code that ends the first item's HSJBZ value, for
            // example "1sj" gives "sj". No match, or no items, leaves it blank.
            if (m_form_is_jazs)
            {
                this.lblJazs.Visible = true;
                this.cmbJazs.Visible = true;
                this.cmbJazs.Enabled = false;
                String selIndex = "";
                List<Dictionary<InvoiceItemField, string>> spxxTee = invoice.GetSpxxs();
                if (spxxTee != null && spxxTee.Count>0 && spxxTee[0] != null)
                {
                    string pfttpGY = spxxTee[0][InvoiceItemField.HSJBZ];
                    if (pfttpGY.EndsWith("sz")) { selIndex = "sz"; }
                    else if (pfttpGY.EndsWith("sj")) { selIndex = "sj"; }
                    else if (pfttpGY.EndsWith("kc")) { selIndex = "kc"; }
                    else if (pfttpGY.EndsWith("ks")) { selIndex = "ks"; }
                }
                this.cmbJazs.Text = selIndex;
            }

            if (fpxx.fplx == InvoiceType2.ZYFP)
            {
                this.lblJym.Visible = true;
                this.lblJym.Text = "校验码:" +fpxx.jym;
                if (fpxx.zyfpLx == ZYFP_LX.JMZS)
                {
                    this.lblZyfpLx.Visible = true;
                    this.lblZyfpLx.Text = "【减按征收】";
                }
                else if (fpxx.zyfpLx == ZYFP_LX.HY)
                {
                    this.lblZyfpLx.Visible = true;
                    this.lblZyfpLx.Text = "【货运】";
                }
                else
                {
                    this.lblZyfpLx.Visible = false;
                }
            }
            else
            {
                this.lblJym.Visible = false;
            }
            // The three Wsbs buttons are hidden on every record shown.
            this.m_Wsbs_3.Visible = false;
            this.m_Wsbs_1.Visible = false;
            this.m_Wsbs_2.Visible= false;
        }

        /// <summary>
        /// 设置标题栏的显示样式
        /// </summary>
        private void SetTitleStyle()
        {
            if (_fplx == InvoiceType2.PTFP)
            {
                this.titlePanel.BackgroundImage = Resources.ImageResource41();
            }
            else
            {
                this.titlePanel.BackgroundImage = Resources.ImageResource23();
            }
        }

        /// <summary>
        /// 根据ZYFP_LX的值设置税率和原数量、原单价及含税成本价的列标题
        /// </summary>
        /// <param name="DGV"></param>
        private void SetTaxColumnHeaders(CustomStyleDataGrid DGV, Boolean hsjbz)
        {
            // When hsjbz is true the price mode is fixed: fixed headers are written and the toggle
            // is forced checked and disabled. Detaching and reattaching m_XHSBZ_Click around the
            // change leaves its subscription count as it was. The columns "unitCost" and "Hsdj"
            // are indexed directly, so both must exist in DGV.
            if (hsjbz)
            {
                DGV.Columns["unitCost"].HeaderText = "含税税率";
                DGV.Columns["Hsdj"].HeaderText = "含税成本价";
                this.m_XHSBZ.Click -= new EventHandler(m_XHSBZ_Click);
                this.m_XHSBZ.Checked = true;
                this.m_XHSBZ.Enabled = false;
                this.m_XHSBZ.Click += new EventHandler(m_XHSBZ_Click);
                if (invoice.Qdbz)
                {
                    // m_CQD_qdkj_Mx is non-null here only when this is called from ShowMx, after
                    // the dialog has been created; spxxGrid then gets the same headers as the
                    // dialog grid.
                    if (this.m_CQD_qdkj_Mx != null)
                    {
                        this.spxxGrid.Columns["unitCost"].HeaderText = "含税税率";
                        this.spxxGrid.Columns["Hsdj"].HeaderText = "含税成本价";
                        this.m_CQD_qdkj_Mx.checkButton.Click -= new EventHandler(m_XHSBZ_Click);
                        this.m_CQD_qdkj_Mx.checkButton.Checked = true;
                        this.m_CQD_qdkj_Mx.checkButton.Enabled = false;
                        this.m_CQD_qdkj_Mx.checkButton.Click += new EventHandler(m_XHSBZ_Click);
                    }

                }
            }
            else
            {
                // Otherwise the headers follow invoice.Hsjbz and the toggles are re-enabled and
                // synced, so a record with fixed headers followed by one without leaves the button
                // usable again.
                if (invoice.Hsjbz)
                {
                    DGV.Columns["unitCost"].HeaderText = "含税税率";
                    DGV.Columns["Hsdj"].HeaderText = "不含税成本价";
                }
                else
                {
                    DGV.Columns["unitCost"].HeaderText = "不含税税率";
                    DGV.Columns["Hsdj"].HeaderText = "含税成本价";
                }
                this.m_XHSBZ.Enabled = true;
                this.m_XHSBZ.Checked = invoice.Hsjbz;
                if (invoice.Qdbz)
                {
                    if (this.m_CQD_qdkj_Mx != null)
                    {
                        if (invoice.Hsjbz)
                        {
                            this.spxxGrid.Columns["unitCost"].HeaderText = "含税税率";
                            this.spxxGrid.Columns["Hsdj"].HeaderText = "不含税成本价";
                        }
                        else
                        {
                            this.spxxGrid.Columns["unitCost"].HeaderText = "不含税税率";
                            this.spxxGrid.Columns["Hsdj"].HeaderText = "含税成本价";
                        }
                        this.m_CQD_qdkj_Mx.checkButton.Enabled = true;
                        this.m_CQD_qdkj_Mx.checkButton.Checked = invoice.Hsjbz;
                    }
                }

            }
        }

        /// <summary>
        /// An invoice with no items only shows a message. Otherwise it prints by type, fpdm and
        /// integer fphm. Any IsPrint result other than "-1" or "-2", and any exception (after
        /// logging), shows the same message.
        /// </summary>
        private void m_Print_Click(object sender, EventArgs e)
        {
            if (invoice.GetSpxxs().Count == 0)
            {
                MessageManager.ShowMsgBox("INP-292109");
            }
            else
            {
                try
                {
                    //纸票打印，查询发票表，取出发票信息并打印
                    //单张发票打印

                    FPPrint fpPrint = new FPPrint(BusinessObject.Invoice.FPLX2Str(invoice.Fplx), m_fpxx.fpdm, int.Parse(m_fpxx.fphm));
                    ((IPrint)fpPrint).Print(true);
                    String ss = ((IPrint)fpPrint).IsPrint;
                    if (ss != "-1" && ss != "-2")
                    {
                        MessageManager.ShowMsgBox("-2001248");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("【纸票打印】" + ex.Message);
                    MessageManager.ShowMsgBox("-2001248");
                }
            }
        }

        /// <summary>
        /// Runs the SaveAsImage public service for the current record and reads its first result as
        /// a boolean. True shows a message, disables m_Save and marks the shared row as "1", so
        /// paging back to it keeps the button disabled. False marks it "01". A null or empty result
        /// changes nothing.
        /// </summary>
        private void Copy_Click(object sender, EventArgs e)
        {
            object[] res;
            res = ServiceFactory.InvokePubService("SaveAsImage", new object[] { BusinessObject.Invoice.FPLX2Str(m_fpxx.fplx), m_fpxx.fpdm, m_fpxx.fphm, 0 });
            if (res != null && res.Length > 0 && res[0] != null)
            {
                Boolean ss = Convert.ToBoolean(res[0]);
                if (ss)
                {
                    MessageManager.ShowMsgBox("INP-292107");
                    this.m_Save.Enabled = false;
                    invoiceRows[currentIndex][3] = "1";

                }
                else
                {
                    this.m_Save.Enabled = true;
                    invoiceRows[currentIndex][3] = "01";
                }
            }
        }

        /// <summary>
        /// Statistics run on the dialog grid while the detail list is open, and on the main grid
        /// otherwise.
        /// </summary>
        private void GotoCata_Click(object sender, EventArgs e)
        {
            if (this.qdDataGrid == null)
                spxxGrid.Statistics(this);
            else
                this.qdDataGrid.Statistics(this);
        }

        /// <summary>
        /// Closing with OK separates a normal exit from the Ignore result used when paging reaches
        /// an unsupported type.
        /// </summary>
        private void m_Exit_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Only for an invoice with a detail list. ShowMx must run first because it creates the
        /// dialog and sets qdDataGrid, which ShowSpxxs then fills with item rows while spxxGrid
        /// gets the detail rows. ShowDialog blocks until the dialog closes; clearing both fields
        /// afterwards sends later toggles back to the main grid.
        /// </summary>
        private void XXR_Click(object sender, EventArgs e)
        {
            if (invoice.Qdbz)
            {
                ShowMx();
                ShowMxxx(spxxGrid);
                this.spxxGrid.ReadOnly = true;
                this.m_Wsbs_1.Enabled = false;
                this.m_Wsbs_3.Enabled = false;
                this.m_Wsbs_2.Enabled = false;
                ShowSpxxs(qdDataGrid);
                if (m_CQD_qdkj_Mx != null)
                {
                    this.m_CQD_qdkj_Mx.ShowDialog();
                    this.m_CQD_qdkj_Mx.Dispose();
                    this.m_CQD_qdkj_Mx = null;
                }
                this.qdDataGrid = null;
            }
        }

        /// <summary>
        /// Builds the detail-list dialog for the current fpdm and fphm and sets its column headers.
        /// This has to happen before BindQdForm, because SetTaxColumnHeaders checks m_CQD_qdkj_Mx
        /// and the header logic relies on it being set.
        /// </summary>
        private void ShowMx()
        {
            m_CQD_qdkj_Mx = new QingDanTianKai(true, invoice.Fpdm, invoice.Fphm, false);
            this.m_CQD_qdkj_Mx.Fplx = invoice.Fplx;
            if (invoice.ZyfpLx == ZYFP_LX.SLB)
            {
                SetTaxColumnHeaders(m_CQD_qdkj_Mx.dataGrid, true);
            }
            else
            {
                SetTaxColumnHeaders(m_CQD_qdkj_Mx.dataGrid, false);
            }
            BindQdForm(m_CQD_qdkj_Mx, m_CQD_qdkj_Mx.dataGrid, m_CQD_qdkj_Mx.checkButton, m_CQD_qdkj_Mx.removeButton, m_CQD_qdkj_Mx.addButton, m_CQD_qdkj_Mx.editButton);
        }

        /// <summary>
        /// Of the buttons passed in, only mButtonHs is used. It is synced to invoice.Hsjbz and
        /// wired to m_XHSBZ_Click, and the grid is stored in qdDataGrid and styled.
        /// </summary>
        private void BindQdForm(System.Windows.Forms.Form frm, CustomStyleDataGrid mDataGrid, ToolStripButton mButtonHs, ToolStripButton mButtonPrint, ToolStripButton mButtonHs2, ToolStripButton mButtonColumn)
        {
            this.m_XHSBZ_Qd = mButtonHs;
            this.m_XHSBZ_Qd.Checked = invoice.Hsjbz;
            this.m_XHSBZ_Qd.Click += new EventHandler(m_XHSBZ_Click);
            this.qdDataGrid = mDataGrid;
            InitInvoiceShow(this.qdDataGrid);

        }

        /// <summary>
        /// Makes the grid non-sortable, read-only and without a new-row line. The grid colour is
        /// blue for ZYFP and black otherwise.
        /// </summary>
        private void InitInvoiceShow(CustomStyleDataGrid grid)
        {
            grid.RowHeadersWidth = 25;
            for (int i = 0; i < grid.Columns.Count; i++)
                grid.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            grid.AllowUserToAddRows = false;
            grid.ReadOnly = true;
            grid.GridStyle = CustomStyle.Red;
            grid.BorderStyle = BorderStyle.FixedSingle;
            if (_fplx == InvoiceType2.ZYFP)
            {
                grid.GridColor = Color.DodgerBlue;
            }
            else
            {
                grid.GridColor = Color.Black;
            }
        }

        /// <summary>
        /// On the main grid, the button's Checked, already flipped by CheckOnClick, gives the new
        /// mode. With the dialog open the click may come from the dialog's button, so the mode is
        /// taken by negating invoice.Hsjbz; for example, false leads to ShowSpxx(qdDataGrid, true).
        /// </summary>
        private void m_XHSBZ_Click(object sender, EventArgs e)
        {
            if (this.qdDataGrid == null)
                ShowSpxx(spxxGrid, this.m_XHSBZ.Checked);
            else
                ShowSpxx(qdDataGrid, !invoice.Hsjbz);
        }

        /// <summary>
        /// Splits GetSqSLv on ';' and the first two segments on ','. The "免税" or "0.0" flags come
        /// from segment one (SF) and segment two (BF). Numeric entries are made distinct and sorted
        /// descending. For example, "0.17,0.13;0.11" gives 0.17, 0.13, 0.11 with both flags false,
        /// and each becomes a percent entry such as 13%. A null invoice or an empty string gives an
        /// empty list.
        /// </summary>
        private List<SLV> GetPdfSlvsList()
        {
            List<SLV> spList = new List<SLV>();
            string slvChuan = "";
            if (invoice != null)
            {
                slvChuan = invoice.GetSqSLv();
                Boolean m_is_hasBF_ZeroSL = false;
                Boolean m_is_hasSF_ZeroSL = false;
                string[] slvArray = slvChuan.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> slvList = new List<string>();//所有税率字符串
                List<double> slvDoubleList = new List<double>();//所有税率，为 double
                if (slvArray.Length >= 1)
                {
                    string[] slvPFTArray0 = slvArray[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    slvList.AddRange(slvPFTArray0.ToList());
                    // This is a substring test, so any entry containing "0.0", such as "0.05",
                    // also sets the flag.
                    m_is_hasSF_ZeroSL = slvArray[0].Contains("免税") || slvArray[0].Contains("0.0");
                }
                if (slvArray.Length >= 2)
                {
                    string[] slvPFTArray1 = slvArray[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    slvList.AddRange(slvPFTArray1.ToList());
                    m_is_hasBF_ZeroSL = slvArray[1].Contains("免税") || slvArray[1].Contains("0.0");
                }
                foreach (string slv in slvList)
                {
                    double d = 0;
                    if (double.TryParse(slv, out d))
                    {
                        slvDoubleList.Add(d);
                    }
                }

                // GroupBy keeps one copy of each rate, and Sort followed by Reverse puts the
                // highest rate first.
                slvDoubleList = slvDoubleList.GroupBy(p => p).Select(p => p.Key).ToList<double>();
                slvDoubleList.Sort();
                slvDoubleList.Reverse();

                if (invoice.Fplx == InvoiceType2.PTFP)
                {
                    foreach (double slvTmp in slvDoubleList)
                    {
                        // Rates are compared exactly. 0.05 never yields a plain 5% entry, only
                        // zero to two exempt entries depending on the flags and m_form_is_jazs,
                        // and 0 and 0.015 get fixed labels.
                        if (slvTmp == 0.05)
                        {
                            if (!m_form_is_jazs && m_is_hasBF_ZeroSL)
                            {
                                spList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.SLB, "免税", "免征増值税（差额征税）", ""));
                            }
                            if (m_is_hasSF_ZeroSL)
                            {
                                spList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.PTFP, "免税", "不征収増值税", "不征収増值税"));
                            }
                        }
                        else if (slvTmp == 0d)
                        {
                            spList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.PTFP, "0%", "免税", "免税"));
                        }
                        else if (slvTmp == 0.015)
                        {
                            spList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.PTFP, "1.5", "出口免税及其他免税优惠", ""));   
                        }
                        else
                        {
                            String value = (slvTmp * 100).ToString() + "%";
                            spList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.PTFP, slvTmp.ToString(), value, value));
                        }
                    }
                }
                else if (invoice.Fplx == InvoiceType2.ZYFP)
                {
                    // A JMZS special invoice always gets exactly one zero-rate entry, whatever
                    // rates the string holds.
                    if (m_form_is_zsfpjc)
                    {
                        spList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.JMZS, "0%", "免税", "免税"));
                    }
                    else
                    {
                        foreach (double slvTmp in slvDoubleList)
                        {
                            if (slvTmp == 0.05 && m_is_hasSF_ZeroSL)
                            {
                                spList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.PTFP, "免税", "不征収増值税", "不征収増值税"));
                            }
                            else if (slvTmp == 0d)
                            {
                                spList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.PTFP, "0%", "免税", "免税"));
                            }
                            else if (slvTmp == 0.015)
                            {
                                spList.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.PTFP, "1.5", "出口免税及其他免税优惠", ""));
                            }
                            else
                            {
                                String value = (slvTmp * 100).ToString() + "%";
                                spList.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.PTFP, slvTmp.ToString(), value, value));
                            }
                        }
                    }
                }
            }
            return spList;
        }

        /// <summary>
        /// Maps a stored rate to an SLV. "◇免税" and "◇欠税" are first treated as "免税". The exact
        /// exempt label, or "免税" or "0.0" on a PTFP invoice of subtype SLB, gives the SLB entry,
        /// and "1.5" gives a JMXX entry.
        /// </summary>
        private SLV GetIlleagalSLV(InvoiceType2 fplx, String value, int isInvoiceItem)
        {
            if (value == "◇免税" || value == "◇欠税")
            {
                value = "免税";
            }
            if (value == "免征増值税（差额征税）")
            {
                return new SLV(InvoiceType2.PTFP, ZYFP_LX.SLB, "免税", "免征増值税（差额征税）", "");
            }
            else if ((value == "免税" || value == "0.0") && fplx == InvoiceType2.PTFP && invoice.ZyfpLx == ZYFP_LX.SLB)
            {
                return new SLV(InvoiceType2.PTFP, ZYFP_LX.SLB, "免税", "免征増值税（差额征税）", "");
            }
            else if (value == "1.5")
            {
                return new SLV(fplx, ZYFP_LX.JMXX, "1.5", "出口免税及其他免税优惠", "");
            }
            else if (isInvoiceItem == 0)
            {
                double sl;
                if (double.TryParse(value, out sl))
                {
                    String showValue = (value.Length == 0) ? "" : (sl * 100).ToString() + "%";
                     return new SLV(fplx, ZYFP_LX.PTFP, (value.Length == 0) ? "" : sl.ToString(), showValue, showValue);
                }
                else
                {
                    return new SLV(fplx, ZYFP_LX.PTFP, value, value, value);
                }

            }
            else
            {
                return null;
            }
        }
    }
}
