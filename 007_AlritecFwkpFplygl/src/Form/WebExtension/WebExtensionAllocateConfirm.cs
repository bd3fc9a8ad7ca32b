/*
 * Modal confirmation dialog for an allocation: it shows a machine number and an amount, and
 * reports the user's choice through DialogResult.
 */
using System;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using log4net;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    /// <summary>
    /// ≥–С™·Ζ…∫ÕΤΰΒλ»Ζ»œ
    /// </summary>
    public partial class WebExtensionAllocateConfirm : DockForm
    {
        private static readonly ILog LOG = LogUtil.GetLogger<WebExtensionAllocateConfirm>();//»’÷ΨΥθ―”

        /// <summary>
        /// Ζ«»ζ≤Έ–ΘΈΣΥζΤ‰…ηΝς∫ΆΫπΕν
        /// </summary>
        /// <param name="machineNumVisible">ΡήΖώΩ…ΦϊΒΡ¥ζ÷ά…ηΝς</param>
        /// <param name="machineNum">Ν‘Νή–Ά¥ζ÷ά…ηΝς</param>
        /// <param name="amount">Ν‘Νή –ΫπΕν</param>
        public WebExtensionAllocateConfirm(bool machineNumVisible, string machineNum, string amount)
        {
            //≥θ ΦΜ·∑Ϋ∑®÷–Βς”ΟΤš’Ι ΟΜ”–ΉψΜυάύΒΡ≥θ ΦΜ·∑Ϋ∑®
            InitializeParamForSuperClass();

            
            // InitializeParamForSuperClass must run first, because it builds the controls from the
            // XML layout and assigns lblBack and btnPrev, which are null before then.
            this.lblBack.Text = amount;
            // When machineNumVisible is false, the machineNum argument is ignored and a fixed text
            // is shown instead.
            if (machineNumVisible)
            {
                this.btnPrev.Text = machineNum;
            }
            else
            {
                this.btnPrev.Text = "ΈόΉ‘Ε·¥ζ÷ά–≈œΔ";
            }
        }


        /// <summary>
        /// »ΖΕ®
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void btnReadAllot_Click(object sender, EventArgs e)
        {
            // Yes here and No from the cancel button are the only results these handlers set;
            // closing the window another way leaves the standard Cancel result.
            DialogResult = DialogResult.Yes;
            this.Close();
        }

        /// <summary>
        /// »Γœϊ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btnReadAllotCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            this.Close();
        }
    }
}
