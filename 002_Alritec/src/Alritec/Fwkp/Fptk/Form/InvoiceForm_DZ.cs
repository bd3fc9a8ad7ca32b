/*
 * Holds the state of a Windows Forms invoice form derived from InvoiceForm. That state includes
 * strings for codes, names, paths and settings, flags for modes and progress, a log4net logger and
 * an IInvoiceService reference. It also includes the labels, combo boxes, multi-column combos,
 * panels and toolbar items the form displays. Every field is private except Mouse_Location and
 * Can_print, and the two static delegates are shared by all instances.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using App.InvoiceServices;
namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : InvoiceForm
    {
	private string invoiceCode;

	private string archiveFolder;

	private string buyerName;

	private string dkNumber;

	/// <summary>
	/// Public and mutable, so any code holding the form can read or overwrite this point directly.
	/// </summary>
	public Point Mouse_Location;

	/// <summary>
	/// Also a public field, so callers outside the form can change this flag with no property logic
	/// in between.
	/// </summary>
	public bool Can_print;

	private QingDanTianKai listFillForm;

	private bool gridLoaded;

	private ToolTip toolTip;

	private bool clearedBmbbbh;

	private IInvoiceService invoiceService;

	private AlritecPNL formPanel;

	private string RedInvoiceCode;

	private log4net.ILog logger;

	private InvoiceType2 invoiceType;

	private bool checkBuyerTaxId;

	private bool isDetailMode;

	private ZYFP_LX zyfpType;

	private bool isImporting;

	/// <summary>
	/// Typed as object, so any value can be stored here and readers must cast it back before using
	/// it.
	/// </summary>
	private object currentSlv;

	private string importFilePath;

	private bool initSucceeded;

	private string fileTaxCode;

	private string configPath;

	private string configPassword;

	private bool hasPendingEdit;

	private AlritecLBL focusLabel;

	private AlritecLBL invoiceCodeLabel;

	private AlritecLBL extraLabel1;

	private AlritecLBL extraLabel2;

	private AlritecLBL invoiceNumberLabel;

	private AlritecLBL lblAmount;

	private AlritecCMB typeCombo;

	private AlritecTXT buyerTextBox;

	private AlritecLBL issuerLabel;

	private ToolStripButton btnQuery;

	private ToolStripButton btnSave;

	private ToolStripButton btnPrint;

	private ToolStripDropDownButton ddbMore;

	private ToolStripMenuItem menuItemExport;

	private ToolStripMenuItem menuItemOther1;

	private ToolStripButton btnDelete;

	private ToolStripButton btnCancel;

	private AlritecLBL lblTotal;

	private AlritecLBL lblTax;

	private AlritecLBL lblDiscount;

	private AlritecLBL lblSummary;

	private AlritecLBL lblBatch;

	private AlritecLBL lblQuantity;

	private AlritecMultiCombox buyerAddressCombo;

	private AlritecMultiCombox buyerTaxIdCombo;

	private AlritecMultiCombox buyerNameCombo;

	private AlritecMultiCombox sellerTaxIdCombo;

	private AlritecMultiCombox sellerNameCombo;

	private AlritecMultiCombox buyerBankCombo;

	private AlritecMultiCombox sellerBankCombo;

	private AlritecMultiCombox otherCombo;

	private AlritecMultiCombox reviewerCombo;

	private AlritecMultiCombox payeeCombo;

	private ToolStripButton btnRefresh;

	private ToolStripDropDownButton ddbTools;

	private ToolStripMenuItem menuItemCopy;

	private ToolStripMenuItem menuItemPaste;

	private ToolStripMenuItem menuItemDelete;

	private ToolStripDropDownButton ddbHelp;

	private ToolStripMenuItem menuItemAbout;

	private ToolStripMenuItem menuItemUpdate;

	private ToolStripMenuItem menuItemOther2;

	private ToolStripButton btnReset;

	private ToolStripButton btnExport;

	private ToolStripButton btnImport;

	private ToolStripButton btnClose;

	private AlritecPNL headerPanel;

	private AlritecLBL lblFooter;

	private ToolStrip toolStrip;

	private AlritecPNL statusPanel;

	/// <summary>
	/// Static, so one delegate mapping a double to a double serves every form instance, and
	/// replacing it changes the result for all of them.
	/// </summary>
	private static Func<double, double> amountFormula;

	/// <summary>
	/// Reduces a group of doubles sharing one double key, such as a LINQ GroupBy group, to a single
	/// double; it is static like amountFormula.
	/// </summary>
	private static Func<IGrouping<double, double>, double> groupSelector;
    }
}
