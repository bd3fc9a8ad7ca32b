/*
 * Groups helpers for the embedded browser: one locks down a WebBrowser control's options, one
 * starts a hidden command shell and feeds it a line, and two run text through GB2312 and UTF-8
 * byte encodings. The methods share no state and can be called in any order.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using misalia;

namespace misalia
{
    class WebControl
    {
        public void SetWebBrowserPara(WebBrowser webBrowser1)
        {
            webBrowser1.ScriptErrorsSuppressed = true;
            webBrowser1.IsWebBrowserContextMenuEnabled = false;
            webBrowser1.WebBrowserShortcutsEnabled = false;
            webBrowser1.AllowWebBrowserDrop = false;
            webBrowser1.ScrollBarsEnabled = false;
        }
        /// <summary>
        /// cmd must hold a string, or the cast throws InvalidCastException; the method returns
        /// right after writing, without waiting for the shell or reading its output.
        /// </summary>
        public static void RunCmd(object cmd)
        {
            Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardError = false;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            p.StandardInput.WriteLine((string)cmd);
            p.StandardInput.WriteLine("");
        }
        public static string GB2312ToUTF8(object text)
        {
            Encoding utf8;
            //声明字符集   
            Encoding gb2312;
            //gb2312   
            gb2312 = Encoding.GetEncoding("gb2312");
            utf8 = Encoding.GetEncoding("utf-8");
            byte[] gb;
            // Characters GB2312 cannot represent are replaced here, so after the byte conversion
            // and UTF-8 decode the result equals the input apart from those; "abc" comes back as
            // "abc".
            gb = gb2312.GetBytes((String)text);
            gb = Encoding.Convert(gb2312, utf8, gb);
            //转换成目标字符集，并返回转换后的字符串   
            return utf8.GetString(gb);
        }
        public static string UTF88ToGB2312(object text)
        {
            Encoding utf8 = Encoding.GetEncoding("utf-8");//声明字符集   
            Encoding gb2312 = Encoding.GetEncoding("gb2312");//gb2312   
            byte[] utf;

            utf = utf8.GetBytes((String)text);
            utf = Encoding.Convert(utf8, gb2312, utf);//在UTF-8中转换为GB2312   
            return gb2312.GetString(utf);
        }
        /// <summary>
        /// 导航出错时以空白页遮住出错页面
        /// </summary>
        public static void VramBlackOut(WebBrowser webBrowser1)
        {
            webBrowser1.DocumentText = "<html><body style=\"background-color:#000000\"></body></html>";
        }
    }
}
