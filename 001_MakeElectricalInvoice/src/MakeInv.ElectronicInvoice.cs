/*
 * Turns a caller's request XML into an issued electronic invoice, or looks up a stored invoice,
 * through a tax-control device. It returns an integer result code and leaves the XML reply in
 * resultMessage. Both public entry points first copy their arguments into instance fields. They
 * then connect to the device and check that the card initialises before doing the work, and they
 * log how long the call took. Failures at any stage are caught and turned into a result code with
 * a matching returncode/userinfo XML reply, so callers read resultMessage rather than handling
 * exceptions. The private query helpers wrap a body in a business envelope and hand it to
 * QueryDataTable, returning an empty DataTable when that fails.
 */
using System;
using log4net;
using System.Data;
using System.Xml;
using Alritec.Fwkp.Fptk.Form;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        /// <summary>
        /// Builds a business/body/returncode/userinfo reply. For example, code "-1" and info "x"
        /// give &lt;business comment="-1" id="x"&gt;&lt;body
        /// yylxdm="1"&gt;&lt;returncode&gt;-1&lt;/returncode&gt;&lt;userinfo&gt;x&lt;/userinfo&gt;&lt;/body&gt;&lt;/business&gt;,
        /// preceded by a UTF-8 declaration. The declaration is appended before the root so it
        /// serialises first.
        /// </summary>
        private XmlDocument BuildXmlDocument(string code, string info)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(newChild);
            XmlElement xmlElement = xmlDocument.CreateElement("business");
            xmlElement.SetAttribute("comment", code);
            xmlElement.SetAttribute("id", info);
            XmlElement xmlElement2 = xmlDocument.CreateElement("body");
            xmlElement2.SetAttribute("yylxdm", "1");
            XmlElement xmlElement3 = xmlDocument.CreateElement("returncode");
            xmlElement2.AppendChild(xmlElement3);
            xmlElement3.InnerText = code;
            XmlElement xmlElement4 = xmlDocument.CreateElement("userinfo");
            xmlElement2.AppendChild(xmlElement4);
            xmlElement4.InnerText = info;
            xmlElement.AppendChild(xmlElement2);
            xmlDocument.AppendChild(xmlElement);
            return xmlDocument;
        }

        /// <summary>
        /// Returns resultCode as set by SubmitInvoiceRequest (0 on success), or -99 if parsing or
        /// submission throws. The reply XML is left in resultMessage.
        /// </summary>
        public int IssueElectronicInvoice(string nsrsbh1, string skpbh1, string skppin1, string capin1, string input1)
        {
            this.logger.Info("FPKJ_DZFP开始");
            DateTime now = DateTime.Now;
            this.resultMessage = "";
            this.taxpayerId = nsrsbh1;
            taxDeviceNo = skpbh1;
            devicePin = skppin1;
            this.authCode = capin1;
            // An empty input1 keeps the inputXml from the previous call, so that request is sent
            // again.
            if (input1.Length > 0)
            {
                this.inputXml = input1;
            }
            XmlDocument requestDocument = new XmlDocument();
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                // Malformed request XML throws here and is reported through the catch as -99.
                requestDocument.LoadXml(this.inputXml);
                this.SubmitInvoiceRequest(requestDocument, out xmlDocument);
                this.resultMessage = xmlDocument.InnerXml;
            }
            catch (Exception ex)
            {
                this.resultCode = -99;
                this.resultMessage = this.CreateXmlDocument("-99", "【-99】税盘调用异常,详细信息: " + ex.Message).InnerXml;
                logger.Error("FPKJ_DZFP异常信息:" + ex.Message);
            }
            // Timing is taken after the try/catch, so failed calls are timed and logged too.
            DateTime dateTime = DateTime.Now;
            TimeSpan timeSpan = dateTime.Subtract(now);
            this.logger.Info("FPKJ_DZFP耗时(秒):" + timeSpan.TotalSeconds.ToString());
            return this.resultCode;
        }

        /// <summary>
        /// A nonzero code from ConnectKPMake is passed through unchanged, together with the
        /// document it produced. On zero, the returncode of the issued-invoice document decides the
        /// result: "0000" gives 0, any other value or a missing node gives -99.
        /// </summary>
        private void SubmitInvoiceRequest(XmlDocument request, out XmlDocument reply)
        {
            reply = new XmlDocument();
            try
            {
                int num = ConnectKPMake(request, out reply);
                this.resultCode = num;
                if (num == 0)
                {
                    if (!TryInitializeCard())
                    {
                        this.logger.Info("连接税控服务器不可用[web接口客户端异常]");
                        this.errorCode = "-99";
                        this.errorMessage = "【-99】连接税控服务器不可用，请稍后再试...";
                        reply = this.CreateXmlDocument(this.errorCode, this.errorMessage);
                        this.resultCode = -100;
                        return;
                    }
                    // The document returned by MakeInvoive becomes the output, and its returncode
                    // is checked below.
                    reply = MakeInv.MakeInvoive(request);
                    XmlNode xmlNode = reply.SelectSingleNode("business/returncode");
                    if (xmlNode != null)
                    {
                        if (xmlNode.InnerText == "0000")
                        {
                            this.resultCode = 0;
                        }
                        else
                        {
                            this.resultCode = -99;
                        }
                    }
                    else
                    {
                        this.resultCode = -99;
                    }
                }
                else
                {
                    this.resultCode = num;
                }
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
                this.resultCode = -99;
                reply = this.CreateXmlDocument("-99", "【-99】税盘调用异常，详细信息:" + ex.Message);
            }
            finally
            {
                // Runs on every path, including exceptions, so the device is disconnected after
                // each submission.
                DisonnectKP();
            }
        }

        /// <summary>
        /// Interface_DZ receives the request XML as a string and fills hzfpxx through its out
        /// parameter. That string is parsed, and a copy is written to MakeInvoice.xml in the
        /// working directory, replacing the copy from the previous call. A parse failure propagates
        /// to the caller's catch.
        /// </summary>
        public static XmlDocument MakeInvoive(XmlDocument doc)
        {
            XmlDocument result = new XmlDocument();
            string hzfpxx = null;
            bool bcol = false;
            new Interface_DZ(doc.InnerXml, out hzfpxx, out bcol);
            result.LoadXml(hzfpxx);
            result.Save("MakeInvoice.xml");
            return result;
        }

        /// <summary>
        /// Possible results are the nonzero connect code with the connection's own document, -100
        /// when the card cannot be initialised, -1 for incomplete parameters, and -1 with a -99
        /// reply document when an exception occurs.
        /// </summary>
        public int GetElectronicInvoiceInfo(string nsrsbh1, string skpbh1, string skppin1, string capin1, string fpdm1, string fphm1)
        {
            this.logger.Info("GETDZFPXX开始");
            DateTime now = DateTime.Now;
            try
            {
                this.taxpayerId = nsrsbh1;
                this.taxDeviceNo = skpbh1;
                this.invoiceCode = fpdm1;
                this.invoiceNumber = fphm1;
                this.authCode = capin1;
                devicePin = skppin1;
                int num = this.ConnectKPQuery(out XmlDocument xmlDocument);
                this.resultCode = num;
                if (num == 0)
                {
                    if (!this.TryInitializeCard())
                    {
                        this.logger.Info("连接税控服务器不可用[web接口客户端异常]");
                        errorCode = "-99";
                        errorMessage = "【-99】连接税控服务器不可用，请稍后再试...";
                        this.resultMessage = this.BuildBuyerDocument(errorCode, errorMessage).InnerXml;
                        return this.resultCode = -100;
                    }
                    else
                    {
                        // authCode, invoiceCode and invoiceNumber must all be non-empty. An empty
                        // fpdm1, for example, returns -1 without querying.
                        if (this.authCode.Length != 0 && this.invoiceCode.Length != 0 && this.invoiceNumber.Length != 0)
                        {
                            // resultMessage is set before parsing. If BuildInvoiceInfoXml's text is not
                            // well-formed XML, the catch overwrites it and the call returns -1.
                            this.resultMessage = this.BuildInvoiceInfoXml();
                            XmlDocument resultDocument = new XmlDocument();
                            resultDocument.LoadXml(this.resultMessage);
                            resultDocument.Save("GetInvoiceInfo.xml");
                        }
                        else
                        {
                            this.resultCode = -1;
                            this.resultMessage = this.BuildBuyerDocument("-1", "【-1】查询参数不完整").InnerXml;
                        }
                    }
                }
                else
                {
                    // When the connection fails, the document produced by ConnectKPQuery is
                    // returned as the message.
                    this.resultMessage = xmlDocument.InnerXml;
                }
            }
            catch (Exception ex)
            {
                this.resultCode = -1;
                this.resultMessage = this.BuildBuyerDocument("-99", "【-99】税盘调用异常,详细信息:" + ex.Message).InnerXml;
            }
            DateTime dateTime = DateTime.Now;
            TimeSpan timeSpan = dateTime.Subtract(now);
            this.logger.Info("GETDZFPXX耗时(秒):" + timeSpan.TotalSeconds.ToString());
            return this.resultCode;
        }

        /// <summary>
        /// Sends an FPCX query built from invoiceCode and invoiceNumber and casts the forwarded
        /// result to a DataTable. Any exception, including a failed cast, is only logged, and the
        /// empty table created above is returned. An empty result therefore looks the same as a
        /// query that found no rows.
        /// </summary>
        private DataTable QueryInvoiceTable()
        {
            DataTable dataTable = new DataTable();
            try
            {
                this.GetStatusText(this.invType);
                string str = "";
                string[] parts = new string[5];
                parts[0] = "<business comment=\"查询发票-根据渠道号\" id=\"FPCX\"><body yylxdm=\"2\"><fpcx_kpfwq><qdhs>";
                parts[1] = this.invoiceCode;
                parts[2] = "</qdhs><skpbhs>";
                parts[3] = this.invoiceNumber;
                parts[4] = "</skpbhs></fpcx_kpfwq></body></business>";
                str = string.Concat(parts);
                this.logger.Info(str);
                dataTable = (DataTable)QueryDataTable(str);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
            }
            return dataTable;
        }

        /// <summary>
        /// Wraps body in a business envelope with the given comment and id and yylxdm="1". For
        /// example, body "&lt;x/&gt;", comment "c" and id "FPCX" give &lt;business comment="c"
        /// id="FPCX"&gt;&lt;body yylxdm="1"&gt;&lt;x/&gt;&lt;/body&gt;&lt;/business&gt;. The values
        /// are concatenated as they are, so comment and id must not contain double quotes or
        /// markup.
        /// </summary>
        private DataTable QueryInvoiceList(string body, string comment, string id)
        {
            DataTable dataTable = new DataTable();
            try
            {
                string str = "";
                string[] parts = new string[7];
                parts[0] = "<business comment=\"";
                parts[1] = comment;
                parts[2] = "\" id=\"";
                parts[3] = id;
                parts[4] = "\"><body yylxdm=\"1\">";
                parts[5] = body;
                parts[6] = "</body></business>";
                str = string.Concat(parts);
                dataTable = (DataTable)QueryDataTable(str);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
            }
            return dataTable;
        }

        /// <summary>
        /// Builds the same envelope as QueryInvoiceList and forwards it the same way. On any
        /// exception it logs the error and returns an empty DataTable.
        /// </summary>
        private DataTable QueryInvoiceRecords(string body, string comment, string id)
        {
            DataTable dataTable = new DataTable();
            try
            {
                string str = "";
                string[] parts = new string[7];
                parts[0] = "<business comment=\"";
                parts[1] = comment;
                parts[2] = "\" id=\"";
                parts[3] = id;
                parts[4] = "\"><body yylxdm=\"1\">";
                parts[5] = body;
                parts[6] = "</body></business>";
                str = string.Concat(parts);
                dataTable = (DataTable)QueryDataTable(str);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
            }
            return dataTable;
        }
    }
}
