/*
 * Builds and issues an invoice from the form's data. FillInvoice copies imported header and row
 * dictionaries into an InvoiceInfo, and MergeInvoiceNotes and GetNotesInfo build and parse the
 * remark text. IssueInvoiceClick takes _fpxx through validation, card issuing, printing, upload
 * and fetching the next invoice code, returning early when any check fails or the user declines a
 * prompt. The three mouse handlers share Can_print, which is true only when the print button was
 * released inside its content rectangle. doPrintEwm writes a given string to a timestamped text
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using System.IO;
using log4net;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.CheckQZD;
using Alritec.Framework.MainForm;
using Alritec.Fwkp.Fptk.Common.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class InvoiceForm_ZZS : InvoiceForm
	{
		private bool FillInvoice(Dictionary<string, string> slInvHead, List<Dictionary<string, string>> slInvBody, ref InvoiceInfo fpxx)
		{
			bool bSet = false;
			// Empty header or body returns true with fpxx untouched; any missing key below throws
			// KeyNotFoundException.
			if (slInvHead.Count <= 0 || slInvBody.Count <= 0)
			{
				return true;
			}
		
			fpxx.gfmc = slInvHead["COMPANY_GF"];
			fpxx.gfsh = slInvHead["SHUIHAO"];
			fpxx.gfdzdh = slInvHead["DIZHI"];
			fpxx.gfyhzh = slInvHead["YINHANG_ZH"];
			fpxx.bz = slInvHead["BEIZHU"];
			fpxx.fhr = slInvHead["FAHUO_REN"];
			fpxx.skr = slInvHead["SHANGDIAN_DM"];
			fpxx.xsdjbh = slInvHead["ORDER_NO"];
			fpxx.zyspmc = slInvHead["ZHUYAO_YEWU"];
			fpxx.xfyh = slInvHead["COMPANY_SF"];
			fpxx.xfdzdh = slInvHead["DIZHI_SF"];
			fpxx.dkqymc = slInvHead["DKQY_MC"];
			fpxx.dkqysh = slInvHead["DKQY_SH"];

			decimal totalAmount = new decimal(0);
			decimal totalTax = new decimal(0);

			bool isQdxx = false;
			// A non-empty ZHUYAO_YEWU sends every row to Qdxx, leaving Mxxx as an empty list.
			if (slInvHead["ZHUYAO_YEWU"].Length > 0)
			{
				isQdxx = true;
				fpxx.Qdxx = new List<Dictionary<InvoiceItemField, string>>();
			}
			fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
			Dictionary<InvoiceItemField, string> sli;
			for (int i = 0; i < slInvBody.Count; i++)
			{
				sli = new Dictionary<InvoiceItemField, string>();
				sli.Add(InvoiceItemField.ID, (i + 1).ToString());
				sli.Add(InvoiceItemField.MC, slInvBody[i]["GOODS_NAME"]);
				sli.Add(InvoiceItemField.JE, slInvBody[i]["AMOUNT"]);
				
				// SE is filled from the GOODS_TAX_NO column, which is also what gets summed into
				// totalTax.
				sli[InvoiceItemField.SLV] = slInvBody[i]["RATE"];
				sli[InvoiceItemField.SE] = slInvBody[i]["GOODS_TAX_NO"];

				sli[InvoiceItemField.DW] = slInvBody[i]["UNIT"];
				sli[InvoiceItemField.GGXH] = slInvBody[i]["GUIGE"];

				// This empty DJ is overwritten by PRICE a few lines further down.
				sli[InvoiceItemField.DJ] = string.Empty;
				sli[InvoiceItemField.SL] = slInvBody[i]["NumAMOUNT"];
				sli[InvoiceItemField.BMB_BBH] = slInvBody[i]["BM_VERSION"];
                sli[InvoiceItemField.LSLBS] = slInvBody[i]["ZFBS_DM"];
                sli[InvoiceItemField.XSYH] = slInvBody[i]["ESCOUNT_FLAG"];
                sli[InvoiceItemField.DJ] = slInvBody[i]["PRICE"];
                sli[InvoiceItemField.HSBZ] = "";
                sli[InvoiceItemField.YHSM] = "";
                sli[InvoiceItemField.FPHXZ] = "";
                sli[InvoiceItemField.ZKH] = "";
                sli[InvoiceItemField.QBZK] = "";
                if (isQdxx)
                {
                    fpxx.Qdxx.Add(sli);
                }
                else
                {
                    fpxx.Mxxx.Add(sli);
                }
				// decimal.Parse throws on a blank or non-numeric AMOUNT or GOODS_TAX_NO, aborting
				// the fill.
				totalAmount += decimal.Parse(slInvBody[i]["AMOUNT"]);
				totalTax += decimal.Parse(slInvBody[i]["GOODS_TAX_NO"]);
				// sLv ends up holding the RATE of the last row only.
				fpxx.sLv = slInvBody[i]["RATE"];
			}

			// The text "0.015" parses to the same double as the literal, so the exact comparison
			// matches it.
			if (double.TryParse(fpxx.sLv, out double RATE) && RATE == 0.015)
            {
				fpxx.zyfpLx = ZYFP_LX.JZ_1_5;
            }

			fpxx.je = totalAmount.ToString();
			fpxx.se = totalTax.ToString();
            // A zero total counts as red. Rows of 100.00 and -30.00 give 70, which is not red;
            // rows of 50 and -50 give 0, which is red.
            if (totalAmount > 0)
            {
                fpxx.isRed = false;
            }
            else
            {
                fpxx.isRed = true;
            }
			bSet = true;
			return bSet;
		}

		private string RemoveLineBreaks(string sInvoice)
		{
			// Only the Environment.NewLine sequence is removed; on Windows "a\r\nb\r\n" becomes
			// "ab", but a lone "\n" stays in the text.
			string[] lines = sInvoice.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			string sResult = string.Join("", lines);
			return sResult;
		}

        /// <summary>
        /// 生成带有代开信息的发票备注
        /// </summary>
		private string MergeInvoiceNotes(string sInvNotes, string dkqy)
        {
			// Works on the remark box text, not on sInvNotes, so the user's existing edits are
			// kept.
			string sEditInvNotes = ((Control)remarkTextBox).Text;
			string sNewInvNotes = NotesUtil.GetDKInvNotes(dkqy, sInvNotes);

			// If NotesUtil yields nothing, the box text is returned unchanged.
			if (!string.IsNullOrEmpty(sNewInvNotes))
			{
				if (sEditInvNotes.Trim() == "")
				{
					sEditInvNotes = sNewInvNotes;
				}
                else if(!sEditInvNotes.StartsWith(sNewInvNotes))
				{
					string oldDKQY, oldInvNotes;
					string s1 = NotesUtil.GetDKQYFromInvNotes(sEditInvNotes, out oldDKQY, out oldInvNotes);
                    if (s1.Equals("success"))
                    {
						string sOldInvNotes = NotesUtil.GetDKInvNotes(oldDKQY, oldInvNotes);
						// Replace swaps every occurrence of the old block, not just the first.
						sEditInvNotes = sEditInvNotes.Replace(sOldInvNotes, sNewInvNotes);
                    }
                    else
                    {
						// If no earlier block can be parsed, the new block is put on its own line
						// above the user's text.
						sEditInvNotes = sNewInvNotes + "\n" + sEditInvNotes;
                    }
				}
				
			}
			return sEditInvNotes;
		}

        /// <summary>
        /// 解析发票备注中的代开信息
        /// </summary>
		private string GetNotesInfo(string invnotes)
        {
            if (!string.IsNullOrEmpty(invnotes))
            {
				int dk = 0;
                // The flag passed to NotesUtil.GetInfo is 1 for ZYFP and 0 for any other type.
                if (_fpxx.Fplx == InvoiceType2.ZYFP)
                {
					dk = 1;
                }
				string dkqy = NotesUtil.GetInfo(invnotes, dk, "");
                if (dkqy != string.Empty)
                {
					return dkqy;
                }
			}
			return "";
        }

		private void PrintButtonMouseUp(object sender, MouseEventArgs e)
		{
			// Mouse_Location comes from TrackMouseLocation. Releasing outside the button clears
			// Can_print, and IssueInvoiceClick reads that flag.
			if (!printButton.ContentRectangle.Contains(Mouse_Location))
			{
				Can_print = false;
				return;
			}
			Can_print = true;
			// Pending grid edits are committed before the click handler reads the item rows.
			_CommitEditGrid();
			focusLabel.Focus();
		}

		private void TrackMouseLocation(object sender, MouseEventArgs e)
		{
			Mouse_Location = e.Location;
		}

        private void ClearPrintFlag(object sender, EventArgs e)
        {
			Can_print = false;
		}

        private void IssueInvoiceClick(object sender, EventArgs e)
        {
			TaxCard taxCard = TaxCardFactory.CreateTaxCard();
			DateTime taxTime = taxCard.TaxClock;
			// Only when Can_print is false is the tax clock checked for a due upload, moving the
			// billing date to it.
			if (!Can_print)
			{
				if (invoiceService.IsUploadDue(taxTime))
				{
					invoiceService.SetBillingDate(taxTime);
				}
			}
			if (_fpxx.GetSpxxs().Count == 0)
			{
				MessageManager.ShowMsgBox("INP-210001");
				return;
			}


			if (!_onlyShow)
			{
				if (clearUnitOnNameChange && zyfpTypeCombo.SelectedIndex == -1)
                {
					MessageManager.ShowMsgBox("INP-210002");
					return;
                }

				if (_fpxx.IsRed)
				{
					if (_fpxx.Fplx == InvoiceType2.PTFP && !ValidateRedAmount())
					{
						return;
					}
					if (_fpxx.Fplx == InvoiceType2.ZYFP && !string.IsNullOrEmpty(lastAmount))
					{
						// The absolute untaxed total must not exceed lastAmount. With lastAmount
						// "100" and a total of "-120", 120 > 100 shows the message and stops.
						if (Math.Abs(decimal.Parse(_fpxx.GetHjJeNotHs())).CompareTo(decimal.Parse(lastAmount)) > 0)
						{
							MessageManager.ShowMsgBox(ResourceStrings.StringTable.KKhhxK0eFw(9342), new string[] { decimal.Negate(decimal.Parse(lastAmount)).ToString(ResourceStrings.StringTable.KKhhxK0eFw(9366)), _fpxx.GetHjJeNotHs() });
							return;
						}
					}
				}
			}

			// With the lock off or overridden, each row's code and preference fields are cleared,
			// and XSYH is set to "不适用" ("not applicable").
			if (!FLBM_lock.isFlbm() || flbmOverride)
			{
				_fpxx.Bmbbbh = "";
				int i = _fpxx.GetSpxxs().Count;
				for (int j = 0; j < i; j++)
				{
					_fpxx.SetLslvbs(j, "");
					_fpxx.SetYhsm(j, "");
					_fpxx.SetXsyh(j, "不适用");
					_fpxx.SetFlbm(j, "");
					_fpxx.SetSpbh(j, "");
				}
			}
			if (!IsRestrictedMode())
			{
				List<Dictionary<InvoiceItemField, string>> splist = _fpxx.GetSpxxs();
				Dictionary<InvoiceItemField, string> sl;
				for (int i = 0; i < splist.Count; i++)
				{
					sl = splist[i];
					// A row whose LSLBS is "不适用", "免税" or "0.00" and whose HSBZ is empty is
					// rejected, unless its name is "合计" or contains the resource text. The message
					// reports the 1-based row number.
					if ((sl[InvoiceItemField.LSLBS] == "不适用" || sl[InvoiceItemField.LSLBS] == "免税" || sl[InvoiceItemField.LSLBS] == "0.00") && !(sl[InvoiceItemField.MC].ToString() == "合计" || sl[InvoiceItemField.MC].Contains(ResourceStrings.StringTable.KKhhxK0eFw(9374))) && sl[InvoiceItemField.HSBZ] == "")
					{
						MessageManager.ShowMsgBox("INP-241108", new string[] { (i + 1).ToString() });
						return;
					}
				}
			}
			if (!IsRestrictedMode())
			{
				List<Dictionary<InvoiceItemField, string>> splist = _fpxx.GetSpxxs();
				for (int i = 0; i < splist.Count; ++i)
				{
					// The first check has already passed, so these resets cannot change its
					// result.
					if (splist[i][InvoiceItemField.FPHXZ] == "不适用")
                    {
						_fpxx.SetYhsm(i, "");
					}
					if (splist[i][InvoiceItemField.ZKH] == "")
                    {
						_fpxx.SetXsyh(i, "不适用");
					}
				}
			}

			InvoiceInfo invoiceread = _fpxx.GetFpData();
			if (invoiceread == null)
			{
				MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
				// For this code Params[0] is a 1-based row number, so the grid is moved to row
				// i-1; a value of 0 skips that step.
				if (_fpxx.GetCode() == "INP-243106")
				{
					int i = int.Parse(_fpxx.Params[0]);
					if (i > 0)
					{
						_ShowDataGrid(_DataGridView, _fpxx.GetSpxx(i - 1), i - 1);
					}
				}
			}
			else
			{
                if (taxCard.IsQZD())
                {
					CheckInvoiceQZD qzd = new CheckInvoiceQZD();

					qzd.FPStatics();

					qzd.FPStaticsByMonth();

					// Adds this invoice's je to the season and month totals. With a month total of
					// 25000 and je 6000, monthsum is 31000, which is over 30000, so the user must
					// answer Yes to continue.
					double invoicesSum = InvoiceQZD.AllFPCurrentSeasonTotalAmount1 + Convert.ToDouble(invoiceread.je); // 本季发票金额
					double monthsum = InvoiceQZD.AllFPCurrentMonthTotalAmount1 + Convert.ToDouble(invoiceread.je); // 本月发票金额
                    // Subtracting je again logs the totals as they stood before this invoice.
                    logger.Error("1:" + (invoicesSum - Convert.ToDouble(invoiceread.je)) + "\t被取消发票:" + invoiceread.je);
                    logger.Error("1:" + (monthsum - Convert.ToDouble(invoiceread.je)) + "\t被取消发票:" + invoiceread.je);
                    if (invoicesSum > 90000.0 || monthsum > 30000.0)
                    {
						var ret = MessageManager.ShowMsgBox("INP-241109", new string[] { monthsum.ToString(), invoicesSum.ToString() });
						if (!(ret == DialogResult.Yes))
                        {
							return;
                        }
					}
				}

				if (isAllZeroRate)
				{
					if (_fpxx.Xfsh.Length != 0)
					{
						// A tax number of 15, 17, 18 or 20 characters passes; any other non-zero
						// length asks for confirmation, and only Yes continues.
						if (_fpxx.Xfsh.Length != 15
							&& _fpxx.Xfsh.Length != 17
							&& _fpxx.Xfsh.Length != 18
							&& _fpxx.Xfsh.Length != 20)
						{
							DialogResult r = MessageManager.ShowMsgBox("INP-241008", new String[] { "收款单位" });
							if (r != DialogResult.Yes)
							{
								return;
							}
						}
					}
				}
				else
				{
					// An empty buyer number on a PTFP invoice skips the length check.
					if (!(_fpxx.Fplx == InvoiceType2.PTFP && _fpxx.Gfsh.Length == 0))
					{
						if (_fpxx.Gfsh.Length != 15
							&& _fpxx.Gfsh.Length != 17
							&& _fpxx.Gfsh.Length != 18
							&& _fpxx.Gfsh.Length != 20)
						{
							DialogResult r = MessageManager.ShowMsgBox("INP-241008", new String[] { "购方纳税人" });
							if (r != DialogResult.Yes)
							{
								return;
							}
						}
					}
				}

				if (!_onlyShow && _fpxx.IsRed && invoiceread.fplx == InvoiceType2.ZYFP && !invoiceService.IsInvoiceIssued(invoiceread.redNum, invoiceread.fplx))
                {
					string err = invoiceService.GetErrorCode();
					MessageManager.ShowMsgBox(err, new string[] { invoiceread.redNum });
					return;
                }

				//替换购方名称为加密模式
				string szKey = "KEY_SALT_PLACEHOLDER" + _fpxx.Fpdm + _fpxx.Fphm;
				// The hash string is turned into UTF-16 bytes at two bytes per character. The
				// 32-byte AES key and the 16-byte IV are read from offsets 0 and 32, so the string
				// must have at least 24 characters.
				byte[] buf = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(szKey));
				byte[] pwd = new byte[32];
				Array.Copy(buf, 0, pwd, 0, 32);
				byte[] iv = new byte[16];
				Array.Copy(buf, 32, iv, 0, 16);
				byte[] curtime = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(DateTime.Now.ToString("yyyyMMddhh")), pwd, iv);
				// The plaintext is the encrypted hour stamp in Base64, the "@L-$j^" separator,
				// then Gfmc; the encrypted result replaces gfmc only in invoiceread.
				invoiceread.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(Convert.ToBase64String(curtime) + "@L-$j^" + _fpxx.Gfmc), pwd, iv));

				// In show-only mode the card call is skipped and the invoice is treated as issued.
				if (_onlyShow || _fpxx.MakeCardInvoice(invoiceread, false))
				{
					logger.Error("InvoiceForm.Print===" + invoiceread.retCode);

					if (_onlyShow || invoiceService.ValidateInvoice(invoiceread))
					{
						PrintInvoice(invoiceread);

						PropertyUtil.SetValue("receiver", reviewerCombo.Text);
						PropertyUtil.SetValue("drawer", payeeCombo.Text);

						if (!_onlyShow && sellerTaxNo != "")
						{
							FPDJHelper fpdj = new FPDJHelper();
							fpdj.InsertYkdj(sellerTaxNo, invoiceread.xsdjbh);
						}

						if (!_onlyShow && invoiceService.IsOnline())
						{
							try
							{
								if (SelectedFilePath != "")
								{ 
									string szFileName = System.IO.Path.GetFileName(SelectedFilePath);
									string sDes = string.Empty;
									// ImportDirectory is joined by plain concatenation, so it must
									// end with a separator. The "已开" ("issued") prefix is added
									// only once.
									if (!szFileName.StartsWith("已开"))
									{
										sDes = ImportDirectory + "已开" + szFileName;
									}
									else
									{
										sDes = ImportDirectory + szFileName;
									}
									System.IO.File.Move(SelectedFilePath, sDes);
									SelectedFilePath = string.Empty;
								}
							}
							catch (Exception ex)
							{
								// A move that fails because the file is in use by another process
								// is silently ignored; any other failure shows a message. The
								// upload below still runs in both cases.
								if (!ex.Message.Contains("正在被另一个进程使用"))
								{
									MessageBox.Show("清单移动失败！");
								}
							}

							UploadInvoiceXml(invoiceread);
							buyerName = string.Empty;
							dkfpCode = string.Empty;
						}

						if (!_onlyShow && autoUploadMenuItem.Checked)
						{
							SubmitProductRow(true);
						}
					}
					else
					{
						MessageManager.ShowMsgBox("INP-241103");
					}

					if (!_onlyShow)
					{
						if (invoiceService.CanIssue(_fpxx.Fplx))
						{
							InvoiceType2 fplx = _fpxx.Fplx;
							string[] param = invoiceService.GetInvoiceCodes(fplx);
							if (param != null && param.Length == 2)
							{
								if (new StartConfirmForm(_fpxx.Fplx, param).ShowDialog() == DialogResult.OK)
								{
									SetInvoiceCodeAndNumber(param);
								}
								else
								{
									// The base FormClosing handler is detached before Close, so it
									// does not run on this closing path.
									this.FormClosing -= new FormClosingEventHandler(base._InvoiceForm_FormClosing);
									this.Close();
								}
							}
							else
							{
								string code = invoiceService.GetErrorCode();
								MessageManager.ShowMsgBox(code);
								// A code of "0" keeps the form open after the message.
								if (code != "0")
								{
									this.FormClosing -= new FormClosingEventHandler(base._InvoiceForm_FormClosing);
									this.Close();
								}
							}
						}
						else
						{
							MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
							this.FormClosing -= new FormClosingEventHandler(base._InvoiceForm_FormClosing);
							this.Close();
						}
					}
				}
				else
				{
					MessageManager.ShowMsgBox(_fpxx.GetCode());

					// Codes starting with 75009 or 90786 start an upload in the main form and then
					// close this form.
					if (_fpxx.GetCode().StartsWith("75009") || _fpxx.GetCode().StartsWith("90786"))
					{
						FormMain.CallUpload();
						this.FormClosing -= new FormClosingEventHandler(base._InvoiceForm_FormClosing);
						this.Close();
					}
				}
			}
		}

		private void doPrintEwm(string name, string filepath)
        {

			string dirpath = Path.Combine(PropertyUtil.GetValue("PrintPath"), "图片\\" + name + "\\");
			if (!Directory.Exists(dirpath))
			{
				Directory.CreateDirectory(dirpath);
			}
			// The name has one-second resolution, and the writer overwrites, so two calls within
			// the same second under the same name leave only the last text.
			string fileName = string.Format("{0:yyyy-MM-dd-HH-mm-ss}", DateTime.Now) + ".txt";
			string filePath = dirpath + fileName;
            StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.UTF8);
			sw.Write(filepath);

			sw.Flush();
			sw.Close();
		}
	}
}
