/*
 * Downloads invoice volumes from the tax server in two phases and writes the results to the tax
 * device. Execute first stops if the tax-copy lock time has been reached. It then uses Query2YEK
 * to see whether the device still holds unlock data for kinds 0 or 11; if it does and the user
 * agrees, IAuth sends that data to the server. Next the user picks volumes in the download form,
 * and RAuth requests each one, pairing it with any pending unlock data. Every reply goes through
 * AnalyDocument, which writes authorizations and new volumes to the device, records confirmed
 * volumes in reqInvList and sets the flags that make RAuth skip or stop. Each phase ends with a
 * result dialog and, for kind 41 volumes, the roll-format form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.Form.WebExtension;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using log4net;

namespace Alritec.Fwkp.Fplygl.Controller.WebExtension
{
    /// <summary>
    /// 网络离线票下载
    /// </summary>
    public class WebExtensionDownloadController
    {
        /// <summary>
        /// Every device call in this class reads its outcome from taxCard.RetCode and
        /// taxCard.ErrCode straight after the call, so no other device call may run between a call
        /// and that check.
        /// </summary>
        private TaxCard taxCard;                                    // 业务层金税卡对象

        /// <summary>
        /// Filled only by AnalyDocument, and only when a LocalFPZ authorization code is written to
        /// the device. Volumes written through TickFPZ alone are not added.
        /// </summary>
        private List<InvVolumeApp> reqInvList;                      // 本次下载成功的发票种类

        /// <summary>
        /// In the shown code this is set to true whenever a server rejection or a device write
        /// failure involves a normal invoice kind. RAuth then skips the remaining requests of that
        /// kind and stops its loop. Only the constructor sets it back to false.
        /// </summary>
        private bool info11Success;                                 // 发票类型11的两条收信息后，是否有操作成功的，key为true则不需再收，false则肯定要收

        /// <summary>
        /// This is the counterpart of info11Success for lockable invoice kinds. It is also set to
        /// true when the server returns a non-zero code.
        /// </summary>
        private bool info2Success;                                  // 发票类型2的两条收信息后，是否有操作成功的，key为true则不需再收，false则肯定要收

        /// <summary>
        /// Set to true when InvRead returns 9501. RAuth checks it before each requested volume and
        /// stops the loop once it is true.
        /// </summary>
        private bool authInfoEqual;

        private ILog logger;    // 日志

        /// <summary>
        /// Folder for request and reply dumps. It is used only while TestOrRauth is true.
        /// </summary>
        private string filePath;

        /// <summary>
        /// Gates every XmlDocument.Save of requests and replies. It starts as false in the
        /// constructor.
        /// </summary>
        private bool TestOrRauth;

        // 构造函数
        public WebExtensionDownloadController()
        {
            taxCard = TaxCardFactory.CreateTaxCard();
            reqInvList = new List<InvVolumeApp>();
            info11Success = false;
            info2Success = false;
            authInfoEqual = false;
            logger = LogUtil.GetLogger<WebExtensionDownloadController>();
            // PropertyUtil's "PATH" value is combined with the WebXmlLog subfolder. Nothing is
            // created or written here.
            filePath = Path.Combine(PropertyUtil.GetValue("PATH"), "WebXmlLog");        // 发行版时不进行日志记录
            TestOrRauth = false;
        }

        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            // Both catch blocks log the message and pass the exception to ExceptionHandler. Any
            // exception from the dialogs, the HTTPS exchange, XML parsing or a Convert call
            // therefore ends the whole run.
            try
            {
                // 做抄税锁死查询
                if (InvoiceHelper.IsLockTimeReached())
                {
                    MessageManager.ShowMsgBox("INF_Err200", new string[] { string.Empty, string.Empty });
                    // Nothing is queried or sent once the lock time is reached.
                    return;
                }

                // 查询所有发票种类是否授权过
                bool isNeedAuth = !Query2YEK();
                // Query2YEK returns true only when kinds 0 and 11 both have no pending unlock
                // data, so its negation means at least one kind still needs authorizing.
                if (isNeedAuth)
                {
                    // 做发票下载授权
                    if (MessageManager.ShowMsgBox("INF_Web002", new string[] { "专用发票和普通发票" }) == DialogResult.Yes)
                    {
                        IAuth();
                    }

                    // This runs even if the user answered No, but in that case the list is still
                    // empty and no dialog appears.
                    if (reqInvList.Count > 0)
                    {
                        // 弹出成功窗体
                        InvInfoMsg webExtensionDownloadSuccess = new InvInfoMsg(OperationType.webExtensionDownloadSuccess);
                        webExtensionDownloadSuccess.InsertInvVolume(reqInvList);
                        webExtensionDownloadSuccess.ShowDialog();
                        // 弹出设置票冲窗口
                        List<InvVolumeApp> newInvVolumeList = InvoiceHelper.FilterByInvType(reqInvList, 41);
                        // Only kind 41 volumes get the roll-format form.
                        if (newInvVolumeList.Count > 0)
                        {
                            SetVolticketFormat volticket = new SetVolticketFormat(newInvVolumeList, "WebExtensionDownload");
                            volticket.ShowDialog();
                        }
                    }
                    // The list is cleared so that the second result dialog shows only volumes
                    // confirmed by RAuth. The info11Success, info2Success and authInfoEqual flags
                    // are not reset here, so a failure during IAuth still makes RAuth skip or
                    // stop.
                    reqInvList.Clear();
                }

                // 获取下载界面传过来的数据
                List<InvVolumeApp> invVolumeList = new List<InvVolumeApp>();
                WebExtensionDownload webExtensionDownload = new WebExtensionDownload();
                DialogResult result = webExtensionDownload.ShowDialog();
                if (DialogResult.OK == result)
                {
                    // If the form is not closed with OK, the list stays empty. RAuth then finds no
                    // kind 12 or 41 entry and has no items to loop over, so it sends nothing.
                    invVolumeList = webExtensionDownload.reqInvList;
                }
                RAuth(invVolumeList);

                // 弹出成功窗体
                if (reqInvList.Count > 0)
                {
                    InvInfoMsg webExtensionDownloadSuccess = new InvInfoMsg(OperationType.webExtensionDownloadSuccess);
                    webExtensionDownloadSuccess.InsertInvVolume(reqInvList);
                    webExtensionDownloadSuccess.ShowDialog();
                    // 弹出设置票冲窗口
                    List<InvVolumeApp> newInvVolumeList = InvoiceHelper.FilterByInvType(reqInvList, 41);
                    if (newInvVolumeList.Count > 0)
                    {
                        SetVolticketFormat volticket = new SetVolticketFormat(newInvVolumeList, "WebExtensionDownload");
                        volticket.ShowDialog();
                    }
                }
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }


        /// <summary>
        /// 生成请求报文
        /// </summary>
        private string GetReqXml(InvVolumeApp ticketInvVolume, InvVolumeApp localInvVolume, string authCode, bool releaseRemain = true)
        {
            // 报文，最外层doc

            XmlDocument reqDoc = new XmlDocument();

            // 生成xml头
            XmlDeclaration xmldecl = reqDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // Whitespace is turned off while the document is built and turned back on at the end,
            // before the document is saved or serialized.
            reqDoc.PreserveWhitespace = false;
            reqDoc.AppendChild(xmldecl);

            // 节点 data
            XmlElement nodeData = reqDoc.CreateElement("data");
            reqDoc.AppendChild(nodeData);

            // 节点 input
            XmlElement nodeInput = reqDoc.CreateElement("input");
            nodeData.AppendChild(nodeInput);

            // 节点 FPXZSQLX
            XmlElement nodeFPXZSQLX = reqDoc.CreateElement("FPXZSQLX");
            // The fields FPXZSQLX to TPVERSION identify the device. They are read from taxCard on
            // every call, so each request reflects the device's current state.
            nodeFPXZSQLX.InnerText = taxCard.TaxCode;
            nodeInput.AppendChild(nodeFPXZSQLX);

            // 节点 SBBH
            XmlElement nodeSBBH = reqDoc.CreateElement("SBBH");
            // The hash is passed through DownloadCommon.GetDecimalStr before it is sent. Its
            // meaning is not interpreted here.
            nodeSBBH.InnerText = DownloadCommon.GetDecimalStr(taxCard.Get9BitHashTaxCode());
            nodeInput.AppendChild(nodeSBBH);

            // 节点 YYY
            XmlElement nodeYYY = reqDoc.CreateElement("YYY");
            nodeYYY.InnerText = taxCard.CompressCode;
            nodeInput.AppendChild(nodeYYY);

            // 节点 YYFQH
            XmlElement nodeYYFQH = reqDoc.CreateElement("YYFQH");
            nodeYYFQH.InnerText = taxCard.RegionCode;
            nodeInput.AppendChild(nodeYYFQH);

            // 节点 JQBH
            XmlElement nodeJQBH = reqDoc.CreateElement("JQBH");
            nodeJQBH.InnerText = taxCard.Machine.ToString();
            nodeInput.AppendChild(nodeJQBH);

            // 节点 JKKL
            XmlElement nodeJKKL = reqDoc.CreateElement("JKKL");
            nodeJKKL.InnerText = taxCard.GetInvControlNum();
            nodeInput.AppendChild(nodeJKKL);

            // 节点 TPVERSION
            XmlElement nodeTPVERSION = reqDoc.CreateElement("TPVERSION");
            nodeTPVERSION.InnerText = taxCard.StateInfo.DriverVersion;
            nodeInput.AppendChild(nodeTPVERSION);

            // IAuth passes false only for a pending kind 51 block. Every other caller keeps the
            // default, so EPYPYCJBZ with value "1" is present in those requests.
            if (releaseRemain)
            {
                // 节点 EPYPYCJBZ
                XmlElement nodeEPYPYCJBZ = reqDoc.CreateElement("EPYPYCJBZ");
                nodeEPYPYCJBZ.InnerText = "1";
                nodeInput.AppendChild(nodeEPYPYCJBZ);
            }

            // A null localInvVolume leaves out the whole LocalFPZ block and ignores authCode.
            // RAuth relies on this when the device has no pending unlock data for a kind.
            if (null != localInvVolume)
            {
                // 节点 LocalFPZ
                XmlElement nodeLocalFPZ = reqDoc.CreateElement("LocalFPZ");
                nodeInput.AppendChild(nodeLocalFPZ);

                // 节点 FPZL
                XmlElement nodeFPZL1 = reqDoc.CreateElement("FPZL");
                nodeFPZL1.InnerText = localInvVolume.InvType.ToString();
                nodeLocalFPZ.AppendChild(nodeFPZL1);

                // 节点 FPZHM
                XmlElement nodeFPZHM1 = reqDoc.CreateElement("FPZHM");
                nodeFPZHM1.InnerText = localInvVolume.TypeCode;
                nodeLocalFPZ.AppendChild(nodeFPZHM1);

                // 节点 FPQSH
                XmlElement nodeFPQSH1 = reqDoc.CreateElement("FPQSH");
                nodeFPQSH1.InnerText = localInvVolume.HeadCode.ToString();
                nodeLocalFPZ.AppendChild(nodeFPQSH1);

                // 节点 SZ
                XmlElement nodeSZ1 = reqDoc.CreateElement("SZ");
                nodeSZ1.InnerText = localInvVolume.Number.ToString();
                nodeLocalFPZ.AppendChild(nodeSZ1);

                // 节点 SQM
                XmlElement nodeSQM1 = reqDoc.CreateElement("SQM");
                // authCode is the Base64 text of the device's unlock buffer, which the caller
                // converts.
                nodeSQM1.InnerText = authCode;
                nodeLocalFPZ.AppendChild(nodeSQM1);
            }

            // A null ticketInvVolume leaves out TickFPZ and skips the NInvGetAuthorization call.
            // This is how IAuth, the kind 51 pre-step and RAuth's follow-up request send unlock
            // data only.
            if (null != ticketInvVolume)
            {
                // 节点 TickFPZ
                XmlElement nodeTickFPZ = reqDoc.CreateElement("TickFPZ");
                nodeInput.AppendChild(nodeTickFPZ);

                // 节点 FPZL
                XmlElement nodeFPZL = reqDoc.CreateElement("FPZL");
                nodeFPZL.InnerText = ticketInvVolume.InvType.ToString();
                nodeTickFPZ.AppendChild(nodeFPZL);

                // 节点 FPZHM
                XmlElement nodeFPZHM = reqDoc.CreateElement("FPZHM");
                // For kind 51, FPZHM and FPQSH are sent empty; only FPZL and SZ carry values.
                // Other kinds send their type code and starting number.
                if (51 == ticketInvVolume.InvType)
                {
                    nodeFPZHM.InnerText = string.Empty;
                }
                else
                {
                    nodeFPZHM.InnerText = ticketInvVolume.TypeCode;
                }
                nodeTickFPZ.AppendChild(nodeFPZHM);

                // 节点 FPQSH
                XmlElement nodeFPQSH = reqDoc.CreateElement("FPQSH");
                if (51 == ticketInvVolume.InvType)
                {
                    nodeFPQSH.InnerText = string.Empty;
                }
                else
                {
                    nodeFPQSH.InnerText = ticketInvVolume.HeadCode.ToString();
                }
                nodeTickFPZ.AppendChild(nodeFPQSH);

                // 节点 SZ
                XmlElement nodeSZ = reqDoc.CreateElement("SZ");
                nodeSZ.InnerText = ticketInvVolume.Number.ToString();
                nodeTickFPZ.AppendChild(nodeSZ);

                // 节点 WSSBBWLLQ
                byte[] authBuffer = taxCard.NInvGetAuthorization();
                XmlElement nodeWSSBBWLLQ = reqDoc.CreateElement("WSSBBWLLQ");
                nodeWSSBBWLLQ.InnerText = Convert.ToBase64String(authBuffer);
                nodeTickFPZ.AppendChild(nodeWSSBBWLLQ);
            }

            reqDoc.PreserveWhitespace = true;

            if (TestOrRauth)
            {
                reqDoc.Save(filePath + "\\IAuthReq.xml");
            }

            // InnerXml includes the XML declaration added above. This string is the body passed to
            // HttpsSender.SendMsg.
            return reqDoc.InnerXml;
        }


        /// <summary>
        /// 解析回传的xml
        /// </summary>
        /// <param name="repDoc">回传的xml</param>
        private void AnalyDocument(XmlDocument repDoc)
        {
            // 返回码
            XmlNode nodeReturnCode = repDoc.SelectSingleNode("/result/returncode");

            // 返回信息
            XmlNode nodeReturnMessage = repDoc.SelectSingleNode("/result/returnmessage");

            // A returncode of "0" means the retdata children are processed. Any other code shows
            // returnmessage and sets both category flags, which makes RAuth stop after this reply.
            if (nodeReturnCode.InnerText.Equals("0"))
            {
                XmlNode nodeRetdata = repDoc.SelectSingleNode("/result/retdata");
                XmlNodeList childsNodeList = nodeRetdata.ChildNodes;
                // These flags record which blocks were present in the reply. Only the last
                // FPZL/SQM or FPZL/WLFPKLNR values seen in each block are kept.
                bool localFlag = false;
                bool ticketFlag = false;
                // 保存localFPZ的各个值
                string oldInvType1 = string.Empty;
                string oldSQM = string.Empty;
                // 保存TickFPZ的各个值
                string newInvType1 = string.Empty;
                string newXMLBuffer = string.Empty;
                foreach (XmlNode childNode in childsNodeList)
                {
                    // Every direct child of retdata is cast to XmlElement. Only LocalFPZ and
                    // TickFPZ are read; other element names are ignored.
                    XmlElement childElement = (XmlElement)childNode;
                    if ("LocalFPZ".Equals(childElement.Name))
                    {
                        localFlag = true;
                        XmlNodeList node = childElement.ChildNodes;
                        foreach (XmlNode xmlNode in node)
                        {
                            if ("FPZL".Equals(xmlNode.Name))        // 发票种类
                            {
                                oldInvType1 = xmlNode.InnerText;
                            }
                            else if ("SQM".Equals(xmlNode.Name))     // 授权码
                            {
                                oldSQM = xmlNode.InnerText;
                            }
                        }
                    }
                    else if ("TickFPZ".Equals(childElement.Name))
                    {
                        ticketFlag = true;
                        XmlNodeList node = childElement.ChildNodes;
                        foreach (XmlNode xmlNode in node)
                        {
                            if (xmlNode.Name.Equals("FPZL"))        // 发票种类
                            {
                                newInvType1 = xmlNode.InnerText;
                            }
                            else if (xmlNode.Name.Equals("WLFPKLNR"))// 网络发票口令内容
                            {
                                newXMLBuffer = xmlNode.InnerText;
                            }
                        }
                    }
                }

                // 设置本地
                if (localFlag)
                {
                    // The confirmed volume is built from the device's unlock data, not from the
                    // reply. The reply supplies only the kind and the authorization code.
                    InvVolumeApp reqInvVolume = new InvVolumeApp();
                    int invType = Convert.ToInt32(oldInvType1);
                    // The unlock data is read again before the code is written, so the volume
                    // reported in reqInvList matches what the device is confirming.
                    UnlockInvoice unlockInvoice = taxCard.NInvGetUnlockInvoice(invType);
                    if (0 != taxCard.RetCode)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        return;
                    }
                    reqInvVolume.InvType = Convert.ToByte(unlockInvoice.Kind);
                    reqInvVolume.TypeCode = unlockInvoice.TypeCode;
                    reqInvVolume.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
                    reqInvVolume.Number = Convert.ToUInt16(unlockInvoice.Count);
                    // BuyDate is taken from the device clock, and BuyNumber equals the volume
                    // count.
                    reqInvVolume.BuyDate = taxCard.TaxClock;
                    reqInvVolume.BuyNumber = Convert.ToUInt16(unlockInvoice.Count);

                    // 开始授权
                    byte[] authCode = Convert.FromBase64String(oldSQM);
                    // Writes the server's authorization code for the pending unlock data. The code
                    // is decoded from Base64, so a malformed SQM throws FormatException, which
                    // reaches Execute's handler.
                    taxCard.NInvWirteConfirmResult(invType, authCode, authCode.Length);
                    // On failure the kind's category flag is set and the method returns. Any
                    // TickFPZ block in the same reply is then not written.
                    if (0 != taxCard.RetCode)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        if (InvoiceHelper.IsNormalInvType(invType))
                        {
                            info11Success = true;
                        }
                        else if (InvoiceHelper.IsLockableInvType(invType))
                        {
                            info2Success = true;
                        }
                        return;
                    }
                    // The volume is recorded only after the device accepts the confirmation.
                    reqInvList.Add(reqInvVolume);
                }

                // 设置新种类
                if (ticketFlag)
                {
                    int invType = Convert.ToInt32(newInvType1);
                    byte[] authCode = Convert.FromBase64String(newXMLBuffer);
                    // Writes the new volume's command content to the device with mode "A". A
                    // success here does not add anything to reqInvList.
                    taxCard.InvRead("A", authCode, authCode.Length, Convert.ToInt32(invType));
                    if (0 != taxCard.RetCode)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        // 9501 additionally sets authInfoEqual, so RAuth ends after this reply
                        // even for kinds whose flags are clear.
                        if (9501 == taxCard.RetCode)    // 授权不一致（序列比对）
                        {
                            authInfoEqual = true;
                        }
                        if (InvoiceHelper.IsNormalInvType(invType))
                        {
                            info11Success = true;
                        }
                        else if (InvoiceHelper.IsLockableInvType(invType))
                        {
                            info2Success = true;
                        }
                    }
                }
            }
            else
            {
                // The server's message text is shown through the INF_Web003 template.
                MessageManager.ShowMsgBox("INF_Web003", new string[] { nodeReturnMessage.InnerText });
                info11Success = true;
                info2Success = true;
            }
        }


        /// <summary>
        ///  有条件控制解析请求响应
        /// </summary>
        /// <param name="eInvType">前一种发票类型</param>
        /// <param name="mInvType">当前发票类型</param>
        /// <returns></returns>
        private bool EqualAuthArea(int eInvType, int mInvType)
        {
            // Returns true only when both kinds are normal, or both are lockable. A kind in
            // neither group always gives false. RAuth uses this to see whether the next requested
            // volume falls in the same category as the current one.
            if (InvoiceHelper.IsNormalInvType(eInvType))
            {
                if (InvoiceHelper.IsNormalInvType(mInvType))
                {
                    return true;
                }
                return false;
            }
            else if (InvoiceHelper.IsLockableInvType(eInvType))
            {
                if (InvoiceHelper.IsLockableInvType(mInvType))
                {
                    return true;
                }
                return false;
            }
            return false;
        }


        /// <summary>
        /// 查询是否没有待授权的解锁数据（true代表两种发票均无待授权数据）
        /// </summary>
        /// <returns></returns>
        private bool Query2YEK()
        {
            // Only kinds 0 and 11 are checked. Kinds such as 51 are handled by RAuth instead.
            byte[] invTypeList = { 0, 11 };         // 发票种类
            bool[] flag = { true, true };           // 两种发票的解锁数据是否为空
            // 对每一发票种类做检查
            for (int i = 0; i < 2; i++)
            {
                UnlockInvoice unlockInvoice = taxCard.NInvGetUnlockInvoice(invTypeList[i]);
                // A device read failure counts as "no pending data" for that kind, so a read error
                // alone never triggers the authorization prompt.
                if (taxCard.RetCode != 0)
                {
                    flag[i] = true;
                    continue;
                }
                // Pending data means a non-empty unlock buffer as judged by
                // InvoiceHelper.IsEmptyByte.
                if (!InvoiceHelper.IsEmptyByte(unlockInvoice.Buffer))
                {
                    flag[i] = false;
                }
            }
            return flag[0] && flag[1];
        }


        /// <summary>
        /// I类授权
        /// </summary>
        private void IAuth()
        {
            // Sends the pending unlock data for kinds 0 and 11 one at a time, with no new volume
            // attached. A device read failure or a non-zero send result shows a message and ends
            // the method. The kinds that were not yet processed are skipped.
            byte[] invTypeList = { 0, 11 };         // 发票种类
            foreach (int invType in invTypeList)
            {
                UnlockInvoice unlockInvoice = taxCard.NInvGetUnlockInvoice(invType);
                if (taxCard.RetCode != 0)    // 后面无法继续，需中止该次授权
                {
                    MessageManager.ShowMsgBox(taxCard.ErrCode);
                    return;
                }
                // The kind used below comes from unlockInvoice.Kind, which can differ from the
                // kind that was queried.
                if (!InvoiceHelper.IsEmptyByte(unlockInvoice.Buffer))
                {
                    // 发票种类
                    InvVolumeApp localInvVolume = new InvVolumeApp();
                    localInvVolume.InvType = Convert.ToByte(unlockInvoice.Kind);
                    localInvVolume.TypeCode = unlockInvoice.TypeCode;
                    localInvVolume.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
                    localInvVolume.Number = Convert.ToUInt16(unlockInvoice.Count);

                    // 发票下载授权
                    bool paramter = true;
                    string URL = string.Empty;
                    string ans = string.Empty;
                    // The endpoint is chosen from the buffer's kind. Kinds 0, 2, 12 and 41 go to
                    // inputInvInfo with the EPYPYCJBZ flag, and kind 51 goes to acceptInvInfo
                    // without it. Any other kind leaves URL empty while still sending the flag.
                    if (localInvVolume.InvType == 0 || 2 == localInvVolume.InvType || 12 == localInvVolume.InvType || 41 == localInvVolume.InvType)
                    {
                        URL = "WEBUP-FPXZ/inputInvInfo";
                        paramter = true;
                    }
                    else if (51 == localInvVolume.InvType)
                    {
                        URL = "WEBUP-FPXZ/acceptInvInfo";
                        paramter = false;
                    }
                    int ret = HttpsSender.SendMsg(URL, GetReqXml(null, localInvVolume, Convert.ToBase64String(unlockInvoice.Buffer), paramter), ref ans);
                    // On a non-zero result, ans holds the text shown to the user, and parsing is
                    // skipped.
                    if (ret != 0)
                    {
                        MessageManager.ShowMsgBox(ans);
                        return;
                    }
                    // 解析返回结果
                    XmlDocument repXmlDoc = new XmlDocument();
                    // With the resolver set to null, the reply's external entities and DTDs are
                    // not fetched while it is loaded.
                    repXmlDoc.XmlResolver = null;
                    repXmlDoc.LoadXml(ans);
                    if (TestOrRauth)
                    {
                        repXmlDoc.Save(filePath + "\\IAuthRep.xml");
                    }
                    AnalyDocument(repXmlDoc);
                }
            }
        }


        /// <summary>
        /// 请求中是否含有12或41类发票
        /// </summary>
        private bool Eq11Inv(List<InvVolumeApp> reqList)
        {
            // Returns true at the first volume of kind 12 or 41. An empty list gives false.
            foreach (InvVolumeApp invVolume in reqList)
            {
                if (12 == invVolume.InvType || 41 == invVolume.InvType)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 带发票的发票下载授权
        /// </summary>
        private void RAuth(List<InvVolumeApp> reqList)
        {
            // 如果请求中含有12或41类发票，先处理51类的授权
            if (Eq11Inv(reqList))
            {
                // A kind 51 authorization pending on the device is settled first through
                // acceptInvInfo. Here GetReqXml keeps its default, so EPYPYCJBZ is sent, unlike
                // IAuth's kind 51 request.
                UnlockInvoice unlockInvoice = taxCard.NInvGetUnlockInvoice(51);
                if (taxCard.RetCode != 0)    // 后面无法继续，需中止该次授权
                {
                    MessageManager.ShowMsgBox(taxCard.ErrCode);
                    return;
                }
                // The buffer must be non-empty and the returned Kind must be exactly 51. Otherwise
                // nothing is sent, and the per-volume loop starts directly.
                if (!InvoiceHelper.IsEmptyByte(unlockInvoice.Buffer) && 51 == unlockInvoice.Kind)
                {
                    // 发票种类
                    InvVolumeApp localInvVolume = new InvVolumeApp();
                    localInvVolume.InvType = Convert.ToByte(unlockInvoice.Kind);
                    localInvVolume.TypeCode = unlockInvoice.TypeCode;
                    localInvVolume.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
                    localInvVolume.Number = Convert.ToUInt16(unlockInvoice.Count);

                    // 发票下载授权
                    string ans = string.Empty;
                    int ret = HttpsSender.SendMsg("WEBUP-FPXZ/acceptInvInfo", GetReqXml(null, localInvVolume, Convert.ToBase64String(unlockInvoice.Buffer)), ref ans);
                    if (ret != 0)
                    {
                        MessageManager.ShowMsgBox(ans);
                        return;
                    }
                    // 解析返回结果
                    XmlDocument repXmlDoc = new XmlDocument();
                    repXmlDoc.XmlResolver = null;
                    repXmlDoc.LoadXml(ans);
                    if (TestOrRauth)
                    {
                        repXmlDoc.Save(filePath + "\\IAuthRep.xml");
                    }
                    AnalyDocument(repXmlDoc);
                }
            }

            // 对每一发票种类做检查
            int i = 0;
            // The loop stops early on a 9501 mismatch, on any flag set by AnalyDocument after a
            // request, on a device read failure or on a send failure.
            foreach (InvVolumeApp invVolume in reqList)
            {
                if (authInfoEqual)
                {
                    break;
                }
                // i is the 1-based position of the current volume, so reqList[i - 1] is the
                // current item and reqList[i] is the next one.
                i++;
                // A set flag skips only the volumes of that category, but after any request that
                // sets a flag the loop breaks anyway.
                if (InvoiceHelper.IsNormalInvType(invVolume.InvType) && info11Success)           // 是发票种类且已经做了下载授权
                {
                    continue;
                }
                if (InvoiceHelper.IsLockableInvType(invVolume.InvType) && info2Success)           // 是发票种类且已经做了下载授权
                {
                    continue;
                }
                InvVolumeApp ticketInvVolume = invVolume;
                // The device is asked for pending unlock data of the requested kind, so the
                // request can confirm old data and ask for the new volume in one call.
                UnlockInvoice unlockInvoice = taxCard.NInvGetUnlockInvoice((int)ticketInvVolume.InvType);
                bool bufferEmpty;
                if (0 != taxCard.RetCode)
                {
                    MessageManager.ShowMsgBox(taxCard.ErrCode);
                    return;
                }
                // 发票种类
                InvVolumeApp localInvVolume = new InvVolumeApp();
                // With no pending data, localInvVolume is dropped and the ticket is always kept.
                // With pending data, DownloadCommon.CheckRepeat compares the pending volume with
                // the requested one and decides whether the new-volume part is left out.
                bufferEmpty = InvoiceHelper.IsEmptyByte(unlockInvoice.Buffer);
                bool removeTicketInv;
                if (bufferEmpty)
                {
                    removeTicketInv = false;
                }
                else
                {
                    localInvVolume.InvType = Convert.ToByte(unlockInvoice.Kind);
                    localInvVolume.TypeCode = unlockInvoice.TypeCode;
                    localInvVolume.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
                    localInvVolume.Number = Convert.ToUInt16(unlockInvoice.Count);

                    // 获取位置： 类型判重和过期判重以及剩余量
                    removeTicketInv = DownloadCommon.CheckRepeat(localInvVolume, ticketInvVolume);
                }
                if (removeTicketInv)
                {
                    ticketInvVolume = null;
                }
                if (bufferEmpty)
                {
                    localInvVolume = null;
                }
                // 网请打票
                string ans = string.Empty;
                // The unlock buffer is encoded even when it is empty. GetReqXml ignores the code
                // when localInvVolume is null.
                int ret = HttpsSender.SendMsg("WEBUP-FPXZ/inputInvInfo", GetReqXml(ticketInvVolume, localInvVolume, Convert.ToBase64String(unlockInvoice.Buffer)), ref ans);
                if (ret != 0)
                {
                    MessageManager.ShowMsgBox(ans);
                    return;
                }
                // 解析返回结果
                XmlDocument repXmlDoc = new XmlDocument();
                repXmlDoc.XmlResolver = null;
                repXmlDoc.LoadXml(ans);
                if (TestOrRauth)
                {
                    repXmlDoc.Save(filePath + "\\IAuthRep.xml");
                }
                AnalyDocument(repXmlDoc);
                // Breaks as soon as either category flag is set, even if the other category still
                // has requests waiting.
                if (info11Success || info2Success)
                {
                    break;
                }


                // 类型判重失败，并且该发票种类使用完了(包括票种类型相同的情况)，需要再下载一次
                if (!removeTicketInv && (i == reqList.Count || ((i != reqList.Count) && !(EqualAuthArea(reqList[i - 1].InvType, reqList[i].InvType)))))
                {
                    // Runs when a new volume was requested in this iteration and this is either
                    // the last item or the next item is in a different category. For example, with
                    // two normal kinds followed by one lockable kind, it runs at i = 2 and at i =
                    // 3 but not at i = 1. ticketInvVolume is non-null here because it is nulled
                    // only when removeTicketInv is true. The device is read again to fetch the
                    // unlock data left by the volume just written, and it is sent without a new
                    // volume.
                    unlockInvoice = taxCard.NInvGetUnlockInvoice((int)ticketInvVolume.InvType);
                    if (0 != taxCard.RetCode)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        return;
                    }
                    localInvVolume = new InvVolumeApp();
                    localInvVolume.InvType = Convert.ToByte(unlockInvoice.Kind);
                    localInvVolume.TypeCode = unlockInvoice.TypeCode;
                    localInvVolume.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
                    localInvVolume.Number = Convert.ToUInt16(unlockInvoice.Count);

                    // 网请打票
                    ret = HttpsSender.SendMsg("WEBUP-FPXZ/inputInvInfo", GetReqXml(null, localInvVolume, Convert.ToBase64String(unlockInvoice.Buffer)), ref ans);
                    if (ret != 0)
                    {
                        MessageManager.ShowMsgBox(ans);
                        return;
                    }
                    // 解析返回结果
                    repXmlDoc = new XmlDocument();
                    repXmlDoc.XmlResolver = null;
                    repXmlDoc.LoadXml(ans);
                    if (TestOrRauth)
                    {
                        // Only this follow-up reply is saved as RAuthRep.xml; the other replies go
                        // to IAuthRep.xml.
                        repXmlDoc.Save(filePath + "\\RAuthRep.xml");
                    }
                    AnalyDocument(repXmlDoc);
                    // This break needs both flags, unlike the earlier check that needs only one.
                    // If only one flag is set, the next iteration skips that category's volumes.
                    if (info11Success && info2Success)
                    {
                        break;
                    }
                }

            }
            
        }
    }
}
