/*
 * Turns a vehicle-invoice registration XML file into a list of Djfp records, one for each
 * root/item element, and each record carries an InvoiceInfo filled from that item. Each field is a
 * child 属性 element picked out by an attribute that names the field, and its value is the element's
 * content, not the attribute's value. Items are checked in document order, and the first failure
 * sets errorTip and ends the loop, so records accepted before it stay in the list. A thrown
 * exception ends parsing the same way, with its message as errorTip.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Framework.Plugin.Core.Util;
using App.Invoicing;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        /// <summary>
        /// 解析机动车登记数据文件
        /// </summary>
        public List<DeclarationRecord> ParseJDCDjFileManual(string djFileName, out string errorTip, string sqslv)
        {
            // errorTip starts empty so that the caller, and the checks near the end of the loop,
            // can treat any non-empty text as a failure.
            errorTip = "";
            List<DeclarationRecord> list = new List<DeclarationRecord>();
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            // Gets the allowed rates once for the whole file from the sqslv setting; the per-item
            // rate check below tests membership in this list.
            List<double> sCurr = invoiceService.GetTaxRates(sqslv, false, true);
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the file
                // refers to.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(djFileName);
                // The path is relative to the document node, so the root element must be named
                // root and only its direct item children are read.
                XmlNodeList xmlNodeList = xmlDocument.SelectNodes("root/item");
                // A file with no items counts as the wrong kind of file, and the empty list comes
                // back with the message.
                if (xmlNodeList == null || xmlNodeList.Count == 0)
                {
                    errorTip = "不是机动车登记数据文件！";
                    return list;
                }
                // Keeps only the part after the last backslash, for example a path ending in
                // \dj.xml gives dj.xml. With no backslash, LastIndexOf returns -1, so the +1 makes
                // the whole name stay.
                string sFile = djFileName.Substring(djFileName.LastIndexOf("\\") + 1);
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // The XPath selects a 属性 child that carries the 唯一序列号 attribute; the serial is
                    // that element's inner content.
                    XmlNode xmlNode2 = xmlNode.SelectSingleNode("属性[@唯一序列号]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件数据项中存在没有唯一性序列号，请检查文件！", new object[0]);
                        break;
                    }
                    if (xmlNode2.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("登记单文件数据项中的唯一序列号不能为空，请检查文件！", new object[0]);
                        break;
                    }
                    // The serial is trimmed, so surrounding spaces in the file do not reach the
                    // record key or the error messages that quote it.
                    string sXh = xmlNode.SelectSingleNode("属性[@唯一序列号]").InnerXml.Trim();
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@开票日期]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有开票日期，请检查文件！", sXh);
                        break;
                    }
                    // Both dates are taken as raw inner XML and passed unchecked to the
                    // InvoiceInfo constructor, together with the vehicle-invoice type.
                    string text = xmlNode.SelectSingleNode("属性[@开票日期]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@填发日期]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有填发日期，请检查文件！", sXh);
                        break;
                    }
                    string text2 = xmlNode.SelectSingleNode("属性[@填发日期]").InnerXml;
                    InvoiceInfo fpxx = new InvoiceInfo(InvoiceType2.JDCFP, text, text2);
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@购方名称]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有购方名称，请检查文件！", sXh);
                        break;
                    }
                    fpxx.gfmc = xmlNode.SelectSingleNode("属性[@购方名称]").InnerXml;
                    // The whole goods, payee, remark, issuer and first tax-rate block runs only
                    // when IsFlbmDisabled returns false; the else branch blanks those fields
                    // instead.
                    if (!IsFlbmDisabled())
                    {
                        xmlNode2 = xmlNode.SelectSingleNode("属性[@车辆识别代号]");
                        if (xmlNode2 == null)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有车辆识别代号，请检查文件！", sXh);
                            break;
                        }
                        fpxx.bmbbbh = xmlNode.SelectSingleNode("属性[@车辆识别代号]").InnerXml;
                        // Rejects an empty value, or one whose byte count from
                        // ToolUtil.GetByteCount is over MaxVersionByteCount. Only the limit in
                        // bytes is checked, not the characters.
                        if (fpxx.bmbbbh == "" || ToolUtil.GetByteCount(fpxx.bmbbbh) > this.MaxVersionByteCount)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中车辆识别代号不正确或超长，请检查文件！", sXh);
                            break;
                        }
                        xmlNode2 = xmlNode.SelectSingleNode("属性[@商品明细]");
                        if (xmlNode2 == null)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有商品明细，请检查文件！", sXh);
                            break;
                        }
                        string text3 = xmlNode2.InnerXml;
                        // The goods detail text is refused whenever IsValidTaxCode returns false
                        // for it.
                        if (!IsValidTaxCode(text3))
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中商品明细不能包含特殊字符类型，请检查文件！", sXh);
                            break;
                        }
                        xmlNode2 = xmlNode.SelectSingleNode("属性[@商品说明]");
                        if (xmlNode2 == null)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有商品说明，请检查文件！", sXh);
                            break;
                        }
                        string b = xmlNode2.InnerXml;
                        // The goods description is limited by MaxGoodsNameByteCount, measured in
                        // bytes like the code above.
                        if (ToolUtil.GetByteCount(b) > this.MaxGoodsNameByteCount)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中商品说明转成GBK不能超过120字符，请检查文件！", sXh);
                            break;
                        }
                        xmlNode2 = xmlNode.SelectSingleNode("属性[@收款人]");
                        if (xmlNode2 == null)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有收款人，请检查文件！", sXh);
                            break;
                        }
                        string skr = xmlNode2.InnerXml.ToString();
                        // The payee must be empty or one of two fixed literal values; an empty
                        // payee is replaced by the first of them.
                        if (skr != "" && skr != "李明" && skr != "赵强")
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中收款人信息不正确，请检查文件！", sXh);
                            break;
                        }
                        if (skr == "")
                        {
                            skr = "李明";
                        }
                        xmlNode2 = xmlNode.SelectSingleNode("属性[@备注]");
                        if (xmlNode2 == null)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有备注，请检查文件！", sXh);
                            break;
                        }
                        string bz = xmlNode2.InnerXml;
                        // The remark has its own byte limit, MaxGoodsRemarkByteCount, and is kept
                        // for joining with the description below.
                        if (ToolUtil.GetByteCount(bz) > this.MaxGoodsRemarkByteCount)
                        {
                            errorTip = string.Format("登记单文据中中唯一性序列号为[{0}]的记录中备注转成GBK不能超过230字符，请检查文件！", sXh);
                            break;
                        }
                        xmlNode2 = xmlNode.SelectSingleNode("属性[@开票人]");
                        if (xmlNode2 == null)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有开票人，请检查文件！", sXh);
                            break;
                        }
                        string invoicerBM = xmlNode.SelectSingleNode("属性[@开票人]").InnerXml;
                        // The issuer must be empty or one of four fixed literal values; any other
                        // text stops the loop.
                        if (invoicerBM != "李明" && invoicerBM != "赵强" && invoicerBM != "孙丽" && invoicerBM != "周红" && invoicerBM != "")
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中开票人信息不正确，请检查文件！", sXh);
                            break;
                        }
                        // This missing-rate case moves on to the next item with continue instead
                        // of ending the loop. The message stays in errorTip, so the non-empty
                        // check at the end of a later item stops the loop before that item is
                        // added.
                        xmlNode2 = xmlNode.SelectSingleNode("属性[@税率]");
                        if (xmlNode2 == null)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有税率，请检查文件！", sXh);
                            continue;
                        }
                        string taxRate = xmlNode.SelectSingleNode("属性[@税率]").InnerXml;
                        if (text3.StartsWith("*机动车*") && Convert.ToDouble(taxRate) != 0.0)
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中税率格式不正确，请检查文件！", sXh);
                            break;
                        }
                        // When the marker is present with a zero rate, the issuer is forced to the
                        // third fixed value, whatever the file held.
                        if (text3.StartsWith("*机动车*") && Convert.ToDouble(taxRate) == 0.0)
                        {
                            invoicerBM = "孙丽";
                        }
                        // Issuer, remark and payee are passed by ref, so the values joined just
                        // below are whatever ResolveTaxCodes leaves in them.
                        this.ResolveTaxCodes(xmlNode.SelectSingleNode("属性[@税率]").InnerXml, ref invoicerBM, ref bz, ref skr);
                        fpxx.zyspmc = text3;
                        // The two parts are joined with one space, for example description "A" and
                        // remark "B" give "A B". An empty remark still leaves a trailing space.
                        fpxx.zyspsm = b + " " + bz;
                        fpxx.skr = skr + " " + invoicerBM;
                    }
                    else
                    {
                        // Sets these to empty strings so the record never carries unset goods or
                        // payee fields when the block above is skipped.
                        fpxx.bmbbbh = "";
                        fpxx.zyspmc = "";
                        fpxx.zyspsm = "";
                        fpxx.skr = "";
                    }
                    // From here on every item, in either mode, must have each of these attributes
                    // present. The values are copied as raw inner XML without trimming or any
                    // check on content, so escaped characters stay in markup form, such as &amp;.
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@身份证或机构代码]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有身份证或机构代码，请检查文件！", sXh);
                        break;
                    }
                    fpxx.sfzhm = xmlNode.SelectSingleNode("属性[@身份证或机构代码]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@纳税人识别号]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有纳税人识别号，请检查文件！", sXh);
                        break;
                    }
                    fpxx.gfsh = xmlNode.SelectSingleNode("属性[@纳税人识别号]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@车辆类型]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有车辆类型，请检查文件！", sXh);
                        break;
                    }
                    fpxx.cllx = xmlNode.SelectSingleNode("属性[@车辆类型]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@厂牌型号]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有厂牌型号，请检查文件！", sXh);
                        break;
                    }
                    fpxx.cpxh = xmlNode.SelectSingleNode("属性[@厂牌型号]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@产地]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有产地，请检查文件！", sXh);
                        break;
                    }
                    fpxx.cd = xmlNode.SelectSingleNode("属性[@产地]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@合格证号]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有合格证号，请检查文件！", sXh);
                        break;
                    }
                    fpxx.hgzh = xmlNode.SelectSingleNode("属性[@合格证号]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@进口证明书号]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有进口证明书号，请检查文件！", sXh);
                        break;
                    }
                    fpxx.jkzmsh = xmlNode.SelectSingleNode("属性[@进口证明书号]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@商检单号]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有商检单号，请检查文件！", sXh);
                        break;
                    }
                    fpxx.sjdh = xmlNode.SelectSingleNode("属性[@商检单号]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@发动机号码]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有发动机号码，请检查文件！", sXh);
                        break;
                    }
                    fpxx.fdjhm = xmlNode.SelectSingleNode("属性[@发动机号码]").InnerXml;
                    // This reads the 车辆识别代码 attribute into clsbdh, which is a separate attribute
                    // from 车辆识别代号, the one stored in bmbbbh above.
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@车辆识别代码]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有车辆识别代号，请检查文件！", sXh);
                        break;
                    }
                    fpxx.clsbdh = xmlNode.SelectSingleNode("属性[@车辆识别代码]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@销方电话]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有销方电话，请检查文件！", sXh);
                        break;
                    }
                    fpxx.xfdh = xmlNode.SelectSingleNode("属性[@销方电话]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@销方账号]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有销方账号，请检查文件！", sXh);
                        break;
                    }
                    fpxx.xfzh = xmlNode.SelectSingleNode("属性[@销方账号]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@销方地址]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有销方地址，请检查文件！", sXh);
                        break;
                    }
                    fpxx.xfdz = xmlNode.SelectSingleNode("属性[@销方地址]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@销方银行]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有销方银行，请检查文件！", sXh);
                        break;
                    }
                    fpxx.xfyh = xmlNode.SelectSingleNode("属性[@销方银行]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@单位代码]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有单位代码，请检查文件！", sXh);
                        break;
                    }
                    fpxx.dw = xmlNode.SelectSingleNode("属性[@单位代码]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@乘人数]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有乘人数，请检查文件！", sXh);
                        break;
                    }
                    fpxx.xcrs = xmlNode.SelectSingleNode("属性[@乘人数]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@生产厂家]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有生产厂家，请检查文件！", sXh);
                        break;
                    }
                    fpxx.sccjmc = xmlNode.SelectSingleNode("属性[@生产厂家]").InnerXml;
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@合计金额]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有合计金额，请检查文件！", sXh);
                        break;
                    }
                    if (xmlNode2.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中合计金额不能为空，请检查文件！", sXh);
                        break;
                    }
                    // The amount must parse as a decimal and must not be zero. Negative values
                    // pass, and the trimmed text rather than the parsed number is what gets
                    // stored.
                    if (!decimal.TryParse(xmlNode2.InnerText.Trim(), out decimal hjje))
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中合计金额格式不正确，请检查文件！", sXh);
                        break;
                    }
                    if (hjje == 0m)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中合计金额不能为零，请检查文件！", sXh);
                        break;
                    }
                    fpxx.je = xmlNode.SelectSingleNode("属性[@合计金额]").InnerXml.Trim();
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@合计税额]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有合计税额，请检查文件！", sXh);
                        break;
                    }
                    if (xmlNode2.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中合计税额不能为空，请检查文件！", sXh);
                        break;
                    }
                    // The tax total only has to parse. Zero is allowed here, unlike the amount.
                    if (!decimal.TryParse(xmlNode2.InnerText.Trim(), out _))
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中合计税额格式不正确，请检查文件！", sXh);
                        break;
                    }
                    fpxx.se = xmlNode.SelectSingleNode("属性[@合计税额]").InnerXml.Trim();
                    // The rate is read again so that it is also checked when the block above is
                    // skipped. This time it must be non-empty and parse as a decimal.
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@税率]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有税率，请检查文件！", sXh);
                        break;
                    }
                    if (xmlNode2.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中税率不能为空，请检查文件！", sXh);
                        break;
                    }
                    if (!decimal.TryParse(xmlNode2.InnerText.Trim(), out _))
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中税率格式不正确，请检查文件！", sXh);
                        break;
                    }
                    fpxx.sLv = xmlNode.SelectSingleNode("属性[@税率]").InnerXml.Trim();
                    // 判断税率是不是在机动车拥有的税率列表里面
                    if (double.TryParse(fpxx.sLv, out double result1))
                    {
                        if (!sCurr.Contains(result1))
                        {
                            errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中税率格式不正确，请检查文件！", sXh);
                            break;
                        }
                    }
                    xmlNode2 = xmlNode.SelectSingleNode("属性[@税额]");
                    if (xmlNode2 == null)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中存在没有税额，请检查文件！", sXh);
                        break;
                    }
                    if (xmlNode2.InnerXml.Trim() == "")
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中税额不能为空，请检查文件！", sXh);
                        break;
                    }
                    // The 税额 attribute must parse as a non-zero decimal; its value is the target
                    // of the sum check that follows.
                    if (!decimal.TryParse(xmlNode2.InnerText.Trim(), out decimal jshj))
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中税额格式不正确，请检查文件！", sXh);
                        break;
                    }
                    if (jshj == 0m)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中税额不能为零，请检查文件！", sXh);
                        break;
                    }
                    // The stored amount and tax texts are parsed again and their sum must equal
                    // the 税额 value. For example, 100.00 plus 13.00 matches 113 or 113.00, because
                    // decimal comparison ignores trailing zeros.
                    if (decimal.Compare(decimal.Add(decimal.Parse(fpxx.je), decimal.Parse(fpxx.se)), decimal.Parse(xmlNode2.InnerText.Trim())) != 0)
                    {
                        errorTip = string.Format("登记单文件中唯一性序列号为[{0}]的记录中金额与税额加和不等于税额，请检查文件！", sXh);
                        break;
                    }
                    // Catches an error text left over from an earlier item without a break, so the
                    // current item is not added.
                    if (!string.IsNullOrEmpty(errorTip))
                    {
                        break;
                    }
                    if (errorTip != "")
                    {
                        break;
                    }
                    // A record is added only after every check above has passed. It is keyed by
                    // the serial, which is also copied into xsdjbh, and carries the bare file
                    // name.
                    DeclarationRecord djfp = new DeclarationRecord(sXh);
                    fpxx.xsdjbh = sXh;
                    djfp.File = sFile;
                    djfp.Fpxx = fpxx;
                    list.Add(djfp);
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from loading, XPath or a throwing conversion, ends
                // parsing. Items added before it stay in the list.
                errorTip = ex.Message;
            }
            // Callers have to check errorTip as well as the list: a non-empty errorTip means the
            // list may hold only the items before the failure.
            return list;
        }
    }
}
