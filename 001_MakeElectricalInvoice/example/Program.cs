/*
 * A caller of the MakeInv library: creates it by its ProgId, as a COM client does, and calls each
 * method of IMakeInv once on input of its own, printing the return code and getXmlOut's reply.
 * Arguments: [taxpayer id (the card's: 110101201707010057)] [authorisation code].
 */
using System;
using MakeElectricalInvoice;
using Microsoft.VisualBasic;

namespace MakeInvExample
{
    static class Program
    {
        const string Bill = "<?xml version=\"1.0\" encoding=\"GBK\"?><business id=\"FPKJ\" comment=\"电子发票开具\"><body><billData><parentData><field>"
            + "<Djh>DJ20250506001</Djh><Sfkhc>N</Sfkhc><Fpdm /><Fphm /><Version>33.0</Version><Xfsh>110101201707010057</Xfsh><Xfmc>北京测试商贸有限公司</Xfmc>"
            + "<Xfdzdh>北京市东城区 010-12345678</Xfdzdh><Xfyhzh>工商银行 0200001234567890</Xfyhzh><Gfsh>91110108MA01ABCD2X</Gfsh><Gfmc>北京某某科技有限公司</Gfmc>"
            + "<Gfdzdh>北京市海淀区 010-87654321</Gfdzdh><Gfyhzh>建设银行 1100001234567890</Gfyhzh><Kpr>张三</Kpr><Skr>李四</Skr><Fhr>王五</Fhr><Bz>两行货物</Bz></field></parentData>"
            + "<mxxx><mxxxData><Spmc>办公用纸</Spmc><Ggxh>A4</Ggxh><Jldw>箱</Jldw><Spsl>10</Spsl><Dj>100</Dj><Je>1000.00</Je><Sl>0.13</Sl><Se>130.00</Se><Hsbz>0</Hsbz><Spbm>1060101010000000000</Spbm></mxxxData>"
            + "<mxxxData><Spmc>签字笔</Spmc><Ggxh>0.5mm</Ggxh><Jldw>盒</Jldw><Spsl>5</Spsl><Dj>50</Dj><Je>250.00</Je><Sl>0.06</Sl><Se>15.00</Se><Hsbz>0</Hsbz><Spbm>1060101020000000000</Spbm></mxxxData></mxxx>"
            + "</billData></body></business>";

        static void Main(string[] args)
        {
            string nsrsbh = args.Length > 0 ? args[0] : "110101201707010057";
            string capin = args.Length > 1 ? args[1] : "12345678";
            const string skpbh = "661234567890", skppin = "88888888", server = "127.0.0.1", port = "18080";
            IMakeInv inv = (IMakeInv)Interaction.CreateObject("MakeElectricalInvoice.MakeInv");
            Show("IssueElectronicInvoice", inv, () => inv.IssueElectronicInvoice(nsrsbh, skpbh, skppin, capin, Bill));
            Show("GetElectronicInvoiceInfo", inv, () => inv.GetElectronicInvoiceInfo(nsrsbh, skpbh, skppin, capin, "011002500111", "00012001"));
            Show("queryVolume", inv, () => inv.queryVolume(nsrsbh, skpbh, skppin, capin));
            Show("getCardStatus", inv, () => inv.getCardStatus(nsrsbh, skpbh, skppin, capin));
            Show("buyInvoice", inv, () => inv.buyInvoice(nsrsbh, skpbh, skppin, capin,
                "<Request><Details><TaxCode>" + nsrsbh + "</TaxCode><BeginTime>20250501</BeginTime><EndTime>20250531</EndTime></Details></Request>"));
            Show("setaqm", inv, () => inv.setaqm("<S9082>" + AppDomain.CurrentDomain.BaseDirectory + "aqm.S9270</S9082>"));
            Show("UploadElectronicInvoice", inv, () => inv.UploadElectronicInvoice(nsrsbh, skpbh, skppin, capin, server, port,
                "<FPSC><KPLSH>KP20250501001</KPLSH><SPECIAL_CKBS>2</SPECIAL_CKBS></FPSC>"));
            Show("UploadInvoiceResult", inv, () => inv.UploadInvoiceResult(nsrsbh, skpbh, skppin, capin, server, port,
                "<FPXT><SCETCKPXX><NSRSBH>" + nsrsbh + "</NSRSBH><SKPBH>" + skpbh + "</SKPBH></SCETCKPXX></FPXT>"));
            Show("ReportInvoiceData", inv, () => inv.ReportInvoiceData(nsrsbh, skpbh, skppin, capin, server, port, "<SJBS><NSRSBH>" + nsrsbh + "</NSRSBH></SJBS>"));
            Show("ReportInvoiceMonitoring", inv, () => inv.ReportInvoiceMonitoring(nsrsbh, skpbh, skppin, capin, server, port, "<JKHC><NSRSBH>" + nsrsbh + "</NSRSBH></JKHC>"));
            Show("QueryInvoiceByNumber", inv, () => inv.QueryInvoiceByNumber("011002500111", "00012002", "51", nsrsbh, capin));
        }

        /// <summary>Prints the call's return code and getXmlOut's reply, or the error the call raised.</summary>
        static void Show(string call, IMakeInv inv, Func<int> run)
        {
            try
            {
                Console.WriteLine(call + ": " + run());
                Console.WriteLine("  " + inv.getXmlOut());
            }
            catch (Exception ex)
            {
                Console.WriteLine(call + ": error " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}
