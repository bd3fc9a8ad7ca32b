/*
 * Runs one invoice volume download for the tax card and reports the result as XML. doService calls
 * RunCommond, which stops early when the card's state shows a reporting lock. Otherwise it sends
 * any unconfirmed volumes the card still holds through FpcxByType, then sends the caller's
 * requested volume through FpcxByTypeArrary. Every server reply goes through DealHttpResponse,
 * which writes confirmations or returned data to the card and records errors and lock flags in
 * shared fields. Those fields are reset at the start of each run, steer the later requests, and
 * are read back by doService to build the reply.
 */
namespace Alritec.Fwkp.Fplygl
{
    using Alritec.Fwkp.Fplygl.Common;
    using Alritec.Framework.Plugin.Core.Https;
    using Alritec.FTaxBase;
    using Alritec.Framework.Plugin.Core;
    using Alritec.Framework.Plugin.Core.Service;
    using Alritec.Framework.Plugin.Core.Util;
    using InvoiceVolume.Utilities;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml;

    /// <summary>
    /// Keeps per-run state in fields, so one instance handles one run at a time; RunCommond and
    /// doService reset that state on entry.
    /// </summary>
    public sealed class DownloadExcuteService : AbstractService
    {
		private TaxCard m_taxCard;
		/// <summary>
		/// Set by any failed step; once true, doService reports m_errorCode and m_errorMsg instead
		/// of the success code.
		/// </summary>
		private bool m_isError;
		private string m_errorCode;
		private string m_errorMsg;
		/// <summary>
		/// Volumes confirmed by the server and written to the card during this run; each one
		/// becomes a LocalInfo element in the reply.
		/// </summary>
		private List<InvVolumeApp> m_invVolApps;
		/// <summary>
		/// Set when a failure affects types that InvoiceHelper.IsNormalInvType accepts;
		/// FpcxByTypeArrary then skips later requests of those types.
		/// </summary>
		private bool m_PlusLocked;
		/// <summary>
		/// Works like m_PlusLocked, for the types that InvoiceHelper.IsLockableInvType accepts.
		/// </summary>
		private bool m_NlocalLocked;
		/// <summary>
		/// Set only when the card returns 9501 while reading returned volume data; it stops the
		/// request loop in FpcxByTypeArrary.
		/// </summary>
		private bool m_NeedExit;
		/// <summary>
		/// Folder under the configured DataPath where request and reply XML is saved while
		/// m_IsSaveRevFile is true.
		/// </summary>
		private string m_strDownloadFilePath;
		private bool m_IsSaveRevFile;
		private ILog m_log;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DownloadExcuteService()
        {
            // The card object is obtained once here and shared by every call on this instance.
            this.m_taxCard = TaxCardFactory.CreateTaxCard();
            this.m_isError = false;
            this.m_errorCode = string.Empty;
            this.m_errorMsg = string.Empty;
            this.m_invVolApps = new List<InvVolumeApp>();
            this.m_PlusLocked = false;
            this.m_NlocalLocked = false;
            this.m_NeedExit = false;
            this.m_strDownloadFilePath = Path.Combine(PropertyUtil.GetValue("DataPath"), "Download");
            this.m_IsSaveRevFile = false;
            this.m_log = LogUtil.GetLogger<DownloadExcuteService>();
        }

