/*
 * Builds a new tax-card service object from a device type code, and returns null when no code
 * matches, so callers must check the result before use.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace misalia.Card
{
    class TaxCardServiceFactory
    {
        /// <summary>
        /// 根据设备类型返回税控服务实例
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ITaxCardService GetTaxCardService(Object devType)
        {
            ITaxCardService instance = null;
            // A non-string argument such as the integer 15 becomes null under the as cast, so it
            // is rejected here just like null or an empty string.
            if (string.IsNullOrEmpty(devType as string))
            {
                return null;
            }

            // Matching is exact and ordinal, so " 15" or "015" falls through every branch and the
            // method returns null.
            if ("15".Equals(devType as string))
            {
                instance = new AlritecTaxCardService();
            }
            else if ("25".Equals(devType as string))
            {
                instance = new NisecTaxCardService();
            }
            else if ("35".Equals(devType as string))
            {
                instance = new SimulatorTaxCardService();
            }
            return instance;
        }
    }

}
