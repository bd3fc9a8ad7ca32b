/*
 * Per-call state lives in instance fields that all these methods share, so each call overwrites
 * the previous call's credentials, input and result. UploadElectronicInvoice parses the request
 * for a row count, runs MakeInvoice, opens the card connection, and then reads up to 30 pending
 * rows through GetInvoiceTable. In single mode each row goes through InvokeUpDownService, and its
 * three-element result is folded into success and failure counts and a detail string. In batch
 * mode the rows are joined into one list for PubService.UploadFPInPatch2. The outcome is left as
 * XML in resultMessage while the int return is resultCode, and DisonnectKP runs on every path
 * inside the outer try.
 */
using Alritec.Framework.MainForm.UpDown;
using System;
using System.Data;
using System.Text;
using System.Xml;
using log4net;


namespace MakeElectricalInvoice
{
    /// <summary>
    /// 对方前置调用的接口类
    /// </summary>
    public partial class MakeInv : IMakeInv
    {
        /// <summary>
        /// 发票打印
        /// </summary>
        /// <param name="nsrsbh1">企业税号</param>
        /// <param name="skpbh1">税控盘号</param>
        /// <param name="input1">输入的XML字符串</param>
        /// <returns></returns>
        public int UploadElectronicInvoice(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1)
        {
            this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(10078));
            // The start time feeds the elapsed-time log at the end, which is written only when
            // control falls through past the finally block, not on the early returns.
            DateTime now = DateTime.Now;
            int num = 0;
            this.resultMessage = "";
            this.taxpayerId = nsrsbh1;
            this.taxDeviceNo = skpbh1;
            this.devicePin = skppin1;
            this.authCode = capin1.Trim();
            // resultCode starts at -1 on every call; this method itself only moves it to -99, in
            // the catch block.
            this.resultCode = -1;
            // An empty input returns before the try, so DisonnectKP is not called and no timing is
            // logged on this path.
            if (input1.Length == 0)
            {
                this.resultMessage = "-1:输入XML字符串为空.";
                this.logger.Info("0088");
                num = this.resultCode;
                return num;
            }
            this.inputXml = input1;
            try
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // With a null resolver, LoadXml does not fetch any external DTD or entity that
                    // the request references.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(this.inputXml);
                    // When a KPLSH element exists anywhere in the request, its trimmed text
                    // is kept as the invoice the upload names.
                    XmlNode i = xmlDocument.SelectSingleNode("//KPLSH");
                    if (i != null)
                    {
                        this.invoiceNumber = i.InnerText.Trim();
                    }
                    // A missing SPECIAL_CKBS leaves the count at 0, which ends the call once the
                    // card connects; non-numeric text makes Convert.ToInt32 throw, which lands in
                    // the catch with -99.
                    XmlNode xmlNode2 = xmlDocument.SelectSingleNode("//SPECIAL_CKBS");
                    int num2 = 0;
                    if (xmlNode2 != null)
                    {
                        string innerText = xmlNode2.InnerText.Trim();
                        num2 = Convert.ToInt32(innerText);
                    }
                    // When an SFYNJB element exists anywhere in the request, its trimmed text
                    // replaces capin1 in authCode.
                    XmlNode j = xmlDocument.SelectSingleNode("//SFYNJB");
                    if (j != null)
                    {
                        this.authCode = j.InnerText.Trim();
                    }
                    XmlDocument xmlDocument2 = new XmlDocument();
                    // A nonzero code from MakeInvoice is returned as it is, with that call's XML
                    // as the message; the finally block still disconnects.
                    int num3 = this.MakeInvoice(out xmlDocument2);
                    if (num3 != 0)
                    {
                        this.resultMessage = xmlDocument2.InnerXml.ToString();
                        num = num3;
                        return num;
                    }
                    if (!this.TryInitializeCard())
                    {
                        this.logger.Info("ConnectKPServer 连接HP服务器失败");
                        this.errorCode = "2231";
                        this.errorMessage = "ConnectSrv 连接HP服务器失败";
                        this.resultMessage = this.BuildTaxDocument(this.errorCode, this.errorMessage).InnerXml;
                        num = this.resultCode = -100;
                        return num;
                    }
                    // A count of zero returns the current resultCode with an empty message, after
                    // MakeInvoice and the card connection have already run.
                    if (num2 == 0)
                    {
                        this.logger.Info("0000");
                        this.resultMessage = "";
                        num = this.resultCode;
                        return num;
                    }
                    DataTable dataTable = new DataTable();
                    // GetInvoiceTable caps the count at 30 and returns an empty table for a
                    // negative count.
                    dataTable = this.GetInvoiceTable(num2);
                    this.logger.Info("SpecialNO=" + num2.ToString() + ",FPLXCPResultNum=" + dataTable.Rows.Count.ToString() + ResourceStrings.TextEntries.Ushn1vyok(10424));
                    if (dataTable.Rows.Count > 0)
                    {
                        int num4 = 0;
                        int num5 = 0;
                        string text3 = "发票打印成功";
                        string text4 = "0000";
                        text4 = "";
                        StringBuilder stringBuilder = new StringBuilder();
                        // Every row appends "KPLSH,FPLXDM,SPHM" plus a separator to the batch list
                        // in both modes; in single mode the row is also uploaded at once.
                        for (int k = 0; k < dataTable.Rows.Count; k++)
                        {
                            string text5 = dataTable.Rows[k]["SPHM"].ToString().Trim();
                            string text6 = dataTable.Rows[k]["KPLSH"].ToString().Trim();
                            string text7 = dataTable.Rows[k]["FPLXDM"].ToString().Trim();
                            dataTable.Rows[k]["KPLX"].ToString();
                            stringBuilder.Append(text6).Append(",").Append(text7).Append(",").Append(text5).Append(ResourceStrings.TextEntries.Ushn1vyok(10450));
                            if (!this.isBatch)
                            {
                                int invoiceType = Convert.ToInt32(text7);
                                // The result carries a status in element 0, a second string in
                                // element 1, and in element 2 either null or a nested array whose
                                // first item is the error text.
                                object[] array = this.InvokeUpDownService(text5, text6, invoiceType);
                                string text8 = array[0].ToString();
                                string text9 = array[1].ToString();
                                string obj = "";
                                if (array[2] != null)
                                {
                                    object[] array2 = (object[])array[2];
                                    obj = array2[0].ToString();
                                }
                                // A first element reading 8000 counts as a success and appends
                                // "0000" followed by SPHM,KPLSH,FPLXDM and a comma; any other
                                // value counts as a failure and also appends the error text and a
                                // resource suffix.
                                if (text8.Equals("8000"))
                                {
                                    num4++;
                                    this.logger.Info("发票号码代码成功:" + text5 + "," + text6 + "," + text7);
                                    string text10 = text4;
                                    text4 = text10 + "0000" + text5 + "," + text6 + "," + text7 + ",";
                                }
                                else
                                {
                                    num5++;
                                    this.logger.Info("发票号码代码失败:" + text5 + "," + text6 + "," + text7 + "," + text9 + "," + obj);
                                    string text10 = text4;
                                    text4 = text10 + "0000" + text5 + "," + text6 + "," + text7 + "," + obj + ResourceStrings.TextEntries.Ushn1vyok(9328);
                                }
                            }
                        }
                        if (!this.isBatch)
                        {
                            // The status becomes the negated failure count, so 3 failures give
                            // "-3", while the success count is passed separately as the first
                            // argument.
                            if (num5 != 0)
                            {
                                text3 = (-1 * num5).ToString();
                            }
                            this.logger.Info("Special=0 " + num4.ToString() + "," + num5.ToString());
                            this.resultMessage = this.BuildResultXml(num4.ToString(), text3, text4);
                        }
                        else
                        {
                            // Rows.Count > 0 guarantees the list is not empty; its final character
                            // is removed before the whole list is sent in one call.
                            string input2 = stringBuilder.ToString().Substring(0, stringBuilder.ToString().Length - 1);
                            PubService pubService = new PubService();
                            object[] array3 = (object[])pubService.UploadFPInPatch2(new object[]
                            {
                                input2
                            });
                            // The first element of the batch response is read as an XmlDocument,
                            // and its XML, passed through GetToolBytes and Base64-encoded, becomes
                            // the detail, with status "0000" and the total row count.
                            XmlDocument xmlDocument3 = array3[0] as XmlDocument;
                            this.logger.Info(string.Concat(new string[]
                            {
                                "RetCode:",
                                input2,
                                ",",
                                text4
                            }));
                            text4 = Convert.ToBase64String((byte[])GetToolBytes(xmlDocument3.InnerXml.ToString()));
                            text3 = "0000";
                            this.resultMessage = this.BuildResultXml(dataTable.Rows.Count.ToString(), text3, text4);
                        }
                    }
                    else
                    {
                        // A query that returns no rows produces count "0" and code 2232.
                        this.resultMessage = this.BuildResultXml("0", "2232", "非电子发票！");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in parsing, the upload or result building ends here with -99
                    // and a 0099 document that carries the exception message.
                    this.resultCode = -99;
                    this.resultMessage = this.BuildTaxDocument("0099", "电子发票打印异常" + ex.Message).InnerXml;
                    this.logger.Error("error=" + ex.Message);
                }
            }
            finally
            {
                // This runs after every return inside the try, so the device is disconnected even
                // on the MakeInvoice, card-failure and zero-count exits.
                this.DisonnectKP();
            }
            DateTime now2 = DateTime.Now;
            TimeSpan timeSpan = now2.Subtract(now);
            double totalSeconds = timeSpan.TotalSeconds;
            this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(10784) + totalSeconds.ToString());
            num = this.resultCode;
            return num;
        }

        /// <summary>
        /// Uploads one invoice and reduces the service reply to a fixed array: element 0 is 8000 on
        /// success or 8001 otherwise, element 1 is always "0000", and element 2 is null or holds
        /// the error text.
        /// </summary>
        private object[] InvokeUpDownService(string sPHM, string KPLSH, int FPLXDM)
        {
            this.logger.Info(ResourceStrings.TextEntries.Ushn1vyok(10852));
            DateTime now = DateTime.Now;
            object[] array;
            try
            {
                PubService pubService = new PubService();
                string text2 = sPHM + "," + KPLSH + "," + FPLXDM.ToString();
                this.logger.DebugFormat("inMsg={0},{1},{2}", sPHM, KPLSH, FPLXDM);
                // The service receives KPLSH, the type code and SPHM in that order, which differs
                // from the SPHM,KPLSH,type order used in the log text.
                object[] array2 = (object[])pubService.UploadFPBySingle2(new object[]
                {
                    KPLSH,
                    FPLXDM.ToString(),
                    sPHM
                });
                // Success needs both a "0000" code in element 1 and a non-empty message in element
                // 2; either one alone falls through to the failure path.
                if (string.Equals((string)array2[1], "0000") && !string.IsNullOrEmpty((string)array2[2]))
                {
                    this.logger.DebugFormat("outMsg={0}", text2);
                    array = new object[3];
                    array[0] = (short)8000;
                    array[1] = "0000";
                    return array;
                }
                // Casting element 0 to bool or elements 1 and 2 to string throws if the reply
                // holds other types, and the catch below turns that into an 8001 result.
                this.logger.ErrorFormat(ResourceStrings.TextEntries.Ushn1vyok(10980), new object[]
                {
                    text2,
                    ((bool)array2[0]).ToString(),
                    array2[1],
                    array2[2]
                });
                array = new object[3];
                array[0] = (short)8001;
                array[1] = "0000";
                array[2] = new object[]
                {
                    "errCode=" + array2[1] + ",errMsg=" + array2[2]
                };
                return array;
            }
            catch (Exception ex)
            {
                this.logger.ErrorFormat("FPLSH_KP()  Error={0}", ex.ToString());
                array = new object[3];
                array[0] = (short)8001;
                array[1] = "0000";
                array[2] = new object[]
                {
                    ex.Message
                };
                return array;
            }
            finally
            {
                // The duration is logged on every path, including the exception path.
                DateTime now2 = DateTime.Now;
                TimeSpan timeSpan = now2.Subtract(now);
                double totalSeconds = timeSpan.TotalSeconds;
                this.logger.Info("time-count=" + totalSeconds.ToString());
            }
        }

        /// <summary>
        /// Maps the int value of a ServiceCode to a text: 2, 11, 12 and 51 map to resource entries,
        /// 41 maps to the literal "015", and any other value maps to a default entry.
        /// </summary>
        private string GetStatusMessage(ServiceCode code)
        {
            string result;
            switch ((int)code)
            {
                case 2:
                    {
                        result = ResourceStrings.TextEntries.Ushn1vyok(5896);
                        break;
                    }
                case 11:
                    {
                        result = ResourceStrings.TextEntries.Ushn1vyok(70);
                        break;
                    }
                case 12:
                    {
                        result = ResourceStrings.TextEntries.Ushn1vyok(11146);
                        break;
                    }
                case 41:
                    {
                        result = "015";
                        break;
                    }
                case 51:
                    {
                        result = ResourceStrings.TextEntries.Ushn1vyok(11152);
                        break;
                    }
                default:
                    {
                        result = ResourceStrings.TextEntries.Ushn1vyok(5890);
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Fetches up to num pending rows. For example, 45 is capped to 30, and -3 returns an empty
        /// table without touching the interface.
        /// </summary>
        private DataTable GetInvoiceTable(int num)
        {
            DataTable result;
            if (num > 30)
            {
                num = 30;
            }
            else
            {
                if (num < 0)
                {
                    DataTable dataTable = new DataTable();
                    result = dataTable;
                    return result;
                }
            }
            string flag = "0";
            DataTable dataTable2 = new DataTable();
            try
            {
                if (this.TryInitialize())
                {
                    // The flag "0" is spliced between two resource fragments, and the row limit is
                    // appended last.
                    string sql = ResourceStrings.TextEntries.Ushn1vyok(11164) + flag + ResourceStrings.TextEntries.Ushn1vyok(11570) + num.ToString();
                    dataTable2 = (DataTable)QueryDataTable(sql);
                }
                else
                {
                    // When the interface fails to initialize, the caller gets an empty table and
                    // so reports no rows.
                    this.logger.Error("Init Interface failed");
                }
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
                // On an exception the table is returned as it stood, which is still the empty one
                // because the assignment never completed.
                result = dataTable2;
                return result;
            }
            result = dataTable2;
            return result;
        }
    }
}
