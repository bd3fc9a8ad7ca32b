// The tax bureau's invoice-volume services as the invoice-volume plug-in (007) sends them through
// HttpsSender, written for this project: online application, download of sold volumes, allotments
// to extension machines, their download and return, the reclaim of remaining volumes. Each answer
// is computed from the request and the taxpayer's file in the data folder, which every change is
// written back to:
//
//   fplygl/<tax code>.xml
//   <Taxpayer>
//     <Apply Kind="ZYFP|PTFP|JDC|HY|PTFPJSP|PTFPDZ" Name=".." TypeCode=".." Limit="n" />
//         a kind the taxpayer may apply for online; Limit: the invoices its pending applications may hold
//     <Application Id=".." Kind=".." TypeCode=".." Count=".." Time="yyyyMMddHHmmss" Status="1"
//                  Contact=".." Phone=".." Delivery="local|mail" Address=".." Confirmed="N" />
//         written by each accepted application (status 1: 网络发票申请)
//     <Offer InvType=".." TypeCode=".." HeadCode=".." Number=".." Date="yyyyMMdd" State=".." />
//         a volume sold for download: Offered, Sent (data handed out, waiting for the card's
//         confirmation), Downloaded, Reclaiming, Reclaimed; a request for part of one splits it
//     <Allotment Machine="n" InvType=".." TypeCode=".." HeadCode=".." Number=".." Date="yyyyMMdd" State=".." />
//         invoices the main machine allotted to extension machine n: Allotted, Sent, Downloaded
//         (by the extension machine), Returned
//   </Taxpayer>
//
// A volume's data is the UTF-8 text "kind,typecode,head,count" (the card stand-in's buffer, which
// adds the machine); a confirmation is Base64 of the UTF-8 upper-case hex MD5 of the tax code and
// the Base64 data the card sent, as the card stand-in checks it. Requests (UTF-8 XML bodies; the
// field names are those the plug-in writes):
//   PublicPlatForm                        the key-file administrator check: refused, always
//   inv_web_get_ycapply_request           kinds ZYFP/PTFP one may apply for, with the invoices left
//   inv_web_get_etax_ycapply              the other kinds, the same way
//   inv_web_ycapply_request               an application (DATA/COMMON or Service/PublicPart form)
//   tsp.ws.applyInvQuery(2)               the applications, by kind, status and day
//   INVQUERY                              the volumes offered, by day
//   downloadRequest(dzfp)                 hands out a requested (part of an) offered volume (for a
//                                         request of a kind and a count only: that many invoices of
//                                         the kind's first offered volume, or all it holds) and
//                                         confirms the one the card holds; downloadResult 04 while
//                                         volumes are offered, 00000000 when none is left
//   FpMonth, FpyzlMonth                   the same for the download service (FpyzlMonth for the
//                                         roll kind): confirms the volume the card holds
//                                         (FpMonthReq), hands out the one asked for
//                                         (FpyzlMonthReq); MessageType 0000, FpMonthOut with
//                                         FpMonthReq/TypeCode (the confirmation) and
//                                         FpyzlMonthOut/MonthRetData (the data)
//   SEARCH_INV_WEB_DOWNLOAD               downloaded volumes and allotments, by machine, kind, day
//   AllocateVolume, ReturnVolume          an allotment to an extension machine, its return
//   Services/ServiceDispatch              the allotments an extension machine may download
//   WEBUP-FPXZ/inputInvInfo|acceptInvInfo hands an allotment to its extension machine, confirms it
//   QueryChangeRecord, QueryAllocateInfor the allotments, by machine, state and day; a request
//                                         naming KPJH (the handling machine: only the main machine,
//                                         0, allots) and SYJH: the allotments waiting for SYJH
//   1119, URL_RECLAIM                     the main machine's remaining volumes, their reclaim
//   InvoiceRecovery                       the remaining volumes as 1119 asks, as doc1/newsign
//                                         (ReturnCode, ReturnCodeDescribe, one issueditem each:
//                                         fplx_Dm, Fpdm, Qshm, Fpfs)
//   FWQ_RECLAIM_DOWNFPMW_SERVICE          the reclaim for the reclaim service: confirms the volume
//                                         the card gives back (FPXX_YUANSHILINGYONG, FPMW its data),
//                                         takes the one asked back (FPXX_YJJKJCZ); CLIENT/RESPONSE
//                                         with RETURNCODE 0000, FPXX_YUANSHILINGYONG/FPMW (the
//                                         confirmation) and FPXX_YJJKJCZ/JBMW (the data)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace TaxServer
{
    static partial class Program
    {
        static readonly object fplyglLock = new object();

        static readonly Dictionary<string, Func<XElement, XElement>> fplygl = new Dictionary<string, Func<XElement, XElement>>
        {
            { "PublicPlatForm", AdminType },
            { "inv_web_get_ycapply_request", body => ApplyKinds(body, true) },
            { "inv_web_get_etax_ycapply", body => ApplyKinds(body, false) },
            { "inv_web_ycapply_request", Apply },
            { "tsp.ws.applyInvQuery", body => Applications(body, false) },
            { "tsp.ws.applyInvQuery2", body => Applications(body, true) },
            { "INVQUERY", Offers },
            { "downloadRequest", Download },
            { "downloadRequestdzfp", Download },
            { "FpMonth", MonthDownload },
            { "FpyzlMonth", MonthDownload },
            { "SEARCH_INV_WEB_DOWNLOAD", Downloads },
            { "AllocateVolume", body => AllotOrReturn(body, false) },
            { "ReturnVolume", body => AllotOrReturn(body, true) },
            { "Services/ServiceDispatch", Allotted },
            { "WEBUP-FPXZ/inputInvInfo", ExtensionDownload },
            { "WEBUP-FPXZ/acceptInvInfo", ExtensionDownload },
            { "QueryChangeRecord", AllotmentRecords },
            { "QueryAllocateInfor", AllotmentRecords },
            { "1119", Remaining },
            { "InvoiceRecovery", ReclaimList },
            { "URL_RECLAIM", Reclaim },
            { "FWQ_RECLAIM_DOWNFPMW_SERVICE", ReclaimDownload }
        };

        static readonly Dictionary<string, string> kindNames = new Dictionary<string, string>
        {
            { "0", "增值税专用发票" }, { "2", "增值税普通发票" }, { "11", "货物运输业增值税专用发票" },
            { "12", "机动车销售统一发票" }, { "41", "增值税普通发票(卷票)" }, { "51", "增值税电子普通发票" }
        };

        /// <summary>The answer to a request of the plug-in, null when the name is not one of them.</summary>
        static byte[] Fplygl(string name, string body)
        {
            Func<XElement, XElement> handle;
            if (!fplygl.TryGetValue(name, out handle))
            {
                return null;
            }
            lock (fplyglLock)
            {
                return Utf8(handle(XDocument.Parse(body).Root).ToString(SaveOptions.DisableFormatting));
            }
        }

        static XElement AdminType(XElement body)
        {
            return new XElement("business", new XElement("returncode", "1001"),
                new XElement("returninfo", "纳税人 " + body.Descendants().Last().Value + " 未获管理员授权"));
        }

        // ---- online application ----

        static XElement ApplyKinds(XElement body, bool paper)
        {
            string nsrsbh = paper ? Field(body, "TAX_CODE") : Field(body, "DutyParagraph");
            XElement taxpayer = Taxpayer(nsrsbh);
            IEnumerable<XElement> kinds = taxpayer == null ? new XElement[0]
                : taxpayer.Elements("Apply").Where(k => (Attr(k, "Kind") == "ZYFP" || Attr(k, "Kind") == "PTFP") == paper);
            string code = taxpayer == null ? "1001" : "0000";
            string message = taxpayer == null ? "纳税人 " + nsrsbh + " 未开通网上申领" : "可申领 " + kinds.Count() + " 种发票";
            if (paper)
            {
                return new XElement("DATA", new XElement("RETURN", new XElement("RETURNCODE", code), new XElement("RETURNMESSAGE", message)),
                    new XElement("DATAS", new XElement("RESULTS", kinds.Select(k => new XElement("RESULT", new XElement("FPLXDM", Attr(k, "Kind")),
                        new XElement("FPLXMC", Attr(k, "Name")), new XElement("EXT_DEVICE_CODE", Attr(k, "TypeCode")),
                        new XElement("EXT_INVOICE_ID", Left(taxpayer, k)))))));
            }
            return new XElement("data", new XElement("return_code", code), new XElement("return_message", message),
                new XElement("response", new XElement("rows", kinds.Select(k => new XElement("row", new XElement("EXT_INVOICE_TYPE", Attr(k, "Kind")),
                    new XElement("EXT_DEVICE_CODE", Attr(k, "TypeCode")), new XElement("EXT_INVOICE_ID", Left(taxpayer, k)))))));
        }

        /// <summary>The invoices of the kind still to be applied for: its limit less its pending applications.</summary>
        static int Left(XElement taxpayer, XElement kind)
        {
            return Number(kind, "Limit") - taxpayer.Elements("Application").Where(a => Attr(a, "Kind") == Attr(kind, "Kind") && Attr(a, "Status") == "1")
                .Sum(a => Number(a, "Count"));
        }

        static XElement Apply(XElement body)
        {
            bool paper = body.Name == "DATA";
            string nsrsbh = Field(body, paper ? "TAX_CODE" : "DutyParagraph");
            string kindCode = Field(body, paper ? "TYPE_ZYFP" : "InvType");
            XElement taxpayer = Taxpayer(nsrsbh);
            XElement kind = taxpayer == null ? null : taxpayer.Elements("Apply").FirstOrDefault(k => Attr(k, "Kind") == kindCode);
            int count;
            bool mail = paper ? Field(body, "IS_PRINTER") == "0" : Field(body, "IsLocalPrint") == "08";
            XElement address = body.Descendants(paper ? "ADDRESS_ELEMENT" : "AddressElement").FirstOrDefault();
            string code = "0000";
            string message;
            if (kind == null)
            {
                code = "1001";
                message = taxpayer == null ? "纳税人 " + nsrsbh + " 未开通网上申领" : "不能在线申领 " + kindCode;
            }
            else if (Field(body, paper ? "EXT_DEVICE_CODE" : "ExtDeviceCode") != Attr(kind, "TypeCode"))
            {
                code = "1002";
                message = "发票代码与可申领的发票不符";
            }
            else if (!int.TryParse(Field(body, paper ? "EXT_INVOICE_ID" : "ExtInvoiceID"), out count) || count <= 0 || count > Left(taxpayer, kind))
            {
                code = "1003";
                message = "申领份数应在 1 到 " + Left(taxpayer, kind) + " 之间";
            }
            else if (Field(body, paper ? "RPTNAME" : "RptName") == "" || Field(body, paper ? "RPTTEL" : "RptTel") == "")
            {
                code = "1004";
                message = "联系人和联系电话不能为空";
            }
            else if (mail && (address == null || address.Elements().First().Value == ""))
            {
                code = "1005";
                message = "邮寄需要收件地址";
            }
            else
            {
                DateTime time;
                if (paper || !DateTime.TryParseExact(Field(body, "DateTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    time = DateTime.Now;
                }
                string id = "SQ" + time.ToString("yyyyMMdd") + (taxpayer.Elements("Application").Count() + 1).ToString("0000");
                taxpayer.Add(new XElement("Application", new XAttribute("Id", id), new XAttribute("Kind", kindCode), new XAttribute("TypeCode", Attr(kind, "TypeCode")),
                    new XAttribute("Count", count), new XAttribute("Time", time.ToString("yyyyMMddHHmmss")), new XAttribute("Status", "1"),
                    new XAttribute("Contact", Field(body, paper ? "RPTNAME" : "RptName")), new XAttribute("Phone", Field(body, paper ? "RPTTEL" : "RptTel")),
                    new XAttribute("Delivery", mail ? "mail" : "local"), new XAttribute("Address", mail ? string.Join(" ", address.Elements().Select(e => e.Value).Where(v => v != "")) : ""),
                    new XAttribute("Confirmed", "N")));
                Save(nsrsbh, taxpayer);
                message = "申请已受理，受理序号 " + id;
            }
            if (paper)
            {
                return new XElement("DATA", new XElement("RETURN", new XElement("RETURNCODE", code), new XElement("RETURNMESSAGE", message)),
                    new XElement("DATAS", new XElement("TIPS", message)));
            }
            return new XElement("DATA", new XElement("RETURN_CODE", code), new XElement("RETURN_MESSAGE", message), new XElement("RESPONSE", new XElement("TIPS", message)));
        }

        static XElement Applications(XElement body, bool stationList)
        {
            string nsrsbh = Field(body, "TAXCODE");
            XElement taxpayer = Taxpayer(nsrsbh);
            string kind = Field(body, "FPZL");
            string status = Field(body, stationList ? "SQZT" : "JYBSH");
            List<XElement> found = taxpayer == null ? new List<XElement>() : taxpayer.Elements("Application")
                .Where(a => (kind == "" || kind == Attr(a, "Kind") || kind == "FPLX_" + Attr(a, "Kind")) && (status == "" || status == Attr(a, "Status"))
                    && Within(Attr(a, "Time").Substring(0, 8), Field(body, "FKQSSJ"), Field(body, "FKJSSJ")))
                .ToList();
            string code = taxpayer == null ? "1001" : "0000";
            string message = taxpayer == null ? "纳税人 " + nsrsbh + " 未开通网上申领" : "共 " + found.Count + " 条申请";
            if (stationList)
            {
                return new XElement("returnStateInfo", new XElement("returnCode", code), new XElement("returnMessage", message));
            }
            return new XElement("REPONSE_WEBAPPLYQUERY_BACK", new XElement("RETURNCODE", code), new XElement("RETURNMSG", message),
                new XElement("RESPONSE", found.Select(a => new XElement("WEBAPPLYINFOS", new XElement("FPZL", Attr(a, "Kind")), new XElement("FPZLDM", Attr(a, "TypeCode")),
                    new XElement("FPZLMC", taxpayer.Elements("Apply").Where(k => Attr(k, "Kind") == Attr(a, "Kind")).Select(k => Attr(k, "Name")).FirstOrDefault()),
                    new XElement("FPFPSL", Attr(a, "Count")), new XElement("SQSJ", Attr(a, "Time")), new XElement("SQLSH", Attr(a, "Id")),
                    new XElement("SQZT", Attr(a, "Status")), new XElement("SQZTXX", Attr(a, "Status") == "1" ? "网络发票申请" : Attr(a, "Status") == "2" ? "网络发票领购" : "领购成功"),
                    new XElement("CONFIRMED", Attr(a, "Confirmed"))))));
        }

        // ---- download of sold volumes ----

        static XElement Offers(XElement body)
        {
            string nsrsbh = Field(body, "TaxCode");
            XElement taxpayer = Taxpayer(nsrsbh);
            List<XElement> offered = taxpayer == null ? new List<XElement>() : taxpayer.Elements("Offer")
                .Where(o => Attr(o, "State") == "Offered" && Within(Attr(o, "Date"), Field(body, "BeginTime"), Field(body, "EndTime"))).ToList();
            return new XElement("Response", new XElement("Code", taxpayer == null ? "1001" : "0000"),
                new XElement("Mess", taxpayer == null ? "纳税人 " + nsrsbh + " 没有可下载的发票" : "可下载 " + offered.Count + " 卷"),
                new XElement("Body", offered.Select(o => new XElement("FPLB", new XElement("InvType", Attr(o, "InvType")), new XElement("TypeCode", Attr(o, "TypeCode")),
                    new XElement("HeadCode", Attr(o, "HeadCode")), new XElement("Number", Attr(o, "Number")), new XElement("Date", Attr(o, "Date") + "000000")))));
        }

        static XElement Download(XElement body)
        {
            XElement key = body.Element("key");
            string nsrsbh = Field(key, "infoTaxpayerID");
            XElement taxpayer = Taxpayer(nsrsbh);
            XElement held = key.Element("volumeReqInfo");
            XElement wanted = key.Element("invInfo");
            XElement heldOffer;
            XElement wantedOffer;
            string error = DownloadStep(taxpayer, nsrsbh, Field(key, "infoTaxpayerIDCheck"), held == null ? null : Key(held, "InvType", "TypeCode", "HeadCode", "Number"),
                wanted == null ? null : Key(wanted, "InvType", "TypeCode", "HeadCode", "Number"), out heldOffer, out wantedOffer);
            XElement data = new XElement("data");
            if (error == null && heldOffer != null)
            {
                data.Add(new XElement("volumeReqInfo", new XElement("InvType", Attr(heldOffer, "InvType")), new XElement("authorizeFile", Confirmation(nsrsbh, Field(held, "randSeed")))));
            }
            if (error == null && wantedOffer != null)
            {
                data.Add(new XElement("invInfo", new XElement("InvType", Attr(wantedOffer, "InvType")), new XElement("signData", VolumeData(wantedOffer))));
            }
            string result = error != null ? (held != null && heldOffer == null ? "03" : "01")
                : taxpayer.Elements("Offer").Any(o => Attr(o, "State") == "Offered") ? "04" : "00000000";
            return new XElement("downloadRspMsg", new XElement("resultMsg", new XElement("downloadResult", result), new XElement("errMsg", error ?? "")), data);
        }

        /// <summary>
        /// The month's download (DownloadExcuteService): FpMonthReq is the volume the card holds,
        /// SoftVersion its Base64 data; FpyzlMonthReq the volume asked for, as in downloadRequest.
        /// </summary>
        static XElement MonthDownload(XElement body)
        {
            string nsrsbh = Field(body, "TaxCode");
            XElement held = body.Descendants("FpMonthReq").FirstOrDefault();
            XElement wanted = body.Descendants("FpyzlMonthReq").FirstOrDefault();
            XElement heldOffer;
            XElement wantedOffer;
            string error = DownloadStep(Taxpayer(nsrsbh), nsrsbh, Field(body, "HashTaxCode"), held == null ? null : Key(held, "Type", "TypeCode", "FpCode", "FpNum"),
                wanted == null ? null : Key(wanted, "Type", "TypeCode", "FpCode", "FpNum"), out heldOffer, out wantedOffer);
            XElement month = new XElement("FpMonthOut");
            if (error == null && heldOffer != null)
            {
                month.Add(new XElement("FpMonthReq", new XElement("Type", Attr(heldOffer, "InvType")), new XElement("TypeCode", Confirmation(nsrsbh, Field(held, "SoftVersion")))));
            }
            if (error == null && wantedOffer != null)
            {
                month.Add(new XElement("FpyzlMonthOut", new XElement("Type", Attr(wantedOffer, "InvType")), new XElement("MonthRetData", VolumeData(wantedOffer))));
            }
            return new XElement("Fpxz_DownLoadOut", new XElement("ReturnStateInfo", new XElement("MessageType", error == null ? "0000" : "1001"),
                new XElement("ReturnMsg", error ?? "")), month);
        }

        /// <summary>
        /// The offers the card holds (Sent) and asks for (Offered, split to the part asked for); the
        /// error, or null when the first is confirmed (Downloaded), the second handed out (Sent)
        /// and both are written back.
        /// </summary>
        static string DownloadStep(XElement taxpayer, string nsrsbh, string check, string[] heldKey, string[] wantedKey, out XElement heldOffer, out XElement wantedOffer)
        {
            heldOffer = heldKey == null || taxpayer == null ? null : Find(taxpayer.Elements("Offer"), heldKey, "Sent");
            wantedOffer = wantedKey == null || taxpayer == null ? null : Part(taxpayer.Elements("Offer"), ByCount(taxpayer, wantedKey), "Offered");
            string error = taxpayer == null ? "纳税人 " + nsrsbh + " 没有可下载的发票"
                : check != HashCheck(nsrsbh) ? "纳税人识别号校验码不符"
                : heldKey != null && heldOffer == null ? "待确认的发票段不是本纳税人下载的发票"
                : wantedKey != null && wantedOffer == null ? "发票号码不在可下载的发票段内" : null;
            if (error != null)
            {
                return error;
            }
            if (heldOffer != null)
            {
                heldOffer.SetAttributeValue("State", "Downloaded");
            }
            if (wantedOffer != null)
            {
                wantedOffer.SetAttributeValue("State", "Sent");
            }
            Save(nsrsbh, taxpayer);
            return null;
        }

        /// <summary>
        /// An electronic request names only the kind and a count (no type code): the first offered
        /// volume of the kind gives that many invoices, or all it holds.
        /// </summary>
        static string[] ByCount(XElement taxpayer, string[] key)
        {
            XElement offer = key[1] != "" ? null : taxpayer.Elements("Offer").FirstOrDefault(o => Attr(o, "State") == "Offered" && Attr(o, "InvType") == key[0]);
            int count;
            return offer == null || !int.TryParse(key[3], out count) ? key
                : new[] { key[0], Attr(offer, "TypeCode"), Attr(offer, "HeadCode"), Math.Min(count, Number(offer, "Number")).ToString() };
        }

        static XElement Downloads(XElement body)
        {
            string nsrsbh = Field(body, "FPQQLSH");
            XElement taxpayer = Taxpayer(nsrsbh);
            string machine = Field(body, "SBBH");
            string kind = Field(body, "FPZL");
            List<XElement> found = taxpayer == null ? new List<XElement>() : taxpayer.Elements("Offer").Where(o => Attr(o, "State") == "Downloaded")
                .Concat(taxpayer.Elements("Allotment").Where(a => Attr(a, "State") == "Downloaded"))
                .Where(v => (machine == "" || machine == (Attr(v, "Machine") == "" ? "0" : Attr(v, "Machine"))) && (kind == "" || kind == Attr(v, "InvType"))
                    && Within(Attr(v, "Date"), Field(body, "KPRQQSRQ"), Field(body, "KPRQJZRQ")))
                .ToList();
            return new XElement("RESULT", new XElement("CODE", taxpayer == null ? "1001" : "0000"),
                new XElement("DESCRIPTION", taxpayer == null ? "纳税人 " + nsrsbh + " 没有下载记录" : "共 " + found.Count + " 卷"),
                new XElement("FPCXTJS", found.Select(v => new XElement("FPCXTJ", new XElement("SBBH", Attr(v, "Machine") == "" ? "0" : Attr(v, "Machine")),
                    new XElement("FPZL", Attr(v, "InvType")), new XElement("FPDM", Attr(v, "TypeCode")), new XElement("QSHM", Attr(v, "HeadCode")),
                    new XElement("ZZHM", Last(v)), new XElement("FPFS", Attr(v, "Number")), new XElement("KPRQ", Attr(v, "Date"))))));
        }

        // ---- extension machines ----

        /// <summary>
        /// An allotment the main machine made, or a volume an extension machine returns: body
        /// nsrsbh, hardid_no (the sender's machine) and slxx (kind, type code, first number, count,
        /// Base64 data with the extension machine last, in that order).
        /// </summary>
        static XElement AllotOrReturn(XElement body, bool giveBack)
        {
            XElement content = body.Element("body");
            string nsrsbh = Field(content, "nsrsbh");
            XElement taxpayer = Taxpayer(nsrsbh);
            string[] slxx = content.Element("slxx").Elements().Select(e => e.Value).ToArray();
            string[] data = Encoding.UTF8.GetString(Convert.FromBase64String(slxx[4])).Split(',');
            string sender = Field(content, "hardid_no");
            XElement volume = new XElement("Allotment", new XAttribute("Machine", data.Length > 4 ? data[4] : ""), new XAttribute("InvType", slxx[0]),
                new XAttribute("TypeCode", slxx[1]), new XAttribute("HeadCode", slxx[2].TrimStart('0')), new XAttribute("Number", slxx[3]), new XAttribute("Date", DateTime.Now.ToString("yyyyMMdd")));
            XElement allotment = taxpayer == null || !giveBack ? null
                : Part(taxpayer.Elements("Allotment").Where(a => Attr(a, "Machine") == Attr(volume, "Machine")), Key(volume), "Downloaded", "Allotted");
            string error = taxpayer == null ? "纳税人 " + nsrsbh + " 未登记"
                : data.Length < 5 || data[0] != slxx[0] || data[1] != slxx[1] || data[2] != Attr(volume, "HeadCode") || data[3] != slxx[3] ? "发票卷信息与数据不符"
                : giveBack && allotment == null ? "分机 " + Attr(volume, "Machine") + " 没有这段发票"
                : !giveBack && (sender != "0" || Number(volume, "Machine") <= 0) ? "只有主机可以向分机分配发票" : null;
            if (error == null)
            {
                if (giveBack)
                {
                    allotment.SetAttributeValue("State", "Returned");
                }
                else
                {
                    volume.Add(new XAttribute("State", "Allotted"));
                    taxpayer.Add(volume);
                }
                Save(nsrsbh, taxpayer);
            }
            return new XElement("business", new XElement("returncode", error == null ? "0000" : "1001"), new XElement("returninfo", error ?? ""),
                new XElement("body", new XElement("FPXXBB_JM", error == null ? Confirmation(nsrsbh, slxx[4]) : "")));
        }

        static XElement Allotted(XElement body)
        {
            XElement taxpayer = Taxpayer(Field(body, "NSRSBH"));
            List<XElement> found = taxpayer == null ? new List<XElement>() : taxpayer.Elements("Allotment")
                .Where(a => Attr(a, "Machine") == Field(body, "JQBH") && Attr(a, "State") == "Allotted" && Within(Attr(a, "Date"), Field(body, "KPJH"), Field(body, "SYJH"))).ToList();
            return new XElement("Service", new XElement("Body", new XElement("Code", taxpayer == null ? "1001" : "0000"),
                new XElement("ReturnMsg", taxpayer == null ? "纳税人未登记" : "分机 " + Field(body, "JQBH") + " 可下载 " + found.Count + " 卷"),
                new XElement("Tax_Card", new XElement("FrmUserRequestFpDataList", found.Select(a => new XElement("ListItem", new XElement("Bsort", Attr(a, "InvType")),
                    new XElement("TypeCode", Attr(a, "TypeCode")), new XElement("HeadNum", Attr(a, "HeadCode")), new XElement("Number", Attr(a, "Number")),
                    new XElement("Sqrq", Attr(a, "Date") + "0000")))))));
        }

        static XElement ExtensionDownload(XElement body)
        {
            XElement input = body.Element("input");
            string nsrsbh = Field(input, "FPXZSQLX");
            XElement taxpayer = Taxpayer(nsrsbh);
            IEnumerable<XElement> own = taxpayer == null ? new XElement[0] : taxpayer.Elements("Allotment").Where(a => Attr(a, "Machine") == Field(input, "JQBH"));
            XElement local = input.Element("LocalFPZ");
            XElement ticket = input.Element("TickFPZ");
            XElement held = local == null ? null : Find(own, Key(local, "FPZL", "FPZHM", "FPQSH", "SZ"), "Sent");
            XElement wanted = ticket == null ? null : Find(own, Key(ticket, "FPZL", "FPZHM", "FPQSH", "SZ"), "Allotted");
            string error = taxpayer == null ? "纳税人未登记" : Field(input, "SBBH") != HashCheck(nsrsbh) ? "纳税人识别号校验码不符"
                : local != null && held == null ? "待确认的发票段不是分配给本机的发票" : ticket != null && wanted == null ? "没有分配给本机的这段发票" : null;
            XElement retdata = new XElement("retdata");
            if (error == null)
            {
                if (held != null)
                {
                    held.SetAttributeValue("State", "Downloaded");
                    retdata.Add(new XElement("LocalFPZ", new XElement("FPZL", Attr(held, "InvType")), new XElement("SQM", Confirmation(nsrsbh, Field(local, "SQM")))));
                }
                if (wanted != null)
                {
                    wanted.SetAttributeValue("State", "Sent");
                    retdata.Add(new XElement("TickFPZ", new XElement("FPZL", Attr(wanted, "InvType")), new XElement("WLFPKLNR", VolumeData(wanted))));
                }
                Save(nsrsbh, taxpayer);
            }
            return new XElement("result", new XElement("returncode", error == null ? "0" : "1"), new XElement("returnmessage", error ?? ""), retdata);
        }

        static XElement AllotmentRecords(XElement body)
        {
            XElement taxpayer = Taxpayer(Field(body, "NSRSBH"));
            // the download query names the handling machine (KPJH; the main machine, 0, allots) and the using one (SYJH): what waits for it
            bool download = body.Descendants("KPJH").Any();
            string machine = !download ? Field(body, "SBBH") : Field(body, "KPJH") == "0" ? Field(body, "SYJH") : "-";
            string pushed = download ? "0" : Field(body, "JKZT");
            string cancelled = Field(body, "XQZT");
            List<XElement> found = taxpayer == null ? new List<XElement>() : taxpayer.Elements("Allotment")
                .Where(a => (machine == "" || machine == Attr(a, "Machine"))
                    && (pushed == "" || (pushed == "0" && Attr(a, "State") == "Allotted") || (pushed == "1" && Attr(a, "State") != "Allotted"))
                    && (cancelled == "" || (cancelled == "0") == (Attr(a, "State") != "Returned"))
                    && Within(Attr(a, "Date"), Field(body, "QSRQ").Replace("-", ""), Field(body, "JZRQ").Replace("-", "")))
                .ToList();
            Dictionary<string, string> states = new Dictionary<string, string> { { "Allotted", "已分配" }, { "Sent", "下载中" }, { "Downloaded", "已下载" }, { "Returned", "已退回" } };
            return new XElement("business", new XElement("returncode", taxpayer == null ? "1001" : "0000"), new XElement("returninfo", taxpayer == null ? "纳税人未登记" : ""),
                new XElement("body", found.Select(a => new XElement("record", new XElement("machineNum", Attr(a, "Machine")),
                    new XElement("typeName", kindNames.ContainsKey(Attr(a, "InvType")) ? kindNames[Attr(a, "InvType")] : Attr(a, "InvType")),
                    new XElement("typeCode", Attr(a, "TypeCode")), new XElement("startNum", Number(a, "HeadCode").ToString("00000000")),
                    new XElement("endNum", Last(a)), new XElement("count", Attr(a, "Number")),
                    new XElement("buyDate", DateTime.ParseExact(Attr(a, "Date"), "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd")),
                    new XElement("allocStatus", states[Attr(a, "State")])))));
        }

        // ---- reclaim of the main machine's remaining volumes ----

        /// <summary>The downloaded volumes the main machine still holds: not allotted to an extension machine, or returned by it.</summary>
        static List<XElement> Holdings(XElement taxpayer)
        {
            List<XElement> away = taxpayer.Elements("Allotment").Where(a => Attr(a, "State") != "Returned").ToList();
            List<XElement> held = new List<XElement>();
            foreach (XElement offer in taxpayer.Elements("Offer").Where(o => Attr(o, "State") == "Downloaded"))
            {
                int head = Number(offer, "HeadCode");
                int last = head + Number(offer, "Number") - 1;
                foreach (XElement a in away.Where(a => Attr(a, "TypeCode") == Attr(offer, "TypeCode")).OrderBy(a => Number(a, "HeadCode")))
                {
                    int from = Number(a, "HeadCode");
                    int to = from + Number(a, "Number") - 1;
                    if (to < head || from > last)
                    {
                        continue;
                    }
                    if (from > head)
                    {
                        held.Add(Range(offer, head, from - 1));
                    }
                    head = to + 1;
                }
                if (head <= last)
                {
                    held.Add(Range(offer, head, last));
                }
            }
            return held;
        }

        /// <summary>The main machine's (SBBH empty or 0) remaining volumes of the kind (FPZL) bought in the days (QSRQ, JZRQ).</summary>
        static List<XElement> Reclaimable(XElement taxpayer, XElement body)
        {
            string kind = Field(body, "FPZL");
            return taxpayer == null || (Field(body, "SBBH") != "" && Field(body, "SBBH") != "0") ? new List<XElement>() : Holdings(taxpayer)
                .Where(v => (kind == "" || kind == Attr(v, "InvType")) && Within(Attr(v, "Date"), Field(body, "QSRQ").Replace("-", ""), Field(body, "JZRQ").Replace("-", ""))).ToList();
        }

        static XElement Remaining(XElement body)
        {
            XElement taxpayer = Taxpayer(Field(body, "NSRSBH"));
            List<XElement> found = Reclaimable(taxpayer, body);
            return new XElement("business", new XElement("returnStateInfo", new XElement("returnCode", taxpayer == null ? "1001" : "0000"),
                    new XElement("returnMessage", taxpayer == null ? "纳税人未登记" : "可回收 " + found.Count + " 卷")),
                new XElement("responseData", new XElement("content", new XElement("volumes", found.Select(v => new XElement("volume", new XElement("machineNum", "0"),
                    new XElement("invType", Attr(v, "InvType")), new XElement("typeCode", Attr(v, "TypeCode")), new XElement("headCode", Attr(v, "HeadCode")),
                    new XElement("number", Attr(v, "Number")), new XElement("volumeStatus", Field(body, "CXLX") == "10" ? "税局人员" : "公共人员"),
                    new XElement("buyDate", Attr(v, "Date") + "0000")))))));
        }

        /// <summary>The reclaim query (ReclaimQueryService): the same volumes, in the doc1/newsign form of the return service's replies.</summary>
        static XElement ReclaimList(XElement body)
        {
            XElement taxpayer = Taxpayer(Field(body, "NSRSBH"));
            List<XElement> found = Reclaimable(taxpayer, body);
            return new XElement("doc1", new XElement("newsign", new XElement("ReturnCode", taxpayer == null ? "1001" : "0000"),
                new XElement("ReturnCodeDescribe", taxpayer == null ? "纳税人未登记" : "可回收 " + found.Count + " 卷"),
                found.Select(v => new XElement("issueditem", new XElement("fplx_Dm", Attr(v, "InvType")), new XElement("Fpdm", Attr(v, "TypeCode")),
                    new XElement("Qshm", Attr(v, "HeadCode")), new XElement("Fpfs", Attr(v, "Number"))))));
        }

        static XElement Reclaim(XElement body)
        {
            XElement payer = body.Element("taxPayer");
            string nsrsbh = Field(payer, "taxCode");
            XElement taxpayer = Taxpayer(nsrsbh);
            XElement held = payer.Element("reqNo");
            XElement wanted = payer.Element("reqCond");
            XElement heldOffer;
            XElement part;
            string error = ReclaimStep(taxpayer, nsrsbh, Field(payer, "shTaxCode"), held == null ? null : Key(held, "invType", "typeCode", "headCode", "number"),
                wanted == null ? null : Key(wanted, "invType", "typeCode", "headCode", "number"), out heldOffer, out part);
            XElement secret = new XElement("secretInfo");
            if (heldOffer != null)
            {
                secret.Add(new XElement("reqNo", new XElement("invType", Attr(heldOffer, "InvType")), new XElement("cipherText", Confirmation(nsrsbh, Field(held, "cipherText")))));
            }
            if (part != null)
            {
                secret.Add(new XElement("reqCond", new XElement("invType", Attr(part, "InvType")), new XElement("machineNo", VolumeData(part))));
            }
            return new XElement("PackageXML", new XElement("respFlag", error == null ? "0" : "1"), new XElement("resultDesc", error ?? ""), secret);
        }

        /// <summary>
        /// The reclaim service's exchange (ReclaimExcuteService): FPXX_YUANSHILINGYONG is the
        /// volume the card is giving back, FPMW its Base64 data; FPXX_YJJKJCZ the volume asked back.
        /// </summary>
        static XElement ReclaimDownload(XElement body)
        {
            string nsrsbh = Field(body, "NSRSBH");
            XElement held = body.Descendants("FPXX_YUANSHILINGYONG").FirstOrDefault();
            XElement wanted = body.Descendants("FPXX_YJJKJCZ").FirstOrDefault();
            XElement heldOffer;
            XElement part;
            string error = ReclaimStep(Taxpayer(nsrsbh), nsrsbh, Field(body, "SBBHWB"), held == null ? null : Key(held, "FPLXDM", "FPZLDM", "FPQSH", "FPFS"),
                wanted == null ? null : Key(wanted, "FPLXDM", "FPZLDM", "FPQSH", "FPFS"), out heldOffer, out part);
            XElement response = new XElement("RESPONSE", new XElement("RETURNCODE", error == null ? "0000" : "1001"), new XElement("RETURNMESSAGE", error ?? ""));
            if (heldOffer != null)
            {
                response.Add(new XElement("FPXX_YUANSHILINGYONG", new XElement("FPLXDM", Attr(heldOffer, "InvType")), new XElement("FPMW", Confirmation(nsrsbh, Field(held, "FPMW")))));
            }
            if (part != null)
            {
                response.Add(new XElement("FPXX_YJJKJCZ", new XElement("FPLXDM", Attr(part, "InvType")), new XElement("JBMW", VolumeData(part))));
            }
            return new XElement("CLIENT", response);
        }

        /// <summary>
        /// Confirms the volume the card gives back (Reclaiming: Reclaimed) and takes the remaining
        /// volume asked back (its offer's numbers: Reclaiming); the error, or null when done and
        /// written back. heldOffer and part are null unless done.
        /// </summary>
        static string ReclaimStep(XElement taxpayer, string nsrsbh, string check, string[] heldKey, string[] wantedKey, out XElement heldOffer, out XElement part)
        {
            heldOffer = heldKey == null || taxpayer == null ? null : Find(taxpayer.Elements("Offer"), heldKey, "Reclaiming");
            XElement holding = wantedKey == null || taxpayer == null ? null : Find(Holdings(taxpayer), wantedKey, "Downloaded");
            part = null;
            string error = taxpayer == null ? "纳税人未登记" : check != HashCheck(nsrsbh) ? "纳税人识别号校验码不符"
                : heldKey != null && heldOffer == null ? "待确认的发票段不在回收中" : wantedKey != null && holding == null ? "主机没有这段可回收的发票" : null;
            if (error != null)
            {
                heldOffer = null;
                return error;
            }
            if (heldOffer != null)
            {
                heldOffer.SetAttributeValue("State", "Reclaimed");
            }
            if (holding != null)
            {
                part = Part(taxpayer.Elements("Offer"), Key(holding), "Downloaded");
                part.SetAttributeValue("State", "Reclaiming");
            }
            Save(nsrsbh, taxpayer);
            return null;
        }

        // ---- the taxpayer's file and volumes ----

        static string FplyglFile(string nsrsbh)
        {
            return Path.Combine(dataDir, "fplygl", nsrsbh + ".xml");
        }

        static XElement Taxpayer(string nsrsbh)
        {
            string file = FplyglFile(nsrsbh);
            return nsrsbh != "" && nsrsbh == Path.GetFileName(nsrsbh) && File.Exists(file) ? XDocument.Load(file).Root : null;
        }

        static void Save(string nsrsbh, XElement taxpayer)
        {
            taxpayer.Document.Save(FplyglFile(nsrsbh));
        }

        /// <summary>The request's kind, type code, first number and count, from its fields of these names.</summary>
        static string[] Key(XElement request, params string[] names)
        {
            return names.Select(n => Field(request, n)).Select((v, i) => i == 2 ? v.TrimStart('0') : v).ToArray();
        }

        static string[] Key(XElement volume)
        {
            return new[] { Attr(volume, "InvType"), Attr(volume, "TypeCode"), Attr(volume, "HeadCode"), Attr(volume, "Number") };
        }

        /// <summary>The volume in one of the states whose kind, type code, first number and count are the key's.</summary>
        static XElement Find(IEnumerable<XElement> volumes, string[] key, params string[] states)
        {
            return volumes.FirstOrDefault(v => states.Contains(Attr(v, "State")) && Key(v).SequenceEqual(key));
        }

        /// <summary>
        /// The requested numbers as a volume of their own: the volume in one of the states that
        /// holds them is split into the part before, the requested part and the part after.
        /// </summary>
        static XElement Part(IEnumerable<XElement> volumes, string[] key, params string[] states)
        {
            int from;
            int number;
            if (!int.TryParse(key[2], out from) || !int.TryParse(key[3], out number) || number <= 0)
            {
                return null;
            }
            XElement volume = volumes.FirstOrDefault(v => states.Contains(Attr(v, "State")) && Attr(v, "InvType") == key[0]
                && Attr(v, "TypeCode") == key[1] && Number(v, "HeadCode") <= from && from + number - 1 <= Number(v, "HeadCode") + Number(v, "Number") - 1);
            if (volume == null)
            {
                return null;
            }
            int last = Number(volume, "HeadCode") + Number(volume, "Number") - 1;
            if (from > Number(volume, "HeadCode"))
            {
                volume.AddBeforeSelf(Range(volume, Number(volume, "HeadCode"), from - 1));
            }
            if (from + number - 1 < last)
            {
                volume.AddAfterSelf(Range(volume, from + number, last));
            }
            volume.SetAttributeValue("HeadCode", from);
            volume.SetAttributeValue("Number", number);
            return volume;
        }

        static XElement Range(XElement volume, int head, int last)
        {
            XElement part = new XElement(volume);
            part.SetAttributeValue("HeadCode", head);
            part.SetAttributeValue("Number", last - head + 1);
            return part;
        }

        static string VolumeData(XElement volume)
        {
            return Convert.ToBase64String(Utf8(Attr(volume, "InvType") + "," + Attr(volume, "TypeCode") + "," + Attr(volume, "HeadCode") + "," + Attr(volume, "Number")));
        }

        static string Confirmation(string nsrsbh, string base64Data)
        {
            return Convert.ToBase64String(Utf8(Md5(nsrsbh + base64Data).ToUpperInvariant()));
        }

        /// <summary>The card's check of its tax code: the first nine characters of its MD5, each as three decimal digits.</summary>
        static string HashCheck(string nsrsbh)
        {
            return string.Concat(Encoding.ASCII.GetBytes(Md5(nsrsbh).ToUpperInvariant()).Take(9).Select(b => b.ToString("000")));
        }

        static string Last(XElement volume)
        {
            return (Number(volume, "HeadCode") + Number(volume, "Number") - 1).ToString("00000000");
        }

        /// <summary>Whether the day (yyyyMMdd) lies from the first to the last day given (yyyyMMdd or yyyy-MM-dd; empty: open).</summary>
        static bool Within(string day, string first, string last)
        {
            return (first == "" || string.CompareOrdinal(day, first.Replace("-", "")) >= 0) && (last == "" || string.CompareOrdinal(day, last.Replace("-", "")) <= 0);
        }

        static string Field(XElement parent, string name)
        {
            XElement field = parent.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            return field == null ? "" : field.Value.Trim();
        }

        static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? "";
        }

        static int Number(XElement element, string name)
        {
            int value;
            return int.TryParse(Attr(element, name), out value) ? value : 0;
        }
    }
}
