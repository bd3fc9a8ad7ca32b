/*
 * Builds the card-side data for invoicing. One part lists which invoice type codes the card's
 * licence allows, and another checks whether two type codes fall in the same group. The last part
 * serialises the card identity, up to two invoice volumes and the authorisation bytes into one XML
 * request string. Every card value is read fresh from this.taxCard on each call, so the output
 * reflects the card state at that moment.
 */
using System;
using System.Xml;
using Alritec.FTaxBase;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        /// <summary>
        /// Reads the licence flags through GetQylx once per flag and appends a code for each flag
        /// that is set, in this fixed order: 0, 2, 11, 12, 51, 41. Nothing here clears invTypeCodes
        /// first, so the codes are always added to whatever the collection already holds.
        /// </summary>
        private void CollectInvoiceTypeCodes()
        {
            if (((SQXXLIST)GetQylx(this.taxCard)).ISZYFP)
            {
                this.invTypeCodes.Add(0);
            }
            if (((SQXXLIST)GetQylx(this.taxCard)).ISPTFP)
            {
                this.invTypeCodes.Add(2);
            }
            if (((SQXXLIST)GetQylx(this.taxCard)).ISHY)
            {
                this.invTypeCodes.Add(11);
            }
            if (((SQXXLIST)GetQylx(this.taxCard)).ISJDC)
            {
                this.invTypeCodes.Add(12);
            }
            if (((SQXXLIST)GetQylx(this.taxCard)).ISPTFPDZ)
            {
                this.invTypeCodes.Add(51);
            }
            if (((SQXXLIST)GetQylx(this.taxCard)).ISPTFPJSP)
            {
                this.invTypeCodes.Add(41);
            }
        }

        /// <summary>
        /// The first code alone picks the group. If it passes rule fourteen, only rule fourteen is
        /// applied to the second code. If it fails both rules, the result is false even when the
        /// second code would pass one of them.
        /// </summary>
        private bool AreCodesCompatible(int firstCode, int secondCode)
        {
            bool result;
            if (CheckToolRuleFourteen(firstCode))
            {
                result = CheckToolRuleFourteen(secondCode);
            }
            else if (CheckToolRuleFifteen(firstCode))
            {
                result = CheckToolRuleFifteen(secondCode);
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Writes each byte as a three-digit decimal with leading zeros, so {7, 200} becomes
        /// "007200". The output length is always three times the byte count, and an empty array
        /// gives an empty string.
        /// </summary>
        private string BytesToDecimalString(byte[] data)
        {
            string text = string.Empty;
            byte[] array = data;
            for (int i = 0; i < array.Length; i++)
            {
                byte b = array[i];
                text += b.ToString().PadLeft(3, '0');
            }
            return text;
        }

        private string BuildVolumeXml(InvVolumeApp currentVolume, InvVolumeApp nextVolume, string remark)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            xmlDocument.PreserveWhitespace = false;
            xmlDocument.AppendChild(newChild);
            // The request is nested as root, then one head element, and every field below is added
            // to that head element.
            XmlElement rootElement = xmlDocument.CreateElement("REQUEST_COMMON_FPKJ");
            xmlDocument.AppendChild(rootElement);
            XmlElement headElement = xmlDocument.CreateElement("COMMON_FPKJ_FPT");
            rootElement.AppendChild(headElement);

            XmlElement taxCodeElement = xmlDocument.CreateElement("NSRSBH");
            string taxCode = Convert.ToString(GetTaxCode(this.taxCard));
            // The tax code is written as read, a twelve-character one with either prefix
            // included.
            if (taxCode.Length == 12
                && (taxCode.StartsWith(ResourceStrings.TextEntries.Ushn1vyok(7948))
                    || taxCode.StartsWith(ResourceStrings.TextEntries.Ushn1vyok(7956))))
            {
                taxCodeElement.InnerText = taxCode;
            }
            else
            {
                taxCodeElement.InnerText = taxCode;
            }
            headElement.AppendChild(taxCodeElement);

            XmlElement hashElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8810));
            // The hash bytes are sent as padded decimal digits rather than Base64, so a receiver
            // splits the text into three-digit groups.
            hashElement.InnerText = this.BytesToDecimalString((byte[])Get9BitHashTaxCode2(this.taxCard));
            headElement.AppendChild(hashElement);

            XmlElement compressElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8822));
            compressElement.InnerText = Convert.ToString(GetCompressCode(this.taxCard));
            headElement.AppendChild(compressElement);

            XmlElement regionElement = xmlDocument.CreateElement("SZDQ");
            regionElement.InnerText = Convert.ToString(GetRegionCode(this.taxCard));
            headElement.AppendChild(regionElement);

            XmlElement machineElement = xmlDocument.CreateElement("KPJH");
            // The machine number is an int, so this field is always a plain decimal number.
            int machineNumber = GetMachineNumber(this.taxCard);
            machineElement.InnerText = machineNumber.ToString();
            headElement.AppendChild(machineElement);

            XmlElement controlElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8390));
            controlElement.InnerText = Convert.ToString(GetInvControlNum2(this.taxCard));
            headElement.AppendChild(controlElement);

            XmlElement versionElement = xmlDocument.CreateElement("XXBBH");
            versionElement.InnerText = ((TaxStateInfo)GetStateInfo(this.taxCard)).DriverVersion;
            headElement.AppendChild(versionElement);

            // The next-volume block is appended before the current-volume block, so when both
            // volumes are given it comes first in the head element. Either block is left out when
            // its volume is null, and with both null the head carries only the card fields.
            if (null != nextVolume)
            {
                XmlElement nextElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8846));
                headElement.AppendChild(nextElement);

                XmlElement invTypeElement = xmlDocument.CreateElement("FPLXDM");
                invTypeElement.InnerText = nextVolume.InvType.ToString();
                nextElement.AppendChild(invTypeElement);

                XmlElement typeCodeElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8414));
                typeCodeElement.InnerText = Convert.ToString(nextVolume.TypeCode);
                nextElement.AppendChild(typeCodeElement);

                XmlElement headCodeElement = xmlDocument.CreateElement("FPDM");
                headCodeElement.InnerText = nextVolume.HeadCode.ToString();
                nextElement.AppendChild(headCodeElement);

                XmlElement numberElement = xmlDocument.CreateElement("FPHM");
                numberElement.InnerText = nextVolume.Number.ToString();
                nextElement.AppendChild(numberElement);

                XmlElement remarkElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8858));
                // The remark is written only in the next-volume block, so it is dropped when
                // nextVolume is null.
                remarkElement.InnerText = remark;
                nextElement.AppendChild(remarkElement);
            }

            if (null != currentVolume)
            {
                XmlElement currentElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8870));
                headElement.AppendChild(currentElement);

                XmlElement invTypeElement = xmlDocument.CreateElement("FPLXDM");
                invTypeElement.InnerText = currentVolume.InvType.ToString();
                currentElement.AppendChild(invTypeElement);

                XmlElement typeCodeElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8414));
                typeCodeElement.InnerText = Convert.ToString(currentVolume.TypeCode);
                currentElement.AppendChild(typeCodeElement);

                XmlElement headCodeElement = xmlDocument.CreateElement("FPDM");
                headCodeElement.InnerText = currentVolume.HeadCode.ToString();
                currentElement.AppendChild(headCodeElement);

                XmlElement numberElement = xmlDocument.CreateElement("FPHM");
                numberElement.InnerText = currentVolume.Number.ToString();
                currentElement.AppendChild(numberElement);

                // The authorisation is read only when a current volume is given. It is the only
                // field in this request encoded as Base64.
                byte[] authorization = (byte[])GetInvAuthorization(this.taxCard);
                XmlElement authorizationElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(8882));
                authorizationElement.InnerText = Convert.ToBase64String(authorization);
                currentElement.AppendChild(authorizationElement);
            }

            xmlDocument.PreserveWhitespace = true;
            // InnerXml returns the whole document as a string, including the XML declaration added
            // at the top.
            return xmlDocument.InnerXml;
        }
    }
}
