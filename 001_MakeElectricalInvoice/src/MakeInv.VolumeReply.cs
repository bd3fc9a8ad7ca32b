/*
 * Reads an XML reply about invoice volumes and loads the volume data it carries onto the tax card
 * held in taxCard. The reply's status is checked first. After that, an unlock section is
 * Base64-decoded and written with WriteInvData, and a read section is Base64-decoded and passed to
 * ReadInvData. On failure, errorCode and errorMessage receive the card's error code and the
 * message for it, and the flags set depend on the invoice kind. DecodeText turns Base64 into text
 * in an encoding named in the resource table, and returns its input unchanged if that fails.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Alritec.FTaxBase;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseInvoiceVolumesXml(XmlDocument Doc)
        {
            XmlNode statusNode = Doc.SelectSingleNode(ResourceStrings.TextEntries.GetString(8614));
            XmlNode messageNode = Doc.SelectSingleNode(ResourceStrings.TextEntries.GetString(8630));
            // Any status other than the expected value is a failure. The volumes node is emptied,
            // both flags are set, the reply's status goes into errorCode and its message into
            // errorMessage, and nothing reaches the card.
            if (statusNode.InnerText != ResourceStrings.TextEntries.GetString(2386))
            {
                this.logger.Error(string.Concat(ResourceStrings.TextEntries.GetString(9010), statusNode.InnerText, messageNode.InnerText));
                XmlNode clearNode = Doc.SelectSingleNode(ResourceStrings.TextEntries.GetString(8646));
                clearNode.RemoveAll();
                this.hasInvoiceVolumes = true;
                this.hasTypeCode = true;
                this.errorCode = statusNode.InnerText;
                this.errorMessage = messageNode.InnerText;
                return;
            }

            XmlNode volumesNode = Doc.SelectSingleNode(ResourceStrings.TextEntries.GetString(8646));
            XmlNodeList volumeNodes = volumesNode.ChildNodes;
            // Each flag records whether its section appeared. Each string keeps the last matching
            // child's text, so a repeated child overwrites an earlier one, and a missing child
            // leaves the string empty.
            bool hasUnlockSection = false;
            bool hasReadSection = false;
            string unlockKind = string.Empty;
            string readKind = string.Empty;
            string unlockData = string.Empty;
            string readData = string.Empty;

            foreach (XmlNode node in volumeNodes)
            {
                // Every child is cast to XmlElement, so the volumes node is expected to hold only
                // element nodes.
                XmlElement element = (XmlElement)node;
                if (element.Name == ResourceStrings.TextEntries.GetString(8846))
                {
                    hasUnlockSection = true;
                    foreach (XmlNode child in element.ChildNodes)
                    {
                        if (child.Name == ResourceStrings.TextEntries.GetString(4626))
                        {
                            unlockKind = child.InnerText;
                        }
                        else if (child.Name == ResourceStrings.TextEntries.GetString(8894))
                        {
                            unlockData = child.InnerText;
                        }
                    }
                    // A node matches at most one section name, so the read-section check is
                    // skipped.
                    continue;
                }
                if (element.Name == ResourceStrings.TextEntries.GetString(8870))
                {
                    hasReadSection = true;
                    foreach (XmlNode child in element.ChildNodes)
                    {
                        if (child.Name == ResourceStrings.TextEntries.GetString(4626))
                        {
                            readKind = child.InnerText;
                        }
                        else if (child.Name == ResourceStrings.TextEntries.GetString(8912))
                        {
                            readData = child.InnerText;
                        }
                    }
                }
            }

            int invKind;
            byte[] data;
            // The unlock section is handled before the read section, and a failed write returns
            // early, so the read section is then never handed to the card.
            if (hasUnlockSection)
            {
                InvVolumeApp volume = new InvVolumeApp();
                invKind = ParseInt(unlockKind);
                // The volume fields are filled from the unlock invoice for this kind before the
                // write, so the failure log below can show them.
                UnlockInvoice unlockInvoice = (UnlockInvoice)GetUnlockInvoice(this.taxCard, invKind);
                volume.InvType = IntToByte(GetUnlockInvoiceKind(unlockInvoice));
                volume.TypeCode = (string)GetUnlockInvoiceTypeCode(unlockInvoice);
                volume.HeadCode = ParseUInt(GetUnlockInvoiceNumber(unlockInvoice));
                volume.Number = IntToUShort(GetUnlockInvoiceCount(unlockInvoice));
                // An empty string decodes to a zero-length array. Text that is not valid Base64
                // throws FormatException, which is not caught here.
                data = Convert.FromBase64String(unlockData);
                WriteInvData(this.taxCard, invKind, data, data.Length);
                // A nonzero return code means the write failed. The card's error code becomes
                // errorCode, and the message looked up for that code becomes errorMessage.
                if (GetCardRetCode(this.taxCard) != 0)
                {
                    this.errorCode = (string)GetErrCode(this.taxCard);
                    this.errorMessage = (string)GetMessageInfo(this.errorCode);
                    this.logger.Error(string.Concat(new object[]
                    {
                        ResourceStrings.TextEntries.GetString(8926),
                        volume.InvType,
                        volume.TypeCode,
                        volume.HeadCode,
                        volume.Number
                    }));
                    // Rule fourteen is tested first. When it holds, only hasInvoiceVolumes is set
                    // and rule fifteen is not tested.
                    if (CheckToolRuleFourteen(invKind))
                    {
                        this.hasInvoiceVolumes = true;
                        return;
                    }
                    if (CheckToolRuleFifteen(invKind))
                    {
                        this.hasTypeCode = true;
                    }
                    return;
                }
                // Only volumes whose data the card accepted are recorded.
                this.invVolumes.Add(volume);
            }

            if (!hasReadSection)
            {
                return;
            }
            invKind = ParseInt(readKind);
            data = Convert.FromBase64String(readData);
            // The kind goes through IntToInt before it is passed, unlike the unlock path, which
            // passes invKind directly.
            ReadInvData(this.taxCard, ResourceStrings.TextEntries.GetString(220), data, data.Length, IntToInt(invKind));
            if (GetCardRetCode(this.taxCard) == 0)
            {
                return;
            }
            this.errorCode = (string)GetErrCode(this.taxCard);
            this.errorMessage = (string)GetMessageInfo(this.errorCode);
            // The log line includes the raw Base64 payload, so the rejected data can be seen.
            this.logger.Error(string.Concat(ResourceStrings.TextEntries.GetString(8968), GetErrCode(this.taxCard), readData));
            // Return code 9501 also sets hasTaxCardError, on top of whichever rule flag applies
            // below.
            if (GetCardRetCode(this.taxCard) == 9501)
            {
                this.hasTaxCardError = true;
            }
            if (CheckToolRuleFourteen(invKind))
            {
                this.hasInvoiceVolumes = true;
                return;
            }
            if (CheckToolRuleFifteen(invKind))
            {
                this.hasTypeCode = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string DecodeText(string text)
        {
            string result;
            try
            {
                byte[] array1 = Convert.FromBase64String(text);
                // Empty input gives a zero-length array here, so the result is an empty string
                // rather than a decode through the encoding.
                if (array1 == null || array1.Length <= 0)
                {
                    result = string.Empty;
                }
                else
                {
                    result = Encoding.GetEncoding(ResourceStrings.TextEntries.GetString(4470)).GetString(array1);
                }
            }
            catch (Exception exception1)
            {
                // Any exception, such as invalid Base64 or an unknown encoding name, is logged,
                // and the original text is returned as is. For example, "abc" is not valid Base64
                // and comes back as "abc".
                this.logger.Error(ResourceStrings.TextEntries.GetString(9052), exception1);
                result = text;
            }
            return result;
        }
    }
}
