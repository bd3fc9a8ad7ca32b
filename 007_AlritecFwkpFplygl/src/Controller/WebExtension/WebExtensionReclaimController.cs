/*
 * Drives a two-phase reclaim of invoice volumes between the device held in taxCard and the reclaim
 * web service. Execute first offers to resend the main invoice data the device already holds, then
 * shows the request dialog and passes the chosen requests to reclaimInvMsg. Each round trip builds
 * an XML package with getInvMsgXmlStr, posts it through HttpsSender, and hands the parsed reply to
 * volunteerUnlock. volunteerUnlock writes the returned ciphertext to the device and records each
 * written volume in successList. Failures set the shared isCanNotReclaim flags, which later
 * requests and both phases of Execute check, and nothing in this class clears them.
 */
using System;
using System.IO;
using System.Xml;
using Alritec.FTaxBase;
using log4net;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Fwkp.Fplygl.Form.WebExtension;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Util;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Controller.WebExtension
{
    public class WebExtensionReclaimController
    {
        /// <summary>
        /// Device handle shared by every method; each device call reports its outcome through
        /// RetCode (0 means success) and ErrCode, and callers check them right after the call.
        /// </summary>
        private TaxCard taxCard = TaxCardFactory.CreateTaxCard();
        /// <summary>
        /// Collects the volumes written back to the device; Execute shows it after each phase and
        /// clears it between phases.
        /// </summary>
        private List<InvVolumeApp> successList = new List<InvVolumeApp>();
        /// <summary>
        /// Set only when the sub-machine call fails with code 9501; reclaimInvMsg then stops before
        /// its next request, whatever that request's family.
        /// </summary>
        private bool isCanNotReclaimTest = false;
        /// <summary>
        /// Blocks normal invoice types. It is set when writing main data fails for a normal type,
        /// or on any sub-machine or service error; matching requests are then skipped and the
        /// request loop ends.
        /// </summary>
        private bool isCanNotReclaimTestTax = false;
        /// <summary>
        /// Blocks lockable invoice types, set the same way as the flag above but for the lockable
        /// family.
        /// </summary>
        private bool isCanNotReclaimTestReg = false;
        //记录日志
        private ILog log = LogUtil.GetLogger<WebExtensionReclaimController>();
        private string xmlTestFileLocation = Path.Combine(PropertyUtil.GetValue("invoiceFolder"), "reclaim_test_out.xml");
        private bool isTest = false;
        public WebExtensionReclaimController()
        {
        }

        /// <summary>
        /// Builds a PackageXML root with one taxPayer element holding the device identity fields.
        /// It then adds an optional reqNo element, which describes the device's current data and
        /// carries mainInfo as its Base64 ciphertext, and an optional reqCond element describing a
        /// requested volume. Passing null for reqinfoFlag or reqinfo leaves that element out, so
        /// callers can send only device data, only a request, or both. The returned InnerXml
        /// includes the XML declaration.
        /// </summary>
        private string getInvMsgXmlStr(InvVolumeApp reqinfo, InvVolumeApp reqinfoFlag, string mainInfo, bool isNoReqInfoFlag = true)
        {
            XmlDocument doc = new XmlDocument();
            //加入XML的声明段落
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.PreserveWhitespace = false;
            doc.AppendChild(xmldecl);
            //加入一个根元素
            XmlElement xmlelem = doc.CreateElement("PackageXML");
            doc.AppendChild(xmlelem);
            //加入主元素
            XmlElement taxPayerNode = doc.CreateElement("taxPayer");
            xmlelem.AppendChild(taxPayerNode);

            XmlElement taxCodeNode = doc.CreateElement("taxCode");
            taxCodeNode.InnerText = taxCard.TaxCode;
            taxPayerNode.AppendChild(taxCodeNode);
            XmlElement hashTaxCodeNode = doc.CreateElement("shTaxCode");
            hashTaxCodeNode.InnerText = DownloadCommon.GetDecimalStr(taxCard.Get9BitHashTaxCode());
            taxPayerNode.AppendChild(hashTaxCodeNode);
            XmlElement compressCOdeNode = doc.CreateElement("compressCode");
            compressCOdeNode.InnerText = taxCard.CompressCode;
            taxPayerNode.AppendChild(compressCOdeNode);
            XmlElement zoneCodeNode = doc.CreateElement("zoneCode");
            zoneCodeNode.InnerText = taxCard.RegionCode;
            taxPayerNode.AppendChild(zoneCodeNode);
            XmlElement machineNoNode = doc.CreateElement("machineNo");
            machineNoNode.InnerText = taxCard.Machine.ToString();
            taxPayerNode.AppendChild(machineNoNode);
            XmlElement deviceNoNode = doc.CreateElement("deviceNo");
            deviceNoNode.InnerText = taxCard.GetInvControlNum();
            taxPayerNode.AppendChild(deviceNoNode);
            XmlElement clientVersionNoNode = doc.CreateElement("clientVersionNo");
            clientVersionNoNode.InnerText = taxCard.StateInfo.DriverVersion;
            taxPayerNode.AppendChild(clientVersionNoNode);
            XmlElement isNoNeedExtInfo;
            // Every call in this class keeps the default true, so isNoNeedExtInfo=1 is always part
            // of the package.
            if (isNoReqInfoFlag)
            {
                isNoNeedExtInfo = doc.CreateElement("isNoNeedExtInfo");
                isNoNeedExtInfo.InnerText = "1";
                taxPayerNode.AppendChild(isNoNeedExtInfo);
            }

            if (reqinfoFlag != null)
            {
                XmlElement reqFlagNode = doc.CreateElement("reqNo");
                taxPayerNode.AppendChild(reqFlagNode);

                XmlElement invTypeNode = doc.CreateElement("invType");
                invTypeNode.InnerText = reqinfoFlag.InvType.ToString();
                reqFlagNode.AppendChild(invTypeNode);

                XmlElement invTypeCodeNode = doc.CreateElement("typeCode");
                invTypeCodeNode.InnerText = reqinfoFlag.TypeCode;
                reqFlagNode.AppendChild(invTypeCodeNode);

                XmlElement invTypeHeadCodeNode = doc.CreateElement("headCode");
                invTypeHeadCodeNode.InnerText = reqinfoFlag.HeadCode.ToString();
                reqFlagNode.AppendChild(invTypeHeadCodeNode);

                XmlElement invCountNode = doc.CreateElement("number");
                invCountNode.InnerText = reqinfoFlag.Number.ToString();
                reqFlagNode.AppendChild(invCountNode);

                XmlElement invCipherTextNode = doc.CreateElement("cipherText");
                // Only reqNo carries ciphertext; reqCond describes the request alone.
                invCipherTextNode.InnerText = mainInfo;
                reqFlagNode.AppendChild(invCipherTextNode);
            }

            if (reqinfo != null)
            {
                XmlElement reqCallNode = doc.CreateElement("reqCond");
                taxPayerNode.AppendChild(reqCallNode);

                XmlElement invTypeNode = doc.CreateElement("invType");
                invTypeNode.InnerText = reqinfo.InvType.ToString();
                reqCallNode.AppendChild(invTypeNode);

                XmlElement invTypeCodeNode = doc.CreateElement("typeCode");
                invTypeCodeNode.InnerText = reqinfo.TypeCode;
                reqCallNode.AppendChild(invTypeCodeNode);

                XmlElement invTypeHeadCodeNode = doc.CreateElement("headCode");
                invTypeHeadCodeNode.InnerText = reqinfo.HeadCode.ToString();
                reqCallNode.AppendChild(invTypeHeadCodeNode);

                XmlElement invCountNode = doc.CreateElement("number");
                invCountNode.InnerText = reqinfo.Number.ToString();
                reqCallNode.AppendChild(invCountNode);
            }

            doc.PreserveWhitespace = true;

            if (isTest)
            {
                doc.Save(xmlTestFileLocation + "VolRecInfo.xml");
            }
            return doc.InnerXml;
        }

        /// <summary>
        /// Applies one service reply. When respFlag is 0, secretInfo may hold a reqNo child, whose
        /// ciphertext is written as the device's main data, and a reqCond child, whose data goes to
        /// the sub-machine call. They are applied in that order, and any device failure shows a
        /// message, sets flags and stops. A non-zero respFlag shows resultDesc and blocks both
        /// families. Both nodes are dereferenced without a null check, so respFlag must be present,
        /// and resultDesc too when respFlag isn't 0.
        /// </summary>
        private void volunteerUnlock(XmlDocument doc)
        {
            XmlNode respFlagNode = doc.SelectSingleNode("PackageXML/respFlag");
            XmlNode resultDescNode = doc.SelectSingleNode("PackageXML/resultDesc");
            if (respFlagNode.InnerText.Equals("0"))
            {
                XmlNode secretInfoNode = doc.SelectSingleNode("PackageXML/secretInfo");
                XmlNodeList xnl = secretInfoNode.ChildNodes;
                bool isMainExist = false;
                bool isSubExist = false;
                string mainInvCount = string.Empty;
                string subInvCount = string.Empty;
                string mainInfo = string.Empty;
                string subInfo = string.Empty;
                // Every child of secretInfo must be an element, since each is cast to XmlElement.
                // Only invType and cipherText or machineNo are read from them, and if a child
                // repeats, the last one wins.
                foreach (XmlNode item in xnl)
                {
                    XmlElement xe = (XmlElement)item;
                    if ("reqNo".Equals(xe.Name))
                    {
                        isMainExist = true;
                        XmlNodeList xnl2 = xe.ChildNodes;
                        foreach (XmlNode node in xnl2)
                        {
                            if ("invType".Equals(node.Name))
                            {
                                mainInvCount = node.InnerText;
                            }
                            else if ("cipherText".Equals(node.Name))
                            {
                                mainInfo = node.InnerText;
                            }
                        }
                    }
                    else if ("reqCond".Equals(xe.Name))
                    {
                        isSubExist = true;
                        XmlNodeList xnl2 = xe.ChildNodes;
                        foreach (XmlNode node in xnl2)
                        {
                            if (node.Name.Equals("invType"))
                            {
                                subInvCount = node.InnerText;
                            }
                            else if (node.Name.Equals("machineNo"))
                            {
                                subInfo = node.InnerText;
                            }
                        }
                    }
                }

                if (isMainExist)
                {
                    InvVolumeApp volTemp = new InvVolumeApp();
                    // Parsed before any device call so the failure branch can pick a family; an
                    // empty or non-numeric invType in reqNo throws FormatException here.
                    int invCount = Convert.ToInt32(mainInvCount);
                    // volTemp is filled from the main data read before the write, so successList
                    // records the volume as the device reported it at that moment.
                    UnlockInvoice nowInvMain = taxCard.NRetInvGetMainUnlocks();

                    if (taxCard.RetCode != 0)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        return;
                    }

                    volTemp.InvType = Convert.ToByte(nowInvMain.Kind);
                    volTemp.TypeCode = nowInvMain.TypeCode;
                    volTemp.HeadCode = Convert.ToUInt32(nowInvMain.Number);
                    volTemp.Number = Convert.ToUInt16(nowInvMain.Count);
                    // BuyDate takes the device clock, and BuyNumber repeats the count.
                    volTemp.BuyDate = taxCard.TaxClock;
                    volTemp.BuyNumber = Convert.ToUInt16(nowInvMain.Count);
                    byte[] bytesMain = Convert.FromBase64String(mainInfo);
                    taxCard.NRetInvWriteMainResult(bytesMain);
                    if (taxCard.RetCode != 0)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        // Only the failed type's family is blocked. A type in neither family sets
                        // no flag, so reclaimInvMsg carries on with the next request.
                        if (InvoiceHelper.IsNormalInvType(invCount))
                        {
                            isCanNotReclaimTestTax = true;
                        }
                        else if (InvoiceHelper.IsLockableInvType(invCount))
                        {
                            isCanNotReclaimTestReg = true;
                        }
                        return;
                    }

                    successList.Add(volTemp);
                }

                if (isSubExist)
                {
                    int invCount = Convert.ToInt32(subInvCount);
                    // The bytes for the sub-machine call come from reqCond's machineNo child,
                    // decoded from Base64.
                    byte[] bytesSub = Convert.FromBase64String(subInfo);
                    UnlockInvoice errorInvSub = taxCard.NRetInvGetFromSubMachine(invCount, bytesSub);
                    // Unlike the main branch, a sub-machine failure blocks both families, and code
                    // 9501 also ends the request loop; success adds nothing to successList.
                    if (taxCard.RetCode != 0)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        if (9501 == taxCard.RetCode)
                        {
                            isCanNotReclaimTest = true;
                        }
                        isCanNotReclaimTestTax = true;
                        isCanNotReclaimTestReg = true;
                        return;
                    }
                }
            }
            else
            {
                string msg = "服务端返回出错信息：{0}";
                string[] msgParams = { resultDescNode.InnerText };
                MessageManager.ShowMsgBox(msg, msgParams);
                isCanNotReclaimTestTax = true;
                isCanNotReclaimTestReg = true;
            }
        }

        /// <summary>
        /// Returns true only when both types fall in the same family, both normal or both lockable
        /// as InvoiceHelper classifies them. A former type in neither family always gives false.
        /// reclaimInvMsg uses this to test whether the next request stays in the same family.
        /// </summary>
        private bool cmpInvType(int formerInvType, int nowInvType)
        {
            if (InvoiceHelper.IsNormalInvType(formerInvType))
            {
                if (InvoiceHelper.IsNormalInvType(nowInvType))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (InvoiceHelper.IsLockableInvType(formerInvType))
            {
                if (InvoiceHelper.IsLockableInvType(nowInvType))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the device's current main buffer is all zero, meaning there is nothing
        /// to resend, and false otherwise; the result depends only on the buffer contents.
        /// </summary>
        private bool nowMainIsNull()
        {
            bool invMainFlag = true;
            UnlockInvoice nowInvMain = taxCard.NRetInvGetMainUnlocks();
            if (taxCard.RetCode != 0)
            {
                invMainFlag = true;
            }

            if (!InvoiceHelper.IsByteAllZero(nowInvMain.Buffer))
            {
                invMainFlag = false;
            }

            return invMainFlag;
        }

        /// <summary>
        /// 初始化待领
        /// </summary>
        private void initGetInvMsg()
        {
            // Resends the main data already on the device. When the buffer is non-zero, the
            // package carries only reqNo with that buffer as ciphertext, and the reply goes
            // through volunteerUnlock like any other.
            UnlockInvoice nowInvMain = taxCard.NRetInvGetMainUnlocks();

            if (taxCard.RetCode != 0)
            {
                MessageManager.ShowMsgBox(taxCard.ErrCode);
                return;
            }

            if (!InvoiceHelper.IsByteAllZero(nowInvMain.Buffer))
            {
                InvVolumeApp nowMainInv = new InvVolumeApp();
                nowMainInv.InvType = Convert.ToByte(nowInvMain.Kind);
                nowMainInv.TypeCode = nowInvMain.TypeCode;
                nowMainInv.HeadCode = Convert.ToUInt32(nowInvMain.Number);
                nowMainInv.Number = Convert.ToUInt16(nowInvMain.Count);
                string url = string.Empty;
                string retInvInfo = string.Empty;

                url = URLMsgUtil.URL_RECLAIM;
                int code = HttpsSender.SendMsg(url,
                        getInvMsgXmlStr(null, nowMainInv, Convert.ToBase64String(nowInvMain.Buffer)),
                        ref retInvInfo);

                // A non-zero code ends the method before the device is touched, and retInvInfo is
                // shown as the message.
                if (code != 0)
                {
                    MessageManager.ShowMsgBox(retInvInfo);
                    return;
                }
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml doesn't fetch external DTDs or entities named in the
                // reply.
                doc.XmlResolver = null;
                doc.LoadXml(retInvInfo);
                if (isTest)
                {
                    doc.Save(xmlTestFileLocation + "mainInv.xml");
                }
                volunteerUnlock(doc);
            }
        }

        private bool isRepeatList(List<InvVolumeApp> reqList)
        {
            foreach (InvVolumeApp item in reqList)
            {
                if (12 == item.InvType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the requests one at a time. For each one it reads the device's current main data.
        /// The package holds reqNo unless that buffer is all zero, and holds reqCond unless
        /// CheckRepeat finds that the device data already matches the request. After each reply any
        /// failure flag ends the loop. At a family boundary, or at the end of the list, one more
        /// package is sent with only the device's refreshed data.
        /// </summary>
        private void reclaimInvMsg(List<InvVolumeApp> reqList)
        {
            int curr = 0;

            foreach (InvVolumeApp item in reqList)
            {
                // Checked first, so a 9501 failure skips even requests whose family is not
                // blocked.
                if (isCanNotReclaimTest)
                {
                    break;
                }
                // Incremented before any skip, so curr always equals item's 1-based position in
                // reqList, which the follow-up test relies on.
                curr++;

                // A request is skipped only when its own family is blocked; types in neither
                // family are never skipped here.
                if (InvoiceHelper.IsNormalInvType(item.InvType) && isCanNotReclaimTestTax)
                {
                    continue;
                }
                else if (InvoiceHelper.IsLockableInvType(item.InvType) && isCanNotReclaimTestReg)
                {
                    continue;
                }

                UnlockInvoice nowInvMain = new UnlockInvoice();
                InvVolumeApp volTemp = new InvVolumeApp();
                InvVolumeApp reqTemp = item;

                nowInvMain = taxCard.NRetInvGetMainUnlocks();

                if (0 != taxCard.RetCode)
                {
                    MessageManager.ShowMsgBox(taxCard.ErrCode);
                    return;
                }

                bool isNowMainZeroBuffer = InvoiceHelper.IsByteAllZero(nowInvMain.Buffer);
                bool isApplyExist;

                if (isNowMainZeroBuffer)
                {
                    isApplyExist = false;
                }
                else
                {
                    volTemp.InvType = Convert.ToByte(nowInvMain.Kind);
                    volTemp.TypeCode = nowInvMain.TypeCode;
                    volTemp.HeadCode = Convert.ToUInt32(nowInvMain.Number);
                    volTemp.Number = Convert.ToUInt16(nowInvMain.Count);

                    isApplyExist = DownloadCommon.CheckRepeat(volTemp, reqTemp);
                }

                // The two cases never coincide, because isApplyExist is false whenever the buffer
                // is zero, so each package carries at least one of reqNo and reqCond.
                if (isApplyExist)
                {
                    reqTemp = null;
                }
                if (isNowMainZeroBuffer)
                {
                    volTemp = null;
                }

                string url = string.Empty;
                string retInvInfo = string.Empty;

                url = URLMsgUtil.URL_RECLAIM;
                int code = HttpsSender.SendMsg(url,
                        getInvMsgXmlStr(reqTemp, volTemp, Convert.ToBase64String(nowInvMain.Buffer)),
                        ref retInvInfo);

                if (code != 0)
                {
                    MessageManager.ShowMsgBox(retInvInfo);
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(retInvInfo);
                if (isTest)
                {
                    doc.Save(xmlTestFileLocation + "mainInv.xml");
                }
                volunteerUnlock(doc);
                // Any flag ends the whole loop here, including one set for the other family by
                // this reply.
                if (isCanNotReclaimTest || isCanNotReclaimTestTax || isCanNotReclaimTestReg)
                {
                    break;
                }

                //最后两张或者没有发票请求的发票不会再出现同类型，则同类型再发送一次
                if (!isApplyExist
                    && (curr == reqList.Count //最后一张
                        || (curr != reqList.Count //非最后一张
                            && !cmpInvType(reqList[curr - 1].InvType, reqList[curr].InvType) //两张之间发票类型不同
                            )
                        )
                    )
                {
                    // Worked case with reqList = [normal, normal, lockable] and no match: at curr
                    // 1, items 0 and 1 share a family, so there is no follow-up; at curr 2, items
                    // 1 and 2 differ, so a follow-up is sent; at curr 3, curr equals Count, so a
                    // follow-up is sent. reqList[curr] stays in range because that test runs only
                    // while curr < Count.
                    nowInvMain = taxCard.NRetInvGetMainUnlocks();

                    if (0 != taxCard.RetCode)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                        return;
                    }

                    // volTemp is rebuilt from the data just read and reqinfo is null, so this
                    // package holds only reqNo.
                    volTemp = new InvVolumeApp();
                    volTemp.InvType = Convert.ToByte(nowInvMain.Kind);
                    volTemp.TypeCode = nowInvMain.TypeCode;
                    volTemp.HeadCode = Convert.ToUInt32(nowInvMain.Number);
                    volTemp.Number = Convert.ToUInt16(nowInvMain.Count);

                    code = HttpsSender.SendMsg(url,
                            getInvMsgXmlStr(null, volTemp, Convert.ToBase64String(nowInvMain.Buffer)),
                            ref retInvInfo);

                    if (code != 0)
                    {
                        MessageManager.ShowMsgBox(retInvInfo);
                        return;
                    }
                    XmlDocument doc2 = new XmlDocument();
                    doc2.XmlResolver = null;
                    doc2.LoadXml(retInvInfo);

                    if (isTest)
                    {
                        doc2.Save(xmlTestFileLocation + "subInv.xml");
                    }
                    // The follow-up reply is handled like the first and can add another volume to
                    // successList.
                    volunteerUnlock(doc2);

                    if (isCanNotReclaimTest || isCanNotReclaimTestTax || isCanNotReclaimTestReg)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 主函数
        /// </summary>
        public void Execute()
        {
            // Refuses to run once the lock time is reached, before any device data is read.
            if (InvoiceHelper.IsLockTimeReached())
            {
                MessageManager.ShowMsgBox("INP-242226", new string[] { "此功能", "在当前模式下不支持" });
                return;
            }

            // Phase one runs only when the device already holds main data. If the user answers
            // anything but Yes, the resend is skipped, but control still reaches phase two.
            if (!nowMainIsNull())
            {
                if (DialogResult.Yes == MessageManager.ShowMsgBox("INP-242226", new string[] { "请确认现用金税盘\n是否已成功申领过发票的发票信息" }))
                {
                    initGetInvMsg();
                }

                // Phase one's results are shown at once, and type 41 volumes also go to the format
                // dialog.
                if (successList.Count > 0)
                {
                    InvInfoMsg message = new InvInfoMsg(OperationType.webExtensionReclaimSuccess);
                    message.InsertInvVolume(successList);
                    message.ShowDialog();

                    List<InvVolumeApp> successListOnlyType41 = InvoiceHelper.FilterByInvType(successList, 41);
                    if (successListOnlyType41.Count > 0)
                    {
                        SetVolticketFormat setVolticketFormat = new SetVolticketFormat(successListOnlyType41, "code_edu_rc");
                        setVolticketFormat.ShowDialog();
                    }
                }
                // Cleared whether or not anything was shown, so phase two's display lists only
                // volumes obtained in phase two.
                successList.Clear();
            }
            // Any failure in phase one stops phase two completely, even for a family that didn't
            // fail.
            if (isCanNotReclaimTest || isCanNotReclaimTestTax || isCanNotReclaimTestReg)
            {
                return;
            }

            List<InvVolumeApp> reqList = new List<InvVolumeApp>();
            WebExtensionReclaim webExtensionReclaim = new WebExtensionReclaim();
            DialogResult dlgRst = webExtensionReclaim.ShowDialog();
            // If the dialog doesn't return OK, reqList stays empty and reclaimInvMsg sends
            // nothing.
            if (DialogResult.OK == dlgRst)
            {
                reqList = webExtensionReclaim.reqInvList;
            }
            reclaimInvMsg(reqList);
            if (successList.Count > 0)
            {
                InvInfoMsg message = new InvInfoMsg(OperationType.webExtensionReclaimSuccess);
                message.InsertInvVolume(successList);
                message.ShowDialog();

                // Only volumes of type 41 get the format step; all other types are shown in the
                // list only.
                List<InvVolumeApp> successListOnlyType41 = InvoiceHelper.FilterByInvType(successList, 41);
                if (successListOnlyType41.Count > 0)
                {
                    SetVolticketFormat setVolticketFormat = new SetVolticketFormat(successListOnlyType41, "code_edu_rc");
                    setVolticketFormat.ShowDialog();
                }
            }
        }
    }
}
