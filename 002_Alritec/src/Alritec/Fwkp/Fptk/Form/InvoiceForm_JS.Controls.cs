/*
 * Builds one invoice-entry window whose layout comes from an XML component definition. The
 * constructor seeds the form's state fields and then hands the invoice type, code and number to
 * InitializeInvoice. InitializeControls encrypts a formatted time stamp under a key and IV cut
 * from a hash and passes it to Initialize. It then looks up every named control through
 * _xmlComponentLoader, adds single-column layouts to the lookup combos, styles the item grid and
 * attaches the toolbar handlers. Two flags steer most of the wiring: _onlyShow skips all
 * editable-lookup setup, and invoiceService.IsOnline() chooses between _SetXfxxControl loaders and
 * local save handlers for seller address and bank lists.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Framework.Plugin.Core.Util;
using App.Invoicing;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class InvoiceForm_JS : InvoiceForm
	{
		/// <summary>
		/// Every control is fetched by a resource-table name, and the results are used at once
		/// without null checks, so each name must resolve in the loaded definition. Helper calls
		/// near the end (SetupMultiComboColumns, SetupSecondaryMultiCombos, ApplyGridStyle) depend
		/// on the fields assigned before them, so they must stay after the lookups.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeControls()
		{
			// XmlComponentFile is assigned first because it is part of the key material hashed a
			// few lines below.
			XmlComponentFile = ResourceStrings.StringTable.GetString(24634);
			// invoiceService must exist before the IsOnline checks later in this method and in the two
			// combo-setup helpers it calls.
			invoiceService = new InvoiceDataMapper();
			// The current date and time, formatted with a table format string and encoded as
			// UTF-16, is the plaintext that Initialize receives in encrypted form.
			byte[] bytes = Encoding.Unicode.GetBytes(DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040)));
			string cryKey = ResourceStrings.StringTable.GetString(1046) + XmlComponentFile;
			// Encoding the hash string as UTF-16 gives two bytes per character. The two copies
			// below read 48 bytes, so the hash string needs at least 24 characters or Array.Copy
			// throws.
			byte[] bytes2 = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(cryKey));
			byte[] array = new byte[32];
			// Bytes 0 to 31 form a 32-byte key, the AES-256 key size.
			Array.Copy(bytes2, 0, array, 0, 32);
			byte[] array2 = new byte[16];
			// Bytes 32 to 47 form the 16-byte IV, which matches the AES block size; the key and IV
			// slices never overlap.
			Array.Copy(bytes2, 32, array2, 0, 16);
			byte[] bEncryptedStr = AES_Crypt.Encrypt(bytes, array, array2);
			// The lookups below call _xmlComponentLoader only after this call has run.
			Initialize(bEncryptedStr);
			centeredPanel = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecPNL>(ResourceStrings.StringTable.GetString(1092));
			bottomPanel = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecPNL>(ResourceStrings.StringTable.GetString(1108));
			centeredPanel.BackgroundImageLayout = ImageLayout.Zoom;
			bottomPanel.AutoScroll = true;
			// With AutoScroll on, scrollbars appear whenever the bottom panel is smaller than 548
			// by 650 pixels.
			bottomPanel.AutoScrollMinSize = new Size(548, 650);
			fieldLabel17 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1124));
			toolButton1 = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1140));
			toolButton5 = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1164));
			// Clicking this button does not toggle its Checked state.
			toolButton5.CheckOnClick = false;
			dropDownButton1 = _xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(ResourceStrings.StringTable.GetString(1190));
			autoPrintMenuItem = _xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1212));
			menuItem2 = _xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1238));
			toolButton2 = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1264));
			toolButton2.Visible = false;
			RedInvoiceButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1368));
			dropDownButton2 = _xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(ResourceStrings.StringTable.GetString(1392));
			dropDownButton2.Visible = false;
			dropDownButton3 = _xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(ResourceStrings.StringTable.GetString(1418));
			menuItem3 = _xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1444));
			menuItem4 = _xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1474));
			menuItem5 = _xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1512));
			dropDownButton3.Visible = false;
			toolButton8 = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1546));
			toolButton8.Visible = false;
			toolButton9 = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1568));
			toolButton9.Visible = false;
			printButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1594));
			toolButton6 = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1618));
			toolButton4 = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(24878));
			fieldLabel1 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1688));
			fieldLabel2 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1710));
			fieldLabel3 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1730));
			fieldLabel4 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(17820));
			fieldLabel5 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1750));
			fieldLabel6 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(24904));
			fieldLabel7 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1770));
			fieldLabel7.Visible = false;
			fieldLabel8 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(35722));
			categoryCombo = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecCMB>(ResourceStrings.StringTable.GetString(1790));
			// DropDownList limits the choice to the four fixed entries added next; typed text is
			// not accepted.
			categoryCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			categoryCombo.Items.AddRange(new object[]
			{
				ResourceStrings.StringTable.GetString(1810),
				ResourceStrings.StringTable.GetString(1824),
				ResourceStrings.StringTable.GetString(1846),
				ResourceStrings.StringTable.GetString(1860)
			});
			categoryCombo.Visible = false;
			BuyerTaxIdCombo = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1882));
			BuyerNameCombo = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1904));
			BuyerAddressCombo = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1924));
			BuyerAddressCombo.Visible = false;
			BuyerBankCombo = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1948));
			BuyerBankCombo.Visible = false;
			fieldLabel12 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1968));
			fieldLabel12.Visible = false;
			differenceLabel = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(1990));
			differenceLabel.Visible = false;
			fieldLabel11 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(2012));
			chineseTotalLabel = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(2038));
			notesTextBox = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecTXT>(ResourceStrings.StringTable.GetString(2070));
			notesTextBox.AcceptsTab = false;
			notesTextBox.AcceptsReturn = true;
			notesTextBox.ScrollBars = ScrollBars.Vertical;
			// The remarks box is shown only when PrintTemplate equals one of two table strings.
			// fieldLabel16 below uses the same test so the label and box appear together.
			notesTextBox.Visible = (PrintTemplate == ResourceStrings.StringTable.GetString(24924) || PrintTemplate == ResourceStrings.StringTable.GetString(24954));
			cmbSellerTaxId = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2086));
			cmbSellerName = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2108));
			cmbSellerBankAccount = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2128));
			cmbSellerBankAccount.Visible = false;
			cmbSellerAddress = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2148));
			cmbSellerAddress.Visible = false;
			fieldLabel9 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(2172));
			fieldLabel9.Visible = false;
			ReviewerCombo = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2188));
			ReviewerCombo.IsSelectAll = true;
			// A single headerless column as wide as the combo itself; DrawHead false suppresses
			// the header row. PayeeCombo below is set up the same way.
			ReviewerCombo.Columns.Add(new Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2206), ReviewerCombo.Width));
			ReviewerCombo.DrawHead = false;
			ReviewerCombo.Visible = false;
			PayeeCombo = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2214));
			PayeeCombo.IsSelectAll = true;
			PayeeCombo.Columns.Add(new Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2206), PayeeCombo.Width));
			PayeeCombo.DrawHead = false;
			_QingdanButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2232));
			_QingdanButton.Visible = false;
			_AddRowButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2260));
			_DelRowButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2286));
			_ZhekouButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2312));
			_DataGridView = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid>(ResourceStrings.StringTable.GetString(2338));
			// Hides one grid column by name; the name must match a column created by the XML
			// definition.
			_DataGridView.Columns[ResourceStrings.StringTable.GetString(3860)].Visible = false;
			_StatisticButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2360));
			_HsjbzButton = _xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2386));
			_HsjbzButton.Visible = false;
			mainPanel = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecPNL>(ResourceStrings.StringTable.GetString(2400));
			// fieldLabel8, fetched earlier, is hidden only here, after the other lookups.
			fieldLabel8.Visible = false;
			toolStrip = _xmlComponentLoader.GetControlByName<ToolStrip>(ResourceStrings.StringTable.GetString(2424));
			// Applies the shared toolbar styling once toolStrip has been found.
			Alritec.Framework.Plugin.Core.Util.ControlStyleUtil.SetToolStripStyle(toolStrip);
			fieldLabel14 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(2474));
			fieldLabel14.Visible = false;
			fieldLabel15 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(2490));
			fieldLabel15.Visible = false;
			fieldLabel16 = _xmlComponentLoader.GetControlByName<Alritec.Framework.Plugin.Core.Controls.AlritecLBL>(ResourceStrings.StringTable.GetString(24984));
			fieldLabel16.Visible = (PrintTemplate == ResourceStrings.StringTable.GetString(24924) || PrintTemplate == ResourceStrings.StringTable.GetString(24954));
			// The three helpers after this use fields assigned above, so they stay below the
			// lookups.
			FindFontFamily();
			SetupMultiComboColumns();
			SetupSecondaryMultiCombos();
			ApplyGridStyle();
			// Seller name and tax id use the basic edit style; the buyer combos keep whatever the
			// definition sets.
			cmbSellerName.Edit = EditStyle.Basic;
			cmbSellerTaxId.Edit = EditStyle.Basic;
			_DataGridView.MultiSelect = false;
			// Clicking print runs IssueInvoice; the mouse handlers on the same button track the
			// pointer and its leaving.
			printButton.Click += this.IssueInvoice;
			printButton.MouseDown += this.OnPrintAreaMouseUp;
			printButton.MouseMove += this.TrackMouseLocation;
			printButton.MouseLeave += this.OnPrintAreaLeave;
			toolButton6.Click += this.FetchInvoiceDetails;
			RedInvoiceButton.Click += this.OnRedInvoiceClick;
			// With CheckOnClick, the menu item flips Checked before raising Click, so
			// SaveAutoFillSetting already sees the new state.
			autoPrintMenuItem.CheckOnClick = true;
			autoPrintMenuItem.Click += this.SaveAutoFillSetting;
			menuItem2.Click += this.OnPublishButtonClick;
			toolButton1.Click += this.OnOkClick;
			// This visibility is assigned again at the end of the method from the online and
			// registration checks.
			toolButton9.Visible = true;
			toolButton4.Click += this.OpenExecutablePath;
			// In view-only mode this skips restoring the auto-print check and all lookup and
			// save-handler wiring.
			if (!_onlyShow)
			{
				RestoreCheckedState();
				// IsBuyerMode decides which party's tax id and name combos get the _SetGfxxControl
				// loader: the seller's in buyer mode, the buyer's otherwise.
				if (IsBuyerMode)
				{
					_SetGfxxControl(cmbSellerTaxId, ResourceStrings.StringTable.GetString(2506));
					_SetGfxxControl(cmbSellerName, ResourceStrings.StringTable.GetString(2514));
				}
				else
				{
					_SetGfxxControl(BuyerTaxIdCombo, ResourceStrings.StringTable.GetString(2506));
					_SetGfxxControl(BuyerNameCombo, ResourceStrings.StringTable.GetString(2514));
				}
				// Online, the seller address list is filled through _SetXfxxControl. Offline,
				// selections in the two bank-account combos are saved through local handlers
				// instead.
				if (invoiceService.IsOnline())
				{
					_SetXfxxControl(cmbSellerAddress, ResourceStrings.StringTable.GetString(2522));
				}
				else
				{
					cmbSellerBankAccount.OnSelectValue += this.SaveSellerBankAccount;
					BuyerBankCombo.OnSelectValue += this.SaveBuyerBankAccount;
				}
				// Payee and reviewer selections are saved in both modes, as long as the form is
				// editable.
				PayeeCombo.OnSelectValue += this.SavePayee;
				ReviewerCombo.OnSelectValue += this.SaveReviewer;
			}
			toolButton1.ToolTipText = ResourceStrings.StringTable.GetString(2534);
			RedInvoiceButton.ToolTipText = ResourceStrings.StringTable.GetString(2542);
			toolButton6.ToolTipText = ResourceStrings.StringTable.GetString(2558);
			dropDownButton1.ToolTipText = ResourceStrings.StringTable.GetString(2570);
			toolButton2.ToolTipText = ResourceStrings.StringTable.GetString(2602);
			// The print button tooltip depends on whether the form is view-only.
			printButton.ToolTipText = (_onlyShow ? ResourceStrings.StringTable.GetString(2644) : ResourceStrings.StringTable.GetString(35740));
			_DataGridView.ImeMode = ImeMode.NoControl;
			MaximizeBox = true;
			MinimizeBox = true;
			FormBorderStyle = FormBorderStyle.Sizable;
			// toolButton9 appears only when online and this registration check passes. toolButton8
			// needs only the online state, and toolButton4 shows when isExitFile reports true.
			bool value = RegisterManager.CheckRegFile(ResourceStrings.StringTable.GetString(2656));
			toolButton9.Visible = (invoiceService.IsOnline() && value);
			toolButton8.Visible = invoiceService.IsOnline();
			toolButton4.Visible = isExitFile();
		}

		/// <summary>
		/// Scans the installed font families in enumeration order and stops at the first whose name
		/// starts with a table prefix. String.StartsWith with one argument uses a culture-sensitive
		/// comparison.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FindFontFamily()
		{
			string fontName = ResourceStrings.StringTable.GetString(2668);
			foreach (FontFamily fontFamily in FontFamily.Families)
			{
				if (fontFamily.Name.StartsWith(fontName))
				{
					fontName = fontFamily.Name;
					return;
				}
			}
		}

		/// <summary>
		/// Gives the item grid a bordered style with a single fixed border and DodgerBlue grid
		/// lines.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyGridStyle()
		{
			_DataGridView.GridStyle = CustomStyle.Bordered;
			_DataGridView.BorderStyle = BorderStyle.FixedSingle;
			_DataGridView.GridColor = Color.DodgerBlue;
		}

		/// <summary>
		/// Adds the headerless address column to the buyer combo always, and to the seller combo
		/// only offline; online the seller address comes from the _SetXfxxControl loader in
		/// InitializeControls. The seller address combo is read-only in both cases. Nothing here
		/// runs in view-only mode.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetupMultiComboColumns()
		{
			if (!_onlyShow)
			{
				BuyerAddressCombo.IsSelectAll = true;
				BuyerAddressCombo.Columns.Add(new Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2522), BuyerAddressCombo.Width));
				BuyerAddressCombo.DrawHead = false;
				if (!invoiceService.IsOnline())
				{
					cmbSellerAddress.IsSelectAll = true;
					cmbSellerAddress.Columns.Add(new Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2522), cmbSellerAddress.Width));
					cmbSellerAddress.DrawHead = false;
				}
				cmbSellerAddress.ReadOnly = true;
			}
		}

		/// <summary>
		/// Mirrors SetupMultiComboColumns for bank accounts. The buyer bank combo always gets a
		/// headerless column, and the seller's gets one only offline, matching the offline
		/// SaveSellerBankAccount handler. The seller bank combo is read-only either way, and
		/// nothing here runs in view-only mode.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetupSecondaryMultiCombos()
		{
			if (!_onlyShow)
			{
				BuyerBankCombo.IsSelectAll = true;
				BuyerBankCombo.Columns.Add(new Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2676), BuyerBankCombo.Width));
				BuyerBankCombo.DrawHead = false;
				if (!invoiceService.IsOnline())
				{
					cmbSellerBankAccount.IsSelectAll = true;
					cmbSellerBankAccount.Columns.Add(new Alritec.Framework.Plugin.Core.Controls.AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2676), cmbSellerBankAccount.Width));
					cmbSellerBankAccount.DrawHead = false;
				}
				cmbSellerBankAccount.ReadOnly = true;
			}
		}

		/// <summary>
		/// The same table string is passed to PropertyUtil.GetValue as its second argument and then
		/// compared against the result. The auto-print item is checked only when the stored value
		/// differs from that string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RestoreCheckedState()
		{
			string s = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(2688), ResourceStrings.StringTable.GetString(2720));
			autoPrintMenuItem.Checked = (s != ResourceStrings.StringTable.GetString(2720));
		}

		/// <summary>
		/// Field defaults are set before InitializeInvoice runs, so that call sees cleared names
		/// and notes, Can_print and HasPendingEdit false, initSuccess true, and a logger already in
		/// place.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal InvoiceForm_JS(InvoiceType2 fplx, string fpdm, string fphm)
		{
			Mouse_Location = default(Point);
			Can_print = false;
			HasPendingEdit = false;
			toolTip = new ToolTip();
			PendingNote = string.Empty;
			ExecutablePath = "";
			log = LogUtil.GetLogger<InvoiceForm_JS>();
			customerName = "";
			initSuccess = true;
			taxNumber = "";
			buyerName = "";
			sellerName = "";
			InitializeInvoice(fplx, fpdm, fphm);
		}
	}
}
