/*
 * Takes invoice upload, report and write-back requests as XML, checks each against the shared
 * tax-device settings in ClsPublic.Global_Tax_Card, and forwards it to an ITaxCardService. All
 * three entry points run the same gate in the same order: a format check for the "25" device
 * type, parsing by ClsReqParseUtil into a ClsCommon, then six field-by-field comparisons with the
 * settings. The service instance is created on first use and then kept in the cardService field
 * for all three methods. For the "15" device type, a successful upload reply has its Base64 GBK
 * payload decoded and added to the reply XML as a content element.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using misalia.Bean;
using misalia.Card;
using misalia.Card.Bean;
using misalia.Util;

namespace misalia
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// 从报税端获取上传发票的结果
        /// </summary>
        public string GetUploadResult(string xmlIn)
        {
            // Stays empty unless the service call returns, so an exception thrown before that call
            // yields an empty string.
            string retData = "";
            try
            {
                log.Debug("请求发票上传接口出参：" + xmlIn);
                var card = ClsPublic.Global_Tax_Card;
                // Only the "25" device type gets the format check; other types go straight to
                // parsing.
                if (string.Equals(card.Sblx, "25") && !ClsNisecUtil.CheckGetUploadResult(xmlIn))
                {
                    // The doubled braces are escapes for string.Format, so the result is
                    // {"successFlag":"0","errorInfo":"入参格式不正确"}.
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "入参格式不正确");
                }

                ClsCommon common = new ClsCommon();
                // The parser fills common from the request, and any nonzero return counts as a
                // parse failure.
                if (ClsReqParseUtil.ParseGetUploadResultXml(xmlIn, common) != 0)
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "入参解析失败");
                }
                // string.Equals is ordinal and treats two nulls as equal, so a field missing from
                // both the request and the settings passes; the first mismatch returns its own
                // message and the later checks are skipped.
                if (!string.Equals(common.Skpbh, card.Sbbh))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "税控设备编号不一致");
                }
                if (!string.Equals(common.Nsrsbh, card.Nsrsbh))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "纳税人识别号不一致");
                }
                if (!string.Equals(common.Skpkl, card.Sbmm))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "税控盘口令不一致");
                }
                if (!string.Equals(common.Keypwd, card.Zsmm))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "证书密码不一致");
                }
                if (!string.Equals(common.SvrIp, card.SvrIp))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "服务器IP不一致");
                }
                if (!string.Equals(common.SvrPort, card.SvrPort))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "服务器端口不一致");
                }

                // The first call through any of the three methods creates the service from
                // card.Sblx, and later calls reuse it even if the settings change afterwards.
                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(card.Sblx);
                }

                // The flag is set before the service call and cleared after it, and only then is
                // autoEvent signalled to release whatever waits on it.
                IsNeedSuspend = true;
                retData = cardService.Fpscjg(card.Nsrsbh, card.Sbbh, card.Sbmm,
                    card.Zsmm, card.SvrIp, card.SvrPort, xmlIn);
                IsNeedSuspend = false;
                autoEvent.Set();        //发送信息互斥,防止界面假死状态

                string content = "";
                // Only the "15" device type gets its reply decoded; every other type returns the
                // service reply unchanged.
                if (string.Equals(card.Sblx, "15"))
                {
                    ClsUploadResult uploadResult = new ClsUploadResult();
                    // Decoding happens only when ParseUploadResult returns 0 and ReturnCode is
                    // "0000"; otherwise the raw reply is returned as is.
                    if (ClsResultParser.ParseUploadResult(retData, uploadResult) == 0
                        && string.Equals(uploadResult.ReturnCode, "0000"))
                    {
                        // The Base64 payload is turned into bytes and read as GBK text; for
                        // example "QUJD" gives bytes 41 42 43, which read as "ABC".
                        content = Encoding.GetEncoding("GBK").GetString(Convert.FromBase64String(uploadResult.Content));
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, LoadXml fetches no external DTDs or entities
                        // referenced by the reply.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.LoadXml(retData);
                        // This takes the first body element anywhere in the reply; if there is
                        // none, AppendChild throws, and the catch returns the undecoded reply.
                        XmlNode xnBody = xmlDoc.SelectSingleNode("//body");
                        XmlNode xnContent = xmlDoc.CreateElement("content");
                        // Wrapping the decoded text in CDATA keeps it as character data instead of
                        // having it parsed as child markup.
                        xnContent.InnerXml = "<![CDATA[" + content + "]]>";
                        xnBody.AppendChild(xnContent);
                        retData = xmlDoc.OuterXml;
                    }
                }
                log.Debug("returnData:" + retData);
            }
            catch (System.Exception e)
            {
                // Only the message is logged, and the method still returns whatever retData held
                // when the exception occurred.
                log.Error("请求服务发票上传接口出错：" + e.Message);
                IsNeedSuspend = false;
                autoEvent.Set();
            }

            return retData;
        }


        /// <summary>
        /// Runs the same gate as GetUploadResult, then calls Sjcb without the suspend flag or
        /// event signal and returns the reply without decoding.
        /// </summary>
        public string ReportData(string xmlIn)
        {
            string retData = "";
            try
            {
                log.Debug("请求服务报告数据接口入参：" + xmlIn);
                var card = ClsPublic.Global_Tax_Card;
                if (string.Equals(card.Sblx, "25") && !ClsNisecUtil.CheckReportData(xmlIn))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "入参格式不正确");
                }

                ClsCommon common = new ClsCommon();
                if (ClsReqParseUtil.ParseReportDataXml(xmlIn, common) != 0)
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "入参解析失败");
                }
                if (!string.Equals(common.Skpbh, card.Sbbh))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "税控设备编号不一致");
                }
                if (!string.Equals(common.Nsrsbh, card.Nsrsbh))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "纳税人识别号不一致");
                }
                if (!string.Equals(common.Skpkl, card.Sbmm))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "税控盘口令不一致");
                }
                if (!string.Equals(common.Keypwd, card.Zsmm))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "证书密码不一致");
                }
                if (!string.Equals(common.SvrIp, card.SvrIp))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "服务器IP不一致");
                }
                if (!string.Equals(common.SvrPort, card.SvrPort))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "服务器端口不一致");
                }

                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(card.Sblx);
                }
                // The six device arguments come from the settings, not from the request, though
                // the checks above have shown the two agree.
                retData = cardService.Sjcb(
                    card.Nsrsbh,
                    card.Sbbh,
                    card.Sbmm,
                    card.Zsmm,
                    card.SvrIp,
                    card.SvrPort,
                    xmlIn);
                log.Debug("returnData:" + retData);
            }
            catch (System.Exception e)
            {
                log.Error("请求服务报告数据接口出错：" + e.Message);
            }
            return retData;
        }

        /// <summary>
        /// Runs the same gate as the other entry points, then forwards the request to
        /// Jkfx and returns its reply unchanged.
        /// </summary>
        public string WriteBack(string xmlIn)
        {
            string retData = "";
            try
            {
                log.Debug("请求服务发票信息反写接口入参：" + xmlIn);
                var card = ClsPublic.Global_Tax_Card;
                if (string.Equals(card.Sblx, "25") && !ClsNisecUtil.CheckWriteBack(xmlIn))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "入参格式不正确");
                }

                ClsCommon common = new ClsCommon();
                if (ClsReqParseUtil.ParseWriteBackXml(xmlIn, common) != 0)
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "入参解析失败");
                }
                if (!string.Equals(common.Skpbh, card.Sbbh))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "税控设备编号不一致");
                }
                if (!string.Equals(common.Nsrsbh, card.Nsrsbh))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "纳税人识别号不一致");
                }
                if (!string.Equals(common.Skpkl, card.Sbmm))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "税控盘口令不一致");
                }
                if (!string.Equals(common.Keypwd, card.Zsmm))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "证书密码不一致");
                }
                if (!string.Equals(common.SvrIp, card.SvrIp))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "服务器IP不一致");
                }
                if (!string.Equals(common.SvrPort, card.SvrPort))
                {
                    return string.Format("{{\"successFlag\":\"0\",\"errorInfo\":\"{0}\"}}", "服务器端口不一致");
                }

                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(card.Sblx);
                }
                // As in ReportData, there is no suspend flag or event signal around this call, so
                // a caller waiting on autoEvent is not released here.
                retData = cardService.Jkfx(card.Nsrsbh, card.Sbbh, card.Sbmm,
                    card.Zsmm, card.SvrIp, card.SvrPort, xmlIn);
                log.Debug("returnData:" + retData);
            }
            catch (System.Exception e)
            {
                log.Error("请求服务发票信息反写接口出错：" + e.Message);
            }
            // Returns an empty string if the service call threw, and the service reply if it
            // returned.
            return retData;
        }

    }
}
