/*
 * Lets the user choose between the new and old layout of the vehicle sales invoice, preselecting
 * the layout passed in. On OK, when no layout was set yet, it saves the choice only if the check
 * box is ticked and then opens the matching invoice form modally. When a layout was already set,
 * it always saves the choice. The choice is written as 1 (new) or 0 (old) into a JDCVersion
 * element of invoiceRecord.xml.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Print;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fptk.Entry;
using System.Xml;
using log4net;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class JDCVersionSet : DockForm
    {
        /// <summary>
        /// The two strings are only handed on to the invoice form that OK may open; version decides
        /// which OK branch runs.
        /// </summary>
        public JDCVersionSet(string fpdm,string fphm,JDCVersion version)
        {
            InitializeControls();
            fpdm1 = fpdm;
            fphm1 = fphm;
            version1 = version;
        }
        private JDCVersion version1 { get; set; }
        private string fpdm1 { get; set; }
        private string fphm1 { get; set; }

        /// <summary>
        /// InitializeComponent must run first, because the controls below are looked up by name in
        /// the layout that xmlComponentLoader1 loads; the fields stay null until then.
        /// </summary>
        private void InitializeControls()
        {
            InitializeComponent();
            radioButton_new = xmlComponentLoader1.GetControlByName<AlritecRDO>("radioButton_new");
            radioButton_old = xmlComponentLoader1.GetControlByName<AlritecRDO>("radioButton_old");
            checkBox = xmlComponentLoader1.GetControlByName<AlritecCHK>("checkBox");
            ok = xmlComponentLoader1.GetControlByName<AlritecBTN>("ok");
            cancle = xmlComponentLoader1.GetControlByName<AlritecBTN>("cancle");
            ok.Click += new EventHandler(ok_Click);
            cancle.Click += new EventHandler(cancle_Click);
            this.Load += new EventHandler(JDCVersionSet_Load);
        }

        private void JDCVersionSet_Load(object sender, EventArgs e)
        {
            // The save check box only matters when no layout is set yet; otherwise OK always
            // saves, so the box is hidden.
            if(version1!=JDCVersion.NULL)
                checkBox.Visible = false;
            // Any value other than New, including NULL, preselects the old layout.
            if (version1==JDCVersion.New)
                radioButton_new.Checked = true;
            else
                radioButton_old.Checked = true;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            string tips = radioButton_new.Checked ? "新版" : "旧版";
            // NULL means no layout was set yet: saving is optional here, and the matching entry
            // form is opened and kept in the VehicleInvEntry property.
            if (version1 == JDCVersion.NULL)
            {
                MessageManager.ShowMsgBox("您已选择继续录入机动车销售统一发票{0}！", tips);
                if (checkBox.Checked)
                    SavePath();
                if (radioButton_old.Checked)
                {
                    VehicleInvEntry.OldJdcForm = new JDCInvoiceForm_old(InvoiceType2.JDCFP, fpdm1, fphm1);
                    VehicleInvEntry.OldJdcForm.ShowDialog();
                }
                else if (radioButton_new.Checked)
                {
                    VehicleInvEntry.NewJdcForm = new JDCInvoiceForm_new(InvoiceType2.JDCFP, fpdm1, fphm1);
                    VehicleInvEntry.NewJdcForm.ShowDialog();
                }
            }
            else
            {
                SavePath();
                MessageManager.ShowMsgBox("您已选择继续录入机动车销售统一发票{0}！", tips);
            }
            // ShowDialog blocks, so this dialog closes only after any invoice form it opened has
            // been closed.
            this.DialogResult = DialogResult.OK;
               
        }

        private void SavePath()
        {
            // Maps new to 1 and old to 0; if neither button is checked, 0 is written.
            int version = 0;
            if(radioButton_new.Checked)
                version = 1;
            else if (radioButton_old.Checked)
                version = 0;
            string path = Path.Combine(PropertyUtil.GetValue(AlritecPlanningProperty.INOVICE_RECORD), "invoiceRecord.xml");
            try
            {
                XmlDocument doc = new XmlDocument();
                // A missing file is created with just the root and this element; an existing file
                // keeps its other content, and only JDCVersion is updated or appended.
                if (!File.Exists(path))
                {
                    doc.LoadXml(string.Format("<invRecord><JDCVersion>{0}</JDCVersion></invRecord >", (int)version));
                    doc.Save(path);
                }
                else
                {
                    doc.Load(path);
                    XmlNode node = doc.SelectSingleNode("/invRecord/JDCVersion");
                    if (node == null)
                    {
                        XmlElement XmlN = doc.CreateElement("JDCVersion");
                        XmlN.InnerText = version.ToString();
                        doc.DocumentElement.AppendChild(XmlN);
                    }
                    else
                    {
                        node.InnerText = version.ToString();
                    }
                    doc.Save(path);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so OK still closes the dialog even when nothing was
                // saved.
                log.Error(ex.Message, ex);
            }
        }
        
        private void cancle_Click(object sender, EventArgs e)
        {

           this.DialogResult = DialogResult.Cancel;
           
        }

    }
}
