/*
 * Turns the caller's parameters into an allocation query, sends it to the tax server and returns
 * one XML string. Each parameter is converted to a string, and AllocateCommon builds the request
 * document from them. HttpsSender returns a status code and passes the reply text back by
 * reference. A nonzero status produces a local business/returncode document that carries that code
 * and text. A zero status returns the server reply after it has been parsed and serialized again.
 */
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.Fplygl.Common;
using System.Collections.Generic;
using System.Xml;

namespace Alritec.Fwkp.Fplygl
{
    //Fplygl.QueryAllocateInfoService
    public sealed class QueryAllocateInfoService : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            List<string> strParam = new List<string>();
            foreach (object i in param)
            {
                // ToString is called on every element, so a null entry in param throws here before
                // any request is sent.
                strParam.Add(i.ToString());
            }

            // 构建上送的发票分配查询信息
            XmlDocument docIn = AllocateCommon.CreateAllocateQueryInput(strParam);

            // 发送http(s)请求
            int nDzfprzt;
            string strDzfprztXml = string.Empty;
            // The same ref string is the reply on success and the errorMsg text on failure, so
            // whatever the sender leaves in it is passed on as is.
            nDzfprzt = HttpsSender.SendMsg(WebService1Definition.QUERY_ALLOCATEINFOR, docIn.InnerXml, ref strDzfprztXml);
            if (nDzfprzt != 0)
            {
                // 构建错误信息

                XmlDocument docErr = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = docErr.CreateXmlDeclaration("1.0", "GBK", null);
                docErr.PreserveWhitespace = false;
                docErr.AppendChild(xmldecl);
                XmlElement fpcxElement = docErr.CreateElement("business");
                docErr.AppendChild(fpcxElement);
                XmlElement xmlReturn = docErr.CreateElement("returncode");
                fpcxElement.AppendChild(xmlReturn);
                XmlElement nXmlError = docErr.CreateElement("errorCode");
                nXmlError.InnerText = nDzfprzt.ToString();
                xmlReturn.AppendChild(nXmlError);
                XmlElement xmlDesc = docErr.CreateElement("errorMsg");
                xmlDesc.InnerText = strDzfprztXml;
                xmlReturn.AppendChild(xmlDesc);

                docErr.PreserveWhitespace = true;

                object[] obj = new object[1];
                obj[0] = docErr.InnerXml;
                return obj;
            }

            // 解析服务器返回信息
            XmlDocument docOut = new XmlDocument();
            // A reply that is not well-formed XML throws here rather than being wrapped in an
            // error document. PreserveWhitespace stays false, so whitespace-only text is dropped
            // from the returned string.
            docOut.LoadXml(strDzfprztXml);
            object[] obj1 = new object[1];
            obj1[0] = docOut.InnerXml;
            return obj1;
        }
    }
}
