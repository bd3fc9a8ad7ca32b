/*
 * Takes an invoice request, checks it, and has the tax control device issue a blue invoice.
 * MakeBlueInv is the entry point: for one device factory it first runs an XML check on the
 * request, then parses the request into a ClsInvoice and passes it to CheckInvoiceReq with the
 * blue mark. The device is called through a lazily created cardService, using the identifiers held
 * in ClsPublic.Global_Tax_Card. IsNeedSuspend is raised for the length of that call, and autoEvent
 * is signalled once it returns. Every rejection comes back as a reply built by GetReturnXml from
 * the device tin, an empty string, a result code and a message.
 */
using log4net;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Security.Permissions;
using System.Windows.Forms;
using misalia.Bean;
using misalia.Card;
using misalia.Card.Bean;
using misalia.Common;
using misalia.Common.Framework;
using misalia.Control;
using misalia.Domain;

namespace misalia
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Runs the field checks in a fixed order and stops at the first one that fails, so the
        /// reply names only that check. It returns SUCCESS only when every check has passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ClsBaseResult CheckInvoiceReq(ClsInvoice invoice, string type)
        {
            ClsBaseResult result = new ClsBaseResult();
            // Starts as FAIL, so every early return and the catch block report failure without
            // setting the code again; only the two item checks below replace it with a code of
            // their own.
            result.iresult = ClsConst.TaxConstants.FAIL;
            try
            {
                if (!ClsPublic.CheckSerialNo(invoice.SerialNo))
                {
                    result.message = ClsConst.TaxConstants.ERR_INVOICE_FORMAT;
                    return result;
                }

                //机器编号需与税控设备一致
                if (invoice.DeviceId != ClsPublic.Global_Tax_Card.deviceId)
                {
                    result.message = ClsConst.TaxConstants.ERR_DEVICE_ID;
                    return result;
                }

                // Like the device id, the oil code must match the value held for the connected
                // device.
                if (invoice.OileCode != ClsPublic.Global_Tax_Card.oileCode)
                {
                    result.message = ClsConst.TaxConstants.ERR_OILE_CODE;
                    return result;
                }

                //判断发票类型
                if (invoice.InvoiceType != ClsConst.TaxConstants.BLUE_MARK && invoice.InvoiceType != ClsConst.TaxConstants.RED_MARK)
                {
                    result.message = ClsConst.TaxConstants.ERR_INVOICE_TYPE;
                    return result;
                }

                // The type must also equal the caller's expected type. MakeBlueInv passes
                // BLUE_MARK, so a red request passes the check above but fails here with the same
                // ERR_INVOICE_TYPE message.
                if (invoice.InvoiceType != type)
                {
                    result.message = ClsConst.TaxConstants.ERR_INVOICE_TYPE;
                    return result;
                }

                if (string.IsNullOrEmpty(invoice.Drawer))
                {
                    result.message = ClsConst.TaxConstants.ERR_DRAWER;
                    return result;
                }

                // The SYJH value must be numeric and must equal the device's SYJH. Because ||
                // short-circuits, a non-numeric value fails without being compared.
                if (!ClsPublic.checkIsNumber(invoice.SYJH) || ClsPublic.Global_Tax_Card.SYJH != invoice.SYJH)
                {
                    result.message = ClsConst.TaxConstants.ERR_SYJH;
                    return result;
                }

                if (!ClsPublic.CheckBuyerName(invoice.BuyerName))
                {
                    result.message = ClsConst.TaxConstants.ERR_BUYER_NAME;
                    return result;
                }

                if (!ClsPublic.CheckTaxNo(invoice.BuyerTaxNo))
                {
                    result.message = ClsConst.TaxConstants.ERR_BUYER_TAXNO;
                    return result;
                }

                if (!ClsPublic.CheckAddressPhone(invoice.BuyerAddressPhone))
                {
                    result.message = ClsConst.TaxConstants.ERR_BUYER_ADDRESS_PHONE;
                    return result;
                }

                // The buyer account is optional. A null or empty value skips the check, and a
                // value that is present must pass checkIsNumber.
                if (!string.IsNullOrEmpty(invoice.BuyerAccount) && !ClsPublic.checkIsNumber(invoice.BuyerAccount))
                {
                    result.message = ClsConst.TaxConstants.ERR_BUYER_ACCOUNT;
                    return result;
                }

                if (!ClsPublic.CheckBuyerName(invoice.BuyerName))
                {
                    result.message = ClsConst.TaxConstants.ERR_LONG_INFOITEM1;
                    return result;
                }

                if (!ClsPublic.CheckRemark(invoice.Remark))
                {
                    result.message = ClsConst.TaxConstants.ERR_REMARK;
                    return result;
                }

                if (!ClsPublic.CheckPayee(invoice.Payee))
                {
                    result.message = ClsConst.TaxConstants.ERR_PAYEE;
                    return result;
                }

                if (!ClsPublic.CheckReviewer(invoice.Reviewer))
                {
                    result.message = ClsConst.TaxConstants.ERR_REVIEWER;
                    return result;
                }

                // Both seller fields go through the generic CheckInfoItem rule rather than a
                // field-specific one.
                if (!ClsPublic.CheckInfoItem(invoice.SellerAddressPhone))
                {
                    result.message = ClsConst.TaxConstants.ERR_SELLER_ADDRESS_PHONE;
                    return result;
                }

                if (!ClsPublic.CheckInfoItem(invoice.SellerBankAccount))
                {
                    result.message = ClsConst.TaxConstants.ERR_SELLER_BANK_ACCOUNT;
                    return result;
                }

                //原发票代码、号码：蓝票需为空，红票需有效
                if (invoice.InvoiceType == ClsConst.TaxConstants.BLUE_MARK)
                {
                    // A blue invoice must have both the original code and the original number set
                    // to exactly the empty string.
                    if (invoice.OriginalInvoiceCode != "")
                    {
                        result.message = ClsConst.TaxConstants.ERR_BLUE_ORIGINAL_CODE;
                        return result;
                    }
                    if (invoice.OriginalInvoiceNo != "")
                    {
                        result.message = ClsConst.TaxConstants.ERR_BLUE_ORIGINAL_NO;
                        return result;
                    }
                }
                else if (invoice.InvoiceType == ClsConst.TaxConstants.RED_MARK)
                {
                    // A red invoice must name the invoice it reverses, so its original code and
                    // number must both pass their format checks.
                    if (!ClsPublic.CheckInvoiceCode(invoice.OriginalInvoiceCode))
                    {
                        result.message = ClsConst.TaxConstants.Err_Invoice_CODE;
                        return result;
                    }
                    if (!ClsPublic.CheckInvoiceNo(invoice.OriginalInvoiceNo))
                    {
                        result.message = ClsConst.TaxConstants.Err_Invoice_No;
                        return result;
                    }
                }

                // Each amount is checked on its own first, so the sign and sum checks below only
                // ever see amounts that CheckAmount accepted.
                if (!ClsPublic.CheckAmount(invoice.AmountWithoutTax))
                {
                    result.message = ClsConst.TaxConstants.ERR_INVOICE_AMOUNT1;
                    return result;
                }

                if (!ClsPublic.CheckAmount(invoice.TaxAmount))
                {
                    result.message = ClsConst.TaxConstants.ERR_INVOICE_TAX_AMOUNT;
                    return result;
                }

                if (!ClsPublic.CheckAmount(invoice.TotalAmount))
                {
                    result.message = ClsConst.TaxConstants.ERR_INVOICE_TOTAL_AMOUNT;
                    return result;
                }

                // The invoice type is passed in because the sign rule for the three amounts
                // depends on whether the invoice is blue or red.
                if (!ClsPublic.CheckAmountSign(invoice.AmountWithoutTax, invoice.TaxAmount, invoice.TotalAmount, invoice.InvoiceType))
                {
                    result.message = ClsConst.TaxConstants.ERR_AMOUNT_SIGN;
                    return result;
                }

                if (!ClsPublic.CheckAmountSum(invoice.AmountWithoutTax, invoice.TaxAmount, invoice.TotalAmount))
                {
                    result.message = ClsConst.TaxConstants.ERR_AMOUNT_SUM;
                    return result;
                }

                //检查货物项
                if (!ClsPublic.CheckItemCount(invoice.Items))
                {
                    // The item count is checked before the items themselves, so CheckItems never
                    // runs on a list that failed the count rule.
                    result.message = ClsConst.TaxConstants.ERR_ITEMS_COUNT;
                    return result;
                }

                // CheckItems returns a pair: index 0 is the result code and index 1 is the
                // message. On failure both are copied, so the reply carries the item-level code
                // instead of FAIL.
                string[] checkResult = ClsPublic.CheckItems(invoice);
                if (checkResult[0] != ClsConst.TaxConstants.SUCCESS)
                {
                    result.iresult = checkResult[0];
                    result.message = checkResult[1];
                    return result;
                }

                // The item totals are compared against the invoice only after each item has passed
                // on its own.
                checkResult = ClsPublic.CheckItemsTotal(invoice);
                if (checkResult[0] != ClsConst.TaxConstants.SUCCESS)
                {
                    result.iresult = checkResult[0];
                    result.message = checkResult[1];
                    return result;
                }

                result.iresult = ClsConst.TaxConstants.SUCCESS;
                result.message = ClsConst.TaxConstants.SUCCESS_MSG;
            }
            catch (Exception ex)
            {
                // The exception text becomes the reply message, while iresult stays FAIL.
                log.Error("机打检查发票失败:" + ex.Message);
                result.message = ex.Message;
            }
            return result;
        }


        /// <summary>
        /// Returns either an error reply from GetReturnXml or the device's output unchanged. If an
        /// exception is caught, it returns the empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MakeBlueInv(string xmlIn)
        {
            string xmlOut = "";
            ClsInvoice invoice = null;
            int iResult = 0;
            try
            {
                log.Info("发送发票数据:" + xmlIn);

                // Only devices from META_FACTORY_ID get the XML pre-check; requests for other
                // devices go straight to parsing.
                if (ClsPublic.Global_Tax_Card.issFactory == ClsConst.TaxConstants.META_FACTORY_ID)
                {
                    if (!ClsPublic.CheckInvoiceXml(xmlIn))
                    {
                        return ClsPublic.GetReturnXml(ClsPublic.Global_Tax_Card.tin, "", ClsConst.TaxConstants.FAIL, ClsConst.TaxConstants.ERR_INVOICE_XML);
                    }
                }

                //解析发送报文
                invoice = new ClsInvoice();
                // Any nonzero result from ParseForTaxml is treated as a parse failure.
                iResult = HYJSONAction.ParseForTaxml(xmlIn, invoice);
                if (iResult != 0)
                {
                    return ClsPublic.GetReturnXml(ClsPublic.Global_Tax_Card.tin, "", ClsConst.TaxConstants.FAIL, ClsConst.TaxConstants.ERR_PARSE_INVOICE);
                }

                // Passing BLUE_MARK here is what makes this entry point reject red requests.
                ClsBaseResult res = CheckInvoiceReq(invoice, ClsConst.TaxConstants.BLUE_MARK);

                if (res.iresult != ClsConst.TaxConstants.SUCCESS)
                {
                    //组报文
                    return ClsPublic.GetReturnXml(ClsPublic.Global_Tax_Card.tin, "", res.iresult, res.message);
                }

                // The service is created once, from the device's issFactory, and reused on later
                // calls.
                if (cardService == null)
                {
                    cardService = (ITaxCardService)TaxCardFactory.CreateTaxCard(ClsPublic.Global_Tax_Card.issFactory);
                }

                // IsNeedSuspend is set just before the device call and cleared once it returns.
                IsNeedSuspend = true;
                // The device identifiers come from Global_Tax_Card rather than from the request;
                // the request's device id, oil code and SYJH were already required to match them.
                // The original request text is passed on unchanged, together with the parsed
                // serial number.
                xmlOut = (string)cardService.invoiceIssue(ClsPublic.Global_Tax_Card.SYJH, ClsPublic.Global_Tax_Card.tin, ClsPublic.Global_Tax_Card.deviceId, ClsPublic.Global_Tax_Card.oileCode, invoice.SerialNo, xmlIn);
                IsNeedSuspend = false;

                // autoEvent is signalled only after the device call has returned.
                autoEvent.Set();
                log.Info("开具发票结果：" + xmlOut);
            }
            catch (Exception ex)
            {
                // The exception is only logged. xmlOut keeps its last assigned value, which is the
                // empty string when the throw happens before the device returns.
                log.Error("发送发票信息异常:" + ex.Message);
            }

            return xmlOut;

        }
    }
}
