/*
 * Returns a requested invoice block to the server and reports which blocks the tax card accepted.
 * RunCommond first resets the deny flags and checks lock-period state on the card; if a lock
 * period is reached it only records an error. Otherwise it sends any pending main unlock buffer
 * via GetMainUnlockFPMWFromFWQ, then runs ReclaimInvoicesByTypeFromList on a one-entry list built
 * from the parameters. Each exchange builds a request with CreatReqXml, sends it, and hands the
 * reply to DealDownResultXml, which writes to the card, fills downList and sets isNotRB, hBDeny or
 * hYDeny to steer the loop. doService then turns stopFlag, the error fields and downList into the
 * reply XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using System.Xml;
using Alritec.Framework.Plugin.Core.Https;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.CompilerServices;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Dao;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl
{
    public sealed class ReclaimExcuteService : AbstractService
    {
        /// <summary>
        /// Created once in the constructor and used for every card read and write; tc.RetCode holds
        /// the result of the latest card call, so each check must follow its call directly.
        /// </summary>
        private TaxCard tc;
        /// <summary>
        /// Set only when RunCommond finds a lock period reached; doService then replies with
        /// downExceptionCode and downException instead of "0000".
        /// </summary>
        bool stopFlag = false;
        string downException = string.Empty;
        string downExceptionCode = string.Empty;
        /// <summary>
        /// Blocks the card accepted, filled by DealDownResultXml and written out by doService as
        /// FPXX elements.
        /// </summary>
        List<InvVolumeApp> downList = new List<InvVolumeApp>();//退票成功集合

        /// <summary>
        /// Set when a failure concerns normal invoice types; later normal-type entries are skipped.
        /// </summary>
        bool isNotRB;
        /// <summary>
        /// Set when a failure concerns lockable invoice types; later lockable-type entries are
        /// skipped.
        /// </summary>
        bool hBDeny;
        /// <summary>
        /// Set only when the card returns 9501 while taking the next-block data; the loop in
        /// ReclaimInvoicesByTypeFromList stops at its next check.
        /// </summary>
        bool hYDeny;

        /// <summary>
        /// Folder under the RuntimeLogPath setting that receives copies of request and reply XML;
        /// files are written only while saveXml is true, and it starts false.
        /// </summary>
        string xmlPath;
        bool saveXml;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReclaimExcuteService()
        {
            tc = TaxCardFactory.CreateTaxCard();
            stopFlag = false;
            downException = string.Empty;
            downExceptionCode = string.Empty;
            downList = new List<InvVolumeApp>();

            isNotRB = false;
            hBDeny = false;
            hYDeny = false;

            // Later saves append a backslash and a fixed file name to this path, so each save
            // overwrites the previous file of that name.
            xmlPath = Path.Combine(PropertyUtil.GetValue("RuntimeLogPath"), "MachineProtocol");
            saveXml = false;//默认不保存xml文件
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override object[] doService(object[] param)
        {
            // Cleared on every call so a reused instance does not report blocks from an earlier
            // call.
            downList = new List<InvVolumeApp>();
            // Must finish before the reply is built, because it sets stopFlag, the error fields
            // and downList.
            RunCommond(param);
            XmlDocument xmldocDown = new XmlDocument();
            XmlDeclaration xmlDec = xmldocDown.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldocDown.PreserveWhitespace = false;
            xmldocDown.AppendChild(xmlDec);
            XmlElement CLIENT = xmldocDown.CreateElement("CLIENT");
            xmldocDown.AppendChild(CLIENT);
            ////////////////////////////////////////////////////////////////////////////
            XmlElement RESPONSE = xmldocDown.CreateElement("RESPONSE");
            CLIENT.AppendChild(RESPONSE);
            ///////////////////////////////////////////////////////////////////////////
            XmlElement RETURNCODE = xmldocDown.CreateElement("RETURNCODE");
            XmlElement RETURNMESSAGE = xmldocDown.CreateElement("RETURNMESSAGE");
            // Only the lock-period check sets stopFlag; failures during the exchange show a
            // message box instead, so the reply still says "0000" and simply carries fewer or no
            // FPXX elements.
            if (!stopFlag)
            {
                RETURNCODE.InnerText = "0000";
                RETURNMESSAGE.InnerText = string.Empty;
            }
            else
            {
                RETURNCODE.InnerText = downExceptionCode;
                RETURNMESSAGE.InnerText = downException;
            }
            RESPONSE.AppendChild(RETURNCODE);
            RESPONSE.AppendChild(RETURNMESSAGE);
            ///////////////////////////////////////////////////////////////////////////////
            if (downList.Count > 0)
            {
                // One FPXX per accepted block; for a block of type 2 starting at 1001 with 25
                // invoices, FPLXDM is "2", FPQSH "1001" and FPFS "25", with TypeCode under FPZLDM.
                for (int i = 0; i < downList.Count; i++)
                {
                    XmlElement FPXX = xmldocDown.CreateElement("FPXX");
                    RESPONSE.AppendChild(FPXX);
                    XmlElement FPLXDM = xmldocDown.CreateElement("FPLXDM");
                    XmlElement FPDM = xmldocDown.CreateElement("FPZLDM");
                    XmlElement FPQSH = xmldocDown.CreateElement("FPQSH");
                    XmlElement FPFS = xmldocDown.CreateElement("FPFS");

                    FPLXDM.InnerText = downList[i].InvType.ToString();
                    FPXX.AppendChild(FPLXDM);
                    FPDM.InnerText = downList[i].TypeCode;
                    FPXX.AppendChild(FPDM);
                    FPQSH.InnerText = downList[i].HeadCode.ToString();
                    FPXX.AppendChild(FPQSH);
                    FPFS.InnerText = downList[i].Number.ToString();
                    FPXX.AppendChild(FPFS);
                }
            }
            // The document was built without whitespace nodes, so InnerXml comes out compact; the
            // caller receives it as the single element of the result array.
            xmldocDown.PreserveWhitespace = true;
            object[] RESULTS = { xmldocDown.InnerXml };
            return RESULTS;
        }

        #region 下载

        /// <summary>
        /// Builds the request: card identity fields first, then an FPXX_YUANSHILINGYONG section for
        /// curInfo with the base64 buffer fpmw when curInfo is non-null, then an FPXX_YJJKJCZ
        /// section for nextInfo when nextInfo is non-null. Every caller omits saveXml_, so
        /// CLIENT_XMLVERSION "1.1" is sent each time; the file save below depends on the field
        /// saveXml, not on this parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreatReqXml(InvVolumeApp nextInfo, InvVolumeApp curInfo, string fpmw, bool saveXml_=true)
        {
            XmlDocument xmldocDown = new XmlDocument();
            XmlDeclaration xmlDec = xmldocDown.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldocDown.PreserveWhitespace = false;
            xmldocDown.AppendChild(xmlDec);
            XmlElement CLIENT = xmldocDown.CreateElement("CLIENT");
            xmldocDown.AppendChild(CLIENT);
            //////////////////////////////////////////////////////////////////////////////
            XmlElement REQUEST = xmldocDown.CreateElement("REQUEST");
            CLIENT.AppendChild(REQUEST);
            /////////////////////////////////////////////////////////////////////////////
            XmlElement NSRSBH = xmldocDown.CreateElement("NSRSBH");
            NSRSBH.InnerText = tc.TaxCode;
            REQUEST.AppendChild(NSRSBH);
            XmlElement SBBHWB = xmldocDown.CreateElement("SBBHWB");
            // The card's 9-bit hash of the tax code, turned into a string by
            // DownloadCommon.GetDecimalStr.
            SBBHWB.InnerText = DownloadCommon.GetDecimalStr(tc.Get9BitHashTaxCode());
            REQUEST.AppendChild(SBBHWB);
            XmlElement SBBHYW = xmldocDown.CreateElement("SBBHYW");
            SBBHYW.InnerText = tc.CompressCode;
            REQUEST.AppendChild(SBBHYW);
            XmlElement QYBM = xmldocDown.CreateElement("QYBM");
            QYBM.InnerText = tc.RegionCode;
            REQUEST.AppendChild(QYBM);
            XmlElement SKPNBH = xmldocDown.CreateElement("SKPNBH");
            SKPNBH.InnerText = tc.Machine.ToString();
            REQUEST.AppendChild(SKPNBH);
            XmlElement FWQBM = xmldocDown.CreateElement("FWQBM");
            FWQBM.InnerText = tc.GetInvControlNum();
            REQUEST.AppendChild(FWQBM);
            XmlElement FWQBB = xmldocDown.CreateElement("FWQBB");
            FWQBB.InnerText = tc.StateInfo.DriverVersion;
            REQUEST.AppendChild(FWQBB);
            if (saveXml_)
            {
                XmlElement CLIENT_XMLVERSION = xmldocDown.CreateElement("CLIENT_XMLVERSION");
                CLIENT_XMLVERSION.InnerText = "1.1";
                REQUEST.AppendChild(CLIENT_XMLVERSION);
            }
            // fpmw is used only inside this section, so when curInfo is null the buffer passed in
            // is not sent.
            if (null != curInfo)
            {
                XmlElement FPXX_YUANSHILINGYONG = xmldocDown.CreateElement("FPXX_YUANSHILINGYONG");
                REQUEST.AppendChild(FPXX_YUANSHILINGYONG);
                XmlElement FPLXDM = xmldocDown.CreateElement("FPLXDM");
                FPLXDM.InnerText = curInfo.InvType.ToString();
                FPXX_YUANSHILINGYONG.AppendChild(FPLXDM);
                XmlElement FPZLDM = xmldocDown.CreateElement("FPZLDM");
                FPZLDM.InnerText = curInfo.TypeCode;
                FPXX_YUANSHILINGYONG.AppendChild(FPZLDM);
                XmlElement FPQSH = xmldocDown.CreateElement("FPQSH");
                FPQSH.InnerText = curInfo.HeadCode.ToString();
                FPXX_YUANSHILINGYONG.AppendChild(FPQSH);
                XmlElement FPFS = xmldocDown.CreateElement("FPFS");
                FPFS.InnerText = curInfo.Number.ToString();
                FPXX_YUANSHILINGYONG.AppendChild(FPFS);
                XmlElement FPMW = xmldocDown.CreateElement("FPMW");
                FPMW.InnerText = fpmw;
                FPXX_YUANSHILINGYONG.AppendChild(FPMW);
            }
            if (null != nextInfo)
            {
                XmlElement FPXX_YJJKJCZ = xmldocDown.CreateElement("FPXX_YJJKJCZ");
                REQUEST.AppendChild(FPXX_YJJKJCZ);
                XmlElement FPLXDM = xmldocDown.CreateElement("FPLXDM");
                FPLXDM.InnerText = nextInfo.InvType.ToString();
                FPXX_YJJKJCZ.AppendChild(FPLXDM);
                XmlElement FPZLDM = xmldocDown.CreateElement("FPZLDM");
                FPZLDM.InnerText = nextInfo.TypeCode;
                FPXX_YJJKJCZ.AppendChild(FPZLDM);
                XmlElement FPQSH = xmldocDown.CreateElement("FPQSH");
                FPQSH.InnerText = nextInfo.HeadCode.ToString();
                FPXX_YJJKJCZ.AppendChild(FPQSH);
                XmlElement FPFS = xmldocDown.CreateElement("FPFS");
                FPFS.InnerText = nextInfo.Number.ToString();
                FPXX_YJJKJCZ.AppendChild(FPFS);
            }
            xmldocDown.PreserveWhitespace = true;
            if (saveXml)
            {
                // Fixed file name, so each saved request replaces the previous one.
                xmldocDown.Save(xmlPath + @"\plan0_reqdown.xml");
            }
            return xmldocDown.InnerXml;
        }

        /// <summary>
        /// Expects RETURNCODE and RETURNMESSAGE in the reply; a missing node makes the first
        /// InnerText access throw. On "0000" it reads the two RESPONSE sections and applies them to
        /// the card in order: first the original block, then the next block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DealDownResultXml(XmlDocument xmldoc)
        {
            XmlNode RETURNCODE = xmldoc.SelectSingleNode("//RETURNCODE");
            XmlNode RETURNMESSAGE = xmldoc.SelectSingleNode("//RETURNMESSAGE");
            if (RETURNCODE.InnerText.Equals("0000"))
            {
                List<InvVolumeApp> reqList = new List<InvVolumeApp>();
                XmlNode RESPONSE = xmldoc.SelectSingleNode("//RESPONSE");
                XmlNodeList xnl = RESPONSE.ChildNodes;
                bool yuanshiLIng = false;
                bool nextLing = false;
                string yFPLXDM = string.Empty; string nFPLXDM = string.Empty;
                string fpmw = string.Empty;
                string jbmw = string.Empty;
                foreach (XmlNode xn in xnl)
                {
                    // Assumes every child of RESPONSE is an element; any other node type would
                    // make this cast throw.
                    XmlElement xe = (XmlElement)xn;
                    if ("FPXX_YUANSHILINGYONG".Equals(xe.Name))
                    {
                        yuanshiLIng = true;
                        XmlNodeList nll = xe.ChildNodes;
                        foreach (XmlNode node in nll)
                        {
                            if ("FPLXDM".Equals(node.Name))
                            {
                                // If a section occurs more than once, the last value read wins, as
                                // for every value collected in this loop.
                                yFPLXDM = node.InnerText;
                            }
                            else if ("FPMW".Equals(node.Name))
                            {
                                fpmw = node.InnerText;
                            }
                            else
                            {
                            }
                        }
                    }
                    else if ("FPXX_YJJKJCZ".Equals(xe.Name))
                    {
                        nextLing = true;
                        XmlNodeList nll = xe.ChildNodes;
                        foreach (XmlNode node in nll)
                        {
                            if (node.Name.Equals("FPLXDM"))
                            {
                                nFPLXDM = node.InnerText;
                            }
                            else if (node.Name.Equals("JBMW"))
                            {
                                jbmw = node.InnerText;
                            }
                            else
                            {
                            }
                        }
                    }
                }
                // The block is read from the card before writing, so downList records what the
                // card held as its main unlocks, not what the server sent.
                if (yuanshiLIng)
                {
                    InvVolumeApp reqINfo = new InvVolumeApp();
                    // The server's FPLXDM decides which deny flag a write failure sets; a type in
                    // neither group sets no flag.
                    int invType = Convert.ToInt32(yFPLXDM);
                    UnlockInvoice curInvoice = tc.NRetInvGetMainUnlocks();
                    if (0 != tc.RetCode)
                    {
                        MessageManager.ShowMsgBox(tc.ErrCode);
                        return;
                    }
                    reqINfo.InvType = Convert.ToByte(curInvoice.Kind);
                    reqINfo.TypeCode = curInvoice.TypeCode;
                    reqINfo.HeadCode = Convert.ToUInt32(curInvoice.Number);
                    reqINfo.Number = Convert.ToUInt16(curInvoice.Count);
                    // BuyDate comes from the card's clock and BuyNumber repeats Count.
                    reqINfo.BuyDate = tc.TaxClock;
                    reqINfo.BuyNumber = Convert.ToUInt16(curInvoice.Count);
                    // FPMW is base64 text; invalid base64 throws FormatException, which is not
                    // caught here.
                    byte[] buffer = Convert.FromBase64String(fpmw);
                    tc.NRetInvWriteMainResult(buffer);
                    if (0 != tc.RetCode)
                    {
                        MessageManager.ShowMsgBox(tc.ErrCode);
                        if (InvoiceHelper.IsNormalInvType(invType))
                        {
                            isNotRB = true;
                        }
                        else if (InvoiceHelper.IsLockableInvType(invType))
                        {
                            hBDeny = true;
                        }
                        // Returning here skips the next-block section even if the reply contained
                        // one.
                        return;
                    }
                    else
                    {
                        downList.Add(reqINfo);
                    }
                }
                // On failure both groups are denied, so every later entry is skipped; code 9501
                // also sets hYDeny, which ends the loop outright.
                if (nextLing)
                {
                    int nextFPLXDM = Convert.ToInt32(nFPLXDM);
                    byte[] buffer = Convert.FromBase64String(jbmw);
                    UnlockInvoice getReclaimResult = tc.NRetInvGetFromSubMachine(nextFPLXDM, buffer);
                    if (0 != tc.RetCode)
                    {
                        MessageManager.ShowMsgBox(tc.ErrCode);
                        if (9501 == tc.RetCode)
                        {
                            hYDeny = true;
                        }
                        isNotRB = true;
                        hBDeny = true;
                    }
                }
            }
            else
            {
                // Any non-"0000" code shows the server's message and denies both groups, so
                // ReclaimInvoicesByTypeFromList stops after this reply.
                MessageManager.ShowMsgBox("INF_203108", new String[] { RETURNMESSAGE.InnerText });
                isNotRB = true;
                hBDeny = true;
            }
        }

        /// <summary>
        /// True only when both types fall in the same group, normal or lockable; a type in neither
        /// group gives false even when both values are equal. Example: normal with normal gives
        /// true, normal with lockable gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TypeEquals(int curType, int nextType)
        {
            if (InvoiceHelper.IsNormalInvType(curType))
            {
                if (InvoiceHelper.IsNormalInvType(nextType))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (InvoiceHelper.IsLockableInvType(curType))
            {
                if (InvoiceHelper.IsLockableInvType(nextType))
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
        /// Returns false only when the card reports a non-empty main unlock buffer; RunCommond
        /// sends that pending buffer to the server only in that case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsLackMainUnlockFPMW()
        {
            bool ret = true;
            UnlockInvoice curInvoice = tc.NRetInvGetMainUnlocks();
            if (tc.RetCode != 0)
            {
                ret = true;
            }
            if (!InvoiceHelper.IsEmptyBuffer(curInvoice.Buffer))
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Sends only the card's pending block and buffer (nextInfo is null) to the reclaim
        /// service; the reply goes through DealDownResultXml, which can write to the card and add
        /// to downList. A card error or send failure only shows a message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMainUnlockFPMWFromFWQ()
        {
            UnlockInvoice curInvoice = tc.NRetInvGetMainUnlocks();
            if (tc.RetCode != 0)
            {
                MessageManager.ShowMsgBox(tc.ErrCode);
            }
            else
            {
                if (!InvoiceHelper.IsEmptyBuffer(curInvoice.Buffer))
                {
                    InvVolumeApp curInfo = new InvVolumeApp();
                    curInfo.InvType = Convert.ToByte(curInvoice.Kind);
                    curInfo.TypeCode = curInvoice.TypeCode;
                    curInfo.HeadCode = Convert.ToUInt32(curInvoice.Number);
                    curInfo.Number = Convert.ToUInt16(curInvoice.Count);

                    String message = string.Empty;
                    string response = string.Empty;
                    string url = HTTP_SERVICE_ID.FWQ_RECLAIM_DOWNFPMW_SERVICE;

                    // SendMsg returns 0 on success; otherwise response holds the text that is
                    // shown, and the exchange ends.
                    int send = HttpsSender.SendMsg(url, CreatReqXml(null, curInfo, Convert.ToBase64String(curInvoice.Buffer)), ref response);
                    if (0 != send)
                    {
                        MessageManager.ShowMsgBox(response);
                        return;
                    }
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(response);
                    if (saveXml)
                    {
                        xd.Save(xmlPath + @"\plan0_ResInvDown.xml");
                    }
                    DealDownResultXml(xd);
                }
            }
        }

        /// <summary>
        /// Processes entries in order; nth is the 1-based position of the current entry, so
        /// reqList[nth - 1] is this entry and reqList[nth] the one after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReclaimInvoicesByTypeFromList(List<InvVolumeApp> reqList)
        {
            int nth = 0;
            foreach (InvVolumeApp nextInfo in reqList)
            {
                // Checked before anything else so that a 9501 from the card ends the loop at once.
                if (hYDeny)
                {
                    break;
                }
                nth++;
                // Entries whose type group is already denied are skipped without contacting the
                // server.
                if (InvoiceHelper.IsNormalInvType(nextInfo.InvType) && isNotRB)
                {
                    continue;
                }
                else if (InvoiceHelper.IsLockableInvType(nextInfo.InvType) && hBDeny)
                {
                    continue;
                }
                else
                {
                    UnlockInvoice curInvoice = new UnlockInvoice();
                    InvVolumeApp curInfo = new InvVolumeApp();
                    InvVolumeApp sendNextInfo = nextInfo;
                    curInvoice = tc.NRetInvGetMainUnlocks();
                    if (0 != tc.RetCode)
                    {
                        MessageManager.ShowMsgBox(tc.ErrCode);
                        return;
                    }
                    // With an empty buffer only the requested block is sent (curInfo becomes
                    // null). Otherwise the pending block is sent too, and when
                    // DownloadCommon.CheckRepeat(curInfo, nextInfo) is true the requested block is
                    // dropped from the request.
                    bool allEmpty = InvoiceHelper.IsEmptyBuffer(curInvoice.Buffer);
                    if (allEmpty)
                    {

                    }
                    else
                    {
                        curInfo.InvType = Convert.ToByte(curInvoice.Kind);
                        curInfo.TypeCode = curInvoice.TypeCode;
                        curInfo.HeadCode = Convert.ToUInt32(curInvoice.Number);
                        curInfo.Number = Convert.ToUInt16(curInvoice.Count);
                        sendNextInfo = DownloadCommon.CheckRepeat(curInfo, nextInfo) ? null : nextInfo;
                    }
                    if (allEmpty)
                    {
                        curInfo = null;
                    }
                    String message = string.Empty;
                    string url = HTTP_SERVICE_ID.FWQ_RECLAIM_DOWNFPMW_SERVICE;

                    // The buffer is encoded even when empty, but CreatReqXml drops it when curInfo
                    // is null.
                    int send = HttpsSender.SendMsg(url, CreatReqXml(sendNextInfo, curInfo, Convert.ToBase64String(curInvoice.Buffer)), ref message);
                    if (0 != send)
                    {
                        MessageManager.ShowMsgBox(message);
                        return;
                    }
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(message);
                    if (saveXml)
                    {
                        xd.Save(xmlPath + @"\plan1_ResInvDown.xml");
                    }
                    DealDownResultXml(xd);
                    // Any denial from this reply ends the loop, so no follow-up request is sent.
                    if (isNotRB || hBDeny)
                    {
                        break;
                    }

                    //轮次
                    if (sendNextInfo != null && (nth == reqList.Count || (nth != reqList.Count && !TypeEquals(reqList[nth - 1].InvType, reqList[nth].InvType))))
                    {
                        // Follow-up request when a next block was sent and the entry is either the
                        // last or followed by one of a different type group. With a single entry,
                        // nth is 1 and equals Count, so a second request carrying only the card's
                        // new main unlock buffer is sent.
                        curInvoice = tc.NRetInvGetMainUnlocks();
                        if (0 != tc.RetCode)
                        {
                            MessageManager.ShowMsgBox(tc.ErrCode);
                            return;
                        }
                        curInfo = new InvVolumeApp();
                        curInfo.InvType = Convert.ToByte(curInvoice.Kind);
                        curInfo.TypeCode = curInvoice.TypeCode;
                        curInfo.HeadCode = Convert.ToUInt32(curInvoice.Number);
                        curInfo.Number = Convert.ToUInt16(curInvoice.Count);
                        send = HttpsSender.SendMsg(url, CreatReqXml(null, curInfo, Convert.ToBase64String(curInvoice.Buffer)), ref message);
                        if (0 != send)
                        {
                            MessageManager.ShowMsgBox(message);
                            return;
                        }
                        XmlDocument nextDoc = new XmlDocument();
                        nextDoc.LoadXml(message);
                        if (saveXml)
                        {
                            nextDoc.Save(xmlPath + @"\plan2_ResInvDown.xml");
                        }
                        DealDownResultXml(nextDoc);
                        // Here the loop stops only when both groups are denied.
                        if (isNotRB && hBDeny)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects param[0..3] as invoice type, type code, start number and count; each is
        /// converted from its ToString(), so a null entry or an out-of-range value for byte, uint
        /// or ushort throws. Example: { "2", code, "1001", "25" } requests one block of 25 invoices
        /// from 1001.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunCommond(object[] param)//开始发票退回
        {
            String strskp = tc.StateInfo.DriverVersion;
            // DriverVersion must have at least 16 characters, or Substring throws before any other
            // check.
            String skp = strskp.Substring(7, 2) + strskp.Substring(10, 6);
            bool remind = false;

            // Reset on each run so denials from an earlier call do not block this one.
            hYDeny = false;
            isNotRB = false;
            hBDeny = false;
            stopFlag = false;

            // Card-wide check for these kinds: IsLockReached equal to 1 blocks the return.
            if (tc.QYLX.ISPTFP || tc.QYLX.ISZYFP)
            {
                if (1 == tc.StateInfo.IsLockReached)
                {
                    remind = true;
                }
            }
            // Per-type check for these kinds: any lockable invoice type with IsLockTime equal to 1
            // blocks the return.
            if (tc.QYLX.ISHY || tc.QYLX.ISJDC || tc.QYLX.ISPTFPDZ || tc.QYLX.ISPTFPJSP)
            {
                for (int i = 0; i < tc.StateInfo.InvTypeInfo.Count; i++)
                {
                    if (InvoiceHelper.IsLockableInvType(tc.StateInfo.InvTypeInfo[i].InvType))
                    {
                        if (1 == tc.StateInfo.InvTypeInfo[i].IsLockTime)
                        {
                            remind = true;
                        }
                    }
                }
            }

            if (remind)
            {
                // The lock-period error is reported as ER_18097, and no request is sent to the
                // server.
                stopFlag = true;
                downException = "发票锁定期到";
                downExceptionCode = "ER_18097";
            }
            else
            {
                if (stopFlag)
                {
                    return;
                }
                // A pending main unlock buffer is sent before the requested block, so the card is
                // not still holding it when the next-block data arrives.
                if (!IsLackMainUnlockFPMW())
                {
                    GetMainUnlockFPMWFromFWQ();
                    if (stopFlag)
                    {
                        return;
                    }
                }

                // The list always holds the one block described by param, so nth equals Count on
                // the first pass.
                List<InvVolumeApp> reqList = new List<InvVolumeApp>();
                InvVolumeApp reqInfo = new InvVolumeApp();
                reqInfo.InvType = Convert.ToByte(param[0].ToString());
                reqInfo.TypeCode = param[1].ToString();
                reqInfo.HeadCode = Convert.ToUInt32(param[2].ToString());
                reqInfo.Number = Convert.ToUInt16(param[3].ToString());
                reqList.Add(reqInfo);
                ReclaimInvoicesByTypeFromList(reqList);
            }
        }

        #endregion        
    }
}