        /// <summary>
        /// Builds the Fpxz_DownLoadOut reply. On success it holds ReturnCode 0000 and an empty
        /// message; otherwise it holds the stored code and message. One LocalInfo element follows
        /// for each confirmed volume, and the document is returned as a single serialized string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override object[] doService(object[] param)
        {
            // Cleared before the run so that volumes from an earlier call on this instance are not
            // reported again.
            this.m_invVolApps = new List<InvVolumeApp>();
            this.RunCommond(param);
            XmlDocument document = new XmlDocument();
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            document.PreserveWhitespace = false;
            document.AppendChild(declaration);
            XmlElement root = document.CreateElement("Fpxz_DownLoadOut");
            document.AppendChild(root);
            XmlElement stateInfo = document.CreateElement("ReturnStateInfo");
            root.AppendChild(stateInfo);
            XmlElement returnCode = document.CreateElement("ReturnCode");
            XmlElement returnMessage = document.CreateElement("ReturnMessage");
            if (!this.m_isError)
            {
                returnCode.InnerText = "0000";
                returnMessage.InnerText = string.Empty;
            }
            else
            {
                returnCode.InnerText = this.m_errorCode;
                returnMessage.InnerText = this.m_errorMsg;
            }
            stateInfo.AppendChild(returnCode);
            stateInfo.AppendChild(returnMessage);
            // LocalInfo elements sit inside ReturnStateInfo after the code and message. They are
            // written even when an error was recorded after some volumes had already succeeded.
            if (this.m_invVolApps.Count > 0)
            {
                for (int i = 0; i < this.m_invVolApps.Count; i++)
                {
                    XmlElement localInfo = document.CreateElement("LocalInfo");
                    stateInfo.AppendChild(localInfo);
                    XmlElement invType = document.CreateElement("InvoiceType");
                    invType.InnerText = this.m_invVolApps[i].InvType.ToString();
                    localInfo.AppendChild(invType);
                    XmlElement typeCode = document.CreateElement("TypeCode");
                    typeCode.InnerText = this.m_invVolApps[i].TypeCode;
                    localInfo.AppendChild(typeCode);
                    XmlElement invCode = document.CreateElement("InvoiceCode");
                    invCode.InnerText = this.m_invVolApps[i].HeadCode.ToString();
                    localInfo.AppendChild(invCode);
                    XmlElement invNum = document.CreateElement("InvoiceNum");
                    invNum.InnerText = this.m_invVolApps[i].Number.ToString();
                    localInfo.AppendChild(invNum);
                }
            }
            document.PreserveWhitespace = true;
            return new object[] { document.InnerXml };
        }

