/*
 * Resets the invoice form to a new invoice and writes a picked goods item into the line grid after
 * checking it. RefreshData builds a new Invoice in _fpxx and carries over the old Kprq, Fpdm, Fphm
 * and Jqbh. It seeds one default goods row, fills party, payee and reviewer fields from invoiceService
 * and the combos, then sets grid and button state for red or blue mode. When a goods name is
 * selected, _spmcBt_OnSelectValue either looks the item up through a public service and passes it
 * to CommitGoodsRow, or hands off to _SpmcOnSelectValue. CommitGoodsRow checks the item's
 * classification and tax rate, sets each field on _fpxx at the grid's current row, then has
 * UpdateColumnHeaders relabel two grid columns according to Hsjbz.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Startup.Login;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Fptk;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fptk.Common.Forms;
using log4net;
using Alritec.Framework.Plugin.Core.Crypto;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class InvoiceForm_JS : InvoiceForm
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshData(bool isRed)
		{
			CachedResult = null;
			// These four values are read before _fpxx is replaced, because the new Invoice starts
			// without them; they are written back once the default row is shown.
			string BYr = _fpxx.Kprq;
			string BYr2 = _fpxx.Fpdm;
			string BYr3 = _fpxx.Fphm;
			string BYr4 = _fpxx.Jqbh;
			byte[] array = BusinessObject.Invoice.TypeByte;
			// The AES key is bytes 0–31 of Invoice.TypeByte and the IV is bytes 32–47, so TypeByte
			// must hold at least 48 bytes or Array.Copy throws.
			byte[] array2 = new byte[32];
			Array.Copy(array, 0, array2, 0, 32);
			byte[] array3 = new byte[16];
			Array.Copy(array, 32, array3, 0, 16);
			// The plaintext ends with the current time, so each refresh passes a different
			// encrypted token to the Invoice constructor.
			byte[] sXCPYlw527 = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(ResourceStrings.StringTable.KKhhxK0eFw(3408) + DateTime.Now.ToString(ResourceStrings.StringTable.KKhhxK0eFw(1040))), array2, array3);
			// This flag is static and shared by all Invoice instances, so it is reset before the
			// constructor runs.
			BusinessObject.Invoice.IsGfSqdFp_Static = false;
			_fpxx = new BusinessObject.Invoice(isRed, false, true, _fpxx.Fplx, sXCPYlw527, PrintTemplate);
			_fpxx.Bmbbbh = getbmbbbh();
			_fpxx.SetZyfpLx(SpecialInvoiceKind);
			// The new invoice gets one goods row from the default Spsm and rate; the grid is
			// cleared and that row is shown as row 0.
			_fpxx.AddSpxx(_SetDefaultSpsm(), _SetDefaultSpsLv(), SpecialInvoiceKind);
			_DataGridView.Rows.Clear();
			_ShowDataGrid(_DataGridView, _fpxx.GetSpxx(0), 0);
			_fpxx.Fpdm = BYr2;
			_fpxx.Fphm = BYr3;
			_fpxx.Kprq = BYr;
			_fpxx.Kpr = UserInfo.Yhmc;
			_fpxx.Skr = PayeeCombo.Text;
			_fpxx.Fhr = ReviewerCombo.Text;
			_fpxx.Jqbh = BYr4;
			// FillPartyInfo runs before the buyer combos are copied, so in buyer mode the combo
			// text overwrites the Gf fields it has just set.
			FillPartyInfo();
			_fpxx.Gfmc = BuyerNameCombo.Text;
			_fpxx.Gfsh = BuyerTaxIdCombo.Text;
			_fpxx.Gfdzdh = BuyerAddressCombo.Text;
			_fpxx.Gfyhzh = BuyerBankCombo.Text;
			// Edit tracking is cleared so the fresh invoice starts unmodified.
			HasPendingEdit = false;
			PendingNote = string.Empty;
			IsHeaderChanged = false;
			LoadAllFields();
			// When invoiceService reports offline, the bank account and seller address lists are
			// refilled from its bank account and its address and phone.
			if (!invoiceService.IsOnline())
			{
				FillBankAccountList(invoiceService.GetBankAccount());
				FillSellerAddresses(invoiceService.GetAddressAndPhone());
			}
			_DataGridView.ReadOnly = false;
			_SetDataGridReadOnlyColumns(_DataGridView);
			_SetHzxx();
			_AddRowButton.Enabled = true;
			_DelRowButton.Enabled = true;
			RedInvoiceButton.Checked = isRed;
			// A red invoice hides _ZhekouButton and disables maPBbebs9F; _QingdanButton is hidden
			// in both branches.
			if (isRed)
			{
				_QingdanButton.Visible = false;
				_ZhekouButton.Visible = false;
				maPBbebs9F.Enabled = false;
			}
			else
			{
				_QingdanButton.Visible = false;
				_ZhekouButton.Visible = true;
				maPBbebs9F.Enabled = true;
				// RemoveEmptySlvItem runs only for a blue invoice outside buyer and read-only
				// modes.
				if (!IsBuyerMode && !IsReadOnlyMode)
				{
					RemoveEmptySlvItem();
				}
			}
			BuyerNameCombo.Edit = EditStyle.Editable;
			BuyerTaxIdCombo.Edit = EditStyle.Editable;
			BuyerAddressCombo.Edit = EditStyle.Editable;
			BuyerBankCombo.Edit = EditStyle.Editable;
		}

		/// <summary>
		/// In buyer mode the three invoiceService values go into the Gf fields, otherwise into the Xf
		/// fields. In the seller branch Xfdzdh is set only when invoiceService reports offline, leaving
		/// the new Invoice's value otherwise.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillPartyInfo()
		{
			string taxCode = invoiceService.GetTaxCode();
			string corporation = invoiceService.GetCorporation();
			string addressAndPhone = invoiceService.GetAddressAndPhone();
			if (IsBuyerMode)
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

		/// <summary>
		/// One service call supplies a name list, and the same single-column DataTable feeds both
		/// the payee and reviewer combos. Each combo's text is then restored from a stored
		/// property. A null service result leaves both combos unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadPayeeAndReviewerLists()
		{
			object[] array = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(10562), null);
			if (array == null)
			{
				return;
			}
			// Text-changed handlers are detached while the data source and text are set, so these
			// assignments don't fire them; they are reattached at the end.
			UnbindTextChangedHandlers();
			DataTable dataTable = new DataTable();
			DataColumn column = new DataColumn(ResourceStrings.StringTable.KKhhxK0eFw(2206));
			dataTable.Columns.Add(column);
			List<string> list = array[0] as List<string>;
			foreach (string value in list)
			{
				dataTable.Rows.Add(new object[1]
				{
					value
				});
			}
			string value2 = PropertyUtil.GetValue(ResourceStrings.StringTable.KKhhxK0eFw(9630), "");
			PayeeCombo.DataSource = dataTable;
			PayeeCombo.Text = value2;
			value2 = PropertyUtil.GetValue(ResourceStrings.StringTable.KKhhxK0eFw(9604), "");
			ReviewerCombo.DataSource = dataTable;
			ReviewerCombo.Text = value2;
			BindTextChangedHandlers();
		}

		/// <summary>
		/// With showOrclean true, the given grid always gets the same header pair. With false, its
		/// headers follow _fpxx.Hsjbz. In both cases the main grid and ListPanel.checkButton change
		/// only when Qdbz is set and ListPanel exists.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateColumnHeaders(CustomStyleDataGrid _DataGridView_qd, bool showOrclean)
		{
			if (showOrclean)
			{
				_DataGridView_qd.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3906)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(35968);
				_DataGridView_qd.Columns[ResourceStrings.StringTable.KKhhxK0eFw(10646)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(10654);
				// Removing the handler before adding it keeps exactly one subscription however
				// often this runs.
				_HsjbzButton.Click -= new EventHandler(base._hsjbzButton_Click);
				_HsjbzButton.Click += new EventHandler(base._hsjbzButton_Click);
				if (_fpxx.Qdbz && ListPanel != null)
				{
					_DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3906)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(35968);
					_DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(10646)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(10654);
					// The handler is detached while Checked is forced, so it does not fire, and
					// the button is then locked.
					ListPanel.checkButton.Click -= new EventHandler(base._hsjbzButton_Click);
					ListPanel.checkButton.Checked = true;
					ListPanel.checkButton.Enabled = false;
					ListPanel.checkButton.Click += new EventHandler(base._hsjbzButton_Click);
				}
				return;
			}
			if (_fpxx.Hsjbz)
			{
				_DataGridView_qd.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3906)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(35968);
				_DataGridView_qd.Columns[ResourceStrings.StringTable.KKhhxK0eFw(10646)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(35980);
			}
			else
			{
				_DataGridView_qd.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3906)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(10688);
				_DataGridView_qd.Columns[ResourceStrings.StringTable.KKhhxK0eFw(10646)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(10654);
			}
			if (!_fpxx.Qdbz || ListPanel == null)
			{
				return;
			}
			if (_fpxx.Hsjbz)
			{
				_DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3906)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(35968);
				_DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(10646)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(35980);
			}
			else
			{
				_DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3906)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(10688);
				_DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(10646)].HeaderText = ResourceStrings.StringTable.KKhhxK0eFw(10654);
			}
			// In the Hsjbz-driven branch the check button mirrors Hsjbz and stays clickable.
			ListPanel.checkButton.Enabled = true;
			ListPanel.checkButton.Checked = _fpxx.Hsjbz;
		}

		/// <summary>
		/// hpxx indices used are 0 Spbh, 1 Spmc, 3 rate, 4 Spsm, 5 Ggxh, 6 JLdw, 7 Dj, 8 price
		/// flag, 10 reject flag, 11 Flbm, 12 Xsyh and 15 Yhsm. A failed check shows a message and
		/// returns before the row is redrawn. Focus returns to the grid only on success, on null
		/// input, or on a record of 15 entries or fewer.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommitGoodsRow(CustomStyleDataGrid _DataGridView_qd, object[] hpxx)
		{
			if (hpxx != null)
			{
				// When the Flbm at index 11 starts with a table prefix, indices 3, 12, 13 and 15
				// are overwritten with fixed table values before any check.
				if (hpxx[11].ToString().StartsWith(ResourceStrings.StringTable.KKhhxK0eFw(4960)))
				{
					hpxx[3] = ResourceStrings.StringTable.KKhhxK0eFw(2720);
					hpxx[13] = hpxx[15] = ResourceStrings.StringTable.KKhhxK0eFw(4916);
					hpxx[12] = ResourceStrings.StringTable.KKhhxK0eFw(10724);
				}
			}
			// In isWM mode the classification and preference fields are blanked; the
			// classification checks below are skipped in this mode as well.
			if (isWM() && hpxx != null && hpxx.Length > 15)
			{
				hpxx[11] = "";
				hpxx[12] = "";
				hpxx[14] = "";
				hpxx[15] = "";
			}
			// The target row is the grid's current row at the moment the item was picked.
			int rowIndex = _DataGridView_qd.CurrentCell.RowIndex;
			bool flag = false;
			if (hpxx != null && hpxx.Length > 15)
			{
				if (hpxx[10].ToString().Trim() == ResourceStrings.StringTable.KKhhxK0eFw(10784))
				{
					string[] array = new string[1];
					array[0] = ResourceStrings.StringTable.KKhhxK0eFw(35992);
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(2776), array);
					return;
				}
				if (!isWM())
				{
					// If Xsyh holds the preferential value but Yhsm is empty, Update_SP must
					// succeed or the item is rejected.
					if (hpxx[12].ToString() == ResourceStrings.StringTable.KKhhxK0eFw(10724) && hpxx[15].ToString().Trim() == "" && !Update_SP(hpxx))
					{
						MessageBox.Show(ResourceStrings.StringTable.KKhhxK0eFw(10730));
						return;
					}
					// The service checks the Flbm. A first result that parses as false clears the
					// goods name box and rejects the item, while a null result lets the item
					// through.
					object[] array2 = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(11062), new object[2]
					{
						hpxx[11].ToString(),
						true
					});
					if (array2 != null)
					{
						if (!bool.Parse(array2[0].ToString()))
						{
							_spmcBt.Text = "";
							string[] array3 = new string[2]
							{
								ResourceStrings.StringTable.KKhhxK0eFw(10884),
								ResourceStrings.StringTable.KKhhxK0eFw(10952)
							};
							MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(10860), array3);
							return;
						}
					}
				}
				string text = hpxx[3].ToString();
				string text2 = hpxx[10].ToString();
				decimal.TryParse(text, out decimal result);
				string text3 = hpxx[11].ToString().Trim();
				// An Flbm shorter than 19 characters is right-padded with '0', e.g. "1010101"
				// becomes "1010101000000000000".
				if (!isWM() && text3.Length < 19)
				{
					text3 = text3.PadRight(19, '0');
				}
				string text4 = hpxx[12].ToString().Trim();
				string text5 = hpxx[15].ToString().Trim();
				string text6 = hpxx[14].ToString().Trim();
				_fpxx.SetSpbh(rowIndex, hpxx[0].ToString());
				flag = _fpxx.SetFlbm(rowIndex, text3);
				flag = _fpxx.SetYhsm(rowIndex, text5);
				comboBox_SLV.Items.Clear();
				comboBox_SLV.Items.AddRange(GetSlvList(_fpxx.Fplx));
				// Xsyh is normalised to one of two table values, depending on whether it equals
				// the preferential value.
				text4 = ((!(text4 == ResourceStrings.StringTable.KKhhxK0eFw(10724))) ? ResourceStrings.StringTable.KKhhxK0eFw(2720) : ResourceStrings.StringTable.KKhhxK0eFw(3416));
				flag = _fpxx.SetXsyh(rowIndex, text4);
				LoadSlvItems(rowIndex);
				bool flag2 = false;
				int num = 0;
				if (comboBox_SLV.Items != null)
				{
					// When Yhsm is one of two table values, a combo item must match it as text.
					// Otherwise each item goes through GetSL and is compared as a decimal with the
					// index 3 rate, so "0.13" matches "0.130". num ends as the index of the match.
					if (text5 == ResourceStrings.StringTable.KKhhxK0eFw(4908) || text5 == ResourceStrings.StringTable.KKhhxK0eFw(4916))
					{
						foreach (object item in comboBox_SLV.Items)
						{
							if (comboBox_SLV.Items[num].ToString() == text5)
							{
								flag2 = true;
								break;
							}
							num++;
						}
					}
					else
					{
						foreach (object item2 in comboBox_SLV.Items)
						{
							decimal.TryParse(GetSL(item2.ToString()), out decimal result2);
							if (decimal.Compare(result2, result) == 0)
							{
								flag2 = true;
								break;
							}
							num++;
						}
					}
				}
				// With no matching rate, the goods name and the row's Flbm are cleared before the
				// message is shown.
				if (!flag2)
				{
					_spmcBt.Text = "";
					_fpxx.SetFlbm(rowIndex, "");
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(11132));
					return;
				}
				comboBox_SLV.SelectedIndex = num;
				if (_fpxx.Fplx == InvoiceType2.JSFP && result.ToString() == ResourceStrings.StringTable.KKhhxK0eFw(2726) && text2 == ResourceStrings.StringTable.KKhhxK0eFw(10784))
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(10836));
					return;
				}
				string text7 = hpxx[1].ToString();
				// A blank name, or one equal to a table placeholder, is stored as empty.
				if (text7.Trim() == "" || text7.Trim() == ResourceStrings.StringTable.KKhhxK0eFw(2720))
				{
					text7 = "";
				}
				flag = _fpxx.SetSpmc(rowIndex, text7);
				// The keyed cell and SL are cleared before SetSLv, which is the first setter whose
				// failure stops the row.
				_DataGridView_qd.Rows[rowIndex].Cells[ResourceStrings.StringTable.KKhhxK0eFw(11156)].Value = "";
				_fpxx.SetSL(rowIndex, "");
				flag = _fpxx.SetSLv(rowIndex, hpxx[3].ToString());
				if (!flag)
				{
					MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
					return;
				}
				flag = _fpxx.SetSpsm(rowIndex, hpxx[4].ToString());
				flag = _fpxx.SetGgxh(rowIndex, hpxx[5].ToString());
				string text8 = hpxx[6].ToString();
				flag = _fpxx.SetJLdw(rowIndex, text8);
				bool hsjbz = _fpxx.Hsjbz;
				// Hsjbz is set true before SetDj and again before SetDjHsjbz, so the price at
				// index 7 is applied with Hsjbz on.
				_fpxx.Hsjbz = true;
				flag = _fpxx.SetDj(rowIndex, hpxx[7].ToString());
				_fpxx.Hsjbz = true;
				flag = _fpxx.SetDjHsjbz(rowIndex, hpxx[8].ToString() == ResourceStrings.StringTable.KKhhxK0eFw(10784));
				if (!flag)
				{
					MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
					return;
				}
				else
				{
					// On success the row is redrawn from _fpxx, and unless the form is read-only
					// the headers follow the Hsjbz value the row left behind.
					_ShowDataGrid(_DataGridView_qd, _fpxx.GetSpxx(rowIndex), rowIndex);
					if (!IsReadOnlyMode)
					{
						UpdateColumnHeaders(_DataGridView_qd, false);
					}
					_spmcBt.Text = text7;
				}
			}
			_DataGridView_qd.Focus();
		}

		/// <summary>
		/// Outside isWM, an empty entry under one key triggers a lookup by two other entries. A set
		/// value under a second key, with a third entry empty, triggers a lookup by the first entry
		/// instead. Both results reach CommitGoodsRow even when null, and every other selection
		/// goes to _SpmcOnSelectValue.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void _spmcBt_OnSelectValue(object sender, EventArgs e)
		{
			Dictionary<string, string> selectDict = _spmcBt.SelectDict;
			// The list grid is used when it exists, otherwise the main grid.
			CustomStyleDataGrid customStyleDataGrid = (_DataGridView_qd != null) ? _DataGridView_qd : _DataGridView;
			if (selectDict[ResourceStrings.StringTable.KKhhxK0eFw(3956)].ToString() == "" && !isWM())
			{
				object[] array = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4192), new object[4]
				{
					selectDict[ResourceStrings.StringTable.KKhhxK0eFw(2514)],
					"",
					selectDict[ResourceStrings.StringTable.KKhhxK0eFw(3844)],
					true
				});
				// A null lookup clears the name box; CommitGoodsRow then skips every check and
				// only refocuses the grid.
				if (array == null)
				{
					_spmcBt.Text = "";
				}
				CommitGoodsRow(customStyleDataGrid, array);
			}
			else if (selectDict[ResourceStrings.StringTable.KKhhxK0eFw(11164)].ToString() == ResourceStrings.StringTable.KKhhxK0eFw(4248) && selectDict[ResourceStrings.StringTable.KKhhxK0eFw(3860)].ToString() == "" && !isWM())
			{
				object[] array2 = ServiceFactory.InvokePubService(ResourceStrings.StringTable.KKhhxK0eFw(4192), new object[5]
				{
					"",
					"",
					"",
					"",
					selectDict[ResourceStrings.StringTable.KKhhxK0eFw(3956)].ToString()
				});
				if (array2 == null)
				{
					_spmcBt.Text = "";
				}
				CommitGoodsRow(customStyleDataGrid, array2);
			}
			else
			{
				_SpmcOnSelectValue(customStyleDataGrid, selectDict);
			}
		}
	}
}
