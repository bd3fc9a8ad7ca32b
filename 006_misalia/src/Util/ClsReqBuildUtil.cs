/*
 * Builds a one-row XML request string whose BJDM element carries the licence value; the GB2312
 * declaration is only text, so any bytes produced from this string must use that encoding to match
 * it.
 */
using System;
using System.Text;

namespace misalia.Util
{
    class ClsReqBuildUtil
    {
        public static string BuildImportLicenceXml(Object licence)//表头数据
        {
            StringBuilder StrBuilder;
            StrBuilder = new StringBuilder();
            StrBuilder.Append("<?xml version=\"1.0\"  encoding=\"GB2312\"?>\n");
            StrBuilder.Append("<BOARD TYPE=\"photo\"></BOARD>\n");
            int lHeadNum = 0;
            StrBuilder.Append("<ROW row=\"0\">\n");
            StrBuilder.Append("<BJDM>");
            // Append(object) writes the value's ToString(), so a null licence leaves BJDM empty.
            StrBuilder.Append(licence);
            StrBuilder.Append("</BJDM>\n");
            StrBuilder.Append("</ROW>\n");
            StrBuilder.Append("");
            StrBuilder.Append("");
            return StrBuilder.ToString();
        }
    }
}
