/*
 * Imports an invoice from a text file into the invoice being issued on this form. The
 * parameterless ImportInvoiceFile drives the flow. It checks two configured settings and a
 * certificate, lets the user pick a file and checks its name. It then copies the file to a temp
 * folder while the working directory is switched, and parses it into a head dictionary and a list
 * of item dictionaries. FillInvoiceFromData turns these into an InvoiceInfo, which the invoice
 * service checks and applies to the shared _fpxx before the grid and controls are reloaded.
 * ParseInvoiceText splits a VV-separated header line into the same head keys that
 * FillInvoiceFromData reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.CommonLibrary;

namespace Alritec.Fwkp.Fptk.Form
{

    public partial class InvoiceForm_DZ : InvoiceForm
    {
        /// <summary>
        /// Splits a header string on the two-character separator VV into up to thirteen fields,
        /// checks the first four, and derives two more values from marker sections inside the
        /// seventh. When every check passes it adds fifteen keys to dSlInvHead. With fewer than six
        /// separators nothing is added and false is returned. Dictionary.Add throws on duplicate
        /// keys, so dSlInvHead must not already hold any of these keys when the method is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ParseInvoiceText(string slInvHeadString, ref Dictionary<string, string> dSlInvHead)
        {
            // flag turns true once the sixth field is reached. It is both the result and the gate
            // for filling dSlInvHead at the end.
            bool flag = false;
            string alritecGate = "";
            string alritecCode = "0";
            string other = "";
            string other2 = "";
            string other3 = "";
            string other4 = "";
            string text = "";
            string other5 = "";
            string other6 = "";
            string other7 = "";
            string other8 = "";
            string other9 = "";
            string other11 = "";
            string text2;
            string other10 = "";
            text2 = "";
            try
            {
                // Each nested level takes the text before the next VV as one field and keeps the
                // text after it, where num + 2 skips the two separator characters. Example:
                // "A1VV5VVrest" gives alritecGate "A1", then alritecCode "5", leaving "rest" for
                // the next level.
                int num = slInvHeadString.IndexOf("VV");
                bool num2 = num > -1;
                if (num2)
                {
                    alritecGate = slInvHeadString.Substring(0, num);
                    // The first field must be 1 to 20 characters long. A string that starts with
                    // VV yields an empty field and is rejected here.
                    bool flag2 = alritecGate.Length <= 0 || alritecGate.Length > 20;
                    if (flag2)
                    {
                        return false;
                    }
                    slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                    num = slInvHeadString.IndexOf("VV");
                    bool flag3 = num > -1;
                    if (flag3)
                    {
                        alritecCode = slInvHeadString.Substring(0, num);
                        int num3 = 0;
                        // The second field must parse as an int, but only the check matters: num3
                        // is discarded and the original text is what gets stored under xfsh.
                        bool flag4 = !int.TryParse(alritecCode, out num3);
                        if (flag4)
                        {
                            return false;
                        }
                        slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                        num = slInvHeadString.IndexOf("VV");
                        bool flag5 = num > -1;
                        if (flag5)
                        {
                            other = slInvHeadString.Substring(0, num);
                            // The third field only has to be non-empty.
                            bool flag6 = other == string.Empty;
                            if (flag6)
                            {
                                return false;
                            }
                            slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                            num = slInvHeadString.IndexOf("VV");
                            bool flag7 = num > -1;
                            if (flag7)
                            {
                                other2 = slInvHeadString.Substring(0, num);
                                // The fourth field must be 15 to 20 characters long, so a
                                // 15-character value passes and a 14-character one fails.
                                bool flag8 = other2.Length < 15 || other2.Length > 20;
                                if (flag8)
                                {
                                    return false;
                                }
                                slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                num = slInvHeadString.IndexOf("VV");
                                bool flag9 = num > -1;
                                if (flag9)
                                {
                                    // The fifth field is taken without any check. If no separator
                                    // follows it, flag stays false and the header is rejected.
                                    other3 = slInvHeadString.Substring(0, num);
                                    slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                    num = slInvHeadString.IndexOf("VV");
                                    bool flag10 = num > -1;
                                    if (flag10)
                                    {
                                        other4 = slInvHeadString.Substring(0, num);
                                        // Reaching the sixth field is enough for success. Every
                                        // later field is optional and stays empty if the text runs
                                        // out.
                                        flag = true;
                                        slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                        num = slInvHeadString.IndexOf("VV");
                                        bool flag11 = num > -1;
                                        if (flag11)
                                        {
                                            // From here on, when no further VV exists, the whole
                                            // remainder becomes the current field and all later
                                            // fields keep their empty defaults.
                                            text = slInvHeadString.Substring(0, num);
                                            slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                            num = slInvHeadString.IndexOf("VV");
                                            bool flag12 = num > -1;
                                            if (flag12)
                                            {
                                                other5 = slInvHeadString.Substring(0, num);
                                                slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                                num = slInvHeadString.IndexOf("VV");
                                                bool flag13 = num > -1;
                                                if (flag13)
                                                {
                                                    other6 = slInvHeadString.Substring(0, num);
                                                    slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                                    num = slInvHeadString.IndexOf("VV");
                                                    bool flag14 = num > -1;
                                                    if (flag14)
                                                    {
                                                        other7 = slInvHeadString.Substring(0, num);
                                                        slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                                        num = slInvHeadString.IndexOf("VV");
                                                        bool flag15 = num > -1;
                                                        if (flag15)
                                                        {
                                                            other8 = slInvHeadString.Substring(0, num);
                                                            slInvHeadString = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                                            num = slInvHeadString.IndexOf("VV");
                                                            bool flag31 = num > -1;
                                                            if (flag31)
                                                            {
                                                                other9 = slInvHeadString.Substring(0, num);
                                                                // Everything after the thirteenth separator goes
                                                                // into other11 unsplit, including any further VV
                                                                // sequences.
                                                                other11 = slInvHeadString.Substring(num + 2, slInvHeadString.Length - num - 2);
                                                            }
                                                            else
                                                            {
                                                                other9 = slInvHeadString;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            other8 = slInvHeadString;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        other7 = slInvHeadString;
                                                    }
                                                }
                                                else
                                                {
                                                    other6 = slInvHeadString;
                                                }
                                            }
                                            else
                                            {
                                                other5 = slInvHeadString;
                                            }
                                        }
                                        else
                                        {
                                            text = slInvHeadString;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The seventh field may carry inline markers RR, TT and EE. Their positions are
                // taken before any replacement, so the indices refer to the raw text.
                bool flag16 = text != string.Empty;
                if (flag16)
                {
                    int num4 = text.IndexOf("RR");
                    int num5 = text.IndexOf("TT");
                    int num6 = text.IndexOf("EE");
                    // The section between the markers is read and checked only when both RR and TT
                    // occur and TT comes after RR.
                    bool flag17 = num4 > -1 && num5 > -1 && num5 > num4;
                    if (flag17)
                    {
                        // This piece starts 7 characters after the start of RR and ends one
                        // character before TT. Example: RR at 0 and TT at 30 give Substring(7,
                        // 22), which covers characters 7 through 28.
                        text2 = text.Substring(num4 + 7, num5 - num4 - 8);
                        // The first 15 characters of the piece must equal the first 15 of
                        // fileTaxCode. A mismatch rejects the whole header, even though flag is
                        // already true at this point.
                        bool flag18 = this.fileTaxCode.Substring(0, 15) != text2.Substring(0, 15);
                        if (flag18)
                        {
                            return false;
                        }
                        // other10 runs from 7 characters after the start of TT up to the start of
                        // EE. For example, TT at 30 and EE at 60 give Substring(37, 23). This
                        // value is later stored as dkqymc.
                        if (num6 >= num5 + 7)
                        {
                            other10 = text.Substring(num5 + 7, num6 - num5 - 7);
                        }
                    }
                    // Each marker is replaced only if it occurred. Replace swaps every occurrence:
                    // RR becomes the literal text <td, TT becomes <tr and EE becomes a line break.
                    bool flag19 = num4 > -1;
                    if (flag19)
                    {
                        text = text.Replace("RR", "<td");
                    }
                    bool flag20 = num5 > -1;
                    if (flag20)
                    {
                        text = text.Replace("TT", "<tr");
                    }
                    bool flag21 = num6 > -1;
                    if (flag21)
                    {
                        text = text.Replace("EE", Environment.NewLine);
                    }
                    bool flag22 = false;
                    bool flag23 = flag22;
                    int num7;
                    string text3;
                    int num8;
                    int num9;
                    string text4;
                    string text5;
                    if (flag23)
                    {
                        num7 = text.IndexOf("QQCXX");
                        bool flag24 = num7 > -1;
                        if (flag24)
                        {
                            text3 = text.Substring(num7 + 15, 16);
                            num8 = text.IndexOf("YYPSHH");
                            num9 = text.IndexOf("YYPZHM");
                            text4 = "";
                            text5 = "";
                            bool flag25 = num8 > -1;
                            if (flag25)
                            {
                                text4 = text.Substring(num8 + 8 + 1, 10);
                            }
                            bool flag26 = num9 > -1;
                            if (flag26)
                            {
                                text5 = text.Substring(num9 + 2 + 1, text.Length - (num9 + 2 + 1));
                            }
                            text = text.Replace("QQCXX", "<itemId");
                        }
                    }
                    else
                    {
                        // If QQCXX occurs, Substring(num7 + 15, 16) needs at least 31 characters
                        // from the start of the marker. A shorter tail throws, which the catch
                        // below logs. Otherwise every QQCXX is replaced by the literal text
                        // <itemId.
                        num7 = text.IndexOf("QQCXX");
                        bool flag27 = num7 > -1;
                        if (flag27)
                        {
                            text3 = text.Substring(num7 + 15, 16);
                            num8 = text.IndexOf("YYPSHH");
                            num9 = text.IndexOf("YYPZHM");
                            text4 = "";
                            text5 = "";
                            bool flag28 = num8 > -1;
                            if (flag28)
                            {
                                text4 = text.Substring(num8 + 8 + 1, 10);
                            }
                            bool flag29 = num9 > -1;
                            if (flag29)
                            {
                                text5 = text.Substring(num9 + 2 + 1, text.Length - (num9 + 2 + 1));
                            }
                            text = text.Replace("QQCXX", "<itemId");
                        }
                    }
                }
                // Keys are added only on success, in field order, with the first six fields under
                // xsdjbh, xfsh, gfmc, gfsh, gfdzdh and gfyhzh. The marker-replaced seventh field
                // goes under bz and the later fields under fhr through xfdzdh. The two pieces from
                // the RR/TT section go under dkqysh and dkqymc.
                bool flag30 = flag;
                if (flag30)
                {
                    dSlInvHead.Add("xsdjbh", alritecGate);
                    dSlInvHead.Add("xfsh", alritecCode);
                    dSlInvHead.Add("gfmc", other);
                    dSlInvHead.Add("gfsh", other2);
                    dSlInvHead.Add("gfdzdh", other3);
                    dSlInvHead.Add("gfyhzh", other4);
                    dSlInvHead.Add("bz", text);
                    dSlInvHead.Add("fhr", other5);
                    dSlInvHead.Add("skr", other6);
                    dSlInvHead.Add("zyspmc", other7);
                    dSlInvHead.Add("mxxx", other8);
                    dSlInvHead.Add("xfyh", other9);
                    dSlInvHead.Add("xfdzdh", other11);
                    dSlInvHead.Add("dkqymc", other10);
                    dSlInvHead.Add("dkqysh", text2);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an out-of-range Substring or a null input string, is
                // logged and false is returned.
                this.logger.Error(ex);
                return false;
            }
            return flag;
        }

        /// <summary>
        /// The import button's handler, as the VAT form's twin: without a registration file the
        /// refusal is shown and nothing is imported; with one, ImportInvoiceFile runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRegisterCheck(object sender, EventArgs e)
        {
            bool registered = RegisterManager.CheckRegFile(ResourceStrings.StringTable.GetString(2656));
            if (!registered)
            {
                MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(7192));
            }
            else
            {
                ImportInvoiceFile();
            }
        }

        /// <summary>
        /// Runs the whole import for the user, showing a MessageManager message at the first
        /// failure and stopping there. The working directory is switched to the KPLSDR folder under
        /// the temp path for the copy and parse steps, and restored on each of their outcomes.
        /// After CheckInvoiceNotNull passes, DelSpxxAll removes the form's current items before any
        /// service check. It has therefore already run on every later path, including a cancelled
        /// dialog and a failed check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImportInvoiceFile()
        {
            // Both settings must be non-empty and the certificate check on the configured path
            // must pass. Either failure shows the same message, INP-331121, and nothing else
            // happens.
            this.configPath = PropertyUtil.GetValue("ALRITEC_ENC_INF");
            this.configPassword = PropertyUtil.GetValue("ALRITEC_KEY_INF");
            bool flag = this.configPath.Length == 0 || this.configPassword.Length == 0;
            if (flag)
            {
                MessageManager.ShowMsgBox("INP-331121");
            }
            else
            {
                bool flag2 = !this.IsCertificateFileValid(this.configPath);
                if (flag2)
                {
                    MessageManager.ShowMsgBox("INP-331121");
                }
                else
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = "TXT文件(*.txt)|*.txt| 全部文件(*.*)|*.*";
                    // The trailing backslash makes path a folder path. It is passed both to
                    // CopyVerifiedFile and to the parsing overload of ImportInvoiceFile.
                    string path = PropertyUtil.GetValue("ALRITEC_FPT_TEMP") + "\\";
                    string currentDirectory2 = null;
                    try
                    {
                        bool flag3 = openFileDialog.ShowDialog() == DialogResult.OK;
                        if (flag3)
                        {
                            string currentDirectory = openFileDialog.FileName;
                            // The chosen file name is checked before anything is copied. A failed
                            // check shows INP-331123 while the working directory is still
                            // unchanged.
                            bool flag4 = !this.IsTaxCodeFileValid(currentDirectory);
                            if (flag4)
                            {
                                MessageManager.ShowMsgBox("INP-331123");
                            }
                            else
                            {
                                string text = "";
                                // The previous working directory is saved so that every branch of
                                // the copy and parse steps can put it back.
                                currentDirectory2 = Directory.GetCurrentDirectory();
                                Directory.SetCurrentDirectory(PropertyUtil.GetValue("ALRITEC_FPT_TEMP") + "\\KPLSDR");
                                // On failure, CopyVerifiedFile's out text is passed as the
                                // argument of message INP-331214.
                                bool flag5 = !this.SignAndExportFile(currentDirectory, path, out text);
                                if (flag5)
                                {
                                    MessageManager.ShowMsgBox("INP-331214", new string[]
                                    {
                    text
                                    });

                                    Directory.SetCurrentDirectory(currentDirectory2);
                                }
                                else
                                {
                                    // New, empty containers are handed to the parser, which fills
                                    // both through ref.
                                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                                    List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
                                    bool flag6 = !this.ImportInvoiceFile(path, ref dictionary, ref list);
                                    if (flag6)
                                    {
                                        MessageManager.ShowMsgBox("INP-331216");
                                        Directory.SetCurrentDirectory(currentDirectory2);
                                    }
                                    else
                                    {
                                        // The directory is restored before the invoice is built,
                                        // so nothing after this point runs with the temp folder as
                                        // the working directory.
                                        Directory.SetCurrentDirectory(currentDirectory2);
                                        InvoiceInfo fpxx = new InvoiceInfo();
                                        // FillInvoiceFromData returns true whatever it receives,
                                        // so for empty parsed data this branch passes and fpxx
                                        // reaches CheckInvoiceNotNull with its default values.
                                        bool flag7 = !this.FillInvoiceFromData(dictionary, list, ref fpxx);
                                        if (flag7)
                                        {
                                            MessageManager.ShowMsgBox("INP-331216");
                                        }
                                        else
                                        {
                                            bool flag8 = !this.ValidateInvoiceNotNull(fpxx);
                                            if (flag8)
                                            {
                                                MessageManager.ShowMsgBox("INP-331216");
                                            }
                                            else
                                            {
                                                // Once the checks pass, these steps run in this
                                                // order. The form is reset for a red or normal
                                                // invoice, the form's invoice type is copied into
                                                // fpxx, all items of _fpxx are removed, and
                                                // MarkListFlagByQdxx is called with the new data.
                                                this.RefreshData(fpxx.isRed);
                                                fpxx.fplx = this._fpxx.Fplx;
                                                this._fpxx.DelSpxxAll();
                                                this.MarkListFlagByQdxx(fpxx);
                                                bool flag9 = false;

                                                // isRed was set by FillInvoiceFromData when the
                                                // summed je is zero or less. Red invoices take the
                                                // branch below; all others go to CheckInvoice.
                                                if (fpxx.isRed)
                                                {
                                                    // A number found in the notes is applied by invoice
                                                    // type. ZYFP stores it whole as redNum. DZFP splits
                                                    // a 20-character value 12 + 8 and an 18-character
                                                    // value 10 + 8 into code and number; for example, 18
                                                    // characters give a 10-character blueFpdm and an
                                                    // 8-character blueFphm. Other lengths and other
                                                    // types leave it unused.
                                                    string redNumber = this.ExtractRedNumber(fpxx.bz);
                                                    if (!string.IsNullOrEmpty(redNumber))
                                                    {
                                                        if (this._fpxx.Fplx == InvoiceType2.ZYFP)
                                                        {
                                                            fpxx.redNum = redNumber;
                                                        }
                                                        else if (this._fpxx.Fplx == InvoiceType2.DZFP)
                                                        {
                                                            if (redNumber.Length == 20)
                                                            {
                                                                fpxx.blueFpdm = redNumber.Substring(0, 12);
                                                                fpxx.blueFphm = redNumber.Substring(12);
                                                            }
                                                            else if (redNumber.Length == 18)
                                                            {
                                                                fpxx.blueFpdm = redNumber.Substring(0, 10);
                                                                fpxx.blueFphm = redNumber.Substring(10);
                                                            }
                                                        }
                                                    }
                                                    // The seller tax number always comes from the form,
                                                    // since FillInvoiceFromData does not copy the file's
                                                    // xfsh.
                                                    fpxx.xfsh = this._fpxx.Xfsh;
                                                    flag9 = this.invoiceService.CheckInvoice(fpxx, this._fpxx);
                                                    // The agent, seller bank and notes fields are copied
                                                    // into _fpxx here only when the service reports
                                                    // being online.
                                                    if (this.invoiceService.IsOnline())
                                                    {
                                                        this._fpxx.Dk_qysh = fpxx.dkqysh;
                                                        this._fpxx.Dk_qymc = fpxx.dkqymc;
                                                        this._fpxx.Xfyhzh = fpxx.xfyhzh;
                                                        this._fpxx.Bz = fpxx.bz;
                                                    }
                                                    // A DZFP red invoice still missing either the code
                                                    // or the number of the original invoice opens
                                                    // InvoiceAuthForm. The form is prefilled with
                                                    // whatever was found so the user can complete it.
                                                    bool flag12 = fpxx.isRed && this._fpxx.Fplx == InvoiceType2.DZFP && (fpxx.blueFpdm.Length == 0 || fpxx.blueFphm.Length == 0);
                                                    if (flag12)
                                                    {
                                                        InvoiceAuthForm hzfptk_PP_SWDK = new InvoiceAuthForm(this._fpxx.Fplx);
                                                        hzfptk_PP_SWDK.SpecialInvoiceType = this._fpxx.ZyfpLx;
                                                        hzfptk_PP_SWDK.InvoiceCode = fpxx.blueFpdm;
                                                        hzfptk_PP_SWDK.InvoiceNumber = fpxx.blueFphm;
                                                        // Cancelling the dialog returns at once and skips
                                                        // all success handling below. The items removed
                                                        // earlier by DelSpxxAll are not restored.
                                                        bool flag11 = hzfptk_PP_SWDK.ShowDialog() == DialogResult.OK;
                                                        if (flag11)
                                                        {
                                                            string empty ;
                                                            string empty2;
                                                            int num ;
                                                                empty = "";
                                                                empty2 = "";
                                                                // The entered code and number are inserted into the
                                                                // notes 32 characters after the start of the marker
                                                                // text. Example: the marker at 10 in a 60-character
                                                                // note gives a 42-character head, then the generated
                                                                // notes, then the remaining 18 characters. Notes
                                                                // without the marker, or shorter than the split
                                                                // point, are replaced entirely by the generated text.
                                                                num = fpxx.bz.IndexOf("对应正数蓝字发票代码");
                                                                bool flag13 = num >= 0 && fpxx.bz.Length >= num + 32;
                                                                if (flag13)
                                                                {
                                                                    empty = fpxx.bz.Substring(0, num + 32);
                                                                    empty2 = fpxx.bz.Substring(num + 32, fpxx.bz.Length - (num + 32));
                                                                    fpxx.bz = empty + NotesUtil.GetRedInvNotes(hzfptk_PP_SWDK.InvoiceCode, hzfptk_PP_SWDK.InvoiceNumber) + empty2;
                                                                }
                                                                else
                                                                {
                                                                    fpxx.bz = NotesUtil.GetRedInvNotes(hzfptk_PP_SWDK.InvoiceCode, hzfptk_PP_SWDK.InvoiceNumber);
                                                                }
                                                            
                                                            // The entered values replace the earlier ones so
                                                            // that the second service call works with them.
                                                            fpxx.blueFpdm = hzfptk_PP_SWDK.InvoiceCode;
                                                            fpxx.blueFphm = hzfptk_PP_SWDK.InvoiceNumber;
                                                            this._fpxx.Bz = fpxx.bz;
                                                            // Only the form's copy of the notes is cut to 230
                                                            // characters; fpxx.bz keeps the full text.
                                                            bool flag14 = this._fpxx.Bz.Length > 230;
                                                            if (flag14)
                                                            {
                                                                this._fpxx.Bz = this._fpxx.Bz.Substring(0, 230);
                                                            }
                                                            fpxx.xfsh = this._fpxx.Xfsh;
                                                            // The service check runs again with the completed
                                                            // original-invoice data, and its result replaces the
                                                            // first one in flag9.
                                                            flag9 = this.invoiceService.CheckInvoice(fpxx, this._fpxx);
                                                            // Buyer, agent and seller bank fields are copied
                                                            // into _fpxx and the controls are reloaded whether
                                                            // or not this second check passed.
                                                            this._fpxx.Gfdzdh = fpxx.gfdzdh;
                                                            this._fpxx.Gfyhzh = fpxx.gfyhzh;
                                                            this._fpxx.Dk_qysh = fpxx.dkqysh;
                                                            this._fpxx.Dk_qymc = fpxx.dkqymc;
                                                            this._fpxx.Xfyhzh = fpxx.xfyhzh;
                                                            this.LoadAllControls();
                                                        }
                                                        else
                                                        {
                                                            return;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    flag9 = this.invoiceService.CheckInvoice(fpxx, this._fpxx, false);
                                                }
                                                // flag9 holds the last service result from whichever
                                                // path ran.
                                                if (flag9)
                                                {
                                                    this.hasPendingEdit = true;
                                                    this.FillPartyInfo();
                                                    // Xfyhzh is taken from wspzhm here. This replaces
                                                    // any value copied from xfyhzh on the red path
                                                    // above.
                                                    this._fpxx.Xfyhzh = fpxx.wspzhm;
                                                    // The lookup result is used only when it has more
                                                    // than two entries, and only its second entry feeds
                                                    // the seller address options.
                                                    string[] array = this.QueryBuyerInfo(fpxx.dkqysh, true);
                                                    bool flag10 = array.Length > 2;
                                                    if (flag10)
                                                    {
                                                        this.LoadSellerAddressOptions(array[1]);
                                                    }
                                                    // Existing grid rows are cleared before the controls
                                                    // reload and _ShowDataGridMxxx fills the grid again.
                                                    base._DataGridView.Rows.Clear();
                                                    this.LoadAllControls();
                                                    this.buyerTextBox.Text = this.MergeDkNotes(fpxx.dkqymc, fpxx.dkqysh);
                                                    base._ShowDataGridMxxx(base._DataGridView);
                                                    bool flag15 = base._DataGridView.RowCount > 0;
                                                    if (flag15)
                                                    {
                                                        // Puts the current cell on the last column of the
                                                        // last row. The RowCount check keeps this from
                                                        // indexing an empty grid.
                                                        base._DataGridView.CurrentCell = base._DataGridView[base._DataGridView.ColumnCount - 1, base._DataGridView.RowCount - 1];
                                                    }
                                                    bool flag16 = this._spmcBt != null;
                                                    if (flag16)
                                                    {
                                                        this._spmcBt.Visible = false;
                                                    }
                                                    // ApplyTaxInclusiveMode receives true only when
                                                    // ZyfpLx is ZYFP_LX.INIT, and false for every other
                                                    // type.
                                                    bool flag17 = this._fpxx.ZyfpLx == ZYFP_LX.INIT;
                                                    if (flag17)
                                                    {
                                                        this.ApplyTaxInclusiveMode(base._DataGridView, true);
                                                    }
                                                    else
                                                    {
                                                        this.ApplyTaxInclusiveMode(base._DataGridView, false);
                                                    }
                                                    // When Qdbz is set, the add-row button is disabled
                                                    // after the import.
                                                    bool qdbz = this._fpxx.Qdbz;
                                                    if (qdbz)
                                                    {
                                                        base._AddRowButton.Enabled = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // On a failed service check, the service's message
                                                    // and invoice numbers are shown and the form is
                                                    // reset with RefreshData(false).
                                                    MessageManager.ShowMsgBox(this.invoiceService.GetErrorCode(), this.invoiceService.GetErrorParams());
                                                    this.RefreshData(false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the file dialog onward is logged and shown with the
                        // load-failure message. This includes a missing key or non-numeric amount
                        // thrown by FillInvoiceFromData.
                        this.logger.Error(ex);
                        MessageManager.ShowMsgBox("INP-331216");
                        if (currentDirectory2 != null)
                        {
                            Directory.SetCurrentDirectory(currentDirectory2);
                        }
                    }
                    finally
                    {
                        openFileDialog.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Copies parsed head values and item rows into the InvoiceInfo passed by ref, and derives
        /// the totals and the red flag. Nothing is set when either the head or the body is empty,
        /// yet the method always returns true. A missing key throws KeyNotFoundException, and a
        /// non-numeric je or hsj_bz value throws from decimal.Parse. Both exceptions propagate to
        /// the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FillInvoiceFromData(Dictionary<string, string> slInvHead, List<Dictionary<string, string>> slInvBody, ref InvoiceInfo a)
        {
            bool result = false;
            bool flag = slInvHead.Count > 0 && slInvBody.Count > 0;
            if (flag)
            {
                // Head values are copied key for key. The xfsh and mxxx entries are never read
                // here.
                a.gfmc = slInvHead["gfmc"];
                a.gfsh = slInvHead["gfsh"];
                a.gfdzdh = slInvHead["gfdzdh"];
                a.gfyhzh = slInvHead["gfyhzh"];
                a.bz = slInvHead["bz"];
                a.fhr = slInvHead["fhr"];
                a.skr = slInvHead["skr"];
                a.xsdjbh = slInvHead["xsdjbh"];
                a.zyspmc = slInvHead["zyspmc"];
                a.xfyh = slInvHead["xfyh"];
                a.xfdzdh = slInvHead["xfdzdh"];
                a.dkqymc = slInvHead["dkqymc"];
                a.dkqysh = slInvHead["dkqysh"];
                decimal value = new decimal(0);
                decimal value2 = new decimal(0);
                bool flag2 = false;
                // A non-empty zyspmc sends every item to Qdxx instead of Mxxx. Mxxx is still
                // created in that case and stays empty.
                bool flag3 = slInvHead["zyspmc"].Length > 0;
                if (flag3)
                {
                    flag2 = true;
                    a.Qdxx = new List<Dictionary<InvoiceItemField, string>>();
                }
                a.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                for (int i = 0; i < slInvBody.Count; i++)
                {
                    Dictionary<InvoiceItemField, string> dictionary = new Dictionary<InvoiceItemField, string>();
                    // XH numbers the items from 1 in body order.
                    dictionary.Add(InvoiceItemField.XH, (i + 1).ToString());
                    dictionary.Add(InvoiceItemField.SPMC, slInvBody[i]["spmc"]);
                    dictionary.Add(InvoiceItemField.JE, slInvBody[i]["je"]);
                    // KCE is filled from the row's zke value.
                    dictionary[InvoiceItemField.KCE] = slInvBody[i]["zke"];
                    dictionary[InvoiceItemField.HSJBZ] = slInvBody[i]["hsj_bz"];
                    dictionary[InvoiceItemField.DW] = slInvBody[i]["spdw"];
                    dictionary[InvoiceItemField.SPSL] = slInvBody[i]["spsl"];
                    // SL is first set to empty and then overwritten below with the row's sl value,
                    // so it always ends as sl.
                    dictionary[InvoiceItemField.SL] = string.Empty;
                    dictionary[InvoiceItemField.SPDJ] = slInvBody[i]["spdj"];
                    dictionary[InvoiceItemField.GGXH] = slInvBody[i]["ggxh"];
                    dictionary[InvoiceItemField.ZKH] = slInvBody[i]["zkh"];
                    dictionary[InvoiceItemField.SPBH] = slInvBody[i]["spbm"];
                    dictionary[InvoiceItemField.SL] = slInvBody[i]["sl"];
                    bool flag4 = flag2;
                    if (flag4)
                    {
                        a.Qdxx.Add(dictionary);
                    }
                    else
                    {
                        a.Mxxx.Add(dictionary);
                    }
                    // je values are summed into a.je and hsj_bz values into a.se. Example: rows
                    // with je 100 and -150 give a total of -50.
                    value += decimal.Parse(slInvBody[i]["je"]);
                    value2 += decimal.Parse(slInvBody[i]["hsj_bz"]);
                    // sLv is overwritten on every row, so it ends holding the last row's zke.
                    a.sLv = slInvBody[i]["zke"];
                }
                a.je = value.ToString();
                a.se = value2.ToString();
                // A positive je total marks a normal invoice, while zero or a negative total marks
                // it red; the -50 example above is red.
                bool flag5 = value > new decimal(0);
                if (flag5)
                {
                    a.isRed = false;
                }
                else
                {
                    a.isRed = true;
                }
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Resets invoiceCode, dkNumber and buyerName to empty strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearCachedValues()
        {
            this.invoiceCode = string.Empty;
            this.dkNumber = string.Empty;
            this.buyerName = string.Empty;
        }
    }
}
