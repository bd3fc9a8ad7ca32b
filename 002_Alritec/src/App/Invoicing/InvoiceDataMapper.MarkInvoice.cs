/*
 * Builds an XML description of one invoice and writes it to a file in a "PrintData" folder,
 * renaming the file so that its name ends with a hex checksum of its contents. MarkInvoice creates
 * the document in a fixed order. It writes a header block with the seller, buyer, people, totals,
 * identifiers and cipher fields, then up to 100 line-item blocks, with empty elements kept
 * wherever data is missing. Two flags change the output: omitTaxCodeFields drops the tax-code
 * elements from the header and from every item, and sellerAsIssuer swaps seller and buyer data for
 * electronic invoices only. RoundToDecimals and the two small selectors stand apart and are not
 * used by MarkInvoice.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : App.InvoiceServices.IInvoiceService
    {
        /// <summary>
        /// Has no return value; the only result is the renamed file on disk. It throws if je or se
        /// cannot be parsed, if yysbz is shorter than 9 characters, if bz is not valid Base64, or
        /// if any item lacks one of the InvoiceItemField keys read below, because the Dictionary
        /// indexer throws KeyNotFoundException. When sellerAsIssuer is false on an electronic
        /// invoice, the xf* elements carry the gf* values and the reverse.
        /// </summary>
        public void MarkInvoice( Alritec.Fwkp.BusinessObject.InvoiceInfo invoice,  bool omitTaxCodeFields,  bool sellerAsIssuer = true)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // XmlDocument.Save writes the file in the encoding named by this declaration, so GBK
            // must be available to the runtime, or saving fails.
            System.Xml.XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.PreserveWhitespace = false;
            doc.AppendChild(declaration);
            // The element nesting is fpxx, then fpsj, which holds fpdw (the header, built first)
            // and spxxmx (the items, appended after the header is complete).
            System.Xml.XmlElement root = doc.CreateElement("fpxx");
            doc.AppendChild(root);
            System.Xml.XmlElement dataElement = doc.CreateElement("fpsj");
            root.AppendChild(dataElement);
            System.Xml.XmlNode headerNode = doc.CreateElement("fpdw");
            dataElement.AppendChild(headerNode);
            System.Xml.XmlElement titleElement = doc.CreateElement("fpmc");
            // Only ElectronicInvoice gets this fixed title text; every other type gets an fpmc
            // element with no text.
            if (invoice.zyfpLx == Alritec.Fwkp.BusinessObject.ZYFP_LX.ElectronicInvoice)
                titleElement.InnerText = "蓝字电子发票";
            else
                titleElement.InnerText = "";
            headerNode.AppendChild(titleElement);
            System.Xml.XmlElement natureElement = doc.CreateElement("fphxz");
            // Takes the ninth character (index 8) of yysbz's string form. For example,
            // "000000002..." yields "2", which sets fphxz to "2" no matter what the tax rate is. A
            // string shorter than 9 characters makes Substring throw ArgumentOutOfRangeException.
            if (invoice.yysbz.ToString().Substring(8, 1) == "2")
            {
                natureElement.InnerText = "2";
            }
            else
            {
                // This is a plain string comparison, so only the exact text "0.05" gives "1". Text
                // such as "0.050" or "5%" falls through to "0".
                if (invoice.sLv == "0.05")
                {
                    natureElement.InnerText = "1";
                }
                else
                {
                    natureElement.InnerText = "0";
                }
            }
            headerNode.AppendChild(natureElement);
            // The header field order stays the same in all three branches: xfsh, xfmc, xfdzdh,
            // xfyhzh, gfsh, gfmc, gfdzdh, gfyhzh. Only the source of each value changes.
            if (invoice.zyfpLx == Alritec.Fwkp.BusinessObject.ZYFP_LX.ElectronicInvoice)
            {
                if (sellerAsIssuer)
                {
                    System.Xml.XmlElement sellerTaxNoElement = doc.CreateElement("xfsh");
                    sellerTaxNoElement.InnerText = invoice.xfsh;
                    headerNode.AppendChild(sellerTaxNoElement);
                    System.Xml.XmlElement sellerNameElement = doc.CreateElement("xfmc");
                    sellerNameElement.InnerText = invoice.xfmc;
                    headerNode.AppendChild(sellerNameElement);
                    System.Xml.XmlElement sellerAddressElement = doc.CreateElement("xfdzdh");
                    // The element is appended even when the value is empty or null, so every
                    // header element is present with no text. This holds the element set and order
                    // steady for any reader of the file.
                    if (invoice.xfdzdh != "" && invoice.xfdzdh != null)
                    {
                        sellerAddressElement.InnerText = invoice.xfdzdh;
                    }
                    headerNode.AppendChild(sellerAddressElement);
                    System.Xml.XmlElement sellerBankElement = doc.CreateElement("xfyhzh");
                    if (invoice.xfyhzh != "" && invoice.xfyhzh != null)
                    {
                        sellerBankElement.InnerText = invoice.xfyhzh;
                    }
                    headerNode.AppendChild(sellerBankElement);

                    System.Xml.XmlElement buyerTaxNoElement = doc.CreateElement("gfsh");
                    // Unlike the other optional fields, this one is tested only against the empty
                    // string and not against null.
                    if (invoice.gfsh != "")
                    {
                        buyerTaxNoElement.InnerText = invoice.gfsh;
                    }
                    headerNode.AppendChild(buyerTaxNoElement);
                    System.Xml.XmlElement buyerNameElement = doc.CreateElement("gfmc");
                    if (invoice.gfmc != "" && invoice.gfmc != null)
                    {
                        buyerNameElement.InnerText = invoice.gfmc;
                    }
                    headerNode.AppendChild(buyerNameElement);
                    System.Xml.XmlElement buyerAddressElement = doc.CreateElement("gfdzdh");
                    if (invoice.gfdzdh != "" && invoice.gfdzdh != null)
                    {
                        buyerAddressElement.InnerText = invoice.gfdzdh;
                    }
                    headerNode.AppendChild(buyerAddressElement);
                    System.Xml.XmlElement buyerBankElement = doc.CreateElement("gfyhzh");
                    if (invoice.gfyhzh != "" && invoice.gfyhzh != null)
                    {
                        buyerBankElement.InnerText = invoice.gfyhzh;
                    }
                    headerNode.AppendChild(buyerBankElement);
                }
                else
                {
                    // Swapped roles: the seller elements take the buyer (gf*) values here, and the
                    // buyer elements below take the seller (xf*) values.
                    System.Xml.XmlElement sellerTaxNoElement = doc.CreateElement("xfsh");
                    sellerTaxNoElement.InnerText = invoice.gfsh;
                    headerNode.AppendChild(sellerTaxNoElement);
                    System.Xml.XmlElement sellerNameElement = doc.CreateElement("xfmc");
                    sellerNameElement.InnerText = invoice.gfmc;
                    headerNode.AppendChild(sellerNameElement);
                    System.Xml.XmlElement sellerAddressElement = doc.CreateElement("xfdzdh");
                    if (invoice.gfdzdh != "" && invoice.gfdzdh != null)
                    {
                        sellerAddressElement.InnerText = invoice.gfdzdh;
                    }
                    headerNode.AppendChild(sellerAddressElement);
                    System.Xml.XmlElement sellerBankElement = doc.CreateElement("xfyhzh");
                    if (invoice.gfyhzh != "" && invoice.gfyhzh != null)
                    {
                        sellerBankElement.InnerText = invoice.gfyhzh;
                    }
                    headerNode.AppendChild(sellerBankElement);

                    System.Xml.XmlElement buyerTaxNoElement = doc.CreateElement("gfsh");
                    if (invoice.xfsh != "")
                    {
                        buyerTaxNoElement.InnerText = invoice.xfsh;
                    }
                    headerNode.AppendChild(buyerTaxNoElement);
                    System.Xml.XmlElement buyerNameElement = doc.CreateElement("gfmc");
                    if (invoice.xfmc != "" && invoice.xfmc != null)
                    {
                        buyerNameElement.InnerText = invoice.xfmc;
                    }
                    headerNode.AppendChild(buyerNameElement);
                    System.Xml.XmlElement buyerAddressElement = doc.CreateElement("gfdzdh");
                    if (invoice.xfdzdh != "" && invoice.xfdzdh != null)
                    {
                        buyerAddressElement.InnerText = invoice.xfdzdh;
                    }
                    headerNode.AppendChild(buyerAddressElement);
                    System.Xml.XmlElement buyerBankElement = doc.CreateElement("gfyhzh");
                    if (invoice.xfyhzh != "" && invoice.xfyhzh != null)
                    {
                        buyerBankElement.InnerText = invoice.xfyhzh;
                    }
                    headerNode.AppendChild(buyerBankElement);
                }
            }
            else
            {
                // Non-electronic invoices always use the direct mapping, so sellerAsIssuer has no
                // effect on this path.
                System.Xml.XmlElement sellerTaxNoElement = doc.CreateElement("xfsh");
                sellerTaxNoElement.InnerText = invoice.xfsh;
                headerNode.AppendChild(sellerTaxNoElement);
                System.Xml.XmlElement sellerNameElement = doc.CreateElement("xfmc");
                sellerNameElement.InnerText = invoice.xfmc;
                headerNode.AppendChild(sellerNameElement);
                System.Xml.XmlElement sellerAddressElement = doc.CreateElement("xfdzdh");
                if (invoice.xfdzdh != "" && invoice.xfdzdh != null)
                {
                    sellerAddressElement.InnerText = invoice.xfdzdh;
                }
                headerNode.AppendChild(sellerAddressElement);
                System.Xml.XmlElement sellerBankElement = doc.CreateElement("xfyhzh");
                if (invoice.xfyhzh != "" && invoice.xfyhzh != null)
                {
                    sellerBankElement.InnerText = invoice.xfyhzh;
                }
                headerNode.AppendChild(sellerBankElement);

                System.Xml.XmlElement buyerTaxNoElement = doc.CreateElement("gfsh");
                if (invoice.gfsh != "")
                {
                    buyerTaxNoElement.InnerText = invoice.gfsh;
                }
                headerNode.AppendChild(buyerTaxNoElement);
                System.Xml.XmlElement buyerNameElement = doc.CreateElement("gfmc");
                if (invoice.gfmc != "" && invoice.gfmc != null)
                {
                    buyerNameElement.InnerText = invoice.gfmc;
                }
                headerNode.AppendChild(buyerNameElement);
                System.Xml.XmlElement buyerAddressElement = doc.CreateElement("gfdzdh");
                if (invoice.gfdzdh != "" && invoice.gfdzdh != null)
                {
                    buyerAddressElement.InnerText = invoice.gfdzdh;
                }
                headerNode.AppendChild(buyerAddressElement);
                System.Xml.XmlElement buyerBankElement = doc.CreateElement("gfyhzh");
                if (invoice.gfyhzh != "" && invoice.gfyhzh != null)
                {
                    buyerBankElement.InnerText = invoice.gfyhzh;
                }
                headerNode.AppendChild(buyerBankElement);
            }
            // omitTaxCodeFields removes bmbbbh here and, for every item, the five elements from
            // kce to zzstsgl. All other elements are written either way.
            if (!omitTaxCodeFields)
            {
                System.Xml.XmlElement codeVersionElement = doc.CreateElement("bmbbbh");
                if (invoice.bmbbbh != "" && invoice.bmbbbh != null)
                {
                    codeVersionElement.InnerText = invoice.bmbbbh;
                }
                headerNode.AppendChild(codeVersionElement);
            }

            System.Xml.XmlElement issuerElement = doc.CreateElement("kpr");
            if (invoice.kpr != "" && invoice.kpr != null)
            {
                issuerElement.InnerText = invoice.kpr;
            }
            headerNode.AppendChild(issuerElement);
            System.Xml.XmlElement payeeElement = doc.CreateElement("skr");
            if (invoice.skr != "" && invoice.skr != null)
            {
                payeeElement.InnerText = invoice.skr;
            }
            headerNode.AppendChild(payeeElement);
            System.Xml.XmlElement reviewerElement = doc.CreateElement("fhr");
            if (invoice.fhr != "" && invoice.fhr != null)
            {
                reviewerElement.InnerText = invoice.fhr;
            }
            headerNode.AppendChild(reviewerElement);
            System.Xml.XmlElement totalElement = doc.CreateElement("jshj");
            // Parses je and se with decimal.Parse under the current culture, adds them and formats
            // the sum with two decimals. For example, "100.5" and "13.07" give "113.57". Null or
            // non-numeric text throws here, before hjje and hjse are written.
            totalElement.InnerText = (decimal.Parse(invoice.je) + decimal.Parse(invoice.se)).ToString("0.00");
            headerNode.AppendChild(totalElement);
            System.Xml.XmlElement amountElement = doc.CreateElement("hjje");
            // Convert.ToDecimal returns 0 for a null string, but je has already passed through
            // decimal.Parse above, so by this point it is valid.
            decimal amount = System.Convert.ToDecimal(invoice.je);
            amountElement.InnerText = amount.ToString("0.00");
            headerNode.AppendChild(amountElement);
            System.Xml.XmlElement taxElement = doc.CreateElement("hjse");
            decimal tax = System.Convert.ToDecimal(invoice.se);
            taxElement.InnerText = tax.ToString("0.00");
            headerNode.AppendChild(taxElement);
            System.Xml.XmlElement remarkElement = doc.CreateElement("bz");
            if (invoice.bz != "" && invoice.bz != null)
            {
                // bz is stored as Base64. The bytes are decoded and then turned into text by
                // ToolUtil.GetString, and invalid Base64 throws FormatException.
                remarkElement.InnerText = Alritec.Framework.Plugin.Core.Util.ToolUtil.GetString(System.Convert.FromBase64String(invoice.bz));
            }
            headerNode.AppendChild(remarkElement);
            System.Xml.XmlElement voidElement = doc.CreateElement("zfbz");
            // The default is "0", and only a zfbz value equal to true gives "1".
            voidElement.InnerText = "0";
            if (invoice.zfbz == true)
            {
                voidElement.InnerText = "1";
            }
            headerNode.AppendChild(voidElement);
            System.Xml.XmlElement machineElement = doc.CreateElement("jqbh");
            // jqbh, fpdm and fphm are copied without checks. fpdm and fphm also form the start of
            // the output file name below.
            machineElement.InnerText = invoice.jqbh;
            headerNode.AppendChild(machineElement);
            System.Xml.XmlElement codeElement = doc.CreateElement("fpdm");
            codeElement.InnerText = invoice.fpdm;
            headerNode.AppendChild(codeElement);
            System.Xml.XmlElement numberElement = doc.CreateElement("fphm");
            numberElement.InnerText = invoice.fphm;
            headerNode.AppendChild(numberElement);
            System.Xml.XmlElement dateElement = doc.CreateElement("kprq");
            if (invoice.kprq != "" && invoice.kprq != null)
            {
                DateTime issueDate = System.Convert.ToDateTime(invoice.kprq);
                // The time of day in kprq is dropped and replaced with midnight. The date part
                // uses the current culture's short date pattern ("{0:d}"), so its layout depends
                // on the machine's culture settings.
                dateElement.InnerText = String.Format("{0:d}", issueDate) + " 00:00:00"; ;
            }
            headerNode.AppendChild(dateElement);
            System.Xml.XmlElement cipherElement = doc.CreateElement("kjqj");
            // Computes the whole seconds elapsed from this fixed reference time up to now
            // (formatted with "0", so rounded to an integer). That text becomes bytes through
            // ToolUtil.GetBytes and is encrypted with AES_Crypt.Encrypt using a 32-byte key array
            // and a 16-byte IV array.
            DateTime referenceTime = new DateTime(0x07ed, 0x09, 0x0a, 0x08, 0x22, 30);
            TimeSpan elapsed = DateTime.Now.Subtract(referenceTime);
            double elapsedSeconds = elapsed.TotalSeconds;
            byte[] encryptedStamp = Alritec.Framework.Plugin.Core.Crypto.AES_Crypt.Encrypt(Alritec.Framework.Plugin.Core.Util.ToolUtil.GetBytes(elapsedSeconds.ToString("0")), new byte[32], new byte[16]);
            // Passes the encrypted stamp to invoice.Get_Print_Dj with no item and mode 2. The
            // return value is discarded, and the call runs before mw and jym are read below.
            invoice.Get_Print_Dj(null, 2, encryptedStamp);
            if (invoice.mw != "" && invoice.mw != null)
            { cipherElement.InnerText = invoice.mw; }
            headerNode.AppendChild(cipherElement);
            System.Xml.XmlElement checkCodeElement = doc.CreateElement("jym");
            if (invoice.jym != "" && invoice.jym != null)
            { checkCodeElement.InnerText = invoice.jym; }
            headerNode.AppendChild(checkCodeElement);
            System.Xml.XmlElement itemCountElement = doc.CreateElement("spxxsl");
            // The count is capped at 100 (0x64) to match the loop's cut-off. For example, 150
            // items give "100", and only the first 100 spxx blocks are written.
            itemCountElement.InnerText = Math.Min(invoice.Mxxx.Count, 0x64).ToString();
            headerNode.AppendChild(itemCountElement);
            System.Xml.XmlNode itemsNode = doc.CreateElement("spxxmx");
            dataElement.AppendChild(itemsNode);
            List<Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string>> items = invoice.Mxxx;
            int itemIndex = 0;
            // Each item becomes one spxx element, in the list's order, with a fixed child order:
            // xh, spmc, xmsl, xmdw, dj, je, sl, se, followed by the tax-code elements unless they
            // are omitted.
            foreach (Dictionary<Alritec.Fwkp.BusinessObject.InvoiceItemField, string> item in items)
            {
                itemIndex++;
                // itemIndex is incremented before this test, so items 1 to 100 are written and the
                // loop stops when it reaches the 101st item.
                if (itemIndex > 0x64) { break; }
                System.Xml.XmlNode itemNode = doc.CreateElement("spxx");
                itemsNode.AppendChild(itemNode);
                System.Xml.XmlElement serialElement = doc.CreateElement("xh");
                // The serial number is copied as it stands. It is not renumbered, so it can differ
                // from the position in the file.
                serialElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.SerialNumber];
                itemNode.AppendChild(serialElement);
                System.Xml.XmlElement nameElement = doc.CreateElement("spmc");
                if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.ItemName] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.ItemName] != null)
                { nameElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.ItemName]; }

                itemNode.AppendChild(nameElement);
                System.Xml.XmlElement quantityElement = doc.CreateElement("xmsl");
                if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.Quantity] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.Quantity] != null)
                {
                    quantityElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.Quantity];
                }

                itemNode.AppendChild(quantityElement);
                System.Xml.XmlElement unitElement = doc.CreateElement("xmdw");
                if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.Unit] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.Unit] != null)
                {
                    unitElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.Unit];
                }

                itemNode.AppendChild(unitElement);
                System.Xml.XmlElement priceElement = doc.CreateElement("dj");
                if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.UnitPrice] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.UnitPrice] != null)
                {
                    // When PriceTaxFlag is "1", the written price comes from
                    // invoice.Get_Print_Dj(item, 1, null) and not from the raw UnitPrice. That
                    // call is only made when UnitPrice has a value.
                    if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.PriceTaxFlag] == "1")
                    {
                        priceElement.InnerText = invoice.Get_Print_Dj(item, 1, null);
                    }
                    else
                    {
                        priceElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.UnitPrice];
                    }
                }

                itemNode.AppendChild(priceElement);

                System.Xml.XmlElement itemAmountElement = doc.CreateElement("je");
                // A null Amount becomes 0.00 through Convert.ToDecimal, while an empty string
                // throws FormatException. For example, "12.5" is written as "12.50".
                decimal itemAmount = System.Convert.ToDecimal(item[Alritec.Fwkp.BusinessObject.InvoiceItemField.Amount]);
                itemAmountElement.InnerText = itemAmount.ToString("0.00");
                itemNode.AppendChild(itemAmountElement);


                System.Xml.XmlElement rateElement = doc.CreateElement("sl");

                if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxRate] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxRate] != null)
                {
                    rateElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxRate];
                }

                itemNode.AppendChild(rateElement);
                System.Xml.XmlElement itemTaxElement = doc.CreateElement("se");
                if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxAmount] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxAmount] != null)
                {
                    // Tax text is reformatted with two decimals. For example, "1.6" becomes
                    // "1.60", and an empty or null value leaves se empty.
                    decimal itemTax = System.Convert.ToDecimal(item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxAmount]);
                    itemTaxElement.InnerText = itemTax.ToString("0.00");
                }

                itemNode.AppendChild(itemTaxElement);
                // These per-item elements follow the same omitTaxCodeFields flag as bmbbbh in the
                // header, so the header and the items always agree about whether tax-code data is
                // present.
                if (!omitTaxCodeFields)
                {
                    System.Xml.XmlElement deductionElement = doc.CreateElement("kce");
                    if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.DeductionAmount] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.DeductionAmount] != null)
                    { deductionElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.DeductionAmount]; }

                    itemNode.AppendChild(deductionElement);

                    System.Xml.XmlElement taxInclusiveElement = doc.CreateElement("hsbz");
                    if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxInclusiveFlag] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxInclusiveFlag] != null)
                    { taxInclusiveElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.TaxInclusiveFlag]; }
                    itemNode.AppendChild(taxInclusiveElement);

                    System.Xml.XmlElement policyElement = doc.CreateElement("yhzcbs");
                    if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.PreferentialPolicyFlag] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.PreferentialPolicyFlag] != null)
                    { policyElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.PreferentialPolicyFlag]; }

                    itemNode.AppendChild(policyElement);

                    System.Xml.XmlElement zeroRateElement = doc.CreateElement("lslbs");
                    if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.ZeroRateFlag] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.ZeroRateFlag] != null)
                    { zeroRateElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.ZeroRateFlag]; }
                    itemNode.AppendChild(zeroRateElement);

                    System.Xml.XmlElement specialManagementElement = doc.CreateElement("zzstsgl");
                    if (item[Alritec.Fwkp.BusinessObject.InvoiceItemField.VatSpecialManagement] != "" && item[Alritec.Fwkp.BusinessObject.InvoiceItemField.VatSpecialManagement] != null)
                    { specialManagementElement.InnerText = item[Alritec.Fwkp.BusinessObject.InvoiceItemField.VatSpecialManagement]; }
                    itemNode.AppendChild(specialManagementElement);
                }
            }
            // With PreserveWhitespace set to true, XmlDocument.Save adds no indentation, so the
            // file is written exactly as the nodes were built.
            doc.PreserveWhitespace = true;
            // The base folder comes from PropertyUtil.GetValue(""). CreateDirectory also creates
            // any missing parent folders.
            string directory = System.IO.Path.Combine(Alritec.Framework.Plugin.Core.Util.PropertyUtil.GetValue(""), "PrintData");
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            // The timestamp keeps separate saves of the same invoice from sharing a name. For
            // example, fpdm "1100" and fphm "0001" give "1100_0001_<yyyyMMddHHmmss>.ofd".
            string fileName = invoice.fpdm + "_" + invoice.fphm + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".ofd";
            string filePath = System.IO.Path.Combine(directory, fileName);
            doc.Save(filePath);
            // The file must already be saved, because the value is computed from the file at
            // filePath, so the checksum covers the bytes exactly as written.
            UInt32 checksum = MJOg1rKRdOTQrUQtA2.Crc32.OYoNZ92ynJ(filePath);
            // Converts the value to uppercase hex with no zero padding. For example, 0x0A1B2C3D
            // becomes "A1B2C3D", which makes the final name "1100_0001_<stamp>_A1B2C3D.ofd".
            string checksumText = Convert.ToString((long)checksum, 16).ToUpper();
            string finalPath = filePath.Replace(".ofd", "_" + checksumText + ".ofd");
            // The rename is the last step. File.Move throws if finalPath already exists, and in
            // that case the file stays under its first name.
            System.IO.File.Move(filePath, finalPath);

        }
        /// <summary>
        /// Parses value with Decimal.Parse under the current culture and rounds half away from
        /// zero. For example, ("2.345", 2) gives 2.35, which is then formatted as "2.35", with
        /// trailing zeros kept up to the requested count. decimals must lie from 0 to 28, or
        /// Decimal.Round throws. Null or non-numeric text also throws.
        /// </summary>
        internal static string RoundToDecimals(string value,  int decimals)
        {
            Decimal parsed = Decimal.Parse(value);
            Decimal rounded = Decimal.Round(parsed, decimals, MidpointRounding.AwayFromZero);
            return rounded.ToString("0." + new string('0', decimals));
        }
        private static Double Identity(Double value)
        { return value; }

        /// <summary>
        /// Returns a grouping's key, in the shape of a selector delegate for IGrouping&lt;Double,
        /// Double&gt;.
        /// </summary>
        private static Double GetGroupKey(System.Linq.IGrouping<Double, Double> group)
        { return group.Key; }

    }
}
