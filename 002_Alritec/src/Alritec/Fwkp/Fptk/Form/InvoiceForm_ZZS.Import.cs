/*
 * Fills the invoice form in one of three ways: from an issued invoice found through a query
 * service (to serve as a negative counterpart), from a declaration file the user picks and then
 * narrows in a selection dialog, or from the first record of a file picked in ImportDirectory.
 * Each entry point first clears flbmOverride and hasSelectedFile and detaches the _spmcBt
 * handlers, so they do not run while code fills the form. Each reattaches them in its finally
 * block. Loaded data lands in _fpxx, through CopyFpxx or SaveInvoice, and is then drawn by
 * BindInvoiceToControls, _ShowDataGridMxxx and UpdateGridHeaders. Rejected or failed loads call
 * ResetInvoiceForm(false).
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.CommonLibrary;
using log4net;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : InvoiceForm
    {
        /// <summary>
        /// Loads an issued invoice picked through the QueryFp service. A usable reply is a
        /// three-element array: an empty first element means nothing was picked, the second is
        /// passed as a string and the third is parsed with int.Parse. These go to QueryInvoice
        /// along with the current Fplx. isAutoIssue stays true while the found invoice is checked
        /// and copied, and is set back to false after a completed load, on each rejection below and
        /// in the catch block.
        /// </summary>
        private void HandleInvoiceLoad(object sender, EventArgs e)
        {
            try
            {
                // ³õÊ¼»¯×ÊÁÏ
                flbmOverride = false;
                hasSelectedFile = false;
                // Removing with a new delegate detaches the existing subscription, because
                // delegates to the same method on the same instance compare equal. The finally
                // block re-adds both handlers, so every return inside the try still restores them.
                this._spmcBt.Leave -= new EventHandler(this._spmcBt_leave);
                _spmcBt.OnTextChanged -= new EventHandler(_spmcBt_TextChanged);


                ClearSavedInvoiceFields();

                Object[] querypara = ServiceFactory.InvokePubService(QueryFp.ServiceName
                    , new object[] { BusinessObject.Invoice.FPLX2Str(_fpxx.Fplx), _fpxx.ZyfpLx });
                isAutoIssue = true;

                if (querypara != null && querypara.Length == 3)
                {
                    if (querypara[0].Equals(""))
                    {
                        isAutoIssue = false;
                        return;
                    }

                    // If the third element is not numeric, int.Parse throws a FormatException,
                    // which the catch block logs.
                    InvoiceInfo fpxx = this.invoiceService.QueryInvoice(_fpxx.Fplx, querypara[1] as string, int.Parse(querypara[2] as string));
                    if (fpxx != null)
                    {
                        // When _ChaeButton is checked, the found invoice must have '2' at index 8
                        // of yysbz. Otherwise a message is shown and nothing is copied into _fpxx.
                        if (_ChaeButton.Checked && fpxx.yysbz[8] != '2') //³¬Â¼·¢Æ±£¬Óëµ¥È«ÏÔÔÚÊÖ¹¤È¨ÏÞÉÏÏà¼æÈÝ
                        {
                            MessageManager.ShowMsgBox(INFO_CANTCHAE, new string[] { ResourceStrings.StringTable.KKhhxK0eFw(6110) });
                            isAutoIssue = false;
                            return;
                        }
                        String str= String.Empty;
                        for (int j = 0; j < fpxx.Mxxx.Count; j++)
                        {
                            
                            // TrimEnd('0') only changes the StartsWith test when the code is all
                            // zeros: for example, "0000" becomes "", which does not start with
                            // "9". A code like "9000" trims to "9" and matches.
                            str = fpxx.Mxxx[j][InvoiceItemField.FLBM].TrimEnd('0');
                            // For ZYFP, a single line whose flbm starts with 9 rejects the whole
                            // invoice. The form is reset and Qdbz is cleared. For other types the
                            // matching line is rewritten in place instead.
                            if (str.StartsWith("9") && (fpxx.fplx == InvoiceType2.ZYFP))
                            {                                
                                MessageManager.ShowMsgBox(INFO_CANTCHAE, new string[] { ResourceStrings.StringTable.KKhhxK0eFw(6156) });
                                isAutoIssue = false;
                                ResetInvoiceForm(false);
                                _fpxx.SetQdbz(false);
                                return;
                            }
                            else if(str.StartsWith("9"))
                            {

                                // The rewritten line gets SI_NULL for spsl and se and fixed
                                // resource texts for xsyh, yhsm and lslvbs. The tax sum computed
                                // below therefore counts such a line as SI_NULL.
                                fpxx.Mxxx[j][InvoiceItemField.SPSL] = SI_NULL;
                                fpxx.Mxxx[j][InvoiceItemField.XSYH] = ResourceStrings.StringTable.KKhhxK0eFw(3416);
                                fpxx.Mxxx[j][InvoiceItemField.YHSM] = ResourceStrings.StringTable.KKhhxK0eFw(4916);
                                fpxx.Mxxx[j][InvoiceItemField.LSLVBS] = ResourceStrings.StringTable.KKhhxK0eFw(6214);
                                fpxx.Mxxx[j][InvoiceItemField.SE] = SI_NULL;
                            }
                            str = string.Empty;
                        }
                        // List lines in Qdxx go through the same check and rewrite, and they also
                        // set sLv. sLv keeps the first line's spsl only while every later line has
                        // the same value. For example, "0.13","0.13" gives "0.13", while
                        // "0.13","0.06","0.13" gives "", which then stays "" because later lines
                        // compare against "".
                        if (fpxx.Qdxx != null)
                        {
                            for (int j = 0; j < fpxx.Qdxx.Count; j++)
                            {
                                str = fpxx.Qdxx[j][InvoiceItemField.FLBM].TrimEnd('0');
                                if (str.StartsWith("9") && (fpxx.fplx == InvoiceType2.ZYFP))
                                {
                                    MessageManager.ShowMsgBox(INFO_CANTCHAE, new string[] { ResourceStrings.StringTable.KKhhxK0eFw(6156) });
                                    isAutoIssue = false;
                                    ResetInvoiceForm(false);
                                    _fpxx.SetQdbz(false);
                                    return;
                                }
                                else if (str.StartsWith("9"))
                                {
                                    fpxx.Qdxx[j][InvoiceItemField.SPSL] = SI_NULL;
                                    fpxx.Qdxx[j][InvoiceItemField.XSYH] = ResourceStrings.StringTable.KKhhxK0eFw(3416);
                                    fpxx.Qdxx[j][InvoiceItemField.YHSM] = ResourceStrings.StringTable.KKhhxK0eFw(4916);
                                    fpxx.Qdxx[j][InvoiceItemField.LSLVBS] = ResourceStrings.StringTable.KKhhxK0eFw(6214);
                                    fpxx.Qdxx[j][InvoiceItemField.SE] = SI_NULL;
                                }
                                str = string.Empty;
                                if (j == 0)
                                {
                                    // sLv is read after the rewrite above, so a rewritten first
                                    // line contributes SI_NULL as the common rate.
                                    fpxx.sLv = fpxx.Qdxx[0][InvoiceItemField.SPSL];
                                }
                                else
                                {
                                    fpxx.sLv = fpxx.sLv == fpxx.Qdxx[j][InvoiceItemField.SPSL] ? fpxx.sLv : "";
                                }
                            }
                        }
                        // When Qdxx exists, its lines are summed in place of Mxxx. Lines whose
                        // djxh is QuotedPrintable.NULL or NULL2 are skipped. For example, two
                        // counted lines with se "10.00" and "-3.50" give fpxx.se "6.50". A
                        // non-numeric se makes decimal.Parse throw, which ends in the catch block.
                        List<Dictionary<InvoiceItemField, string>> spList = fpxx.Qdxx == null ? fpxx.Mxxx : fpxx.Qdxx;
                        decimal se = 0;
                        foreach (Dictionary<InvoiceItemField, string> quotevar in spList)
                        {
                            if (quotevar[InvoiceItemField.djxh] != QuotedPrintable.NULL
                                && quotevar[InvoiceItemField.djxh] != QuotedPrintable.NULL2)
                            {
                                se +=
                                    decimal.Parse(quotevar[InvoiceItemField.SE] == ""
                                                      ? SI_NULL
                                                      : quotevar[InvoiceItemField.SE]);
                            }
                        }
                        fpxx.se = se.ToString();

                        // Existing lines are removed with DelSpxxAll before CopyFpxx copies the
                        // found invoice into _fpxx.
                        _fpxx.DelSpxxAll();
                        _fpxx.CopyFpxx(fpxx);
                        // ZYSPFP is kept if already set. It is also chosen when the copied rate
                        // SLv is "0", the type is ZYFP and yysbz[8] is '0'.
                        if (_fpxx.ZyfpLx == ZYFP_LX.ZYSPFP || ((_fpxx.SLv == "0" && _fpxx.Fplx == InvoiceType2.ZYFP && fpxx.yysbz[8] == '0')))
                        {
                            _fpxx.SetZyfpLx(ZYFP_LX.ZYSPFP);
                        }

                        // In restricted mode the form is refreshed straight from the checked
                        // invoice. Otherwise an empty bmbbbh means the lines still need codes
                        // assigned.
                        if (IsRestrictedMode())
                        {
                            RefreshInvoiceDetails(fpxx);
                        }
                        else
                        {
                            if (fpxx.bmbbbh == null || fpxx.bmbbbh == "")
                            {
                                // The invoice is queried again with the same arguments, and that
                                // result replaces what was copied above. The ZYSPFP rule is then
                                // applied again to it.
                                fpxx = invoiceService.QueryInvoice(_fpxx.Fplx, querypara[1] as string, int.Parse(querypara[2] as string));
                                _fpxx.DelSpxxAll();
                                _fpxx.CopyFpxx(fpxx);
                                if (_fpxx.ZyfpLx == ZYFP_LX.ZYSPFP || ((_fpxx.SLv == "0" && _fpxx.Fplx == InvoiceType2.ZYFP && fpxx.yysbz[8] == '0')))
                                {
                                    _fpxx.SetZyfpLx(ZYFP_LX.ZYSPFP);
                                }


                                List<Dictionary<InvoiceItemField, string>> GoodsList = _fpxx.GetSpxxs();
                                for (int i = 0; i < GoodsList.Count; i++)
                                {
                                    // Any line whose mc equals this fixed string cancels the load
                                    // before the coding dialog opens.
                                    if (GoodsList[i][InvoiceItemField.MC] == "*£ºÐ¡¾Û")
                                    {
                                        MessageManager.ShowMsgBox(INFO_CANTCHAE, new string[] { "ÕæÖÖÀàÉÌÆ·" });
                                        isAutoIssue = false;
                                        ResetInvoiceForm(false);
                                        _fpxx.SetQdbz(false);
                                        return;

                                    }
                                }
                                // The coding dialog works on _fpxx and is told whether the form is
                                // ZYSPFP. Only DialogResult.OK keeps the loaded invoice.
                                // Cancelling or closing resets the form.
                                Add_SPFLBM frm = new Alritec.Fwkp.Fptk.Form.Add_SPFLBM(_fpxx ,(_fpxx.ZyfpLx == ZYFP_LX.ZYSPFP));
                                if (frm.ShowDialog() == DialogResult.OK)
                                {
                                    RefreshInvoiceDetails(fpxx);
                                    isAutoIssue = false;
                                }
                                else
                                {
                                    isAutoIssue = false;
                                    ResetInvoiceForm(false);
                                    _fpxx.SetQdbz(false);
                                    return;
                                }
                            }
                            else
                            {
                                // With bmbbbh present no coding dialog is needed. reset_fpxx gets
                                // the ZYSPFP flag before the grid is refreshed from the checked
                                // invoice.
                                reset_fpxx(_fpxx.ZyfpLx == ZYFP_LX.ZYSPFP);
                               
                                    RefreshInvoiceDetails(fpxx);
                            }

                        }
                    }

                }
                isAutoIssue = false;
            }
            catch (Exception err)
            {
                // The exception is logged and not rethrown. The finally block still reattaches the
                // handlers.
                logger.Error(err.Message, err);
                isAutoIssue = false;
            }
            finally
            {
                _spmcBt.OnTextChanged += new EventHandler(_spmcBt_TextChanged);
                this._spmcBt.Leave += new EventHandler(this._spmcBt_leave);
            }
        }

        /// <summary>
        /// Opens the ZYFP import settings modally. Its dialog result is not read.
        /// </summary>
        private void ShowImportSetDialog(object sender, EventArgs e)
        {
            ImportSet frm = new ImportSet(InvoiceType2.ZYFP);
            frm.ShowDialog();
        }

        /// <summary>
        /// Parses a user-picked declaration file with ParseDjFileManual, using the current Fplx,
        /// GetSqSLv() and ZyfpLx. ManualImport then lets the user choose one record, mi.Djfp, which
        /// SaveInvoice turns into the form's invoice. Only the Leave handler of _spmcBt is detached
        /// here.
        /// </summary>
        private void ImportDjfpFile(object sender, EventArgs e)
        {
            hasSelectedFile = false;
            flbmOverride = false;
            this._spmcBt.Leave -= new EventHandler(this._spmcBt_leave);
            try
            {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = DjParse.FILE_TYPE;
            if (openFile.ShowDialog() == DialogResult.OK)
            {
                string invalidInfo = "";
                FPDJHelper fpdjHelper = new FPDJHelper();
                // A non-empty invalidInfo means the parse reported a problem. The message is shown
                // and the returned list is ignored.
                List<DeclarationRecord> djfpList = fpdjHelper.ParseDjFileManual(this._fpxx.Fplx, openFile.FileName, out invalidInfo, this._fpxx.GetSqSLv(),this._fpxx.ZyfpLx);

                if (!string.IsNullOrEmpty(invalidInfo))
                {
                    MessageManager.ShowMsgBox(INFO_LOADDJFAIL, new string[] { invalidInfo });
                    return;
                }

                if (djfpList.Count > 0)
                {
                    // The second argument is 1 only when currentZyfpLx is KCFP, and 0 for every
                    // other type. The full parsed list goes into both DjfpList and AllDjfpList.
                    ManualImport mi = new ManualImport(InvoiceType2.ZYFP, currentZyfpLx==ZYFP_LX.KCFP ? 1 :0);
                    mi.DjfpList.AddRange(djfpList);
                    mi.AllDjfpList.AddRange(djfpList);

                    if (mi.ShowDialog() == DialogResult.OK)
                    {
                       logger.Info("DJSOURCE£ºÊÖ¹¤µ¼Èë");
                        // The form is reset before the chosen record is loaded, so nothing from
                        // the previous invoice survives into SaveInvoice.
                        ResetInvoiceForm(false);
                        DeclarationRecord invoice = mi.Djfp;
                       logger.Info("DJH£º"+mi.Djfp.Djh);
                        if (invoice != null && invoice.Fpxx != null)
                            {
                           logger.Info("¿ªÊ¼¹¹½¨·¢Æ±ÊµÌå");
                           // je on the chosen record is cleared before SaveInvoice builds the
                           // invoice from it.
                           invoice.Fpxx.je = null;
                        bool loadDjResult = SaveInvoice(invoice);
                           logger.Info("¹¹½¨·¢Æ±ÊµÌåÊÇ·ñ³É¹¦£º"+loadDjResult.ToString());
                        if (loadDjResult)
                        {
                                // After a successful save, the grid rows are cleared before
                                // rebinding. This keeps _ShowDataGridMxxx from adding rows next to
                                // rows from the previous invoice.
                                _DataGridView.Rows.Clear();


                                BindInvoiceToControls();
                            _ShowDataGridMxxx(this._DataGridView);
                                if ( _DataGridView.RowCount  > 0)
                            {
                                // The cursor moves to the last column of the last row. The
                                // RowCount check is needed because indexing an empty grid would
                                // throw.
                                _DataGridView.CurrentCell = _DataGridView[this._DataGridView.ColumnCount - 1, this._DataGridView.RowCount -1];
                            }

                            if (_spmcBt != null)
                            {
                                    this._spmcBt.Visible = false;
                            }

                            // An XZFP invoice forces _ChaeButton on and disables _QingdanButton. A
                            // list invoice (Qdbz) disables _AddRowButton.
                            if (_fpxx.ZyfpLx == ZYFP_LX.XZFP)
                            {
                                this._ChaeButton.Checked = true;
                                this._QingdanButton.Enabled = false;
                            }

                            if (_fpxx.ZyfpLx == ZYFP_LX.ZYSPFP)
                            {
                                        UpdateGridHeaders(this._DataGridView, true);
                            }
                            else
                            {
                                        UpdateGridHeaders(this._DataGridView, false);
                            }
                            if (_fpxx.Qdbz == true)
                            {
                                this._AddRowButton.Enabled = false;
                            }
                        }
                        else
                        {
                                // A failed save resets the form. If invoiceService has a last
                                // error text, that text is shown. Otherwise its error number is
                                // shown with GetErrorParams().
                                ResetInvoiceForm(false);
                            if (invoiceService.GetLastError() != string.Empty)
                            {
                                    MessageManager.ShowMsgBox(INFO_DECLARE_FORMAT, new string[] { invoiceService.GetLastError() });
                            }
                            else
                            {
                                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                            }
                        }
                        }
                    }
                }
                else
                {
                        // An empty list with no invalidInfo is reported with this fixed text.
                        MessageManager.ShowMsgBox(INFO_LOADDJFAIL, new string[] { "ÒâÍâÀàÐÍ" });
                }
            }
            }
            catch (Exception err)
            {
                logger.Error(err.Message, err);
                MessageManager.ShowMsgBox(INFO_LOADDJFAIL, new string[] { err.Message });
            }
            finally
            {
                this._spmcBt.Leave += new EventHandler(this._spmcBt_leave);
            }
        }

        /// <summary>
        /// Imports from ImportDirectory using ParseDjFileManual_DK. ZyfpLx is set to SPME before
        /// parsing, so the parser receives SPME and the rate from GetSqSLv() in that state. Unlike
        /// the manual import, no selection dialog is shown: only the first parsed record is loaded.
        /// </summary>
        private void ImportDjfpFromDirectory(object sender, EventArgs e)
        {
            this._fpxx.SetZyfpLx(ZYFP_LX.SPME);
            ClearSavedInvoiceFields();
            hasSelectedFile = false;
            flbmOverride = false;
            this._spmcBt.Leave -= new EventHandler(this._spmcBt_leave);
            try
            {
                // The folder is created when missing, so the dialog can open in it.
                if (!Directory.Exists(ImportDirectory))
                {
                    Directory.CreateDirectory(ImportDirectory);
                }
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.InitialDirectory = ImportDirectory;
                openFile.Filter = DjParse.FILE_TYPE;
                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    // SelectedFilePath keeps the full path of the picked file. Only the file name
                    // is tested for the prefix below.
                    SelectedFilePath = openFile.FileName;
                    string fileName = Path.GetFileName(SelectedFilePath);
                    // A file name with this prefix needs confirmation. Any answer other than Yes
                    // stops the import before the file is parsed.
                    if (fileName.StartsWith("¿â´æ"))
                    {
                        DialogResult result =
                            MessageManager.ShowMsgBox(INFO_NOT_KUCUN);
                        if (result != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                	
                    String invalidInfo = "";
                    FPDJHelper fpdjHelper = new FPDJHelper();
                    List<DeclarationRecord> djfpList = fpdjHelper.ParseDjFileManual_DK(this._fpxx.Fplx, openFile.FileName, out invalidInfo, this._fpxx.GetSqSLv(),this._fpxx.ZyfpLx);

                    if (!string.IsNullOrEmpty(invalidInfo))
                    {
                        MessageManager.ShowMsgBox(INFO_LOADDJFAIL, new string[] { invalidInfo });
                        return;
                    }

                    if (djfpList.Count > 0)
                    {
                        // Only the first record is used. A null first entry skips loading without
                        // any message.
                        if (djfpList[0] != null)
                        {
                            ResetInvoiceForm(false);

                            DeclarationRecord invoice = djfpList[0];
                            if (invoice != null && invoice.Fpxx != null)
                            {
                                // Success and failure handling match the manual import: the grid
                                // is rebound and the controls are set by ZyfpLx and Qdbz, or the
                                // form is reset and the provider's error is shown.
                                bool loadDjResult = SaveInvoice(invoice);
                                if (loadDjResult)
                                {
                                    _DataGridView.Rows.Clear();

                                    BindInvoiceToControls();
                                    _ShowDataGridMxxx(this._DataGridView);
                                    if (_DataGridView.RowCount > 0)
                                    {
                                        _DataGridView.CurrentCell = _DataGridView[this._DataGridView.ColumnCount - 1, this._DataGridView.RowCount - 1];
                                    }

                                    if (_spmcBt != null)
                                    {
                                        this._spmcBt.Visible = false;
                                    }

                                    if (_fpxx.ZyfpLx == ZYFP_LX.XZFP)
                                    {
                                        this._ChaeButton.Checked = true;
                                        this._QingdanButton.Enabled = false;
                                    }

                                    if (_fpxx.ZyfpLx == ZYFP_LX.ZYSPFP)
                                    {
                                        UpdateGridHeaders(this._DataGridView, true);
                                    }
                                    else
                                    {
                                        UpdateGridHeaders(this._DataGridView, false);
                                    }
                                    if (_fpxx.Qdbz == true)
                                    {
                                        this._AddRowButton.Enabled = false;
                                    }
                                }
                                else
                                {
                                    ResetInvoiceForm(false);
                                    if (invoiceService.GetLastError() != string.Empty)
                                    {
                                        MessageManager.ShowMsgBox(INFO_DECLARE_FORMAT, new string[] { invoiceService.GetLastError() });
                                    }
                                    else
                                    {
                                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode(), invoiceService.GetErrorParams());
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(INFO_LOADDJFAIL, new string[] { "ÒâÍâÀàÐÍ" });
                    }
                }
            }
            catch (Exception err)
            {
                logger.Error(err.Message, err);
                MessageManager.ShowMsgBox(INFO_LOADDJFAIL, new string[] { err.Message });
            }
            finally
            {
                this._spmcBt.Leave += new EventHandler(this._spmcBt_leave);
            }
        }

        /// <summary>
        /// ³äÖµ
        /// </summary>
        internal void LoadDjfpDetails(DeclarationRecord invoice)
        {

            // _spmcBt is hidden during the refill. The finally block shows it again on every
            // outcome, including a caught exception.
            _spmcBt.Visible = false;

            try
            {
                // The argument is only tested for null here. Nothing else in this method reads it.
                if (invoice != null && invoice.Fpxx != null)
                {
                    this._DataGridView.Rows.Clear();

                    BindInvoiceToControls();
                    // When isAllZeroRate is set, the account options come from Gfyhzh. Otherwise
                    // they come from Xfyhzh.
                    if (this.isAllZeroRate)
                    {
                        LoadBankAccountOptions(_fpxx.Gfyhzh);
                    }
                    else
                    {
                        LoadBankAccountOptions(_fpxx.Xfyhzh);
                    }
                    _ShowDataGridMxxx(this._DataGridView);
                }
                else
                {
                    // A null record or a record without Fpxx resets the form instead of drawing
                    // it.
                    ResetInvoiceForm(false);
                }
            }
            catch (Exception err)
            {
                logger.Error(err.Message, err);
            }
            finally
            {

                _spmcBt.Visible = true;
            }
        }
    }
}
