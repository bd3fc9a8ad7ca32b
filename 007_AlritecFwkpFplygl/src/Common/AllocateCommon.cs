/*
 * The exchanges with the service centre about extension machines. AllocateOneVolume and
 * ReturnOneVolume send a volume waiting on the card (allotted to or by this card, returned by an
 * extension machine) with the card's identity (WebInterface.CreateReturnInput) and write the
 * centre's answer, the Base64 data of /business/body/FPXXBB_JM, back to the card. Each returns
 * true when the card took the answer; on false, isCardError tells whether msg is the card's error
 * code or the centre's (or the sender's) text. The other members build the query requests (a
 * business/body document with the card's tax code) and read the allocation records.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Fwkp.Fplygl.Interface;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Common
{
    public static class AllocateCommon
    {
        /// <summary>Sends the allotted volume and writes the centre's confirmation to the card.</summary>
        public static bool AllocateOneVolume(UnlockInvoice volume, out bool isCardError, out string msg)
        {
            XmlDocument reply = Send(WebService1Definition.ALLOCATE_VOLUME, volume, out msg);
            isCardError = false;
            if (reply == null)
            {
                return false;
            }
            if (!"0000".Equals(reply.SelectSingleNode("/business/returncode")?.InnerText))
            {
                msg = reply.SelectSingleNode("/business/returninfo")?.InnerText ?? string.Empty;
                return false;
            }
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            byte[] confirm = Convert.FromBase64String(reply.SelectSingleNode("/business/body/FPXXBB_JM").InnerText);
            taxCard.NInvWirteConfirmResult(volume.Kind, confirm, confirm.Length);
            if (0 != taxCard.RetCode)
            {
                isCardError = true;
                msg = taxCard.ErrCode;
                return false;
            }
            return true;
        }

        /// <summary>Sends the returned volume and writes the centre's answer to the card (WebInterface.ParseReturnOutput).</summary>
        public static bool ReturnOneVolume(UnlockInvoice volume, out bool isCardError, out string msg)
        {
            XmlDocument reply = Send(WebService1Definition.RETURN_VOLUME, volume, out msg);
            if (reply == null)
            {
                isCardError = false;
                return false;
            }
            return WebInterface.ParseReturnOutput(reply, out isCardError, out msg);
        }

        /// <summary>
        /// The download list: the two values the caller names (the handling and the using machine
        /// of the download query, the first and last day of an extension machine's list) and the
        /// asking card's machine.
        /// </summary>
        public static string RequestListInput(string handleMachine, string userMachine)
        {
            return Request("KPJH", handleMachine, "SYJH", userMachine, "JQBH", TaxCardFactory.CreateTaxCard().Machine.ToString()).InnerXml;
        }

        /// <summary>Allocation records: machine, interface state, query state, first and last day.</summary>
        public static XmlDocument CreateAllocateQueryInput(List<string> param)
        {
            return Request("SBBH", param[0], "JKZT", param[1], "XQZT", param[2], "QSRQ", param[3], "JZRQ", param[4]);
        }

        /// <summary>Reclaimable volumes: first and last day, invoice kind, whose volumes, machine.</summary>
        public static XmlDocument CreateReturnListInput(List<string> param)
        {
            return Request("QSRQ", param[0], "JZRQ", param[1], "FPZL", param[2], "CXLX", param[3], "SBBH", param[4]);
        }

        /// <summary>The records of /business/body/record; false with the centre's text when it refused.</summary>
        public static bool ParseAllocateQueryOutput(XmlDocument doc, out string msg, out List<WebExtensionStatusInfo> records)
        {
            records = new List<WebExtensionStatusInfo>();
            if (!"0000".Equals(doc.SelectSingleNode("/business/returncode")?.InnerText))
            {
                msg = doc.SelectSingleNode("/business/returninfo")?.InnerText ?? string.Empty;
                return false;
            }
            foreach (XmlElement record in doc.SelectNodes("/business/body/record"))
            {
                Func<string, string> field = name => record[name]?.InnerText ?? string.Empty;
                records.Add(new WebExtensionStatusInfo
                {
                    machineNum = field("machineNum"),
                    typeName = field("typeName"),
                    typeCode = field("typeCode"),
                    startNum = field("startNum"),
                    endNum = field("endNum"),
                    count = field("count"),
                    buyDate = field("buyDate"),
                    allocStatus = field("allocStatus")
                });
            }
            msg = string.Empty;
            return true;
        }

        /// <summary>Posts the volume; the reply, or null with the reason in msg.</summary>
        private static XmlDocument Send(string url, UnlockInvoice volume, out string msg)
        {
            msg = string.Empty;
            if (InvoiceHelper.IsBufferEmpty(volume.Buffer))
            {
                msg = "没有待处理的发票卷！";
                return null;
            }
            XmlDocument request = WebInterface.CreateReturnInput(volume);
            string reply = string.Empty;
            if (request == null || 0 != HttpsSender.SendMsg(url, request.InnerXml, ref reply))
            {
                msg = request == null ? "发票卷信息无效！" : reply;
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(reply);
            return doc;
        }

        /// <summary>business/body with NSRSBH (the card's tax code) and the named values in order.</summary>
        private static XmlDocument Request(params string[] namesAndValues)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement body = (XmlElement)doc.AppendChild(doc.CreateElement("business")).AppendChild(doc.CreateElement("body"));
            body.AppendChild(doc.CreateElement("NSRSBH")).InnerText = TaxCardFactory.CreateTaxCard().TaxCode;
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                body.AppendChild(doc.CreateElement(namesAndValues[i])).InnerText = namesAndValues[i + 1];
            }
            return doc;
        }
    }
}
