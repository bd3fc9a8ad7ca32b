/*
 * Reads the replies of the tax-card services and of the upload server into the reply beans.
 * ParseUploadResult reads an XML reply: its return code and message, and for an upload reply also
 * the detail (zs), the Base64 content and the invoice number. The devices name the code and
 * message differently (RTN_CODE/RTN_MSG, RETCODE/RETMSG, returncode/returnmsg), so the first of
 * those found is taken. ParseAlritecUpload and ParseAlritecAccept read the JSON that the decoded
 * content of an upload or acceptance reply holds. Each returns 0 when the reply was read and -1
 * otherwise.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using log4net;
using misalia.Card.Bean;

namespace misalia
{
    class ClsResultParser
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string[] CodeTags = { "RTN_CODE", "RETCODE", "returncode" };
        private static readonly string[] MsgTags = { "RTN_MSG", "RETMSG", "returnmsg" };

        /// <summary>
        /// 解析接口返回XML：返回码、返回信息；上传结果另取明细、内容及发票号码
        /// </summary>
        /// <returns>0-解析成功；-1-失败</returns>
        public static int ParseUploadResult(string xml, ClsBaseResult result)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);

                XmlNode code = FindNode(doc, CodeTags);
                if (code == null)
                {
                    log.Info("返回报文中无返回码：" + xml);
                    return -1;
                }
                result.ReturnCode = code.InnerText.Trim();
                XmlNode msg = FindNode(doc, MsgTags);
                result.ReturnMsg = (msg == null) ? "" : msg.InnerText;

                ClsUploadResult upload = result as ClsUploadResult;
                if (upload != null)
                {
                    upload.Zs = GetText(doc, "zs");
                    upload.Content = GetText(doc, "content");
                    upload.Fphm = GetText(doc, "fphm");
                }
                return 0;
            }
            catch (Exception ex)
            {
                log.Error("解析返回报文失败：" + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 解析发票上传返回的Json数据
        /// </summary>
        public static int ParseAlritecUpload(string json, ClsAlritecUpload result)
        {
            try
            {
                JsonReply reply = ReadJson(json);
                result.Code = reply.code;
                result.Mess = reply.mess;
                if (reply.data != null)
                {
                    FillBatch(reply.data, result.Data);
                }
                return 0;
            }
            catch (Exception ex)
            {
                log.Error("解析发票上传数据失败：" + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 解析发票回传（报送成功）返回的Json数据
        /// </summary>
        public static int ParseAlritecAccept(string json, ClsAlritecAccept result)
        {
            try
            {
                JsonReply reply = ReadJson(json);
                result.Code = reply.code;
                result.Mess = reply.mess;
                if (reply.data != null)
                {
                    FillBatch(reply.data, result.Data);
                    result.Data.Nsrsbh = reply.data.nsrsbh;
                    result.Data.Kpjh = reply.data.kpjh;
                    result.Data.Sbbh = reply.data.sbbh;
                }
                return 0;
            }
            catch (Exception ex)
            {
                log.Error("解析发票回传数据失败：" + ex.Message);
                return -1;
            }
        }

        private static XmlNode FindNode(XmlDocument doc, string[] tags)
        {
            foreach (string tag in tags)
            {
                XmlNode node = doc.SelectSingleNode("//" + tag);
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }

        private static string GetText(XmlDocument doc, string tag)
        {
            XmlNode node = doc.SelectSingleNode("//" + tag);
            return (node == null) ? "" : node.InnerText;
        }

        private static JsonReply ReadJson(string json)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JsonReply));
                return (JsonReply)ser.ReadObject(ms);
            }
        }

        private static void FillBatch(JsonData data, ClsBatchData batch)
        {
            if (data.succ != null)
            {
                batch.Succ.AddRange(data.succ);
            }
            if (data.err != null)
            {
                foreach (JsonErr e in data.err)
                {
                    ClsErrInv inv = new ClsErrInv();
                    inv.Fpdm = e.fpdm;
                    inv.Fphm = e.fphm;
                    inv.Code = e.code;
                    inv.Mess = e.mess;
                    batch.Err.Add(inv);
                }
            }
        }

        //Json报文结构
        [DataContract]
        private class JsonReply
        {
            [DataMember]
            public string code = "";
            [DataMember]
            public string mess = "";
            [DataMember]
            public JsonData data = null;
        }

        [DataContract]
        private class JsonData
        {
            [DataMember]
            public List<string> succ = null;
            [DataMember]
            public List<JsonErr> err = null;
            [DataMember]
            public string nsrsbh = null;
            [DataMember]
            public string kpjh = null;
            [DataMember]
            public string sbbh = null;
        }

        [DataContract]
        private class JsonErr
        {
            [DataMember]
            public string fpdm = "";
            [DataMember]
            public string fphm = "";
            [DataMember]
            public string code = "";
            [DataMember]
            public string mess = "";
        }
    }
}
