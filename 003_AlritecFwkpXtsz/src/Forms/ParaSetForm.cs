/*
 * Shows and saves the tax client's settings, with every control built from an XML layout file and
 * fetched by name. On load it fills the controls from three sources: the corporation record, the
 * upload-settings XML and a per-region ini file holding a test web address. It also decides which
 * tabs appear, based on whether the administrator password flag is set. Saving writes the
 * corporation address, phone and bank account first, then validates and writes the upload-server
 * and proxy settings, and finally writes the test address. The password-check, proxy and
 * credential controls are enabled or disabled by chained event handlers. The form refuses to close
 * until the password flag is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Xtsz.BLL;
using Alritec.Fwkp.Xtsz.Common;
using Alritec.Fwkp.Xtsz.Model;
using log4net;
using Alritec.Framework.Plugin.Core.Https;
using System.IO;

namespace Alritec.Fwkp.Xtsz.Forms
{
    /// <summary>
    /// 系统设置窗体类
    /// </summary>
    public class ParaSetForm : BaseForm
    {
        #region 界面相关变量
        //界面变量，不在设计器里面定义，这样编译出来的文件会小些
        private IContainer components = null;
        /// <summary>
        /// These fields start out pointing at placeholder controls and are reassigned in
        /// InitializeForm to the controls the XML loader created. Code must not touch them before
        /// InitializeForm has run.
        /// </summary>
        XmlComponentLoader xmlComponentLoader1;
        TabControlPwSkin tabControl1;
        private ButtonPw btnSave;
        private ButtonPw btnQuit;
        private TabPage tpgVerifyCodeSet;
        private TabPage tpgBaseInfo;
        private TabPage tpgDZDZSet;
        private TabPage tabMechineSet;
        private AlritecRDO DCSetRDO;
        private AlritecRDO PWSetRDO;
        private AlritecRTX RTXAddress;
        private AlritecTXT TXTAddress;
        private AlritecTXT TXTTel;
        private AlritecTXT TXTyhzh;
        private AlritecTXT TXTKoufeiLoginPwd;
        private AlritecTXT txtVerifyCusrDate;
        private AlritecTXT txtVerifyCusrYear;
        private AlritecLBL labQYMC;
        private AlritecLBL labCORPCODE;
        private AlritecLBL labUser;
        private AlritecLBL labDSWJGDMMC;
        private AlritecLBL label23;
        private AlritecLBL labDSDLJGDM;
        private TabPage tabBankAccount;
        private GroupBox groupBox1;
        private AlritecTXT txtWebAddress;
        private AlritecLBL lblTime;
        private AlritecTXT textBoxTime;
        private AlritecLBL lblIntervalMinutes;
        private AlritecTXT txtAccumulateNum;
        /// <summary>
        /// 测试按钮
        /// </summary>
        private ButtonPw btnTestNet;
        /// <summary>
        /// 是否使用代理
        /// </summary>
        private CheckBox cbUseProxy;
        /// <summary>
        /// Http代理类别
        /// </summary>
        private RadioButton rbHttp;
        /// <summary>
        /// Socket代理
        /// </summary>
        private RadioButton rbSocket;
        /// <summary>
        /// 代理主机地址
        /// </summary>
        private TextBox txtProxyHost;
        /// <summary>
        /// 代理主机端口
        /// </summary>
        private TextBox txtProxyPort;
        /// <summary>
        /// 是否需要身份验证
        /// </summary>
        private CheckBox cbNeedProxyCertify;
        /// <summary>
        /// 基本认证
        /// </summary>
        private RadioButton rbBasicCert;
        /// <summary>
        /// NTLM认证
        /// </summary>
        private RadioButton rdNTLMCert;
        /// <summary>
        /// 登录名输入框
        /// </summary>
        private TextBox txtLoginName;
        /// <summary>
        /// 登录密码
        /// </summary>
        private TextBox txtLoginPassword;
        private AlritecLBL lblUploadNow;
        private AlritecLBL lblProxyHost;
        private AlritecLBL lblProxyPort;
        private AlritecLBL lblProxyKind;
        private AlritecLBL lblProxyType;
        private AlritecLBL lblLoginName;
        private AlritecLBL lblLoginPassword;
        private AlritecLBL lblIntervalTime;
        private AlritecLBL lblAccumulate;
        private AlritecLBL lblAccumulateNmu;
        private AlritecLBL lblDateSize;
        private GroupBox groupBoxDZDZ;
        private TextBox TextBoxDZDZ;
        #endregion
        /// <summary>
        /// 当前登录人姓名
        /// </summary>
        private String managerName = "";
        /// <summary>
        /// 业务访问层
        /// </summary>
        ParaSetBLL bll = new ParaSetBLL();
        /// <summary>
        /// 税控信息
        /// </summary>
        SysTaxInfoModel model = new SysTaxInfoModel();
        /// <summary>
        /// 电子底账信息
        /// </summary>
        DZDZInfoModel entity = new DZDZInfoModel();

        /// <summary>
        /// 公司信息
        /// </summary>
        CorporationInfo info = new CorporationInfo();
        /// <summary>
        /// 日志对象
        /// </summary>
        ILog log = LogUtil.GetLogger<ParaSetForm>();

        /// <summary>
        /// Business object used for administrator lookup, renaming and password matching, and for
        /// clearing tables during the setup check.
        /// </summary>
        TaxEntityBLL bllEntity = new TaxEntityBLL();
        /// <summary>
        /// 口令是否已设置
        /// </summary>
        public bool m_bInitial;
        /// <summary>
        /// 是否是第一次界面初始化
        /// </summary>
        bool isInitialFormFlag = true;
        /// <summary>
        /// Defaults to true. While it is true, the password tab is shown and selected on load
        /// whatever m_bInitial says, and Save stays disabled until the password matches.
        /// </summary>
        public bool IsInitialFormFlag
        {
            get { return isInitialFormFlag; }
            set { isInitialFormFlag = value; }
        }
        /// <summary>
        /// Holds the ini key chosen by ReadTestUrl: the first four characters of the region code,
        /// or the first two when the four-character key has no entry. btnSave_Click writes the
        /// edited test address back under this same key.
        /// </summary>
        string UrlKey = string.Empty;
        /// <summary>
        /// 构造函数
        /// </summary>
        private ParaSetForm()
        {
            // Every control created here is replaced in InitializeForm by a lookup on the XML
            // loader, so these instances only keep the fields non-null until then.
            tabControl1 = new TabControlPwSkin();
            btnSave = new ButtonPw();
            btnQuit = new ButtonPw();
            tpgBaseInfo = new TabPage();
            tpgDZDZSet = new TabPage();
            tpgVerifyCodeSet = new TabPage();
            tabMechineSet = new TabPage();
            DCSetRDO = new AlritecRDO();
            PWSetRDO = new AlritecRDO();
            RTXAddress = new AlritecRTX();
            TXTAddress = new AlritecTXT();
            TXTTel = new AlritecTXT();
            TXTyhzh = new AlritecTXT();
            TXTKoufeiLoginPwd = new AlritecTXT();
            txtVerifyCusrYear = new AlritecTXT();
            txtVerifyCusrDate = new AlritecTXT();
            labQYMC = new AlritecLBL();
            labCORPCODE = new AlritecLBL();
            labUser = new AlritecLBL();
            labDSWJGDMMC = new AlritecLBL();
            label23 = new AlritecLBL();
            labDSDLJGDM = new AlritecLBL();
            this.btnTestNet = new ButtonPw();

            // This must run before the data load below, because it creates the loader and wires
            // the handlers the later steps rely on.
            InitializeForm();

            // Any failure here is logged. If the lookup fails, info is left null so the company
            // record is neither filled nor saved, and m_bInitial stays false, so the form opens on
            // the password tab.
            try
            {
                info = null;
                info = bll.GetCorporationInfo();
                m_bInitial = IsPasswordSet();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// 取得界面控件并设置事件
        /// </summary>
        private void InitializeForm()
        {
            // InitializeComponent creates xmlComponentLoader1 and points it at the layout XML.
            // Every GetControlByName call below depends on this having happened first.
            InitializeComponent();
            //
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            //
            this.Load += new EventHandler(ParaSetForm_Load);
            this.FormClosing += new FormClosingEventHandler(ParaSetForm_FormClosing);
            //
            tabControl1 = xmlComponentLoader1.GetControlByName<TabControlPwSkin>("tabControl1");
            tabControl1.BringToFront();
            tabControl1.Dock = DockStyle.Top;

            // Left-aligned tabs with owner drawing and fixed size give a vertical menu of
            // equal-sized entries.
            tabControl1.Alignment = TabAlignment.Left;
            tabControl1.ItemSize = new Size(35, 160);
            tabControl1.DrawMode = TabDrawMode.OwnerDrawFixed;
            tabControl1.SizeMode = TabSizeMode.Fixed;
            // This handler enables or disables Save each time the user switches tabs; see
            // tabControl1_SelectedIndexChanged.
            tabControl1.SelectedIndexChanged += new EventHandler(tabControl1_SelectedIndexChanged);
            tabControl1.TabColor = Color.FromArgb(240, 240, 240);
            // 
            btnSave = xmlComponentLoader1.GetControlByName<ButtonPw>("btnSave");
            btnSave.Click += new EventHandler(btnSave_Click);
            //
            btnQuit = xmlComponentLoader1.GetControlByName<ButtonPw>("btnQuit");
            btnQuit.Click += new EventHandler(btnQuit_Click);
            //
            tpgBaseInfo = xmlComponentLoader1.GetControlByName<TabPage>("tpgBaseInfo");
            tpgBaseInfo.BackColor = Color.White;
            //
            tpgDZDZSet = xmlComponentLoader1.GetControlByName<TabPage>("tpgDZDZSet");
            tpgDZDZSet.BackColor = Color.White;
            // 
            tpgVerifyCodeSet = xmlComponentLoader1.GetControlByName<TabPage>("tpgVerifyCodeSet");
            tpgVerifyCodeSet.BackColor = Color.White;
            //
            tabMechineSet = xmlComponentLoader1.GetControlByName<TabPage>("tpgMechineSet");
            tabMechineSet.BackColor = Color.White;
            //
            DCSetRDO = xmlComponentLoader1.GetControlByName<AlritecRDO>("DCSetRDO");
            DCSetRDO.Visible = true;
            DCSetRDO.Checked = true;
            //
            PWSetRDO = xmlComponentLoader1.GetControlByName<AlritecRDO>("PWSetRDO");
            PWSetRDO.Visible = true;
            //
            RTXAddress = xmlComponentLoader1.GetControlByName<AlritecRTX>("RTXAddress");
            RTXAddress.Multiline = true;
            RTXAddress.TextChanged += new EventHandler(RTXAddress_TextChanged);

            TXTAddress = xmlComponentLoader1.GetControlByName<AlritecTXT>("TXTAddress");
            TXTAddress.TextChanged += new EventHandler(TXTAddress_TextChanged);

            TXTTel = xmlComponentLoader1.GetControlByName<AlritecTXT>("TXTTel");
            TXTTel.TextChanged += new EventHandler(TXTTel_TextChanged);

            // The admin-name box also gets a length limit through TXTyhzh_TextChanged.
            TXTyhzh = xmlComponentLoader1.GetControlByName<AlritecTXT>("TXTyhzh");
            TXTyhzh.KeyPress += new KeyPressEventHandler(textBox_KeyPress);
            TXTyhzh.TextChanged += new EventHandler(TXTyhzh_TextChanged);

            // The password box is masked and limited to 16 characters, and it re-checks the
            // password on every change to gate the Save button.
            TXTKoufeiLoginPwd = xmlComponentLoader1.GetControlByName<AlritecTXT>("TXTKoufeiLoginPwd");
            TXTKoufeiLoginPwd.PasswordChar = '*';
            TXTKoufeiLoginPwd.MaxLength = 16;
            TXTKoufeiLoginPwd.TextChanged += new EventHandler(TXTKoufeiLoginPwd_TextChanged);

            // The account-period fields are read-only. setInitializeControlDisplay fills them from
            // the stored period or from the tax card's effective date.
            txtVerifyCusrYear = xmlComponentLoader1.GetControlByName<AlritecTXT>("txtMineInvoiceYear");
            txtVerifyCusrYear.ReadOnly = true;
            txtVerifyCusrDate = xmlComponentLoader1.GetControlByName<AlritecTXT>("txtMineInvoiceDate");
            txtVerifyCusrDate.ReadOnly = true;
            labQYMC = xmlComponentLoader1.GetControlByName<AlritecLBL>("labQYMC");
            labCORPCODE = xmlComponentLoader1.GetControlByName<AlritecLBL>("labCORPCODE");
            labUser = xmlComponentLoader1.GetControlByName<AlritecLBL>("labUser");
            labDSWJGDMMC = xmlComponentLoader1.GetControlByName<AlritecLBL>("labDSWJGDMMC");
            label23 = xmlComponentLoader1.GetControlByName<AlritecLBL>("label23");
            labDSDLJGDM = xmlComponentLoader1.GetControlByName<AlritecLBL>("labDSDLJGDM");

            // This tab holds the upload-server and proxy controls. It is what SaveDZDZInfo and
            // ParaSetForm_Load switch to when those settings are missing or fail to load.
            tabBankAccount = xmlComponentLoader1.GetControlByName<TabPage>("tpgBank");
            tabBankAccount.BackColor = Color.White;
            groupBox1 = xmlComponentLoader1.GetControlByName<GroupBox>("groupBox1");

            lblDateSize = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblDateSize");
            lblDateSize.Visible = true;

            lblAccumulate = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblAccumulate");
            lblAccumulate.Visible = true;

            lblAccumulateNmu = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblAccumulateNmu");
            lblAccumulateNmu.Visible = true;

            lblUploadNow = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblUploadNow");
            lblUploadNow.Visible = true;

            // Upload server address. SaveDZDZInfo requires it to be non-blank, and it is sent as
            // AcceptWebServer by the connection test.
            txtWebAddress = xmlComponentLoader1.GetControlByName<AlritecTXT>("textBoxwebaddr");

            lblTime = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblTime");

            textBoxTime = xmlComponentLoader1.GetControlByName<AlritecTXT>("textBoxTime");
            textBoxTime.Enabled = false;
            textBoxTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            textBoxTime.Height = 14;
            textBoxTime.Visible = true;

            lblIntervalMinutes = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblIntervalMinutes");
            lblIntervalMinutes.Visible = true;

            txtAccumulateNum = xmlComponentLoader1.GetControlByName<AlritecTXT>("txtAccumulateNum");
            txtAccumulateNum.Enabled = false;
            txtAccumulateNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            txtAccumulateNum.Height = 14;
            txtAccumulateNum.Visible = true;

            lblIntervalTime = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblIntervalTime");
            lblIntervalTime.Visible = true;

            btnTestNet = xmlComponentLoader1.GetControlByName<ButtonPw>("btnTestNet");
            btnTestNet.Click += new EventHandler(btnTestNet_Click);

            // Toggling proxy use enables or disables the proxy fields. It also changes
            // cbNeedProxyCertify.Enabled, which fires the EnabledChanged handler wired below.
            cbUseProxy = xmlComponentLoader1.GetControlByName<CheckBox>("checkUse");
            cbUseProxy.Visible = true;
            cbUseProxy.CheckedChanged += new EventHandler(cbUseProxy_CheckedChanged);

            rbHttp = xmlComponentLoader1.GetControlByName<RadioButton>("rbHttp");
            rbHttp.Visible = true;
            rbSocket = xmlComponentLoader1.GetControlByName<RadioButton>("rbSocket");
            rbSocket.Visible = true;

            txtProxyHost = xmlComponentLoader1.GetControlByName<TextBox>("txtProxyHost");
            txtProxyHost.Visible = true;
            txtProxyPort = xmlComponentLoader1.GetControlByName<TextBox>("txtProxyPort");
            txtProxyPort.Visible = true;

            // Both CheckedChanged and EnabledChanged are wired, so the credential fields follow
            // either the checkbox itself or its enabled state when the proxy option turns it on or
            // off.
            cbNeedProxyCertify = xmlComponentLoader1.GetControlByName<CheckBox>("checkNeed");
            cbNeedProxyCertify.Visible = true;
            cbNeedProxyCertify.CheckedChanged += new EventHandler(cbNeedProxyCertify_CheckedChanged);
            cbNeedProxyCertify.EnabledChanged += new EventHandler(cbNeedProxyCertify_EnabledChanged);

            rbBasicCert = xmlComponentLoader1.GetControlByName<RadioButton>("rdBasic");
            rbBasicCert.Visible = true;
            rdNTLMCert = xmlComponentLoader1.GetControlByName<RadioButton>("rdNTLM");
            rdNTLMCert.Visible = true;
            txtLoginName = xmlComponentLoader1.GetControlByName<TextBox>("textLoginName");
            txtLoginName.Visible = true;
            txtLoginPassword = xmlComponentLoader1.GetControlByName<TextBox>("textPassword");
            txtLoginPassword.Visible = true;
            txtLoginPassword.PasswordChar = '*';

            lblProxyKind = xmlComponentLoader1.GetControlByName<AlritecLBL>("labkind");
            lblProxyKind.Visible = true;

            lblProxyHost = xmlComponentLoader1.GetControlByName<AlritecLBL>("labProxyHost");
            lblProxyHost.Visible = true;

            lblProxyType = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblProxyType");
            lblProxyType.Visible = true;

            lblProxyPort = xmlComponentLoader1.GetControlByName<AlritecLBL>("labProxyPort");
            lblProxyPort.Visible = true;

            lblLoginName = xmlComponentLoader1.GetControlByName<AlritecLBL>("labLoginName");
            lblLoginName.Visible = true;

            lblLoginPassword = xmlComponentLoader1.GetControlByName<AlritecLBL>("labPassword");
            lblLoginPassword.Visible = true;

            // TextBoxDZDZ holds the per-region test web address read by ReadTestUrl and written
            // back on save.
            this.groupBoxDZDZ = xmlComponentLoader1.GetControlByName<System.Windows.Forms.GroupBox>("groupBoxDZDZ");
            this.groupBoxDZDZ.Visible = true;
            this.TextBoxDZDZ = xmlComponentLoader1.GetControlByName<System.Windows.Forms.TextBox>("TextBoxDZDZ");
        }

        /// <summary>
        /// 布局初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new Size(634, 391);
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.XMLPath = "../config/components/Alritec.Fwkp.Xtsz.Forms.ParaSetForm.xml";
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(634, 391);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(this.xmlComponentLoader1);
            this.Name = "ParaSetForm";
            this.Text = "系统设置";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed when set. Base Form disposal takes care of the child
            // controls, including the loader.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Blocks every close, including the Quit button, after Save and from the title bar, while
        /// IsPasswordSet returns false, and shows a message instead.
        /// </summary>
        private void ParaSetForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!IsPasswordSet())
            {
                MessageManager.ShowMsgBox("ZY_010001038");
                e.Cancel = true;
            }
        }

        #region 界面相关方法
        /// <summary>
        /// Single shared instance: GetInstance creates the form on first use and hands back the
        /// same object afterwards, so its fields keep state across showings.
        /// </summary>
        static ParaSetForm m_instance;
        /// <summary>
        /// 静态成员方法
        /// </summary>
        /// <returns></returns>
        internal static ParaSetForm GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new ParaSetForm();
            }
            return m_instance;
        }
        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ParaSetForm_Load(object sender, EventArgs e)
        {

            //在窗体加载时先设置标签页
            setTagPageIsVisible();

            // An empty, missing or NoCombine value selects PWSetRDO. Any other value, such as
            // Combine written by a save, selects DCSetRDO.
            string strbillversion = PropertyUtil.GetValue("Logical.Combine");
            if (strbillversion == null || strbillversion.Trim() == "" ||
                strbillversion.Trim() == "NoCombine")//合表
            {
                PWSetRDO.Checked = true;
            }
            else
            {
                DCSetRDO.Checked = true;
            }
            try
            {
                // When the upload XML cannot be read, the upload tab is selected so the user can
                // re-enter the settings. The password checks below may still switch tabs again.
                if (!GetDZDZInfo())
                {
                    tabControl1.SelectedTab = tabBankAccount;
                }
                // Control filling is skipped when info is null, leaving the fields empty.
                if (info != null)
                {
                    setInitializeControlDisplay();
                }
                // This reads the region code by Substring(0, 4). A region code shorter than four
                // characters throws, and the catch below reports it.
                ReadTestUrl();
                // setTagPageIsVisible uses this same condition, so rebuilding only happens when
                // the password tab's presence disagrees with it. Example: with the password set
                // and isInitialFormFlag false, the rebuild drops the password tab and base info is
                // selected.
                if (!m_bInitial || isInitialFormFlag)
                {
                    if (!tabControl1.TabPages.Contains(tpgVerifyCodeSet)) setTagPageIsVisible();
                    tabControl1.SelectedTab = tpgVerifyCodeSet;
                }
                else
                {
                    if (tabControl1.TabPages.Contains(tpgVerifyCodeSet)) setTagPageIsVisible();
                    tabControl1.SelectedTab = tpgBaseInfo;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("ZY_010001000", "ZY_010001003", new string[] { ex.Message });
            }
        }

        /// <summary>
        /// Looks up the test address in testwebaddr.ini under section TEST. It tries the first four
        /// characters of the region code and falls back to the first two. For example, region code
        /// ABCD12 tries key ABCD, then AB. When both are empty, UrlKey stays at the two-character
        /// key and the box is left blank.
        /// </summary>
        private void ReadTestUrl()
        {
            // The ini file lives in the folder named by the FDDataFilesPath property; the same
            // path is rebuilt in btnSave_Click when writing.
            string path = Path.Combine(PropertyUtil.GetValue("FDDataFilesPath"), "testwebaddr.ini");
            string testweb = IniFileUtil.ReadIniData("TEST", TaxCardInstance.RegionCode.Substring(0, 4), string.Empty, path);
            if (!string.IsNullOrEmpty(testweb))
            {
                UrlKey = TaxCardInstance.RegionCode.Substring(0, 4);
            }
            else
            {
                UrlKey = TaxCardInstance.RegionCode.Substring(0, 2);
                testweb = IniFileUtil.ReadIniData("TEST", TaxCardInstance.RegionCode.Substring(0, 2), string.Empty, path);
            }
            // Whichever key supplied the value is the one the save will overwrite.
            TextBoxDZDZ.Text = testweb;
        }


        /// <summary>
        /// 获取信息标志
        /// </summary>
        /// <returns></returns>
        private bool Check4UknowAddInfo()
        {
            // Checks the administrator setup in a fixed order. The name must be non-blank and, if
            // changed, renamed. A password must be given and must match. Then the data backup must
            // succeed, then the table cleanup. The method returns true only when every step
            // succeeds, and it shows a message for each failure.
            if (TXTyhzh.Text.ToString().Trim() != "")
            {
                // 保存原管理员名称
                String oldManagerName = managerName;
                // managerName takes the new name before the rename is attempted, so from here on it
                // holds the typed name whether or not the rename succeeds.
                managerName = TXTyhzh.Text.Trim().ToString();
                if (managerName != "")
                {
                    if (oldManagerName != managerName)
                    {
                        // The rename passes old then new name. Only after it succeeds are the
                        // manager name stored, the remembered password for the old name updated
                        // and the properties saved.
                        if (!UpdateManager(oldManagerName, managerName))
                        {
                            log.Error("修改用户信息失败");
                            MessageManager.ShowMsgBox("ZY_010001004");
                            return false;
                        }
                        else
                        {
                            bllEntity.SetManagerName(managerName);
                            UserLoginUtil.UpdateRemaindPasswrodByName(oldManagerName);
                            PropertyUtil.Save();  //保存登录人信息
                        }
                    }

                    // Password matching uses managerName, which at this point is the possibly renamed
                    // administrator.
                    if (TXTKoufeiLoginPwd.Text.Trim() != "")
                    {
                        if (!bllEntity.IsMatch(managerName, TXTKoufeiLoginPwd.Text.Trim()))
                        {
                            tabControl1.SelectedTab = tpgVerifyCodeSet;
                            TXTKoufeiLoginPwd.Focus();
                            MessageBoxHelper.Show("由于您修改了用户名，原口令已先清除，\r\n请重新输入正确的口令。",
                                "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                    }
                    else
                    {
                        tabControl1.SelectedTab = tpgVerifyCodeSet;
                        TXTKoufeiLoginPwd.Focus();
                        MessageBoxHelper.Show("请输入口令。",
                            "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                }
                else
                {
                    MessageManager.ShowMsgBox("ZY_010001005");
                    return false;
                }
            }
            else
            {
                tabControl1.SelectedTab = tpgVerifyCodeSet;
                TXTyhzh.Focus();
                MessageBoxHelper.Show("请输入管理员。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The backup runs before the cleanup, so the cleanup never runs unless DataBack
            // returned true.
            if (!bllEntity.DataBack())
            {
                MessageManager.ShowMsgBox("ZY_010001006");
                return false;
            }
            else
            {
                // deleteBlanceInvoice turns exceptions into false, so any cleanup failure reaches
                // this message.
                if (!deleteBlanceInvoice())
                {
                    MessageManager.ShowMsgBox("ZY_010001007");
                    return false;
                }
                else
                {
                    MessageManager.ShowMsgBox("ZY_010001008");
                    return true;
                }
            }
        }

        /// <summary>
        /// 保存密码菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnSave_Click(object sender, EventArgs e)
        {
           
            try
            {
                // Blank address and blank phone both bring back the base-info tab, rebuilding the
                // tab list first if it was removed, so the focused box is visible.
                if (TXTAddress.Text.Trim() == "")
                {
                    MessageManager.ShowMsgBox("ZY_010001010");
                    if (tabControl1.SelectedTab != tpgBaseInfo)
                    {
                        if (!tabControl1.TabPages.Contains(tpgBaseInfo)) setTagPageIsVisible();
                        tabControl1.SelectedTab = tpgBaseInfo;
                    }
                    this.TXTAddress.Focus();
                    return;
                }
                // The length limit is on the untrimmed text in characters, not bytes, so leading
                // and trailing spaces count.
                if (TXTAddress.Text.Length > 100)
                {
                    MessageManager.ShowMsgBox("LGI_00011");
                    this.TXTAddress.Focus();
                    return;
                }
                if (TXTTel.Text.Trim() == "")
                {
                    MessageManager.ShowMsgBox("ZY_010001011");
                    if (tabControl1.SelectedTab != tpgBaseInfo)
                    {
                        if (!tabControl1.TabPages.Contains(tpgBaseInfo)) setTagPageIsVisible();
                        tabControl1.SelectedTab = tpgBaseInfo;
                    }
                    this.TXTTel.Focus();
                    return;
                }
                // Bank account lines are split on CR and on Environment.NewLine, empty pieces are
                // dropped, and the rest are re-joined with Environment.NewLine and trimmed.
                // Example: "A\r\rB" splits into A and B and is stored as A, newline, B.
                string yhzh = "";//yhzh 银行账户
                string[] arryyh = RTXAddress.Text.Split(new string[] { "\r", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < arryyh.Length; i++)
                {
                    yhzh = yhzh + arryyh[i] + Environment.NewLine;
                }
                yhzh = yhzh.Trim();
                //
                if (info == null)
                {
                    MessageManager.ShowMsgBox("");
                    return;
                }
                //
                model.YYDZ = TXTAddress.Text;
                // The record is keyed by info.m_strSignCode. It is written first to the local tax
                // server and then to the tax card, and either failure stops the save.
                model.DHHM = TXTTel.Text;
                model.YHZH = yhzh;
                model.QYBH = info.m_strSignCode;             
                //
                if (!bll.UpdateSysTaxInfo(model))
                {
                    log.Error("更新本机税控服务器的企业信息失败！");
                    MessageManager.ShowMsgBox("ZY_010001012");
                    return;
                }
                //
                if (!bll.WriteTaxCardInfo())
                {
                    log.Error("更新金税卡的企业信息失败！");
                    MessageManager.ShowMsgBox("ZY_010001013");
                    return;
                }
                //
                if (tabControl1.SelectedTab == tpgDZDZSet)
                {
                    // The combine mode is only saved when the user is on that tab at save time.
                    // Otherwise Logical.Combine is left as it was.
                    if (DCSetRDO.Checked == true)
                    {
                        MessageManager.ShowMsgBox("ZY_010001014");
                        PropertyUtil.SetValue("Logical.Combine", "Combine");
                        PropertyUtil.Save();
                    }
                    else
                    {
                        MessageManager.ShowMsgBox("ZY_010001015");
                        PropertyUtil.SetValue("Logical.Combine", "NoCombine");
                        PropertyUtil.Save();
                    }
                }
                //这个菜单是单独保存的
                if (!SaveDZDZInfo())
                {
                    // Upload settings are validated only after the corporation info is written. A
                    // validation failure returns here with the address, phone and bank account
                    // already saved.
                    return;
                }
                //取出填写的信息
                saveDZDZInfo();
                //保存电子底账
                if (!Config.CreateDZDZXML(entity))
                {
                    // saveDZDZInfo only overwrites the server and proxy fields. Upload flags,
                    // interval, accumulate count and data size are written back exactly as
                    // GetDZDZInfo loaded them into entity.
                    log.Error("保存电子底账失败");
                    return;
                }
                // The test address is written under UrlKey only when bll.IsUrl accepts it. The
                // form closes only on that path; on a bad address it stays open with the earlier
                // settings already saved.
                string path = Path.Combine(PropertyUtil.GetValue("FDDataFilesPath"), "testwebaddr.ini");
                string weburl = TextBoxDZDZ.Text.Trim();
                if (bll.IsUrl(weburl))
                {
                    IniFileUtil.WriteIniData("TEST", UrlKey, weburl, path);
                    this.Close();
                }
                else
                {
                    MessageBoxHelper.Show("网址格式错误！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    TextBoxDZDZ.Focus();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is shown with its message. Steps completed
                // before it are not rolled back.
                MessageManager.ShowMsgBox("ZY_010001016", new string[] { ex.Message });
            }
        }
        /// <summary>
        /// 校验电子底账信息
        /// </summary>
        /// <returns></returns>
        private bool SaveDZDZInfo()
        {
            // Validation only, despite the name; saveDZDZInfo copies the values and the callers
            // write them. This check runs both before a save and before a connection test.
            if (txtWebAddress.Text.Trim() == "")
            {
                MessageManager.ShowMsgBox("ZY_010001017");
                if (tabControl1.SelectedTab != tabBankAccount) tabControl1.SelectedTab = tabBankAccount;
                txtWebAddress.Focus();
                return false;
            }
            else if (cbUseProxy.Checked && (txtProxyHost.Text.Trim() == "" || txtProxyPort.Text.Trim() == ""))
            {
                // With a proxy, both host and port must be non-blank. The port text is not checked
                // for being numeric here.
                MessageBoxHelper.Show("使用代理，请输入代理主机地址及端口。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            else if (cbNeedProxyCertify.Enabled && cbNeedProxyCertify.Checked && txtLoginName.Text.Trim() == "")
            {
                // Only the login name is required. A blank password passes, and the check is
                // skipped when the checkbox is disabled because the proxy is off.
                MessageBoxHelper.Show("需要身份验证，请输入登录名及密码。",
                    "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // All checks passed, so the caller may continue.
            return true;
        }
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnQuit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 得到会计账期范围
        /// </summary>
        /// <returns>会计账期范围</returns>
        private string getMineInvoiceDate()
        {
            return Config.GetAccountDate();
        }

        /// <summary>
        /// 设置会计账期范围
        /// </summary>
        /// <param name="strMineInvoiceDate">会计账期范围</param>
        /// <returns>设置是否成功</returns>
        private bool setMineInvoiceDate(string strMineInvoiceDate)
        {
            return Config.SetAccountDate(strMineInvoiceDate);
        }
        /// <summary>
        /// 判断口令是否设置
        /// </summary>
        /// <returns></returns>
        internal bool IsPasswordSet()
        {
            // Reads the passFirstSetPwd property. A missing or empty value, or one that trims to
            // exactly false, counts as not set; any other value counts as set. Example: False with
            // a capital letter returns true, because the comparison is case-sensitive.
            string tmpPassword = PropertyUtil.GetValue("passFirstSetPwd");
            if (string.IsNullOrEmpty(tmpPassword))
            {
                return false;
            }

            if (tmpPassword.Trim() == "false")
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 设置口令是否设置
        /// </summary>
        /// <param name="isSet"></param>
        /// <returns></returns>
        internal bool SetPasswordFlag(string isSet)
        {
            // Stores the given text as passFirstSetPwd and saves the properties. Returns false if
            // either step throws. IsPasswordSet later reads the value back.
            try
            {
                PropertyUtil.SetValue("passFirstSetPwd", isSet);
                PropertyUtil.Save();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 企业电话或地址是否为空
        /// </summary>
        /// <returns></returns>
        internal bool IsCorporationInfoEmpty()
        {
            // Reads a fresh record by sign code. It is empty when either the phone or the address
            // is null or empty. The lookup's own success result is not consulted.
            SysTaxInfoModel storedModel = new SysTaxInfoModel();
            bll.GetCorporationInfoFromDB(info.m_strSignCode, ref storedModel);
            if (string.IsNullOrEmpty(storedModel.DHHM))
            {
                return true;
            }
            else if (string.IsNullOrEmpty(storedModel.YYDZ))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 口令输入后校验，匹配时允许保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TXTKoufeiLoginPwd_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // When the current user is an administrator, every keystroke re-checks the typed
                // password against managerName, so Save is only enabled while it matches. For
                // non-administrators the button is left unchanged.
                if (bllEntity.IsAdmin())
                {
                    if (bllEntity.IsMatch(managerName, TXTKoufeiLoginPwd.Text.Trim()))
                    {
                        btnSave.Enabled = true;
                    }
                    else
                    {
                        btnSave.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageManager.ShowMsgBox("ZY_010001016", new string[] { ex.Message });
            }
        }

        /// <summary>
        /// 标签选择结果改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // On the password tab, Save follows the password match as in
            // TXTKoufeiLoginPwd_TextChanged. Every other tab turns Save back on.
            if (tabControl1.SelectedTab == tpgVerifyCodeSet)
            {
                try
                {
                    if (bllEntity.IsAdmin())
                    {
                        if (bllEntity.IsMatch(managerName, TXTKoufeiLoginPwd.Text.Trim()))
                        {
                            btnSave.Enabled = true;
                        }
                        else
                        {
                            btnSave.Enabled = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageManager.ShowMsgBox("ZY_010001016", new string[] { ex.Message });
                }
            }
            else
            {
                // This is why leaving the password tab re-enables saving even when the password
                // has not matched.
                btnSave.Enabled = true;
            }
        }
        /// <summary>
        /// 更新管理员
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        private bool UpdateManager(String oldName, String newName)
        {
            // Wraps the manager rename. An exception is logged and shown, and the method returns
            // false, so callers only see success or failure.
            try
            {
                return bllEntity.UpdateManager(oldName, newName);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("ZY_010001000", "ZY_010001003", new string[] { ex.Message });
            }
            return false;
        }
        /// <summary>
        /// 删除空白发票
        /// </summary>
        /// <returns></returns>
        private bool deleteBlanceInvoice()
        {
            // Returns CleanTable's result. Exceptions go to ExceptionHandler and give false.
            bool b_del=false;
            try
            {
                b_del= bllEntity.CleanTable();
                return b_del;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
            }
            return false;
        }
        /// <summary>
        /// 从底账XML中获取电子底账信息
        /// </summary>
        /// <returns></returns>
        private bool GetDZDZInfo()
        {
            try
            {
                // entity is passed by ref, so the loader may replace the whole object. The form's
                // later save reuses whatever object comes back.
                if (!Config.GetDZDZInfoFromXML(ref entity))
                {
                    log.Error("从底账XML中获取电子底账信息失败!");
                    return false;
                }
                if (entity != null)
                {
                    txtWebAddress.Text = entity.AcceptWebServer;
                    cbUseProxy.Checked = entity.IsUseProxy;
                    // Proxy type HTTP maps to HTTP and SOCKS to Socket, and auth type BASIC to Basic and
                    // NTLM to NTLM, as the wizard stores them. Any other code leaves both unchecked.
                    rbHttp.Checked = entity.ProxyType == "HTTP";
                    rbSocket.Checked = entity.ProxyType == "SOCKS";
                    txtProxyHost.Text = entity.ProxyHost;
                    txtProxyPort.Text = entity.ProxyPort;
                    cbNeedProxyCertify.Checked = entity.IsAuthConfirm;
                    rbBasicCert.Checked = entity.ProxyAuthType == "BASIC";
                    rdNTLMCert.Checked = entity.ProxyAuthType == "NTLM";
                    txtLoginName.Text = entity.ProxyAuthUser;
                    txtLoginPassword.Text = entity.ProxyAuthPassword;
                    // The handlers are called directly because setting Checked to its current
                    // value raises no event. Calling cbUseProxy first and the enabled handler
                    // second leaves the credential fields matching both checkboxes. This also
                    // corrects anything cbNeedProxyCertify_CheckedChanged did while the checkbox
                    // was disabled.
                    EventArgs ea = new EventArgs();
                    cbUseProxy_CheckedChanged(cbUseProxy, ea);
                    cbNeedProxyCertify_EnabledChanged(cbNeedProxyCertify, ea);
                    // With immediate upload on, only the immediate-upload label is active. With it
                    // off, the interval and accumulate labels are active instead.
                    if (entity.UploadNowFlag)
                    {
                        lblUploadNow.Enabled = true;
                        lblAccumulateNmu.Enabled = false;
                        lblIntervalTime.Enabled = false;
                        lblAccumulate.Enabled = false;
                        lblIntervalMinutes.Enabled = false;
                    }
                    else
                    {
                        lblUploadNow.Enabled = false;
                        lblAccumulateNmu.Enabled = true;
                        lblIntervalTime.Enabled = true;
                        lblAccumulate.Enabled = true;
                        lblIntervalMinutes.Enabled = true;
                    }
                    // Each label is a yes-or-no prefix, 是 or 否, followed by its caption.
                    lblUploadNow.Text = entity.UploadNowFlag ? "是" : "否";
                    lblUploadNow.Text += "发票开具后立即上传";
                    lblAccumulateNmu.Text = entity.IntervalFlag ? "是" : "否";
                    lblAccumulateNmu.Text += "发票累积?张后上传";
                    // Zero or negative interval and accumulate values show as blank boxes.
                    textBoxTime.Text = entity.IntervalTime > 0 ? entity.IntervalTime.ToString() : "";
                    lblAccumulate.Text = entity.AccumulateFlag ? "是" : "否";
                    lblAccumulate.Text += "未上传发票累积?张后锁定:";
                    txtAccumulateNum.Text = entity.AccumulateNum > 0 ? entity.AccumulateNum.ToString() : "";
                    lblDateSize.Text = "否";
                    // The data-size label always starts with 否 and appends the configured size,
                    // for example a DataSize of 2 shows as 2GB.
                    lblDateSize.Text += "电子底账文件容量大于?GB后锁定:" + entity.DataSize.ToString() + "GB";
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
                log.Error("从底账XML中获取电子底账信息失败!");
                return false;
            }
        }
        /// <summary>
        /// 设置初始时显示信息
        /// </summary>
        private void setInitializeControlDisplay()
        {
            try
            {
                // managerName is filled by ref with the current login name. It is the identity used by
                // every later password match.
                bllEntity.GetLoginName(ref managerName);/// 获取当前登录用户
                TXTyhzh.Text = managerName; //初始化系统管理员名称
                TXTKoufeiLoginPwd.Text = "";
                //
                String strMineInvoiceDate = getMineInvoiceDate();
                // When no account period is stored, the tax card's effective date is saved as the
                // period. The local variable stays empty, so the display falls through to the
                // card-date branch below.
                if (string.IsNullOrEmpty(strMineInvoiceDate))
                {
                    // A failed write stops the rest of the method, leaving company fields and
                    // codes unfilled.
                    bool isSuccess = setMineInvoiceDate(TaxCardInstance.CardEffectDate);
                    if (!isSuccess)
                    {
                        log.Error("初始化会计账期范围失败");
                        MessageManager.ShowMsgBox("ZY_010001039");
                        return;
                    }
                }
                // A stored period of at least six characters is split into its first four
                // characters and the rest. Example: a six-character value shows four characters as
                // the year and two in the second box.
                if (!string.IsNullOrEmpty(strMineInvoiceDate) && strMineInvoiceDate.Length >= 6)
                {
                    txtVerifyCusrYear.Text = strMineInvoiceDate.Substring(0, 4);
                    txtVerifyCusrDate.Text = strMineInvoiceDate.Substring(4);
                }
                else
                {
                    // The effective date must be at least six characters here, or Substring throws
                    // and the catch shows the message.
                    txtVerifyCusrYear.Text = TaxCardInstance.CardEffectDate.Substring(0, 4);
                    txtVerifyCusrDate.Text = TaxCardInstance.CardEffectDate.Substring(4, 2);
                }
                //
                labQYMC.Text = info.m_strCorpName;//企业全称                
                // These values from info are provisional. A matching database record below
                // overwrites the address, phone and bank account.
                TXTAddress.Text = info.m_strAddress;//企业地址
                TXTTel.Text = info.m_strTelephone;// 电话
                RTXAddress.Text = info.m_strBankAccount;//银行账户
                labCORPCODE.Text = info.m_strSignCode;

                //
                String[] Codes =  TaxCardInstance.SQInfo.ZGJGDMMC.Split(',');

                // ZGJGDMMC must contain at least one comma. Otherwise Codes[1] throws and
                // everything after it, including the database lookup, is skipped.
                labDSWJGDMMC.Text = Codes[0];
                labDSDLJGDM.Text = Codes[1];
                // For DKHB the four labels showing the two codes and their captions are hidden.
                if (TaxCardInstance.SQInfo.DHYBZ=="DKHB")
                {
                    labUser.Visible = false;
                    labDSWJGDMMC.Visible = false;
                    label23.Visible = false;
                    labDSDLJGDM.Visible = false;
                }

                /////
                if (bll.GetCorporationInfoFromDB(TaxCardInstance.TaxCode, ref model) ||
                   bll.GetCorporationInfoFromDB(info.m_strCorpCode, ref model) ||
                   bll.GetCorporationInfoFromDB(info.m_strSignCode, ref model))
                {
                    // Lookups try the tax code, then the corporation code, then the sign code, and
                    // stop at the first that finds a record. The shared model field then keeps
                    // that record for btnSave_Click to update.
                    TXTAddress.Text = model.YYDZ;
                    TXTTel.Text = model.DHHM;
                    RTXAddress.Text = model.YHZH;
                }
                else
                {
                    // No record under any key, so one is created from info and model receives the
                    // new record by ref.
                    bll.AddSysTaxInfo(info, ref model);
                }
            }
            catch (Exception ex)
            {
                MessageManager.ShowMsgBox("ZY_010001016", new string[] { ex.Message });
            }
        }
        /// <summary>
        /// 保存电子底账对象
        /// </summary>
        private void saveDZDZInfo()
        {
            // Copies only the server and proxy fields into entity, leaving its other fields as
            // loaded. Only the server address is trimmed; host, port and credentials are stored as
            // typed.
            entity.AcceptWebServer = txtWebAddress.Text.Trim();
            entity.IsUseProxy = cbUseProxy.Checked;
            // Anything other than HTTP, including no selection, is stored as SOCKS, and anything
            // other than Basic is stored as NTLM.
            entity.ProxyType = rbHttp.Checked ? "HTTP" : "SOCKS";
            entity.ProxyHost = txtProxyHost.Text;
            entity.ProxyPort = txtProxyPort.Text;
            entity.IsAuthConfirm = cbNeedProxyCertify.Checked;
            entity.ProxyAuthType = rbBasicCert.Checked ? "BASIC" : "NTLM";
            entity.ProxyAuthUser = txtLoginName.Text;
            entity.ProxyAuthPassword = txtLoginPassword.Text;
        }

        /// <summary>
        /// 个性设置面菜单
        /// </summary>
        private void setTagPageIsVisible()
        {
            // Clears and re-adds the tabs in a fixed order. The password tab comes first and only
            // while the password is unset or this is the first initialization; in that case Save
            // starts disabled until the password matches.
            tabControl1.TabPages.Clear();
            if (!m_bInitial || isInitialFormFlag)
            {
                tabControl1.TabPages.Add(this.tpgVerifyCodeSet);
                tabControl1.SelectedTab = tpgVerifyCodeSet;
                btnSave.Enabled = false;
            }
            else
            {
                btnSave.Enabled = true;
            }
            // Base info and the mode tab are always present, and the machine tab is always last.
            tabControl1.TabPages.Add(tpgBaseInfo);
            tabControl1.TabPages.Add(tpgDZDZSet);
            // The upload and proxy tab is left out when QYLX.ISTDQY is true.
            if (!TaxCardInstance.QYLX.ISTDQY)
            {
                tabControl1.TabPages.Add(tabBankAccount);
            }
            tabControl1.TabPages.Add(tabMechineSet);
        }

        /// <summary>
        /// Tests the connection with the values as currently typed, not the saved ones. It runs the
        /// same validation as a save, then passes a parameter dictionary to
        /// HttpsSender.TestConnect.
        /// </summary>
        private void btnTestNet_Click(object sender, EventArgs e)
        {

            if (!SaveDZDZInfo())
            {
                return;
            }
            string reason = string.Empty;
            string url = txtWebAddress.Text.Trim();
            // All seven keys are always present. Proxy and auth values are empty strings when
            // those options are off, so the sender always receives the full key set.
            Dictionary<string, object> sendParam = new Dictionary<string, object>();
            sendParam.Add("AcceptWebServer", url);
            if (cbUseProxy.Checked)
            {
                sendParam.Add("ProxyType", rbHttp.Checked ? "HTTP" : "SOCKS");
                sendParam.Add("ProxyHost", txtProxyHost.Text.Trim());
                sendParam.Add("ProxyPort", txtProxyPort.Text.Trim());
            }
            else
            {
                sendParam.Add("ProxyType", "");
                sendParam.Add("ProxyHost", "");
                sendParam.Add("ProxyPort", "");
            }

            // Credentials are sent only when the auth checkbox is both enabled and checked,
            // matching the rule in SaveDZDZInfo.
            if (cbNeedProxyCertify.Enabled && cbNeedProxyCertify.Checked)
            {
                sendParam.Add("ProxyAuthType", rbBasicCert.Checked ? "BASIC" : "NTLM");
                sendParam.Add("ProxyAuthUser", txtLoginName.Text.Trim());
                sendParam.Add("ProxyAuthPassword", txtLoginPassword.Text.Trim());
            }
            else
            {
                sendParam.Add("ProxyAuthType", "");
                sendParam.Add("ProxyAuthUser", "");
                sendParam.Add("ProxyAuthPassword", "");
            }

            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    MessageBoxHelper.Show("请输入网址!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // A return of 0 means success. Any other code is logged and shown together with
                // the reason filled in by ref.
                int iret = HttpsSender.TestConnect(sendParam, ref reason);
                if (0 == iret)
                {
                    MessageBoxHelper.Show("网络连接测试成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    log.Error(reason);
                    MessageBoxHelper.Show("网络连接测试失败！ret=" +
                        iret.ToString() + ",reason:" + reason, "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the test are logged and shown to the user.
                log.Error(ex.Message);
                MessageBoxHelper.Show("网络连接测试失败！reason:" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (Char.IsControl(e.KeyChar))
            {
            }
        }

        /// <summary>
        /// 账户信息输入框内容文字改变
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">参数</param>
        void TXTyhzh_TextChanged(object sender, EventArgs e)
        {
            // A blank name is left as is. Otherwise the text goes through StringUtils.GetSubString
            // with a limit of 8.
            if (this.TXTyhzh.Text.Trim() == "") return;
            int tmpInt = this.TXTyhzh.SelectionStart;
            // Assigning Text moves the caret, so the saved SelectionStart is put back to keep
            // typing at the same spot.
            this.TXTyhzh.Text = 
                StringUtils.GetSubString(this.TXTyhzh.Text, 8);
            this.TXTyhzh.SelectionStart = tmpInt;
        }
        /// <summary>
        /// 文本框长度验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RTXAddress_TextChanged(object sender, EventArgs e)
        {
            // strs starts as a copy of the lines, and only lines whose ToolUtil.GetBytes length
            // exceeds 100 are replaced. The zero-based indices of cut lines are collected for the
            // message.
            String[] strs = this.RTXAddress.Lines;
            int iRowsPos = RTXAddress.SelectionStart;
            String strMsg = string.Empty;
            bool isLengthError = false;
            List<int> lis = new List<int>();
            for (int i = 0; i < RTXAddress.Lines.Length; i++)
            {
                byte[] dec = ToolUtil.GetBytes(RTXAddress.Lines[i]);
                int nMsgLength = dec.Length;
                if (nMsgLength > 100)
                {
                    lis.Add(i);
                    isLengthError = true;
                    // Overlong lines are cut with StringUtils.GetSubString at 100, the same limit
                    // the message states.
                    strs[i] = StringUtils.GetSubString(RTXAddress.Lines[i], 100);
                }
            }
            // Lines is reassigned on every change, even when nothing was cut.
            RTXAddress.Lines = strs;
            // After a cut the caret goes back one position from where it was; otherwise it returns
            // to the same position.
            if (isLengthError) RTXAddress.SelectionStart = iRowsPos > 0 ? iRowsPos - 1 : 0;
            else RTXAddress.SelectionStart = iRowsPos;
            if (lis.Count == 1)
            {
                MessageBoxHelper.Show("账户资料输入框中第1行的数据长度超出范围，(范围：0-25个汉字或0-100个数字字母，\r\n汉字、标点、空格等非数字字母字符按两个字符计)，部分资料被自动截掉，请修改！",
                    "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (lis.Count > 1)
            {
                // Builds the list of one-based line numbers. Example: lines at indices 1 and 3
                // give 第2，第4， and the trailing separator is dropped before the message text is
                // appended.
                foreach (int i in lis)
                {
                    int j = i;
                    strMsg = strMsg + "第" + (j + 1).ToString() + "，";
                }
                MessageBoxHelper.Show(strMsg.Substring(0, strMsg.Length - 1) + "行的数据长度超出范围，(范围：0-25个汉字或0-100个数字字母，\r\n汉字、标点、空格等非数字字母字符按两个字符计)，部分资料被自动截掉，请修改！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// 企业地址输入框内容文字改变，控制长度
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">参数</param>
        void TXTAddress_TextChanged(object sender, EventArgs e)
        {
            int tmpInt = this.TXTAddress.SelectionStart;
            // Address text is passed through StringUtils.GetSubString with a limit of 100, and the
            // caret is restored afterwards.
            this.TXTAddress.Text = StringUtils.GetSubString(this.TXTAddress.Text, 100);
            this.TXTAddress.SelectionStart = tmpInt;
        }
        /// <summary>
        /// 企业电话输入框内容文字改变，控制长度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TXTTel_TextChanged(object sender, EventArgs e)
        {
            // Phone text is limited the same way as the address, to 100 through
            // StringUtils.GetSubString.
            int tmpInt = this.TXTTel.SelectionStart;
            this.TXTTel.Text = StringUtils.GetSubString(this.TXTTel.Text, 100);
            this.TXTTel.SelectionStart = tmpInt;
        }
        /// <summary>
        /// 是否使用代理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cbUseProxy_CheckedChanged(object sender, EventArgs e)
        {
            // Besides the proxy fields, this sets cbNeedProxyCertify.Enabled. When that value
            // actually changes, cbNeedProxyCertify_EnabledChanged runs and resets the auth labels
            // and fields from the auth checkbox. The three auth labels set here can therefore be
            // overridden by that handler.
            CheckBox cbDynObj = sender as CheckBox;          
            //
            if (!cbDynObj.Checked)
            {
                lblProxyKind.Enabled = false;
                lblProxyHost.Enabled = false;
                lblProxyType.Enabled = false;
                lblProxyPort.Enabled = false;
                lblLoginName.Enabled = false;
                lblLoginPassword.Enabled = false;
                //
                rbHttp.Enabled = false;
                rbSocket.Enabled = false;
                //
                txtProxyHost.Enabled = false;
                txtProxyPort.Enabled = false;
                //
                cbNeedProxyCertify.Enabled = false;
            }
            else
            {
                lblProxyKind.Enabled = true;
                lblProxyHost.Enabled = true;
                lblProxyType.Enabled = true;
                lblProxyPort.Enabled = true;
                lblLoginName.Enabled = true;
                lblLoginPassword.Enabled = true;
                //
                rbHttp.Enabled = true;
                rbSocket.Enabled = true;
                //
                txtProxyHost.Enabled = true;
                txtProxyPort.Enabled = true;
                //
                cbNeedProxyCertify.Enabled = true;
            }
        }
        /// <summary>
        /// 是否身份验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbNeedProxyCertify_CheckedChanged(object sender, EventArgs e)
        {
            // Turns the credential fields on or off from the checkbox alone, even while it is
            // disabled. cbNeedProxyCertify_EnabledChanged applies the proxy-off state.
            CheckBox cbDynObj = sender as CheckBox;

            if (!cbDynObj.Checked)
            {
                lblProxyType.Enabled = false;
                lblLoginName.Enabled = false;
                lblLoginPassword.Enabled = false;
                //
                rbBasicCert.Enabled = false;
                rdNTLMCert.Enabled = false;
                //
                txtLoginName.Enabled = false;
                txtLoginPassword.Enabled = false;
            }
            else
            {
                lblProxyType.Enabled = true;
                lblLoginName.Enabled = true;
                lblLoginPassword.Enabled = true;
                //
                rbBasicCert.Enabled = true;
                rdNTLMCert.Enabled = true;
                //
                txtLoginName.Enabled = true;
                txtLoginPassword.Enabled = true;
            }
        }
        /// <summary>
        /// 身份验证可用状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbNeedProxyCertify_EnabledChanged(object sender, EventArgs e)
        {
            // Credential fields end up enabled only when the auth checkbox is both enabled and
            // checked. The first two branches both disable them.
            CheckBox cbDynObj = sender as CheckBox;

            if (!cbDynObj.Enabled)
            {
                lblProxyType.Enabled = false;
                lblLoginName.Enabled = false;
                lblLoginPassword.Enabled = false;
                //
                rbBasicCert.Enabled = false;
                rdNTLMCert.Enabled = false;
                //
                txtLoginName.Enabled = false;
                txtLoginPassword.Enabled = false;
            }
            else if (cbDynObj.Enabled && (!cbDynObj.Checked))
            {
                lblProxyType.Enabled = false;
                lblLoginName.Enabled = false;
                lblLoginPassword.Enabled = false;
                //
                rbBasicCert.Enabled = false;
                rdNTLMCert.Enabled = false;
                //
                txtLoginName.Enabled = false;
                txtLoginPassword.Enabled = false;
            }
            else if (cbDynObj.Enabled && cbDynObj.Checked)
            {
                // Enabled and checked: labels, auth type and credential boxes all become editable.
                lblProxyType.Enabled = true;
                lblLoginName.Enabled = true;
                lblLoginPassword.Enabled = true;
                //
                rbBasicCert.Enabled = true;
                rdNTLMCert.Enabled = true;
                //
                txtLoginName.Enabled = true;
                txtLoginPassword.Enabled = true;
            }
        }

        #endregion
    }
}
