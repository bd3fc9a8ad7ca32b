/*
 * Holds process-wide static settings and message texts, plus helpers used by the main form to kill
 * the process, build XML nodes and validate invoice fields. Single-field validators return true or
 * false, while CheckItems and CheckItemsTotal return a two-element array of result code and
 * message. Length checks count GBK-style bytes through GetByteLength. Amount checks parse with
 * ToAmount, which throws on malformed or null text, so the format checks should run before the
 * sign and sum checks.
 */
using System;

namespace misalia
{
    class ClsPublic
    {
        /// <summary>
        /// This is kept as Object, like Pub_Envelop below, so readers must cast it.
        /// </summary>
        public static Object Pub_Protocol = "88";
        public static Boolean Pub_Protocol_Flag = false;
        public static XmlControlAdaptor xmlAdaptor = new XmlControlAdaptor();
        public static Object Pub_Envelop = new EnvelopInfo();
        public static misalia.Bean.ClsTaxCard Global_Tax_Card = new misalia.Bean.ClsTaxCard();
        //登录参数
        public static string Pub_BeginningPhrase = "";
        public static string Pub_Code = "";
        public static string Pub_Data = "";
        //返回报文头、报文尾
        public static string Pub_ResHeader = "<RESPONSE>";
        public static string Pub_ResFooter = "</RESPONSE>";
        //提示信息
        public static string CPMSG0004 = "错误";
        public static string CPMSG0063 = "最小化";
        public static string CPMSG0064 = "关闭";
        public static string CPMSG0066 = "登录";
        public static string CPMSG0067 = "确定要退出系统吗？";
        public static string CPMSG0071 = "退出系统";
        public static string CPMSG0078 = "提示";
        //帮助链接参数
        public static bool isAdminSys = false;
        public static string Pub_Adaptor = "";
        public static string Pub_UnitCode0 = "";

        /// <summary>
        /// 帮助链接的单位代码参数
        /// </summary>
        public static string toParamStr()
        {
            // An empty unit code still yields "?UnitCode=" with nothing after it.
            return "?UnitCode=" + Pub_UnitCode0;
        }

        /// <summary>
        /// 异常信息格式化：类型、信息及堆栈
        /// </summary>
        public static string FormatException(Exception e)
        {
            return e.GetType().FullName + ":" + e.Message + "\r\n" + e.StackTrace;
        }

        #region 主窗体公共方法

