/*
 * Shows one issued invoice at a time from a caller-supplied list of string rows; each row holds a
 * type code, an fpdm, a numeric fphm and a printed flag. The constructor builds the controls from
 * an XML layout, hides toolbar items this viewer does not use, queries the selected invoice
 * through an InvoiceDataMapper and passes it to ShowInvoice. ShowInvoice builds the Invoice model
 * in _fpxx and fills the header, both parties, the goods grid and the totals. PageUp and PageDown
 * move currentIndex and repeat the same query-and-show step. The tax-inclusive toggle, the
 * goods-list form, printing and the print-status check all read _fpxx and invoiceInfo, so
 * ShowInvoice must have run before any of them.
 */
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.Fwkp.Print;
using App.InvoiceServices;
using App.Invoicing;
using log4net;
using ResourceStrings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// Docked read-only invoice form. Everything below except invoiceRows and currentIndex is
    /// rebuilt each time an invoice is shown. Those two come from the caller and stay in place
    /// while the user pages through the list.
    /// </summary>
    public class InvoiceShowForm_DZ : DockForm
    {
        private ILog logger;
        /// <summary>
        /// Rates built by GetTaxRates from the current _fpxx. They are rebuilt on every
        /// ShowInvoice, after _fpxx is replaced.
        /// </summary>
        private List<SLV> taxRateList;
        /// <summary>
        /// Model of the invoice now on screen, created fresh by each ShowInvoice. Every fill,
        /// total, header and toggle method reads it. Its Hsjbz flag holds the current tax-inclusive
        /// state, and its Qdbz flag decides whether goods come with a separate list.
        /// </summary>
        protected BusinessObject.Invoice _fpxx;
        /// <summary>
        /// Copied from the queried record at the start of ShowInvoice. SetBackground, ShowTitle and
        /// SetGridStyle choose colours and images from it.
        /// </summary>
        private InvoiceType2 invoiceType;
        private IInvoiceService invoiceService;
        /// <summary>
        /// Set by ShowInvoice when a DZFP's yysbz marks it as MSFP. GetTaxRates then offers only
        /// the single zero-rate entry for PTFP invoices.
        /// </summary>
        private bool isExemptInvoice;
        /// <summary>
        /// Cleared at the start of every ShowInvoice and set only for a ZYFP whose yysbz has the
        /// marker character at position 2. It drives the window title, the unit combo and which 5%
        /// rate entries GetTaxRates offers.
        /// </summary>
        private bool isRareEarth;
        /// <summary>
        /// When true, IsFlbmRestricted reports true whatever FLBM_lock says.
        /// </summary>
        private bool restrictedOverride;
        private ToolTip toolTip;
        /// <summary>
        /// List form opened by btnShowList_Click. It is null again once its modal dialog has
        /// closed.
        /// </summary>
        private QingDanTianKai listForm;
        /// <summary>
        /// The list form's check button, wired to the same tax-toggle handler as btnTaxIncluded.
        /// </summary>
        private ToolStripButton listTaxButton;
        /// <summary>
        /// Position in invoiceRows of the invoice on screen. Form_KeyDown keeps it within 0 to
        /// Count - 1.
        /// </summary>
        internal int currentIndex;
        /// <summary>
        /// Caller's rows: [0] is a type code for Invoice.ParseFPLX, [1] the fpdm, [2] an integer
        /// fphm, [3] a printed flag compared with a string-table entry. btnPrintStatus_Click writes
        /// back to [3] in place, so the caller's list sees the update.
        /// </summary>
        internal List<string[]> invoiceRows;
        /// <summary>
        /// Raw record returned by QueryInvoice. Printing, marking and the print-status check use
        /// its fplx, fpdm and fphm rather than _fpxx.
        /// </summary>
        private InvoiceInfo invoiceInfo;
        /// <summary>
        /// Grid of the open list form. It is non-null only while that form exists, and several
        /// methods use this null check to decide whether to act on the list or on the main grid.
        /// </summary>
        private CustomStyleDataGrid listGrid;
        private IContainer components;
        /// <summary>
        /// Hosts every named control built from the XML layout. Initialize fetches each one into
        /// the fields above by name.
        /// </summary>
        private XmlComponentLoader xmlComponentLoader;
        private AlritecLBL lblRegion;
        private AlritecLBL lblFpdm;
        private AlritecLBL lblKprq;
        private AlritecLBL lblFphm;
        private AlritecLBL lblUnit;
        private AlritecCMB cmbUnit;
        private AlritecLBL lblCheckCode;
        private AlritecTXT txtBz;
        private AlritecLBL lblKpr;
        private ToolStripButton btnClose;
        private ToolStripButton btnPrint;
        private ToolStripButton btnLocked;
        private ToolStripSeparator separatorPrint;
        private ToolStripButton btnExtra1;
        private ToolStripDropDownButton ddbExtra1;
        private ToolStripMenuItem menuItem1;
        private ToolStripMenuItem menuItem2;
        private ToolStripButton btnPrintStatus;
        private ToolStripButton btnExtra2;
        private ToolStripButton btnShowList;
        private ToolStripButton btnExtra3;
        private ToolStripButton btnExtra4;
        private ToolStripButton btnExtra5;
        private CustomStyleDataGrid invoiceGrid;
        private ToolStripButton btnStatistics;
        private ToolStripButton btnTaxIncluded;
        private AlritecPNL pnlInvoice;
        private AlritecLBL lblTotalUpper;
        private AlritecLBL lblTotalWithTax;
        private AlritecLBL lblTotalTax;
        private AlritecLBL lblTotalAmount;
        private AlritecLBL lblExtra;
        private AlritecLBL lblInvoiceKind;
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
        private ToolStripButton btnExtra6;
        private ToolStripDropDownButton ddbExtra2;
        private ToolStripMenuItem menuItem3;
        private ToolStripMenuItem menuItem4;
        private ToolStripMenuItem menuItem5;
        private ToolStripDropDownButton ddbExtra3;
        private ToolStripMenuItem menuItem6;
        private ToolStripMenuItem menuItem7;
        private ToolStripMenuItem menuItem8;
        private ToolStripButton btnExtra7;
        private ToolStripButton btnExtra8;
        private ToolStripButton btnExtra9;
        private ToolStripButton btnMark;
        private AlritecPNL pnlBackground;
        private ToolStrip toolStrip;
        private AlritecLBL lblRegionCaption;
        private AlritecPNL pnlScroll;
        private AlritecPIC picPrinted;
        private AlritecPIC picElectronic;

        /// <summary>
        /// bif sets whether the print-status button is visible. index must be a valid position in
        /// list, and the row it selects must hold a numeric fphm at [2].
        /// </summary>
        internal InvoiceShowForm_DZ(bool bif, int index, List<string[]> list)
        {
            this.logger = LogUtil.GetLogger<InvoiceShowForm_DZ>();
            this.toolTip = new ToolTip();
            this.components = null;
            this.invoiceRows = list;
            this.currentIndex = index;
            // The row is read before any control exists, so an out-of-range index throws before
            // the form is built.
            string[] strArray = list[index];
            // Must run before everything below, which uses the controls that Initialize looks up
            // from the XML layout.
            this.Initialize();
            // KeyPreview lets Form_KeyDown see PageUp and PageDown even while a child control such
            // as the grid has focus.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.Form_KeyDown);
            this.Resize += new EventHandler(this.Form_Resize);
            this.menuItem4.Visible = false;
            this.btnExtra6.Visible = false;
            this.btnExtra1.Visible = false;
            this.ddbExtra1.Visible = false;
            this.ddbExtra3.Visible = false;
            this.btnExtra7.Visible = false;
            this.btnExtra8.Visible = false;
            this.btnExtra9.Visible = false;
            this.btnShowList.Visible = false;
            // The lock button is left checked but disabled and hidden, so the user cannot change
            // it.
            this.btnLocked.Checked = true;
            this.btnLocked.Enabled = false;
            this.btnLocked.Visible = false;
            this.btnMark.Visible = true;
            this.btnMark.Click += new EventHandler(this.btnMark_Click);
            this.cmbFhr.Edit = EditStyle.ReadOnly;
            this.cmbSkr.Edit = EditStyle.ReadOnly;
            this.txtBz.ReadOnly = true;
            this.btnPrint.Enabled = true;
            this.btnPrintStatus.Visible = bif;
            this.btnExtra2.Visible = false;
            // Styles the main grid as read-only and non-sortable before any row is added.
            this.SetGridStyle(this.invoiceGrid);
            this.SetTitleFonts();
            this.invoiceService = new InvoiceDataMapper();
            // int.Parse throws a FormatException if row[2] is not an integer. The record becomes
            // invoiceInfo, and ShowInvoice receives the printed flag from row[3].
            this.invoiceInfo = this.invoiceService.QueryInvoice(BusinessObject.Invoice.ParseFPLX(strArray[0]), strArray[1], int.Parse(strArray[2]));
            this.ShowInvoice(this.invoiceInfo, strArray[3]);
        }

        /// <summary>
        /// Used by btnMark_Click. Returns true when restrictedOverride is set; otherwise returns
        /// the negation of FLBM_lock.isFlbm().
        /// </summary>
        public bool IsFlbmRestricted()
        {
            bool bif = !FLBM_lock.isFlbm();
            return this.restrictedOverride ? true : bif;
        }

        /// <summary>
        /// Picks the first installed font family whose name starts with a string-table value and
        /// applies it, bold at 24 pt and regular at 10 pt, to the two region labels. If no family
        /// matches, the table value itself is passed to Font unchanged.
        /// </summary>
        private void SetTitleFonts()
        {
            string familyName = StringTable.GetString(2668);
            foreach (FontFamily family in FontFamily.Families)
            {
                if (family.Name.StartsWith(familyName))
                {
                    familyName = family.Name;
                    break;
                }
            }
            this.lblRegion.Font = new Font(familyName, 24f, FontStyle.Bold);
            this.lblRegionCaption.Font = new Font(familyName, 10f);
        }

        /// <summary>
        /// Passes the current invoiceInfo, the restriction flag and false to MarkInvoice. The
        /// confirmation message appears once the call returns, without any result being examined.
        /// </summary>
        private void btnMark_Click(object sender, EventArgs e)
        {
            this.invoiceService.MarkInvoice(this.invoiceInfo, this.IsFlbmRestricted(), false);
            MessageManager.ShowMsgBox(StringTable.GetString(17330));
        }

        /// <summary>
        /// Keeps the invoice background panel centred across the form's width at its current Y. For
        /// example, a form 1200 wide with a 964-wide panel puts the panel at X = 118. The grid is
        /// invalidated so it repaints after the size change.
        /// </summary>
        private void Form_Resize(object sender, EventArgs e)
        {
            this.invoiceGrid.Invalidate();
            if (this.pnlBackground != null)
            {
                this.pnlBackground.Location = new Point((this.Width - this.pnlBackground.Width) / 2, this.pnlBackground.Location.Y);
            }
        }

        /// <summary>
        /// Pages through invoiceRows. At either end a tooltip shows for 2000 ms and the method
        /// returns without reloading. Otherwise the index moves and a tooltip with no timeout stays
        /// up while the next invoice is queried, then is hidden once it is shown. For example, with
        /// 3 rows and currentIndex 2, PageDown only shows the end-of-list tooltip.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            Keys keyCode = e.KeyCode;
            bool changed = false;
            if (keyCode == Keys.PageDown)
            {
                if (this.currentIndex < this.invoiceRows.Count - 1)
                {
                    this.currentIndex++;
                    this.toolTip.Hide(this.lblRegion);
                }
                else
                {
                    this.toolTip.Show(StringTable.GetString(16124), this.lblRegion, new Point(0, 55), 2000);
                    return;
                }
                changed = true;
                this.toolTip.Show(StringTable.GetString(16164), this.lblRegion, new Point(0, 55));
            }
            // Not an else-if, but a single KeyDown carries only one key code, so at most one of
            // the two branches runs.
            if (keyCode == Keys.PageUp)
            {
                if (this.currentIndex > 0)
                {
                    this.currentIndex--;
                    this.toolTip.Hide(this.lblRegion);
                }
                else
                {
                    this.toolTip.Show(StringTable.GetString(16208), this.lblRegion, new Point(0, 55), 2000);
                    return;
                }
                changed = true;
                this.toolTip.Show(StringTable.GetString(16246), this.lblRegion, new Point(0, 55));
            }
            // Only ZYFP and DZFP rows are displayed here. Any other type closes the form and
            // returns DialogResult.Ignore to whoever showed it.
            if (changed)
            {
                string[] row = this.invoiceRows[this.currentIndex];
                InvoiceType2 type = BusinessObject.Invoice.ParseFPLX(row[0]);
                if (type == InvoiceType2.ZYFP || type == InvoiceType2.DZFP)
                {
                    this.invoiceInfo = this.invoiceService.QueryInvoice(type, row[1], int.Parse(row[2]));
                    // FillRow only adds rows when the grid is too short and never removes any.
                    // Without this clear, surplus rows from a longer previous invoice would stay
                    // visible.
                    this.invoiceGrid.Rows.Clear();
                    this.ShowInvoice(this.invoiceInfo, row[3]);
                    this.toolTip.Hide(this.lblRegion);
                }
                else
                {
                    this.DialogResult = DialogResult.Ignore;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Sets the window text from the invoice type and subtype, and shows FormatNumber(fpdm) as
        /// the large region label. The label's position and colour depend on invoiceType, which
        /// ShowInvoice sets to the same type before calling this.
        /// </summary>
        private void ShowTitle(string fpdm, InvoiceType2 fplx, ZYFP_LX zyfpLx)
        {
            string region = this.invoiceService.FormatNumber(fpdm);
            if (fplx == InvoiceType2.ZYFP)
            {
                if (this.isRareEarth)
                {
                    this.Text = StringTable.GetString(17344);
                }
                else
                {
                    this.Text = StringTable.GetString(17380);
                }
            }
            else if (fplx == InvoiceType2.DZFP)
            {
                if (zyfpLx == ZYFP_LX.MSFP)
                {
                    this.Text = StringTable.GetString(17402);
                }
                else if (zyfpLx == ZYFP_LX.CPY)
                {
                    this.Text = StringTable.GetString(17422);
                }
                else
                {
                    this.Text = StringTable.GetString(17444);
                }
            }
            this.lblRegion.Text = region;
            // The region label is placed a fixed distance left of the caption's X. For ZYFP that
            // is 130 for a 3-character region and 126 otherwise; for other types it is 220 or 216.
            // With caption X 500 and a 3-character ZYFP region, the label goes to X 370.
            if (this.invoiceType == InvoiceType2.ZYFP)
            {
                if (this.lblRegion.Text.Length == 3)
                {
                    this.lblRegion.Location = new Point(this.lblRegionCaption.Location.X - 130, this.lblRegion.Location.Y);
                }
                else
                {
                    this.lblRegion.Location = new Point(this.lblRegionCaption.Location.X - 126, this.lblRegion.Location.Y);
                }
                this.lblRegion.ForeColor = Color.Black;
            }
            else
            {
                if (this.lblRegion.Text.Length == 3)
                {
                    this.lblRegion.Location = new Point(this.lblRegionCaption.Location.X - 220, this.lblRegion.Location.Y);
                }
                else
                {
                    this.lblRegion.Location = new Point(this.lblRegionCaption.Location.X - 216, this.lblRegion.Location.Y);
                }
                this.lblRegion.ForeColor = Color.FromArgb(148, 72, 12);
            }
            // A two-character region gets a string-table separator between its characters for the
            // caption, so "AB" becomes "A" + separator + "B". Other lengths are shown unchanged.
            if (region.Length == 2)
            {
                region = region.Substring(0, 1) + StringTable.GetString(3836) + region.Substring(1);
            }
            this.lblRegionCaption.Text = region;
        }

        /// <summary>
        /// Writes the amount, tax and tax-inclusive totals from _fpxx, each behind the same
        /// string-table prefix, and the tax-inclusive total again in words. decimal.Parse throws if
        /// GetHjJeHs returns non-numeric text. FillRow calls this after every row, so the labels
        /// follow each refill.
        /// </summary>
        private void ShowTotals()
        {
            this.lblTotalAmount.Text = StringTable.GetString(5032) + this._fpxx.GetHjJe();
            this.lblTotalTax.Text = StringTable.GetString(5032) + this._fpxx.GetHjSe();
            this.lblTotalWithTax.Text = StringTable.GetString(5032) + this._fpxx.GetHjJeHs();
            this.lblTotalUpper.Text = ToolUtil.RMBToDaXie(decimal.Parse(this._fpxx.GetHjJeHs()));
        }

        /// <summary>
        /// Switches the shown prices between tax-inclusive and tax-exclusive. It rewrites the price
        /// and amount headers, sets _fpxx.Hsjbz, refills the affected grids, and updates the toggle
        /// button's check state and image. grid is invoiceGrid, or listGrid while the list form is
        /// open.
        /// </summary>
        private void SetTaxIncluded(CustomStyleDataGrid grid, bool included)
        {
            string suffix = included ? StringTable.GetString(16676) : StringTable.GetString(16662);
            if (grid.Columns[StringTable.GetString(3906)] != null)
            {
                DataGridViewColumn priceColumn = grid.Columns[StringTable.GetString(3906)];
                // Keeps the header text up to the first '(' and appends the new suffix, so "X(a)"
                // becomes "X" plus the suffix. A header with no '(' simply gets the suffix
                // appended.
                priceColumn.HeaderText = priceColumn.HeaderText.Split(new char[] { '(' })[0] + suffix;
            }
            if (grid.Columns[StringTable.GetString(10646)] != null)
            {
                DataGridViewColumn amountColumn = grid.Columns[StringTable.GetString(10646)];
                amountColumn.HeaderText = amountColumn.HeaderText.Split(new char[] { '(' })[0] + suffix;
            }
            // Hsjbz is updated before any of the refills below run.
            this._fpxx.Hsjbz = included;
            // For a list invoice (Qdbz), goods rows are refilled only while the list form is open,
            // and into its grid. The main grid's headers are then re-suffixed too, and it is
            // always refilled from the detail rows of GetMxxxs. Otherwise the goods go straight
            // into grid.
            if (this._fpxx.Qdbz)
            {
                if (this.listGrid != null)
                {
                    this.FillGoods(grid);
                    if (this.invoiceGrid.Columns[StringTable.GetString(3906)] != null)
                    {
                        DataGridViewColumn priceColumn = this.invoiceGrid.Columns[StringTable.GetString(3906)];
                        priceColumn.HeaderText = priceColumn.HeaderText.Split(new char[] { '(' })[0] + suffix;
                    }
                    if (this.invoiceGrid.Columns[StringTable.GetString(10646)] != null)
                    {
                        DataGridViewColumn amountColumn = this.invoiceGrid.Columns[StringTable.GetString(10646)];
                        amountColumn.HeaderText = amountColumn.HeaderText.Split(new char[] { '(' })[0] + suffix;
                    }
                }
                this.FillDetails(this.invoiceGrid);
            }
            else
            {
                this.FillGoods(grid);
            }
            this.btnTaxIncluded.Checked = included;
            // The list form's check button takes the same image as btnTaxIncluded only while the
            // list form is open, which listGrid being non-null shows.
            if (included)
            {
                this.btnTaxIncluded.Image = (Image)Resources.ImageResource12();
                if (this.listGrid != null)
                {
                    this.listForm.checkButton.Image = (Image)Resources.ImageResource12();
                }
            }
            else
            {
                this.btnTaxIncluded.Image = (Image)Resources.ImageResource18();
                if (this.listGrid != null)
                {
                    this.listForm.checkButton.Image = (Image)Resources.ImageResource18();
                }
            }
        }

        /// <summary>
        /// Writes one grid row per entry of GetSpxxs, fetched by index through GetSpxx. Rows beyond
        /// the count are left untouched.
        /// </summary>
        private void FillGoods(CustomStyleDataGrid grid)
        {
            int count = this._fpxx.GetSpxxs().Count;
            for (int index = 0; index < count; index++)
            {
                this.FillRow(grid, this._fpxx.GetSpxx(index), index);
            }
        }

        /// <summary>
        /// Writes the GetMxxxs detail rows. When GetMxxxs returns null, nothing is filled.
        /// </summary>
        private void FillDetails(CustomStyleDataGrid grid)
        {
            List<Dictionary<InvoiceItemField, string>> mxxxs = this._fpxx.GetMxxxs();
            if (mxxxs != null)
            {
                int count = mxxxs.Count;
                for (int index = 0; index < count; index++)
                {
                    this.FillRow(grid, mxxxs[index], index);
                }
            }
        }

        /// <summary>
        /// Writes one item into the grid row rowIndex, adding blank rows first if needed. With
        /// Rows.Count 1 and rowIndex 3, three rows are added. It converts the SLV field into rate
        /// text through GetTaxRate and blanks near-zero tax, then fills the cells by column name.
        /// </summary>
        private void FillRow(CustomStyleDataGrid grid, Dictionary<InvoiceItemField, string> spxx, int rowIndex)
        {
            while (grid.Rows.Count - 1 < rowIndex)
            {
                grid.Rows.Add();
            }
            InvoiceType2 fplx = this._fpxx.Fplx;
            // Mode 0 always returns an SLV, so ShowValue is safe to read here. It gives either the
            // percent text or the raw rate text.
            string taxRate = this.GetTaxRate(fplx, spxx[InvoiceItemField.SLV], 0).ShowValue;
            // When the rate text equals one particular table entry, the item's LSLVBS field picks
            // among three table entries. An empty LSLVBS or the first marker keeps the entry; each
            // of the other two markers selects its own replacement.
            if (taxRate != "" && taxRate == StringTable.GetString(4926))
            {
                if (spxx[InvoiceItemField.LSLVBS] == "" || spxx[InvoiceItemField.LSLVBS] == StringTable.GetString(7596)) taxRate = StringTable.GetString(4926);
                if (spxx[InvoiceItemField.LSLVBS] == StringTable.GetString(3416)) taxRate = StringTable.GetString(4908);
                if (spxx[InvoiceItemField.LSLVBS] == StringTable.GetString(6214)) taxRate = StringTable.GetString(4916);
            }
            // The same LSLVBS choice is applied when FLBM_lock.isFlbm() is true. When it is false,
            // that rate text is replaced by one fixed table entry whatever LSLVBS holds.
            if (taxRate != "" && taxRate == StringTable.GetString(4926) && FLBM_lock.isFlbm())
            {
                if (spxx[InvoiceItemField.LSLVBS] == "" || spxx[InvoiceItemField.LSLVBS] == StringTable.GetString(7596)) taxRate = StringTable.GetString(4926);
                if (spxx[InvoiceItemField.LSLVBS] == StringTable.GetString(3416)) taxRate = StringTable.GetString(4908);
                if (spxx[InvoiceItemField.LSLVBS] == StringTable.GetString(6214)) taxRate = StringTable.GetString(4916);
            }
            else if (taxRate != "" && taxRate == StringTable.GetString(4926) && !FLBM_lock.isFlbm())
            {
                taxRate = StringTable.GetString(4908);
            }
            // A tax amount whose absolute value is under 0.009 is shown blank. "0.00" and "-0.004"
            // become empty, while "0.01" stays. An empty SE stays empty without being parsed. This
            // parse sits outside the try below, so non-numeric SE text throws.
            string tax = (spxx[InvoiceItemField.SE].Length > 0 && Math.Abs(double.Parse(spxx[InvoiceItemField.SE])) < 0.009) ? "" : spxx[InvoiceItemField.SE];
            DataGridViewRow row = grid.Rows[rowIndex];
            // Each cell is chosen by its column's Name. The rate and tax columns get the values
            // computed above; every other column name is parsed as an InvoiceItemField member and
            // filled from the item's dictionary.
            for (int i = 0; i < row.Cells.Count; i++)
            {
                string columnName = grid.Columns[i].Name;
                try
                {
                    if (columnName.Equals(StringTable.GetString(3860)))
                    {
                        row.Cells[StringTable.GetString(3860)].Value = taxRate;
                    }
                    else if (columnName.Equals(StringTable.GetString(17470)))
                    {
                        row.Cells[StringTable.GetString(17470)].Value = tax;
                    }
                    else
                    {
                        row.Cells[columnName].Value = spxx[(InvoiceItemField)Enum.Parse(typeof(InvoiceItemField), columnName)];
                    }
                }
                catch (ArgumentException exception)
                {
                    this.logger.Error(StringTable.GetString(17062), exception);
                }
            }
            this.ShowTotals();
        }

        /// <summary>
        /// Resets per-invoice UI state, works out the invoice subtype from yysbz, and builds _fpxx.
        /// It then fills the header, the parties and the totals, applies the tax-inclusive mode and
        /// price headers, and adds the unit and check-code parts that apply only to some types.
        /// printed is the row's flag from invoiceRows[...][3].
        /// </summary>
        private void ShowInvoice(InvoiceInfo info, string printed)
        {
            this.lblUnit.Visible = false;
            this.cmbUnit.Visible = false;
            this.lblInvoiceKind.Visible = false;
            this.isRareEarth = false;
            this.btnPrint.Visible = false;
            this.separatorPrint.Visible = false;
            // invoiceType must be set before SetBackground, ShowTitle and later grid styling,
            // which all read it.
            this.invoiceType = info.fplx;
            // yysbz is read only when non-empty. Its character at position 2 decides the ZYFP
            // subtype, so a non-empty yysbz shorter than 3 characters throws here.
            if (info.fplx == InvoiceType2.ZYFP && !string.IsNullOrEmpty(info.yysbz) && info.yysbz.Substring(2, 1) == StringTable.GetString(7596))
            {
                info.zyfpLx = ZYFP_LX.XT_YCL;
                this.isRareEarth = true;
            }
            // For DZFP, yysbz position 5 chooses between the CPY and MSFP subtypes, which needs at
            // least 6 characters. An MSFP match also sets isExemptInvoice.
            if (info.fplx == InvoiceType2.DZFP)
            {
                if (!string.IsNullOrEmpty(info.yysbz) && info.yysbz.Substring(5, 1) == StringTable.GetString(3416))
                {
                    info.zyfpLx = ZYFP_LX.CPY;
                }
                else if (!string.IsNullOrEmpty(info.yysbz) && info.yysbz.Substring(5, 1) == StringTable.GetString(6214))
                {
                    info.zyfpLx = ZYFP_LX.MSFP;
                    this.isExemptInvoice = true;
                }
            }
            this.SetBackground();
            this.SetGridStyle(this.invoiceGrid);
            this.ShowTitle(info.fpdm, info.fplx, info.zyfpLx);
            // Reads a property, with a string-table default, and passes to the Invoice constructor
            // whether it equals a particular table entry.
            string setting = PropertyUtil.GetValue(StringTable.GetString(3386), StringTable.GetString(2720));
            // The first 32 bytes of Invoice.TypeByte become the AES key and the next 16 the IV, so
            // the array must hold at least 48 bytes. The encrypted Unicode bytes of a table prefix
            // plus the current time, formatted by a table pattern, are passed to the Invoice
            // constructor.
            byte[] typeBytes = BusinessObject.Invoice.TypeByte;
            byte[] key = new byte[32];
            Array.Copy(typeBytes, 0, key, 0, 32);
            byte[] iv = new byte[16];
            Array.Copy(typeBytes, 32, iv, 0, 16);
            byte[] signature = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(StringTable.GetString(3408) + DateTime.Now.ToString(StringTable.GetString(1040))), key, iv);
            // A static flag, so clearing it here applies to every Invoice in the process, not just
            // the one built next.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            this._fpxx = new BusinessObject.Invoice(setting.Equals(StringTable.GetString(3416)), info, signature, (string)null);
            // Must follow the _fpxx assignment, because GetTaxRates returns an empty list while
            // _fpxx is null.
            this.taxRateList = this.GetTaxRates();
            this.lblFpdm.Text = this._fpxx.Fpdm;
            this.lblKprq.Text = this._fpxx.Kprq;
            this.lblFphm.Text = this._fpxx.Fphm;
            ((Control)this.cmbGfsh).Text = this._fpxx.Gfsh;
            ((Control)this.cmbGfmc).Text = this._fpxx.Gfmc;
            ((Control)this.cmbGfdzdh).Text = this._fpxx.Gfdzdh;
            ((Control)this.cmbGfyhzh).Text = this._fpxx.Gfyhzh;
            ((Control)this.cmbXfsh).Text = this._fpxx.Xfsh;
            ((Control)this.cmbXfmc).Text = this._fpxx.Xfmc;
            ((Control)this.cmbXfdzdh).Text = this._fpxx.Xfdzdh;
            ((Control)this.cmbXfyhzh).Text = this._fpxx.Xfyhzh;
            ((Control)this.cmbSkr).Text = this._fpxx.Skr;
            ((Control)this.cmbFhr).Text = this._fpxx.Fhr;
            this.lblKpr.Text = this._fpxx.Kpr;
            this.txtBz.Text = this._fpxx.Bz;
            // The row flag counts as printed only when it equals one table entry. A printed
            // invoice shows the stamp image and disables the status check.
            bool isPrinted = printed.Equals(StringTable.GetString(3416));
            this.btnPrintStatus.Enabled = !isPrinted;
            this.picPrinted.Visible = isPrinted;
            // Totals are shown before any grid fill, so they appear even for an invoice with no
            // goods rows.
            this.ShowTotals();
            if (!this._fpxx.Qdbz)
            {
                this.btnShowList.Enabled = false;
            }
            else
            {
                this.btnShowList.Enabled = true;
            }
            // First applies the model's own tax-inclusive state. SetPriceHeaders then sets the
            // final header texts, and for HYSY invoices it fixes the tax-inclusive mode on.
            this.SetTaxIncluded(this.invoiceGrid, this._fpxx.Hsjbz);
            if (this._fpxx.ZyfpLx == ZYFP_LX.HYSY)
            {
                this.SetPriceHeaders(this.invoiceGrid, true);
            }
            else
            {
                this.SetPriceHeaders(this.invoiceGrid, false);
            }
            // For the invoice types that set isRareEarth, the unit combo is shown, disabled, with
            // a value taken from how the first goods name ends. The four suffixes are tested in
            // order and the first match wins; if none match, or there are no goods, the unit is
            // empty.
            if (this.isRareEarth)
            {
                this.lblUnit.Visible = true;
                this.cmbUnit.Visible = true;
                this.cmbUnit.Enabled = false;
                string unit = "";
                List<Dictionary<InvoiceItemField, string>> spxxs = this._fpxx.GetSpxxs();
                if (spxxs != null && spxxs.Count > 0 && spxxs[0] != null)
                {
                    string name = spxxs[0][InvoiceItemField.SPMC];
                    if (name.EndsWith(StringTable.GetString(1810)))
                    {
                        unit = StringTable.GetString(1810);
                    }
                    else if (name.EndsWith(StringTable.GetString(1824)))
                    {
                        unit = StringTable.GetString(1824);
                    }
                    else if (name.EndsWith(StringTable.GetString(1846)))
                    {
                        unit = StringTable.GetString(1846);
                    }
                    else if (name.EndsWith(StringTable.GetString(1860)))
                    {
                        unit = StringTable.GetString(1860);
                    }
                }
                this.cmbUnit.Text = unit;
            }
            // The check code jym must be at least 20 characters. It is shown as four 5-character
            // groups joined by a table separator, so "AAAAABBBBBCCCCCDDDDD" becomes AAAAA, BBBBB,
            // CCCCC and DDDDD with separators between them, and anything past 20 characters is
            // dropped.
            if (info.fplx == InvoiceType2.DZFP)
            {
                this.picElectronic.Visible = true;
                this.lblCheckCode.Visible = true;
                string[] parts = new string[7];
                parts[0] = info.jym.Substring(0, 5);
                parts[1] = StringTable.GetString(9452);
                parts[2] = info.jym.Substring(5, 5);
                parts[3] = StringTable.GetString(9452);
                parts[4] = info.jym.Substring(10, 5);
                parts[5] = StringTable.GetString(9452);
                parts[6] = info.jym.Substring(15, 5);
                this.lblCheckCode.Text = string.Concat(parts);
                if (info.zyfpLx == ZYFP_LX.MSFP)
                {
                    this.lblInvoiceKind.Visible = true;
                    this.lblInvoiceKind.Text = StringTable.GetString(3650);
                }
                else if (info.zyfpLx == ZYFP_LX.CPY)
                {
                    this.lblInvoiceKind.Visible = true;
                    this.lblInvoiceKind.Text = StringTable.GetString(3658);
                }
                else
                {
                    this.lblInvoiceKind.Visible = false;
                }
            }
            else
            {
                this.lblExtra.Visible = false;
            }
            // These three list-editing buttons are hidden on every invoice, whatever its type.
            this.btnExtra5.Visible = false;
            this.btnExtra3.Visible = false;
            this.btnExtra4.Visible = false;
        }

        /// <summary>
        /// Chooses the paper background image for ZYFP and another image for every other type,
        /// based on invoiceType.
        /// </summary>
        private void SetBackground()
        {
            if (this.invoiceType == InvoiceType2.ZYFP)
            {
                this.pnlBackground.BackgroundImage = (Image)Resources.ImageResource41();
            }
            else
            {
                this.pnlBackground.BackgroundImage = (Image)Resources.ImageResource07();
            }
        }

        /// <summary>
        /// With taxIncludedOnly, the price and amount headers get fixed tax-inclusive texts, and
        /// the toggle is forced checked and disabled. Otherwise the header texts follow _fpxx.Hsjbz
        /// and the toggle is re-enabled to match it. While a list invoice's list form exists, the
        /// main grid's headers and the list form's check button are set the same way.
        /// </summary>
        private void SetPriceHeaders(CustomStyleDataGrid grid, bool taxIncludedOnly)
        {
            if (taxIncludedOnly)
            {
                grid.Columns[StringTable.GetString(3906)].HeaderText = StringTable.GetString(10630);
                grid.Columns[StringTable.GetString(10646)].HeaderText = StringTable.GetString(10654);
                // The Click handler is detached and reattached around the state change. A button
                // that already had one subscription still has one, and a button with none gains
                // one.
                this.btnTaxIncluded.Click -= new EventHandler(this.btnTaxIncluded_Click);
                this.btnTaxIncluded.Checked = true;
                this.btnTaxIncluded.Enabled = false;
                this.btnTaxIncluded.Click += new EventHandler(this.btnTaxIncluded_Click);
                if (this._fpxx.Qdbz)
                {
                    if (this.listForm != null)
                    {
                        this.invoiceGrid.Columns[StringTable.GetString(3906)].HeaderText = StringTable.GetString(10630);
                        this.invoiceGrid.Columns[StringTable.GetString(10646)].HeaderText = StringTable.GetString(10654);
                        this.listForm.checkButton.Click -= new EventHandler(this.btnTaxIncluded_Click);
                        this.listForm.checkButton.Checked = true;
                        this.listForm.checkButton.Enabled = false;
                        this.listForm.checkButton.Click += new EventHandler(this.btnTaxIncluded_Click);
                    }
                }
            }
            else
            {
                if (this._fpxx.Hsjbz)
                {
                    grid.Columns[StringTable.GetString(3906)].HeaderText = StringTable.GetString(10630);
                    grid.Columns[StringTable.GetString(10646)].HeaderText = StringTable.GetString(10672);
                }
                else
                {
                    grid.Columns[StringTable.GetString(3906)].HeaderText = StringTable.GetString(10688);
                    grid.Columns[StringTable.GetString(10646)].HeaderText = StringTable.GetString(10654);
                }
                this.btnTaxIncluded.Enabled = true;
                this.btnTaxIncluded.Checked = this._fpxx.Hsjbz;
                if (this._fpxx.Qdbz)
                {
                    if (this.listForm != null)
                    {
                        if (this._fpxx.Hsjbz)
                        {
                            this.invoiceGrid.Columns[StringTable.GetString(3906)].HeaderText = StringTable.GetString(10630);
                            this.invoiceGrid.Columns[StringTable.GetString(10646)].HeaderText = StringTable.GetString(10672);
                        }
                        else
                        {
                            this.invoiceGrid.Columns[StringTable.GetString(3906)].HeaderText = StringTable.GetString(10688);
                            this.invoiceGrid.Columns[StringTable.GetString(10646)].HeaderText = StringTable.GetString(10654);
                        }
                        this.listForm.checkButton.Enabled = true;
                        this.listForm.checkButton.Checked = this._fpxx.Hsjbz;
                    }
                }
            }
        }

        /// <summary>
        /// A stored invoice with no goods is not printed; a message is shown instead. Otherwise
        /// FPPrint prints it by type string, fpdm and fphm. Only two table values of IsPrint count
        /// as success, and anything else, or any exception, including a non-numeric fphm, shows the
        /// same failure message.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (this._fpxx.GetSpxxs().Count == 0)
            {
                MessageManager.ShowMsgBox(StringTable.GetString(9318));
            }
            else
            {
                try
                {
                    FPPrint fprint = new FPPrint(BusinessObject.Invoice.FPLX2Str(this._fpxx.Fplx), this.invoiceInfo.fpdm, int.Parse(this.invoiceInfo.fphm));
                    ((IPrint)fprint).Print(true);
                    string printState = ((IPrint)fprint).IsPrint;
                    if (printState != StringTable.GetString(4794) && printState != StringTable.GetString(9938))
                    {
                        MessageManager.ShowMsgBox(StringTable.GetString(9950));
                    }
                }
                catch (Exception exception)
                {
                    this.logger.Error(StringTable.GetString(9974) + exception.Message);
                    MessageManager.ShowMsgBox(StringTable.GetString(9950));
                }
            }
        }

        /// <summary>
        /// Asks a public service, named by a table entry, whether this invoice has been printed,
        /// passing type string, fpdm, fphm and 0. true disables the button and writes the printed
        /// flag into the current row. false keeps the button enabled and writes the other flag. A
        /// null or empty result, or a null first element, changes nothing.
        /// </summary>
        private void btnPrintStatus_Click(object sender, EventArgs e)
        {
            string serviceName = StringTable.GetString(16414);
            object[] args = new object[4];
            args[0] = BusinessObject.Invoice.FPLX2Str(this.invoiceInfo.fplx);
            args[1] = this.invoiceInfo.fpdm;
            args[2] = this.invoiceInfo.fphm;
            args[3] = 0;
            object[] result = ServiceFactory.InvokePubService(serviceName, args);
            if (result != null && result.Length > 0 && result[0] != null)
            {
                bool isPrinted = Convert.ToBoolean(result[0]);
                if (isPrinted)
                {
                    MessageManager.ShowMsgBox(StringTable.GetString(16526));
                    this.btnPrintStatus.Enabled = false;
                    // The row is updated in place, so paging away and back shows the new state
                    // through ShowInvoice.
                    this.invoiceRows[this.currentIndex][3] = StringTable.GetString(3416);
                }
                else
                {
                    this.btnPrintStatus.Enabled = true;
                    this.invoiceRows[this.currentIndex][3] = StringTable.GetString(2720);
                }
            }
        }

        /// <summary>
        /// Runs statistics on the list grid while the list form is open, otherwise on the main
        /// grid. Initialize hides this button.
        /// </summary>
        private void btnStatistics_Click(object sender, EventArgs e)
        {
            if (this.listGrid == null)
            {
                this.invoiceGrid.Statistics(this);
            }
            else
            {
                this.listGrid.Statistics(this);
            }
        }

        /// <summary>
        /// Closing through the toolbar reports DialogResult.OK, unlike the Ignore returned when
        /// paging reaches an unsupported row type.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// For list invoices only, it builds the list form, then puts the detail rows in the main
        /// grid and the goods rows in the list grid. It then shows the list modally. The order
        /// matters: CreateListForm sets listGrid, which FillGoods targets.
        /// </summary>
        private void btnShowList_Click(object sender, EventArgs e)
        {
            if (this._fpxx.Qdbz)
            {
                this.CreateListForm();
                this.FillDetails(this.invoiceGrid);
                this.invoiceGrid.ReadOnly = true;
                this.btnExtra3.Enabled = false;
                this.btnExtra5.Enabled = false;
                this.btnExtra4.Enabled = false;
                this.FillGoods(this.listGrid);
                if (this.listForm != null)
                {
                    // ShowDialog blocks until the list closes. Clearing listForm and listGrid
                    // afterwards makes the tax toggle and statistics act on the main grid again.
                    this.listForm.ShowDialog();
                    this.listForm.Dispose();
                    this.listForm = null;
                }
                this.listGrid = null;
            }
        }

        /// <summary>
        /// listForm is assigned before SetPriceHeaders runs, so that method's list-form branch
        /// already applies to it. Passing the list's own grid sets the list headers; HYSY invoices
        /// get the fixed tax-inclusive headers.
        /// </summary>
        private void CreateListForm()
        {
            this.listForm = new QingDanTianKai(true, this._fpxx.Fpdm, this._fpxx.Fphm, true);
            this.listForm.Fplx = this._fpxx.Fplx;
            if (this._fpxx.ZyfpLx == ZYFP_LX.HYSY)
            {
                this.SetPriceHeaders(this.listForm.dataGrid, true);
            }
            else
            {
                this.SetPriceHeaders(this.listForm.dataGrid, false);
            }
            this.AttachListForm(this.listForm, this.listForm.dataGrid, this.listForm.checkButton, this.listForm.removeButton, this.listForm.addButton, this.listForm.editButton);
        }

        /// <summary>
        /// Records the list form's tax button and grid, syncs the button to _fpxx.Hsjbz, wires it
        /// to the shared toggle handler, and styles the grid. Setting listGrid here is what makes
        /// the other methods treat the list form as open.
        /// </summary>
        private void AttachListForm(System.Windows.Forms.Form form, CustomStyleDataGrid grid, ToolStripButton taxButton, ToolStripButton removeButton, ToolStripButton addButton, ToolStripButton editButton)
        {
            this.listTaxButton = taxButton;
            this.listTaxButton.Checked = this._fpxx.Hsjbz;
            this.listTaxButton.Click += new EventHandler(this.btnTaxIncluded_Click);
            this.listGrid = grid;
            this.SetGridStyle(this.listGrid);
        }

        /// <summary>
        /// Makes a grid read-only, unsortable, without the new-row line and with the invoice style.
        /// The grid-line colour set at the end is DodgerBlue for DZFP, black otherwise.
        /// </summary>
        private void SetGridStyle(CustomStyleDataGrid custom)
        {
            custom.RowHeadersWidth = 25;
            for (int i = 0; i < custom.Columns.Count; i++)
            {
                custom.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            custom.AllowUserToAddRows = false;
            custom.ReadOnly = true;
            custom.GridStyle = CustomStyle.InvoiceStyle;
            custom.BorderStyle = BorderStyle.FixedSingle;
            if (this.invoiceType == InvoiceType2.DZFP)
            {
                custom.GridColor = Color.DodgerBlue;
            }
            else
            {
                custom.GridColor = Color.Black;
            }
        }

        /// <summary>
        /// btnTaxIncluded has CheckOnClick set, so its Checked value has already flipped when Click
        /// fires and gives the new mode. While the list form is open, the mode is flipped from
        /// _fpxx.Hsjbz instead, and both grids are updated through SetTaxIncluded.
        /// </summary>
        private void btnTaxIncluded_Click(object sender, EventArgs e)
        {
            if (this.listGrid == null)
            {
                this.SetTaxIncluded(this.invoiceGrid, this.btnTaxIncluded.Checked);
            }
            else
            {
                this.SetTaxIncluded(this.listGrid, !this._fpxx.Hsjbz);
            }
        }

        /// <summary>
        /// Builds the selectable rates from GetSqSLv. Its first two ';' groups are split on ',',
        /// parsed as numbers, deduplicated and sorted high to low; "0.13,0.06,0.13" gives 0.13 then
        /// 0.06. Text that does not parse is skipped. Whether each group contains either of two
        /// table entries decides which 5% entries are offered. Types other than ZYFP and PTFP get
        /// an empty list.
        /// </summary>
        private List<SLV> GetTaxRates()
        {
            List<SLV> list = new List<SLV>();
            string sqSlv = "";
            if (this._fpxx != null)
            {
                sqSlv = this._fpxx.GetSqSLv();
                bool secondHasFivePercent = false;
                bool firstHasFivePercent = false;
                string[] groups = sqSlv.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> rateTexts = new List<string>();
                List<double> rates = new List<double>();
                string[] items;
                if (!(groups.Length < 1))
                {
                    items = groups[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    rateTexts.AddRange(items.ToList());
                    // Each flag is true when its own group's raw text contains either table entry.
                    // The flags are tested separately below: the second group's flag adds a HYSY
                    // entry and the first group's flag a normal one.
                    firstHasFivePercent = groups[0].Contains(StringTable.GetString(2726)) || groups[0].Contains(StringTable.GetString(4980));
                }
                if (!(groups.Length < 2))
                {
                    items = groups[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    rateTexts.AddRange(items.ToList());
                    secondHasFivePercent = groups[1].Contains(StringTable.GetString(2726)) || groups[1].Contains(StringTable.GetString(4980));
                }
                foreach (string rateText in rateTexts)
                {
                    double parsed = 0d;
                    if (double.TryParse(rateText, out parsed))
                    {
                        rates.Add(parsed);
                    }
                }
                rates = rates.GroupBy(r => r).Select(g => g.Key).ToList();
                rates.Sort();
                rates.Reverse();
                string showValue;
                if (this._fpxx.Fplx == InvoiceType2.ZYFP)
                {
                    // For ZYFP, 5% may add up to two entries: HYSY when the second group has it
                    // and isRareEarth is false, and normal when the first group has it. 0 and
                    // 0.015 map to fixed table entries. Any other rate shows as rate times 100
                    // plus a suffix, so 0.13 shows as 13.
                    foreach (double rate in rates)
                    {
                        if (rate == 0.05)
                        {
                            if (!this.isRareEarth && secondHasFivePercent)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.HYSY, StringTable.GetString(2726), StringTable.GetString(4586), ""));
                            }
                            if (firstHasFivePercent)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, StringTable.GetString(2726), StringTable.GetString(4994), StringTable.GetString(4994)));
                            }
                        }
                        else if (rate == 0d)
                        {
                            list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, StringTable.GetString(5008), StringTable.GetString(4926), StringTable.GetString(4926)));
                        }
                        else if (rate == 0.015)
                        {
                            list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, StringTable.GetString(2762), StringTable.GetString(17478), ""));
                        }
                        else
                        {
                            showValue = (rate * 100d).ToString() + StringTable.GetString(5002);
                            list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, rate.ToString(), showValue, showValue));
                        }
                    }
                }
                else if (this._fpxx.Fplx == InvoiceType2.PTFP)
                {
                    // An exempt PTFP invoice offers only the zero entry. Otherwise it follows the
                    // ZYFP mapping without the HYSY case, though its 5% and 0.015 entries are
                    // built with the ZYFP type.
                    if (this.isExemptInvoice)
                    {
                        list.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.MSFP, StringTable.GetString(5008), StringTable.GetString(4926), StringTable.GetString(4926)));
                    }
                    else
                    {
                        foreach (double rate in rates)
                        {
                            if (rate == 0.05 && firstHasFivePercent)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, StringTable.GetString(2726), StringTable.GetString(4994), StringTable.GetString(4994)));
                            }
                            else if (rate == 0d)
                            {
                                list.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.ZYFP, StringTable.GetString(5008), StringTable.GetString(4926), StringTable.GetString(4926)));
                            }
                            else if (rate == 0.015)
                            {
                                list.Add(new SLV(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, StringTable.GetString(2762), StringTable.GetString(17478), ""));
                            }
                            else
                            {
                                showValue = (rate * 100d).ToString() + StringTable.GetString(5002);
                                list.Add(new SLV(InvoiceType2.PTFP, ZYFP_LX.ZYFP, rate.ToString(), showValue, showValue));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Turns an item's rate text into an SLV. Two table entries are first normalised to a
        /// third. Specific texts map to HYSY or JYZS entries, and a 5% text maps to HYSY when the
        /// invoice itself is HYSY. In mode 0, numeric text like "0.13" keeps value 0.13 and shows
        /// 13 plus the suffix, and non-numeric text is returned unchanged in all three fields. Any
        /// other mode returns null.
        /// </summary>
        private SLV GetTaxRate(InvoiceType2 fplx, string rate, int mode)
        {
            if (rate == StringTable.GetString(4908) || rate == StringTable.GetString(4916))
            {
                rate = StringTable.GetString(4926);
            }
            if (rate == StringTable.GetString(4586))
            {
                return new SLV(InvoiceType2.ZYFP, ZYFP_LX.HYSY, StringTable.GetString(2726), StringTable.GetString(4586), "");
            }
            else if ((rate == StringTable.GetString(2726) || rate == StringTable.GetString(4980)) && fplx == InvoiceType2.ZYFP && this._fpxx.ZyfpLx == ZYFP_LX.HYSY)
            {
                return new SLV(InvoiceType2.ZYFP, ZYFP_LX.HYSY, StringTable.GetString(2726), StringTable.GetString(4586), "");
            }
            else if (rate == StringTable.GetString(2762))
            {
                return new SLV(fplx, ZYFP_LX.JYZS, StringTable.GetString(2762), StringTable.GetString(17478), "");
            }
            else if (mode == 0)
            {
                double value;
                if (double.TryParse(rate, out value))
                {
                    string showValue = rate.Length == 0 ? "" : (value * 100d).ToString() + StringTable.GetString(5002);
                    return new SLV(fplx, ZYFP_LX.ZYFP, rate.Length == 0 ? "" : value.ToString(), showValue, showValue);
                }
                else
                {
                    return new SLV(fplx, ZYFP_LX.ZYFP, rate, rate, rate);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Standard dispose. It only releases components when called from Dispose() and components
        /// was created.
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
        /// The whole layout comes from the XML file the loader reads. The loader fills the 964x702
        /// client area, and the form cannot shrink below 803x521.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InvoiceShowForm_DZ));
            this.xmlComponentLoader = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader.BackColor = Color.Transparent;
            this.xmlComponentLoader.Dock = DockStyle.Fill;
            this.xmlComponentLoader.Location = new Point(0, 0);
            this.xmlComponentLoader.Name = StringTable.GetString(11392);
            this.xmlComponentLoader.Size = new Size(964, 702);
            this.xmlComponentLoader.TabIndex = 0;
            this.xmlComponentLoader.XMLPath = StringTable.GetString(17490);
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(964, 702);
            this.Controls.Add(this.xmlComponentLoader);
            this.Icon = (Icon)resources.GetObject(StringTable.GetString(11680));
            this.MinimumSize = new Size(803, 521);
            this.Name = StringTable.GetString(17694);
            this.TabText = StringTable.GetString(17734);
            this.Text = StringTable.GetString(17734);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Must run before any other setup, since it creates the loader and then looks up every
        /// control by its table-supplied name. Click handlers are attached only here and in the
        /// constructor, so showing another invoice does not add duplicate subscriptions.
        /// </summary>
        private void Initialize()
        {
            this.InitializeComponent();
            this.btnClose = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1140));
            this.btnPrintStatus = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1164));
            this.btnPrintStatus.CheckOnClick = false;
            this.ddbExtra1 = this.xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(StringTable.GetString(1190));
            this.menuItem1 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1212));
            this.menuItem2 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1238));
            this.btnExtra2 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1264));
            this.menuItem3 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1290));
            this.menuItem4 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1312));
            this.menuItem5 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1346));
            this.btnExtra6 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1368));
            this.ddbExtra2 = this.xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(StringTable.GetString(1392));
            this.ddbExtra2.Visible = false;
            this.ddbExtra3 = this.xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(StringTable.GetString(1418));
            this.menuItem6 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1444));
            this.menuItem7 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1474));
            this.menuItem8 = this.xmlComponentLoader.GetControlByName<ToolStripMenuItem>(StringTable.GetString(1512));
            this.btnPrint = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1594));
            this.btnLocked = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1642));
            this.separatorPrint = this.xmlComponentLoader.GetControlByName<ToolStripSeparator>(StringTable.GetString(17756));
            this.btnExtra1 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1618));
            this.btnExtra7 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1546));
            this.btnExtra8 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1664));
            this.btnExtra9 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(1568));
            this.btnMark = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(17798));
            this.lblRegion = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1688));
            this.lblFpdm = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1710));
            this.lblKprq = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1730));
            this.lblFphm = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1750));
            this.lblUnit = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1770));
            this.lblUnit.Visible = false;
            this.lblCheckCode = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(17820));
            this.lblCheckCode.Visible = false;
            this.lblRegionCaption = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1124));
            this.cmbUnit = this.xmlComponentLoader.GetControlByName<AlritecCMB>(StringTable.GetString(1790));
            this.cmbGfsh = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1882));
            this.cmbGfmc = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1904));
            this.cmbGfdzdh = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1924));
            this.cmbGfyhzh = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(1948));
            this.lblTotalTax = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1968));
            this.lblTotalAmount = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(1990));
            this.lblTotalWithTax = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2012));
            this.lblTotalUpper = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2038));
            this.txtBz = this.xmlComponentLoader.GetControlByName<AlritecTXT>(StringTable.GetString(2070));
            this.cmbXfsh = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2086));
            this.cmbXfmc = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2108));
            this.cmbXfyhzh = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2128));
            this.cmbXfdzdh = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2148));
            this.lblKpr = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2172));
            this.cmbFhr = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2188));
            // The two signatory combos get one untitled column the width of the combo with no
            // header drawn. IsSelectAll is set on them, as on the buyer address combo below.
            this.cmbFhr.IsSelectAll = true;
            this.cmbFhr.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", StringTable.GetString(2206), this.cmbFhr.Width));
            this.cmbFhr.DrawHead = false;
            this.cmbSkr = this.xmlComponentLoader.GetControlByName<AlritecMultiCombox>(StringTable.GetString(2214));
            this.cmbSkr.IsSelectAll = true;
            this.cmbSkr.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", StringTable.GetString(2206), this.cmbSkr.Width));
            this.cmbSkr.DrawHead = false;
            this.btnShowList = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2232));
            this.btnExtra3 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2260));
            this.btnExtra4 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2286));
            this.btnExtra5 = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2312));
            this.invoiceGrid = this.xmlComponentLoader.GetControlByName<CustomStyleDataGrid>(StringTable.GetString(2338));
            this.btnStatistics = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2360));
            this.btnTaxIncluded = this.xmlComponentLoader.GetControlByName<ToolStripButton>(StringTable.GetString(2386));
            this.pnlInvoice = this.xmlComponentLoader.GetControlByName<AlritecPNL>(StringTable.GetString(2400));
            this.lblExtra = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2474));
            this.lblExtra.Visible = false;
            this.lblInvoiceKind = this.xmlComponentLoader.GetControlByName<AlritecLBL>(StringTable.GetString(2490));
            this.lblInvoiceKind.Visible = false;
            this.btnStatistics.Visible = false;
            // CheckOnClick makes the button flip its own Checked state before Click fires.
            // btnTaxIncluded_Click relies on this to read the new mode.
            this.btnTaxIncluded.CheckOnClick = true;
            this.cmbGfdzdh.IsSelectAll = true;
            this.cmbGfdzdh.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", StringTable.GetString(2676), this.cmbGfdzdh.Width));
            this.cmbGfdzdh.DrawHead = false;
            this.cmbUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            // The unit choices are the same four table entries that ShowInvoice tests as
            // goods-name suffixes. With DropDownList, its Text can only take one of these, or stay
            // empty.
            this.cmbUnit.Items.AddRange(new object[] { StringTable.GetString(1810), StringTable.GetString(1824), StringTable.GetString(1846), StringTable.GetString(1860) });
            this.cmbUnit.Visible = false;
            this.txtBz.AcceptsTab = false;
            this.txtBz.AcceptsReturn = true;
            this.txtBz.ScrollBars = ScrollBars.Vertical;
            this.cmbGfmc.Edit = EditStyle.ReadOnly;
            this.cmbGfsh.Edit = EditStyle.ReadOnly;
            this.cmbGfdzdh.Edit = EditStyle.ReadOnly;
            this.cmbGfyhzh.Edit = EditStyle.ReadOnly;
            this.cmbXfmc.Edit = EditStyle.ReadOnly;
            this.cmbXfsh.Edit = EditStyle.ReadOnly;
            this.cmbXfdzdh.Edit = EditStyle.ReadOnly;
            this.cmbXfyhzh.Edit = EditStyle.ReadOnly;
            this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
            this.btnPrintStatus.Click += new EventHandler(this.btnPrintStatus_Click);
            this.btnTaxIncluded.Click += new EventHandler(this.btnTaxIncluded_Click);
            this.btnShowList.Click += new EventHandler(this.btnShowList_Click);
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.btnShowList.ToolTipText = StringTable.GetString(17838);
            this.btnStatistics.Click += new EventHandler(this.btnStatistics_Click);
            this.btnPrint.ToolTipText = StringTable.GetString(2644);
            this.toolStrip = this.xmlComponentLoader.GetControlByName<ToolStrip>(StringTable.GetString(2424));
            ControlStyleUtil.SetToolStripStyle(this.toolStrip);
            this.invoiceGrid.RowHeadersVisible = false;
            this.invoiceGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.invoiceGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.invoiceGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.pnlScroll = this.xmlComponentLoader.GetControlByName<AlritecPNL>(StringTable.GetString(1108));
            this.pnlBackground = this.xmlComponentLoader.GetControlByName<AlritecPNL>(StringTable.GetString(1092));
            this.picPrinted = this.xmlComponentLoader.GetControlByName<AlritecPIC>(StringTable.GetString(15534));
            this.picPrinted.BackColor = Color.Transparent;
            this.picPrinted.SizeMode = PictureBoxSizeMode.Zoom;
            this.picPrinted.Visible = false;
            this.picElectronic = this.xmlComponentLoader.GetControlByName<AlritecPIC>(StringTable.GetString(17850));
            this.picElectronic.BackColor = Color.Transparent;
            this.picElectronic.SizeMode = PictureBoxSizeMode.Zoom;
            this.picElectronic.Visible = false;
            // ZYFP background by default. SetBackground replaces it for other types once an
            // invoice is shown.
            this.pnlBackground.BackgroundImage = (Image)Resources.ImageResource41();
            this.pnlBackground.BackgroundImageLayout = ImageLayout.Zoom;
            this.pnlScroll.AutoScroll = true;
            // Scrollbars appear once the scroll panel is smaller than 964x650, so the full invoice
            // stays reachable in a small window.
            this.pnlScroll.AutoScrollMinSize = new Size(964, 650);
            this.btnClose.Margin = new Padding(20, 1, 0, 2);
        }
    }
}
