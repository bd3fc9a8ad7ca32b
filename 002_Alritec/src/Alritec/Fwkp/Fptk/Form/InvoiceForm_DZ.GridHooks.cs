/*
 * Fills and checks an electronic VAT invoice entry form by sending grid edits into the _fpxx
 * invoice object and copying its totals and rate choices back into labels and combo boxes. Rate
 * choices start from the comma-separated string returned by _fpxx.GetSqSLv(): FillSlvComboBox
 * merges it with per-item rates for one row, while _GetSLvList rebuilds only the DZFP list, sorted
 * by CompareSlvDescending. Each cell edit calls one _fpxx setter, and when that setter fails the
 * message for _fpxx.GetCode() is shown before the base handler runs. Import reads an XML invoice
 * file, checks its DDH value with ValidateRedNum, copies the data into _fpxx through
 * invoiceService and then locks the buyer fields and the grid. The detail-list dialog is built in
 * _InitQingdanForm, shown once by _ShowQingdanForm and checked in QingdanFormClosing.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using log4net;
using System.Xml;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_DZ : InvoiceForm
    {
        #region 方法重写


        /// <summary>
        /// 设置在税率Combox中可以选择的税率
        /// </summary>
        /// <param name="m_CurrentRow"></param>
        private void FillSlvComboBox(int m_CurrentRow)
        {
            // Builds the rate choices for one row. m_CurrentRow must index an existing item,
            // because the list indexer throws on a row that is out of range.
            List<Dictionary<InvoiceItemField, string>> spxxs = _fpxx.GetSpxxs();
            Dictionary<InvoiceItemField, string> currSpxx = spxxs[m_CurrentRow];
            string spmc = currSpxx[InvoiceItemField.SPMC];
            string taxRate_SP = currSpxx[InvoiceItemField.SPSLV];

            // When the service is online, the item name and the row's own rate are blanked.
            // yhzc2slv, GetSYSlv and the name checks below therefore all receive empty strings.
            if (invoiceService.IsOnline())
            {
                spmc = ""; 
                taxRate_SP = "";
            }

            string se = currSpxx[InvoiceItemField.SPSE];
            string sl = "";
            sl = _fpxx.GetSqSLv();
            bool containsYhzc = false; 
            // The authorized rates are comma-separated. Entries that are not numbers stay here
            // only for the containsYhzc check, and the TryParse loop below drops them.
            string[] temp1 = sl.Split(',');
            // containsYhzc records that one of the special entries was authorized. Later it lets a
            // zero rate offer the plain "0%" choice.
            if (
                temp1.Contains("零税率") ||
                temp1.Contains("免税商品") ||
                temp1.Contains(StaticConstant.gc_s_slv17)
                )
            {
                containsYhzc = true;
            }
            string[] taxRates = GetSYSlv(taxRate_SP, false);
            // A row rate that starts with "***" clears both rate sources and the flag, so only
            // rates from yhzc2slv(spmc) can still reach the list.
            if (taxRate_SP.StartsWith("***"))
            {
                temp1 = new string[0];
                taxRates = new string[0];
                containsYhzc = false;
            }
            List<string> tempTaxRateList = new List<string>();
            tempTaxRateList.AddRange(yhzc2slv(spmc));
            tempTaxRateList.AddRange(temp1.ToList());
            tempTaxRateList.AddRange(taxRates.ToList());
            List<double> taxRateList = new List<double>();
            foreach (var item in tempTaxRateList)
            {
                double taxRate = 0;
                if (double.TryParse(item, out taxRate))
                {
                    taxRateList.Add(taxRate);
                }
            }
            // Duplicates are removed and the first occurrence is kept. For example, "0.13" coming
            // from two sources yields a single 0.13.
            taxRateList = taxRateList.GroupBy(t=>t).Select(t=>t.First()).ToList();

            comboBox_SLV.Items.Clear();
            List<SLV> list = new List<SLV>();
            if ((_fpxx != null))
            {
                // Sort followed by Reverse gives descending order, so {0.03, 0.13, 0.06} becomes
                // 0.13, 0.06, 0.03.
                taxRateList.Sort();
                taxRateList.Reverse();
                // When checkBuyerTaxId is set, the parsed rates are ignored and only zero-rate
                // entries are offered. These are a CEZS "0%" entry unless the row rate starts with
                // "***", plus entries for gc_s_slv1 and gc_s_slv18 when the name contains them. If
                // isFlbm() is false, only one CEZS entry is added.
                if (checkBuyerTaxId)
                {
                    if (FLBM_lock.isFlbm())
                    {
                        if (!taxRate_SP.StartsWith("***"))
                        {
                            list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.CEZS, "零税率", "0%", "0%"));
                            
                        }

                        // The second operand re-reads the row's stored name, so the check can
                        // still match after the online blanking whenever the service is
                        // initialized.
                        if (spmc.Contains(StaticConstant.gc_s_slv1) ||
                            (invoiceService.IsInitialized() && currSpxx[InvoiceItemField.SPMC].Contains(StaticConstant.gc_s_slv1)))
                        {
                            list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, "零税率", StaticConstant.gc_s_slv1, StaticConstant.gc_s_slv1));
                        }

                        if (spmc.Contains(StaticConstant.gc_s_slv18) ||
                            (invoiceService.IsInitialized() && currSpxx[InvoiceItemField.SPMC].Contains(StaticConstant.gc_s_slv18)))
                        {
                            list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, "零税率", StaticConstant.gc_s_slv18, StaticConstant.gc_s_slv18));
                        }
                    }
                    else
                    {
                        list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.CEZS, "零税率", StaticConstant.gc_s_slv1, StaticConstant.gc_s_slv1));
                    }
                }
                else
                {
                    foreach (var item in taxRateList)
                    {
                        double slvValue = (double)item;
                        // A zero rate expands into labelled entries that depend on the name and on
                        // containsYhzc. The exact comparison with 0 holds because a "0" entry
                        // parses to exactly zero.
                        if (slvValue == 0)
                        {
                            if (!FLBM_lock.isFlbm())
                            {
                                list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, "零税率", StaticConstant.gc_s_slv1, StaticConstant.gc_s_slv1));

                            }
                            else
                            {
                                if (spmc.Contains(StaticConstant.gc_s_slv5) || containsYhzc)
                                {
                                    list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, "零税率", "0%", "0%"));

                                }

                                if (spmc.Contains(StaticConstant.gc_s_slv1))
                                {
                                    list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, "零税率", StaticConstant.gc_s_slv1, StaticConstant.gc_s_slv1));
                                }

                                if (spmc.Contains(StaticConstant.gc_s_slv18))
                                {
                                    list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, "零税率", StaticConstant.gc_s_slv18, StaticConstant.gc_s_slv18));
                                }
                            }
                        }
                        else if (slvValue == 0.015)
                        {
                            continue;
                        }
                        else
                        {
                            // The display text is the rate times 100 followed by "%", so 0.13
                            // shows as "13%". The value text is slvValue.ToString(), not the
                            // original string.
                            string taxRate = (slvValue * 100).ToString() + "%";
                            list.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, slvValue.ToString(), taxRate, taxRate));
                        }
                    }
                }
            }
            // Items were cleared above, so the box holds only the entries built in this call.
            comboBox_SLV.Items.AddRange(list.ToArray());
        }

        protected override void _dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // 根据DataGridView准确获取行数和列数
            CustomStyleDataGrid dataGridView = (CustomStyleDataGrid)sender;
            // Each column index maps to one _fpxx setter: 0 name, 1 spec, 2 unit, 3 quantity, 4
            // price, 5 amount, 6 rate, 7 tax. Each setter returns false on rejected input.
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            object obj = dataGridView.Rows[row].Cells[col].Value;
            // A null cell value is treated as empty text.
            string str_cellText = obj == null ? "" : obj.ToString();
            bool result = false;
            switch (col)
            {
                case 0:
                    // Blank text and the "免税商品" label are both stored as an empty name.
                    if (str_cellText.Trim() == "" || str_cellText.Trim() == "免税商品")
                    {
                        str_cellText = "";
                    }

                    result = _fpxx.SetSpmc(row, str_cellText);

                    // In detail mode, every name edit resets the row's unit to "000". _AddSpxx
                    // sets the same value, and _SetReadOnlyColumns locks column 2 in this mode.
                    if (isDetailMode)
                    {
                        _fpxx.SetJLdw(row, "000");
                    }

                    break;

                case 1:
                    result = _fpxx.SetGgxh(row, str_cellText);
                    break;

                case 2:
                    result = _fpxx.SetJLdw(row, str_cellText);
                    break;

                case 3:
                    result = _fpxx.SetSL(row, str_cellText);
                    break;

                case 4:
                    result = _fpxx.SetDj(row, str_cellText);
                    break;

                case 5:
                    result = _fpxx.SetJe(row, str_cellText);
                    break;

                case 6:
                    // For ZYFP invoices of kind HYSY, the kind is applied again before the rate.
                    // If that fails, the rate is left unset and the failure message is shown.
                    if (_fpxx.Fplx == InvoiceType2.ZYFP)
                    {
                        ZYFP_LX zyfpLx = _fpxx.ZyfpLx;

                        if (zyfpLx == ZYFP_LX.HYSY)
                        {
                            result = _fpxx.SetZyfpLx(zyfpLx);

                            if (!result)
                                break;
                        }
                    }

                    result = _fpxx.SetSLv(row, str_cellText);
                    break;

                case 7:
                    result = _fpxx.SetSe(row, str_cellText);
                    break;

                default:
                    break;
            }

            if (!result)
            {
                // The message comes from the code and params that the failed setter left on _fpxx.
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
            }

            // cellEndEdit passes the outcome of the setter to the base handler, which runs whether
            // or not the setter succeeded.
            cellEndEdit = result;

            base._dataGridView_CellEndEdit(sender, e);

        }


        protected override void _SetHzxx()
        {
            // lblHJJE shows the total amount, lblDiscount the total tax and lblTax the
            // tax-inclusive total. lblTotal shows that same inclusive total in capital money
            // words, and decimal.Parse throws if GetHjJeHs returns non-numeric text.
            this.lblHJJE.Text = "合计：" + _fpxx.GetHjJe();
            this.lblDiscount.Text = "合计：" + _fpxx.GetHjSe();
            this.lblTax.Text = "合计：" + _fpxx.GetHjJeHs();
            this.lblTotal.Text = ToolUtil.RMBToDaXie(decimal.Parse(_fpxx.GetHjJeHs()));
        }



        /// <summary>
        /// 重写清单开具方法
        /// </summary>
        protected override void _InitQingdanForm()
        {

            // A new dialog is built on every call, tied to the invoice code and number, and
            // _onlyShow is passed through to it.
            listFillForm = new QingDanTianKai(_onlyShow, _fpxx.Fpdm, _fpxx.Fphm, true);


            listFillForm.Fplx = _fpxx.Fplx;

            // The dialog grid uses tax-inclusive mode only when the invoice kind is HYSY.
            if (_fpxx.ZyfpLx == ZYFP_LX.HYSY)
            {
                ApplyTaxInclusiveMode(listFillForm.dataGrid, true);
            }
            else
            {
                ApplyTaxInclusiveMode(listFillForm.dataGrid, false);
            }

            // The base class wires the dialog grid and its check, remove, add and edit buttons to
            // this form.
            base._SetQingdanFormProp(listFillForm, listFillForm.dataGrid, 
                listFillForm.checkButton, listFillForm.removeButton, listFillForm.addButton, listFillForm.editButton);
        }


        /// <summary>
        /// 启动制作清单表单
        /// </summary>
        protected override void _ShowQingdanForm()
        {
            // ShowDialog blocks until the dialog closes. Clearing the reference afterwards means
            // that another call made without _InitQingdanForm shows nothing.
            if (listFillForm != null)
            {
                listFillForm.ShowDialog();
                listFillForm.Dispose();
                listFillForm = null;
            }
        }

        /// <summary>
        /// 开发清单表单关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void QingdanFormClosing(object sender, FormClosingEventArgs e)
        {
            //初始化是否合计并到明细中
            QingDanTianKai qd = (QingDanTianKai)sender;
            // IsToMX is read before the data check, so the merge-into-items choice is kept even
            // when the check fails.
            QdToMx = qd.IsToMX;

            // The base closing handler runs in both branches. A failed check shows a message only
            // for the two listed codes, and any other failure code closes silently.
            if (_fpxx.CheckFpData())
            {
                base.QingdanFormClosing(sender, e);
            }
            else
            {
                if (_fpxx.GetCode() == "2950202" || _fpxx.GetCode() == "2950204")
                {
                    MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                }

                base.QingdanFormClosing(sender, e);
            }
        }

        /// <summary>
        /// 获取税率列表。
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<InvoiceType2, List<SLV>> _GetSLvList()
        {
            // The dictionary from the base class is reused, but both lists are cleared once _fpxx
            // exists. Only the DZFP list is refilled, so the ZYFP list stays empty, and an empty
            // authorized string leaves both lists empty.
            Dictionary<InvoiceType2, List<SLV>> slvList = base._GetSLvList();

            string sl = "";

            if (_fpxx != null)
            {
                sl = _fpxx.GetSqSLv();

                List<SLV> ptSlv = slvList[InvoiceType2.ZYFP];
                List<SLV> zySlv = slvList[InvoiceType2.DZFP];

                ptSlv.Clear();
                zySlv.Clear();

                if (!string.IsNullOrEmpty(sl))
                {
                    string[] temp = sl.Split(',');
                    List<string> slList = new List<string>(temp);

                    // Entries are sorted by numeric value in descending order: "0.03,0.13,0" gives
                    // "0.13", "0.03", "0".
                    slList.Sort(CompareSlvDescending);


                    // With checkBuyerTaxId set, the whole list is replaced by a single CEZS zero
                    // entry.
                    if (this.checkBuyerTaxId)
                    {
                        zySlv.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.CEZS, "零税率", "0%", "0%"));
                    }
                    else
                    {
                        foreach (string s in slList)
                        {
                            double slvValue;
                            // Entries that are not numbers are skipped. Unlike FillSlvComboBox,
                            // the value text keeps the original string s.
                            if (double.TryParse(s, out slvValue))
                            {
                                //税率为零时特殊处理
                                if (slvValue == 0)
                                {
                                    zySlv.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, "零税率", "0%", "0%"));
                                }
                                else
                                {
                                    //最后加上“%”，显示到下拉框
                                    string taxRate = (slvValue * 100).ToString() + "%";

                                    zySlv.Add(new SLV(InvoiceType2.DZFP, ZYFP_LX.ZYFP, s, taxRate, taxRate));
                                }
                            }
                        }
                    }

                }
            }

            return slvList;
        }

        /// <summary>
        /// 按税率从大到小排序
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int CompareSlvDescending(string x, string y)
        {
            // Null strings sort after non-null ones. A string that does not parse counts as 0,
            // because TryParse sets its out value to 0 on failure.
            if (x == null)
            {
                return y == null ? 0 : 1;
            }

            if (y == null)
            {
                return -1;
            }

            double xNum;
            double.TryParse(x, out xNum);

            double yNum;
            double.TryParse(y, out yNum);
            // Comparing y to x reverses the natural order, so the larger rate comes first.
            return yNum.CompareTo(xNum);
        }

        /// <summary>
        /// 设置需要禁止编辑的列。
        /// </summary>
        /// <returns></returns>
        protected override string _SetReadOnlyColumns()
        {
            // The base returns a comma-separated list of column indexes. Column 7 (tax) is added
            // unless the invoice is red, and column 2 (unit) is added in detail mode.
            string col = base._SetReadOnlyColumns();

            if (!_fpxx.IsRed)
            {
                col += ",7";
            }

            if (this.isDetailMode)
            {
                col += ",2";
            }

            return col;
        }

        /// <summary>
        /// 增加商品信息
        /// </summary>
        /// <param name="index">索引。为-1时，表示添加行。不为-1时，表示插入行。</param>
        protected override bool _AddSpxx(int index)
        {
            // After the base adds the row, detail mode gives the new row the unit "000" and
            // redraws it.
            bool result = base._AddSpxx(index);

            if (this.isDetailMode)
            {
                CustomStyleDataGrid grid = null;

                // The detail-list grid is used when it exists; otherwise the main grid is used.
                if (base._DataGridView_qd == null)
                    grid = base._DataGridView;
                else
                    grid = base._DataGridView_qd;

                int i = 0;

                // An index below zero means the row was appended, so the new row is the last one
                // in the grid. The code relies on grid rows lining up with _fpxx item indexes.
                if (index < 0)
                {
                    i = grid.Rows.Count - 1;
                }
                else
                {
                    i = index;
                }

                _fpxx.SetJLdw(i, "000");

                _ShowDataGrid(grid, _fpxx.GetSpxx(i), i);
            }

            return result;
        }

        /// <summary>
        /// 修改不更改用户输入的内容
        /// </summary>
        /// <returns></returns>
        protected override bool _SpmcChangeError()
        {
            // Returns true only while an import is running.
            if (this.isImporting)
            {
                return true;

            }
            else return false;
        }
        #endregion

        /// <summary>
        /// 窗体缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void _InvoiceForm_Resize(object sender, EventArgs e)
        {
            // Centers the panel horizontally and keeps its vertical position; a form width of 1000
            // and a panel width of 800 put the panel at x = 100.
            if (pnlTop != null)
            {
                pnlTop.Location = new Point(
                    (((base.Width - pnlTop.Width) / 2)), pnlTop.Location.Y);
            }
        }
        private void OnConfirmClick(object sender, EventArgs e)
        {
            base.DialogResult = System.Windows.Forms.DialogResult.OK;
            base.Close();
        }

        private void OnImportClick(object sender, EventArgs e)
        {
            // The dialog filter shows only .xml files.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = ("发票文件|*.xml");
            if ((openFileDialog.ShowDialog() == DialogResult.OK))
            {
                // ParseFpxxFile returns null on any read or parse failure. That early return skips
                // the btnCancel reset at the end of this method.
                InvoiceInfo element_Fp = ParseFpxxFile(openFileDialog.FileName);
                if ((element_Fp == null))
                {
                    MessageManager.ShowMsgBox("尚未加载文件，请重新添加");
                    return;
                }
                else if ((ValidateRedNum(element_Fp) == true))
                {
                    // After validation, the buyer tax ID and name are replaced with fixed values.
                    // The remark records the DDH value, code and number of the matching positive
                    // invoice.
                    element_Fp.gfsh = ("110101010101020");
                    element_Fp.gfmc = ("个人");
                    element_Fp.bz = string.Format("对应正数发票：{0},发票代码：{1},发票号码：{2}", element_Fp.redNum, element_Fp.fpdm, element_Fp.fphm);
                    // The form is reset and set to tax-exclusive display before the file data is
                    // copied into _fpxx.
                    RefreshData(false);
                    _fpxx.Hsjbz=false;
                    _SetHsjxx(_DataGridView, false);
                    // On success, the controls are reloaded from _fpxx and the buyer combos and
                    // grid are locked. The add-row and name buttons are disabled or hidden, so
                    // imported lines cannot be changed.
                    if (invoiceService.CopyInvoiceData(element_Fp, _fpxx) == true)
                    {
                        LoadAllControls();
                        _ShowDataGridMxxx(_DataGridView);
                        buyerNameCombo.Edit = EditStyle.Forbidden;
                        buyerTaxIdCombo.Edit = EditStyle.Forbidden;
                        buyerAddressCombo.Edit = EditStyle.Forbidden;
                        buyerBankCombo.Edit = EditStyle.Forbidden;
                        ((DataGridView)_DataGridView).ReadOnly = true;
                        _AddRowButton.Enabled = false;
                        _spmcBt.Visible = false;
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    }
                }
            }
            // Runs after a successful import, a rejected number, a failed copy or a cancelled
            // dialog, but not after the early return for a null parse.
            this.btnCancel.Checked = false;
        }

        /// <summary>
        /// 读发票文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private InvoiceInfo ParseFpxxFile(string path)
        {
            try
            {
                // The result of PadNumber is used as the whole XML text; an empty result gives
                // null.
                string fileString = invoiceService.PadNumber(path, 0);
                if ((string.IsNullOrEmpty(fileString) == true))
                {
                    return null;
                }
                InvoiceInfo ElementFpxx = new InvoiceInfo(InvoiceType2.ZYFP, "", "");
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, external DTDs and entities are not resolved while
                // loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(fileString);
                string remark = "";
                XmlNode nodeRemark = xmlDoc.SelectSingleNode("/REQUEST_COMMON_FPKJ/FPKJXX/BZ");
                if ((nodeRemark != null))
                {
                    remark = nodeRemark.InnerText;
                }
                // If FPT_ITEM or any child read below is missing, a NullReferenceException is
                // thrown, which the catch turns into a null result.
                XmlNode nodeFpxx = xmlDoc.SelectSingleNode("/REQUEST_COMMON_FPKJ/FPKJXX/FPTXX/FPT_ITEM");
                ElementFpxx.fpdm = nodeFpxx.SelectSingleNode("FPDM").InnerText;
                ElementFpxx.fphm = nodeFpxx.SelectSingleNode("FPHM").InnerText;
                ElementFpxx.gfsh = nodeFpxx.SelectSingleNode("GFSH").InnerText;
                ElementFpxx.gfmc = nodeFpxx.SelectSingleNode("GFMC").InnerText;
                ElementFpxx.xfsh = nodeFpxx.SelectSingleNode("XFSH").InnerText;
                ElementFpxx.xfmc = nodeFpxx.SelectSingleNode("XFMC").InnerText;
                ElementFpxx.je = nodeFpxx.SelectSingleNode("HJJE").InnerText;
                ElementFpxx.sLv = nodeFpxx.SelectSingleNode("SLV").InnerText;
                ElementFpxx.se = nodeFpxx.SelectSingleNode("HJSE").InnerText;
                ElementFpxx.kprq = nodeFpxx.SelectSingleNode("KPRQ").InnerText;
                string kpjh= nodeFpxx.SelectSingleNode("KPJH").InnerText;
                // Convert.ToInt32 throws on a non-numeric KPJH, and that exception is also caught
                // below.
                if (!string.IsNullOrEmpty(kpjh))// 开票机号为空字符串时不赋值
                    ElementFpxx.kpjh = Convert.ToInt32(kpjh);
                // DDH becomes redNum, the number that ValidateRedNum checks.
                ElementFpxx.redNum = nodeFpxx.SelectSingleNode("DDH").InnerText;

                string deviceInfo = nodeFpxx.SelectSingleNode("SBBH").InnerText;
                return ElementFpxx;
            }
            catch (Exception exception)
            {
                // The exception is logged and null is returned. OnImportClick then asks the user
                // to load the file again.
                logger.Error("【获取导出发票数据】异常：" + exception.ToString());
                return null;
            }
        }

        /// <summary>
        /// 是否可以生成红票
        /// </summary>
        /// <param name="element_Fp"></param>
        /// <returns></returns>
        private bool ValidateRedNum(InvoiceInfo element_Fp)
        {
            // A number is rejected when its first six characters are "000000" or when the service
            // reports it as not used. Both cases show a coded message with the number as its
            // parameter.
            string redNum = element_Fp.redNum.Trim();
            if ((redNum.StartsWith("000000", StringComparison.Ordinal)))
            {
                MessageManager.ShowMsgBox("INP-432115", new string[]
                {
                    redNum
                });
                return false;
            }
            else if ((invoiceService.IsNumberUsed(redNum) == false))
            {
                MessageManager.ShowMsgBox("INP-432207", new string[]
                {
                    redNum
                });
                return false;
            }
            return true;
        }
    }
}
