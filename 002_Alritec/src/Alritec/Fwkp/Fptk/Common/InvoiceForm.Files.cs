using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using DigitalEnvelopeInterop;
using StringTable = ResourceStrings.StringTable;

namespace Alritec.Fwkp.Fptk.Common.Forms
{
    /// <summary>
    /// 导入签名开票文件与明细文件的共用步骤（专普票与电子发票窗口都调用）：证书与税号文件的校验、
    /// 数字信封解包、明细行解析
    /// </summary>
    public partial class InvoiceForm
    {
        private readonly log4net.ILog logger = LogUtil.GetLogger<InvoiceForm>();

        protected string expectedTaxCode;
        protected string certificatePath;
        protected string certificatePassword;
        /// <summary>
        /// Returns false when the PDFFilePath setting is blank after trimming. It also returns
        /// false when no file exists at fullPath appended directly to the COMP folder path under
        /// UserPath. Otherwise it returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool IsCertificateFileValid(string fullPath)
        {
            bool result = true;
            string path = PropertyUtil.GetValue("UserPath") + "\\COMP" + fullPath;
            if (PropertyUtil.GetValue("PDFFilePath", "").Trim().Length == 0 || !File.Exists(path))
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Returns true only when the certificate check passes, every envelope call returns 0, and
        /// the header's extension value after its first six characters matches expectedTaxCode.
        /// Each failure returns false with errorMessage set, except a failed certificate check,
        /// which shows a message box and leaves errorMessage as "". On success errorMessage holds a
        /// completion text rather than staying empty, so callers must branch on the return value,
        /// not on the message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        protected bool SignAndExportFile(string sourceFile, string targetFile, out string errorMessage)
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
        protected bool IsTaxCodeFileValid(string File_Name)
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
        protected string ReadTaxCodeFromDevice(string File)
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
        protected bool ValidateInvoiceNotNull(InvoiceInfo fp)
        {
            bool flag = true;
            if (fp == null)
            {
                MessageManager.ShowMsgBox(StringTable.KKhhxK0eFw(8616));
            }
            return flag;
        }
        /// <summary>
        /// Parses one item line into a fourteen-key dictionary appended to slInvBody. Returns false
        /// without appending for an empty first field, a price or amount that decimal.TryParse
        /// rejects, a negative rate, a discount larger in size than the amount, or a tax outside
        /// the tolerance for the tax card type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected bool ParseInvoiceLine(string sLine, ref List<Dictionary<string, string>> slInvBody)
        {
            bool blnReturn = true;

            string Count = "";
            string Unit = "";
            string Specification = "";
            string Price = "";
            string Amount = "";
            string GoodTaxTate = "";
            string GoodsAmount = StringTable.GetString(8916);
            string sGoodsPrice = "";
            string TaxTate = "";
            string HW_Amount = "";
            string HW_Unit = "";
            string HW_ConvertRate = "";
            string HW_CustomsCode = StringTable.GetString(2720);

            decimal dBody_Price = 0.00m;
            decimal dBody_Amount = 0.00m;
            decimal dBody_Good_TaxRate = 0.00m;
            decimal dBody_Good_GoodsPrice = 0.00m;
            decimal dBody_Good_TaxAmount = 0.00m;
            decimal dBody_HW_Amount = 0.00m;
            decimal dBody_HW_Unit = 0.00m;
            decimal dHW_ConvertRate = 0.00m;

            try
            {
                // Fields are cut off one at a time: each step takes the text before the next
                // separator from entry 8928 and then drops two characters past that match. The
                // order is Count, Unit, Specification, Price, Amount, GoodTaxTate, GoodsAmount,
                // sGoodsPrice, TaxTate, HW_Amount, HW_Unit, HW_ConvertRate, with the remainder
                // used for HW_CustomsCode.
                int IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                if (IndexOf_Split > -1)
                {
                    Count = sLine.Substring(0, IndexOf_Split);
                    // An empty first field rejects the line at once.
                    if (Count == string.Empty)
                    {
                        return false;
                    }

                    sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                    IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));
                    if (IndexOf_Split > -1)
                    {
                        Unit = sLine.Substring(0, IndexOf_Split);

                        sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                        IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));
                        if (IndexOf_Split > -1)
                        {
                            Specification = sLine.Substring(0, IndexOf_Split);

                            sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                            IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));
                            if (IndexOf_Split > -1)
                            {
                                Price = sLine.Substring(0, IndexOf_Split);

                                // A value containing the text from entry 8936 goes through double
                                // and back into decimal text so that the decimal parsing below
                                // accepts it; the same step is repeated for each numeric field.
                                if (Price.Contains(StringTable.GetString(8936)))
                                {
                                    double dValue = Convert.ToDouble(Price);
                                    decimal decimalValue = Convert.ToDecimal(dValue);
                                    Price = decimalValue.ToString();
                                }

                                if (Price.Trim().Length > 0)
                                {
                                    // An empty Price is allowed and can be derived later from
                                    // Amount and the convert rate; a non-empty one must parse as a
                                    // decimal.
                                    if (!decimal.TryParse(Price, out dBody_Price))
                                    {
                                        return false;
                                    }

                                    dBody_Price = decimal.Parse(Price);
                                }


                                sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                if (IndexOf_Split > -1)
                                {
                                    Amount = sLine.Substring(0, IndexOf_Split);

                                    if (Amount.Contains(StringTable.GetString(8936)))
                                    {
                                        double dValue = Convert.ToDouble(Amount);
                                        decimal decimalValue = Convert.ToDecimal(dValue);
                                        Amount = decimalValue.ToString();
                                    }

                                    // Amount has no empty case: an empty or non-numeric value
                                    // fails TryParse and rejects the line.
                                    if (!decimal.TryParse(Amount, out dBody_Amount))
                                    {
                                        return false;
                                    }
                                    dBody_Amount = decimal.Parse(Amount);

                                    sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                    IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                    if (IndexOf_Split > -1)
                                    {
                                        GoodTaxTate = sLine.Substring(0, IndexOf_Split);

                                        // GoodTaxTate must be present and not negative; values
                                        // down to just above -0.00001, such as -0.000001, are
                                        // still accepted.
                                        if (GoodTaxTate.Length == 0 || double.Parse(GoodTaxTate) <= -1e-05)
                                        {
                                            return false;
                                        }

                                        dBody_Good_TaxRate = decimal.Parse(GoodTaxTate);
                                        sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                        IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                        if (IndexOf_Split > -1)
                                        {
                                            GoodsAmount = sLine.Substring(0, IndexOf_Split);
                                            // An empty GoodsAmount falls back to entry 8916, the
                                            // same default CopyInvoiceItem applies under the key
                                            // this value is stored at.
                                            if (GoodsAmount.Length == 0)
                                            {
                                                GoodsAmount = StringTable.GetString(8916);
                                            }

                                            sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                            IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                            if (IndexOf_Split > -1)
                                            {
                                                sGoodsPrice = sLine.Substring(0, IndexOf_Split);

                                                // An empty sGoodsPrice keeps dBody_Good_GoodsPrice
                                                // at 0 and later marks the row with entry 2720
                                                // instead of 7596 under key 8804.
                                                if (sGoodsPrice.Length > 0)
                                                {
                                                    sGoodsPrice = sLine.Substring(0, IndexOf_Split);

                                                    if (sGoodsPrice.Contains(StringTable.GetString(8936)))
                                                    {
                                                        double dValue = Convert.ToDouble(sGoodsPrice);
                                                        decimal decimalValue = Convert.ToDecimal(dValue);
                                                        sGoodsPrice = decimalValue.ToString();
                                                    }
                                                    // Sizes are compared, so the sign does not matter:
                                                    // with Amount 100, an sGoodsPrice of -100 passes and
                                                    // -120 rejects the line.
                                                    if (Math.Abs(decimal.Parse(sGoodsPrice)) > Math.Abs(dBody_Amount))
                                                    {
                                                        return false;
                                                    }
                                                    dBody_Good_GoodsPrice = decimal.Parse(sGoodsPrice);
                                                }

                                                sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                                IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                                if (IndexOf_Split > -1)
                                                {
                                                    TaxTate = sLine.Substring(0, IndexOf_Split);

                                                    if (TaxTate.Contains(StringTable.GetString(8936)))
                                                    {
                                                        double dValue = Convert.ToDouble(TaxTate);
                                                        decimal decimalValue = Convert.ToDecimal(dValue);
                                                        TaxTate = decimalValue.ToString();
                                                    }

                                                    // An empty tax field is filled with Amount times
                                                    // rate rounded half away from zero to cents, e.g.
                                                    // 100.05 × 0.13 gives 13.01, kept as text and amount.
                                                    if (TaxTate.Length == 0)
                                                    {
                                                        dBody_Good_TaxAmount = Decimal.Round(dBody_Amount * dBody_Good_TaxRate, 2, MidpointRounding.AwayFromZero);
                                                        TaxTate = dBody_Good_TaxAmount.ToString();
                                                    }
                                                    else
                                                    {

                                                        dBody_Good_TaxAmount = decimal.Parse(TaxTate);


                                                        // First check, applied only when
                                                        // TaxCardInstance.ECardType is 0: the tax divided by
                                                        // the rate should give back Amount, and the
                                                        // difference rounded to three places, reduced by
                                                        // entry 8942, must not exceed entry 8954. Example:
                                                        // tax 13.02 at rate 0.13 gives 100.1538..., a
                                                        // difference of 0.154 from an Amount of 100. With a
                                                        // zero rate Amount itself is used, so this check passes.
                                                        decimal res = dBody_Good_TaxRate != 0 ? decimal.Parse((dBody_Good_TaxAmount / dBody_Good_TaxRate).ToString()) : dBody_Amount;



                                                        if (Decimal.Round(Math.Abs(res - dBody_Amount), 3, MidpointRounding.AwayFromZero) - Decimal.Parse(StringTable.GetString(8942)) > Decimal.Parse(StringTable.GetString(8954)) && ((int)TaxCardInstance.ECardType) == 0)
                                                        {
                                                            return false;
                                                        }

                                                        // Second check, applied only when the card type is
                                                        // above 1: Amount times rate is rounded to cents and
                                                        // compared with the given tax, e.g. 100 × 0.13 =
                                                        // 13.00 against 13.02 gives 0.02 before entries 8942
                                                        // and 8954 are applied; card type 1 runs neither
                                                        // check.
                                                        decimal temp1 = Decimal.Multiply(dBody_Amount, dBody_Good_TaxRate);
                                                        decimal temp2 = Decimal.Round(temp1, 2, MidpointRounding.AwayFromZero);
                                                        decimal temp3 = Math.Abs(temp2 - dBody_Good_TaxAmount);
                                                        if (Decimal.Round(temp3, 2, MidpointRounding.AwayFromZero) - Decimal.Parse(StringTable.GetString(8942)) > Decimal.Parse(StringTable.GetString(8954)) && (((int)TaxCardInstance.ECardType) > 1))
                                                        {
                                                            return false;
                                                        }
                                                    }



                                                    sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                                    IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                                    if (IndexOf_Split > -1)
                                                    {
                                                        HW_Amount = sLine.Substring(0, IndexOf_Split);

                                                        if (HW_Amount.Contains(StringTable.GetString(8936)))
                                                        {
                                                            double dValue = Convert.ToDouble(HW_Amount);
                                                            decimal decimalValue = Convert.ToDecimal(dValue);
                                                            HW_Amount = decimalValue.ToString();
                                                        }

                                                        // A given HW_Amount must not fall below sGoodsPrice
                                                        // times rate by more than entry 8942 after rounding
                                                        // to cents; the difference is signed, so only that
                                                        // direction is checked. Example: sGoodsPrice -10 at
                                                        // rate 0.13 gives -1.30, so an HW_Amount of -1.30
                                                        // gives a difference of 0.
                                                        if (HW_Amount.Length > 0)
                                                        {
                                                            dBody_HW_Amount = decimal.Parse(HW_Amount);
                                                            if (Decimal.Round(Decimal.Multiply(dBody_Good_GoodsPrice, dBody_Good_TaxRate) - dBody_HW_Amount
                                                                , 2, MidpointRounding.AwayFromZero) > Decimal.Parse(StringTable.GetString(8942)))
                                                            {
                                                                return false;
                                                            }
                                                        }

                                                        sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                                        IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                                        if (IndexOf_Split > -1)
                                                        {
                                                            HW_Unit = sLine.Substring(0, IndexOf_Split);


                                                            sLine = sLine.Substring(IndexOf_Split + 2, sLine.Length - IndexOf_Split - 2);
                                                            IndexOf_Split = sLine.IndexOf(StringTable.GetString(8928));

                                                            if (IndexOf_Split > -1)
                                                            {
                                                                HW_ConvertRate = sLine.Substring(0, IndexOf_Split);

                                                                if (HW_ConvertRate.Contains(StringTable.GetString(8936)))
                                                                {
                                                                    double dValue = Convert.ToDouble(HW_ConvertRate);
                                                                    decimal decimalValue = Convert.ToDecimal(dValue);
                                                                    HW_ConvertRate = decimalValue.ToString();
                                                                }

                                                                if (HW_ConvertRate.Length > 0)
                                                                {
                                                                    dHW_ConvertRate = decimal.Parse(HW_ConvertRate);
                                                                }
                                                                // The customs code is the text from the separator
                                                                // after the convert rate on, with the separators and
                                                                // entry 8974 removed.
                                                                HW_CustomsCode = sLine.Substring(IndexOf_Split).Replace(StringTable.GetString(8928), "").Replace(StringTable.GetString(8974), "");

                                                                // Only entries 2720 and 3416 survive; an empty or
                                                                // any other code becomes 2720.
                                                                if (HW_CustomsCode.Length == 0)
                                                                {
                                                                    HW_CustomsCode = StringTable.GetString(2720);
                                                                }
                                                                else
                                                                {
                                                                    if (HW_CustomsCode != StringTable.GetString(2720) &&
                                                                        HW_CustomsCode != StringTable.GetString(3416))
                                                                    {
                                                                        HW_CustomsCode = StringTable.GetString(2720);
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With no separator after HW_Amount, the rest of the
                                                            // line is HW_Unit and must parse as a decimal.
                                                            HW_Unit = sLine;
                                                            dBody_HW_Unit = decimal.Parse(HW_Unit);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With no separator after TaxTate, the rest of the
                                                        // line is HW_Amount and must parse as a decimal; the
                                                        // HW_Amount tolerance check is not applied on this
                                                        // path.
                                                        HW_Amount = sLine;
                                                        dBody_HW_Amount = decimal.Parse(HW_Amount);
                                                    }
                                                }
                                                else
                                                {
                                                    TaxTate = sLine;
                                                    decimal.TryParse(TaxTate, out dBody_Good_TaxAmount);
                                                }
                                            }
                                            else
                                            {
                                                sGoodsPrice = sLine;
                                                if (sGoodsPrice.Length == 0) return false;
                                                if (decimal.Parse(sGoodsPrice) < decimal.Parse(StringTable.GetString(8980)))
                                                {
                                                    return false;
                                                }
                                                dBody_Good_GoodsPrice = decimal.Parse(sGoodsPrice);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // From here missing values are derived from the given ones: the tax, the convert
                // rate or the price, and the discount's HW_Unit and HW_Amount.
                if (blnReturn)
                {
                    // TaxTate is still empty here only when no tax field was read; the tax is then
                    // Amount times rate rounded half away from zero to cents, e.g. 10.005 becomes
                    // 10.01.
                    if (TaxTate.Length == 0)
                    {
                        TaxTate = Decimal.Round(dBody_Amount * dBody_Good_TaxRate, 2, MidpointRounding.AwayFromZero).ToString();
                        dBody_Good_TaxAmount = Decimal.Round(dBody_Amount * dBody_Good_TaxRate, 2, MidpointRounding.AwayFromZero);
                    }
                    if (Price.Length > 0)
                    {
                        // With a Price but no convert rate, the rate is Amount divided by Price to
                        // two places, e.g. 100 / 3 = 33.333... gives 33.33.
                        if (HW_ConvertRate.Length == 0)
                        {
                            dBody_Price = decimal.Parse(Price);
                            decimal dblConvertRate = decimal.Parse((dBody_Amount / dBody_Price).ToString());
                            HW_ConvertRate = Decimal.Round(dblConvertRate, 2, MidpointRounding.AwayFromZero).ToString();
                            dHW_ConvertRate = decimal.Parse(HW_ConvertRate);
                        }
                    }
                    if (HW_ConvertRate.Length > 0)
                    {
                        // With a convert rate but no Price, Price is Amount divided by the rate to
                        // two places, e.g. 100 / 8 gives 12.5.
                        if (Price.Length == 0)
                        {
                            dHW_ConvertRate = decimal.Parse(HW_ConvertRate);
                            decimal resPrice = decimal.Parse((dBody_Amount / dHW_ConvertRate).ToString());
                            Price = Decimal.Round(resPrice, 2, MidpointRounding.AwayFromZero).ToString();
                            dBody_Price = decimal.Parse(Price);
                        }
                    }
                    if (sGoodsPrice.Length > 0)
                    {
                        // For a row with sGoodsPrice but no HW_Amount, HW_Unit is sGoodsPrice
                        // divided by Amount to three places and HW_Amount is the tax times that
                        // ratio to cents, e.g. -10 / 100 = -0.1 and 13.00 × -0.1 = -1.30;
                        // MergeInvoiceItems groups on this HW_Unit and sums these HW_Amount
                        // values.
                        if (HW_Amount.Length == 0)
                        {
                            decimal dblHWUnit = decimal.Parse((dBody_Good_GoodsPrice / dBody_Amount).ToString());
                            HW_Unit = Decimal.Round(dblHWUnit, 3, MidpointRounding.AwayFromZero).ToString();
                            dBody_HW_Unit = decimal.Parse(HW_Unit);
                            decimal resHWAmount = Decimal.Multiply(dBody_Good_TaxAmount, dBody_HW_Unit);
                            HW_Amount = Decimal.Round(resHWAmount, 2, MidpointRounding.AwayFromZero).ToString();
                        }
                        // When HW_Amount was given but HW_Unit was not, the same ratio is rounded
                        // to two places instead of three.
                        if (HW_Unit.Length == 0)
                        {
                            decimal dblHWUnit = decimal.Parse((dBody_Good_GoodsPrice / dBody_Amount).ToString());
                            HW_Unit = Decimal.Round(dblHWUnit, 2, MidpointRounding.AwayFromZero).ToString();
                            dBody_HW_Unit = decimal.Parse(HW_Unit);
                        }
                    }
                    // Rows with an sGoodsPrice are marked with entry 7596 under key 8804 and all
                    // others with 2720; MergeInvoiceItems marks its summary rows with 6246 under
                    // the same key.
                    string IsPlus = StringTable.GetString(2720);
                    if (sGoodsPrice.Length > 0)
                    {
                        IsPlus = StringTable.GetString(7596);
                    }

                    // The fourteen keys must be exactly those CopyInvoiceItem reads, or merging
                    // rejects the row; HW_Unit lands under 8678, sGoodsPrice under 8688 and
                    // HW_Amount under 8700, the three keys MergeInvoiceItems groups and sums on.
                    Dictionary<string, string> comparedSlInvItem = new Dictionary<string, string>();
                    comparedSlInvItem.Add(StringTable.GetString(8712), Count);
                    comparedSlInvItem.Add(StringTable.GetString(8724), Unit);
                    comparedSlInvItem.Add(StringTable.GetString(8736), Specification);
                    comparedSlInvItem.Add(StringTable.GetString(8744), Price);
                    comparedSlInvItem.Add(StringTable.GetString(8758), Amount);
                    comparedSlInvItem.Add(StringTable.GetString(5470), GoodTaxTate);
                    comparedSlInvItem.Add(StringTable.GetString(8772), GoodsAmount);
                    comparedSlInvItem.Add(StringTable.GetString(8688), sGoodsPrice);
                    comparedSlInvItem.Add(StringTable.GetString(5478), TaxTate);
                    comparedSlInvItem.Add(StringTable.GetString(8700), HW_Amount);
                    comparedSlInvItem.Add(StringTable.GetString(8678), HW_Unit);
                    comparedSlInvItem.Add(StringTable.GetString(8784), HW_ConvertRate);
                    comparedSlInvItem.Add(StringTable.GetString(8792), HW_CustomsCode);
                    comparedSlInvItem.Add(StringTable.GetString(8804), IsPlus);
                    slInvBody.Add(comparedSlInvItem);
                }
            }
            catch (Exception ex)
            {
                // Errors from the double, decimal or division steps are logged here, the row is
                // not appended and false is returned.
                logger.Error(ex);
                return false;
            }

            return blnReturn;
        }
            /// <summary>
        /// Forces a code to exactly 15 characters. Shorter input is padded on the right with zeros:
        /// "1234" becomes "1234" followed by eleven zeros, and empty input becomes fifteen zeros.
        /// Input of exactly 15 is kept as is. Longer input keeps its first 6 and last 9 characters.
        /// If the result then starts with "09", those two characters become "00". The code is both
        /// returned and passed out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string NormalizeInvoiceCode(out string code, string swjgzzjgmchexml, int type)
        {
            code = "";
            if (swjgzzjgmchexml.Length < 15)
            {
                int length = 15 - swjgzzjgmchexml.Length;
                string text2 = new string('0', length);
                code = swjgzzjgmchexml + text2;
            }
            else if (swjgzzjgmchexml.Length == 15)
            {
                code = swjgzzjgmchexml;
            }
            else if (swjgzzjgmchexml.Length > 15)
            {
                code = swjgzzjgmchexml.Substring(0, 6) + swjgzzjgmchexml.Substring(swjgzzjgmchexml.Length - 9, 9);
            }
            if (code.Substring(0, 2) == "09")
            {
                code = "00" + code.Substring(2, code.Length - 2);
            }
            return code;
        }
    }
}
