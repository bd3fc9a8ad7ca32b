using System.Collections.Generic;

namespace Alritec.Fwkp.Fptk.CommonEle
{
    /// <summary>状态栏提示文字</summary>
    public static class Resource
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "ALREADY_FIRST_ITEM", "已经是第一张" },
            { "ALREADY_LAST_ITEM", "已经是最后一张" },
            { "PRE_ITEM", "上一张" },
            { "NEXT_ITEM", "下一张" }
        };

        /// <summary>提示代码的文字；没有时为代码本身</summary>
        public static string GetStatusText(string code)
        {
            string text;
            return texts.TryGetValue(code, out text) ? text : code;
        }
    }
}
