using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Update
{
    /// <summary>
    /// 更新程序日志：异常追加写入程序目录下的 Update.log
    /// </summary>
    static class Log
    {
        private static readonly object locker = new object();

        public static void writeLog(Exception ex)
        {
            try
            {
                lock (locker)
                {
                    File.AppendAllText(Application.StartupPath + "\\Update.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex.ToString() + "\r\n", Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
