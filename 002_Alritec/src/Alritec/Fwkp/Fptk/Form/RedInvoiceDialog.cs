/*
 * Runs a three-step wizard for a red invoice: enter and confirm an authorization code, enter the
 * original invoice code and number, then review what the tax server returns for that invoice. The
 * constructor wires the controls from an XML layout. Load picks the first step, and Continue and
 * Return move currentStep up or down by one through GoToStep. Each step method sets the tab page,
 * buttons and step indicator, then records the new currentStep. Finishing the last step sets
 * DialogResult to OK. The codes and invoice data the steps collect stay in the internal fields.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Properties;
using App.InvoiceServices;
using App.Invoicing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
	public class RedInvoiceDialog : BaseForm
	{
		private IContainer components;

		private XmlComponentLoader xmlComponentLoader;

		private AlritecLBL lblCheck;

		private NoPasteText txtInvoiceNumber;

		private NoPasteText txtInvoiceCode;

		private AlritecBTN btnCancel;

		private AlritecBTN btnContinue;

		private AlritecBTN btnReturn;

		private AlritecTXT txtCheck;

		private AlritecLBL lblSet;

		private TextBoxRegex txtCheckPwd;

		private TextBoxRegex txtSetPwd;

		private AlritecTAB tabInfo;

		private TabPage tabSetPwd;

		private TabPage tabCheckPwd;

		private TabPage tabCheck;

		private PictureBox picStep3;

		private PictureBox picStep2;

		private PictureBox picStep1;

		private AlritecLBL lblStep1;

		private AlritecLBL lblStep2;

		private AlritecLBL lblStep3;

		private AlritecBTN btnSave;

		/// <summary>
		/// Wizard position: 0 is code entry, 1 is original-invoice entry, 2 is the query result.
		/// Continue and Return add or subtract one and pass the result to GoToStep, so every step
		/// method must leave this value correct.
		/// </summary>
		private int currentStep;

		private Color inactiveColor;

		private Color activeColor;

		/// <summary>
		/// Filled in as the steps succeed; internal so other code in the assembly can read the
		/// results after the dialog closes.
		/// </summary>
		internal string accessCode;

		internal string invoiceCode;

		internal string invoiceNumber;

		internal InvoiceInfo invoiceInfo;

		/// <summary>
		/// Only consulted by CheckOriginalInvoice, where it makes KP-type special invoices fail the
		/// check.
		/// </summary>
		internal bool isSpecialMode;

		private InvoiceType2 invoiceType;

		/// <summary>
		/// True when TaxCardInstance.QYLX.ISTLQY is set and the invoice type is HYFP; the wizard
		/// then starts at step 1 and never shows the code pages.
		/// </summary>
		private bool skipAccessCode;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RedInvoiceDialog));
            this.xmlComponentLoader = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();

            this.xmlComponentLoader.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader.Name = "CAfMfYylff";
            this.xmlComponentLoader.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.xmlComponentLoader.Size = new System.Drawing.Size(574, 372);
            this.xmlComponentLoader.TabIndex = 0;
            this.xmlComponentLoader.Tag = resources.GetObject("CAfMfYylff.Tag");
            this.xmlComponentLoader.XMLPath = "Custom/Fptk/Controls/HzfpTip.xml";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(574, 372);
            this.Controls.Add(this.xmlComponentLoader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HZFPTK";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Tag = resources.GetObject("$this.Tag");
            this.Text = "红字发票提示";
            this.Load += new System.EventHandler(this.RedInvoiceDialog_Load);
            this.ResumeLayout(false);
        }

        private void InitializeControls()
		{
			// InitializeComponent must run first because it creates xmlComponentLoader, which
			// loads the layout that every lookup below reads.
			InitializeComponent();
			txtInvoiceNumber = xmlComponentLoader.GetControlByName<NoPasteText>("txtMm");
			txtInvoiceCode = xmlComponentLoader.GetControlByName<NoPasteText>("txtDm");
			btnCancel = xmlComponentLoader.GetControlByName<AlritecBTN>("btnCancel");
			btnContinue = xmlComponentLoader.GetControlByName<AlritecBTN>("btnContinue");
			btnReturn = xmlComponentLoader.GetControlByName<AlritecBTN>("btnReturn");
			txtCheckPwd = xmlComponentLoader.GetControlByName<TextBoxRegex>("txtCheckPWD");
			txtSetPwd = xmlComponentLoader.GetControlByName<TextBoxRegex>("txtSetPWD");
			lblCheck = xmlComponentLoader.GetControlByName<AlritecLBL>("lblCheck");
			lblSet = xmlComponentLoader.GetControlByName<AlritecLBL>("lblSet");
			txtCheck = xmlComponentLoader.GetControlByName<AlritecTXT>("txtCheck");
			tabInfo = xmlComponentLoader.GetControlByName<AlritecTAB>("tabInfo");
			tabSetPwd = xmlComponentLoader.GetControlByName<TabPage>("tabSetPwd");
			tabCheckPwd = xmlComponentLoader.GetControlByName<TabPage>("tabCheckPwd");
			tabCheck = xmlComponentLoader.GetControlByName<TabPage>("tabCheck");
			picStep1 = xmlComponentLoader.GetControlByName<PictureBox>("picStep1");
			picStep2 = xmlComponentLoader.GetControlByName<PictureBox>("picStep2");
			picStep3 = xmlComponentLoader.GetControlByName<PictureBox>("picStep3");
			lblStep3 = xmlComponentLoader.GetControlByName<AlritecLBL>("lblStep3");
			lblStep2 = xmlComponentLoader.GetControlByName<AlritecLBL>("lblStep2");
			lblStep1 = xmlComponentLoader.GetControlByName<AlritecLBL>("lblStep1");
			btnSave = xmlComponentLoader.GetControlByName<AlritecBTN>("btnSave");
			txtCheck.ScrollBars = ScrollBars.Vertical;
			btnCancel.Click += btnCancel_Click;
			btnContinue.Click += btnContinue_Click;
			btnReturn.Click += btnReturn_Click;
			btnSave.Click += btnSave_Click;
			txtSetPwd.KeyPress += DigitsOnly_KeyPress;
			txtCheckPwd.KeyPress += DigitsOnly_KeyPress;
			txtSetPwd.TextChanged += txtSetPwd_TextChanged;
			// The invoice code and number boxes also get KeyDown filtering and have IME disabled,
			// so only ASCII digits reach them.
			txtInvoiceCode.KeyPress += DigitsOnly_KeyPress;
			txtInvoiceNumber.KeyPress += DigitsOnly_KeyPress;
			txtInvoiceCode.KeyDown += DigitsOnly_KeyDown;
			txtInvoiceNumber.KeyDown += DigitsOnly_KeyDown;
			txtInvoiceCode.ImeMode = ImeMode.Disable;
			txtInvoiceNumber.ImeMode = ImeMode.Disable;
			picStep1.BackgroundImage = Resources.ImageResource34();
			picStep1.BackgroundImageLayout = ImageLayout.Stretch;
			picStep2.BackgroundImage = Resources.ImageResource35();
			picStep2.BackgroundImageLayout = ImageLayout.Stretch;
			picStep3.BackgroundImage = Resources.ImageResource36();
			picStep3.BackgroundImageLayout = ImageLayout.Stretch;
		}

		internal RedInvoiceDialog(InvoiceType2 fplx)
		{
			components = null;
			currentStep = 0;
			inactiveColor = Color.FromArgb(165, 180, 191);
			activeColor = Color.FromArgb(255, 150, 50);
			accessCode = string.Empty;
			invoiceCode = string.Empty;
			invoiceNumber = string.Empty;
			invoiceInfo = null;
			InitializeControls();
			txtSetPwd.PasswordChar = '*';
			txtCheckPwd.PasswordChar = '*';
			txtSetPwd.MaxLength = 16;
			txtCheckPwd.MaxLength = 16;
			// These lengths match the 10-digit and 8-digit patterns that QueryInvoice enforces.
			txtInvoiceCode.MaxLength = 10;
			txtInvoiceNumber.MaxLength = 8;
			invoiceType = fplx;
			skipAccessCode = TaxCardInstance.QYLX.ISTLQY && fplx == InvoiceType2.HYFP;
		}

		private void RedInvoiceDialog_Load(object sender, EventArgs e)
		{
			if (invoiceType == InvoiceType2.HYFP)
			{
				// For HYFP invoices the label text is changed by replacing one fixed phrase inside
				// the existing text.
				lblSet.Text = lblSet.Text.Replace("税控专用", "增值税机动车销售统一");
			}
			// The step labels are numbered in reverse: lblStep3 is the first step. Hiding it
			// renumbers the other two ("2" to "1", "3" to "2") and shifts them and their pictures
			// 90 pixels left to close the gap.
			if (skipAccessCode)
			{
				picStep1.Visible = false;
				lblStep3.Visible = false;
				lblStep2.Text = lblStep2.Text.Replace("2", "1");
				lblStep1.Text = lblStep1.Text.Replace("3", "2");
				lblStep2.Location = new Point(lblStep2.Location.X - 90, lblStep2.Location.Y);
				lblStep1.Location = new Point(lblStep1.Location.X - 90, lblStep1.Location.Y);
				picStep2.Location = new Point(picStep2.Location.X - 90, picStep2.Location.Y);
				picStep3.Location = new Point(picStep3.Location.X - 90, picStep3.Location.Y);
				GoToStep(1);
			}
			else
			{
				GoToStep(0);
			}
		}

		private void GoToStep(int a)
		{
			switch (a)
			{
			case 0:
				ShowInputStep();
				break;
			case 1:
				// Step 1 either just shows the invoice entry page (when codes are skipped) or
				// validates the code pages through ConfirmInput.
				if (skipAccessCode)
				{
					ShowInvoiceInputStep();
				}
				else
				{
					ConfirmInput();
				}
				break;
			case 2:
				QueryInvoice();
				break;
			case 3:
				CloseWithOk();
				break;
			}
		}

		private void ShowInvoiceInputStep()
		{
			Text = "红字增值税机动车销售统一发票提示";
			btnReturn.Visible = false;
			btnContinue.Visible = true;
			btnContinue.Enabled = true;
			btnContinue.Text = "继续(&N)";
			tabInfo.SelectedIndex = 1;
			UpdateStepIndicator(1);
			currentStep = 1;
		}

		/// <summary>
		/// When currentStep is already 0 (first display), Continue stays disabled until
		/// txtSetPwd_TextChanged sees text. On return from step 1 the typed code is still there, so
		/// the button is left enabled.
		/// </summary>
		public void ShowInputStep()
		{
			tabInfo.SelectedIndex = 0;
			UpdateStepIndicator(0);
			txtSetPwd.Select();
			btnReturn.Visible = false;
			btnContinue.Visible = true;
			if (currentStep == 0)
			{
				btnContinue.Enabled = false;
			}
			currentStep = 0;
		}

		private void UpdateStepIndicator(int a)
		{
			// Colours every step up to the given one with activeColor. Example: 1 lights lblStep3
			// and lblStep2 and leaves lblStep1 in inactiveColor.
			if (a == 0)
			{
				picStep1.BackgroundImage = Resources.ImageResource31();
				picStep2.BackgroundImage = Resources.ImageResource35();
				lblStep3.BackColor = activeColor;
				lblStep2.BackColor = inactiveColor;
				lblStep1.BackColor = inactiveColor;
			}
			else if (a == 1)
			{
				if (skipAccessCode)
				{
					picStep2.BackgroundImage = Resources.ImageResource31();
				}
				else
				{
					picStep2.BackgroundImage = Resources.VfgPisaS72();
				}
				picStep3.BackgroundImage = Resources.ImageResource36();
				lblStep3.BackColor = activeColor;
				lblStep2.BackColor = activeColor;
				lblStep1.BackColor = inactiveColor;
			}
			else if (a == 2)
			{
				picStep3.BackgroundImage = Resources.ImageResource33();
				lblStep3.BackColor = activeColor;
				lblStep2.BackColor = activeColor;
				lblStep1.BackColor = activeColor;
			}
		}

		public void ConfirmInput()
		{
			string text = txtSetPwd.Text.Trim();
			string text2;
			// The code match is only checked when coming from step 0. Coming back from step 2 (via
			// Return) skips both this check and ValidateAccessCode, so the code accepted earlier
			// is not validated again.
			if (currentStep == 0)
			{
				text2 = txtCheckPwd.Text.Trim();
				// A code is rejected if the two entries differ or if it begins with "1".
				if (!text.Equals(text2) || text.StartsWith("1"))
				{
					MessageManager.ShowMsgBox("两次输入的授权码不一致或者不正确！");
					currentStep = 0;
					return;
				}
			}
			InvoiceDataMapper invoiceService = new InvoiceDataMapper();
			if (currentStep == 2 || ValidateAccessCode(text))
			{
				currentStep = 1;
				accessCode = text;
				Text = "红字增值税机动车销售统一发票提示";
				tabInfo.SelectedIndex = 1;
				UpdateStepIndicator(1);
				btnReturn.Visible = true;
				btnContinue.Visible = true;
				btnContinue.Enabled = true;
				btnContinue.Text = "继续(&N)";
			}
			else
			{
				currentStep = 0;
			}
		}

		private bool ValidateAccessCode(string code)
		{
            IInvoiceService invoiceService = new InvoiceDataMapper();
			// IsInvoiceIssued returning false shows a message taken from the service together with
			// the code. If it returns true, a code whose first six characters are "376001" is
			// still refused for this purpose.
			if (invoiceService.IsInvoiceIssued(code, invoiceType))
			{
				if (code.Substring(0, 6) == "376001")
				{
					MessageManager.ShowMsgBox("只对普通发票授权专用发票的授权码不能用于机动车授权", new string[1]
					{
						code
					});
					return false;
				}
			}
			else
			{
				MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), "授权码：{0}", new string[1]
				{
					code
				});
				return false;
			}
			return true;
		}

		public void QueryInvoice()
		{
			btnSave.Enabled = false;
			invoiceCode = txtInvoiceCode.Text.Trim();
			invoiceNumber = txtInvoiceNumber.Text.Trim();
			// Fails when a code is given but the number is empty, or when the number is made only
			// of zeros. Example: code "1234567890" with number "" fails, and number "00000000"
			// fails.
			if (!((invoiceCode.Length == 0 || invoiceNumber.Length != 0) && (invoiceNumber == "" || invoiceNumber.Trim('0') != "")))
			{
				MessageManager.ShowMsgBox("原发票号码为空或格式不正确，请检查！");
				currentStep = 1;
				return;
			}
			if (invoiceCode != "" && invoiceCode.Trim('0') == "")
			{
				MessageManager.ShowMsgBox("原发票代码必须为10位长度，且由数字组成，请仔细检查录入的原发票代码信息！");
				currentStep = 1;
			}
			else
			{
				// A number without a code, or a code that is not exactly 10 characters long, stops
				// the query here. When both fields are empty, all format checks pass and the query
				// runs with an empty code and num 0.
				if ((invoiceCode.Length == 0 && invoiceNumber.Length != 0) || (invoiceCode.Length > 0 && invoiceCode.Length != 10))
				{
					MessageManager.ShowMsgBox("原发票代码必须为10位长度，请仔细检查录入的原发票代码信息！");
					currentStep = 1;
					return;
				}
				int num = 0;
				if (invoiceCode != "" && invoiceNumber != "")
				{
					Regex regex = new Regex("^\\d{10}$");
					Regex regex2 = new Regex("^\\d{8}$");
					// Both regexes must match, and the number must parse. num holds the parsed
					// value, so "00001234" becomes 1234.
					if (!regex.IsMatch(invoiceCode) || !regex2.IsMatch(invoiceNumber) || !int.TryParse(invoiceNumber, out num))
					{
						MessageManager.ShowMsgBox("原发票号码只能数字组成且为8位长度，原发票代码只能由数字组成且为10位长度，请仔细检查录入信息！");
						currentStep = 1;
						return;
					}
				}
				IInvoiceService invoiceService = new InvoiceDataMapper();
				string[] array = invoiceService.GetInvoiceCodes(invoiceType);
				// The last code and number stored by the service are compared numerically on the
				// number part. Example: a stored "1234" matches a newly entered "00001234", and
				// the entry is refused as a repeat.
				if (array != null && array.Length == 2 && array[0] == invoiceCode && int.Parse(array[1]) == num)
				{
					MessageManager.ShowMsgBox("与上次输入的原发票信息相同，请重新输入新的原发票信息或者按‘返回’按钮");
					currentStep = 1;
				}
				else
				{
					invoiceInfo = invoiceService.QueryInvoice(invoiceType, invoiceCode, num);
					// A found invoice that fails CheckOriginalInvoice disables Continue so the
					// wizard cannot finish. When nothing is found, Continue stays enabled. Preview
					// (btnSave) is only enabled when an invoice came back.
					if (invoiceInfo != null)
					{
						string text = CheckOriginalInvoice();
						if (text != "")
						{
							lblCheck.Text = "原发票金额不符合开具红字发票规则的信息；";
							txtCheck.Text = $"说明：{text}";
							btnContinue.Enabled = false;
						}
						else
						{
							lblCheck.Text = "通过从主服务器网络查询获取到原发票的相应信息如下：";
							txtCheck.Text = HzfpHelper.GetInvMainInfo(invoiceType, invoiceInfo);
							btnContinue.Enabled = true;
						}
						btnSave.Enabled = true;
					}
					else
					{
						lblCheck.Text = "通过从主服务器网络查询获取到原发票的相应信息如下：";
						txtCheck.Text = "税局中没有查询到此原发票号码和代码对应的正确发票！\r\n\r\n可能的原因：\r\n<1>.不是在主服务器上开具的发票；\r\n<2>.外地开具在分机上的发票；\r\n<3>.此发票不是在当前单位名下开具的发票；\r\n<4>.网络发生故障；\r\n<5>.您输入的发票号码和发票代码都不正确；\r\n\r\n请检查您输入的原发票号码和代码以及您当前的纳税人名称与原发票是否相符！";
						btnContinue.Enabled = true;
					}
					tabInfo.SelectedIndex = 2;
					UpdateStepIndicator(2);
					btnContinue.Focus();
					btnReturn.Visible = true;
					btnContinue.Visible = true;
					btnReturn.Text = "返回(&T)";
					btnContinue.Text = "红字发票预览(&P)";
					currentStep = 2;
				}
			}
		}

		/// <summary>
		/// Returns the reason for the first rule the original invoice breaks, checked in this
		/// order: negative amount (je), void flag (zfbz), then for ZYFP invoices the special-mode
		/// KP rule. An empty string means the invoice passed.
		/// </summary>
		private string CheckOriginalInvoice()
		{
			string result = "";
			if (decimal.Parse(invoiceInfo.je).CompareTo(decimal.Parse("0")) < 0)
			{
				result = "原发票金额不能为负数";
			}
			else if (invoiceInfo.zfbz)
			{
				result = "原发票已作废";
			}
			else if (invoiceInfo.fplx == InvoiceType2.ZYFP)
			{
				if (isSpecialMode && invoiceInfo.zyfpLx == ZYFP_LX.KP)
				{
					result = "不能开具以红字试题申报的专票作为抵扣依据的红字专票";
				}
			}
			return result;
		}

		public void CloseWithOk()
		{
			base.DialogResult = DialogResult.OK;
		}

		private void DigitsOnly_KeyPress(object a, KeyPressEventArgs b)
		{
			// Lets backspace, characters '%' through '(', '.' and control character 17 through.
			// Any other non-digit is swallowed.
			if (b.KeyChar == '\b' || (b.KeyChar >= '%' && b.KeyChar <= '(') || b.KeyChar == '.' || b.KeyChar == '\u0011')
			{
				b.Handled = false;
			}
			else if (!char.IsDigit(b.KeyChar))
			{
				b.Handled = true;
			}
		}

		private void DigitsOnly_KeyDown(object a, KeyEventArgs b)
		{
			// Key codes 8, 37 to 40, 46 and 17 (backspace, arrows, delete, Ctrl) pass. Otherwise
			// only top-row digits (48 to 57) and keypad digits (96 to 105) are allowed, and Shift
			// suppresses any key so that shifted symbols cannot be typed.
			if (b.KeyValue == 8 || (b.KeyValue >= 37 && b.KeyValue <= 40) || b.KeyValue == 46 || b.KeyValue == 17)
			{
				b.SuppressKeyPress = false;
			}
			else
			{
				if (b.KeyValue < 48 || (b.KeyValue > 57 && (b.KeyValue < 96 || b.KeyValue > 105)))
				{
					b.SuppressKeyPress = true;
				}
				if (b.Shift)
				{
					b.SuppressKeyPress = true;
				}
			}
		}

		private void txtSetPwd_TextChanged(object a, EventArgs b)
		{
			TextBoxRegex textBoxRegex = (TextBoxRegex)a;
			if (textBoxRegex.Text.Length > 0)
			{
				btnContinue.Enabled = true;
			}
			else
			{
				btnContinue.Enabled = false;
			}
		}

		private void btnReturn_Click(object a, EventArgs b)
		{
			// From step 2 this leads back into ConfirmInput, which sees currentStep 2 and returns
			// to the invoice entry page without checking the code again.
			GoToStep(currentStep - 1);
		}

		private void btnContinue_Click(object a, EventArgs b)
		{
			GoToStep(currentStep + 1);
		}

		private void btnCancel_Click(object a, EventArgs b)
		{

            base.DialogResult = DialogResult.Cancel;
        }

        private void btnSave_Click(object a, EventArgs b)
		{
			List<string[]> list = new List<string[]>();
			// One preview row: the type string, the entered code and number, then "1". Only ZYFP
			// and HYFP have a preview form. For other types nothing is shown.
			string[] item = new string[4]
			{
				Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(invoiceType),
				invoiceCode,
				invoiceNumber,
				"1"
			};
			list.Add(item);
			BaseForm baseForm = null;
			if (invoiceType == InvoiceType2.ZYFP)
			{
				baseForm = new InvoiceShowForm(flag: false, 0, list);
			}
			else if (invoiceType == InvoiceType2.HYFP)
			{
				baseForm = new HYInvoiceForm(flag: false, 0, list);
			}
			if (baseForm != null)
			{
				DialogResult dialogResult = baseForm.ShowDialog();
				baseForm.Dispose();
			}
		}
	}
}
