/*
 * Reads the tax card's blank-invoice stock and returns it as one XML string. doService ignores its
 * parameters, calls GetInvStock on a new TaxCard, then checks RetCode on that same card. The
 * answer is Root/Result holding ErrCode and ErrMsg, plus a ListInfo of Info elements only on
 * success. The string is the single element of the returned array.
 */
using System;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.Form.WebDownload;
using log4net;

namespace Alritec.Fwkp.Fplygl
{
    /// <summary>
    /// 获取发票库存信息
    /// </summary>
    public sealed class GetStockInfoService : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            TaxCard card = TaxCardFactory.CreateTaxCard();
            List<InvVolumeApp> volumeAppList = new List<InvVolumeApp>();
            int iTemp = 0;
            volumeAppList = card.GetInvStock();

            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "GBK", null);
            doc.PreserveWhitespace = false;
            doc.AppendChild(xmldecl);

            XmlElement xmlRoot = doc.CreateElement("Root");
            doc.AppendChild(xmlRoot);
            XmlElement xmlResult = doc.CreateElement("Result");
            xmlRoot.AppendChild(xmlResult);

            // RetCode 0 means success: ErrCode is fixed at 0000 and ErrMsg is empty. A null or
            // empty list still yields an empty ListInfo element.
            if (0 == card.RetCode)
            {
                XmlElement xmlErrCode = doc.CreateElement("ErrCode");
                xmlErrCode.InnerText = "0000";
                xmlResult.AppendChild(xmlErrCode);

                XmlElement xmlErrMsg = doc.CreateElement("ErrMsg");
                xmlErrMsg.InnerText = string.Empty;
                xmlResult.AppendChild(xmlErrMsg);

                XmlElement xmlListInfo = doc.CreateElement("ListInfo");
                xmlResult.AppendChild(xmlListInfo);

                if (volumeAppList != null)
                {
                    // Each volume becomes one Info element with children in a fixed order:
                    // invType, fpdm, invStart from HeadCode, invNum, BuyDate and Count.
                    foreach (InvVolumeApp app in volumeAppList)
                    {
                        XmlElement xmlInfo = doc.CreateElement("Info");
                        xmlListInfo.AppendChild(xmlInfo);

                        XmlElement xmlFpzl = doc.CreateElement("invType");
                        xmlFpzl.InnerText = app.InvType.ToString();
                        xmlInfo.AppendChild(xmlFpzl);

                        XmlElement xmlFpdm = doc.CreateElement("fpdm");
                        xmlFpdm.InnerText = app.TypeCode;
                        xmlInfo.AppendChild(xmlFpdm);

                        XmlElement xmlFphm = doc.CreateElement("invStart");
                        xmlFphm.InnerText = app.HeadCode.ToString();
                        xmlInfo.AppendChild(xmlFphm);

                        XmlElement xmlFpsl = doc.CreateElement("invNum");
                        xmlFpsl.InnerText = app.Number.ToString();
                        xmlInfo.AppendChild(xmlFpsl);

                        XmlElement xmlFpkcrq = doc.CreateElement("BuyDate");
                        // BuyDate is written as eight digits in year, month, day order with no
                        // separators.
                        xmlFpkcrq.InnerText = app.BuyDate.ToString("yyyyMMdd");
                        xmlInfo.AppendChild(xmlFpkcrq);

                        XmlElement xmlCnt = doc.CreateElement("Count");
                        // Count is the zero-based position in the list, since iTemp is incremented
                        // only after it is written: three volumes get 0, 1 and 2.
                        xmlCnt.InnerText = iTemp.ToString();
                        xmlInfo.AppendChild(xmlCnt);

                        iTemp = iTemp + 1;
                    }
                }
            }
            else
            {
                // On failure the card's ErrCode is copied as is, ErrMsg is looked up from it
                // through MessageManager, and no ListInfo element is added.
                XmlElement xmlErrCode = doc.CreateElement("ErrCode");
                xmlErrCode.InnerText = card.ErrCode;
                xmlResult.AppendChild(xmlErrCode);

                XmlElement xmlErrMsg = doc.CreateElement("ErrMsg");
                xmlErrMsg.InnerText = MessageManager.GetMessageInfo(card.ErrCode);
                xmlResult.AppendChild(xmlErrMsg);
            }
            doc.PreserveWhitespace = true;
            // InnerXml includes the declaration node, so the caller receives a string that starts
            // with the GBK declaration followed by Root.
            object[] paramsResult = { doc.InnerXml };
            return paramsResult;
        }
    }

}
