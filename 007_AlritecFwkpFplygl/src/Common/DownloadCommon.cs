/*
 * Helpers of the download requests: the card's hash as decimal text, whether a request names the
 * volume the card already holds, and an electronic-invoice request split into volumes.
 */
using System.Collections.Generic;
using System.Linq;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Fplygl.Common
{
    public static class DownloadCommon
    {
        /// <summary>Each byte as three decimal digits, e.g. { 1, 255 } gives "001255".</summary>
        public static string GetDecimalStr(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("000")));
        }

        /// <summary>Whether the request names the card's volume: same kind, type code, first number and count.</summary>
        public static bool CheckRepeat(InvVolumeApp local, InvVolumeApp request)
        {
            return local.InvType == request.InvType && local.TypeCode == request.TypeCode
                && local.HeadCode == request.HeadCode && local.Number == request.Number;
        }

        /// <summary>A request for count invoices of the kind, as volumes of at most maxPerVolume.</summary>
        public static List<InvVolumeApp> GetElectricDownloadVolumes(byte invType, int count, int maxPerVolume)
        {
            List<InvVolumeApp> volumes = new List<InvVolumeApp>();
            for (int left = count; left > 0; left -= maxPerVolume)
            {
                volumes.Add(new InvVolumeApp { InvType = invType, TypeCode = string.Empty, Number = (ushort)System.Math.Min(left, maxPerVolume) });
            }
            return volumes;
        }
    }
}
