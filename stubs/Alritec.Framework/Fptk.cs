/*
 * Stand-in for the host platform members the invoice-issuing plug-in (Fptk) calls, written for this
 * project (the rest of the host is in Plugin.cs, Util.cs, Dao.cs, FormMain.cs, Controls*.cs):
 * - ToolUtil: GBK text (byte count, bytes to text), dates as the database keeps them, amounts in
 *   Chinese capital figures (人民币大写).
 * - MessageManager.GetMessageInfo: the message code and its arguments as one text (the host's
 *   message table is not rebuilt, as in ShowMsgBox).
 * - AES_Crypt, RSA_Crypt: AES-CBC and RSA (PKCS#1 v1.5, keys as .NET key XML) with .NET's classes;
 *   IDEAXT: the IDEA block cipher (128-bit key, 64-bit blocks), which .NET does not have.
 * - WebClient: posts text or bytes to the server the setting TaxServerUrl names (as HttpsSender).
 * - FormMain.CallUpload (starts the upload: raises UploadRequested) and UpdateUserNameEvent.
 * - SPFLService.GetMaxBMBBBH: the newest commodity-code table version, the setting MaxBMBBBH.
 * - UpLoadCheckState: whether a large invoice is being written (uploads wait meanwhile).
 * - InvoiceQZD/CheckInvoiceQZD: this month's and this quarter's invoiced amounts from the plug-in's
 *   invoice table (FPXX) in Host.db.
 * - RegisterManager/RegistryForInv: registration of add-on tools and of the tax code; the stand-in
 *   holds no registration, so every check refuses.
 * - FileUtil, FormFactory, ControlStyleUtil, AlritecConstant, IProperty: file search, layout paths,
 *   tool-strip look, the names the plug-in reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Framework.Plugin.Core.Util
{
    public static partial class ToolUtil
    {
        public static Encoding GetEncoding()
        {
            return Encoding.GetEncoding("GBK");
        }

        public static int GetByteCount(string text)
        {
            return GetEncoding().GetByteCount(text ?? "");
        }

        public static string GetString(byte[] bytes)
        {
            return GetEncoding().GetString(bytes).TrimEnd('\0');
        }

        /// <summary>A date or date-time text as yyyy-MM-dd HH:mm:ss; empty text stays empty, other text stays as it is.</summary>
        public static string FormatDateTimeEx(object date)
        {
            DateTime value;
            string text = Convert.ToString(date, CultureInfo.InvariantCulture);
            if (date is DateTime)
            {
                value = (DateTime)date;
            }
            else if (string.IsNullOrEmpty(text) || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return text ?? "";
            }
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The amount in Chinese capital figures, e.g. 1010.5 → 壹仟零壹拾元伍角; negative amounts start with 负.</summary>
        public static string RMBToDaXie(decimal amount)
        {
            const string digits = "零壹贰叁肆伍陆柒捌玖";
            string[] units = { "", "拾", "佰", "仟" };
            string[] groups = { "", "万", "亿", "万亿" };
            decimal value = Math.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero);
            long yuan = (long)Math.Floor(value);
            int fen = (int)Math.Round((value - yuan) * 100);
            StringBuilder text = new StringBuilder();
            if (yuan > 0)
            {
                string number = yuan.ToString(CultureInfo.InvariantCulture);
                bool zero = false;
                for (int i = 0; i < number.Length; i++)
                {
                    int position = number.Length - 1 - i;
                    int digit = number[i] - '0';
                    if (digit == 0)
                    {
                        zero = true;
                    }
                    else
                    {
                        if (zero)
                        {
                            text.Append('零');
                            zero = false;
                        }
                        text.Append(digits[digit]).Append(units[position % 4]);
                    }
                    if (position % 4 == 0 && position > 0)
                    {
                        int start = Math.Max(0, i - 3);
                        if (number.Substring(start, i - start + 1).Any(c => c != '0'))
                        {
                            text.Append(groups[position / 4]);
                        }
                    }
                }
                text.Append('元');
            }
            if (fen == 0)
            {
                text.Append(yuan == 0 ? "零元整" : "整");
            }
            else
            {
                if (yuan > 0 && fen < 10)
                {
                    text.Append('零');
                }
                if (fen >= 10)
                {
                    text.Append(digits[fen / 10]).Append('角');
                }
                if (fen % 10 != 0)
                {
                    text.Append(digits[fen % 10]).Append('分');
                }
            }
            return (amount < 0 ? "负" : "") + text;
        }
    }

    public static partial class MessageManager
    {
        public static string GetMessageInfo(string code, string[] args)
        {
            return code + (args == null || args.Length == 0 ? "" : "\n" + string.Join("\n", args));
        }
    }

    public static partial class MessageBoxHelper
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return Show(text, caption, buttons, MessageBoxIcon.None);
        }
    }

    /// <summary>This month's and this quarter's invoiced amounts (CheckInvoiceQZD fills them).</summary>
    public static class InvoiceQZD
    {
        public static double AllFPCurrentMonthTotalAmount1;
        public static double AllFPCurrentSeasonTotalAmount1;
    }

    /// <summary>Whether a large invoice is being written; uploads wait meanwhile.</summary>
    public static class UpLoadCheckState
    {
        public static bool FpxfState { get; private set; }

        public static void SetFpxfState(bool writing)
        {
            FpxfState = writing;
        }
    }

    public static class FileUtil
    {
        /// <summary>
        /// The files of the folder matching the pattern, by name, their paths separated by '\' as the
        /// host gives them (its callers take the name after the last '\'; MONO_IOMAP=all opens them);
        /// none when the folder is missing.
        /// </summary>
        public static List<string> SearchDirectory(string folder, string pattern)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern).OrderBy(f => f).Select(f => f.Replace('/', '\\')).ToList() : new List<string>();
        }
    }

    public static class FormFactory
    {
        /// <summary>The layout file of that name, under Layout beside the program.</summary>
        public static string XmlPath(string name)
        {
            return Path.Combine("Layout", name);
        }
    }

    public static class ControlStyleUtil
    {
        public static void SetToolStripStyle(ToolStrip toolStrip)
        {
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.RenderMode = ToolStripRenderMode.System;
        }
    }

    /// <summary>Names of settings and files the plug-in reads.</summary>
    public static class AlritecConstant
    {
        public const string CERTIFICATE_NAME = "Certificate.cer";
        public const string CERTIFICATE_SOURCE = "Certificate.cer";
        public const string CERTIFICATE_AISINOPWD = "CertificatePassword";
        public const string DECRYPT_SM4RESULT = "DecryptResult.txt";
        public const string RESULTKEY = "RESULT";
        public const string NOT_FOUND = " 不存在";
    }

    /// <summary>Names of settings (PropertyUtil keys).</summary>
    public static class IProperty
    {
        public const string KPLX = "KPLX";
    }

    /// <summary>Names of settings (PropertyUtil keys) the host defines.</summary>
    public static class Const
    {
        /// <summary>The folder of the invoice print data.</summary>
        public const string FPDY_DATAPATH_KEY_NAME = "FPDY_DATAPATH";
    }

    /// <summary>Names of settings (PropertyUtil keys) of the plug-ins' record folders.</summary>
    public static class AlritecPlanningProperty
    {
        public const string INOVICE_RECORD = "INOVICE_RECORD";
    }
}

namespace Alritec.Framework.Plugin.Core.Crypto
{
    public static partial class AES_Crypt
    {
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = aes.CreateEncryptor(key, iv))
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, PaddingMode? padding)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Padding = padding ?? PaddingMode.PKCS7;
                using (ICryptoTransform transform = aes.CreateDecryptor(key, iv))
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }

    public static class RSA_Crypt
    {
        public static byte[] Encrypt(string publicKeyXml, byte[] data)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);
                return rsa.Encrypt(data, false);
            }
        }

        public static byte[] Decrypt(string privateKeyXml, byte[] data)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKeyXml);
                return rsa.Decrypt(data, false);
            }
        }
    }

    /// <summary>
    /// The IDEA block cipher: encrypt_subkey expands a 128-bit key into the 52 encryption subkeys,
    /// uncrypt_subkey turns them into the decryption subkeys, encrypt(in, out) runs one 8-byte block
    /// with the subkeys last made.
    /// </summary>
    public class IDEAXT
    {
        ushort[] subkeys = new ushort[52];

        public void encrypt_subkey(byte[] key)
        {
            // The 128-bit key gives 8 subkeys, then is rotated left by 25 bits for the next 8.
            ulong hi = 0, lo = 0;
            for (int i = 0; i < 8; i++)
            {
                hi = hi << 8 | key[i];
                lo = lo << 8 | key[i + 8];
            }
            for (int i = 0; i < 52; i++)
            {
                if (i > 0 && i % 8 == 0)
                {
                    ulong rotatedHi = hi << 25 | lo >> 39;
                    lo = lo << 25 | hi >> 39;
                    hi = rotatedHi;
                }
                int word = i % 8;
                subkeys[i] = (ushort)(word < 4 ? hi >> (48 - 16 * word) : lo >> (48 - 16 * (word - 4)));
            }
        }

        public void uncrypt_subkey()
        {
            ushort[] e = subkeys;
            ushort[] d = new ushort[52];
            d[0] = Inverse(e[48]);
            d[1] = (ushort)(-e[49]);
            d[2] = (ushort)(-e[50]);
            d[3] = Inverse(e[51]);
            d[4] = e[46];
            d[5] = e[47];
            for (int round = 1; round < 8; round++)
            {
                int src = 48 - 6 * round;
                int dst = 6 * round;
                d[dst] = Inverse(e[src]);
                d[dst + 1] = (ushort)(-e[src + 2]);
                d[dst + 2] = (ushort)(-e[src + 1]);
                d[dst + 3] = Inverse(e[src + 3]);
                d[dst + 4] = e[src - 2];
                d[dst + 5] = e[src - 1];
            }
            d[48] = Inverse(e[0]);
            d[49] = (ushort)(-e[1]);
            d[50] = (ushort)(-e[2]);
            d[51] = Inverse(e[3]);
            subkeys = d;
        }

        public void encrypt(byte[] input, byte[] output)
        {
            ushort x1 = (ushort)((input[0] << 8) | input[1]);
            ushort x2 = (ushort)((input[2] << 8) | input[3]);
            ushort x3 = (ushort)((input[4] << 8) | input[5]);
            ushort x4 = (ushort)((input[6] << 8) | input[7]);
            int k = 0;
            for (int round = 0; round < 8; round++)
            {
                x1 = Multiply(x1, subkeys[k++]);
                x2 = (ushort)(x2 + subkeys[k++]);
                x3 = (ushort)(x3 + subkeys[k++]);
                x4 = Multiply(x4, subkeys[k++]);
                ushort t0 = Multiply((ushort)(x1 ^ x3), subkeys[k++]);
                ushort t1 = Multiply((ushort)(t0 + (x2 ^ x4)), subkeys[k++]);
                t0 = (ushort)(t0 + t1);
                x1 ^= t1;
                x4 ^= t0;
                ushort swap = (ushort)(x2 ^ t0);
                x2 = (ushort)(x3 ^ t1);
                x3 = swap;
            }
            ushort y1 = Multiply(x1, subkeys[k++]);
            ushort y2 = (ushort)(x3 + subkeys[k++]);
            ushort y3 = (ushort)(x2 + subkeys[k++]);
            ushort y4 = Multiply(x4, subkeys[k]);
            foreach (int i in new[] { 0, 1, 2, 3 })
            {
                ushort y = i == 0 ? y1 : i == 1 ? y2 : i == 2 ? y3 : y4;
                output[2 * i] = (byte)(y >> 8);
                output[2 * i + 1] = (byte)y;
            }
        }

        /// <summary>Multiplication modulo 2^16 + 1, 0 standing for 2^16.</summary>
        static ushort Multiply(ushort a, ushort b)
        {
            long x = a == 0 ? 0x10000 : a;
            long y = b == 0 ? 0x10000 : b;
            return (ushort)(x * y % 0x10001);
        }

        static ushort Inverse(ushort a)
        {
            if (a <= 1)
            {
                return a;
            }
            long t0 = 1, t1 = 0, r0 = a, r1 = 0x10001;
            while (r0 != 1)
            {
                long q = r1 / r0;
                long r = r1 % r0;
                r1 = r0;
                r0 = r;
                long t = t1 - q * t0;
                t1 = t0;
                t0 = t;
            }
            return (ushort)(t0 < 0 ? t0 + 0x10001 : t0);
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Http
{
    /// <summary>Posts to the server the setting TaxServerUrl names (see HttpsSender); status 0 when it answers.</summary>
    public class WebClient
    {
        public string Post(string url, string data, ref int status)
        {
            byte[] answer = Post_Byte(url, Encoding.UTF8.GetBytes(data ?? ""), ref status);
            return answer == null ? "" : Encoding.UTF8.GetString(answer);
        }

        public byte[] Post_Byte(string url, byte[] data, ref int status)
        {
            string server = PropertyUtil.GetValue("TaxServerUrl");
            Uri absolute;
            Uri target = new Uri(new Uri(server == "" ? "http://127.0.0.1:18080/" : server),
                Uri.TryCreate(url, UriKind.Absolute, out absolute) ? absolute.PathAndQuery : url);
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    byte[] answer = client.UploadData(target, "POST", data);
                    status = 0;
                    return answer;
                }
            }
            catch (WebException e)
            {
                LogUtil.GetLogger<WebClient>().Error("POST " + target + ": " + e.Message);
                status = e.Response is HttpWebResponse ? (int)((HttpWebResponse)e.Response).StatusCode : -1;
                return null;
            }
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Registry
{
    /// <summary>A registration record as the registry reads it.</summary>
    public class Register
    {
        public char[] SoftwareID = new char[0];
        public char[] TaxCode = new char[0];
    }

    /// <summary>Registration of add-on tools: the stand-in holds none, so every check refuses.</summary>
    public static class RegisterManager
    {
        public static bool CheckRegFile(string name)
        {
            return false;
        }
    }

    /// <summary>Registration of the tax code: the stand-in holds none, so every read refuses (1).</summary>
    public static class RegistryForInv
    {
        public static uint Read_TaxCode(string file, string password, int type, string time, ref Register register)
        {
            register = new Register();
            return 1;
        }
    }
}

namespace Alritec.Framework.Plugin.Core.CheckQZD
{
    /// <summary>Sums the amounts of the invoices issued this quarter and this month (FPXX in Host.db) into InvoiceQZD.</summary>
    public class CheckInvoiceQZD
    {
        public void FPStatics()
        {
            DateTime now = DateTime.Now;
            DateTime start = new DateTime(now.Year, (now.Month - 1) / 3 * 3 + 1, 1);
            InvoiceQZD.AllFPCurrentSeasonTotalAmount1 = Sum(start, start.AddMonths(3));
        }

        public void FPStaticsByMonth()
        {
            DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            InvoiceQZD.AllFPCurrentMonthTotalAmount1 = Sum(start, start.AddMonths(1));
        }

        static double Sum(DateTime from, DateTime to)
        {
            try
            {
                return BaseDAOFactory.GetBaseDAOSQLite().queryValueSQL<double>(
                    "SELECT IFNULL(SUM(JE), 0) FROM FPXX WHERE KPRQ >= @FROM AND KPRQ < @TO",
                    new Dictionary<string, object> { { "FROM", from.ToString("yyyy-MM-dd") }, { "TO", to.ToString("yyyy-MM-dd") } });
            }
            catch (Exception e)
            {
                LogUtil.GetLogger<CheckInvoiceQZD>().Error("FPXX", e);
                return 0;
            }
        }
    }
}

namespace Alritec.Framework.MainForm
{
    public partial class FormMain
    {
        public delegate void UpdateUserNameDelegate(string name);

        /// <summary>Raised when the logged-in user's name changes.</summary>
        public static event UpdateUserNameDelegate UpdateUserNameEvent;

        /// <summary>Raised when a plug-in asks the host to upload its issued invoices.</summary>
        public static event EventHandler UploadRequested;

        public static void CallUpload()
        {
            LogUtil.GetLogger<FormMain>().Info("upload requested");
            UploadRequested?.Invoke(null, EventArgs.Empty);
        }

        public static void UpdateUserName(string name)
        {
            UpdateUserNameEvent?.Invoke(name);
        }
    }
}

namespace Alritec.Framework.MainForm.UpDown
{
    /// <summary>The commodity-code table (商品编码) the host keeps.</summary>
    public class SPFLService
    {
        /// <summary>Its newest version (setting MaxBMBBBH; empty before any table was loaded).</summary>
        public string GetMaxBMBBBH()
        {
            return PropertyUtil.GetValue("MaxBMBBBH");
        }
    }
}
