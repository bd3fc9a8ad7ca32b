using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.XPath;
using misalia;
using Xunit;
using static Tests.WinForms;

namespace Tests.misalia
{
    /// <summary>The main window's script-callable API as the page calls it, after InitTaxCard has set the card (type "25": the
    /// device stand-in on a state file of each test's own) and stopped at the refused registration code, and the auto-upload
    /// run that the upload thread makes.</summary>
    public class MainApiTests : IDisposable
    {
        const string Sh = "91440300MA5DXXXX1K", Bh = "661234567890", Pw = "66668888", Ca = "11112222", Dm = "044031900111", Port = "18080";
        readonly string state = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nisec");
        FrmMain form;
        FrmMain Main => form ?? (form = new FrmMain());

        public MainApiTests()
        {
            File.WriteAllText(state, "nsrsbh=" + Sh + "\nskpbh=" + Bh + "\nskppin=" + Pw + "\ncapin=" + Ca +
                "\nsksbdqrq=2020-01-31\nlxxe=100000.00\nvolume=" + Dm + "|00000001|2|0\n");
            Environment.SetEnvironmentVariable("NISEC_DEVICE_FILE", state);
        }

        public void Dispose()
        {
            // InitTaxCard starts the upload thread; its own stop flag ends it
            typeof(FrmMain).GetField("uploadInvRunningFlag", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Main, false);
            Main.Dispose();
            Environment.SetEnvironmentVariable("NISEC_DEVICE_FILE", null);
            File.Delete(state);
        }

        static string Text(string xml, string xpath) => new XPathDocument(new StringReader(xml)).CreateNavigator().SelectSingleNode(xpath).Value;

        /// <summary>&lt;name&gt;value&lt;/name&gt; for each name, the values in order, then empty.</summary>
        static string Tags(string names, params string[] values) =>
            string.Concat(names.Split(' ').Select((t, i) => "<" + t + ">" + (i < values.Length ? values[i] : "") + "</" + t + ">"));

        /// <summary>The issue request for card type "25": the format header, then the invoice.</summary>
        static string Invoice(string lsh, string kplx = "0", string yfphm = "", string sign = "") => "<business id=\"FPKJ\">" +
            Tags("Result invoicetype specialflag invoicekind ticketno ticketnamelength ticketname workid invoicepoint invoicepointlength " +
                "param1 param1length param2 param2length cut cutlength operator operatorlength checker checkerlength payee payeelength") +
            "<body><invoice>" + Tags("fpqqlsh sksbmm zsmm kplx xsf_nsrsbh gmf_mc kpr yfp_dm yfp_hm jshj hjje hjse bmb_bbh xsf_mc xsf_dzdh " +
                "xsf_yhzh gmf_nsrsbh gmf_dzdh gmf_yhzh skr fhr bz", lsh, Pw, Ca, kplx, Sh, "购方公司", "张三", yfphm == "" ? "" : Dm, yfphm,
                sign + "113.00", sign + "100.00", sign + "13.00") + "<detail>" + Tags("xmmc xmje sl se xmsl xmdj fphxz spbm zxbm yhzcbs " +
                "lslbs zzstsgl ggxh dw", "服务费", sign + "100.00", "0.13", sign + "13.00") + "</detail></invoice></body></business>";

        /// <summary>Upload, result, report and write-back requests: a format head (none: null), then the card's settings.</summary>
        static string Request(string head, string skpkl = Pw) => "<business>" + (head == null ? "" : "<Result>0</Result><taxdiscno>" + Bh +
            "</taxdiscno>" + head) + "<common>" + Tags("nsrsbh skpbh skpkl KEYPWD svrip svrport", Sh, Bh, skpkl, Ca, "127.0.0.1", Port) +
            "</common><body><fpzs>30</fpzs></body></business>";

        static string Buy(string fphmz) => "<business><body><buyinvoice><volume>" +
            Tags("fpdm fphmq fphmz fpsl", "044031900222", "00000101", fphmz, "10") + "</volume></buyinvoice></body></business>";

