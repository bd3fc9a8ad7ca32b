/*
 * Drives a Windows Forms screen for motor-vehicle sales invoices in two modes. The first
 * constructor builds a fresh Invoice through CreateInvoice and fills in seller, tax-office and
 * issue details from invoiceService and the logged-in user, then loads the rate list. The second
 * fetches a saved invoice from a list row and shows it with input disabled. Per-field TextChanged
 * handlers, attached by BindTextChanged, copy each control's text into currentInvoice2 as it
 * changes and echo back whatever the property setter keeps. ReadFormIntoInvoice copies all fields
 * in one pass, and SetInputEnabled with SetTextBoxBorders switches the editable controls between
 * editable and read-only looks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Startup.Login;
using System.Text;
using Alritec.Framework.Plugin.Core.Crypto;
using log4net;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class JDCInvoiceForm_new : DockForm
    {
        /// <summary>
        /// Opens a new invoice of type fplx with code fpdm and number fphm. Each constructor sets
        /// the same field defaults itself rather than chaining to a shared one. initialized starts
        /// true and is cleared later only when no rate items load.
        /// </summary>
        internal JDCInvoiceForm_new(InvoiceType2 fplx, string fpdm, string fphm)
        {
            components = null;
            logger = LogUtil.GetLogger<JDCInvoiceForm_new>();
            invoiceCode2 = string.Empty;
            initialized = true;
            invoiceCode = "";
            invoiceDate = "";
            projectDescriptionDetail = "";
            payeeName = "";
            payeeSuffix = "";
            Mouse_Location = default(Point);
            Can_print = false;
            importFilePath = "";
            hintToolTip = new ToolTip();

            // When the enterprise type is not flagged ISJDC, this constructor only shows a message
            // box, so InitializeFormState never runs and currentInvoice2 is never created.
            if (TaxCardInstance.QYLX.ISJDC)
            {
                InitializeJdcInvoice(fplx, fpdm, fphm);
            }
            else
            {
                MessageManager.ShowMsgBox("9901", new string[] { "专票首次申领税控设备，需由国家税务局进入发票管理系统/卷票版/收发货单打印参数设置/车辆信息模块，写入机动车销售统一发票相关信息并在正常开具专票后，方可开具机动车销售统一发票。" });
            }
        }

        /// <summary>
        /// Order matters here: CreateInvoice must run before any currentInvoice2 assignment,
        /// because it replaces that object and would discard the seller details set below.
        /// </summary>
        private void InitializeJdcInvoice(InvoiceType2 fplx, string fpdm, string fphm)
        {
            InitializeFormState();
            ShowInvoiceTypeTitle(fplx, fpdm);
            toolButton4.Visible = false;
            btnEnterpriseList.Visible = false;

            CreateInvoice(false, fplx);

            currentInvoice2.Jdc_ver_new = true;

            // Machine number, address, phone and account details come from invoiceService, so a new
            // invoice starts with the seller's own data in place.
            currentInvoice2.Jqbh = invoiceService.GetMachineCode();
            currentInvoice2.Dz = invoiceService.GetAddress();
            currentInvoice2.Dh = invoiceService.GetTelephone();
            currentInvoice2.Zh = invoiceService.GetBankAccount();
            currentInvoice2.Khyh = invoiceService.GetBankAccount();

            // CurStaxorgCode may return null, and then the tax-office code and name stay as the
            // new Invoice left them. A non-null array must hold at least two entries or the
            // indexing below throws.
            string[] taxRegCodeArray = invoiceService.GetAllInvoiceTypes();
            if (taxRegCodeArray != null)
            {
                //监控所机构代码
                currentInvoice2.Zgswjg_dm = taxRegCodeArray[0];
                //监控所机构名称
                currentInvoice2.Zgswjg_mc = taxRegCodeArray[1];
            }

            currentInvoice2.Fpdm = fpdm;
            currentInvoice2.Fphm = fphm;
            // The issue date comes from invoiceService.GetCardDate (the card's date) rather than DateTime.Now. The
            // issuer is the logged-in user's name from UserInfo.
            currentInvoice2.Kprq = invoiceService.GetCardDate();
            currentInvoice2.Kpr = UserInfo.Yhmc;
            // An empty RateCombo after loading counts as having no usable device. In that case
            // initialized is cleared, an error is shown and Tax_device_on_Check_Changed is
            // skipped.
            LoadRateItems(false);
            if (this.RateCombo.Items.Count == 0)
            {
                initialized = false;
                MessageManager.ShowMsgBox("INP-431304", new string[] { "没有可用的税控盘" });
            }
            else
                Tax_device_on_Check_Changed();
        }

        /// <summary>
        /// Read-only viewer for a saved invoice chosen from a list. Each row of data holds the
        /// invoice type, code, number and a fourth value that is passed on to LoadInvoice. index
        /// picks the row and must be in range of data, and flag only decides whether toolButton4 is
        /// shown.
        /// </summary>
        internal JDCInvoiceForm_new(bool flag, int index, List<string[]> data)
        {
            components = null;
            logger = LogUtil.GetLogger<JDCInvoiceForm_new>();
            invoiceCode2 = string.Empty;
            initialized = true;
            invoiceCode = "";
            invoiceDate = "";
            projectDescriptionDetail = "";
            payeeName = "";
            payeeSuffix = "";
            Mouse_Location = default(Point);
            Can_print = false;
            importFilePath = "";
            hintToolTip = new ToolTip();

            // Editing tools and the six labels toggled by set_ctrl_visible are hidden, and
            // printing is enabled from the start.
            isListActive = true;
            InitializeFormState();
            toolDropDown3.Visible = false;
            toolButton5.Visible = false;
            toolButton3.Visible = false;
            PrintButton.Enabled = true;
            toolButton4.Visible = flag;
            toolDropDown1.Visible = false;
            btnEnterpriseList.Visible = false;
            toolDropDown2.Visible = false;
            toolButton7.Visible = false;
            set_ctrl_visible(false);
            ResetEditStyles();

            // SetInputEnabled(false) disables the fields and removes their borders, so saved
            // values read as plain text.
            SetInputEnabled(false);
            // The whole row list and the current position are kept in fields next to the loaded
            // invoice.
            invoiceRows = data;
            currentIndex = index;
            string[] temp = data[index];
            // temp[2] goes through int.Parse, which throws FormatException on non-numeric text.
            // The invoice is loaded into currentInvoice, not into the currentInvoice2 that the
            // field handlers write to.
            currentInvoice = invoiceService.QueryInvoice(BusinessObject.Invoice.ParseFPLX(temp[0]), temp[1], int.Parse(temp[2]));
            LoadInvoice(currentInvoice, temp[3]);
        }

        /// <summary>
        /// Shows or hides six labels together; the list viewer calls it with false.
        /// </summary>
        private void set_ctrl_visible(bool isshow)
        {
            this.label22.Visible = isshow;
            this.label20.Visible = isshow;
            this.label21.Visible = isshow;
            this.label19.Visible = isshow;
            this.label18.Visible = isshow;
            this.label17.Visible = isshow;
        }

        /// <summary>
        /// Builds a new Invoice into currentInvoice2. The first 32 bytes of Invoice.TypeByte become
        /// the key and the next 16 the IV, so TypeByte must hold at least 48 bytes or Array.Copy
        /// throws. A marker string plus the current time, encoded as UTF-16, is encrypted with them
        /// by AES_Crypt.Encrypt and handed to the Invoice constructor as deviceicNo, while flag and
        /// fplx pass straight through.
        /// </summary>
        private void CreateInvoice(bool flag, InvoiceType2 fplx)
        {
            byte[] result = BusinessObject.Invoice.TypeByte;
            byte[] key = new byte[32], iv = new byte[16];
            Array.Copy(result, 0, key, 0, 32);
            Array.Copy(result, 32, iv, 0, 16);
            byte[] deviceicNo = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("INVOICE_CODE_INFO" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), key, iv);
            // IsGfSqdFp_Static is static and shared by every Invoice, so it is set to false before
            // the constructor runs.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            currentInvoice2 = new BusinessObject.Invoice(flag, false, false, fplx, deviceicNo, null);

            // The code version comes from GetMaxCodeVersion, and the seller tax code and name come
            // from invoiceService.
            currentInvoice2.Bmbbbh = GetMaxCodeVersion();
            currentInvoice2.Xfsh = invoiceService.GetTaxCode();
            currentInvoice2.Xfmc = invoiceService.GetCorporation();
        }

        /// <summary>
        /// Despite its name, lock_flag set to true enables the listed controls and gives the text
        /// boxes a 3D border, while false disables them and removes the borders. RateCombo and
        /// comboBox1 are enabled and disabled but keep their borders, since SetTextBoxBorders does
        /// not touch them. The two toolbar items follow the same flag.
        /// </summary>
        private void SetInputEnabled(bool lock_flag)
        {
            this.RateCombo.Enabled = lock_flag;
            this.comboBox1.Enabled = lock_flag;
            this.InvoiceNoTextBox.Enabled = lock_flag;
            this.DateBox.Enabled = lock_flag;
            this.secondaryText.Enabled = lock_flag;
            this.textBox5.Enabled = lock_flag;
            this.remarkText.Enabled = lock_flag;
            this.amountText.Enabled = lock_flag;
            this.AmountBox.Enabled = lock_flag;

            this.sellerAddressText.Enabled = lock_flag;
            this.sellerBankText.Enabled = lock_flag;
            this.sellerAccountText.Enabled = lock_flag;
            this.sellerPhoneText.Enabled = lock_flag;
            this.TotalAmountBox.Enabled = lock_flag;
            this.quantityText.Enabled = lock_flag;
            this.textBox14.Enabled = lock_flag;

            if (!lock_flag)
            {
                SetTextBoxBorders(BorderStyle.None);
            }
            else
            {
                SetTextBoxBorders(BorderStyle.Fixed3D);
            }
            this.toolDropDown2.Enabled = lock_flag;
            this.toolButton7.Enabled = lock_flag;
        }

        /// <summary>
        /// Applies one border style to the fourteen text boxes that SetInputEnabled toggles,
        /// leaving out its two combo boxes.
        /// </summary>
        private void SetTextBoxBorders(BorderStyle border)
        {
            this.InvoiceNoTextBox.BorderStyle = border;
            this.DateBox.BorderStyle = border;
            this.secondaryText.BorderStyle = border;
            this.remarkText.BorderStyle = border;
            this.textBox5.BorderStyle = border;
            this.amountText.BorderStyle = border;
            this.AmountBox.BorderStyle = border;
            this.sellerAddressText.BorderStyle = border;
            this.sellerBankText.BorderStyle = border;
            this.sellerAccountText.BorderStyle = border;
            this.sellerPhoneText.BorderStyle = border;
            this.TotalAmountBox.BorderStyle = border;
            this.quantityText.BorderStyle = border;
            this.textBox14.BorderStyle = border;
        }

        /// <summary>
        /// Links each buyer, vehicle and seller control to the handler that writes its text into
        /// currentInvoice2. Go by the property each handler sets, not by the control name:
        /// CodeCombo feeds Gfmc, NameCombo feeds Gfsh, InvoiceNoTextBox feeds Cpxh and DateBox
        /// feeds Cd. Calling this twice attaches every handler twice.
        /// </summary>
        private void BindTextChanged()
        {
            this.CodeCombo.OnTextChanged += new EventHandler(this.OnBuyerNameChanged);
            this.NameCombo.OnTextChanged += new EventHandler(this.OnBuyerTaxIdChanged);
            this.NumberCombo.OnTextChanged += new EventHandler(this.OnBuyerOrgCodeChanged);
            this.MultiCombo3.OnTextChanged += new EventHandler(this.OnVehicleTypeChanged);
            this.comboBox1.TextChanged += new EventHandler(this.OnEngineNoChanged);
            this.InvoiceNoTextBox.TextChanged += new EventHandler(this.OnProductModelChanged);
            this.DateBox.TextChanged += new EventHandler(this.OnOriginChanged);
            this.secondaryText.TextChanged += new EventHandler(this.OnCertificateNoChanged);
            this.remarkText.TextChanged += new EventHandler(this.OnImportProofNoChanged);
            this.textBox5.TextChanged += new EventHandler(this.OnPhoneChanged);
            this.amountText.TextChanged += new EventHandler(this.OnVinChanged);
            this.AmountBox.TextChanged += new EventHandler(this.OnManufacturerChanged);
            this.sellerAddressText.TextChanged += new EventHandler(this.OnAddressChanged);
            this.sellerAccountText.TextChanged += new EventHandler(this.OnBankAccountChanged);
            this.sellerBankText.TextChanged += new EventHandler(this.OnBankNameChanged);
            this.sellerPhoneText.TextChanged += new EventHandler(this.OnTelephoneChanged);
            this.quantityText.TextChanged += new EventHandler(this.OnPassengerLimitChanged);
            this.textBox14.TextChanged += new EventHandler(this.OnUnitChanged);
        }

        /// <summary>
        /// Detaches the same handlers. Removing a freshly created delegate works because delegates
        /// compare equal by target and method. While unbound, text put into the controls is not
        /// copied into currentInvoice2.
        /// </summary>
        private void UnbindTextChanged()
        {
            this.CodeCombo.OnTextChanged -= new EventHandler(this.OnBuyerNameChanged);
            this.NameCombo.OnTextChanged -= new EventHandler(this.OnBuyerTaxIdChanged);
            this.NumberCombo.OnTextChanged -= new EventHandler(this.OnBuyerOrgCodeChanged);
            this.MultiCombo3.OnTextChanged -= new EventHandler(this.OnVehicleTypeChanged);
            this.comboBox1.TextChanged -= new EventHandler(this.OnEngineNoChanged);
            this.InvoiceNoTextBox.TextChanged -= new EventHandler(this.OnProductModelChanged);
            this.DateBox.TextChanged -= new EventHandler(this.OnOriginChanged);
            this.secondaryText.TextChanged -= new EventHandler(this.OnCertificateNoChanged);
            this.remarkText.TextChanged -= new EventHandler(this.OnImportProofNoChanged);
            this.textBox5.TextChanged -= new EventHandler(this.OnPhoneChanged);
            this.amountText.TextChanged -= new EventHandler(this.OnVinChanged);
            this.AmountBox.TextChanged -= new EventHandler(this.OnManufacturerChanged);
            this.sellerAddressText.TextChanged -= new EventHandler(this.OnAddressChanged);
            this.sellerAccountText.TextChanged -= new EventHandler(this.OnBankAccountChanged);
            this.sellerBankText.TextChanged -= new EventHandler(this.OnBankNameChanged);
            this.sellerPhoneText.TextChanged -= new EventHandler(this.OnTelephoneChanged);
            this.quantityText.TextChanged -= new EventHandler(this.OnPassengerLimitChanged);
            this.textBox14.TextChanged -= new EventHandler(this.OnUnitChanged);
        }

        /// <summary>
        /// Same pattern as every field handler below: write the control's text into the invoice,
        /// read it back, and if the setter stored something different, put the stored value back in
        /// the control with the caret at its end. Setting Text raises the change event again, and
        /// that second pass stops once the property returns what the control shows. Example: if the
        /// setter cut "ABC" to "AB", the box shows "AB" with the caret after "B".
        /// </summary>
        private void OnBuyerNameChanged(object sender, EventArgs e)
        {
            string text = this.CodeCombo.Text;
            currentInvoice2.Gfmc = text;
            if (currentInvoice2.Gfmc != text)
            {
                this.CodeCombo.Text = currentInvoice2.Gfmc;
                this.CodeCombo.SelectionStart = this.CodeCombo.Text.Length;
            }
        }

        private void OnBuyerTaxIdChanged(object sender, EventArgs e)
        {
            string text = this.NameCombo.Text;
            currentInvoice2.Gfsh = text;
            if (currentInvoice2.Gfsh != text)
            {
                this.NameCombo.Text = currentInvoice2.Gfsh;
                this.NameCombo.SelectionStart = this.NameCombo.Text.Length;
            }
        }

        private void OnBuyerOrgCodeChanged(object sender, EventArgs e)
        {
            string text = this.NumberCombo.Text;
            currentInvoice2.Sfzh_zzjgdm = text;
            if (currentInvoice2.Sfzh_zzjgdm != text)
            {
                this.NumberCombo.Text = currentInvoice2.Sfzh_zzjgdm;
                this.NumberCombo.SelectionStart = this.NumberCombo.Text.Length;
            }
        }

        private void OnVehicleTypeChanged(object sender, EventArgs e)
        {
            string text = this.MultiCombo3.Text;
            currentInvoice2.Cllx = text;
            if (currentInvoice2.Cllx != text)
            {
                this.MultiCombo3.Text = currentInvoice2.Cllx;
                this.MultiCombo3.SelectionStart = this.MultiCombo3.Text.Length;
            }
        }

        /// <summary>
        /// comboBox1 uses the standard TextChanged event, unlike the three custom controls above
        /// that expose OnTextChanged.
        /// </summary>
        private void OnEngineNoChanged(object sender, EventArgs e)
        {
            string text = this.comboBox1.Text;
            currentInvoice2.Fdjhm = text;
            if (currentInvoice2.Fdjhm != text)
            {
                this.comboBox1.Text = currentInvoice2.Fdjhm;
                this.comboBox1.SelectionStart = this.comboBox1.Text.Length;
            }
        }

        private void OnProductModelChanged(object sender, EventArgs e)
        {
            string text = this.InvoiceNoTextBox.Text;
            currentInvoice2.Cpxh = text;
            if (currentInvoice2.Cpxh != text)
            {
                this.InvoiceNoTextBox.Text = currentInvoice2.Cpxh;
                this.InvoiceNoTextBox.SelectionStart = this.InvoiceNoTextBox.Text.Length;
            }
        }

        private void OnOriginChanged(object sender, EventArgs e)
        {
            string text = this.DateBox.Text;
            currentInvoice2.Cd = text;
            if (currentInvoice2.Cd != text)
            {
                this.DateBox.Text = currentInvoice2.Cd;
                this.DateBox.SelectionStart = this.DateBox.Text.Length;
            }
        }

        /// <summary>
        /// secondaryText holds the certificate number Hgzh; the handler pattern is unchanged.
        /// </summary>
        private void OnCertificateNoChanged(object sender, EventArgs e)
        {
            string text = this.secondaryText.Text;
            currentInvoice2.Hgzh = text;
            if (currentInvoice2.Hgzh != text)
            {
                this.secondaryText.Text = currentInvoice2.Hgzh;
                this.secondaryText.SelectionStart = this.secondaryText.Text.Length;
            }
        }

        private void OnImportProofNoChanged(object sender, EventArgs e)
        {
            string text = this.remarkText.Text;
            currentInvoice2.Jkzmsh = text;
            if (currentInvoice2.Jkzmsh != text)
            {
                this.remarkText.Text = currentInvoice2.Jkzmsh;
                this.remarkText.SelectionStart = this.remarkText.Text.Length;
            }
        }

        private void OnPhoneChanged(object sender, EventArgs e)
        {
            string text = this.textBox5.Text;
            currentInvoice2.Sjdh = text;
            if (currentInvoice2.Sjdh != text)
            {
                this.textBox5.Text = currentInvoice2.Sjdh;
                this.textBox5.SelectionStart = this.textBox5.Text.Length;
            }
        }

        /// <summary>
        /// amountText carries the vehicle identification value Clsbdh_cjhm, not an amount.
        /// </summary>
        private void OnVinChanged(object sender, EventArgs e)
        {
            string text = this.amountText.Text;
            currentInvoice2.Clsbdh_cjhm = text;
            if (currentInvoice2.Clsbdh_cjhm != text)
            {
                this.amountText.Text = currentInvoice2.Clsbdh_cjhm;
                this.amountText.SelectionStart = this.amountText.Text.Length;
            }
        }

        private void OnManufacturerChanged(object sender, EventArgs e)
        {
            string text = this.AmountBox.Text;
            currentInvoice2.Sccjmc = text;
            if (currentInvoice2.Sccjmc != text)
            {
                this.AmountBox.Text = currentInvoice2.Sccjmc;
                this.AmountBox.SelectionStart = this.AmountBox.Text.Length;
            }
        }

        /// <summary>
        /// The seller handlers write straight into Dh, Dz, Zh and Khyh, replacing the values
        /// InitializeJdcInvoice took from invoiceService as soon as the user edits them.
        /// </summary>
        private void OnTelephoneChanged(object sender, EventArgs e)
        {
            string text = this.sellerPhoneText.Text;
            currentInvoice2.Dh = text;
            if (currentInvoice2.Dh != text)
            {
                this.sellerPhoneText.Text = currentInvoice2.Dh;
                this.sellerPhoneText.SelectionStart = this.sellerPhoneText.Text.Length;
            }
        }

        private void OnAddressChanged(object sender, EventArgs e)
        {
            string text = this.sellerAddressText.Text;
            currentInvoice2.Dz = text;
            if (currentInvoice2.Dz != text)
            {
                this.sellerAddressText.Text = currentInvoice2.Dz;
                this.sellerAddressText.SelectionStart = this.sellerAddressText.Text.Length;
            }
        }

        private void OnBankAccountChanged(object sender, EventArgs e)
        {
            string text = this.sellerAccountText.Text;
            currentInvoice2.Zh = text;
            if (currentInvoice2.Zh != text)
            {
                this.sellerAccountText.Text = currentInvoice2.Zh;
                this.sellerAccountText.SelectionStart = this.sellerAccountText.Text.Length;
            }
        }

        private void OnBankNameChanged(object sender, EventArgs e)
        {
            string text = this.sellerBankText.Text;
            currentInvoice2.Khyh = text;
            if (currentInvoice2.Khyh != text)
            {
                this.sellerBankText.Text = currentInvoice2.Khyh;
                this.sellerBankText.SelectionStart = this.sellerBankText.Text.Length;
            }
        }

        /// <summary>
        /// Xcrs is held as text, so the passenger count is neither parsed nor range-checked here;
        /// any limit comes only from the setter.
        /// </summary>
        private void OnPassengerLimitChanged(object sender, EventArgs e)
        {
            string text = this.quantityText.Text;
            currentInvoice2.Xcrs = text;
            if (currentInvoice2.Xcrs != text)
            {
                this.quantityText.Text = currentInvoice2.Xcrs;
                this.quantityText.SelectionStart = this.quantityText.Text.Length;
            }
        }

        /// <summary>
        /// textBox14 feeds Dw, the last of the bound fields.
        /// </summary>
        private void OnUnitChanged(object sender, EventArgs e)
        {
            string text = this.textBox14.Text;
            currentInvoice2.Dw = text;
            if (currentInvoice2.Dw != text)
            {
                this.textBox14.Text = currentInvoice2.Dw;
                this.textBox14.SelectionStart = this.textBox14.Text.Length;
            }
        }

        /// <summary>
        /// Copies every editable field into currentInvoice2 in one pass, trimming surrounding
        /// whitespace on most fields, so the invoice holds the current values even when the change
        /// handlers were unbound. Unlike the handlers, it does not write stored values back into
        /// the controls, so a setter that changes a value leaves the control showing the typed
        /// text.
        /// </summary>
        private void ReadFormIntoInvoice()
        {
            currentInvoice2.Gfmc = this.CodeCombo.Text.Trim();
            currentInvoice2.Gfsh = this.NameCombo.Text.Trim();
            currentInvoice2.Sfzh_zzjgdm = this.NumberCombo.Text.Trim();

            currentInvoice2.Cllx = this.MultiCombo3.Text.Trim();
            currentInvoice2.Cpxh = this.InvoiceNoTextBox.Text.Trim();
            currentInvoice2.Cd = this.DateBox.Text.Trim();
            currentInvoice2.Hgzh = this.secondaryText.Text.Trim();
            currentInvoice2.Jkzmsh = this.remarkText.Text.Trim();
            currentInvoice2.Sjdh = this.textBox5.Text.Trim();
            currentInvoice2.Fdjhm = this.comboBox1.Text.Trim();
            currentInvoice2.Clsbdh_cjhm = this.amountText.Text.Trim();
            currentInvoice2.Sccjmc = this.AmountBox.Text;

            // The seller contact and bank fields are read back too, so edits made after
            // InitializeJdcInvoice replace the values taken from invoiceService.
            currentInvoice2.Dh = this.sellerPhoneText.Text.Trim();
            currentInvoice2.Dz = this.sellerAddressText.Text.Trim();
            currentInvoice2.Zh = this.sellerAccountText.Text.Trim();
            currentInvoice2.Khyh = this.sellerBankText.Text;

            currentInvoice2.Dw = this.textBox14.Text.Trim();
            currentInvoice2.Xcrs = this.quantityText.Text.Trim();
        }
    }
}
