/*
 * CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of a file's bytes; the print data file's
 * name carries it (InvoiceDataMapper). The obfuscated names are the ones its caller uses.
 */
using System.IO;

namespace MJOg1rKRdOTQrUQtA2
{
    internal static class Crc32
    {
        private static readonly uint[] table = BuildTable();

        private static uint[] BuildTable()
        {
            uint[] t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                t[n] = c;
            }
            return t;
        }

        /// <summary>CRC-32 of the file's contents.</summary>
        internal static uint OYoNZ92ynJ(string filePath)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in File.ReadAllBytes(filePath))
            {
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
