/*
 * Fetches newly issued invoice number ranges for a taxpayer and reports the outcome as XML.
 * UploadInvoiceResult stores the caller's identity values in shared fields and lets the request
 * XML override some of them. It then runs MakeInvoice and TryInitializeCard and reads pending rows
 * from LoadDataTable. In single mode it calls the tax service once per row and tallies successes
 * and failures; in batch mode it downloads by tax office name and returns the encoded reply.
 * BuildSummaryXml formats the reply, resultMessage carries it back, and the finally block calls
 * DisonnectKP on every path inside the try.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        #region//public function
        /// <summary>
        /// Returns a status code and leaves the XML reply in resultMessage, so callers read both
        /// after the call. An empty input1 returns -1 before the try block, so DisonnectKP is not
        /// called on that path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int UploadInvoiceResult(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1)
        {
            logger.Info("发票结果传递开始：");
            // Start time for the elapsed-seconds log at the end of the method; the early returns
            // inside the try skip that log.
            DateTime dt1 = System.DateTime.Now;
            resultMessage = "";
            this.taxpayerId = nsrsbh1;
            this.taxDeviceNo = skpbh1;
            this.devicePin = skppin1;
            this.authCode = capin1.Trim();
            // Default status. The catch block below sets -99, and the early returns inside the try
            // pass their own codes instead.
            resultCode = -1;
            if (input1.Length == 0)//关键参数不为空
            {
                resultMessage = ResourceStrings.TextEntries.Ushn1vyok(9788);
                logger.Info(ResourceStrings.TextEntries.Ushn1vyok(10822));
                return resultCode;
            }
            inputXml = input1;
            try
            {
                XmlDocument ScPzXml = new XmlDocument();
                ScPzXml.LoadXml(inputXml);
                XmlNode SCNSRSBHNode = ScPzXml.SelectSingleNode("FPXT/SCETCKPXX/NSRSBH");
                if (SCNSRSBHNode != null)
                {
                    // When the NSRSBH node is present, its value replaces the taxpayerId taken
                    // from nsrsbh1 above.
                    taxpayerId = Convert.ToString(SCNSRSBHNode.InnerText).Trim();
                }
                XmlNode SKPBHNode = ScPzXml.SelectSingleNode("FPXT/SCETCKPXX/SKPBH");
                if (SKPBHNode != null)
                {
                    taxDeviceNo = Convert.ToString(SKPBHNode.InnerText).Trim();
                }
                XmlDocument LQParameter = new XmlDocument();
                // A nonzero status from MakeInvoice ends the call with that status and its XML as
                // the message; the finally block still disconnects.
                int funStatus = MakeInvoice(out LQParameter);
                if(funStatus!=0)
                {
                    this.resultMessage = LQParameter.InnerXml.ToString();
                    return funStatus;
                }
                string fpdm="";
                string fphm="";
                string mw = "";
                // If invoice issuing is not set up, the call returns -100 with a two-part message
                // built from errorCode and errorMessage, which are overwritten here.
                if (!TryInitializeCard())
                {
                    this.logger.Info("【发票领取】未设置发票领取！");
                    errorCode = "未设置发票领取！";
                    errorMessage = "请检查设置-发票管理-发票领用！";
                    this.resultMessage = BuildSummaryDocument(errorCode, errorMessage).InnerXml;
                    return this.resultCode = -100;
                }
                DataTable dt = new DataTable();
                // Each row supplies FPZL_DM, ZHZHJHM and SWJG_MC, which are trimmed before use. An
                // empty table yields a summary with count 0.
                dt = LoadDataTable();
                logger.Info("【发票领取】获取未打印的发票" + dt.Rows.Count + "笔");
                if (dt.Rows.Count > 0)
                {
                    int cgfp = 0;
                    int sbfp = 0;
                    string lqxx = "";
                    string ckmx = "";
                    ckmx = "";
                    if (!isBatch)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            fpdm =Convert.ToString(dt.Rows[i]["FPZL_DM"]).Trim();
                            fphm= Convert.ToString(dt.Rows[i]["ZHZHJHM"]).Trim();
                            mw = Convert.ToString(dt.Rows[i]["SWJG_MC"]).Trim();
                            // The parsed value is discarded. A non-numeric number throws here, and
                            // the catch block turns that into status -99.
                            int.Parse(fphm);
                            // The reply is read as an object array: element 0 is the result text
                            // compared with 成功, element 1 is the error text, and element 2, when
                            // not null, is an array whose first item is retNsrsbh.
                            object[] ranget = this.CallPubService(fpdm, fphm, mw);
                            string result = ranget[0].ToString();
                            string strerrinfo = ranget[1].ToString();
                            string retNsrsbh = "";
                            if (ranget[2] != null)
                            {
                                object[] o=(object[])ranget[2];
                                retNsrsbh = o[0].ToString(); 
                            }
                            // Every row counts as either a success (8050) or a failure, so cgfp
                            // plus sbfp equals the row count. Each outcome is also appended to ckmx
                            // for the detail node.
                            if (result == "8050")
                            {
                                cgfp++;
                                this.logger.Info("【发票领取】[" + mw + "]发票代码：" + fpdm + ",号码：" + fphm);
                                ckmx = ckmx + "【发票领取】[" + mw + ResourceStrings.TextEntries.Ushn1vyok(10444) + fpdm + ResourceStrings.TextEntries.Ushn1vyok(10444) + fphm + ".成功领取。";
                            }
                            else
                            {
                                sbfp++;
                                this.logger.Info("【发票领取】[" + mw + "]发票代码：" + fpdm + ",号码：" + fphm + ResourceStrings.TextEntries.Ushn1vyok(10566) + strerrinfo + ResourceStrings.TextEntries.Ushn1vyok(10566) + retNsrsbh);
                                ckmx = ckmx + "【发票领取】[" + mw + ResourceStrings.TextEntries.Ushn1vyok(10444) + fpdm + ResourceStrings.TextEntries.Ushn1vyok(10444) + fphm + ResourceStrings.TextEntries.Ushn1vyok(10576) + retNsrsbh + "!";
                            }
                        }
                        // returncode holds the negated failure count, so three failures give "-3".
                        // It stays empty when every row succeeded.
                        if (sbfp != 0)
                            lqxx=((-1*sbfp).ToString());
                        this.logger.Info("【发票领取】共领取发票" + cgfp.ToString() + ResourceStrings.TextEntries.Ushn1vyok(10576) + sbfp.ToString());
                        this.resultMessage = BuildSummaryXml(cgfp.ToString(), lqxx, ckmx);
                    }
                    else
                    {
                        // skplist records the tax office names already handled, so a name repeated
                        // across rows is downloaded once.
                        List<string> skplist = new List<string>();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            mw = Convert.ToString(dt.Rows[i]["SWJG_MC"]).Trim();
                            if (!skplist.Contains(mw))
                            {
                                Alritec.Framework.MainForm.UpDown.PubService pub = new Alritec.Framework.MainForm.UpDown.PubService();
                                object[] retObjs = (object[])pub.DownloadFPInPatch2(new object[] { mw });
                                XmlDocument retDoc = retObjs[0] as XmlDocument;
                                // The reply XML is turned into bytes by GetToolBytes and Base64
                                // encoded so it fits in the detail node as text. QueryDataValue's
                                // result fills the count field.
                                ckmx = (string)ToBase64String(GetToolBytes(retDoc.InnerXml.ToString()));
                                string swjgmc = QueryDataValue(mw);
                                this.resultMessage = BuildSummaryXml(swjgmc, lqxx, ckmx);
                                this.logger.Info("领取发票" + mw + "结果:" + ckmx);
                                skplist.Add(mw);
                            }
                        }
                    }
                }
                else
                    this.resultMessage = BuildSummaryXml("0", "", "未查询到新的发票！");
            }
            catch (Exception er)
            {
                // Any exception from parsing, the service calls or XML building lands here, and
                // the message is replaced by an error document.
                resultCode = -99;
                this.resultMessage = BuildSummaryDocument("认证结果记录保存失败！", "异常信息：" + er.Message).InnerXml;
                this.logger.Error("认证结果记录保存失败！异常信息：" + er.Message);
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns with
                // funStatus and -100.
                this.DisonnectKP();
            }
            DateTime dt2 = System.DateTime.Now;
            TimeSpan ts = dt2.Subtract(dt1);
            double mill = ts.TotalSeconds;
            this.logger.Info("【发票领取】执行时长：" + mill.ToString());
            return resultCode;

        }
        #endregion

        #region//private
        /// <summary>
        /// Builds the same three-child layout as BuildSummaryXml, but with value in place of the
        /// count and the first element's name taken from the resource table. On failure it sets
        /// resultCode to -1 and returns the error document held in resultMessage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string BuildResultXml(string value, string code, string detail)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
                xmldoc.AppendChild(xmldecl);

                XmlElement root = xmldoc.CreateElement("LQFP");
                root.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3350));
                root.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3362));
                xmldoc.AppendChild(root);
                XmlElement body = xmldoc.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3374));
                body.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3374));
                root.AppendChild(body);
                XmlElement valuenode = xmldoc.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(11684));
                valuenode.InnerText = value;
                body.AppendChild(valuenode);
                XmlElement returncode = xmldoc.CreateElement("returncode");
                returncode.InnerText = code;
                body.AppendChild(returncode);
                XmlElement detailnode = xmldoc.CreateElement("detail");
                detailnode.InnerText = detail;
                body.AppendChild(detailnode);
                return xmldoc.InnerXml.ToString();
            }
            catch (Exception er)
            {
                resultCode = -1;
                this.resultMessage = BuildTaxDocument("认证结果记录保存失败！", "异常信息：" + er.Message).InnerXml;
                return resultMessage;
            }
        }

        /// <summary>
        /// Builds an LQFP document with one I02 element holding fpsl, returncode and detail in that
        /// order, and returns it as a string with the UTF-8 declaration first. The arguments go in
        /// as InnerText, so XML special characters are escaped rather than parsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string BuildSummaryXml(string count, string error, string detail)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
                xmldoc.AppendChild(xmldecl);

                XmlElement root = xmldoc.CreateElement("LQFP");
                root.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3418));
                root.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3434));
                xmldoc.AppendChild(root);
                XmlElement i02 = xmldoc.CreateElement("I02");
                i02.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), "I02");
                root.AppendChild(i02);
                XmlElement fpsl = xmldoc.CreateElement("fpsl");
                fpsl.InnerText = count;
                i02.AppendChild(fpsl);
                XmlElement returncode = xmldoc.CreateElement("returncode");
                returncode.InnerText = error;
                i02.AppendChild(returncode);
                XmlElement detailnode = xmldoc.CreateElement("detail");
                detailnode.InnerText = detail;
                i02.AppendChild(detailnode);
                return xmldoc.InnerXml.ToString();
            }
            catch (Exception er)
            {
                // On failure the error document is both stored in resultMessage and returned, so
                // assigning the result to resultMessage gives the same text.
                resultCode = -1;
                this.resultMessage = BuildSummaryDocument("认证结果记录保存失败！", "异常信息：" + er.Message).InnerXml;
                return resultMessage;
            }
        }
        #endregion
    }
}
