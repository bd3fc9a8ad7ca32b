/*
 * Resets the electronic invoice form to a fresh blue or red invoice, and fills goods lines from a
 * product the user picks. RefreshData builds a new Invoice in the shared _fpxx field and carries
 * over the previous code, number, date and machine number. It then copies party details from the
 * combo boxes and resets the buttons and edit states. When a product is chosen,
 * _spmcBt_OnSelectValue finds the full goods record by name or by code and passes it to
 * ApplyGoodsRow. ApplyGoodsRow checks the goods code, the margin-tax rules and the tax rate, then
 * writes the fields into the current row of _fpxx and redraws it. ApplyTaxInclusiveMode then
 * relabels the code columns and locks or frees the tax-inclusive toggle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Print;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup;
using Alritec.Fwkp.Fptk;
using Alritec.Framework.Plugin.Core.Crypto;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : InvoiceForm
    {
        /// <summary>
        /// Replaces _fpxx with a new invoice and returns the form to a blank entry state; isRed
        /// selects a red invoice, which hides the list and discount buttons and disables printing.
        /// </summary>
        public void RefreshData(bool isRed)
        {
            // Cleared so the margin-tax rate comparison in ApplyGoodsRow does not use the rate
            // left over from the previous invoice.
            currentSlv = null;

            //如果备份了上次的信息，先将上次的信息保留
            string kprq = _fpxx.Kprq;
            // These are read before _fpxx is replaced, because the new Invoice would not hold
            // them; they are written back once the first goods row has been drawn.
            string fpdm = _fpxx.Fpdm;
            string fphm = _fpxx.Fphm;
            string jqbh = _fpxx.Jqbh;
            // The setting is stored as text, and only an exact "true" counts, both for the new
            // invoice and for the toggle button further down.
            string hsjbz = PropertyUtil.GetValue("HSJBZ_DZFP", "false");

            // The first 32 bytes of TypeByte become the AES key and the next 16 become the IV, so
            // TypeByte must hold at least 48 bytes or Array.Copy throws.
            byte[] authCode = BusinessObject.Invoice.TypeByte;
            byte[] Key = new byte[32];
            Array.Copy(authCode, 0, Key, 0, 32);
            byte[] IV = new byte[16];
            Array.Copy(authCode, 32, IV, 0, 16);
            // The fixed label plus today's date, as UTF-16 bytes, is encrypted and passed to the
            // Invoice constructor, so this value changes from day to day.
            byte[] info_with_time = System.Text.Encoding.Unicode.GetBytes("开票员" + DateTime.Now.ToString("yyyy-MM-dd"));
            byte[] info_with_time_crypt = AES_Crypt.Encrypt(info_with_time, Key, IV);

            // Set to false before the constructor runs, so the new Invoice sees the static flag as
            // false.
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            // The invoice type is taken from the old object, so a refresh keeps the current
            // invoice type.
            _fpxx = new BusinessObject.Invoice(isRed, false, hsjbz.Equals("true"), _fpxx.Fplx, info_with_time_crypt, null);
            _fpxx.Bmbbbh = this.getbmbbbh();
            _fpxx.SetZyfpLx(zyfpType);

            // Every fresh invoice starts with one default goods row, which is then drawn as grid
            // row 0.
            _fpxx.AddSpxx(this._SetDefaultSpsm(), this._SetDefaultSpsLv(), zyfpType);

            base._DataGridView.Rows.Clear();
            this._ShowDataGrid(base._DataGridView, _fpxx.GetSpxx(0), 0);

            _fpxx.Fpdm = fpdm;
            _fpxx.Fphm = fphm;
            _fpxx.Kprq = kprq;
            // The issuer is always the logged-in user's name, while the payee and reviewer come
            // from whatever the combos show at this moment.
            _fpxx.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
            //收款人复核人
            _fpxx.Skr = payeeCombo.Text;
            _fpxx.Fhr = reviewerCombo.Text;

            _fpxx.Jqbh = jqbh;

            // Fills one party's fields from the invoice service before the combo values are copied
            // in below.
            this.FillPartyInfo2();
            base._ChaeButton.Enabled = true;
            base._ChaeButton.Checked = false;
            if (isDetailMode)
            {
                this.ApplyBusinessTypeSelection();
            }


            // Buyer fields are always copied from the combos, and seller fields only when
            // checkBuyerTaxId is set; with checkBuyerTaxId set, these buyer values replace the
            // ones FillPartyInfo2 just wrote, because they come last.
            _fpxx.Gfmc = buyerNameCombo.Text;
            _fpxx.Gfsh = buyerTaxIdCombo.Text;
            _fpxx.Gfdzdh = buyerAddressCombo.Text;
            _fpxx.Gfyhzh = buyerBankCombo.Text;
            if (checkBuyerTaxId)
            {
                this.ddbMore.ToolTipText = "选项“销货单位”";
                _fpxx.Xfmc = sellerNameCombo.Text;
                _fpxx.Xfsh = sellerTaxIdCombo.Text;
                _fpxx.Xfdzdh = cmbGFYHZH.Text;
                _fpxx.Xfyhzh = sellerBankCombo.Text;
            }

            // Marks the grid as not loaded and clears any red-invoice code and pending edit before
            // LoadAllControls runs.
            gridLoaded = false;
            RedInvoiceCode = string.Empty;
            hasPendingEdit = false;
            this.LoadAllControls();
            // When offline, the seller bank and address lists are filled from the service's server
            // address and phone values.
            if (!invoiceService.IsOnline())
            {
                this.LoadSellerBankOptions(invoiceService.GetBankAccount());
                this.LoadSellerAddressOptions(invoiceService.GetAddressAndPhone());
            }
            this._DataGridView.ReadOnly = false;
            base._SetDataGridReadOnlyColumns(_DataGridView);
            this._SetHzxx();
            base._AddRowButton.Enabled = true;
            base._DelRowButton.Enabled = true;

            // The refresh button's checked state follows whether the invoice is red.
            btnRefresh.Checked = isRed;
            //红票
            if (isRed)
            {
                _QingdanButton.Visible = false;
                _ZhekouButton.Visible = false;
                btnPrint.Enabled = false;
            }
            else
            {
                //专用发票的时候将清单按钮隐藏
                if (TaxCardInstance.StateInfo.CompanyType != 0 && _fpxx.Fplx == InvoiceType2.ZYFP)
                {
                    _QingdanButton.Visible = false;
                }
                else
                {
                    _QingdanButton.Visible = true;
                }
                _QingdanButton.Visible = false;     //电子发票01种不显示销货清单

                _ZhekouButton.Visible = true;
                btnPrint.Enabled = true;
                if (!this.checkBuyerTaxId && !this.isDetailMode)
                {
                    this.RemoveEmptySlvItem();
                }
            }

            _HsjbzButton.Enabled = true;
            _HsjbzButton.Checked = hsjbz.Equals("true");

            // One side is made read-only: the seller combos when checkBuyerTaxId is set, the buyer
            // combos otherwise.
            if (checkBuyerTaxId)
            {
                sellerNameCombo.Edit = EditStyle.UnEdit;
                sellerTaxIdCombo.Edit = EditStyle.UnEdit;
                cmbGFYHZH.Edit = EditStyle.UnEdit;
                sellerBankCombo.Edit = EditStyle.UnEdit;
            }
            else
            {
                buyerNameCombo.Edit = EditStyle.UnEdit;
                buyerTaxIdCombo.Edit = EditStyle.UnEdit;
                buyerAddressCombo.Edit = EditStyle.UnEdit;
                buyerBankCombo.Edit = EditStyle.UnEdit;
            }
        }

        /// <summary>
        /// Writes the service's values into the buyer fields when checkBuyerTaxId is set, and into
        /// the seller fields otherwise; the seller address-phone field is set from GetAddressAndPhone only
        /// when offline.
        /// </summary>
        private void FillPartyInfo2()
        {
            string taxCode = invoiceService.GetTaxCode();
            string corporation = invoiceService.GetCorporation();
            string addressAndPhone = invoiceService.GetAddressAndPhone();
            if (this.checkBuyerTaxId)
            {
                _fpxx.Gfsh = taxCode;
                _fpxx.Gfmc = corporation;
                _fpxx.Gfdzdh = addressAndPhone;
            }
            else
            {
                _fpxx.Xfsh = taxCode;
                _fpxx.Xfmc = corporation;
                if (!invoiceService.IsOnline())
                {
                    _fpxx.Xfdzdh = addressAndPhone;
                }
            }
        }

        private void LoadPayeeAndReviewers()
        {
            //回显收款人
            object[] objSKR;
            // A null reply leaves both combos untouched; otherwise element 0 must be a
            // List<string> of names.
            objSKR = ServiceFactory.InvokePubService("SN_Get_ListSkr", null);
            if (objSKR != null)
            {
                // Change handlers are detached while the data source and text are set, so these
                // assignments do not fire them, and are attached again at the end.
                UnbindChangeHandlers();
                DataTable skrDataTable = new DataTable();
                DataColumn colSkr = new DataColumn("skrmc");
                skrDataTable.Columns.Add(colSkr);
                List<string> skrList = objSKR[0] as List<string>;
                foreach (string skr in skrList)
                {
                    skrDataTable.Rows.Add(new object[] { skr });
                }
                var llr = PropertyUtil.GetValue("BJLLR", string.Empty);
                // Both combos share one DataTable of names; the text shown is the saved setting,
                // which need not appear in the list.
                payeeCombo.DataSource = skrDataTable;
                payeeCombo.Text = llr;
                //回显复核人
                var decr = PropertyUtil.GetValue("BJDECR", string.Empty);
                reviewerCombo.DataSource = skrDataTable;
                reviewerCombo.Text = decr;
                BindChangeHandlers();
            }
        }

        /// <summary>
        /// Relabels the goods-code columns and sets the tax-inclusive toggle. With isSalerTax true
        /// the toggle is forced on and disabled; otherwise it follows _fpxx.Hsjbz and stays
        /// enabled. The list form's button is set the same way when the invoice has a list (Qdbz)
        /// and listFillForm exists.
        /// </summary>
        private void ApplyTaxInclusiveMode(CustomStyleDataGrid _DataGridView_1, bool isSalerTax)
        {
            if (isSalerTax)
            {
                _DataGridView_1.Columns["spbm"].HeaderText = "收票商品编码";
                _DataGridView_1.Columns["spbhsl"].HeaderText = "收票商品编号零税率";
                // The handler is removed while Checked changes, so forcing the toggle on does not
                // run _hsjbzButton_Click, and is then added back once so it is attached only once.
                this._HsjbzButton.Click -= new EventHandler(this._hsjbzButton_Click);
                this._HsjbzButton.Checked = true;
                this._HsjbzButton.Enabled = false;
                this._HsjbzButton.Click += new EventHandler(this._hsjbzButton_Click);

                if (_fpxx.Qdbz)
                {
                    if (listFillForm != null)
                    {
                        this._DataGridView.Columns["spbm"].HeaderText = "收票商品编码";
                        this._DataGridView.Columns["spbhsl"].HeaderText = "收票商品编号零税率";
                        listFillForm.checkButton.Click -= new EventHandler(this._hsjbzButton_Click);
                        listFillForm.checkButton.Checked = true;
                        listFillForm.checkButton.Enabled = false;
                        listFillForm.checkButton.Click += new EventHandler(this._hsjbzButton_Click);
                    }
                }
            }
            else
            {
                if (_fpxx.Hsjbz)
                {
                    _DataGridView_1.Columns["spbm"].HeaderText = "收票商品编码";
                    _DataGridView_1.Columns["spbhsl"].HeaderText = "开票商品编码零税率";
                }
                else
                {
                    _DataGridView_1.Columns["spbm"].HeaderText = "开票商品编码";
                    _DataGridView_1.Columns["spbhsl"].HeaderText = "收票商品编号零税率";
                }
                this._HsjbzButton.Enabled = true;
                this._HsjbzButton.Checked = _fpxx.Hsjbz;
                if (_fpxx.Qdbz)
                {
                    if (listFillForm != null)
                    {
                        if (_fpxx.Hsjbz)
                        {
                            _DataGridView.Columns["spbm"].HeaderText = "收票商品编码";
                            _DataGridView.Columns["spbhsl"].HeaderText = "开票商品编码零税率";
                        }
                        else
                        {
                            _DataGridView.Columns["spbm"].HeaderText = "开票商品编码";
                            _DataGridView.Columns["spbhsl"].HeaderText = "收票商品编号零税率";
                        }
                        listFillForm.checkButton.Enabled = true;
                        listFillForm.checkButton.Checked = _fpxx.Hsjbz;
                    }
                }
            }
        }
        /// <summary>
        /// Checks a goods record and writes it into the current row of _fpxx. Indexes used: 0 goods
        /// number, 1 name, 3 rate, 4 tax item, 5 spec, 6 unit, 7 price, 8 tax-inclusive price flag,
        /// 10 zero-rate marker, 11 goods code, 12 preferential flag, 15 preferential note. Most
        /// failed checks clear the product name box and return early.
        /// </summary>
        private void ApplyGoodsRow(CustomStyleDataGrid _DataGridView_1, object[] objSPXX)
        {
            if (objSPXX != null)
            {
                // A goods code starting with "***" blanks the rate, sets index 12 to "1" and sets
                // indexes 13 and 15 to "0".
                if (objSPXX[11].ToString().Trim().StartsWith("***"))
                {
                    objSPXX[3] = "";
                    objSPXX[13] = objSPXX[15] = "0";
                    objSPXX[12] = "1";
                }
            }
            // In isWM mode the code and preferential fields are blanked, and the code checks below
            // are also skipped.
            if (isWM() && objSPXX != null && objSPXX.Length > 15)
            {
                objSPXX[11] = "";
                objSPXX[12] = "";
                objSPXX[14] = "";
                objSPXX[15] = "";
            }

            // A current cell is required; its row index is the row that every setter below writes
            // to.
            int iRow = _DataGridView_1.CurrentCell.RowIndex;
            bool iret = false;
            //判断商品编号查询里面是否存在
            if (objSPXX != null && objSPXX.Length > 15)
            {
                if (!isWM())
                {
                    // A record flagged preferential but with no note is first passed to Update_SP;
                    // if that returns false, the goods number is reported as not found.
                    if (objSPXX[12].ToString() == "1" && objSPXX[15].ToString().Trim() == "")
                    {
                        if (!this.Update_SP(objSPXX))
                        {
                            MessageBox.Show("该商品编号不存在！");
                            return;
                        }
                    }

                    // Checks the code with the service; a null reply skips this check instead of
                    // failing it.
                    object[] objRes = ServiceFactory.InvokePubService("SN_IsExsit_Spbm", new object[2] { objSPXX[11].ToString(), true });
                    if (objRes != null)
                    {
                        bool bRes = bool.Parse(objRes[0].ToString());
                        if (!bRes)
                        {
                            this._spmcBt.Text = "";
                            MessageManager.ShowMsgBox("商品编码比对校验", new string[] { "商品编码比对不成功", "请重新编辑该行！" });
                            return;
                        }
                    }
                }
                //差额征税
                if (_ChaeButton.Checked)
                {
                    bool xt = this.isXT(objSPXX[1].ToString());
                    if (xt)
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-244102", new string[] { "平台当前开具的差额征税蓝字发票无发票项目，请相关企业在差额征税开票系统完成开票操作！" });
                        return;
                    }

                    // The rate fraction is multiplied by 100 and "%" is appended, to match
                    // currentSlv's text; the zero test compares text, so only "0.00" or the index
                    // 10 marker "1" triggers it.
                    string stlv = (objSPXX[3].ToString().Trim() == "" ? 0 : double.Parse(objSPXX[3].ToString()) * 100).ToString() + "%";
                    if (objSPXX[10].ToString().Trim() == "1" || objSPXX[3].ToString().Trim() == "0.00")
                    {
                        //差额征税的发票不能开具零税率的发票
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-244102", new string[] { "差额征税的发票不允许开具税率为零的特殊商品，请重新选择商品！" });
                        return;
                    }
                    else
                    {
                        if (currentSlv != null)
                        {
                            string curSL = currentSlv.ToString();//当前预设行的税率,如果预设行税率和选中的商品税率不等且输入了预设行，就报错。
                            if (curSL.ToString() != stlv &&  _fpxx.GetSpxxs().Count > 1)
                            {
                                this._spmcBt.Text = "";
                                MessageManager.ShowMsgBox("INP-244102", new string[] { "对不起，差额征税的发票税率应一致，请重新选择商品！" });
                                return;
                            }
                        }
                    }
                }

                //根据当前所选择的商品名称获取相应的税率这栏提供下拉选项(包括相应的数量)
                string strSLV = objSPXX[3].ToString();
                string strLslbs = objSPXX[10].ToString();
                decimal decSLV = 0;
                decimal.TryParse(strSLV, out decSLV);
                string strSPBM = objSPXX[11].ToString().Trim();
                // Codes shorter than 19 characters are padded with trailing zeros, e.g. "1010101"
                // becomes "1010101000000000000".
                if (!isWM() && strSPBM.Length < 19)
                {
                    strSPBM = strSPBM.PadRight(19, '0');
                }
                string strXSYH = objSPXX[12].ToString().Trim();
                string strYHSM = objSPXX[15].ToString().Trim();
                string strZXBM = objSPXX[14].ToString().Trim();
                _fpxx.SetSpbh(iRow, objSPXX[0].ToString());
                iret = _fpxx.SetFlbm(iRow, strSPBM);
                iret = _fpxx.SetYhsm(iRow, strYHSM);

                // The rate list is rebuilt for this invoice type before FillSlvComboBox and the
                // matching below use it.
                this.comboBox_SLV.Items.Clear();
                this.comboBox_SLV.Items.AddRange(GetSlvList(_fpxx.Fplx));

                // The flag is inverted before SetXsyh: "1" becomes "0", and any other value
                // becomes "1".
                strXSYH = strXSYH == "1" ? "0" : "1";   //接口方法和数据库字段返回值相反
                iret = _fpxx.SetXsyh(iRow, strXSYH);
                this.FillSlvComboBox(iRow);


                bool bRes1 = false;
                int iIndex = 0;
                if (this.comboBox_SLV.Items != null)
                {

                    //零税
                    if (strYHSM == "免税" || strYHSM == "不征税")
                    {
                        foreach (object obj in this.comboBox_SLV.Items)
                        {
                            if (this.comboBox_SLV.Items[iIndex].ToString() == strYHSM)
                            {
                                bRes1 = true;
                                break;
                            }
                            iIndex++;
                        }
                    }
                    else
                    {
                        //非零税
                        foreach (object obj in this.comboBox_SLV.Items)
                        {
                            decimal dcySL = 0;
                            decimal.TryParse(GetSL(obj.ToString()), out dcySL);
                            if (decimal.Compare(dcySL, decSLV) == 0)
                            {
                                bRes1 = true;
                                break;
                            }
                            iIndex++;
                        }
                    }

                }

                //如果货物的税率在该选项列表中，则选中
                if (!bRes1)
                {
                    this._spmcBt.Text = "";
                    _fpxx.SetFlbm(iRow, "");
                    MessageManager.ShowMsgBox("注意商品税率，所选商品的税率和您选择的税控设备的税率不对应(可能是商品名称，单价输入不正确)！");
                    return;
                }
                else
                {
                    ((System.Windows.Forms.ListControl)(this.comboBox_SLV)).SelectedIndex = iIndex;

                    // This check runs after the rate is selected, so the fields written earlier
                    // stay in the row when a DZFP zero-rate special item is refused.
                    if (_fpxx.Fplx == InvoiceType2.DZFP && decSLV == 0 && strLslbs == "1")
                    {
                        MessageManager.ShowMsgBox("注意商品税率，普通发票不允许开具税率为零的特殊商品，请重新选择商品！");
                        return;
                    }
                }
                string spmc = objSPXX[1].ToString();
                // A blank name or "0" is stored as an empty name.
                if (spmc.Trim() == "" || spmc.Trim() == "0")
                {
                    spmc = "";
                }
                iret = _fpxx.SetSpmc(iRow, spmc);
                // The jshj cell and SL value are blanked before the rate is set, so values from
                // the row's previous product are not kept.
                _DataGridView_1.Rows[iRow].Cells["jshj"].Value = "";
                _fpxx.SetSL(iRow, "");
                iret = _fpxx.SetSLv(iRow, objSPXX[3].ToString());
                // A failed setter leaves its error code and parameters on _fpxx, and these are
                // shown as the message.
                if (!iret)
                {
                    MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                    return;
                }
                iret = _fpxx.SetSpsm(iRow, objSPXX[4].ToString());
                iret = _fpxx.SetGgxh(iRow, objSPXX[5].ToString());
                string strJLDW = objSPXX[6].ToString();
                // In detail mode the unit is always the fixed list-reference text instead of the
                // product's own unit.
                if (this.isDetailMode)
                {
                    strJLDW = "详见销货清单";
                }
                iret = _fpxx.SetJLdw(iRow, strJLDW);
                //获取含税标志
                bool isHSJBZ = _fpxx.Hsjbz;
                _fpxx.Hsjbz = (objSPXX[8].ToString().Equals("1"));
                //如果发票类型是成品油专票通道的则将金额设为""
                if (_fpxx.ZyfpLx == ZYFP_LX.ZYFP_ETONGDAO)
                {
                    iret = _fpxx.SetDj(iRow, "");
                }
                else
                {
                    iret = _fpxx.SetDj(iRow, objSPXX[7].ToString().Trim());
                }
                //设置回初始值
                _fpxx.Hsjbz = isHSJBZ;

                iret = _fpxx.SetDjHsjbz(iRow, objSPXX[8].ToString().Equals("1"));
                if (!iret)
                {
                    MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                    return;
                }

                _ShowDataGrid(_DataGridView_1, _fpxx.GetSpxx(iRow), iRow);

                // Column labels and the toggle are adjusted only outside detail mode; ZYFP_HYSY
                // invoices get the forced tax-inclusive setup.
                if (!this.isDetailMode)
                {
                    //更改栏属性
                    if (_fpxx.ZyfpLx == ZYFP_LX.ZYFP_HYSY)
                    {
                        ApplyTaxInclusiveMode(_DataGridView_1, true);
                    }
                    else
                    {
                        ApplyTaxInclusiveMode(_DataGridView_1, false);
                    }
                }
                // The product box shows the name only after every check has passed.
                this._spmcBt.Text = spmc;
            }
            _DataGridView_1.Focus();
        }

        /// <summary>
        /// Uses the list grid when it exists, and the main grid otherwise. Outside isWM, a
        /// selection without a code is looked up by name and rate, and an SP-sourced selection
        /// without a name is looked up by code. Every other selection goes to _SpmcOnSelectValue
        /// unchanged.
        /// </summary>
        public override void _spmcBt_OnSelectValue(Object sender, EventArgs e)
        {
            Dictionary<string, string> dictRes = _spmcBt.SelectDict;
            CustomStyleDataGrid _DataGridView_1 = this._DataGridView_qd == null ? this._DataGridView : this._DataGridView_qd;
            if (dictRes["spbm"].ToString() == "" && !this.isWM())
            {
                object[] param = new object[4] { dictRes["spmc"], "", dictRes["taxRate"], true };
                object[] objSPXX = ServiceFactory.InvokePubService("SN_SearchSp", param);
                // A null lookup clears the name; ApplyGoodsRow then only refocuses the grid,
                // because each of its other steps needs a record.
                if (objSPXX == null)
                    this._spmcBt.Text = "";
                this.ApplyGoodsRow(_DataGridView_1, objSPXX);
            }
            else if (dictRes["spmcSource"].ToString() == "SP" && dictRes["spmc"].ToString() == "" && !this.isWM())
            {
                object[] param = new object[5] { "", "", "", "", dictRes["spbm"].ToString() };
                object[] objSPXX = ServiceFactory.InvokePubService("SN_SearchSp", param);
                if (objSPXX == null)
                    this._spmcBt.Text = "";
                this.ApplyGoodsRow(_DataGridView_1, objSPXX);
            }
            else
            {
                _SpmcOnSelectValue(_DataGridView_1, dictRes);
            }
        }
    }
}
