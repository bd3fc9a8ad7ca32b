using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class InvoiceForm_ZZS : InvoiceForm
	{
		private void FillPartyFields()
		{
			// Every Text write below sits between UnsubscribeTextChanged and SubscribeTextChanged,
			// so any new assignment should stay inside that pair.
			UnsubscribeTextChanged();
			if (isAllZeroRate)
			{
				ProductNameAltCombo.Text = _fpxx.Xfmc;
				ProductCategoryAltCombo.Text = _fpxx.Xfsh;
				ProductQuantityAltCombo.Text = _fpxx.Xfyhzh;
				ProductUnitAltCombo.Text = _fpxx.Xfdzdh;
				ProductQuantityCombo.Text = _fpxx.Gfyhzh;
			}
			else
			{
				ProductNameCombo.Text = _fpxx.Gfmc;
				ProductCategoryCombo.Text = _fpxx.Gfsh;
				ProductQuantityCombo.Text = _fpxx.Gfyhzh;
				ProductUnitCombo.Text = _fpxx.Gfdzdh;
				ProductQuantityAltCombo.Text = _fpxx.Xfyhzh;
				// When invoiceService reports offline, ProductUnitAltCombo keeps whatever it
				// already shows instead of taking Xfdzdh.
				if (invoiceService.IsOnline())
				{
					ProductUnitAltCombo.Text = _fpxx.Xfdzdh;
				}
			}
			payeeCombo.Text = _fpxx.Skr;
			reviewerCombo.Text = _fpxx.Fhr;
			remarkTextBox.Text = _fpxx.Bz;
			SubscribeTextChanged();
		}

		/// <summary>
		/// Copies every Gf* and Xf* field plus Skr, Fhr, Kpr and Bz to their controls
		/// unconditionally, unlike FillPartyFields, which depends on isAllZeroRate.
		/// </summary>
		private void BindInvoiceToControls()
		{
			UnsubscribeTextChanged();
			amountLabel.Text = _fpxx.Fpdm;
			invoiceNumberLabel.Text = _fpxx.Fphm;
			lbl_kprq.Text = _fpxx.Kprq;
			ProductCategoryCombo.Text = _fpxx.Gfsh;
			ProductNameCombo.Text = _fpxx.Gfmc;
			ProductUnitCombo.Text = _fpxx.Gfdzdh;
			ProductQuantityCombo.Text = _fpxx.Gfyhzh;
			ProductNameAltCombo.Text = _fpxx.Xfmc;
			ProductCategoryAltCombo.Text = _fpxx.Xfsh;
			ProductUnitAltCombo.Text = _fpxx.Xfdzdh;
			ProductQuantityAltCombo.Text = _fpxx.Xfyhzh;
			reviewerCombo.Text = _fpxx.Fhr;
			payeeCombo.Text = _fpxx.Skr;
			drawerLabel.Text = _fpxx.Kpr;
			remarkTextBox.Text = _fpxx.Bz;
			SubscribeTextChanged();
		}

		/// <summary>
		/// Splits the newline-separated text into one single-column row per entry, dropping blank
		/// lines, and selects the first row. A null argument leaves both the combo and _fpxx
		/// untouched.
		/// </summary>
		private void LoadBuyerBankAccounts(string taxcode)
		{
			if (taxcode != null)
			{
				string[] array = taxcode.Split(new string[1]
				{
					Environment.NewLine
				}, StringSplitOptions.RemoveEmptyEntries);
				DataTable dataTable = new DataTable();
				DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2676));
				dataTable.Columns.Add(column);
				for (int i = 0; i < array.Length; i++)
				{
					dataTable.Rows.Add(array[i]);
				}
				// An empty table leaves SelectedIndex unchanged, and whatever
				// ProductQuantityCombo.Text then holds is still copied into Gfyhzh.
				ProductQuantityCombo.DataSource = dataTable;
				if (dataTable.Rows.Count > 0)
				{
					ProductQuantityCombo.SelectedIndex = 0;
				}
				_fpxx.Gfyhzh = ProductQuantityCombo.Text;
			}
		}

		/// <summary>
		/// Works like LoadBuyerBankAccounts but preselects the entry equal to the saved preference.
		/// The target combo and _fpxx field depend on isAllZeroRate.
		/// </summary>
		private void LoadBankAccountOptions(string xfyhzh)
		{
			if (xfyhzh != null)
			{
				string value = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(10496), "");
				int num = -1;
				string[] array = xfyhzh.Split(new string[1]
				{
					Environment.NewLine
				}, StringSplitOptions.RemoveEmptyEntries);
				DataTable dataTable = new DataTable();
				DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2676));
				dataTable.Columns.Add(column);
				for (int i = 0; i < array.Length; i++)
				{
					dataTable.Rows.Add(array[i]);
					// A later equal entry overwrites num, so the last duplicate wins. For example,
					// "A\r\nB\r\nA" with the saved value "A" selects index 2. With no match, index
					// 0 is used.
					if (array[i].Equals(value))
					{
						num = i;
					}
				}
				if (isAllZeroRate)
				{
					ProductQuantityCombo.DataSource = dataTable;
					if (num >= 0)
					{
						ProductQuantityCombo.SelectedIndex = num;
					}
					else if (dataTable.Rows.Count > 0)
					{
						ProductQuantityCombo.SelectedIndex = 0;
					}
					_fpxx.Gfyhzh = ProductQuantityCombo.Text;
				}
				else
				{
					ProductQuantityAltCombo.DataSource = dataTable;
					if (num >= 0)
					{
						ProductQuantityAltCombo.SelectedIndex = num;
					}
					else if (dataTable.Rows.Count > 0)
					{
						ProductQuantityAltCombo.SelectedIndex = 0;
					}
					_fpxx.Xfyhzh = ProductQuantityAltCombo.Text;
				}
			}
		}

		private void LoadBuyerAddresses(string taxcode)
		{
			if (taxcode != null)
			{
				string[] array = taxcode.Split(new string[1]
				{
					Environment.NewLine
				}, StringSplitOptions.RemoveEmptyEntries);
				DataTable dataTable = new DataTable();
				DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2522));
				dataTable.Columns.Add(column);
				for (int i = 0; i < array.Length; i++)
				{
					dataTable.Rows.Add(array[i]);
				}
				ProductUnitCombo.DataSource = dataTable;
				if (dataTable.Rows.Count > 0)
				{
					ProductUnitCombo.SelectedIndex = 0;
				}
				_fpxx.Gfdzdh = ProductUnitCombo.Text;
			}
		}

		/// <summary>
		/// Same pattern as LoadBankAccountOptions, using a different preference key, the address
		/// column name and the ProductUnit* combos.
		/// </summary>
		private void LoadAddressOptions(string xfdzdh)
		{
			if (xfdzdh != null)
			{
				string value = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(10538), "");
				int num = -1;
				string[] array = xfdzdh.Split(new string[1]
				{
					Environment.NewLine
				}, StringSplitOptions.RemoveEmptyEntries);
				DataTable dataTable = new DataTable();
				DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2522));
				dataTable.Columns.Add(column);
				for (int i = 0; i < array.Length; i++)
				{
					dataTable.Rows.Add(array[i]);
					if (array[i].Equals(value))
					{
						num = i;
					}
				}
				if (isAllZeroRate)
				{
					ProductUnitCombo.DataSource = dataTable;
					if (num >= 0)
					{
						ProductUnitCombo.SelectedIndex = num;
					}
					else if (dataTable.Rows.Count > 0)
					{
						ProductUnitCombo.SelectedIndex = 0;
					}
					_fpxx.Gfdzdh = ProductUnitCombo.Text;
				}
				else
				{
					ProductUnitAltCombo.DataSource = dataTable;
					if (num >= 0)
					{
						ProductUnitAltCombo.SelectedIndex = num;
					}
					else if (dataTable.Rows.Count > 0)
					{
						ProductUnitAltCombo.SelectedIndex = 0;
					}
					_fpxx.Xfdzdh = ProductUnitAltCombo.Text;
				}
			}
		}

		private void ResetInvoiceForm(bool isSpecial)
		{
			cachedResult = null;
			string text = _fpxx.Kprq;
			string text2 = _fpxx.Fpdm;
			string text3 = _fpxx.Fphm;
			// The stored setting is compared below with another table string. The result is both
			// passed to the Invoice constructor and used for the _HsjbzButton check state, so the
			// two always agree.
			string value = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(3386), ResourceStrings.StringTable.GetString(2720));
			byte[] typeByte = BusinessObject.Invoice.TypeByte;
			// Bytes 0–31 of Invoice.TypeByte form the AES key and bytes 32–47 the second AES
			// argument. TypeByte must hold at least 48 bytes, or Array.Copy throws.
			byte[] array = new byte[32];
			Array.Copy(typeByte, 0, array, 0, 32);
			byte[] array2 = new byte[16];
			Array.Copy(typeByte, 32, array2, 0, 16);
			byte[] iv = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.GetString(3408) + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(1040))), array, array2);
			BusinessObject.Invoice.IsGfSqdFp_Static = false;
			// The old _fpxx is read for Fplx inside the constructor call, so the invoice type
			// carries over.
			_fpxx = new BusinessObject.Invoice(isSpecial, false, value.Equals(ResourceStrings.StringTable.GetString(3416)), _fpxx.Fplx, iv, null);
			_fpxx.Bmbbbh = getbmbbbh();
			InvoiceForm.qingdanflag = _fpxx.Qdbz;
			// SetZyfpLx runs before AddSpxx, which also receives currentZyfpLx. The single default
			// goods line is then drawn as grid row 0.
			_fpxx.SetZyfpLx(currentZyfpLx);
			_fpxx.AddSpxx(_SetDefaultSpsm(), _SetDefaultSpsLv(), currentZyfpLx);
			_DataGridView.Rows.Clear();
			_ShowDataGrid(_DataGridView, _fpxx.GetSpxx(0), 0);
			// These restore the code, number and date saved at the top, because the new Invoice
			// does not keep them.
			_fpxx.Fpdm = text2;
			_fpxx.Fphm = text3;
			_fpxx.Kprq = text;
			_fpxx.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
			_fpxx.Skr = payeeCombo.Text;
			_fpxx.Fhr = reviewerCombo.Text;
			ApplyPartyInfo();
			_ChaeButton.Enabled = true;
			_ChaeButton.Checked = false;
			_QingdanButton.Enabled = true;
			if (clearUnitOnNameChange)
			{
				ValidateAndApplyZyfpType();
			}
			// Control contents overwrite the Gf* values set so far, and in isAllZeroRate mode the
			// Xf* values too. This keeps _fpxx in step with what is already on screen before
			// BindInvoiceToControls.
			_fpxx.Gfmc = ProductNameCombo.Text;
			_fpxx.Gfsh = ProductCategoryCombo.Text;
			_fpxx.Gfdzdh = ProductUnitCombo.Text;
			_fpxx.Gfyhzh = ProductQuantityCombo.Text;
			if (isAllZeroRate)
			{
				dropDownButton.ToolTipText = ResourceStrings.StringTable.GetString(2586);
				_fpxx.Xfmc = ProductNameAltCombo.Text;
				_fpxx.Xfsh = ProductCategoryAltCombo.Text;
				_fpxx.Xfdzdh = ProductUnitAltCombo.Text;
				_fpxx.Xfyhzh = ProductQuantityAltCombo.Text;
			}
			isDataLoaded = false;
			lastAmount = string.Empty;
			hasSaved = false;
			BindInvoiceToControls();
			// Offline only: the provider's values become option lists, and the chosen entries are
			// written back into Xf* or Gf* fields depending on isAllZeroRate.
			if (!invoiceService.IsOnline())
			{
				LoadBankAccountOptions(invoiceService.GetBankAccount());
				LoadAddressOptions(invoiceService.GetAddressAndPhone());
			}
			_DataGridView.ReadOnly = false;
			_SetDataGridReadOnlyColumns(_DataGridView);
			_SetHzxx();
			_AddRowButton.Enabled = true;
			_DelRowButton.Enabled = true;
			RedInvoiceButton.Checked = isSpecial;
			// Special invoices hide the list and discount buttons and disable syncGfxxButton.
			// Normal invoices show them, except that the list button stays hidden for ZYFP when
			// CompanyType is non-zero.
			if (isSpecial)
			{
				_QingdanButton.Visible = false;
				_ZhekouButton.Visible = false;
				syncGfxxButton.Enabled = false;
				if (!isAllZeroRate && !clearUnitOnNameChange)
				{
					AddSlvItem();
				}
			}
			else
			{
				if (TaxCardInstance.StateInfo.CompanyType != 0 && _fpxx.Fplx == InvoiceType2.ZYFP)
				{
					_QingdanButton.Visible = false;
				}
				else
				{
					_QingdanButton.Visible = true;
				}
				_ZhekouButton.Visible = true;
				syncGfxxButton.Enabled = true;
				if (!isAllZeroRate && !clearUnitOnNameChange)
				{
					RemoveEmptySlvItem();
				}
			}
			_HsjbzButton.Enabled = true;
			_HsjbzButton.Checked = value.Equals(ResourceStrings.StringTable.GetString(3416));
			// Only the controls of the side in use get the SYSBTN edit style.
			if (isAllZeroRate)
			{
				ProductNameAltCombo.Edit = EditStyle.SYSBTN;
				ProductCategoryAltCombo.Edit = EditStyle.SYSBTN;
				ProductUnitAltCombo.Edit = EditStyle.SYSBTN;
				ProductQuantityAltCombo.Edit = EditStyle.SYSBTN;
			}
			else
			{
				ProductNameCombo.Edit = EditStyle.SYSBTN;
				ProductCategoryCombo.Edit = EditStyle.SYSBTN;
				ProductUnitCombo.Edit = EditStyle.SYSBTN;
				ProductQuantityCombo.Edit = EditStyle.SYSBTN;
			}
		}

		/// <summary>
		/// Writes provider values into _fpxx only, not the controls. In isAllZeroRate mode they go
		/// to the Gf* fields, otherwise to the Xf* fields, where Xfdzdh is set only when offline.
		/// </summary>
		private void ApplyPartyInfo()
		{
			string taxCode = invoiceService.GetTaxCode();
			string corporation = invoiceService.GetCorporation();
			string addressAndPhone = invoiceService.GetAddressAndPhone();
			if (isAllZeroRate)
			{
				_fpxx.Gfsh = taxCode;
				_fpxx.Gfmc = corporation;
				_fpxx.Gfdzdh = addressAndPhone;
			}
			else
			{
				_fpxx.Xfsh = taxCode;
				_fpxx.Xfmc = corporation;
				if (!invoiceService.IsOnline())
				{
					_fpxx.Xfdzdh = addressAndPhone;
				}
			}
		}

		private void LoadPayeeAndReviewerOptions()
		{
			// A null result leaves both combos and their texts unchanged. Otherwise element 0 is
			// read as the list of names.
			object[] array = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(10562), null);
			if (array != null)
			{
				UnsubscribeTextChanged();
				DataTable dataTable = new DataTable();
				DataColumn column = new DataColumn(ResourceStrings.StringTable.GetString(2206));
				dataTable.Columns.Add(column);
				List<string> list = array[0] as List<string>;
				foreach (string item in list)
				{
					dataTable.Rows.Add(item);
				}
				string value = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(9630), "");
				// Both combos bind the same DataTable instance. Each combo's Text is set after
				// binding so that it shows its own saved preference.
				payeeCombo.DataSource = dataTable;
				payeeCombo.Text = value;
				value = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(9604), "");
				reviewerCombo.DataSource = dataTable;
				reviewerCombo.Text = value;
				SubscribeTextChanged();
			}
		}

		/// <summary>
		/// When isHsjbz is true, the price headers are fixed and the toggle is checked and locked.
		/// Otherwise the headers and the toggle follow _fpxx.Hsjbz. With a list (Qdbz) and
		/// listFillPanel present, the form grid _DataGridView and the panel's checkButton are
		/// updated too.
		/// </summary>
		private void UpdateGridHeaders(CustomStyleDataGrid _dataGridView, bool isHsjbz)
		{
			if (isHsjbz)
			{
				((DataGridView)_dataGridView).Columns[ResourceStrings.StringTable.GetString(3906)].HeaderText = ResourceStrings.StringTable.GetString(10630);
				((DataGridView)_dataGridView).Columns[ResourceStrings.StringTable.GetString(10646)].HeaderText = ResourceStrings.StringTable.GetString(10654);
				// Removing and then re-adding the handler around the state change leaves exactly
				// one subscription if there was one before.
				_HsjbzButton.Click -= _hsjbzButton_Click;
				_HsjbzButton.Checked = true;
				_HsjbzButton.Enabled = false;
				_HsjbzButton.Click += _hsjbzButton_Click;
				if (_fpxx.Qdbz && listFillPanel != null)
				{
					((DataGridView)_DataGridView).Columns[ResourceStrings.StringTable.GetString(3906)].HeaderText = ResourceStrings.StringTable.GetString(10630);
					((DataGridView)_DataGridView).Columns[ResourceStrings.StringTable.GetString(10646)].HeaderText = ResourceStrings.StringTable.GetString(10654);
					listFillPanel.checkButton.Click -= _hsjbzButton_Click;
					listFillPanel.checkButton.Checked = true;
					listFillPanel.checkButton.Enabled = false;
					listFillPanel.checkButton.Click += _hsjbzButton_Click;
				}
				return;
			}
			// Each Hsjbz state gives its own pair of header texts for the columns named by entries
			// 3906 and 10646.
			if (_fpxx.Hsjbz)
			{
				((DataGridView)_dataGridView).Columns[ResourceStrings.StringTable.GetString(3906)].HeaderText = ResourceStrings.StringTable.GetString(10630);
				((DataGridView)_dataGridView).Columns[ResourceStrings.StringTable.GetString(10646)].HeaderText = ResourceStrings.StringTable.GetString(10672);
			}
			else
			{
				((DataGridView)_dataGridView).Columns[ResourceStrings.StringTable.GetString(3906)].HeaderText = ResourceStrings.StringTable.GetString(10688);
				((DataGridView)_dataGridView).Columns[ResourceStrings.StringTable.GetString(10646)].HeaderText = ResourceStrings.StringTable.GetString(10654);
			}
			// Unlike the forced branch, the toggle stays enabled here, so the user can switch it.
			_HsjbzButton.Enabled = true;
			_HsjbzButton.Checked = _fpxx.Hsjbz;
			if (_fpxx.Qdbz && listFillPanel != null)
			{
				if (_fpxx.Hsjbz)
				{
					((DataGridView)_DataGridView).Columns[ResourceStrings.StringTable.GetString(3906)].HeaderText = ResourceStrings.StringTable.GetString(10630);
					((DataGridView)_DataGridView).Columns[ResourceStrings.StringTable.GetString(10646)].HeaderText = ResourceStrings.StringTable.GetString(10672);
				}
				else
				{
					((DataGridView)_DataGridView).Columns[ResourceStrings.StringTable.GetString(3906)].HeaderText = ResourceStrings.StringTable.GetString(10688);
					((DataGridView)_DataGridView).Columns[ResourceStrings.StringTable.GetString(10646)].HeaderText = ResourceStrings.StringTable.GetString(10654);
				}
				listFillPanel.checkButton.Enabled = true;
				listFillPanel.checkButton.Checked = _fpxx.Hsjbz;
			}
		}
	}
}
