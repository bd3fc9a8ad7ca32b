/*
 * 远程抄报与清卡: for each invoice area of the card (ZP: the special, ordinary and electronic special
 * kinds 0, 2, 61; HY: freight 11; JDC: motor vehicle 12 and electronic ordinary 51; JSP: roll 41)
 * reads the card's report data, sends it to the tax bureau through HttpsSender and writes the
 * bureau's answer back to the card. CheckStatus reads which areas the card holds and their last
 * reporting dates. ProcessMsg(area, name) reports the area when the area is named by its
 * StatusValues code (抄报: ISCB*, CB*MESS) and clears it when it is named ZP/HY/JDC/JSP (清卡: asks
 * the bureau for the result of the report and writes it to the card: ISQK*, QK*MESS). A kind that
 * has nothing to report, or nothing to clear, counts as done, so an area the card does not hold
 * keeps its flag true. A failed send puts the sender's code (250, 777) in the card's RetCode.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using log4net;
using StatusCodes;

namespace Alritec.Fwkp.Yccb
{
    public class RemoteReport
    {
        #region 成员变量

        ILog log = LogUtil.GetLogger<RemoteReport>();

        TaxCard taxCard = TaxCardFactory.CreateTaxCard();

        /// <summary>
        /// 自动抄报: CheckStatus passes only when some kind's reporting period is open
        /// </summary>
        public bool bByAuto = false;

        public bool ISZP, ISHY, ISJDC, ISJSP;

        public bool ISCBZP = true, ISCBHy = true, ISCBJDC = true, ISCBJSFP = true;

        public bool ISQKZP = true, ISQKHY = true, ISQKJDC = true, ISQKJSP = true;

        public DateTime dtZPLastCSDate, dtHYLastCSDate, dtJDCLastCSDate, dtJSPLastCSDate;

        public string CBZPMESS = "", CBHYMESS = "", CBJDCMESS = "", CBJSPMESS = "";

        public string QKZPMESS = "", QKHYMESS = "", QKJDCMESS = "", QKJSFPMESS = "";

        #endregion

        /// <summary>
        /// 检查税控设备状态, 读取各片区及其最近抄税日期
        /// </summary>
        public bool CheckStatus()
        {
            if (taxCard.TaxMode != CTaxCardMode.tacmNormal || taxCard.QYLX.ISTDQY)
            {
                log.Error("税控设备不在正常状态, 不能远程抄报");
                return false;
            }
            ISZP = Kinds(0).Count > 0;
            ISHY = Kinds(1).Count > 0;
            ISJDC = Kinds(2).Count > 0;
            ISJSP = Kinds(3).Count > 0;
            dtZPLastCSDate = LastCSDate(0);
            dtHYLastCSDate = LastCSDate(1);
            dtJDCLastCSDate = LastCSDate(2);
            dtJSPLastCSDate = LastCSDate(3);
            if (bByAuto)
            {
                return taxCard.StateInfo.InvTypeInfo.Exists(kind => kind.IsRepTime == 1);
            }
            return ISZP || ISHY || ISJDC || ISJSP;
        }

        /// <summary>
        /// 抄报 (mode: StatusValues code) or 清卡 (mode: ZP, HY, JDC, JSP) of one area
        /// </summary>
        public void ProcessMsg(string mode, string name)
        {
            string[] modes = { StatusValues.ModeDefault, StatusValues.ModeEleven, StatusValues.ModeTwelve, StatusValues.ModeForty };
            int area = Array.IndexOf(new string[] { "ZP", "HY", "JDC", "JSP" }, mode);
            bool clearing = area >= 0;
            if (!clearing)
            {
                area = Array.IndexOf(modes, mode);
            }
            if (area < 0)
            {
                throw new ArgumentException(mode);
            }
            bool ok = true;
            string mess = "";
            foreach (int kind in Kinds(area))
            {
                string error = clearing ? Clear(kind) : Report(kind);
                if (error != null)
                {
                    ok = false;
                    mess += mess.Contains(error) ? "" : error;
                }
            }
            DateTime date = LastCSDate(area);
            log.Info(name + (clearing ? " 清卡" : " 抄报") + (ok ? "成功" : "失败: " + mess));
            switch (area)
            {
                case 0:
                    dtZPLastCSDate = date;
                    if (clearing)
                    {
                        ISQKZP = ok;
                        QKZPMESS = mess;
                    }
                    else
                    {
                        ISCBZP = ok;
                        CBZPMESS = mess;
                    }
                    break;
                case 1:
                    dtHYLastCSDate = date;
                    if (clearing)
                    {
                        ISQKHY = ok;
                        QKHYMESS = mess;
                    }
                    else
                    {
                        ISCBHy = ok;
                        CBHYMESS = mess;
                    }
                    break;
                case 2:
                    dtJDCLastCSDate = date;
                    if (clearing)
                    {
                        ISQKJDC = ok;
                        QKJDCMESS = mess;
                    }
                    else
                    {
                        ISCBJDC = ok;
                        CBJDCMESS = mess;
                    }
                    break;
                default:
                    dtJSPLastCSDate = date;
                    if (clearing)
                    {
                        ISQKJSP = ok;
                        QKJSFPMESS = mess;
                    }
                    else
                    {
                        ISCBJSFP = ok;
                        CBJSPMESS = mess;
                    }
                    break;
            }
        }

        /// <summary>
        /// 抄报一个票种: null when done
        /// </summary>
        string Report(int kind)
        {
            InvTypeInfo info = Info(kind);
            if (info.IsRepTime != 1)
            {
                return null;
            }
            string ssq = taxCard.ReadRepData(kind);
            if (taxCard.RetCode != 0)
            {
                return taxCard.ErrCode + ";";
            }
            XmlDocument answer = Send("yccb/report", kind, ssq, taxCard.GetCardClock().ToString("yyyy-MM-dd"));
            if (answer == null || Field(answer, "returncode") != "0000")
            {
                return (answer == null ? taxCard.ErrCode : Field(answer, "returnmsg")) + ";";
            }
            taxCard.WriteRepResult(kind);
            return taxCard.RetCode == 0 ? null : taxCard.ErrCode + ";";
        }

        /// <summary>
        /// 清卡一个票种: null when done
        /// </summary>
        string Clear(int kind)
        {
            InvTypeInfo info = Info(kind);
            if ((info.ICRepInfo | info.JSPRepInfo) != 1)
            {
                return info.IsRepTime == 1 ? "未抄报;" : null;
            }
            string ssq = taxCard.ReadRepData(kind);
            if (taxCard.RetCode != 0)
            {
                return taxCard.ErrCode + ";";
            }
            XmlDocument answer = Send("yccb/clear", kind, ssq, taxCard.GetCSDate(kind)[0]);
            if (answer == null || Field(answer, "returncode") != "0000")
            {
                return (answer == null ? taxCard.ErrCode : Field(answer, "returnmsg")) + ";";
            }
            taxCard.WriteClearResult(kind, Field(answer, "sdrq"), Field(answer, "qkxx"));
            return taxCard.RetCode == 0 ? null : taxCard.ErrCode + ";";
        }

        /// <summary>
        /// 发送到税局; null when the send fails (its code in the card's RetCode)
        /// </summary>
        XmlDocument Send(string url, int kind, string ssq, string csrq)
        {
            string request = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><business id=\"YCCB\"><body>"
                + "<nsrsbh>" + SecurityElement.Escape(taxCard.TaxCode) + "</nsrsbh><fpzl>" + kind + "</fpzl>"
                + "<ssq>" + ssq + "</ssq><csrq>" + csrq + "</csrq></body></business>";
            string reply = "";
            int code = HttpsSender.SendMsg(url, request, ref reply);
            if (code != 0)
            {
                taxCard.RetCode = code;
                taxCard.ErrCode = "TCD_" + code;
                return null;
            }
            XmlDocument answer = new XmlDocument();
            try
            {
                answer.LoadXml(reply);
            }
            catch (XmlException)
            {
                answer.LoadXml("<business><body><returnmsg>税局返回数据格式错误</returnmsg></body></business>");
            }
            return answer;
        }

        static string Field(XmlDocument answer, string name)
        {
            XmlNode node = answer.SelectSingleNode("//" + name);
            return node == null ? "" : node.InnerText;
        }

        InvTypeInfo Info(int kind)
        {
            return taxCard.StateInfo.InvTypeInfo.Find(info => info.InvType == kind);
        }

        /// <summary>
        /// 片区的票种
        /// </summary>
        List<int> Kinds(int area)
        {
            SQXXLIST qylx = taxCard.QYLX;
            int eleKind = qylx.ISPTFPDZ ? taxCard.InvEleKindCode : 0;
            List<int> kinds = new List<int>();
            if (area == 0 && qylx.ISZYFP) kinds.Add(0);
            if (area == 0 && qylx.ISPTFP) kinds.Add(2);
            if (area == 0 && eleKind == 61) kinds.Add(61);
            if (area == 1 && qylx.ISHY) kinds.Add(11);
            if (area == 2 && qylx.ISJDC) kinds.Add(12);
            if (area == 2 && eleKind == 51) kinds.Add(51);
            if (area == 3 && qylx.ISPTFPJSP) kinds.Add(41);
            return kinds;
        }

        /// <summary>
        /// 片区的最近抄税日期 (its first kind's)
        /// </summary>
        DateTime LastCSDate(int area)
        {
            List<int> kinds = Kinds(area);
            return kinds.Count == 0 ? new DateTime() : Convert.ToDateTime(taxCard.GetCSDate(kinds[0])[0]);
        }
    }
}
