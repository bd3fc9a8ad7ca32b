/*
 * Builds the value-added-tax invoice entry form and prepares its first invoice. Each constructor
 * first resets the form's state with InitializeFields. The second and third constructors also run
 * a gate, a tax-card capability check or a decrypted timestamp check, and call InitializeInvoice
 * only if it passes. InitializeInvoice creates the invoice object, adds a default item line,
 * copies the company's details into it, sets which controls are shown and binds the invoice to
 * them. The initSucceeded field records whether any step failed, and the special-invoice type
 * combo keeps the invoice's type in step through ValidateAndApplyZyfpType.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup.Login;
using log4net;
namespace Alritec.Fwkp.Fptk.Form
{
public partial class InvoiceForm_ZZS : InvoiceForm

{
		/// <summary>
		/// The menu item is unchecked only when the stored property equals the same string-table
		/// entry that is passed as its default; any other stored value checks it.
		/// </summary>
		private void LoadCheckedState() 

		{
			string text = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(0xA80), ResourceStrings.StringTable.GetString(0xAA0));
			this.autoUploadMenuItem.Checked = (text == ResourceStrings.StringTable.GetString(0xAA0)) ?

			  false : true;

		}
		/// <summary>
		/// The item grid is redrawn only when the new type was accepted, so a rejected choice
		/// leaves the grid as it was.
		/// </summary>
		private void OnZyfpTypeChanged(object sender, EventArgs e) 

		{
			if (this.ValidateAndApplyZyfpType()) {
				base._ShowDataGridMxxx(base._DataGridView);

			}

		}
		/// <summary>
		/// Returns false with no change when nothing is selected, when an item line's tax rate
		/// rules out the switch, or when the invoice refuses the new type. The handler is detached
		/// around every programmatic change to the combo, because setting SelectedItem or
		/// SelectedIndex raises SelectedIndexChanged and would call this method again.
		/// </summary>
		private bool ValidateAndApplyZyfpType() {
			if (this.zyfpTypeCombo.SelectedItem != null) {
				ZYFP_LX zyfpLx = ZYFP_LX.SNY;
				string text = this.zyfpTypeCombo.SelectedItem.ToString();
				List<Dictionary<InvoiceItemField, string>> list = this._fpxx.GetSpxxs();
				// Each item line is checked. The first line whose tax rate matches a blocked entry
				// clears the selection and stops the loop, so later lines are not checked.
				for (int i = 0; i < list.Count; i++) {
					if (list[i][InvoiceItemField.SLV] == ResourceStrings.StringTable.GetString(0xAA6) && this._fpxx.ZyfpLx == ZYFP_LX.HYSY) {
						this.zyfpTypeCombo.SelectedIndexChanged -= this.OnZyfpTypeChanged;
						this.zyfpTypeCombo.SelectedItem = null;
						MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xAB2));
						this.zyfpTypeCombo.SelectedIndexChanged += this.OnZyfpTypeChanged;
						return false;
					}

					if (list[i][InvoiceItemField.SLV] == ResourceStrings.StringTable.GetString(0xACA)) {
						this.zyfpTypeCombo.SelectedIndexChanged -= this.OnZyfpTypeChanged;
						this.zyfpTypeCombo.SelectedItem = null;
						MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xAD8), new string[] {
							ResourceStrings.StringTable.GetString(0xAF0)

						});
						this.zyfpTypeCombo.SelectedIndexChanged += this.OnZyfpTypeChanged;
						return false;
					}

				}

				// Maps the combo text to one of four types. Text that matches none of them keeps
				// the SNY default set above.
				if (text == ResourceStrings.StringTable.GetString(0x712)) {
					zyfpLx = ZYFP_LX.SNY;
				}

				else
					if (text == ResourceStrings.StringTable.GetString(0x720)) {
					zyfpLx = ZYFP_LX.SNY_DDZG;
				}

				 else
					if (text == ResourceStrings.StringTable.GetString(0x736)) {
					zyfpLx = ZYFP_LX.RLY;
				}

				 else
					if (text == ResourceStrings.StringTable.GetString(0x744)) {
					zyfpLx = ZYFP_LX.RLY_DDZG;
				}

				// On success the form's copy of the type follows the invoice's, so the two agree.
				bool flag = this._fpxx.SetZyfpLx(zyfpLx);
				if (flag) {
					this.currentZyfpLx = zyfpLx;
					return true;
				}

				else {
					MessageManager.ShowMsgBox(this._fpxx.GetCode(), this._fpxx.Params);
					// After a refusal the list is rebuilt and the invoice's current type is
					// reselected, so the combo does not show the rejected choice. If that type is
					// none of the four listed, no index is set and the combo stays empty.
					this.zyfpTypeCombo.Items.Clear();
					this.zyfpTypeCombo.Items.AddRange(new object[] {
						ResourceStrings.StringTable.GetString(0x712),
						ResourceStrings.StringTable.GetString(0x720),
						ResourceStrings.StringTable.GetString(0x736),
						ResourceStrings.StringTable.GetString(0x744)
					});
					this.zyfpTypeCombo.SelectedIndexChanged -= this.OnZyfpTypeChanged;
					if (this._fpxx.ZyfpLx == ZYFP_LX.SNY) {
						this.zyfpTypeCombo.SelectedIndex = 0;
					}

					else
						if (this._fpxx.ZyfpLx == ZYFP_LX.SNY_DDZG) {
						this.zyfpTypeCombo.SelectedIndex = 1;
					}

					else
						if (this._fpxx.ZyfpLx == ZYFP_LX.RLY) {
						this.zyfpTypeCombo.SelectedIndex = 2;
					}

					else
						if (this._fpxx.ZyfpLx == ZYFP_LX.RLY_DDZG) {
						this.zyfpTypeCombo.SelectedIndex = 3;
					}

					this.zyfpTypeCombo.SelectedIndexChanged += this.OnZyfpTypeChanged;
					return false;
				}

			}

			else return false;
		}
		/// <summary>
		/// Must run before anything else in each constructor, because the later steps use the
		/// logger and these flags. initSucceeded starts true here, and the gated constructors set
		/// it back to false until their checks pass.
		/// </summary>
		private void InitializeFields() {
			this.SelectedFilePath = string.Empty;
			this.ImportDirectory = Path.Combine(PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(0xB1E)), ResourceStrings.StringTable.GetString(0xB34));
			this.dkfpCode = string.Empty;
			this.buyerName = string.Empty;
			this.Mouse_Location = new Point();
			this.Can_print = false;
			this.hasSelectedFile = false;
			this.isReadOnly = false;
			this.firstSlvIsExempt = false;
			this.isUpdating = false;
			this.isDataLoaded = false;
			this.hintToolTip = new ToolTip();
			this.lastAmount = string.Empty;
			this.logger = LogUtil.GetLogger<InvoiceForm_ZZS>();
			this.sellerTaxNo = "";
			this.initSucceeded = true;
			this.expectedTaxCode = "";
			this.certificatePath = "";
			this.certificatePassword = "";
			this.selectedItems = new string[] {
				string.Empty
			};
		}

		#region 生成开票及打印窗体

		/// <summary>
		/// 生成开票及打印窗体
		/// </summary>
		/// <param name="fplx">发票类型</param>
		/// <param name="fpdm">发票代码</param>
		/// <param name="fphm">发票号码</param>
		
	  internal InvoiceForm_ZZS(InvoiceType2 fplx, string fpdm, string fphm)  

		{
			// No gate here: initSucceeded stays true unless InitializeInvoice clears it.
			InitializeFields();
			InitializeInvoice(fplx, fpdm, fphm);
		}


		/// <summary>
		/// 生成开票及打印窗体
		/// </summary>
		/// <param name="fplx">发票类型</param>
		/// <param name="zyfplx">专用发票类型</param>
		/// <param name="fpdm">发票代码</param>
		/// <param name="fphm">发票号码</param>
		
	  internal InvoiceForm_ZZS(InvoiceType2 fplx, ZYFP_LX zyfplx, string fpdm, string fphm) 

		{
			// Returning early from any capability check leaves initSucceeded false and no invoice
			// object created.
			InitializeFields();
			this.initSucceeded = false;
			if (fplx == InvoiceType2.ZYFP) {
				if (zyfplx == ZYFP_LX.ZYFP && !TaxCardInstance.QYLX.ISZYFP) {
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xB42), new string[] {
						ResourceStrings.StringTable.GetString(0xB5A)
					});
					return;
				}

				if (zyfplx == ZYFP_LX.SNY && !TaxCardInstance.QYLX.ISSNY) {
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xB42), new string[] {
						ResourceStrings.StringTable.GetString(0xB76)
					});
					return;
				}

			}

			else
				if (fplx == InvoiceType2.PTFP) {
				if (zyfplx == ZYFP_LX.ZYFP && !TaxCardInstance.QYLX.ISPTFP) {
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xBA0), new string[] {
						ResourceStrings.StringTable.GetString(0xBB8)
					});
					return;
				}

				if (zyfplx == ZYFP_LX.NCP_XS && !TaxCardInstance.QYLX.ISNCPXS) {
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xBD4), new string[] {
						ResourceStrings.StringTable.GetString(0xBEC)
					});
					return;
				}

				if (zyfplx == ZYFP_LX.NCP_SG && !TaxCardInstance.QYLX.ISNCPSG) {
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xC08), new string[] {
						ResourceStrings.StringTable.GetString(0xC20)
					});
					return;
				}

			}

			// For the ZYFP/SNY pair the form tracks ZYFP as its type and sets
			// clearUnitOnNameChange, which later picks the explicit item-line path and shows the
			// type combo. The NCP_SG pair sets isAllZeroRate instead, so the company's details go
			// into the buyer fields.
			if (fplx == InvoiceType2.ZYFP && zyfplx == ZYFP_LX.SNY) {
				this.clearUnitOnNameChange = true;
				this.currentZyfpLx = ZYFP_LX.ZYFP;
			}

			else
				if (fplx == InvoiceType2.PTFP && zyfplx == ZYFP_LX.NCP_SG) {
				this.isAllZeroRate = true;
				this.currentZyfpLx = zyfplx;
			}

			else {
				this.currentZyfpLx = zyfplx;
			}

			this.initSucceeded = true;
			this.logger.Info(ResourceStrings.StringTable.GetString(0xC36));
			InitializeInvoice(fplx, fpdm, fphm);
			this.logger.Info(ResourceStrings.StringTable.GetString(0xC90));
			// Cleared again after initialization, so binding the controls does not leave the form
			// marked as loaded.
			this.isDataLoaded = false;
		}
		#endregion

		#region 消息传递

		public InvoiceForm_ZZS(InvoiceType2 fplx, string fpdm, string fphm, int flag, byte[] value) 

		{
			// Any flag other than 1 builds an empty form with initSucceeded false.
			InitializeFields();
			this.initSucceeded = false;
			if (flag == 1) {
				string text = ResourceStrings.StringTable.GetString(0xCE8) + fpdm + fphm;
				// The hash string's Unicode bytes give a 32-byte key and, from offset 32, a
				// 16-byte IV. This needs at least 48 bytes, or Array.Copy throws.
				byte[] bytes = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(text));
				byte[] array = new byte[0x20];
				Array.Copy(bytes, 0, array, 0, 0x20);
				byte[] array2 = new byte[0x10];
				Array.Copy(bytes, 0x20, array2, 0, 0x10);
				byte[] bytes2 = AES_Crypt.Decrypt(value, array, array2, null);
				// If the decrypted text is not a date, DateTime.Parse throws out of the
				// constructor.
				DateTime t = DateTime.Parse(Encoding.Unicode.GetString(bytes2));
				DateTime now = DateTime.Now;
				// Accepts only a timestamp no later than now and at most one second old. For
				// example, with now at 10:00:00.500 it accepts 09:59:59.500 through 10:00:00.500.
				if (t.CompareTo(now) <= 0 && t.CompareTo(now.AddSeconds(-1.0)) >= 0) {
					this.initSucceeded = true;
					InitializeInvoice(fplx, fpdm, fphm);
				}

			}

		}
		#endregion

		#region 开票与打印控制

		/// <summary>
		/// 初始化发票
		/// </summary>
		/// <param name="fplx">发票类型</param>
		/// <param name="fpdm">发票代码</param>
		/// <param name="fphm">发票号码</param>
		private void InitializeInvoice(InvoiceType2 fplx, string fpdm, string fphm) 

		{
			// The same string-table entry is read here as the default value. The comparison with
			// 0xD58 is passed both to the invoice and to the explicit item line below.
			string text = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(0xD3A), ResourceStrings.StringTable.GetString(0xAA0));
			this.invoiceType = fplx;
			// The first 32 bytes of TypeByte are the key and the next 16 the IV, as in the message
			// constructor. The encrypted prefix and current time are passed to the invoice
			// constructor.
			byte[] typeByte = BusinessObject.Invoice.TypeByte;
			byte[] array = new byte[0x20];
			Array.Copy(typeByte, 0, array, 0, 0x20);
			byte[] array2 = new byte[0x10];
			Array.Copy(typeByte, 0x20, array2, 0, 0x10);
			byte[] bytes = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.GetString(0xD50) + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(0x410))), array, array2);
			// This static is reset before construction so the new invoice does not inherit a value
			// left by an earlier one.
			BusinessObject.Invoice.IsGfSqdFp_Static = false;
			this._fpxx = new BusinessObject.Invoice(false, false, text.Equals(ResourceStrings.StringTable.GetString(0xD58)), fplx, bytes, null);
			this._fpxx.Bmbbbh = this.getbmbbbh();
			// The farm-produce sale and purchase types are set here, before the tax-rate check and
			// the default item line.
			if (fplx == InvoiceType2.PTFP && (this.currentZyfpLx == ZYFP_LX.NCP_SG || this.currentZyfpLx == ZYFP_LX.NCP_XS)) {
				this._fpxx.SetZyfpLx(this.currentZyfpLx);
			}

			string sqSLv = this._fpxx.GetSqSLv();
			// With no tax rate set up, the form stops after a message that names the ZYFP or PTFP
			// kind, and initSucceeded is false.
			if (string.IsNullOrEmpty(sqSLv)) {
				this.initSucceeded = false;
				string text2 = ResourceStrings.StringTable.GetString(0xD5E);
				if (fplx == InvoiceType2.PTFP) {
					text2 = ResourceStrings.StringTable.GetString(0xD70);
				}

				MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(0xD82), new string[] {
					text2
				});
			}

			else {
				this.logger.Info(ResourceStrings.StringTable.GetString(0xD9A));
				// The controls are created before the default tax rate and item description are
				// read.
				this.InitializeControls();
				this.logger.Info(ResourceStrings.StringTable.GetString(0xDEC));
				int num = 0;
				string text3 = this._SetDefaultSpsLv();
				if (this.clearUnitOnNameChange) {
					Spxx spxx = new Spxx("", this._SetDefaultSpsm(), text3, "", ResourceStrings.StringTable.GetString(0xE3C), "", text.Equals(ResourceStrings.StringTable.GetString(0xD58)), this.currentZyfpLx);
					num = this._fpxx.AddSpxx(spxx);
				}

				else {
					if (fplx == InvoiceType2.ZYFP) {
						ZYFP_LX currentLx = this._fpxx.ZyfpLx;
						// A ZYFP invoice that already has the HYSY type re-applies it and copies
						// it to currentZyfpLx, so the later checks see HYSY.
						if (currentLx == ZYFP_LX.HYSY) {
							this._fpxx.SetZyfpLx(currentLx);
							this.currentZyfpLx = currentLx;
						}

					}

					num = this._fpxx.AddSpxx(this._SetDefaultSpsm(), text3, this.currentZyfpLx);
				}

				// A negative result from AddSpxx marks failure. The invoice's code is shown and
				// the form is not set up further.
				if (num < 0) {
					this.initSucceeded = false;
					MessageManager.ShowMsgBox(this._fpxx.GetCode());
				}

				else {
					this.UpdateFormHeader(fpdm, fplx);
					// Name is taken from Text after UpdateFormHeader sets the title.
					base.Name = this.Text;
					this.refreshButton.Visible = false;
					this.deleteButton.Visible = false;
					if (this.comboBox_SLV.Items.Count > 0) {
						this.cachedResult = this.comboBox_SLV.SelectedItem;
					}

					if (this.clearUnitOnNameChange) {
						this.comboBox_ZyfpSpLx.Visible = false;
						base._QingdanButton.Visible = false;
						this.dateLabel.Visible = true;
						this.zyfpTypeCombo.Visible = true;
					}

					else {
						this.comboBox_ZyfpSpLx.Visible = true;
						// The list button is hidden only for a ZYFP invoice when CompanyType is
						// not 0. Every other case shows it.
						bool flag = TaxCardInstance.StateInfo.CompanyType != 0;
						if (fplx == InvoiceType2.ZYFP && flag) {
							base._QingdanButton.Visible = false;
						}

						else {
							base._QingdanButton.Visible = true;
						}

						this.dateLabel.Visible = false;
						this.zyfpTypeCombo.Visible = false;
					}

					if (TaxCardInstance.QYLX.ISTDQY) {
						this.button5.Visible = false;
					}

					else {
						this.button5.Visible = true;
					}

					// Online mode hides the options drop-down, while offline mode hides the undo
					// button instead.
					if (invoiceService.IsOnline()) {
						this.optionsDropDown.Visible = false;
					}

					else {
						this.undoButton.Visible = false;
					}

					this.remarkLabel.Visible = false;
					if (fplx == InvoiceType2.PTFP) {
						if (this.currentZyfpLx == ZYFP_LX.NCP_SG) {
							this.remarkLabel.Visible = true;
							this.remarkLabel.Text = ResourceStrings.StringTable.GetString(0xE42);
						}

						else
							if (this.currentZyfpLx == ZYFP_LX.NCP_XS) {
							this.remarkLabel.Visible = true;
							this.remarkLabel.Text = ResourceStrings.StringTable.GetString(0xE4A);
						}

					}

					// Payee and reviewer options must load before their combo texts are copied
					// into Skr and Fhr below.
					this.LoadPayeeAndReviewerOptions();
					this.SubscribeTextChanged();
					string taxCode = invoiceService.GetTaxCode();
					string corporation = invoiceService.GetCorporation();
					string bankAccount = invoiceService.GetBankAccount();
					string addressAndPhone = invoiceService.GetAddressAndPhone();
					string kprq = invoiceService.GetCardDate();
					this._fpxx.Fpdm = fpdm;
					this._fpxx.Fphm = fphm;
					this._fpxx.Kprq = kprq;
					this._fpxx.Kpr = UserInfo.Yhmc;
					this._fpxx.Skr = this.payeeCombo.Text;
					this._fpxx.Fhr = this.reviewerCombo.Text;
					// For NCP_SG (isAllZeroRate) the company's own tax code, name and address go
					// into the buyer fields, and otherwise into the seller fields.
					if (this.isAllZeroRate) {
						this._fpxx.Gfsh = taxCode;
						this._fpxx.Gfmc = corporation;
						this._fpxx.Gfdzdh = addressAndPhone;
					}

					else {
						this._fpxx.Xfsh = taxCode;
						this._fpxx.Xfmc = corporation;
						this._fpxx.Xfdzdh = addressAndPhone;
					}

					this.logger.Info(ResourceStrings.StringTable.GetString(0xE58));
					// Binds after all invoice fields are filled, so the controls show the final
					// values.
					this.BindInvoiceToControls();
					this.logger.Info(ResourceStrings.StringTable.GetString(0xE58));
					if (invoiceService.IsOnline()) {
						this.ProductUnitAltCombo.Text = "";
						this.ProductQuantityAltCombo.Text = "";
					}

					else {
						this.LoadBankAccountOptions(bankAccount);
						this.LoadAddressOptions(addressAndPhone);
					}

					this._SetHsjxx(base._DataGridView, this._fpxx.Hsjbz);
					if (base._DataGridView.Rows.Count > 0) {
						// The first row's last column becomes the current cell.
						base._DataGridView.CurrentCell = base._DataGridView[base._DataGridView.ColumnCount - 1, 0];
					}

				}

			}

		}
		/// <summary>
		/// ZYFP always gets one fixed entry, and PTFP picks an entry by currentZyfpLx. Any other
		/// invoice type returns an empty string.
		/// </summary>
		private string GetInvoiceTypeText(InvoiceType2 fplx) {
			string text = "";
			if (fplx == InvoiceType2.ZYFP) {
				text = ResourceStrings.StringTable.GetString(0xD5E);
			}

			else
				if (fplx == InvoiceType2.PTFP) {
				if (this.currentZyfpLx == ZYFP_LX.NCP_SG) {
					text = ResourceStrings.StringTable.GetString(0xEB4);
				}

				else
					if (this.currentZyfpLx == ZYFP_LX.NCP_XS) {
					text = ResourceStrings.StringTable.GetString(0xEC0);
				}

				 else {
					text = ResourceStrings.StringTable.GetString(0xD70);
				}

			}

			return text;
		}
		/// <summary>
		/// 解析发票代码的含义，并在界面上显示
		/// </summary>
		/// <param name="fpdm">发票代码</param>
		/// <param name="fplx">发票类型</param>
		private void UpdateFormHeader(string fpdm, InvoiceType2 fplx) {
			string text = invoiceService.FormatNumber(fpdm);
			string text2 = this.GetInvoiceTypeText(fplx);
			if (fplx == InvoiceType2.ZYFP && this.clearUnitOnNameChange) {
				// ZYFP with the SNY pairing uses its own title format. Every other case uses the
				// general one.
				this.Text = string.Format(ResourceStrings.StringTable.GetString(0xED2), text2);
			}

			else {
				this.Text = string.Format(ResourceStrings.StringTable.GetString(0xEEE), text2);
			}

			this.focusLabel.Text = text;
			// The code label sits to the left of the footer label. Its offset depends on invoice
			// type and text length: 130 or 126 for ZYFP, 110 or 106 otherwise. For example, a
			// footer at X 600 with a 3-character ZYFP text puts it at X 470.
			if (this.invoiceType == InvoiceType2.ZYFP) {
				if (this.focusLabel.Text.Length == 3) {
					this.focusLabel.Location = new Point(this.footerLabel.Location.X - 130, this.focusLabel.Location.Y);
				}

				else {
					this.focusLabel.Location = new Point(this.footerLabel.Location.X - 126, this.focusLabel.Location.Y);
				}

				this.focusLabel.ForeColor = Color.Black;
			}

			else {
				if (this.focusLabel.Text.Length == 3) {
					this.focusLabel.Location = new Point(this.footerLabel.Location.X - 110, this.focusLabel.Location.Y);
				}

				else {
					this.focusLabel.Location = new Point(this.footerLabel.Location.X - 106, this.focusLabel.Location.Y);
				}

				this.focusLabel.ForeColor = Color.FromArgb(0x1C, 0x60, 0xCD);
			}

			// A two-character formatted number gets a string-table entry between its characters:
			// "AB" becomes "A", the entry, then "B". Other lengths are shown unchanged.
			if (text.Length == 2) {
				text = text.Substring(0, 1) + ResourceStrings.StringTable.GetString(0xEFC) + text.Substring(1);
			}

			this.footerLabel.Text = text;
		}
		#endregion
	}
}
