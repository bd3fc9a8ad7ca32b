/*
 * Both methods check one item-detail node the same way and return an error message, or an empty
 * string when the node passes.
 */
using Alritec.Fwkp.Fptk.CommonEle;
using System;
using System.Xml;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        private string CheckNodeNoDot(string billId, XmlNode node, string itemName)
        {
            if (node == null)
                return string.Format("开票明细第{0}行{1}项代码为空。",billId,itemName);

            // n is thrown away; TryParse only decides whether the text is a number, using the
            // current culture, so "1,5" passes or fails depending on locale.
            decimal n;
            string val = node.InnerXml.Trim();
            // Blank or whitespace-only text skips parsing and passes.
            if (val != "") {
                bool isNum = Decimal.TryParse(val, out n);
                if (!isNum)
                    return string.Format("开票明细第{0}行{1}项代码为非法值。", billId, itemName);
            }
            return "";
        }


        private string ValidateDecimalNodeRequired(string billId, XmlNode node, string itemName)
        {
            if (node == null)
                return string.Format("开票明细第{0}行{1}项代码为空。", billId, itemName);

            decimal n;
            // InnerXml keeps child markup and escaped characters, which make TryParse fail.
            string val = node.InnerXml.Trim();
            if (val != "") { 
                bool isNum = Decimal.TryParse(val, out n);
                if (!isNum)
                    return string.Format("开票明细第{0}行{1}项代码为非法值。", billId, itemName);
            }
            return "";
        }
    }
}
