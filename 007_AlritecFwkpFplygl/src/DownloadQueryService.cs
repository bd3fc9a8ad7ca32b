/*
 * Asks the tax server for the download list between a handling machine and a user machine, and
 * returns the reply as one XML string. The two machine identifiers come from param[0] and
 * param[1], and AllocateCommon.RequestListInput formats them into the request. A nonzero send
 * status produces a local business/returncode error document that carries that status and the
 * reply text. A zero status returns the server reply after parsing and serializing it again.
 */
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.Fplygl.Common;
using System.Xml;

namespace Alritec.Fwkp.Fplygl
{
    //Fplygl.DownloadQueryService
    public sealed class DownloadQueryService : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            string handleMachine = param[0].ToString();
            string userMachine = param[1].ToString();

            // 发送http(s)请求
            int nDzfprzt;
            string strDzfprztXml = string.Empty;
            // The request goes to the same QUERY_ALLOCATEINFOR target as the allocation query;
            // only the body built by RequestListInput differs.
            nDzfprzt = HttpsSender.SendMsg(WebService1Definition.QUERY_ALLOCATEINFOR, AllocateCommon.RequestListInput(handleMachine, userMachine), ref strDzfprztXml);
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
            // A malformed reply throws from LoadXml rather than being wrapped in an error
            // document.
            docOut.LoadXml(strDzfprztXml);
            object[] obj1 = new object[1];
            obj1[0] = docOut.InnerXml;
            return obj1;
        }
    }
}
