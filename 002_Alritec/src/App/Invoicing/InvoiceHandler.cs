using System.Security.Cryptography;
using Alritec.Framework.Plugin.Core.Crypto;

namespace App.Invoicing
{
    /// <summary>
    /// 上报开票日期与下载税控时钟所用的密钥：本机记录文件用 AES 加解密（密钥取自发票对象的
    /// TypeByte），请求用服务端的 RSA 公钥（publicKey_dotnet_2）加密，应答用本机的 RSA 私钥
    /// （privateKey_dotnet_1）解密；两对密钥为本项目生成（另一半不随程序发布）
    /// </summary>
    internal static class InvoiceHandler
    {
        public const string publicKey_dotnet_2 = "<RSAKeyValue><Modulus>ukZi80S43qCilkzvOn9sELlyR+Uxu8n1mC6OkcNLJJFtFMdqhrGWsNaqz+60PM6IRKNs/lweFxoXMk8SpbhTzCYJ5EFAtlT0dWnwmjUjDZNAw6+ufTAzaQqm1csiiM1SGvoMTMIV/C67BOTi/jeh2rcJwxGqaGE+d7ckgui/BEs=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public const string privateKey_dotnet_1 = "<RSAKeyValue><Modulus>t4fr68xpgcUdjBCABIQQbZftJWwCIyGWYEf1zKysSQrgFfTNOr6nSa0Eqdlp/doc1Y/S4s6NDL5xTD0HdXHLIuBEXBL0kN9PBXdhNCIzuVqhUSdX3kLoMVZs0p8qAWH9kpG0oVVLW1cgZEns/zHb7xwslTuPeyhfYtH9rpgYJZs=</Modulus><Exponent>AQAB</Exponent><P>2Oy3FafMhQWEnLx37z0aNnhWmtyomf+6WIHmY5jxe0P/OpmCHp4f3oStDPYxq/qr3J7kUbCfOrb8eAdTucGu8w==</P><Q>2JdI9D1N2pt3lF/yU7LvFM4/ZrYesci/4JTQeyZNWWenIvSu19NkhqWACt1y7Yf2zBGi5+mscPzRHiQDEzpouQ==</Q><DP>LwBbSx3oeooPicZsVjHvFA5O9Y8KGRQH1FWRDdN9vy+khZXtU6T/Ur98n2pYqOLPiiYDYo/acGZlnbw4r+7/cQ==</DP><DQ>mPnBPUBPTKehvdpGfXdUBY3mmdTnuQng++4fkdtrpknfcoD/PNDBn5gk54ehNMNjPJ74QHR6pxLpYDBvO5V1gQ==</DQ><InverseQ>hGaTKzp91Mal1sTh8JfTcCkefe0xAOvjKeTF/mQxKPtWVIg0kauvssenyQX2/NnhCkX4txhv0hWBzCVEXgMC3A==</InverseQ><D>gj9V8LvazJvFQlebYpkOx5ggVoR2Z9Q4Ug//oseQZS3wpeRbmasgMas2OgvvqpYWDIHLWebYNwkYgtB08KZXUC9LmIVdke0+55oUy2dFNDdRXquJWaj7uwp4x60glv2P/B9ugCTwWBjTcYx+bcrc5OK4UYCWLqM9aeVQe7nLKSE=</D></RSAKeyValue>";

        /// <summary>encrypt 为真时加密，否则解密</summary>
        public static byte[] AES_crypt(byte[] data, bool encrypt)
        {
            byte[] key = new byte[32];
            byte[] iv = new byte[16];
            System.Array.Copy(Alritec.Fwkp.BusinessObject.Invoice.TypeByte, 0, key, 0, 32);
            System.Array.Copy(Alritec.Fwkp.BusinessObject.Invoice.TypeByte, 32, iv, 0, 16);
            return encrypt ? AES_Crypt.Encrypt(data, key, iv) : AES_Crypt.Decrypt(data, key, iv, PaddingMode.PKCS7);
        }
    }
}
