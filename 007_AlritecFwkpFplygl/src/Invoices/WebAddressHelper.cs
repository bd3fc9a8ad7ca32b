/*
 * Checks which invoice types the current tax card can issue, and talks to the tax service over
 * HTTPS to get the admin type and the receiver's mailing address. UploadAddressInfo drives the
 * address path. It builds the request and sends it, then passes the XML reply to
 * ParserAddressInfoOutput. That method fills the shared networkInfoList and receiver fields and
 * writes them to settings, and UploadAddressInfo then pushes the list into the kProductBll store.
 * All state is static and shared by every caller, so each successful parse replaces what the
 * previous one stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Alritec.Fwkp.Fplygl.Factory;
using Alritec.Fwkp.Fplygl.Interface;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.FTaxBase;
using log4net;
using WebApplyAddressStorage;

namespace Invoices
{
    class WebAddressHelper
    {
        private static readonly ILog logger = LogUtil.GetLogger<WebAddressHelper>();

        //网版服务器配置文件目录  
        private static string ServerConfigPath = Path.Combine(PropertyUtil.GetValue("FwkpDir"), "Config");

        //签开日志路径
        private static string LogPath = Path.Combine(PropertyUtil.GetValue("FwkpDir"), "Log");

        //发送报文以XML文件格式保存  
        private static bool isSaveXML = false;

        //网版地址
        private static List<WebApplyAddressInfo> networkInfoList = new List<WebApplyAddressInfo>();

        //数据维护地址
        private static readonly IWebApplyAddressStore kProductBll = BLLFactory.CreateInstant<IWebApplyAddressStore>("Kproduct");

        /// <summary>
        /// Created once, when the class is first used, and only read here for the card clock; the
        /// type checks below create a fresh card on every call instead.
        /// </summary>
        private static TaxCard taxcard = TaxCardFactory.CreateTaxCard();

        //收票人省
        private static string m_strReceiver_Name = string.Empty;

        //收票人市
        private static string m_strReceiver_Cellphone = string.Empty;
        
        #region 成员函数

        /// <summary>
        /// 判断当前税卡是否支持指定的发票类型
        /// </summary>
        /// <param name="strInvoiceType">发票类型代码（FPLX_ZYFP等）</param>
        /// <returns>是/否（BOOL）</returns>
        public static bool IsTaxTypeEnabled(string strInvoiceType)
        {
            TaxCard currentCard = TaxCardFactory.CreateTaxCard();

            string invoiceName = strInvoiceType;

            // Each known code maps to one QYLX flag. For example, "JDC" returns ISJDC.
            switch (invoiceName)
            {
                case "FPLX_ZYFP":
                    return currentCard.QYLX.ISZYFP;
                case "FPLX_PTFP":
                    return currentCard.QYLX.ISPTFP;
                case "JDC":
                    return currentCard.QYLX.ISJDC;
                case "HY":
                    return currentCard.QYLX.ISHY;
                case "FPLX_PTFPJSP":
                    return currentCard.QYLX.ISPTFPJSP;
                case "FPLX_PTFPDZ":
                    return currentCard.QYLX.ISPTFPDZ;
                default:
                    break;
            }

            // Any other code, including null, falls through the switch and returns false rather
            // than throwing.
            return false;
        }

        /// <summary>
        /// Groups the two codes that IsNormalInvoiceCard checks. RegName must not be null, because
        /// Equals is called on it.
        /// </summary>
        public static bool IsFirstGroupType(string RegName)
        {

            if (RegName.Equals("FPLX_ZYFP") || RegName.Equals("FPLX_PTFP"))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Groups the four codes that HasExtendedInvoiceType checks; the match is exact and
        /// case-sensitive.
        /// </summary>
        public static bool IsSecondGroupType(string RegName)
        {
            if (RegName.Equals("JDC") || RegName.Equals("HY") || RegName.Equals("FPLX_PTFPDZ") || RegName.Equals("FPLX_PTFPJSP"))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 判断字符串是否为空
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static bool IsEmptyValue(string strValue)
        {
            // Only the zero-length string counts as empty: whitespace returns false, and a null
            // argument throws.
            if (strValue.Equals(string.Empty))
            {
                return true;
            }
            else return false;
        }

        public static bool IsNormalInvoiceCard()
        {
            TaxCard currentCard = TaxCardFactory.CreateTaxCard();
            return (currentCard.QYLX.ISZYFP || currentCard.QYLX.ISPTFP);
        }
        public static bool HasExtendedInvoiceType()
        {
            TaxCard currentCard = TaxCardFactory.CreateTaxCard();
            return (currentCard.QYLX.ISJDC || currentCard.QYLX.ISHY || currentCard.QYLX.ISPTFPDZ || currentCard.QYLX.ISPTFPJSP);
        }
        /// <summary>
        /// //解析地址服务接口返回参数xmlElement
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static bool ParserAddressInfoOutput(XmlDocument xmlDoc, out string msg)
        {
            try
            {
                //返回码
                XmlNode nodeReturnCode = xmlDoc.SelectSingleNode("Business/Header/ReturnCode");
                XmlNode nodeReturnMessage = xmlDoc.SelectSingleNode("Business/Header/ReturnMessage");

                // Success is only the exact text "02000000". Any other code returns false with the
                // server's ReturnMessage as msg. If the header nodes are missing, the resulting
                // exception is handled by the catch blocks below.
                if (!nodeReturnCode.InnerText.Equals("02000000"))
                {
                    msg = nodeReturnMessage.InnerText;
                    return false;
                }

                // The list is cleared before the body is read. If InvoiceBody is missing, the call
                // fails in the catch with the list left empty.
                networkInfoList.Clear();
                //业务内容部分
                XmlNode nodeContext = xmlDoc.SelectSingleNode(@"Business/Body/InvoiceBody");
                // One entry is built per reply and marked isSyn, so after success networkInfoList
                // always holds exactly one item.
                WebApplyAddressInfo webApplyAddrInfo = new WebApplyAddressInfo();
                webApplyAddrInfo.isSyn = true;
                XmlNodeList nodeList = nodeContext.ChildNodes;
                // Children are matched by exact element name. Unknown elements are ignored, and a
                // repeated element keeps its last value. Province and City go into the static
                // fields instead of the entry.
                foreach (XmlNode xmlNode in nodeList)
                {
                    if (xmlNode.Name.Equals("PurchaserName"))
                    {
                        //收票人名称
                        webApplyAddrInfo.receiverName = xmlNode.InnerText;
                    }
                    else if (xmlNode.Name.Equals("TelephoneNumber"))
                    {
                        //收票人手机号码
                        webApplyAddrInfo.cellphone = xmlNode.InnerText;
                    }
                    else if (xmlNode.Name.Equals("FixedPhone"))
                    {
                        //收票人固定电话号码
                        webApplyAddrInfo.landline = xmlNode.InnerText;
                    }
                    else if (xmlNode.Name.Equals("Province"))
                    {
                        //收票人省
                        m_strReceiver_Name = xmlNode.InnerText;
                    }
                    else if (xmlNode.Name.Equals("City"))
                    {
                        //收票人市
                        m_strReceiver_Cellphone = xmlNode.InnerText;
                    }
                    else if (xmlNode.Name.Equals("ReceiveAddress"))
                    {
                        //收件地址
                        webApplyAddrInfo.address = xmlNode.InnerText;
                    }
                    else if (xmlNode.Name.Equals("Postalcode"))
                    {
                        //邮编
                        webApplyAddrInfo.postcode = xmlNode.InnerText;
                    }
                }
                networkInfoList.Add(webApplyAddrInfo);

                // This is reached only after the return-code check and the Add above, so
                // networkInfoList[0] exists. The card clock is stored in yyyy-MM-dd form.
                PropertyUtil.SetValue("sysclock", taxcard.GetCardClock().ToString("yyyy-MM-dd"));
                PropertyUtil.SetValue("frmwk_receiver_name", networkInfoList[0].receiverName);
                PropertyUtil.SetValue("frmwk_receiver_cellphone", networkInfoList[0].cellphone);
                PropertyUtil.SetValue("frmwk_receiver_landline", networkInfoList[0].landline);
                msg = string.Empty;
                return true;
            }
            catch (BaseException ex)
            {
                // Both catch branches do the same thing: log the message, hand the exception to
                // ExceptionHandler, return it as msg and report failure.
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                msg = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                msg = ex.Message;
                return false;
            }
        }

        public static bool QueryAdminType()
        {
            // Sends the admin-type request to the "PublicPlatForm" channel; the request XML is
            // written to the log folder only when isSaveXML is set.
            XmlDocument inputXmlDoc = WebInterface.CreateGetAdminTypeInput();

            if (isSaveXML)
            {
                inputXmlDoc.Save(LogPath + @"\YZAdminTypeInput.xml");
            }

            string retMessage = string.Empty;
            int nRet = 0;
            nRet = HttpsSender.SendMsg("PublicPlatForm", inputXmlDoc.InnerXml, ref retMessage);

            // A non-zero send result shows the returned text to the user and returns false without
            // parsing. A reply that is not well-formed XML makes LoadXml below throw to the
            // caller, since this method has no catch.
            if (nRet != 0)
            {
                MessageManager.ShowMsgBox(retMessage);
                return false;
            }
            // 创建XMLDocument对象
            XmlDocument outputXmlDoc = new XmlDocument();
            // 服务器返回结果XML加载到XMLDocument对象
            outputXmlDoc.LoadXml(retMessage);

            // 解析服务器返回的事务处理结果
            bool isSaveSuccess = WebInterface.ParseGetAdminTypeOutput(outputXmlDoc);
            // The result is whatever WebInterface.ParseGetAdminTypeOutput reports for the reply.
            return isSaveSuccess;
        }

        public static string ReadConfigValue()
        {
            XmlDocument pXmlDoc = new XmlDocument();
            // Reads link.xml from the FwkpDir Config folder. A missing file throws from Load, and
            // a missing link/Passwordinfo node throws when InnerText is read.
            pXmlDoc.Load(ServerConfigPath + "/link.xml");
            //从配置文件中，获取密码信息配置项
            string Kporyz = pXmlDoc.SelectSingleNode(@"link/Passwordinfo").InnerText;
            return Kporyz;
        }
        public static void UploadAddressInfo()
        {

            //构造入参
            XmlDocument inputXmlDoc = WebInterface.CreateAddressInfoInput();

            //保存网版地址入参xml
            if (isSaveXML)
            {
                inputXmlDoc.Save(LogPath + @"/BasicInfoInput.xml");
            }

            //发送地址信息请求
            string retMessage = string.Empty;
            int nRet = 0;
            // Uses the "FpkjV2Client" channel. Unlike QueryAdminType, a failed send returns
            // silently with no message to the user.
            nRet = HttpsSender.SendMsg("FpkjV2Client", inputXmlDoc.InnerXml, ref retMessage);

            if (nRet != 0)
            {
                return;
            }

            #region 网版地址获取
            // 创建返回结果的XMLDocument对象
            XmlDocument outputXmlDoc = new XmlDocument();
            // 服务器返回结果XML加载到XMLDocument对象
            outputXmlDoc.LoadXml(retMessage);

            //保存网版地址返回结果xml
            if (isSaveXML)
            {
                outputXmlDoc.Save(LogPath + @"\BasicOutputInfo.xml");
            }

            //解析地址查询服务器返回的结果
            string msg = string.Empty;
            // The parse error text in msg is not shown or logged here; the parser has already
            // logged exceptions, but a non-success return code ends the method quietly.
            bool blSuccess = ParserAddressInfoOutput(outputXmlDoc, out msg);
            if (!blSuccess)
            {
                return;
            }

            // Reached only after a successful parse, so a failed send or parse never calls Reset
            // or SetConfirmed on the store.
            kProductBll.Reset();

            foreach (WebApplyAddressInfo webApplyAddressInfo in networkInfoList)
            {
                // Runs once per parsed entry, which is exactly one, and passes false for the
                // confirmed flag.
                kProductBll.SetConfirmed(webApplyAddressInfo, false);
            }
            #endregion

        }
        #endregion
    }
}
