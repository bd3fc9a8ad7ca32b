using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Update
{
    /// <summary>
    /// 公共变量及文件下载
    /// </summary>
    static class PublicModule
    {
        //本地系统版本（AppConfig.xml Root/SysVersion）
        public static string g_version = "";
        //升级服务器IP（AppConfig.xml Root/UIP）
        public static string g_uip = "";
        //升级服务器端口（AppConfig.xml Root/UPORT）
        public static string g_uport = "";

        /// <summary>
        /// 从升级服务器下载一个文件到 tmp\ 目录
        /// </summary>
        /// <param name="url">更新列表中的地址：完整的 http 地址，或升级服务器 /update/ 下的相对地址（版本/文件名）</param>
        /// <param name="name">保存到 tmp\ 下的文件名</param>
        /// <returns>成功 "OK"，失败 "ERR"</returns>
        public static string DownLoad(string url, string name)
        {
            try
            {
                string v_url = url.StartsWith("http") ? url : "http://" + g_uip + ":" + g_uport + "/update/" + url;
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(v_url, Application.StartupPath + "\\tmp\\" + Path.GetFileName(name));
                }
                return "OK";
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                return "ERR";
            }
        }
    }
}
