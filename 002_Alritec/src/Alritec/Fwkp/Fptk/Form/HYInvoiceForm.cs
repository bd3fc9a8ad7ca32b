/*
 * Hosts a layout described in XML inside a docked window, pulls its named controls into typed
 * fields, and then runs in one of two modes chosen by the constructor. BindControls first calls
 * InitializeComponent, which creates the XmlComponentLoader, and then fetches every button, menu
 * item, label, combo, text box, panel and the grid from the loader by name, so those fields are
 * null until it has run. One constructor opens a new invoice only if the taxpayer check passes.
 * The other locks the inputs and loads a stored invoice named by one row of a list.
 */
namespace Alritec.Fwkp.Fptk.Form
{
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.Fwkp.BusinessObject;
    using App.InvoiceServices;
    using log4net;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public partial class HYInvoiceForm : DockForm
    {
        private IContainer components;
        private XmlComponentLoader componentLoader;
        private ToolStripButton marginToolButton;
        private ToolStripButton enabledToolButton;
        private ToolStripButton btnImport;
        private ToolStripButton btnInvalidate;
        private ToolStripButton ModeToggleButton;
        private ToolStripButton hiddenToolButton;
        private ToolStripButton AddRowButton;
        private ToolStripButton DeleteRowButton;
        private AlritecLBL invoiceCodeLabel;
        private AlritecLBL lblxslx;
        private AlritecLBL InvoiceNumberLabel;
        private AlritecLBL IssueDateLabel;
        private AlritecLBL taxLabel;
        private AlritecMultiCombox cmbReviewer;
        private AlritecMultiCombox categoryCombo;
        private AlritecLBL buyerLabel;
        private AlritecLBL sellerLabel;
        private AlritecMultiCombox PrimaryNameCombo;
        private AlritecMultiCombox PrimaryCodeCombo;
        private AlritecMultiCombox SecondaryNameCombo;
        private AlritecMultiCombox SecondaryCodeCombo;
        private AlritecMultiCombox TertiaryNameCombo;
        private AlritecMultiCombox TertiaryCodeCombo;
        private AlritecTXT quantityText;
        private CustomStyleDataGrid itemGrid;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn valueColumn;
        private AlritecTXT remarkText;
        private AlritecLBL remarkLabel;
        private AlritecLBL totalTaxLabel;
        private AlritecCMB InvoiceTypeCombo;
        private AlritecLBL statusLabel;
        private AlritecLBL checkCodeLabel;
        private AlritecLBL printerLabel;
        private AlritecLBL noteLabel;
        private AlritecTXT addressText;
        private AlritecTXT phoneText;
        private AlritecTXT noteText;
        private ToolStripDropDownButton moreDropDown;
        private ToolStripMenuItem 清单发票切换;
        private ToolStripMenuItem moreMenuItemTwo;
        private ToolStripMenuItem moreMenuItemThree;
        private AlritecLBL pictureLabel;
        private AlritecPNL mainPanel;
        private ToolStripDropDownButton toolDropDownMenu;
        private ToolStripMenuItem AddItemMenu;
        private ToolStripMenuItem CopyItemMenu;
        private ToolStripMenuItem DeleteItemMenu;
        private ToolStripButton RedInvoiceButton;
        private AlritecPNL backgroundPanel;
        private AlritecPNL scrollPanel;
        private ToolStrip toolStrip;
        private AlritecPIC picHz;
        /// <summary>
        /// Shared by every method of the form, created once per instance when the field initializer
        /// runs.
        /// </summary>
        private ILog log = LogUtil.GetLogger<HYInvoiceForm>();
        /// <summary>
        /// Queried by the read-only constructor to fetch the stored invoice; InitInvoiceHelper
        /// assigns it.
        /// </summary>
        private IInvoiceService invoiceService;
        private InvoiceHelper invoiceHelper;
        private BusinessObject.Invoice invoice;
        /// <summary>
        /// Holds the stored invoice the read-only constructor queries, which it then passes to
        /// LoadInvoice.
        /// </summary>
        private InvoiceInfo invoiceDetail;
        private string currentCode;
        /// <summary>
        /// Set to true only by the read-only constructor; new-invoice mode leaves it at its default
        /// of false.
        /// </summary>
        private bool closeConfirmed;
        private AlritecMultiCombox goodsNameCombo;
        /// <summary>
        /// Index into DataRecords of the row the read-only constructor shows; 0 selects the first
        /// string array.
        /// </summary>
        internal int SelectedIndex;
        /// <summary>
        /// The list the read-only constructor was given, kept as is; each array carries an invoice
        /// type string, a code, a number and a fourth field for LoadInvoice.
        /// </summary>
        internal List<string[]> DataRecords;
        private string invoiceAmount = string.Empty;
        private DataGridViewTextBoxEditingControl editingControl;
        /// <summary>
        /// Starts true, and nothing shown sets it to false, so InitSuccess reports true unless
        /// other code changes it.
        /// </summary>
        private bool isInit = true;
        /// <summary>
        /// Read together with isAutoImportPending by IsLicenseBlocked; while either one is true,
        /// that method returns true.
        /// </summary>
        private bool isImportRunning = false;
        private bool isAutoImportPending;
        private ToolTip toolTip = new ToolTip();
        private string strDqsl = "";

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            
// Only the designer container is released here. The XmlComponentLoader is in Controls, and
// base.Dispose releases it with the other child controls.
if (disposing && (this.components != null))
{
    this.components.Dispose();
}
base.Dispose(disposing);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            
System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HYInvoiceForm));
this.componentLoader = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
this.SuspendLayout();
// 
// XmlForm
// 
this.componentLoader.BackColor = System.Drawing.Color.Transparent;
this.componentLoader.Dock = System.Windows.Forms.DockStyle.Fill;
this.componentLoader.Location = new System.Drawing.Point(0, 0);
this.componentLoader.Name = "XmlForm";
this.componentLoader.Size = new System.Drawing.Size(964, 762);
this.componentLoader.TabIndex = 0;
this.componentLoader.XMLPath = "Resources/InvoiceForm/HYFormNew.xml";
// 
// HYInvoiceForm
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
this.ClientSize = new System.Drawing.Size(964, 762);
this.Controls.Add(this.componentLoader);
this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
this.MinimumSize = new System.Drawing.Size(950, 700);
this.Name = "HYInvoiceForm";
this.TabText = "红字通知单";
this.Text = "红字通知单";
this.ResumeLayout(false);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BindControls()
        {
            
// Must come first, because every lookup below reads from the componentLoader that
// InitializeComponent creates.
this.InitializeComponent();
// 重置toolbar的引用
this.marginToolButton = this.componentLoader.GetControlByName<ToolStripButton>("tbtnDelDetail");
this.enabledToolButton = this.componentLoader.GetControlByName<ToolStripButton>("tbtnPrint");
this.btnImport = this.componentLoader.GetControlByName<ToolStripButton>("tsbBlue");
this.btnInvalidate = this.componentLoader.GetControlByName<ToolStripButton>("tsbTJHZ");
this.ModeToggleButton = this.componentLoader.GetControlByName<ToolStripButton>("window_add");
this.hiddenToolButton = this.componentLoader.GetControlByName<ToolStripButton>("tbtnSave");
this.AddRowButton = this.componentLoader.GetControlByName<ToolStripButton>("tbtnSearch");
this.DeleteRowButton = this.componentLoader.GetControlByName<ToolStripButton>("customBtn");
this.RedInvoiceButton = this.componentLoader.GetControlByName<ToolStripButton>("tsbRed");
// 重置子菜单引用
this.toolDropDownMenu = this.componentLoader.GetControlByName<ToolStripDropDownButton>("tsbnew");
this.AddItemMenu = this.componentLoader.GetControlByName<ToolStripMenuItem>("tbtnHY");
this.CopyItemMenu = this.componentLoader.GetControlByName<ToolStripMenuItem>("tsmiExcel");
this.DeleteItemMenu = this.componentLoader.GetControlByName<ToolStripMenuItem>("tsmiDelete");
this.moreDropDown = this.componentLoader.GetControlByName<ToolStripDropDownButton>("tsbswitch");
this.清单发票切换 = this.componentLoader.GetControlByName<ToolStripMenuItem>("qdfpqh");
this.moreMenuItemTwo = this.componentLoader.GetControlByName<ToolStripMenuItem>("tsmySlj");
this.moreMenuItemThree = this.componentLoader.GetControlByName<ToolStripMenuItem>("tsmiOther");
//重置label控件
this.invoiceCodeLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblFpdm");
this.lblxslx = this.componentLoader.GetControlByName<AlritecLBL>("lblxslx");
this.InvoiceNumberLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblXhfsh");
this.IssueDateLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblhbcxfpdm");
this.taxLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblxfmc");
this.buyerLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblghfnsrsbh");
this.remarkLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblplateNum");
this.totalTaxLabel = this.componentLoader.GetControlByName<AlritecLBL>("lbljym");
this.sellerLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblGhfmc");
this.statusLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblYfpdm");
this.checkCodeLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblYfphm");
this.printerLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblRemark");
this.noteLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblNsrdz");
this.pictureLabel = this.componentLoader.GetControlByName<AlritecLBL>("lblPropDef");
//重置textbox控件  
this.cmbReviewer = this.componentLoader.GetControlByName<AlritecMultiCombox>("cmbxTypeDef");
this.categoryCombo = this.componentLoader.GetControlByName<AlritecMultiCombox>("Box_PropDef");
this.PrimaryNameCombo = this.componentLoader.GetControlByName<AlritecMultiCombox>("cmb_City");
this.PrimaryCodeCombo = this.componentLoader.GetControlByName<AlritecMultiCombox>("cbKind");
this.SecondaryNameCombo = this.componentLoader.GetControlByName<AlritecMultiCombox>("cmb_Quota");
this.SecondaryCodeCombo = this.componentLoader.GetControlByName<AlritecMultiCombox>("cmbNsrsbh");
this.TertiaryNameCombo = this.componentLoader.GetControlByName<AlritecMultiCombox>("cmbxfName");
this.TertiaryCodeCombo = this.componentLoader.GetControlByName<AlritecMultiCombox>("cbFplx");
this.quantityText = this.componentLoader.GetControlByName<AlritecTXT>("txbPrefix");
this.remarkText = this.componentLoader.GetControlByName<AlritecTXT>("txtplateno");
this.InvoiceTypeCombo = this.componentLoader.GetControlByName<AlritecCMB>("cbbFpzl");
this.addressText = this.componentLoader.GetControlByName<AlritecTXT>("tbxAddr");
this.phoneText = this.componentLoader.GetControlByName<AlritecTXT>("cheFxzh");
this.noteText = this.componentLoader.GetControlByName<AlritecTXT>("txbGhfsbh");
// AcceptsReturn with AcceptsTab off means Enter adds a new line inside the box while Tab still
// moves focus to the next control.
this.noteText.AcceptsTab = false;
this.noteText.AcceptsReturn = true;
this.noteText.ScrollBars = ScrollBars.Vertical;
this.remarkText.AcceptsTab = false;
this.remarkText.AcceptsReturn = true;
this.remarkText.ScrollBars = ScrollBars.Vertical;

this.itemGrid = this.componentLoader.GetControlByName<CustomStyleDataGrid>("InvoiceDetailGrid");
// NoControl leaves the input method state in the grid's cells as the user set it, rather than the
// control forcing one.
this.itemGrid.ImeMode = ImeMode.NoControl;
// The two columns are looked up through the same loader as the grid, so they refer to columns of
// the grid's XML definition.
nameColumn = this.componentLoader.GetControlByName<DataGridViewTextBoxColumn>("dgcRowNum");
valueColumn = this.componentLoader.GetControlByName<DataGridViewTextBoxColumn>("C_SPMC");
this.mainPanel = this.componentLoader.GetControlByName<AlritecPNL>("pnlFotter");
this.scrollPanel = this.componentLoader.GetControlByName<AlritecPNL>("pnlHead");
this.backgroundPanel = this.componentLoader.GetControlByName<AlritecPNL>("pnlTop");
this.toolStrip = this.componentLoader.GetControlByName<ToolStrip>("toolStrip1");
ControlStyleUtil.SetToolStripStyle(this.toolStrip);
this.picHz = this.componentLoader.GetControlByName<AlritecPIC>("picHz");
// The picture starts hidden and transparent; Zoom keeps its aspect ratio when it is scaled into
// its bounds.
this.picHz.Visible = false;
this.picHz.BackColor = Color.Transparent;
this.picHz.SizeMode = PictureBoxSizeMode.Zoom;
this.backgroundPanel.BackgroundImage = (Image)Properties.Resources.ImageResource15();
this.backgroundPanel.BackgroundImageLayout = ImageLayout.Zoom;
this.scrollPanel.AutoScroll = true;
// When the panel is smaller than 964×710 it shows scroll bars. For example, at the 950-pixel
// minimum window width a horizontal bar appears, because 950 < 964.
this.scrollPanel.AutoScrollMinSize = new Size(964, 710);
// A left margin of 20 pixels separates this button from the toolbar items before it.
this.marginToolButton.Margin = new Padding(20, 1, 0, 2);
this.hiddenToolButton.Visible = false;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLicenseBlocked()
        {
            // flag is true when FLBM_lock.isFlbm() returns false. The result is true if that holds
            // or if either import flag is set. With both flags false and isFlbm() true, the result
            // is false.
            bool flag = !FLBM_lock.isFlbm();
            return (this.isImportRunning || this.isAutoImportPending) || flag;
        }

        public bool InitSuccess
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                
                // Returns the isInit field as it stands; the getter does no checks of its own.
                return this.isInit;

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal HYInvoiceForm(InvoiceType2 fplx, string fpdm, string fphm)
        {
            
// Only when TaxCardInstance.QYLX.ISHY is true does the form go on to AddInvoiceItem with the type,
// code and number it was given. Otherwise no invoice is started.
if (TaxCardInstance.QYLX.ISHY)
{
    this.AddInvoiceItem(fplx, fpdm, fphm);
}
else
{
    // The message box fills its placeholder from this replacement array, and the message code
    // selects which text is shown.
    string[] replacements = new string[] { "诺税盘" };
    MessageManager.ShowMsgBox("INP-223115", replacements);
}

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal HYInvoiceForm(bool flag, int index, List<string[]> data)
        {
            
// The read-only setup below assumes the control fields are already bound; each of them is
// dereferenced directly.
this.closeConfirmed = true;
this.InitInvoiceHelper();
this.moreDropDown.Visible = false;
this.RedInvoiceButton.Visible = false;
this.btnImport.Visible = false;
this.AddRowButton.Visible = false;
this.DeleteRowButton.Visible = false;
this.moreDropDown.Visible = false;
this.enabledToolButton.Enabled = true;
// The caller's flag decides only whether btnInvalidate is shown; every other toolbar change here
// is fixed.
this.btnInvalidate.Visible = flag;
this.PrintEtcItem(false);
this.SetInputsEnabled(false);
this.InvoiceTypeCombo.FlatStyle = FlatStyle.Flat;
this.cmbReviewer.Edit = EditStyle.ReadOnly;
this.categoryCombo.Edit = EditStyle.ReadOnly;
// With the grid read-only and set to full-row selection, a click selects a whole row and no cell
// can be edited.
this.itemGrid.ReadOnly = true;
this.itemGrid.GridStyle = CustomStyle.FullRowSelect;
this.DataRecords = data;
this.SelectedIndex = index;
// data[index] throws if index is outside the list. For example, with 3 rows, index 3 throws
// ArgumentOutOfRangeException.
string[] strArray = data[index];
// Field 0 is parsed as the invoice type and field 1 is passed as the code. Field 2 must be an
// integer string: "00012" parses to 12, while "12a" throws FormatException before any query runs.
this.invoiceDetail = this.invoiceService.QueryInvoice(BusinessObject.Invoice.ParseFPLX(strArray[0]), strArray[1], int.Parse(strArray[2]));
// The invoice is loaded only after all controls are locked, so the form shows the record without
// any editable input.
this.LoadInvoice(this.invoiceDetail, strArray[3]);

        }
    }
}
