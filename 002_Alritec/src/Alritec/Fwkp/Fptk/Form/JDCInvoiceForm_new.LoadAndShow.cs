/*
 * Backs a form for entering and viewing a single motor-vehicle sales invoice. InitializeFormState
 * wires toolbar, menu and combo events once, and attaches the buyer combos, the tax-rate handler
 * and the amount check only when list mode is off. LoadInvoice builds currentInvoice2 from a saved
 * InvoiceInfo and then fills the title, code and number labels, seller labels, buyer and vehicle
 * fields, tax rate and totals, in that order. SplitGoodsFields must run before ShowTaxRate,
 * because it sets payeeSuffix, which ShowTaxRate reads. Every method that writes many fields
 * unbinds the text-changed handlers first and rebinds them afterwards.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Framework.Plugin.Core.Controls;
using log4net;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Crypto;
namespace Alritec.Fwkp.Fptk.Form
{

    /// <summary>
    /// exe机动车
    /// </summary>
    public partial class JDCInvoiceForm_new : DockForm
    {
        #region constructor

        /// <summary>
        /// A 32-byte key and a 16-byte IV, used only to encrypt the print token that LoadInvoice
        /// passes to Get_Print_Dj.
        /// </summary>
        private static readonly byte[] PrintTokenKey = new byte[32];
        private static readonly byte[] PrintTokenIv = new byte[16];

        /// <summary>
        /// Sets up controls, tooltips and event handlers for the form. invoiceService and
        /// invoiceHelper are created first because ShowInvoiceTypeTitle and LoadTaxRateList call
        /// them.
        /// </summary>
        private void InitializeFormState()
        {
            invoiceService = new App.Invoicing.InvoiceDataMapper();
            invoiceHelper = new InvoiceHelper();
            InitializeControls();
            ApplyAvailableFont();
            ((System.Windows.Forms.ComboBox)comboBox1).Items.Add("/");
            ((System.Windows.Forms.ComboBox)RateCombo).DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // The tooltip describes the mode the PrintButton click switches to, so it depends on
            // isListActive.
            PrintButton.ToolTipText = isListActive ? "默认逐行操作模式，点此后切换至批量操作模式" : "默认批量操作模式，点此后切换至逐行操作模式";
            toolButton4.ToolTipText = "将当前的单据打印出来，然后清空录入区，您需要放好打印纸才点此按钮！";
            toolButton3.ToolTipText = "清空录入区";
            toolButton5.ToolTipText = "将当前的单据保存至暂存箱，再录入下一张单据以提高录入效率";
            toolButton1.ToolTipText = "退出单据录入的工作窗口";
            toolButton4.CheckOnClick = false;
            // With CheckOnClick on, Checked has already toggled by the time SaveCheckedState runs
            // in the Click handler, so the value it stores is the new one.
            AutoPrintMenuItem.CheckOnClick = true;

            // PrintButton has hover tracking through MouseDown, MouseMove and MouseLeave, and its
            // Click raises IssueInvoice.
            this.PrintButton.MouseDown += new MouseEventHandler(this.CheckPrintButtonHover);
            this.PrintButton.MouseMove += new MouseEventHandler(this.StoreMouseLocation);
            this.PrintButton.MouseLeave += new EventHandler(this.ClearPrintable);
            PrintButton.Click += new EventHandler(this.IssueInvoice);
            toolButton4.Click += new EventHandler(this.CheckInvoiceAbolished);
            toolButton3.Click += new EventHandler(this.HandleInvoiceLoad);
            toolButton5.Click += new EventHandler(OnRedInvoiceClick);
            toolButton1.Click += new EventHandler(this.OnConfirmClick);
            toolMenuItem2.Click += new EventHandler(OnSaveBuyerInfoClick);
            AutoPrintMenuItem.Click += new EventHandler(SaveCheckedState);
            
            {
                versionMenuItem.Click += new EventHandler(OnVersionSetClick);
            }
            toolMenuItem3.Click += new EventHandler(OnReadVehicleCertClick);
            toolMenuItem4.Click += new EventHandler(OnReadVehicleCertByWindowClick);

            toolMenuItem5.Click += new EventHandler(OnOpenQiangSetDialog);
            toolButton7.Click += new EventHandler(OnReadIdCardClick);

            toolMenuItem6.Click += new EventHandler(OnImportSetClick);

            toolMenuItem7.Click += new EventHandler(OnImportFileClick);

            toolMenuItem8.Click += new EventHandler(this.OnAutoImportClick);


            // Outside list mode the form edits one invoice. Only then does it restore the
            // print-prompt setting, set up the three buyer combos and the vehicle-type combo, and
            // attach the tax-rate, total-amount and closing handlers.
            if (!isListActive)
            {
                LoadCheckedState();
                ConfigureMultiCombox(CodeCombo,
                    "购买方名称");
                ConfigureMultiCombox(NameCombo,
                    "购买方识别号");
                ConfigureMultiCombox(NumberCombo,
                    "身份证号/组织机构代码");

                InitCombo(MultiCombo3, "车辆类型");
                BindTextChanged();

                ((System.Windows.Forms.ComboBox)RateCombo).SelectedIndexChanged += new EventHandler(OnTaxRateChanged);
                TotalAmountBox.LostFocus += new EventHandler(ValidateTotalAmountInput);
                this.FormClosing += new FormClosingEventHandler(OnFormClosing);
            }
            // KeyPreview lets OnListKeyDown see key presses before the focused control handles
            // them.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(OnListKeyDown);
            this.Resize += new EventHandler(OnFormResize);
            toolButton7.ToolTipText = "打印预习";
            // If the tools executable is not registered, the tool drop-down and toolButton7 are
            // hidden so their actions cannot be started.
            bool isExist = RegisterManager.CheckRegFile("Alritec.Fwkp.Tools.exe");
            if (!isExist)
            {
                toolDropDown2.Visible = false;
                toolButton7.Visible = false;
            }
        }

        /// <summary>
        /// Picks the first installed font family whose name starts with "宋体" and applies it at 10
        /// points to FocusLabel. If no family matches, the literal name "宋体" is used anyway.
        /// </summary>
        private void ApplyAvailableFont()
        {
            string text = "宋体";
            System.Drawing.FontFamily[] families = System.Drawing.FontFamily.Families;
            int num = 0;
            while (num < families.Length)
            {
                System.Drawing.FontFamily fontFamily = families[num];
                bool flag = fontFamily.Name.StartsWith("宋体");
                if (flag)
                {
                    text = fontFamily.Name;
                    break;
                }
                num++;
            }
            System.Drawing.Font font = new System.Drawing.Font(text, 10f);
            ((System.Windows.Forms.Control)FocusLabel).Font= font;
        }
        /// <summary>
        /// Restores AutoPrintMenuItem from the "打印提示窗口" setting. A stored "0" or a missing setting
        /// (default "0") means unchecked; any other value means checked.
        /// </summary>
        private void LoadCheckedState()
        {
            string value = Alritec.Framework.Plugin.Core.Util.PropertyUtil.GetValue("打印提示窗口", "0");
            AutoPrintMenuItem.Checked = (value == "0" ? false : true);
        }

        /// <summary>
        /// Writes the menu item's checked state as "1" or "0", the two values LoadCheckedState
        /// tells apart.
        /// </summary>
        private void SaveCheckedState(object a, EventArgs b)
        {
            PropertyUtil.SetValue("打印提示窗口", AutoPrintMenuItem.Checked ? "1" : "0");
        }

        /// <summary>
        /// Runs when the total-amount box loses focus. If currentInvoice2 accepts the text, the
        /// derived totals are shown; if not, the invoice's error code and parameters are reported
        /// and focus is returned to the box.
        /// </summary>
        private void ValidateTotalAmountInput(object a, EventArgs b)
        {

            bool checkret = currentInvoice2.SetJshj(TotalAmountBox.Text);
            if (checkret)
            {
                ShowAmountInWords();
            }
            else
            {
                // The handler is detached while the message box and Focus() move focus around, so
                // this check is not raised again and no second message box appears. It is
                // reattached afterwards.
                TotalAmountBox.LostFocus -= new EventHandler(ValidateTotalAmountInput);
                MessageManager.ShowMsgBox(currentInvoice2.GetCode(), currentInvoice2.Params);
                TotalAmountBox.Focus();
                TotalAmountBox.LostFocus += new System.EventHandler(ValidateTotalAmountInput);
            }
        }
        private void ShowAmountInWords()
        {
            // Reads the tax-inclusive total from the invoice and writes it back to the box in the
            // invoice's own format. It then shows that value in capital-character words, plus the
            // amount and tax totals prefixed with "￥". decimal.Parse expects GetHjJeHs to return a
            // number.
            string HJJEStr = currentInvoice2.GetHjJeHs();
            ((System.Windows.Forms.Control)TotalAmountBox).Text = HJJEStr;

            ((System.Windows.Forms.Control)label9).Text = ToolUtil.RMBToDaXie(decimal.Parse(HJJEStr));
            ((System.Windows.Forms.Control)label11).Text = "￥" + currentInvoice2.GetHjJe();
            ((System.Windows.Forms.Control)label10).Text = "￥" + currentInvoice2.GetHjSe();
        }

        #endregion constructor

        #region private method
        /// <summary>
        /// Reshows an invoice's header and seller side, then puts the rate and amount-in-words area
        /// back to a fresh state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetInvoiceView()
        {

            // Text-changed handlers are detached so the writes below do not count as user edits.
            // BindTextChanged at the end restores them.
            UnbindTextChanged();
            ShowInvoiceCodeAndNumber();
            ShowSellerInfo();

            ((System.Windows.Forms.Control)sellerAddressText).Text = currentInvoice2.Dz; 
            ((System.Windows.Forms.Control)sellerPhoneText).Text = currentInvoice2.Dh;
            // A saved bank/account setting takes priority; the invoice's own value is used only
            // when nothing is saved.
            string tempzh = PropertyUtil.GetValue("销方银行及账户", currentInvoice2.Zh);
            ((System.Windows.Forms.Control)sellerAccountText).Text = tempzh;
            string tempkh = PropertyUtil.GetValue("购方银行及账户", currentInvoice2.Khyh);
            ((System.Windows.Forms.Control)sellerBankText).Text =tempkh;
            // ShowTaxRate writes the invoice's rate as text. The SelectedIndex = 0 step below then
            // replaces it with the first list entry, if there is one, and raises
            // SelectedIndexChanged.
            ShowTaxRate();
            ((System.Windows.Forms.Control)label9).Text = "";
            ((System.Windows.Forms.Control)label10).Text = "";
            if (((System.Windows.Forms.ComboBox)RateCombo).Items.Count > 0)
            {
                ((System.Windows.Forms.ListControl)RateCombo).SelectedIndex = 0;
            }


            BindTextChanged();
        }
        /// <summary>
        /// Invoice code and number are shown twice, in the header labels and again in the
        /// right-hand labels, together with the machine number and issue date.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowInvoiceCodeAndNumber()
        {
            ((System.Windows.Forms.Control)label6).Text = currentInvoice2.Fpdm;   //发票代码
            ((System.Windows.Forms.Control)label5).Text = currentInvoice2.Fphm;   //发票号码
            ((System.Windows.Forms.Control)label4).Text = currentInvoice2.Jqbh;   //机器编号
            ((System.Windows.Forms.Control)label2).Text = currentInvoice2.Kprq;   //开票日期
            ((System.Windows.Forms.Control)label16).Text = currentInvoice2.Fpdm;   //右发票代码
            ((System.Windows.Forms.Control)label15).Text = currentInvoice2.Fphm;   //右发票号码

        }
        /// <summary>
        /// Copies the buyer, vehicle and seller fields into the controls without detaching
        /// text-changed handlers, so each write can raise them. It also resets the total-amount box
        /// to "0.00".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowAllInvoiceFields() //复原购买方
        {
            ((System.Windows.Forms.Control)NameCombo).Text = currentInvoice2.Gfsh;   //购买方税号
            ((System.Windows.Forms.Control)CodeCombo).Text = currentInvoice2.Gfmc;    //购买方名称
            ((System.Windows.Forms.Control)NumberCombo).Text = currentInvoice2.Sfzh_zzjgdm;    //身份证号
            ((System.Windows.Forms.Control)MultiCombo3).Text = currentInvoice2.Cllx;       //车辆类型
            ((System.Windows.Forms.Control)InvoiceNoTextBox).Text = currentInvoice2.Cpxh;        //车牌型号
            ((System.Windows.Forms.Control)secondaryText).Text = currentInvoice2.Hgzh;    //合格证号
            ((System.Windows.Forms.Control)remarkText).Text = currentInvoice2.Jkzmsh;       //进口证明书
            ((System.Windows.Forms.Control)textBox5).Text = currentInvoice2.Sjdh;     //商检单号
            ((System.Windows.Forms.Control)comboBox1).Text = currentInvoice2.Fdjhm;    //发动机号码
            ((System.Windows.Forms.Control)amountText).Text = currentInvoice2.Clsbdh_cjhm; //车辆识别代号/车架号码
            ((System.Windows.Forms.Control)textBox14).Text = currentInvoice2.Dw;      //单位
            ((System.Windows.Forms.Control)sellerAddressText).Text = currentInvoice2.Dz;      //地址 
            ((System.Windows.Forms.Control)sellerPhoneText).Text = currentInvoice2.Dh;      //电话
            ((System.Windows.Forms.Control)sellerAccountText).Text = currentInvoice2.Zh;        //账号
            ((System.Windows.Forms.Control)sellerBankText).Text = currentInvoice2.Khyh;      //开户银行
            ((System.Windows.Forms.Control)quantityText).Text = currentInvoice2.Xcrs;          //限乘人数
            ((System.Windows.Forms.Control)TotalAmountBox).Text = "0.00";   
        }

        /// <summary>
        /// Copies every buyer, vehicle and seller field of currentInvoice2 into its control, with
        /// text-changed handlers detached for the whole copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BindInvoiceToControls()
        {
            UnbindTextChanged();
            ((System.Windows.Forms.Control)CodeCombo).Text = currentInvoice2.Gfmc;
            ((System.Windows.Forms.Control)NameCombo).Text = currentInvoice2.Gfsh;
            ((System.Windows.Forms.Control)NumberCombo).Text = currentInvoice2.Sfzh_zzjgdm;
            ((System.Windows.Forms.Control)MultiCombo3).Text = currentInvoice2.Cllx;
            ((System.Windows.Forms.Control)InvoiceNoTextBox).Text = currentInvoice2.Cpxh;
            ((System.Windows.Forms.Control)DateBox).Text = currentInvoice2.Cd;
            ((System.Windows.Forms.Control)secondaryText).Text = currentInvoice2.Hgzh;
            ((System.Windows.Forms.Control)remarkText).Text = currentInvoice2.Jkzmsh;
            ((System.Windows.Forms.Control)textBox5).Text = currentInvoice2.Sjdh;
            ((System.Windows.Forms.Control)comboBox1).Text = currentInvoice2.Fdjhm;
            ((System.Windows.Forms.Control)amountText).Text = currentInvoice2.Clsbdh_cjhm;
            ((System.Windows.Forms.Control)AmountBox).Text = currentInvoice2.Sccjmc;
            ((System.Windows.Forms.Control)sellerPhoneText).Text = currentInvoice2.Dh;
            ((System.Windows.Forms.Control)sellerAccountText).Text = currentInvoice2.Zh;
            ((System.Windows.Forms.Control)sellerAddressText).Text = currentInvoice2.Dz;
            ((System.Windows.Forms.Control)sellerBankText).Text = currentInvoice2.Khyh;
            ((System.Windows.Forms.Control)textBox14).Text = currentInvoice2.Dw;
            ((System.Windows.Forms.Control)quantityText).Text = currentInvoice2.Xcrs;
            BindTextChanged();
        }

        /// <summary>
        /// Opens a saved invoice. param "1" opens it read-only: toolButton4 is disabled and
        /// pictureBox1 is shown. Any other value leaves it editable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadInvoice(InvoiceInfo fpxx, string param) //打开一张发票，并将其设为可编辑或只读
        {
            //将票种选项设为相应的值
            ShowInvoiceTypeTitle(fpxx.fplx, fpxx.fpdm);
            this.Text = "车辆发票录入";
            DateTime kprqTime;
            // An issue date that can be parsed is rewritten in year-month-day Chinese form before
            // the Invoice is built from fpxx. Text that cannot be parsed is kept as it is.
            if (DateTime.TryParse(fpxx.kprq, out kprqTime))
            {
                fpxx.kprq = kprqTime.ToString("yyyy年MM月dd日");
            }
            // Invoice.TypeByte must hold at least 48 bytes. Bytes 0–31 become the key and bytes
            // 32–47 the IV; if it is shorter, Array.Copy throws.
            byte[] Kb = BusinessObject.Invoice.TypeByte;
            byte[] key = new byte[32];
            Array.Copy(Kb, 0, key, 0, 32);

            byte[] iv = new byte[16];
            Array.Copy(Kb, 32, iv, 0, 16);
            // The encrypted "DS" plus current timestamp, as UTF-16 bytes, is the basic-info
            // argument to the Invoice constructor.
            byte[] basicInfo = AES_Crypt.Encrypt(System.Text.Encoding.Unicode.GetBytes("DS" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), key, iv);

            // The static flag is cleared before constructing, so the new Invoice does not inherit
            // whatever value an earlier use left in it.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            // currentInvoice2 must be assigned before the display calls below, since each of them
            // reads from it.
            currentInvoice2 = new BusinessObject.Invoice(false, fpxx, basicInfo, null);
            ShowInvoiceCodeAndNumber();
            ShowSellerInfo();
            BindInvoiceToControls();

            // The token is the number of seconds elapsed since a fixed reference time, formatted
            // with a resource-table format string and encrypted with PrintTokenKey and
            // PrintTokenIv.
            DateTime baseTime = new DateTime(2013, 9, 10, 8, 34, 30);
            TimeSpan elapsed = DateTime.Now - baseTime;
            double seconds = elapsed.TotalSeconds;
            byte[] printToken = AES_Crypt.Encrypt(ToolUtil.GetBytes(seconds.ToString(ResourceStrings.StringTable.GetString(21260))), PrintTokenKey, PrintTokenIv);
            fpxx.Get_Print_Dj(null, 0, printToken);

            ((System.Windows.Forms.Control)label14).Text = fpxx.mw;
            ((System.Windows.Forms.ComboBox)RateCombo).DropDownStyle = ComboBoxStyle.DropDown;

            //获取商品行属性
            SplitGoodsFields(fpxx.skr, fpxx.zyspmc, fpxx.zyspsm);

            //设置税率
            ShowTaxRate();

            //设置合计金额、合计税额、价税合计数值
            ShowAmountInWords();



            bool flag2 = param.Equals("1");
            toolButton4.Enabled = !flag2;
            ((System.Windows.Forms.Control)pictureBox1).Visible = flag2;
        }


        /// <summary>
        /// Fills the read-only seller labels: seller name, seller tax id, tax office name and code,
        /// and the issuer.
        /// </summary>
        private void ShowSellerInfo()
        {
            //设置开票人、组织名称、税号、开票机构、开票机构代码
            ((System.Windows.Forms.Control)SellerNameLabel).Text = currentInvoice2.Xfmc;
            ((System.Windows.Forms.Control)SellerTaxIdLabel).Text = currentInvoice2.Xfsh;
            ((System.Windows.Forms.Control)TaxBureauNameLabel).Text = currentInvoice2.Zgswjg_mc;
            ((System.Windows.Forms.Control)TaxBureauCodeLabel).Text = currentInvoice2.Zgswjg_dm;
            ((System.Windows.Forms.Control)label3).Text = currentInvoice2.Kpr;
        }

        /// <summary>
        /// Shows the vehicle invoice title and the formatted invoice code for JDCFP invoices. Other
        /// invoice types leave the title and FocusLabel unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowInvoiceTypeTitle(InvoiceType2 a, string b)
        {
            string text = this.invoiceService.FormatNumber(b);
            if (a == InvoiceType2.JDCFP)
            {
                this.Text = "机动车销售统一发票电子发票";
                // A two-character formatted code is spaced out, so "ab" becomes "a b". Codes of
                // any other length are shown as returned.
                if (text.Length == 2)
                {
                    text = text.Substring(0, 1) + " " + text.Substring(1);
                }
                FocusLabel.Text = text;
            }
        }


        /// <summary>
        /// Clears the edit style of the three buyer combos and the vehicle-type combo.
        /// </summary>
        private void ResetEditStyles()
        {
            CodeCombo.Edit = EditStyle.Null;
            NameCombo.Edit = EditStyle.Null;
            NumberCombo.Edit = EditStyle.Null;
            MultiCombo3.Edit = EditStyle.Null;
        }

        /// <summary>
        /// Refills RateCombo with the rates allowed for this invoice type and authorised rate. It
        /// selects the entry whose DataValue matches the saved "Sale.SLV" setting, or the first
        /// entry when nothing is saved or nothing matches.
        /// </summary>
        private void LoadTaxRateList()
        {
            List<SLV> slvlist = invoiceHelper.GetSlvList(currentInvoice2.Fplx, currentInvoice2.GetSqSLv());

            ((System.Windows.Forms.ComboBox)RateCombo).Items.Clear();
            ((System.Windows.Forms.ComboBox)RateCombo).Items.AddRange(slvlist.ToArray());

            if (((System.Windows.Forms.ComboBox)RateCombo).Items.Count > 0)
            {
                string slv = PropertyUtil.GetValue("Sale.SLV", "");
                if (slv == "") //没有设置
                {
                    ((System.Windows.Forms.ListControl)RateCombo).SelectedIndex = 0;
                }
                else
                {
                    // index starts at 0, so a saved rate that matches no item falls back to the
                    // first entry.
                    int index = 0;
                    for (int i = 0; i < ((System.Windows.Forms.ComboBox)RateCombo).Items.Count; i++)
                    {
                        string SLvDataValue = ((SLV)((System.Windows.Forms.ComboBox)RateCombo).Items[i]).DataValue;
                        if (SLvDataValue == slv)
                        {
                            index = i;
                            break;
                        }
                    }
                    ((System.Windows.Forms.ListControl)RateCombo).SelectedIndex = index;
                }
            }


        }
        /// <summary>
        /// Writes the invoice's rate into RateCombo as text. An empty SLv leaves the combo
        /// unchanged.
        /// </summary>
        private void ShowTaxRate()
        {
            if (currentInvoice2.SLv == "")
            {
            }
            else
            {
                string StrSlv;

                // With classification coding on and a coding version set, payeeSuffix from
                // SplitGoodsFields decides the display. "1" shows FM0, "不征税" shows BZS0, and
                // anything else shows SLv as a percentage.
                if ((FLBM_lock.isFlbm()) && (currentInvoice2.Bmbbbh != ""))
                {
                  if (payeeSuffix == "1") ((System.Windows.Forms.Control)RateCombo).Text = "FM0";
                  else if(payeeSuffix == "不征税") ((System.Windows.Forms.Control)RateCombo).Text = "BZS0";
                  else
                  {
                        StrSlv = (double.Parse(currentInvoice2.SLv) * 100).ToString() + "%";
                        ((System.Windows.Forms.Control)RateCombo).Text = StrSlv;
                  }
                }
                else
                {
                    // Any SLv that parses to zero, such as "0" or "0.00", is shown as BZS0 when
                    // classification coding is on and as FM0 when it is off, instead of "0%".
                    if (((currentInvoice2.SLv != "0") && (double.Parse(currentInvoice2.SLv) == 0)) ||
                        (currentInvoice2.SLv == "0"))
                    { //如果是0 应该是不征 而不是 0%
                        if (FLBM_lock.isFlbm())
                        {
                            ((System.Windows.Forms.Control)RateCombo).Text = "BZS0";
                        }
                        else
                        {
                            ((System.Windows.Forms.Control)RateCombo).Text = "FM0";
                        }
                    }
                    else
                    {
                        // The rate fraction is scaled to a percentage. For example, SLv "0.17"
                        // becomes 17, shown as "17%".
                        StrSlv = (double.Parse(currentInvoice2.SLv) * 100).ToString() + "%";
                        ((System.Windows.Forms.Control)RateCombo).Text = StrSlv;
                    }
                    
                }
            }

        }

        /// <summary>
        /// Splits the invoice's goods fields on a separator from the resource table. It fills
        /// payeeSuffix, invoiceDate, invoiceCode and projectDescriptionDetail, and sets payeeName
        /// to "1" or "0" depending on whether a detail fragment matches the invoice's rate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SplitGoodsFields(string a, string b, string e)
        {
            projectDescriptionDetail = "";
            payeeName = "";
            payeeSuffix = "";
            invoiceDate = "";
            invoiceCode = "";
            // The same separator is used for both a and e.
            string text = ResourceStrings.StringTable.GetString(21200); //获取分割的分隔符
            string[] array = a.Split(new string[]
            {
                text
            }, StringSplitOptions.None);
            // Only a split into exactly two parts is used. For a = "X" + separator + "Y",
            // payeeName is "X" and payeeSuffix is "Y". Any other count leaves both empty.
            if (array.Length == 2)
            {
                payeeName = array[0];
                payeeSuffix = array[1];
            }
            // From e, part 0 becomes invoiceDate and part 1 becomes the detail text that is
            // searched below.
            array = e.Split(new string[]
            {
                text
            }, StringSplitOptions.None);
            if (array.Length == 2)
            {
                projectDescriptionDetail = array[1];
                invoiceDate = array[0];
            }


            invoiceCode = b;
            // payeeName is reset to "0" here, replacing anything taken from a above. From this
            // point it only records whether a matching fragment was found.
            payeeName = "0";
            // The detail text is cut at "|", "%" and "小计", with empty pieces dropped. For example,
            // "A|B%" gives "A" and "B".
            string[] array2 = projectDescriptionDetail.Split(new string[]
            {
                "|",
                "%" ,
                "小计",
            }, StringSplitOptions.RemoveEmptyEntries);
            bool flag = false;
            for (int i = 0; i < array2.Length; i++)
            {
                // The first fragment that yhzc_contain_slv accepts for the invoice's rate is kept
                // as the detail. If none is accepted, the detail is cleared.
                if (yhzc_contain_slv(array2[i], currentInvoice2.SLv, false))
                {
                    projectDescriptionDetail = array2[i];
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                payeeName = "1";
            }
            else
            {
                projectDescriptionDetail = "";
            }
        }

        /// <summary>
        /// Gives each buyer combo the same three columns: name, tax id, and ID or organisation
        /// code. showText chooses which column the combo displays. It also wires the lookup,
        /// autocomplete and selection handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfigureMultiCombox(AlritecMultiCombox combox, string showText)
        {
            combox.IsSelectAll = true;
            combox.buttonStyle = ButtonStyle.Select;
            combox.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "购买方名称", 100));
            combox.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "购买方识别号", 100));
            combox.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "身份证号/组织机构代码", 100));
            combox.ShowText = showText;
            combox.DrawHead = false;
            combox.AutoIndex = 0;
            // The button asks the customer service for matches. Typing triggers
            // LoadComboDataSource, and picking a row triggers FillFromSelectDict.
            combox.OnButtonClick += new EventHandler(OnComboButtonClick);
            combox.OnAutoComplate += new EventHandler(LoadComboDataSource);
            combox.OnSelectValue += new EventHandler(FillFromSelectDict);
            combox.AutoComplate = AutoComplateStyle.HeadWork;
        }

        #endregion private method

        /// <summary>
        /// Looks up buyers matching the combo's current text through the shared customer service
        /// and passes the results to SetComboTexts.
        /// </summary>
        private void OnComboButtonClick(object a, System.EventArgs b)
        {
            AlritecMultiCombox alritecMultiCombox = (AlritecMultiCombox)a;
            try
            {
                // The service is called by name with the typed text, 0, and the name-column key.
                object[] array = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("BU009CurCustomerService", new object[]
                {
                    alritecMultiCombox.Text,
                    0,
                    "购买方名称"
                });
                SetComboTexts(array);
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged. The combo keeps its text and the form stays
                // usable.
                logger.Error(ex);
            }
        }
    }
}
