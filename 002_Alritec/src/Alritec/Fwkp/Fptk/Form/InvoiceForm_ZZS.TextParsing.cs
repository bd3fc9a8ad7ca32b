/*
 * Splits the caret-delimited text read from the tax-control device into string dictionaries:
 * ParseInvoiceHeader fills one header record, and AnalysisInvoiceDetail appends one record per
 * line item to a caller-owned list. Both methods walk the text the same way. Each one finds the
 * next caret, takes the text before it as a field, and drops that caret plus the one character
 * after it before searching again. A missing caret ends the walk, and the remaining text becomes
 * the last field. Validation failures return false at once, and any parse, substring or division
 * exception is logged and also turns into false. Nothing is added to the dictionary or list in
 * either failure case.
 */
using System;
using System.Collections.Generic;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// 解析总的发票明细
        /// </summary>
        /// <param name="Invoicedetaillist"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private bool AnalysisInvoiceDetail(string Invoicedetaillist, ref List<Dictionary<string, string>> list)
        {
            // Parses one line item: the line-type field FPHXZ, goods name, spec, quantity, amount,
            // tax rate, discount flag, discount amount, tax, discount tax, discount rate, price,
            // and finally ZeroTaxRateFlag. It then derives whatever price, quantity, tax, discount
            // rate or discount tax was left empty. This flag is never set to false, so the method
            // returns false only through an early return or the catch block.
            bool isamilyzed = true;
            //剩余的发票明细
            string invoicedetailbuf = "";
            string FPHXZ = "";
            string Goodsname = "";
            string Spec = "";
            string strQuantity = "";
            //金额
            string strAmount = "";
            //税率
            string strTaxrate = "";
            string Discountflag = "0";
            //折扣额
            string strDiscountAmount = "";
            //税额
            string strTax = "";
            //折扣税额
            string strDiscountTax = "";
            //折扣率
            string strDiscountRate = "";
            string strPrice = "";
            string ZeroTaxRateFlag = "0";
            // These start at zero and stay zero for fields that are empty or never reached, so the
            // derivations below can divide by them. A zero divisor throws and ends up in the catch
            // block.
            decimal Quantity = 0;
            //金额
            decimal Amount = 0;
            //税率
            decimal Taxrate = 0;
            //折扣额
            decimal DiscountAmount = 0;
            //税额
            decimal Tax = 0;
            //折扣税额
            decimal DiscountTax = 0;
            //折扣率
            decimal DiscountRate = 0;
            decimal Price = 0;
            try
            {
                // The walk drops two characters after each caret. For example, "A^xB^xC" yields
                // FPHXZ "A", then the remainder "B^xC", then Goodsname "B", and so on.
                int length1 = Invoicedetaillist.IndexOf("^");
                if (length1 > -1)
                {
                    FPHXZ = Invoicedetaillist.Substring(0, length1);

                    // The line-type field is the only field here that must be non-empty before
                    // anything else is read.
                    if (FPHXZ == String.Empty)
                    {
                        return false;
                    }

                    // If the caret is the last character, length1 + 2 runs past the end and
                    // Substring throws, which the catch turns into false.
                    invoicedetailbuf = Invoicedetaillist.Substring(length1 + 2,
                                                                   Invoicedetaillist.Length - length1 - 2);
                    length1 = invoicedetailbuf.IndexOf("^");
                    if (length1 > -1)
                    {
                        Goodsname = invoicedetailbuf.Substring(0, length1);

                        invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                      invoicedetailbuf.Length - length1 - 2);
                        length1 = invoicedetailbuf.IndexOf("^");
                        if (length1 > -1)
                        {
                            Spec = invoicedetailbuf.Substring(0, length1);

                            invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                          invoicedetailbuf.Length - length1 - 2);
                            length1 = invoicedetailbuf.IndexOf("^");
                            if (length1 > -1)
                            {
                                strQuantity = invoicedetailbuf.Substring(0, length1);

                                if (strQuantity.Contains("E"))
                                {
                                    decimal numspec = Convert.ToDecimal(Convert.ToDouble(strQuantity));
                                    strQuantity = numspec.ToString();
                                }
                                // An empty or blank quantity is allowed and leaves Quantity at 0,
                                // to be derived from price later. Non-empty text that is not a
                                // decimal rejects the line.
                                if (strQuantity.Trim().Length> 0 && !decimal.TryParse(strQuantity, out Quantity))
                                {
                                    return false;
                                }
                                decimal.TryParse(strQuantity, out Quantity);

                                invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                              invoicedetailbuf.Length - length1 - 2);
                                length1 = invoicedetailbuf.IndexOf("^");
                                if (length1 > -1)
                                {
                                    //金额 Amount
                                    strAmount = invoicedetailbuf.Substring(0, length1);

                                    if (strAmount.Contains("E"))
                                    {
                                        decimal numspec = Convert.ToDecimal(Convert.ToDouble(strAmount));
                                        strAmount = numspec.ToString();
                                    }
                                    // Unlike quantity, the amount is required: empty text fails
                                    // TryParse and rejects the line.
                                    if (!decimal.TryParse(strAmount, out Amount))
                                    {
                                        return false;
                                    }
                                    decimal.TryParse(strAmount, out Amount);

                                    invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                                  invoicedetailbuf.Length - length1 - 2);
                                    length1 = invoicedetailbuf.IndexOf("^");
                                    if (length1 > -1)
                                    {
                                        //税率 Taxrate
                                        strTaxrate = invoicedetailbuf.Substring(0, length1);
                                        // The tax rate must be present and not below -0.00001, so
                                        // a rate of zero is accepted. Non-numeric text makes
                                        // double.Parse throw, and the line is rejected through the
                                        // catch block.
                                        if (strTaxrate.Length == 0 || double.Parse(strTaxrate) <= -0.00001)
                                        {
                                            return false;
                                        }
                                        decimal.TryParse(strTaxrate, out Taxrate);

                                        invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                                      invoicedetailbuf.Length - length1 - 2);

                                        length1 = invoicedetailbuf.IndexOf("^");
                                        if (length1 > -1)
                                        {
                                            // An empty discount flag is normalised to "0". Any
                                            // other text is kept as given without a check.
                                            Discountflag = invoicedetailbuf.Substring(0, length1);
                                            if (Discountflag.Length == 0)
                                            {
                                                Discountflag = "0";
                                            }

                                            invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                invoicedetailbuf.Length - length1 - 2);
                                            length1 = invoicedetailbuf.IndexOf("^");
                                            if (length1 > -1)
                                            {
                                                //折扣额 DiscountAmount
                                                strDiscountAmount = invoicedetailbuf.Substring(0, length1);
                                                if (strDiscountAmount.Length > 0)
                                                {
                                                    if (strDiscountAmount.Contains("E"))
                                                    {
                                                        decimal numspec = Convert.ToDecimal(Convert.ToDouble(strDiscountAmount));
                                                        strDiscountAmount = numspec.ToString();
                                                    }
                                                    // An empty discount amount is skipped and
                                                    // DiscountAmount stays 0. Otherwise its magnitude
                                                    // may not exceed the amount's magnitude. For
                                                    // example, -10 against 100 passes, while -120 fails.
                                                    if (Math.Abs(decimal.Parse(strDiscountAmount)) > Math.Abs(Amount))
                                                    {
                                                        return false;
                                                    }
                                                    decimal.TryParse(strDiscountAmount, out DiscountAmount);
                                                }

                                                invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                                              invoicedetailbuf.Length -
                                                                                              length1 - 2);
                                                length1 = invoicedetailbuf.IndexOf("^");
                                                if (length1 > -1)
                                                {
                                                    //税额 Tax
                                                    strTax = invoicedetailbuf.Substring(0, length1);
                                                    if (strTax.Contains("E"))
                                                    {
                                                        decimal numspec = Convert.ToDecimal(Convert.ToDouble(strTax));
                                                        strTax = numspec.ToString();
                                                    }

                                                    // When the tax field is empty, Amount*Taxrate is
                                                    // rounded half away from zero to cents and stored
                                                    // both as text and in Tax.
                                                    if (strTax.Length == 0)
                                                    {
                                                        Tax = decimal.Round(Amount*Taxrate, 2, MidpointRounding.AwayFromZero);
                                                        strTax = Tax.ToString();
                                                    }
                                                    else
                                                    {
                                                        Tax = decimal.Parse(strTax);
                                                        // Recomputes the amount from the given tax, as
                                                        // Tax/Taxrate, and checks it against the parsed
                                                        // amount when the card type is ECardType_Invalid.
                                                        // For example, Tax 13, rate 0.13 and Amount 100 give
                                                        // a difference of 0, which passes. With a zero tax
                                                        // rate the parsed amount is used, so this check passes.
                                                        decimal tempprice = Taxrate != 0 ? decimal.Parse((Tax / Taxrate).ToString()) : Amount;
                                                        if (decimal.Round(Math.Abs(tempprice - Amount), 3, MidpointRounding.AwayFromZero) -
                                                            decimal.Parse("0.001") >
                                                            decimal.Parse(ConstValue.SE_TOLERANCE) &&
                                                            TaxCardInstance.ECardType == ECardType.ECardType_Invalid)
                                                            return false;
                                                        // This second check applies to card types above
                                                        // ECardType_Ukey. It rounds Amount*Taxrate to cents
                                                        // and compares it with the given tax. For example,
                                                        // Amount 100.05 at 0.13 gives 13.0065, which rounds
                                                        // to 13.01. Against Tax 13.00 the difference is
                                                        // 0.01, so 0.009 is compared with SE_TOLERANCE.
                                                        decimal test5 = decimal.Multiply(Amount, Taxrate);
                                                        decimal test6 = decimal.Round(test5, 2, MidpointRounding.AwayFromZero);
                                                        decimal test7 = Math.Abs(test6 - Tax);
                                                        if (decimal.Round(test7, 2, MidpointRounding.AwayFromZero) - 
                                                            decimal.Parse("0.001") >
                                                            decimal.Parse(ConstValue.SE_TOLERANCE) && TaxCardInstance.ECardType>ECardType.ECardType_Ukey)
                                                            return false;
                                                    }

                                                    invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                                                  invoicedetailbuf.Length -
                                                                                                  length1 - 2);
                                                    length1 = invoicedetailbuf.IndexOf("^");
                                                    if (length1 > -1)
                                                    {
                                                        //折扣税额 DiscountTax
                                                        strDiscountTax = invoicedetailbuf.Substring(0, length1);
                                                        if (strDiscountTax.Contains("E"))
                                                        {
                                                            decimal numspec = Convert.ToDecimal(Convert.ToDouble(strDiscountTax));
                                                            strDiscountTax = numspec.ToString();
                                                        }
                                                        if (strDiscountTax.Length > 0)
                                                        {
                                                            DiscountTax = decimal.Parse(strDiscountTax);
                                                            // The check is one-sided: it fails only when
                                                            // DiscountAmount*Taxrate, rounded to cents, exceeds
                                                            // the given discount tax by more than 0.001. For
                                                            // example, -10 at 0.13 gives -1.30, and against
                                                            // -1.30 the line passes.
                                                            if (decimal.Round(decimal.Multiply(DiscountAmount, Taxrate) - DiscountTax, 2,
                                                                              MidpointRounding.AwayFromZero) >
                                                                decimal.Parse("0.001"))
                                                            {
                                                                return false;
                                                            }
                                                        }

                                                        invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                                                      invoicedetailbuf.Length -
                                                                                                      length1 - 2);

                                                        length1 = invoicedetailbuf.IndexOf("^");
                                                        if (length1 > -1)
                                                        {
                                                            //折扣率 DiscountRate
                                                            strDiscountRate = invoicedetailbuf.Substring(0, length1);
                                                            invoicedetailbuf = invoicedetailbuf.Substring(length1 + 2,
                                                                                                          invoicedetailbuf.Length -
                                                                                                          length1 - 2);
                                                            length1 = invoicedetailbuf.IndexOf("^");
                                                            if (length1 > -1)
                                                            {
                                                                // The price is optional. TryParse leaves Price at 0
                                                                // for unparsable text, while strPrice keeps that
                                                                // text for the record.
                                                                strPrice = invoicedetailbuf.Substring(0, length1);
                                                                if (strPrice.Contains("E"))
                                                                {
                                                                    decimal numspec = Convert.ToDecimal(Convert.ToDouble(strPrice));
                                                                    strPrice = numspec.ToString();
                                                                }
                                                                if (strPrice.Length > 0)
                                                                {
                                                                    decimal.TryParse(strPrice, out Price);
                                                                }

                                                                // The zero-tax-rate flag is the text after the
                                                                // price's caret, with carets and tildes stripped.
                                                                // For example, "12.5^~1" becomes "1".
                                                                ZeroTaxRateFlag = invoicedetailbuf.Substring(length1 + 1);

                                                                ZeroTaxRateFlag = ZeroTaxRateFlag.Replace("^", "").Replace("~", "");
                                                                if (ZeroTaxRateFlag.Length == 0)
                                                                {
                                                                    ZeroTaxRateFlag = "0";
                                                                }
                                                                else
                                                                {
                                                                    // Only "0" and "1" are kept; any other leftover text
                                                                    // resets the flag to "0".
                                                                    if (ZeroTaxRateFlag != "0" && ZeroTaxRateFlag != "1")
                                                                    {
                                                                        ZeroTaxRateFlag = "0";
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Reached when no caret follows the discount tax, so
                                                            // the whole remainder is the discount rate and
                                                            // parsing stops there. The branches below handle the
                                                            // same situation for earlier fields.
                                                            strDiscountRate = invoicedetailbuf;
                                                            decimal.TryParse(strDiscountRate, out DiscountRate);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        strDiscountTax = invoicedetailbuf;
                                                        decimal.TryParse(strDiscountTax, out DiscountTax);
                                                    }
                                                }
                                                else
                                                {
                                                    strTax = invoicedetailbuf;
                                                    decimal.TryParse(strTax, out Tax);
                                                }
                                            }
                                            else
                                            {
                                                // When the discount amount is the last field, it is
                                                // checked only against a far lower bound. Non-numeric
                                                // text makes decimal.Parse throw, and the line is
                                                // rejected through the catch block.
                                                strDiscountAmount = invoicedetailbuf;
                                                if (strDiscountAmount.Length == 0)
                                                {
                                                    return false;
                                                }
                                                if (decimal.Parse(strDiscountAmount) < decimal.Parse(@"-999999999999.99"))
                                                {
                                                    return false;
                                                }
                                                decimal.TryParse(strDiscountAmount, out DiscountAmount);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Always true here. Input with no caret at all therefore still produces a record,
                // with empty fields and a tax of "0".
                if (isamilyzed)
                {
                    // The tax is filled here only when parsing stopped before the tax field. It is
                    // rounded half away from zero to cents, for example 100.05 at 0.13 gives
                    // 13.01.
                    if (strTax.Length == 0)
                    {
                        strTax = decimal.Round(Amount*Taxrate, 2, MidpointRounding.AwayFromZero).ToString();
                        Tax = decimal.Round(Amount*Taxrate, 2, MidpointRounding.AwayFromZero);
                    }
                    // With a quantity but no price, the price is Amount/Quantity rounded to cents,
                    // for example 100/3 gives 33.33. A quantity of 0 throws and rejects the line.
                    if (strQuantity.Length > 0)
                    {
                        if (strPrice.Length == 0)
                        {
                            Quantity = decimal.Parse(strQuantity);
                            decimal price1 = decimal.Parse((Amount/Quantity).ToString());
                            strPrice = decimal.Round(price1, 2, MidpointRounding.AwayFromZero).ToString();
                            Price = decimal.Parse(strPrice);
                        }
                    }
                    // This is the reverse case: with a price but no quantity, the quantity is
                    // Amount/Price rounded to two places. Because the previous block always fills
                    // a missing price first, both derivations never run for the same line.
                    if (strPrice.Length > 0)
                    {
                        if (strQuantity.Length == 0)
                        {
                            Price = decimal.Parse(strPrice);
                            decimal quantity1 = decimal.Parse((Amount/Price).ToString());
                            strQuantity = decimal.Round(quantity1, 2, MidpointRounding.AwayFromZero).ToString();
                            Quantity = decimal.Parse(strQuantity);
                        }
                    }
                    if (strDiscountAmount.Length > 0)
                    {
                        if (strDiscountTax.Length == 0)
                        {
                            // With a discount amount but no discount tax, the discount rate is
                            // DiscountAmount/Amount rounded to three places, and the discount tax
                            // is Tax times that rate rounded to cents. For example, -10/100 gives
                            // -0.100, and with Tax 13 the discount tax is -1.30. An Amount of 0
                            // throws.
                            decimal test1 = decimal.Parse((DiscountAmount/Amount).ToString());
                            strDiscountRate = decimal.Round(test1, 3, MidpointRounding.AwayFromZero).ToString();
                            DiscountRate = decimal.Parse(strDiscountRate);
                            decimal test3 = decimal.Multiply(Tax, DiscountRate);
                            strDiscountTax = decimal.Round(test3, 2, MidpointRounding.AwayFromZero).ToString();
                        }
                        if (strDiscountRate.Length == 0)
                        {
                            // Reached only when a discount tax was supplied but no rate was. Here
                            // the rate is rounded to two places instead of the three used above.
                            decimal test1 = decimal.Parse((DiscountAmount/Amount).ToString());
                            strDiscountRate = decimal.Round(test1, 2, MidpointRounding.AwayFromZero).ToString();
                            DiscountRate = decimal.Parse(strDiscountRate);
                        }
                    }

                    // The record is marked "1" whenever a discount amount is present, whatever the
                    // discount flag field says.
                    string classCode = "0";
                    //折扣行
                    if (strDiscountAmount.Length > 0)
                    {
                        classCode = "1";
                    }

                    // The values are stored in parse order under these InvoiceAnalyze keys. The
                    // record is appended to the caller's list only after every check and
                    // derivation has succeeded.
                    Dictionary<string, string> invoicedetaildic = new Dictionary<string, string>();
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_FPHXZ, FPHXZ);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_SPMC, Goodsname);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_GGXH, Spec);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_SL, strQuantity);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_DW, strAmount);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_SPBH, strTaxrate);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_SE, Discountflag);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_YFPHXZ, strDiscountAmount);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_HSDJ, strTax);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_JE, strDiscountTax);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_SLV, strDiscountRate);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_SPSM, strPrice);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_LSLBS, ZeroTaxRateFlag);
                    invoicedetaildic.Add(InvoiceAnalyze.ELEMENT_ZKBZ, classCode);
                    list.Add(invoicedetaildic);
                }
            }
            catch (Exception ex)
            {
                // Catches parse failures, substring range errors and divide-by-zero alike. They
                // are logged and reported as an unparsed line, with nothing added to the list.
                logger.Error(ex);
                return false;
            }

            return isamilyzed;
        }

        /// <summary>
        /// 解析发票头信息
        /// </summary>
        /// <param name="fpdmin"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool ParseInvoiceHeader(string fpdmin, ref Dictionary<string, string> info)
        {
            // Stays false until the amount-unit field, the sixth one, has been read and is
            // followed by a caret. Shorter header text is rejected without adding anything to
            // info.
            bool isamilyzed = false;
            string invoicecode = "";
            string invoicecycle = "0";
            string TaxCertificateNumber = "";
            //机器编码 15-20
            string MachineCode = "";
            string InvoiceNum = "";
            string AmountUnit = "";
            string PlainEncrypted = "";
            string InvoiceModel = "";
            string Software = "";
            string dEquipmentNum = "";
            string OnlineDate = "";
            string StateTaxAuthority = "";
            string ICCrad = "";
            //税号
            string taxCode;
            string qymc = "";
            taxCode = "";
            try
            {
                int machinecodeindex = fpdmin.IndexOf("^");
                if (machinecodeindex > -1)
                {
                    invoicecode = fpdmin.Substring(0, machinecodeindex);
                    // The invoice code must be 1 to 20 characters long.
                    if (invoicecode.Length <= 0 || invoicecode.Length > 20)
                    {
                        return false;
                    }

                    string templength = fpdmin.Substring(machinecodeindex + 2, fpdmin.Length - machinecodeindex - 2);
                    machinecodeindex = templength.IndexOf("^");
                    if (machinecodeindex > -1)
                    {
                        invoicecycle = templength.Substring(0, machinecodeindex);
                        int checkcode = 0;
                        // This field must parse as an int, but the text, not the parsed number, is
                        // what gets stored.
                        if (!int.TryParse(invoicecycle, out checkcode))
                        {
                            return false;
                        }

                        templength = templength.Substring(machinecodeindex + 2, templength.Length - machinecodeindex - 2);
                        machinecodeindex = templength.IndexOf("^");
                        if (machinecodeindex > -1)
                        {
                            // The third field must be non-empty.
                            TaxCertificateNumber = templength.Substring(0, machinecodeindex);
                            if (TaxCertificateNumber == string.Empty)
                            {
                                return false;
                            }

                            templength = templength.Substring(machinecodeindex + 2,
                                                              templength.Length - machinecodeindex - 2);
                            machinecodeindex = templength.IndexOf("^");
                            if (machinecodeindex > -1)
                            {
                                MachineCode = templength.Substring(0, machinecodeindex);
                                // The machine code must be 15 to 20 characters long.
                                if (MachineCode.Length < 15 || MachineCode.Length > 20)
                                {
                                    return false;
                                }

                                templength = templength.Substring(machinecodeindex + 2,
                                                                  templength.Length - machinecodeindex - 2);
                                machinecodeindex = templength.IndexOf("^");
                                if (machinecodeindex > -1)
                                {
                                    // The invoice number and every later field are taken without
                                    // content checks. Each later one may be the last field, in
                                    // which case it takes the whole remainder.
                                    InvoiceNum = templength.Substring(0, machinecodeindex);
                                    templength = templength.Substring(machinecodeindex + 2,
                                                                      templength.Length - machinecodeindex - 2);
                                    machinecodeindex = templength.IndexOf("^");
                                    if (machinecodeindex > -1)
                                    {
                                        AmountUnit = templength.Substring(0, machinecodeindex);
                                        isamilyzed = true;
                                        templength = templength.Substring(machinecodeindex + 2,
                                                                          templength.Length - machinecodeindex - 2);
                                        machinecodeindex = templength.IndexOf("^");
                                        if (machinecodeindex > -1)
                                        {
                                            PlainEncrypted = templength.Substring(0, machinecodeindex);
                                            templength = templength.Substring(machinecodeindex + 2,
                                                                              templength.Length - machinecodeindex - 2);
                                            machinecodeindex = templength.IndexOf("^");
                                            if (machinecodeindex > -1)
                                            {
                                                InvoiceModel = templength.Substring(0, machinecodeindex);
                                                templength = templength.Substring(machinecodeindex + 2,
                                                                                  templength.Length - machinecodeindex -
                                                                                  2);
                                                machinecodeindex = templength.IndexOf("^");
                                                if (machinecodeindex > -1)
                                                {
                                                    Software = templength.Substring(0, machinecodeindex);
                                                    templength = templength.Substring(machinecodeindex + 2,
                                                                                      templength.Length -
                                                                                      machinecodeindex - 2);
                                                    machinecodeindex = templength.IndexOf("^");
                                                    if (machinecodeindex > -1)
                                                    {
                                                        dEquipmentNum = templength.Substring(0, machinecodeindex);
                                                        templength = templength.Substring(machinecodeindex + 2,
                                                                                          templength.Length -
                                                                                          machinecodeindex - 2);
                                                        machinecodeindex = templength.IndexOf("^");
                                                        if (machinecodeindex > -1)
                                                        {
                                                            OnlineDate = templength.Substring(0, machinecodeindex);
                                                            templength = templength.Substring(machinecodeindex + 2,
                                                                                              templength.Length -
                                                                                              machinecodeindex - 2);
                                                            machinecodeindex = templength.IndexOf("^");
                                                            if (machinecodeindex > -1)
                                                            {
                                                                StateTaxAuthority = templength.Substring(0, machinecodeindex);
                                                                // After the twelfth field, everything that follows,
                                                                // including any further carets, is kept as ICCrad.
                                                                ICCrad = templength.Substring(machinecodeindex + 2,
                                                                    templength.Length - machinecodeindex - 2);
                                                            }
                                                            else
                                                            {
                                                                StateTaxAuthority = templength;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            OnlineDate = templength;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        dEquipmentNum = templength;
                                                    }
                                                }
                                                else
                                                {
                                                    Software = templength;
                                                }
                                            }
                                            else
                                            {
                                                InvoiceModel = templength;
                                            }
                                        }
                                        else
                                        {
                                            PlainEncrypted = templength;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The plain/encrypted block is read even when the header was too short to be
                // accepted. It is checked and rewritten before anything is stored.
                if (PlainEncrypted != string.Empty)
                {
                    int taxcodeindex = PlainEncrypted.IndexOf(TAXCODE_MARK);
                    int nameindex = PlainEncrypted.IndexOf(NAME_MARK);
                    int lineindex = PlainEncrypted.IndexOf(LINE_MARK);
                    if (taxcodeindex > -1 && nameindex > -1 && nameindex > taxcodeindex)
                    {
                        // The tax code runs from 7 characters past the start of TAXCODE_MARK up to
                        // one character before NAME_MARK.
                        taxCode = PlainEncrypted.Substring(taxcodeindex + 7, nameindex - taxcodeindex - 8);
                        // The first 15 characters must match expectedTaxCode, otherwise the header
                        // is rejected. If either string is shorter than 15 characters, Substring
                        // throws and the header is also rejected.
                        if (expectedTaxCode.Substring(0, 15) != taxCode.Substring(0, 15))
                        {
                            return false;
                        }
                        // The payer name runs from 7 characters past NAME_MARK up to LINE_MARK. If
                        // LINE_MARK is missing, the length is negative, Substring throws, and the
                        // header is rejected.
                        qymc = PlainEncrypted.Substring(nameindex + 7, lineindex - nameindex - 7);
                    }
                    // The replacements run only after the tax code and name have been cut out
                    // using the original mark positions, since the replacements shift those
                    // positions. Each mark is replaced independently of whether the others were
                    // found.
                    if (taxcodeindex > -1)
                    {
                        PlainEncrypted = PlainEncrypted.Replace(TAXCODE_MARK, TAXCODE_LABEL);
                    }
                    if (nameindex > -1)
                    {
                        PlainEncrypted = PlainEncrypted.Replace(NAME_MARK, NAME_LABEL);
                    }
                    if (lineindex > -1)
                    {
                        PlainEncrypted = PlainEncrypted.Replace(LINE_MARK, Environment.NewLine);
                    }

                    // MIWEN is looked up in the text after the label and line-break replacements.
                    int tempmachinecodeindex = PlainEncrypted.IndexOf(MIWEN);
                    string test = "";
                    if (tempmachinecodeindex >-1)
                    {
                        test = PlainEncrypted.Substring(tempmachinecodeindex + 15, 16);
                        int test2 = PlainEncrypted.IndexOf(@"^000000000000000000000000^FP");
                        int test3 = PlainEncrypted.IndexOf(@"^^^^^^");
                        string test4 = "";
                        string test5 = "";
                        if (test2>-1)
                        {
                            test4 = PlainEncrypted.Substring(test2 + 8 + 1, 10);
                        }
                        if (test3>-1)
                        {
                            test5 = PlainEncrypted.Substring(test3 + 2 + 1, PlainEncrypted.Length - (test3 + 2 + 1));
                        }

                        // Every occurrence of MIWEN is replaced with a fixed "########", so the
                        // stored block never contains that text.
                        PlainEncrypted = PlainEncrypted.Replace(MIWEN, "########");
                    }
                }

                // The header is stored only after the minimum field count was reached and the tax
                // code matched. Dictionary.Add throws if info already holds any of these keys, and
                // that would make the method return false with the earlier keys already added.
                if (isamilyzed)
                {
                    info.Add(InvoiceAnalyze.INVOICECODE, invoicecode);
                    info.Add(InvoiceAnalyze.INVOICECOUNT, invoicecycle);
                    info.Add(InvoiceAnalyze.TAXCERTIFICATENUMBER, TaxCertificateNumber);
                    info.Add(InvoiceAnalyze.ELEMENT_MACHINECODE, MachineCode);
                    info.Add(InvoiceAnalyze.INVOICENUM, InvoiceNum);
                    info.Add(InvoiceAnalyze.AMOUNTUNIT, AmountUnit);
                    info.Add(InvoiceAnalyze.PLAINENCRYPTED, PlainEncrypted);
                    info.Add(InvoiceAnalyze.INVOICEMODEL, InvoiceModel);
                    info.Add(InvoiceAnalyze.SOFTWARE, Software);
                    info.Add(InvoiceAnalyze.DEQUIPMENTNUM, dEquipmentNum);
                    info.Add(InvoiceAnalyze.ONLINEDATE, OnlineDate);
                    info.Add(InvoiceAnalyze.STATETAXAUTHORITY, StateTaxAuthority);
                    info.Add(InvoiceAnalyze.ICCRAD, ICCrad);
                    info.Add(InvoiceAnalyze.ELEMENT_PAYERNAME, qymc);
                    info.Add(InvoiceAnalyze.TAXCODE, taxCode);
                }
            }
            catch (Exception ex)
            {
                // Like the detail parser, any exception is logged and reported as a failed parse.
                logger.Error(ex);
                return false;
            }
            return isamilyzed;
        }
    }
}
