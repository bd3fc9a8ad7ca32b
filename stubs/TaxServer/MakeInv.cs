// The tax bureau's services that 001's MakeInv library and the host's invoice upload service
// (PubService, stubs/Alritec.Framework/MakeInv.cs) send through HttpsSender, written for this
// project. Each answer is computed from the request and the taxpayers' files, which every change is
// written back to:
//
//   makeinv/<tax code>.xml
//   <Taxpayer>
//     <Invoice fpdm=".." fphm=".." fplxdm=".." kplsh=".." kprq="yyyy-MM-dd" gfmc=".." gfsh=".."
//              je=".." se=".." swjgmc="tax office" zt="0|1|2" />
//         an invoice the taxpayer issued, as the bureau holds it: zt 0 issued, 1 uploaded, 2 its
//         result taken back by the taxpayer
//   </Taxpayer>
//
// Requests (UTF-8 XML bodies):
//   FPCX                        <business id="FPCX"><body><fpcx_kpfwq><qdhs>invoice code</qdhs>
//                               <skpbhs>invoice number</skpbhs>...: the invoices of that code and
//                               number in any taxpayer's file, as <business id="FPCX"><body>
//                               <returncode>0000</returncode><returnmsg/><fpxx> a field each
//                               </fpxx>...; returncode 0001 when there is none
//   UpDown/UploadFPBySingle2    <PubService><NSRSBH/><Arg>serial (kplsh)</Arg><Arg>kind</Arg>...:
//                               the taxpayer's invoice of that serial and kind is uploaded (zt 1):
//                               <PubService><Code>0000</Code><Mess>fpdm,fphm</Mess><Body/>; Code
//                               0001 when there is none
//   UpDown/UploadFPInPatch2     <Arg>serial,kind,..;serial,kind,..</Arg>: each the same; Body holds
//                               a Result (kplsh, Code, Mess) each
//   UpDown/DownloadFPInPatch2,  <Arg>tax office</Arg>: the uploaded invoices of that office are
//   UpDown/DownloadFPBySingle2  taken back (zt 2): Body holds them (fpxx each), Mess their count
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaxServer
{
    static partial class Program
    {
        static readonly object makeInvLock = new object();

        static readonly Dictionary<string, Func<XElement, XElement>> makeInv = new Dictionary<string, Func<XElement, XElement>>
        {
            { "FPCX", InvoiceQuery },
            { "UpDown/UploadFPBySingle2", body => Upload(body, false) },
            { "UpDown/UploadFPInPatch2", body => Upload(body, true) },
            { "UpDown/DownloadFPBySingle2", Results },
            { "UpDown/DownloadFPInPatch2", Results }
        };

        static byte[] MakeInv(string name, string body)
        {
            Func<XElement, XElement> handle;
            if (!makeInv.TryGetValue(name, out handle))
            {
                return null;
            }
            lock (makeInvLock)
            {
                return Utf8(handle(XDocument.Parse(body).Root).ToString(SaveOptions.DisableFormatting));
            }
        }

        static XElement InvoiceQuery(XElement body)
        {
            string code = Field(body, "qdhs");
            string number = Field(body, "skpbhs");
            string folder = Path.Combine(dataDir, "makeinv");
            List<XElement> found = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml") : new string[0])
                .SelectMany(f => XDocument.Load(f).Root.Elements("Invoice")).Where(i => Attr(i, "fpdm") == code && Attr(i, "fphm") == number).ToList();
            return new XElement("business", new XAttribute("id", "FPCX"), new XElement("body",
                new XElement("returncode", found.Count > 0 ? "0000" : "0001"),
                new XElement("returnmsg", found.Count > 0 ? "查询成功" : "没有发票 " + code + " " + number),
                found.Select(Record)));
        }

        static XElement Upload(XElement body, bool patch)
        {
            string nsrsbh = Field(body, "NSRSBH");
            XElement taxpayer = MakeInvTaxpayer(nsrsbh);
            string[] args = body.Elements("Arg").Select(a => a.Value).ToArray();
            IEnumerable<string[]> items = !patch ? new[] { args } : args.Length == 0 ? new string[0][] : args[0].Split(';').Select(i => i.Split(','));
            List<XElement> results = new List<XElement>();
            foreach (string[] item in items)
            {
                XElement invoice = taxpayer == null || item.Length < 2 ? null
                    : taxpayer.Elements("Invoice").FirstOrDefault(i => Attr(i, "kplsh") == item[0] && Attr(i, "fplxdm") == item[1]);
                invoice?.SetAttributeValue("zt", "1");
                results.Add(new XElement("Result", new XElement("kplsh", item.FirstOrDefault() ?? ""), new XElement("Code", invoice == null ? "0001" : "0000"),
                    new XElement("Mess", invoice == null ? "没有流水号 " + (item.FirstOrDefault() ?? "") + " 的发票" : Attr(invoice, "fpdm") + "," + Attr(invoice, "fphm"))));
            }
            taxpayer?.Document.Save(MakeInvFile(nsrsbh));
            if (!patch)
            {
                return Answer(Field(results[0], "Code"), Field(results[0], "Mess"));
            }
            return Answer("0000", "上传 " + results.Count(r => Field(r, "Code") == "0000") + " 张", results);
        }

        static XElement Results(XElement body)
        {
            string nsrsbh = Field(body, "NSRSBH");
            XElement taxpayer = MakeInvTaxpayer(nsrsbh);
            string office = (string)body.Element("Arg") ?? "";
            List<XElement> taken = taxpayer == null ? new List<XElement>()
                : taxpayer.Elements("Invoice").Where(i => Attr(i, "swjgmc") == office && Attr(i, "zt") == "1").ToList();
            taken.ForEach(i => i.SetAttributeValue("zt", "2"));
            taxpayer?.Document.Save(MakeInvFile(nsrsbh));
            return Answer(taxpayer == null ? "0001" : "0000", taxpayer == null ? "纳税人 " + nsrsbh + " 没有发票" : "领取 " + taken.Count + " 张", taken.Select(Record));
        }

        static XElement Record(XElement invoice)
        {
            return new XElement("fpxx", invoice.Attributes().Select(a => new XElement(a.Name.LocalName, a.Value)));
        }

        static XElement Answer(string code, string message, IEnumerable<XElement> body = null)
        {
            return new XElement("PubService", new XElement("Code", code), new XElement("Mess", message), new XElement("Body", body));
        }

        static string MakeInvFile(string nsrsbh)
        {
            return Path.Combine(dataDir, "makeinv", nsrsbh + ".xml");
        }

        static XElement MakeInvTaxpayer(string nsrsbh)
        {
            string file = MakeInvFile(nsrsbh);
            return nsrsbh != "" && nsrsbh == Path.GetFileName(nsrsbh) && File.Exists(file) ? XDocument.Load(file).Root : null;
        }
    }
}
