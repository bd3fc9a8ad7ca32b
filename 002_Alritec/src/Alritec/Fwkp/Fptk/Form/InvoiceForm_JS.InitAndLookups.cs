/*
 * Provides the invoice-issuing form for a tax-control device, built on the shared invoice form.
 * Both constructors reset the same fields and then call InitializeInvoice only if a gate passes.
 * One gate checks that the device supports the requested invoice kind; the other checks that a
 * decrypted timestamp is less than a second old. InitializeInvoice creates the Invoice object
 * (_fpxx), adds a first goods line at the default tax rate, and fills seller, payee and reviewer
 * fields. The overrides then route goods, buyer and seller lookups through named services into the
 * grid, combos and _fpxx. CachedResult holds the last accepted tax rate so that a rejected change
 * can be undone.
 */
namespace Alritec.Fwkp.Fptk.Form
{
	public partial class InvoiceForm_JS : Alritec.Fwkp.Fptk.Common.Forms.InvoiceForm
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal InvoiceForm_JS(Alritec.Fwkp.BusinessObject.InvoiceType2 fplx, Alritec.Fwkp.BusinessObject.ZYFP_LX zyfplx, string fpdm, string fphm)
		{
			// Both constructors set these fields before anything else. This leaves the form in a
			// known state even when a gate below fails and InitializeInvoice is never called; in
			// that case _fpxx stays null.
			Mouse_Location = default(System.Drawing.Point);
			Can_print = false;
			HasPendingEdit = false;
			toolTip = new System.Windows.Forms.ToolTip();
			PendingNote = string.Empty;
			ExecutablePath = "";
			log = Alritec.Framework.Plugin.Core.Util.LogUtil.GetLogger<InvoiceForm_JS>();
			customerName = "";
			initSuccess = true;
			taxNumber = "";
			buyerName = "";
			sellerName = "";
			// Each unsupported invoice kind only shows a message and returns without initializing.
			// SpecialInvoiceKind is set only on the supported path, so InitializeInvoice always
			// sees it.
			if (zyfplx == Alritec.Fwkp.BusinessObject.ZYFP_LX.BSZG && !TaxCardInstance.QYLX.ISPTFPJSP)
			{
				Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-271346", new string[1]
				{
					"开票机将以税控开票主界面打开，您可以通过开票机和税控框架的相应功能操作进行报税。"
				});
			}
			else if (zyfplx == Alritec.Fwkp.BusinessObject.ZYFP_LX.NCP_XS && !TaxCardInstance.QYLX.ISNCPXS)
			{
				Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-271346", new string[1]
				{
					"企业税控设备暂不支持农产品销售发票开票。"
				});
			}
			else if (zyfplx == Alritec.Fwkp.BusinessObject.ZYFP_LX.NCP_SG && !TaxCardInstance.QYLX.ISNCPSG)
			{
				Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-271346", new string[1]
				{
					"企业税控设备暂不支持农产品收购发票开票。"
				});
			}
			else
			{
				SpecialInvoiceKind = zyfplx;
				InitializeInvoice(fplx, fpdm, fphm);
				// Cleared again after initialization, so the form always starts with no pending
				// edit, whatever the initialization set.
				HasPendingEdit = false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public InvoiceForm_JS(Alritec.Fwkp.BusinessObject.InvoiceType2 fplx, string fpdm, string fphm, int flag, byte[] value)
		{
			Mouse_Location = default(System.Drawing.Point);
			Can_print = false;
			HasPendingEdit = false;
			toolTip = new System.Windows.Forms.ToolTip();
			PendingNote = string.Empty;
			ExecutablePath = "";
			log = Alritec.Framework.Plugin.Core.Util.LogUtil.GetLogger<InvoiceForm_JS>();
			customerName = "";
			initSuccess = true;
			taxNumber = "";
			buyerName = "";
			sellerName = "";
			// Only flag 1 runs the token check. Any other flag value leaves the form
			// uninitialized.
			if (flag == 1)
			{
				// The decryption key depends on the invoice code and number, so a token made for
				// one invoice does not decrypt for another.
				string s = "SALT_PLACEHOLDER" + fpdm + fphm;
				byte[] key = System.Text.Encoding.Unicode.GetBytes(Alritec.Framework.Plugin.Core.Crypto.MD5_Crypt.GetHashStr(s));
				byte[] array = new byte[32];
				// The first 32 bytes of the Unicode-encoded hash string become the AES key and the
				// next 16 become the IV. The encoded string must therefore be at least 48 bytes,
				// i.e. 24 characters.
				System.Array.Copy(key, 0, array, 0, 32);
				byte[] array2 = new byte[16];
				System.Array.Copy(key, 32, array2, 0, 16);
				byte[] bytes = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Decrypt(value, array, array2, null);
				System.DateTime t = System.DateTime.Parse(System.Text.Encoding.Unicode.GetString(bytes));
				System.DateTime now = System.DateTime.Now;
				// The token is accepted only if its time lies in the last second, up to now.
				// Example: if now is 10:00:00.500, any t from 09:59:59.500 to 10:00:00.500
				// initializes the form. A t in the future or older than one second leaves the form
				// uninitialized.
				if (t.CompareTo(now) <= 0 && t.CompareTo(now.AddSeconds(-1.0)) >= 0)
				{
					InitializeInvoice(fplx, fpdm, fphm);
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void InitializeInvoice(Alritec.Fwkp.BusinessObject.InvoiceType2 fplx, string fpdm, string fphm)
		{
			invoiceType = fplx;
			// The key and IV are sliced from Invoice.TypeByte the same way as in the token check:
			// 32 key bytes, then 16 IV bytes.
			byte[] typeByte = Alritec.Fwkp.BusinessObject.Invoice.TypeByte;
			byte[] array = new byte[32];
			System.Array.Copy(typeByte, 0, array, 0, 32);
			byte[] array2 = new byte[16];
			System.Array.Copy(typeByte, 32, array2, 0, 16);
			// The Invoice constructor receives an encrypted value: a fixed prefix plus the current
			// time at second precision.
			byte[] value = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(string.Concat("TOKEN_PREFIX_PLACEHOLDER,", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))), array, array2);
			Alritec.Fwkp.BusinessObject.Invoice.IsGfSqdFp_Static = false;
			_fpxx = new Alritec.Fwkp.BusinessObject.Invoice(false, false, true, fplx, value, PrintTemplate);
			_fpxx.Bmbbbh = base.getbmbbbh();
			// An empty authorized-rate string stops initialization. initSuccess becomes false and
			// no controls are set up.
			string sqSLv = _fpxx.GetSqSLv();
			if (string.IsNullOrEmpty(sqSLv))
			{
				initSuccess = false;
				string text = "征点课开票失败！";
				Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-273006", new string[1]
				{
					text
				});
			}
			else
			{
				InitializeControls();
				int num = 0;
				// The default rate is computed before the first goods line is added, because both
				// AddSpxx paths need it.
				string supSlvStr = _SetDefaultSpsLv();
				if (IsReadOnlyMode)
				{
					// In read-only mode the line is built as an explicit Spxx object with the
					// "OLD" marker instead of through the simple AddSpxx overload.
					Alritec.Fwkp.BusinessObject.Spxx pSpxx = new Alritec.Fwkp.BusinessObject.Spxx("", _SetDefaultSpsm(), supSlvStr, "", "OLD", "", true, SpecialInvoiceKind);
					num = _fpxx.AddSpxx(pSpxx);
				}
				else
				{
					num = _fpxx.AddSpxx(_SetDefaultSpsm(), supSlvStr, SpecialInvoiceKind);
				}
				// A negative result from AddSpxx means failure. _fpxx.GetCode() then supplies the
				// message code to show.
				if (num < 0)
				{
					initSuccess = false;
					Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(_fpxx.GetCode());
				}
				else
				{
					ShowInvoiceCode(fpdm, fplx);
					base.Name = base.Text;
					toolButton5.Visible = false;
					hiddenToolItem.Visible = false;
					if (comboBox_SLV.Items.Count > 0)
					{
						// Caches the initially selected rate so that RestoreSlvSelection has a
						// value to fall back to.
						CachedResult = comboBox_SLV.SelectedItem;
					}
					visibleToolItem.Visible = true;
					bool flag = TaxCardInstance.StateInfo.CompanyType != 0;
					if (fplx == Alritec.Fwkp.BusinessObject.InvoiceType2.PTFP && flag)
					{
						base._QingdanButton.Visible = false;
					}
					else
					{
						base._QingdanButton.Visible = true;
					}
					base._QingdanButton.Visible = false;
					fieldLabel7.Visible = false;
					categoryCombo.Visible = false;
					// Agent issue hides dropDownButton3; otherwise toolButton8 is hidden.
					if (invoiceService.IsOnline())
					{
						dropDownButton3.Visible = false;
					}
					else
					{
						toolButton8.Visible = false;
					}
					fieldLabel15.Visible = false;
					// The payee and reviewer lists must be loaded before Skr and Fhr are read from
					// their combos below.
					LoadPayeeAndReviewerLists();
					BindTextChangedHandlers();
					string taxCode = invoiceService.GetTaxCode();
					string corporation = invoiceService.GetCorporation();
					string bankAccount = invoiceService.GetBankAccount();
					string addressAndPhone = invoiceService.GetAddressAndPhone();
					string cardDate = invoiceService.GetCardDate();
					// Copies the invoice number, issue date, user and seller details into _fpxx
					// before LoadAllFields, which comes after these assignments.
					_fpxx.Fpdm = fpdm;
					_fpxx.Fphm = fphm;
					_fpxx.Kprq = cardDate;
					_fpxx.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
					_fpxx.Skr = PayeeCombo.Text;
					_fpxx.Fhr = ReviewerCombo.Text;
					_fpxx.Jqbh = invoiceService.GetMachineCode();
					_fpxx.Xfsh = taxCode;
					_fpxx.Xfmc = corporation;
					_fpxx.Xfdzdh = addressAndPhone;
					LoadAllFields();
					// For agent issue the seller address and bank account are left blank, to be
					// filled by the seller lookup. Otherwise the lists are prefilled with the
					// device's own values.
					if (invoiceService.IsOnline())
					{
						cmbSellerAddress.Text = "";
						cmbSellerBankAccount.Text = "";
					}
					else
					{
						FillBankAccountList(bankAccount);
						FillSellerAddresses(addressAndPhone);
					}
					_SetHsjxx(base._DataGridView, hsjbz: true);
					if (base._DataGridView.Rows.Count > 0)
					{
						// Focuses the first row at the fifth column from the end. For example,
						// with 12 columns the cell is column index 7 of row 0.
						base._DataGridView.CurrentCell = base._DataGridView[base._DataGridView.ColumnCount - 5, 0];
					}
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private string GetInvoiceTypeName(Alritec.Fwkp.BusinessObject.InvoiceType2 fplx)
		{
			// Returns the same name for every invoice type, so the title below never varies with
			// the type.
			return "发票";
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ShowInvoiceCode(string fpdm, Alritec.Fwkp.BusinessObject.InvoiceType2 fplx)
		{
			string text = invoiceService.FormatNumber(fpdm);
			string text2 = GetInvoiceTypeName(fplx);
			Text = string.Format("{0}开票机", text2);
			fieldLabel1.Text = text;
			// Shifts the code label left of fieldLabel17: by 144 pixels for a 3-character code,
			// 127 otherwise.
			if (fieldLabel1.Text.Length == 3)
			{
				fieldLabel1.Location = new System.Drawing.Point(fieldLabel17.Location.X - 144, fieldLabel1.Location.Y);
			}
			else
			{
				fieldLabel1.Location = new System.Drawing.Point(fieldLabel17.Location.X - 127, fieldLabel1.Location.Y);
			}
			fieldLabel1.ForeColor = System.Drawing.Color.FromArgb(148, 72, 12);
			// A 2-character code gets a space between its characters, e.g. "AB" becomes "A B".
			if (text.Length == 2)
			{
				text = text.Substring(0, 1) + " " + text.Substring(1);
			}
			fieldLabel17.Text = text;
			fieldLabel17.Text = "";
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _SetHsjxx(Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dataGridView1, bool hsjbz)
		{
			// The hsjbz flag is ignored; the grid is just shown through the base method.
			base._ShowDataGrid(dataGridView1);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _FormMain_UpdateUserNameEvent(string yhmc)
		{
			// Keeps the label and the invoice's Kpr in step. The null check covers a form whose
			// gates failed, where _fpxx was never created.
			fieldLabel9.Text = yhmc;
			if (_fpxx != null)
			{
				_fpxx.Kpr = yhmc;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _InvoiceForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// The base key handling runs first. Enter then starts a buyer lookup (type 1) from
			// whichever buyer combo has focus, and for agent issue a seller lookup from the
			// address combo.
			base._InvoiceForm_KeyDown(sender, e);
			System.Windows.Forms.Keys keyCode = e.KeyCode;
			if (keyCode == System.Windows.Forms.Keys.Return)
			{
				if (BuyerTaxIdCombo.Focused || BuyerNameCombo.Focused)
				{
					if (BuyerTaxIdCombo.Focused)
					{
						if (BuyerTaxIdCombo.Text == "")
							_GfxxSelect(BuyerTaxIdCombo.Text, 1);
					}
					else if (BuyerNameCombo.Focused && BuyerNameCombo.Text == "")
						_GfxxSelect(BuyerNameCombo.Text, 1);
				}
				if (invoiceService.IsOnline() && cmbSellerAddress.Focused && cmbSellerAddress.Text == "")
					_XfxxSelect(cmbSellerAddress.Text, 1);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _SpmcOnSelectValue(Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dataGrid, System.Collections.Generic.Dictionary<string, string> value)
		{
			Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dataGridView = dataGrid;
			// The 16 values must stay in this order, because CommitGoodsRow takes them
			// positionally. A missing key makes the Dictionary indexer throw KeyNotFoundException.
			object[] values = new object[16]
			{
				value["MATERNO"],
				value["SPBM"],
				value["SPMC"],
				value["JLDW"],
				value["GGXH"],
				value["SL"],
				value["DJ"],
				value["SPSM"],
				value["YDBZ"],
				value["ZYSPMC"],
				value["ZYSPSM"],
				value["HWJSFWMC"],
				value["HWJSFWSM"],
				value["YHSM"],
				value["GZ"],
				value["PFLSH"]
			};
			CommitGoodsRow(dataGridView, values);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override System.Data.DataTable _SpmcOnAutoCompleteDataSource(Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dataGrid, string str)
		{
			double supSlv;
			// Suggestions are limited to the invoice's current rate when the invoice does not
			// support multiple rates and it either has other than exactly one goods line or the JE
			// column is tagged. Otherwise -1 is sent in place of a rate.
			if ((_fpxx.GetSpxxs().Count != 1 || dataGrid.Columns["JE"].Tag != null) && !_fpxx.SupportMulti)
			{
				supSlv = double.Parse(_fpxx.SLv);
			}
			else
			{
				supSlv = -1.0;
			}
			string errMsg = "";
			object[] array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("OtherService", str, 20, "", supSlv, errMsg, "INP-044092");
			// Only a DataTable in the first slot of the service result counts. Anything else
			// yields null.
			if (array != null && array.Length > 0 && array[0] is System.Data.DataTable)
			{
				System.Data.DataTable result = array[0] as System.Data.DataTable;
				return result;
			}
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _SpmcSelect(Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid parent, int type, int showDisableSLv)
		{
			// The Leave handler is detached while the lookup runs and reattached after the row is
			// committed, so focus moves during the lookup do not trigger it.
			_spmcBt.Leave -= _spmcBt_leave;
			string text = _spmcBt.Text;
			double num;
			// Same rate restriction as the autocomplete source above.
			if ((_fpxx.GetSpxxs().Count != 1 || parent.Columns["JE"].Tag != null) && !_fpxx.SupportMulti)
			{
				num = double.Parse(_fpxx.SLv);
			}
			else
			{
				num = -1.0;
			}
			string errMsg = "";
			object[] array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("ChaxunSpmc", text, num, type, showDisableSLv, "", errMsg);
			// When the isWM check fails and slot 11 of the result is empty, the details are
			// fetched again by the values in slots 1 and 0.
			if (!isWM() && array != null && array.Length > 11 && array[11].ToString() == "")
			{
				array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("ChaxunSpmxx", array[1].ToString(), "", array[0].ToString(), true);
			}
			// A result with "0" in slot 16 and an empty slot 3 is replaced by a second query keyed
			// on slot 11.
			if (array != null && array[16].ToString().Trim() == "0" && array[3].ToString() == "")
			{
				array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("ChaxunSpmxx", "", "", "", "", array[11].ToString());
			}
			CommitGoodsRow(parent, array);
			_spmcBt.Leave += _spmcBt_leave;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _XfxxSelect(string value, int type)
		{
			string name = "ChaxunZdyCustom";
			// A null result leaves the seller fields unchanged.
			object[] array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(name, value, type, "INP-044092");
			if (array != null)
			{
				FillBuyerDetails(array);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void FillBuyerDetails(object[] A)
		{
			// Text-changed handlers are detached while fields are set in code, so these
			// assignments do not trigger them. They are always reattached, even when the array is
			// too short.
			UnbindTextChangedHandlers();
			// Only the first three elements are read: name, tax code and address. Arrays with
			// fewer leave every field as it was.
			if (A != null && A.Length > 2)
			{
				string mc = A[0].ToString();
				string sh = A[1].ToString();
				string text = RemoveLineBreaks(A[2].ToString());
				cmbSellerAddress.Text = text;
				// The notes merge the looked-up name and tax code. _fpxx.Bz is then read back from
				// the box, so both hold the same text.
				notesTextBox.Text = MergeInvoiceNotes(mc, sh);
				_fpxx.Xfdzdh = cmbSellerAddress.Text;
				_fpxx.Dk_qymc = mc;
				_fpxx.Dk_qysh = sh;
				_fpxx.Bz = notesTextBox.Text;
			}
			BindTextChangedHandlers();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override System.Data.DataTable _XfxxOnAutoCompleteDataSource(string str)
		{
			string pname = "OtherService";
			object[] array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(pname, str, 20, "INP-044092");
			if (array != null && array.Length > 0 && array[0] is System.Data.DataTable)
			{
				System.Data.DataTable result = array[0] as System.Data.DataTable;
				return result;
			}
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _XfxxSetValue(System.Collections.Generic.Dictionary<string, string> khxx)
		{
			// The fourth value (gfyhzh) is passed along but FillBuyerDetails never reads it.
			FillBuyerDetails(new object[4]
			{
				khxx["gfmc"],
				khxx["gfsh"],
				khxx["gfdzdh"],
				khxx["gfyhzh"]
			});
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _GfxxSelect(string value, int type)
		{
			// Buyer lookups use the "_Home" service variants and fill the buyer combos through
			// FillCombos, not the seller path.
			string name = "ChaxunZdyCustom_Home";
			object[] array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(name, value, type, "INP-044092");
			if (array != null)
			{
				FillCombos(array);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override System.Data.DataTable _GfxxOnAutoCompleteDataSource(string str)
		{
			string pname = "OtherService_Home";
			object[] array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService(pname, str, 20, "INP-044092");
			if (array != null && array.Length > 0 && array[0] is System.Data.DataTable)
			{
				System.Data.DataTable result = array[0] as System.Data.DataTable;
				return result;
			}
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _GfxxSetValue(System.Collections.Generic.Dictionary<string, string> khxx)
		{
			FillCombos(new object[4]
			{
				khxx["gfmc"],
				khxx["gfsh"],
				khxx["gfdzdh"],
				khxx["gfyhzh"]
			});
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _comboBox_SLV_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A selection that is not an SLV is logged and ignored, and the base handler is not
			// called.
			Alritec.Fwkp.Fptk.Common.Forms.SLV sLV = comboBox_SLV.SelectedItem as Alritec.Fwkp.Fptk.Common.Forms.SLV;
			if (sLV == null)
			{
				log.Error("税率转换错误！");
				return;
			}
			base._comboBox_SLV_SelectedIndexChanged(sender, e);
			// After the base handler applies the rate, any invoice code other than INP-044092
			// reverts the combo to the cached rate.
			if (_fpxx.GetCode() != "INP-044092")
			{
				RestoreSlvSelection();
				return;
			}
			// For a red invoice the read-only columns are applied again after the rate change.
			if (_fpxx.IsRed)
			{
				base._SetDataGridReadOnlyColumns(base._DataGridView);
			}
			// Only an accepted rate replaces the cache.
			CachedResult = comboBox_SLV.SelectedItem;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void RestoreSlvSelection()
		{
			if (CachedResult != null)
			{
				// The handler is detached while the cached item is restored, so restoring does not
				// re-enter the rate-change logic.
				comboBox_SLV.SelectedIndexChanged -= _comboBox_SLV_SelectedIndexChanged;
				comboBox_SLV.SelectedItem = CachedResult;
				comboBox_SLV.SelectedIndexChanged += _comboBox_SLV_SelectedIndexChanged;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override string _SetDefaultSpsLv()
		{
			// A red invoice whose cached rate belongs to the ZYSPFWJS kind reuses that rate's
			// DataValue instead of the base default.
			if (_fpxx.IsRed && CachedResult != null && ((Alritec.Fwkp.Fptk.Common.Forms.SLV)CachedResult).Zyfplx == Alritec.Fwkp.BusinessObject.ZYFP_LX.ZYSPFWJS)
			{
				return ((Alritec.Fwkp.Fptk.Common.Forms.SLV)CachedResult).DataValue;
			}
			return base._SetDefaultSpsLv();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void _dataGridView_RowsRemoved(object sender, System.Windows.Forms.DataGridViewRowsRemovedEventArgs e)
		{
			Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid customStyleDataGrid = sender as Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid;
			base._dataGridView_RowsRemoved(sender, e);
			// When the last grid row is removed and _fpxx has no detail lines left, the column
			// headers are reset by passing false.
			if (customStyleDataGrid != null && customStyleDataGrid.Rows.Count == 0 && _fpxx.GetMxxxs().Count == 0)
			{
				UpdateColumnHeaders(customStyleDataGrid, false);
			}
		}
	}
}
