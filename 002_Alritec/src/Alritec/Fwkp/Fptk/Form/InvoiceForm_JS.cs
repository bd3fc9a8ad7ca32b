/*
 * Declares the state of a partial invoice form built on InvoiceForm. It holds buyer and seller
 * combo boxes, reviewer and payee pickers, amount and tax labels, a remarks box, toolbar buttons
 * and menus, plus flags and cached values. Until assigned, reference fields are null, flags are
 * false and the Point is (0,0).
 */
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using log4net;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.BusinessObject;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_JS : InvoiceForm
    {
        
        /// <summary>
        /// Point is a struct, so this never holds null. Being a public field, any caller can
        /// overwrite it with no notification to the form.
        /// </summary>
        public Point Mouse_Location;

        /// <summary>
        /// Public and writable from outside the form; it reads false until something sets it.
        /// </summary>
        public bool Can_print;

        private QingDanTianKai ListPanel;

        /// <summary>
        /// Static, so every InvoiceForm_JS instance shares one value. Assigning it from one open
        /// form changes it for all the others.
        /// </summary>
        public static string PrintTemplate = "";
        private bool HasPendingEdit;
        private ToolTip toolTip;
        private bool WmForced;
        private IInvoiceService invoiceService;
        private AlritecPNL mainPanel;
        private string PendingNote;
        private string ExecutablePath;
        /// <summary>
        /// Instance logger that is never assigned at its declaration, so logging through it before
        /// it is set throws NullReferenceException.
        /// </summary>
        private ILog log;
        private InvoiceType2 invoiceType;
        private bool IsBuyerMode;
        private bool IsReadOnlyMode;
        private ZYFP_LX SpecialInvoiceKind;
        private bool isCancelled;
        /// <summary>
        /// Typed as object, so readers must cast to the expected type and handle null when nothing
        /// has been cached.
        /// </summary>
        private object CachedResult;
        private string customerName;
        private bool initSuccess;
        private string taxNumber;
        private string buyerName;
        private string sellerName;
        private bool IsHeaderChanged;
        private AlritecLBL fieldLabel1;
        private AlritecLBL fieldLabel2;
        private AlritecLBL fieldLabel3;
        private AlritecLBL fieldLabel4;
        private AlritecLBL fieldLabel5;
        private AlritecLBL fieldLabel6;
        private AlritecLBL fieldLabel7;
        private AlritecLBL fieldLabel8;
        private AlritecCMB categoryCombo;
        private AlritecTXT notesTextBox;
        private AlritecLBL fieldLabel9;
        private ToolStripButton toolButton1;
        private ToolStripButton printButton;
        private ToolStripButton toolButton3;
        private ToolStripButton toolButton4;
        private ToolStripDropDownButton dropDownButton1;
        private ToolStripMenuItem autoPrintMenuItem;
        private ToolStripMenuItem menuItem2;
        private ToolStripButton toolButton5;
        private ToolStripButton toolButton6;
        private AlritecLBL chineseTotalLabel;
        private AlritecLBL fieldLabel11;
        private AlritecLBL fieldLabel12;
        private AlritecLBL differenceLabel;
        private AlritecLBL fieldLabel14;
        private AlritecLBL fieldLabel15;
        private AlritecLBL fieldLabel16;
        /// <summary>
        /// Buyer and seller details each use separate multi-column combos for name, tax ID, address
        /// and bank account.
        /// </summary>
        private AlritecMultiCombox BuyerAddressCombo;
        private AlritecMultiCombox BuyerTaxIdCombo;
        private AlritecMultiCombox BuyerNameCombo;
        private AlritecMultiCombox cmbSellerTaxId;
        private AlritecMultiCombox cmbSellerName;
        private AlritecMultiCombox BuyerBankCombo;
        private AlritecMultiCombox cmbSellerBankAccount;
        private AlritecMultiCombox cmbSellerAddress;
        private AlritecMultiCombox ReviewerCombo;
        private AlritecMultiCombox PayeeCombo;
        private ToolStripButton RedInvoiceButton;
        private ToolStripDropDownButton dropDownButton2;
        private ToolStripDropDownButton dropDownButton3;
        private ToolStripMenuItem menuItem3;
        private ToolStripMenuItem menuItem4;
        private ToolStripMenuItem menuItem5;
        private ToolStripButton toolButton8;
        private ToolStripButton toolButton9;
        private AlritecPNL centeredPanel;
        private AlritecLBL fieldLabel17;
        /// <summary>
        /// The toolbar buttons and drop-downs declared above are held in separate fields.
        /// </summary>
        private ToolStrip toolStrip;
        private AlritecPNL bottomPanel;
    }
}
