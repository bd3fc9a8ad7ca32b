using System;
using System.Text;

namespace misalia
{
    class CommonHelper
    {
        /// <summary>
        /// UTF8编码后转base64
        /// </summary>
        public static string Base64UtfStringEncode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
