using System;

namespace misalia
{
    /// <summary>
    /// 内存释放服务：登录窗体的 timer1 定时释放内存，更新退出前停止
    /// </summary>
    static class boosterService
    {
        internal static System.Windows.Forms.Timer timer;

        public static void stop()
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }
    }
}
