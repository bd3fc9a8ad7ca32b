/*
 * Re-initialises the tax invoicing system from a fixed dialog whose controls are built from an XML
 * layout and looked up by name. The constructor reads the login name and the tax card clock.
 * Typing a password enables OK only when the password matches that login name. OK then runs
 * backup, table clearing, an optional manager rename and invoice repair in that order. It finally
 * stores the clock's year and zero-padded month as the start period.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Xtsz.BLL;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alritec.Fwkp.Xtsz.Forms
{
	public class InitialForm : DockForm
	{
		private IContainer components = null;

		/// <summary>
		/// Builds every visible control from lib/Xtsz/XtszModule.xml; the button and text fields
		/// are fetched from it by name.
		/// </summary>
		private XmlComponentLoader xmlComponentLoader1;

		private AlritecBTN btnOk;

		private AlritecBTN btnCancel;

		private AlritecTXT txtAccount;

		private AlritecTXT txtPassWord;

		private AlritecTXT txtYear;

		private AlritecTXT txtMonth;

		private TaxEntityBLL xxsz;

		/// <summary>
		/// Login name read at construction. The password is checked against this value, and it
		/// becomes the new name once OK is pressed.
		/// </summary>
		private string strAccount;

		/// <summary>
		/// Card clock month captured once at construction and later passed to invoice repair.
		/// </summary>
		private int Mnow;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			ComponentResourceManager managerResources = new ComponentResourceManager(typeof(InitialForm));
			this.xmlComponentLoader1 = new XmlComponentLoader();
			base.SuspendLayout();
			this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
			this.xmlComponentLoader1.Dock = DockStyle.Fill;
			this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
			this.xmlComponentLoader1.Name = "xmlComponentLoader1";
			this.xmlComponentLoader1.Size = new System.Drawing.Size(452, 366);
			this.xmlComponentLoader1.TabIndex = 0;
			this.xmlComponentLoader1.Tag = managerResources.GetObject("xmlComponentLoader1.Tag");
			this.xmlComponentLoader1.Text = "初始化设置";
			this.xmlComponentLoader1.XMLPath = "lib/Xtsz/XtszModule.xml";
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(452, 366);
			base.Controls.Add(this.xmlComponentLoader1);
			base.Icon = (System.Drawing.Icon)managerResources.GetObject("$this.Icon");
			base.Location = new System.Drawing.Point(0, 0);
			base.Name = "InitialForm";
			base.TabText = "初始化设置";
			base.Tag = managerResources.GetObject("$this.Tag");
			this.Text = "初始化设置";
			base.ResumeLayout(false);
		}

		private void SetComponents()
		{
			this.InitializeComponent();
			base.MinimizeBox = false;
			base.MaximizeBox = false;
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.btnOk = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("BtnOk");
			// OK starts disabled and is enabled only by a matching password.
			this.btnOk.Enabled = false;
			this.btnOk.Click+= new EventHandler(this.btnOk_Click);
			this.btnCancel = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("BtnCancel");
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.txtAccount = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("TxtAccount");
			this.txtPassWord = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("TxtPassWord");
			this.txtPassWord.PasswordChar = '*';
			this.txtPassWord.TextChanged+= new EventHandler(this.txtPassWord_TextChanged);
			this.txtYear = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("TxtYear");
			this.txtYear.Enabled = false;
			this.txtMonth = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("TxtMonth");
			this.txtMonth.Enabled = false;
			base.Load += new EventHandler(this.FrmFPInit_Load);
		}

		public InitialForm()
		{
			this.components = null;
			// These instances are replaced by the controls that SetComponents looks up by name.
			this.btnOk = new AlritecBTN();
			this.btnCancel = new AlritecBTN();
			this.txtAccount = new AlritecTXT();
			this.txtPassWord = new AlritecTXT();
			this.txtYear = new AlritecTXT();
			this.txtMonth = new AlritecTXT();
			this.xxsz = new TaxEntityBLL();
			this.strAccount = "";
			this.Mnow = 0;
			this.SetComponents();
			// Fills strAccount through the ref parameter.
			this.xxsz.GetLoginName(ref this.strAccount);
			this.txtAccount.Text = this.strAccount;
			// Year and month come from separate GetCardClock calls.
			this.txtYear.Text = base.TaxCardInstance.GetCardClock().Year.ToString();
			this.txtMonth.Text = base.TaxCardInstance.GetCardClock().Month.ToString();
			this.Mnow = base.TaxCardInstance.GetCardClock().Month;
			base.AcceptButton = this.btnOk;
		}

		private void FrmFPInit_Load(object sender, EventArgs e)
		{
			string s = this.txtYear.Text;
			// Pads single-digit months, so month 3 is written as the year followed by 03, while
			// month 11 is appended unchanged.
			if (this.txtMonth.Text.Trim().Length < 2)
			{
				s = s + "0" + this.txtMonth.Text.ToString();
			}
			else
			{
				s += this.txtMonth.Text.ToString();
			}
			// Runs on load, so the period is stored even if the dialog is then cancelled.
			PropertyUtil.SetValue("XXSZInitDate", s);
			PropertyUtil.Save();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			try
			{
				// With a blank account nothing runs and only focus returns to the field.
				if (this.txtAccount.Text.ToString().Trim() != "")
				{
					// Keeps the old name so a rename happens only when the field was edited.
					string strOldUser = this.strAccount;
					this.strAccount = this.txtAccount.Text.ToString();
					// The backup comes before clearing, and each failure shows its message and
					// stops, leaving the later steps undone.
					if (!this.xxsz.DataBack())
					{
						MessageManager.ShowMsgBox("XXSZ_001");
						return;
					}
					if (!this.ClearTable())
					{
						MessageManager.ShowMsgBox("XXSZ_002");
						return;
					}
					if (strOldUser != this.strAccount)
					{
						if (!this.UpdateManager(strOldUser, this.strAccount))
						{
							MessageManager.ShowMsgBox("INF_fpx_365");
							return;
						}
						this.xxsz.SetManagerName(this.strAccount);
					}
					this.InformationRepair(this.Mnow);
					string s = this.txtYear.Text;
					if (this.txtMonth.Text.Trim().Length < 2)
					{
						s = s + "0" + this.txtMonth.Text.ToString();
					}
					else
					{
						s += this.txtMonth.Text.ToString();
					}
					PropertyUtil.SetValue("XXSZInitDate", s);
					PropertyUtil.Save();
					base.Close();
				}
				this.txtAccount.Focus();
			}
			catch (Exception ex)
			{
				MessageManager.ShowMsgBox("INP_FINFO_024", new string[1]
				{
					ex.Message
				});
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void txtPassWord_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// For non-admins the button state is left untouched.
				if (this.xxsz.IsAdmin())
				{
					// Compares against the name read at load, not the text currently in the
					// account field.
					if (this.xxsz.IsMatch(this.strAccount, this.txtPassWord.Text.Trim()))
					{
						this.btnOk.Enabled = true;
					}
					else
					{
						this.btnOk.Enabled = false;
					}
				}
			}
			catch (Exception ex)
			{
				MessageManager.ShowMsgBox("INP_FINFO_024", new string[1]
				{
					ex.Message
				});
			}
		}

		private bool ClearTable()
		{
			bool result;
			try
			{
				// Exceptions are reported here and turned into false, so btnOk_Click shows
				// XXSZ_002 rather than its generic catch message.
				result = this.xxsz.CleanTable();
				return result;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleError(ex);
				result = false;
				return result;
			}
		}

		private bool UpdateManager(string oldName, string newName)
		{
			bool result;
			try
			{
				// Errors become false, which makes btnOk_Click show INF_fpx_365 and skip
				// SetManagerName.
				result = this.xxsz.UpdateManager(oldName, newName);
				return result;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleError(ex);
				result = false;
				return result;
			}
		}

		private bool InformationRepair(int intMonth)
		{
			bool result;
			try
			{
				result = this.xxsz.InvoiceRepair(intMonth);
				return result;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleError(ex);
				result = false;
				return result;
			}
		}
	}
}
