/*
 * Builds a status query for online invoice-volume applications, sends it through HttpsSender and
 * fills a caller-supplied list with the parsed applications. QueryController picks the path by
 * invoice type. The standard path chains MakeQueryXmlDataInternal, the tsp.ws.applyInvQuery
 * service and AnalysisReturnCode. The long station-list path chains
 * MakeQueryXmlDataLongStationList, tsp.ws.applyInvQuery2 and AnalysisReturnCodeLongStationList.
 * Both paths append to the same list, so a combined query yields standard entries first. Request
 * identity fields come from one shared tax card object, and failures are shown in message boxes or
 * passed to ExceptionHandler instead of being thrown to the caller.
 */
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Invoices;
using InvoiceVolume.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Alritec.Fwkp.Fplygl.Common
{
    /// <summary>
    /// 查询授权公用类
    /// 1、生成查询授权的XML
    /// 2、解析查询授权返回的信息
    /// </summary>
    public class QueryConfirmCommon
    {
        private static ILog log = LogUtil.GetLogger<QueryConfirmCommon>();
        /// <summary>
        /// The code-to-name mapping file that TypeCodeNameDictionary reads, computed once
        /// from the CONFIGPATH setting when the class is first used.
        /// </summary>
        private static string configPath = System.IO.Path.Combine(PropertyUtil.GetValue("CONFIGPATH"), "UnitCodeToVolume.xml");
        /// <summary>
        /// Folder, ending in a separator, where copies of request and response documents are
        /// written; file names are joined to it by plain string concatenation.
        /// </summary>
        private static string dealSaveLogPath = System.IO.Path.Combine(PropertyUtil.GetValue("CONFIGPATH"), "XMLSave\\");

        /// <summary>
        /// Created once and shared by every query in the process; its tax code, machine value,
        /// control number and driver version are read again each time a request is built, so they
        /// reflect the card's current state.
        /// </summary>
        private static TaxCard taxCard = TaxCardFactory.CreateTaxCard();
        /// <summary>
        /// Gates every save of request and response XML to dealSaveLogPath; when false, no file is
        /// written on either query path.
        /// </summary>
        private static bool isSaveXml = false;

        #region Query

        /// <summary>
        /// Builds the standard-invoice query: a GBK-declared document with root
        /// REQUEST_WEBAPPLYQUERY_BODY, a BILLINFO block that identifies the tax card, and a nested
        /// REQ_INFO block with the condition's filters. Any exception is reported and null is
        /// returned, and the caller's own catch then handles the error raised when it reads
        /// InnerXml.
        /// </summary>
        private static XmlDocument MakeQueryXmlDataInternal(WebApplyStatusQueryCondition condition)
        {

            try
            {
                XmlDocument doc = new XmlDocument();
                //Xml声明
                XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.PreserveWhitespace = false;
                doc.AppendChild(decl);
                //Root
                XmlElement root = doc.CreateElement("REQUEST_WEBAPPLYQUERY_BODY");
                doc.AppendChild(root);

                XmlElement billInfo = doc.CreateElement("BILLINFO");
                root.AppendChild(billInfo);

                XmlElement taxCode = doc.CreateElement("TAXCODE");
                // The tax card values are read at build time, so a card that is not ready throws
                // here and the method returns null.
                taxCode.InnerText = taxCard.TaxCode;
                billInfo.AppendChild(taxCode);

                XmlElement serNum = doc.CreateElement("MACHINE");
                // Machine is not a string, so it is converted with ToString before being placed in
                // the element.
                serNum.InnerText = taxCard.Machine.ToString();
                billInfo.AppendChild(serNum);

                XmlElement billCode = doc.CreateElement("KPJH");
                billCode.InnerText = taxCard.GetInvControlNum();
                billInfo.AppendChild(billCode);

                XmlElement verCode = doc.CreateElement("BBH");
                verCode.InnerText = taxCard.StateInfo.DriverVersion;
                billInfo.AppendChild(verCode);

                XmlElement reqInfo = doc.CreateElement("REQ_INFO");
                billInfo.AppendChild(reqInfo);

                XmlElement invType = doc.CreateElement("FPZL");
                // The condition's invType, startTime and endTime are copied verbatim; no format or
                // range check is made here, so the server judges them.
                invType.InnerText = condition.invType;
                reqInfo.AppendChild(invType);

                XmlElement startTime = doc.CreateElement("FKQSSJ");
                startTime.InnerText = condition.startTime;
                reqInfo.AppendChild(startTime);

                XmlElement endTime = doc.CreateElement("FKJSSJ");
                endTime.InnerText = condition.endTime;
                reqInfo.AppendChild(endTime);

                XmlElement relationCode = doc.CreateElement("JYBSH");
                // The condition's status goes into JYBSH here, while the long-list request puts
                // the same value into SQZT.
                relationCode.InnerText = condition.status;
                reqInfo.AppendChild(relationCode);

                // SQLSH is appended with no text, so every request carries it as an empty element.
                XmlElement relationName = doc.CreateElement("SQLSH");
                reqInfo.AppendChild(relationName);

                // Turning PreserveWhitespace on before returning makes a later Save write the
                // document as built, without added indentation.
                doc.PreserveWhitespace = true;
                return doc;
            }
            catch (BaseException baseEx)
            {
                ExceptionHandler.HandleError(baseEx);
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the long station-list query: root REQUEST_WEBAPPLY_NOTICEQUERY with version and
        /// namespace attributes, and one RETURNSTATELIST block with the tax code and the
        /// condition's filters. Errors are handled as in MakeQueryXmlDataInternal: reported, then
        /// null is returned.
        /// </summary>
        private static XmlDocument MakeQueryXmlDataLongStationList(WebApplyStatusQueryCondition condition)
        {

            try
            {
                XmlDocument doc = new XmlDocument();
                //Xml声明
                XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.PreserveWhitespace = false;
                doc.AppendChild(decl);
                //Root
                XmlElement root = doc.CreateElement("REQUEST_WEBAPPLY_NOTICEQUERY");
                // Only this request carries version and xmlns attributes on its root; the standard
                // request has none.
                root.SetAttribute("version", "1.0.0000");
                root.SetAttribute("xmlns", "http://www.chinatax.gov.cn/tsp/xml/");
                doc.AppendChild(root);

                // All fields sit directly under RETURNSTATELIST, and unlike the standard request
                // there is no machine, control number or driver version.
                XmlElement returnState = doc.CreateElement("RETURNSTATELIST");
                root.AppendChild(returnState);

                XmlElement taxCode = doc.CreateElement("TAXCODE");
                taxCode.InnerText = taxCard.TaxCode;
                returnState.AppendChild(taxCode);

                XmlElement invType = doc.CreateElement("FPZL");
                invType.InnerText = condition.invType;
                returnState.AppendChild(invType);

                XmlElement startTime = doc.CreateElement("FKQSSJ");
                startTime.InnerText = condition.startTime;
                returnState.AppendChild(startTime);

                XmlElement endTime = doc.CreateElement("FKJSSJ");
                endTime.InnerText = condition.endTime;
                returnState.AppendChild(endTime);

                XmlElement relationCode = doc.CreateElement("SQZT");
                relationCode.InnerText = condition.status;
                returnState.AppendChild(relationCode);

                // As in the standard request, SQLSH is always sent empty.
                XmlElement relationName = doc.CreateElement("SQLSH");
                returnState.AppendChild(relationName);

                doc.PreserveWhitespace = true;
                return doc;
            }
            catch (BaseException baseEx)
            {
                ExceptionHandler.HandleError(baseEx);
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Parses a standard response into WebApplyVolumeSetInfo objects and appends them to
        /// applyQueryList. It returns true with an empty msg on success. It returns false with the
        /// server message, or with the exception text, on failure.
        /// </summary>
        private static bool AnalysisReturnCode(XmlDocument xmldoc, out string msg, List<WebApplyVolumeSetInfo> applyQueryList, bool isConfirmQuery)
        {
            try
            {
                XmlNode returnCode = xmldoc.SelectSingleNode("REPONSE_WEBAPPLYQUERY_BACK/RETURNCODE");
                XmlNode returnMsg = xmldoc.SelectSingleNode("REPONSE_WEBAPPLYQUERY_BACK/RETURNMSG");

                // Any code other than 0000 stops parsing and returns RETURNMSG as msg; a missing
                // RETURNCODE or RETURNMSG node throws instead, and the catch blocks report it.
                if (!returnCode.InnerText.Equals("0000"))
                {
                    msg = returnMsg.InnerText;
                    return false;
                }

                XmlNode responseNode = xmldoc.SelectSingleNode("REPONSE_WEBAPPLYQUERY_BACK/RESPONSE");
                // Each WEBAPPLYINFOS element under RESPONSE is one application; if RESPONSE itself
                // is missing, responseNode is null and the next call throws into the catch.
                XmlNodeList responseNodeList = responseNode.SelectNodes("WEBAPPLYINFOS");

                foreach (XmlNode webApplyInfos in responseNodeList)
                {
                    // Elements with no text at all are skipped before any object is created, so
                    // empty placeholders never add blank entries.
                    if (string.IsNullOrEmpty(webApplyInfos.InnerText))
                    {
                        continue;
                    }
                    WebApplyVolumeSetInfo webApplyInfo = new WebApplyVolumeSetInfo();
                    XmlNodeList childNode = webApplyInfos.ChildNodes;
                    // Children are matched by exact name; unknown names are ignored, and a
                    // repeated name overwrites the earlier value, except FPHMDS, which adds
                    // another volume.
                    foreach (XmlNode node in childNode)
                    {
                        if (node.Name.Equals("FPZL"))
                        {
                            // The wire value is turned into the program's invoice-type key by
                            // InvoiceHelper.GetInvTypeKey rather than stored as text.
                            webApplyInfo.invType = InvoiceHelper.GetInvTypeKey(node.InnerText);
                        }
                        else if (node.Name.Equals("FPZLDM"))
                        {
                            webApplyInfo.typeCode = node.InnerText;
                        }
                        else if (node.Name.Equals("FPZLMC"))
                        {
                            webApplyInfo.typeName = node.InnerText;
                        }
                        else if (node.Name.Equals("FPFPSL"))
                        {
                            webApplyInfo.applyAmount = node.InnerText;
                        }
                        else if (node.Name.Equals("SQSJ"))
                        {
                            // A 14-character value is read as year, month, day, hour, minute and
                            // second from offsets 0, 4, 6, 8, 10 and 12, then rewritten with
                            // dashes, a space and colons. Any other length is kept as received.
                            // Non-digits or an impossible field such as month 13 throw, which ends
                            // the whole parse with false.
                            string str = node.InnerText;
                            if (14 == str.Length)
                            {
                                int year = Convert.ToInt32(str.Substring(0, 4));
                                int month = Convert.ToInt32(str.Substring(4, 2));
                                int day = Convert.ToInt32(str.Substring(6, 2));
                                int hour = Convert.ToInt32(str.Substring(8, 2));
                                int min = Convert.ToInt32(str.Substring(10, 2));
                                int sec = Convert.ToInt32(str.Substring(12, 2));
                                DateTime applyTime = new DateTime(year, month, day, hour, min, sec);
                                webApplyInfo.applyTime = applyTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            else
                            {
                                webApplyInfo.applyTime = str;
                            }
                        }
                        else if (node.Name.Equals("SQLSH"))
                        {
                            webApplyInfo.applyNum = node.InnerText;
                        }
                        else if (node.Name.Equals("SQZT"))
                        {
                            webApplyInfo.applyStatus = node.InnerText;
                        }
                        else if (node.Name.Equals("SQZTXX"))
                        {
                            webApplyInfo.applyStatusMsg = node.InnerText;
                        }
                        else if (node.Name.Equals("BLSJ"))
                        {
                            // Same conversion as SQSJ, applied to the handling time, with the same
                            // failure on malformed digits.
                            string str = node.InnerText;
                            if (14 == str.Length)
                            {
                                int year = Convert.ToInt32(str.Substring(0, 4));
                                int month = Convert.ToInt32(str.Substring(4, 2));
                                int day = Convert.ToInt32(str.Substring(6, 2));
                                int hour = Convert.ToInt32(str.Substring(8, 2));
                                int min = Convert.ToInt32(str.Substring(10, 2));
                                int sec = Convert.ToInt32(str.Substring(12, 2));
                                DateTime dealTime = new DateTime(year, month, day, hour, min, sec);
                                webApplyInfo.dealTime = dealTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            else
                            {
                                webApplyInfo.dealTime = str;
                            }
                        }
                        else if (node.Name.Equals("BLLSH"))
                        {
                            webApplyInfo.dealNum = node.InnerText;
                        }
                        else if (node.Name.Equals("CONFIRMED"))
                        {
                            // Only an exact upper-case Y counts as confirmed; y, 1 or empty text
                            // all give false.
                            if (node.InnerText.Equals("Y"))
                            {
                                webApplyInfo.isConfirmed = true;
                            }
                            else
                            {
                                webApplyInfo.isConfirmed = false;
                            }
                        }
                        else if (node.Name.Equals("FPHMDS"))
                        {
                            // Each FPHMDS element holds one issued range, so an application with
                            // several ranges repeats the element. FPZLDM, QSHM, ZZHM and FPSL are
                            // kept as text, and the count is not checked against the range.
                            WebApplySingleVolumeInfo volume = new WebApplySingleVolumeInfo();
                            XmlNodeList volumeNodeList = node.ChildNodes;
                            foreach (XmlNode volumeNode in volumeNodeList)
                            {
                                if (volumeNode.Name.Equals("FPZLDM"))
                                {
                                    volume.typeCode = volumeNode.InnerText;
                                }
                                else if (volumeNode.Name.Equals("QSHM"))
                                {
                                    volume.startNum = volumeNode.InnerText;
                                }
                                else if (volumeNode.Name.Equals("ZZHM"))
                                {
                                    volume.endNum = volumeNode.InnerText;
                                }
                                else if (volumeNode.Name.Equals("FPSL"))
                                {
                                    volume.count = volumeNode.InnerText;
                                }
                            }
                            webApplyInfo.volumes.Add(volume);
                        }
                    }
                    // In a confirmation query, confirmed applications are dropped only after they
                    // are fully parsed, so the list receives only those not yet confirmed.
                    if (isConfirmQuery && webApplyInfo.isConfirmed)
                    {
                        continue;
                    }
                    // Entries are appended as soon as each one is parsed; if a later entry throws,
                    // the earlier ones stay in the caller's list even though the method returns
                    // false.
                    applyQueryList.Add(webApplyInfo);
                }

                msg = string.Empty;
                return true;
            }
            catch (BaseException baseEx)
            {
                // Both catch blocks copy the exception message into msg, so the caller's message
                // box shows the parse error text.
                ExceptionHandler.HandleError(baseEx);
                msg = baseEx.Message;
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Parses a long station-list response into the same list type. It differs from
        /// AnalysisReturnCode in where the status and data nodes sit, in how type names are found,
        /// in the confirmed marker and in how ranges are nested.
        /// </summary>
        private static bool AnalysisReturnCodeLongStationList(XmlDocument xmldoc, out string msg, List<WebApplyVolumeSetInfo> applyQueryList, bool isConfirmQuery)
        {
            try
            {
                // This format reports status under returnStateInfo, with returnCode and
                // returnMessage, not under the REPONSE_WEBAPPLYQUERY_BACK names.
                XmlNode returnCode = xmldoc.SelectSingleNode("returnStateInfo/returnCode");
                XmlNode returnMsg = xmldoc.SelectSingleNode("returnStateInfo/returnMessage");

                if (!returnCode.InnerText.Equals("0000"))
                {
                    msg = returnMsg.InnerText;
                    return false;
                }

                // Loaded once per response to fill typeName, because this format carries only the
                // type code. If the loader returned null after an error, the Keys call below
                // throws and the parse returns false.
                Dictionary<string, string> typeNameDic = TypeCodeNameDictionary();

                XmlNode responseNode = xmldoc.SelectSingleNode("data/WEBAPPLYINFOS");
                // When no WEBAPPLYINFOS node is found at this path, nothing is added and the
                // method still returns true.
                if (responseNode != null)
                {
                    // Here each child of the single WEBAPPLYINFOS node is one application, and
                    // empty children are not skipped as they are in the standard parser.
                    XmlNodeList responseNodeList = responseNode.ChildNodes;
                    foreach (XmlNode webApplyInfos in responseNodeList)
                    {
                        WebApplyVolumeSetInfo webApplyInfo = new WebApplyVolumeSetInfo();
                        XmlNodeList childNode = webApplyInfos.ChildNodes;
                        foreach (XmlNode node in childNode)
                        {
                            if (node.Name.Equals("FPZL"))
                            {
                                webApplyInfo.invType = InvoiceHelper.GetInvTypeKey(node.InnerText);
                            }
                            else if (node.Name.Equals("FPZLDM"))
                            {
                                webApplyInfo.typeCode = node.InnerText;
                                // A code missing from the mapping leaves typeName unset, and the
                                // code itself is still stored in typeCode.
                                if (typeNameDic.Keys.Contains(node.InnerText))
                                {
                                    webApplyInfo.typeName = typeNameDic[node.InnerText];
                                }
                            }
                            else if (node.Name.Equals("FPFPSL"))
                            {
                                webApplyInfo.applyAmount = node.InnerText;
                            }
                            else if (node.Name.Equals("SQSJ"))
                            {
                                string str = node.InnerText;
                                if (14 == str.Length)
                                {
                                    int year = Convert.ToInt32(str.Substring(0, 4));
                                    int month = Convert.ToInt32(str.Substring(4, 2));
                                    int day = Convert.ToInt32(str.Substring(6, 2));
                                    int hour = Convert.ToInt32(str.Substring(8, 2));
                                    int min = Convert.ToInt32(str.Substring(10, 2));
                                    int sec = Convert.ToInt32(str.Substring(12, 2));
                                    DateTime applyTime = new DateTime(year, month, day, hour, min, sec);
                                    webApplyInfo.applyTime = applyTime.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                else
                                {
                                    webApplyInfo.applyTime = str;
                                }
                            }
                            else if (node.Name.Equals("SQLSH"))
                            {
                                webApplyInfo.applyNum = node.InnerText;
                            }
                            else if (node.Name.Equals("SQZT"))
                            {
                                webApplyInfo.applyStatus = node.InnerText;
                            }
                            else if (node.Name.Equals("SQZTXX"))
                            {
                                webApplyInfo.applyStatusMsg = node.InnerText;
                            }
                            else if (node.Name.Equals("BLSJ"))
                            {
                                string str = node.InnerText;
                                if (14 == str.Length)
                                {
                                    int year = Convert.ToInt32(str.Substring(0, 4));
                                    int month = Convert.ToInt32(str.Substring(4, 2));
                                    int day = Convert.ToInt32(str.Substring(6, 2));
                                    int hour = Convert.ToInt32(str.Substring(8, 2));
                                    int min = Convert.ToInt32(str.Substring(10, 2));
                                    int sec = Convert.ToInt32(str.Substring(12, 2));
                                    DateTime dealTime = new DateTime(year, month, day, hour, min, sec);
                                    webApplyInfo.dealTime = dealTime.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                else
                                {
                                    webApplyInfo.dealTime = str;
                                }
                            }
                            else if (node.Name.Equals("BLLSH"))
                            {
                                webApplyInfo.dealNum = node.InnerText;
                            }
                            else if (node.Name.Equals("CONFIRMED"))
                            {
                                // This format marks confirmation with 1 instead of Y; any other
                                // text gives false.
                                if (node.InnerText.Equals("1"))
                                {
                                    webApplyInfo.isConfirmed = true;
                                }
                                else
                                {
                                    webApplyInfo.isConfirmed = false;
                                }
                            }
                            else if (node.Name.Equals("FPHMDS"))
                            {
                                // FPHMDS wraps all ranges here, and each of its children becomes
                                // one volume, whereas the standard format uses one FPHMDS element
                                // per range.
                                XmlNodeList allVolumeNodeList = node.ChildNodes;
                                foreach (XmlNode everyVolumeNode in allVolumeNodeList)
                                {
                                    WebApplySingleVolumeInfo volume = new WebApplySingleVolumeInfo();
                                    XmlNodeList volumeNodeList = everyVolumeNode.ChildNodes;
                                    foreach (XmlNode volumeNode in volumeNodeList)
                                    {
                                        if (volumeNode.Name.Equals("FPZLDM"))
                                        {
                                            volume.typeCode = volumeNode.InnerText;
                                        }
                                        else if (volumeNode.Name.Equals("QSHM"))
                                        {
                                            volume.startNum = volumeNode.InnerText;
                                        }
                                        else if (volumeNode.Name.Equals("ZZHM"))
                                        {
                                            volume.endNum = volumeNode.InnerText;
                                        }
                                        else if (volumeNode.Name.Equals("FPSL"))
                                        {
                                            volume.count = volumeNode.InnerText;
                                        }
                                    }
                                    webApplyInfo.volumes.Add(volume);
                                }
                            }
                        }
                        // Same confirmation filter as the standard parser, applied after all
                        // fields and volumes are read.
                        if (isConfirmQuery && webApplyInfo.isConfirmed)
                        {
                            continue;
                        }
                        applyQueryList.Add(webApplyInfo);
                    }
                }

                msg = string.Empty;
                return true;
            }
            catch (BaseException baseEx)
            {
                ExceptionHandler.HandleError(baseEx);
                msg = baseEx.Message;
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 请求普票查询
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="applyQueryList"></param>
        /// <param name="isConfirmQuery"></param>
        private static void NoifyQueryPRISAVIK(WebApplyStatusQueryCondition condition, List<WebApplyVolumeSetInfo> applyQueryList, bool isConfirmQuery)
        {
            try
            {
                // Builds, sends and parses the standard query. Results go straight into
                // applyQueryList, and every failure is shown to the user rather than returned, so
                // a caller cannot tell an empty result from an error.
                XmlDocument doc = MakeQueryXmlDataInternal(condition);

                if (isSaveXml)
                {
                    doc.Save(dealSaveLogPath + "ShouquanQuery-Request.xml");
                }

                int retValue = 0;
                string responseXML = string.Empty;
                // The service name selects the standard query; responseXML is passed by reference
                // and is filled by the sender.
                retValue = HttpsSender.SendMsg("tsp.ws.applyInvQuery", doc.InnerXml, ref responseXML);

                // A non-zero return shows responseXML to the user as it is and skips parsing, so
                // nothing is added to the list.
                if (0 != retValue)
                {
                    MessageManager.ShowMsgBox(responseXML);
                    return;
                }

                XmlDocument returnDoc = new XmlDocument();
                // With no resolver, loading does not fetch any external DTD or entity named in the
                // response.
                returnDoc.XmlResolver = null;
                // A body that is not well-formed XML throws here, and the catch below reports it.
                returnDoc.LoadXml(responseXML);

                if (isSaveXml)
                {
                    returnDoc.Save(dealSaveLogPath + "ShouquanQuery-Response.xml");
                }

                string msg = string.Empty;
                // The parser writes into the caller's list, so nothing needs to be copied back;
                // only the msg text is used, and only on failure.
                bool result = AnalysisReturnCode(returnDoc, out msg, applyQueryList, isConfirmQuery);

                if (!result)
                {
                    MessageManager.ShowMsgBox(msg);
                    return;
                }

            }
            catch (BaseException baseEx)
            {
                ExceptionHandler.HandleError(baseEx);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 请求长票查询
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="applyQueryList"></param>
        /// <param name="isConfirmQuery"></param>
        private static void NoifyQueryStationListPRISAVIK(WebApplyStatusQueryCondition condition, List<WebApplyVolumeSetInfo> applyQueryList, bool isConfirmQuery)
        {
            try
            {
                // Same flow as the standard query, but it uses the long-list builder, the
                // tsp.ws.applyInvQuery2 service, separate save file names and the long-list
                // parser.
                XmlDocument doc = MakeQueryXmlDataLongStationList(condition);

                if (isSaveXml)
                {
                    doc.Save(dealSaveLogPath + "ShouquanQueryLongReply-Request.xml");
                }

                int retValue = 0;
                string responseXML = string.Empty;
                retValue = HttpsSender.SendMsg("tsp.ws.applyInvQuery2", doc.InnerXml, ref responseXML);

                if (0 != retValue)
                {
                    MessageManager.ShowMsgBox(responseXML);
                    return;
                }

                XmlDocument returnDoc = new XmlDocument();
                returnDoc.XmlResolver = null;
                returnDoc.LoadXml(responseXML);

                if (isSaveXml)
                {
                    returnDoc.Save(dealSaveLogPath + "ShouquanQueryLongReply-Response.xml");
                }

                string msg = string.Empty;
                bool result = AnalysisReturnCodeLongStationList(returnDoc, out msg, applyQueryList, isConfirmQuery);

                if (!result)
                {
                    MessageManager.ShowMsgBox(msg);
                    return;
                }

            }
            catch (BaseException baseEx)
            {
                ExceptionHandler.HandleError(baseEx);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Reads the code-to-name mapping from the configuration file into a dictionary keyed by
        /// type code. A missing file or a return code other than 0000 gives an empty dictionary.
        /// Any exception gives null, including Add meeting a repeated code.
        /// </summary>
        private static Dictionary<string, string> TypeCodeNameDictionary()
        {
            try
            {
                Dictionary<string, string> typeNameDic = new Dictionary<string, string>();
                // An absent file is not an error: the empty dictionary only means that long-list
                // entries get no typeName.
                if (!System.IO.File.Exists(configPath))
                {
                    return typeNameDic;
                }

                XmlDocument xmlDoc = new XmlDocument();
                // As with the responses, external DTDs and entities are not resolved while the
                // file is loaded.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(configPath);

                XmlNode returnCode = xmlDoc.SelectSingleNode("returnStateInfo/returnCode");
                XmlNode returnMsg = xmlDoc.SelectSingleNode("returnStateInfo/returnMessage");

                // The mapping file uses the same returnStateInfo status layout as a long-list
                // response, and a non-0000 code makes the whole file count as empty.
                if (!returnCode.InnerText.Equals("0000"))
                {
                    return typeNameDic;
                }

                // Each CODETONAMES element gives one pair, and a pair is kept only when both
                // FPZLDM and FPZLMC have text.
                XmlNodeList codeToNameNodeList = xmlDoc.SelectNodes("data/CODETONAMES");

                foreach (XmlNode codeToNameNode in codeToNameNodeList)
                {
                    XmlNodeList childNode = codeToNameNode.ChildNodes;
                    string typeCode = string.Empty;
                    string typeName = string.Empty;

                    foreach (XmlNode node in childNode)
                    {
                        if (node.Name.Equals("FPZLMC"))
                        {
                            typeName = node.InnerText;
                        }
                        else if (node.Name.Equals("FPZLDM"))
                        {
                            typeCode = node.InnerText;
                        }
                    }

                    if (typeCode != string.Empty && typeName != string.Empty)
                    {
                        // Add rather than the indexer: a code that appears twice throws, the catch
                        // returns null, and the caller's parse then fails.
                        typeNameDic.Add(typeCode, typeName);
                    }
                }
                return typeNameDic;
            }
            catch (BaseException baseEx)
            {
                ExceptionHandler.HandleError(baseEx);
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// 查询控制中转
        /// </summary>
        /// <param name="qCondition">查询请求条件</param>
        /// <param name="queryList">查询返回的结果</param>
        /// <param name="isConfirmQuery">是否查询批复</param>
        public static void QueryController(WebApplyStatusQueryCondition qCondition, List<WebApplyVolumeSetInfo> queryList, bool isConfirmQuery)
        {
            // Routing depends only on invType: a first-group type runs the standard query, and a
            // second-group type runs the long-list query. An empty value runs whichever query the
            // card supports, and both when it supports both. A non-empty type outside both groups
            // matches no branch and leaves queryList untouched.
            string invType = qCondition.invType;

            if (WebAddressHelper.IsFirstGroupType(invType))
            {
                NoifyQueryPRISAVIK(qCondition, queryList, isConfirmQuery);
            }
            else if (WebAddressHelper.IsSecondGroupType(invType))
            {
                NoifyQueryStationListPRISAVIK(qCondition, queryList, isConfirmQuery);
            }
            else if (WebAddressHelper.IsEmptyValue(invType))
            {
                if (WebAddressHelper.IsNormalInvoiceCard() && WebAddressHelper.HasExtendedInvoiceType())
                {
                    // The standard query runs first, so its entries come before the long-list ones
                    // in queryList, and a failure shown by the first does not stop the second from
                    // running.
                    NoifyQueryPRISAVIK(qCondition, queryList, isConfirmQuery);
                    NoifyQueryStationListPRISAVIK(qCondition, queryList, isConfirmQuery);
                }
                else if (WebAddressHelper.IsNormalInvoiceCard())
                {
                    NoifyQueryPRISAVIK(qCondition, queryList, isConfirmQuery);
                }
                else if (WebAddressHelper.HasExtendedInvoiceType())
                {
                    NoifyQueryStationListPRISAVIK(qCondition, queryList, isConfirmQuery);
                }
            }
        }
        #endregion
    }
}
