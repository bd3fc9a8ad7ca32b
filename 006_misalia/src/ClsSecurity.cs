/*
 * Provides static helpers that hash a string to lowercase hex MD5 and DES-encrypt a string into
 * uppercase hex through ToHexString. EncryptData uses the static IV field as its initialization
 * vector. Init and Close have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace misalia
{
    /// <summary>
    /// 数据加密安全类
    /// </summary>
    class ClsSecurity
    {
        private static object IV;

        public static Dictionary<string, ClsCert> pubCertMap;
        public static object StoreName;

        #region public static method
        /// <summary>
        /// 初始化
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public static void Close()
        {
        }

        /// <summary>
        /// 获取字符串的MD5值
        /// </summary>
        /// <param name="strSource">字符串</param>
        /// <returns>MD5值</returns>
        public static string GetMD5Value(object strSource)
        {
            MD5 md5 = new MD5CryptoServiceProvider();

            // The argument is cast to string, so a non-string argument throws
            // InvalidCastException, and a null string makes GetBytes throw ArgumentNullException.
            byte[] input = Encoding.UTF8.GetBytes((string)strSource);

            byte[] encryptedData = md5.ComputeHash(input);

            md5.Clear();


            string md5Str="";

            for (int i = 0; i < encryptedData.Length; ++i)
            {
                // Format "X" gives one or two uppercase digits, and PadLeft restores two, so 0x0A
                // becomes "A" and then "0A". The 16 hash bytes give 32 characters.
                md5Str += encryptedData[i].ToString("X").PadLeft(2, '0');
            }

            // Lowercasing turns "0A" into "0a", unlike ToHexString's uppercase output.
            return md5Str.ToLower();
        }

        /// <summary>
        /// 数据加密
        /// </summary>
        /// <param name="datas">要加密的数据</param>
        /// <param name="key">密钥字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string EncryptData(object datas, object key)
        {
            // Encoding.Default depends on the system, so the same text can produce different bytes
            // and ciphertext on machines with different defaults.
            byte[] b = Encoding.Default.GetBytes((string)datas);

            // DES takes an 8-byte key, so only the first eight characters are used. A shorter key
            // throws ArgumentOutOfRangeException here, outside the try, so that exception is not
            // wrapped.
            byte[] oo = Encoding.Default.GetBytes(((string)key).Substring(0, 8));

            byte[] z = (byte[])IV;

            try
            {
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();

                provider.Mode = CipherMode.ECB;

                // Zero padding fills the data out to a multiple of 8 bytes. For example, 10 input
                // bytes become 16 cipher bytes and 32 hex characters, while 8 bytes stay 8.
                provider.Padding = PaddingMode.Zeros;

                MemoryStream ms = new MemoryStream();

                CryptoStream stream = new CryptoStream(ms, provider.CreateEncryptor(oo, z), CryptoStreamMode.Write);

                stream.Write(b, 0, b.Length);

                // This writes the padded final block; without it the stream would lack the last
                // block.
                stream.FlushFinalBlock();

                byte[] ret = ms.ToArray();

                return ToHexString(ret); 

            }
            catch (Exception ex)
            {
                // Failures inside the try surface as CryptographicException, with the original
                // exception kept as the inner exception.
                throw new CryptographicException("数据加密失败", ex);
            }
        }

        /// <summary>
        /// 数组转换成16进制字符串
        /// </summary>
        /// <param name="bytes">要转换的数组</param>
        /// <returns>转换后的字符串</returns>
        public static string ToHexString(object bytes)
        {
            string output = "";

            // Null input returns an empty string, and any non-byte[] input throws at the cast.
            if (bytes != null)
            {

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < ((byte[])bytes).Length; i++)
                {
                    sb.Append(((byte[])bytes)[i].ToString("X2"));
                }

                output = sb.ToString();
            }

            return output;
        }
        #endregion
    }
}
