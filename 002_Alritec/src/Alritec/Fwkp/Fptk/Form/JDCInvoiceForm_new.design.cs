/*
 * Moves invoice data between Invoice objects, public services, the local store and the form's
 * controls. Loading fetches an invoice reference through a public service and invoiceService, copies
 * it into currentInvoice2, then runs FillBuyerFields, FillSellerInfo and RefreshInvoiceView in
 * that order, so the controls show the filled object. The red-invoice handler builds a reversal
 * Invoice from the verify dialog's selection and replaces currentInvoice2 with it. ResetFormState
 * rebuilds currentInvoice2 but carries over code, number, date, tax authority, machine number and
 * version flag. Handlers that change combo text detach MultiCombo3's Leave handler first and reattach it
 * in finally, so their own edits don't run it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup.Login;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class JDCInvoiceForm_new : Alritec.Framework.Plugin.Core.Controls.DockForm
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleInvoiceLoad(object sender, EventArgs e)
		{
			// Detached so the text changes below don't run ComCL_leave; the finally block
			// reattaches it even after an early return or an exception.
			this.MultiCombo3.Leave -= new EventHandler(this.ComCL_leave);
			try
			{
				string text = ResourceStrings.StringTable.GetString(6014);
				object[] param = new object[2];
				param[0] = BusinessObject.Invoice.FPLX2Str(this.currentInvoice2.Fplx);
				param[1] = default(ZYFP_LX);
				// The service gets the invoice type string and a default ZYFP_LX. A usable reply
				// has exactly three items: item 1 becomes the code and item 2 the integer number
				// passed to GetInvoice.
				object[] array3 = ServiceFactory.InvokePubService(text, param);
				if (array3 != null && array3.Length == 3)
				{
					int num;
					// Item 0 must be non-empty and item 2 must parse as an int; otherwise nothing
					// is loaded and the form is left as it was.
					if (array3[0] != null && array3[0].ToString() != "" && array3[2] != null && int.TryParse(array3[2].ToString(), out num))
					{
						InvoiceInfo fpxx = this.invoiceService.QueryInvoice(this.currentInvoice2.Fplx, array3[1].ToString(), num);
						if (fpxx != null)
						{
							// An empty or null bmbbbh takes this path, which fills the parties
							// and, outside restricted mode, looks up matching records. A set value
							// takes the else path, which also splits goods fields and reloads the
							// rate items.
							if (fpxx.bmbbbh == "" || fpxx.bmbbbh == null)
							{
								this.currentInvoice2.DelSpxxAll();
								this.currentInvoice2.CopyFpxx(fpxx);
								// CopyFpxx runs first, so the copied Bmbbbh is always replaced by
								// GetMaxCodeVersion's result.
								this.currentInvoice2.Bmbbbh = this.GetMaxCodeVersion();
								// Restricted mode skips the status check and the record lookup;
								// only the parties and the view are refreshed.
								if (this.IsRestrictedMode())
								{
									this.FillBuyerFields(fpxx);
									this.FillSellerInfo();
									this.RefreshInvoiceView(false);
								}
								else
								{
									// A status code that differs from string-table entry 4794 is
									// shown to the user, and the form is reset to non-red,
									// abandoning the load.
									if (this.currentInvoice2.GetCode() != ResourceStrings.StringTable.GetString(4794))
									{
										MessageManager.ShowMsgBox(this.currentInvoice2.GetCode(), this.currentInvoice2.Params);
										this.ResetFormState(false);
										return;
									}
									this.FillBuyerFields(fpxx);
									this.FillSellerInfo();
									this.RefreshInvoiceView(false);
									// The selected rate text is saved here and written back to
									// RateCombo after the service path applies its data.
									string salesName = this.RateCombo.SelectedItem.ToString();
									IBaseDAO iBaseDAO = BaseDAOFactory.GetBaseDAOSQLite();
									Dictionary<string, object> dictionary = new Dictionary<string, object>();
									dictionary.Add(ResourceStrings.StringTable.GetString(2514), this.MultiCombo3.Text);
									dictionary.Add(ResourceStrings.StringTable.GetString(21628), this.InvoiceNoTextBox.Text);
									dictionary.Add(ResourceStrings.StringTable.GetString(21640), this.DateBox.Text);
									dictionary.Add(ResourceStrings.StringTable.GetString(21648), this.AmountBox.Text);
									// The local SQLite query is keyed on the MultiCombo3 text, invoice
									// number, date and amount exactly as they appear in the
									// controls.
									ArrayList arrayList = iBaseDAO.querySQL(ResourceStrings.StringTable.GetString(22298), dictionary);
									if (arrayList != null && arrayList.Count > 0)
									{
										List<object> list = new List<object>();
										// Each matching row appends ten values in a fixed order,
										// so ApplyInvoiceData gets one flat array; two rows give
										// twenty items.
										foreach (Dictionary<string, object> dictionary2 in arrayList)
										{
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(2514)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(21628)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(21640)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(21648)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(3844)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(3956)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(3968)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(22348)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(22356)].ToString());
											list.Add(dictionary2[ResourceStrings.StringTable.GetString(4028)].ToString());
										}
										object[] params2 = list.ToArray();
										this.ApplyInvoiceData(params2);
									}
									else
									{
										// With no local match, the four control values are joined
										// with string-table entry 22366 between them, as value,
										// separator, value, separator and so on, and sent to
										// another public service.
										string[] array4 = new string[7];
										array4[0] = this.MultiCombo3.Text;
										array4[1] = ResourceStrings.StringTable.GetString(22366);
										array4[2] = this.InvoiceNoTextBox.Text;
										array4[3] = ResourceStrings.StringTable.GetString(22366);
										array4[4] = this.DateBox.Text;
										array4[5] = ResourceStrings.StringTable.GetString(22366);
										array4[6] = this.AmountBox.Text;
										string text3 = string.Concat(array4);
										object[] array5 = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(21856), new object[]
										{
											text3
										});
										// A null reply clears MultiCombo3 and Cllx and resets the form
										// while keeping its current red state.
										if (array5 == null)
										{
											this.MultiCombo3.Text = "";
											this.currentInvoice2.Cllx = "";
											this.ResetFormState(this.currentInvoice2.IsRed);
										}
										else
										{
											this.ApplyInvoiceData(array5);
											this.RateCombo.Text = salesName;
										}
									}
								}
							}
							else
							{
								this.currentInvoice2.DelSpxxAll();
								this.currentInvoice2.CopyFpxx(fpxx);
								this.currentInvoice2.Bmbbbh = this.GetMaxCodeVersion();
								// Goods fields are split from the copied Skr, Zyspmc and Zyspsm
								// before the rate items are loaded.
								this.SplitGoodsFields(this.currentInvoice2.Skr, this.currentInvoice2.Zyspmc, this.currentInvoice2.Zyspsm);
								// When invoiceCode starts with string-table entry 4960, three form
								// fields are set from fixed string-table entries.
								if (this.invoiceCode.StartsWith(ResourceStrings.StringTable.GetString(4960)))
								{
									this.payeeSuffix = ResourceStrings.StringTable.GetString(6214);
									this.projectDescriptionDetail = ResourceStrings.StringTable.GetString(4916);
									this.payeeName = ResourceStrings.StringTable.GetString(3416);
								}
								this.LoadRateItems(false);
								if (this.currentInvoice2.GetCode() != ResourceStrings.StringTable.GetString(4794))
								{
									MessageManager.ShowMsgBox(this.currentInvoice2.GetCode(), this.currentInvoice2.Params);
									this.ResetFormState(false);
									return;
								}
								this.FillBuyerFields(fpxx);
								this.FillSellerInfo();
								this.RefreshInvoiceView(false);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageManager.ShowMsgBox(ex.Message);
				this.ResetFormState(false);
			}
			finally
			{
				this.MultiCombo3.Leave += new EventHandler(this.ComCL_leave);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillBuyerFields(InvoiceInfo invoiceInfo)
		{
			// The control is set to empty and then to the value. Reading the text back afterwards
			// detects when the control changed or refused the value.
			string text = invoiceInfo.gfmc.Trim();
			this.CodeCombo.Text = "";
			this.CodeCombo.Text = text;
			string text2 = invoiceInfo.dw.Trim();
			this.textBox14.Text = "";
			this.textBox14.Text = text2;
			string result = "";
			if (text != this.CodeCombo.Text)
			{
				result += ResourceStrings.StringTable.GetString(22378);
			}
			if (text2 != this.textBox14.Text)
			{
				result += ResourceStrings.StringTable.GetString(22396);
			}
			// Each mismatch appends a string-table fragment. The trailing comma is trimmed and all
			// mismatches are reported in one message.
			if (result != "")
			{
				result = result.TrimEnd(new char[] { ',' });
				string caption = ResourceStrings.StringTable.GetString(22406);
				MessageManager.ShowMsgBox(caption, new string[]
				{
					ResourceStrings.StringTable.GetString(22430),
					ResourceStrings.StringTable.GetString(22446),
					result
				});
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillSellerInfo()
		{
			// Seller name, tax code, tax authority and machine number all come from invoiceService.
			// With a null currentInvoice2 nothing is written.
			if (this.currentInvoice2 != null)
			{
				this.currentInvoice2.Xfmc = this.invoiceService.GetCorporation();
				this.currentInvoice2.Xfsh = this.invoiceService.GetTaxCode();
				string[] array = this.invoiceService.GetAllInvoiceTypes();
				// A null tax-authority array leaves the existing code and name; a non-null one
				// must hold at least two items.
				if (array != null)
				{
					this.currentInvoice2.Zgswjg_dm = array[0];
					this.currentInvoice2.Zgswjg_mc = array[1];
				}
				this.currentInvoice2.Jqbh = this.invoiceService.GetMachineCode();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshInvoiceView(bool isRed = false)
		{
			// Rate items for the given red state are loaded first. Code and number, seller data,
			// bound fields, the rate and the amount in words are then shown from currentInvoice2.
			this.LoadRateItems(isRed);
			this.ShowInvoiceCodeAndNumber();
			this.ShowSellerInfo();
			this.BindInvoiceToControls();
			this.ShowTaxRate();
			this.ShowAmountInWords();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckInvoiceAbolished(object sender, EventArgs e)
		{
			string text = ResourceStrings.StringTable.GetString(16414);
			object[] param = new object[4];
			param[0] = BusinessObject.Invoice.FPLX2Str(this.currentInvoice.fplx);
			param[1] = this.currentInvoice.fpdm;
			param[2] = this.currentInvoice.fphm;
			param[3] = 0;
			// Queries currentInvoice, not currentInvoice2, by type, code and number, with 0 as the
			// fourth argument; only the first reply item is read, as a boolean.
			object[] array5 = ServiceFactory.InvokePubService(text, param);
			if (array5 != null && array5.Length > 0 && array5[0] != null)
			{
				// True disables toolButton4 and writes entry 3416 into column 3 of the current
				// row; false re-enables it and writes entry 2720. A null or empty reply changes
				// nothing.
				if (Convert.ToBoolean(array5[0]))
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(16526));
					this.toolButton4.Enabled = false;
					this.invoiceRows[this.currentIndex][3] = ResourceStrings.StringTable.GetString(3416);
				}
				else
				{
					this.toolButton4.Enabled = true;
					this.invoiceRows[this.currentIndex][3] = ResourceStrings.StringTable.GetString(2720);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRedInvoiceClick(object sender, EventArgs e)
		{
			this.MultiCombo3.Leave -= new EventHandler(this.ComCL_leave);
			try
			{
				// toolButton5 works as a toggle: unchecked starts a red invoice, and checked ends
				// red mode and returns to normal input.
				if (!this.toolButton5.Checked)
				{
					this.toolButton5.Checked = true;
					using (InvoiceVerifyForm verifyForm = new InvoiceVerifyForm(InvoiceType2.JDCFP))
					if (verifyForm.ShowDialog() == DialogResult.OK)
					{
						this.ResetFormState(true);
						InvoiceInfo redValue = verifyForm.selectedInvoice;
						this.isAwaitingStart = false;
						// A null selection after OK builds no reversal; only the rate from
						// RateCombo is applied before the shared steps below.
						if (redValue != null)
						{
							// An original without bmbbbh leaves the red invoice's value empty and
							// sets isAwaitingStart.
							if (redValue.bmbbbh == null || redValue.bmbbbh == "")
							{
								this.currentInvoice2.Bmbbbh = "";
								this.isAwaitingStart = true;
							}
							else
							{
								this.currentInvoice2.Bmbbbh = redValue.bmbbbh;
							}
							// The rate result is checked only after goods fields and red rate
							// items are loaded. False shows the invoice's code and resets to
							// non-red.
							bool sLv = this.currentInvoice2.SetFpSLv(redValue.sLv);
							this.SplitGoodsFields(redValue.skr, redValue.zyspmc, redValue.zyspsm);
							this.LoadRateItems(true);
							if (!sLv)
							{
								MessageManager.ShowMsgBox(this.currentInvoice2.GetCode(), this.currentInvoice2.Params);
								this.ResetFormState(false);
								return;
							}
							this.ResetEditStyles();
							this.SetInputEnabled(false);
							this.invoiceCode2 = redValue.je;
							// Saved because currentInvoice2 is replaced by redInvoice below, and
							// the flag is copied back onto it.
							bool jdcVerNew = this.currentInvoice2.Jdc_ver_new;
							BusinessObject.Invoice.IsGfSqdFp_Static = false;
							// Bytes 0–31 of Invoice.TypeByte serve as the key and bytes 32–47 as
							// the IV for AES_Crypt.Encrypt. It encrypts a string-table prefix plus
							// the current time formatted by entry 1040, and the result is the
							// token for the Invoice constructor.
							byte[] typeByte = BusinessObject.Invoice.TypeByte;
							byte[] array = new byte[32];
							Array.Copy(typeByte, 0, array, 0, 32);
							byte[] array2 = new byte[16];
							Array.Copy(typeByte, 32, array2, 0, 16);
							byte[] token = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.GetString(3408) + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), array, array2);
							BusinessObject.Invoice invoice = new BusinessObject.Invoice(false, redValue, token, (string)null);
							BusinessObject.Invoice redInvoice = invoice.GetRedInvoice(false);
							// The message shows if no red invoice was produced or the code differs
							// from entry 4794. A red invoice produced with another code is still
							// used after the message.
							if (redInvoice == null || invoice.GetCode() != ResourceStrings.StringTable.GetString(4794))
							{
								MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
							}
							if (redInvoice == null)
							{
								return;
							}
							this.currentInvoice2 = redInvoice;
							// The red invoice takes code, number and date from the form labels,
							// the buyer name from the original, and seller data from invoiceService;
							// the original's rate is set again.
							this.currentInvoice2.Fpdm = this.label6.Text;
							this.currentInvoice2.Fphm = this.label5.Text;
							this.currentInvoice2.Kprq = this.label2.Text;
							this.currentInvoice2.Jdc_ver_new = jdcVerNew;
							this.currentInvoice2.Gfmc = invoice.Gfmc;
							this.FillSellerInfo();
							this.currentInvoice2.Kpr = redValue.kpr;
							this.currentInvoice2.SetFpSLv(redValue.sLv);
						}
						else
						{
							this.invoiceCode2 = string.Empty;
							this.currentInvoice2.SetFpSLv(this.invoiceHelper.GetSLValue(this.RateCombo.Text));
						}
						// On both the selected and the null paths, notes and the blue code and
						// number come from the verify dialog's invoiceCode and invoiceNumber.
						this.currentInvoice2.Bz = NotesUtil.GetRedInvNotes(verifyForm.invoiceCode, verifyForm.invoiceNumber);
						this.currentInvoice2.BlueFpdm = verifyForm.invoiceCode;
						this.currentInvoice2.BlueFphm = verifyForm.invoiceNumber;
						this.RefreshInvoiceView(true);
					}
					else
					{
						this.ResetFormState(false);
						this.SetInputEnabled(true);
					}
				}
				else
				{
					this.isAwaitingStart = false;
					// ResetFormState(false) also unchecks toolButton5, which ends red mode.
					this.ResetFormState(false);
					this.SetInputEnabled(true);
				}
			}
			catch (Exception ex)
			{
				MessageManager.ShowMsgBox(ex.Message);
				this.ResetFormState(false);
				this.SetInputEnabled(true);
			}
			finally
			{
				this.MultiCombo3.Leave += new EventHandler(this.ComCL_leave);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResetFormState(bool isRed)
		{
			// These values are saved before CreateInvoice and written back onto currentInvoice2
			// afterwards. Kpr is always reset to UserInfo.Yhmc.
			string kprq = this.currentInvoice2.Kprq;
			string fpdm = this.currentInvoice2.Fpdm;
			string fphm = this.currentInvoice2.Fphm;
			string zgswjg_dm = this.currentInvoice2.Zgswjg_dm;
			string zgswjg_mc = this.currentInvoice2.Zgswjg_mc;
			string jqbh = this.currentInvoice2.Jqbh;
			bool jdc_ver_new = this.currentInvoice2.Jdc_ver_new;
			this.CreateInvoice(isRed, this.currentInvoice2.Fplx);
			this.currentInvoice2.Fpdm = fpdm;
			this.currentInvoice2.Fphm = fphm;
			this.currentInvoice2.Jqbh = jqbh;
			this.currentInvoice2.Zgswjg_mc = zgswjg_mc;
			this.currentInvoice2.Zgswjg_dm = zgswjg_dm;
			this.currentInvoice2.Kprq = kprq;
			this.currentInvoice2.Kpr = UserInfo.Yhmc;
			this.currentInvoice2.Jdc_ver_new = jdc_ver_new;
			// Outside red mode, bank and account come from the seller text boxes, while address
			// and phone end up taken from invoiceService.
			if (!this.toolButton5.Checked)
			{
				this.currentInvoice2.Dz = this.sellerAddressText.Text;
				this.currentInvoice2.Dh = this.sellerPhoneText.Text;
				this.currentInvoice2.Khyh = this.sellerBankText.Text;
				this.currentInvoice2.Zh = this.sellerAccountText.Text;
				this.currentInvoice2.Dz = this.invoiceService.GetAddress();
				this.currentInvoice2.Dh = this.invoiceService.GetTelephone();
			}
			// The rate is read from RateCombo's current text before the combo becomes a drop-down
			// list and the inputs are cleared.
			this.currentInvoice2.SetFpSLv(this.invoiceHelper.GetSLValue(this.RateCombo.Text));
			this.RateCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.ClearInputFields();
			this.UpdateControlState();
			// toolButton5 follows the red state, and toolButton3 is disabled only while red.
			this.toolButton5.Checked = isRed;
			if (isRed)
			{
				this.toolButton3.Enabled = false;
			}
			else
			{
				this.toolButton3.Enabled = true;
			}
			// All four entry combos are set back to auto-complete list editing.
			this.CodeCombo.Edit = Alritec.Framework.Plugin.Core.Controls.EditStyle.AutoCompleteComboList;
			this.NameCombo.Edit = Alritec.Framework.Plugin.Core.Controls.EditStyle.AutoCompleteComboList;
			this.NumberCombo.Edit = Alritec.Framework.Plugin.Core.Controls.EditStyle.AutoCompleteComboList;
			this.MultiCombo3.Edit = Alritec.Framework.Plugin.Core.Controls.EditStyle.AutoCompleteComboList;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ClearInputFields()
		{
			// TextChanged handlers are unbound during the clear and bound again at the end, so
			// clearing each field doesn't run them.
			this.UnbindTextChanged();
			this.CodeCombo.Text = "";
			this.NameCombo.Text = "";
			this.NumberCombo.Text = "";
			this.MultiCombo3.Text = "";
			this.InvoiceNoTextBox.Text = "";
			this.DateBox.Text = "";
			this.secondaryText.Text = "";
			this.remarkText.Text = "";
			this.textBox5.Text = "";
			this.comboBox1.Text = "";
			this.amountText.Text = "";
			this.AmountBox.Text = "";
			this.sellerPhoneText.Text = "";
			this.sellerAccountText.Text = "";
			// The seller address is refilled from currentInvoice2.Dz instead of being cleared.
			this.sellerAddressText.Text = this.currentInvoice2.Dz;
			this.sellerBankText.Text = "";
			this.textBox14.Text = "";
			this.quantityText.Text = "";
			// The total is set from string-table entry 5008, and the amount in words is redrawn to
			// match.
			this.currentInvoice2.SetJshj(ResourceStrings.StringTable.GetString(5008));
			this.ShowAmountInWords();
			this.BindTextChanged();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTaxRateChanged(object sender, EventArgs e)
		{
			// With no selected item the change is ignored. A rate that SetFpSLv rejects shows the
			// invoice's code and leaves the amount in words and the rate item unapplied.
			if (this.RateCombo.SelectedItem != null)
			{
				bool sLv = this.currentInvoice2.SetFpSLv(this.invoiceHelper.GetSLValue(this.RateCombo.Text));
				if (!sLv)
				{
					MessageManager.ShowMsgBox(this.currentInvoice2.GetCode(), this.currentInvoice2.Params);
					return;
				}
				this.ShowAmountInWords();
				this.UpdateRateState(this.RateCombo.SelectedItem.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSaveBuyerInfoClick(object sender, EventArgs e)
		{
			this.SaveBuyerInfo(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveBuyerInfo(bool isUpdate)
		{
			object[] param = new object[]
			{
				this.CodeCombo.Text,
				this.NameCombo.Text,
				this.NumberCombo.Text
			};
			// Both services get the code, name and number combo texts; isUpdate only picks which
			// one is called, and the save button always passes false.
			if (isUpdate)
			{
				ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(22462), param);
				return;
			}
			ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(22530), param);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnVersionSetClick(object sender, EventArgs e)
		{
			JDCVersionSet jDCVersionSet = new JDCVersionSet("", "", JDCVersion.New);
			DialogResult dialogResult = jDCVersionSet.ShowDialog();
			if (dialogResult != DialogResult.OK)
			{
				return;
			}
			// Only an OK from the version dialog closes this form, with DialogResult.Ignore.
			base.DialogResult = DialogResult.Ignore;
			base.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnShowContextMenu(object sender, EventArgs e)
		{
			ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
			contextMenuStrip.Items.AddRange(new ToolStripItem[]
			{
				this.toolMenuItem3,
				this.toolMenuItem4,
				this.toolMenuItem5
			});
			// A new menu is built on each call and shown under toolDropDown2. Adding the items to
			// it moves them out of any strip that held them before.
			contextMenuStrip.Show(this, new Point(this.toolDropDown2.Bounds.X, this.toolDropDown2.Bounds.Bottom));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsRegistryValueInstalled(string value)
		{
			List<string> list = new List<string>();
			// Collects every value under the HKLM subkey named by entry 13194 and reports whether
			// the given string is among them. A missing key or a key with no values gives false.
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(ResourceStrings.StringTable.GetString(13194)))
			if (registryKey != null)
			{
				string[] valueNames = registryKey.GetValueNames();
				string[] array = valueNames;
				int num = 0;
				while (num < array.Length)
				{
					string name = array[num];
					string text = (string)registryKey.GetValue(name);
					list.Add(text);
					num++;
				}
			}
			if (list.Count <= 0)
			{
				return false;
			}
			if (list.IndexOf(value) == -1)
			{
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnReadVehicleCertClick(object sender, EventArgs e)
		{
			string compName = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(13256));
			// The component name read from property entry 13256 must be non-empty and listed in
			// the registry; otherwise the click does nothing.
			if (compName != null && compName.Length > 0 && this.IsRegistryValueInstalled(compName))
			{
				// A COM object is created from the CLSID in entry 22590, connected to the
				// component, and asked to show barcode info. Its Veh_Tmxx text is passed on with 1
				// as the second argument; the window variant passes 2.
				VCertificate.VehCert vehCert = (VCertificate.VehCert)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(ResourceStrings.StringTable.GetString(22590))));
				vehCert.Veh_Connect = compName;
				vehCert.ViewBarcodeInfo(ResourceStrings.StringTable.GetString(22666));
				string vehTmxx = vehCert.Veh_Tmxx;
				this.SetBuyerValue(vehTmxx, 1);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnReadVehicleCertByWindowClick(object sender, EventArgs e)
		{
			string compName = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(13256));
			if (compName != null && compName.Length > 0 && this.IsRegistryValueInstalled(compName))
			{
				// Same check and flow as the handler above, but through a different CLSID, a
				// window-based view and the BarcodeInfo property.
				VehCertI.VCertificateI vCertificateI = (VehCertI.VCertificateI)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(ResourceStrings.StringTable.GetString(22708))));
				vCertificateI.Connect = compName;
				vCertificateI.ViewBarcodeInfoByWindow();
				string barcodeInfo = vCertificateI.BarcodeInfo;
				this.SetBuyerValue(barcodeInfo, 2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOpenQiangSetDialog(object sender, EventArgs e)
		{
			QiangSet qiangSet = new QiangSet();
			// The dialog's result is not read, so the form does nothing after it closes.
			qiangSet.ShowDialog();
		}
	}
}
