/*
 * Shows a fixed-size dialog that confirms the start of issuing invoices. The invoice type and the
 * card's code and number come from the constructor, and OK or Cancel becomes the DialogResult.
 * Controls are built from an XML layout by XmlComponentLoader and fetched by name. Initialize must
 * therefore run before any label or button field is touched.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.BusinessObject;


namespace Alritec.Fwkp.Fptk.Form
{
    public class StartConfirmForm : BaseForm
    {
        #region Private Fields (8)

        private IContainer components = null;
        private XmlComponentLoader xmlComponentLoader1;
        private AlritecLBL lb_fpzl;
        private AlritecLBL lb_startNumber;
        private AlritecLBL lb_totalCount;
        private AlritecBTN btn_ok;
        private AlritecLBL lb_note;
        private AlritecBTN btn_cancel;

        #endregion Private Fields

        #region Constructors (1)

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fplx">票种</param>
        public StartConfirmForm(InvoiceType2 fplx, string[] icn)
        {
            // The label fields stay null until Initialize has fetched them from the loaded layout,
            // so this call has to come first.
            Initialize();
            // Only the CPYFP type sets an extra note text; other types keep whatever the layout
            // gives lb_note.
            if (fplx == InvoiceType2.CPYFP)
            {
                this.lb_note.Text = "（中石化加油站发票不支持红票、正数负开功能）";
            }
            this.lb_fpzl.Text = GetFplzString(fplx);
            // icn needs at least two entries, the card's current code at index 0 and the start
            // number at index 1; a shorter array throws IndexOutOfRangeException.
            this.lb_startNumber.Text = icn[1];
            this.lb_totalCount.Text = icn[0];
        }

        #endregion Constructors

        #region Private Methods

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Setting DialogResult lets a ShowDialog caller read OK, and Close ends the modal
            // loop.
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        /// <summary>
        /// Maps each known type to its enum name as text; any other value returns null, which
        /// leaves the label empty.
        /// </summary>
        private string GetFplzString(InvoiceType2 fplx)
        {
            if (fplx == InvoiceType2.ZYFP)
            {
                return "Zyfp";
            }
            else if (fplx == InvoiceType2.PTFP)
            {
                return "Ptfp";
            }
            else if (fplx == InvoiceType2.HYFP)
            {
                return "Hyfp";
            }
            else if (fplx == InvoiceType2.JDCFP)
            {
                return "Jdcfp";
            }
            else if (fplx == InvoiceType2.CPYFP)
            {
                return "CPYFP";
            }
            else if (fplx == InvoiceType2.JSFP)
            {
                return "Jsfp";
            }
            else
            {
                return null;
            }
        }

        private void StartConfirmForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void Initialize()
        {
            InitializeComponent();
            // Looks up controls by the names defined in Components\StartConfirmForm.xml, so the
            // handlers below depend on btn_ok and btn_cancel being found there.
            this.lb_fpzl = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lb_fpzl");
            this.lb_startNumber = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lb_startNumber");
            this.lb_totalCount = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lb_totalCount");
            this.btn_ok = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_ok");
            this.lb_note = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lb_note");
            this.btn_cancel = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_cancel");
            this.btn_ok.Click += new EventHandler(this.btn_ok_Click);
            this.btn_cancel.Click += new EventHandler(this.btn_cancel_Click);
            this.FormClosed += new FormClosedEventHandler(this.StartConfirmForm_FormClosed);
        }

        #endregion Private Methods

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A single XmlComponentLoader fills the client area and builds the visible controls; the
        /// form itself is fixed size with no maximize or minimize box.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StartConfirmForm));
            this.xmlComponentLoader1 = new XmlComponentLoader();
            base.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new Size(418, 259);
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.XMLPath = @"Components\StartConfirmForm.xml";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.ClientSize = new Size(418, 259);
            base.Controls.Add(this.xmlComponentLoader1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "StartConfirmForm";
            base.ShowIcon = false;
            this.Text = "StartConfirmForm";
            base.ResumeLayout(false);
        }

        #endregion Designer
    }
}
