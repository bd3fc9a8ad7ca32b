/*
 * Builds two request strings by concatenating the arguments into a fixed XML envelope. Both
 * messages share the same body fields and differ only in the business id and in whether an invoice
 * count is added. A null argument produces an empty element.
 */
using System.Text;
using System;
using System.Security;

namespace misalia.Util
{
    class ClsUploadUtil
    {
	public static string BuildUploadInvReqXml(object nsrsbh, object sbbh, object sbmm, object zsmm, object svrIP, object svrPort, object fpzs)
	{
		StringBuilder text = new StringBuilder();
		text.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
		text.Append("<business id=\"SBSC\">");
		text.Append("<body yylxdm=\"68\">");
		text.Append("<nsrsbh>" + EscapeXml(nsrsbh) + "</nsrsbh>");
		// The sbbh argument is written into the nsrbbh element.
		text.Append("<nsrbbh>" + EscapeXml(sbbh) + "</nsrbbh>");
		text.Append("<sbmm>" + EscapeXml(sbmm) + "</sbmm>");
		text.Append("<zsmm>" + EscapeXml(zsmm) + "</zsmm>");
		text.Append("<ip>" + EscapeXml(svrIP) + "</ip>");
		text.Append("<port>" + EscapeXml(svrPort) + "</port>");
		// Only this element wraps its value in CDATA and carries a class attribute, so fpzs is
		// kept as character data rather than parsed as markup.
		text.Append("<fpzs class=\"java.lang.String\"><![CDATA[" + ("" + fpzs).Replace("]]>", "]]]]><![CDATA[>") + "]]></fpzs>");
		text.Append("</body>");
		text.Append("</business>");
		return text.ToString();
	}

	private static string EscapeXml(object value)
	{
		return SecurityElement.Escape("" + value);
	}

	public static string BuildGetUploadResultReqXml(object nsrsbh, object sbbh, object sbmm, object zsmm, object svrIP, object svrPort)
	{
		StringBuilder text = new StringBuilder();
		text.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
		// The body matches the upload request except that it has no fpzs element.
		text.Append("<business id=\"fpzzcx\">");
		text.Append("<body yylxdm=\"68\">");
		text.Append("<nsrsbh>" + EscapeXml(nsrsbh) + "</nsrsbh>");
		text.Append("<nsrbbh>" + EscapeXml(sbbh) + "</nsrbbh>");
		text.Append("<sbmm>" + EscapeXml(sbmm) + "</sbmm>");
		text.Append("<zsmm>" + EscapeXml(zsmm) + "</zsmm>");
		text.Append("<ip>" + EscapeXml(svrIP) + "</ip>");
		text.Append("<port>" + EscapeXml(svrPort) + "</port>");
		text.Append("</body>");
		text.Append("</business>");
		return text.ToString();
	}
	}
}
