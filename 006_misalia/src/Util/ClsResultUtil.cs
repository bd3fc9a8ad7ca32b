/*
 * Turns a code and message pair into the XML reply text for each device operation. Each static
 * method builds its string in one pass with a StringBuilder and returns it, so no state is shared
 * between calls and they can be called in any order. Several operations share the same jdxx shape.
 * The others wrap code and msg in their own root element and add empty placeholder elements for
 * fields a failed call cannot fill. Only setup has a success reply, and it is a fixed string.
 */
using System.Text;

namespace misalia.Util
{
    /// <summary>
    /// 接口返回XML组装工具类
    /// <para>所有响应XML通过 StringBuilder 拼接</para>
    /// </summary>
    class ClsResultUtil
    {
        // ================================================================
        // 初始化
        // ================================================================

        /// <summary>初始化失败响应</summary>
        public static string BuildInitTaxCardFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // Each Append of an object writes that object's ToString text, so code 1 and msg "ERR"
            // give <jdxx><code>1</code><msg>ERR</msg></jdxx>; a null argument appends nothing and
            // leaves that element empty.
            sb.Append("<jdxx><code>").Append(code).Append("</code><msg>").Append(msg).Append("</msg></jdxx>");
            return sb.ToString();
        }

        /// <summary>初始化成功响应（固定）</summary>
        public static string BuildInitTaxCardSuccessXml()
        {
            // Code 0 with SUCCESS is the success form of the same jdxx layout that the failure
            // reply above uses.
            return "<jdxx><code>0</code><msg>SUCCESS</msg></jdxx>";
        }

        // ================================================================
        // 发票明细查询
        // ================================================================

        /// <summary>明细查询失败响应</summary>
        public static string BuildQueryInvDetailFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // Same code and msg pair as the setup failure, but under the fpchaxres root instead of
            // jdxx.
            sb.Append("<fpchaxres><code>").Append(code).Append("</code><msg>").Append(msg).Append("</msg></fpchaxres>");
            return sb.ToString();
        }

        // ================================================================
        // 开票/作废
        // ================================================================

        /// <summary>
        /// 开票/作废失败响应
        /// </summary>
        public static string BuildMakeInvFailureXml(object devNo, object memo, object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // One reply shape serves both issuing and voiding, and devNo and memo are the only
            // caller values besides code and msg.
            sb.Append("<kpspres>");
            sb.Append("<devNo>").Append(devNo).Append("</devNo>");
            // These self-closing placeholders keep every field of the full reply present even
            // though a failure has no value for any of them.
            sb.Append("<fpqqlsh/>");
            sb.Append("<kpje/>");
            sb.Append("<cawtsfs/>");
            sb.Append("<jym/>");
            sb.Append("<ewmxxString/>");
            sb.Append("<yzmzd/>");
            // The memo argument is written into the ddh element; no element named memo exists in
            // this reply.
            sb.Append("<ddh>").Append(memo).Append("</ddh>");
            sb.Append("<code>").Append(code).Append("</code>");
            sb.Append("<msg>").Append(msg).Append("</msg>");
            sb.Append("</kpspres>");
            return sb.ToString();
        }

        // ================================================================
        // 设备状态查询
        // ================================================================

        /// <summary>设备状态查询失败响应</summary>
        public static string BuildGetDevStatusFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<devStatus>");
            // All status fields are emitted empty so a failed status reply keeps the full element
            // list, with code and msg as the only filled elements, placed at the end of devStatus.
            sb.Append("<sssxx/>");
            sb.Append("<sbmc/>");
            sb.Append("<sbbb/>");
            sb.Append("<sjgsbbh/>");
            sb.Append("<sbzt/>");
            sb.Append("<zzsjsgsbbh/>");
            sb.Append("<jbr/>");
            sb.Append("<bzzt/>");
            sb.Append("<bzm/>");
            sb.Append("<sbgg/>");
            sb.Append("<cszsywmc/>");
            sb.Append("<cszsyydjscs/>");
            sb.Append("<cskhxx/>");
            sb.Append("<csyhzh/>");
            sb.Append("<csdllxdh/>");
            sb.Append("<csdzhmph/>");
            sb.Append("<sbwjgly/>");
            sb.Append("<sbkzcs/>");
            sb.Append("<cszhyhzqfrq/>");
            sb.Append("<cswxmc/>");
            sb.Append("<fjh/>");
            sb.Append("<ptbbh/>");
            sb.Append("<code>").Append(code).Append("</code>");
            sb.Append("<msg>").Append(msg).Append("</msg>");
            sb.Append("</devStatus>");
            return sb.ToString();
        }

        // ================================================================
        // 发票克隆查询
        // ================================================================

        /// <summary>发票克隆查询失败响应</summary>
        public static string BuildQueryVolumeFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // Volume query failures reuse the generic jdxx shape rather than a root of their own,
            // so for the same code and msg the text is identical to the setup failure.
            sb.Append("<jdxx><code>").Append(code).Append("</code><msg>").Append(msg).Append("</msg></jdxx>");
            return sb.ToString();
        }

        // ================================================================
        // 发票购票
        // ================================================================

        /// <summary>发票购票失败响应</summary>
        public static string BuildBuyInvoiceFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // Only code and msg are returned, inside the fpgpres root, with no placeholder fields.
            sb.Append("<fpgpres>");
            sb.Append("<code>").Append(code).Append("</code>");
            sb.Append("<msg>").Append(msg).Append("</msg>");
            sb.Append("</fpgpres>");
            return sb.ToString();
        }

        // ================================================================
        // 上传发票
        // ================================================================

        /// <summary>上传发票失败响应</summary>
        public static string BuildUploadInvoiceFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // The uploadres reply likewise carries just code and msg.
            sb.Append("<uploadres>");
            sb.Append("<code>").Append(code).Append("</code>");
            sb.Append("<msg>").Append(msg).Append("</msg>");
            sb.Append("</uploadres>");
            return sb.ToString();
        }

        // ================================================================
        // 获取上传结果
        // ================================================================

        /// <summary>获取上传结果失败响应</summary>
        public static string BuildGetUploadResultFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<downres>");
            // Unlike the other replies, code and msg sit between placeholders here: siginqres and
            // taxinfores come before them and downxx after, so changing the step order changes the
            // reply layout.
            sb.Append("<siginqres/>");
            sb.Append("<taxinfores/>");
            sb.Append("<code>").Append(code).Append("</code>");
            sb.Append("<msg>").Append(msg).Append("</msg>");
            sb.Append("<downxx/>");
            sb.Append("</downres>");
            return sb.ToString();
        }

        // ================================================================
        // 数据报送
        // ================================================================

        /// <summary>数据报送失败响应</summary>
        public static string BuildReportDataFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // Reporting failures use the jdxx shape as well, so the output for a given code and
            // msg matches the setup and volume query failures exactly.
            sb.Append("<jdxx><code>").Append(code).Append("</code><msg>").Append(msg).Append("</msg></jdxx>");
            return sb.ToString();
        }

        // ================================================================
        // 回写信息
        // ================================================================

        /// <summary>
        /// 回写信息失败响应
        /// </summary>
        public static string BuildWriteBackFailureXml(object code, object msg)
        {
            StringBuilder sb = new StringBuilder();
            // Write-back failures also produce jdxx text, so these replies cannot be told apart
            // from the other jdxx failures by their content alone.
            sb.Append("<jdxx><code>").Append(code).Append("</code><msg>").Append(msg).Append("</msg></jdxx>");
            return sb.ToString();
        }

    }
}
