/*
 * Validates, writes, archives and posts one electronic tax invoice from the form, then prepares
 * the next invoice number. SubmitInvoice is the driver: it checks the line items, credit-note
 * limits (through CheckBlueAmount), sales totals and tax IDs, then writes the invoice to the tax
 * card, validates and marks it. After that it archives the import file, calls PostDkInvoice and
 * shows the result. It then either reloads the form through RefreshAfterRed or closes it. The
 * form's fields _fpxx, invoiceCode, buyerName and dkNumber carry state between these steps and are
 * cleared once they have been used.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Print;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.CheckQZD;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Http;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.MainForm;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Alritec.Fwkp.Fptk.CommonEle;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class InvoiceForm_DZ : InvoiceForm
	{
#region PRIVATE METHOD
		private void SubmitInvoice(object sender, EventArgs e)
		{
			// The tax card's clock, not the PC clock, supplies the billing date, and only when
			// printing is off and the service accepts that clock value.
			TaxCard taxCard = TaxCardFactory.CreateTaxCard();
			DateTime taxClock = taxCard.TaxClock;

			if (!Can_print && invoiceService.IsUploadDue(taxClock))
			{
				invoiceService.SetBillingDate(taxClock);
			}

			// With no line items, nothing later can build invoice data, so this stops before any
			// other check.
			if (_fpxx.GetSpxxs().Count == 0)
			{
				MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9318));
				return;
			}

			if (_onlyShow == false)
			{
				// In detail mode a selection in chaeTypeCombo is required; SelectedIndex -1 means
				// nothing is chosen.
				if (isDetailMode == true && chaeTypeCombo.SelectedIndex == -1)
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(6876));
					return;
				}
				// Credit notes are capped by what remains of the original. Electronic invoices get
				// the full check in CheckBlueAmount. Special invoices compare against
				// RedInvoiceCode, which is parsed as the allowed amount.
				if (_fpxx.IsRed)
				{
					if (_fpxx.Fplx == InvoiceType2.DZFP)
					{
						if (CheckBlueAmount() == false)
						{
							return;
						}
					}
					else if (_fpxx.Fplx == InvoiceType2.ZYFP)
					{
						if (!string.IsNullOrEmpty(RedInvoiceCode))
						{
							// For example, with RedInvoiceCode "100" and a pre-tax total of
							// "-150.00", 150 is more than 100, so the message shows the negated
							// limit and the total, and the submit stops.
							if (Math.Abs(decimal.Parse(_fpxx.GetHjJeNotHs())).CompareTo(decimal.Parse(RedInvoiceCode)) > 0)
							{
								MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9342), new string[] { decimal.Negate(decimal.Parse(RedInvoiceCode)).ToString(ResourceStrings.StringTable.KKhhxK0eFw(9366)), _fpxx.GetHjJeNotHs() });
								return;
							}
						}
					}
				}
			}

			// In this mode every row has its tax-rate flag, discount note, category code and item
			// number cleared, and its discount flag reset, and the header's Bmbbbh is emptied.
			if (isWM())
			{
				_fpxx.Bmbbbh = "";
				int itemCount = _fpxx.GetSpxxs().Count;
				for (int index = 0; index < itemCount; index++)
				{
					_fpxx.SetLslvbs(index, "");
					_fpxx.SetYhsm(index, "");
					_fpxx.SetXsyh(index, ResourceStrings.StringTable.KKhhxK0eFw(2720));
					_fpxx.SetFlbm(index, "");
					_fpxx.SetSpbh(index, "");
				}
			}
			if (!isWM())
			{
				List<Dictionary<InvoiceItemField, string>> items = _fpxx.GetSpxxs();
				int row = 0;
				while (row < items.Count)
				{
					// Rows whose rate matches one of these three values must carry a rate flag
					// (LSLVBS). The message reports a 1-based row, so the third row shows as 3.
					if (items[row][InvoiceItemField.SLV] == ResourceStrings.StringTable.KKhhxK0eFw(2720) || items[row][InvoiceItemField.SLV] == ResourceStrings.StringTable.KKhhxK0eFw(7596) || items[row][InvoiceItemField.SLV] == ResourceStrings.StringTable.KKhhxK0eFw(6246))
					{
						if (items[row][InvoiceItemField.LSLVBS] == "")
						{
							MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9382), new string[] { (row + 1).ToString() });
							return;
						}
					}
					row++;
				}
			}
			// This keeps the discount flag and the discount note consistent in both directions.
			// The reset flag value clears the note, and an empty note resets the flag. After this
			// loop the two fields never disagree.
			List<Dictionary<InvoiceItemField, string>> itemList = _fpxx.GetSpxxs();
			for (int row = 0; row < itemList.Count; row++)
			{
				if (itemList[row][InvoiceItemField.XSYH] == ResourceStrings.StringTable.KKhhxK0eFw(2720))
				{
					_fpxx.SetYhsm(row, "");
				}
				if (itemList[row][InvoiceItemField.YHSM] == "")
				{
					_fpxx.SetXsyh(row, ResourceStrings.StringTable.KKhhxK0eFw(2720));
				}
			}
			InvoiceInfo fp = _fpxx.GetFpData();
			// GetFpData returns null when the items fail its own checks, and GetCode/Params then
			// hold the message to show.
			if (null == fp)
			{
				MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
				if (_fpxx.GetCode() == ResourceStrings.StringTable.KKhhxK0eFw(9406))
				{
					// For this code, Params[0] is a 1-based row number, so row 3 moves the grid to
					// index 2; 0 or less moves nothing.
					int rowNumber = int.Parse(_fpxx.Params[0]);
					if (rowNumber > 0)
					{
						_ShowDataGrid(_DataGridView, _fpxx.GetSpxx(rowNumber - 1), rowNumber - 1);
					}
				}
			}
			else
			{
				if (taxCard.IsQZD())
				{
					// FPStatics and FPStaticsByMonth must run first, because they fill the static
					// InvoiceQZD totals that are read on the next lines.
					CheckInvoiceQZD checkQzd = new CheckInvoiceQZD();
					checkQzd.FPStatics();
					checkQzd.FPStaticsByMonth();
					// Each total adds this invoice's amount to what was already issued. For
					// example, 28000 so far this month plus an amount of 2500 gives 30500, which
					// is over 30000, so the user must confirm to continue.
					double seasonTotal = InvoiceQZD.AllFPCurrentSeasonTotalAmount1 + Convert.ToDouble(fp.je);
					double monthTotal = InvoiceQZD.AllFPCurrentMonthTotalAmount1 + Convert.ToDouble(fp.je);
					// These log lines subtract the amount again, so they record the totals from
					// before this invoice, followed by the amount itself.
					logger.Error(ResourceStrings.StringTable.KKhhxK0eFw(9418) + (seasonTotal - Convert.ToDouble(fp.je)).ToString() + ResourceStrings.StringTable.KKhhxK0eFw(9452) + fp.je);
					logger.Error(ResourceStrings.StringTable.KKhhxK0eFw(9458) + (monthTotal - Convert.ToDouble(fp.je)).ToString() + ResourceStrings.StringTable.KKhhxK0eFw(9452) + fp.je);
					if (seasonTotal > 90000 || monthTotal > 30000)
					{
						if (DialogResult.Yes != MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9490), new string[] { monthTotal.ToString(), seasonTotal.ToString() }))
						{
							return;
						}
					}
				}
				if (checkBuyerTaxId)
				{
					// The seller's tax ID may be empty, but otherwise it must have 15, 17, 18 or
					// 20 characters. Any other length asks for confirmation, and a 16-character
					// ID, for example, needs a Yes to go on.
					if (_fpxx.Xfsh.Length != 0 && _fpxx.Xfsh.Length != 15 && _fpxx.Xfsh.Length != 17 && _fpxx.Xfsh.Length != 18 && _fpxx.Xfsh.Length != 20)
					{
						if (DialogResult.Yes != MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9514), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9538) }))
						{
							return;
						}
					}
				}
				// The buyer's tax ID has no empty case: a length outside 15, 17, 18 or 20 always
				// needs confirmation.
				if (_fpxx.Gfsh.Length != 15 && _fpxx.Gfsh.Length != 17 && _fpxx.Gfsh.Length != 18 && _fpxx.Gfsh.Length != 20)
				{
					if (DialogResult.Yes != MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9514), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9560) }))
					{
						return;
					}
				}
				// A special-invoice credit note is refused when the original it reverses (redNum)
				// is not recorded as issued.
				if (_onlyShow == false && _fpxx.IsRed && fp.fplx == InvoiceType2.ZYFP && invoiceService.IsInvoiceIssued(fp.redNum, fp.fplx) == false)
				{
					MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), new string[] { fp.redNum });
				}
				else
				{
					// The key and IV come from a hash of a fixed prefix plus the invoice code and
					// number. The first 32 bytes of its UTF-16 form become the AES key and the
					// next 16 bytes the IV. The hash string must therefore encode to at least 48
					// bytes, or Array.Copy throws.
					string keySource = ResourceStrings.StringTable.KKhhxK0eFw(6944) + _fpxx.Fpdm + _fpxx.Fphm;
					byte[] hashBytes = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(keySource));
					byte[] key = new byte[32];
					Array.Copy(hashBytes, 0, key, 0, 32);
					byte[] iv = new byte[16];
					Array.Copy(hashBytes, 32, iv, 0, 16);
					byte[] encryptedTime = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(DateTime.Now.ToString(ResourceStrings.StringTable.KKhhxK0eFw(1040))), key, iv);
					// The gfmc sent to the card is replaced by an encrypted value. It wraps the
					// Base64 of the encrypted current time, a separator and the buyer name, all
					// encrypted again with the same key and IV. _fpxx.Gfmc itself is left
					// unchanged.
					fp.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(Convert.ToBase64String(encryptedTime) + ResourceStrings.StringTable.KKhhxK0eFw(6986) + _fpxx.Gfmc), key, iv));
					// In show-only mode both the card write and the validation are skipped, and
					// the flow goes straight to the follow-up steps.
					if (_onlyShow || _fpxx.MakeCardInvoice(fp, false))
					{
						logger.Error(ResourceStrings.StringTable.KKhhxK0eFw(9582) + fp.retCode);
						if (_onlyShow || invoiceService.ValidateInvoice(fp))
						{
							// Reviewer and payee are saved only after a successful validation, so
							// the next form starts with the names that were last used.
							PropertyUtil.SetValue(ResourceStrings.StringTable.KKhhxK0eFw(9604), reviewerCombo.Text);
							PropertyUtil.SetValue(ResourceStrings.StringTable.KKhhxK0eFw(9630), payeeCombo.Text);
							invoiceService.MarkInvoice(fp, isWM(), true);
							if (_onlyShow == false && importFilePath != "")
							{
								FPDJHelper helper = new FPDJHelper();
								helper.InsertYkdj(importFilePath, fp.xsdjbh);
							}
							if (_onlyShow == false && invoiceService.IsOnline())
							{
								try
								{
									// invoiceCode holds the import file's path here. The file
									// moves into archiveFolder, and a subfolder or prefix is added
									// unless the name already starts with the expected text. The
									// path is cleared only when the move succeeds, so a failed
									// move leaves it set.
									if (invoiceCode != "")
									{
										string fileName = Path.GetFileName(invoiceCode);
										string targetPath = string.Empty;
										if (!fileName.StartsWith(ResourceStrings.StringTable.KKhhxK0eFw(6588)))
										{
											targetPath = archiveFolder + ResourceStrings.StringTable.KKhhxK0eFw(9656) + fileName;
										}
										else
										{
											targetPath = archiveFolder + fileName;
										}
										System.IO.File.Move(invoiceCode, targetPath);
										invoiceCode = string.Empty;
									}
								}
								catch (Exception ex)
								{
									// Exceptions whose message contains this text are ignored
									// silently; all others show a generic notice. In either case
									// posting still runs.
									if (!ex.Message.Contains(ResourceStrings.StringTable.KKhhxK0eFw(9666)))
									{
										MessageBox.Show(ResourceStrings.StringTable.KKhhxK0eFw(9678));
									}
								}
								// PostDkInvoice reads buyerName and dkNumber, so they are cleared
								// only after it returns.
								PostDkInvoice(fp);
								dkNumber = string.Empty;
								buyerName = string.Empty;
							}
							if (_onlyShow == false && menuItemExport.Checked)
							{
								SubmitItemRow(true);
							}
						}
						else
						{
							MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9696));
						}
						// The result dialog opens whenever the card write succeeded, even if the
						// validation failed.
						List<string[]> invoiceList = new List<string[]>();
						string[] invoiceRow = new string[]{ResourceStrings.StringTable.KKhhxK0eFw(10336), _fpxx.Fpdm, _fpxx.Fphm, "", ""};
						invoiceList.Add(invoiceRow);
						InvoiceShowForm_DZ showForm = new InvoiceShowForm_DZ(false, 0, invoiceList);
						showForm.ShowDialog();
						showForm.Dispose();
						if (_onlyShow == false)
						{
							if (invoiceService.CanIssue(_fpxx.Fplx))
							{
								InvoiceType2 invoiceType = _fpxx.Fplx;
								// GetInvoiceCodes must return exactly two entries, code then
								// number, which RefreshAfterRed uses as [0] and [1].
								string[] codes = invoiceService.GetInvoiceCodes(invoiceType);
								if (codes != null && codes.Length == 2)
								{
									if (new StartConfirmForm(_fpxx.Fplx, codes).ShowDialog() == DialogResult.OK)
									{
										RefreshAfterRed(codes);
									}
									else
									{
										// The closing handler is detached before Close, so closing
										// here skips _InvoiceForm_FormClosing.
										FormClosing -= _InvoiceForm_FormClosing;
										Close();
									}
								}
								else
								{
									string message = invoiceService.GetErrorCode();
									MessageManager.ShowMsgBox(message);
									// The form stays open only when the service message equals
									// this one value; any other message closes it.
									if (message != ResourceStrings.StringTable.KKhhxK0eFw(5570))
									{
										FormClosing -= _InvoiceForm_FormClosing;
										Close();
									}
								}
							}
							else
							{
								MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
								FormClosing -= _InvoiceForm_FormClosing;
								Close();
							}
						}
					}
					else
					{
						MessageManager.ShowMsgBox(_fpxx.GetCode());
						// Card errors whose codes start with either prefix trigger the main form's
						// upload, and then the form closes.
						if (_fpxx.GetCode().StartsWith(ResourceStrings.StringTable.KKhhxK0eFw(9720)) || _fpxx.GetCode().StartsWith(ResourceStrings.StringTable.KKhhxK0eFw(9738)))
						{
							FormMain.CallUpload();
							FormClosing -= _InvoiceForm_FormClosing;
							Close();
						}
					}
				}
			}
		}

		/// <summary>
		/// Reloads the form for the next invoice, using codes[0] as the invoice code and codes[1]
		/// as the number.
		/// </summary>
		private void RefreshAfterRed(string[] codes)
		{
			_fpxx.Fpdm = codes[0];
			_fpxx.Fphm = codes[1];
			RefreshData(false);
			_SetHsjxx(_DataGridView, _fpxx.Hsjbz);
			_DataGridView.Columns[ResourceStrings.StringTable.KKhhxK0eFw(3860)].Tag = null;
			if (_DataGridView.RowCount > 0)
			{
				// Moving the current cell to the last column of row 0 and then back to the first
				// leaves the cursor on the first cell after the reload.
				_DataGridView.CurrentCell = _DataGridView[_DataGridView.ColumnCount - 1, 0];
				_DataGridView.CurrentCell = _DataGridView[0, 0];
			}
			bool hasCompanyType = TaxCardInstance.StateInfo.CompanyType != 0;
			if (_fpxx.Fplx == InvoiceType2.ZYFP && hasCompanyType == true)
			{
				_QingdanButton.Visible = false;
			}
			else
			{
				_QingdanButton.Visible = true;
			}
			_QingdanButton.Visible = false;
		}

		/// <summary>
		/// Returns false, after showing a message, when the credit note's pre-tax total is more
		/// than the original invoice can still absorb. A total that fails to parse counts as 0.
		/// </summary>
		private bool CheckBlueAmount()
		{
			decimal hjjetx;
			decimal.TryParse(_fpxx.GetHjJeNotHs(), out hjjetx);
			decimal absvalue = Math.Abs(hjjetx);

			// When a limit is set, the tax the service calculates for the original is added to it.
			// For example, a limit of 100 and a tax of 13 give 113, so a total of -120 is refused.
			// A sum of zero or less always refuses.
			if (RedInvoiceCode != "" && decimal.TryParse(RedInvoiceCode, out decimal redAmount))
			{
				decimal blueTax = invoiceService.CalculateTax(_fpxx.BlueFpdm, _fpxx.BlueFphm);
				decimal remaining = decimal.Add(redAmount, blueTax);
				if (remaining <= 0 || absvalue.CompareTo(Math.Abs(remaining)) > 0)
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9342), new string[] { decimal.Negate(remaining).ToString(ResourceStrings.StringTable.KKhhxK0eFw(9366)), hjjetx.ToString() });
					return false;
				}
			}

			else if (TaxCardInstance.QYLX.ISTDQY == false && hasPendingEdit == false)
			{
				string response = "";
				int blueNumber;
				int.TryParse(_fpxx.BlueFphm, out blueNumber);
				// The request text is built from fixed parts around the seller ID, machine,
				// machine code, original invoice code and number, and the invoice kind, chosen as
				// PTFP or another value.
				StringBuilder request = new StringBuilder(ResourceStrings.StringTable.KKhhxK0eFw(9992));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10068));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10098));
				request.Append(_fpxx.Xfsh);
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10118));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10140));
				request.Append(TaxCardInstance.Machine);
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10156));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10174));
				request.Append(invoiceService.GetMachineCode());
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10190));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10208));
				request.Append(_fpxx.BlueFpdm);
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10228));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10250));
				request.Append(string.Format(ResourceStrings.StringTable.KKhhxK0eFw(10270), blueNumber));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10298));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10320));
				request.Append(_fpxx.Fplx == InvoiceType2.PTFP ? ResourceStrings.StringTable.KKhhxK0eFw(10342) : ResourceStrings.StringTable.KKhhxK0eFw(10336));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10348));
				request.Append(ResourceStrings.StringTable.KKhhxK0eFw(10366));
				int sendResult = HttpsSender.SendMsg(ResourceStrings.StringTable.KKhhxK0eFw(10400), request.ToString(), ref response);
				if (sendResult == 0)
				{
					XmlDocument document = new XmlDocument();
					// Setting XmlResolver to null stops LoadXml from resolving external entities
					// named in the response.
					document.XmlResolver = null;
					document.LoadXml(response);
					XmlNode xmlNode = document.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(10412));
					string amountText = xmlNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(10440)).InnerText;
					string returnCode = xmlNode.SelectSingleNode(ResourceStrings.StringTable.KKhhxK0eFw(10452)).InnerText;
					if (returnCode.Trim().Equals(ResourceStrings.StringTable.KKhhxK0eFw(4794)))
					{
						// One reply value means the check is skipped. Otherwise an amount that
						// fails to parse becomes 0 and is refused, the same as a non-positive
						// amount.
						if (!amountText.Trim().Equals(ResourceStrings.StringTable.KKhhxK0eFw(10464)))
						{
							decimal.TryParse(amountText, out decimal availableAmount);
							if (availableAmount <= 0 || Math.Abs(absvalue).CompareTo(Math.Abs(availableAmount)) > 0)
							{
								MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9342), new string[] { decimal.Negate(availableAmount).ToString(ResourceStrings.StringTable.KKhhxK0eFw(9366)), hjjetx.ToString() });
								return false;
							}
						}
					}
					else
					{
						// A return code other than the expected one is treated the same as a
						// failed send: the credit note is blocked.
						MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(10472));
						return false;
					}
				}

				else
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(10472));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Saves the buyer bank text as a stored property, and only when buyer tax-ID checking is
		/// on.
		/// </summary>
		private void SaveBuyerOption(object sender, EventArgs e)
		{
			if (checkBuyerTaxId)
			{
				PropertyUtil.SetValue(ResourceStrings.StringTable.KKhhxK0eFw(10496), buyerBankCombo.Text);
			}
		}

		/// <summary>
		/// Sends the issued invoice to the URL stored as a property. A blank URL sends nothing and
		/// shows no message.
		/// </summary>
		private void PostDkInvoice(InvoiceInfo invoice)
		{
			string url = PropertyUtil.GetValue(ResourceStrings.StringTable.KKhhxK0eFw(9840));
			if (url.Trim() == "")
			{
				return;
			}
			int statusCode = 0;
			try
			{
				XmlProcessor xmlProcessor= new XmlProcessor();
				XmlDocument xmlDataxml=null;
				// A stored buyer name selects the first XML form with that name and dkNumber.
				// Without a name, fixed placeholder values are used.
				if (buyerName != string.Empty)
				{
					xmlDataxml = xmlProcessor.CreateDKFPXml(invoice, buyerName, dkNumber, ResourceStrings.StringTable.KKhhxK0eFw(9866));
				}
				else
				{
					xmlDataxml = xmlProcessor.CreateDKFPXml(invoice, ResourceStrings.StringTable.KKhhxK0eFw(9872), ResourceStrings.StringTable.KKhhxK0eFw(9872), ResourceStrings.StringTable.KKhhxK0eFw(9884));
				}
				WebClient webClient = new WebClient();
				byte[] data = ToolUtil.GetBytes(xmlDataxml.OuterXml);
				// The XML travels as Base64 of its bytes. If there are no bytes, nothing is sent
				// and no result is shown.
				if (data != null && data.Length > 0)
				{
					string base64XmlData = Convert.ToBase64String(data);
					string result = webClient.Post(url, base64XmlData, ref statusCode);
					if (result != null && result.Length > 0)
					{
						// The reply is Base64-decoded before parsing. A reply that is not valid
						// Base64 throws and reaches the catch, which shows the failure text.
						byte[] responseData = Convert.FromBase64String(result);
						result = ToolUtil.GetString(responseData);
					}
					// Success needs both a status of 0 and a reply that parses to an integer of 1
					// or more. For example, "0" or "abc" counts as failure.
					if (statusCode == 0 && int.TryParse(result, out int code) && code >= 1)
					{
						MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9890), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9914) });
					}
					else
					{
						MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9890), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9922) });
					}
				}
			}
			catch (Exception ex)
			{
				MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9890), new string[] { ResourceStrings.StringTable.KKhhxK0eFw(9930) });
				logger.Error(ex);
			}
		}

		private void PrintInvoice(InvoiceInfo invoice)
		{
			try
			{
				// int.Parse throws on a non-numeric invoice number. The catch logs this and shows
				// the same print-failure message.
				FPPrint print = new FPPrint(BusinessObject.Invoice.FPLX2Str(_fpxx.Fplx), invoice.fpdm, int.Parse(invoice.fphm));
				((IPrint)print).Print(true);
				string printResult = ((IPrint)print).IsPrint;
				// Only these two IsPrint values count as printed; any other value shows the
				// failure message.
				if (printResult != ResourceStrings.StringTable.KKhhxK0eFw(4794) && printResult != ResourceStrings.StringTable.KKhhxK0eFw(9938))
				{
					MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9950));
				}
			}
			catch (Exception ex)
			{
				logger.Error(ResourceStrings.StringTable.KKhhxK0eFw(9974) + ex.Message);
				MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9950));
			}
		}
#endregion PRIVATE METHOD
	}
}
