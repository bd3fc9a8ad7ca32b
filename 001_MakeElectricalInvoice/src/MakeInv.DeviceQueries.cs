/*
 * Runs two queries against the tax control device, one for its status and one for the remaining
 * invoice stock, and reports each as an integer code plus an XML message. Both public queries copy
 * the taxpayer and device credentials into shared instance fields, call a connect routine that
 * yields a result code and response document, and then check that the card initialised. On success
 * they build or fetch XML, parse it to check it is well formed, and save it to a file path taken
 * from the resource table. ParseResponse and BuildXmlRequest serve the stock query: the first
 * fetches the service data, and the second wraps it in a fixed request envelope.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core;
using log4net;
using System.Xml;
using System.Collections;

namespace MakeElectricalInvoice
{
    /// <summary>
    /// 提供电子发票的请求获取响应报文信息，便于预览电子发票
    /// 对应开票系统COM接口中MakeInv；
    /// </summary>
    public partial class MakeInv:IMakeInv
    {
        /// <summary>
        /// Maps status 0, 1 and 2 to resource texts. Any other value, such as -1, yields an empty
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetStatusText(int statusCode)
        {
            if (statusCode == 0)
            {
                return ResourceStrings.TextEntries.GetString(5890);
            }
            if (statusCode == 1)
            {
                return ResourceStrings.TextEntries.GetString(5896);
            }
            else if (statusCode == 2)
            {
                return ResourceStrings.TextEntries.GetString(70);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 查询税控盘的类型，状态是否正常；
        /// </summary>
        /// <param name="nsrsbh1">纳税人识别号</param>
        /// <param name="skpbh1">税控盘编号</param>
        /// <param name="skppin1">税控PIN码</param>
        /// <param name="capin1">税控CA口令</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int getCardStatus(string nsrsbh1, string skpbh1, string skppin1, string capin1)
        {
            // The start time is taken after this log line, so the logged duration covers only the
            // work inside the try block.
            logger.Info("Begin Get Card State.");
            DateTime dateTime = DateTime.Now;
            int result;
            try
            {
                // These fields are shared instance state, so the connect and build calls below
                // read the credentials from here rather than from the parameters.
                this.taxpayerId = nsrsbh1;
                this.taxDeviceNo = skpbh1;
                this.authCode = capin1;
                this.devicePin = skppin1;
                XmlDocument xmlDocument = new XmlDocument();
                // The connect call runs before the card check, and its result code is kept even
                // when that check fails.
                this.resultCode = ConnectZTCXQuery(out xmlDocument);
                if (!TryInitializeCard())
                {
                    logger.Info(ResourceStrings.TextEntries.GetString(3760));
                    this.errorCode = ResourceStrings.TextEntries.GetString(3782);
                    this.errorMessage = ResourceStrings.TextEntries.GetString(3794);
                    this.resultMessage = BuildSellerDocument(this.errorCode, this.errorMessage).InnerXml;
                    // This early return bypasses the duration log at the end; resultCode and
                    // the caller both get -100.
                    return this.resultCode = -100;
                }
                // A non-zero connect code passes the service's own response document back
                // unchanged as the message.
                if (this.resultCode != 0)
                {
                    this.resultMessage = xmlDocument.InnerXml;
                }
                else if (this.authCode.Length != 0)
                {
                    // If capin1 is null, the Length check above throws a NullReferenceException,
                    // and the catch block turns it into -1.
                    this.resultMessage = BuildCardStatusXml(null);
                    XmlDocument statusDocument = new XmlDocument();
                    // LoadXml re-parses the built status XML before it is saved. Malformed output
                    // throws, so the catch block reports -1 instead of writing a bad file.
                    statusDocument.LoadXml(this.resultMessage);
                    statusDocument.Save(ResourceStrings.TextEntries.GetString(5946));
                }
                else
                {
                    // An empty CA passphrase is rejected with -1 even when the connect call
                    // reported success.
                    this.resultCode = -1;
                    this.resultMessage = BuildSellerDocument(ResourceStrings.TextEntries.GetString(2362), ResourceStrings.TextEntries.GetString(4008)).InnerXml;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed save, is reported as -1 with a fixed prefix
                // plus the exception text.
                this.resultCode = -1;
                this.resultMessage = BuildSellerDocument("开票失败：", ResourceStrings.TextEntries.GetString(5990) + ex.Message).InnerXml;
            }
            DateTime dateTime2 = DateTime.Now;
            // For example, a start at 10:00:00.00 and an end at 10:00:01.25 logs
            // "getCardStatus:1.25".
            TimeSpan timeSpan = dateTime2.Subtract(dateTime);
            double totalSeconds = timeSpan.TotalSeconds;
            logger.Info("getCardStatus:" + totalSeconds.ToString());
            // The returned value is always the current resultCode, so a step that changes it, such
            // as a -1 set elsewhere, is what the caller sees.
            result = this.resultCode;
            return result;
        }

        /// <summary>
        /// 查询管控量
        /// </summary>
        /// <param name="nsrsbh1">纳税人识别号</param>
        /// <param name="skpbh1">税控盘编号</param>
        /// <param name="skppin1">税控盘PIN码</param>
        /// <param name="capin1">税控CA口令</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int queryVolume(string nsrsbh1, string skpbh1, string skppin1, string capin1)
        {
            // Follows the same flow as getCardStatus, but it uses the stock connect call and, on
            // success, fetches and rebuilds the stock XML.
            logger.Info("开始查询");
            DateTime dateTime = DateTime.Now;
            int num;
            try
            {
                this.taxpayerId = nsrsbh1;
                this.taxDeviceNo = skpbh1;
                this.authCode = capin1;
                this.devicePin = skppin1;
                XmlDocument xmlDocument = new XmlDocument();
                // When TryInitializeCard fails, the -100 return skips the timing log, just as in
                // getCardStatus.
                this.resultCode = ConnectKCCXQuery(out xmlDocument);
                if (!TryInitializeCard())
                {
                    this.errorCode = ResourceStrings.TextEntries.GetString(3782);
                    this.errorMessage = ResourceStrings.TextEntries.GetString(3794);
                    this.resultMessage = CreateXmlDocumentChecked(this.errorCode, this.errorMessage).InnerXml;
                    return this.resultCode = -100;
                }
                if (this.resultCode != 0)
                {
                    this.resultMessage = xmlDocument.InnerXml;
                }
                else if (this.authCode.Length != 0)
                {
                    string code;
                    string message;
                    string data;
                    // The code and message from ParseResponse become the SKR and KPY element text,
                    // and the returned data becomes the business XML.
                    ParseResponse(this.inputXml, out code, out message, out data);
                    // If BuildXmlRequest fails, it sets resultCode to -1 and returns an error
                    // document. That document is then stored in XmlOut and saved, and queryVolume
                    // returns -1.
                    string requestXml = BuildXmlRequest("WJKCL", code, message, data);
                    XmlDocument xmlDocument2 = new XmlDocument();
                    xmlDocument2.LoadXml(requestXml);
                    this.XmlOut = requestXml;
                    // The file is written only after LoadXml succeeds, so unparsable request text
                    // ends in the catch block instead.
                    xmlDocument2.Save(ResourceStrings.TextEntries.GetString(6944));
                }
                else
                {
                    this.resultCode = -1;
                    this.resultMessage = CreateXmlDocumentChecked(ResourceStrings.TextEntries.GetString(2362), ResourceStrings.TextEntries.GetString(4008)).InnerXml;
                }
            }
            catch (Exception ex)
            {
                this.resultCode = -1;
                // Uses the same failure shape as getCardStatus, with -1 and a fixed prefix plus
                // the exception message.
                this.resultMessage = CreateXmlDocumentChecked("开票失败：", ResourceStrings.TextEntries.GetString(6984) + ex.Message).InnerXml;
            }
            DateTime dateTime2 = DateTime.Now;
            TimeSpan timeSpan = dateTime2.Subtract(dateTime);
            double totalSeconds = timeSpan.TotalSeconds;
            logger.Info("queryVolume:" + totalSeconds.ToString());
            num = this.resultCode;
            return num;
        }


        /// <summary>
        /// Calls the service with no arguments and expects exactly one element back. The outcome is
        /// reduced to a code, a message and a data string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ParseResponse(string data, out string ret_code, out string ret_mess, out string ret_data)
        {
            // The explicit cast throws InvalidCastException if the service returns a non-null
            // value that is not an object array. A null return passes the cast and is handled
            // below.
            object[] array = (object[])InvokePubService(ResourceStrings.TextEntries.GetString(7050), new object[0]);
            logger.Debug("人行启用WebService调用接口充耳不闻开始传入数据：");
            // Both a null result and a result whose length is not exactly 1 produce code "0009"
            // with empty data.
            if (array == null || array.Length != 1)
            {
                ret_code = "0009";
                ret_mess = "HTTP返回结果为空";
                ret_data = "";
                logger.Debug("HTTP返回结果为空");
            }
            else
            {
                // The "as" cast yields null when the single element is not a string, so ret_data
                // can be null even with code "0000".
                string text = array[0] as string;
                ret_code = "0000";
                ret_mess = "校验成功";
                ret_data = text;
                logger.Error("人行启用WebService调用接口充耳不闻返回数据：");
            }

        }

        /// <summary>
        /// Builds the stock request. It creates an XML declaration and a root element with fixed
        /// class and version attributes, then fills one REQUEST_COMMON_FPKC child from businessXml
        /// and the SKR and KPY values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string BuildXmlRequest(string requestType, string payee, string drawer, string businessXml)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // The declaration's version and encoding texts come from the resource table, and
                // the standalone value is left out.
                XmlDeclaration xmlReqHead = xmlDocument.CreateXmlDeclaration(ResourceStrings.TextEntries.GetString(2758), ResourceStrings.TextEntries.GetString(2768), null);
                xmlDocument.AppendChild(xmlReqHead);
                XmlElement xmlReqHead2 = xmlDocument.CreateElement("REQUEST_COMMON_FPKC_TAX_INVOICE");
                xmlReqHead2.SetAttribute("class", "REQUEST_COMMON_FPKC_TAX_INVOICE");
                xmlReqHead2.SetAttribute("version", "1.0.8");
                xmlDocument.AppendChild(xmlReqHead2);
                XmlElement element = xmlDocument.CreateElement("REQUEST_COMMON_FPKC");
                element.SetAttribute("class", "REQUEST_COMMON_FPKC");
                xmlReqHead2.AppendChild(element);
                XmlDocument xmlDocument2 = new XmlDocument();
                // businessXml must be well-formed. If it is null or unparsable, LoadXml throws and
                // the catch block below returns an error document.
                xmlDocument2.LoadXml(businessXml);

                XmlNodeList xmlNodeList = xmlDocument2.SelectNodes("business/REQUEST_COMMON_FPKC");
                IEnumerator enumerator = xmlNodeList.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        XmlNode xmlNode = (XmlNode)enumerator.Current;
                        xmlNode.ParentNode.RemoveChild(xmlNode);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                // The enumerators are disposed in finally blocks, which matches what a foreach
                // loop does with an IEnumerator.
                XmlNodeList xmlNodeList2 = xmlDocument2.SelectNodes("business/FPKC_FPXX");
                enumerator = xmlNodeList2.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        XmlNode xmlNode2 = (XmlNode)enumerator.Current;
                        // ImportNode with deep set to true copies the node and its subtree into
                        // the output document. A node from another XmlDocument cannot be appended
                        // directly.
                        XmlNode newChild = xmlDocument.ImportNode(xmlNode2, true);
                        element.AppendChild(newChild);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                // SKR and KPY are appended after the copied invoice nodes, so they are always the
                // last children of REQUEST_COMMON_FPKC.
                XmlElement payeeElement = xmlDocument.CreateElement("SKR");
                payeeElement.InnerText = payee;
                element.AppendChild(payeeElement);

                XmlElement drawerElement = xmlDocument.CreateElement("KPY");
                drawerElement.InnerText = drawer;
                element.AppendChild(drawerElement);

                return xmlDocument.InnerXml;
            }
            catch (Exception ex)
            {
                // On failure, the method sets the shared resultCode to -1 and returns the error
                // XML in place of a request. Callers therefore receive XML in either case.
                this.resultCode = -1;
                this.resultMessage = CreateXmlDocumentChecked("开票失败：", ResourceStrings.TextEntries.GetString(6984) + ex.Message).InnerXml;
                return this.resultMessage;
            }
        }
    }
}
