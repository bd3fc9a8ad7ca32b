/*
 * Posts a text body to a URL as UTF-8 form data and returns the reply body decoded as UTF-8. The
 * request stream is written and closed before the reply is read. Any failure along the way is
 * logged through one class-wide log4net logger and turns into an empty result.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using System.Net.Security;
using misalia.Util; 


namespace misalia.Util
{
	class HttpUtil
	{

        private static log4net.ILog log;
		/// <summary>
		/// Runs once before first use, so the logger is ready for every HttpPost call and is named
		/// after this class.
		/// </summary>
		static HttpUtil()  
		{  
            log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		}


        public static String HttpPost(object url, object content)
        {
            // Stays empty unless the whole round trip succeeds, so callers get "" on failure,
            // including an error status that GetResponse raises.
            string res = "";
            try
            {
                byte[] req = Encoding.UTF8.GetBytes((string)content);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create((string)url);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // Uses the byte count, not the character count; for example, "aé" is 2 characters
                // but 3 bytes.
                webRequest.ContentLength = req.Length;
                Stream reqStream = webRequest.GetRequestStream();
                try
                {
                    reqStream.Write(req, 0, req.Length);
                }
                finally
                {
                    if (reqStream != null)
                    {
                        reqStream.Dispose();
                    }
                }
                // Asked only after the request stream is closed, so the body is complete.
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                try
                {
                    res = streamReader.ReadToEnd();
                }
                finally
                {
                    if (streamReader != null)
                    {
                        streamReader.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Also catches a non-string argument, null content or a malformed URL.
                log.Error("加密机加密错误:" + e.Message);
            }
            return res;
        }        
    }
}
