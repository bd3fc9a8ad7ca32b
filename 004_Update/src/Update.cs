/*
 * Runs a self-update on a background thread while the form shows progress. On load, the form reads
 * AppConfig.xml into xmlDoc, starts Timer1, and starts updateFiles on a new thread. The worker
 * reads an update list from a dated file, downloads each listed file, kills the running main
 * program, moves the downloaded files out of tmp into the startup folder, and writes the new
 * version back through SaveCfg. The worker and the UI share only msgList, which the worker appends
 * to, and the finished flag. Timer1_Tick shows the new messages and, once finished is set,
 * restarts the main program and exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.IO;
using System.Threading;
using System.Xml;

namespace Update
{
    public partial class Update : System.Windows.Forms.Form
    {
        public Update()
            : base()
        {
            // Hooking Load means the config read and the worker start happen only once the form
            // and its timer exist.
            this.Load += new System.EventHandler(this.Update_Load);
            InitializeComponent();
        }

        private void Update_Load(object sender, System.EventArgs e)
        {
            // This must run before the worker starts, because SaveCfg at the end of updateFiles
            // edits the xmlDoc loaded here.
            ReadCfg();
            //以启动的方式执行系统更新
            Timer1.Start();
            // The download runs off the UI thread, and the timer polls msgList to show its
            // progress.
            Thread t = new Thread(updateFiles);
            t.Start();
        }

        /// <summary>
        /// Messages are only appended, and the tick reads them by index; curMsg is the index of the
        /// last message shown, so -1 means none shown yet.
        /// </summary>
        List<string> msgList = new List<string>();
        int curMsg = -1;
       
        /// <summary>
        /// This is set on the "no update" path and on success; the failure paths restart the main
        /// program themselves.
        /// </summary>
        bool finished = false;

        private void updateFiles()
        {
            string updateList = "";
            StreamReader sr = null;
            updateList = "";
            // 取得要下载的数据：版本号、文件列表
            try
            {
                msgList.Add("正在获取版本及文件列表...\r\n");
                // The list file is named by the current date in yyyy-MM-dd form.
                string v_filepath = Application.StartupPath + "\\update_" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                //更新包地址
                Interaction.MsgBox("FilePath=" + v_filepath, MsgBoxStyle.OkOnly, null);
                // If the file can't be read, the catch leaves updateList as "", so the Split below
                // yields one element and takes the "no update" path.
                sr = new StreamReader(v_filepath, System.Text.Encoding.GetEncoding("gb2312"));
                updateList = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            msgList.Add(updateList + "\r\n");
            //// 下载文件
            try
            {
                string v_workpath = Application.StartupPath + "\\";
                string v_tempdir = v_workpath + "tmp";
                //处理临时文件夹
                if (Directory.Exists(v_tempdir))
                {
                    // Only top-level files are cleared, so the move step below sees no leftovers
                    // from an earlier run.
                    string[] filelist = Directory.GetFiles(v_tempdir);
                    foreach (string f in filelist)
                    {
                        File.Delete(f);
                    }
                }
                else
                {
                    Directory.CreateDirectory(v_tempdir);
                }

                // The expected format is version@url#name@url#name. For example,
                // "2.1@u1#a.dll@u2#b.exe" gives three parts with files[0] = "2.1".
                string[] files = updateList.Split('@');
                //以文件的数量判断是否为最新版本,无更新文件时，files.Length<2
              
                if (files.Length < 2)
                {
                    msgList.Add("无可更新文件！\r\n");
                    finished = true;
                    return;
                }
             

                //当前的版本号
                string v_ver_new = files[0];
                msgList.Add("当前版本：" + v_ver_new + "\r\n");
                //URL#文件名
                foreach (string fi in files)
                {
                    System.Windows.Forms.Application.DoEvents();
                    // This skips the version element, matched by value, and the empty pieces left
                    // by a trailing or doubled '@'.
                    if (!(fi == "" | fi == v_ver_new))
                    {
                        string[] tmp = fi.Split('#');
                        // Entries without exactly one '#' are silently skipped; "u1#a.dll" gives
                        // url "u1" and name "a.dll".
                        if (tmp.Length == 2)
                        {
                            string url_file = fi.Split('#')[0];
                            string name_file = fi.Split('#')[1];
                            msgList.Add("开始下载文件：" + url_file + "...\r\n");
                            // name_file 保存到 tmp 下的文件名
                            string flag_down = PublicModule.DownLoad(url_file, name_file);
                            // DownLoad reports its result as a string. Any value other than "OK"
                            // or "ERR" is neither logged nor treated as a failure, and the loop
                            // goes on.
                            if (flag_down == "OK")
                            {
                                msgList.Add("文件" + url_file + "下载完成！\r\n");
                            }
                            else if (flag_down == "ERR")
                            {
                                // On "ERR", nothing has been applied yet, so the old files stay in
                                // place when the main program is restarted.
                                msgList.Add("文件" + url_file + "下载失败！\r\n");
                                msgList.Add("更新失败！\r\n");
                                Interaction.MsgBox("更新失败，即将启动主程序。", MsgBoxStyle.OkOnly, "提示");
                                //已经退出，不然无法替换
                                Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, "misalia.exe"));
                                System.Windows.Forms.Application.Exit();
                                return;
                            }
                        }
                    }
                }

                msgList.Add("正在检测系统运行状态...\r\n");
                // Matching uses the process name without ".exe". Each match is killed so its files
                // can be overwritten.
                Process[] procs = System.Diagnostics.Process.GetProcessesByName("misalia");
                foreach (Process proc in procs)
                {
                    System.Windows.Forms.Application.DoEvents();
                    msgList.Add("正在终止线程 PID:" + proc.Id + " ...\r\n");
                    System.Diagnostics.Process.GetProcessById(proc.Id).Kill();
                }

                // Kill does not wait for the process to exit, so this pause gives the killed
                // processes time to release their files.
                System.Threading.Thread.Sleep(500);
                msgList.Add("正在应用更新文件...\r\n");
                //释放文件更新 XCOPY /C /R /Y tmp\*.* ..
                foreach (string tmp_file in Directory.GetFiles(v_tempdir))
                {
                    System.Windows.Forms.Application.DoEvents();
                    // File.Move fails if the target exists, so the old copy is deleted first;
                    // File.Delete does nothing when the file is missing.
                    File.Delete(v_workpath + Path.GetFileName(tmp_file));
                    File.Move(tmp_file, v_workpath + Path.GetFileName(tmp_file));
                }

                //更新本地系统配置文件版本信息
                SaveCfg(v_ver_new);
                msgList.Add("更新完成...");
                finished = true;
            }
            catch (Exception ex)
            {
                // Any exception while clearing, downloading, killing or moving ends here: the main
                // program is restarted without finished being set.
                Log.writeLog(ex);
                msgList.Add("更新失败！\r\n");
                Interaction.MsgBox("更新失败，即将启动主程序。", MsgBoxStyle.OkOnly, "提示");
                Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, "misalia.exe"));
                System.Windows.Forms.Application.Exit();
            }
        }


        private void Timer1_Tick(object sender, System.EventArgs e)
        {
            //实时显示进度信息

            int msgCount = msgList.Count;

            // Count is read once, so messages added during the loop appear on the next tick. For
            // example, curMsg = 2 and Count = 5 appends items 3 and 4 and leaves curMsg = 4.
            if (msgCount - 1 > curMsg)
            {

                for (int i = curMsg + 1; i <= msgCount - 1; i++)
                {
                    tb_info.AppendText(msgList[i]);
                    curMsg = i;
                }
            }

            if (finished)
            {
                // The timer stops before the modal message box, whose message loop would otherwise
                // keep firing ticks and open more boxes.
                Timer1.Stop();
                Interaction.MsgBox("更新完成，即将启动主程序...", MsgBoxStyle.OkOnly, "提示");
                Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, "misalia.exe"));
                System.Windows.Forms.Application.Exit();
            }
            
        }

        /// <summary>
        /// 读取版本号
        /// </summary>
        /// <returns></returns>
        private bool ReadCfg()
        {
            bool flag = false;
            try
            {
                // xmlDoc is kept in the field so that SaveCfg can later write the same document
                // back.
                xmlDoc = new System.Xml.XmlDocument();
                XmlElement RootNode;
                string v_workpath = System.Windows.Forms.Application.StartupPath + "\\AppConfig.xml";
                xmlDoc.Load(v_workpath);
                RootNode = xmlDoc.DocumentElement;
                // The "//" paths match these nodes at any depth under any Root. A missing node
                // gives a null reference, which the catch reports.
                PublicModule.g_version = RootNode.SelectSingleNode("//Root//SysVersion").InnerText;
                //变量初始化
                PublicModule.g_uip = RootNode.SelectSingleNode("//Root//UIP").InnerText;
                PublicModule.g_uport = RootNode.SelectSingleNode("//Root//UPORT").InnerText;
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("错误" + ex.ToString(), MsgBoxStyle.OkOnly, null);
            }
            return flag;


        }

        /// <summary>
        /// 更新版本信息
        /// </summary>
        /// <param name="ver"></param>
        private void SaveCfg(string ver)
        {
            try
            {
                XmlNode xn;
                XmlElement RootNode;
                string v_filepath = System.Windows.Forms.Application.StartupPath + "\\AppConfig.xml";
                // Only SysVersion changes; the rest of the document is saved back as it was loaded
                // by ReadCfg.
                RootNode = xmlDoc.DocumentElement;
                xn = RootNode.SelectSingleNode("//Root//SysVersion");
                xn.InnerText = ver;
                xmlDoc.Save(v_filepath);
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("错误" + ex.ToString(), MsgBoxStyle.OkOnly, null);
            }

        }


        /// <summary>
        /// This is null until ReadCfg runs; it is shared by ReadCfg and SaveCfg.
        /// </summary>
        XmlDocument xmlDoc = null;
    }
}
