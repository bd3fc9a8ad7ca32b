// The tax bureau's checks that the invoicing plug-in's dialogs (002: red-letter invoices, tax-agent
// invoice query) send, written for this project. Each answer is computed from the request and from
// what the bureau holds:
//
//   makeinv/<tax code>.xml   the invoices each taxpayer issued, as MakeInv.cs describes them (fpdm,
//                            fphm, je ...)
//   fptk/dkfp.xml            the invoices the tax office issued on taxpayers' behalf:
//   <TaxAgentInvoices>
//     <fpxxHz wspzhm=".." fpdm=".." fphm=".." kprq="yyyy-MM-dd" dkqysh="agent's tax code" jshj=".."
//             sl=".." hjse=".." sfykphz="Y|N" swdkfplx="invoice kind" zfzhbz="void flag"
//             xfdzdh="seller's address and phone" ... (one attribute per field the query answers)>
//       <fyxmxx spmc=".." sl=".." je=".." hsdj=".." se=".." ... />   its lines
//       <ykpDmHm kpgcfpdm=".." kpgcfphm=".." />                        red invoices already issued from it
//     </fpxxHz>
//   </TaxAgentInvoices>
//
// Requests (bodies as the dialogs send them):
//   INVOICE_CHECK_SERVER  <Package><Head><Method>SendInvoiceCheck</Method><TerminalMachine>tax code
//                         </TerminalMachine>...<Request><invoiceCheck><fpdm/><fphm/>: <response>
//                         <cspInv><hjje>the amount of that invoice of the taxpayer, 0 when none
//                         </hjje></cspInv><cspInvQry><code>0</code></cspInvQry></response>; code 1 when
//                         the bureau holds no invoices of that taxpayer
//   CheckTXRZ             <REQUEST_COMMON_FP><COMMON_FPKJ_XMLKV><COMMON_FPKJ_KZL>tax code</...>
//                         <COMMON_FPKJ_KPY>code</...><COMMON_FPKJ_SQMW>number</...>: <RESPONSE_COMMON_FP>
//                         <JQBH>the amount of that invoice, 0 when none</JQBH></RESPONSE_COMMON_FP>
//   WSPZCX                base64(GBK XML <fpxxHzcxReq> or <zyfpFpxxHzcxReq> with cxrqq, cxrqz (dates),
//                         dkqysh, fphm): base64(GBK XML <business><returncode>0000</returncode>
//                         <returnmsg/><fpxxHzb><fpxxHz> each held invoice of that agent (any, when
//                         dkqysh is empty) and number (any, when empty) issued in the dates, its
//                         attributes as elements, its lines under fyxmxxs, its red invoices under
//                         ykpHzqd</fpxxHz>...); returncode 0001 when none matches
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TaxServer
{
    static partial class Program
    {
        static readonly Dictionary<string, Func<string, string>> fptk = new Dictionary<string, Func<string, string>>
        {
            { "INVOICE_CHECK_SERVER", body => InvoiceCheck(XDocument.Parse(body).Root) },
            { "CheckTXRZ", body => AgentCheck(XDocument.Parse(body).Root) },
            { "WSPZCX", AgentInvoices }
        };

        static byte[] Fptk(string name, string body)
        {
            Func<string, string> handle;
            return fptk.TryGetValue(name, out handle) ? Utf8(handle(body)) : null;
        }

        /// <summary>The taxpayer's invoice of that code and number (the number compared as a number); null when none is held.</summary>
        static XElement HeldInvoice(XElement taxpayer, string code, string number)
        {
            long wanted;
            long held;
            return taxpayer?.Elements("Invoice").FirstOrDefault(i => Attr(i, "fpdm") == code
                && long.TryParse(number, out wanted) && long.TryParse(Attr(i, "fphm"), out held) && held == wanted);
        }

        static string InvoiceCheck(XElement request)
        {
            XElement taxpayer = MakeInvTaxpayer(Field(request, "TerminalMachine"));
            XElement invoice = HeldInvoice(taxpayer, Field(request, "fpdm"), Field(request, "fphm"));
            return new XElement("response", new XElement("cspInv", new XElement("hjje", invoice == null ? "0" : Attr(invoice, "je"))),
                new XElement("cspInvQry", new XElement("code", taxpayer == null ? "1" : "0"))).ToString(SaveOptions.DisableFormatting);
        }

        static string AgentCheck(XElement request)
        {
            XElement invoice = HeldInvoice(MakeInvTaxpayer(Field(request, "COMMON_FPKJ_KZL")), Field(request, "COMMON_FPKJ_KPY"), Field(request, "COMMON_FPKJ_SQMW"));
            return new XElement("RESPONSE_COMMON_FP", new XElement("JQBH", invoice == null ? "0" : Attr(invoice, "je"))).ToString(SaveOptions.DisableFormatting);
        }

        static string AgentInvoices(string body)
        {
            Encoding gbk = Encoding.GetEncoding("GBK");
            XElement request = XDocument.Parse(gbk.GetString(Convert.FromBase64String(body.Trim()))).Root;
            string agent = Field(request, "dkqysh");
            string number = Field(request, "fphm");
            string file = Path.Combine(dataDir, "fptk", "dkfp.xml");
            List<XElement> found = (File.Exists(file) ? XDocument.Load(file).Root.Elements("fpxxHz") : new XElement[0])
                .Where(i => (agent == "" || Attr(i, "dkqysh") == agent) && (number == "" || Attr(i, "fphm") == number)
                    && Within(Attr(i, "kprq").Replace("-", ""), Field(request, "cxrqq"), Field(request, "cxrqz"))).ToList();
            XElement answer = new XElement("business", new XElement("returncode", found.Count > 0 ? "0000" : "0001"),
                new XElement("returnmsg", found.Count > 0 ? "查询成功" : "没有符合条件的代开发票"),
                new XElement("fpxxHzb", found.Select(i => new XElement("fpxxHz", Fields(i),
                    new XElement("ykpHzqd", i.Elements("ykpDmHm").Select(r => new XElement("ykpDmHm", Fields(r)))),
                    new XElement("fyxmxxs", i.Elements("fyxmxx").Select(l => new XElement("fyxmxx", Fields(l))))))));
            return Convert.ToBase64String(gbk.GetBytes("<?xml version=\"1.0\" encoding=\"GBK\"?>" + answer.ToString(SaveOptions.DisableFormatting)));
        }

        static IEnumerable<XElement> Fields(XElement held)
        {
            return held.Attributes().Select(a => new XElement(a.Name.LocalName, a.Value));
        }
    }
}
