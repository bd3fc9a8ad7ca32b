/*
 * Turns an XML batch of statement bills into electronic invoices and answers with an XML reply
 * holding one itemData entry per outcome. Interface_DZFP builds the reply, checks the enterprise
 * with QyxxCheck and prepares the invoice with FwxxCheck, then ParseDZDjFile validates every
 * billData node into DeclarationRecord objects. ImportDZInvoice issues them one by one through
 * AutoImportDZDJ and AutoImportDzfp, redoing both checks before every bill after the first. Red
 * bills are first checked against their blue invoice by CheckDZRed, either locally or through a
 * remote query. Failures go through hx_Insert and successes through hxcg_Insert, both writing into
 * the shared xmldoc, so it must be built before any check runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Fwkp.CommonLibrary;
using App.Invoicing;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 对账单开票接口
    /// </summary>
    public class Interface_DZ : Alritec.Framework.Plugin.Core.Controls.BaseForm
    {
        private string hx_info = string.Empty;
        private string hx_msg = string.Empty;
        /// <summary>
        /// Holds the result of ImportDZInvoice for the last call to Interface_DZFP: true only when
        /// every parsed bill was issued.
        /// </summary>
        private bool HxSuccess = false;
        /// <summary>
        /// Message from the latest check step; null or empty means the step passed, anything else
        /// stops Interface_DZFP.
        /// </summary>
        private string cljg = null;
        /// <summary>
        /// Invoice type remembered by FwxxCheck; the flow here always passes InvoiceType2.DZFP.
        /// </summary>
        private InvoiceType2 _fplx;
        /// <summary>
        /// Working invoice object. FwxxCheck replaces it before each bill, and AutoImportDZDJ
        /// replaces it again after ProcessInvoice succeeds, so its state never spans two bills.
        /// </summary>
        private BusinessObject.Invoice invoice = null;
        /// <summary>
        /// Bill number of the billData entry ParseDZDjFile is reading; it is cleared at the start
        /// of each entry.
        /// </summary>
        private string result_fplsh = "";
        //XML报文
        private XmlDocument xmldoc = null;
        /// <summary>
        /// Together with xmldoc above, this is the reply's business root element; hx_Insert and
        /// hxcg_Insert append every itemData result here, in the order the outcomes happen.
        /// </summary>
        private XmlElement content_element = null;
        /// <summary>
        /// Service used to read card data and to process, validate and look up invoices; FwxxCheck
        /// and the second constructor assign it.
        /// </summary>
        private IInvoiceService invoiceService = null;
        //返回结果的参数
        private string hx_jqbh = "";
        /// <summary>
        /// The hx_ result fields hold the data of the invoice just issued. ImportDZInvoice clears
        /// them before each bill, AutoImportDzfp fills them, and hxcg_Insert copies the non-empty
        /// ones into the reply.
        /// </summary>
        private string hx_fpdm = "";
        private string hx_fphm = "";
        private string hx_kprq = "";
        private string hx_mw = "";
        private string hx_sign = "";
        private string hx_jym = "";
        private string hx_pdfdowloadurl = "";
        private string hx_bz = "";
        private string hx_pdfurlcheckcode = "";
        private string hx_uredfpdm = "";
        /// <summary>
        /// Bill number that hxcg_Insert writes into the success entry; ImportDZInvoice sets it
        /// before issuing each bill.
        /// </summary>
        private string hxdjh;
        //蓝字发票信息
        public InvoiceInfo blueFpxx = null;
        /// <summary>
        /// Tax card created in both constructors; HalfBlue_isCheckRedInv reads its Machine value
        /// when it builds the remote query for a red bill. blueFpxx above holds the blue invoice
        /// that CheckDZRed found locally.
        /// </summary>
        private Alritec.FTaxBase.TaxCard _taxCard;

        //打印数据密钥，部署时配置
        private static readonly byte[] PrintKey = new byte[32];
        /// <summary>
        /// Used only by AutoImportDzfp, together with PrintKey, to encrypt the print flag given to
        /// Get_Print_Dj. The 32-byte key and 16-byte IV have the same sizes as the slices this
        /// class takes for AES_Crypt elsewhere.
        /// </summary>
        private static readonly byte[] PrintIv = new byte[16];

        /// <summary>
        /// 构造函数进行对账单处理
        /// </summary>
        /// <param name="inputXML">输入参数</param>
        /// <param name="outputXML">返回结果xml格式转换后的字符串</param>
        /// <param name="result">是否成功</param>
        public Interface_DZ(string inputXML, out string outputXML, out bool result)
        {
            // Resets every result field so the reply reflects only this call; hx_pdfurlcheckcode
            // starts at "0000", matching the reset in ImportDZInvoice.
            hx_info = string.Empty;
            hx_msg = string.Empty;
            HxSuccess = false;
            cljg = null;
            result_fplsh = "";
            hx_jqbh = "";
            hx_fpdm = "";
            hx_fphm = "";
            hx_kprq = "";
            hx_mw = "";
            hx_sign = "";
            hx_jym = "";
            hx_pdfdowloadurl = "";
            hx_bz = "";
            hx_pdfurlcheckcode = "0000";
            hx_uredfpdm = "";
            blueFpxx = null;
            // The tax card must exist before Interface_DZFP runs, because a red bill with no local
            // blue invoice reaches HalfBlue_isCheckRedInv, which reads _taxCard.Machine.
            _taxCard = TaxCardFactory.CreateTaxCard();
            outputXML = string.Empty;
            result = false;
            //对账单操作
            result = Interface_DZFP(inputXML, out outputXML);
            // Parses the reply once more. If outputXML were not well-formed XML, LoadXml would
            // throw an XmlException here and the exception would reach the caller instead of the
            // out values.
            XmlDocument outdoc = new XmlDocument();
            outdoc.LoadXml(outputXML);
        }
        /// <summary>
        /// 电子发票窗口的自动导入：以窗口中已载入的发票开具单据（AutoImportDzfp）
        /// </summary>
        /// <param name="invoice">窗口的发票</param>
        internal Interface_DZ(BusinessObject.Invoice invoice)
        {
            // Only the invoice, the service and the tax card are set. xmldoc and content_element
            // stay null, so this instance does not build the reply document that hx_Insert and
            // hxcg_Insert write into.
            this.invoice = invoice;
            invoiceService = new InvoiceDataMapper();
            _taxCard = TaxCardFactory.CreateTaxCard();
        }
        /// <summary>
        /// 对账单开票
        /// </summary>
        /// <param name="inputXML">对账单报文</param>
        /// <param name="outputXML">返回结果报文</param>
        /// <returns></returns>
        public bool Interface_DZFP(string inputXML, out string outputXML)
        {
            outputXML = string.Empty;
            // A new reply document on every call keeps results from an earlier call out of this
            // reply.
            xmldoc = new XmlDocument();
            //创建根节点 导出数据
            XmlDeclaration declaration = xmldoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmldoc.AppendChild(declaration);
            // Root element whose fixed id and comment attributes identify the reply; every result
            // entry becomes one of its itemData children.
            content_element = xmldoc.CreateElement("business");
            content_element.SetAttribute("id", "AutoPrintInvoices");
            content_element.SetAttribute("comment", "外部接口自动开具稅票接口OutPutXML");
            xmldoc.AppendChild(content_element);

            // On success QyxxCheck fills taxCodes with the card's invoice codes. Index 0 goes to
            // FwxxCheck as the invoice code and index 1 as the invoice number, so the array must
            // hold at least two entries.
            String[] taxCodes = null;
            // Enterprise check first: a failure is written as one itemData with an empty Djh and
            // the reply is returned at once, with no bill parsed.
            cljg = QyxxCheck(out taxCodes);
            if (cljg != null && cljg != "")
            {
                hx_Insert("", cljg);
                outputXML = xmldoc.InnerXml;
                return false;
            }
            // Runs only after QyxxCheck has filled taxCodes. It builds the invoice object that the
            // first bill is issued on.
            cljg = FwxxCheck(InvoiceType2.DZFP, taxCodes[0], taxCodes[1]);
            if (cljg != null && cljg != "")
            {
                hx_Insert("", cljg);
                outputXML = xmldoc.InnerXml;
                return false;
            }
            // Per-bill errors are already in the reply when this returns. errorTip is reset at the
            // start of every billData, so cljg ends up holding the last entry's error, the no-bill
            // message, or the exception text. A failure in the final entry therefore stops all
            // issuing, while failures only in earlier entries let the valid bills go on.
            List<DeclarationRecord> djList = ParseDZDjFile(InvoiceType2.DZFP, inputXML, out cljg);
            if (cljg != null && cljg != "")
            {
                outputXML = xmldoc.InnerXml;
                return false;
            }
            // ImportDZInvoice keeps going after a failed bill, so the reply can hold both success
            // and failure entries. The method returns true only if none of the bills failed.
            HxSuccess = ImportDZInvoice(djList);
            if (!HxSuccess)
            {
                //将对账单校验错误返回
                outputXML = xmldoc.InnerXml;
                return false;
            }
            else
            {
                outputXML = xmldoc.InnerXml;
                return true;
            }
        }
        /// <summary>
        /// 企业信息校验
        /// </summary>
        /// <returns></returns>
        private string QyxxCheck(out string[] a)
        {
            // The out array stays null unless all three checks pass; the caller must read it only
            // when the return value is null.
            a = null;
            // The enterprise type must allow electronic invoices; otherwise a fixed message is
            // returned before the service is asked anything.
            if (!TaxCardInstance.QYLX.ISPTFPDZ)
            {
                return "该企业类型无法获取金税税号和金税名称！";
            }
            IInvoiceService mapper = new InvoiceDataMapper();
            // If the card cannot issue this invoice type, or has no invoice codes, the service's
            // own error code is returned as the message.
            if (!mapper.CanIssue(InvoiceType2.DZFP))
            {
                return mapper.GetErrorCode();
            }
            string[] invoiceCodes = mapper.GetInvoiceCodes(InvoiceType2.DZFP);
            if (invoiceCodes == null)
            {
                return mapper.GetErrorCode();
            }
            a = invoiceCodes;
            return null;
        }
        /// <summary>
        /// 开票信息初始化
        /// </summary>
        /// <param name="fplx"></param>
        /// <param name="taxCode">发票代码</param>
        /// <param name="areaCodes">发票号码</param>
        /// <returns></returns>
        private string FwxxCheck(InvoiceType2 fplx, string taxCode, string areaCodes)
        {
            // Setting read with "N" as its default; only the exact value "Y" turns on the flag
            // passed to the Invoice constructor below.
            string prefix = PropertyUtil.GetValue("server_interface_url", "N");
            _fplx = fplx;
            invoiceService = new InvoiceDataMapper();
            // TypeByte is cut into a 32-byte key and the 16-byte IV that follows it, so it must
            // hold at least 48 bytes; otherwise Array.Copy throws an ArgumentException.
            byte[] type_byte = BusinessObject.Invoice.TypeByte;
            byte[] key = new byte[32];
            Array.Copy(type_byte, 0, key, 0, 32);
            byte[] ivkey = new byte[16];
            Array.Copy(type_byte, 32, ivkey, 0, 16);
            // Encrypts the current local time string, as UTF-16 bytes, and hands the result to the
            // Invoice constructor.
            byte[] returnKPLX = AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(String.Empty + DateTime.Now.ToString()), key, ivkey);
            // The static flag is cleared before each construction, so an Invoice built anywhere
            // else with the flag set does not change this one.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            invoice = new BusinessObject.Invoice(false, false, prefix.Equals("Y"), fplx, returnKPLX, null);
            // An empty authorised-rate result ends the check with a message, before any seller
            // data is copied onto the invoice.
            string sqslv = invoice.GetSqSLv();
            if (string.IsNullOrEmpty(sqslv))
            {
                return "获取授权失败";
            }
            // Seller tax code, name, and address with phone come from the card through the service
            // and override anything from the bill. AutoImportDZDJ copies the name and tax code
            // back onto each bill.
            string xhsh = invoiceService.GetTaxCode();
            string xhmc = invoiceService.GetCorporation();
            string bankAccount = invoiceService.GetBankAccount();
            string xhdzdh = invoiceService.GetAddressAndPhone();
            string cardDate = invoiceService.GetCardDate();
            // The code and number the card reports as current become the invoice's code and
            // number; the card date becomes the issue date and the logged-in user becomes the
            // issuer.
            invoice.Fpdm = taxCode;
            invoice.Fphm = areaCodes;
            invoice.Kprq = cardDate;
            invoice.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
            invoice.Jqbh = invoiceService.GetMachineCode();
            invoice.Xfsh = xhsh;
            invoice.Xfmc = xhmc;
            invoice.Xfdzdh = xhdzdh;
            return null;
        }


        /// <summary>
        /// 对账单解析
        /// </summary>
        /// <param name="fplx"></param>
        /// <param name="inputXML"></param>
        /// <param name="errorTip"></param>
        /// <returns></returns>
        public List<DeclarationRecord> ParseDZDjFile(InvoiceType2 fplx, string inputXML, out string errorTip)
        {
            // Starts as null, so an input with no errors leaves it null or empty; the caller
            // treats both as success.
            errorTip = null;
            List<DeclarationRecord> djList = new List<DeclarationRecord>();
            try
            {
                //声明XmlDocument变量
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // input refers to.
                xmlDoc.XmlResolver = null;

                xmlDoc.LoadXml(inputXML);


                //确定 表格节点
                XmlNodeList nodelist = xmlDoc.SelectNodes("/business/body/billData");
                if (nodelist == null || nodelist.Count == 0)
                {
                    // An input with no bills adds one failure entry with no bill number and
                    // returns an empty list.
                    errorTip = "请导入至少一张对账单。";
                    hx_Insert("", errorTip);
                    return djList;
                }
                // Collects the distinct tax rates of one bill's detail lines; it is cleared for
                // every bill.
                List<decimal> sLvList = new List<decimal>();
                decimal dje;
                foreach (XmlNode itemNode in nodelist)
                {
                    // Cleared per bill so that the checks after the detail loop only see this
                    // bill's error.
                    errorTip = "";
                    result_fplsh = "";
                    sLvList.Clear();
                    // If a billData has no parentData/field, node1 is null and the next call
                    // throws; the outer catch then ends parsing for this and all later bills.
                    XmlNode node1 = itemNode.SelectSingleNode("parentData/field");
                    // Every required field follows the same pattern: a missing field adds a
                    // failure entry and skips to the next bill, so that bill is never added to the
                    // list.
                    XmlNode node2 = node1.SelectSingleNode("Djh");

                    if (node2 == null)
                    {
                        errorTip = (String.Format("存在对账单单号没有的数据,导入操作失败。", new object[] { }));
                        hx_Insert("", errorTip);
                        continue;
                    }
                    else if (node2.InnerXml.Trim() == "")
                    {
                        errorTip = (String.Format("存在对账单单号没有值的数据,导入操作失败。", new object[] { }));
                        hx_Insert("", errorTip);
                        continue;
                    }
                    // The bill number is stored as written, without trimming, and is reused in
                    // every later message and as the record's key.
                    string djh = node1.SelectSingleNode("Djh").InnerXml;
                    result_fplsh = djh;

                    // Sfkhc must trim to exactly "N" or "Y"; "Y" makes the bill a red invoice
                    // against the blue invoice named by Fpdm and Fphm.
                    node2 = node1.SelectSingleNode("Sfkhc");

                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Sfkhc]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    else if (node2.InnerXml.Trim() == "")
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Sfkhc]没有值,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    else if (node2.InnerXml.Trim() != "N" && node2.InnerXml.Trim() != "Y")
                    {
                        errorTip = (String.Format("单号[{0}]数据字段[Sfkhc]值非N或Y错误,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    string sfkhc = node1.SelectSingleNode("Sfkhc").InnerXml;
                    node2 = node1.SelectSingleNode("Fpdm");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Fpdm]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    else if (sfkhc == "Y" && (node2.InnerText.Trim() == "" || (node2.InnerText.Trim() != "" && !IsValidCode(node2.InnerText.Trim()))))
                    {
                        // For a red bill the blue invoice code must be all digits and exactly 12
                        // long, such as 123456789012. For a non-red bill any value, including an
                        // empty one, is accepted.
                        errorTip = (String.Format("单号[{0}]数据的字段[Fpdm]为数字或为空作废操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    else if (sfkhc == "Y" && node2.InnerText.Trim().Length != 12)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Fpdm]长度为12操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    string fpdm = node1.SelectSingleNode("Fpdm").InnerXml;
                    node2 = node1.SelectSingleNode("Fphm");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Fphm]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    else if (sfkhc == "Y" && (node2.InnerText.Trim() == "" || (node2.InnerText.Trim() != "" && !IsValidCode(node2.InnerText.Trim()))))
                    {
                        // For a red bill the blue invoice number must be all digits and at most 8
                        // long; for example 00012345 passes and 123456789 is rejected.
                        errorTip = (String.Format("单号[{0}]数据的字段[Fphm]为数字或为空作废操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    else if (sfkhc == "Y" && node2.InnerText.Trim().Length > 8)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Fphm]长度大于8操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    string fphm = node1.SelectSingleNode("Fphm").InnerXml;
                    // Only a red bill gets the blue code and number; for a non-red bill Fpdm and
                    // Fphm are read but not used.
                    InvoiceInfo fpxx = new InvoiceInfo(fplx, "", "");
                    if (sfkhc == "Y")
                    {
                        fpxx.blueFpdm = fpdm;
                        fpxx.blueFphm = fphm;
                        fpxx.isRed = true;
                    }

                    // Version is required only while classification coding is enabled; otherwise
                    // it is neither checked nor stored.
                    if (!IsFlbmDisabled())
                    {
                        node2 = node1.SelectSingleNode("Version");
                        if (node2 == null)
                        {
                            errorTip = (String.Format("单号[{0}]数据的字段[Version]不存在,导入操作失败。", djh));
                            hx_Insert(djh, errorTip);
                            continue;
                        }
                        fpxx.bmbbbh = node2.InnerXml;
                    }
                    // The seller, buyer and signer fields below only have to exist; empty values
                    // are accepted and stored as written.
                    node2 = node1.SelectSingleNode("Xfsh");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Xfsh]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.xfsh = node1.SelectSingleNode("Xfsh").InnerXml;
                    node2 = node1.SelectSingleNode("Xfmc");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Xfmc]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.xfmc = node1.SelectSingleNode("Xfmc").InnerXml;
                    node2 = node1.SelectSingleNode("Xfdzdh");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Xfdzdh]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.xfdzdh = node1.SelectSingleNode("Xfdzdh").InnerXml;
                    node2 = node1.SelectSingleNode("Xfyhzh");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Xfyhzh]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.xfyhzh = node1.SelectSingleNode("Xfyhzh").InnerXml;
                    node2 = node1.SelectSingleNode("Gfsh");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Gfsh]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.gfsh = node1.SelectSingleNode("Gfsh").InnerXml;
                    node2 = node1.SelectSingleNode("Gfmc");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Gfmc]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.gfmc = node1.SelectSingleNode("Gfmc").InnerXml;
                    node2 = node1.SelectSingleNode("Gfdzdh");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Gfdzdh]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.gfdzdh = node1.SelectSingleNode("Gfdzdh").InnerXml;
                    node2 = node1.SelectSingleNode("Gfyhzh");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Gfyhzh]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.gfyhzh = node1.SelectSingleNode("Gfyhzh").InnerXml;
                    node2 = node1.SelectSingleNode("Kpr");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Kpr]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.kpr = node1.SelectSingleNode("Kpr").InnerXml;
                    node2 = node1.SelectSingleNode("Skr");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Skr]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.skr = node1.SelectSingleNode("Skr").InnerXml;
                    node2 = node1.SelectSingleNode("Fhr");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Fhr]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.fhr = node1.SelectSingleNode("Fhr").InnerXml;
                    node2 = node1.SelectSingleNode("Bz");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Bz]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // The note is limited to 130 bytes as ToolUtil counts them, and the trimmed
                    // text is what is measured.
                    if (ToolUtil.GetByteCount(node2.InnerText.Trim()) > 130)
                    {
                        errorTip = (String.Format("单号[{0}]备注超长", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.bz = node1.SelectSingleNode("Bz").InnerXml;
                    node2 = node1.SelectSingleNode("Je");
                    if (node2 == null )
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Je]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // Je, Se and Hjje must each be non-empty and parse as decimal; the same dje
                    // variable receives each parse, so after Hjje it holds the total.
                    if (node2.InnerText.Trim() == "" || !decimal.TryParse(node2.InnerText.Trim(), out dje))
                    {
                        errorTip = (String.Format("单号[{0}]数据字段[Je]值错误,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.je = node1.SelectSingleNode("Je").InnerXml.Trim();
                    node2 = node1.SelectSingleNode("Se");
                    if (node2 == null)
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Se]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    if (node2.InnerText.Trim() == "" || !decimal.TryParse(node2.InnerText.Trim(), out dje))
                    {
                        errorTip = (String.Format("单号[{0}]数据字段[Se]值错误,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    fpxx.se = node1.SelectSingleNode("Se").InnerXml.Trim();
                    node2 = node1.SelectSingleNode("Hjje");
                    if (node2 == null )
                    {
                        errorTip = (String.Format("单号[{0}]数据的字段[Hjje]不存在,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    if (node2.InnerText.Trim() == "" || !decimal.TryParse(node2.InnerText.Trim(), out dje))
                    {
                        errorTip = (String.Format("单号[{0}]数据字段[Hjje]值错误,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // The amount plus the tax must equal the total exactly: Je 100.00 with Se
                    // 13.00 needs Hjje 113.00, and 113.01 is rejected.
                    if (decimal.Compare(decimal.Add(decimal.Parse(fpxx.je), decimal.Parse(fpxx.se)), dje) != 0)
                    {
                        errorTip = (String.Format("单号[{0}]数据字段[Je]、[Se]与[Hjje]不匹配,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // Every failed check above has already moved on with continue, so errorTip is
                    // still empty whenever this line is reached.
                    if (!string.IsNullOrEmpty(errorTip))
                    {
                        continue;
                    }
                    // A bill must carry at least one detail line under mxxx/mxxxData.
                    XmlNodeList mw_nodelist = itemNode.SelectNodes("mxxx/mxxxData");
                    if (mw_nodelist == null || mw_nodelist.Count == 0)
                    {
                        errorTip = (String.Format("单号[{0}]请设置至少一条明细信息,导入操作失败。", djh));
                        hx_Insert(djh, errorTip);
                        continue;
                    }
                    // Running sum of the detail amounts and count of accepted lines, both compared
                    // with the header after the loop.
                    decimal total_je_hj = 0;
                    int mxsl = 0;
                    fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                    //生成明细
                    foreach (XmlNode mw_node in mw_nodelist)
                    {
                        Dictionary<InvoiceItemField, string> detailItem = new Dictionary<InvoiceItemField, string>();
                        // Qdxmmc is required and is stored under the KCE key of the detail map.
                        node2 = mw_node.SelectSingleNode("Qdxmmc");
                        if (node2 == null)
                        {
                            errorTip = (String.Format("单号[{0}]数据的字段[Qdxmmc]不存在,导入操作失败。", djh));
                            hx_Insert(djh, errorTip);
                            // A detail error leaves the inner loop with errorTip set, so the check
                            // after the loop skips the whole bill, not just this line.
                            break;
                        }
                        else detailItem.Add(InvoiceItemField.KCE, node2.InnerXml);

                        if (!IsFlbmDisabled())
                        {
                            // With coding enabled, Flbm, Spbm, Zxbmbbh, Yhsm and Hsbz must all
                            // exist; their values are kept until Sl has also been checked.
                            node2 = mw_node.SelectSingleNode("Flbm");
                            if (node2 == null)
                            {
                                errorTip = (String.Format("单号[{0}]数据的字段[Flbm]不存在,导入操作失败。", djh));
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            string flbm = node2.InnerXml;
                            node2 = mw_node.SelectSingleNode("Spbm");
                            if (node2 == null)
                            {
                                errorTip = (String.Format("单号[{0}]数据的字段[Spbm]不存在,导入操作失败。", djh));
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            string spbm = node2.InnerXml;
                            node2 = mw_node.SelectSingleNode("Zxbmbbh");
                            if (node2 == null)
                            {
                                errorTip = (String.Format("单号[{0}]数据的字段[Zxbmbbh]不存在,导入操作失败。", djh));
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            string zxbmbbh = node2.InnerXml.ToString();
                            // Zxbmbbh may be empty, "N" or "Y"; an empty value is stored as "N".
                            if (zxbmbbh != "" && zxbmbbh != "N"
                                        && zxbmbbh != "Y")
                            {
                                errorTip = (String.Format("单号[{0}]填写[Zxbmbbh]字段非Y/N", djh));
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            if (zxbmbbh == "")
                            {
                                zxbmbbh = "N";
                            }
                            node2 = mw_node.SelectSingleNode("Yhsm");
                            if (node2 == null)
                            {
                                errorTip = (String.Format("单号[{0}]数据的字段[Yhsm]不存在,导入操作失败。", djh));
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            string yhsm = node2.InnerXml;
                            node2 = mw_node.SelectSingleNode("Hsbz");
                            if (node2 == null)
                            {
                                errorTip = (String.Format("单号[{0}]数据的字段[Hsbz]不存在,导入操作失败。", djh));
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            string hsbz = node2.InnerXml;
                            // Hsbz accepts "N", "Y", "0", "1" or an empty value, and is stored
                            // unchanged under LSLVBS.
                            if (hsbz != "N" && hsbz != "Y"
                                       && hsbz != "0" && hsbz != "1" && hsbz != "")
                            {
                                errorTip = (String.Format("单号[{0}]填写[Hsbz]字段非Y/N或非0/1", djh));
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            node2 = mw_node.SelectSingleNode("Sl");
                            // CheckNumberNode returns "" rather than null, so comparing with ""
                            // alone is enough here.
                            errorTip = CheckNumberNode(djh, node2, "Sl");
                            if (errorTip != "")
                            {
                                hx_Insert(djh, errorTip);
                                break;
                            }
                            detailItem.Add(InvoiceItemField.FLBM, flbm);
                            detailItem.Add(InvoiceItemField.SPBM, spbm);
                            detailItem.Add(InvoiceItemField.XSYH, zxbmbbh);
                            detailItem.Add(InvoiceItemField.YHSM, yhsm);
                            detailItem.Add(InvoiceItemField.LSLVBS, hsbz);
                        }
                        else
                        {
                            // Without coding, the code fields are stored empty and the
                            // preferential flag as "N", so every detail map has the same keys.
                            detailItem.Add(InvoiceItemField.SPBM, "");
                            detailItem.Add(InvoiceItemField.FLBM, "");
                            detailItem.Add(InvoiceItemField.XSYH, "N");
                            detailItem.Add(InvoiceItemField.YHSM, "");
                            detailItem.Add(InvoiceItemField.LSLVBS, "");
                        }

                        node2 = mw_node.SelectSingleNode("Spmc");
                        if (node2 == null)
                        {
                            errorTip = (String.Format("单号[{0}]数据的字段[Spmc]不存在,导入操作失败。", djh));
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        else detailItem.Add(InvoiceItemField.SPMC, node2.InnerXml);
                        node2 = mw_node.SelectSingleNode("Ggxh");
                        if (node2 == null)
                        {
                            errorTip = (String.Format("单号[{0}]数据的字段[Ggxh]不存在,导入操作失败。", djh));
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        else detailItem.Add(InvoiceItemField.GGXH, node2.InnerXml);
                        node2 = mw_node.SelectSingleNode("Jldw");
                        if (node2 == null)
                        {
                            errorTip = (String.Format("单号[{0}]数据的字段[Jldw]不存在,导入操作失败。", djh));
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        else detailItem.Add(InvoiceItemField.JLDW, node2.InnerXml);
                        node2 = mw_node.SelectSingleNode("Dj");
                        // Dj and Spsl may be empty, because CheckNumberNode accepts an empty
                        // value; when they have a value it must parse as decimal.
                        errorTip = CheckNumberNode(djh, node2, "Dj");
                        if (errorTip != "" && errorTip != null)
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        detailItem.Add(InvoiceItemField.DJ, node2.InnerXml.Trim());
                        node2 = mw_node.SelectSingleNode("Spsl");
                        errorTip = CheckNumberNode(djh, node2, "Spsl");
                        if (errorTip != "" && errorTip != null)
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        detailItem.Add(InvoiceItemField.SL, node2.InnerXml.Trim());
                        node2 = mw_node.SelectSingleNode("Je");
                        // Unlike Dj and Spsl, a line amount must not be empty, because it is added
                        // to total_je_hj.
                        errorTip = CheckNumberNode(djh, node2, "Je");
                        if (errorTip != "" && errorTip != null)
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        if (node2.InnerXml.Trim() == "")
                        {
                            errorTip = (String.Format("单号[{0}]数据的字段[Je]没有值,导入操作失败。", djh));
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        string je = node2.InnerXml.Trim();
                        total_je_hj += decimal.Parse(je);
                        node2 = mw_node.SelectSingleNode("Sl");
                        // Sl is checked again here whether or not coding is enabled. An empty rate
                        // passes the check but fails TryParse, so it is not added to sLvList.
                        errorTip = CheckNumberNode(djh, node2, "Sl");
                        if (errorTip != "" && errorTip != null)
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        string fpslv = node2.InnerXml.Trim();
                        decimal slv = -1;
                        // Only distinct rates are kept; two lines at 0.13 add a single entry.
                        if (decimal.TryParse(fpslv, out slv) && !sLvList.Contains(slv))
                        {
                            sLvList.Add(slv);
                        }
                        node2 = mw_node.SelectSingleNode("Se");
                        errorTip = CheckNumberNode(djh, node2, "Se");
                        if (errorTip != "" && errorTip != null)
                        {
                            hx_Insert(djh, errorTip);
                            break;
                        }
                        string se = node2.InnerXml.Trim();
                        detailItem.Add(InvoiceItemField.JE, je);
                        detailItem.Add(InvoiceItemField.SLV, fpslv);
                        detailItem.Add(InvoiceItemField.SE, se);

                        // The description is left empty and the line-nature flag is "0" for every
                        // imported line.
                        detailItem.Add(InvoiceItemField.SPSM, "");
                        detailItem.Add(InvoiceItemField.FPHXZ, "0");

                        // A red bill always gets "N". For other bills the flag depends on whether
                        // the line amount text contains a percent sign.
                        if (fpxx.isRed)
                        {
                            detailItem.Add(InvoiceItemField.HSJBZ, "N");
                        }
                        else
                        {
                            detailItem.Add(InvoiceItemField.HSJBZ, je.Contains("%") ? "1" : "N");
                        }

                        fpxx.Mxxx.Add(detailItem);
                        mxsl++;
                    }
                    // Any error from the detail loop skips this bill.
                    if (errorTip != "" && errorTip != null) { continue; }
                    // Three outcomes in order: more than 100 detail lines is rejected (101 fails,
                    // 100 passes); then the header Je must be within 0.10 of the line sum after
                    // rounding both to two places; only then is the record added.
                    if (mxsl > 100)
                    {
                        errorTip = "明细过多, 每张发票最多可导入100行明细";
                        hx_Insert(djh, errorTip);
                    }
                    else if (!CheckErr(fpxx.je, total_je_hj.ToString(), 2, "0.10"))
                    {
                        // For example, header 100.00 with lines summing to 99.95 differs by 0.05
                        // and passes, while a sum of 99.85 differs by 0.15 and is rejected.
                        errorTip = (String.Format("单号[{0}]开票金额总和与各个商品金额总和误差大于0.1。", djh));
                        hx_Insert(djh, errorTip);
                    }
                    else {
                        // A single distinct rate is kept with up to two decimals: 0.060 becomes
                        // "0.06" and 0.13 stays "0.13". Mixed or missing rates leave the bill rate
                        // empty.
                        if (sLvList.Count == 1)
                        {
                            fpxx.sLv = sLvList[0].ToString("0.##");
                        }
                        else
                        {
                            fpxx.sLv = "";
                        }
                        // The bill number also becomes the invoice's sales document number; the
                        // record has no source file.
                        DeclarationRecord djfp = new DeclarationRecord(djh);
                        fpxx.xsdjbh = djh;
                        djfp.File = "";
                        djfp.Fpxx = fpxx;
                        djList.Add(djfp);
                    }
                }

            }
            catch (Exception e)
            {
                // Bills parsed before the exception are still returned, and the message goes to
                // the caller through errorTip.
                errorTip = "解析对账单文件出错，原因如下：" + e.Message;
            }
            return djList;
        }

        /// <summary>
        /// 导入对账单
        /// </summary>
        /// <param name="dfList"></param>
        private bool ImportDZInvoice(List<DeclarationRecord> dfList)
        {
            // One failed bill sets the result to false, but the loop goes on with the others.
            bool success = true;
            foreach (DeclarationRecord dj in dfList)
            {
                // Result fields are cleared per bill; AutoImportDzfp fills them only on success.
                hx_jqbh = "";
                hx_fpdm = "";
                hx_fphm = "";
                hx_kprq = "";
                hx_mw = "";
                hx_jym = "";
                hx_pdfdowloadurl = "";
                hx_bz = "";
                hx_pdfurlcheckcode = "0000";
                hx_uredfpdm = "";
                // hxcg_Insert reads this bill number when it writes the success entry.
                hxdjh = dj.Djh;
                string ret = string.Empty;
                //其后的对账单以卡上当前的发票代码号码重新初始化开票信息
                if (dj != dfList[0])
                {
                    // The first bill uses the invoice Interface_DZFP has already prepared. Every
                    // later bill reruns both checks, so it gets the code and number the card
                    // reports as current at that moment.
                    String[] taxCodes = null;
                    ret = QyxxCheck(out taxCodes);
                    if (ret == null || ret == "")
                    {
                        ret = FwxxCheck(InvoiceType2.DZFP, taxCodes[0], taxCodes[1]);
                    }
                    if (ret != "" && ret != null)
                    {
                        // Failures from this loop are written with an empty Djh, so the reply does
                        // not tie them to a bill number.
                        hx_Insert("", ret);
                        success = false;
                        continue;
                    }
                }
                //判断是否为红票
                if (dj.Fpxx.isRed)
                {
                    // A red bill must pass the blue-invoice checks before anything is issued for
                    // it.
                    ret = CheckDZRed(dj);
                    if (ret != "" && ret != null)
                    {
                        hx_Insert("", ret);
                        success = false;
                        continue;
                    }
                }

                // Issues the invoice; a null or empty message means success, which adds one
                // success entry built from the hx_ fields.
                ret = AutoImportDZDJ(dj);
                if (ret != "" && ret != null)
                {
                    hx_Insert("", ret);
                    success = false;
                    continue;
                }
                hxcg_Insert();
            }
            return success;
        }
        /// <summary>
        /// 交互CreateAttriblue
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attributeName"></param>
        /// <param name="value"></param>
        public XmlAttribute CreateAttribute(XmlNode node, string attributeName, string value)
        {
            // Creates the attribute in the node's owner document and sets it on the node. Any
            // exception is swallowed and gives null.
            try
            {
                XmlDocument doc = node.OwnerDocument;
                XmlAttribute attr = null;
                attr = doc.CreateAttribute(attributeName);
                attr.Value = value;
                node.Attributes.SetNamedItem(attr);
                return attr;
            }
            catch (System.Exception ex)
            {
                string ss = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// 对账单返回错误信息
        /// </summary>
        /// <param name="hxdjh">单据编号</param>
        /// <param name="hxerror">错误提示</param>
        public void hx_Insert(string hxdjh, string hxerror)
        {
            // Failure entry: all invoice fields are empty, only Djh is filled when a bill number
            // is given, and HxSuccess is "0".
            XmlNode yjjg_node = xmldoc.CreateElement("itemData");
            yjjg_node.Attributes.Append(CreateAttribute(yjjg_node, "id", "itemData"));
            content_element.AppendChild(yjjg_node);
            XmlElement Djh_element = xmldoc.CreateElement("Djh");
            if (hxdjh != null && hxdjh != "")
            {
                Djh_element.InnerText = hxdjh;
            }
            yjjg_node.AppendChild(Djh_element);
            XmlElement JQBH_element = xmldoc.CreateElement("JQBH");
            yjjg_node.AppendChild(JQBH_element);
            XmlElement Fpdm_element = xmldoc.CreateElement("Fpdm");
            yjjg_node.AppendChild(Fpdm_element);
            XmlElement Fphm_element = xmldoc.CreateElement("Fphm");
            yjjg_node.AppendChild(Fphm_element);
            XmlElement Kprq_element = xmldoc.CreateElement("Kprq");
            yjjg_node.AppendChild(Kprq_element);
            XmlElement Mw_element = xmldoc.CreateElement("Mw");
            yjjg_node.AppendChild(Mw_element);
            XmlElement Jym_element = xmldoc.CreateElement("Jym");
            yjjg_node.AppendChild(Jym_element); 
            XmlElement Pdfdowloadurl_element = xmldoc.CreateElement("Pdfdowloadurl");
            yjjg_node.AppendChild(Pdfdowloadurl_element);
            XmlElement Bz_element = xmldoc.CreateElement("Bz");
            yjjg_node.AppendChild(Bz_element);
            XmlElement HxSuccess_element = xmldoc.CreateElement("HxSuccess");
            HxSuccess_element.InnerText = "0";
            yjjg_node.AppendChild(HxSuccess_element);
            XmlElement Cljg_element = xmldoc.CreateElement("Cljg");
            // A message of exactly "成功" is not written as is; Cljg gets a fixed text about a
            // possible PDF generation failure instead.
            if (hxerror == "成功")
            {
                Cljg_element.InnerText = "错误信息：发票生成PDF过程中可能出现异常（如打印机异常等），可以稍后通过管理工具里的离线作废工具，输入打印机编号或发票数据文件，补打发票。";
            }
            else
            {
                Cljg_element.InnerText = hxerror; 
            }
            yjjg_node.AppendChild(Cljg_element);
        }
        /// <summary>
        /// 开票成功返回信息
        /// </summary>
        public void hxcg_Insert()
        {
            // Success entry: each field is filled from its hx_ value when that value is non-empty,
            // and it adds a Sign element that failure entries lack. HxSuccess is "0000".
            XmlNode yjjg_node = xmldoc.CreateElement("itemData");
            yjjg_node.Attributes.Append(CreateAttribute(yjjg_node, "id", "itemData"));
            content_element.AppendChild(yjjg_node);
            XmlElement Djh_element = xmldoc.CreateElement("Djh");
            if (hxdjh != null && hxdjh != "")
            {
                Djh_element.InnerText = hxdjh;
            }
            yjjg_node.AppendChild(Djh_element);
            XmlElement JQBH_element = xmldoc.CreateElement("JQBH");
            if (hx_jqbh != null && hx_jqbh != "")
            {
                JQBH_element.InnerText = hx_jqbh;
            }
            yjjg_node.AppendChild(JQBH_element);
            XmlElement Fpdm_element = xmldoc.CreateElement("Fpdm");
            if (hx_fpdm != null && hx_fpdm != "")
            {
                Fpdm_element.InnerText = hx_fpdm;
            }
            yjjg_node.AppendChild(Fpdm_element);
            XmlElement Fphm_element = xmldoc.CreateElement("Fphm");
            if (hx_fphm != null && hx_fphm != "")
            {
                Fphm_element.InnerText = hx_fphm;
            }
            yjjg_node.AppendChild(Fphm_element);
            XmlElement Kprq_element = xmldoc.CreateElement("Kprq");
            // The issue date is parsed with Convert.ToDateTime under the current culture and
            // rewritten as 14 digits in yyyyMMddHHmmss. The formatted value also replaces hx_kprq,
            // and a date that cannot be parsed throws a FormatException.
            if (hx_kprq != "" && hx_kprq != null)
            {
                DateTime kprq = Convert.ToDateTime(hx_kprq);
                hx_kprq = string.Format("{0:yyyyMMddHHmmss}", kprq);
                Kprq_element.InnerText = hx_kprq; 
            }
            yjjg_node.AppendChild(Kprq_element);
            XmlElement Mw_element = xmldoc.CreateElement("Mw");
            if (hx_mw != null && hx_mw != "")
            {
                Mw_element.InnerText = hx_mw;
            }
            yjjg_node.AppendChild(Mw_element);
            XmlElement Sign_element = xmldoc.CreateElement("Sign");
            if (hx_sign != null && hx_sign != "")
            {
                Sign_element.InnerText = hx_sign;
            }
            yjjg_node.AppendChild(Sign_element);
            XmlElement Jym_element = xmldoc.CreateElement("Jym");
            if (hx_jym != null && hx_jym != "")
            {
                Jym_element.InnerText = hx_jym;
            }
            yjjg_node.AppendChild(Jym_element);
            XmlElement Pdfdowloadurl_element = xmldoc.CreateElement("Pdfdowloadurl");
            if (hx_pdfdowloadurl != null && hx_pdfdowloadurl != "")
            {
                Pdfdowloadurl_element.InnerText = hx_pdfdowloadurl;
            }
            yjjg_node.AppendChild(Pdfdowloadurl_element);
            XmlElement Bz_element = xmldoc.CreateElement("Bz");
            if (hx_bz != null && hx_bz != "")
            {
                Bz_element.InnerText = hx_bz;
            }
            yjjg_node.AppendChild(Bz_element);
            XmlElement HxSuccess_element = xmldoc.CreateElement("HxSuccess");
            HxSuccess_element.InnerText = "0000";
            yjjg_node.AppendChild(HxSuccess_element);
            XmlElement Cljg_element = xmldoc.CreateElement("Cljg");
            Cljg_element.InnerText = "开票成功！";
            yjjg_node.AppendChild(Cljg_element);
        }
        /// <summary>
        /// 对账单导入开票
        /// </summary>
        /// <param name="djfp">单据</param>
        /// <returns></returns>
        private string AutoImportDZDJ(DeclarationRecord djfp)
        {
            InvoiceInfo fpxx = djfp.Fpxx;
            // Clears the detail lines left on the invoice before this bill's data is applied.
            invoice.DelSpxxAll();
            //红字发票
            if (djfp.Fpxx.isRed)
            {
                invoice.IsRed = true;
            }
            // The seller address and bank account come from the bill, while the seller name, tax
            // code, invoice code, number and date are taken from the card-backed invoice and
            // overwrite the bill's values.
            invoice.Xfdzdh = fpxx.xfdzdh;
            invoice.Xfyhzh = fpxx.xfyhzh;
            fpxx.xfmc = invoice.Xfmc;
            fpxx.xfsh = invoice.Xfsh;
            fpxx.fpdm = invoice.Fpdm;
            fpxx.fphm = invoice.Fphm;
            fpxx.kprq = invoice.Kprq;
            fpxx.kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
            // The plain note is kept in hzbz for the printed note below, while the copy sent for
            // processing is Base64-encoded.
            string hzbz = fpxx.bz;
            fpxx.bz = Convert.ToBase64String(ToolUtil.GetBytes(fpxx.bz));
            // Same key and IV derivation from TypeByte as in FwxxCheck, again with the current
            // time encrypted.
            byte[] type_byte = BusinessObject.Invoice.TypeByte;
            byte[] key = new byte[32];
            Array.Copy(type_byte, 0, key, 0, 32);
            byte[] ivkey = new byte[16];
            Array.Copy(type_byte, 32, ivkey, 0, 16);
            byte[] returnKPLX = AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(String.Empty + DateTime.Now.ToString()), key, ivkey);
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            // If processing fails, the record's invoice data is dropped and the service's last
            // error becomes the message for this bill.
            if (!invoiceService.ProcessInvoice(fpxx, IsFlbmDisabled(), true, false))
            {
                djfp.Fpxx = null;
                return invoiceService.GetLastError();
            }
            // Replaces the invoice prepared by FwxxCheck with one built from the processed bill
            // data.
            invoice = new BusinessObject.Invoice(false, fpxx, returnKPLX, null);
            invoice.Jqbh = invoiceService.GetMachineCode();
            invoice.Xsdjbh = fpxx.xsdjbh;
            // Only a code of exactly "0000" counts as success; any other code gives a message
            // built from the service's error code and parameters.
            bool codeOk = invoice.GetCode() == "0000";
            if (!codeOk)
            {
                djfp.Fpxx = null;
                string msg = FPDJHelper.GetErrorMessage(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                return msg;
            }
            if (invoice.IsRed)
            {
                // A red invoice's note starts with the standard red-invoice text naming the blue
                // code and number, then a line break, then the bill's own note.
                invoice.Bz = NotesUtil.GetRedInvNotes(fpxx.blueFpdm, fpxx.blueFphm) + @"
" + hzbz;
                invoice.BlueFpdm = fpxx.blueFpdm;
                invoice.BlueFphm = fpxx.blueFphm;
            }
            else
            {
                invoice.Bz = hzbz;
            }
            // The result of AutoImportDzfp is returned as is: null on success, otherwise the
            // message for this bill.
            string RSLT = AutoImportDzfp(djfp);

            return RSLT;
        }
        /// <summary>
        /// 开具对账单发票
        /// </summary>
        /// <param name="djfp">单据</param>
        /// <returns></returns>
        public string AutoImportDzfp(DeclarationRecord djfp)
        {
            // Returns null on success and a message otherwise; a null record or one whose invoice
            // data was dropped gives the fixed "no statement data" text.
            if (djfp != null && djfp.Fpxx != null)
            {
                // A code or number of "0" means the invoice has no valid code or number, so
                // issuing stops with the service's error.
                if (invoice.Fpdm != "0" && invoice.Fphm != "0")
                {
                    InvoiceInfo get_fpxx = invoice.GetFpData();
                    if (get_fpxx != null)
                    {
                        // The key and IV come from the UTF-16 bytes of an MD5 hash string of the
                        // prefix, code and number, so they differ for every invoice. The slices
                        // need at least 48 bytes, meaning a hash string of at least 24 characters.
                        string jmxx = "KEY_PREFIX_PLACEHOLDER" + invoice.Fpdm + invoice.Fphm;
                        byte[] md5_key_iv = System.Text.Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr(jmxx));
                        byte[] key = new byte[32];
                        Array.Copy(md5_key_iv, 0, key, 0, 32);
                        byte[] ivkey = new byte[16];
                        Array.Copy(md5_key_iv, 32, ivkey, 0, 16);
                        byte[] qy_yf = AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(DateTime.Now.ToString()), key, ivkey);

                        // The buyer name is replaced by a Base64 string of the encrypted text: the
                        // encrypted time in Base64, the separator, then the name.
                        get_fpxx.gfmc = Convert.ToBase64String(AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes(Convert.ToBase64String(qy_yf) + "KPTPSPLITSTR" + invoice.Gfmc), key, ivkey));

                        // The invoice is written to the card first and then validated; both must
                        // succeed before any result field is set.
                        if (invoice.MakeCardInvoice(get_fpxx, false))
                        {
                            if (invoiceService.ValidateInvoice(get_fpxx))
                            {
                                hx_jqbh = get_fpxx.jqbh;
                                hx_fpdm = get_fpxx.fpdm;
                                hx_fphm = get_fpxx.fphm;
                                hx_kprq = get_fpxx.kprq;
                                hx_sign = get_fpxx.sign;
                                // The print flag is the number of whole seconds since a fixed
                                // reference moment, formatted with "0" and encrypted with PrintKey
                                // and PrintIv, then handed to Get_Print_Dj.
                                DateTime baseTime = new DateTime(2013, 9, 10, 8, 34, 30);
                                TimeSpan elapsed = DateTime.Now - baseTime;
                                double seconds = elapsed.TotalSeconds;
                                byte[] printFlag = AES_Crypt.Encrypt(ToolUtil.GetBytes(seconds.ToString("0")), PrintKey, PrintIv);
                                get_fpxx.Get_Print_Dj(null, 2, printFlag);
                                // The cipher text and check code are read only after Get_Print_Dj,
                                // and the returned note is decoded back from Base64.
                                hx_mw = get_fpxx.mw;
                                hx_jym = get_fpxx.jym;
                                hx_pdfdowloadurl = "";
                                hx_bz = ToolUtil.GetString(Convert.FromBase64String(get_fpxx.bz));
                                return null;
                            }
                            else
                            {
                                return "开具PDF稅票文件失败！";
                            }
                        }
                        else
                        {
                            // Card-writing errors use the invoice's own code and parameters, while
                            // the earlier failure uses the service's error code.
                            string msg = FPDJHelper.GetErrorMessage(invoice.GetCode(), invoice.Params);
                            return msg;
                        }
                    }
                    else
                    {
                        string msg = FPDJHelper.GetErrorMessage(invoice.GetCode(), invoice.Params);
                        return msg;
                    }
                }
                else
                {
                    string msg = FPDJHelper.GetErrorMessage(invoiceService.GetErrorCode(), invoice.Params);
                    return msg;
                }
            }
            return "没有对账单数据！";
        }
        /// <summary>
        /// 对冲红调用蓝票信息
        /// </summary>
        /// <param name="dj">对账单</param>
        /// <returns></returns>
        public string CheckDZRed(DeclarationRecord dj)
        {
            // A red bill's blue invoice is checked locally when it is found there; otherwise the
            // remote service is asked. An empty return means it passed.
            InvoiceInfo fpxx = dj.Fpxx;
            string fpdm = fpxx.blueFpdm;
            string fphm = fpxx.blueFphm;
            string ret = "";
            int tmp = 0;
            // The blue number must parse as an int for the local lookup; otherwise a format
            // message is set and the remote query is skipped.
            if (int.TryParse(fphm,out tmp))
            {
                IInvoiceService mapper = new InvoiceDataMapper();
                blueFpxx = mapper.QueryInvoice(InvoiceType2.DZFP, fpdm, tmp);
            }
            else
            {
                ret = string.Format("发票号码格式不正确，请检查输入的蓝票信息！", new object[] { });
            }

            string err;
            // A local blue invoice is checked by CheckBlueInvoice; the remote query runs only when
            // none was found and no format error occurred.
            if (blueFpxx != null)
            {
                err = CheckBlueInvoice(fpxx.je);
                if (err != "")
                    ret = string.Format("{0}", err);
            }
            else if (string.IsNullOrEmpty(ret))
            {
                //查询蓝票信息
                err = HalfBlue_isCheckRedInv(fpdm, fphm, fpxx.je);
                if (err != "")
                    ret = string.Format("{0}", err);
            }
            return ret;
        }
        /// <summary>
        /// 向服务端查询蓝票的可对冲金额
        /// </summary>
        /// <param name="fpdm"></param>
        /// <param name="fphm"></param>
        /// <param name="je"></param>
        /// <returns></returns>
        private string HalfBlue_isCheckRedInv(string fpdm, string fphm, string je)
        {
            // Asks the remote service how much of the blue invoice can still be offset; an empty
            // return means the red amount fits.
            string ret = "";
            string stock = "";
            int tmp = int.Parse(fphm);
            InvoiceDataMapper mapper = new InvoiceDataMapper();
            string sellerTaxCode = mapper.GetTaxCode();
            // The request is a pipe-separated line: the marker, the seller tax code, the card's
            // Machine value, the machine code, the blue code, and the blue number padded to 8
            // digits, so 123 becomes 00000123.
            string TCPNUMBER = new StringBuilder().Append("HALFBLUE|").Append(sellerTaxCode).Append("|-1|").Append(_taxCard.Machine).Append("|").Append(mapper.GetMachineCode()).Append("|0|").Append(fpdm).Append("|").Append(string.Format("{0:D8}", tmp)).ToString();
            // State 0 means the reply text was received into stock; any other state is treated as
            // the blue invoice being already issued.
            int state = HttpsSender.SendMsg("https://invoice-service.example/halfblue", TCPNUMBER, ref stock);
            if (state == 0)
            {
                // The reply must have a RETURN root with KPJE and RETCODE children; resolving is
                // off, as in ParseDZDjFile.
                XmlDocument Xhdoc = new XmlDocument();
                Xhdoc.XmlResolver = null;
                Xhdoc.LoadXml(stock);
                XmlNode data = Xhdoc.SelectSingleNode("RETURN");
                string je_sum = data.SelectSingleNode("KPJE").InnerText;
                string ret_code = data.SelectSingleNode("RETCODE").InnerText;
                // With RETCODE "0000", KPJE is the amount left. A value of 0 or less rejects the
                // bill, and a value below the red amount's absolute size also fails: KPJE 100
                // allows -80 but rejects -120. An empty KPJE passes.
                if (ret_code.Trim().Equals("0000"))
                {
                    if (!je_sum.Trim().Equals(""))
                    {
                        decimal kpje = 0;
                        decimal.TryParse(je_sum, out kpje);
                        decimal jejg = 0;
                        decimal.TryParse(je, out jejg);
                        if (kpje <= 0)
                        {
                            ret = "该蓝票已开具对账单";
                        }
                        else if (kpje.CompareTo(Math.Abs(jejg)) < 0)
                        {
                            ret = string.Format("当前发票开票金额为:{0}，对冲发票开票金额为:{1}，负数发票金额大于正数发票金额", new object[] { Decimal.Negate(kpje).ToString("0.##"), jejg.ToString("0.##") });
                        }
                    }
                }
                else
                {
                    ret = "该蓝票已开具发票";
                }
            }
            else
            {
                ret = "该蓝票已开具发票";
            }
            return ret;
        }
        /// <summary>
        /// 对冲红票信息校验
        /// </summary>
        /// <param name="je">对冲红票金额</param>
        /// <returns></returns>
        private string CheckBlueInvoice(string je)
        {
            // The checks run in order and each later match replaces errInfo, so the
            // remaining-amount check below overrides earlier messages when it fires.
            string errInfo = "";

            // A blue invoice with a negative amount cannot be offset.
            if (decimal.Parse(blueFpxx.je).CompareTo(decimal.Parse("0.0")) < 0)
            {
                errInfo = "该发票为负数发票，不能进行对冲红，只能开负数负票！";
            }
            else if (blueFpxx.zfbz == true)
            {
                // A voided blue invoice cannot be offset.
                errInfo = "作废发票不可对冲";
            }
            else if (decimal.Parse(blueFpxx.je).CompareTo(Math.Abs(decimal.Parse(je))) < 0)
            {
                // The red amount's absolute size must not exceed the blue amount.
                errInfo = string.Format("当前发票开票金额为:{0}，对冲发票开票金额为:{1}，负数发票金额大于正数发票金额", new object[] { Decimal.Negate(decimal.Parse(blueFpxx.je)).ToString("0.##"), (decimal.Parse(je)).ToString("0.##") });
            }
            // Absolute size of the red amount; an unparsable value counts as 0.
            decimal curj = 0;
            decimal.TryParse(je, out curj);
            decimal blueJE = Math.Abs(curj);
            decimal hjje = 0;
            decimal sumje = 0;
            decimal tmp = 0;
            // Applies only to a non-empty, non-negative blue amount. The remaining amount is the
            // blue amount plus what CalculateTax returns for that code and number.
            if (blueFpxx.je != "" && decimal.Parse(blueFpxx.je).CompareTo(decimal.Parse("0.0")) >= 0
                && decimal.TryParse(blueFpxx.je, out hjje))
            {
                sumje = invoiceService.CalculateTax(blueFpxx.fpdm, blueFpxx.fphm);
                tmp = hjje + sumje;//未对冲金额
                // If the blue amount is 100 and CalculateTax gives -30, 70 remains: a red amount
                // of -50 passes, -80 is rejected, and a remaining amount of 0 or less is always
                // rejected.
                if (tmp <= 0 || blueJE.CompareTo(Math.Abs(tmp)) > 0)
                {
                    errInfo = string.Format("当前发票开票金额为:{0}，对冲发票开票金额为:{1}，负数发票金额大于正数发票金额", new object[] { Decimal.Negate(tmp).ToString("0.##"), curj.ToString() });
                }
            }
            return errInfo;
        }
        /// <summary>
        /// 校验数值字段
        /// </summary>
        /// <param name="djh">单号</param>
        /// <param name="node">字段节点</param>
        /// <param name="field">字段名</param>
        /// <returns></returns>
        private string CheckNumberNode(string djh, System.Xml.XmlNode node, string field)
        {
            // A missing node gives the "does not exist" message, an empty value passes, and a
            // non-empty value must parse as decimal. The method returns "" on success and never
            // null.
            if (node == null)
                return String.Format("单号[{0}]数据的字段[{1}]不存在,导入操作失败。", djh, field);
            decimal tmp;
            string s = node.InnerXml.Trim();
            if (s != "" && !decimal.TryParse(s, out tmp))
            {
                return string.Format("单号[{0}]数据字段[{1}]值错误,导入操作失败。", djh, field);

            }

            return "";
        }
        /// <summary>
        /// 是否未启用分类编码
        /// </summary>
        /// <returns></returns>
        private bool IsFlbmDisabled()
        {
            // True when classification coding is off, which drops the coding fields from both the
            // header and the detail checks.
            return !FLBM_lock.isFlbm();
        }
        /// <summary>
        /// 匹配是否为数字串
        /// </summary>
        /// <param name="str">输入串</param>
        /// <returns></returns>
        internal static bool IsValidCode(string str)
        {
            // One or more ASCII digits with nothing else: "0123" matches, while "" and "12a" do
            // not.
            Regex r = new Regex(@"^[0-9]+$");
            return r.IsMatch(str);
        }
        /// <summary>
        /// 检查误差是否在范围内
        /// </summary>
        /// <param name="v"></param>
        /// <param name="v_2"></param>
        /// <param name="decimals"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool CheckErr(string v, string v_2, int decimals, string err)
        {
            // Both values are rounded to the given number of places before subtracting, and the
            // gap passes when it is no more than err. For example, "100.005" and "99.9" become
            // 100.01 and 99.90, a gap of 0.11, which fails against 0.10.
            string s1 = SetDecimals(v, decimals);
            string s2 = SetDecimals(v_2, decimals);
            decimal d = Math.Abs(decimal.Parse(Subtract(s1, s2)));
            decimal e = decimal.Parse(err);
            return decimal.Compare(d, e) <= 0;
        }
        /// <summary>
        /// 按小数位数取整
        /// </summary>
        /// <param name="a"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public string SetDecimals(string a, int decimals)
        {
            // Rounds half away from zero and formats with that many places: "2.345" gives "2.35"
            // and "-2.345" gives "-2.35". A value that cannot be parsed throws a FormatException.
            decimal a1 = decimal.Parse(a);
            return decimal.Round(a1, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals);
        }
        /// <summary>
        /// 计算两数之差
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public string Subtract(string a, string b)
        {
            // Both strings must parse as decimal; the difference comes back in the default decimal
            // text form that CheckErr parses again.
            decimal a1 = decimal.Parse(a);
            decimal b1 = decimal.Parse(b);
            return decimal.Subtract(a1, b1).ToString();
        }
    }
}
