/*
 * Answers the invoicing client's questions about the tax-control card and the local SQLite store,
 * and saves issued invoices. The check methods return a bool or an array and leave a string-table
 * key in lastError; the caller reads it afterwards through GetErrorCode, because a false result
 * alone does not say whether the check failed or threw. A failed notice-number format check also
 * leaves the rejected number for GetErrorParams. Card reads create a fresh TaxCard on each call
 * and turn any exception into a log entry plus an empty or default value. ValidateInvoice builds a
 * list of SQL statements with a parallel list of parameter sets, header first and item lines
 * after, and runs them as one transaction through the DAO created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using Alritec.Framework.Dao;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using log4net;
using Alritec.Framework.MainForm;

namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : App.InvoiceServices.IInvoiceService
    {
        /// <summary>
        /// Used only by ValidateInvoice for the save transaction; the lookup methods each get their
        /// own SQLite DAO from the factory.
        /// </summary>
        private IBaseDAO dao;

        /// <summary>
        /// String-table key describing the outcome of the last check; every check path writes it
        /// except the normal paths of IsCodeRegistered, which leave the previous value in place.
        /// </summary>
        private string lastError;

        /// <summary>
        /// Holds the notice number from the most recent failed format check; no other call clears
        /// it, so after a later success it still holds that older value.
        /// </summary>
        private string[] lastErrorParams;

        /// <summary>
        /// Written only by ShowMessage and read only by GetLastError; none of the checks in this
        /// class write it.
        /// </summary>
        private string errorMessage = "";

        private static InvoiceInfo cachedInvoice;

        private ILog logger;
       
        public InvoiceDataMapper()
        {
            dao = null;
            this.errorMessage = "";
            logger = LogUtil.GetLogger<InvoiceDataMapper>();
            dao = BaseDAOFactory.GetBaseDAOSQLite();
        }

        /// <summary>
        /// Returns true only when the notice number passes the format check and no database row
        /// matches it. An invalid format, an existing row and an exception all return false, and
        /// each leaves a different key in lastError. HYFP invoices are checked against a different
        /// format key than all other kinds.
        /// </summary>
        public bool IsInvoiceIssued(string strtzdh, Alritec.Fwkp.BusinessObject.InvoiceType2 fplx)
        {
            try
            {
                string str = ResourceStrings.StringTable.GetString(5676);
                if (fplx == Alritec.Fwkp.BusinessObject.InvoiceType2.HYFP)
                {
                    str = ResourceStrings.StringTable.GetString(16656);
                }
                if (Alritec.Fwkp.CommonLibrary.NotesUtil.CheckTzdh(strtzdh, str))
                {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary.Add(ResourceStrings.StringTable.GetString(29226), strtzdh);
                    IBaseDAO baseDAO = BaseDAOFactory.GetBaseDAOSQLite();
                    // A null scalar result means no stored row has this notice number, so it is
                    // still free to use.
                    if (baseDAO.queryValueSQL<string>(ResourceStrings.StringTable.GetString(29236), dictionary) == null)
                    {
                        this.lastError = ResourceStrings.StringTable.GetString(4794);
                        return true;
                    }
                    this.lastError = ResourceStrings.StringTable.GetString(27612);
                    return false;
                }
                // For a bad format, the number is also kept in lastErrorParams so the message can
                // be built from it.
                this.lastError = ResourceStrings.StringTable.GetString(29296);
                this.lastErrorParams = new string[1]
                {
          strtzdh
                };
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(5846) + ex.ToString());
                this.lastError = ResourceStrings.StringTable.GetString(5870);
                return false;
            }
        }

        /// <summary>
        /// Runs the lookup with no format check and returns true when the query yields no value.
        /// Its normal paths do not set lastError, so only the exception path leaves a message for
        /// GetErrorCode.
        /// </summary>
        public bool IsCodeRegistered(string strTzdh)
        {
            try
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add(ResourceStrings.StringTable.GetString(29320), strTzdh);
                IBaseDAO baseDAO = BaseDAOFactory.GetBaseDAOSQLite();
                if (baseDAO.queryValueSQL<string>(ResourceStrings.StringTable.GetString(29330), dictionary) == null)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(29384) + ex.ToString());
                this.lastError = ResourceStrings.StringTable.GetString(5870);
                return false;
            }
        }

        /// <summary>
        /// Works like IsInvoiceIssued but uses the one-argument format check for every invoice kind
        /// and reads whole rows instead of a scalar. It returns true when the query gives null or
        /// no rows, meaning the number is not yet stored.
        /// </summary>
        public bool IsNumberUsed(string strTzdh)
        {
            try
            {
                if (Alritec.Fwkp.CommonLibrary.NotesUtil.CheckTzdh(strTzdh))
                {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary.Add(ResourceStrings.StringTable.GetString(29226), strTzdh);
                    IBaseDAO baseDAO = BaseDAOFactory.GetBaseDAOSQLite();
                    ArrayList arrayList = baseDAO.querySQL(ResourceStrings.StringTable.GetString(29406), dictionary);
                    if (arrayList == null || arrayList.Count == 0)
                    {
                        this.lastError = ResourceStrings.StringTable.GetString(4794);
                        return true;
                    }
                    this.lastError = ResourceStrings.StringTable.GetString(5610);
                    return false;
                }
                this.lastError = ResourceStrings.StringTable.GetString(29296);
                this.lastErrorParams = new string[1] { strTzdh };
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(29468) + ex.ToString());
                this.lastError = ResourceStrings.StringTable.GetString(5870);
                return false;
            }
        }
        
        /// <summary>
        /// Decides whether an invoice of the given kind may be issued now. Special and ordinary
        /// invoices read the card-wide lock and report flags. The other kinds take the per-type
        /// flags from the first state entry whose InvType matches: 11 for HYFP, 12 for JDCFP, 51
        /// for DZFP and 41 for JSFP. The lock flag is tested before the report flag, so when both
        /// are set the lock message is the one reported.
        /// </summary>
        public bool CanIssue(Alritec.Fwkp.BusinessObject.InvoiceType2 fplx)
        {
            bool flag = false;
            bool flag2 = false;
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                TaxStateInfo stateInfo = taxCard.StateInfo;
                switch (fplx)
                {
                    case InvoiceType2.ZYFP:
                    case InvoiceType2.PTFP:
                        // A flag counts as set only when it equals 1; any other value leaves
                        // issuing allowed.
                        flag = (stateInfo.IsLockReached == 1);
                        flag2 = (stateInfo.IsRepReached == 1);
                        break;
                    default:
                        {
                            InvTypeInfo invTypeInfo = default(InvTypeInfo);
                            List<InvTypeInfo> invTypeInfo2 = stateInfo.InvTypeInfo;
                            if (fplx == InvoiceType2.HYFP)
                            {
                                foreach (InvTypeInfo item in invTypeInfo2)
                                {
                                    InvTypeInfo invTypeInfo3 = item;
                                    if (invTypeInfo3.InvType == 11)
                                    {
                                        invTypeInfo = invTypeInfo3;
                                        break;
                                    }
                                }
                            }
                            else if (fplx == InvoiceType2.JDCFP)
                            {
                                foreach (InvTypeInfo item2 in invTypeInfo2)
                                {
                                    InvTypeInfo invTypeInfo4 = item2;
                                    if (invTypeInfo4.InvType == 12)
                                    {
                                        invTypeInfo = invTypeInfo4;
                                        break;
                                    }
                                }
                            }
                            else if (fplx == InvoiceType2.DZFP)
                            {
                                foreach (InvTypeInfo item3 in invTypeInfo2)
                                {
                                    InvTypeInfo invTypeInfo5 = item3;
                                    if (invTypeInfo5.InvType == 51)
                                    {
                                        invTypeInfo = invTypeInfo5;
                                        break;
                                    }
                                }
                            }
                            else if (fplx == InvoiceType2.JSFP)
                            {
                                foreach (InvTypeInfo item4 in invTypeInfo2)
                                {
                                    InvTypeInfo invTypeInfo6 = item4;
                                    if (invTypeInfo6.InvType == 41)
                                    {
                                        invTypeInfo = invTypeInfo6;
                                        break;
                                    }
                                }
                            }
                            flag = (invTypeInfo.IsLockTime == 1);
                            flag2 = (invTypeInfo.IsRepTime == 1);
                            break;
                        }
                }
                if (flag)
                {
                    this.lastError = ResourceStrings.StringTable.GetString(29490);
                    return false;
                }
                if (flag2)
                {
                    this.lastError = ResourceStrings.StringTable.GetString(29514);
                    return false;
                }
                // Only these four kinds run the extra service checks; HYFP and JDCFP go straight
                // to success once the flags are clear.
                if (fplx == InvoiceType2.ZYFP || fplx == InvoiceType2.PTFP || fplx == InvoiceType2.DZFP || fplx == InvoiceType2.JSFP)
                {
                    // The out argument writes straight into lastError, so a failed check leaves
                    // its own message for GetErrorCode.
                    if (!this.RunPreIssueChecks(taxCard, out this.lastError))
                    {
                        return false;
                    }
                }
                // On success the key is written again, replacing the empty string that
                // RunPreIssueChecks assigned through the out parameter.
                this.lastError = ResourceStrings.StringTable.GetString(5570);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(29538) + ex.ToString());
                this.lastError = ResourceStrings.StringTable.GetString(5870);
                return false;
            }
        }

        /// <summary>
        /// Calls public services by string-table name. A second service is started when the first
        /// returns true in its first element, and that second service's result is ignored. When the
        /// card's QYLX.ISXT is set, a third service must return a real bool true in its first
        /// element, otherwise issuing is refused.
        /// </summary>
        private bool RunPreIssueChecks(TaxCard taxCard, out string errInfo)
        {
            errInfo = "";
            try
            {
                object[] array = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(29570), null);
                
                if (array != null && array.Length > 0 && array[0] != null && Convert.ToBoolean(array[0]))
                {
                    ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(29644), null);
                }
                if (taxCard.QYLX.ISXT)
                {
                    object[] array2 = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(29706), null);
                    // A non-bool first element, for example the string "true", also fails this
                    // test because of the type check.
                    if (array2 == null || !(array2[0] is bool) || !Convert.ToBoolean(array2[0]))
                    {
                        errInfo = ResourceStrings.StringTable.GetString(29766);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(29790) + ex.ToString());
                errInfo = ResourceStrings.StringTable.GetString(5870);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a two-element array, with the current invoice type code at index 0 and the
        /// current invoice number at index 1, or null on any failure, with the reason left in
        /// lastError.
        /// </summary>
        public string[] GetInvoiceCodes(Alritec.Fwkp.BusinessObject.InvoiceType2 fplx)
        {
            string[] result;
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                int num = int.Parse(((!EInvUtilHelper.VerifyedArrive(taxCard, fplx)) ? Alritec.Fwkp.BusinessObject.InvoiceType2.ZYFP : fplx).ToString(ResourceStrings.StringTable.GetString(29812)));
                InvCodeNum currentInvCode = taxCard.GetCurrentInvCode(fplx);
                // Either part missing means the card refused the read; its own error code becomes
                // lastError.
                if (currentInvCode.InvTypeCode == null || currentInvCode.InvNum == null)
                {
                    this.lastError = taxCard.ErrCode;
                    // An upload is started for any card error code except those beginning with
                    // either of the two string-table prefixes.
                    if (!this.lastError.StartsWith(ResourceStrings.StringTable.GetString(9720)) && !this.lastError.StartsWith(ResourceStrings.StringTable.GetString(9738)))
                    {
                        FormMain.CallUpload();
                    }
                    result = null;
                    return result;
                }
                // A type code equal to this string-table value is treated as unusable, and no code
                // is returned.
                if (currentInvCode.InvTypeCode.Equals(ResourceStrings.StringTable.GetString(6900)))
                {
                    this.lastError = ResourceStrings.StringTable.GetString(29818);
                    result = null;
                    return result;
                }
                this.lastError = ResourceStrings.StringTable.GetString(5570);
                // For JSFP the print template is loaded before returning, so a FormatException
                // from that load ends here as a null result with the generic error key.
                if (fplx == InvoiceType2.JSFP)
                {
                    this.LoadInvoiceTemplate(currentInvCode.InvTypeCode, currentInvCode.EndNum);
                }
                result = new string[2]
                {
          currentInvCode.InvTypeCode,
          currentInvCode.InvNum
                };
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(29842) + ex.ToString());
                this.lastError = ResourceStrings.StringTable.GetString(5870);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Sets InvoiceForm_JS.PrintTemplate from the stored rows for the given invoice code. The
        /// number it matches is always taken from JSFPJSelect.endnum, whatever was passed in. Only
        /// the first row whose number column equals that value is used, and the loop stops there
        /// even if that row's template is empty. Exceptions are not caught here.
        /// </summary>
        public void LoadInvoiceTemplate(string vehiFpdm, string vehiFphm)
        {
            vehiFphm = JSFPJSelect.endnum.ToString();
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add(ResourceStrings.StringTable.GetString(25274), vehiFpdm);
            IBaseDAO baseDAO = BaseDAOFactory.GetBaseDAOSQLite();
            ArrayList arrayList = baseDAO.querySQL(ResourceStrings.StringTable.GetString(29874), dictionary);
            if (arrayList.Count > 0)
            {
                for (int i = 0; i < arrayList.Count; i++)
                {
                    Dictionary<string, object> dictionary2 = arrayList[i] as Dictionary<string, object>;
                    // The comparison is numeric, so a stored number such as 00000050 and an endnum
                    // of 50 both parse to 50 and match.
                    if (decimal.Parse(vehiFphm) == this.ParseDecimal(dictionary2[ResourceStrings.StringTable.GetString(29932)]))
                    {
                        if (dictionary2[ResourceStrings.StringTable.GetString(29944)].ToString().Length != 0)
                        {
                            InvoiceForm_JS.PrintTemplate = dictionary2[ResourceStrings.StringTable.GetString(29944)].ToString();
                        }
                        else
                        {
                            logger.Error(ResourceStrings.StringTable.GetString(29956));
                        }
                        break;
                    }
                }
            }
            else
            {
                logger.Error(ResourceStrings.StringTable.GetString(29998));
            }
        }

        /// <summary>
        /// Returns the string-table key from the last check, not a resolved message.
        /// </summary>
        public string GetErrorCode()
        {
            return this.lastError;
        }

        public string GetLastError()
        {
            return this.errorMessage;
        }

        public void ShowMessage(string value)
        {
            this.errorMessage = value;
        }

        public string[] GetErrorParams()
        {
            return this.lastErrorParams;
        }

        /// <summary>
        /// Returns the card's TaxCode, or an empty string when it is null or the card read throws.
        /// </summary>
        public string GetTaxCode()//获取纳税人识别号
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string taxCode = taxCard.TaxCode;
                return taxCode ?? "";
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30038) + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the card's Corporation value, or an empty string when it is null or the read
        /// fails.
        /// </summary>
        public string GetCorporation()//获取名称
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string corporation = taxCard.Corporation;
                return corporation ?? "";
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30068) + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Joins Address and Telephone with a string-table separator; a null part adds nothing to
        /// the result, so the separator appears even when both parts are missing.
        /// </summary>
        public string GetAddressAndPhone()//获取地址及电话
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string returnValue = taxCard.Address + ResourceStrings.StringTable.GetString(9452) + taxCard.Telephone;
                
                return returnValue;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30098) + ex.ToString());
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Returns the card's Address, or an empty string when it is null or the read fails.
        /// </summary>
        public string GetAddress()
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string text = taxCard.Address;
                return text ?? "";
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30132) + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the card's Telephone value, or an empty string when it is null or the read
        /// fails.
        /// </summary>
        public string GetTelephone()
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string telephone = taxCard.Telephone;
                return telephone ?? "";
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30162) + ex.ToString());
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Returns the card's BankAccount value, or an empty string when it is null or the read
        /// fails.
        /// </summary>
        public string GetBankAccount()
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string bankAccount = taxCard.BankAccount;
                return bankAccount ?? "";
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30192) + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the date part of the card clock, formatted with a string-table pattern.
        /// </summary>
        public string GetCardDate()
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                DateTime cardClock = taxCard.GetCardClock();
                return taxCard.GetCardClock().Date.ToString(ResourceStrings.StringTable.GetString(21234));
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30226) + ex.ToString());
                // On failure the same pattern is applied to default(DateTime), so callers get 1
                // January of year 1 in that format rather than an empty string.
                return default(DateTime).Date.ToString(ResourceStrings.StringTable.GetString(21234));
            }
        }

        /// <summary>
        /// 获取管控码
        /// </summary>
        /// <returns></returns>
        public string GetMachineCode()
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string invControlNum = taxCard.GetInvControlNum();
                // Null and empty control numbers both come back as an empty string.
                if (!string.IsNullOrEmpty(invControlNum))
                {
                    return invControlNum;
                }
                return "";
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30252) + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Splits SQInfo.ZGJGDMMC on commas and returns the parts only when there are exactly two.
        /// For example "A,B" gives ["A","B"], while "A", "A,B,C" or an empty value give null.
        /// </summary>
        public string[] GetAllInvoiceTypes()
        {
            try
            {
                TaxCard taxCard = TaxCardFactory.CreateTaxCard();
                string zGJGDMMC = taxCard.SQInfo.ZGJGDMMC;
                if (!string.IsNullOrEmpty(zGJGDMMC))
                {
                    string text = zGJGDMMC;
                    char[] separator = new char[1]
                    {
            ','
                    };
                    string[] array = text.Split(separator);
                    if (array.Length == 2)
                    {
                        return array;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30276) + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Stores the invoice and its item lines in one database transaction and returns true when
        /// it reports at least one affected row. Each statement in list pairs by index with the
        /// parameter set in list2, so both lists must grow together. The header goes first, then
        /// the Mxxx lines, then the Qdxx lines. An unsupported invoice kind returns false before
        /// anything is written.
        /// </summary>
        public bool ValidateInvoice(Alritec.Fwkp.BusinessObject.InvoiceInfo fpxx)
        {
            try
            {
                List<string> list = new List<string>();
                List<Dictionary<string, object>> list2 = new List<Dictionary<string, object>>();
                logger.Info(ResourceStrings.StringTable.GetString(30310));
                switch (fpxx.fplx)
                {
                    case InvoiceType2.ZYFP:
                    case InvoiceType2.PTFP:
                    case InvoiceType2.DZFP:
                    case InvoiceType2.JSFP:
                        list.Add(ResourceStrings.StringTable.GetString(30342));
                        // These four kinds share one header statement. JDCFP and HYFP share
                        // another statement but build their parameters differently.
                        list2.Add(this.BuildInvoiceSummaryParams(fpxx));
                        break;
                    case InvoiceType2.JDCFP:
                        list.Add(ResourceStrings.StringTable.GetString(30394));
                        list2.Add(this.ToInvoiceDictionary(fpxx));
                        break;
                    case InvoiceType2.HYFP:
                        list.Add(ResourceStrings.StringTable.GetString(30394));
                        list2.Add(this.BuildInvoiceParams(fpxx));
                        break;
                    default:
                        logger.Info(ResourceStrings.StringTable.GetString(30464));
                        return false;
                }
                string param = ResourceStrings.StringTable.GetString(30476);
                string insert_sql = ResourceStrings.StringTable.GetString(30522);
                List<Dictionary<InvoiceItemField, string>> qdxx = fpxx.Qdxx;
                List<Dictionary<InvoiceItemField, string>> mxxx = fpxx.Mxxx;
                if (mxxx != null && mxxx.Count > 0)
                {
                    this.AddItemParamSets(insert_sql, list, list2, fpxx, mxxx);
                }
                if (qdxx != null && qdxx.Count > 0)
                {
                    this.AddItemParamSets(param, list, list2, fpxx, qdxx);
                }
                // A list of more than 1000 lines sets the upload state flag for the length of the
                // write; the finally block clears it again on every exit path.
                if (fpxx.Qdxx != null && fpxx.Qdxx.Count > 1000)
                {
                    UpLoadCheckState.SetFpxfState(true);
                }
                // A result of zero or less is reported as a failed save, even though no exception
                // was raised.
                int num = this.dao.updateSQLTransaction(list.ToArray(), list2);
                if (num > 0)
                {
                    logger.Info(ResourceStrings.StringTable.GetString(30568));
                    return true;
                }
                logger.Info(ResourceStrings.StringTable.GetString(30588));
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.StringTable.GetString(30608) + ex.ToString());
                return false;
            }
            finally
            {
                if (fpxx.Qdxx != null && fpxx.Qdxx.Count > 1000)
                {
                    UpLoadCheckState.SetFpxfState(false);
                }
            }
        }

        /// <summary>
        /// Reads positional flag characters from yysbz when it has at least 10 characters, then
        /// sets isBlankWaste. For example, with "0020010000" index 2 ('2') first sets BHXCYFP,
        /// index 4 ('0') sets isNewJdcfp to true, and index 5 ('1') then replaces the type with
        /// DFYCZYFP.
        /// </summary>
        private void ParseInvoiceFlags(ref InvoiceInfo OptFpxx)
        {
            if (OptFpxx.yysbz == null || OptFpxx.yysbz.Length < 10)
            {
                // A shorter or null value leaves every flag, including isBlankWaste, as it was.
                return;
            }
            // Characters other than '1', '2' and '3' leave zyfpLx unchanged.
            switch (OptFpxx.yysbz[2])
            {
                case '1':
                    OptFpxx.zyfpLx = ZYFP_LX.HXZYFP;
                    break;
                case '2':
                    OptFpxx.zyfpLx = ZYFP_LX.BHXCYFP;
                    break;
                case '3':
                    OptFpxx.zyfpLx = ZYFP_LX.PTFP;
                    break;
            }
            if (OptFpxx.yysbz[4] != '1')
            {
                OptFpxx.isNewJdcfp = true;
            }
            else
            {
                OptFpxx.isNewJdcfp = false;
            }
            // Runs after the index 2 switch, so a '1' or '2' here always overrides the type chosen
            // there.
            switch (OptFpxx.yysbz[5])
            {
                case '1':
                    OptFpxx.zyfpLx = ZYFP_LX.DFYCZYFP;
                    break;
                case '2':
                    OptFpxx.zyfpLx = ZYFP_LX.PTFPCSFJGF;
                    break;
            }
            double num = this.ParseDouble(OptFpxx.je);
            // A void invoice whose amount parses to zero is marked as blank waste; a nonzero
            // amount, or an invoice that is not void, clears the mark.
            if (num == 0.0 && OptFpxx.zfbz)
            {
                OptFpxx.isBlankWaste = true;
            }
            else
            {
                OptFpxx.isBlankWaste = false;
            }
        }
    }
}
