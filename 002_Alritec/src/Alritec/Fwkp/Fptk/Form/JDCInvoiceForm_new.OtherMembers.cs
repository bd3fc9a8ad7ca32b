/*
 * Members the other JDCInvoiceForm_new pieces use but no piece declares. Two toolbar items are
 * read from the layout by name, since no field holds them. The state helpers reuse the form's
 * own view methods: after the device check and after a reset the header, seller side and rate
 * area are shown again through ResetInvoiceView, and SetReadOnly toggles the edit state of the
 * fields SetInputEnabled enables.
 */
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class JDCInvoiceForm_new
    {
        /// <summary>The layout file; the old-style form (JDCInvoiceForm_old) names its own.</summary>
        protected virtual string LayoutPath => "XML/JDCInvoice_new.xml";

        /// <summary>Menu item that opens the vehicle-invoice version setting.</summary>
        private ToolStripMenuItem versionMenuItem
        {
            get { return xmlComponentLoader.GetControlByName<ToolStripMenuItem>("versionMenuItem"); }
        }

        /// <summary>Toolbar button for the enterprise list; every constructor hides it.</summary>
        private ToolStripButton btnEnterpriseList
        {
            get { return xmlComponentLoader.GetControlByName<ToolStripButton>("btnEnterpriseList"); }
        }

        /// <summary>
        /// Runs once the device has given usable tax rates: the inputs are enabled and the new
        /// invoice's code, number, seller data and first rate are shown.
        /// </summary>
        private void Tax_device_on_Check_Changed()
        {
            SetInputEnabled(true);
            ResetInvoiceView();
        }

        /// <summary>
        /// After ResetFormState has rebuilt and cleared the invoice, shows its carried-over header
        /// and seller data again and reselects the first rate.
        /// </summary>
        private void UpdateControlState()
        {
            ResetInvoiceView();
        }

        /// <summary>
        /// readOnly true stops typing in the text boxes and the four entry combos; false lets the
        /// user edit an imported invoice before issuing it.
        /// </summary>
        private void SetReadOnly(bool readOnly)
        {
            foreach (AlritecTXT box in new AlritecTXT[] { InvoiceNoTextBox, DateBox, secondaryText, remarkText, textBox5, amountText, AmountBox,
                sellerAddressText, sellerBankText, sellerAccountText, sellerPhoneText, TotalAmountBox, quantityText, textBox14 })
            {
                box.ReadOnly = readOnly;
            }
            EditStyle edit = readOnly ? EditStyle.Null : EditStyle.AutoCompleteComboList;
            CodeCombo.Edit = edit;
            NameCombo.Edit = edit;
            NumberCombo.Edit = edit;
            MultiCombo3.Edit = edit;
        }
    }
}
