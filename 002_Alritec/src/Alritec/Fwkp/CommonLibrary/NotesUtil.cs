using System.Text.RegularExpressions;

namespace Alritec.Fwkp.CommonLibrary
{
    /// <summary>
    /// 发票备注中的固定写法：红字发票对应的蓝字发票与通知单编号、代开发票的代开企业
    /// （“代开企业税号:… 代开企业名称:…”），以及通知单编号的格式
    /// </summary>
    public static class NotesUtil
    {
        private const string DkTaxCode = "代开企业税号:";
        private const string DkName = "代开企业名称:";
        private static readonly Regex DkPattern = new Regex(Regex.Escape(DkTaxCode) + @"(?<sh>\S*)\s" + Regex.Escape(DkName) + @"(?<mc>[^\r\n]*)");

        /// <summary>红字发票信息表（通知单）编号为 16 位数字</summary>
        public static bool CheckTzdh(string tzdh)
        {
            return CheckTzdh(tzdh, @"\d{16}");
        }

        /// <summary>通知单编号是否整个符合 pattern</summary>
        public static bool CheckTzdh(string tzdh, string pattern)
        {
            return tzdh != null && Regex.IsMatch(tzdh, "^(?:" + pattern + ")$");
        }

        /// <summary>红字专用发票的备注：label 后接通知单编号</summary>
        public static string GetRedZyInvNotes(string redNum, string label)
        {
            return (label ?? "") + (redNum ?? "");
        }

        /// <summary>红字发票的备注：对应的蓝字发票代码与号码</summary>
        public static string GetRedInvNotes(string fpdm, string fphm)
        {
            return "对应正数发票代码:" + fpdm + "号码:" + fphm;
        }

        /// <summary>红字专用发票的备注：信息表（通知单）编号</summary>
        public static string GetRedInvNotes(string redNum)
        {
            return GetRedZyInvNotes(redNum, "开具红字增值税专用发票信息表编号");
        }

        /// <summary>代开发票备注中的代开企业</summary>
        public static string GetDKInvNotes(string taxCode, string name)
        {
            if (string.IsNullOrEmpty(taxCode) && string.IsNullOrEmpty(name))
            {
                return "";
            }
            return DkTaxCode + taxCode + " " + DkName + name;
        }

        /// <summary>从备注中取出代开企业：找到时返回 "success"，否则返回 "fail"</summary>
        public static string GetDKQYFromInvNotes(string notes, out string taxCode, out string name)
        {
            Match match = DkPattern.Match(notes ?? "");
            taxCode = match.Success ? match.Groups["sh"].Value : "";
            name = match.Success ? match.Groups["mc"].Value.Trim() : "";
            return match.Success ? "success" : "fail";
        }

        /// <summary>备注中的代开企业：type 1 取税号，0 取名称；没有时为 defaultValue</summary>
        public static string GetInfo(string notes, int type, string defaultValue)
        {
            string taxCode, name;
            if (GetDKQYFromInvNotes(notes, out taxCode, out name) != "success")
            {
                return defaultValue ?? "";
            }
            return type == 1 ? taxCode : name;
        }
    }
}
