/*
 * Runs a two-step modal dialog in which the user types an invoice code and number twice, then
 * checks the matching invoice before confirming. Controls come from an XML layout and are wired up
 * in Init, and the Load handler shows the input step and fetches a stored code/number pair that
 * the input must not equal. Every key release reruns NumText_KeyUp, which enables the submit
 * button only when the kind-specific format rules pass and both pairs of fields agree. Submit
 * moves iStep forward through GoStep: step 1 queries the invoice or, if none is found, asks the
 * tax service through CheckSWDK, and step 2 ends the dialog with OK. btnOK opens a viewer form for
 * the entered invoice, chosen by invoice kind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using System.Xml;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.Framework.Plugin.Core;
using System.Resources;
using Alritec.Fwkp.CommonLibrary;
using Alritec.FTaxBase;
using System.Text.RegularExpressions;
using App.Invoicing;
using App.InvoiceServices;


namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// The entered code and number and any invoice found stay in internal fields after the dialog
    /// closes with OK.
    /// </summary>
    public class InvoiceAuthForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Builds every other control from the XML file set in InitializeComponent; the control
        /// fields below are filled from it by name in Init.
        /// </summary>
        private XmlComponentLoader xmlComponentLoader1;
        private AlritecPNL pnlStep1;
        private AlritecLBL lblMsg;
        private NoPasteText txtPwKey;
        private NoPasteText txtPwKeyRepeat;
        private NoPasteText txtAdminPwKey;
        private NoPasteText txtAdminPwKeyRepeat;
        private AlritecTXT txtDetail;
        private AlritecBTN btnCancel;
        private AlritecBTN btnSubmit;
        private AlritecBTN btnPrev;
        private AlritecLBL lblPpsm;
        private AlritecLBL lblPpxx;
        private PictureBox picStep2;
        private PictureBox picStep1;
        private AlritecTAB tabControl1;
        private TabPage tabResult;
        private TabPage tabInput;
        private AlritecBTN btnOK;

        /// <summary>
        /// btnSubmit_Click and btnPrev_Click add or subtract one from this before calling GoStep,
        /// so it must match the tab being shown.
        /// </summary>
        private int iStep = 0; //0为输入，1为核对，2为完成
        private InvoiceType2 alritecFplx;//发票种类
        /// <summary>
        /// Code/number pair from GetInvoiceCodes. Element 0 is compared with the code text and
        /// element 1, parsed as int, with the number, and a match blocks submission. It stays null
        /// until the Load handler runs.
        /// </summary>
        private string[] currentInvoiceCodes = null;

        //输入数据
        internal ZYFP_LX SpecialInvoiceType;
        internal string ReferenceCode = string.Empty;
        /// <summary>
        /// Set only in ShowResultStep, untrimmed: InvoiceCode from txtPwKey and InvoiceNumber from
        /// txtAdminPwKey.
        /// </summary>
        internal string InvoiceCode = string.Empty;            //输入的发票代码
        internal string InvoiceNumber = string.Empty;   //输入的发票号码

        //结果
        internal InvoiceInfo InvoiceInfo = null;

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds only the loader and the window frame; the layout is read from the XML path, and
        /// the named controls are looked up afterwards in Init.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvoiceAuthForm));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();

            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(594, 372);
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.Tag = resources.GetObject("xmlComponentLoader1.Tag");
            this.xmlComponentLoader1.XMLPath = "XML/HZFPTK_PPSWDK.XML";
            //
            // InvoiceAuthForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(594, 372);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HZFPTK_PP";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Tag = resources.GetObject("$this.Tag");
            this.Text = "退回 - 税务发票开具解锁";
            this.Load += new System.EventHandler(this.HZFPTK_PP_Load);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Must run before any other member touches the control fields, because each field is
        /// looked up by its XML name here and only then gets its handlers. Both code fields are
        /// capped at 12 characters and both number fields at 8, the longest lengths NumText_KeyUp
        /// and CheckInputInvoiceCode accept.
        /// </summary>
        private void Init()
        {
            InitializeComponent();

            this.pnlStep1 = this.xmlComponentLoader1.GetControlByName<AlritecPNL>("pnlStep1");

            this.lblMsg = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblMsg");
            this.txtPwKey = this.xmlComponentLoader1.GetControlByName<NoPasteText>("txtPwKey");
            this.txtPwKeyRepeat = this.xmlComponentLoader1.GetControlByName<NoPasteText>("txtPwKeyRepeat");
            this.txtAdminPwKey = this.xmlComponentLoader1.GetControlByName<NoPasteText>("txtAdminPwKey");
            this.txtAdminPwKeyRepeat = this.xmlComponentLoader1.GetControlByName<NoPasteText>("txtAdminPwKeyRepeat");
            this.txtDetail = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("txtDetail");
            // The cancel button is named button1 in the XML layout.
            this.btnCancel = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("button1");
            this.btnPrev = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnPrev");
            this.btnSubmit = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnSubmit");
            this.lblPpxx = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblPpxx");
            this.lblPpsm = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblPpsm");
            this.tabControl1 = this.xmlComponentLoader1.GetControlByName<AlritecTAB>("tabControl1");
            this.tabResult = this.xmlComponentLoader1.GetControlByName<TabPage>("tabResult");
            this.tabInput = this.xmlComponentLoader1.GetControlByName<TabPage>("tabInput");
            this.picStep1 = this.xmlComponentLoader1.GetControlByName<PictureBox>("picStep1");
            this.picStep2 = this.xmlComponentLoader1.GetControlByName<PictureBox>("picStep2");
            this.btnOK = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnOK");
            this.txtDetail.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);

            // All four fields share the same handlers: KeyDown filters which keys get through, and
            // KeyUp re-evaluates whether submit is enabled.
            this.txtAdminPwKey.KeyDown += new KeyEventHandler(NumText_KeyDown);
            this.txtPwKey.KeyDown += new KeyEventHandler(NumText_KeyDown);
            this.txtAdminPwKeyRepeat.KeyDown += new KeyEventHandler(NumText_KeyDown);
            this.txtPwKeyRepeat.KeyDown += new KeyEventHandler(NumText_KeyDown);

            this.txtAdminPwKey.KeyUp += new KeyEventHandler(NumText_KeyUp);
            this.txtPwKey.KeyUp += new KeyEventHandler(NumText_KeyUp);
            this.txtAdminPwKeyRepeat.KeyUp += new KeyEventHandler(NumText_KeyUp);
            this.txtPwKeyRepeat.KeyUp += new KeyEventHandler(NumText_KeyUp);

            this.picStep1.BackgroundImage = Resources.ImageResource34();
            this.picStep1.BackgroundImageLayout = ImageLayout.Stretch;
            this.picStep2.BackgroundImage = Resources.ImageResource36();
            this.picStep2.BackgroundImageLayout = ImageLayout.Stretch;

            this.txtPwKey.MaxLength = 12;
            this.txtAdminPwKey.MaxLength = 8;
            this.txtPwKeyRepeat.MaxLength = 12;
            this.txtAdminPwKeyRepeat.MaxLength = 8;

            //(password is not displayed in plain text)
            this.txtAdminPwKey.PasswordChar = '*';
            this.txtPwKey.PasswordChar = '*';
            this.txtAdminPwKeyRepeat.PasswordChar = '*';
            this.txtPwKeyRepeat.PasswordChar = '*';
            
            this.txtPwKey.Focus();
              
        }

        /// <summary>
        /// Init runs before alritecFplx is set; Init never reads the kind, and the handlers that
        /// do only fire after Load.
        /// </summary>
        internal InvoiceAuthForm(InvoiceType2 fplx)
        {
            Init();
            alritecFplx = fplx;
        }

        /// <summary>
        /// Puts the code and number the caller prefilled into both pairs of fields, then shows the
        /// input step, which runs NumText_KeyUp while currentInvoiceCodes is still null; the null check
        /// there lets that call pass. The stored pair is fetched afterwards and is used by later
        /// key presses.
        /// </summary>
        private void HZFPTK_PP_Load(object sender, EventArgs e)
        {
            this.txtPwKey.Text = this.txtPwKeyRepeat.Text = InvoiceCode;
            this.txtAdminPwKey.Text = this.txtAdminPwKeyRepeat.Text = InvoiceNumber;
            this.GoStep(0);
            IInvoiceService invoiceService = new InvoiceDataMapper();
            this.currentInvoiceCodes = invoiceService.GetInvoiceCodes(this.alritecFplx);
        }


        #region 按钮事件

        /// <summary>
        /// Label colors used by Image: clrBack marks the labels of the steps reached so far, and
        /// clrBlue marks the step not yet reached.
        /// </summary>
        private Color clrBlue = Color.FromArgb(165, 180, 191);
        private Color clrBack = Color.FromArgb(0xff, 0x96, 0x32);

        /// <summary>
        /// Maps a step number to a screen: 0 is input, 1 is result, and 2 closes with OK. Any other
        /// value, such as -1, does nothing.
        /// </summary>
        private void GoStep(int step)
        {
            switch (step)
            {
                case 0:
                    {
                        ShowInputStep();
                        // Re-evaluates submit from the text already in the fields, so going back
                        // keeps a valid entry submittable. The handler ignores its arguments, so
                        // null is accepted.
                        NumText_KeyUp(null, null);
                        break;
                    }
                case 1:
                    {
                        ShowResultStep();
                        break;
                    }
                case 2:
                    {
                        CloseWithOk();
                        break;
                    }
            }
        }

        /// <summary>
        /// Submit starts disabled here and is only enabled by the NumText_KeyUp call that GoStep
        /// makes right after.
        /// </summary>
        public void ShowInputStep()
        {
            this.tabControl1.SelectedIndex = 0;
            this.Image(0);
            this.btnPrev.Visible = false;
            this.btnSubmit.Visible = true;
            this.btnSubmit.Enabled = false;
            this.btnSubmit.Text = "(&R) 下一步";
            this.iStep = 0;
        }

        /// <summary>
        /// Switches the step images and label colors: 0 gives the input look and 1 the result look.
        /// </summary>
        private void Image(int j)
        {
            switch (j)
            {
                case 0:
                    {
                        this.picStep2.BackgroundImage = Resources.ImageResource36();
                        this.picStep1.BackgroundImage = Resources.ImageResource31();
                        this.lblPpxx.BackColor = clrBack;
                        this.lblPpsm.BackColor = clrBlue;
                        break;
                    }
                case 1:
                    {
                        this.picStep2.BackgroundImage = Resources.ImageResource33();
                        this.lblPpxx.BackColor = clrBack;
                        this.lblPpsm.BackColor = clrBack;
                        break;
                    }
            }
        }


        // 接收输入信息
        public void ShowResultStep()
        {
            // btnOK starts disabled and is enabled only when an invoice is found; btnOK_Click
            // relies on this when it reads InvoiceInfo for JDCFP.
            txtDetail.ReadOnly = true;
            btnOK.Enabled = false;

            //输入信息
            InvoiceNumber = txtAdminPwKey.Text;
            InvoiceCode = txtPwKey.Text;
            this.InvoiceInfo = null;
            int val2 = 0;
            // The query takes the number as an int, so leading zeros don't matter: 00001234 is
            // looked up as 1234. If parsing fails, no query is made.
            if (int.TryParse(InvoiceNumber, out val2))
            {
                IInvoiceService invoiceService = new InvoiceDataMapper();
                this.InvoiceInfo = invoiceService.QueryInvoice(this.alritecFplx, this.InvoiceCode, val2);
            }
            // A null InvoiceInfo is treated as no matching invoice.
            if (this.InvoiceInfo != null)
            {
                lblMsg.Text = "请核对以下发票";
                txtDetail.Text = HzfpHelper.GetInvMainInfo(alritecFplx, InvoiceInfo);
                btnSubmit.Enabled = true;
                btnOK.Enabled = true;
            }
            else
            {
                // With no invoice found, a non-empty reason from CheckSWDK blocks submission and
                // is shown in the detail text. An empty reason still lets the user go on to step 2
                // without an invoice.
                string retStr = CheckSWDK();
                if (retStr != "")
                {
                    lblMsg.Text = "输入信息不正确";
                    txtDetail.Text = string.Format("退回功能不能对处于{0}状态下的发票操作!", retStr);
                    btnSubmit.Enabled = false;
                }
                else
                {
                    lblMsg.Text = "请核对以下发票";
                    txtDetail.Text = "未找到发票信息，点击确定进入下一步";
                    btnSubmit.Enabled = true;
                }
            }
            this.tabControl1.SelectedIndex = 1;
            this.Image(1);
            this.btnPrev.Visible = true;
            this.btnSubmit.Visible = true;
            this.btnPrev.Text = "上一步";
            this.btnSubmit.Text = "(&Y) 确定";
            this.btnSubmit.Focus();
            this.iStep = 1;
        }

        //判断是否“供应商订阅”
        private string CheckSWDK()
        {
            // An empty string means no objection. Only PTFP and DZFP are checked, and only for
            // companies without ISTDQY; every other case returns empty without sending a request.
            string retMsg = "";
            if ((this.alritecFplx == InvoiceType2.PTFP || this.alritecFplx == InvoiceType2.DZFP) && !TaxCardInstance.QYLX.ISTDQY)
            {
                string strReturn = "";
                // Parses the number again as an int, so the value sent has its leading zeros
                // dropped.
                int number = int.Parse(InvoiceNumber);
                InvoiceDataMapper invoiceService = new InvoiceDataMapper();
                string sellerTaxCode = invoiceService.GetTaxCode();
                // The request carries the seller's tax code, two machine values, the code, the number
                // and a marker that differs between PTFP and DZFP.
                string sendData = "<REQUEST_COMMON_FP>"
                    + "<COMMON_FPKJ_XMLKV>"
                    + "<COMMON_FPKJ_KZL>"
                    + sellerTaxCode
                    + "</COMMON_FPKJ_KZL>"
                    + "<COMMON_FPKJ_SLJH>"
                    + TaxCardInstance.Machine
                    + "</COMMON_FPKJ_SLJH>"
                    + "<COMMON_FPKJ_LKL>"
                    + invoiceService.GetMachineCode()
                    + "</COMMON_FPKJ_LKL>"
                    + "<COMMON_FPKJ_KPY>"
                    + this.InvoiceCode
                    + "</COMMON_FPKJ_KPY>"
                    + "<COMMON_FPKJ_SQMW>"
                    + string.Format("{0}", number)
                    + "</COMMON_FPKJ_SQMW>"
                    + "<COMMON_FPKJ_ZDYHLX>"
                    + ((this.alritecFplx == InvoiceType2.PTFP) ? "2" : "51")
                    + "</COMMON_FPKJ_ZDYHLX>"
                    + "</COMMON_FPKJ_XMLKV>"
                    + "</REQUEST_COMMON_FP>";

                // The code treats a return of 0 as a response in strReturn; any other value gives
                // the upload error message.
                int returnValue = HttpsSender.SendMsg("CheckTXRZ", sendData, ref strReturn);
                if (returnValue == 0)
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(strReturn);
                    XmlNode CommEtc = xd.SelectSingleNode("RESPONSE_COMMON_FP");
                    string kjz = CommEtc.SelectSingleNode("JQBH").InnerText;
                    decimal kjzval;
                    // If JQBH is not a number, TryParse leaves kjzval at 0. A missing or
                    // unreadable value therefore counts the same as 0 or a negative number and
                    // yields the subscription message.
                    decimal.TryParse(kjz, out kjzval);
                    if (kjzval <= 0)
                    {
                        retMsg = "未订阅企业版";
                    }
                }
                else
                {
                    retMsg = "退回记录上传错";
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it, so reaching step 2 ends the dialog.
        /// </summary>
        public void CloseWithOk()
        {
            this.DialogResult = DialogResult.OK;
        }


        // 限制输入数字
        private void NumText_KeyDown(object obj, KeyEventArgs objdata)
        {
            // In Windows key codes, 8, 37 to 40, 46 and 17 are Backspace, the arrow keys, Delete
            // and Ctrl; these pass through unchanged.
            if (objdata.KeyValue == 8 || (objdata.KeyValue >= 37 && objdata.KeyValue <= 40) || objdata.KeyValue == 46 || objdata.KeyValue == 17)
            {
                objdata.SuppressKeyPress = false;
                return;
            }

            // Any other key passes only if it is a top-row digit (48 to 57) or a numpad digit (96
            // to 105).
            if (!((objdata.KeyValue >= 96 && objdata.KeyValue <= 105) || (objdata.KeyValue >= 48 && objdata.KeyValue <= 57)))
            {
                objdata.SuppressKeyPress = true;
            }
            // Shift turns the top-row digits into symbols, so any key pressed with Shift held is
            // suppressed, digits included.
            if (objdata.Shift)
            {
                objdata.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Decides btnSubmit.Enabled after each key release by running checks in order. An early
        /// return leaves it disabled; otherwise the final repeat comparison decides. Example for
        /// PTFP: code 1100123456 and number 00001234 in both pairs, different from the stored pair,
        /// ends enabled, while changing one repeat digit ends disabled.
        /// </summary>
        private void NumText_KeyUp(object obj, KeyEventArgs objdata)
        {
            string sText = this.txtAdminPwKey.Text.Trim();
            string sCode = this.txtPwKey.Text.Trim();

            #region 判断“下一步”按钮

            // For these three kinds, the number must not be empty or all zeros, and the code must
            // pass CheckInputInvoiceCode.
            if (this.alritecFplx == InvoiceType2.PTFP || this.alritecFplx == InvoiceType2.JDCFP || this.alritecFplx == InvoiceType2.DZFP)//普票、机动车票或电子票
            {
                //发票号码必须填写
                if (txtAdminPwKey.Text.Trim() == "" || txtAdminPwKey.Text.Trim().Trim('0') == "")
                {
                    this.btnSubmit.Enabled = false;
                    return;
                }
                //发票代码填写必须正确
                if (!CheckInputInvoiceCode())
                {
                    this.btnSubmit.Enabled = false;
                    return;
                }
            }

            //代码&号码均填写，判断代码必须是10或12位数，号码必须是8位数
            if (sCode != "" && sText != "")
            {
                // The code is only checked for digits here; its length rules come from
                // CheckInputInvoiceCode for the three kinds above. The number must be exactly 8
                // digits.
                Regex r1 = new Regex("^[0-9]{8}$");//判断8位正整数
                Regex r2 = new Regex("^[0-9]*$");
                int i = 0;
                if (r2.IsMatch(sCode) && r1.IsMatch(sText) && int.TryParse(sText, out i))
                {
                    this.btnSubmit.Enabled = true;
                }
                else
                {
                    this.btnSubmit.Enabled = false;
                    return;
                }
            }


            //不能和之前获取到的关键信息一样
            if (this.alritecFplx == InvoiceType2.PTFP || this.alritecFplx == InvoiceType2.JDCFP || this.alritecFplx == InvoiceType2.DZFP)//普票、机动车票或电子票
            {
                // The comparison is numeric, so an entered 00001234 matches a stored 1234 and
                // blocks submission.
                if (this.currentInvoiceCodes != null && this.currentInvoiceCodes.Length == 2)
                {
                    int val1 = 0;
                    if (int.TryParse(sText, out val1) && this.currentInvoiceCodes[0] == sCode && int.Parse(this.currentInvoiceCodes[1]) == val1)
                    {
                        this.btnSubmit.Enabled = false;
                        return;
                    }
                }
            }

            // Compares each field with its repeat exactly, without trimming. This runs for every
            // kind and can disable a button enabled above.
            if (this.txtPwKeyRepeat.Text.Equals(this.txtPwKey.Text) && this.txtAdminPwKeyRepeat.Text.Equals(this.txtAdminPwKey.Text))  //两次输入的代码和号码是否都相等
            {
                this.btnSubmit.Enabled = true;
            }
            else
            {
                this.btnSubmit.Enabled = false;
            }


            #endregion
        }

        //检查发票代码输入是否正确
        private bool CheckInputInvoiceCode()
        {
            // Rules in order: the code is non-empty and not all zeros; at 12 characters, the two
            // characters at positions 5 and 6 must parse to at most 63; the length must be 10 or
            // 12; and JDCFP accepts only 12. Example: 144031900111 gives 19 there and passes,
            // while 123456789012 gives 67 and fails.
            string sInvCode = this.txtPwKey.Text.Trim();
            if (sInvCode.Length == 0 || sInvCode.Trim('0') == "")
            {
                return false;
            }

            if (sInvCode.Length == 12)
            {
                string twoStr2 = sInvCode.Substring(5, 2);
                int itest = 0;
                if (!int.TryParse(twoStr2, out itest))
                {
                    return false;
                }
                else
                {
                    if (itest > 63)
                    {
                        return false;
                    }
                }
               
            }

            if (!(sInvCode.Length == 12 || sInvCode.Length == 10))
            {
                return false;
            }
            else
            {
                if (this.alritecFplx == InvoiceType2.JDCFP && sInvCode.Length == 10)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }


        /// <summary>
        /// btnPrev is only visible on step 1, so this always returns to the input step.
        /// </summary>
        private void btnPrev_Click(object sender, EventArgs e)
        {
            this.GoStep(this.iStep - 1);
        }


        #endregion

        #region 输入信息

        /// <summary>
        /// For HYFP with ISTLQY only, checks the fields again before advancing, since NumText_KeyUp
        /// applies its format rules only to the other three kinds. Each failure shows a message,
        /// sets iStep to 0 and does not advance. Otherwise iStep + 1 chooses the step: from 0 the
        /// result screen, from 1 closing with OK.
        /// </summary>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            //判断是否需要让用户重新输入 发票代码和发票号码
            //情况，使用第二种方式获取到的发票代码和发票号码，必须和用户的输入一致
            //否则让用户重新输入
            if (TaxCardInstance.QYLX.ISTLQY && this.alritecFplx == InvoiceType2.HYFP)
            {
                string sCode = txtPwKey.Text.Trim();
                string sInvNum = txtAdminPwKey.Text.Trim();
                if ((sCode.Length != 0 && sInvNum.Length == 0) || (sInvNum != "" && sInvNum.Trim('0') == ""))
                {
                    MessageManager.ShowMsgBox("请输入发票代码及发票号码！");
                    this.iStep = 0;
                    return;
                }

                if (sCode != "")
                {
                    if (sCode.Trim('0') == "")
                    {
                        if (sInvNum == "")
                        {
                            MessageManager.ShowMsgBox("请输入发票号码！");
                            this.iStep = 0;
                            return;
                        }
                    }
                }

                // For HYFP, a number without a code is refused, and the code must be exactly 10
                // characters.
                if (sCode.Length == 0 && sInvNum != "" || sCode.Length > 0 && sCode.Length != 10)
                {
                    MessageManager.ShowMsgBox("请输入正确格式的发票代码！");
                    this.iStep = 0;
                    return;
                }

                // Same stored-pair comparison as in NumText_KeyUp, compared numerically on the
                // number.
                if (this.currentInvoiceCodes != null && this.currentInvoiceCodes.Length == 2)
                {
                    int val1 = 0;
                    if (int.TryParse(sInvNum, out val1) && this.currentInvoiceCodes[0] == sCode && int.Parse(this.currentInvoiceCodes[1]) == val1)
                    {
                        MessageManager.ShowMsgBox("相应发票信息不正确,请重新输入!");
                        this.iStep = 0;
                        return;
                    }
                }
            }


            this.GoStep(this.iStep + 1);
        }

        #endregion

        /// <summary>
        /// Setting DialogResult closes the modal dialog with Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }



        /// <summary>
        /// Passes the viewer a one-row list holding the kind text, the code and number saved in
        /// ShowResultStep, and a fixed marker string. The viewer form is picked by kind, and for
        /// JDCFP also by InvoiceInfo.isNewJdcfp. Other kinds open nothing. Whatever the viewer
        /// returns, this dialog stays on the result step.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            List<string[]> lastYjzd = new List<string[]>();

            string[] all = { BusinessObject.Invoice.FPLX2Str(this.alritecFplx), InvoiceCode, InvoiceNumber, "\u9886\u53d6" };
            lastYjzd.Add(all);
            BaseForm bf = null;
            if (this.alritecFplx == InvoiceType2.PTFP)
            {
                bf = new InvoiceShowForm(false, 0, lastYjzd);
            }
            else if (this.alritecFplx == InvoiceType2.DZFP)
            {
                bf = new InvoiceShowForm_DZ(false, 0, lastYjzd);
            }
            else if (this.alritecFplx == InvoiceType2.HYFP)
            {
                bf = new HYInvoiceForm(false, 0, lastYjzd);
            }
            else if (this.alritecFplx == InvoiceType2.JDCFP)
            {
                if (this.InvoiceInfo.isNewJdcfp)
                {
                    bf = new JDCInvoiceForm_new(false, 0, lastYjzd);
                }
                else
                {
                    bf = new JDCInvoiceForm_old(false, 0, lastYjzd);
                }


            }
            if (bf != null)
            {
                DialogResult dr = bf.ShowDialog();
            }
        }
    }
}
