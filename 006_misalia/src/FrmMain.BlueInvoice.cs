/*
 * Takes an invoice request, checks it, and has the tax control device issue a blue invoice.
 * MakeBlueInv is the entry point: for one device factory it first runs an XML check on the
 * request, then parses the request into a ClsInvoice and passes it to CheckInvoiceReq with the
 * blue mark. The device is called through a lazily created cardService, using the identifiers held
 * in ClsPublic.Global_Tax_Card. IsNeedSuspend is raised for the length of that call, and autoEvent
 * is signalled once it returns. Every rejection comes back as a reply built by BuildMakeInvFailureXml
 * from the taxpayer number, an empty string, a result code and a message.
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
using misalia.Util;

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
            result.ReturnCode = ClsConst.TaxConstants.FAIL;
            try
            {
                if (!ClsPublic.CheckSerialNo(invoice.Fpqqlsh))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_INVOICE_FORMAT;
                    return result;
                }

                //销方税号需与税控设备一致
                if (invoice.Xsf_nsrsbh != ClsPublic.Global_Tax_Card.Nsrsbh)
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_DEVICE_ID;
                    return result;
                }

                // Like the seller's tax number, the certificate password must match the value held
                // for the connected device.
                if (invoice.Zsmm != ClsPublic.Global_Tax_Card.Zsmm)
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_OILE_CODE;
                    return result;
                }

                //判断发票类型
                if (invoice.Kplx != ClsConst.TaxConstants.BLUE_MARK && invoice.Kplx != ClsConst.TaxConstants.RED_MARK)
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_INVOICE_TYPE;
                    return result;
                }

                // The type must also equal the caller's expected type. MakeBlueInv passes
                // BLUE_MARK, so a red request passes the check above but fails here with the same
                // ERR_INVOICE_TYPE message.
                if (invoice.Kplx != type)
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_INVOICE_TYPE;
                    return result;
                }

                if (string.IsNullOrEmpty(invoice.Kpr))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_DRAWER;
                    return result;
                }

                // The device password must be numeric and must equal the device's. Because ||
                // short-circuits, a non-numeric value fails without being compared.
                if (!ClsPublic.checkIsNumber(invoice.Sksbmm) || ClsPublic.Global_Tax_Card.Sbmm != invoice.Sksbmm)
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_SYJH;
                    return result;
                }

                if (!ClsPublic.CheckBuyerName(invoice.Gmf_mc))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_BUYER_NAME;
                    return result;
                }

                if (!ClsPublic.CheckTaxNo(invoice.Gmf_nsrsbh))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_BUYER_TAXNO;
                    return result;
                }

                if (!ClsPublic.CheckAddressPhone(invoice.Gmf_dzdh))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_BUYER_ADDRESS_PHONE;
                    return result;
                }

                // The buyer account is optional. A null or empty value skips the check, and a
                // value that is present must pass checkIsNumber.
                if (!string.IsNullOrEmpty(invoice.Gmf_yhzh) && !ClsPublic.checkIsNumber(invoice.Gmf_yhzh))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_BUYER_ACCOUNT;
                    return result;
                }

                if (!ClsPublic.CheckInfoItem(invoice.Gmf_yhzh))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_LONG_INFOITEM1;
                    return result;
                }

                if (!ClsPublic.CheckRemark(invoice.Bz))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_REMARK;
                    return result;
                }

                if (!ClsPublic.CheckPayee(invoice.Skr))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_PAYEE;
                    return result;
                }

                if (!ClsPublic.CheckReviewer(invoice.Fhr))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_REVIEWER;
                    return result;
                }

                // Both seller fields go through the generic CheckInfoItem rule rather than a
                // field-specific one.
                if (!ClsPublic.CheckInfoItem(invoice.Xsf_dzdh))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_SELLER_ADDRESS_PHONE;
                    return result;
                }

                if (!ClsPublic.CheckInfoItem(invoice.Xsf_yhzh))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_SELLER_BANK_ACCOUNT;
                    return result;
                }

                //原发票代码、号码：蓝票需为空，红票需有效
                if (invoice.Kplx == ClsConst.TaxConstants.BLUE_MARK)
                {
                    // A blue invoice must have both the original code and the original number set
                    // to exactly the empty string.
                    if (invoice.Yfp_dm != "")
                    {
                        result.ReturnMsg = ClsConst.TaxConstants.ERR_BLUE_ORIGINAL_CODE;
                        return result;
                    }
                    if (invoice.Yfp_hm != "")
                    {
                        result.ReturnMsg = ClsConst.TaxConstants.ERR_BLUE_ORIGINAL_NO;
                        return result;
                    }
                }
                else if (invoice.Kplx == ClsConst.TaxConstants.RED_MARK)
                {
                    // A red invoice must name the invoice it reverses, so its original code and
                    // number must both pass their format checks.
                    if (!ClsPublic.CheckInvoiceCode(invoice.Yfp_dm))
                    {
                        result.ReturnMsg = ClsConst.TaxConstants.Err_Invoice_CODE;
                        return result;
                    }
                    if (!ClsPublic.CheckInvoiceNo(invoice.Yfp_hm))
                    {
                        result.ReturnMsg = ClsConst.TaxConstants.Err_Invoice_No;
                        return result;
                    }
                }

                // Each amount is checked on its own first, so the sign and sum checks below only
                // ever see amounts that CheckAmount accepted.
                if (!ClsPublic.CheckAmount(invoice.Hjje))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_INVOICE_AMOUNT1;
                    return result;
                }

                if (!ClsPublic.CheckAmount(invoice.Hjse))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_INVOICE_TAX_AMOUNT;
                    return result;
                }

                if (!ClsPublic.CheckAmount(invoice.Jshj))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_INVOICE_TOTAL_AMOUNT;
                    return result;
                }

                // The invoice type is passed in because the sign rule for the three amounts
                // depends on whether the invoice is blue or red.
                if (!ClsPublic.CheckAmountSign(invoice.Hjje, invoice.Hjse, invoice.Jshj, invoice.Kplx))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_AMOUNT_SIGN;
                    return result;
                }

                if (!ClsPublic.CheckAmountSum(invoice.Hjje, invoice.Hjse, invoice.Jshj))
                {
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_AMOUNT_SUM;
                    return result;
                }

                //检查货物项
                if (!ClsPublic.CheckItemCount(invoice.Detail))
                {
                    // The item count is checked before the items themselves, so CheckItems never
                    // runs on a list that failed the count rule.
                    result.ReturnMsg = ClsConst.TaxConstants.ERR_ITEMS_COUNT;
                    return result;
                }

                // CheckItems returns a pair: index 0 is the result code and index 1 is the
                // message. On failure both are copied, so the reply carries the item-level code
                // instead of FAIL.
                string[] checkResult = ClsPublic.CheckItems(invoice);
                if (checkResult[0] != ClsConst.TaxConstants.SUCCESS)
                {
                    result.ReturnCode = checkResult[0];
                    result.ReturnMsg = checkResult[1];
                    return result;
                }

                // The item totals are compared against the invoice only after each item has passed
                // on its own.
                checkResult = ClsPublic.CheckItemsTotal(invoice);
                if (checkResult[0] != ClsConst.TaxConstants.SUCCESS)
                {
                    result.ReturnCode = checkResult[0];
                    result.ReturnMsg = checkResult[1];
                    return result;
                }

                result.ReturnCode = ClsConst.TaxConstants.SUCCESS;
                result.ReturnMsg = ClsConst.TaxConstants.SUCCESS_MSG;
            }
            catch (Exception ex)
            {
                // The exception text becomes the reply message, while ReturnCode stays FAIL.
                log.Error("机打检查发票失败:" + ex.Message);
                result.ReturnMsg = ex.Message;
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
                if (ClsPublic.Global_Tax_Card.Sblx == ClsConst.TaxConstants.META_FACTORY_ID)
                {
                    if (!ClsNisecUtil.CheckMakeInv(xmlIn))
                    {
                        return ClsResultUtil.BuildMakeInvFailureXml(ClsPublic.Global_Tax_Card.Nsrsbh, "", ClsConst.TaxConstants.FAIL, ClsConst.TaxConstants.ERR_INVOICE_XML);
                    }
                }

                //解析发送报文
                invoice = new ClsInvoice();
                // Any nonzero result from ParseMakeInvReqXml is treated as a parse failure.
                iResult = ClsReqParseUtil.ParseMakeInvReqXml(xmlIn, invoice);
                if (iResult != 0)
                {
                    return ClsResultUtil.BuildMakeInvFailureXml(ClsPublic.Global_Tax_Card.Nsrsbh, "", ClsConst.TaxConstants.FAIL, ClsConst.TaxConstants.ERR_PARSE_INVOICE);
                }

                // Passing BLUE_MARK here is what makes this entry point reject red requests.
                ClsBaseResult res = CheckInvoiceReq(invoice, ClsConst.TaxConstants.BLUE_MARK);

                if (res.ReturnCode != ClsConst.TaxConstants.SUCCESS)
                {
                    //组报文
                    return ClsResultUtil.BuildMakeInvFailureXml(ClsPublic.Global_Tax_Card.Nsrsbh, "", res.ReturnCode, res.ReturnMsg);
                }

                // The service is created once, from the device's type, and reused on later
                // calls.
                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                }

                // IsNeedSuspend is set just before the device call and cleared once it returns.
                IsNeedSuspend = true;
                // The device identifiers come from Global_Tax_Card rather than from the request;
                // the request's tax number and its certificate and device passwords were already
                // required to match them.
                // The original request text is passed on unchanged, together with the parsed
                // serial number.
                xmlOut = cardService.Fpkj(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, invoice.Fpqqlsh, xmlIn);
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
                IsNeedSuspend = false;
                autoEvent.Set();
            }

            return xmlOut;

        }
    }
}