        /// <summary>
        /// Builds the Fpxz_DownLoadIn request for the server. StateInfo always carries the card
        /// identity fields. fpMonthReq adds an FpMonthReq element, with EncryptData placed in its
        /// SoftVersion child. fpyzlMonthReq adds an FpyzlMonthReq element with a fresh
        /// authorization block from the card. A null request leaves its element out, so passing
        /// both as null sends identity fields only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreateXML(InvVolumeApp fpyzlMonthReq, InvVolumeApp fpMonthReq, string EncryptData, bool blSaveFile = true)
        {
            XmlDocument document = new XmlDocument();
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            document.PreserveWhitespace = false;
            document.AppendChild(declaration);
            XmlElement root = document.CreateElement("Fpxz_DownLoadIn");
            document.AppendChild(root);
            XmlElement stateInfo = document.CreateElement("StateInfo");
            root.AppendChild(stateInfo);
            XmlElement taxCode = document.CreateElement("TaxCode");
            taxCode.InnerText = this.m_taxCard.TaxCode;
            stateInfo.AppendChild(taxCode);
            XmlElement hashTaxCode = document.CreateElement("HashTaxCode");
            // The nine-bit hash code from the card is turned into text by
            // DownloadCommon.GetDecimalStr before it is sent.
            hashTaxCode.InnerText = DownloadCommon.GetDecimalStr(this.m_taxCard.Get9BitHashTaxCode());
            stateInfo.AppendChild(hashTaxCode);
            XmlElement compress = document.CreateElement("Compress");
            compress.InnerText = this.m_taxCard.CompressCode;
            stateInfo.AppendChild(compress);
            XmlElement regionCode = document.CreateElement("RegionCode");
            regionCode.InnerText = this.m_taxCard.RegionCode;
            stateInfo.AppendChild(regionCode);
            XmlElement machine = document.CreateElement("Machine");
            machine.InnerText = this.m_taxCard.Machine.ToString();
            stateInfo.AppendChild(machine);
            XmlElement invCtrlNum = document.CreateElement("InvoiceCtrlNumber");
            invCtrlNum.InnerText = this.m_taxCard.GetInvControlNum();
            stateInfo.AppendChild(invCtrlNum);
            XmlElement driverVersion = document.CreateElement("DriverVersion");
            driverVersion.InnerText = this.m_taxCard.StateInfo.DriverVersion;
            stateInfo.AppendChild(driverVersion);

            // FpcxByType passes false for type 0x33 volumes, so their requests carry no Reverse
            // element.
            if (blSaveFile)
            {
                XmlElement reverse = document.CreateElement("Reverse");
                reverse.InnerText = "0";
                stateInfo.AppendChild(reverse);
            }

            if (null != fpMonthReq)
            {
                XmlElement monthReq = document.CreateElement("FpMonthReq");
                stateInfo.AppendChild(monthReq);
                XmlElement type = document.CreateElement("Type");
                type.InnerText = fpMonthReq.InvType.ToString();
                monthReq.AppendChild(type);
                XmlElement typeCode = document.CreateElement("TypeCode");
                typeCode.InnerText = fpMonthReq.TypeCode;
                monthReq.AppendChild(typeCode);
                XmlElement fpCode = document.CreateElement("FpCode");
                fpCode.InnerText = fpMonthReq.HeadCode.ToString();
                monthReq.AppendChild(fpCode);
                XmlElement fpNum = document.CreateElement("FpNum");
                fpNum.InnerText = fpMonthReq.Number.ToString();
                monthReq.AppendChild(fpNum);
                XmlElement encryptData = document.CreateElement("SoftVersion");
                encryptData.InnerText = EncryptData;
                monthReq.AppendChild(encryptData);
            }
            if (null != fpyzlMonthReq)
            {
                XmlElement yzlMonthReq = document.CreateElement("FpyzlMonthReq");
                stateInfo.AppendChild(yzlMonthReq);
                XmlElement type = document.CreateElement("Type");
                type.InnerText = fpyzlMonthReq.InvType.ToString();
                yzlMonthReq.AppendChild(type);
                XmlElement typeCode = document.CreateElement("TypeCode");
                // For type 0x33, TypeCode and FpCode are both sent empty. Inside this element,
                // only the type, the count and the authorization describe the request.
                if (0x33 == fpyzlMonthReq.InvType)
                {
                    typeCode.InnerText = string.Empty;
                }
                else
                {
                    typeCode.InnerText = fpyzlMonthReq.TypeCode;
                }
                yzlMonthReq.AppendChild(typeCode);
                XmlElement fpCode = document.CreateElement("FpCode");
                if (0x33 == fpyzlMonthReq.InvType)
                {
                    fpCode.InnerText = string.Empty;
                }
                else
                {
                    fpCode.InnerText = fpyzlMonthReq.HeadCode.ToString();
                }
                yzlMonthReq.AppendChild(fpCode);
                XmlElement fpNum = document.CreateElement("FpNum");
                fpNum.InnerText = fpyzlMonthReq.Number.ToString();
                yzlMonthReq.AppendChild(fpNum);
                // The authorization bytes are read from the card on every call and sent as Base64.
                byte[] @byte = this.m_taxCard.NInvGetAuthorization();
                XmlElement authorization = document.CreateElement("Authorization");
                authorization.InnerText = Convert.ToBase64String(@byte);
                yzlMonthReq.AppendChild(authorization);
            }
            document.PreserveWhitespace = true;
            // The request is saved as Rev.xml, overwriting the previous file, only while
            // m_IsSaveRevFile is set.
            if (this.m_IsSaveRevFile)
            {
                document.Save(this.m_strDownloadFilePath + @"\Rev.xml");
            }
            return document.InnerXml;
        }

