/*
 * Declares the state of the value-added tax invoice form: paths, buyer and seller strings,
 * certificate strings, the toolbar, label and picker controls, and shared LINQ delegates. Nothing
 * here reads or writes them. Every bool begins false, and every string, array and object reference
 * begins null until it is assigned.
 */
namespace Alritec.Fwkp.Fptk.Form
{
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.Fwkp.BusinessObject;
    using Alritec.Fwkp.Fptk.Common.Forms;
    using App.InvoiceServices;
    using log4net;
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Both path strings begin null, so any reader must allow for no file or directory having
        /// been chosen yet.
        /// </summary>
        private string SelectedFilePath;
        private string ImportDirectory;
        private string dkfpCode;
        private string buyerName;
        /// <summary>
        /// 鼠标位置
        /// </summary>
        public Point Mouse_Location = new Point(0, 0);
        /// <summary>
        /// 能不能打印
        /// </summary>
        public bool Can_print = false;
        /// <summary>
        /// These flags have no initializers, so each starts false.
        /// </summary>
        private bool hasSelectedFile;
        private bool isReadOnly;
        private bool firstSlvIsExempt;
        private bool listFormFlag;
        /// <summary>
        /// 清单天开
        /// </summary>
        private QingDanTianKai listFillPanel;
        private bool isDataLoaded;
        private ToolTip hintToolTip;
        private bool flbmOverride;
        /// <summary>
        /// Typed as the IInvoiceService interface, so any implementation can be assigned; it stays
        /// null until then.
        /// </summary>
        private IInvoiceService invoiceService;
        private AlritecPNL mainPanel;
        private string lastAmount;
        /// <summary>
        /// Created once per form instance during construction, using LogUtil's generic factory with
        /// this form's type as the type argument. Besides Mouse_Location and Can_print, it is the
        /// only instance field given a value at construction.
        /// </summary>
        private ILog logger = LogUtil.GetLogger<InvoiceForm_ZZS>();
        private InvoiceType2 invoiceType;
        private bool isAllZeroRate;
        private bool clearUnitOnNameChange;
        private ZYFP_LX currentZyfpLx;
        private bool isAutoIssue;
        /// <summary>
        /// Typed as object, so a reader must cast it back to whatever type was stored; it is null
        /// until set.
        /// </summary>
        private object cachedResult;
        private string sellerTaxNo;
        private bool initSucceeded;
        private bool hasSaved;
        /// <summary>
        /// The array begins null rather than empty, so reading its Length before assignment would
        /// throw.
        /// </summary>
        private string[] selectedItems;
        private AlritecLBL focusLabel;
        private AlritecLBL amountLabel;
        private AlritecLBL infoLabel;
        private AlritecLBL invoiceNumberLabel;
        private AlritecLBL dateLabel;
        private AlritecCMB typeCombo;
        private AlritecTXT remarkTextBox;
        private AlritecLBL drawerLabel;
        /// <summary>
        /// None of the control fields from here on has an initializer, so each reference is null
        /// until a control is built and assigned to it.
        /// </summary>
        private ToolStripButton saveButton;
        private ToolStripButton printButton;
        private ToolStripButton auxButton;
        private ToolStripDropDownButton dropDownButton;
        private ToolStripMenuItem autoUploadMenuItem;
        private ToolStripMenuItem printMenuItem;
        private ToolStripButton refreshButton;
        private ToolStripButton deleteButton;
        private ToolStripButton helpButton;
        private AlritecLBL quantityLabel;
        private AlritecLBL priceLabel;
        private AlritecLBL taxAmountLabel;
        private AlritecLBL buyerLabel;
        private AlritecLBL sellerLabel;
        private AlritecLBL remarkLabel;
        private AlritecMultiCombox ProductUnitCombo;
        private AlritecMultiCombox ProductCategoryCombo;
        private AlritecMultiCombox ProductNameCombo;
        private AlritecMultiCombox ProductCategoryAltCombo;
        private AlritecMultiCombox ProductNameAltCombo;
        private AlritecMultiCombox ProductQuantityCombo;
        private AlritecMultiCombox ProductQuantityAltCombo;
        private AlritecMultiCombox ProductUnitAltCombo;
        private AlritecMultiCombox reviewerCombo;
        private AlritecMultiCombox payeeCombo;
        private ToolStripButton RedInvoiceButton;
        private ToolStripDropDownButton viewDropDown;
        private ToolStripMenuItem ImportFileMenuItem;
        private ToolStripMenuItem SelectHistoryMenuItem;
        private ToolStripMenuItem otherMenuItem;
        private ToolStripDropDownButton optionsDropDown;
        private ToolStripMenuItem optionsMenuItem;
        private ToolStripMenuItem resetMenuItem;
        private ToolStripMenuItem aboutMenuItem;
        private ToolStripButton undoButton;
        private ToolStripButton extraButton;
        private AlritecPNL centerPanel;
        private AlritecLBL footerLabel;
        private ToolStrip mainToolStrip;
        private CheckBox confirmCheckBox;
        private AlritecPNL buttonPanel;
        /// <summary>
        /// These four delegates are static, so each one is shared by every instance of the form,
        /// and all start null. Their signatures fit LINQ: one projects a double to a double, and
        /// the other reduces an IGrouping keyed by double over doubles to a single double.
        /// </summary>
        private static Func<double, double> rateFormula;
        private static Func<IGrouping<double, double>, double> groupKeySelector;
        private static Func<double, double> cachedKeySelector;
        private static Func<IGrouping<double, double>, double> cachedGroupSelector;
    }
}
