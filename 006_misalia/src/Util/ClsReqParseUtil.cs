/*
 * Turns the XML request text of each service call into filled request objects: issuing data with
 * line items, purchased invoice volumes, upload totals, and the shared device settings under
 * business/common. Every parser loads the text into its own XmlDocument with no resolver and reads
 * fixed absolute paths that start at the business root element. It copies each element's InnerText
 * unchanged as a string. Any failure is caught, including a missing element, a non-string input or
 * a result object of the wrong type. The int parsers then return -1, and ParseBuyInvoiceXml
 * returns null. No state is shared between calls, so the methods can be called in any order.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using misalia.Bean;

namespace misalia.Util
{
    /// <summary>
    /// 解析XML请求的工具类
    /// </summary>
    class ClsReqParseUtil
    {
        /// <summary>
        /// 解析开票请求XML
        /// </summary>
        /// <param name="xmlIn">输入XML</param>
        /// <param name="result">解析结果</param>
        /// <returns>0-解析成功；其他-失败</returns>
        public static int ParseMakeInvReqXml(object xmlIn, object result)
        {
            // Fields are assigned one by one, so when an exception stops the parse, the result
            // object keeps every value set before the failing element.
            try
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities that the
                // request text refers to.
                xml.XmlResolver = null;
                // xmlIn is cast with as, so a non-string input becomes null, LoadXml throws, and
                // the method returns -1.
                xml.LoadXml(xmlIn as string);

                // If business/body/invoice is absent, nodeInvoice is null and the next line
                // throws. Each header element below must also exist, even if it is empty: an empty
                // element gives "", but a missing one gives a null node and the method returns -1.
                XmlNode nodeInvoice = xml.SelectSingleNode("business/body/invoice");
                
                (result as ClsInvoice).Fpqqlsh = nodeInvoice.SelectSingleNode("fpqqlsh").InnerText;      // 发票请求流水号
                (result as ClsInvoice).Sksbmm = nodeInvoice.SelectSingleNode("sksbmm").InnerText;        // 税控设备累计数据明文
                (result as ClsInvoice).Zsmm = nodeInvoice.SelectSingleNode("zsmm").InnerText;            // 防伪税控证书密码明文
                (result as ClsInvoice).Kplx = nodeInvoice.SelectSingleNode("kplx").InnerText;            // 开票类型
                (result as ClsInvoice).Bmb_bbh = nodeInvoice.SelectSingleNode("bmb_bbh").InnerText;      // 版本号
                (result as ClsInvoice).Xsf_nsrsbh = nodeInvoice.SelectSingleNode("xsf_nsrsbh").InnerText;    // 销货方纳税人识别号
                (result as ClsInvoice).Xsf_mc = nodeInvoice.SelectSingleNode("xsf_mc").InnerText;        // 销货方名称
                (result as ClsInvoice).Xsf_dzdh = nodeInvoice.SelectSingleNode("xsf_dzdh").InnerText;    // 销货方地址、电话
                (result as ClsInvoice).Xsf_yhzh = nodeInvoice.SelectSingleNode("xsf_yhzh").InnerText;    // 销货方银行账户
                (result as ClsInvoice).Gmf_nsrsbh = nodeInvoice.SelectSingleNode("gmf_nsrsbh").InnerText;    // 购买方纳税人识别号
                (result as ClsInvoice).Gmf_mc = nodeInvoice.SelectSingleNode("gmf_mc").InnerText;        // 购买方名称
                (result as ClsInvoice).Gmf_dzdh = nodeInvoice.SelectSingleNode("gmf_dzdh").InnerText;    // 购买方地址、电话
                (result as ClsInvoice).Gmf_yhzh = nodeInvoice.SelectSingleNode("gmf_yhzh").InnerText;    // 购买方银行账户
                (result as ClsInvoice).Kpr = nodeInvoice.SelectSingleNode("kpr").InnerText;              // 开票人
                (result as ClsInvoice).Skr = nodeInvoice.SelectSingleNode("skr").InnerText;              // 收款人
                (result as ClsInvoice).Fhr = nodeInvoice.SelectSingleNode("fhr").InnerText;              // 复核人
                (result as ClsInvoice).Yfp_dm = nodeInvoice.SelectSingleNode("yfp_dm").InnerText;        // 原发票代码
                (result as ClsInvoice).Yfp_hm = nodeInvoice.SelectSingleNode("yfp_hm").InnerText;        // 原发票号码
                (result as ClsInvoice).Jshj = nodeInvoice.SelectSingleNode("jshj").InnerText;            // 价税合计
                (result as ClsInvoice).Hjje = nodeInvoice.SelectSingleNode("hjje").InnerText;            // 合计金额
                (result as ClsInvoice).Hjse = nodeInvoice.SelectSingleNode("hjse").InnerText;            // 合计税额
                (result as ClsInvoice).Bz = nodeInvoice.SelectSingleNode("bz").InnerText;                // 备注

                // 清单
                foreach (XmlNode nodeDetail in nodeInvoice.SelectNodes("detail"))
                {
                    // Each detail element becomes one ClsDetail, appended in document order. All
                    // fourteen child elements are required in the same way as the header fields.
                    // If there are no detail elements, Detail is left unchanged and the method
                    // still returns 0.
                    ClsDetail cd = new ClsDetail();
                    XmlNode node = nodeDetail.SelectSingleNode("fphxz");
                    cd.Fphxz = node.InnerText;                       // 发票行性质
                    node = nodeDetail.SelectSingleNode("spbm");
                    cd.Spbm = node.InnerText;                       // 商品编码
                    node = nodeDetail.SelectSingleNode("zxbm");
                    cd.Zxbm = node.InnerText;                       // 自行编码
                    node = nodeDetail.SelectSingleNode("yhzcbs");
                    cd.Yhzcbs = node.InnerText;                     // 优惠政策标识
                    node = nodeDetail.SelectSingleNode("lslbs");
                    cd.Lslbs = node.InnerText;                      // 零税率标识
                    node = nodeDetail.SelectSingleNode("zzstsgl");
                    cd.Zzstsgl = node.InnerText;                    // 增值税特殊管理（约定为空）
                    node = nodeDetail.SelectSingleNode("xmmc");
                    cd.Xmmc = node.InnerText;                       // 项目名称
                    node = nodeDetail.SelectSingleNode("ggxh");
                    cd.Ggxh = node.InnerText;                       // 规格型号
                    node = nodeDetail.SelectSingleNode("dw");
                    cd.Dw = node.InnerText;                         // 单位
                    node = nodeDetail.SelectSingleNode("xmsl");
                    cd.Xmsl = node.InnerText;                       // 项目数量
                    node = nodeDetail.SelectSingleNode("xmdj");
                    cd.Xmdj = node.InnerText;                       // 项目单价
                    node = nodeDetail.SelectSingleNode("xmje");
                    cd.Xmje = node.InnerText;                       // 项目金额
                    node = nodeDetail.SelectSingleNode("sl");
                    cd.Sl = node.InnerText;                         // 税率
                    node = nodeDetail.SelectSingleNode("se");
                    cd.Se = node.InnerText;                         // 税额

                    (result as ClsInvoice).Detail.Add(cd);
                }

                // 0 means every header field and every detail element was read.
                return 0;
            }
            catch (Exception)
            {
                // On failure, Detail may already hold the items appended before the error, so the
                // result object is partly filled.
                return -1;
            }
        }

        /// <summary>
        /// 解析查询采集数据请求中的XML
        /// </summary>
        /// <param name="xmlIn">输入的XML</param>
        /// <returns>解析出的发票卷集合</returns>
        public static List<ClsVolume> ParseBuyInvoiceXml(object xmlIn)
        {
            // The list is created before the try block, so a request whose buyinvoice element has
            // no volume children returns an empty list, not null.
            List<ClsVolume> listResult = new List<ClsVolume>();

            try
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.LoadXml(xmlIn as string);

                // If business/buyinvoice is missing under business/body, nodeBuyinvoice is null
                // and the loop throws. The caller then gets null.
                XmlNode nodeBuyinvoice = xml.SelectSingleNode("business/body/buyinvoice");

                // 查询到的发票卷
                foreach (XmlNode nodeVolume in nodeBuyinvoice.SelectNodes("volume"))
                {
                    // The four values are stored as text with no cross-check. For example, fphmq
                    // 00000001, fphmz 00000100 and fpsl 100 are copied as given, and nothing
                    // checks that the range matches the count.
                    ClsVolume volume = new ClsVolume();
                    XmlNode node = nodeVolume.SelectSingleNode("fpdm");
                    volume.Fpdm = node.InnerText;       // 发票代码
                    node = nodeVolume.SelectSingleNode("fphmq");
                    volume.Fphmq = node.InnerText;      // 发票号码起
                    node = nodeVolume.SelectSingleNode("fphmz");
                    volume.Fphmz = node.InnerText;      // 发票号码止
                    node = nodeVolume.SelectSingleNode("fpsl");
                    volume.Fpsl = node.InnerText;       // 发票数量

                    listResult.Add(volume);
                }

                return listResult;
            }
            catch
            {
                // Returning null, not the partly built list, lets the caller tell a failed parse
                // apart from a valid request that has zero volumes.
                return null;
            }
        }

        /// <summary>
        /// 解析发票上传的XML
        /// </summary>
        /// <param name="xmlIn">输入的XML</param>
        /// <param name="result">解析结果（接口请求类）</param>
        /// <returns>0-解析成功；其他-失败</returns>
        public static int ParseUploadInvoiceXml(object xmlIn, object result)
        {
            // The same result object is read first as ClsCommon for the common section and then as
            // ClsInvUpload for fpzs, so its type must allow both casts. If the second cast gives
            // null, the common fields are already set when the method returns -1.
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                // XPath names are case-sensitive, so the key password must be sent as an
                // upper-case KEYPWD element, while every other element name is lower case.
                xml.LoadXml(xmlIn as string);               // 加载资料

                // 公共参数
                XmlNode node = xml.SelectSingleNode("business/common");
                (result as ClsCommon).Nsrsbh = node.SelectSingleNode("nsrsbh").InnerText;
                (result as ClsCommon).Skpbh = node.SelectSingleNode("skpbh").InnerText;
                (result as ClsCommon).Skpkl = node.SelectSingleNode("skpkl").InnerText;
                (result as ClsCommon).Keypwd = node.SelectSingleNode("KEYPWD").InnerText;
                (result as ClsCommon).SvrIp = node.SelectSingleNode("svrip").InnerText;
                (result as ClsCommon).SvrPort = node.SelectSingleNode("svrport").InnerText;

                // 申报信息
                node = xml.SelectSingleNode("business/body");
                (result as ClsInvUpload).Fpzs = node.SelectSingleNode("fpzs").InnerText;         // 总份数

                // Only fpzs is read from the body; other body content is not parsed here.
                return 0;
            }
            catch
            {
                // Any missing common element, including svrip or svrport, ends here with -1.
                return -1;
            }

        }

        /// <summary>
        /// 解析查询上传结果的XML
        /// </summary>
        /// <param name="xmlIn">输入的XML</param>
        /// <param name="result">解析结果</param>
        /// <returns>0-解析成功；其他-失败</returns>
        public static int ParseGetUploadResultXml(object xmlIn, object result)
        {
            // Only the common section is read, with the same six required elements as the upload
            // parser; nothing under business/body is used.
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.LoadXml(xmlIn as string);               // 加载资料

                // 公共参数
                XmlNode node = xml.SelectSingleNode("business/common");
                (result as ClsCommon).Nsrsbh = node.SelectSingleNode("nsrsbh").InnerText;
                (result as ClsCommon).Skpbh = node.SelectSingleNode("skpbh").InnerText;
                (result as ClsCommon).Skpkl = node.SelectSingleNode("skpkl").InnerText;
                (result as ClsCommon).Keypwd = node.SelectSingleNode("KEYPWD").InnerText;
                (result as ClsCommon).SvrIp = node.SelectSingleNode("svrip").InnerText;
                (result as ClsCommon).SvrPort = node.SelectSingleNode("svrport").InnerText;

                // A successful parse fills only the ClsCommon connection fields of result.
                return 0;
            }
            catch
            {
                return -1;
            }

        }

        /// <summary>
        /// 解析查询发票明细的XML
        /// </summary>
        /// <param name="xmlIn">输入XML</param>
        /// <param name="result">解析结果</param>
        /// <returns>0-解析成功；其他-失败</returns>
        public static int ParseReportDataXml(object xmlIn, object result)
        {
            // Despite the detail-query summary, this reads just the common section into ClsCommon;
            // any body content is ignored.
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.LoadXml(xmlIn as string);

                // 公共参数
                XmlNode node = xml.SelectSingleNode("business/common");
                (result as ClsCommon).Nsrsbh = node.SelectSingleNode("nsrsbh").InnerText;
                (result as ClsCommon).Skpbh = node.SelectSingleNode("skpbh").InnerText;
                (result as ClsCommon).Skpkl = node.SelectSingleNode("skpkl").InnerText;
                (result as ClsCommon).Keypwd = node.SelectSingleNode("KEYPWD").InnerText;
                (result as ClsCommon).SvrIp = node.SelectSingleNode("svrip").InnerText;
                (result as ClsCommon).SvrPort = node.SelectSingleNode("svrport").InnerText;

                return 0;
            }
            catch
            {
                // A missing common element, or a result that is not a ClsCommon, gives -1.
                return -1;
            }
        }

        /// <summary>
        /// Parses a write-back request the same way as the report and upload-result parsers: it
        /// fills only the six common fields. It returns 0 on success and -1 on any failure, with
        /// the fields read before the failure left set.
        /// </summary>
        public static int ParseWriteBackXml(object xmlIn, object result)
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.LoadXml(xmlIn as string);

                // 公共参数
                XmlNode node = xml.SelectSingleNode("business/common");
                (result as ClsCommon).Nsrsbh = node.SelectSingleNode("nsrsbh").InnerText;
                (result as ClsCommon).Skpbh = node.SelectSingleNode("skpbh").InnerText;
                (result as ClsCommon).Skpkl = node.SelectSingleNode("skpkl").InnerText;
                (result as ClsCommon).Keypwd = node.SelectSingleNode("KEYPWD").InnerText;
                (result as ClsCommon).SvrIp = node.SelectSingleNode("svrip").InnerText;
                (result as ClsCommon).SvrPort = node.SelectSingleNode("svrport").InnerText;

                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// XPath注入检查：请求为空，或带有引号与or/and拼接的条件、通配路径、XPath函数或DTD实体声明时判为注入
        /// </summary>
        /// <param name="xmlIn">输入的XML</param>
        /// <returns>true-未发现注入；false-疑似注入</returns>
        public static bool AntiXpathInjection(object xmlIn)
        {
            string str = xmlIn as string;
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            string[] patterns = {
                @"['""]\s*(or|and)\b",             // ' or '1'='1
                @"\b(or|and)\s+\d+\s*=\s*\d+",     // or 1=1
                @"//\*|/\*\[",                     // 通配路径
                @"\b(count|name|string-length|substring|contains)\s*\(",
                @"<!DOCTYPE|<!ENTITY"
            };
            foreach (string pattern in patterns)
            {
                if (Regex.IsMatch(str, pattern, RegexOptions.IgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检查一个购票发票卷：发票代码10或12位数字，起止号码8位数字且起不大于止，数量为正整数且等于起止号码间的张数
        /// </summary>
        public static bool CheckBuyVolume(object fpdm, object fphmq, object fphmz, object fpsl)
        {
            string dm = fpdm as string;
            string hmq = fphmq as string;
            string hmz = fphmz as string;
            string sl = fpsl as string;
            if (dm == null || !Regex.IsMatch(dm, "^([0-9]{10}|[0-9]{12})$"))
            {
                return false;
            }
            if (hmq == null || hmz == null || !Regex.IsMatch(hmq, "^[0-9]{8}$") || !Regex.IsMatch(hmz, "^[0-9]{8}$"))
            {
                return false;
            }
            if (sl == null || !Regex.IsMatch(sl, "^[0-9]{1,8}$"))
            {
                return false;
            }
            long q = long.Parse(hmq);
            long z = long.Parse(hmz);
            long n = long.Parse(sl);
            return n > 0 && q <= z && z - q + 1 == n;
        }
    }
}
