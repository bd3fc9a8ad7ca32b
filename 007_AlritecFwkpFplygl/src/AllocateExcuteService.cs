/*
 * Moves blank invoice volumes for one allocation request and reports the result as XML. param
 * holds, in order, a machine type, an invoice type code, the target sub-machine number, and the
 * first and last invoice numbers. Once the type code passes a whitelist, the tax card takes back
 * any volume pending from the main machine. Unless that volume already starts at the requested
 * number, the card then allots the requested range to the sub-machine. The flags isftpDownMsg,
 * isValid and notExit pick the returncode, and one allocateInfor element is written for each
 * volume that AllocateCommon.AllocateOneVolume accepted.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Dao;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Fplygl;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl
{
    public sealed class AllocateExcuteService : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            // infoList and machineNumberList are filled in pairs, so index i in both lists
            // describes the same volume when the XML is written.
            List<InvVolumeApp> infoList = new List<InvVolumeApp>();
            List<int> machineNumberList = new List<int>();
            bool isftpDownMsg = false;
            bool isValid = true;
            // When notExit is set, errCode came from the card or from AllocateOneVolume and is
            // looked up in MessageManager. When it is not set, a failure is reported as 9999 with
            // errCode as the message text.
            bool notExit = false;
            string errCode = string.Empty;

            // Only the type codes 82 through 86 go on. Any other value skips all tax card calls
            // and produces a 9014 reply with no volumes.
            if (!param[1].ToString().Equals("82") && !param[1].ToString().Equals("83") &&
                !param[1].ToString().Equals("84") && !param[1].ToString().Equals("85") && !param[1].ToString().Equals("86"))
            {
                isftpDownMsg = true;
                errCode = "9014";
            }

            if (!isftpDownMsg)
            {
                // 上级机器领取发票
                UnlockInvoice ui = taxCard.NInvSearchUnlockFromMain();
                // A nonzero RetCode clears isValid, which also skips the sub-machine step below.
                if (taxCard.RetCode != 0)
                {
                    isValid = false;
                    notExit = true;
                    errCode = taxCard.ErrCode;
                }
                else
                {
                    // An empty buffer means nothing is pending from the main machine. startNumber
                    // then stays empty and can never match the eight-digit string built below, so
                    // the sub-machine step still runs.
                    bool isNullVolume = InvoiceHelper.IsNullOrEmpty(ui.Buffer);
                    string startNumber = "";
                    if (!isNullVolume)
                    {
                        // Padding to eight digits puts the number in the same form as the
                        // comparison below, e.g. 1234 becomes 00001234.
                        startNumber = ui.Number.PadLeft(8, '0');

                        InvVolumeApp ivOne = new InvVolumeApp();
                        // AllocateOneVolume sets notExit and errCode itself. If it rejects the
                        // volume, isValid becomes false and no allotment to the sub-machine is
                        // attempted.
                        isValid = AllocateCommon.AllocateOneVolume(ui, out notExit, out errCode);
                        if (isValid)
                        {
                            ivOne.InvType = Convert.ToByte(ui.Kind);
                            ivOne.TypeCode = ui.TypeCode;
                            // Convert throws OverflowException when the card's number or count
                            // falls outside the UInt32 or UInt16 range.
                            ivOne.HeadCode = Convert.ToUInt32(ui.Number);
                            ivOne.Number = Convert.ToUInt16(ui.Count);
                            infoList.Add(ivOne);

                            machineNumberList.Add(ui.Machine);
                        }
                    }

                    bool isEqNo = false;
                    // param[3] is parsed as an int and zero-padded the same way, so a start of
                    // 1234 matches a pending volume starting at 00001234, and no allotment to the
                    // sub-machine follows. A value that is not numeric or lies outside the int
                    // range throws here.
                    if (Convert.ToInt32((param[3].ToString())).ToString("00000000") == startNumber)
                    {
                        isEqNo = true;
                    }

                    if (isValid && !isEqNo)
                    {
                        InvVolumeApp ivOne = new InvVolumeApp();

                        // 领取下级机器发票
                        string taxMachineNo = param[2].ToString();
                        long invNumStart = Convert.ToInt64(param[3].ToString());
                        long invNumEnd = Convert.ToInt64(param[4].ToString());
                        // ParseInvTypeCode turns the whitelisted code into the InvoiceType the
                        // card call expects.
                        InvoiceType invType = (InvoiceType)InvoiceHelper.ParseInvTypeCode(param[1].ToString());
                        int machineType = Convert.ToInt32(param[0].ToString());
                        // The card returns the volume it allotted, and its RetCode is checked just
                        // as for the main-machine call.
                        UnlockInvoice ui1 = taxCard.NInvAllotToSubMachine(taxMachineNo, invNumStart, invNumEnd, invType, machineType);
                        if (taxCard.RetCode != 0)
                        {
                            isValid = false;
                            notExit = true;
                            errCode = taxCard.ErrCode;
                        }
                        else
                        {
                            isValid = AllocateCommon.AllocateOneVolume(ui1, out notExit, out errCode);
                            if (isValid)
                            {
                                ivOne.InvType = Convert.ToByte(ui1.Kind);
                                ivOne.TypeCode = ui1.TypeCode;
                                ivOne.HeadCode = Convert.ToUInt32(ui1.Number);
                                ivOne.Number = Convert.ToUInt16(ui1.Count);
                                infoList.Add(ivOne);

                                machineNumberList.Add(ui1.Machine);
                            }
                        }
                    }
                }
            }

            // 构建返回的XML
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.PreserveWhitespace = false;
            doc.AppendChild(xmldecl);
            XmlElement providerElement = doc.CreateElement("business");
            doc.AppendChild(providerElement);
            XmlElement returncodeElement = doc.CreateElement("returncode");
            XmlElement returncodename = doc.CreateElement("errorCode");
            XmlElement returncodemessage = doc.CreateElement("errorMsg");

            // isftpDownMsg is checked first, so a rejected type code outranks every other outcome.
            // errCode already holds 9014, so errorCode and errorMsg carry the same text.
            if (isftpDownMsg)
            {
                returncodename.InnerText = "9014";
                returncodemessage.InnerText = errCode;
            }
            else
            {
                if (isValid)
                {
                    returncodename.InnerText = "0000";
                    returncodemessage.InnerText = string.Empty;
                }
                else
                {
                    // A failure in the sub-machine step still lists the main-machine volume below,
                    // because infoList is written whatever the code is.
                    if (notExit)
                    {
                        returncodename.InnerText = errCode;
                        returncodemessage.InnerText = MessageManager.GetMessageInfo(errCode);
                    }
                    else
                    {
                        returncodename.InnerText = "9999";
                        returncodemessage.InnerText = errCode;
                    }
                }
            }
            returncodeElement.AppendChild(returncodename);
            returncodeElement.AppendChild(returncodemessage);
            providerElement.AppendChild(returncodeElement);

            // 发票信息
            if (infoList.Count > 0)
            {
                // Each allocateInfor is nested inside returncode after errorCode and errorMsg.
                // There are at most two: the main-machine volume first, then the sub-machine one.
                for (int i = 0; i < infoList.Count; i++)
                {
                    XmlElement allVolumeElement = doc.CreateElement("allocateInfor");
                    returncodeElement.AppendChild(allVolumeElement);

                    XmlElement machineNo = doc.CreateElement("taxMachineNo");
                    machineNo.InnerText = machineNumberList[i].ToString();
                    allVolumeElement.AppendChild(machineNo);

                    XmlElement invType = doc.CreateElement("invType");
                    invType.InnerText = infoList[i].InvType.ToString();
                    allVolumeElement.AppendChild(invType);

                    XmlElement volumeNo = doc.CreateElement("invVolumeNo");
                    volumeNo.InnerText = infoList[i].TypeCode;
                    allVolumeElement.AppendChild(volumeNo);

                    XmlElement volumeStart = doc.CreateElement("invVolumeStart");
                    volumeStart.InnerText = infoList[i].HeadCode.ToString();
                    allVolumeElement.AppendChild(volumeStart);

                    XmlElement volumeNum = doc.CreateElement("invNum");
                    volumeNum.InnerText = infoList[i].Number.ToString();
                    allVolumeElement.AppendChild(volumeNum);
                }
            }

            doc.PreserveWhitespace = true;
            // The result is one string in a one-element array, the same shape the other services
            // return.
            object[] obj = new object[1];
            obj[0] = doc.InnerXml;
            return obj;
        }
    }
}
