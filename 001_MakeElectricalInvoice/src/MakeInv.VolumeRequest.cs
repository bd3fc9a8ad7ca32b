/*
 * Runs one invoice-volume request against the tax card and returns a result code, a message and
 * data through out parameters. It first rejects drivers older than a threshold and cards with a
 * reached lock. It then asks for volumes with SendVolumeQuery and, for each volume, reads the
 * card's unlock record for that invoice type and posts both to an HTTPS service. Each reply goes
 * to ParseInvoiceVolumesXml, and the loop reads the shared fields invVolumes, hasInvoiceVolumes,
 * hasTypeCode, hasTaxCardError, errorCode and errorMessage afterwards. The collected invVolumes
 * become a Base64-encoded XML list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core.Https;

namespace MakeElectricalInvoice
{
	public partial class MakeInv : IMakeInv
	{
		/// <summary>
		/// Every exit path assigns all three outputs; early failures leave returnData empty and put
		/// a code from GetMessageInfo's lookup into returnMessage.
		/// </summary>
		private void BuildInvoiceRequest(string requestData, out string returnCode, out string returnMessage, out string returnData)
		{
			// Default code, kept only if no later branch overwrites it, for example when the loop
			// processes nothing and errorCode is empty.
			returnCode = ResourceStrings.TextEntries.Ushn1vyok(6932);
			returnMessage = "";
			returnData = "";
			string driverVersion = ((TaxStateInfo)GetStateInfo(taxCard)).DriverVersion;
			// Takes two pieces of the driver version, two characters from index 7 and six from
			// index 10, and joins them so they can be compared as one text against the thresholds
			// below.
			string versionText = (string)ConcatStrings(GetSubstring(driverVersion, 7, 2), GetSubstring(driverVersion, 10, 6));
			bool isLocked = false;
			bool isVersionSupported = true;
			LogInfo(logger, ConcatStrings(ResourceStrings.TextEntries.Ushn1vyok(7596), versionText));
			// The minimum version depends on the card: one threshold when the soft version matches
			// a given text, another when the machine number is 0, and a third otherwise. A result
			// below zero means the driver is too old.
			if (AreStringsEqual(GetSoftVersion(taxCard), ResourceStrings.TextEntries.Ushn1vyok(6114)))
			{
				if (CompareStrings(versionText, ResourceStrings.TextEntries.Ushn1vyok(7634)) < 0)
				{
					isVersionSupported = false;
				}
			}
			else if (GetMachineNumber(taxCard) == 0)
			{
				if (CompareStrings(versionText, ResourceStrings.TextEntries.Ushn1vyok(7654)) < 0)
				{
					isVersionSupported = false;
				}
			}
			else if (CompareStrings(versionText, ResourceStrings.TextEntries.Ushn1vyok(7674)) < 0)
			{
				isVersionSupported = false;
			}
			if (!isVersionSupported)
			{
				returnCode = ResourceStrings.TextEntries.Ushn1vyok(7694);
				returnMessage = (string)GetMessageInfo(returnCode);
				return;
			}
			// A lock from either of two sources blocks the request. The first is the card-wide
			// IsLockReached flag, which counts only for the first two kinds of enterprise flag.
			if ((((SQXXLIST)GetQylx(taxCard)).ISPTFP || ((SQXXLIST)GetQylx(taxCard)).ISZYFP) && ((TaxStateInfo)GetStateInfo(taxCard)).IsLockReached == 1)
			{
				isLocked = true;
			}
			// The second source covers the other enterprise flags: any invoice type that passes
			// CheckToolRuleFifteen and has IsLockTime of 1 sets the lock. The loop does not stop
			// at the first hit, but one hit is enough.
			if (((SQXXLIST)GetQylx(taxCard)).ISHY || ((SQXXLIST)GetQylx(taxCard)).ISJDC || ((SQXXLIST)GetQylx(taxCard)).ISPTFPJSP || ((SQXXLIST)GetQylx(taxCard)).ISPTFPDZ)
			{
				for (int index = 0; index < GetInvTypeCount(((TaxStateInfo)GetStateInfo(taxCard)).InvTypeInfo); index++)
				{
					if (CheckToolRuleFifteen(((TaxStateInfo)GetStateInfo(taxCard)).InvTypeInfo[index].InvType) && ((TaxStateInfo)GetStateInfo(taxCard)).InvTypeInfo[index].IsLockTime == 1)
					{
						isLocked = true;
					}
				}
			}
			if (isLocked)
			{
				returnCode = ResourceStrings.TextEntries.Ushn1vyok(7718);
				returnMessage = (string)GetMessageInfo(returnCode);
				return;
			}
			// These fields are reset before every request because the loop below decides when to
			// stop by reading them after each ParseInvoiceVolumesXml call.
			invTypeCodes = new List<int>();
			invVolumes = new List<InvVolumeApp>();
			hasInvoiceVolumes = false;
			hasTypeCode = false;
			hasTaxCardError = false;
			string responseXml;
			string queryMessage;
			// A nonzero query result is passed back as the code, with the response text as the
			// message.
			int queryResult = SendVolumeQuery(requestData, out responseXml, out queryMessage);
			if (queryResult != 0)
			{
				returnCode = queryResult.ToString();
				returnMessage = responseXml;
				returnData = "";
				return;
			}
			LogDebug(logger, ConcatStrings(ResourceStrings.TextEntries.Ushn1vyok(7742), responseXml));
			XmlDocument responseDoc = new XmlDocument();
			LoadXmlString(responseDoc, responseXml);
			InvVolumeApp firstVolume;
			InvVolumeApp secondVolume;
			List<InvVolumeApp> volumes = ParseVolumes(responseDoc, out firstVolume, out secondVolume);
			LogDebug(logger, ConcatTwo(ResourceStrings.TextEntries.Ushn1vyok(7784), GetVolumeAppCount(volumes)));
			// The ordering is the two separately returned volumes first, then the sorted rest. For
			// example, sorted [A, B] with first F and second S becomes [F, S, A, B], because S is
			// inserted at the front before F.
			volumes.Sort(new Comparison<InvVolumeApp>(CompareInvVolumeApp));
			if (secondVolume != null)
			{
				volumes.Insert(0, secondVolume);
			}
			if (firstVolume != null)
			{
				volumes.Insert(0, firstVolume);
			}
			LogDebug(logger, ConcatTwo(ResourceStrings.TextEntries.Ushn1vyok(7834), GetVolumeAppCount(volumes)));
			// After the increment, position is the 1-based index of the current volume, so
			// volumes[position] is the next volume and volumes[position - 1] is the current one.
			int position = 0;
			foreach (InvVolumeApp current in volumes)
			{
				// Checked at the start of each pass so that a card error ends the loop before any
				// more reports are sent.
				if (hasTaxCardError)
				{
					break;
				}
				position++;
				if (CheckToolRuleFourteen(current.InvType) && hasInvoiceVolumes)
				{
					continue;
				}
				if (CheckToolRuleFifteen(current.InvType) && hasTypeCode)
				{
					continue;
				}
				InvVolumeApp lockedVolume = new InvVolumeApp();
				InvVolumeApp currentVolume = current;
				// A card error for one type records its code and message and moves to the next
				// volume, so a later success or failure overwrites it.
				UnlockInvoice unlockInvoice = (UnlockInvoice)GetUnlockInvoice(taxCard, currentVolume.InvType);
				if (GetCardRetCode(taxCard) != 0)
				{
					LogDebug(logger, ConcatFour(ResourceStrings.TextEntries.Ushn1vyok(7882), driverVersion, ResourceStrings.TextEntries.Ushn1vyok(7906), GetErrCode(taxCard)));
					returnCode = (string)GetErrCode(taxCard);
					returnMessage = (string)GetMessageInfo(returnCode);
					continue;
				}
				bool isSame;
				// An erased buffer means there is no locked record to report. Otherwise the locked
				// volume is built from the record, and when it matches the current volume, only
				// the locked one is sent.
				bool isErased = IsBufferErased(unlockInvoice.Buffer);
				if (isErased)
				{
					isSame = false;
				}
				else
				{
					lockedVolume.InvType = IntToByte(GetUnlockInvoiceKind(unlockInvoice));
					lockedVolume.TypeCode = (string)GetUnlockInvoiceTypeCode(unlockInvoice);
					lockedVolume.HeadCode = ParseUInt(GetUnlockInvoiceNumber(unlockInvoice));
					lockedVolume.Number = IntToUShort(GetUnlockInvoiceCount(unlockInvoice));
					isSame = IsSameVolume(lockedVolume, currentVolume);
				}
				if (isSame)
				{
					currentVolume = null;
				}
				if (isErased)
				{
					lockedVolume = null;
				}
				string serverReply = string.Empty;
				string serviceName = ResourceStrings.TextEntries.Ushn1vyok(7936);
				// A 12-character tax code starting with either of two prefixes is sent to a
				// different service name.
				if (GetStringLength(GetTaxCode(taxCard)) == 12 && (StartsWithText(GetTaxCode(taxCard), ResourceStrings.TextEntries.Ushn1vyok(7948)) || StartsWithText(GetTaxCode(taxCard), ResourceStrings.TextEntries.Ushn1vyok(7956))))
				{
					serviceName = ResourceStrings.TextEntries.Ushn1vyok(7964);
				}
				string requestBody = BuildVolumeXml(currentVolume, lockedVolume, (string)ToBase64String(unlockInvoice.Buffer));
				int sendResult = HttpsSender.SendMsg(serviceName, requestBody, ref serverReply);
				if (sendResult != 0)
				{
					object[] logParts = new object[5];
					logParts[0] = ResourceStrings.TextEntries.Ushn1vyok(7882);
					logParts[1] = driverVersion;
					logParts[2] = ResourceStrings.TextEntries.Ushn1vyok(7976);
					logParts[3] = sendResult;
					logParts[4] = serverReply;
					LogError(logger, ConcatObjects(logParts));
					returnCode = sendResult.ToString();
					returnMessage = serverReply;
					continue;
				}
				// The raw reply is kept as returnData, so a later failed pass still leaves the
				// last good reply here.
				returnData = serverReply;
				XmlDocument replyDoc = new XmlDocument();
				LoadXmlString(replyDoc, serverReply);
				ParseInvoiceVolumesXml(replyDoc);
				// Once both flags are set, the loop ends and the stored config values become the
				// code and message.
				if (hasInvoiceVolumes && hasTypeCode)
				{
					returnCode = errorCode;
					returnMessage = errorMessage;
					returnData = (string)GetInnerXml(replyDoc);
					break;
				}
				// Decides whether a second report, of only the locked record, is skipped. It is
				// skipped for a matched volume and when the next volume's type is compatible. It
				// is always sent after the last volume, where there is no next volume to compare
				// with.
				bool isCompatible;
				if (isSame)
				{
					isCompatible = true;
				}
				else if (position == GetVolumeAppCount(volumes))
				{
					isCompatible = false;
				}
				else
				{
					isCompatible = AreCodesCompatible(volumes[position - 1].InvType, volumes[position].InvType);
				}
				if (isCompatible)
				{
					continue;
				}
				// currentVolume is never null here, because a matched volume set isCompatible to
				// true and continued above. The record is read again because it may have changed
				// after the first report.
				unlockInvoice = (UnlockInvoice)GetUnlockInvoice(taxCard, currentVolume.InvType);
				if (GetCardRetCode(taxCard) != 0)
				{
					LogInfo(logger, ConcatFour(ResourceStrings.TextEntries.Ushn1vyok(7882), driverVersion, ResourceStrings.TextEntries.Ushn1vyok(7906), GetErrCode(taxCard)));
					returnCode = (string)GetErrCode(taxCard);
					returnMessage = (string)GetMessageInfo(returnCode);
					continue;
				}
				if (IsBufferErased(unlockInvoice.Buffer))
				{
					continue;
				}
				lockedVolume = new InvVolumeApp();
				lockedVolume.InvType = IntToByte(GetUnlockInvoiceKind(unlockInvoice));
				lockedVolume.TypeCode = (string)GetUnlockInvoiceTypeCode(unlockInvoice);
				lockedVolume.HeadCode = ParseUInt(GetUnlockInvoiceNumber(unlockInvoice));
				lockedVolume.Number = IntToUShort(GetUnlockInvoiceCount(unlockInvoice));
				// Only the locked volume is sent, with null in place of the current volume.
				sendResult = HttpsSender.SendMsg(serviceName, BuildVolumeXml(null, lockedVolume, (string)ToBase64String(unlockInvoice.Buffer)), ref serverReply);
				if (sendResult != 0)
				{
					object[] errorParts = new object[5];
					errorParts[0] = ResourceStrings.TextEntries.Ushn1vyok(7882);
					errorParts[1] = driverVersion;
					errorParts[2] = ResourceStrings.TextEntries.Ushn1vyok(8004);
					errorParts[3] = sendResult;
					errorParts[4] = serverReply;
					LogError(logger, ConcatObjects(errorParts));
					returnCode = sendResult.ToString();
					returnMessage = serverReply;
					continue;
				}
				XmlDocument nextReplyDoc = new XmlDocument();
				LoadXmlString(nextReplyDoc, serverReply);
				ParseInvoiceVolumesXml(nextReplyDoc);
				if (hasInvoiceVolumes && hasTypeCode)
				{
					returnCode = errorCode;
					returnMessage = errorMessage;
					break;
				}
			}
			// Any collected volume counts as success, even if errors were recorded for other
			// volumes during the loop.
			if (GetVolumeAppCount(invVolumes) > 0)
			{
				returnCode = ResourceStrings.TextEntries.Ushn1vyok(2386);
				returnMessage = "";
				XmlDocument outputDoc = new XmlDocument();
				XmlDeclaration declaration = (XmlDeclaration)CreateXmlDeclaration2(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(4470), null);
				AppendXmlChild(outputDoc, declaration);
				XmlElement rootElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(2778));
				SetXmlAttribute(rootElement, ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(2952));
				SetXmlAttribute(rootElement, ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(2964));
				AppendXmlChild(outputDoc, rootElement);
				XmlElement bodyElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(2976));
				SetXmlAttribute(bodyElement, ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(2976));
				AppendXmlChild(rootElement, bodyElement);
				XmlElement listElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(8032));
				AppendXmlChild(bodyElement, listElement);
				for (int index = 0; index < GetVolumeAppCount(invVolumes); index++)
				{
					XmlElement itemElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(8044));
					AppendXmlChild(listElement, itemElement);
					XmlElement typeElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(4316));
					SetInnerText(typeElement, invVolumes[index].TypeCode);
					AppendXmlChild(itemElement, typeElement);
					XmlElement startElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(8054));
					// The same format text is used for the start number and the end number.
					SetInnerText(startElement, invVolumes[index].HeadCode.ToString(ResourceStrings.TextEntries.Ushn1vyok(8068)));
					AppendXmlChild(itemElement, startElement);
					// The end number is HeadCode plus Number minus one in uint arithmetic; for example,
					// HeadCode 1000 with Number 50 gives 1049.
					uint endNumber = invVolumes[index].HeadCode + invVolumes[index].Number - 1;
					XmlElement endElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(8088));
					SetInnerText(endElement, endNumber.ToString(ResourceStrings.TextEntries.Ushn1vyok(8068)));
					AppendXmlChild(itemElement, endElement);
					XmlElement countElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(8102));
					SetInnerText(countElement, invVolumes[index].Number.ToString());
					AppendXmlChild(itemElement, countElement);
					AppendXmlChild(listElement, itemElement);
				}
				XmlElement codeElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(2906));
				SetInnerText(codeElement, ResourceStrings.TextEntries.Ushn1vyok(2386));
				AppendXmlChild(bodyElement, codeElement);
				XmlElement messageElement = (XmlElement)CreateXmlElement(outputDoc, ResourceStrings.TextEntries.Ushn1vyok(2930));
				AppendXmlChild(bodyElement, messageElement);
				// The whole document, declaration included, is turned into bytes by GetToolBytes
				// and returned as Base64.
				returnData = (string)ToBase64String(GetToolBytes(GetInnerXml(outputDoc).ToString()));
				LogDebug(logger, ResourceStrings.TextEntries.Ushn1vyok(8114));
				return;
			}
			// With no volumes, an empty errorCode leaves whatever code and message were last
			// set, either the default or the last recorded error.
			LogDebug(logger, ConcatStrings(ResourceStrings.TextEntries.Ushn1vyok(8138), errorMessage));
			if (IsNullOrEmptyString(errorCode))
			{
				return;
			}
			returnCode = errorCode;
			returnMessage = errorMessage;
		}
	}
}
