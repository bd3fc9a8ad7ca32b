/*
 * Builds the invoice form's controls from a layout file and sets their initial look and behaviour
 * before the user works with the form. The method at 35 sets the layout file and creates the
 * invoice data mapper. It then derives an AES key and IV from a hash string and passes an
 * encrypted timestamp to the base initializer. Finally it looks up every control by name and hands
 * the formatting work to the four helper methods in this file. Three fields decide which controls
 * are shown, editable or wired to save handlers: checkBuyerTaxId picks a side, _onlyShow disables
 * editing, and the mapper's IsOnline result picks online or offline features.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

using Alritec.Framework.Dao;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Print;
using Alritec.Fwkp.Fptk.Properties;
using App.Invoicing;


namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : InvoiceForm
    {
        #region 界面控件绑定

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeFormControls()
        {
            base.XmlComponentFile = ResourceStrings.StringTable.GetString(17490);
            this.invoiceService = new InvoiceDataMapper();
            // Current local time, formatted with a string-table pattern and encoded as UTF-16;
            // this is the plaintext that gets encrypted.
            byte[] bytes = Encoding.Unicode.GetBytes(DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040)));
            string key = ResourceStrings.StringTable.GetString(1046) + base.XmlComponentFile;
            // The hash string is encoded as UTF-16, two bytes per character. It must encode to at
            // least 48 bytes (24 characters), or one of the Array.Copy calls below throws.
            byte[] bytes2 = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(key));
            byte[] array = new byte[32];
            // Bytes 0–31 of the encoded hash become the 32-byte AES key.
            Array.Copy(bytes2, 0, array, 0, 32);
            byte[] array2 = new byte[16];
            // Bytes 32–47 become the 16-byte IV, so key and IV never overlap.
            Array.Copy(bytes2, 32, array2, 0, 16);
            byte[] array3 = AES_Crypt.Encrypt(bytes, array, array2);
            // Every control lookup through _xmlComponentLoader below comes after this call, which
            // receives the encrypted stamp.
            base.Initialize(array3);
            this.pnlTop = this._xmlComponentLoader.GetControlByName<AlritecPNL>(ResourceStrings.StringTable.GetString(1092));
            this.statusPanel = this._xmlComponentLoader.GetControlByName<AlritecPNL>(ResourceStrings.StringTable.GetString(1108));
            if (this.invoiceType == InvoiceType2.DZZZS_ZYFP)
            {
                this.pnlTop.BackgroundImage = Resources.ImageResource07();
            }
            else
            {
                this.pnlTop.BackgroundImage = Resources.ImageResource07();
            }
            // Zoom scales the banner image to fit the panel while keeping its aspect ratio.
            this.pnlTop.BackgroundImageLayout = ImageLayout.Zoom;
            this.statusPanel.AutoScroll = true;
            // The status panel shows scrollbars whenever it is smaller than 964 by 650 pixels, so
            // the content is never squeezed below that size.
            this.statusPanel.AutoScrollMinSize = new Size(964, 650);
            this.lblFooter = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1124));
            this.btnQuery = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1140));
            this.btnDelete = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1164));
            // With CheckOnClick off, the delete button acts as a plain push button rather than a
            // toggle.
            this.btnDelete.CheckOnClick = false;
            this.ddbMore = this._xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(ResourceStrings.StringTable.GetString(1190));
            this.menuItemExport = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1212));
            this.btnPrintSetting = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1238));
            this.btnCancel = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1264));
            this.menuItemCopy = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1290));
            this.menuItemPaste = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1312));
            this.menuItemDelete = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1346));
            this.btnRefresh = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1368));
            this.ddbTools = this._xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(ResourceStrings.StringTable.GetString(1392));
            // The tools dropdown is fetched but always hidden.
            this.ddbTools.Visible = false;
            this.ddbHelp = this._xmlComponentLoader.GetControlByName<ToolStripDropDownButton>(ResourceStrings.StringTable.GetString(1418));
            this.menuItemAbout = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1444));
            this.menuItemUpdate = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1474));
            this.btnUpload = this._xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(1512));
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            // The help dropdown is shown only when the tax card's IsQZD returns false.
            this.ddbHelp.Visible = !taxCard.IsQZD();
            this.btnReset = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1546));
            this.btnExport = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1664));
            this.btnImport = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1568));
            this.btnClose = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(17798));
            this.btnSave = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1594));
            // Stored in an inherited field rather than a field of this class; it is the button
            // whose visibility the end of this method decides.
            base._ChaeButton = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1642));
            this.btnPrint = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1618));
            this.focusLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1688));
            this.invoiceCodeLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1710));
            this.lblTopValidDate = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1730));
            this.lblTopRemainInvoiceCount = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(17820));
            this.invoiceNumberLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1750));
            this.lblAmount = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1770));
            this.lblAmount.Visible = false;
            this.cmbQDBZ = this._xmlComponentLoader.GetControlByName<AlritecCMB>(ResourceStrings.StringTable.GetString(1790));
            // DropDownList stops free typing, so the value is always one of the four entries added
            // below.
            this.cmbQDBZ.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbQDBZ.Items.AddRange(new object[]
            {
                ResourceStrings.StringTable.GetString(1810),
                ResourceStrings.StringTable.GetString(1824),
                ResourceStrings.StringTable.GetString(1846),
                ResourceStrings.StringTable.GetString(1860)
            });
            // Hidden from the start. Its change handler is still attached at 211 when the form is
            // editable.
            this.cmbQDBZ.Visible = false;
            this.buyerTaxIdCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1882));
            this.buyerNameCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1904));
            this.buyerAddressCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1924));
            this.buyerBankCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(1948));
            this.lblDiscount = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1968));
            this.lblYfName = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(1990));
            this.lblTax = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(2012));
            this.lblTotal = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(2038));
            this.buyerTextBox = this._xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(2070));
            // Tab moves focus out of the buyer text box, while Enter is kept as input.
            this.buyerTextBox.AcceptsTab = false;
            this.buyerTextBox.AcceptsReturn = true;
            this.buyerTextBox.ScrollBars = ScrollBars.Vertical;
            this.sellerTaxIdCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2086));
            this.sellerNameCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2108));
            this.sellerBankCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2128));
            this.cmbGFYHZH = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2148));
            this.issuerLabel = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(2172));
            this.reviewerCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2188));
            // The reviewer and payee combos get one column each, using the same string for column
            // name and header. The column is as wide as the combo, and DrawHead false hides the
            // header row.
            this.reviewerCombo.IsSelectAll = true;
            this.reviewerCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn(ResourceStrings.StringTable.GetString(2206), ResourceStrings.StringTable.GetString(2206), this.reviewerCombo.Width));
            this.reviewerCombo.DrawHead = false;
            this.payeeCombo = this._xmlComponentLoader.GetControlByName<AlritecMultiCombox>(ResourceStrings.StringTable.GetString(2214));
            this.payeeCombo.IsSelectAll = true;
            this.payeeCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn(ResourceStrings.StringTable.GetString(2206), ResourceStrings.StringTable.GetString(2206), this.payeeCombo.Width));
            this.payeeCombo.DrawHead = false;
            // The base-class buttons and grid are assigned here so the inherited code works on the
            // controls from this layout.
            base._QingdanButton = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2232));
            base._QingdanButton.Visible = false;
            base._AddRowButton = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2260));
            base._DelRowButton = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2286));
            base._ZhekouButton = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2312));
            base._DataGridView = this._xmlComponentLoader.GetControlByName<CustomStyleDataGrid>(ResourceStrings.StringTable.GetString(2338));
            base._StatisticButton = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2360));
            base._HsjbzButton = this._xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(2386));
            this.formPanel = this._xmlComponentLoader.GetControlByName<AlritecPNL>(ResourceStrings.StringTable.GetString(2400));
            this.toolStrip = this._xmlComponentLoader.GetControlByName<ToolStrip>(ResourceStrings.StringTable.GetString(2424));
            // Toolstrip styling is applied after all toolstrip items have been fetched.
            ControlStyleUtil.SetToolStripStyle(this.toolStrip);
            this.lblBatch = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(2474));
            this.lblBatch.Visible = false;
            this.lblQuantity = this._xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(2490));
            this.lblQuantity.Visible = false;
            // A 20-pixel left margin separates the query button from the item before it.
            this.btnQuery.Margin = new Padding(20, 1, 0, 2);
            // These helpers read the control fields assigned above, so they must stay after those
            // lookups. Called any earlier, they would hit unassigned fields.
            this.ApplyFonts();
            this.ConfigureMultiComboBoxes();
            this.ConfigureSecondaryMultiCombos();
            this.ApplyGridStyle();
            // checkBuyerTaxId selects a side: the buyer's name and tax-id combos become fully
            // editable when it is true, otherwise the seller's do. The same flag chooses the
            // opposite side's combos at 186.
            if (this.checkBuyerTaxId)
            {
                this.buyerNameCombo.Edit = EditStyle.All;
                this.buyerTaxIdCombo.Edit = EditStyle.All;
            }
            else
            {
                this.sellerNameCombo.Edit = EditStyle.All;
                this.sellerTaxIdCombo.Edit = EditStyle.All;
            }
            // Only one grid row can be selected at a time.
            base._DataGridView.MultiSelect = false;
            // The save button reacts to mouse down, move and leave as well as click, so its
            // handlers can follow the pointer over the button.
            this.btnSave.Click += new EventHandler(this.SubmitInvoice);
            this.btnSave.MouseDown += new MouseEventHandler(this.OnPrintAreaMouseUp);
            this.btnSave.MouseMove += new MouseEventHandler(this.TrackMouseLocation);
            this.btnSave.MouseLeave += new EventHandler(this.OnPrintAreaLeave);
            this.btnPrint.Click += new EventHandler(this.ImportFromService);
            this.menuItemCopy.Click += new EventHandler(this.HandleRedRequestClick);
            this.menuItemPaste.Click += new EventHandler(this.HandleOpenRedFileClick);
            this.menuItemDelete.Click += new EventHandler(this.HandleLoadFromServiceClick);
            this.btnRefresh.Click += new EventHandler(this.HandleRedInvoiceMenuClick);
            // CheckOnClick makes each click flip the item's Checked state before the click handler
            // runs, so SaveDetailOption sees the new state.
            this.menuItemExport.CheckOnClick = true;
            this.menuItemExport.Click += new EventHandler(this.SaveDetailOption);
            this.btnPrintSetting.Click += new EventHandler(this.HandleSubmitClick);
            this.btnCancel.Click += new EventHandler(this.OnImportClick);
            this.btnQuery.Click += new EventHandler(this.OnConfirmClick);
            this.menuItemAbout.Click += new EventHandler(this.OnImportSettingsClick);
            this.menuItemUpdate.Click += new EventHandler(this.OnManualImportClick);
            this.btnUpload.Click += new EventHandler(this.OnAutoImportClick);
            this.btnReset.Click += new EventHandler(this.OpenInvoiceSelection);
            this.btnExport.Click += new EventHandler(this.ImportFromFile);
            this.btnImport.Click += new EventHandler(this.OnRegisterCheck);
            // Hidden right after its click handler is attached; 223 hides it again at the end of
            // the method.
            this.btnImport.Visible = false;
            // In show-only mode nothing below is attached, so changing a picker's selection saves
            // nothing and the business-type combo has no handler.
            if (!this._onlyShow)
            {
                this.LoadCheckBoxFromProperty();
                // The side that is not fully editable gets tax-id and name setup through
                // _SetGfxxControl, with a string-table key for each.
                if (this.checkBuyerTaxId)
                {
                    this._SetGfxxControl(this.sellerTaxIdCombo, ResourceStrings.StringTable.GetString(2506));
                    this._SetGfxxControl(this.sellerNameCombo, ResourceStrings.StringTable.GetString(2514));
                }
                else
                {
                    this._SetGfxxControl(this.buyerTaxIdCombo, ResourceStrings.StringTable.GetString(2506));
                    this._SetGfxxControl(this.buyerNameCombo, ResourceStrings.StringTable.GetString(2514));
                }
                // Online: the reset and export buttons are shown, and cmbGFYHZH is set up through
                // _SetXfxxControl. This matches ConfigureMultiComboBoxes, which gives cmbGFYHZH
                // its own column only when offline. Offline: the two bank combos save whatever
                // value the user picks.
                if (this.invoiceService.IsOnline())
                {
                    this.btnReset.Visible = true;
                    this.btnExport.Visible = true;
                    this._SetXfxxControl(this.cmbGFYHZH, ResourceStrings.StringTable.GetString(2522));
                }
                else
                {
                    this.btnReset.Visible = false;
                    this.btnExport.Visible = false;
                    this.sellerBankCombo.OnSelectValue += new EventHandler(this.SaveSellerBank);
                    this.buyerBankCombo.OnSelectValue += new EventHandler(this.SaveBuyerOption);
                }
                // Payee and reviewer choices are saved in both online and offline mode, provided
                // the form is editable.
                this.payeeCombo.OnSelectValue += new EventHandler(this.SavePayee);
                this.reviewerCombo.OnSelectValue += new EventHandler(this.SaveReviewer);
                this.cmbQDBZ.SelectedIndexChanged += new EventHandler(this.OnBusinessTypeChanged);
            }
            this.btnQuery.ToolTipText = ResourceStrings.StringTable.GetString(2534);
            this.btnRefresh.ToolTipText = ResourceStrings.StringTable.GetString(2542);
            this.btnPrint.ToolTipText = ResourceStrings.StringTable.GetString(2558);
            // The "more" tooltip depends on which side checkBuyerTaxId selects.
            this.ddbMore.ToolTipText = this.checkBuyerTaxId ? ResourceStrings.StringTable.GetString(2586) : ResourceStrings.StringTable.GetString(2570);
            this.btnCancel.ToolTipText = ResourceStrings.StringTable.GetString(2602);
            // The save button's tooltip text differs between show-only and editable mode.
            this.btnSave.ToolTipText = (this._onlyShow ? ResourceStrings.StringTable.GetString(2644) : ResourceStrings.StringTable.GetString(35740));
            // NoControl leaves the input-method state as it is when focus enters the grid.
            base._DataGridView.ImeMode = ImeMode.NoControl;
            // Makes the window resizable, with maximize and minimize buttons, whatever the layout
            // file set.
            base.MaximizeBox = true;
            base.MinimizeBox = true;
            base.FormBorderStyle = FormBorderStyle.Sizable;
            this.btnImport.Visible = false;
            // This runs outside the _onlyShow block, so the reset button follows IsOnline even in
            // show-only mode.
            this.btnReset.Visible = this.invoiceService.IsOnline();
            // The button is hidden if any of three conditions holds: the buyer side is selected,
            // the form is in detail mode, or FLBM_lock.isCes() is false. Otherwise it keeps its
            // visibility from the layout.
            if (this.checkBuyerTaxId || this.isDetailMode || !FLBM_lock.isCes())
            {
                base._ChaeButton.Visible = false;
            }
        }

        /// <summary>
        /// Scans the installed font families for the first one whose name starts with a
        /// string-table prefix and keeps that full name in prefix. It then gives the focus label a
        /// bold 24-point font and the footer a 10-point font, both in the family named by string
        /// 50250. If that family is not installed, the Font constructor falls back to a default
        /// family instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyFonts()
        {
            string prefix = ResourceStrings.StringTable.GetString(2668);
            foreach (FontFamily fontFamily in FontFamily.Families)
            {
                if (fontFamily.Name.StartsWith(prefix))
                {
                    prefix = fontFamily.Name;
                    break;
                }
            }
            this.focusLabel.Font = new Font(ResourceStrings.StringTable.GetString(50250), 24f, FontStyle.Bold);
            this.lblFooter.Font = new Font(ResourceStrings.StringTable.GetString(50250), 10f);
        }

        /// <summary>
        /// Draws a box grid with a single border around the invoice grid. The lines are DodgerBlue
        /// for JSFP invoices and black for every other invoice type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyGridStyle()
        {
            base._DataGridView.GridStyle = CustomStyle.GridBox;

            base._DataGridView.BorderStyle = BorderStyle.FixedSingle;
            if (this.invoiceType == InvoiceType2.JSFP)
            {
                base._DataGridView.GridColor = Color.DodgerBlue;
            }
            else
            {
                base._DataGridView.GridColor = Color.Black;
            }
        }

        /// <summary>
        /// Runs only for editable forms. It gives the buyer address combo a single header-less
        /// column as wide as the combo, and does the same for cmbGFYHZH when offline; online, that
        /// combo is set up at 200 instead. Then checkBuyerTaxId makes one of the two read-only: the
        /// buyer address combo when true, cmbGFYHZH when false. The method depends on
        /// invoiceService, created at 39, and on the combo fields assigned earlier in
        /// InitializeFormControls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfigureMultiComboBoxes()
        {
            if (!this._onlyShow)
            {
                this.buyerAddressCombo.IsSelectAll = true;
                this.buyerAddressCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn(ResourceStrings.StringTable.GetString(2522), ResourceStrings.StringTable.GetString(2522), this.buyerAddressCombo.Width));
                this.buyerAddressCombo.DrawHead = false;
                if (!this.invoiceService.IsOnline())
                {
                    this.cmbGFYHZH.IsSelectAll = true;
                    this.cmbGFYHZH.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn (ResourceStrings.StringTable.GetString(2522), ResourceStrings.StringTable.GetString(2522), this.cmbGFYHZH.Width));
                    this.cmbGFYHZH.DrawHead = false;
                }
                if (this.checkBuyerTaxId)
                {
                    this.buyerAddressCombo.ReadOnly = true;
                }
                else
                {
                    this.cmbGFYHZH.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Does the same setup for the bank combos: a single header-less column for the buyer bank
        /// combo, and for the seller bank combo only when offline. Offline, both combos also get
        /// the save handlers attached at 206. checkBuyerTaxId then makes the buyer bank combo
        /// read-only when true and the seller bank combo read-only when false. Nothing is changed
        /// in show-only mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfigureSecondaryMultiCombos()
        {
            if (!this._onlyShow)
            {
                this.buyerBankCombo.IsSelectAll = true;
                this.buyerBankCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn(ResourceStrings.StringTable.GetString(2676), ResourceStrings.StringTable.GetString(2676), this.buyerBankCombo.Width));
                this.buyerBankCombo.DrawHead = false;
                if (!this.invoiceService.IsOnline())
                {
                    this.sellerBankCombo.IsSelectAll = true;
                    this.sellerBankCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn(ResourceStrings.StringTable.GetString(2676), ResourceStrings.StringTable.GetString(2676), this.sellerBankCombo.Width));
                    this.sellerBankCombo.DrawHead = false;
                }
                if (this.checkBuyerTaxId)
                {
                    this.buyerBankCombo.ReadOnly = true;
                }
                else
                {
                    this.sellerBankCombo.ReadOnly = true;
                }
            }
        }
        #endregion
    }
}
