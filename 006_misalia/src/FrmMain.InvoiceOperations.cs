/*
 * Exposes the form's invoicing operations to callers that pass request XML and receive reply XML.
 * Each operation logs its input, optionally screens it for injection, parses and validates it, and
 * forwards the original XML with the configured tax card's settings to a shared tax-card service.
 * That service lives in the cardService field and is built lazily from the card TYPE by whichever
 * operation runs first. The long device calls for red-letter requests and invoice uploads raise
 * IsNeedSuspend while they run and then signal autoEvent. Any exception is logged and the method
 * returns whatever reply text it had so far, often an empty string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Xml;
using DevComponents.DotNetBar;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using misalia.Card;
using misalia.Card.Bean;
using misalia.Util;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using System.Runtime.Serialization.Json;
using misalia.Bean;
using log4net;

namespace misalia
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// NoInlining keeps this method a separate frame that the JIT will not inline into its
        /// callers, as on every operation here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MakeRedInv(string xmlIn)
        {
            string returnXml = "";
            try
            {
                log.Info("十五）红字信息表申请单开具 传入的参数:" + xmlIn);

                ClsInvoice clsInvoice;
                // The injection screen runs only when the configured card type is "15", so
                // other card types go straight to parsing.
                if (ClsPublic.Global_Tax_Card.Sblx == "15"
                    && !ClsReqParseUtil.AntiXpathInjection(xmlIn))
                {
                    // Unlike BuyInvoice and UploadInvoice, which return bare returncode and
                    // returnmsg fragments, this method builds its error replies with GetReturnXml
                    // and the card's company code.
                    return ClsResultUtil.BuildMakeInvFailureXml(ClsPublic.Global_Tax_Card.Nsrsbh, "", "-1", "请求参数有误，疑似请求注入攻击!");
                }

                clsInvoice = new ClsInvoice();
                // A nonzero result from the parser means the XML was not a usable invoice request,
                // and the parser fills the instance created above.
                int nRes = ClsReqParseUtil.ParseMakeInvReqXml(xmlIn, clsInvoice);
                if (nRes != 0)
                {
                    return ClsResultUtil.BuildMakeInvFailureXml(ClsPublic.Global_Tax_Card.Nsrsbh, "", "-1", "请求报文有误!");
                }

                // CheckInvoiceReq signals success with ReturnCode "0000", and any other code is
                // passed back to the caller together with its ReturnMsg text.
                ClsBaseResult checkResult = CheckInvoiceReq(clsInvoice, ClsConst.TaxConstants.RED_MARK);
                if (checkResult.ReturnCode != "0000")
                {
                    return ClsResultUtil.BuildMakeInvFailureXml(ClsPublic.Global_Tax_Card.Nsrsbh, "", checkResult.ReturnCode, checkResult.ReturnMsg);
                }

                // The service is created only while the field is still null, so a later change to
                // the card TYPE has no effect on the instance already built.
                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                }

                // The flag is true only while the device call runs, and it is cleared before
                // autoEvent is signalled so that a woken waiter already sees it as false.
                IsNeedSuspend = true;

                // The service receives the untouched request XML, with the request serial number
                // from the parsed invoice as a separate argument.
                returnXml = cardService.Fphc(
                    ClsPublic.Global_Tax_Card.Nsrsbh,
                    ClsPublic.Global_Tax_Card.Sbbh,
                    ClsPublic.Global_Tax_Card.Sbmm,
                    ClsPublic.Global_Tax_Card.Zsmm,
                    clsInvoice.Fpqqlsh,
                    xmlIn
                    );

                IsNeedSuspend = false;

                autoEvent.Set();

                log.Info("十五）红字信息表申请单开具返回xml:" + returnXml);
            }
            catch (Exception ex)
            {
                log.Error("上传发票返回:" + ClsPublic.FormatException(ex));
                IsNeedSuspend = false;
                autoEvent.Set();
            }

            return returnXml;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDevStatus()
        {
            string returnXml = "";
            try
            {
                log.Info("一）判断税控设备在线状态========");

                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                }

                // The status query takes no request input and passes an empty string as its final
                // argument.
                returnXml = cardService.Sbztcx(
                    ClsPublic.Global_Tax_Card.Nsrsbh,
                    ClsPublic.Global_Tax_Card.Sbbh,
                    ClsPublic.Global_Tax_Card.Sbmm,
                    ClsPublic.Global_Tax_Card.Zsmm,
                    ""
                    );

                log.Info("一）判断税控设备在线状态返回:" + returnXml);
            }
            catch (Exception ex)
            {
                log.Error("上传发票返回:" + ClsPublic.FormatException(ex));
            }

            return returnXml;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QueryVolume(string xmlIn)
        {
            string returnXml = "";
            try
            {
                log.Info("二）查询 查询发票剩余数量");

                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                }

                // xmlIn is not forwarded, and the service receives an empty string in its place.
                returnXml = cardService.Fpkccx(
                    ClsPublic.Global_Tax_Card.Nsrsbh,
                    ClsPublic.Global_Tax_Card.Sbbh,
                    ClsPublic.Global_Tax_Card.Sbmm,
                    ClsPublic.Global_Tax_Card.Zsmm,
                    ""
                    );

                log.Info("二）查询 查询发票剩余数量返回:" + returnXml);

            }
            catch (Exception ex)
            {
                log.Error("上传发票返回:" + ClsPublic.FormatException(ex));
            }

            return returnXml;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BuyInvoice(string xmlIn)
        {
            List<ClsVolume> lsVol = null; int i;
            ClsVolume Vol;
            bool bret;
            string returnXml = "";
            try
            {
                log.Info("四）发票购领 传入的参数:" + xmlIn);

                // This screen also applies only to card type "15".
                if (ClsPublic.Global_Tax_Card.Sblx == "15"
                    && !ClsReqParseUtil.AntiXpathInjection(xmlIn))
                {
                    return "<returncode>-1</returncode><returnmsg>请求参数有误，疑似请求注入攻击!</returnmsg>";
                }

                lsVol = ClsReqParseUtil.ParseBuyInvoiceXml(xmlIn);

                // A null list means the XML could not be parsed, while an empty list means it
                // parsed but held no volume entries, and each case gets its own message.
                if (lsVol == null)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文格式错误!</returnmsg>";
                }
                else if (lsVol.Count == 0)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文代码为空列表!</returnmsg>";
                } 

                // Every volume must pass CheckBuyVolume on its four fields, and the first one that
                // fails rejects the whole request before any device call is made.
                for (i = 0; i < lsVol.Count; i++)
                {
                    Vol = lsVol[i];
                    bret = ClsReqParseUtil.CheckBuyVolume(Vol.Fpdm, Vol.Fphmq, Vol.Fphmz, Vol.Fpsl);
                    if (!bret)
                    {
                        return "<returncode>-1</returncode><returnmsg>(发票网盘的请求报文中有误，请重新核对后再发起请求)!</returnmsg>";
                    }
                }

                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                }

                // The service receives the original xmlIn rather than the parsed list, along with
                // the card's server IP and port.
                returnXml = cardService.Wlgp(
                    ClsPublic.Global_Tax_Card.Nsrsbh,
                    ClsPublic.Global_Tax_Card.Sbbh,
                    ClsPublic.Global_Tax_Card.Sbmm,
                    ClsPublic.Global_Tax_Card.Zsmm,
                    ClsPublic.Global_Tax_Card.SvrIp,
                    ClsPublic.Global_Tax_Card.SvrPort,
                    xmlIn);

                log.Info("四）发票购领返回xml:" + returnXml);
            }
            catch (Exception ex)
            {
                log.Error("上传发票返回:" + ClsPublic.FormatException(ex));
            }
            return returnXml;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string UploadInvoice(string xmlIn)
        {
            string returnXml = "";
            try
            {
                log.Info("上传发票开具接口 传入的参数:" + xmlIn);

                if (ClsPublic.Global_Tax_Card.Sblx == "15"
                    && !ClsReqParseUtil.AntiXpathInjection(xmlIn))
                {
                    return "<returncode>-1</returncode><returnmsg>请求参数有误，疑似请求注入攻击!</returnmsg>";
                }
                ClsInvUpload clsInvUpload = new ClsInvUpload();
                // A return value of 0 means success, and any other value rejects the request.
                int nRes = ClsReqParseUtil.ParseUploadInvoiceXml(xmlIn, clsInvUpload);
                if (0 != nRes)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文有误-2!</returnmsg>";
                }

                try
                {
                    // The count must lie between 1 and 30 inclusive, so 30 passes while 31 or 0 is
                    // rejected. Text that is not a number throws and falls to the catch, but a
                    // null value converts to 0 and so gets the range message.
                    int fs = Convert.ToInt32(clsInvUpload.Fpzs);
                    if (fs > 30 || fs <= 0)
                    {
                        return "<returncode>-1</returncode><returnmsg>合格证开票单份发票的份数不能超过30张-6!</returnmsg>";
                    }
                }
                catch (Exception)
                {
                    return "<returncode>-1</returncode><returnmsg>请检查请求报文中的份数节点是否有值-6!</returnmsg>";
                }

                // Every connection field in the request must match the configured card exactly,
                // compared as ordinal and case-sensitive strings, and they are checked in this
                // fixed order so only the first mismatch is reported.
                if (clsInvUpload.Skpbh != ClsPublic.Global_Tax_Card.Sbbh)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文中的税控盘编号与当前税控卡不一致!</returnmsg>";
                }
                if (clsInvUpload.Nsrsbh != ClsPublic.Global_Tax_Card.Nsrsbh)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文中的纳税人识别号与当前税控卡不一致!</returnmsg>";
                }
                if (clsInvUpload.Skpkl != ClsPublic.Global_Tax_Card.Sbmm)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文中的口令与当前税控卡不一致!</returnmsg>";
                }
                if (clsInvUpload.SvrIp != ClsPublic.Global_Tax_Card.SvrIp)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文中的服务地址与当前税控卡不一致!</returnmsg>";
                }
                if (clsInvUpload.Keypwd != ClsPublic.Global_Tax_Card.Zsmm)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文中的证书密码与当前税控卡不一致!</returnmsg>";
                }
                if (clsInvUpload.SvrPort != ClsPublic.Global_Tax_Card.SvrPort)
                {
                    return "<returncode>-1</returncode><returnmsg>请求报文中的服务端口与当前税控卡不一致!</returnmsg>";
                }

                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                }

                // The flag is raised and cleared around the call, and autoEvent is signalled
                // afterwards, in the same order as in MakeRedInv.
                IsNeedSuspend = true;

                returnXml = cardService.Fpsc(
                    ClsPublic.Global_Tax_Card.Nsrsbh,
                    ClsPublic.Global_Tax_Card.Sbbh,
                    ClsPublic.Global_Tax_Card.Sbmm,
                    ClsPublic.Global_Tax_Card.Zsmm,
                    ClsPublic.Global_Tax_Card.SvrIp,
                    ClsPublic.Global_Tax_Card.SvrPort,
                    xmlIn
                    );

                IsNeedSuspend = false;

                autoEvent.Set();

                //发票号码兼容
                if (ClsPublic.Global_Tax_Card.Sblx == "25")
                {
                    // Card type "25" has its reply parsed, and only a reply that parses
                    // with ReturnCode "0000" is rewritten.
                    ClsUploadResult clsUploadResult = new ClsUploadResult();
                    int ret = ClsResultParser.ParseUploadResult(returnXml, clsUploadResult);
                    if (0 == ret && "0000" == clsUploadResult.ReturnCode)
                    {
                        // The invoice number is padded with zeros to eight digits, so "123"
                        // becomes 123 and then "00000123". A non-numeric value throws here.
                        string fullFpHm = string.Format("{0:D8}", Convert.ToInt32(clsUploadResult.Fphm));

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(returnXml);
                        // If either node is missing, or the number conversion above throws, the
                        // outer catch logs the error and returnXml still holds the service's
                        // unchanged reply, because it is only overwritten on the last step.
                        XmlNode root = doc.SelectSingleNode(kktags.returndata);
                        XmlNode retItem = doc.SelectSingleNode(kktags.returnitem);
                        // The padded number is appended to the return item as a new fphm node.
                        retItem.AppendChild(ClsPublic.ConvertToXmlNode(doc, kktags.fphm, fullFpHm, kktags.content_format));
                        // Appending a node that is already in the document first detaches it from
                        // its current parent, so this moves the return item to the end of the
                        // returndata node.
                        root.AppendChild(retItem);
                        returnXml = doc.InnerXml;
                    }
                }

                log.Info("上传发票开具接口返回:" + returnXml);
            }
            catch (Exception ex)
            {
                log.Error("上传发票返回:" + ClsPublic.FormatException(ex));
                IsNeedSuspend = false;
                autoEvent.Set();
            }

            return returnXml;
        }

    }
}
