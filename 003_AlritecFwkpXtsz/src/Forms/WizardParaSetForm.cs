/*
 * Runs a tabbed setup wizard whose controls are built from an XML layout and fetched by name; the
 * Next and Up buttons move between pages because the tab strip is kept out of view. On load it
 * fills the pages from the corporation record, the stored account date and the network
 * configuration, and each page checks its own inputs before Next moves on. One test recurs
 * throughout: ReadReInit false or IfCorpInfoIsEmpty true means first-run mode, which adds a
 * confirm-password field, rejects the name "admin", hides Cancel and stops the form from closing.
 * Completing saves the administrator, runs DataBack and CleanTable, sets the QYSDZP flag, writes
 * the account date, the taxpayer record and the device info, then the network XML, and closes only
 * if each step succeeds. The fields CorpInfoM, webInfoM and m_pcorpinfo carry data from loading to
 * saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Fwkp.Xtsz.BLL;
using Alritec.Fwkp.Xtsz.Model;
using Alritec.Fwkp.Xtsz.Common;
using Alritec.Fwkp.Xtsz.Properties;
using Microsoft.Win32;
using log4net;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Fwkp.Xtsz.Forms
{
    /// <summary>
    /// Holds the wizard's controls and the data models it loads and saves; every control field is
    /// reassigned in InitializeUI from the XML loader.
    /// </summary>
    public class WizardParaSetForm : BaseForm
    {
        private IContainer components = null;
        private XmlComponentLoader xmlComponentLoader1;
        /// <summary>
        /// The new instances given to this and the other control fields are placeholders:
        /// InitializeUI replaces them with the controls the XML loader builds, so event handlers
        /// must be attached after that lookup and never to these initial objects.
        /// </summary>
        private TabControlPwSkin wizardTabCtrl = new TabControlPwSkin();
        private AlritecSPL SPL_tax = new AlritecSPL();
        private AlritecSPL SPL_config = new AlritecSPL();
        private ButtonPw btnComplete = new ButtonPw();
        private ButtonPw btnCancel = new ButtonPw();
        private TabPage tpTaxInfo = new TabPage();
        private TabPage tpAccountDate = new TabPage();
        private TabPage tpOpPwd = new TabPage();
        private TabPage tpWelcome = new TabPage();
        private TabPage tpFinish = new TabPage();
        private AlritecRDO D_n_rdbnext = new AlritecRDO();
        private AlritecRDO D_t_rdbtnext = new AlritecRDO();
        private AlritecRTX D_n_rtbmulword = new AlritecRTX();
        private AlritecTXT D_n_txtaddress = new AlritecTXT();
        private AlritecTXT D_n_txtphone = new AlritecTXT();
        private AlritecTXT D_n_txtloginname = new AlritecTXT();
        private AlritecTXT D_n_txtsetpwd = new AlritecTXT();
        private AlritecTXT D_n_txtcfmpwd = new AlritecTXT();
        private AlritecTXT D_n_txtsetyear = new AlritecTXT();
        private AlritecTXT D_n_txtsetmouth = new AlritecTXT();
        private AlritecLBL D_n_lblcmpname = new AlritecLBL();
        private AlritecLBL D_n_lblsignnumber = new AlritecLBL();
        private AlritecLBL D_n_lblgovorgtitle = new AlritecLBL();
        private AlritecLBL D_n_lblgovorg = new AlritecLBL();
        private AlritecLBL D_n_lblgovprojtitle = new AlritecLBL();
        private AlritecLBL D_n_lblgovproj = new AlritecLBL();
        private AlritecLBL D_n_lblsetyear = new AlritecLBL();
        private AlritecLBL D_n_lblsetmouth = new AlritecLBL();
        private AlritecLBL D_n_lblloginname = new AlritecLBL();
        private AlritecLBL D_n_lbloppwd = new AlritecLBL();
        private TabPage tpSetNet;
        private AlritecLBL D_n_lblupPolicy;
        private AlritecTXT D_n_txtweb;
        private AlritecLBL D_n_lblweb;
        private GroupBox gpbUploadPolicy;
        private AlritecLBL D_n_lblaccumulateUpPolicy;
        private AlritecLBL D_n_lblintervalupPolicy;
        private AlritecLBL D_n_lblsz;
        private AlritecLBL D_n_lblaccumulateUpPolicyTicket;
        private AlritecTXT D_n_txtaccumulateUpPolicyTicket;
        private AlritecLBL D_n_lblIntervalUpPolicyMinute;
        private AlritecTXT D_n_txtIntervalUpPolicyMinute;
        private PictureBox picWelcome;
        private Label label_step5;
        private Label label_step4;
        private Label label_step3;
        private Label label_step2;
        private Label label_step1;
        private ButtonPw btnUp = new ButtonPw();
        private ButtonPw btnNext = new ButtonPw();
        private AlritecLBL D_n_lblexlpwd;
        private Label label_pwdTitle;
        private Label label_pwdHint;
        private Label label_title;
        private ButtonPw btnTestConnect = new ButtonPw();
        private CheckBox checkUseProxy;
        private RadioButton roundHttp;
        private RadioButton roundSocket;
        private TextBox textProxyHost;
        private TextBox textProxyPort;
        private CheckBox checkAuthConfirm;
        private RadioButton roundHTTPS;
        private RadioButton roundCustom;
        private TextBox textAuthUser;
        private TextBox textAuthPassword;
        private AlritecLBL lblAuthType;
        private AlritecLBL lblAuthUser;
        private AlritecLBL lblAuthPwd;
        private AlritecLBL lblProxyType;
        private AlritecLBL lblProxyHost;
        private AlritecLBL lblProxyPort;
        private GroupBox gpbAuthentication;
        private TreeNode treeNodeFPJKSB = new TreeNode();
        private TreeNode treeNodeFPJKPZ = new TreeNode();
        /// <summary>
        /// Business layer used both to read the corporation record (GetCorporationInfo,
        /// GetCorporationInfoFromDB) and to write it back (AddSysTaxInfo, UpdateSysTaxInfo,
        /// WriteTaxCardInfo).
        /// </summary>
        private ParaSetBLL m_Api = new ParaSetBLL();
        /// <summary>
        /// Taxpayer record shared by InitCorpInfo, which fills it from the database or through
        /// AddSysTaxInfo, and btnComplete_Click, which overwrites address, phone, bank account and
        /// QYBH before calling UpdateSysTaxInfo; any other fields reach the update as they were
        /// loaded.
        /// </summary>
        private SysTaxInfoModel CorpInfoM = new SysTaxInfoModel();
        /// <summary>
        /// Network configuration read by InitNetInfo, changed by SaveNetInfo and written by
        /// Config.CreateDZDZXML; the upload-policy values are displayed and passed through without
        /// being edited here.
        /// </summary>
        private DZDZInfoModel webInfoM = new DZDZInfoModel();
        /// <summary>
        /// Corporation info read in the constructor; if that read throws, this is set to null, and
        /// otherwise its m_strSignCode is the key IfCorpInfoIsEmpty looks up.
        /// </summary>
        private CorporationInfo m_pcorpinfo = new CorporationInfo();
        private ILog log = LogUtil.GetLogger<WizardParaSetForm>();
        private TaxEntityBLL taxEntityBLL = new TaxEntityBLL();
        /// <summary>
        /// Filled from taxEntityBLL.GetLoginName in InitCorpInfo for display, then overwritten in
        /// SaveAdmin with the trimmed text of the login-name box.
        /// </summary>
        private string loginName = "";
        /// <summary>
        /// Set by the constructor from ReadReInit and later by btnComplete_Click from the result of
        /// SaveAdmin.
        /// </summary>
        public bool m_bInitial;
        private bool m_IsInitialFormFlag = true;
        public bool IsInitialFormFlag
        {
            get { return m_IsInitialFormFlag; }
            set { m_IsInitialFormFlag = value; }
        }

        /// <summary>
        /// Builds the UI first so the controls exist, then loads the corporation info and the
        /// initialised flag; the pages themselves are filled later, in the Load handler.
        /// </summary>
        public WizardParaSetForm()
        {
            InitializeUI();
            try
            {
                // Any exception from these two calls is logged and shown, setting m_pcorpinfo to
                // null and leaving m_bInitial false.
                m_pcorpinfo = m_Api.GetCorporationInfo();
                m_bInitial = ReadReInit();
            }
            catch (Exception ex)
            {
                m_pcorpinfo = null;
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("INP-253101", "提示", new string[] { ex.Message });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a single XmlComponentLoader that fills the form; its XMLPath is relative, so the
        /// layout file is resolved from the working directory, and this must run before any
        /// GetControlByName call.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager disKey = new ComponentResourceManager(typeof(WizardParaSetForm));
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new Size(634, 391);
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.XMLPath = "SkpFile\\XtszEle\\WizardParaSetForm.xml";
            base.AutoScaleDimensions = new SizeF(6F, 12F);
            base.ClientSize = new Size(634, 391);
            base.Controls.Add(this.xmlComponentLoader1);
            base.Icon = (Icon)disKey.GetObject("$this.Icon");
            base.Name = "WizardParaSetForm";
            this.Text = "设备初始化";
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Fetches each control from the XML layout by name, sets its display properties and
        /// attaches handlers; the handlers for Load and FormClosing are attached here rather than
        /// in InitializeComponent.
        /// </summary>
        private void InitializeUI()
        {
            InitializeComponent();

            // 设置弹出窗体显示内容；
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Load += new EventHandler(WizardParaSetForm_Load);
            this.FormClosing += new FormClosingEventHandler(WizardParaSetForm_FormClosing);

            // The string passed to GetControlByName must match the name in the XML file, not the
            // field name; several lookups below use names unlike their fields, such as
            // "D_TXT_SetPwd" for the login-name box.
            this.wizardTabCtrl = this.xmlComponentLoader1.GetControlByName<TabControlPwSkin>("TabCtrl_SetPara");

            this.wizardTabCtrl.BringToFront();
            this.wizardTabCtrl.Alignment = TabAlignment.Left;
            this.wizardTabCtrl.DrawMode = TabDrawMode.OwnerDrawFixed;
            this.wizardTabCtrl.ItemSize = new Size(30, 130);
            // With left alignment and ItemSize (30, 130), each tab header is 130 pixels wide;
            // shifting the control to x = -134 pushes that header strip out of view, so pages are
            // changed only through the Next and Up buttons.
            this.wizardTabCtrl.Location = new Point(-134, -5);
            this.wizardTabCtrl.SizeMode = TabSizeMode.Fixed;
            this.wizardTabCtrl.SelectedIndexChanged += new EventHandler(wizardTabCtrl_SelectedIndexChanged);

            this.SPL_tax = this.xmlComponentLoader1.GetControlByName<AlritecSPL>("SPL_Tax");
            this.SPL_tax.IsSplitterFixed = true;
            this.SPL_tax.Panel1.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.SPL_config = this.xmlComponentLoader1.GetControlByName<AlritecSPL>("SPL_Config");
            this.SPL_config.IsSplitterFixed = true;
            this.SPL_config.Panel2Collapsed = true;

            //.........图片界面按钮........//
            this.picWelcome = this.xmlComponentLoader1.GetControlByName<PictureBox>("PIC_Welcome");
            this.picWelcome.SizeMode = PictureBoxSizeMode.AutoSize;

            this.label_step2 = this.xmlComponentLoader1.GetControlByName<Label>("LAB_Step2");
            this.label_step3 = this.xmlComponentLoader1.GetControlByName<Label>("LAB_Step3");
            this.label_step4 = this.xmlComponentLoader1.GetControlByName<Label>("LAB_Step4");
            this.label_step5 = this.xmlComponentLoader1.GetControlByName<Label>("LAB_Step5");
            this.label_step1 = this.xmlComponentLoader1.GetControlByName<Label>("LAB_Step1");

            //完成
            this.btnComplete = this.xmlComponentLoader1.GetControlByName<ButtonPw>("BtnNext_Complete");
            this.btnComplete.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnComplete.Visible = true;
            this.btnComplete.Click += new EventHandler(btnComplete_Click);
            //取消
            this.btnCancel = this.xmlComponentLoader1.GetControlByName<ButtonPw>("BtnCancel");
            this.btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCancel.Visible = true;
            this.btnCancel.Click += new EventHandler(btnCancel_Click);
            //上一步
            this.btnUp = this.xmlComponentLoader1.GetControlByName<ButtonPw>("BtnUp_Next");
            this.btnUp.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnUp.Visible = true;
            this.btnUp.Click += new EventHandler(btnUp_Click);
            //下一步
            this.btnNext = this.xmlComponentLoader1.GetControlByName<ButtonPw>("BtnNext");
            this.btnNext.ImageAlign = ContentAlignment.MiddleRight;
            this.btnNext.Visible = true;
            this.btnNext.Click += new EventHandler(btnNext_Click);

            this.tpWelcome = this.xmlComponentLoader1.GetControlByName<TabPage>("TP_Welcome");
            this.tpWelcome.BackColor = Color.White;
            this.tpTaxInfo = this.xmlComponentLoader1.GetControlByName<TabPage>("TP_TaxWarn");
            this.tpTaxInfo.BackColor = Color.White;
            this.tpAccountDate = this.xmlComponentLoader1.GetControlByName<TabPage>("TP_AccountDate");
            this.tpAccountDate.BackColor = Color.White;
            this.tpOpPwd = this.xmlComponentLoader1.GetControlByName<TabPage>("TP_OpPwd");
            this.tpOpPwd.BackColor = Color.White;
            this.tpFinish = this.xmlComponentLoader1.GetControlByName<TabPage>("TP_Equipment");
            this.tpFinish.BackColor = Color.White;

            this.D_n_rdbnext = this.xmlComponentLoader1.GetControlByName<AlritecRDO>("D_RDB_Next");
            this.D_n_rdbnext.Visible = true;
            this.D_n_rdbnext.Checked = true;
            this.D_t_rdbtnext = this.xmlComponentLoader1.GetControlByName<AlritecRDO>("D_RDB_After");
            this.D_t_rdbtnext.Visible = true;
            this.D_n_rtbmulword = this.xmlComponentLoader1.GetControlByName<AlritecRTX>("D_RTB_MulWord");
            this.D_n_rtbmulword.Multiline = true;
            this.D_n_rtbmulword.TextChanged += new EventHandler(D_n_rtbmulword_TextChanged);
            // Address and phone are fetched as "D_TXT_OneNumber" and "D_TXT_MulNumber"; each gets
            // a TextChanged handler that trims its text to 100 through StringUtils.GetSubString.
            this.D_n_txtaddress = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_OneNumber");
            this.D_n_txtaddress.TextChanged += new EventHandler(D_n_txtaddress_TextChanged);
            this.D_n_txtphone = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_MulNumber");
            this.D_n_txtphone.TextChanged += new EventHandler(D_n_txtphone_TextChanged);
            this.D_n_txtloginname = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_SetPwd");
            this.D_n_txtloginname.KeyPress += new KeyPressEventHandler(D_n_txtloginname_KeyPress);
            this.D_n_txtloginname.TextChanged += new EventHandler(D_n_txtloginname_TextChanged);
            this.D_n_txtsetpwd = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_Cfmpwd");
            // MaxLength 16 here together with the minimum of 4 checked in btnNext_Click gives a
            // password length of 4 to 16 characters.
            this.D_n_txtsetpwd.PasswordChar = '*';
            this.D_n_txtsetpwd.MaxLength = 16;
            this.D_n_txtsetpwd.TextChanged += new EventHandler(D_n_txtsetpwd_TextChanged);
            this.D_n_txtcfmpwd = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_Exlpwd");
            this.D_n_txtcfmpwd.PasswordChar = '*';
            this.D_n_txtcfmpwd.MaxLength = 16;
            this.D_n_txtcfmpwd.TextChanged += new EventHandler(D_n_txtcfmpwd_TextChanged);
            // The confirm box starts hidden and is shown only by InitPwdTab in first-run mode,
            // when UpdateButtonState requires it to match the password.
            this.D_n_txtcfmpwd.Visible = false;
            this.D_n_txtsetyear = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_SetYear");
            // Year and month are display-only; InitCorpInfo fills them from the stored account
            // date or the card's effective date.
            this.D_n_txtsetyear.ReadOnly = true;
            this.D_n_txtsetyear.Enabled = false;
            this.D_n_txtsetmouth = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_SetMouth");
            this.D_n_txtsetmouth.ReadOnly = true;
            this.D_n_txtsetmouth.Enabled = false;

            this.D_n_lblcmpname = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_Cmpname");
            this.D_n_lblsignnumber = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_Signnumber");
            this.D_n_lblgovorgtitle = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_GovOrgTitle");
            this.D_n_lblgovorg = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_GovOrg");
            this.D_n_lblgovprojtitle = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_GovProjTitle");
            this.D_n_lblgovproj = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_GovProj");

            this.tpSetNet = this.xmlComponentLoader1.GetControlByName<TabPage>("TP_SetNet");
            this.tpSetNet.BackColor = Color.White;
            this.gpbUploadPolicy = this.xmlComponentLoader1.GetControlByName<GroupBox>("gpbUploadPolicy");
            this.D_n_lblsz = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_SZ");
            this.D_n_lblsz.Visible = true;
            this.D_n_lblaccumulateUpPolicy = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_AccumulateUpPolicy");
            this.D_n_lblaccumulateUpPolicy.Visible = true;
            this.D_n_lblintervalupPolicy = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_IntervalUpPolicy");
            this.D_n_lblintervalupPolicy.Visible = true;
            this.D_n_lblupPolicy = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_UpPolicy");
            this.D_n_lblupPolicy.Visible = true;
            this.D_n_txtweb = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_Web");
            this.D_n_lblweb = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_Web");
            this.D_n_txtIntervalUpPolicyMinute = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_IntervalUpPolicyMinute");
            // The upload-policy text boxes only show values from webInfoM; they stay disabled and
            // SaveNetInfo never reads them.
            this.D_n_txtIntervalUpPolicyMinute.Enabled = false;
            this.D_n_txtIntervalUpPolicyMinute.TextAlign = HorizontalAlignment.Center;
            this.D_n_txtIntervalUpPolicyMinute.Height = 14;
            this.D_n_txtIntervalUpPolicyMinute.Visible = true;
            this.D_n_lblaccumulateUpPolicyTicket = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_AccumulateUpPolicyTicket");
            this.D_n_lblaccumulateUpPolicyTicket.Visible = true;
            this.D_n_txtaccumulateUpPolicyTicket = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("D_TXT_AccumulateUpPolicyTicket");
            this.D_n_txtaccumulateUpPolicyTicket.Enabled = false;
            this.D_n_txtaccumulateUpPolicyTicket.TextAlign = HorizontalAlignment.Center;
            this.D_n_txtaccumulateUpPolicyTicket.Height = 14;
            this.D_n_txtaccumulateUpPolicyTicket.Visible = true;
            this.D_n_lblIntervalUpPolicyMinute = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_IntervalUpPolicyMinute");
            this.D_n_lblIntervalUpPolicyMinute.Visible = true;

            this.D_n_lblexlpwd = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_Exlpwd");
            this.D_n_lblexlpwd.Visible = false;
            this.label_pwdTitle = this.xmlComponentLoader1.GetControlByName<Label>("LAB_PwdTitle");
            this.label_pwdTitle.BackColor = Color.FromArgb(240, 240, 240);
            this.label_pwdHint = this.xmlComponentLoader1.GetControlByName<Label>("LAB_PwdHint");
            this.label_pwdHint.BackColor = Color.FromArgb(240, 240, 240);
            this.label_title = this.xmlComponentLoader1.GetControlByName<Label>("LAB_Title");
            this.D_n_lblsetyear = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_SetYear");
            this.D_n_lblsetmouth = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("D_LAB_SetMouth");

            this.btnTestConnect = this.xmlComponentLoader1.GetControlByName<ButtonPw>("BtnTestConnect");
            this.btnTestConnect.Click += new EventHandler(btnTestConnect_Click);

            this.checkUseProxy = this.xmlComponentLoader1.GetControlByName<CheckBox>("chkUseProxy");
            this.checkUseProxy.Visible = true;
            this.checkUseProxy.CheckedChanged += new EventHandler(checkUseProxy_CheckedChanged);

            this.roundHttp = this.xmlComponentLoader1.GetControlByName<RadioButton>("roundUseHttp");
            this.roundHttp.Visible = true;
            this.roundSocket = this.xmlComponentLoader1.GetControlByName<RadioButton>("roundUseSocket");
            this.roundSocket.Visible = true;

            this.textProxyHost = this.xmlComponentLoader1.GetControlByName<TextBox>("txtProxyHost");
            this.textProxyHost.Visible = true;

            this.textProxyPort = this.xmlComponentLoader1.GetControlByName<TextBox>("txtProxyPort");
            this.textProxyPort.Visible = true;

            this.checkAuthConfirm = this.xmlComponentLoader1.GetControlByName<CheckBox>("chkAuthConfirm");
            this.checkAuthConfirm.Visible = true;
            this.checkAuthConfirm.CheckedChanged += new EventHandler(checkAuthConfirm_CheckedChanged);
            // EnabledChanged is hooked as well as CheckedChanged because
            // checkUseProxy_CheckedChanged enables and disables this checkbox, and the
            // authentication fields must follow that change.
            this.checkAuthConfirm.EnabledChanged += new EventHandler(checkAuthConfirm_EnabledChanged);

            this.roundHTTPS = this.xmlComponentLoader1.GetControlByName<RadioButton>("roundUseHTTPS");
            this.roundHTTPS.Visible = true;
            this.roundCustom = this.xmlComponentLoader1.GetControlByName<RadioButton>("roundUseCustom");
            this.roundCustom.Visible = true;

            this.textAuthUser = this.xmlComponentLoader1.GetControlByName<TextBox>("txtAuthUser");
            this.textAuthUser.Visible = true;

            this.textAuthPassword = this.xmlComponentLoader1.GetControlByName<TextBox>("txtAuthPwd");
            this.textAuthPassword.Visible = true;
            this.textAuthPassword.PasswordChar = '*';

            this.lblAuthType = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblAuthType");
            this.lblAuthUser = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblAuthUser");
            this.lblAuthPwd = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblAuthPwd");
            this.lblProxyType = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblProxyType");
            this.lblProxyHost = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblProxyHost");
            this.lblProxyPort = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblProxyPort");

            this.lblAuthType.Visible = true;
            this.lblAuthUser.Visible = true;
            this.lblAuthPwd.Visible = true;
            this.lblProxyType.Visible = true;
            this.lblProxyHost.Visible = true;
            this.lblProxyPort.Visible = true;
            this.gpbAuthentication = this.xmlComponentLoader1.GetControlByName<GroupBox>("gpbAuthentication");
            this.gpbAuthentication.Visible = true;
        }

        /// <summary>
        /// Cancels every close, including the one btnComplete_Click requests, until ReadReInit
        /// returns true and the stored corporation record has both phone and address.
        /// </summary>
        private void WizardParaSetForm_FormClosing(object o, FormClosingEventArgs s)
        {
            if (!ReadReInit() || IfCorpInfoIsEmpty())
            {
                MessageManager.ShowMsgBox("INP-253120");
                s.Cancel = true;
            }
        }

        /// <summary>
        /// Fills the pages in a fixed order: page list first, then buttons and password layout,
        /// then the account-date choice, network settings and corporation data.
        /// </summary>
        private void WizardParaSetForm_Load(object sender, EventArgs e)
        {
            // WelcomeTab selects the welcome page, which raises SelectedIndexChanged and runs
            // UpdateStepLabels and UpdateButtonState before InitButtons resets the step labels
            // again.
            WelcomeTab();
            InitButtons();
            InitPwdTab();
            string accday = PropertyUtil.GetValue("FPKJ_YMJZRQ");
            // A missing, blank or "1" value for FPKJ_YMJZRQ selects D_t_rdbtnext; any other value,
            // including "0", selects D_n_rdbnext.
            if (accday == null || accday.Trim() == "" || accday.Trim() == "1")
            {
                D_t_rdbtnext.Checked = true;
            }
            else
            {
                D_n_rdbnext.Checked = true;
            }
            try
            {
                // If the network configuration cannot be read, the wizard opens on the network
                // page instead of the welcome page.
                if (!InitNetInfo())
                {
                    wizardTabCtrl.SelectedTab = tpSetNet;
                }

                // Corporation fields are filled only when the constructor produced a corporation
                // object; otherwise the taxpayer page stays empty and btnComplete_Click later
                // stops at its own null check.
                if (m_pcorpinfo != null)
                {
                    InitCorpInfo();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("INP-253101", "提示", new string[] { ex.Message });
            }
        }

        #region 初始化

        /// <summary>
        /// 未初始化时显示密码确认及发行日期的布局
        /// </summary>
        private void InitPwdTab()
        {
            // In first-run mode, shows the confirm-password label and box and moves the hint and
            // the year and month controls to make room for them.
            if (!ReadReInit() || IfCorpInfoIsEmpty())
            {
                label_title.Text = "系统初始化";
                label_pwdTitle.Text = "设置管理员密码";
                D_n_lblexlpwd.Visible = true;
                D_n_txtcfmpwd.Visible = true;
                label_pwdHint.Location = new Point(35, 193);
                D_n_lblsetyear.Location = new Point(35, 231);
                D_n_txtsetyear.Location = new Point(132, 228);
                D_n_lblsetmouth.Location = new Point(220, 231);
                D_n_txtsetmouth.Location = new Point(330, 228);
                D_n_txtloginname.Enabled = true;
            }
        }

        /// <summary>
        /// 初始化按钮及步骤标签
        /// </summary>
        private void InitButtons()
        {
            btnUp.Visible = false;
            btnNext.Visible = true;
            btnNext.Enabled = true;
            // In first-run mode Cancel is hidden; btnUp takes btnNext's original place before
            // btnNext is moved, and both btnNext and btnComplete then sit where Cancel was.
            if (!ReadReInit() || IfCorpInfoIsEmpty())
            {
                btnCancel.Visible = false;
                btnUp.Location = btnNext.Location;
                btnComplete.Location = btnCancel.Location;
                btnNext.Location = btnCancel.Location;
            }
            label_step1.Font = new Font(label_step1.Font, FontStyle.Bold);
            label_step1.ForeColor = Color.Blue;
            label_step2.Font = new Font(label_step2.Font, FontStyle.Regular);
            label_step2.ForeColor = Color.Black;
            label_step2.Enabled = false;
            label_step3.Font = new Font(label_step3.Font, FontStyle.Regular);
            label_step3.ForeColor = Color.Black;
            label_step3.Enabled = false;
            label_step4.Font = new Font(label_step4.Font, FontStyle.Regular);
            label_step4.ForeColor = Color.Black;
            label_step4.Enabled = false;
            label_step5.Font = new Font(label_step5.Font, FontStyle.Regular);
            label_step5.ForeColor = Color.Black;
            label_step5.Enabled = false;
            // When ISTDQY is true, WelcomeTab leaves out the network page, so the fourth step
            // label is hidden and the fifth is moved into its place.
            if (TaxCardInstance.QYLX.ISTDQY)
            {
                picWelcome.Image = (Image)Resources.wizard_td;
                label_step4.Visible = false;
                label_step5.Location = label_step4.Location;
                label_step5.Text = "完成设置";
            }
            else
            {
                picWelcome.Image = (Image)Resources.wizard;
            }
            // Outside first-run mode the login name is fixed: the user may only re-enter the
            // password, which UpdateButtonState checks against the stored one.
            if (ReadReInit() && !IfCorpInfoIsEmpty())
            {
                D_n_txtloginname.Enabled = false;
            }
        }

        /// <summary>
        /// 欢迎页面显示属性以及显示欢迎信息
        /// </summary>
        private void WelcomeTab()
        {
            // Rebuilds the page list in wizard order; btnNext_Click and btnUp_Click move by index,
            // so this order is the step order.
            wizardTabCtrl.TabPages.Clear();
            wizardTabCtrl.TabPages.Add(tpWelcome);
            wizardTabCtrl.TabPages.Add(tpOpPwd);
            wizardTabCtrl.TabPages.Add(tpTaxInfo);
            wizardTabCtrl.TabPages.Add(tpAccountDate);
            // The network page is included only when ISTDQY is false, giving five pages instead of
            // six in that case.
            if (!TaxCardInstance.QYLX.ISTDQY)
            {
                wizardTabCtrl.TabPages.Add(tpSetNet);
            }
            wizardTabCtrl.TabPages.Add(tpFinish);
            wizardTabCtrl.SelectedTab = tpWelcome;
        }

        /// <summary>
        /// 加载网络配置参数
        /// </summary>
        private bool InitNetInfo()
        {
            try
            {
                // Config.GetDZDZInfoFromXML fills webInfoM through the ref parameter; a false
                // return is logged and makes Load open the network page.
                if (!Config.GetDZDZInfoFromXML(ref webInfoM))
                {
                    log.Error("读取数据加载信息发生错误！");
                    return false;
                }

                if (webInfoM != null)
                {
                    //网络设置
                    this.D_n_txtweb.Text = webInfoM.AcceptWebServer;
                    // A ProxyType other than "HTTP" or "SOCKS" leaves both proxy radio buttons
                    // unchecked; the same holds for ProxyAuthType and the two authentication radio
                    // buttons.
                    this.checkUseProxy.Checked = webInfoM.IsUseProxy;
                    this.roundHttp.Checked = webInfoM.ProxyType == "HTTP";
                    this.roundSocket.Checked = webInfoM.ProxyType == "SOCKS";
                    this.textProxyHost.Text = webInfoM.ProxyHost;
                    this.textProxyPort.Text = webInfoM.ProxyPort;

                    this.checkAuthConfirm.Checked = webInfoM.IsAuthConfirm;
                    this.roundHTTPS.Checked = webInfoM.ProxyAuthType == "BASIC";
                    this.roundCustom.Checked = webInfoM.ProxyAuthType == "NTLM";
                    this.textAuthUser.Text = webInfoM.ProxyAuthUser;
                    this.textAuthPassword.Text = webInfoM.ProxyAuthPassword;

                    // Setting Checked raises CheckedChanged only when the value changes, so these
                    // direct calls make sure the enabled state of the proxy and authentication
                    // controls matches the loaded values; EnabledChanged runs last so the
                    // authentication fields follow checkAuthConfirm's final state.
                    EventArgs e = new EventArgs();
                    checkUseProxy_CheckedChanged(this.checkUseProxy, e);
                    checkAuthConfirm_EnabledChanged(this.checkAuthConfirm, e);

                    // When immediate upload is allowed its label is enabled and the interval and
                    // count labels are greyed out; otherwise the reverse.
                    if (webInfoM.UploadNowFlag)
                    {
                        D_n_lblupPolicy.Enabled = true;
                        D_n_lblintervalupPolicy.Enabled = false;
                        D_n_lblIntervalUpPolicyMinute.Enabled = false;
                        D_n_lblaccumulateUpPolicy.Enabled = false;
                        D_n_lblaccumulateUpPolicyTicket.Enabled = false;
                    }
                    else
                    {
                        D_n_lblupPolicy.Enabled = false;
                        D_n_lblintervalupPolicy.Enabled = true;
                        D_n_lblIntervalUpPolicyMinute.Enabled = true;
                        D_n_lblaccumulateUpPolicy.Enabled = true;
                        D_n_lblaccumulateUpPolicyTicket.Enabled = true;
                    }
                    //数据上传策略
                    this.D_n_lblupPolicy.Text = webInfoM.UploadNowFlag ? "允许" : "不允许";
                    this.D_n_lblupPolicy.Text = this.D_n_lblupPolicy.Text + "立即上传营改增税控数据";
                    this.D_n_lblintervalupPolicy.Text = webInfoM.IntervalFlag ? "允许" : "不允许";
                    this.D_n_lblintervalupPolicy.Text = this.D_n_lblintervalupPolicy.Text + "选择同一天按时间间隔上传数据";
                    // A zero or negative interval or count shows as an empty box rather than as a
                    // number.
                    this.D_n_txtIntervalUpPolicyMinute.Text = webInfoM.IntervalTime > 0 ? webInfoM.IntervalTime.ToString() : "";
                    this.D_n_lblaccumulateUpPolicy.Text = webInfoM.AccumulateFlag ? "允许" : "不允许";
                    this.D_n_lblaccumulateUpPolicy.Text = this.D_n_lblaccumulateUpPolicy.Text + "按开票累计张数上传数据";
                    this.D_n_txtaccumulateUpPolicyTicket.Text = webInfoM.AccumulateNum > 0 ? webInfoM.AccumulateNum.ToString() : "";
                    // The data-size label always starts with the disallow text and appends the
                    // current record count from webInfoM.DataSize.
                    this.D_n_lblsz.Text = "不允许";
                    this.D_n_lblsz.Text = this.D_n_lblsz.Text + "发票数据上传到税局(当前数据" + webInfoM.DataSize.ToString() + "条)";
                }
                // Returns true whenever the XML read succeeds, even if webInfoM is null and
                // nothing was shown.
                return true;

            }
            catch (Exception ee)
            {
                ExceptionHandler.HandleError(ee);
                log.Error("读取数据加载信息发生错误！");
                return false;
            }
        }

        /// <summary>
        /// 加载企业信息
        /// </summary>
        private void InitCorpInfo()
        {
            try
            {
                // Shows the stored login name and clears the password box, so the password is
                // always entered afresh.
                taxEntityBLL.GetLoginName(ref loginName);
                this.D_n_txtloginname.Text = loginName;
                this.D_n_txtsetpwd.Text = "";

                string accDate = GetAccountDate();
                // With no stored account date, the card's effective date is saved as the account
                // date; if that save fails, the rest of the corporation info is not loaded.
                if (string.IsNullOrEmpty(accDate))
                {
                    if (!SetAccountDate(TaxCardInstance.CardEffectDate))
                    {
                        log.Error("设置结算日失败！");
                        MessageManager.ShowMsgBox("INP-253022");
                        return;
                    }
                }
                // accDate is not re-read after the save above, so an empty value falls to the else
                // branch and the effective date is shown instead. A six-character value gives four
                // year characters and two month characters; a longer one puts everything after the
                // fourth character in the month box.
                if (!string.IsNullOrEmpty(accDate) && accDate.Length >= 6)
                {
                    this.D_n_txtsetyear.Text = accDate.Substring(0, 4);
                    this.D_n_txtsetmouth.Text = accDate.Substring(4);
                }
                else
                {
                    this.D_n_txtsetyear.Text = TaxCardInstance.CardEffectDate.Substring(0, 4);
                    this.D_n_txtsetmouth.Text = TaxCardInstance.CardEffectDate.Substring(4, 2);
                }

                this.D_n_lblcmpname.Text = m_pcorpinfo.m_strCorpName;
                this.D_n_txtaddress.Text = m_pcorpinfo.m_strAddress;
                this.D_n_txtphone.Text = m_pcorpinfo.m_strTelephone;
                this.D_n_rtbmulword.Text = m_pcorpinfo.m_strBankAccount;
                this.D_n_lblsignnumber.Text = m_pcorpinfo.m_strSignCode;

                string owner = TaxCardInstance.SQInfo.ZGJGDMMC;
                // ZGJGDMMC is expected to hold two comma-separated parts; without a comma,
                // arrayOwner[1] throws and the catch below shows the message, leaving the database
                // lookup after it unrun.
                string[] arrayOwner = owner.Split(new char[] { ',' });
                this.D_n_lblgovorg.Text = arrayOwner[0];
                this.D_n_lblgovproj.Text = arrayOwner[1];
                // When DHYBZ is "Y", both organisation titles and their values are hidden.
                if (TaxCardInstance.SQInfo.DHYBZ == "Y")
                {
                    this.D_n_lblgovorgtitle.Visible = false;
                    this.D_n_lblgovorg.Visible = false;
                    this.D_n_lblgovprojtitle.Visible = false;
                    this.D_n_lblgovproj.Visible = false;
                }

                // Looks up the stored record by tax code, then corporation code, then sign code;
                // the || stops at the first key found, and the stored address, phone and bank
                // account then replace the values from m_pcorpinfo.
                if (m_Api.GetCorporationInfoFromDB(TaxCardInstance.TaxCode, ref CorpInfoM) ||
                    m_Api.GetCorporationInfoFromDB(m_pcorpinfo.m_strCorpCode, ref CorpInfoM) ||
                    m_Api.GetCorporationInfoFromDB(m_pcorpinfo.m_strSignCode, ref CorpInfoM))
                {
                    this.D_n_txtaddress.Text = CorpInfoM.YYDZ;
                    this.D_n_txtphone.Text = CorpInfoM.DHHM;
                    this.D_n_rtbmulword.Text = CorpInfoM.YHZH;
                }
                else
                {
                    // When no stored record exists under any of the three keys, one is created
                    // from m_pcorpinfo and CorpInfoM receives its data.
                    m_Api.AddSysTaxInfo(m_pcorpinfo, ref CorpInfoM);
                }
            }
            catch (Exception ee)
            {
                MessageManager.ShowMsgBox("INP-253102", new string[] { ee.Message });
            }
        }

        private string GetAccountDate()
        {
            return Config.GetAccountDate();
        }

        private bool SetAccountDate(string newDate)
        {
            return Config.SetAccountDate(newDate);
        }

        #endregion

        /// <summary>
        /// Returns true when the QYSDZP property is "1"; otherwise checks a registry value of the
        /// same name and, if that is "1", copies it into the properties so later calls stop at the
        /// first check.
        /// </summary>
        internal bool ReadReInit()
        {
            string value = PropertyUtil.GetValue("QYSDZP");
            if (value != null && value.Trim() == "1")
            {
                return true;
            }
            // Registry.GetValue returns null when the key is absent and the "" default when the
            // value is absent, so both cases end in false.
            object path = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\wkssvc", "QYSDZP", "");
            if (path != null)
            {
                string regValue = path.ToString();
                if (!string.IsNullOrEmpty(regValue) && "1" == regValue)
                {
                    PropertyUtil.SetValue("QYSDZP", "1");
                    PropertyUtil.Save();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the given value as the QYSDZP property and saves; any exception gives false
        /// instead of propagating.
        /// </summary>
        internal bool SaveReInit(string m_strReg)
        {
            try
            {
                PropertyUtil.SetValue("QYSDZP", m_strReg);
                PropertyUtil.Save();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Treats the corporation as not set up when the record stored under the sign code lacks a
        /// phone number or an address; the lookup's boolean result is not checked, so the decision
        /// rests on those two fields alone.
        /// </summary>
        internal bool IfCorpInfoIsEmpty()
        {
            SysTaxInfoModel readm = new SysTaxInfoModel();
            if (m_pcorpinfo == null) return true;
            m_Api.GetCorporationInfoFromDB(m_pcorpinfo.m_strSignCode, ref readm);
            if (string.IsNullOrEmpty(readm.DHHM)) return true;
            if (string.IsNullOrEmpty(readm.YYDZ)) return true;
            return false;
        }

        internal bool IsTable()
        {
            SysTaxInfoModel readm = new SysTaxInfoModel();
            m_Api.GetCorporationInfoFromDB("JISC", ref readm);
            if (!string.IsNullOrEmpty(readm.QYMC) && "AisinojISCTest" == readm.QYMC) return true;
            return false;
        }

        #region 保存

        /// <summary>
        /// 保存管理员信息并清理数据
        /// </summary>
        private bool SaveAdmin()
        {
            // Both values are trimmed, so a password of only spaces counts as empty and is
            // rejected in first-run mode.
            loginName = D_n_txtloginname.Text.Trim().ToString();
            string password = D_n_txtsetpwd.Text.Trim();
            // The administrator is written only in first-run mode; on a re-run the existing
            // administrator stays and only DataBack and CleanTable run.
            if (!ReadReInit() || IfCorpInfoIsEmpty())
            {
                if (!string.IsNullOrEmpty(loginName) && !string.IsNullOrEmpty(password))
                {
                    if (!SetAdminAndPwd(loginName, password))
                    {
                        log.Error("设置管理员及密码失败！");
                        MessageManager.ShowMsgBox("INP-253103");
                        return false;
                    }
                    // After the account is set, the manager name and remembered-password entry are
                    // updated and the properties saved before any data is processed.
                    taxEntityBLL.SetManagerName(loginName);
                    UserLoginUtil.UpdateRemaindPasswrodByName(loginName);
                    PropertyUtil.Save();
                }
                else
                {
                    log.Error("管理员名称或密码为空！");
                    wizardTabCtrl.SelectedTab = tpOpPwd;
                    D_n_txtloginname.Focus();
                    MessageBoxHelper.Show("请输入管理员名称和密码！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            // DataBack must succeed before CleanTable runs; either failure shows its own message
            // and returns false, which stops btnComplete_Click.
            if (!taxEntityBLL.DataBack())
            {
                MessageManager.ShowMsgBox("INP-253104");
                return false;
            }
            else if (!CleanTable())
            {
                MessageManager.ShowMsgBox("INP-253105");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves in a fixed order and returns at the first failure, leaving the form open; the
        /// steps already done before that failure stay done.
        /// </summary>
        private void btnComplete_Click(object sender, EventArgs e)
        {
            try
            {
                // The result is kept in m_bInitial, so a failed SaveAdmin also resets that public
                // flag to false.
                m_bInitial = SaveAdmin();
                if (!m_bInitial)
                {
                    return;
                }
                // The flag is written before the remaining steps, so a later failure still leaves
                // QYSDZP set; the form stays in first-run mode only if the stored phone or address
                // is still empty.
                SaveReInit("1");
                if (!SetAccountDate(TaxCardInstance.CardEffectDate))
                {
                    log.Error("设置结算日失败！");
                    MessageManager.ShowMsgBox("INP-253022");
                    return;
                }
                string bankAccount = "";
                // RichTextBox separates lines with "\n"; empty lines are dropped and the rest
                // rejoined with Environment.NewLine. For example "Bank A\n\nAcct 1\n" becomes
                // "Bank A\r\nAcct 1\r\n" and, after Trim, "Bank A\r\nAcct 1". Lines holding only
                // spaces are kept.
                string[] separators = new string[] { "\n", Environment.NewLine };
                string[] lines = D_n_rtbmulword.Text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; i++)
                {
                    bankAccount = bankAccount + lines[i] + Environment.NewLine;
                }
                bankAccount = bankAccount.Trim();
                if (m_pcorpinfo == null)
                {
                    MessageManager.ShowMsgBox("INP-253112");
                    return;
                }
                CorpInfoM.YYDZ = D_n_txtaddress.Text;
                CorpInfoM.DHHM = D_n_txtphone.Text;
                CorpInfoM.YHZH = bankAccount;
                // QYBH is set to the sign code, the same key IfCorpInfoIsEmpty uses, so the
                // address and phone written here decide whether FormClosing lets the form close.
                CorpInfoM.QYBH = m_pcorpinfo.m_strSignCode;
                if (!m_Api.UpdateSysTaxInfo(CorpInfoM))
                {
                    log.Error("更新纳税人信息失败！");
                    MessageManager.ShowMsgBox("INP-253113");
                    return;
                }
                // Device info is written only after the taxpayer record has been updated
                // successfully.
                if (!m_Api.WriteTaxCardInfo())
                {
                    log.Error("写入税控设备信息失败！");
                    MessageManager.ShowMsgBox("INP-253114");
                    return;
                }
                // The account-date choice is saved only when that page is the selected one:
                // D_n_rdbnext stores "0", the other button "1", matching how Load reads
                // FPKJ_YMJZRQ back.
                if (tpAccountDate == wizardTabCtrl.SelectedTab)
                {
                    if (D_n_rdbnext.Checked)
                    {
                        PropertyUtil.SetValue("FPKJ_YMJZRQ", "0");
                        PropertyUtil.Save();
                    }
                    else
                    {
                        PropertyUtil.SetValue("FPKJ_YMJZRQ", "1");
                        PropertyUtil.Save();
                    }
                }
                // SaveNetInfo copies the page into webInfoM before the XML file is created from
                // it; a failed write is logged but shows no message and leaves the form open.
                SaveNetInfo();
                if (!Config.CreateDZDZXML(webInfoM))
                {
                    log.Error("创建网络配置文件失败！");
                    return;
                }
                // Close still passes through FormClosing, which checks the flag and the stored
                // record again before letting the form close.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageManager.ShowMsgBox("INP-253102", new string[] { ex.Message });
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns false after logging and showing the exception message, so SaveAdmin only has to
        /// handle a boolean.
        /// </summary>
        private bool SetAdminAndPwd(string name, string password)
        {
            try
            {
                return taxEntityBLL.SetAdminAndPwd(name, password);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                MessageManager.ShowMsgBox("INP-253101", "提示", new string[] { ex.Message });
                return false;
            }
        }

        /// <summary>
        /// Converts any exception from CleanTable into false after passing it to
        /// ExceptionHandler.HandleError.
        /// </summary>
        private bool CleanTable()
        {
            try
            {
                return taxEntityBLL.CleanTable();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleError(ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the network page into webInfoM; proxy and authentication values are stored even
        /// when the proxy or authentication is switched off.
        /// </summary>
        private void SaveNetInfo()
        {
            webInfoM.AcceptWebServer = D_n_txtweb.Text.Trim();
            webInfoM.IsUseProxy = checkUseProxy.Checked;
            // Anything but roundHttp gives "SOCKS", and anything but roundHTTPS gives "NTLM", so
            // an unchecked pair is saved as the second option.
            webInfoM.ProxyType = roundHttp.Checked ? "HTTP" : "SOCKS";
            webInfoM.ProxyHost = textProxyHost.Text;
            webInfoM.ProxyPort = textProxyPort.Text;
            webInfoM.IsAuthConfirm = checkAuthConfirm.Checked;
            webInfoM.ProxyAuthType = roundHTTPS.Checked ? "BASIC" : "NTLM";
            webInfoM.ProxyAuthUser = textAuthUser.Text;
            webInfoM.ProxyAuthPassword = textAuthPassword.Text;
        }

        #endregion

        #region 事件响应函数

        /// <summary>
        /// Runs on every page change, including those caused by setting SelectedIndex or
        /// SelectedTab in code; it hides Up only on the welcome page and does not handle Next on
        /// the last page, which UpdateNavButtons does.
        /// </summary>
        private void wizardTabCtrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateStepLabels();
            if (wizardTabCtrl.SelectedTab == tpWelcome)
            {
                btnUp.Visible = false;
            }
            else
            {
                btnUp.Visible = true;
            }
            UpdateButtonState();
        }

        /// <summary>
        /// Validates only the page being left, then moves one page forward; a failed check shows a
        /// message, focuses the field and keeps the current page.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            if (wizardTabCtrl.SelectedTab == tpOpPwd)
            {
                if (D_n_txtloginname.Text.ToString().Trim() != "")
                {
                    // In first-run mode the login name "admin" is refused; on a re-run it is
                    // accepted, because the name box is disabled and holds the stored name.
                    if ((!ReadReInit() || IfCorpInfoIsEmpty()) && D_n_txtloginname.Text.ToString().Trim() == "admin")
                    {
                        D_n_txtloginname.Focus();
                        MessageManager.ShowMsgBox("INP-253110");
                        return;
                    }
                }
                else
                {
                    wizardTabCtrl.SelectedTab = tpOpPwd;
                    D_n_txtloginname.Focus();
                    MessageBoxHelper.Show("请输入操作员名称!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // The password must have at least 4 characters after trimming; with MaxLength 16,
                // valid lengths are 4 to 16.
                if (D_n_txtsetpwd.Text.Trim().Length < 4)
                {
                    MessageBoxHelper.Show("密码长度不能少于4位！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    D_n_txtsetpwd.Focus();
                    return;
                }
            }
            if (wizardTabCtrl.SelectedTab == tpTaxInfo)
            {
                if (D_n_txtaddress.Text.Trim() == "")
                {
                    MessageManager.ShowMsgBox("INP-253108");
                    D_n_txtaddress.Focus();
                    return;
                }
                if (D_n_txtphone.Text.Trim() == "")
                {
                    MessageManager.ShowMsgBox("INP-253109");
                    D_n_txtphone.Focus();
                    return;
                }
            }
            if (wizardTabCtrl.SelectedTab == tpSetNet)
            {
                if (!ValidateNetInfo())
                {
                    return;
                }
            }
            // On the last page the index is left as it is, so Next does nothing but refresh the
            // labels and buttons.
            if (wizardTabCtrl.SelectedIndex != wizardTabCtrl.TabPages.Count - 1)
            {
                wizardTabCtrl.SelectedIndex = wizardTabCtrl.SelectedIndex + 1;
            }
            // Setting SelectedIndex has already raised SelectedIndexChanged; UpdateNavButtons is
            // also needed here because only it hides Next on the last page.
            UpdateStepLabels();
            UpdateNavButtons();
        }

        /// <summary>
        /// 网络参数配置界面的必填参数检查
        /// </summary>
        private bool ValidateNetInfo()
        {
            // The server address is always required; the proxy host and port only when the proxy
            // is on; the checks run in order and stop at the first failure.
            if (D_n_txtweb.Text.Trim() == "")
            {
                MessageManager.ShowMsgBox("INP-253107");
                D_n_txtweb.Focus();
                return false;
            }
            else if (checkUseProxy.Checked && (textProxyHost.Text.Trim() == "" || textProxyPort.Text.Trim() == ""))
            {
                MessageBoxHelper.Show("请输入代理服务器地址和端口！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            else if (checkAuthConfirm.Enabled && checkAuthConfirm.Checked && textAuthUser.Text.Trim() == "")
            {
                // Reached only when checkAuthConfirm is both enabled and checked, and it is
                // enabled only while the proxy is on, so authentication is never checked without a
                // proxy.
                MessageBoxHelper.Show("请输入代理认证用户名！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Up is hidden on the welcome page and Next on the last page, whose index is
        /// TabPages.Count - 1: 5 with six pages, 4 when the network page is left out.
        /// </summary>
        private void UpdateNavButtons()
        {
            if (wizardTabCtrl.SelectedTab == tpWelcome)
            {
                btnUp.Visible = false;
            }
            else
            {
                btnUp.Visible = true;
            }
            if (wizardTabCtrl.SelectedIndex == wizardTabCtrl.TabPages.Count - 1)
            {
                btnNext.Visible = false;
            }
            else
            {
                btnNext.Visible = true;
            }
        }

        /// <summary>
        /// Moves back one page unless already on the first; no validation runs when going back.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            if (wizardTabCtrl.SelectedIndex != 0)
            {
                wizardTabCtrl.SelectedIndex = wizardTabCtrl.SelectedIndex - 1;
            }
            UpdateStepLabels();
            UpdateNavButtons();
        }

        /// <summary>
        /// Resets all five step labels to regular black, then highlights the one for the selected
        /// page: welcome 1, password 2, taxpayer 3, network 4, finish 5.
        /// </summary>
        private void UpdateStepLabels()
        {
            label_step1.Font = new Font(label_step1.Font, FontStyle.Regular);
            label_step1.ForeColor = Color.Black;

            label_step2.Font = new Font(label_step2.Font, FontStyle.Regular);
            label_step2.ForeColor = Color.Black;

            label_step3.Font = new Font(label_step3.Font, FontStyle.Regular);
            label_step3.ForeColor = Color.Black;

            label_step4.Font = new Font(label_step4.Font, FontStyle.Regular);
            label_step4.ForeColor = Color.Black;

            label_step5.Font = new Font(label_step5.Font, FontStyle.Regular);
            label_step5.ForeColor = Color.Black;

            if (wizardTabCtrl.SelectedTab == tpWelcome)
            {
                label_step1.Font = new Font(label_step1.Font, FontStyle.Bold);
                label_step1.ForeColor = Color.Blue;
                // Enabled is only ever set to true here, so a step label stays enabled after it
                // has been visited; only InitButtons disables steps 2 to 5.
                label_step1.Enabled = true;
            }
            if (wizardTabCtrl.SelectedTab == tpOpPwd)
            {
                label_step2.Font = new Font(label_step2.Font, FontStyle.Bold);
                label_step2.ForeColor = Color.Blue;
                label_step2.Enabled = true;
            }
            if (wizardTabCtrl.SelectedTab == tpTaxInfo)
            {
                label_step3.Font = new Font(label_step3.Font, FontStyle.Bold);
                label_step3.ForeColor = Color.Blue;
                label_step3.Enabled = true;
            }
            if (wizardTabCtrl.SelectedTab == tpSetNet)
            {
                label_step4.Font = new Font(label_step4.Font, FontStyle.Bold);
                label_step4.ForeColor = Color.Blue;
                label_step4.Enabled = true;
            }
            if (wizardTabCtrl.SelectedTab == tpFinish)
            {
                label_step5.Font = new Font(label_step5.Font, FontStyle.Bold);
                label_step5.ForeColor = Color.Blue;
                label_step5.Enabled = true;
            }
        }

        /// <summary>
        /// Checks the network page first, then sends the server and proxy settings to
        /// HttpsSender.TestConnect without saving them to webInfoM.
        /// </summary>
        private void btnTestConnect_Click(object sender, EventArgs e)
        {
            if (!ValidateNetInfo())
            {
                return;
            }
            string errorMsg = string.Empty;
            string server = D_n_txtweb.Text.Trim();
            // Every key is always present; settings that are switched off are sent as empty
            // strings rather than left out.
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("AcceptWebServer", server);
            if (checkUseProxy.Checked)
            {
                param.Add("ProxyType", roundHttp.Checked ? "HTTP" : "SOCKS");
                param.Add("ProxyHost", textProxyHost.Text.Trim());
                param.Add("ProxyPort", textProxyPort.Text.Trim());
            }
            else
            {
                param.Add("ProxyType", "");
                param.Add("ProxyHost", "");
                param.Add("ProxyPort", "");
            }
            if (checkAuthConfirm.Enabled && checkAuthConfirm.Checked)
            {
                param.Add("ProxyAuthType", roundHTTPS.Checked ? "BASIC" : "NTLM");
                param.Add("ProxyAuthUser", textAuthUser.Text.Trim());
                param.Add("ProxyAuthPassword", textAuthPassword.Text.Trim());
            }
            else
            {
                param.Add("ProxyAuthType", "");
                param.Add("ProxyAuthUser", "");
                param.Add("ProxyAuthPassword", "");
            }
            try
            {
                if (string.IsNullOrEmpty(server))
                {
                    MessageBoxHelper.Show("请输入服务器地址！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // A result of 0 means success; any other value is shown to the user as an error
                // code together with errorMsg, which TestConnect fills through ref.
                int result = HttpsSender.TestConnect(param, ref errorMsg);
                if (result == 0)
                {
                    MessageBoxHelper.Show("连接测试成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    log.Error(errorMsg);
                    MessageBoxHelper.Show("连接测试失败，错误代码：" + result.ToString() + "，错误信息：" + errorMsg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the test are logged and shown to the user.
                log.Error(ex.Message);
                MessageBoxHelper.Show("连接测试失败，错误信息：" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Enables or disables the proxy fields and checkAuthConfirm together with the proxy
        /// checkbox; the authentication labels switched on here are corrected by
        /// checkAuthConfirm_EnabledChanged, which runs when checkAuthConfirm.Enabled actually
        /// changes.
        /// </summary>
        private void checkUseProxy_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cbProxy = sender as CheckBox;
            if (!cbProxy.Checked)
            {
                lblAuthType.Enabled = false;
                lblAuthUser.Enabled = false;
                lblAuthPwd.Enabled = false;
                lblProxyType.Enabled = false;
                lblProxyHost.Enabled = false;
                lblProxyPort.Enabled = false;
                roundHttp.Enabled = false;
                roundSocket.Enabled = false;
                textProxyHost.Enabled = false;
                textProxyPort.Enabled = false;
                checkAuthConfirm.Enabled = false;
            }
            else
            {
                lblAuthType.Enabled = true;
                lblAuthUser.Enabled = true;
                lblAuthPwd.Enabled = true;
                lblProxyType.Enabled = true;
                lblProxyHost.Enabled = true;
                lblProxyPort.Enabled = true;
                roundHttp.Enabled = true;
                roundSocket.Enabled = true;
                textProxyHost.Enabled = true;
                textProxyPort.Enabled = true;
                checkAuthConfirm.Enabled = true;
            }
        }

        /// <summary>
        /// Switches the authentication type, user and password controls on or off to follow
        /// checkAuthConfirm.Checked.
        /// </summary>
        private void checkAuthConfirm_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cbProxy = sender as CheckBox;
            if (!cbProxy.Checked)
            {
                lblAuthType.Enabled = false;
                lblAuthUser.Enabled = false;
                lblAuthPwd.Enabled = false;
                roundHTTPS.Enabled = false;
                roundCustom.Enabled = false;
                textAuthUser.Enabled = false;
                textAuthPassword.Enabled = false;
            }
            else
            {
                lblAuthType.Enabled = true;
                lblAuthUser.Enabled = true;
                lblAuthPwd.Enabled = true;
                roundHTTPS.Enabled = true;
                roundCustom.Enabled = true;
                textAuthUser.Enabled = true;
                textAuthPassword.Enabled = true;
            }
        }

        /// <summary>
        /// When checkAuthConfirm is disabled, the authentication controls are disabled whatever it
        /// shows as checked; once it is enabled again, they follow its Checked state.
        /// </summary>
        private void checkAuthConfirm_EnabledChanged(object sender, EventArgs e)
        {
            CheckBox cbProxy = sender as CheckBox;
            if (!cbProxy.Enabled)
            {
                lblAuthType.Enabled = false;
                lblAuthUser.Enabled = false;
                lblAuthPwd.Enabled = false;
                roundHTTPS.Enabled = false;
                roundCustom.Enabled = false;
                textAuthUser.Enabled = false;
                textAuthPassword.Enabled = false;
            }
            else
            {
                if (cbProxy.Enabled && !cbProxy.Checked)
                {
                    lblAuthType.Enabled = false;
                    lblAuthUser.Enabled = false;
                    lblAuthPwd.Enabled = false;
                    roundHTTPS.Enabled = false;
                    roundCustom.Enabled = false;
                    textAuthUser.Enabled = false;
                    textAuthPassword.Enabled = false;
                }
                else if (cbProxy.Enabled && cbProxy.Checked)
                {
                    lblAuthType.Enabled = true;
                    lblAuthUser.Enabled = true;
                    lblAuthPwd.Enabled = true;
                    roundHTTPS.Enabled = true;
                    roundCustom.Enabled = true;
                    textAuthUser.Enabled = true;
                    textAuthPassword.Enabled = true;
                }
            }
        }

        #endregion

        #region 参数检查

        /// <summary>
        /// 根据当前页面及输入内容设置按钮可用状态
        /// </summary>
        private void UpdateButtonState()
        {
            try
            {
                // Decides whether Next and Complete are enabled; only the password page has rules,
                // and every other page enables both.
                string name = D_n_txtloginname.Text.Trim();
                string pwd = D_n_txtsetpwd.Text.Trim();
                string cfmPwd = D_n_txtcfmpwd.Text.Trim();
                if (wizardTabCtrl.SelectedTab == tpOpPwd)
                {
                    // In first-run mode the name, password and confirmation must all be non-empty
                    // after trimming and the two passwords must be equal.
                    if (!ReadReInit() || IfCorpInfoIsEmpty())
                    {
                        if (pwd.Length > 0 && cfmPwd.Length > 0 && !string.IsNullOrEmpty(name) && pwd == cfmPwd)
                        {
                            btnComplete.Enabled = true;
                            btnNext.Enabled = true;
                            return;
                        }
                        btnComplete.Enabled = false;
                        btnNext.Enabled = false;
                        return;
                    }
                    // On a re-run the name must equal the logged-in user's Yhmc and
                    // taxEntityBLL.IsMatch must accept the name and password pair.
                    if (name == Alritec.Framework.Startup.Login.UserInfo.Yhmc && taxEntityBLL.IsMatch(D_n_txtloginname.Text.Trim(), D_n_txtsetpwd.Text.Trim()))
                    {
                        btnComplete.Enabled = true;
                        btnNext.Enabled = true;
                        return;
                    }
                    btnComplete.Enabled = false;
                    btnNext.Enabled = false;
                    return;
                }
                // Leaving the password page by any route enables both buttons again, whatever they
                // were set to there.
                btnComplete.Enabled = true;
                btnNext.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageManager.ShowMsgBox("INP-253115", new string[] { ex.Message });
            }
        }

        /// <summary>
        /// Re-checks the Next and Complete state on every keystroke in the password box.
        /// </summary>
        private void D_n_txtsetpwd_TextChanged(object sender, EventArgs e)
        {
            UpdateButtonState();
        }

        /// <summary>
        /// Only btnNext is toggled here: it is enabled in first-run mode when the password is
        /// non-empty and equal to the confirmation, and disabled otherwise, including on a re-run.
        /// </summary>
        private void D_n_txtcfmpwd_TextChanged(object sender, EventArgs e)
        {
            if ((!ReadReInit() || IfCorpInfoIsEmpty()) && D_n_txtsetpwd.Text.Trim().Length > 0 && D_n_txtsetpwd.Text.Trim() == D_n_txtcfmpwd.Text.Trim())
            {
                btnNext.Enabled = true;
            }
            else
            {
                btnNext.Enabled = false;
            }
        }

        private void D_n_txtloginname_KeyPress(object o, KeyPressEventArgs s)
        {
        }

        /// <summary>
        /// Passes the login name through StringUtils.GetSubString with 8 on every change, then
        /// re-checks the buttons.
        /// </summary>
        private void D_n_txtloginname_TextChanged(object sender, EventArgs e)
        {
            // Assigning Text moves the caret to the start, so its position is saved first and
            // restored afterwards.
            int index = this.D_n_txtloginname.SelectionStart;
            this.D_n_txtloginname.Text = StringUtils.GetSubString(this.D_n_txtloginname.Text, 8);
            this.D_n_txtloginname.SelectionStart = index;
            UpdateButtonState();
        }

        /// <summary>
        /// Checks each bank-account line by its ToolUtil.GetBytes length and cuts any line over 100
        /// back with StringUtils.GetSubString, then tells the user which lines were cut.
        /// </summary>
        private void D_n_rtbmulword_TextChanged(object sender, EventArgs e)
        {
            string[] aryLines = D_n_rtbmulword.Lines;
            int index = this.D_n_rtbmulword.SelectionStart;
            string errorStr = string.Empty;
            bool bfind = false;

            List<int> errorLines = new List<int>();
            for (int i = 0; i < this.D_n_rtbmulword.Lines.Length; i++)
            {
                byte[] arr = ToolUtil.GetBytes(this.D_n_rtbmulword.Lines[i]);
                int arrLength = arr.Length;

                // A line at exactly 100 bytes is kept; only a longer one is cut and recorded.
                if (arrLength > 100)
                {
                    errorLines.Add(i);
                    bfind = true;
                    aryLines[i] = StringUtils.GetSubString(this.D_n_rtbmulword.Lines[i], 100);
                }
            }

            // The lines are written back even when nothing was cut; after a cut, the change raises
            // TextChanged again, and that second pass finds no long lines and shows no message.
            D_n_rtbmulword.Lines = aryLines;

            if (bfind)
            {
                // After a cut the caret is moved back by one from its earlier position.
                this.D_n_rtbmulword.SelectionStart = index > 0 ? index - 1 : 0;
            }
            else
            {
                this.D_n_rtbmulword.SelectionStart = index;
            }

            // A single long line gives a general notice; several give one notice listing each by
            // its 1-based number.
            if (errorLines.Count == 1)
            {
                MessageBoxHelper.Show("开户银行及账号最大100字节，系统将会保存到数据库和加密机中", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (errorLines.Count > 1)
            {
                foreach (int i in errorLines)
                {
                    // Line indexes are shown from 1: lines at indexes 1 and 3 give the second and
                    // fourth lines, each followed by a comma, and the last comma is cut off by the
                    // Substring below.
                    errorStr = errorStr + "开户银行及账号第" + (i + 1).ToString() + "行,";
                }
                MessageBoxHelper.Show(errorStr.Substring(0, errorStr.Length - 1) + "超过100字节，系统将会保存到数据库和加密机中", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Limits the address through StringUtils.GetSubString with 100 and keeps the caret where
        /// it was, since assigning Text resets it.
        /// </summary>
        private void D_n_txtaddress_TextChanged(object sender, EventArgs e)
        {
            int index = this.D_n_txtaddress.SelectionStart;
            this.D_n_txtaddress.Text = StringUtils.GetSubString(this.D_n_txtaddress.Text, 100);
            this.D_n_txtaddress.SelectionStart = index;
        }

        /// <summary>
        /// Applies the same limit of 100 and caret restore to the phone number box.
        /// </summary>
        private void D_n_txtphone_TextChanged(object sender, EventArgs e)
        {
            int index = this.D_n_txtphone.SelectionStart;
            this.D_n_txtphone.Text = StringUtils.GetSubString(this.D_n_txtphone.Text, 100);
            this.D_n_txtphone.SelectionStart = index;
        }

        #endregion

    }
}