        /// <summary>
        /// Applies one server reply to the card. A MessageType of 0000 means success, and one reply
        /// may hold both of these parts: FpMonthReq under FpMonthOut carries confirmation data to
        /// write for a local volume, and FpyzlMonthOut carries returned volume data to load into
        /// the card. Any other code records the server's code and message and locks both type
        /// families. Results go to the shared error fields, the lock flags and m_invVolApps, not to
        /// a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DealHttpResponse(XmlDocument recvDoc)
        {
            XmlNode codeNode = recvDoc.SelectSingleNode("/Fpxz_DownLoadOut/ReturnStateInfo/MessageType");
            XmlNode msgNode = recvDoc.SelectSingleNode("/Fpxz_DownLoadOut/ReturnStateInfo/ReturnMsg");
            if (codeNode.InnerText.Equals("0000"))
            {
                UnlockInvoice invoice;
                int invType;
                XmlNode monthOut = recvDoc.SelectSingleNode("/Fpxz_DownLoadOut/FpMonthOut");
                XmlNodeList childNodes = monthOut.ChildNodes;
                bool hasMonthReq = false;
                bool hasYzlMonthOut = false;
                string monthType = string.Empty;
                string yzlType = string.Empty;
                string confirmData = string.Empty;
                string monthRetData = string.Empty;
                // Only child elements are expected under FpMonthOut. If a name appears twice, the
                // later value overwrites the earlier one.
                foreach (XmlNode child in childNodes)
                {
                    XmlElement element = (XmlElement)child;
                    if (element.Name.Equals("FpMonthReq"))
                    {
                        hasMonthReq = true;
                        foreach (XmlNode subNode in element.ChildNodes)
                        {
                            if (subNode.Name.Equals("Type"))
                            {
                                monthType = subNode.InnerText;
                            }
                            else if (subNode.Name.Equals("TypeCode"))
                            {
                                // In this reply the TypeCode element holds the Base64 confirmation
                                // data decoded below, not a plain type code.
                                confirmData = subNode.InnerText;
                            }
                        }
                    }
                    else if (element.Name.Equals("FpyzlMonthOut"))
                    {
                        hasYzlMonthOut = true;
                        foreach (XmlNode subNode in element.ChildNodes)
                        {
                            if (subNode.Name.Equals("Type"))
                            {
                                yzlType = subNode.InnerText;
                            }
                            else if (subNode.Name.Equals("MonthRetData"))
                            {
                                monthRetData = subNode.InnerText;
                            }
                        }
                    }
                }
                if (hasMonthReq)
                {
                    // The card's unconfirmed volume is read before the confirmation is written, so
                    // the reported item describes the volume that was confirmed.
                    InvVolumeApp item = new InvVolumeApp();
                    invType = Convert.ToInt32(monthType);
                    invoice = this.m_taxCard.NInvGetUnlockInvoice(invType);
                    if (0 != this.m_taxCard.RetCode)
                    {
                        this.m_isError = true;
                        this.m_errorCode = this.m_taxCard.ErrCode;
                        this.m_errorMsg = MessageManager.GetMessageInfo(this.m_taxCard.ErrCode);
                        // Returning here also skips any FpyzlMonthOut part of the same reply.
                        return;
                    }
                    item.InvType = Convert.ToByte(invoice.Kind);
                    item.TypeCode = invoice.TypeCode;
                    item.HeadCode = Convert.ToUInt32(invoice.Number);
                    item.Number = Convert.ToUInt16(invoice.Count);
                    byte[] buffer = Convert.FromBase64String(confirmData);
                    this.m_taxCard.NInvWirteConfirmResult(invType, buffer, buffer.Length);
                    if (0 != this.m_taxCard.RetCode)
                    {
                        this.m_isError = true;
                        this.m_errorCode = this.m_taxCard.ErrCode;
                        this.m_errorMsg = MessageManager.GetMessageInfo(this.m_taxCard.ErrCode);
                        // A failed confirmation locks only the family of the failing type.
                        // Requests for the other family can still go ahead in FpcxByTypeArrary.
                        if (InvoiceHelper.IsNormalInvType(invType))
                        {
                            this.m_PlusLocked = true;
                        }
                        else if (InvoiceHelper.IsLockableInvType(invType))
                        {
                            this.m_NlocalLocked = true;
                        }
                        return;
                    }
                    // Only volumes whose confirmation write succeeded are reported back to the
                    // caller.
                    this.m_invVolApps.Add(item);
                }
                if (hasYzlMonthOut)
                {
                    invType = Convert.ToInt32(yzlType);
                    byte[] buffer = Convert.FromBase64String(monthRetData);
                    // The card reads the returned data for the given type. This path adds nothing
                    // to m_invVolApps.
                    this.m_taxCard.InvRead("0", buffer, buffer.Length, Convert.ToInt32(invType));
                    if (0 != this.m_taxCard.RetCode)
                    {
                        this.m_isError = true;
                        this.m_errorCode = this.m_taxCard.ErrCode;
                        this.m_errorMsg = MessageManager.GetMessageInfo(this.m_taxCard.ErrCode);
                        // Besides the family lock below, 9501 also stops FpcxByTypeArrary from
                        // sending any more requests in this run.
                        if (9501 == this.m_taxCard.RetCode)
                        {
                            this.m_NeedExit = true;
                        }
                        if (InvoiceHelper.IsNormalInvType(invType))
                        {
                            this.m_PlusLocked = true;
                        }
                        else if (InvoiceHelper.IsLockableInvType(invType))
                        {
                            this.m_NlocalLocked = true;
                        }
                    }
                }
            }
            else
            {
                // A refusal from the server locks both families, so FpcxByTypeArrary stops after
                // this reply.
                this.m_isError = true;
                this.m_errorCode = codeNode.InnerText;
                this.m_errorMsg = msgNode.InnerText;
                this.m_PlusLocked = true;
                this.m_NlocalLocked = true;
            }
        }

