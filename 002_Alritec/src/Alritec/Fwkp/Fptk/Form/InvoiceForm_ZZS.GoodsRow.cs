/*
 * Handles a pick from the goods-name picker `_spmcBt` and applies the chosen catalog row to the
 * current invoice line. `_spmcBt_OnSelectValue` detaches the picker's Leave handler and picks a
 * lookup route from the picker's `SelectDict`. It then passes the fetched row array to
 * `ApplyItemRow`. `ApplyItemRow` first rewrites the row's rate fields and then runs a series of
 * rejection checks, each of which clears the picker text, shows a message and returns. Only after
 * all checks pass does it write the line's fields into `_fpxx` in a fixed order, select the
 * matching entry in `comboBox_SLV` and redraw the row. The two methods share `_fpxx`, `_spmcBt`,
 * `comboBox_SLV`, `cachedResult`, `lastAmount` and `clearUnitOnNameChange`.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using log4net;

using Alritec.Fwkp.Fptk.Common.Forms;

using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.Print;
using Alritec.Fwkp.BusinessObject;
namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Columns read from `item`: 0 goes to Spbh, 1 is the name, 3 the rate, 4 Spsm, 5 Ggxh, 6
        /// the unit, 7 the price, 8 a "是" flag for Hsjbz, 11 the Flbm code and 12/15 Yhsm-related
        /// text; 10 and 13 are compared only against literals.
        /// </summary>
        private void ApplyItemRow(CustomStyleDataGrid grid, object[] item)
        {
            if (item != null)
            {
                // Rate rewriting runs only when `invoiceService` is initialized and
                // `isAllZeroRate` is false. For example, a PTFP row with `item[3]` "0.13" becomes
                // "免税", with `item[13]`/`item[15]` emptied and `item[12]` set to "不含税税率"; ZYFP
                // does the same but also keeps "0.03".
                if (invoiceService.IsInitialized() && !isAllZeroRate)
                {
                    if ((_fpxx.Fplx == InvoiceType2.PTFP) && !item[3].ToString().Equals("免税") && !item[3].ToString().Equals("不征税") && !item[3].ToString().Equals("出口零税率"))
                    {
                        item[3] = "免税";
                        item[13] = item[15] = "";
                        item[12] = "不含税税率";
                    }
                    else if ((_fpxx.Fplx == InvoiceType2.ZYFP) && ((!item[3].ToString().Equals("免税") && (!item[3].ToString().Equals("不征税"))))
                        && (!item[3].ToString().Equals("出口零税率")) && (!item[3].ToString().Equals("0.03")))
                    {
                        item[3] = "免税";
                        item[13] = item[15] = "";
                        item[12] = "不含税税率";
                    }
                    // Marks `item[13]`/`item[15]` as "免税" for an `item[3]` of "即征即退100%"; the
                    // later checks test `item[10]`, not `item[3]`, for that literal.
                    if (item[3].ToString().Equals("即征即退100%"))
                    {
                        item[13] = item[15] = "免税";
                        item[12] = "不含税税率";
                    }
                }
                // Runs after the block above and regardless of it, so a classification code
                // starting with "JWG" always ends up with rate "0.03" and "不征税" markers.
                if (item[11].ToString().Trim().StartsWith("JWG"))
                {
                    item[3] = "0.03";
                    item[13] = item[15] = "不征税";
                    item[12] = "不含税税率";
                }
            }
            // In restricted mode the code and remark columns are blanked, so the `Update_SP` test,
            // the `JWS1`/`JWG` checks and the padding below never see a catalog code.
            if (IsRestrictedMode() && item != null && item.Length > 15)
            {
                item[11] = item[12] = item[14] = item[15] = "";
            }

            // Every later write targets this row, so the grid's current cell must be the line
            // being edited when the pick arrives.
            int rowIndex = grid.CurrentCell.RowIndex;
            bool ok = false;
            if (((item != null) && (item.Length > 15)))
            {
                // `Update_SP` is called only for a "含税税率" row with an empty `item[15]`; if it
                // fails, nothing has been written to `_fpxx` yet.
                if (!IsRestrictedMode() && (item.Length > 15) && item[12].ToString().Trim().Equals("含税税率") && item[15].ToString().Trim() == "")
                {
                    if (!Update_SP(item))
                    {
                        MessageBox.Show("获取税率商品信息失败");
                        return;
                    }
                }
                // With `_ChaeButton` checked, a name for which `isXT` returns true is refused
                // outright, and so are the two special rates.
                if (_ChaeButton.Checked)
                {
                    bool bIsXTFP = isXT(item[1].ToString());
                    if (bIsXTFP)
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-320510", new string[] { "转换发票，不能修改商品名称，商品税率和税额。" });
                        return;
                    }
                    // Builds the rate as a percent string, e.g. "0.5" gives "50%", to compare with
                    // `cachedResult`'s text; the mismatch is refused only when `_fpxx` already
                    // holds more than one line.
                    double ldSLV;
                    string lsSLV = double.TryParse(item[3].ToString(), out ldSLV) ? (ldSLV * 100).ToString() + "%" : item[3].ToString().Trim();
                    if (item[10].ToString().Trim().Equals("即征即退100%") || item[3].ToString().Trim().Equals("出口零税率"))
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-320510", new string[] { "出口发票不允许选择税率为 “即征即退100%” 和 “出口零税率” 的行。" });
                        return;
                    }
                    if (cachedResult != null)
                    {
                        string oldsl = ((Alritec.Fwkp.Fptk.Common.Forms.SLV)cachedResult).ToString();
                        if (oldsl.ToString() != lsSLV && _fpxx.GetSpxxs().Count > 1)
                        {
                            this._spmcBt.Text = "";
                            MessageManager.ShowMsgBox("INP-320510", new string[] { "同一张发票不能有不同的税率。" });
                            return;
                        }
                    }
                }
                // Every invoice type other than PTFP refuses an `item[10]` of "即征即退100%".
                if ((_fpxx.Fplx != InvoiceType2.PTFP) && item[10].ToString().Trim().Equals("即征即退100%"))
                {
                    this._spmcBt.Text = "";
                    MessageManager.ShowMsgBox("不能使用即征即退100%的税率作为专用发票的税率。");
                    return;
                }

                // While `clearUnitOnNameChange` is set, both special rates are refused.
                if (((clearUnitOnNameChange) && item[10].ToString().Trim().Equals("即征即退100%")) || (clearUnitOnNameChange && item[3].ToString().Trim().Equals("出口零税率")))
                {
                    this._spmcBt.Text = "";
                    MessageManager.ShowMsgBox("INP-320510", new string[] { "不能开具税率为“即征即退100%”和“出口零税率”的蓝票。" });
                    return;
                }

                // For a red PTFP invoice with a non-empty `lastAmount`, the item must match the
                // line being reversed. If `cachedResult`'s Zyfplx is YYLPTFP, `item[10]` must be
                // "即征即退100%"; otherwise it must not be. On a mismatch, `RestoreSlvSelection` puts
                // the rate combo back.
                if ((_fpxx.IsRed && (_fpxx.Fplx == InvoiceType2.PTFP)) && (lastAmount.Trim() != ""))
                {
                    bool isTysbyxCXFP = false;
                    if (((cachedResult != null) && (((Alritec.Fwkp.Fptk.Common.Forms.SLV)cachedResult).Zyfplx == ZYFP_LX.YYLPTFP)))
                    {
                        isTysbyxCXFP = true;
                    }
                    if ((isTysbyxCXFP && (!item[10].ToString().Trim().Equals("即征即退100%"))) || ((!isTysbyxCXFP 
                        && item[10].ToString().Trim().Equals("即征即退100%"))))
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("录入条目与待冲红发票上条目不一致！");
                        RestoreSlvSelection();
                        return;
                    }
                }

                // Same pairing for any red invoice, this time between Zyfplx TYSYYFP and an
                // `item[3]` of "出口零税率".
                if ((_fpxx.IsRed && (lastAmount.Trim() != "")))
                {
                    bool isYyzpCXFP = false;
                    if ((cachedResult != null && ((Alritec.Fwkp.Fptk.Common.Forms.SLV)cachedResult).Zyfplx == ZYFP_LX.TYSYYFP))
                    {
                        isYyzpCXFP = true;
                    }
                    if ((isYyzpCXFP && (!item[3].ToString().Trim().Equals("出口零税率"))) || ((!isYyzpCXFP 
                        && item[3].ToString().Trim().Equals("出口零税率"))))
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-320510", new string[] { "录入条目与待冲红发票上条目不一致！" });
                        RestoreSlvSelection();
                        return;
                    }
                }

                // An invoice already in YYLPTFP accepts only "即征即退100%" items, and one in TYSYYFP
                // accepts only "出口零税率" items.
                if (((_fpxx.ZyfpLx == ZYFP_LX.YYLPTFP) && (!item[10].ToString().Trim().Equals("即征即退100%")))
                    || ((_fpxx.ZyfpLx == ZYFP_LX.TYSYYFP) && (!item[3].ToString().Trim().Equals("出口零税率"))))
                {
                    this._spmcBt.Text = "";
                    MessageManager.ShowMsgBox("INP-320510", new string[] { "当前存在已选中的商品信息，无法切换发票类型。", "请先清除相关商品信息。" });
                    return;
                }

                if (_fpxx.GetSpxxs().Count >= 2)
                {
                    Dictionary<InvoiceItemField, string> spxxs = _fpxx.GetSpxx(0);
                    if (((item[3].ToString().Trim().Equals("出口零税率") && (spxxs[InvoiceItemField.SPHSJBZ].ToString() != "出口零税率"))
                        || ((item[10].ToString().Trim().Equals("即征即退100%") && (_fpxx.ZyfpLx != ZYFP_LX.YYLPTFP)))))
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-320510", new string[] { "当前存在已选中的商品信息，无法切换发票类型。", "请先清除相关商品信息。" });
                        return;
                    }
                }

                // PTFP refuses a code equal to "JWS1" or starting with "JWG". The public IsSPBM
                // service then vets the code, and a null reply is let through.
                if (!IsRestrictedMode())
                {
                    if ((_fpxx.Fplx == InvoiceType2.PTFP) && (item[11].ToString().Trim() == "JWS1"))
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-320510", new string[] { "当前存在已选中的商品信息，无法切换发票类型。", "请先清除相关商品信息。" });
                        return;
                    }
                    else if ((_fpxx.Fplx == InvoiceType2.PTFP) && (item[11].ToString().StartsWith("JWG")))
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-320510", new string[] { "当前存在已选中的商品信息，无法切换发票类型。", "请先清除相关商品信息。" });
                        return;
                    }

                    bool bIsXTFP = isXT(item[1].ToString());
                    object[] objIsspbm = Alritec.Framework.Plugin.Core.Service.ServiceFactory.InvokePubService("Alritec.GoodsCoding.IsSPBM", new object[] { item[11].ToString(), true, bIsXTFP });
                    if (objIsspbm != null && bool.Parse(objIsspbm[0].ToString()) == false)
                    {
                        this._spmcBt.Text = "";
                        MessageManager.ShowMsgBox("INP-320510", new string[] { "当前存在已选中的商品信息，无法切换发票类型。", "请先清除相关商品信息。" });
                        return;
                    }
                }
                // If `TryParse` fails, `lvd` stays 0, so a non-numeric rate that reaches the
                // numeric combo search matches an entry whose `GetSL` text parses to 0.
                string lslv = item[3].ToString().Trim();
                string lspmbm = item[10].ToString().Trim();
                decimal lvd=0;
                decimal.TryParse(lslv,out lvd);
                string lsflbm = item[11].ToString().Trim();
                if (!IsRestrictedMode())
                {
                    // Codes are right-padded with '0' to 19 characters, e.g. "101" becomes "101"
                    // followed by sixteen zeros; codes that are already longer are kept as they
                    // are.
                    if (lsflbm.Length < 19)
                        lsflbm = lsflbm.PadRight(19, '0');
                }
                string lsyhsm = item[12].ToString().Trim();
                string lsspsm = item[15].ToString().Trim();

                // The name and code are stored and the combo is cleared before `FillSlvComboBox`
                // rebuilds its entries for this row.
                _fpxx.SetLslvbs(rowIndex, "");
                _fpxx.SetSpbh(rowIndex, item[0].ToString().Trim());
                ok = _fpxx.SetFlbm(rowIndex, lsflbm);
                ok = _fpxx.SetYhsm(rowIndex, lsspsm);
                this.comboBox_SLV.Items.Clear();
                // An `item[12]` of "不含税税率" maps to "不征税"; any other value, including "含税税率" or
                // empty, maps to "出口零税率".
                lsyhsm = (lsyhsm == "不含税税率") ? "不征税" : "出口零税率";
                ok = _fpxx.SetXsyh(rowIndex, lsyhsm);
                string lspmmc = item[1].ToString().Trim();
                // A blank name, or one equal to "出口零税率", is stored as empty.
                if (lspmmc.Trim() == "" || lspmmc.Trim() == "出口零税率")
                    lspmmc = "";
                ok = _fpxx.SetSpmc(rowIndex, lspmmc);
                FillSlvComboBox(rowIndex);
                bool bsl = false;
                int yhsl = 0;
                // Finds `yhsl`, the combo index for the item's rate. A read-only PTFP "即征即退100%"
                // row takes the last entry. A "免税"/"不征税" remark is matched by text. Any other rate
                // is matched by decimal value, so "0.030" equals "0.03".
                if (this.comboBox_SLV.Items != null)
                {
                    if ((_fpxx.Fplx == InvoiceType2.PTFP) && item[10].ToString().Trim().Equals("即征即退100%") && this.isReadOnly)
                    {
                        yhsl = this.comboBox_SLV.Items.Count - 1;
                        bsl = true;
                    }
                    else
                    {
                        if (lsspsm == "免税" || lsspsm == "不征税")
                        {
                            foreach (object slvItem in this.comboBox_SLV.Items)
                            {
                                if (this.comboBox_SLV.Items[yhsl].ToString() == lsspsm)
                                {
                                    bsl = true;
                                    break;
                                }
                                yhsl++;
                            }
                           
                        }
                        else
                        {

                            foreach (object slvItem in this.comboBox_SLV.Items)
                            {
                                if (slvItem.ToString() != "")
                                {
                                    decimal wslslvd=0;
                                    decimal.TryParse(GetSL(slvItem.ToString()),out wslslvd);
                                    if (lvd.CompareTo(wslslvd) == 0)
                                    {
                                        bsl = true;
                                        break;
                                    }
                                }
                                // Empty entries are skipped but still counted, so `yhsl` stays
                                // equal to the combo index.
                                yhsl++;
                            }
                        }
                    }
                }

                // When no entry matches, only Flbm is reset. The Spbh, Yhsm, Xsyh and Spmc values
                // written above stay on the row.
                if (bsl == false)
                {
                    this._spmcBt.Text = "";
                    ok = _fpxx.SetFlbm(rowIndex, "");
                    MessageManager.ShowMsgBox("INP-310858");
                    return;
                }
                // Choosing "其它即征即退优惠税率" switches the invoice to TYSYYFP; the result of that call
                // is not checked.
                this.comboBox_SLV.SelectedIndex = yhsl;
                if (this.comboBox_SLV.SelectedItem.ToString() == "其它即征即退优惠税率")
                {
                    _fpxx.SetZyfpLx(ZYFP_LX.TYSYYFP);
                }
                // For PTFP, a "即征即退100%" item moves the invoice to YYLPTFP, and any other item
                // keeps the current type. That move is refused while `clearUnitOnNameChange` is
                // set, and `_fpxx`'s own code and params are shown if it refuses the change.
                if (_fpxx.Fplx == InvoiceType2.PTFP)
                {
                    ZYFP_LX zyfpTemp = _fpxx.ZyfpLx;
                    if (item[10].ToString().Trim().Equals("即征即退100%"))
                        zyfpTemp = ZYFP_LX.YYLPTFP;
                    if (clearUnitOnNameChange && zyfpTemp == ZYFP_LX.YYLPTFP)
                    {
                        Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("此版本暂时不支持该操作。");
                        return;
                    }

                    if (_fpxx.ZyfpLx != zyfpTemp)
                    {
                        ok = _fpxx.SetZyfpLx(zyfpTemp);
                        if (!ok)
                        {
                            Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                            return;
                        }
                    }
                }

                // The row's "je" cell and SL are cleared before the new rate is set.
                grid.Rows[rowIndex].Cells["je"].Value = "";
                _fpxx.SetSL(rowIndex, "");
                ok = _fpxx.SetSLv(rowIndex, item[3].ToString().Trim());
                if (!ok)
                {
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                    return;
                }
                ok = _fpxx.SetSpsm(rowIndex, item[4].ToString().Trim());
                ok = _fpxx.SetGgxh(rowIndex, item[5].ToString().Trim());
                string lsJldw = item[6].ToString().Trim();
                // While `clearUnitOnNameChange` is set, the catalog unit is replaced by "吨".
                if (clearUnitOnNameChange)
                {
                    lsJldw = "吨";
                }
                ok = _fpxx.SetJLdw(rowIndex, lsJldw);
                // Hsjbz is switched to the item's "是" flag only for the `SetDj` call and then
                // restored; under YPJMYF the price is left empty.
                bool tmp = _fpxx.Hsjbz;
                _fpxx.Hsjbz = item[8].ToString().Trim().Equals("是");
                if (_fpxx.ZyfpLx == ZYFP_LX.YPJMYF)
                {
                    ok = _fpxx.SetDj(rowIndex, "");
                }
                else
                {
                    ok = _fpxx.SetDj(rowIndex, item[7].ToString().Trim());
                }
                _fpxx.Hsjbz = tmp;
                // Only this call's result is checked; the `SetSpsm`, `SetGgxh`, `SetJLdw` and
                // `SetDj` results above are overwritten unchecked.
                ok = _fpxx.SetDjHsjbz(rowIndex, item[8].ToString().Trim().Equals("是"));
                if (!ok)
                {
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                    return;
                }
                // Redraws the row from `_fpxx`, then sets the headers for YYLPTFP or not, unless
                // `clearUnitOnNameChange` is set.
                _ShowDataGrid(grid, _fpxx.GetSpxx(rowIndex), rowIndex);
                if (!clearUnitOnNameChange)
                {
                    if (_fpxx.ZyfpLx == ZYFP_LX.YYLPTFP)
                    {
                        UpdateGridHeaders(grid,true);
                    }
                    else
                    {
                        UpdateGridHeaders(grid,false);
                    }
                }
                // The picker shows the stored name only on success; every refusal above leaves it
                // empty.
                this._spmcBt.Text = lspmmc;
            }

            // Reached for a null item too, which only refocuses the grid.
            grid.Focus();
        }

        /// <summary>
        /// Unhooks the Leave handler so that hiding the picker does not run `_spmcBt_leave`;
        /// `finally` shows the picker and reattaches the handler even if the lookup throws.
        /// </summary>
        public override void _spmcBt_OnSelectValue(object sender, EventArgs e)
        {
            _spmcBt.Leave -= new System.EventHandler(this._spmcBt_leave);
            _spmcBt.Visible = false;

            try
            {
                Dictionary<string, string> spmcValue = _spmcBt.SelectDict;
                // `_DataGridView_qd` takes precedence when it exists.
                CustomStyleDataGrid grid = _DataGridView_qd == null ? _DataGridView : _DataGridView_qd;

                // An empty "spsubm" (outside restricted mode) triggers a lookup by "spmc" and
                // "hh". A null reply clears the picker and passes null on, which ends in a refocus
                // only.
                if ((spmcValue["spsubm"].ToString() == "") && !IsRestrictedMode())
                {
                    object[] getWMResult = (object[])ServiceFactory.InvokePubService("SPXX.GetSpxxByMc", new object[] { spmcValue["spmc"], "", spmcValue["hh"], true });
                    if (getWMResult == null)
                        _spmcBt.Text = "";
                    ApplyItemRow(grid, getWMResult);
                }
                else if ((spmcValue["spxh"].ToString() == "ZDY") && (spmcValue["spmtime"].ToString() == "") && !IsRestrictedMode())
                {
                    // A "ZDY" entry with an empty "spmtime" is looked up by "hh" alone using the
                    // five-argument form.
                    object[] getWMResult = (object[])ServiceFactory.InvokePubService("SPXX.GetSpxxByMc", new object[] {"", "", "",  "", spmcValue["hh"].ToString() });
                    if (getWMResult == null)
                        _spmcBt.Text = "";
                    ApplyItemRow(grid, getWMResult);
                }
                else
                {
                    // Every other pick, and every pick in restricted mode, goes to
                    // `_SpmcOnSelectValue` with the raw dictionary.
                    _SpmcOnSelectValue(grid, spmcValue);
                }
            }
            catch (Exception ex)
            { 
                MessageManager.ShowMsgBox(ex.Message);
            }
            finally
            {
                _spmcBt.Visible = true;
                _spmcBt.Leave += new System.EventHandler(this._spmcBt_leave);
            }
            
            
        }
    }


}
