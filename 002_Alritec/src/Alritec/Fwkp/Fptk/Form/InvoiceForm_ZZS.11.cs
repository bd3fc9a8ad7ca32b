/*
 * Unpacks a signed invoice envelope, checks the tax code carried in its header, and writes the
 * body to a target file. It also validates a tax-code file by its name, loads invoice lines from a
 * text file, and inserts negative per-rate subtotal rows. IsTaxCodeFileValid matches the file
 * name's middle segment against the code that ReadTaxCodeFromDevice reads from a companion file,
 * then stores that segment in expectedTaxCode. SignAndExportFile later compares the envelope's
 * extension value against expectedTaxCode, so the validation must run first.
 * LoadInvoiceItemsFromFile parses title, header and item lines through ParseInvoiceHeader and
 * ParseInvoiceItemLine. It then hands the items to MergeInvoiceItemsByRate, which uses
 * CopyInvoiceItem and FormatRateLine to build the subtotal rows.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common;
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Fwkp.Fptk.Common.Presenter;
using Alritec.Fwkp.Fptk.Common.WaterCircleForm;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using System.Runtime.CompilerServices;
using LogUtil = Alritec.Fwkp.Fptk.Common.Log.LogUtil;
using Alritec.Fwkp.Fptk.Common.Invoice;
using Alritec.Fwkp.Fptk.Common.BuissnessEx;
using Alritec.Fwkp.Fptk.Common.Invoice.FpWindow;
using Alritec.Framework.Plugin.Core.Registry;
using log4net;
using DigitalEnvelopeInterop;
using StringTable = ResourceStrings.StringTable;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class InvoiceForm_ZZS : Alritec.Fwkp.Fptk.Common.Forms.InvoiceForm
    {
        /// <summary>
        /// Returns true only when the certificate check passes, every envelope call returns 0, and
        /// the header's extension value after its first six characters matches expectedTaxCode.
        /// Each failure returns false with errorMessage set, except a failed certificate check,
        /// which shows a message box and leaves errorMessage as "". On success errorMessage holds a
        /// completion text rather than staying empty, so callers must branch on the return value,
        /// not on the message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private bool SignAndExportFile(string sourceFile, string targetFile, out string errorMessage)
        {
            bool result = true;
            errorMessage = "";
            // A whitespace-only sourceFile passes this test because only targetFile is trimmed; it
            // is then rejected by the File.Exists check below.
            if (sourceFile == string.Empty || sourceFile.Length == 0 || targetFile == string.Empty || targetFile.Trim().Length == 0)
            {
                errorMessage = StringTable.KKhhxK0eFw(7710);
                return false;
            }
            logger.Info(StringTable.KKhhxK0eFw(7732) + targetFile);
            // The old target is deleted before the source is checked, so a call with a missing
            // source still removes an existing target file.
            if (File.Exists(targetFile))
            {
                logger.Info(StringTable.KKhhxK0eFw(7764) + targetFile);
                File.Delete(targetFile);
            }
            if (!File.Exists(sourceFile))
            {
                errorMessage = StringTable.KKhhxK0eFw(7800);
                return false;
            }

            try
            {
                byte[] fileBytes;
                // One 1024-character buffer is reused for every GetErrInfo call. errorLength is
                // passed by ref, so it is reset to 1024 before each read. new string(errorBuffer)
                // converts the whole array, trailing padding included.
                char[] errorBuffer = new char[1024];
                int errorLength = 1024;
                // This check runs before DigEnvInit, so on failure no envelope session has been
                // opened.
                if (!IsCertificateFileValid(this.certificatePath))
                {
                    MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(7818));
                    return false;
                }
                // The calls must run in this order: initialise, then CA certificate and CRL, then
                // access, then private key and certificate, all from the same PFX path and
                // password. Each step runs only if the previous one returned 0. Codes 1 and 2
                // append an extra suffix to the library's error text; for example, a 2 from
                // SetAccessByPfx yields that text plus the same suffix used for a 2 from the CA
                // step.
                int result1 = DigitalEnvelopeApi.DigEnvInit(false, true, true);
                if (result1 != 0)
                {
                    errorLength = 1024;
                    DigitalEnvelopeApi.GetErrInfo(errorBuffer, ref errorLength);
                    errorMessage = new string(errorBuffer);
                    if (result1 == 1)
                    {
                        errorMessage = errorMessage + StringTable.KKhhxK0eFw(7840);
                    }
                    return false;
                }
                else
                {
                    logger.Info(StringTable.KKhhxK0eFw(7858) + this.certificatePath);
                    string curDir1 = Directory.GetCurrentDirectory();
                    logger.Info(StringTable.KKhhxK0eFw(7954) + curDir1);
                    
                    result1 = DigitalEnvelopeApi.SetCaCertAndCrlByPfx(this.certificatePath, this.certificatePassword, "");
                    if (result1 != 0)
                    {
                        errorLength = 1024;
                        DigitalEnvelopeApi.GetErrInfo(errorBuffer, ref errorLength);
                        errorMessage = new string(errorBuffer);
                        if (result1 == 1)
                        {
                            errorMessage += StringTable.KKhhxK0eFw(8000);
                        }
                        else if (result1 == 2)
                        {
                            errorMessage = errorMessage + StringTable.KKhhxK0eFw(8040);
                        }
                        return false;
                    }

                    result1 = DigitalEnvelopeApi.SetAccessByPfx(this.certificatePath, this.certificatePassword);
                    if (result1 != 0)
                    {
                        errorLength = 1024;
                        DigitalEnvelopeApi.GetErrInfo(errorBuffer, ref errorLength);
                        errorMessage = new string(errorBuffer);
                        if (result1 == 1)
                        {
                            errorMessage += StringTable.KKhhxK0eFw(8056);
                        }
                        else if (result1 == 2)
                        {
                            errorMessage = errorMessage + StringTable.KKhhxK0eFw(8040);
                        }
                        return false;
                    }
                    result1 = DigitalEnvelopeApi.SetPrivateKeyAndCertByPfx(this.certificatePath, this.certificatePassword);
                    DigitalEnvelopeApi.GetErrInfo(errorBuffer, ref errorLength);
                    if (result1 != 0) 
                    {
                        errorLength = 1024;
                        DigitalEnvelopeApi.GetErrInfo(errorBuffer, ref errorLength);
                        errorMessage = new string(errorBuffer);
                        if (result1 == 1)
                        {
                            errorMessage += StringTable.KKhhxK0eFw(8094);
                        }
                        if (result1 == 2)
                        {
                            errorMessage = errorMessage + StringTable.KKhhxK0eFw(8040);
                        }
                        return false;
                    }
                    // Unpack receives the bytes that ToolUtil.GetBytes produces from the text
                    // decoded by StreamReader, not the file bytes read directly. fs is closed
                    // here, but the reader itself is not disposed.
                    string srcExcelFile = sourceFile;
                    FileStream fs = System.IO.File.Open(srcExcelFile, FileMode.Open);
                    StreamReader sr = new StreamReader(fs);
                    sr.BaseStream.Seek(0, SeekOrigin.Begin);
                    String strsrcExcelFile = sr.ReadToEnd();
                    fs.Close();

                    fileBytes = ToolUtil.GetBytes(strsrcExcelFile);
                    int fileLength = fileBytes.Length;
                    byte[] headerBytes = null;
                    byte[] bodyBytes = null;
                    byte[] extBytes = null;

                    // Unpack is called in two passes. The first pass uses null buffers and lengths
                    // of -1 to learn the header and body sizes. The arrays are then sized
                    // length+1, with a terminating zero byte, and filled by the second pass. For
                    // example, a 40-byte header gets a 41-byte array whose index 40 holds 0.
                    int headerLength = -1;
                    int bodyLength = -1;
                    int extLength = -1;

                    result1 = DigitalEnvelopeApi.Unpack(fileBytes, fileLength, headerBytes, ref headerLength, bodyBytes, ref bodyLength);
                    if (result1 == 0)
                    {
                        headerBytes = new Byte[headerLength + 1];
                        bodyBytes = new Byte[bodyLength + 1];
                        headerBytes[headerLength] = Convert.ToByte('\0');
                        bodyBytes[bodyLength] = Convert.ToByte('\0');
                        DigitalEnvelopeApi.Unpack(fileBytes, fileLength, headerBytes, ref headerLength, bodyBytes, ref bodyLength);

                        string fpw_slInv = StringTable.KKhhxK0eFw(8130);
                        fpw_slInv += ToolUtil.GetString(headerBytes);
                        fpw_slInv += StringTable.KKhhxK0eFw(8174);
                        fpw_slInv += StringTable.KKhhxK0eFw(8180);
                        fpw_slInv += ToolUtil.GetString(bodyBytes);

                        // GetExt1 uses the same two-pass sizing to read one extension value,
                        // selected by a StringTable key, from the unpacked header text.
                        result1 = DigitalEnvelopeApi.GetExt1(ToolUtil.GetString(headerBytes), StringTable.KKhhxK0eFw(8210), extBytes, ref extLength);
                        if (result1 == 0)
                        {
                            extBytes = new Byte[extLength + 1];
                            extBytes[extLength] = Convert.ToByte('\0');
                            DigitalEnvelopeApi.GetExt1(ToolUtil.GetString(headerBytes), StringTable.KKhhxK0eFw(8210), extBytes, ref extLength);
                            string sn = ToolUtil.GetString(extBytes);
                            // The first six characters of the extension value are dropped before
                            // comparing. For example, extLength 21 leaves the 15 characters from
                            // index 6, which are trimmed and compared with the trimmed
                            // expectedTaxCode. If extLength is below 6, Substring throws; the
                            // catch below then returns false with the exception text.
                            if (this.expectedTaxCode.Trim() != sn.Substring(6, extLength - 6).Trim())
                            {
                                errorMessage = StringTable.KKhhxK0eFw(8224) + this.expectedTaxCode;
                                errorMessage += StringTable.KKhhxK0eFw(8244) + sn.Substring(6, extLength - 6).Trim();
                                errorMessage += StringTable.KKhhxK0eFw(8266);
                                return false;
                            }
                            // The target was deleted at the start, so OpenOrCreate creates it
                            // fresh. All bodyLength+1 bytes are written, including the terminating
                            // zero byte added before the second Unpack pass.
                            FileStream newExcelStream = new FileStream(targetFile, FileMode.OpenOrCreate);
                            newExcelStream.Write(bodyBytes, 0, bodyBytes.Length);
                            newExcelStream.Flush();
                            newExcelStream.Close();
                        }
                        else
                        {
                            // The suffixes stack. For a return code of 10, the message becomes the
                            // library text, the generic code suffix, "10", and then two more
                            // suffixes, one from the >1 branch and one from the chain below.
                            // Negative codes -1 to -4 each add their own single suffix.
                            errorLength = 1024;
                            DigitalEnvelopeApi.GetErrInfo(errorBuffer, ref errorLength);
                            errorMessage = new string(errorBuffer);
                            if (result1 == 1)
                            {
                                errorMessage = errorMessage + StringTable.KKhhxK0eFw(8294);
                            }
                            else if (result1 > 1)
                            {
                                errorMessage = errorMessage + StringTable.KKhhxK0eFw(8314) + result1.ToString();
                                if (result1 == 10)
                                {
                                    errorMessage = errorMessage + StringTable.KKhhxK0eFw(8336);
                                }
                            }
                            if (result1 == -1)
                            {
                                errorMessage = errorMessage + StringTable.KKhhxK0eFw(8358);
                            }
                            else if (result1 == -2)
                            {
                                errorMessage = errorMessage + StringTable.KKhhxK0eFw(8370);
                            }
                            else if (result1 == -3)
                            {
                                errorMessage = errorMessage + StringTable.KKhhxK0eFw(8382);
                            }
                            else if (result1 == -4)
                            {
                                errorMessage = errorMessage + StringTable.KKhhxK0eFw(8392);
                            }
                            else if (result1 == 10)
                            {
                                errorMessage = errorMessage + StringTable.KKhhxK0eFw(8408);
                            }
                            return false;
                        }
                        // DigEnvClose is reached only on this success path; every earlier return
                        // leaves the session as it is.
                        DigitalEnvelopeApi.DigEnvClose();
                        errorMessage = StringTable.KKhhxK0eFw(8424);
                    }
                    else
                    {
                        // Unpack failed on its first pass, so errorMessage is still "" and the
                        // result is just a suffix; GetErrInfo is not consulted here.
                        if (result1 == 10)
                        {
                            errorMessage = errorMessage + StringTable.KKhhxK0eFw(8442);
                        }
                        else
                        {
                            errorMessage = errorMessage + StringTable.KKhhxK0eFw(8470) + result1.ToString();
                        }
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The catch covers file I/O, byte conversion and the Substring calls above; the
                // exception message is appended and the exception is logged.
                errorMessage = StringTable.KKhhxK0eFw(8494) + ex.Message;
                logger.Error(ex);
                return false;
            }
            return result;
        }
        /// <summary>
        /// Accepts a file name only when every structural rule holds. The extension must match by
        /// case-sensitive comparison. The part before the first separator must equal a fixed string
        /// after ToUpper. The next segment must be 15 to 20 characters long. A companion file built
        /// from that segment must exist and yield a device code of at least 15 characters. Finally,
        /// the first 15 characters of the normalised segment must equal that code's first 15. Only
        /// on success is expectedTaxCode set, to the raw segment rather than its normalised form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsTaxCodeFileValid(string File_Name)
        {
            bool flag = false;
            string ntmsgFilename = "";
            if (Path.GetExtension(File_Name) != StringTable.KKhhxK0eFw(8512))
            {
                return flag;
            }
            string filePath = Path.GetDirectoryName(File_Name);
            string  targetFileName = Path.GetFileName(File_Name);
            int i;
            
            // The first separator may sit at index 0, which gives an empty prefix that is then
            // compared with the fixed string. The second separator must sit at index > 0, so an
            // empty middle segment is rejected.
            i = targetFileName.IndexOf(StringTable.KKhhxK0eFw(8524));
            if (i > -1)
            {
                String strFileOfMine = targetFileName.Substring(0, i);
                if (strFileOfMine.ToUpper() != StringTable.KKhhxK0eFw(8530))
                {
                    return flag;
                }
                // The remainder starts after the first separator. For a remainder of the form code
                // + separator + rest, with an 18-character code, strFileOfMine1 becomes those 18
                // characters and passes the 15–20 length test.
                targetFileName = targetFileName.Substring(i + 1, targetFileName.Length - i - 1);
                i = targetFileName.IndexOf(StringTable.KKhhxK0eFw(8524));
                if (i > 0)
                {
                    string strFileOfMine1= targetFileName.Substring(0, i);
                    if (strFileOfMine1.Length > 20 || strFileOfMine1.Length < 15)
                    {
                        return flag;
                    }
                    ntmsgFilename = strFileOfMine1;
                    // The companion path is the directory, a fixed prefix, the segment and a fixed
                    // suffix joined directly. For a bare file name, GetDirectoryName returns "",
                    // so the path starts with the prefix.
                    string ntmsgPathAndFilename = filePath + StringTable.KKhhxK0eFw(8542) + strFileOfMine1 + StringTable.KKhhxK0eFw(8560);
                    if (!File.Exists(ntmsgPathAndFilename))
                    {
                        return flag;
                    }
                    string txtfilenameshang = ReadTaxCodeFromDevice(ntmsgPathAndFilename);
                    // ReadTaxCodeFromDevice returns "" on any failure, so this length test is also
                    // what rejects an unreadable companion file.
                    if (txtfilenameshang.Length < 15)
                    {
                        return flag;
                    }
                    // Only the out value from NormalizeInvoiceCode is compared. Its Substring(0,
                    // 15) requires at least 15 characters; this method has no catch, so a shorter
                    // value would throw to the caller.
                    string normalizedCode = new string('0', 15);
                    string txtfilename = NormalizeInvoiceCode(out normalizedCode, strFileOfMine1, strFileOfMine1.Length);
                    if (normalizedCode.Substring(0, 15) != txtfilenameshang.Substring(0, 15))
                    {
                        return flag;
                    }
                    this.expectedTaxCode = ntmsgFilename;
                    flag = true;
                }
            }
            return flag;
        }
        /// <summary>
        /// Reads the companion file through RegistryForInv.Read_TaxCode, passing the current time
        /// formatted with a StringTable pattern. It returns the first 15 characters of the read tax
        /// code. It returns "" when characters 0–1 or 4–5 of the software ID do not match the
        /// expected pairs, or when any step throws; the exception is logged and not rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]  
        private string ReadTaxCodeFromDevice(string File)
        {
            string result = "";
            try
            {
                uint ret = 0;
                Register regCode = new Register();

                string tax_device_current = DateTime.Now.ToString(StringTable.KKhhxK0eFw(8580));
                
                ret = RegistryForInv.Read_TaxCode(File, "", 0, tax_device_current, ref regCode);
         

                string iii2 = new string(regCode.SoftwareID).Substring(0, 6);

                if (iii2.Substring(0, 2) != StringTable.KKhhxK0eFw(8600) || iii2.Substring(4, 2) != StringTable.KKhhxK0eFw(8608))
                {
                    return result;
                }
                result = (new string(regCode.TaxCode)).Substring(0, 15);
             }
            catch (System.Exception ex)
            {
                logger.Error(ex);
            }
            return result;
        }
        /// <summary>
        /// Shows a message box when fp is null; non-null input produces no message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateInvoiceNotNull(InvoiceInfo fp)
        {
            bool flag = true;
            if (fp == null)
            {
                MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(8616));
            }
            return flag;
        }
        /// <summary>
        /// Reads every line with the encoding from ToolUtil.GetEncoding, then deletes the file, so
        /// the input is consumed even when parsing fails afterwards. The first meaningful line must
        /// be the title, the second must parse as the header into summaryRowData, and every later
        /// line must parse as an item into slInvBody. The first line that breaks this order returns
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool LoadInvoiceItemsFromFile(string fileName, ref Dictionary<string, string> summaryRowData, ref List<Dictionary<string, string>> slInvBody)
        {
            bool result = false;
            double[] TaxRateValue = new double[] {0.17, 0.13, 0.06, 0.04, 0.05};
            List<string> slInvFileText = new List<string>();
            FileStream fs = System.IO.File.Open(fileName, FileMode.Open);
            StreamReader sr = new StreamReader(fs, ToolUtil.GetEncoding());
            String ChkLineToInDread = "";
            while ((ChkLineToInDread = sr.ReadLine()) != null)
            {
                slInvFileText.Add(ChkLineToInDread);
            }
            fs.Close();

            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // Fewer than three raw lines cannot hold a title, a header and one item, so the method
            // returns false without parsing.
            if (slInvFileText.Count < 3)
            {
                return false;
            }

            String oneLine = "";
            bool bNTMsgTitleLinepowered = false;
            bool bNTMsgheadinformationLinepowered = false;

            for (int i = 0; i < slInvFileText.Count; i++)
            {
                // Lines are trimmed, and blank lines or lines beginning with a two-character
                // marker are skipped. A non-empty line shorter than two characters, or a title
                // candidate shorter than eight, makes Substring throw, and nothing in this method
                // catches it.
                oneLine = slInvFileText[i].ToString().Trim();
                if (oneLine == string.Empty || oneLine.Substring(0, 2) == StringTable.KKhhxK0eFw(8638))
                {
                    continue;
                }
                if (!bNTMsgTitleLinepowered)
                {
                    if (oneLine.Substring(0, 8) == StringTable.KKhhxK0eFw(8646))
                    {
                        bNTMsgTitleLinepowered = true;
                        continue;
                    }
                    else
                    {
                        return result;
                    }
                }
                if (!bNTMsgheadinformationLinepowered)
                {
                    if (ParseInvoiceHeader(oneLine, ref summaryRowData))
                    {
                        bNTMsgheadinformationLinepowered = true;
                        continue;
                    }
                    else
                    {
                        return result;
                    }
                }

                if (!ParseInvoiceItemLine(oneLine, ref slInvBody))
                {
                    return result;
                }
                else
                {
                    continue;
                }
            }
            // Subtotal rows are inserted only when the header holds more than five fields and the
            // parsed item count equals the integer in its count field. int.Parse throws if that
            // field is not numeric.
            if (summaryRowData.Count > 5 && slInvBody.Count == int.Parse(summaryRowData[StringTable.KKhhxK0eFw(8666)]))
            {
                if (MergeInvoiceItemsByRate(slInvBody))
                    result = true;
                else
                    result = true;
            }
            else
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Collapses each run of consecutive items that share the same rate field into one inserted
        /// row placed right after the run. The row holds the run's item count and the negated sums
        /// of two amount fields. The scan uses deep copies, so inserting into slInvBody does not
        /// shift the items being read. slnum adds the rows already inserted to each insert index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool MergeInvoiceItemsByRate(List<Dictionary<string, string>> slInvBody)
        {
            bool ret_val = true;
            string temp_sl = "";
            string temp_je = "";
            string getslStr = "", temp_slStr = "", strFplx = "";
            decimal je = 0, se = 0, temp_je1, temp_se1;
            int tempCount = 0, slnum = 0;
            // spNode and tempspNode are separate buffers because CopyInvoiceItem clears its
            // target. The first item of a run must stay intact while later items are copied, since
            // two of its fields are copied into the new row.
            Dictionary<string, string> spNode = new Dictionary<string, string>();
            Dictionary<string, string> tempspNode = new Dictionary<string, string>();
            
            List<Dictionary<string, string>> pyramidInvBody = new List<Dictionary<string, string>>();
            for (int i = 0; i < slInvBody.Count; i++)
            {
                pyramidInvBody.Add(DigitalEnvelopeApi.DeepCopy<Dictionary<string, string>>(slInvBody[i]));
            }

            try
            {
                for (int i = 0; i < pyramidInvBody.Count; i++)
                {
                    if (CopyInvoiceItem(pyramidInvBody[i], ref spNode))
                    {
                        temp_slStr = spNode[StringTable.KKhhxK0eFw(8678)];
                        temp_sl = spNode[StringTable.KKhhxK0eFw(8688)];
                        temp_je = spNode[StringTable.KKhhxK0eFw(8700)];

                        // An item with an empty rate or an empty amount field is skipped and gets
                        // no subtotal row. Later items in a run are parsed without this check, so
                        // an empty amount there throws and the method returns false.
                        if (temp_slStr.Length == 0 || temp_sl.Length == 0 || temp_je.Length == 0)
                        {
                            continue;
                        }
                        je = decimal.Parse(temp_sl);
                        se = decimal.Parse(temp_je);

                        int j;
                        // The run ends at the first copy whose rate differs. An item
                        // CopyInvoiceItem cannot copy is passed over without ending the run, so it
                        // counts toward tempCount but adds nothing to the sums.
                        for (j = i + 1; j < pyramidInvBody.Count; j++)
                        {
                            if (CopyInvoiceItem(pyramidInvBody[j], ref tempspNode))
                            {
                                getslStr = tempspNode[StringTable.KKhhxK0eFw(8678)];
                                if (getslStr == temp_slStr)
                                {
                                    temp_je1 = decimal.Parse(tempspNode[StringTable.KKhhxK0eFw(8688)]);
                                    temp_se1 = decimal.Parse(tempspNode[StringTable.KKhhxK0eFw(8700)]);
                                    je = je + temp_je1;
                                    se = se + temp_se1;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // Worked example with rates A, A, B. With i=0 the run stops at j=2, so a
                        // row is inserted at 2+0=2, giving A, A, S_A, B. i is set to 1, the loop
                        // advances it to 2, and that run stops at j=3. The row is inserted at
                        // 3+1=4, giving A, A, S_A, B, S_B.
                        tempCount = j - i;
                        // The rate is scaled to a percentage string; for example, a rate of 0.13
                        // gives 13.00 as a decimal and "13.00" as text.
                        strFplx = FormatRateLine("", (decimal.Parse(temp_slStr) * 100).ToString(), tempCount);

                        Dictionary<string, string> minrec = new Dictionary<string, string>();
                        minrec.Add(StringTable.KKhhxK0eFw(8712), tempCount.ToString());
                        minrec.Add(StringTable.KKhhxK0eFw(8724), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8736), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8744), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8758), (je * (-1)).ToString());
                        minrec.Add(StringTable.KKhhxK0eFw(5470), spNode[StringTable.KKhhxK0eFw(5470)]);
                        minrec.Add(StringTable.KKhhxK0eFw(8772), spNode[StringTable.KKhhxK0eFw(8772)]);
                        minrec.Add(StringTable.KKhhxK0eFw(8688), "");
                        minrec.Add(StringTable.KKhhxK0eFw(5478), (se * (-1)).ToString());
                        minrec.Add(StringTable.KKhhxK0eFw(8700), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8678), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8784), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8792), "");
                        minrec.Add(StringTable.KKhhxK0eFw(8804), StringTable.KKhhxK0eFw(6246));

                        // On an exception midway, rows inserted so far remain in slInvBody,
                        // because only the copies are discarded.
                        slInvBody.Insert(j + slnum, minrec);
                        i = j - 1;
                        slnum++;
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(8818));
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            return ret_val;
        }
        /// <summary>
        /// Makes up to two attempts, each starting from the same StringTable template. An empty
        /// result shows a message box and is retried, and "" is returned if both attempts are
        /// empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatRateLine(string fplxDm, string sl100, int listNum)
        {
            string fplxdm = StringTable.KKhhxK0eFw(8840);
            string FplxTmp = "";

            for (int i = 0; i <= 2 - 1; i++)
            {
                FplxTmp = ReplaceRateTemplate(fplxdm, fplxDm, sl100, listNum);
                if (FplxTmp.Length == 0)
                {
                    MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(8862));
                    fplxdm = StringTable.KKhhxK0eFw(8840);
                    continue;
                }
                else
                {
                    break;
                }
            }

            return FplxTmp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ReplaceRateTemplate(string template, string fplxDm, string sl100, int listNum)
        {
            template = template.Replace(StringTable.KKhhxK0eFw(8884), fplxDm);
            template = template.Replace(StringTable.KKhhxK0eFw(8892), sl100);
            if (listNum == 1)
            {
                template = template.Replace(StringTable.KKhhxK0eFw(8900), "");
            }
            else
            {
                template = template.Replace(StringTable.KKhhxK0eFw(8900), StringTable.KKhhxK0eFw(8908) + listNum.ToString());
            }
            return template;
        }

        /// <summary>
        /// Copies the fourteen known fields from slInvItem into TmpinvItem under the same keys.
        /// TmpinvItem is cleared first so reused buffers never hit duplicate-key errors. All reads
        /// happen before any Add, so a missing key throws KeyNotFoundException before anything is
        /// written. The method then logs the error and returns false with TmpinvItem left empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CopyInvoiceItem(Dictionary<string, string> slInvItem, ref Dictionary<string, string> TmpinvItem)
        {
            
            bool ret_val = true;
            
            TmpinvItem.Clear();
            string strSPbm = "";
            string strSPsmc = "";
            string strSpxh = "";
            string strSpUnit = "";
            string strSPdj = "";
            string strSPsl = "";
            string strSPsljshj = StringTable.KKhhxK0eFw(8916);
            string strSPhsje = "";
            string strSPse = "";
            string strSPsl37 = "";
            string strsjshlb = "";
            string strxsyh = "";
            string strlglqrxh = StringTable.KKhhxK0eFw(2720);
            try
            {
                strSPbm = slInvItem[StringTable.KKhhxK0eFw(8712)];
                strSPsmc = slInvItem[StringTable.KKhhxK0eFw(8724)];
                strSpxh = slInvItem[StringTable.KKhhxK0eFw(8736)];
                strSpUnit = slInvItem[StringTable.KKhhxK0eFw(8744)];
                strSPdj = slInvItem[StringTable.KKhhxK0eFw(8758)];
                strSPsl = slInvItem[StringTable.KKhhxK0eFw(5470)];
                strSPsljshj = slInvItem[StringTable.KKhhxK0eFw(8772)];
                // An empty value in this field is replaced with the same default the local was
                // initialised with, so the copy never carries "" for it.
                if (strSPsljshj.Length == 0)
                {
                    strSPsljshj = StringTable.KKhhxK0eFw(8916);
                }
                strSPhsje = slInvItem[StringTable.KKhhxK0eFw(8688)];
                strSPse = slInvItem[StringTable.KKhhxK0eFw(5478)];
                strSPsl37 = slInvItem[StringTable.KKhhxK0eFw(8700)];
                strsjshlb = slInvItem[StringTable.KKhhxK0eFw(8678)];
                strxsyh = slInvItem[StringTable.KKhhxK0eFw(8784)];
                strlglqrxh = slInvItem[StringTable.KKhhxK0eFw(8792)];
                string strzsflbm = slInvItem[StringTable.KKhhxK0eFw(8804)];

                TmpinvItem.Add(StringTable.KKhhxK0eFw(8712), strSPbm);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8724), strSPsmc);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8736), strSpxh);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8744), strSpUnit);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8758), strSPdj);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(5470), strSPsl);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8772), strSPsljshj);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8688), strSPhsje);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(5478), strSPse);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8700), strSPsl37);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8678), strsjshlb);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8784), strxsyh);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8792), strlglqrxh);
                TmpinvItem.Add(StringTable.KKhhxK0eFw(8804), strzsflbm);
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            return ret_val;
        }
    }
}
