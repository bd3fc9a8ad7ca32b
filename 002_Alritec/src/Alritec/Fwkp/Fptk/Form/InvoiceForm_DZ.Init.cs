/*
 * Three constructors reset the same per-form fields and then, only if their gate passes, call
 * InitializeInvoice, which does all of the setup. The second constructor must set zyfpType,
 * isDetailMode and checkBuyerTaxId before that call, because InitializeInvoice and
 * GetInvoiceTypeLabel read them to choose the first goods line, the labels and which party gets
 * the company identity. InitializeInvoice sets initSucceeded to false when it stops early. A later
 * change of the business-type combo goes through ApplyBusinessTypeSelection, which commits
 * zyfpType only when the invoice accepts the kind.
 */
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup.Login;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Fptk.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
namespace Alritec.Fwkp.Fptk.Form
{
	public partial class InvoiceForm_DZ : InvoiceForm
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadCheckBoxFromProperty()
		{
			// The export item is checked whenever the stored setting differs from the default
			// passed here, so a missing setting leaves it unchecked.
			string value = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(2688), ResourceStrings.StringTable.GetString(2720));
			menuItemExport.Checked = (value != ResourceStrings.StringTable.GetString(2720));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnBusinessTypeChanged(object sender, EventArgs e)
		{
			// The selection is applied first, so the grid redraw below sees the updated kind.
			ApplyBusinessTypeSelection();
			base._ShowDataGridMxxx(base._DataGridView);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyBusinessTypeSelection()
		{
			if (cmbQDBZ.SelectedItem != null)
			{
				// Starts as YYDJ, so combo text that matches none of the four entries still asks
				// the invoice for YYDJ.
				ZYFP_LX selectedType = ZYFP_LX.YYDJ;
				string selectedText = cmbQDBZ.SelectedItem.ToString();
				if (selectedText == ResourceStrings.StringTable.GetString(1810))
				{
					selectedType = ZYFP_LX.YYDJ;
				}
				else if (selectedText == ResourceStrings.StringTable.GetString(1824))
				{
					selectedType = ZYFP_LX.SJGH;
				}
				else if (selectedText == ResourceStrings.StringTable.GetString(1846))
				{
					selectedType = ZYFP_LX.DYJD;
				}
				else if (selectedText == ResourceStrings.StringTable.GetString(1860))
				{
					selectedType = ZYFP_LX.FLYJD;
				}
				// The invoice decides whether the kind is allowed. If it refuses, zyfpType keeps
				// its previous value and the invoice's error code and parameters are shown
				// instead.
				bool flag = _fpxx.SetZyfpLx(selectedType);
				if (flag)
				{
					zyfpType = selectedType;
				}
				else
				{
					MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
				}
			}
		}

		/// <summary>
		/// Plain constructor with no permission checks; zyfpType keeps whatever value the field
		/// already holds.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal InvoiceForm_DZ(InvoiceType2 fplx, string fpdm, string fphm)
		{
			invoiceCode = string.Empty;
			// The archive folder is a fixed subfolder joined under a configured base path.
			archiveFolder = Path.Combine(PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(2846)), ResourceStrings.StringTable.GetString(2868));
			buyerName = string.Empty;
			dkNumber = string.Empty;
			Mouse_Location = default(Point);
			Can_print = false;
			gridLoaded = false;
			toolTip = new ToolTip();
			RedInvoiceCode = string.Empty;
			logger = LogUtil.GetLogger<InvoiceForm_DZ>();
			importFilePath = "";
			initSucceeded = true;
			fileTaxCode = "";
			configPath = "";
			configPassword = "";
			InitializeInvoice(fplx, fpdm, fphm);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal InvoiceForm_DZ(InvoiceType2 fplx, ZYFP_LX zyfplx, string fpdm, string fphm)
		{
			invoiceCode = string.Empty;
			archiveFolder = Path.Combine(PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(2846)), ResourceStrings.StringTable.GetString(2868));
			buyerName = string.Empty;
			dkNumber = string.Empty;
			Mouse_Location = default(Point);
			Can_print = false;
			gridLoaded = false;
			toolTip = new ToolTip();
			RedInvoiceCode = string.Empty;
			logger = LogUtil.GetLogger<InvoiceForm_DZ>();
			importFilePath = "";
			initSucceeded = true;
			fileTaxCode = "";
			configPath = "";
			configPassword = "";
			// Permission gate: each refused combination of invoice type and kind shows a message
			// and returns before InitializeInvoice, so the form gets no invoice. Combinations not
			// listed here pass straight through.
			if (fplx == InvoiceType2.ZYFP)
			{
				if (zyfplx == ZYFP_LX.ZYFP && !TaxCardInstance.QYLX.ISZYFP)
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(2882), ResourceStrings.StringTable.GetString(2906));
					return;
				}
				if (zyfplx == ZYFP_LX.YYDJ && !TaxCardInstance.QYLX.ISSNY)
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(2882), ResourceStrings.StringTable.GetString(2934));
					return;
				}
			}
			else if (fplx == InvoiceType2.DZFP)
			{
				if (zyfplx == ZYFP_LX.ZYFP && !TaxCardInstance.QYLX.ISPTFPDZ)
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(2976), ResourceStrings.StringTable.GetString(50262));
					return;
				}
				if (zyfplx == ZYFP_LX.NCP_XS && !TaxCardInstance.QYLX.ISNCPXS)
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(3028), ResourceStrings.StringTable.GetString(3052));
					return;
				}
				if (zyfplx == ZYFP_LX.NCP_SG && !TaxCardInstance.QYLX.ISNCPSG)
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(3080), ResourceStrings.StringTable.GetString(3104));
					return;
				}
			}
			// ZYFP with YYDJ turns on detail mode but records the kind as plain ZYFP. DZFP with
			// NCP_SG also sets checkBuyerTaxId, which later puts the company's own identity on the
			// buyer side and uses a fixed tax rate for the first line.
			if (fplx == InvoiceType2.ZYFP && zyfplx == ZYFP_LX.YYDJ)
			{
				isDetailMode = true;
				zyfpType = ZYFP_LX.ZYFP;
			}
			else if (fplx == InvoiceType2.DZFP && zyfplx == ZYFP_LX.NCP_SG)
			{
				checkBuyerTaxId = true;
				zyfpType = zyfplx;
			}
			else
			{
				zyfpType = zyfplx;
			}
			InitializeInvoice(fplx, fpdm, fphm);
			// Cleared again after InitializeInvoice, whatever that setup did to it.
			gridLoaded = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public InvoiceForm_DZ(InvoiceType2 fplx, string fpdm, string fphm, int flag, byte[] value)
		{
			invoiceCode = string.Empty;
			archiveFolder = Path.Combine(PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(2846)), ResourceStrings.StringTable.GetString(2868));
			buyerName = string.Empty;
			dkNumber = string.Empty;
			Mouse_Location = default(Point);
			Can_print = false;
			gridLoaded = false;
			toolTip = new ToolTip();
			RedInvoiceCode = string.Empty;
			logger = LogUtil.GetLogger<InvoiceForm_DZ>();
			importFilePath = "";
			initSucceeded = true;
			fileTaxCode = "";
			configPath = "";
			configPassword = "";
			// Only flag 1 can initialize; any other flag leaves the form without an invoice.
			if (flag == 1)
			{
				// Key and IV come from the Unicode bytes of a hash string built from a fixed
				// prefix plus code and number. Bytes 0–31 become the AES key and bytes 32–47 the
				// IV, so those bytes must number at least 48 or Array.Copy throws.
				string s = ResourceStrings.StringTable.GetString(50294) + fpdm + fphm;
				byte[] hash = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(s));
				byte[] key = new byte[32];
				Array.Copy(hash, 0, key, 0, 32);
				byte[] iv = new byte[16];
				Array.Copy(hash, 32, iv, 0, 16);
				byte[] decrypted = AES_Crypt.Decrypt(value, key, iv, null);
				// The decrypted payload must parse as a date and time, or DateTime.Parse throws
				// out of the constructor.
				DateTime t = DateTime.Parse(Encoding.Unicode.GetString(decrypted));
				DateTime now = DateTime.Now;
				// Accepts only a timestamp from the last second and not in the future. For
				// example, at 10:00:05.3 it accepts 10:00:04.3 through 10:00:05.3. Any other value
				// ends the constructor silently with no setup.
				if (t.CompareTo(now) <= 0 && t.CompareTo(now.AddSeconds(-1.0)) >= 0)
				{
					InitializeInvoice(fplx, fpdm, fphm);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeInvoice(InvoiceType2 fplx, string fpdm, string fphm)
		{
			// When this setting equals a particular value, a flag is turned on and passed to both
			// the Invoice constructor and the detail-mode goods line.
			string value = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(3386), ResourceStrings.StringTable.GetString(2720));
			invoiceType = fplx;
			// Invoice.TypeByte supplies the AES key (bytes 0–31) and IV (bytes 32–47), so it needs
			// at least 48 bytes. The encrypted prefix plus the current formatted time is passed to
			// the new Invoice.
			byte[] typeByte = BusinessObject.Invoice.TypeByte;
			byte[] key = new byte[32];
			Array.Copy(typeByte, 0, key, 0, 32);
			byte[] iv = new byte[16];
			Array.Copy(typeByte, 32, iv, 0, 16);
			byte[] initVector = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.GetString(3408) + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), key, iv);
			// This is a static property, so it is shared by every Invoice and is reset before each
			// construction.
			BusinessObject.Invoice.IsGfSqdFp_Static = false;
			_fpxx = new BusinessObject.Invoice(false, false, value.Equals(ResourceStrings.StringTable.GetString(3416)), fplx, initVector, null);
			_fpxx.Bmbbbh = getbmbbbh();
			// The NCP_SG and NCP_XS kinds are applied to the new invoice before the tax-rate lookup
			// and before the first goods line is added.
			if (fplx == InvoiceType2.DZFP && (zyfpType == ZYFP_LX.NCP_SG || zyfpType == ZYFP_LX.NCP_XS))
			{
				_fpxx.SetZyfpLx(zyfpType);
			}
			// An empty authorized tax rate stops setup: initSucceeded becomes false, and the
			// message text depends on whether fplx is DZFP.
			string sqSLv = _fpxx.GetSqSLv();
			if (string.IsNullOrEmpty(sqSLv))
			{
				initSucceeded = false;
				string text = ResourceStrings.StringTable.GetString(3422);
				if (fplx == InvoiceType2.DZFP)
				{
					text = ResourceStrings.StringTable.GetString(28232);
				}
				MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(3458), text);
				return;
			}
			InitializeFormControls();
			string defaultTaxRate = _SetDefaultSpsLv();
			int addResult;
			// Detail mode builds a full Spxx with the default rate. Otherwise the short AddSpxx
			// overload is used, with a fixed rate string replacing the default when
			// checkBuyerTaxId is set. A negative result means the line was refused, so the
			// invoice's code is shown and setup stops before labels and identities are filled.
			if (isDetailMode)
			{
				Spxx spxx = new Spxx("", _SetDefaultSpsm(), defaultTaxRate, "", ResourceStrings.StringTable.GetString(3644), "", value.Equals(ResourceStrings.StringTable.GetString(3416)), zyfpType);
				addResult = _fpxx.AddSpxx(spxx);
			}
			else
			{
				if (fplx == InvoiceType2.ZYFP)
				{
					// For ZYFP, an HYSY kind already on the invoice is adopted into zyfpType, so
					// the first goods line is added under it.
					ZYFP_LX zyfpLx = _fpxx.ZyfpLx;
					if (zyfpLx == ZYFP_LX.HYSY)
					{
						_fpxx.SetZyfpLx(zyfpLx);
						zyfpType = zyfpLx;
					}
				}
				addResult = ((!checkBuyerTaxId) ? _fpxx.AddSpxx(_SetDefaultSpsm(), defaultTaxRate, zyfpType) : _fpxx.AddSpxx(_SetDefaultSpsm(), ResourceStrings.StringTable.GetString(5008), zyfpType));
			}
			if (addResult < 0)
			{
				initSucceeded = false;
				MessageManager.ShowMsgBox(_fpxx.GetCode());
				return;
			}
			UpdateTitleAndCodeLabel(fpdm, fplx);
			base.Name = Text;
			btnDelete.Visible = false;
			btnCancel.Visible = false;
			btnClose.Visible = false;
			// Remembers the initially selected tax-rate item; it stays unchanged when the combo
			// has no items.
			if (comboBox_SLV.Items.Count > 0)
			{
				currentSlv = comboBox_SLV.SelectedItem;
			}
			if (isDetailMode)
			{
				btnPrint.Visible = false;
				base._QingdanButton.Visible = false;
				lblAmount.Visible = true;
				cmbQDBZ.Visible = true;
			}
			else
			{
				btnPrint.Visible = true;
				bool flag = TaxCardInstance.StateInfo.CompanyType != 0;
				if (fplx == InvoiceType2.ZYFP && flag)
				{
					base._QingdanButton.Visible = false;
				}
				else
				{
					base._QingdanButton.Visible = true;
				}
				base._QingdanButton.Visible = false;
				lblAmount.Visible = false;
				cmbQDBZ.Visible = false;
			}
			if (TaxCardInstance.QYLX.ISTDQY)
			{
				menuItemDelete.Visible = false;
			}
			else
			{
				menuItemDelete.Visible = true;
			}
			// When seller details can't be edited, the reset button is hidden; when they can, the
			// help dropdown is hidden instead.
			if (!invoiceService.IsOnline())
			{
				btnReset.Visible = false;
			}
			else
			{
				ddbHelp.Visible = false;
			}
			lblQuantity.Visible = false;
			// For DZFP, only NCP_SG and NCP_XS show the quantity label, each with its own text.
			if (fplx == InvoiceType2.DZFP)
			{
				if (zyfpType == ZYFP_LX.NCP_SG)
				{
					lblQuantity.Visible = true;
					lblQuantity.Text = ResourceStrings.StringTable.GetString(3650);
				}
				else if (zyfpType == ZYFP_LX.NCP_XS)
				{
					lblQuantity.Visible = true;
					lblQuantity.Text = ResourceStrings.StringTable.GetString(3658);
				}
			}
			// Must run before the payee and reviewer combos are read into _fpxx below.
			LoadPayeeAndReviewers();
			BindChangeHandlers();
			// The company identity goes to the buyer fields when checkBuyerTaxId is set and to the
			// seller fields otherwise. The telephone value is what fills the seller bank
			// options further down.
			string taxCode = invoiceService.GetTaxCode();
			string companyName = invoiceService.GetCorporation();
			string telephone = invoiceService.GetTelephone();
			string addressPhone = invoiceService.GetAddressAndPhone();
			string cardDate = invoiceService.GetCardDate();
			_fpxx.Fpdm = fpdm;
			_fpxx.Fphm = fphm;
			_fpxx.Kprq = cardDate;
			_fpxx.Kpr = UserInfo.Yhmc;
			_fpxx.Skr = payeeCombo.Text;
			_fpxx.Fhr = reviewerCombo.Text;
			_fpxx.Jqbh = invoiceService.GetMachineCode();
			if (checkBuyerTaxId)
			{
				_fpxx.Gfsh = taxCode;
				_fpxx.Gfmc = companyName;
				_fpxx.Gfdzdh = addressPhone;
			}
			else
			{
				_fpxx.Xfsh = taxCode;
				_fpxx.Xfmc = companyName;
				_fpxx.Xfdzdh = addressPhone;
			}
			LoadAllControls();
			// Editable seller details start blank; otherwise the bank and address combos get their
			// options from the company values.
			if (invoiceService.IsOnline())
			{
				cmbGFYHZH.Text = "";
				sellerBankCombo.Text = "";
			}
			else
			{
				LoadSellerBankOptions(telephone);
				LoadSellerAddressOptions(addressPhone);
			}
			_SetHsjxx(base._DataGridView, _fpxx.Hsjbz);
			// Puts the cursor on the last column of the first goods row. The guard matters because
			// an empty grid has no cell to select.
			if (base._DataGridView.Rows.Count > 0)
			{
				base._DataGridView.CurrentCell = base._DataGridView[base._DataGridView.ColumnCount - 1, 0];
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetInvoiceTypeLabel(InvoiceType2 fplx)
		{
			// Returns an empty string for types other than ZYFP and DZFP. For DZFP the label
			// depends on zyfpType, so zyfpType must already be set.
			string result = "";
			if (fplx == InvoiceType2.ZYFP)
			{
				result = ResourceStrings.StringTable.GetString(3422);
			}
			else if (fplx == InvoiceType2.DZFP)
			{
				if (zyfpType == ZYFP_LX.NCP_SG)
				{
					result = ResourceStrings.StringTable.GetString(50374);
				}
				else if (zyfpType == ZYFP_LX.NCP_XS)
				{
					result = ResourceStrings.StringTable.GetString(3776);
				}
				else
				{
					result = ResourceStrings.StringTable.GetString(28232);
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateTitleAndCodeLabel(string fpdm, InvoiceType2 fplx)
		{
			string text = invoiceService.FormatNumber(fpdm);
			string arg = GetInvoiceTypeLabel(fplx);
			// Detail-mode ZYFP uses a different title format; both formats take the type label as
			// argument 0.
			if (fplx == InvoiceType2.ZYFP && isDetailMode)
			{
				Text = string.Format(ResourceStrings.StringTable.GetString(3794), arg);
			}
			else
			{
				Text = string.Format(ResourceStrings.StringTable.GetString(3822), arg);
			}
			focusLabel.Text = text;
			if (invoiceType == InvoiceType2.ZYFP)
			{
				// The code label's offset left of the footer label depends on the invoice type and
				// on whether the region name has exactly three characters. For example, a
				// 3-character name on ZYFP sits 130 px left of lblFooter, and any other length 126
				// px.
				if (focusLabel.Text.Length == 3)
				{
					focusLabel.Location = new Point(lblFooter.Location.X - 130, focusLabel.Location.Y);
				}
				else
				{
					focusLabel.Location = new Point(lblFooter.Location.X - 126, focusLabel.Location.Y);
				}
				focusLabel.ForeColor = Color.Black;
			}
			else
			{
				if (focusLabel.Text.Length == 3)
				{
					focusLabel.Location = new Point(lblFooter.Location.X - 220, focusLabel.Location.Y);
				}
				else
				{
					focusLabel.Location = new Point(lblFooter.Location.X - 216, focusLabel.Location.Y);
				}
				focusLabel.ForeColor = Color.FromArgb(148, 72, 12);
			}
			// A two-character region name gets a separator string inserted between its characters
			// in the footer only; focusLabel keeps the original text.
			if (text.Length == 2)
			{
				text = text.Substring(0, 1) + ResourceStrings.StringTable.GetString(3836) + text.Substring(1);
			}
			lblFooter.Text = text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void _SetHsjxx(CustomStyleDataGrid dataGridView1, bool hsjbz)
		{
			// Base behaviour runs first. The toggle button then gets one image when hsjbz is true
			// and another when it is false, mirrored on the list form's button when the list grid
			// exists.
			base._SetHsjxx(dataGridView1, hsjbz);
			if (hsjbz)
			{
				base._HsjbzButton.Image = Resources.ImageResource12();
				if (base._DataGridView_qd != null)
				{
					listFillForm.checkButton.Image = Resources.ImageResource12();
				}
			}
			else
			{
				base._HsjbzButton.Image = Resources.ImageResource18();
				if (base._DataGridView_qd != null)
				{
					listFillForm.checkButton.Image = Resources.ImageResource18();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void _FormMain_UpdateUserNameEvent(string yhmc)
		{
			issuerLabel.Text = yhmc;
            // _fpxx is null when no invoice was set up, for example after a refused permission
            // gate.
            if (_fpxx != null)
            {
                _fpxx.Kpr = yhmc;
            }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void _InvoiceForm_KeyDown(object sender, KeyEventArgs e)
		{
			// Base key handling runs first. Enter on an empty buyer tax-id or buyer name combo
			// opens the buyer lookup with the empty text. Enter on an empty seller address combo
			// opens the seller lookup, but only while seller details are editable.
			base._InvoiceForm_KeyDown(sender, e);
			Keys keyCode = e.KeyCode;
			if (keyCode == Keys.Return && ((buyerTaxIdCombo.Focused || buyerNameCombo.Focused) && buyerTaxIdCombo.Focused && buyerTaxIdCombo.Text == ""))
			{
				_GfxxSelect(buyerTaxIdCombo.Text, 1);
			}
			if (keyCode != Keys.Return)
			{
				return;
			}
			if (buyerNameCombo.Focused)
			{
				if (buyerNameCombo.Text == "")
				{
					_GfxxSelect(buyerNameCombo.Text, 1);
				}
			}
			else if (invoiceService.IsOnline() && cmbGFYHZH.Focused && cmbGFYHZH.Text == "")
			{
				_XfxxSelect(cmbGFYHZH.Text, 1);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void _SpmcOnSelectValue(CustomStyleDataGrid dataGrid, Dictionary<string, string> value)
		{
			// Copies 16 entries from the selected goods dictionary into an array; the order of
			// keys here sets the array positions passed to ApplyGoodsRow. A missing key throws
			// KeyNotFoundException.
			ApplyGoodsRow(dataGrid, new object[16]
			{
				value[ResourceStrings.StringTable.GetString(3844)],
				value[ResourceStrings.StringTable.GetString(2514)],
				value[ResourceStrings.StringTable.GetString(3852)],
				value[ResourceStrings.StringTable.GetString(3860)],
				value[ResourceStrings.StringTable.GetString(3870)],
				value[ResourceStrings.StringTable.GetString(3882)],
				value[ResourceStrings.StringTable.GetString(3894)],
				value[ResourceStrings.StringTable.GetString(3906)],
				value[ResourceStrings.StringTable.GetString(3914)],
				value[ResourceStrings.StringTable.GetString(3928)],
				value[ResourceStrings.StringTable.GetString(3944)],
				value[ResourceStrings.StringTable.GetString(3956)],
				value[ResourceStrings.StringTable.GetString(3968)],
				value[ResourceStrings.StringTable.GetString(3980)],
				value[ResourceStrings.StringTable.GetString(4008)],
				value[ResourceStrings.StringTable.GetString(4028)]
			});
		}
	}
}
