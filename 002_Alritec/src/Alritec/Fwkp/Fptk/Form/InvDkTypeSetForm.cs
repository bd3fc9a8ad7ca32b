/*
 * Sets up a certificate for key generation. btnHelp copies a chosen .cer file to LockInfoPath plus
 * CERTIFICATE_SOURCE. btnSure checks the twice-entered password, then runs ClientCreateKeyPair,
 * which starts an external tool from the EInvoiceBMB directory and checks its result file. Only
 * when that succeeds are the password and certificate name stored and saved. Controls come from an
 * XML layout, so they are looked up by name after InitializeComponent, and GetInstance keeps a
 * single lazily created form.
 */
using System.Drawing;

using Alritec.Fwkp.Fptk;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using System.IO;
using System;
using System.Windows.Forms;
using log4net;
using System.Diagnostics;
using Alritec.Framework.Plugin.Core;
using DigitalEnvelopeInterop;
namespace Alritec.Fwkp.Fptk.Form
{
    public class InvDkTypeSetForm : BaseForm
    {
        private ILog log = LogUtil.GetLogger<InvDkTypeSetForm>();

        /// <summary>
        /// Filled on the first GetInstance call and returned on later calls.
        /// </summary>
        private static InvDkTypeSetForm m_instance;

        /// <summary>
        /// Full path of the certificate picked in btnHelp_Click; btnSure_Click refuses to continue
        /// while it is empty, so a certificate must be picked in each session even when lblName
        /// already shows a stored name.
        /// </summary>
        private string strPath = "";

        private System.ComponentModel.IContainer components = null;

        private XmlComponentLoader xmlComponentLoader;

        private AlritecBTN btnSure;
        private AlritecBTN btnCancel;
        private AlritecBTN btnHelp;

        private AlritecLBL lblName;