        /// <summary>
        /// Returns true when both types are in the same family. Both must pass IsNormalInvType, or,
        /// if GoldType is not normal, both must pass IsLockableInvType. A GoldType in neither
        /// family always gives false. FpcxByTypeArrary uses this to decide whether the next list
        /// item covers the same family as the current one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInvTypeErrFpcx(int GoldType, int InvType)
        {
            if (InvoiceHelper.IsNormalInvType(GoldType))
            {
                if (InvoiceHelper.IsNormalInvType(InvType))
                {
                    return true;
                }
                return false;
            }
            if (InvoiceHelper.IsLockableInvType(GoldType))
            {
                if (InvoiceHelper.IsLockableInvType(InvType))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true when neither type 0 nor type 11 has an unconfirmed volume on the card,
        /// which means FpcxByType would have nothing to send.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsNeedExitFpcx()
        {
            byte[] invTypes = new byte[] { 0, 11 };
            for (int i = 0; i < 2; i++)
            {
                UnlockInvoice invoice = this.m_taxCard.NInvGetUnlockInvoice(invTypes[i]);
                // A card error for a type counts the same as an empty buffer, so if both reads
                // fail the result is true.
                if (0 != this.m_taxCard.RetCode)
                {
                    continue;
                }
                if (!InvoiceHelper.IsEmptyBuffer(invoice.Buffer))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends each unconfirmed volume the card holds for types 0 and 11 to the server, and
        /// applies each reply. A card read error or a failed send shows a message box and leaves
        /// the method without setting m_isError, so RunCommond goes on to the requested volume.
        /// Errors found in a reply do set m_isError through DealHttpResponse.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FpcxByType(byte fpType)
        {
            byte[] invTypes = new byte[] { 0, 11 };
            foreach (byte invType in invTypes)
            {
                string url;
                int result;
                string responseMsg;
                XmlDocument document;
                UnlockInvoice invoice = this.m_taxCard.NInvGetUnlockInvoice(invType);
                if (0 != this.m_taxCard.RetCode)
                {
                    MessageManager.ShowMsgBox(this.m_taxCard.ErrCode);
                    return;
                }
                if (!InvoiceHelper.IsEmptyBuffer(invoice.Buffer))
                {
                    // The kind of the volume, not the loop's type, decides which endpoint is used
                    // below.
                    InvVolumeApp fpMonthReq = new InvVolumeApp
                    {
                        InvType = Convert.ToByte(invoice.Kind),
                        TypeCode = invoice.TypeCode,
                        HeadCode = Convert.ToUInt32(invoice.Number),
                        Number = Convert.ToUInt16(invoice.Count)
                    };
                    bool blSaveFile = true;
                    url = string.Empty;
                    responseMsg = string.Empty;
                    // Kinds 0, 2, 12 and 0x29 go to /FpMonth with a Reverse element; kind 0x33
                    // goes to /FpyzlMonth without one.
                    if (((fpMonthReq.InvType == 0) || (2 == fpMonthReq.InvType)) || ((12 == fpMonthReq.InvType) || (0x29 == fpMonthReq.InvType)))
                    {
                        url = "/FpMonth";
                        blSaveFile = true;
                    }
                    else if (0x33 == fpMonthReq.InvType)
                    {
                        url = "/FpyzlMonth";
                        blSaveFile = false;
                    }
                    // The card's raw volume buffer is sent as Base64 in the SoftVersion child of
                    // FpMonthReq.
                    result = HttpsSender.SendMsg(url, this.CreateXML(null, fpMonthReq, Convert.ToBase64String(invoice.Buffer), blSaveFile), ref responseMsg);
                    if (0 != result)
                    {
                        MessageManager.ShowMsgBox(responseMsg);
                        return;
                    }
                    document = new XmlDocument();
                    // With no resolver set, LoadXml does not fetch external DTDs or entities that
                    // the reply refers to.
                    document.XmlResolver = null;
                    document.LoadXml(responseMsg);
                    if (this.m_IsSaveRevFile)
                    {
                        document.Save(this.m_strDownloadFilePath + @"\revFpcx.xml");
                    }
                    this.DealHttpResponse(document);
                }
            }
        }

        /// <summary>
        /// Returns true if any request in the list has type 12; an empty list gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ContainsInvType12(List<InvVolumeApp> reqList)
        {
            foreach (InvVolumeApp app in reqList)
            {
                if (12 == app.InvType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the caller's requests to /FpMonth one at a time, pairs each with the card's
        /// unconfirmed volume of the same type, and applies every reply through DealHttpResponse.
        /// The list is processed in order. Lock flags set by earlier replies decide which later
        /// items are skipped and whether the loop ends. A card error or a failed send shows a
        /// message box and returns at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FpcxByTypeArrary(List<InvVolumeApp> reqList)
        {
            UnlockInvoice invoice;
            InvVolumeApp localApp;
            string responseMsg;
            int result;
            XmlDocument document;
            // When a type 12 request is present, an unconfirmed type 0x33 volume on the card is
            // first sent to /FpyzlMonth. The kind check makes sure the card really returned a 0x33
            // volume.
            if (this.ContainsInvType12(reqList))
            {
                invoice = this.m_taxCard.NInvGetUnlockInvoice(0x33);
                if (0 != this.m_taxCard.RetCode)
                {
                    MessageManager.ShowMsgBox(this.m_taxCard.ErrCode);
                    return;
                }
                if (!InvoiceHelper.IsEmptyBuffer(invoice.Buffer) && (0x33 == invoice.Kind))
                {
                    localApp = new InvVolumeApp
                    {
                        InvType = Convert.ToByte(invoice.Kind),
                        TypeCode = invoice.TypeCode,
                        HeadCode = Convert.ToUInt32(invoice.Number),
                        Number = Convert.ToUInt16(invoice.Count)
                    };
                    responseMsg = string.Empty;
                    result = HttpsSender.SendMsg("/FpyzlMonth", this.CreateXML(null, localApp, Convert.ToBase64String(invoice.Buffer), true), ref responseMsg);
                    if (0 != result)
                    {
                        MessageManager.ShowMsgBox(responseMsg);
                        return;
                    }
                    document = new XmlDocument();
                    document.XmlResolver = null;
                    document.LoadXml(responseMsg);
                    if (this.m_IsSaveRevFile)
                    {
                        document.Save(this.m_strDownloadFilePath + @"\revFpcx.xml");
                    }
                    this.DealHttpResponse(document);
                }
            }
            // counter is the one-based position of the current item, so counter - 1 indexes the
            // current item and counter indexes the next one.
            int counter = 0;
            UnlockInvoice unlockInvoice;
            InvVolumeApp reqApp;
            bool isRepeat;
            bool isEmpty;
            XmlDocument document2;
            foreach (InvVolumeApp app in reqList)
            {
                // This flag is set by a 9501 card result in DealHttpResponse, which can also
                // happen during the type 0x33 step above.
                if (this.m_NeedExit)
                {
                    break;
                }
                counter++;
                // Items of a family that is already locked are skipped but still counted.
                if (InvoiceHelper.IsNormalInvType(app.InvType) && this.m_PlusLocked)
                {
                    continue;
                }
                if (InvoiceHelper.IsLockableInvType(app.InvType) && this.m_NlocalLocked)
                {
                    continue;
                }
                localApp = new InvVolumeApp();
                reqApp = app;
                unlockInvoice = this.m_taxCard.NInvGetUnlockInvoice(reqApp.InvType);
                if (0 != this.m_taxCard.RetCode)
                {
                    MessageManager.ShowMsgBox(this.m_taxCard.ErrCode);
                    return;
                }
                // An empty buffer means the card holds no unconfirmed volume of this type.
                isEmpty = InvoiceHelper.IsEmptyBuffer(unlockInvoice.Buffer);
                if (isEmpty)
                {
                    isRepeat = false;
                }
                else
                {
                    localApp.InvType = Convert.ToByte(unlockInvoice.Kind);
                    localApp.TypeCode = unlockInvoice.TypeCode;
                    localApp.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
                    localApp.Number = Convert.ToUInt16(unlockInvoice.Count);
                    // When DownloadCommon.CheckRepeat finds that the request matches the local
                    // volume, the request element is dropped below and only the local volume is
                    // sent.
                    isRepeat = DownloadCommon.CheckRepeat(localApp, reqApp);
                }
                if (isRepeat)
                {
                    reqApp = null;
                }
                // With no local volume, FpMonthReq is left out and only the request is sent.
                if (isEmpty)
                {
                    localApp = null;
                }
                responseMsg = string.Empty;
                // reqApp fills the FpyzlMonthReq slot of CreateXML and localApp fills the
                // FpMonthReq slot. For example, a new request with an empty card buffer sends only
                // FpyzlMonthReq, and a request equal to the local volume sends only FpMonthReq.
                result = HttpsSender.SendMsg("/FpMonth", this.CreateXML(reqApp, localApp, Convert.ToBase64String(unlockInvoice.Buffer), true), ref responseMsg);
                if (0 != result)
                {
                    MessageManager.ShowMsgBox(responseMsg);
                    return;
                }
                document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(responseMsg);
                if (this.m_IsSaveRevFile)
                {
                    document.Save(this.m_strDownloadFilePath + @"\revFpcx.xml");
                }
                this.DealHttpResponse(document);
                // Any lock set by this reply ends the loop before the follow-up step.
                if (this.m_PlusLocked || this.m_NlocalLocked)
                {
                    break;
                }
                // A follow-up is sent when the request was new and either this is the last item or
                // the next item is in a different family. For example, in a one-item list counter
                // is 1, which equals the count, so the follow-up always runs when the request was
                // not a repeat.
                if (!isRepeat && ((counter == reqList.Count) || ((counter != reqList.Count) && !this.IsInvTypeErrFpcx(reqList[counter - 1].InvType, reqList[counter].InvType))))
                {
                    // The card is read again so the follow-up carries the volume the card now
                    // holds for this type, sent alone as FpMonthReq.
                    unlockInvoice = this.m_taxCard.NInvGetUnlockInvoice(reqApp.InvType);
                    if (0 != this.m_taxCard.RetCode)
                    {
                        MessageManager.ShowMsgBox(this.m_taxCard.ErrCode);
                        return;
                    }
                    localApp = new InvVolumeApp
                    {
                        InvType = Convert.ToByte(unlockInvoice.Kind),
                        TypeCode = unlockInvoice.TypeCode,
                        HeadCode = Convert.ToUInt32(unlockInvoice.Number),
                        Number = Convert.ToUInt16(unlockInvoice.Count)
                    };
                    result = HttpsSender.SendMsg("/FpMonth", this.CreateXML(null, localApp, Convert.ToBase64String(unlockInvoice.Buffer), true), ref responseMsg);
                    if (0 != result)
                    {
                        MessageManager.ShowMsgBox(responseMsg);
                        return;
                    }
                    document2 = new XmlDocument();
                    document2.XmlResolver = null;
                    document2.LoadXml(responseMsg);
                    if (this.m_IsSaveRevFile)
                    {
                        document2.Save(this.m_strDownloadFilePath + @"\revFpcx2.xml");
                    }
                    this.DealHttpResponse(document2);
                    // Here the loop stops only when both families are locked; a single lock lets
                    // it go on to items of the other family.
                    if (this.m_PlusLocked && this.m_NlocalLocked)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole download for one request. param must hold at least four values: invoice
        /// type, type code, head code and count, each parsed from its ToString text. A missing
        /// entry or text that cannot be parsed throws, and a count above the UInt16 range throws
        /// OverflowException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunCommond(object[] param)
        {
            // Error and lock state is reset so that an earlier run on this instance cannot block
            // this one. m_errorCode and m_errorMsg keep their old values, but they are only read
            // while m_isError is true.
            bool isLocked = false;
            this.m_isError = false;
            this.m_PlusLocked = false;
            this.m_NlocalLocked = false;
            this.m_NeedExit = false;

            // For the card kinds tested here, the card-wide IsLockReached flag decides the lock.
            if (this.m_taxCard.QYLX.ISPTFP || this.m_taxCard.QYLX.ISZYFP)
            {
                if (1 == this.m_taxCard.StateInfo.IsLockReached)
                {
                    isLocked = true;
                }
            }

            // For these kinds, any lockable invoice type whose IsLockTime equals 1 locks the whole
            // run.
            if (this.m_taxCard.QYLX.ISHY || this.m_taxCard.QYLX.ISJDC || this.m_taxCard.QYLX.ISPTFPDZ || this.m_taxCard.QYLX.ISPTFPJSP)
            {
                for (int i = 0; i < this.m_taxCard.StateInfo.InvTypeInfo.Count; i++)
                {
                    if (InvoiceHelper.IsLockableInvType(this.m_taxCard.StateInfo.InvTypeInfo[i].InvType))
                    {
                        if (1 == this.m_taxCard.StateInfo.InvTypeInfo[i].IsLockTime)
                        {
                            isLocked = true;
                        }
                    }
                }
            }
            // A lock stops the run before any server contact and is reported with the fixed code
            // 1000001.
            if (isLocked)
            {
                this.m_isError = true;
                this.m_errorCode = "1000001";
                this.m_errorMsg = "逾期未上报发票开票额度，已被停止开票，相关使用用户需联系主管税务机关。";
                return;
            }
            if (this.m_isError)
            {
                return;
            }
            // Unconfirmed volumes already on the card are dealt with before the new request. An
            // error recorded from their replies ends the run.
            if (!this.IsNeedExitFpcx())
            {
                byte fpType = Convert.ToByte(param[0].ToString());
                this.FpcxByType(fpType);
                if (this.m_isError)
                {
                    return;
                }
            }
            List<InvVolumeApp> reqList = new List<InvVolumeApp>();
            // The caller's request is always sent as a one-item list, built from the first four
            // entries of param.
            InvVolumeApp item = new InvVolumeApp
            {
                InvType = Convert.ToByte(param[0].ToString()),
                TypeCode = param[1].ToString(),
                HeadCode = Convert.ToUInt32(param[2].ToString()),
                Number = Convert.ToUInt16(param[3].ToString())
            };
            reqList.Add(item);
            this.FpcxByTypeArrary(reqList);
        }
    }
}