        private static log4net.ILog pubLog = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 结束本进程
        /// </summary>
        public static void ProcessClose()
        {
            try
            {
                // Kill ends the process at once, so closing handlers do not run and anything
                // unsaved is lost.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                pubLog.Error("结束进程失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 生成节点，format为cdata时内容放入CDATA段，否则作为文本
        /// </summary>
        public static System.Xml.XmlNode ConvertToXmlNode(System.Xml.XmlDocument doc, string name, string value, string format)
        {
            System.Xml.XmlElement ele = doc.CreateElement(name);
            // The comparison ignores case, so "CDATA" and "Cdata" also select the CDATA branch; a
            // null format selects the text branch.
            if (string.Equals(format, "cdata", StringComparison.OrdinalIgnoreCase))
            {
                ele.AppendChild(doc.CreateCDataSection(value));
            }
            else
            {
                // InnerText escapes markup characters such as < and & when the node is written.
                ele.InnerText = value;
            }
            return ele;
        }

        /// <summary>
        /// 按GBK计算的字节长度：非ASCII字符计2字节
        /// </summary>
        private static int GetByteLength(string str)
        {
            int len = 0;
            foreach (char c in str)
            {
                // Every char above 0x7F counts as 2, so "税A" is 3 bytes; a character outside the
                // BMP is two chars and counts as 4.
                len += (c > 0x7F) ? 2 : 1;
            }
            return len;
        }

        //非空且不超过maxLen字节
        private static bool CheckText(string str, int maxLen, bool required)
        {
            // A null or empty value passes only for optional fields; required fields fail.
            if (string.IsNullOrEmpty(str))
            {
                return !required;
            }
            return GetByteLength(str) <= maxLen;
        }

        private static bool IsMatch(string str, string pattern)
        {
            // A null string never matches, so every regex-based check below rejects null.
            return str != null && System.Text.RegularExpressions.Regex.IsMatch(str, pattern);
        }

        private static decimal ToAmount(string str)
        {
            // Only a leading sign and a decimal point are allowed: "-12.50" parses, while "1,000",
            // " 5" or null throw.
            return decimal.Parse(str, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 发票请求流水号：1-20位字母或数字
        /// </summary>
        public static bool CheckSerialNo(string serialNo)
        {
            return IsMatch(serialNo, "^[0-9A-Za-z]{1,20}$");
        }

        /// <summary>
        /// 购方税号：可为空，否则为15、17、18或20位数字或大写字母
        /// </summary>
        public static bool CheckTaxNo(string taxNo)
        {
            if (string.IsNullOrEmpty(taxNo))
            {
                return true;
            }
            // Lengths 16 and 19 are rejected, and so are lowercase letters.
            return IsMatch(taxNo, "^([0-9A-Z]{15}|[0-9A-Z]{17}|[0-9A-Z]{18}|[0-9A-Z]{20})$");
        }

        /// <summary>
        /// 购方名称：必填，不超过100字节
        /// </summary>
        public static bool CheckBuyerName(string name)
        {
            return CheckText(name, 100, true);
        }

        /// <summary>
        /// 地址电话：不超过100字节
        /// </summary>
        public static bool CheckAddressPhone(string addressPhone)
        {
            return CheckText(addressPhone, 100, false);
        }

        /// <summary>
        /// 是否全为数字
        /// </summary>
        public static bool checkIsNumber(string str)
        {
            return IsMatch(str, "^[0-9]+$");
        }

        /// <summary>
        /// 备注：不超过230字节
        /// </summary>
        public static bool CheckRemark(string remark)
        {
            return CheckText(remark, 230, false);
        }

        /// <summary>
        /// 收款人：不超过16字节
        /// </summary>
        public static bool CheckPayee(string payee)
        {
            return CheckText(payee, 16, false);
        }

        /// <summary>
        /// 复核人：不超过16字节
        /// </summary>
        public static bool CheckReviewer(string reviewer)
        {
            return CheckText(reviewer, 16, false);
        }

        /// <summary>
        /// 一般信息项：不超过100字节
        /// </summary>
        public static bool CheckInfoItem(string item)
        {
            return CheckText(item, 100, false);
        }

        /// <summary>
        /// 发票代码：10或12位数字
        /// </summary>
        public static bool CheckInvoiceCode(string code)
        {
            return IsMatch(code, "^([0-9]{10}|[0-9]{12})$");
        }

        /// <summary>
        /// 发票号码：8位数字
        /// </summary>
        public static bool CheckInvoiceNo(string no)
        {
            return IsMatch(no, "^[0-9]{8}$");
        }

        /// <summary>
        /// 金额：可带负号，最多两位小数
        /// </summary>
        public static bool CheckAmount(string amount)
        {
            // Digits are required before the point, so ".5" and "12.345" fail while "-0.5" passes.
            return IsMatch(amount, @"^-?[0-9]+(\.[0-9]{1,2})?$");
        }

        /// <summary>
        /// 金额符号：蓝票金额、税额不为负且价税合计大于0，红票金额、税额不为正且价税合计小于0
        /// </summary>
        public static bool CheckAmountSign(string amount, string tax, string total, string type)
        {
            decimal je = ToAmount(amount);
            decimal se = ToAmount(tax);
            decimal hj = ToAmount(total);
            // Any type other than the red mark is treated as blue. For example, a red invoice with
            // -100, -13 and -113 passes; a zero tax passes for either type, but a zero total never
            // does.
            if (type == ClsConst.TaxConstants.RED_MARK)
            {
                return je <= 0 && se <= 0 && hj < 0;
            }
            return je >= 0 && se >= 0 && hj > 0;
        }

        /// <summary>
        /// 合计金额 + 合计税额 = 价税合计
        /// </summary>
        public static bool CheckAmountSum(string amount, string tax, string total)
        {
            // The comparison is exact with no tolerance, and decimal compares by value rather than
            // scale, so 100.00 + 13.00 equals "113".
            return ToAmount(amount) + ToAmount(tax) == ToAmount(total);
        }

        /// <summary>
        /// 明细行数：1-100行
        /// </summary>
        public static bool CheckItemCount(System.Collections.Generic.List<misalia.Bean.ClsDetail> items)
        {
            // Null and empty lists fail, as do lists of more than 100 rows.
            return items != null && items.Count > 0 && items.Count <= 100;
        }

        /// <summary>
        /// 逐行检查明细，返回{结果代码, 信息}
        /// </summary>
        public static string[] CheckItems(misalia.Bean.ClsInvoice invoice)
        {
            for (int i = 0; i < invoice.Detail.Count; i++)
            {
                misalia.Bean.ClsDetail item = invoice.Detail[i];
                string row = "第" + (i + 1) + "行";
                // Checking stops at the first failing row, and the row label counts from 1.
                if (!CheckText(item.Xmmc, 90, true))
                {
                    return new string[] { ClsConst.TaxConstants.FAIL, row + "项目名称为空或超长" };
                }
                if (!CheckAmount(item.Xmje))
                {
                    return new string[] { ClsConst.TaxConstants.FAIL, row + "项目金额格式错误" };
                }
                if (!CheckAmount(item.Se))
                {
                    return new string[] { ClsConst.TaxConstants.FAIL, row + "税额格式错误" };
                }
                decimal sl;
                // Only a decimal point is allowed, so a negative, empty or null rate fails, as
                // does any rate of 1 or more; 0.13 passes.
                if (!decimal.TryParse(item.Sl, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out sl) || sl >= 1)
                {
                    return new string[] { ClsConst.TaxConstants.FAIL, row + "税率格式错误" };
                }
                //税额误差不超过0.06
                if (Math.Abs(ToAmount(item.Xmje) * sl - ToAmount(item.Se)) > 0.06m)
                {
                    return new string[] { ClsConst.TaxConstants.FAIL, row + "税额与金额乘税率之差超过0.06" };
                }
            }
            return new string[] { ClsConst.TaxConstants.SUCCESS, ClsConst.TaxConstants.SUCCESS_MSG };
        }

        /// <summary>
        /// 明细金额、税额之和须等于合计金额、合计税额，返回{结果代码, 信息}
        /// </summary>
        public static string[] CheckItemsTotal(misalia.Bean.ClsInvoice invoice)
        {
            decimal je = 0;
            decimal se = 0;
            foreach (misalia.Bean.ClsDetail item in invoice.Detail)
            {
                // ToAmount throws on a malformed row, so this check should follow CheckItems.
                je += ToAmount(item.Xmje);
                se += ToAmount(item.Se);
            }
            // The match must be exact: rows of 50.00 and 50.00 sum to 100.00, which equals a total
            // of "100".
            if (je != ToAmount(invoice.Hjje))
            {
                return new string[] { ClsConst.TaxConstants.FAIL, "明细金额之和与合计金额不一致" };
            }
            if (se != ToAmount(invoice.Hjse))
            {
                return new string[] { ClsConst.TaxConstants.FAIL, "明细税额之和与合计税额不一致" };
            }
            return new string[] { ClsConst.TaxConstants.SUCCESS, ClsConst.TaxConstants.SUCCESS_MSG };
        }
        #endregion
    }
}
