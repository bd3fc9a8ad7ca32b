/*
 * Asks the tax server which invoice volumes can be reclaimed and returns its answer as an XML
 * string. doService turns the first five parameters into a request document with
 * AllocateCommon.CreateReturnListInput and posts it to host through HttpsSender.SendMsg. A nonzero
 * result is wrapped in the same doc1 and newsign reply shape that ReturnExcuteService builds. A
 * zero result passes the server's own XML back after parsing it.
 */
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core;
using Alritec.FTaxBase;
using System.Xml;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using System.IO;
using Alritec.Framework.Plugin.Core.Https;

namespace Alritec.Fwkp.Fplygl
{
    /// <summary>
    /// 剩余发票回收查询
    /// </summary>
    public sealed class ReclaimQueryService : AbstractService
    {
        private ILog logger
            = LogUtil.GetLogger<ReclaimQueryService>();

        /// <summary>
        /// Built once when the service is created, by joining the configured Element.Port value
        /// with Element.Invoice_Revovery_Path as a URL path.
        /// </summary>
        private string host
            = PropertyUtil.GetValue(Element.Port).TrimEnd('/') + "/" +
                           Element.Invoice_Revovery_Path;

        /// <summary>
        /// 连接网络,查询数据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override object[] doService(object[] param)
        {
            // param must hold at least five non-null entries, or indexing or ToString throws
            // before any request is sent; their order is kept as given.
            List<string> listValue = new List<string>();
            listValue.Add(param[0].ToString());
            listValue.Add(param[1].ToString());
            listValue.Add(param[2].ToString());
            listValue.Add(param[3].ToString());
            listValue.Add(param[4].ToString());

            XmlDocument xmlDoc
                = AllocateCommon.CreateReturnListInput(listValue);

            string responStr = string.Empty;
            int rmVal = HttpsSender.SendMsg(this.host,
                                            xmlDoc.InnerXml,
                                            ref responStr);
            // On a nonzero result the numeric code becomes ReturnCode, and whatever text came back
            // in responStr becomes its description.
            if (rmVal != 0)
            {
                XmlDocument sendDoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = sendDoc.CreateXmlDeclaration(Element.decl_Version,
                                                       Element.decl_Encoding,
                                                       null);
                sendDoc.PreserveWhitespace = false;

                sendDoc.AppendChild(xmldecl);

                //doc1
                XmlElement doc1_sendDoc = sendDoc.CreateElement(Element.doc1);
                sendDoc.AppendChild(doc1_sendDoc);

                XmlElement newsign_sendDoc = sendDoc.CreateElement(Element.newsign);
                doc1_sendDoc.AppendChild(newsign_sendDoc);

                XmlElement ReturnCode_info = sendDoc.CreateElement(Element.ReturnCode);
                ReturnCode_info.InnerText = rmVal.ToString();
                newsign_sendDoc.AppendChild(ReturnCode_info);

                XmlElement ReturnCodeDescribe_info = sendDoc.CreateElement(Element.ReturnCodeDescribe);
                ReturnCodeDescribe_info.InnerText = responStr;
                newsign_sendDoc.AppendChild(ReturnCodeDescribe_info);
                sendDoc.PreserveWhitespace = true;

                return new object[] { sendDoc.InnerXml };
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml fetches no external DTDs or entities; a response that
                // is not well-formed XML throws XmlException, which is not caught here.
                doc.XmlResolver = null;
                doc.LoadXml(responStr);
                return new object[] { doc.InnerXml };
            }
        }
    }
}
