/*
 * Holds the static startup values and the helper layer that the rest of the service calls for
 * file, XML, logging, data-table, conversion and crypto work. Most helpers take object parameters,
 * cast them to the expected type and forward to the framework or library call, so a wrong argument
 * type surfaces as an InvalidCastException at the cast. IdeaEncrypt splits input into 8-byte
 * blocks, encrypts each with a fresh IDEAXT and joins the results. CompareInvVolumeApp gives the
 * three-key ordering used to sort invoice volumes.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using log4net;
using Alritec.Framework.Plugin.Core.Crypto;
using System.Security.Cryptography;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        /// <summary>
        /// Returns an empty array when anything inside the try throws, so callers cannot tell a
        /// failure from empty input by an exception. For empty input, num2 is 0 and the result is
        /// also an empty array.
        /// </summary>
        private static byte[] IdeaEncrypt(object data, object key)
        {
            byte[] result = new byte[0];
            if (MakeInv.isDebug)
            {
                WriteLine(ConcatStrings(ResourceStrings.TextEntries.Ushn1vyok(17136), GetCurrentTime().ToString()));
            }
            try
            {
                byte[] input = (byte[])data;
                // Output length is the input length rounded up to a whole block: 20 bytes gives
                // (2+1)*8 = 24, while 16 bytes is already a multiple of 8 and stays 16.
                int num2 = (input.Length / 8 + 1) * 8;
                if (input.Length % 8 == 0)
                {
                    num2 = input.Length;
                }
                byte[] array2 = new byte[8];
                byte[] array4 = new byte[8];
                byte[] array3 = new byte[num2];
                int fullBlocks = input.Length / 8;
                int i;
                // Each full block gets its own IDEAXT with subkeys set from the same key, so every
                // block is encrypted independently with no chaining between blocks.
                for (i = 0; i < fullBlocks; i++)
                {
                    IDEAXT iDEAXT = new IDEAXT();
                    for (int j = 0; j < 8; j++)
                    {
                        array2[j] = input[8 * i + j];
                    }
                    EncryptSubkey(iDEAXT, key);
                    EncryptBlock(iDEAXT, array2, array4);
                    for (int k = 0; k < 8; k++)
                    {
                        array3[8 * i + k] = array4[k];
                    }
                    // Fresh arrays are needed because the tail block below copies only part of its
                    // input, and the remaining bytes must be zero rather than left over from the
                    // previous block.
                    array2 = new byte[8];
                    array4 = new byte[8];
                }
                // Handles the final partial block; with 20 input bytes, i is 2 here, 4 bytes are
                // copied and the other 4 stay zero, producing output bytes 16 to 23.
                if (i * 8 < input.Length)
                {
                    IDEAXT iDEAXT = new IDEAXT();
                    for (int m = 0; m < input.Length - i * 8; m++)
                    {
                        array2[m] = input[8 * i + m];
                    }
                    EncryptSubkey(iDEAXT, key);
                    EncryptBlock(iDEAXT, array2, array4);
                    for (int l = 0; l < 8; l++)
                    {
                        array3[8 * i + l] = array4[l];
                    }
                    if (MakeInv.isDebug)
                    {
                        WriteLine(ConcatObjects(new object[]
                        {
                            ResourceStrings.TextEntries.Ushn1vyok(17164),
                            input.Length,
                            ResourceStrings.TextEntries.Ushn1vyok(17216),
                            i,
                            ResourceStrings.TextEntries.Ushn1vyok(6828),
                            GetCurrentTime().ToString()
                        }));
                    }
                }
                CollectGarbage();
                result = array3;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Sorts ascending by InvType, then by TypeCode read as a 64-bit number, then by HeadCode,
        /// and returns only -1, 0 or 1. Because TypeCode is compared numerically, "9" sorts before
        /// "10".
        /// </summary>
        private static int CompareInvVolumeApp(object first, object second)
        {
            int result;
            if (((InvVolumeApp)first).InvType == ((InvVolumeApp)second).InvType)
            {
                if (ParseInt64(((InvVolumeApp)first).TypeCode) == ParseInt64(((InvVolumeApp)second).TypeCode))
                {
                    if (((InvVolumeApp)first).HeadCode == ((InvVolumeApp)second).HeadCode)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = ((((InvVolumeApp)first).HeadCode <= ((InvVolumeApp)second).HeadCode) ? -1 : 1);
                    }
                }
                else
                {
                    // The less-or-equal test can only give -1 here, since equal values were
                    // already handled by the branch above.
                    result = ((ParseInt64(((InvVolumeApp)first).TypeCode) <= ParseInt64(((InvVolumeApp)second).TypeCode)) ? -1 : 1);
                }
            }
            else
            {
                result = ((((InvVolumeApp)first).InvType <= ((InvVolumeApp)second).InvType) ? -1 : 1);
            }
            return result;
        }

        /// <summary>
        /// Runs once before any static member of MakeInv is used, so these values are in place
        /// before the first helper call.
        /// </summary>
        static MakeInv()
        {
            MakeInv.isInitialized = true;
            MakeInv.ConfigPath = ResourceStrings.TextEntries.Ushn1vyok(17254);
            // The value is stored exactly as written and is not checked or used in this code.
            MakeInv.limitDay = 30181031;
            MakeInv.isDebug = false;
        }

        internal static object GetExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        internal static object GetAssemblyLocation(object assembly)
        {
            return ((Assembly)assembly).Location;
        }

        internal static object GetDirectoryOf(object path)
        {
            return Path.GetDirectoryName((string)path);
        }

        internal static void SetCurrentDirectory(object path)
        {
            Environment.CurrentDirectory = (string)path;
        }

        internal static void ConfigureLog4net(object configFile)
        {
            log4net.Config.XmlConfigurator.Configure((FileInfo)configFile);
        }

        internal static object GetCurrentDirectory()
        {
            return Environment.CurrentDirectory;
        }

        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static void LogInfo(object log, object message)
        {
            ((ILog)log).Info(message);
        }

        internal static void ClearServices()
        {
            ServiceFactory.ClearService();
        }

        /// <summary>
        /// Passes the three strings and the assembly straight to ServiceFactory.RegPubService and
        /// returns its result unchanged.
        /// </summary>
        internal static bool RegisterPubService(object first, object second, object third, object assembly)
        {
            return ServiceFactory.RegPubService((string)first, (string)second, (string)third, (Assembly)assembly);
        }

        /// <summary>
        /// By Path.Combine rules, if the second part is rooted the first part is dropped.
        /// </summary>
        internal static object CombinePath(object first, object second)
        {
            return Path.Combine((string)first, (string)second);
        }

        internal static void LoadPluginSql(object path)
        {
            ToolUtil.LoadPlugInSql((string)path);
        }

        internal static object GetDefaultSetting()
        {
            return ReadInstallPath();
        }

        internal static object CombinePaths(object first, object second, object third)
        {
            return Path.Combine((string)first, (string)second, (string)third);
        }

        internal static object GetPropertyValue(object name)
        {
            return PropertyUtil.GetValue((string)name);
        }

        /// <summary>
        /// Uses the string == operator, which compares ordinally and treats two nulls as equal
        /// without throwing.
        /// </summary>
        internal static bool AreStringsEqual(object first, object second)
        {
            return (string)first == (string)second;
        }

        internal static void SetPropertyValue(object name, object value)
        {
            PropertyUtil.SetValue((string)name, (string)value);
        }

        internal static object SelectXmlNode(object node, object xpath)
        {
            return ((XmlNode)node).SelectSingleNode((string)xpath);
        }

        internal static object GetInnerText(object node)
        {
            return ((XmlNode)node).InnerText;
        }

        internal static bool AreStringsDifferent(object first, object second)
        {
            return (string)first != (string)second;
        }

        internal static void LogError(object log, object message)
        {
            ((ILog)log).Error(message);
        }

        internal static bool IsNullOrEmptyString(object value)
        {
            return string.IsNullOrEmpty((string)value);
        }

        internal static object GetTaxCode(object taxCard)
        {
            return ((TaxCard)taxCard).TaxCode;
        }

        /// <summary>
        /// Unlike AreStringsEqual, this calls Equals on the first string and throws
        /// NullReferenceException when it is null.
        /// </summary>
        internal static bool StringEquals(object first, object second)
        {
            return ((string)first).Equals((string)second);
        }

        internal static object GetExceptionMessage(object exception)
        {
            // Returns only the top-level message; inner exceptions are not included.
            return ((Exception)exception).Message;
        }

        internal static object CreateXmlDeclaration2(object document, object version, object encoding, object standalone)
        {
            return ((XmlDocument)document).CreateXmlDeclaration((string)version, (string)encoding, (string)standalone);
        }

        internal static object AppendXmlChild(object parent, object child)
        {
            return ((XmlNode)parent).AppendChild((XmlNode)child);
        }

        internal static object CreateXmlElement(object document, object name)
        {
            return ((XmlDocument)document).CreateElement((string)name);
        }

        internal static void SetXmlAttribute(object element, object name, object value)
        {
            ((XmlElement)element).SetAttribute((string)name, (string)value);
        }

        internal static void SetInnerText(object node, object text)
        {
            ((XmlNode)node).InnerText = (string)text;
        }

        internal static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        internal static int GetStringLength(object value)
        {
            return ((string)value).Length;
        }

        /// <summary>
        /// Clearing XmlResolver before loading means DTDs and external entities referenced in the
        /// string are not fetched from files or the network.
        /// </summary>
        internal static void LoadXmlString(object document, object xml)
        {
            XmlDocument xmlDocument = (XmlDocument)document;
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml((string)xml);
        }

        internal static object GetInnerXml(object node)
        {
            return ((XmlNode)node).InnerXml;
        }

        internal static object MakeInvoice(object document)
        {
            // Casts to XmlDocument and forwards to MakeInvoive, returning its result as object.
            return MakeInvoive((XmlDocument)document);
        }

        internal static void SaveXmlDocument(object document, object path)
        {
            ((XmlDocument)document).Save((string)path);
        }

        internal static void WriteLine(object text)
        {
            Console.WriteLine((string)text);
        }

        internal static object GetRows(object table)
        {
            return ((DataTable)table).Rows;
        }

        /// <summary>
        /// The cast to InternalDataCollectionBase fits the DataRowCollection returned by GetRows,
        /// which derives from it.
        /// </summary>
        internal static int GetCount(object collection)
        {
            return ((InternalDataCollectionBase)collection).Count;
        }

        internal static object GetRow(object rows, int index)
        {
            return ((DataRowCollection)rows)[index];
        }

        /// <summary>
        /// A null database value comes back as DBNull.Value, and passing that to ToDecimalValue or
        /// ToDateTimeValue throws InvalidCastException.
        /// </summary>
        internal static object GetFieldValue(object row, object columnName)
        {
            return ((DataRow)row)[(string)columnName];
        }

        internal static decimal ToDecimalValue(object value)
        {
            return Convert.ToDecimal(value);
        }

        /// <summary>
        /// Convert.ToDecimal on a double keeps at most 15 significant digits and throws
        /// OverflowException for values outside the decimal range.
        /// </summary>
        internal static decimal ToDecimalFromDouble(double value)
        {
            return Convert.ToDecimal(value);
        }

        internal static bool IsGreaterThan(decimal first, decimal second)
        {
            return first > second;
        }

        internal static DateTime ToDateTimeValue(object value)
        {
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// Positive when first is later than second.
        /// </summary>
        internal static TimeSpan GetTimeDifference(DateTime first, DateTime second)
        {
            return first - second;
        }

        /// <summary>
        /// Throws ArgumentException when the runtime does not recognise the encoding name.
        /// </summary>
        internal static object GetEncodingByName(object name)
        {
            return Encoding.GetEncoding((string)name);
        }

        internal static object GetEncodedBytes(object encoding, object text)
        {
            return ((Encoding)encoding).GetBytes((string)text);
        }

        /// <summary>
        /// Copies the static data behind the field handle into the array, which must already have
        /// the matching element type and length.
        /// </summary>
        internal static void InitializeArrayFromHandle(object array, RuntimeFieldHandle handle)
        {
            RuntimeHelpers.InitializeArray((Array)array, handle);
        }

        internal static object AesEncrypt(object data, object key, object iv)
        {
            return AES_Crypt.Encrypt((byte[])data, (byte[])key, (byte[])iv);
        }

        internal static object FromBase64(object text)
        {
            return Convert.FromBase64String((string)text);
        }

        /// <summary>
        /// Passes all four byte arrays to AES_Crypt.Decrypt, whereas AesEncrypt takes only data,
        /// key and IV.
        /// </summary>
        internal static object AesDecrypt(object data, object key, object iv, object extra)
        {
            return AES_Crypt.Decrypt((byte[])data, (byte[])key, (byte[])iv, (byte[])extra);
        }

        internal static object GetStringFromBytes(object encoding, object bytes)
        {
            return ((Encoding)encoding).GetString((byte[])bytes);
        }

        /// <summary>
        /// Returns -1 when the value is absent, and passing -1 to GetSubstring as a start index
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        internal static int IndexOfString(object text, object value)
        {
            return ((string)text).IndexOf((string)value);
        }

        internal static object GetSubstring(object text, int startIndex, int length)
        {
            return ((string)text).Substring(startIndex, length);
        }

        internal static bool ToBooleanValue(object value)
        {
            return Convert.ToBoolean(value);
        }

        internal static double ToDoubleValue(object value)
        {
            return Convert.ToDouble(value);
        }

        /// <summary>
        /// Decimal addition throws OverflowException rather than wrapping when the sum is out of
        /// range.
        /// </summary>
        internal static decimal AddDecimals(decimal first, decimal second)
        {
            return first + second;
        }

        internal static void RunSetup()
        {
            ObjectHelper.OpenDatabase();
        }

        /// <summary>
        /// Null entries in the array are treated as empty strings.
        /// </summary>
        internal static object ConcatStringArray(object parts)
        {
            return string.Concat((string[])parts);
        }

        internal static object QueryDataTable(object value)
        {
            return ObjectHelper.QueryDataTable(value);
        }
    }
}
