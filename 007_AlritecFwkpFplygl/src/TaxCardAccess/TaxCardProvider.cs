/*
 * Three static methods share one cached card field, and each catches any failure, logs it and
 * passes it to the error handler instead of rethrowing. IsSpecialTaxMode always fetches a fresh
 * card and overwrites the cache. GetTaxCard fetches only while the cache is empty, so an earlier
 * IsSpecialTaxMode call also fills it for GetTaxCard.
 */
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using TaxCardPlatform;

namespace TaxCardAccess
{
    internal class TaxCardProvider
    {
        /// <summary>
        /// Shared by IsSpecialTaxMode and GetTaxCard; stays null until a fetch succeeds.
        /// </summary>
        private static TaxCard taxCard { get; set; }

        private static ILog logger { get; set; }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsSpecialTaxMode()
        {
            try
            {
                // Fetches on every call and replaces any cached card, so a later GetTaxCard
                // returns this one.
                taxCard = TaxCardFacade.GetTaxCard();
                return CTaxCardMode.CTaxCardMode_Fwkp2_0 == taxCard.TaxMode;
            }
            catch (BaseException baseException)
            {
                logger.Error(baseException.Message);
                ExceptionHandler.HandleError(baseException);
                // False means either "not in that mode" or "the check failed"; callers get the
                // same value for both.
                return false;
            }
            catch (global::System.Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaxStateInfo GetTaxStateInfo()
        {
            try
            {
                return TaxCardFacade.GetTaxStateInfo();
            }
            catch (BaseException baseException)
            {
                logger.Error(baseException.Message);
                ExceptionHandler.HandleError(baseException);
                // Null is the only failure signal, so callers must check for it.
                return null;
            }
            catch (global::System.Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaxCard GetTaxCard()
        {
            try
            {
                // Only an empty cache triggers a fetch; once a card is stored, this method never
                // fetches again.
                bool flag = taxCard == null;
                if (flag)
                {
                    taxCard = TaxCardFacade.GetTaxCard();
                }
                return taxCard;
            }
            catch (BaseException baseException)
            {
                logger.Error(baseException.Message);
                ExceptionHandler.HandleError(baseException);
                // Returns whatever was cached before the failure, which is null if no fetch has
                // ever succeeded.
                return taxCard;
            }
            catch (global::System.Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return taxCard;
            }
        }

        static TaxCardProvider()
        {
            taxCard = null;
            // Runs before any method body, so every catch block has a logger.
            logger = LogUtil.GetLogger<TaxCardProvider>();
        }
    }
}
