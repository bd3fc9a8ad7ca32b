/*
 * Keeps an invoice being edited in step with its form, checks red invoice amounts, and prints and
 * uploads issued invoices. Text-change handlers copy each trimmed party, payee, reviewer and
 * remark field into _fpxx. SubscribeTextChanged and UnsubscribeTextChanged attach and detach those
 * handlers as a pair. RefreshInvoiceDetails shows a replaced _fpxx, adjusting its ZyfpLx and party
 * values before the grid is rebuilt, while SetInvoiceCodeAndNumber stores a code and number and
 * resets the form. ValidateRedAmount checks the red total against lastAmount plus CalculateTax, or
 * against a remaining amount fetched through HttpsSender, and PrintInvoice and UploadInvoiceXml
 * report their outcome through MessageManager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using System.Xml;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.Common.Forms;
using System.Data;
using Alritec.Fwkp.Print;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.FTaxBase;


using log4net;


namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Posts the invoice XML as Base64 to the UrlConfig.CXFP_ADDR address and reports the
        /// result in a message box; a blank address skips the upload without any message.
        /// </summary>
        private void UploadInvoiceXml(InvoiceInfo fpxx)
        {
            string url = PropertyUtil.GetValue("UrlConfig.CXFP_ADDR");
            if (url.Trim() == "")
            {
                return;
            }
            try
            {
                XmlProcessor xmlProcessor = new XmlProcessor();
                XmlDocument doc = null;
                // A non-empty dkfpCode builds an FPXX_YZFP document carrying dkfpCode and
                // buyerName; otherwise both values are passed as "0" and the FPZY_CXFP_DKQH form
                // is used.
                if (dkfpCode != string.Empty)
                {
                    doc = xmlProcessor.CreateDKFPXml(fpxx, dkfpCode, buyerName, "FPXX_YZFP");
                }
                else
                {
                    doc = xmlProcessor.CreateDKFPXml(fpxx, "0", "0", "FPZY_CXFP_DKQH");
                }
                Alritec.Framework.Plugin.Core.Http.WebClient webclient = new Alritec.Framework.Plugin.Core.Http.WebClient();

                // The body is the Base64 of the bytes ToolUtil.GetBytes returns; if those bytes
                // are null or empty, nothing is posted and no message is shown.
                byte[] postBinary = ToolUtil.GetBytes(doc.OuterXml);
                if (postBinary != null && postBinary.Length > 0)
                {
                    string strPostSrc = System.Convert.ToBase64String(postBinary);

                    int erroCode = 0;

                    string retStr = webclient.Post(url, strPostSrc, ref erroCode);

                    // A non-zero error code shows the raw reply and processing goes on, so the
                    // failure message below follows it.
                    if (erroCode != 0)
                    {
                        MessageManager.ShowMsgBox(retStr);
                    }
                    if (retStr != null && retStr.Length > 0)
                    {
                        // The reply is expected in Base64; a reply that is not valid Base64 throws
                        // FormatException, which lands in the catch block and shows the ID_22
                        // message.
                        byte[] srcBytes = System.Convert.FromBase64String(retStr);
                        retStr = ToolUtil.GetString(srcBytes);
                    }

                    int num;
                    // Success needs error code 0 and a decoded reply that parses as an integer of
                    // at least 1, so "2" picks XTTF while "0", "" or "abc" pick XTTS.
                    if (erroCode == 0 && int.TryParse(retStr, out num) && num >= 1)
                    {
                        MessageManager.ShowMsgBox("ALRITEC_FWKP_MODULE_FPTK_MSG_67", new string[] { "ALRITEC_FWKP_MODULE_FPTK_XTTF" });
                    }
                    else
                    {
                        MessageManager.ShowMsgBox("ALRITEC_FWKP_MODULE_FPTK_MSG_67", new string[] { "ALRITEC_FWKP_MODULE_FPTK_XTTS" });
                    }
                }

            }
            catch (Exception er)
            {
                MessageManager.ShowMsgBox("ALRITEC_FWKP_MODULE_FPTK_MSG_67", new string[] { "ALRITEC_FWKP_MODULE_FPTK_ID_22" });
                logger.Error(er);
            }
        }
        
        /// <summary>
        /// Prints one issued invoice and shows NoPrinterInvoice when printing throws or reports a
        /// state other than the accepted ones.
        /// </summary>
        private void PrintInvoice(InvoiceInfo fpxx)
        {
            try
            {
                // The invoice type comes from the field _fpxx, while code and number come from the
                // parameter; Int32.Parse throws on a non-numeric fphm, and the catch turns that
                // into the same message.
                IPrint fppr = new FPPrint(BusinessObject.Invoice.FPLX2Str(_fpxx.Fplx), fpxx.fpdm, Int32.Parse(fpxx.fphm));
                fppr.Print(true);
                string str = fppr.IsPrint;
                // IsPrint is read after Print(true), and only "0" and "8" are taken as no error.
                if (str != "0" && str != "8")
                {
                    MessageManager.ShowMsgBox("NoPrinterInvoice");
                }
            }
            catch (Exception ex)
            {
                logger.Error("客户端打印调用异常! " + ex.Message);
                MessageManager.ShowMsgBox("NoPrinterInvoice");
            }
        }

        /// <summary>
        /// parms must hold at least two entries, with the invoice code in parms[0] and the number
        /// in parms[1].
        /// </summary>
        private void SetInvoiceCodeAndNumber(string[] parms)
        {
            this.flbmOverride = false;
            hasSelectedFile = false;
            _fpxx.Fpdm = parms[0];
            _fpxx.Fphm = parms[1];
            ResetInvoiceForm(false);
            this._SetHsjxx(this._DataGridView, this._fpxx.Hsjbz);
            this._DataGridView.Columns["HSJBZ"].Tag = null;

            if (this._DataGridView.RowCount > 0)
            {
                // Moving to the last column first makes the later assignment of cell [0,0] a real
                // change even when [0,0] was already current, since Windows Forms raises no
                // cell-change events for assigning the same cell.
                this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, 0];
                this._DataGridView.CurrentCell = this._DataGridView[0, 0];
            }
            // hy is true for any CompanyType other than 0; the list button is hidden only for a
            // ZYFP invoice with such a company type and shown in every other case.
            bool hy = !(TaxCardInstance.StateInfo.CompanyType == 0);
            if (_fpxx.Fplx == InvoiceType2.ZYFP && hy)
            {
                _QingdanButton.Visible = false;
            }
            else
            {
                _QingdanButton.Visible = true;
            }

            // The rate combo returns to its first entry; an empty combo is left alone because
            // index 0 would be out of range.
            if (this.comboBox_SLV.Items.Count > 0)
                this.comboBox_SLV.SelectedIndex = 0;
        }
        
        /// <summary>
        /// Returns false, after a message, when the red total exceeds what is left of the blue
        /// invoice, and true when no check applies.
        /// </summary>
        private bool ValidateRedAmount()
        {
            decimal hj;
            // A total that fails to parse leaves hj at 0, and only its magnitude takes part in the
            // comparison.
            decimal.TryParse(_fpxx.GetHjJeNotHs(), out hj);
            decimal jeAbs = Math.Abs(hj);

            decimal szYfphjje;
            // With a numeric lastAmount the remainder is computed locally: lastAmount 1000 and
            // CalculateTax -300 give syje 700, so a total of -800 fails (800 > 700) and shows -700
            // as currency, while -500 passes; a remainder of 0 or less always fails.
            if (lastAmount != "" && decimal.TryParse(lastAmount, out szYfphjje))
            {
                decimal yjcje = invoiceService.CalculateTax(_fpxx.BlueFpdm, _fpxx.BlueFphm);
                decimal syje = decimal.Add(szYfphjje, yjcje);
                if (syje <= 0 || jeAbs.CompareTo(Math.Abs(syje)) > 0)
                {
                    MessageManager.ShowMsgBox("ALRITEC_FWKP_MODULE_FPTK_MSG_47", new string[] { decimal.Negate(syje).ToString("c"), hj.ToString() });
                    return false;
                }
            }
            else if (!TaxCardInstance.QYLX.ISTDQY && !hasSaved)
            {
                // Without lastAmount, the service is asked only when QYLX.ISTDQY and hasSaved are
                // both false; otherwise the method falls through to true.
                string _errInfo = "";

                int i_hm;
                // A non-numeric BlueFphm becomes 0, and leading zeros are dropped, so "00012345"
                // is sent as 12345.
                int.TryParse(_fpxx.BlueFphm, out i_hm);

                StringBuilder sb = new StringBuilder();
                // The request carries the seller tax number Xfsh, the machine and machine code,
                // and the blue invoice code and number; FPLB is "10" for PTFP and "0" for every
                // other type.
                sb.Append("<REQUEST_CXYFPJE class=\"REQUEST_CXYFPJE\">")
                    .Append("<XHF_NSRSBH>").Append(_fpxx.Xfsh)
                    .Append("</XHF_NSRSBH><SKPH>").Append(TaxCardInstance.Machine)
                    .Append("</SKPH><JQBH>").Append(invoiceService.GetMachineCode())
                    .Append("</JQBH><FP_DM>").Append(_fpxx.BlueFpdm)
                    .Append("</FP_DM>").Append(string.Format("<FP_HM>{0}</FP_HM>", i_hm))
                    .Append("<FPLB>").Append(_fpxx.Fplx == InvoiceType2.PTFP ? "10" : "0")
                    .Append("</FPLB></REQUEST_CXYFPJE>");

                // On success the reply XML comes back through the _errInfo reference; any non-zero
                // code shows MSG_48 and rejects.
                int eCode = HttpsSender.SendMsg("FPCX_CXYFPJE", sb.ToString(), ref _errInfo);
                if (eCode == 0)
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external entities or DTDs named in
                    // the reply.
                    doc.XmlResolver = null;
                    doc.LoadXml(_errInfo);
                    XmlNode node = doc.SelectSingleNode("//RESPONSE_CXYFPJE");
                    string xyfpje = node.SelectSingleNode("SYFPJE").InnerText;
                    string ctms = node.SelectSingleNode("ERR_CTMS").InnerText;
                    // Only an ERR_CTMS of "0" lets the amount through: an empty SYFPJE then
                    // accepts without comparing, and any other ERR_CTMS shows MSG_48.
                    if (ctms.Trim().Equals("0"))
                    {
                        if (xyfpje.Trim().Equals(""))
                        {
                            return true;
                        }
                        else
                        {
                            decimal szYfphjceGet;
                            // An unparseable SYFPJE becomes 0 and so always fails the check below.
                            decimal.TryParse(xyfpje, out szYfphjceGet);
                            if (szYfphjceGet <= 0 || jeAbs.CompareTo(Math.Abs(szYfphjceGet)) > 0)
                            {
                                MessageManager.ShowMsgBox("ALRITEC_FWKP_MODULE_FPTK_MSG_47", new string[] { decimal.Negate(szYfphjceGet).ToString("c"), hj.ToString() });
                                return false;
                            }
                        }

                    }
                    else
                    {
                        MessageManager.ShowMsgBox("ALRITEC_FWKP_MODULE_FPTK_MSG_48");
                        return false;
                    }
                }
                else
                {
                    MessageManager.ShowMsgBox("ALRITEC_FWKP_MODULE_FPTK_MSG_48");
                    return false;
                }
            }

            return true;
        }

        
        /// <summary>
        /// Copies ProductQuantityCombo text into the bank account setting only while isAllZeroRate
        /// is set; SyncSellerBankToProperty handles the opposite state, so for a given
        /// isAllZeroRate only one of the two writes it.
        /// </summary>
        private void SyncBuyerBankToProperty(object sender, EventArgs e)
        {
            if (isAllZeroRate)
            {
                PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(10496), ProductQuantityCombo.Text);
            }
        }

        
        private void SyncSellerBankToProperty(object sender, EventArgs e)
        {
            if (!isAllZeroRate)
            {
                PropertyUtil.SetValue(ResourceStrings.StringTable.GetString(10496), ProductQuantityAltCombo.Text);
            }
        }
        
        /// <summary>
        /// Stores the reviewer text under GFSOffinvFindItem; SyncPayeeToProperty does the same for
        /// the payee under XFSOffinvFindItem.
        /// </summary>
        private void SyncReviewerToProperty(object sender, EventArgs e)
        {
            PropertyUtil.SetValue("GFSOffinvFindItem", reviewerCombo.Text);
        }
        
        private void SyncPayeeToProperty(object sender, EventArgs e)
        {
            PropertyUtil.SetValue("XFSOffinvFindItem", payeeCombo.Text);
        }

        
        private void SyncToggleToProperty(object sender, EventArgs e)
        {
            // The autoUploadMenuItem state is stored as "1" when checked and "0" when unchecked.
            PropertyUtil.SetValue("MerginSwitch", autoUploadMenuItem.Checked ? "1" : "0");
        }

        /// <summary>
        /// Attaches the handlers that write edits into _fpxx; each call adds another copy of every
        /// handler, so calls must be balanced with UnsubscribeTextChanged.
        /// </summary>
        private void SubscribeTextChanged()
        {
            ProductNameCombo.OnTextChanged += new System.EventHandler(OnBuyerNameChanged);
            ProductCategoryCombo.OnTextChanged += new System.EventHandler(OnBuyerTaxIdChanged);
            ProductUnitCombo.OnTextChanged += new System.EventHandler(OnBuyerAddressChanged);
            ProductQuantityCombo.OnTextChanged += new System.EventHandler(OnBuyerBankChanged);
            ProductNameAltCombo.OnTextChanged += new System.EventHandler(OnSellerNameChanged);
            ProductCategoryAltCombo.OnTextChanged += new System.EventHandler(OnSellerTaxIdChanged);
            ProductUnitAltCombo.OnTextChanged += new System.EventHandler(OnSellerAddressChanged);
            ProductQuantityAltCombo.OnTextChanged += new System.EventHandler(OnSellerBankChanged);
            payeeCombo.OnTextChanged += new System.EventHandler(OnPayeeChanged);
            reviewerCombo.OnTextChanged += new System.EventHandler(OnReviewerChanged);
            remarkTextBox.TextChanged += new System.EventHandler(OnRemarkChanged);
        }

        private void UnsubscribeTextChanged()
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method, and each call removes one subscription.
            ProductNameCombo.OnTextChanged -= new System.EventHandler(OnBuyerNameChanged);
            ProductCategoryCombo.OnTextChanged -= new System.EventHandler(OnBuyerTaxIdChanged);
            ProductUnitCombo.OnTextChanged -= new System.EventHandler(OnBuyerAddressChanged);
            ProductQuantityCombo.OnTextChanged -= new System.EventHandler(OnBuyerBankChanged);
            ProductNameAltCombo.OnTextChanged -= new System.EventHandler(OnSellerNameChanged);
            ProductCategoryAltCombo.OnTextChanged -= new System.EventHandler(OnSellerTaxIdChanged);
            ProductUnitAltCombo.OnTextChanged -= new System.EventHandler(OnSellerAddressChanged);
            ProductQuantityAltCombo.OnTextChanged -= new System.EventHandler(OnSellerBankChanged);
            payeeCombo.OnTextChanged -= new System.EventHandler(OnPayeeChanged);
            reviewerCombo.OnTextChanged -= new System.EventHandler(OnReviewerChanged);
            remarkTextBox.TextChanged -= new System.EventHandler(OnRemarkChanged);
        }

        
        /// <summary>
        /// Stores the trimmed buyer name in _fpxx.Gfmc; if the property then holds something other
        /// than what was assigned, the control is overwritten with it and the caret moved to the
        /// end, which raises the text event again. Every handler down to OnRemarkChanged follows
        /// this pattern.
        /// </summary>
        private void OnBuyerNameChanged(object sender, EventArgs e)
        {
            string v = ProductNameCombo.Text.Trim();

            _fpxx.Gfmc = v;

            if (_fpxx.Gfmc != v)
            {
                ProductNameCombo.Text = _fpxx.Gfmc;
                ProductNameCombo.SelectionStart = ProductNameCombo.Text.Length;
            }
        }

        
        private void OnBuyerTaxIdChanged(object sender, EventArgs e)
        {
            string v = ProductCategoryCombo.Text.Trim();

            _fpxx.Gfsh = v;

            if (_fpxx.Gfsh != v)
            {
                ProductCategoryCombo.Text = _fpxx.Gfsh;
                ProductCategoryCombo.SelectionStart = ProductCategoryCombo.Text.Length;
            }
        }

        
        private void OnBuyerAddressChanged(object sender, EventArgs e)
        {
            string v = ProductUnitCombo.Text.Trim();

            _fpxx.Gfdzdh = v;

            if (_fpxx.Gfdzdh != v)
            {
                ProductUnitCombo.Text = _fpxx.Gfdzdh;
                ProductUnitCombo.SelectionStart = ProductUnitCombo.Text.Length;
            }
        }

        
        private void OnBuyerBankChanged(object sender, EventArgs e)
        {
            string v = ProductQuantityCombo.Text.Trim();

            _fpxx.Gfyhzh = v;

            if (_fpxx.Gfyhzh != v)
            {
                ProductQuantityCombo.Text = _fpxx.Gfyhzh;
                ProductQuantityCombo.SelectionStart = ProductQuantityCombo.Text.Length;
            }
        }

        
        private void OnSellerNameChanged(object sender, EventArgs e)
        {
            string v = ProductNameAltCombo.Text.Trim();

            _fpxx.Xfmc = v;

            if (_fpxx.Xfmc != v)
            {
                ProductNameAltCombo.Text = _fpxx.Xfmc;
                ProductNameAltCombo.SelectionStart = ProductNameAltCombo.Text.Length;
            }
        }

        
        private void OnSellerTaxIdChanged(object sender, EventArgs e)
        {
            string v = ProductCategoryAltCombo.Text.Trim();

            _fpxx.Xfsh = v;

            if (_fpxx.Xfsh != v)
            {
                ProductCategoryAltCombo.Text = _fpxx.Xfsh;
                ProductCategoryAltCombo.SelectionStart = ProductCategoryAltCombo.Text.Length;
            }
        }

        
        private void OnSellerAddressChanged(object sender, EventArgs e)
        {
            string v = ProductUnitAltCombo.Text.Trim();

            _fpxx.Xfdzdh = v;

            if (_fpxx.Xfdzdh != v)
            {
                ProductUnitAltCombo.Text = _fpxx.Xfdzdh;
                ProductUnitAltCombo.SelectionStart = ProductUnitAltCombo.Text.Length;
            }
        }

        
        private void OnSellerBankChanged(object sender, EventArgs e)
        {
            string v = ProductQuantityAltCombo.Text.Trim();

            _fpxx.Xfyhzh = v;

            if (_fpxx.Xfyhzh != v)
            {
                ProductQuantityAltCombo.Text = _fpxx.Xfyhzh;
                ProductQuantityAltCombo.SelectionStart = ProductQuantityAltCombo.Text.Length;
            }
        }

        
        private void OnReviewerChanged(object sender, EventArgs e)
        {
            string v = reviewerCombo.Text.Trim();

            _fpxx.Fhr = v;

            if (_fpxx.Fhr != v)
            {
                reviewerCombo.Text = _fpxx.Fhr;
                reviewerCombo.SelectionStart = reviewerCombo.Text.Length;
            }
        }

        
        private void OnPayeeChanged(object sender, EventArgs e)
        {
            string v = payeeCombo.Text.Trim();

            _fpxx.Skr = v;

            if (_fpxx.Skr != v)
            {
                payeeCombo.Text = _fpxx.Skr;
                payeeCombo.SelectionStart = payeeCombo.Text.Length;
            }
        }

        
        /// <summary>
        /// Unlike the combos, remarkTextBox uses the standard TextChanged event; because of the
        /// trim, leading and trailing spaces never reach Bz.
        /// </summary>
        private void OnRemarkChanged(object sender, EventArgs e)
        {
            string v = remarkTextBox.Text.Trim();

            _fpxx.Bz = v;

            if (_fpxx.Bz != v)
            {
                remarkTextBox.Text = _fpxx.Bz;
                remarkTextBox.SelectionStart = remarkTextBox.Text.Length;
            }
        }

        
        /// <summary>
        /// Shows _fpxx on the screen; the fpxx parameter is read only for its zyfpLx and Qdxx.
        /// </summary>
        private void RefreshInvoiceDetails(InvoiceInfo fpxx)
        {
            _fpxx.Bmbbbh = base.getbmbbbh();

            // A code other than "0000" from _fpxx is shown with its Params and the form is reset, so
            // none of the later steps run.
            if (_fpxx.GetCode() != "0000")
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                ResetInvoiceForm(false);
                return;
            }

            // Party values are overwritten from invoiceService before FillPartyFields runs
            // further down.
            this.SyncPartyInfoFromTaxCard();

            // When the screen is in NoKind, a PTFP invoice arriving as QD, or a ZYFP invoice
            // arriving as FPDHDCFP, SG, UseDeclare or UseDeclareBack, is switched to
            // currentZyfpLx.
            if (_fpxx.Fplx == InvoiceType2.PTFP)
            {
                if (currentZyfpLx == ZYFP_LX.NoKind
                    && fpxx.zyfpLx == ZYFP_LX.QD)
                {
                    _fpxx.SetZyfpLx(currentZyfpLx);
                }
            }

            if (_fpxx.Fplx == InvoiceType2.ZYFP)
            {
                if (currentZyfpLx == ZYFP_LX.NoKind
                 && (fpxx.zyfpLx == ZYFP_LX.FPDHDCFP
                   || fpxx.zyfpLx == ZYFP_LX.SG
                    || fpxx.zyfpLx == ZYFP_LX.UseDeclare
                    || fpxx.zyfpLx == ZYFP_LX.UseDeclareBack))
                {
                    _fpxx.SetZyfpLx(currentZyfpLx);
                }
            }

            // For HH invoices while offline, the tagged blue invoice code is cut out of Bz
            // starting at the opening tag, with the closing tag searched from that position.
            if (_fpxx.ZyfpLx == ZYFP_LX.HH && !invoiceService.IsOnline())
            {
                int begin = _fpxx.Bz.IndexOf("<红票对应蓝票代码>");
                int end = begin < 0 ? -1 : _fpxx.Bz.IndexOf("</红票对应蓝票代码>", begin);
                if (end >= 0)
                    _fpxx.Bz = _fpxx.Bz.Remove(begin, end - begin + "</红票对应蓝票代码>".Length);
            }

            this.FillPartyFields();
            // Rows are cleared before _ShowDataGridMxxx so the grid shows only the new invoice's
            // items.
            this._DataGridView.Rows.Clear();
            _ShowDataGridMxxx(this._DataGridView);

            if (_spmcBt != null)
                _spmcBt.Visible = false;

            Dictionary<InvoiceItemField, string> spxx = _fpxx.GetSpxx(0);

            // A first item with SPZT "3" switches the type to DQXSPFP; this runs after the grid is
            // built, so it affects the header choice below but not the rows just shown.
            if (spxx[InvoiceItemField.SPZT].ToString() == "3")
            {
                _fpxx.SetZyfpLx(ZYFP_LX.DQXSPFP);
            }

            if (this._DataGridView.RowCount > 0)
            {
                this._DataGridView.CurrentCell = this._DataGridView[this._DataGridView.ColumnCount - 1, this._DataGridView.RowCount - 1];
            }

            // The FPHZD header layout is used only for that type.
            if (_fpxx.ZyfpLx == ZYFP_LX.FPHZD)
            {
                UpdateGridHeaders(this._DataGridView, true);
            }
            else
            {
                UpdateGridHeaders(this._DataGridView, false);
            }
            // Add-row is disabled whenever the caller's invoice carries entries in Qdxx, and
            // nothing here enables it again.
            if (fpxx.Qdxx != null && fpxx.Qdxx.Count > 0)
            {
                this._AddRowButton.Enabled = false;
            }
            // isDataLoaded is set only on this path; the early return above leaves it unchanged.
            this.isDataLoaded = true;

            // HH invoices check _ChaeButton and disable the list button.
            if (_fpxx.ZyfpLx == ZYFP_LX.HH)
            {
                this._ChaeButton.Checked = true;
                this._QingdanButton.Enabled = false;
            }
        }
        
        /// <summary>
        /// Writes the seller address into _fpxx only when invoiceService reports online;
        /// offline, the call does nothing.
        /// </summary>
        private void SetSellerAddress(string addr)
        {

            if (invoiceService.IsOnline())
            {
                _fpxx.Xfdzdh = addr;
            }


        }
        
        /// <summary>
        /// Clears the seller address under the same online condition.
        /// </summary>
        private void ClearSellerAddress()
        {

            if (invoiceService.IsOnline())
            {
                _fpxx.Xfdzdh = "";
            }


        }
        
        /// <summary>
        /// Fills the name and tax fields from invoiceService: for HHtjylfp, Gfmc gets
        /// GetCorporation and Gfsh gets GetTaxCode, and otherwise Xfmc and Xfsh receive them; a
        /// null _fpxx is skipped.
        /// </summary>
        private void SyncPartyInfoFromTaxCard()
        {
            if (this._fpxx != null)
            {
                if (currentZyfpLx == ZYFP_LX.HHtjylfp)
                {
                    this._fpxx.Gfmc = invoiceService.GetCorporation();
                    this._fpxx.Gfsh = invoiceService.GetTaxCode();
                }
                else
                {
                    this._fpxx.Xfmc = invoiceService.GetCorporation();
                    this._fpxx.Xfsh = invoiceService.GetTaxCode();
                }
            }
        }

    }
}
