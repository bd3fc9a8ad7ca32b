using System;
using System.IO;
using MakeElectricalInvoice;
using Xunit;

namespace Tests.MakeInv
{
    /// <summary>
    /// The MakeInv library as a caller runs it, through IMakeInv, each call on input of its own, on
    /// a card state file written by each test. Most calls stop at a hidden string (GUIDE.md): the
    /// tests show where, and that the card is left as it was.
    /// </summary>
    public class MakeInvTests
    {
        const string TaxCode = "110101201707010057";
        static readonly string CardFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxCard.xml");

        static IMakeInv Card(string mode = "tacmNormal")
        {
            File.WriteAllText(CardFile, $"<TaxCard TaxCode=\"{TaxCode}\" Corporation=\"测试\" TaxMode=\"{mode}\" ISTDQY=\"0\" Clock=\"2025-05-06 09:30:00\" "
                + "RegionCode=\"110101\" ZGJGDMMC=\"11101010000,东城区税务局\" DHYBZ=\"\">"
                + "<InvType Code=\"0\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" />"
                + "<InvType Code=\"51\" CSDate=\"2025-04-03\" LockDate=\"2025-05-15\" RepInfo=\"0\" CurCode=\"011002500111\" CurNum=\"00012003\" EndNum=\"00012100\" /></TaxCard>");
            return new MakeElectricalInvoice.MakeInv();
        }

        [Fact]
        public void IssueElectronicInvoiceStopsAtTheRequestsHiddenHeaderPathBeforeIssuing()
        {
            IMakeInv inv = Card();
            string card = File.ReadAllText(CardFile);
            string bill = "<business><body><billData><parentData><field><Djh>DJ1</Djh><Sfkhc>N</Sfkhc><Gfmc>北京某某科技有限公司</Gfmc></field></parentData>"
                + "<mxxx><mxxxData><Spmc>纸</Spmc><Je>1000.00</Je><Sl>0.13</Sl></mxxxData><mxxxData><Spmc>笔</Spmc><Je>250.00</Je><Sl>0.06</Sl></mxxxData></mxxx></billData></body></business>";
            Assert.Equal(-99, inv.IssueElectronicInvoice(TaxCode, "661234567890", "88888888", "12345678", bill));
            Assert.Contains("【-99】税盘调用异常", inv.getXmlOut());
            Assert.Equal(card, File.ReadAllText(CardFile));
        }

        /// <summary>Each of these builds its card-status reply with the hidden XML version (entry 2758).</summary>
        [Theory]
        [InlineData("GetElectronicInvoiceInfo")]
        [InlineData("QueryInvoiceByNumber")]
        [InlineData("getCardStatus")]
        [InlineData("UploadElectronicInvoice")]
        [InlineData("UploadInvoiceResult")]
        [InlineData("ReportInvoiceData")]
        [InlineData("ReportInvoiceMonitoring")]
        public void CallsStopAtTheHiddenVersionOfTheirStatusReply(string call)
        {
            IMakeInv inv = Card();
            string card = File.ReadAllText(CardFile);
            Action run = call == "GetElectronicInvoiceInfo" ? () => inv.GetElectronicInvoiceInfo(TaxCode, "", "", "12345678", "011002500111", "00012001")
                : call == "QueryInvoiceByNumber" ? () => inv.QueryInvoiceByNumber("011002500111", "00012001", "51", TaxCode, "12345678")
                : call == "getCardStatus" ? () => inv.getCardStatus(TaxCode, "", "", "12345678")
                : call == "UploadElectronicInvoice" ? () => inv.UploadElectronicInvoice(TaxCode, "", "", "12345678", "", "", "<FPSC><SPECIAL_CKBS>2</SPECIAL_CKBS><SFYNJB>87654321</SFYNJB></FPSC>")
                : call == "UploadInvoiceResult" ? () => inv.UploadInvoiceResult(TaxCode, "", "", "12345678", "", "", "<FPXT><SCETCKPXX><SKPBH>661234567890</SKPBH></SCETCKPXX></FPXT>")
                : call == "ReportInvoiceData" ? () => inv.ReportInvoiceData(TaxCode, "", "", "12345678", "", "", "<SJBS />")
                : (Action)(() => inv.ReportInvoiceMonitoring(TaxCode, "", "", "12345678", "", "", "<JKHC />"));
            Assert.Contains("XML version", Assert.Throws<ArgumentException>(run).Message);
            Assert.Equal(card, File.ReadAllText(CardFile));
            if (call == "UploadElectronicInvoice")
                Assert.Equal("87654321", ((MakeElectricalInvoice.MakeInv)inv).CertPassword);
        }

        [Fact]
        public void QueryVolumeStopsAtTheHiddenStockServiceAndRefusesAnotherTaxpayerOrNoCard()
        {
            IMakeInv inv = Card();
            Assert.Equal(-1, inv.queryVolume(TaxCode, "", "", "12345678"));
            Assert.Contains("<Code>开票失败：</Code>", inv.getXmlOut());
            Assert.Equal(-3, inv.queryVolume("91110000000000000X", "", "", "12345678"));
            Assert.Contains("识别卡未授权", inv.getXmlOut());
            inv = Card("tacmNone");
            Assert.Equal(8, inv.queryVolume(TaxCode, "", "", "12345678"));
            Assert.Contains("识别卡插入读卡器失败", inv.getXmlOut());
        }

        [Fact]
        public void BuyInvoiceStopsAtTheDriverVersionCheck()
        {
            IMakeInv inv = Card();
            string card = File.ReadAllText(CardFile);
            Assert.Equal(-1, inv.buyInvoice(TaxCode, "", "", "12345678", "<Request><Details><TaxCode>" + TaxCode + "</TaxCode></Details></Request>"));
            Assert.Contains("XML解析失败", inv.getXmlOut());
            Assert.Equal(card, File.ReadAllText(CardFile));
        }

        [Fact]
        public void SetaqmNamesTheFileItCannotFind()
        {
            IMakeInv inv = Card();
            Assert.Equal(-1, inv.setaqm(""));
            Assert.Equal("S9788", inv.getXmlOut());
            string missing = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "no-such-aqm.S9270");
            Assert.Equal(-1, inv.setaqm("<S9082>" + missing + "</S9082>"));
            Assert.Equal("S9648" + missing + "S9328", inv.getXmlOut());
        }
    }
}