        string Init(string nsrsbh = Sh) => Main.InitTaxCard(nsrsbh, "销方", Bh, "25", Pw, Ca, "AQM-0001", "127.0.0.1", Port);

        /// <summary>The card set as the page sets it, and a blue invoice issued if asked.</summary>
        FrmMain Ready(bool issue = false)
        {
            Init();
            if (issue)
            {
                Main.MakeBlueInv(Invoice("LSH0001"));
            }
            return Main;
        }

        [Fact]
        public void OpenUrlHandsTheTrimmedAddressToTheShell()
        {
            string dir = Directory.CreateDirectory(state + ".bin").FullName, seen = Path.Combine(dir, "seen"), path = Environment.GetEnvironmentVariable("PATH");
            File.WriteAllText(Path.Combine(dir, "explorer.exe"), "#!/bin/sh\necho \"$@\" > " + seen + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "explorer.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            Main.OpenUrl("  http://127.0.0.1/help?a=1 ");
            Environment.SetEnvironmentVariable("PATH", path);
            for (int i = 0; i < 50 && !File.Exists(seen); i++) Thread.Sleep(100);
            Assert.Equal("http://127.0.0.1/help?a=1\n", File.ReadAllText(seen));
        }

        [Fact]
        public void InitTaxCardRefusesAnEmptyTaxNumberAndAMadeUpRegistrationCode()
        {
            Assert.Contains("纳税人识别号为空", Init(nsrsbh: ""));
            Assert.Contains("UKEY解锁失败", Init());
        }

        [Fact]
        public void GetDevStatusAnswersForTheCardsDeviceWithItsExpiryDate()
        {
            string status = Ready().GetDevStatus();
            Assert.Equal(Bh, Text(status, "/returndata/jqbh"));
            Assert.Equal("2020-01-31", Text(status, "/returndata/sksbdqrq"));
        }

        [Fact]
        public void QueryVolumeListsTheCardsStock() => Assert.Equal(Dm, Text(Ready().QueryVolume(""), "//volume/fpdm"));

        [Fact]
        public void QueryInvDetailAnswersTheIssuedInvoice() => Assert.Equal("LSH0001", Text(Ready(true).QueryInvDetail(Dm, "00000001"), "//fpxx/fpqqlsh"));

        [Fact]
        public void MakeBlueInvIssuesTheNextNumberUnderTheRequestSerial()
        {
            string blue = Ready().MakeBlueInv(Invoice("LSH0001"));
            Assert.Equal("00000001", Text(blue, "/Fpxx/Fpsj/Inv/Fphm"));
            Assert.Equal("LSH0001", Text(blue, "/Fpxx/Zsxx/Sjh"));
            Assert.Contains("<Fpsj><Inv>", blue);
        }

        [Fact]
        public void MakeRedInvReversesTheBlueInvoice()
        {
            string red = Ready(true).MakeRedInv(Invoice("LSH0002", "1", "00000001", "-"));
            Assert.Equal("-113.00", Text(red, "/Fpxx/Fpsj/Inv/Jshj"));
            Assert.Contains("<Fpsj><Inv>", red);
        }

        [Fact]
        public void RequestsFailingTheCodesOwnChecksGetItsReplyAndChangeNothing()
        {
            Ready();
            Assert.Contains("开票请求报文格式错误", Main.MakeBlueInv("<business><body/></business>"));
            Assert.Contains("开票请求报文格式错误", Main.MakeBlueInv(Invoice("LSH0001").Replace("<payeelength></payeelength>", "")));
            Assert.Contains("开票请求报文解析失败", Main.MakeBlueInv(Invoice("LSH0001").Replace("<kpr>张三</kpr>", "")));
            Assert.Contains("税控设备密码有误", Main.MakeBlueInv(Invoice("LSH0001").Replace("<sksbmm>" + Pw, "<sksbmm>00000000")));
            Assert.Contains("购方信息超长", Main.MakeBlueInv(Invoice("LSH0001").Replace("<gmf_yhzh></gmf_yhzh>", "<gmf_yhzh>" + new string('6', 101) + "</gmf_yhzh>")));
            Assert.Contains("请求报文有误!", Main.MakeRedInv("<business/>"));
            Assert.Contains("发票代码为空", Main.QueryInvDetail("", "00000001"));
            Assert.Contains("发票网盘的请求报文中有误", Main.BuyInvoice(Buy("00000111")));
            Assert.Contains("请求报文格式错误", Main.BuyInvoice("<business/>"));
            Assert.Contains("口令与当前税控卡不一致", Main.UploadInvoice(Request(null, "00000000")));
            Assert.Contains("请求报文有误-2", Main.UploadInvoice("<business/>"));
            Assert.Contains("入参格式不正确", Main.GetUploadResult(Request(null)));
            Assert.Contains("入参解析失败", Main.ReportData(Request("<invoicedata></invoicedata>").Replace("common>", "c>")));
            Assert.Contains("税控盘口令不一致", Main.WriteBack(Request("<result></result>", "00000000")));
            Assert.Equal("2", Text(Main.QueryVolume(""), "/returndata/syfs"));
        }

        [Fact]
        public void BuyInvoiceAddsTheVolumeToTheStock()
        {
            Assert.Equal("0000", Text(Ready().BuyInvoice(Buy("00000110")), "//returncode"));
            Assert.Equal("12", Text(Main.QueryVolume(""), "/returndata/syfs"));
        }

        [Fact]
        public void UploadInvoiceSendsTheIssuedInvoiceAndPadsTheNumber()
        {
            string up = Ready(true).UploadInvoice(Request(null));
            Assert.Equal(Dm + ":00000001", Text(up, "/returndata/zs"));
            Assert.Equal("00000001", Text(up, "/returndata/returnitem/fphm"));
        }

        [Fact]
        public void GetUploadResultAcceptsTheUploadedInvoice()
        {
            Ready(true).UploadInvoice(Request(null));
            Assert.Equal("2", Text(Main.GetUploadResult(Request("<result></result>")), "//returnitem/sczt"));
        }

        [Fact]
        public void ReportDataSumsTheUploadedInvoices()
        {
            Ready(true).UploadInvoice(Request(null));
            Assert.Equal("100.00", Text(Main.ReportData(Request("<invoicedata></invoicedata>")), "//invoicedata/zsje"));
        }

        [Fact]
        public void WriteBackSetsTheLockDateAfterAReport()
        {
            Ready().ReportData(Request("<invoicedata></invoicedata>"));
            Assert.Contains("scjzrq=" + Text(Main.WriteBack(Request("<result></result>")), "//scjzrq"), File.ReadAllText(state));
        }

        [Fact]
        public void AutoUploadSendsPendingInvoicesQueriesTheResultAndSubmitsSigned()
        {
            string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(data, "sign.txt"), "SIGN_KEY_PLACEHOLDER\nSIGN_SECRET_PLACEHOLDER\nSIGN_SALT_PLACEHOLDER\n");
            using (TaxServerProcess server = new TaxServerProcess())
            {
                Uri url = new Uri(server.Start(data));
                StartTests.Start();
                ClsAddress.Zport = url.Port;
                Ready(true);
                // the upload thread starts behind the refused registration code: the run begins there
                typeof(FrmMain).GetField("uploadInvStartFlag", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Main, true);
                log4net.Appender.MemoryAppender log = new log4net.Appender.MemoryAppender();
                log4net.Config.BasicConfigurator.Configure(log);
                Call(Main, "AutoUploadInv");
                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.RemoveAppender(log);
                Assert.Equal("2", Text(Main.QueryInvDetail(Dm, "00000001"), "//fpxx/sczt"));
                Assert.Contains("上报状态：0000", log.GetEvents().Select(e => e.RenderedMessage));
                Assert.Equal(0, Call(Main, "SubmitData", "1100251130&00000001", "含 + 号", ""));
            }
        }
    }
}
