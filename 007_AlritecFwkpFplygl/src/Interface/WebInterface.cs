/*
 * Builds the request XML sent to the tax service and reads its replies. Every request is a UTF-8
 * document with a business root and a body element. Every reply is judged by /business/returncode,
 * where only "0000" counts as success. CreateGetAdminTypeInput pairs with ParseGetAdminTypeOutput,
 * and CreateReturnInput pairs with ParseReturnOutput. The second pair describes an UnlockInvoice
 * volume plus device identity from the shared static taxCard, and its reply carries base64 invoice
 * data written back to that same taxCard. CreateAddressInfoInput and CreateReturnInput catch
 * exceptions and return null, so callers must check for null before sending.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Resources;
using System;
using System.Xml;
using log4net;

namespace Alritec.Fwkp.Fplygl.Interface
{
    public class WebInterface
    {
        private static ILog logger = LogUtil.GetLogger<WebInterface>();

        /// <summary>
        /// One TaxCard instance, created by the static initializer, serves both CreateReturnInput
        /// and ParseReturnOutput. The device state read for the request and the write of the reply
        /// therefore go through the same object.
        /// </summary>
        private static TaxCard taxCard = TaxCardFactory.CreateTaxCard();

        /// <summary>
        /// 创建10109发票验证码xml
        /// </summary>
        /// <returns></returns>
        public static XmlDocument CreateGetAdminTypeInput()
        {
            XmlDocument doc = new XmlDocument();
            // The declaration is appended before the root so that it stays the first node of the
            // document.
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.PreserveWhitespace = false;
            doc.AppendChild(xmldecl);
            //crate business节点
            XmlElement businessElement = doc.CreateElement("business");
            doc.AppendChild(businessElement);
            //create body node
            XmlElement headinfoElement = doc.CreateElement("body");
            businessElement.AppendChild(headinfoElement);
            // The only body element is named by string-table entry 20382 and carries a fixed
            // literal value rather than any card data.
            XmlElement nsrsbhElement = doc.CreateElement(StringTable.GetString(20382));
            nsrsbhElement.InnerText = "110101010101010";
            headinfoElement.AppendChild(nsrsbhElement);
            // With PreserveWhitespace true, XmlDocument.Save writes the tree without adding
            // indentation, so the request is serialized exactly as built.
            doc.PreserveWhitespace = true;

            return doc;
        }

        /// <summary>
        /// 解析10109发票验证码XML
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static Boolean ParseGetAdminTypeOutput(XmlDocument doc)
        {
            // There is no try block here, so a reply without returncode, or a success reply
            // without body/qylx, throws to the caller.
            XmlNode resultNode = doc.SelectSingleNode("/business/returncode");
            XmlNode resultmsg = doc.SelectSingleNode("/business/returninfo");
            if (resultNode.InnerText.Equals("0000"))
            {
                String adminType = doc.SelectSingleNode("/business/body/qylx").InnerText;
                // Example: returncode "0000" with qylx "2" saves the reply and returns true, while
                // "0000" with any qylx other than "2" or string-table entry 20330 returns false
                // and saves nothing.
                if (adminType.Equals(StringTable.GetString(20330)) || adminType.Equals("2"))
                {
                    // Overwrites quyin.data beside ShareVariables.cofPath with the whole reply
                    // document.
                    doc.Save(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ShareVariables.cofPath), "quyin.data"));//保存验证码XML文件
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 创建10111发票验证码XML
        /// </summary>
        /// <returns></returns>
        public static XmlDocument CreateAddressInfoInput()
        {
            // Unlike CreateReturnInput, this takes the tax code from
            // ShareVariables.staticTaxCardInstance, not from this class's taxCard. Any exception
            // is logged and handled, and null is returned.
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.PreserveWhitespace = false;
                doc.AppendChild(xmldecl);
                //crate business节点
                XmlElement businessElement = doc.CreateElement("business");
                doc.AppendChild(businessElement);
                //create body node
                XmlElement headinfoElement = doc.CreateElement("body");
                businessElement.AppendChild(headinfoElement);
                //create nsrsbh node
                XmlElement nsrsbhElement = doc.CreateElement("nsrsbh");
                nsrsbhElement.InnerText = ShareVariables.staticTaxCardInstance.TaxCode;
                headinfoElement.AppendChild(nsrsbhElement);
                doc.PreserveWhitespace = true;

                return doc;
            }
            catch (BaseException Baseexc)
            {
                logger.Error(Baseexc.Message);
                ExceptionHandler.HandleError(Baseexc);
                return null;
            }
            catch (Exception ExcepExc)
            {
                logger.Error(ExcepExc.Message);
                ExceptionHandler.HandleError(ExcepExc);
                return null;
            }
        }

        /// <summary>
        /// 创建10110用户剩余发票信息XML
        /// </summary>
        /// <returns></returns>
        public static XmlDocument CreateReturnInput(UnlockInvoice volumeInfo)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.PreserveWhitespace = false;
                doc.AppendChild(xmldecl);
                //crate business节点
                XmlElement businessElement = doc.CreateElement("business");
                doc.AppendChild(businessElement);
                //create body node
                XmlElement headinfoElement = doc.CreateElement("body");
                businessElement.AppendChild(headinfoElement);
                //create nsrsbh node
                XmlElement nsrsbhElement = doc.CreateElement("nsrsbh");
                // The body lists the device identity in a fixed order: tax code, machine number,
                // invoice control number, driver version, the value built from Get9BitHashTaxCode,
                // CompressCode and the client user entry. The slxx element with the volume fields
                // follows.
                nsrsbhElement.InnerText = taxCard.TaxCode;
                headinfoElement.AppendChild(nsrsbhElement);

                XmlElement hardid_no = doc.CreateElement("hardid_no");
                hardid_no.InnerText = taxCard.Machine.ToString();
                headinfoElement.AppendChild(hardid_no);
                //设备编号
                XmlElement device_id = doc.CreateElement("device_id");
                device_id.InnerText = taxCard.GetInvControlNum();
                headinfoElement.AppendChild(device_id);

                XmlElement device_version = doc.CreateElement("device_version");
                device_version.InnerText = taxCard.StateInfo.DriverVersion;
                headinfoElement.AppendChild(device_version);


                //创建公司名称标签下的税控码
                XmlElement company_tax_control_matrix = doc.CreateElement("taxclient_version");
                // Element and variable names differ here: the taxclient_version element carries
                // the result of DownloadCommon.GetDecimalStr on Get9BitHashTaxCode().
                company_tax_control_matrix.InnerText = DownloadCommon.GetDecimalStr(taxCard.Get9BitHashTaxCode());
                headinfoElement.AppendChild(company_tax_control_matrix);

                //创建公司名称标签下的密文
                XmlElement company_ciphertext = doc.CreateElement("plaintext");
                company_ciphertext.InnerText = taxCard.CompressCode;
                headinfoElement.AppendChild(company_ciphertext);

                XmlElement company_current_account = doc.CreateElement("clientuser");
                company_current_account.InnerText = StringTable.GetString(20424);
                headinfoElement.AppendChild(company_current_account);

                XmlElement FPCBJE = doc.CreateElement("slxx");//详细内容
                headinfoElement.AppendChild(FPCBJE);

                // The five slxx child names come from string-table entries, so changing those
                // entries changes the request layout.
                XmlElement FYFPZLDM1 = doc.CreateElement(StringTable.GetString(1704));
                FYFPZLDM1.InnerText = volumeInfo.Kind.ToString();
                FPCBJE.AppendChild(FYFPZLDM1);

                XmlElement SPZL = doc.CreateElement(StringTable.GetString(512));
                SPZL.InnerText = volumeInfo.TypeCode;
                FPCBJE.AppendChild(SPZL);

                XmlElement FWKSFPHM = doc.CreateElement(StringTable.GetString(390));
                // PadLeft only lengthens: "123" becomes "00000123", while a number of eight or
                // more digits is sent unchanged. A null Number throws and ends in the null return.
                FWKSFPHM.InnerText = volumeInfo.Number.PadLeft(8, '0');
                FPCBJE.AppendChild(FWKSFPHM);

                XmlElement FWZZFPHM = doc.CreateElement(StringTable.GetString(1716));
                FWZZFPHM.InnerText = volumeInfo.Count.ToString();
                FPCBJE.AppendChild(FWZZFPHM);

                XmlElement FPLYPCHM = doc.CreateElement(StringTable.GetString(1728));
                // The raw volume buffer travels as base64. A null Buffer makes ToBase64String
                // throw ArgumentNullException, so the method returns null.
                FPLYPCHM.InnerText = Convert.ToBase64String(volumeInfo.Buffer);
                FPCBJE.AppendChild(FPLYPCHM);

                doc.PreserveWhitespace = true;

                return doc;
            }
            catch (BaseException Baseexc)
            {
                logger.Error(Baseexc.Message);
                ExceptionHandler.HandleError(Baseexc);
                return null;
            }
            catch (Exception ExcepExc)
            {
                logger.Error(ExcepExc.Message);
                ExceptionHandler.HandleError(ExcepExc);
                return null;
            }
        }

        /// <summary>
        /// 解析10110用户剩余发票信息XML
        /// </summary>
        /// <returns></returns>
        public static bool ParseReturnOutput(XmlDocument doc, out bool isDeviceError, out string msg)
        {
            // There are three outcomes. A successful write returns true with an empty msg. A write
            // the device rejects returns false with isDeviceError true and the card's ErrCode. Any
            // other failure returns false with isDeviceError false and either the service's
            // returninfo or the exception message.
            try
            {
                InvVolumeApp involumeApp = new InvVolumeApp();

                XmlNode node = doc.SelectSingleNode("/business/returncode");
                XmlNode resultmsg = doc.SelectSingleNode("/business/returninfo");
                if (node.InnerText.Equals("0000"))
                {
                    //返回正确处理
                    XmlNode node_base64 = doc.SelectSingleNode("/business/body/FPXXBB_JM");

                    // Text that is not valid base64 throws FormatException, which the general
                    // catch turns into false with that message. A missing FPXXBB_JM node ends the
                    // same way, through a NullReferenceException.
                    byte[] retStr = Convert.FromBase64String(node_base64.InnerText);

                    //写发票文件
                    taxCard.NRetInvWriteSubResult(retStr);

                    // The write result is read from RetCode afterwards, so this check must follow
                    // NRetInvWriteSubResult directly; a non-zero value is reported as a device
                    // error.
                    if (0 != taxCard.RetCode)
                    {
                        //发票写文件失败
                        isDeviceError = true;
                        msg = taxCard.ErrCode;
                        return false;
                    }
                }
                else
                {
                    isDeviceError = false;
                    // The service's returninfo text becomes msg. A reply lacking returninfo throws
                    // here and falls to the general catch.
                    msg = resultmsg.InnerText;
                    return false;
                }
            }
            catch (BaseException Baseexc)
            {
                logger.Error(Baseexc.Message);
                ExceptionHandler.HandleError(Baseexc);
                isDeviceError = false;
                msg = Baseexc.Message;
                return false;
            }
            catch (Exception ExcepExc)
            {
                logger.Error(ExcepExc.Message);
                ExceptionHandler.HandleError(ExcepExc);
                isDeviceError = false;
                msg = ExcepExc.Message;
                return false;
            }
            // Reached only on the "0000" path when RetCode is 0.
            isDeviceError = false;
            msg = string.Empty;
            return true;
        }
    }
}
