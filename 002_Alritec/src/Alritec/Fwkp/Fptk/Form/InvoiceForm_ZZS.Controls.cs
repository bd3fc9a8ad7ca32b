/*
 * Builds the VAT invoice entry window from a component layout. InitializeControls loads that
 * layout, copies each named control into a field, then styles fonts, pick-list columns and the
 * item grid before wiring toolbar and menu handlers. The isAllZeroRate flag decides which of the
 * paired combo sets stays editable. The _onlyShow flag skips column setup and every selection
 * handler. The online status reported by invoiceService decides which seller-side controls are
 * bound and which buttons stay visible. The helper methods read fields assigned earlier in
 * InitializeControls, so they must run after the control lookups.
 */
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.FTaxBase;
using App.Invoicing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Crypto;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Order matters here: every GetControlByName lookup must come before the helper calls at
        /// the end, because ApplyControlFonts, the combo setup methods and StyleDataGrid all
        /// dereference fields filled by those lookups.
        /// </summary>
        private void InitializeControls()
		{
			this.XmlComponentFile = "ComponentFile";
			// The provider is created before Initialize and is queried for IsOnline several times
			// below, so it must exist before any of those checks run.
			this.invoiceService = new InvoiceDataMapper();
			// Initialize receives today's date, formatted yyyy-MM-dd and UTF-16 encoded, then
			// AES-encrypted. The key is the first 32 bytes of the UTF-16 bytes of the hash string
			// of "S" plus XmlComponentFile, and the IV is the 16 bytes after those.
			// XmlComponentFile is set on the line above, so reordering these two lines changes the
			// key.
			this.Initialize(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(System.DateTime.Now.ToString("yyyy-MM-dd")), Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr("S" + this.XmlComponentFile)).Take(32).ToArray(), Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr("S" + this.XmlComponentFile)).Skip(32).Take(16).ToArray()));
			// _xmlComponentLoader is only usable after Initialize, so all lookups from here on
			// depend on the call above.
			this.centerPanel = this._xmlComponentLoader.GetControlByName<AlritecPNL>("NoBorder_PNL");
			this.buttonPanel = this._xmlComponentLoader.GetControlByName<AlritecPNL>("BorderPanel");
			// Only InvoiceType2.ZYFP gets the first background image; every other invoice kind
			// falls to the else branch.
			if (this.invoiceType == InvoiceType2.ZYFP)
			{
				this.centerPanel.BackgroundImage = Resources.ImageResource41();
			}
			else
			{
				this.centerPanel.BackgroundImage = Resources.ImageResource23();
			}
			this.centerPanel.BackgroundImageLayout = ImageLayout.Zoom;
			this.buttonPanel.AutoScroll = true;
			// Scrollbars appear on the button panel whenever it is shown smaller than 964 by 650
			// pixels, so the layout can be reached in a small window.
			this.buttonPanel.AutoScrollMinSize = new Size(964, 650);
			this.footerLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("CitsDSZTCheckLBL");
			// Field names do not match the layout names. The field saveButton holds the
			// IssueButton control, and similar swaps occur throughout, so go by the layout name
			// when tracing a button.
			this.saveButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("IssueButton");
			this.refreshButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("ExportButton");
			this.refreshButton.CheckOnClick = false;
			this.dropDownButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripDropDownButton>("PrintButton");
			this.autoUploadMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("NoShowPrintDialogMenuItem");
			this.printMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("SetPrintParamMenuItem");
			this.deleteButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("ServerButton");
			this.ImportFileMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("PrintPreviewMenuItem");
			this.SelectHistoryMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("PrintMenuItem");
			this.historyDataMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("GetPrintDataJsonMenuItem");
			this.RedInvoiceButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("PrintPreviewButton");
			this.viewDropDown = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripDropDownButton>("ListingRelevantButton");
			this.viewDropDown.Visible = false;
			this.optionsDropDown = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripDropDownButton>("ScanImageButton");
			this.optionsMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("ScanImageExportMenuItem");
			this.resetMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("ScanImagePrintMenuItem");
			this.aboutMenuItem = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripMenuItem>("EmailSendMenuItem");
			// A tax card is created only to test IsQZD. When it returns true, the drop-down
			// holding the import and send menu items is hidden.
			TaxCard taxCard = TaxCardFactory.CreateTaxCard();
			this.optionsDropDown.Visible = !taxCard.IsQZD();
			this.undoButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("FastFillButton");
			this.smartBillButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("SmartBillButton");
			this.printButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("SaveButton");
			this.redButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("RedButton");
			this._ChaeButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("CheckButton");
			this.helpButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("AuthorizeButton");
			this.focusLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LabelFplx");
			this.amountLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LabelFpzl");
			this.numberLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("InvoiceNumber");
			this.invoiceNumberLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("InvoiceTypeCode");
			this.dateLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("InvoiceState");
			this.dateLabel.Visible = false;
			this.zyfpTypeCombo = this._xmlComponentLoader.GetControlByName<AlritecCMB>("InvoiceType");
			// DropDownList stops free typing, so only the four listed entries can be chosen. The
			// combo is then hidden, but it still raises OnZyfpTypeChanged when its index is set in
			// code.
			this.zyfpTypeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.zyfpTypeCombo.Items.AddRange(new object[]
			{
				"Type0",
				"Type1",
				"Type2",
				"Type3"
			});
			this.zyfpTypeCombo.Visible = false;
			this.ProductCategoryCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("InvoiceCodeComboBox");
			this.ProductNameCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("InvoiceNumberComboBox");
			this.ProductUnitCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("InvoiceDateComboBox");
			this.ProductQuantityCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("DrawerComboBox");
			this.taxAmountLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LblGFXXXS");
			this.buyerLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LblGFXXSM");
			this.priceLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LblXFXXXS");
			this.quantityLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LblXFXXSM");
			this.remarkTextBox = this._xmlComponentLoader.GetControlByName<AlritecTXT>("beizhutxt");
			this.remarkTextBox.AcceptsTab = false;
			this.remarkTextBox.AcceptsReturn = true;
			this.remarkTextBox.ScrollBars = ScrollBars.Vertical;
			this.ProductCategoryAltCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("GFMCCB");
			this.ProductNameAltCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("GFSLHComboBoxkhsh");
			this.ProductQuantityAltCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("GFDWMCCB");
			this.ProductUnitAltCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("XFDWMCCB");
			this.drawerLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LblPSCZKH");
			this.reviewerCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("PSCZKHComboBox");
			// Both single-column pick lists bind their one headerless column to the "result"
			// field, sized to the combo's current width.
			this.reviewerCombo.IsSelectAll = true;
			this.reviewerCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "result", this.reviewerCombo.Width));
			this.reviewerCombo.DrawHead = false;
			this.payeeCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>("GFSJComboBox");
			this.payeeCombo.IsSelectAll = true;
			this.payeeCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "result", this.payeeCombo.Width));
			this.payeeCombo.DrawHead = false;
			this._QingdanButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("ListingButton");
			this._AddRowButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("AddRowButton");
			this._DelRowButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("DeleteRowButton");
			this._ZhekouButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("DiscountButton");
			this._DataGridView = this._xmlComponentLoader.GetControlByName<CustomStyleDataGrid>("InvoiceItemGrid");
			this._StatisticButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("SummaryButton");
			this._HsjbzButton = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStripButton>("ChangeTaxcodeButton");
			this.mainPanel = this._xmlComponentLoader.GetControlByName<AlritecPNL>("BarCodePNL");
			this.mainToolStrip = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.ToolStrip>("toolStrip1");
            ControlStyleUtil.SetToolStripStyle(this.mainToolStrip);
			// ControlStyleUtil styles the tool strip once here. Buttons hidden later keep that
			// styling when shown again.
			this.confirmCheckBox = this._xmlComponentLoader.GetControlByName<System.Windows.Forms.CheckBox>("NeverShowLockDlgChk");
			this.remarkInfoLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LblBZXXXS");
			this.remarkInfoLabel.Visible = false;
			this.remarkLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>("LblBZXXSM");
			this.remarkLabel.Visible = false;
			// A 20-pixel left margin sets the issue button apart from the buttons before it on the
			// strip.
			this.saveButton.Margin = new Padding(20, 1, 0, 2);
			this.ApplyControlFonts();
			this.SetupPrimaryComboColumns();
			this.SetupSecondaryComboColumns();
			this.StyleDataGrid();
			// Exactly one pair of name and category combos is locked. In all-zero-rate mode the
			// primary pair is locked, otherwise the alt pair is, so the unlocked pair is the one
			// used for entry.
			if (this.isAllZeroRate)
			{
				this.ProductNameCombo.Edit = EditStyle.NoEdit;
				this.ProductCategoryCombo.Edit = EditStyle.NoEdit;
			}
			else
			{
				this.ProductNameAltCombo.Edit = EditStyle.NoEdit;
				this.ProductCategoryAltCombo.Edit = EditStyle.NoEdit;
			}
			this._DataGridView.MultiSelect = false;
			// The field printButton holds the layout's SaveButton. A click on it runs
			// IssueInvoiceClick, and its mouse handlers track the pointer and clear a flag when it
			// leaves.
			this.printButton.Click += new EventHandler(this.IssueInvoiceClick);
			this.printButton.MouseDown += new MouseEventHandler(this.PrintButtonMouseUp);
			this.printButton.MouseMove += new MouseEventHandler(this.TrackMouseLocation);
			this.printButton.MouseLeave += new EventHandler(this.ClearPrintFlag);
			this.redButton.Click += new EventHandler(this.HandleInvoiceLoad);
			this.ImportFileMenuItem.Click += new EventHandler(this.OnRedInvoiceButtonClick);
			this.SelectHistoryMenuItem.Click += new EventHandler(this.OnImportFileClick);
			this.historyDataMenuItem.Click += new EventHandler(this.OnSelectHistoryClick);
			this.RedInvoiceButton.Click += new EventHandler(this.OnRedButtonClick);
			// With CheckOnClick set, WinForms toggles Checked before raising Click, so
			// SyncToggleToProperty already sees the new state.
			this.autoUploadMenuItem.CheckOnClick = true;
			this.autoUploadMenuItem.Click += new EventHandler(this.SyncToggleToProperty);
			this.printMenuItem.Click += new EventHandler(this.OnSaveClick);
			this.deleteButton.Click += new EventHandler(this.OnImportFileClick2);
			this.saveButton.Click += new EventHandler(this.OnConfirmClick);
			this.optionsMenuItem.Click += new EventHandler(this.ShowImportSetDialog);
			this.resetMenuItem.Click += new EventHandler(this.ImportDjfpFile);
			this.helpButton.Click += new EventHandler(this.ImportDjfpFromDirectory);
			this.aboutMenuItem.Click += new EventHandler(this.OnAutoImportClick);
			this.undoButton.Click += new EventHandler(this.OnSelectRedInvoiceClick);
			this.smartBillButton.Click += new EventHandler(this.OnFormLoadCheckRegistration);
			this.confirmCheckBox.CheckedChanged += new EventHandler(this.OnSpecialCheckBoxChanged);
			this.smartBillButton.Visible = true;
			// In display-only mode none of the selection handlers below are attached, so picking
			// values in the combos changes no bound property.
			if (!this._onlyShow)
			{
				this.LoadCheckedState();
				if (this.isAllZeroRate)
				{
					// _SetGfxxControl binds the unlocked pair chosen above. For example, when
					// isAllZeroRate is true, the alt category and name combos are bound, matching
					// the primary pair being locked at the earlier branch.
					this._SetGfxxControl(this.ProductCategoryAltCombo, "GFSLHLBL");
					this._SetGfxxControl(this.ProductNameAltCombo, "GFSLHComboBox");
				}
				else
				{
					this._SetGfxxControl(this.ProductCategoryCombo, "GFSLHLBL");
					this._SetGfxxControl(this.ProductNameCombo, "GFSLHComboBox");
				}
				// The online and offline paths both hide confirmCheckBox. Online binds the alt
				// unit combo through _SetXfxxControl. Offline hides helpButton and instead keeps
				// bank-related properties in sync on selection.
				if (this.invoiceService.IsOnline())
				{
					this.confirmCheckBox.Visible = false;
					this._SetXfxxControl(this.ProductUnitAltCombo, "BZXXXS");
				}
				else
				{
					this.helpButton.Visible = false;
					this.confirmCheckBox.Visible = false;
					this.ProductQuantityAltCombo.OnSelectValue += new EventHandler(this.SyncSellerBankToProperty);
					this.ProductQuantityCombo.OnSelectValue += new EventHandler(this.SyncBuyerBankToProperty);
				}
				this.payeeCombo.OnSelectValue += new EventHandler(this.SyncPayeeToProperty);
				this.reviewerCombo.OnSelectValue += new EventHandler(this.SyncReviewerToProperty);
				this.zyfpTypeCombo.SelectedIndexChanged += new EventHandler(this.OnZyfpTypeChanged);
			}
			this.saveButton.ToolTipText = "自动开票";
			this.RedInvoiceButton.ToolTipText = "打印预览";
			this.redButton.ToolTipText = "开具红票";
			// The print drop-down tooltip depends on isAllZeroRate, and the save button tooltip
			// depends on _onlyShow.
			this.dropDownButton.ToolTipText = (this.isAllZeroRate ? "清卡数据" : "打印");
			this.deleteButton.ToolTipText = "取票机服务";
			this.printButton.ToolTipText = (this._onlyShow ? "关闭" : "保存");
			this._DataGridView.ImeMode = ImeMode.NoControl;
			this.MaximizeBox = true;
			this.MinimizeBox = true;
			this.FormBorderStyle = FormBorderStyle.Sizable;
			// smartBillButton ends up visible only when the provider is online and the registry
			// check for IsSingleFormPrintPreview passes. This assignment overrides the
			// unconditional true set earlier.
			bool flag = RegisterManager.CheckRegFile("IsSingleFormPrintPreview");
			this.smartBillButton.Visible = (this.invoiceService.IsOnline() && flag);
			this.undoButton.Visible = this.invoiceService.IsOnline();
			// The check button keeps its layout visibility only when all three hold: not
			// all-zero-rate, clearUnitOnNameChange off, and FLBM_lock.isCes returning true.
			if (this.isAllZeroRate || this.clearUnitOnNameChange || !FLBM_lock.isCes())
			{
				this._ChaeButton.Visible = false;
			}
		}

		/// <summary>
		/// Picks the first installed font family whose name starts with the given prefix and uses
		/// its full name. If none matches, the prefix itself is passed to Font, which then falls
		/// back to a substitute family.
		/// </summary>
		private void ApplyControlFonts()
		{
			string text = "黑体";
			FontFamily[] families = FontFamily.Families;
			for (int i = 0; i < families.Length; i++)
			{
				FontFamily fontFamily = families[i];
				// The break keeps the first match in FontFamily.Families order, so installing
				// another family with the same prefix can change which one wins.
				if (fontFamily.Name.StartsWith(text))
				{
					text = fontFamily.Name;
					break;
				}
			}
			this.focusLabel.Font = new Font(text, 18.75f, FontStyle.Bold);
			this.footerLabel.Font = new Font(text, 10f);
		}

		/// <summary>
		/// Grid lines are vertical only. The line colour is DodgerBlue for PTFP and black for every
		/// other invoice kind, ZYFP included.
		/// </summary>
		private void StyleDataGrid()
		{
			this._DataGridView.GridStyle = CustomStyle.VerticalNoHorizontal;
			this._DataGridView.BorderStyle = BorderStyle.FixedSingle;
			if (this.invoiceType == InvoiceType2.PTFP)
			{
				this._DataGridView.GridColor = Color.DodgerBlue;
				return;
			}
			this._DataGridView.GridColor = Color.Black;
		}

		/// <summary>
		/// Adds one headerless column bound to BZXXXS. The alt combo gets its column only when
		/// offline, because the online path binds that combo through _SetXfxxControl instead. Each
		/// combo's column takes that combo's own width.
		/// </summary>
		private void SetupPrimaryComboColumns()
		{
			if (!this._onlyShow)
			{
				this.ProductUnitCombo.IsSelectAll = true;
				this.ProductUnitCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "BZXXXS", this.ProductUnitCombo.Width));
				this.ProductUnitCombo.DrawHead = false;
				if (!this.invoiceService.IsOnline())
				{
					this.ProductUnitAltCombo.IsSelectAll = true;
					this.ProductUnitAltCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "BZXXXS", this.ProductUnitAltCombo.Width));
					this.ProductUnitAltCombo.DrawHead = false;
				}
				// Mirrors the editability split in InitializeControls: all-zero-rate makes the
				// primary combo read-only, otherwise the alt combo. Nothing is touched when
				// _onlyShow is set.
				if (this.isAllZeroRate)
				{
					this.ProductUnitCombo.ReadOnly = true;
					return;
				}
				this.ProductUnitAltCombo.ReadOnly = true;
			}
		}

		/// <summary>
		/// Same pattern as the primary setup, but with a KHMCSM column. Each combo uses its own
		/// width, and read-only goes to the primary combo in all-zero-rate mode and to the alt
		/// combo otherwise.
		/// </summary>
		private void SetupSecondaryComboColumns()
		{
			if (!this._onlyShow)
			{
				this.ProductQuantityCombo.IsSelectAll = true;
				this.ProductQuantityCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "KHMCSM", this.ProductQuantityCombo.Width));
				this.ProductQuantityCombo.DrawHead = false;
				// Offline only, since only offline mode attaches SyncSellerBankToProperty to this
				// alt combo.
				if (!this.invoiceService.IsOnline())
				{
					this.ProductQuantityAltCombo.IsSelectAll = true;
					this.ProductQuantityAltCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "KHMCSM", this.ProductQuantityAltCombo.Width));
					this.ProductQuantityAltCombo.DrawHead = false;
				}
				if (this.isAllZeroRate)
				{
					this.ProductQuantityCombo.ReadOnly = true;
					return;
				}
				this.ProductQuantityAltCombo.ReadOnly = true;
			}
		}
	}
}
