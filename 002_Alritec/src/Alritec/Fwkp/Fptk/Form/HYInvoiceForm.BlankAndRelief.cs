/*
 * Prepares a blank invoice on the form and keeps each item's tax-relief note in step with a policy
 * table in the local SQLite database. FillInvoiceFields acts only if the error helper says the
 * current invoice type can be issued. It saves a few header fields from the current invoice, calls
 * CreateInvoice, then writes the fetched code and number, those saved fields, the user and clerk
 * names and one empty item onto this.invoice. reset_fpxx walks the items and fills notes by flag
 * value or by table lookup, and yhzc_contain_slv reads the whole policy table on every call.
 * Closing the form needs a Yes to a prompt unless closeConfirmed is set.
 */
namespace Alritec.Fwkp.Fptk.Form
{
    using Alritec.Fwkp.BusinessObject;
    using Alritec.Fwkp.Print;
    using Alritec.Framework.MainForm;
    using Alritec.Framework.MainForm.UpDown;
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.Framework.Startup.Login;
    using kZbye5dvXD8RwE6BFH;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public partial class HYInvoiceForm : DockForm
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillInvoiceFields()
        {
            // When the type cannot be issued nothing changes, and the invoice keeps its current
            // code and number.
            if (this.invoiceService.CanIssue(this.invoice.Fplx))
            {
                InvoiceType2 fplx = this.invoice.Fplx;
                string[] strArray = this.invoiceService.GetInvoiceCodes(fplx);
                // A usable result holds exactly two entries, the code at index 0 and the number at
                // index 1. A null array or any other length gets fixed placeholder values instead.
                if ((strArray != null) && (strArray.Length == 2))
                {
                    string taxCode = this.invoiceService.GetTaxCode();
                    string corporation = this.invoiceService.GetCorporation();
                    // These fields are read before CreateInvoice and written back onto
                    // this.invoice after it, so the invoice ends up with the values it had before
                    // the call.
                    string kprq = this.invoice.Kprq;
                    string addressAndPhone = this.invoiceService.GetAddressAndPhone();
                    string bankAccount = this.invoiceService.GetBankAccount();
                    string zgswjg_dm = this.invoice.Zgswjg_dm;
                    string zgswjg_mc = this.invoice.Zgswjg_mc;
                    string jqbh = this.invoice.Jqbh;
                    // The value is read by key from the properties and passed to CreateInvoice
                    // with the current invoice type.
                    string value = PropertyUtil.GetValue(StringTable.KKhhxK0eFw(15618), StringTable.KKhhxK0eFw(2720));
                    this.CreateInvoice(false, value, this.invoice.Fplx);
                    this.invoice.Fpdm = strArray[0];
                    this.invoice.Fphm = strArray[1];
                    this.invoice.Kprq = kprq;
                    this.invoice.Jqbh = jqbh;
                    this.invoice.Zgswjg_mc = zgswjg_mc;
                    this.invoice.Zgswjg_dm = zgswjg_dm;
                    this.invoice.Xfsh = this.invoiceService.GetTaxCode();
                    this.invoice.Xfmc = this.invoiceService.GetCorporation();
                    // Issuer is the logged-in user's name. Payee and reviewer take whatever text
                    // the two combo boxes show right now, so an empty combo gives an empty name.
                    this.invoice.Kpr = UserInfo.Yhmc;
                    this.invoice.Skr = this.categoryCombo.Text;
                    this.invoice.Fhr = this.cmbReviewer.Text;
                    // One blank item tagged with currentCode is added, so the rebuilt invoice
                    // starts with a row to edit.
                    this.invoice.AddSpxx(new Spxx("", "", this.currentCode));
                }
                else
                {
                    this.invoice.Fpdm = StringTable.KKhhxK0eFw(6900);
                    this.invoice.Fphm = StringTable.KKhhxK0eFw(6924);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnOkClicked(object sender, EventArgs e)
        {
            // DialogResult is set before Close so that a caller that opened the form modally sees
            // OK.
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // With closeConfirmed unset, any answer other than Yes cancels the close. When the
            // close goes ahead, the handler is taken off the static FormMain event, so that event
            // no longer keeps a reference to this form.
            if (!this.closeConfirmed && (MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(17190)) != DialogResult.Yes))
            {
                e.Cancel = true;
            }
            else
            {
                FormMain.UpdateUserNameEvent -= new FormMain.UpdateUserNameDelegate(this.OnUserNameUpdated);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUserNameUpdated(string value)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFormSizeChanged(object sender, EventArgs e)
        {
            if (this.backgroundPanel != null)
            {
                // Set the location of the backgroundPanel control to be centered horizontally
                this.backgroundPanel.Location = new Point((base.Width - this.backgroundPanel.Width) / 2, this.backgroundPanel.Location.Y);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// Returns the highest code table version, or an empty string when blocked.
        /// </summary>
        protected string GetMaxBmbbbh()
        {
            if (this.IsLicenseBlocked())
            {
                return "";
            }
            // A new service is created on each call, and the result is not cached here.
            SPFLService service = new SPFLService();
            return service.GetMaxBMBBBH();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void reset_fpxx()
        {
            // Row i of this list is the same item that SetYhsm(i, …) and SetXsyh(i, …) write to,
            // so the index links reads and writes.
            List<Dictionary<InvoiceItemField, string>> FPXXlisttemp = this.invoice.GetSpxxs();
            for (int i = 0; i < FPXXlisttemp.Count; i++)
            {
                // The three flag checks come first, so a row that matches one of them never
                // reaches the table lookup.
                if (FPXXlisttemp[i][InvoiceItemField.YHZCBS] == StringTable.KKhhxK0eFw(2720))
                {
                    this.invoice.SetYhsm(i, StringTable.KKhhxK0eFw(5020));
                }
                else if (FPXXlisttemp[i][InvoiceItemField.YHZCBS] == StringTable.KKhhxK0eFw(3416))
                {
                    this.invoice.SetYhsm(i, StringTable.KKhhxK0eFw(4908));
                }
                else if (FPXXlisttemp[i][InvoiceItemField.YHZCBS] == StringTable.KKhhxK0eFw(6214))
                {
                    this.invoice.SetYhsm(i, StringTable.KKhhxK0eFw(4916));
                }
                else if (FPXXlisttemp[i][InvoiceItemField.YHZCMC].ToString() == StringTable.KKhhxK0eFw(3416))
                {
                    // The stored note text is split on three separators with empty parts dropped.
                    // The first part that the table lists for this row's tax rate becomes the
                    // note.
                    string[] strArray = FPXXlisttemp[i][InvoiceItemField.yhzcsm].ToString().Split(new string[] { StringTable.KKhhxK0eFw(16920), StringTable.KKhhxK0eFw(7948), StringTable.KKhhxK0eFw(16926) }, StringSplitOptions.RemoveEmptyEntries);

                    bool flag = false;
                    for (int j = 0; j < strArray.Length; j++)
                    {
                        // Passing false means the rate text is parsed and scaled by 100 before
                        // matching, so a rate of 0.5 becomes 50 followed by a fixed suffix.
                        if (this.yhzc_contain_slv(strArray[j], FPXXlisttemp[i][InvoiceItemField.SLV], false))
                        {
                            this.invoice.SetYhsm(i, strArray[j]);
                            flag = true;
                            break;
                        }
                    }
                    // If no part matched, the note keeps whatever value it had before and only the
                    // relief field is set.
                    if (flag)
                    {
                        this.invoice.SetXsyh(i, StringTable.KKhhxK0eFw(3416));
                    }
                    else
                    {
                        this.invoice.SetXsyh(i, StringTable.KKhhxK0eFw(2720));
                    }
                }
                else
                {
                    // Rows that match no flag and no policy name end up with an empty note.
                    this.invoice.SetXsyh(i, StringTable.KKhhxK0eFw(2720));
                    this.invoice.SetYhsm(i, "");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool yhzc_contain_slv(string yhzc, string slv, bool flag)
        {
            // Three specific rate texts are mapped to fixed match values and are never parsed. Any
            // other rate is parsed with double.Parse under the current culture when flag is false,
            // which throws on non-numeric text.
            if ((slv == StringTable.KKhhxK0eFw(4908)) || (slv == StringTable.KKhhxK0eFw(4916)))
            {
                slv = StringTable.KKhhxK0eFw(4926);
            }
            else if (slv == StringTable.KKhhxK0eFw(4586))
            {
                slv = StringTable.KKhhxK0eFw(4994);
            }
            else if (!flag)
            {
                slv = (double.Parse(slv) * 100.0).ToString() + StringTable.KKhhxK0eFw(5002);
            }
            // The whole table is read with no parameters and scanned in memory, once for every
            // call.
            string sql = StringTable.KKhhxK0eFw(17214);
            Alritec.Framework.Dao.IBaseDAO baseDAOSQLite = Alritec.Framework.Dao.BaseDAOFactory.GetBaseDAOSQLite();
            Dictionary<string, object> param = new Dictionary<string, object>();
            ArrayList list = baseDAOSQLite.querySQL(sql, param);
            foreach (Dictionary<string, object> dictionary in list)
            {
                // A row whose rate column is empty matches the policy whatever the rate is.
                if ((dictionary[StringTable.KKhhxK0eFw(4028)].ToString() == yhzc) && (dictionary[StringTable.KKhhxK0eFw(3860)].ToString() == ""))
                {
                    return true;
                }
                // Contains is a plain substring test, so slv only has to appear somewhere in the
                // row's listed rates.
                if ((dictionary[StringTable.KKhhxK0eFw(4028)].ToString() == yhzc) && dictionary[StringTable.KKhhxK0eFw(3860)].ToString().Contains(slv))
                {
                    return true;
                }
            }
            // Returns false when there is no row for the policy or none that covers the rate.
            return false;
        }
    }
}
