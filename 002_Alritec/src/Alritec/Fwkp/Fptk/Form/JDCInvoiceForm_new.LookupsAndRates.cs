/*
 * Supplies the drop-down lookups and form filling for a vehicle invoice: combo boxes query public
 * services for machine or taxpayer rows as the user types or clicks, and a chosen row's values are
 * copied into the form. ApplyInvoiceData takes a service result array and may rewrite its type
 * fields. It may also correct the local SQLite record through Update_CL, validates the tax number
 * through a service and pads it to 19 characters. It then sets the shared fields invoiceCode,
 * invoiceDate, projectDescriptionDetail, payeeName and payeeSuffix. LoadRateItems reads those
 * fields and merges rates from several sources, using GetRateArray, to fill RateCombo, and
 * UpdateRateState later derives the payee fields from the rate the user picks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using System.Data;

using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Dao;
using log4net;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class JDCInvoiceForm_new : DockForm
    {
        #region 报单/代打 机器编号  发货商 产地
        /// <summary>
        /// Uses the combo's current text as the search term; the list is replaced only when the
        /// lookup returns a table, so a failed lookup keeps the previous rows.
        /// </summary>
        private void LoadComboDataSource(object sender, EventArgs e)
        {
            string value = "";
            AlritecMultiCombox combox = sender as AlritecMultiCombox;
            if (combox != null)
            {
                value = combox.Text;
                DataTable dtBootom = GetBDJQBH(value);
                if (dtBootom != null)
                    combox.DataSource = dtBootom;
            }
        }

        /// <summary>
        /// Passes the search text, the number 20 and Constants.JDCCXFP to the service and returns
        /// its first element as a DataTable; the result is null when the service returns null or an
        /// empty array, or when that element is not a DataTable.
        /// </summary>
        private DataTable GetBDJQBH(String jqbh)
        {
            object[] objects = ServiceFactory.InvokePubService("Common.Service.GetInvoiceMachineInfo", new object[] {
                 jqbh,  20, Constants.JDCCXFP});

            if (objects != null && objects.Length > 0)
            {
                DataTable dt = objects[0] as DataTable;
                return dt;
            }
            else
                return null;
        }

        /// <summary>
        /// SelectDict must hold the keys DWDM, DZ and DYM, which are the first three columns
        /// InitCombo adds; a missing key throws KeyNotFoundException.
        /// </summary>
        private void FillFromSelectDict(object sender, EventArgs e)
        {
            AlritecMultiCombox combox = sender as AlritecMultiCombox;
            if (combox != null)
            {
                Dictionary<string, string> select = combox.SelectDict;
                object[] o = new object[] { select["DWDM"], select["DZ"], select["DYM"] };
                SetComboTexts(o);
            }
        }

        /// <summary>
        /// Array order sets the boxes: element 0 goes to CodeCombo, 1 to NameCombo and 2 to
        /// NumberCombo. A null array leaves all three unchanged.
        /// </summary>
        private void SetComboTexts(object[] o)
        {
            if (o!= null)
            {
                string HM = o[0].ToString();
                string DZ = o[1].ToString();
                string DYM = o[2].ToString();
                CodeCombo.Text = HM;
                NameCombo.Text = DZ;
                NumberCombo.Text = DYM;
            }
        }

        /// <summary>
        /// Each call adds the four columns and four handlers again, so a control must be
        /// initialised only once.
        /// </summary>
        private void InitCombo(AlritecMultiCombox control,String ShowText)
        {
            control.IsSelectAll = true;
            control.buttonStyle = ButtonStyle.DropDownList;
            control.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "DWDM", 100));
            control.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "DZ", 100));
            control.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "DYM", 80));
            control.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", "SJSBH", 120));

            control.ShowText = ShowText;
            control.DrawHead = false;
            control.AutoIndex = 0;
            // A button click runs OnComboButtonClick2, typing runs OnComboAutoComplete, choosing a
            // row runs OnComboSelectionChanged and leaving the control runs ComCL_leave.
            control.OnButtonClick += new EventHandler(OnComboButtonClick2);
            control.OnAutoComplate += new EventHandler(OnComboAutoComplete);
            control.OnSelectValue += new EventHandler(OnComboSelectionChanged);
            control.AutoComplate = AutoComplateStyle.AutoComplate;
            control.Leave += new EventHandler(ComCL_leave);
        }

        /// <summary>
        /// Looks up the typed text. Outside restricted mode, an empty element 5 makes it query
        /// again by name with elements 0 and 4, and that second result replaces the first. Any
        /// exception is logged and the form is left as it was.
        /// </summary>
        private void OnComboButtonClick2(System.Object sender, System.EventArgs e)
        {
            AlritecMultiCombox ComCL = sender as AlritecMultiCombox;
            object[] GetXf;
            try
            {
                GetXf = ServiceFactory.InvokePubService("BDNSRComb_DropDown2", new object[] { ComCL.Text, 0, "DEFAULT" });
                if (!IsRestrictedMode() && GetXf != null && GetXf.Length > 5)
                {
                    if (GetXf[5].ToString() == "")
                    {
                        object[] objCoxf = { GetXf[0].ToString(), "", GetXf[4].ToString(), true };
                        GetXf = ServiceFactory.InvokePubService("Common.Service.QueryByNSRMC", objCoxf);
                    }
                }
                ApplyInvoiceData(GetXf);
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Works out the invoice type for a row and writes it to the local database. The SBH and
        /// SJSBH lookup is keyed by bmxx[5], while the update is keyed by bmxx[4] and bmxx[0]. It
        /// changes bmxx[6] and bmxx[9] in place, so the caller sees the new values. It returns
        /// false on any exception and true otherwise.
        /// </summary>
        public bool Update_CL(object[] bmxx)
        {
            try
            {
                Dictionary<string, object> queryCond = new Dictionary<string, object>();
                IBaseDAO Dbbase;
                Dbbase = FptkDb.Open();
                queryCond.Add("GX_SJGXBMB_FKID", bmxx[5].ToString());
                ArrayList dateList = Dbbase.querySQL("select (select SBH from SBFLB where SJGWBH_IP=(select IP from GX_SJGXBMB where FKID=@GX_SJGXBMB_FKID) and JQFLBH=(select JQBH from GX_SJGXBMB where FKID=@GX_SJGXBMB_FKID)) as SBH,(select SJSBH from GX_FPLXSBZKXXB where FKID=(select KR_FPLXSBZKXXB_FKID from SBFLB where SJGWBH_IP=(select IP from GX_SJGXBMB where FKID=@GX_SJGXBMB_FKID) and JQFLBH=(select JQBH from GX_SJGXBMB where FKID=@GX_SJGXBMB_FKID) and KR_FPLX=0)) as SJSBH ", queryCond);
                // This default stands when the query returns no rows, and bmxx[9] then keeps its
                // incoming value.
                bmxx[6] = Constants.FPLX_ZYFP;
                bool isMatch; isMatch = false;
                // Every row overwrites the result, so only the last row counts. For example, SJSBH
                // "#;A001,B002" splits to ["A001","B002"], which gives FPLX_PTFP with bmxx[9] =
                // "A001".
                foreach (Dictionary<string, object> row in dateList)
                {
                    isMatch = false;
                   String[] pl = row["SJSBH"].ToString().Split(new string[] { @"#" ,";","," }, StringSplitOptions.RemoveEmptyEntries);
                   for (int i = 0; i < pl.Length; i++)//遍历开票点税控信息
                    {
                        if (pl[i] != "")
                        {
                            bmxx[6] = Constants.FPLX_PTFP;
                            bmxx[9] = pl[i];
                            isMatch = true;
                            break;
                        }
                    }
                    // SJSBH that splits to nothing, such as "" or "#;,", marks the row FPLX_ZYFP
                    // with an empty bmxx[9].
                    if (!isMatch)
                    {//代打
                        bmxx[6] = Constants.FPLX_ZYFP;
                        bmxx[9] = "";
                    }
                }
                // Clearing is needed because the key GX_SJGXBMB_FKID is added again below, and Add
                // throws on a duplicate key.
                queryCond.Clear();
                queryCond.Add("FPLX_DM", bmxx[6].ToString());
                queryCond.Add("SJSBH", bmxx[9].ToString());
                queryCond.Add("GX_SJGXBMB_FKID", bmxx[4].ToString());
                queryCond.Add("DWDM", bmxx[0].ToString());
                Dbbase.updateSQL("update GX_SJGXBMB set FPLX_DM=@FPLX_DM,SJSBH=@SJSBH where GX_SJGXBMB_FKID=@GX_SJGXBMB_FKID and DWDM=@DWDM", queryCond);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
        private void ApplyInvoiceData(object[] o)
        {
            if (o != null)
            {
                // Tax numbers that begin with "91" are forced to FPLX_PTFP with "复合征收" in elements
                // 7 and 9. Because element 9 is then non-empty, these rows never reach Update_CL.
                if (o.Length > 5 && o[5].ToString().StartsWith("91")) {
                    o[8] = Constants.FPLXName_Z;
                    o[7] = o[9] = "复合征收";
                    o[6] = Constants.FPLX_PTFP;
                }
                    
                    // Text-changed handlers stay detached while the boxes are filled and are
                    // reattached by BindTextChanged at the end.
                    UnbindTextChanged();
                // Only general-type rows with an empty element 9 are checked against the local
                // record. Update_CL may change o[6] and o[9], and the lines below read those new
                // values. A failure shows a message but the form is still filled.
                if(!IsRestrictedMode() && o.Length > 6 && o[6].ToString() == Constants.FPLX_PTFP && o[9].ToString() == "")
                {
                    if (!Update_CL(o))
                    {
                        MessageBox.Show(Constants.MSG_ERR + Environment.NewLine + Constants.FPLX_ZYFPZXGGS);
                    }
                }
                MultiCombo3.Text = o[0].ToString();
                InvoiceNoTextBox.Text= o[1].ToString();
                DateBox.Text= o[2].ToString();
                AmountBox.Text= o[3].ToString();
                // Only rows of nine or more elements set the tax fields and rebuild the rate list.
                if (o.Length >= 9)
                {
                    if (!IsRestrictedMode())
                    {
                        invoiceCode = o[5].ToString();
                        // The first result element is parsed as a Boolean. False clears
                        // invoiceCode and the first box, shows a message and stops, while a null
                        // result skips the check.
                        object[] result = ServiceFactory.InvokePubService("taxCode_check", new object[] { o[5].ToString(), false });
                        if (result != null) {
                            bool bad = Boolean.Parse(result[0].ToString());
                            if (!bad) {
                                invoiceCode = "";
                                MultiCombo3.Text = "";
                                MessageManager.ShowMsgBox(MSG_CONSTS.NSRSB_NOTLEGAL, new string[] { "", "" });
                                BindTextChanged();
                                return;
                            }
                        }

                        // An 18-character number such as "123456789012345678" gains one trailing
                        // '0'. GetRateArray needs exactly 19 characters, so a number longer than
                        // 19 makes it return no rates.
                        if (invoiceCode.Length < 19)
                        {
                            invoiceCode = invoiceCode.PadRight(19, '0');//将税号补齐到19位
                        }
                        invoiceDate = o[4].ToString();
                        projectDescriptionDetail = o.Length > 9 ? o[9].ToString() : "";
                        payeeSuffix = "";
                    }
                    else
                    {
                        // Restricted mode clears every shared field; payeeName is set again just
                        // below.
                        invoiceDate = "";
                        projectDescriptionDetail = "";
                        payeeSuffix = "";
                        invoiceCode = "";

                        payeeName = "";
                    }
                    if (o[6].ToString() == Constants.FPLX_PTFP)
                    {
                        payeeName = Constants.FPLXName_P;
                    }
                    else
                    {
                        payeeName = Constants.FPLXName_Z;
                    }
                    // The rate list is rebuilt with FPLX false and its first entry is selected.
                    LoadRateItems(false);
                    RateCombo.SelectedIndex = 0;
                }
                BindTextChanged();
            }

        }
        
        /// <summary>
        /// Converts a rate's display text to a fraction string: "13%" becomes "13", then 13/100
        /// gives "0.13". "免税", "不征税" and "复合征收" give "0". Any other text, including a percentage
        /// that fails to parse, is returned unchanged.
        /// </summary>
        protected string GetSL(string text)
        {
            if (text.EndsWith("%") && text != "不征税")
            {
                string value = text.Substring(0, text.Length - 1);
                decimal outValue;
                if (decimal.TryParse(value, out outValue))
                {
                    text = decimal.Divide(outValue, decimal.Parse("100")).ToString();
                }
            }
            return text == "不征税" || text == "免税" || text == "复合征收" ? "0" : text;
        }
        /// <summary>
        /// Strips the padding that ApplyInvoiceData adds, removing trailing zeros in even counts.
        /// For example, "123456789012345" plus "0000" has endIndex 14 and removeLen 19-14-1 = 4,
        /// which leaves the 15 original characters. With three trailing zeros, removeLen drops from
        /// 3 to 2, so one zero stays.
        /// </summary>
        private string[] GetRateArray()
        {
            string taxID = invoiceCode;
            if (taxID.Length != 19)
                return new string[0];
            int endIndex = taxID.Length - 1;
            while (taxID[endIndex] == '0')
                endIndex--;
            int removeLen = taxID.Length - endIndex - 1;
            if (removeLen % 2 != 0)
                removeLen--;
            taxID = taxID.Remove(taxID.Length - removeLen, removeLen);
            // The service is queried with the trimmed number, and only the first returned row is
            // used.
            object[] result = ServiceFactory.InvokePubService("Select_SL_useTaxID", new object[] { taxID });            
            if (result == null || result.Length == 0) {
                return new string[0];
            }
            DataTable dt = result[0] as DataTable;                
             if (dt.Rows.Count == 0) return new string[0];
            DataRow dr = dt.Rows[0];
            string[] ptSL = dr["PTSL"].ToString().Split(new string[] {"#" ,";", ","}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ptSL.Length; i++)
            {
                // A "0" rate is replaced by the FPLXName_M label.
                if (ptSL[i] == "0")
                {
                    ptSL[i] = Constants.FPLXName_M;
                }
            }
            string[] zzSL = dr["ZZSHKP"].ToString().Split(new string[] { "#", ";", "," }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < zzSL.Length; i++)
            {
                if (zzSL[i] == "0")
                {
                    zzSL[i] = Constants.FPLXName_M;
                }
            }
            // ZZSHKP values count only in this emptiness check; only PTSL values reach the result.
            if (ptSL.Length + zzSL.Length == 0)
            {
                return new string[0];
            }
            List<string> joinSL = new List<string>();
            joinSL.AddRange(ptSL.ToList());
            string[] ssl = new string[joinSL.Count]; ;
            for (int i = 0; i < joinSL.Count; i++)
            {
                if (joinSL[i].ToString().Length == 0 || joinSL[i].ToString() == "")
                    continue;
                // Drops the last character, which is expected to be '%', and divides by 100, so
                // "13%" becomes "0.13". Empty slots stay null in ssl.
                ssl[i] = joinSL[i].ToString().Remove(joinSL[i].ToString().Length-1);//删除%
                ssl[i] = (decimal.Parse(ssl[i]) / 100m).ToString();
                
            }
            return ssl;
        }

        /// <summary>
        /// Merges three sources: the ';'-separated SqSLv string, the tax-number rates and the
        /// category rates for projectDescriptionDetail. Numbers beginning with "91", unless FPLX is
        /// true, use only the category rates. Entries that fail double.TryParse are dropped, so
        /// text labels never become items directly.
        /// </summary>
        private void LoadRateItems(bool  FPLX = false)
        {
            
            string PXZL = currentInvoice2.GetSqSLv();
            string[] temp_sqsl = PXZL.Split(new string[] { ";" }, StringSplitOptions.None);
            bool isChange = false;
            // Because && binds tighter than ||, this means the label condition applies to non-"91"
            // numbers, or FPLX is true. isChange lets a zero rate show as "免税".
            if ((temp_sqsl.Contains(Constants.FPLXName_M) || temp_sqsl.Contains(Constants.FPLXName_Z)) && !invoiceCode.StartsWith("91") || FPLX)
            {
                isChange = true;
            }
            string[] taxIDsl = GetRateArray();
            var slint = new List<string>();//税率集合
            if (!invoiceCode.StartsWith("91") || FPLX)
            {
                slint.AddRange(temp_sqsl.ToList());
                slint.AddRange(taxIDsl.ToList());
            }
            slint.AddRange(GetRatesByCategory(projectDescriptionDetail));
           
            List<double> dsl = new List<double>();//税率集合
            foreach (String val in slint)
            {
                double temp_sl = 0;
                if (double.TryParse(val, out temp_sl))
                {
                    dsl.Add(temp_sl);
                }
            }
            RateCombo.Items.Clear();
            // Sorting and then reversing gives descending order, and GroupBy keeps first-seen
            // order. For example, [0.03,0.13,0.03,0] becomes [0.13,0.03,0.03,0] and then
            // [0.13,0.03,0].
            dsl.Sort();
            dsl.Reverse();

            dsl = dsl.GroupBy(ta => ta).Select(ta => ta.Key).ToList();//去重

           List<Alritec.Fwkp.Fptk.Common.Forms.SLV> slvList = new List<SLV>();
            foreach (double val in dsl)
            {
                double vat = (double)val;
                // A zero rate becomes text entries. Without the FLBM lock it gives one "不征税"
                // entry, for non-"91" numbers or FPLX. With the lock, the entries depend on
                // substrings of projectDescriptionDetail, and a "0" or isChange adds "免税".
                if (vat == 0d)
                {
                    if (!FLBM_lock.isFlbm())
                    {
                        if (!invoiceCode.StartsWith("91") || FPLX)
                        {
                            slvList.Add(new SLV(InvoiceType2.JDCFP, ZYFP_LX.ZYFP, Constants.FPLXName_M, "不征税", "不征税"));
                        }
                    }
                    else
                    {
                        if (projectDescriptionDetail.Contains("0") || isChange)
                        {
                            slvList.Add(new SLV(InvoiceType2.JDCFP, ZYFP_LX.ZYFP, Constants.FPLXName_M, "免税", "免税"));
                        }
                        if (projectDescriptionDetail.Contains("不征税"))
                        {
                            slvList.Add(new SLV(InvoiceType2.JDCFP, ZYFP_LX.ZYFP, Constants.FPLXName_M, "不征税", "不征税"));
                        }
                        if (projectDescriptionDetail.Contains("复合征收"))
                        {
                            slvList.Add(new SLV(InvoiceType2.JDCFP, ZYFP_LX.ZYFP, Constants.FPLXName_M, "复合征收", "复合征收"));
                        }
                    }
                }
                else if (vat == 1.5d / 100)
                {
                    // A rate equal to 1.5d/100 is left out of the list.
                    continue;
                }
                else
                {
                    // The label is the rate times 100 with '%' and the value is the rate itself,
                    // so 0.13 shows as "13%" with the value "0.13".
                    string sl = (vat * 100d).ToString() + "%";
                    slvList.Add(new SLV(InvoiceType2.JDCFP, ZYFP_LX.ZYFP, vat.ToString(), sl, sl));
                }
            }
            
            // The items are cleared again before the new list is added.
            RateCombo.Items.Clear();
            RateCombo.Items.AddRange(slvList.ToArray());
        }
        #endregion

        #region 方法
        /// <summary>
        /// Sets payeeName and payeeSuffix from the chosen rate text and projectDescriptionDetail.
        /// For "免税", a detail of exactly "0" gives suffix Z and name P. Otherwise the suffix is OK,
        /// and the name is Z for "复合征收", for "不征税" or when yhzc_contain_slv fails, and P when it
        /// passes. Numeric rates clear the suffix and choose P or Z only by yhzc_contain_slv.
        /// </summary>
        private void UpdateRateState(String rateText)
        {
            if (rateText == "免税")
            {
                if (projectDescriptionDetail == "0")
                {
                    payeeSuffix = Constants.FPLXName_Z;
                    payeeName = Constants.FPLXName_P;
                }
                else
                {
                    payeeSuffix = Constants.FPLXName_OK;
                    if (projectDescriptionDetail == "复合征收" || projectDescriptionDetail == "不征税" || !yhzc_contain_slv(projectDescriptionDetail, rateText, true))
                    {
                        payeeName = Constants.FPLXName_Z;
                    }
                    else
                    {
                        payeeName = Constants.FPLXName_P;
                    }
                }
            }
            else if (rateText == "不征税")
            {

                payeeSuffix = Constants.FPLXName_P;
                payeeName = Constants.FPLXName_P;

            }
            else if (rateText == "复合征收")
            {
                payeeSuffix = Constants.ZXLX_WK;
                payeeName = Constants.FPLXName_P;
            }
            else
            {
                if (yhzc_contain_slv(projectDescriptionDetail, rateText, true))
                {
                    payeeName = Constants.FPLXName_P;
                    payeeSuffix = "";
                }
                else
                {
                    payeeName = Constants.FPLXName_Z;
                    payeeSuffix = "";
                }
            }
        }

        /// <summary>
        /// Searches with the typed text through QueryAutoCompleteTable and replaces the list only
        /// when a table comes back.
        /// </summary>
        private void OnComboAutoComplete(object sender, System.EventArgs e)
        {
            AlritecMultiCombox Combox = sender as AlritecMultiCombox;
            string Txt = Combox.Text;
            if (Combox != null)
            {
                Txt = Combox.Text;
                DataTable dt = QueryAutoCompleteTable(Txt);
                if (dt != null)
                    Combox.DataSource = dt;
            }
        }
        /// <summary>
        /// Has the same result handling as GetBDJQBH but calls the tax-server information service.
        /// </summary>
        private DataTable QueryAutoCompleteTable(string czmc)
        {
            object[] result = ServiceFactory.InvokePubService("Common.Service.GetTaxServerInformation", new object[] { czmc, 20, Constants.JDCCXFP });
            if (result != null && result.Length > 0) {
                DataTable dt = result[0] as DataTable;
                return dt;
            } else
                return null;
        }
        #endregion

    }
}