        private AlritecTXT txtAport;
        private AlritecTXT txtAport1;
        /// <summary>
        /// InitializeComponent must run first because it creates xmlComponentLoader; each name
        /// looked up afterwards must exist in the XML layout.
        /// </summary>
        public InvDkTypeSetForm()
        {
            InitializeComponent();
            btnSure = xmlComponentLoader.GetControlByName<AlritecBTN>("btnSure");
            btnCancel = xmlComponentLoader.GetControlByName<AlritecBTN>("btnCancel");
            btnHelp = xmlComponentLoader.GetControlByName<AlritecBTN>("btnHelp");
            lblName = xmlComponentLoader.GetControlByName<AlritecLBL>("lblName");
            txtAport = xmlComponentLoader.GetControlByName<AlritecTXT>("txtAport");
            txtAport1 = xmlComponentLoader.GetControlByName<AlritecTXT>("txtAport1");
            txtAport.PasswordChar = '*';
            txtAport1.PasswordChar = '*';
            btnHelp.Text = "选择";
            btnHelp.Size = new System.Drawing.Size(80, 30);
            lblName.Text = "";
            lblName.ForeColor = Color.Blue;
            this.btnSure.Click += new System.EventHandler(this.btnSure_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            this.Size = new System.Drawing.Size(428, 388);

            //将存储的路径名称读入进来
            string pathsource = PropertyUtil.GetValue("BMB_EXEPath");
            String txtcerpath = PropertyUtil.GetValue("LockInfoPath") + AlritecConstant.CERTIFICATE_SOURCE;
            // The stored name is shown only when BMB_EXEPath is non-blank and the copied
            // certificate still exists; otherwise the label stays empty.
            if (pathsource.Trim().Length > 0 && File.Exists(txtcerpath))
            {
                lblName.Text = pathsource;
            }
        }

        private void btnSure_Click(object sender, System.EventArgs e)
        {
            //为空不能操作
            if (txtAport.Text.Trim().Length == 0 || txtAport1.Text.Trim().Length == 0)
            {
                MessageManager.ShowMsgBox("INP-242437");
                return;
            }
            //两次密码不同不能操作
            if (txtAport.Text != txtAport1.Text)
            {
                MessageManager.ShowMsgBox("INP-242438");
                return;
            }
            //未选择证书文件
            if (strPath.Length == 0)
            {
                MessageManager.ShowMsgBox("INP-242439");
                return;
            }
            try
            {
                // The equality check above compares untrimmed text while the trimmed text is used
                // here, so "abc " against "abc" is rejected, but "abc " typed twice proceeds and
                // "abc" is used.
                if (!ClientCreateKeyPair(txtAport.Text.Trim(), strPath))
                {
                    MessageManager.ShowMsgBox("INP-242355");
                    return;
                }

                // BMB_EXEPath receives the fixed CERTIFICATE_NAME, not the picked path; this is
                // the value the constructor later shows in lblName.
                PropertyUtil.SetValue(AlritecConstant.CERTIFICATE_AISINOPWD, txtAport.Text.Trim());
                PropertyUtil.SetValue("BMB_EXEPath",AlritecConstant.CERTIFICATE_NAME);

                PropertyUtil.Save();
                // DialogResult is set before Close so a caller of ShowDialog sees OK.
                this.DialogResult = DialogResult.OK;
                MessageManager.ShowMsgBox("INP-242440");
                Close();
            }
            catch (Exception ex)
            {
                log.Error("新证书生成保存失败:" + ex.ToString());
                MessageManager.ShowMsgBox("INP-242441",
                    new string[1] { ex.ToString() });
            }
        }
        /// <summary>
        /// Returns false at once when either argument is empty; otherwise it succeeds only if
        /// DigEnvInit returns 0 and SetCaCertAndCrlByPfx does not report failure.
        /// </summary>
        private bool UploadRsaKey(string PublicKey, string aies_Code)
        {
            bool bReturn = true;
            if (PublicKey.Length == 0||aies_Code.Length == 0)
            {
                return false;
            }
            int ret;
            
            try
            {
                ret = DigitalEnvelopeApi.DigEnvInit(false, true, true);
                if (ret == 0)
                {
                    try
                    {
                        //打开证书所在路径
                        string exeName = PropertyUtil.GetValue("LockInfoPath") + "EInvoiceBMBKeyUpload.exe";
                        string currentPath = Directory.GetCurrentDirectory();
                        // The working directory is switched to EInvoiceBMB for the certificate
                        // call and restored afterwards.
                        Directory.SetCurrentDirectory(PropertyUtil.GetValue("LockInfoPath") + "EInvoiceBMB");
                        ret = DigitalEnvelopeApi.SetCaCertAndCrlByPfx(aies_Code, PublicKey, "");
                        log.Info("公钥上传EXEName-> " + currentPath);
                        log.Info("公钥上传EXEName-> " + exeName);
                        log.Info("上传公钥RES-> " + ret.ToString());
                        Directory.SetCurrentDirectory(currentPath);
                        // Results 0 and 1 keep bReturn true and 2 makes it false; any other code,
                        // such as 3, also leaves it true.
                        switch (ret)
                        {
                            case 0:
                                break;
                            case 1:
                                break;
                            case 2:
                                bReturn = false;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("公钥上传异常-> " + ex.ToString());
                        MessageManager.ShowMsgBox("INP-242341",
                            new string[1] { ex.ToString() });
                        bReturn = false;
                    }
                }
                else
                {
                    bReturn = false;
                }
                // Runs whether or not DigEnvInit returned 0, as long as nothing was thrown.
                DigitalEnvelopeApi.DigEnvClose();
            }
            catch (Exception ex)
            {
                log.Error("公钥上传异常-> " + ex.ToString());
                MessageManager.ShowMsgBox("INP-242341",
                    new string[1] { ex.ToString() });
                return false;
            }
            return bReturn;
        }
        // 用证书生成rsa秘钥
        private bool ClientCreateKeyPair(string pwd, string path)
        {

            // Returns false when either argument is empty, when the key tool is absent or when the
            // result file is missing or has a failing line; exceptions are reported and also give
            // false.
            bool bReturn = true;
            //参数非空检查
            if (path.Length == 0 || pwd.Length == 0)
            {
                return false;
            }
            string secName, exeName, currentPath = null;
            Process process;
            FileStream fs;
            StreamReader sr;
            string s;
            try
            {
                secName = PropertyUtil.GetValue("LockInfoPath") + "Alritec.Fwkp.Fptk.Tool.GenRSAKey.exe";
                exeName = PropertyUtil.GetValue("LockInfoPath") + "EInvoiceBMBKeyExchange.exe";
                currentPath = Directory.GetCurrentDirectory();
                // Until this is restored, a relative DECRYPT_SM4RESULT path resolves inside
                // EInvoiceBMB.
                Directory.SetCurrentDirectory(PropertyUtil.GetValue("LockInfoPath") + "EInvoiceBMB");
                log.Info("密钥生成currentPath-> " + currentPath);
                log.Info("密钥生成exeName-> " + exeName);
                //生成
                if (File.Exists(AlritecConstant.DECRYPT_SM4RESULT))
                {
                    // The old result file is removed first, so a result left by an earlier run
                    // cannot be read as this run's outcome.
                    File.Delete(AlritecConstant.DECRYPT_SM4RESULT);
                }
                if (File.Exists(secName))
                {
                    process = new Process();
                    process.StartInfo.FileName = secName;
                    // The password reaches the tool as its command-line argument.
                    process.StartInfo.Arguments = pwd;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    // Blocks the calling thread until the tool ends, then waits one more second
                    // before the result file is read.
                    process.WaitForExit();
                    System.Threading.Thread.Sleep(1000);
                    if (process.HasExited)
                    {
                        if (File.Exists(AlritecConstant.DECRYPT_SM4RESULT))
                        {
                            fs = File.Open(AlritecConstant.DECRYPT_SM4RESULT, FileMode.Open);
                            try
                            {
                                sr = new StreamReader(fs, ToolUtil.GetEncoding());
                                s = "";
                                // Each line must contain RESULTKEY: two lines where the second
                                // lacks it give false, and an empty file leaves bReturn true.
                                while ((s = sr.ReadLine()) != null)
                                {
                                    log.Info("生成秘钥：" + s);
                                    if (s.IndexOf(AlritecConstant.RESULTKEY) == -1)
                                    {
                                        bReturn = false;
                                    }
                                }
                                sr.Close();
                            }
                            finally
                            {
                                fs.Close();
                            }
                        }
                        else
                        {
                            MessageManager.ShowMsgBox("INP-242341", new string[1] { AlritecConstant.DECRYPT_SM4RESULT + AlritecConstant.NOT_FOUND });
                            bReturn = false;
                        }
                    }
                    else if (!process.HasExited)
                    {
                        process.Kill();
                        bReturn = false;
                    }
                    process.Dispose();
                }
                else
                {
                    bReturn = false;
                }
                // Restores the directory saved above, on both the success and failure paths.
                Directory.SetCurrentDirectory(currentPath);
            }
            catch (Exception ex)
            {
                // currentPath is still null if the exception came before the directory was
                // captured, and then there is nothing to restore.
                if (currentPath != null)
                {
                    Directory.SetCurrentDirectory(currentPath);
                }
                log.Error("公钥生成异常-> " + ex.ToString());
                MessageManager.ShowMsgBox("INP-242341",
                    new string[1] { ex.ToString() });
                return false;
            }
            //释放资源
            DigitalEnvelopeApi.DigEnvClose();
            return bReturn;
        }


        /// <summary>
        /// Lets the user pick a .cer file and copies it into LockInfoPath as CERTIFICATE_SOURCE so
        /// it can be found later.
        /// </summary>
        private void btnHelp_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openDiaLog = new OpenFileDialog();
            openDiaLog.Filter = "证书文件(*.cer)|*.cer";
            openDiaLog.Title = "证书文件文件位置";
            openDiaLog.Multiselect = false;
            if (openDiaLog.ShowDialog() == DialogResult.OK)
            {
                string fname = openDiaLog.FileName;
                // strPath is set before the checks below, so it stays set even when the copy is
                // abandoned.
                strPath = openDiaLog.FileName.Trim();
                string sourcepaht = PropertyUtil.GetValue("LockInfoPath") + AlritecConstant.CERTIFICATE_SOURCE;
                if (openDiaLog.FileName.Trim().Length > 0)
                {
                    lblName.Text = AlritecConstant.CERTIFICATE_NAME;
                }
                if (File.Exists(sourcepaht))
                {
                    // The previous copy is deleted before the directory check, so a failed check
                    // leaves no copy at all.
                    File.Delete(sourcepaht);
                }
                if (!System.IO.Directory.Exists(PropertyUtil.GetValue("LockInfoPath") + "EInvoiceBMB"))
                {
                    MessageManager.ShowMsgBox("INP-242332");
                    return;
                }                 
                else if (!File.Exists(strPath))
                {
                    MessageManager.ShowMsgBox("INP-242333");
                    return;
                }
                // Copies without overwrite; this works because any existing target was deleted
                // above.
                File.Copy(strPath, sourcepaht);
            }
        }

        private  void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Creates the form on the first call and returns that same object afterwards.
        /// </summary>
        internal static InvDkTypeSetForm GetInstance()
        {
            if (InvDkTypeSetForm.m_instance == null)
            {
                InvDkTypeSetForm.m_instance = new InvDkTypeSetForm();
            }
            return InvDkTypeSetForm.m_instance;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// The form's controls are built from the XML layout file that FormFactory.XmlPath
        /// resolves; the loader fills the whole client area.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvDkTypeSetForm));
            xmlComponentLoader = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            SuspendLayout();
            // 
            // xmlComponentLoader
            // 
            xmlComponentLoader.BackColor = System.Drawing.Color.Transparent;
            xmlComponentLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            xmlComponentLoader.Location = new System.Drawing.Point(0, 0);
            xmlComponentLoader.Name = "xmlComponentLoader";
            xmlComponentLoader.Size = new System.Drawing.Size(354, 272);
            xmlComponentLoader.TabIndex = 0;
            this.xmlComponentLoader.XMLPath = FormFactory.XmlPath("Fptk.Common.Fptk.Ele.InvDkTypeSetForm.xml");
            // 
            // InvDkTypeSetForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(354, 272);
            Controls.Add(xmlComponentLoader);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            Name = "InvDkTypeSetForm";
            Text = "数字证书设置";
            ResumeLayout(false);
        }

        #endregion

    }
}
