// Stand-in for the tax bureau / service centre servers, written for this project: a small HTTP
// server on 127.0.0.1 that answers what this project's code sends, each answer computed from the
// request and from the data folder (users, versions, update files); no canned answers.
//
// Start: TaxServer.exe [port (18080)] [data folder (the TaxServer folder beside the exe)]
// Data folder:
//   users.txt            one user a line: nsrsbh,kpr_dm,password[,nsrmc[,kpr_mc]]  ('#' starts a comment)
//   update/<version>/*   the files of each version; the newest version is the greatest folder name
//   update/forced.txt    the versions whose update is forced (qzsj_bz "1"), one a line; others are
//                        optional (qzsj_bz "0")
//   sign.txt             appCode, cmdName, secret on three lines: a submit's sign is checked against
//                        them; without the file every submit is refused
// Requests (what misalia sends):
//   POST / data=<request>: misalia's login, version check and file list all go to this one address.
//     A request whose package names a taxpayer (nsrsbh) is the login: base64(UTF-8
//     "<RESPONSE>json</RESPONSE>\n"), code "M000". The version check is made when the login window
//     opens, before a taxpayer is typed, so its package names none (or the body is empty):
//     <RESPONSE>json</RESPONSE>, code "00", the newest version. The file list repeats that same request: the same client's repeat
//     within a minute of a check that offered a forced update, while that version is still the
//     newest, is answered with the file list of that version, same wrapping.
//   GET  /update/<version>/<name>                one update file
//   GET|POST /INV/SP.aspx?...&sign=...           signed submit: json {code "0000" | error, data, message}
//   GET|POST /INV/SP.aspx?Service=...            main page: html from Lsh_Qdbs_Yxsj
// <request> is base64(ASCII of base64(UTF-8 json {envelopInfo, contentControl, packageInfo})).
// Requests (what 005's remote reporting sends through HttpsSender), body UTF-8 XML
// <business id="YCCB"><body><nsrsbh/><fpzl/><ssq>yyyyMM</ssq><csrq>yyyy-MM-dd</csrq></body></business>:
//   POST /yccb/report            抄报: <business id="YCCB"><body><returncode/><returnmsg/></body></business>
//   POST /yccb/clear             清卡: the same, plus <sdrq/><qkxx/> when it succeeds
//   returncode 1001 when nsrsbh is not 15, 17, 18 or 20 letters/digits, 1002 when ssq is not the
//   month before csrq, else 0000; sdrq = the 15th of the month after csrq's month (yyyy-MM-dd),
//   qkxx = upper-case hex MD5 of UTF-8 (nsrsbh + fpzl + ssq + sdrq), as the card checks it.
// Requests of the invoice-volume plug-in (007), each POSTed to /<its name>: Fplygl.cs.
// Requests of the MakeInv library (001) and the host's invoice upload service: MakeInv.cs.
// Requests of the invoicing plug-in's dialogs (002: invoice checks, tax-agent invoices): Fptk.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace TaxServer
{
    static partial class Program
    {
        static string dataDir;
        static readonly JavaScriptSerializer json = new JavaScriptSerializer();
        // client and request of each version check that offered a forced update: the version, the time
        static readonly Dictionary<string, Tuple<string, DateTime>> offered = new Dictionary<string, Tuple<string, DateTime>>();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
            dataDir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxServer"));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("TaxServer listening on http://127.0.0.1:" + port + "/ data " + dataDir);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string kind = "unknown";
            string type = "text/plain; charset=utf-8";
            int status = 200;
            byte[] answer;
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                if (path.StartsWith("/INV/SP.aspx", StringComparison.OrdinalIgnoreCase))
                {
                    Dictionary<string, string> query = ParseQuery(request.Url.Query);
                    if (query.ContainsKey("sign"))
                    {
                        kind = "submit";
                        answer = Utf8(Submit(query));
                    }
                    else
                    {
                        kind = "page";
                        type = "text/html; charset=utf-8";
                        answer = Utf8(MainPage(query, body));
                    }
                }
                else if (request.HttpMethod == "GET" && path.StartsWith("/update/"))
                {
                    kind = "file";
                    type = "application/octet-stream";
                    answer = UpdateFile(path.Substring("/update/".Length));
                }
                else if (request.HttpMethod == "POST" && (path == "/yccb/report" || path == "/yccb/clear"))
                {
                    kind = path.Substring("/yccb/".Length);
                    type = "text/xml; charset=utf-8";
                    answer = Utf8(Yccb(body, kind == "clear"));
                }
                else if (request.HttpMethod == "POST" && path == "/" && NamesTaxpayer(body))
                {
                    kind = "login";
                    type = "text/html; charset=utf-8";
                    answer = Encoding.ASCII.GetBytes(Convert.ToBase64String(Utf8("<RESPONSE>" + Login(body) + "</RESPONSE>\n")));
                }
                else if (request.HttpMethod == "POST" && path == "/")
                {
                    string client = request.RemoteEndPoint.Address + " " + body;
                    kind = FileListAsked(client) ? "files" : "check";
                    answer = Utf8("<RESPONSE>" + (kind == "files" ? FileList(body) : CheckVersion(body, client)) + "</RESPONSE>");
                }
                else if (request.HttpMethod == "POST" && (answer = Fplygl(path.TrimStart('/'), body)) != null)
                {
                    kind = "fplygl";
                    type = "text/xml; charset=utf-8";
                }
                else if (request.HttpMethod == "POST" && (answer = MakeInv(path.TrimStart('/'), body)) != null)
                {
                    kind = "makeinv";
                    type = "text/xml; charset=utf-8";
                }
                else if (request.HttpMethod == "POST" && (answer = Fptk(path.TrimStart('/'), body)) != null)
                {
                    kind = "fptk";
                }
                else
                {
                    answer = null;
                }
                if (answer == null)
                {
                    status = 404;
                    answer = Utf8("not found: " + path);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                answer = Utf8(ex.GetType().Name + ": " + ex.Message);
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + request.HttpMethod + " " + path + " " + kind + " " + status);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("reply failed: " + ex.Message);
            }
        }

        // data=<base64(ASCII base64(UTF-8 json))>, as ClsPackage.BuildReqPara builds it; the body is
        // not form-encoded, so '+' stays '+'
        static Dictionary<string, object> ReadRequest(string body)
        {
            string data = body.StartsWith("data=") ? body.Substring(5) : body;
            if (data.Contains("%"))
            {
                data = Uri.UnescapeDataString(data);
            }
            string inner = Encoding.ASCII.GetString(Convert.FromBase64String(data.Trim()));
            return json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(Convert.FromBase64String(inner)));
        }

        static bool NamesTaxpayer(string body)
        {
            try
            {
                return Text(Part(ReadRequest(body), "packageInfo"), "nsrsbh") != "";
            }
            catch (Exception)
            {
                return false;
            }
        }

        static string Login(string body)
        {
            Dictionary<string, object> para = ReadRequest(body);
            Dictionary<string, object> package = Part(para, "packageInfo");
            string nsrsbh = Text(package, "nsrsbh");
            string kprDm = Text(package, "kpr_dm");
            string[] user = FindUser(nsrsbh, kprDm);
            SortedDictionary<string, object> envelop = new SortedDictionary<string, object>(Part(para, "envelopInfo"), StringComparer.Ordinal);
            string code;
            string message;
            string data = "";
            if (user == null)
            {
                code = "M101001";
                message = "纳税人识别号或开票人代码不存在";
            }
            else if (!string.Equals(Md5(user[2]), Text(package, "kpr_mm"), StringComparison.OrdinalIgnoreCase))
            {
                code = "M102001";
                message = "密码错误，请重新输入";
            }
            else
            {
                code = "M000";
                message = "登录成功";
                envelop["nsrsbh"] = nsrsbh;
                envelop["kpr_dm"] = kprDm;
                envelop["nsrmc"] = user.Length > 3 ? user[3] : "";
                envelop["kpr_mc"] = user.Length > 4 ? user[4] : "";
                envelop["jy_lsh"] = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Md5(nsrsbh + "," + kprDm).Substring(0, 8).ToUpper();
                envelop["qd_bs"] = Text(envelop, "qd_bs");
                envelop["yxsj"] = DateTime.Now.AddHours(8).ToString("yyyyMMddHHmmss");
                data = json.Serialize(Obj("envelopInfo", envelop));
            }
            return json.Serialize(Obj("contentControl", Part(para, "contentControl"), "envelopInfo", envelop,
                "packageInfo", Obj("code", code, "data", data, "message", message)));
        }

        static string CheckVersion(string body, string client)
        {
            string version = Newest();
            object data = null;
            if (version != null)
            {
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(dataDir, "update", version));
                string forced = Path.Combine(dataDir, "update", "forced.txt");
                string qzsjBz = File.Exists(forced) && File.ReadAllLines(forced).Any(l => l.Trim() == version) ? "1" : "0";
                data = Obj("dqbbh", version, "total", dir.GetFiles().Length.ToString(),
                    "qzsj_bz", qzsjBz, "sxsj", dir.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), "yxbz", "Y");
                lock (offered)
                {
                    offered.Remove(client);
                    if (qzsjBz == "1")
                    {
                        offered[client] = Tuple.Create(version, DateTime.Now);
                    }
                }
            }
            return Reply(body, version == null ? "01" : "00", data, version == null ? "无可用版本" : "最新版本 " + version);
        }

        // whether this client's request repeats, within a minute, a check that offered the newest version as forced
        static bool FileListAsked(string client)
        {
            Tuple<string, DateTime> check;
            lock (offered)
            {
                if (!offered.TryGetValue(client, out check))
                {
                    return false;
                }
                offered.Remove(client);
            }
            return check.Item1 == Newest() && DateTime.Now - check.Item2 < TimeSpan.FromMinutes(1);
        }

        static string FileList(string body)
        {
            string version = Newest();
            List<object> files = new List<object>();
            if (version != null)
            {
                foreach (string file in Directory.GetFiles(Path.Combine(dataDir, "update", version)).OrderBy(f => f, StringComparer.Ordinal))
                {
                    files.Add(Obj("dqbbh", version, "gxwjmc", Path.GetFileName(file), "xh", (files.Count + 1).ToString()));
                }
            }
            return Reply(body, version == null ? "01" : "00", files, version == null ? "无可用版本" : "共 " + files.Count + " 个文件");
        }

        // members in the order the client's data contracts declare them (base class first, then by name)
        static string Reply(string body, string code, object data, string message)
        {
            Dictionary<string, object> para;
            try
            {
                para = ReadRequest(body) ?? new Dictionary<string, object>();
            }
            catch (Exception)
            {
                para = new Dictionary<string, object>();
            }
            return json.Serialize(Obj("contentControl", Part(para, "contentControl"),
                "envelopInfo", new SortedDictionary<string, object>(Part(para, "envelopInfo"), StringComparer.Ordinal),
                "packageInfo", Obj("code", code, "data", data, "message", message)));
        }

        static byte[] UpdateFile(string rest)
        {
            string[] parts = rest.Split('/');
            if (parts.Length != 2 || parts[0] != Path.GetFileName(parts[0]) || parts[1] != Path.GetFileName(parts[1]) || parts[0].StartsWith("."))
            {
                return null;
            }
            string file = Path.Combine(dataDir, "update", Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts[1]));
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        static string MainPage(Dictionary<string, string> query, string body)
        {
            string service = query.ContainsKey("Service") ? query["Service"] : "";
            string[] lsh = new string[0];
            string state;
            try
            {
                lsh = Encoding.UTF8.GetString(Convert.FromBase64String(query["Lsh_Qdbs_Yxsj"])).Split(',');
                DateTime until;
                if (lsh.Length != 3 || lsh[0] == "")
                {
                    state = "登录信息不完整";
                }
                else if (!DateTime.TryParseExact(lsh[2], "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out until))
                {
                    state = "有效时间格式错误";
                }
                else
                {
                    state = until > DateTime.Now ? "有效" : "已过期，请重新登录";
                }
            }
            catch (Exception)
            {
                state = "缺少登录信息";
            }
            StringBuilder page = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>开票保障服务</title></head><body>");
            page.Append("<p>服务：" + WebUtility.HtmlEncode(service) + "</p>");
            string[] names = { "交易流水号", "渠道标识", "有效时间" };
            for (int i = 0; i < names.Length && i < lsh.Length; i++)
            {
                page.Append("<p>" + names[i] + "：" + WebUtility.HtmlEncode(lsh[i]) + "</p>");
            }
            page.Append("<p>状态：" + state + "</p><p>收到报文 " + body.Length + " 字符</p></body></html>");
            return page.ToString();
        }

        // SubmitData signs orgCode+payCode+bankCode+slxlh+data as SignUtil.Sign does:
        // SHA-256 hex of secret|appCode|cmdName + that + secret. The card-type 15 run sends its
        // upload (slxlh) and the accepted entry (data), the card-type 25 run only the uploaded
        // invoices (fpzsbh: code:number;code:number...), which the sign does not cover
        static string Submit(Dictionary<string, string> query)
        {
            string[] names = { "orgCode", "payCode", "bankCode", "slxlh", "data", "fpzsbh" };
            string[] missing = names.Where(n => !query.ContainsKey(n)).ToArray();
            if (missing.Length > 0)
            {
                return SubmitReply("1001", "缺少参数：" + string.Join(",", missing));
            }
            string[] invoices = query["fpzsbh"] == "" ? new string[0] : query["fpzsbh"].Split(';');
            string keyFile = Path.Combine(dataDir, "sign.txt");
            if (!TaxNumber(query["orgCode"]) || query["payCode"] == "" || query["bankCode"] == "")
            {
                return SubmitReply("1001", "纳税人识别号、设备编号或设备类型有误");
            }
            if ((query["slxlh"] == "" || query["data"] == "") && invoices.Length == 0)
            {
                return SubmitReply("1001", "缺少上传数据");
            }
            if (invoices.Any(i => !System.Text.RegularExpressions.Regex.IsMatch(i, @"^\d{10,12}:\d{8}$")))
            {
                return SubmitReply("1003", "发票清单格式错误");
            }
            if (!File.Exists(keyFile))
            {
                return SubmitReply("1002", "签名密钥未配置");
            }
            string[] key = File.ReadAllLines(keyFile);
            string signed = query["orgCode"] + query["payCode"] + query["bankCode"] + query["slxlh"] + query["data"];
            byte[] hash = SHA256.Create().ComputeHash(Utf8(key[2] + "|" + key[0] + "|" + key[1] + signed + key[2]));
            if (!string.Equals(BitConverter.ToString(hash).Replace("-", ""), query["sign"], StringComparison.OrdinalIgnoreCase))
            {
                return SubmitReply("1002", "签名验证失败");
            }
            return json.Serialize(Obj("code", "0000", "data", query["slxlh"],
                "message", "纳税人 " + query["orgCode"] + " 数据已接收，发票张数 " + invoices.Length));
        }

        static string SubmitReply(string code, string message)
        {
            return json.Serialize(Obj("code", code, "data", "", "message", message));
        }

        // 15, 17, 18 or 20 ASCII letters and digits
        static bool TaxNumber(string nsrsbh)
        {
            return new[] { 15, 17, 18, 20 }.Contains(nsrsbh.Length) && nsrsbh.All(c => c < 128 && char.IsLetterOrDigit(c));
        }

        // 远程抄报 / 清卡 as 005's RemoteReport sends them: ssq is the month before csrq (the card's
        // clock when reporting, the reported day when clearing); a clearing answer carries the new
        // lock date sdrq and qkxx = MD5(nsrsbh + fpzl + ssq + sdrq), which the card checks
        static string Yccb(string body, bool clear)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(body);
            Func<string, string> field = name =>
            {
                System.Xml.XmlNode node = doc.SelectSingleNode("/business/body/" + name);
                return node == null ? "" : node.InnerText.Trim();
            };
            string nsrsbh = field("nsrsbh");
            string ssq = field("ssq");
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            DateTime csrq;
            string code = "0000";
            string message = clear ? "清卡成功" : "抄报成功";
            string extra = "";
            if (!TaxNumber(nsrsbh))
            {
                code = "1001";
                message = "纳税人识别号不存在";
            }
            else if (!DateTime.TryParseExact(field("csrq"), "yyyy-MM-dd", invariant, System.Globalization.DateTimeStyles.None, out csrq)
                || ssq != csrq.AddMonths(-1).ToString("yyyyMM", invariant))
            {
                code = "1002";
                message = "所属期错误";
            }
            else if (clear)
            {
                string sdrq = new DateTime(csrq.Year, csrq.Month, 15).AddMonths(1).ToString("yyyy-MM-dd", invariant);
                string qkxx = Md5(nsrsbh + field("fpzl") + ssq + sdrq).ToUpperInvariant();
                extra = "<sdrq>" + sdrq + "</sdrq><qkxx>" + qkxx + "</qkxx>";
            }
            return "<business id=\"YCCB\"><body><returncode>" + code + "</returncode><returnmsg>" + message + "</returnmsg>"
                + extra + "</body></business>";
        }

        // values are unescaped without turning '+' into ' ' (base64 values)
        static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    values[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            return values;
        }

        static string Newest()
        {
            string dir = Path.Combine(dataDir, "update");
            if (!Directory.Exists(dir))
            {
                return null;
            }
            return Directory.GetDirectories(dir).Select(d => Path.GetFileName(d)).Where(d => !d.StartsWith("."))
                .OrderBy(d => d, Comparer<string>.Create(CompareVersion)).LastOrDefault();
        }

        static int CompareVersion(string a, string b)
        {
            Version va;
            Version vb;
            if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
            {
                return va.CompareTo(vb);
            }
            return string.CompareOrdinal(a, b);
        }

        static string[] FindUser(string nsrsbh, string kprDm)
        {
            string file = Path.Combine(dataDir, "users.txt");
            if (!File.Exists(file) || string.IsNullOrEmpty(kprDm))
            {
                return null;
            }
            return File.ReadAllLines(file, Encoding.UTF8).Where(l => l.Trim() != "" && !l.TrimStart().StartsWith("#"))
                .Select(l => l.Split(',').Select(f => f.Trim()).ToArray())
                .FirstOrDefault(u => u.Length >= 3 && u[0] == nsrsbh && u[1] == kprDm);
        }

        // lower-case hex MD5 of the UTF-8 text, as ClsSecurity.GetMD5Value
        static string Md5(string text)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Utf8(text))).Replace("-", "").ToLower();
        }

        static Dictionary<string, object> Part(Dictionary<string, object> para, string name)
        {
            object part;
            return para.TryGetValue(name, out part) && part is Dictionary<string, object> ? (Dictionary<string, object>)part : new Dictionary<string, object>();
        }

        static string Text(IDictionary<string, object> part, string name)
        {
            object value;
            return part.TryGetValue(name, out value) && value != null ? value.ToString() : "";
        }

        static Dictionary<string, object> Obj(params object[] pairs)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                obj.Add((string)pairs[i], pairs[i + 1]);
            }
            return obj;
        }

        static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
