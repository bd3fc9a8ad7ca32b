/*
 * Buys electronic invoice stock for a taxpayer's tax device. It first copies the caller's taxpayer
 * ID, device number, PINs and authorization code into shared fields. It then runs the connection
 * check, card initialization and authorization-code check in turn, stopping at the first one that
 * fails. On success it builds the request from the input XML, decodes the returned data, keeps it
 * as the result message and saves it to a file. Any exception becomes code -1 with an XML error
 * message.
 */
using MakeElectricalInvoice;
using System;
using System.Data.SQLite;
using System.Xml;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;


using System.Runtime.Remoting;
using System.Security.Cryptography;
using log4net;
using log4net.Config;


namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int buyInvoice(string nsrsbh1, string skpbh1, string skppin1, string capin1, string input1)
        {
            logger.Info("进入 buyInvoice 函数");
            DateTime start = DateTime.Now;
            try
            {
                // These fields are shared with the helper methods called below, so they must be
                // set before ConnectWLGPQuery runs.
                taxpayerId = nsrsbh1;

                taxDeviceNo = skpbh1;
                authCode = capin1;
                devicePin = skppin1;
                XmlDocument reply = new XmlDocument();
                // A nonzero code means failure; the reply's XML becomes the message and that code
                // is returned unchanged.
                resultCode = ConnectWLGPQuery(out reply);
                if (resultCode != 0)
                {
                    resultMessage = reply.InnerXml;
                }
                else if (!TryInitializeCard())
                {
                    logger.Info("TryInitializeCard failed");
                    errorCode = "CardInitSection";
                    errorMessage = "CardInitKey";
                    resultMessage = CreateXmlDocumentAlt(errorCode, errorMessage).InnerXml;
                    // Returns directly, so the elapsed-time log at the end is not written on this
                    // path.
                    return this.resultCode = -100;
                }
                else if (authCode.Length == 0)
                {
                    resultCode = -1;
                    resultMessage = CreateXmlDocumentAlt("AuthCodeErrorCode", "AuthCodeErrorMessage").InnerXml;
                }
                else
                {
                    // An empty input keeps whatever inputXml already held.
                    if (input1.Length > 0)
                    {
                        inputXml = input1;
                    }
                    string joid;
                    string mm;
                    string data;
                    BuildInvoiceRequest(inputXml, out joid, out mm, out data);
                    string decoded = DecodeText(data);
                    resultMessage = decoded;
                    XmlDocument doc = new XmlDocument();
                    // LoadXml throws if the decoded text is not well-formed XML, and the catch
                    // then reports -1.
                    doc.LoadXml(decoded);
                    // A relative path, so the file goes to the current working directory and
                    // replaces any earlier result.
                    doc.Save("buyInvoiceResult.xml");
                }
            }
            catch (Exception ia)
            {
                resultCode = -1;
                resultMessage = CreateXmlDocumentAlt("ExceptionErrorCode", "XML解析失败，失败信息：" + ia.Message).InnerXml;
            }
            DateTime end = DateTime.Now;
            TimeSpan cost = end.Subtract(start);
            double fff = cost.TotalSeconds;
            logger.Info("buyInvoice 总耗时间：" + fff.ToString());
            return resultCode;


        }

    }



}
