/*
 * Takes one invoice request and answers with an XML reply. The reply's text and code go in the
 * resultMessage and resultCode fields, which the helper methods also write. ReportInvoiceData
 * stores the caller's arguments in instance fields and parses the request XML, which can override
 * the taxpayer number and device number. It then runs MakeInvoiceRetry, TryInitializeCard and
 * QueryDeviceInfo in that order, stopping at the first failure. DisonnectKP runs in a finally
 * block on every path that enters the try. CallPubService wraps the platform service call, and
 * LoadDataTable and QueryDataValue query the local store after TryInitialize succeeds.
 */
using System;
using System.Data;
using System.Xml;
using Alritec.Framework.MainForm.UpDown;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        /// <summary>
        /// The returned code and resultMessage belong together: callers read the XML text from the
        /// field after the call returns. capin1 and input1 must be non-null, because Trim and
        /// Length are called on them before the try block.
        /// </summary>
        public int ReportInvoiceData(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1)
        {
            //开始日志 
            this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(13772));
            DateTime nowTime = System.DateTime.Now;

            //入参
            this.taxpayerId = nsrsbh1;                 //纳税人识别号  
            this.taxDeviceNo = skpbh1;                 //税控盘编号
            this.devicePin = skppin1;                  //pin码
            this.authCode = capin1.Trim();
            // Preset so that every early return reports -1 unless a later step assigns another
            // code; this method itself only ever assigns -1 and -99.
            this.resultCode = -1;

            //出参
            this.resultMessage = "";

            bool flag = false;

            // An empty request skips the try block entirely, so DisonnectKP is not called and no
            // elapsed time is logged.
            if (input1.Length > 0)
            {
                flag = true;
            }

            if (!flag)
            {
                this.resultMessage = ResourceStrings.TextEntries.Ushn1vyok(9788);
                this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(14052));

                return this.resultCode;
            }

            this.inputXml = input1;                    //开票申请信息

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                //开票申请信息
                xmlDoc.LoadXml(this.inputXml);

                // Values found in the request XML replace the nsrsbh1 and skpbh1 arguments; when a
                // node is missing, the argument value stays in effect.
                XmlNode nsrsbh = xmlDoc.SelectSingleNode(ResourceStrings.TextEntries.Ushn1vyok(13808));
                if (nsrsbh != null) {
                    this.taxpayerId = nsrsbh.InnerText.Trim();
                }

                XmlNode jqh = xmlDoc.SelectSingleNode(ResourceStrings.TextEntries.Ushn1vyok(13888));
                if (jqh != null) {
                    this.taxDeviceNo = jqh.InnerText.Trim();
                }

                XmlDocument bsDoc;
                // A nonzero result is passed straight back to the caller, with bsDoc's XML as the
                // message; the finally block still disconnects.
                int msg = MakeInvoiceRetry(out bsDoc);
                if (msg != 0)
                {
                    this.resultMessage = bsDoc.InnerXml.ToString();
                    return msg;
                 }
                // Reached only after MakeInvoiceRetry returned 0. When card initialization fails,
                // the method stores the section and key it reports and returns -100.
                if (!TryInitializeCard())
                {
                    this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(3760));
                    this.errorCode = ResourceStrings.TextEntries.Ushn1vyok(3782);
                    this.errorMessage = ResourceStrings.TextEntries.Ushn1vyok(3794);
                    this.resultMessage = BuildPaymentDocument(this.errorCode, this.errorMessage).InnerXml;
                    return this.resultCode = -100;
                }
                this.logger.Debug(ResourceStrings.TextEntries.Ushn1vyok(13964));
                string[] tmpInfo = QueryDeviceInfo(!this.monitoring, this.monitoring);

                string tmpCode = "";
                string tmpMsg = "";

                // When the first element matches entry 158, fixed code and message entries are
                // used. Otherwise the device's own code and its third element pass through, so the
                // array must then have at least three elements.
                if (string.Equals(tmpInfo[0], ResourceStrings.TextEntries.Ushn1vyok(158)))
                {
                    tmpCode = ResourceStrings.TextEntries.Ushn1vyok(8068);
                    tmpMsg = ResourceStrings.TextEntries.Ushn1vyok(2398);
                }
                else {
                    tmpCode = tmpInfo[0];
                    tmpMsg = tmpInfo[2];
                }

                this.resultMessage = BuildXmlRequest(tmpCode, tmpMsg);

             }
             catch(Exception ex)
             {
                // Any exception from parsing, the helpers or the reply builder ends here; the -99
                // code is returned after the finally block and the timing log.
                this.resultCode = -99;

                this.resultMessage = BuildPaymentDocument(ResourceStrings.TextEntries.Ushn1vyok(2508), ResourceStrings.TextEntries.Ushn1vyok(3674) + ex.Message).InnerXml;

                this.logger.Error(ResourceStrings.TextEntries.Ushn1vyok(13994) + ex.Message);
             }
       
             finally {
                // Runs after the normal path, after the early returns at -100 and after msg, and
                // after an exception, so the device connection is released on each of them.
                this.DisonnectKP();
            }
            

            //结束-计算耗时
            DateTime endTime = DateTime.Now;
            // Only paths that reach the end of the method are timed; the early returns inside the
            // try skip this log.
            TimeSpan ts = endTime.Subtract(nowTime);
            double exc_time = ts.TotalSeconds;
            this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(14018) + exc_time.ToString());
            return this.resultCode;

        }

        #region 相应方法

        /// <summary>
        /// Returns a three-element array: an operation type (8050 on the success path, 8051
        /// otherwise), a status entry, and either an object array or null. The status is entry 2386
        /// even on the non-exception failure path, so callers must use the operation type to tell
        /// success apart.
        /// </summary>
        private object[] CallPubService(string taxpayerNumber, string deviceNumber, string applyXml)
        {
            this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(12288));
            DateTime startTime = DateTime.Now;

            try
            {
                try
                {
                    //调用webService方法调用
                    PubService pubService = new PubService();
                    this.logger.Debug(ResourceStrings.TextEntries.Ushn1vyok(12340));

                    short operType = 8050;
                    string applyInfo = applyXml;

                    // The first reply counts as success only if element 0 is true and element 1
                    // equals entry 2386. Otherwise elements 0 to 2 are logged, so the reply is
                    // expected to have at least three elements.
                    object[] tmpInfo = (object[])DownloadFPBySingle2(pubService, new object[] { applyInfo });

                    this.logger.DebugFormat(ResourceStrings.TextEntries.Ushn1vyok(12360), taxpayerNumber, deviceNumber);
                    if ((bool)tmpInfo[0] && string.Equals((string)tmpInfo[1], ResourceStrings.TextEntries.Ushn1vyok(2386)))
                    {
                        object[] successInfo = new object[] { operType, ResourceStrings.TextEntries.Ushn1vyok(2386), new object[] { ResourceStrings.TextEntries.Ushn1vyok(12392) } };
                        return successInfo;
                    }

                    this.logger.ErrorFormat(ResourceStrings.TextEntries.Ushn1vyok(12404), ((bool)tmpInfo[0]).ToString(), (string)tmpInfo[1], (string)tmpInfo[2]);

                    //口令解锁重试
                    operType = 8051;
                    // The follow-up call is made only for this one status entry; its outcome is
                    // only logged and does not change the returned array.
                    if (string.Equals((string)tmpInfo[1], ResourceStrings.TextEntries.Ushn1vyok(12470)))
                    {
                        this.logger.WarnFormat(ResourceStrings.TextEntries.Ushn1vyok(12484), taxpayerNumber, deviceNumber);

                        object[] tmpReunlockInfo = (object[])UploadFPBySingle2(pubService, new object[] { taxpayerNumber, deviceNumber, GetStatusMessage(ServiceCode.const_1) });
                        //成功
                        if (string.Equals((string)tmpReunlockInfo[1], ResourceStrings.TextEntries.Ushn1vyok(2386)) && !string.IsNullOrEmpty((string)tmpReunlockInfo[2]))
                        {
                            this.logger.InfoFormat(ResourceStrings.TextEntries.Ushn1vyok(12562), taxpayerNumber, deviceNumber);
                        }
                        else
                        {
                            this.logger.ErrorFormat(ResourceStrings.TextEntries.Ushn1vyok(12610), new object[] { taxpayerNumber, deviceNumber, ((bool)tmpReunlockInfo[0]).ToString(), (string)tmpReunlockInfo[1], (string)tmpReunlockInfo[2] });
                        }
                    }

                    object[] resultInfo = new object[] { operType, ResourceStrings.TextEntries.Ushn1vyok(2386), null };
                    return resultInfo;

                }
                catch (Exception e)
                {
                    this.logger.ErrorFormat(ResourceStrings.TextEntries.Ushn1vyok(12684), e.ToString());

                    // An exception from either service call yields 8051, status entry 11042 and
                    // the exception message wrapped in an array.
                    object[] errorInfo = new object[] { (short)8051, ResourceStrings.TextEntries.Ushn1vyok(11042), new object[] { e.Message } };
                    return errorInfo;
                }
            }
            finally
            {
                // The elapsed time is logged on every exit, including returns made inside the
                // inner try and catch.
                DateTime endTime = DateTime.Now;
                TimeSpan ts = endTime.Subtract(startTime);
                double exc_time = ts.TotalSeconds;
                this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(12732) + exc_time.ToString());
            }
        }


        /// <summary>
        /// When TryInitialize fails or the query throws, the error is logged and the empty table
        /// created above is returned in place of a result.
        /// </summary>
        private DataTable LoadDataTable()
        {
            string token = ResourceStrings.TextEntries.Ushn1vyok(220);
            DataTable dataTable = new DataTable();
            try
            {
                if (TryInitialize())
                {
                    string sql = ResourceStrings.TextEntries.Ushn1vyok(12782) + token.ToString() + ResourceStrings.TextEntries.Ushn1vyok(13224);
                    dataTable = (DataTable)QueryDataTable(sql);
                }
                else
                {
                    this.logger.Error(ResourceStrings.TextEntries.Ushn1vyok(13276));
                }
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
            }
            return dataTable;
        }

        /// <summary>
        /// Reports a row count as text, for example "3" when the query returns three rows. An empty
        /// string means initialization failed or the query threw, which lets callers tell a failure
        /// apart from "0".
        /// </summary>
        private string QueryDataValue(string taxpayerNumber)
        {
            string token = ResourceStrings.TextEntries.Ushn1vyok(220);
            DataTable dataTable = new DataTable();
            try
            {
                if (TryInitialize())
                {
                    string[] sqlParts = new string[5];
                    sqlParts[0] = ResourceStrings.TextEntries.Ushn1vyok(13320);
                    // A null number becomes empty, and each single quote is doubled so that it
                    // stays inside the SQL string literal it is placed in.
                    sqlParts[1] = (taxpayerNumber ?? "").Replace("'", "''");
                    sqlParts[2] = ResourceStrings.TextEntries.Ushn1vyok(13736);
                    sqlParts[3] = token.ToString();
                    sqlParts[4] = ResourceStrings.TextEntries.Ushn1vyok(13764);
                    string sql = string.Concat(sqlParts);
                    dataTable = (DataTable)QueryDataTable(sql);
                }
                else
                {
                    this.logger.Error(ResourceStrings.TextEntries.Ushn1vyok(13276));
                    return "";
                }
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
                return "";
            }

            int iCount = dataTable.Rows.Count;

            return iCount.ToString();
        }

        /// <summary>
        /// Builds a reply with a declaration, a root element with two fixed attributes, and a body
        /// holding a code element and a message element. The returned InnerXml includes the
        /// declaration.
        /// </summary>
        private string BuildXmlRequest(string returnCode, string returnMessage)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                XmlDeclaration declaration = document.CreateXmlDeclaration(ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(2768), null);
                document.AppendChild(declaration);
                XmlElement rootElement = document.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2778));
                rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3498));
                rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3510));
                document.AppendChild(rootElement);
                XmlElement bodyElement = document.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3522));
                // The body element's tag name, entry 3522, is also written as the value of its
                // attribute.
                bodyElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3522));
                rootElement.AppendChild(bodyElement);
                XmlElement codeElement = document.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2906));
                // Assigning InnerText escapes markup characters, so a message containing '<' is
                // stored as text and not parsed as elements.
                codeElement.InnerText = returnCode;
                bodyElement.AppendChild(codeElement);
                XmlElement messageElement = document.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2930));
                messageElement.InnerText = returnMessage;
                bodyElement.AppendChild(messageElement);
                return document.InnerXml.ToString();
            }
            catch (Exception ex)
            {
                // On failure this helper also overwrites resultCode and resultMessage, and it
                // returns the same fallback XML it stored.
                resultCode = -1;
                resultMessage = BuildSummaryDocument(ResourceStrings.TextEntries.Ushn1vyok(2508), ResourceStrings.TextEntries.Ushn1vyok(14082) + ex.Message).InnerXml;
                return resultMessage;
            }
        }

        #endregion
    }
}
