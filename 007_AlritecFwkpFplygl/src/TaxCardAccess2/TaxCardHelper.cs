/*
 * Wraps the tax card behind one shared instance and runs the stock checks that callers need before
 * an invoice operation. Each Check method reads the stock from TaxCardInstance. On a positive
 * RetCode it shows ErrCode and stops; otherwise it passes a freshly read stock list to one of the
 * Validate methods. Check and Validate methods return true to mean the operation must stop, with
 * the message already shown, and false to let it go on; an exception is logged, reported and
 * turned into false. The version getters return an empty string on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Res;
using Alritec.FTaxBase;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;

namespace TaxCardAccess2
{
    /// <summary>
    /// ¬ζΉψ•ΆάύΘ§Ά®’≥≤ιΜπ≤ζ ¬
    /// </summary>
    internal sealed class TaxCardHelper : DockForm
    {
        /// <summary>
        /// Created once when the class is first used and returned by every GetInstance call, so all
        /// callers share one form and one TaxCardInstance.
        /// </summary>
        private static TaxCardHelper instance = new TaxCardHelper();
        private static readonly ILog LOG = LogUtil.GetLogger<TaxCardHelper>();

        /// <summary>
        /// ΜώΒ√Θ≠ŒΕ“£ ĶάΐΒΞ¬ζΉψ•Έ ĶάΐΒ°©°°°°
        /// </summary>
        public static TaxCardHelper GetInstance()
        {
            try
            {
                return instance;
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return instance;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return instance;
            }
            
        }

        /// <summary>
        /// ΜώΒ√≤Ο◊ι
        /// </summary>
        /// <returns></returns>
        public string GetDriverVersion()
        {
            try
            {
                // Reads DriverVersion from the tax card's StateInfo on each call; nothing is
                // cached.
                return GetInstance().TaxCardInstance.StateInfo.DriverVersion;
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return string.Empty;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return string.Empty;
            }
            
        }

        /// <summary>
        /// ΜώΒ√Ν‰Φΰ∞φ±ΨΚ≈
        /// </summary>
        /// <returns></returns>
        public string GetSoftVersion()
        {
            try
            {
                return GetInstance().TaxCardInstance.SoftVersion;
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return string.Empty;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return string.Empty;
            }

        }
       
        /// <returns> Ζώ ≥Ιΐ ß∞‹   </returns>
        public bool CheckInvStockAvailable()
        {
            try
            {
                GetInstance().TaxCardInstance.GetInvStock();
                // Only a positive RetCode counts as failure; zero and negative codes go on to the
                // list check.
                if (0 < GetInstance().TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    return true;
                }
                else
                {
                    // The list validated here comes from a second GetInvStock call; the first call
                    // is used only for its RetCode.
                    if (ValidateStockNotEmpty(TaxCardInstance.GetInvStock()))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                // An exception returns false, so the caller goes on as if the stock were usable.
                return false;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
        }

        /// <returns> Ζώ ≥Ιΐ ß∞‹   </returns>
        public bool CheckStockBlockedByType11(string Title)
        {
            try
            {
                GetInstance().TaxCardInstance.GetInvStock();
                if (0 < GetInstance().TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    return true;
                }
                else
                {
                    // Blocks when every volume in stock has InvType 11, passing Title into the
                    // message.
                    if (ValidateOnlyType11Stock(TaxCardInstance.GetInvStock(), Title))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
        }

        /// <returns> Ζώ ≥Ιΐ ß∞‹   </returns>
        public bool CheckStockBlockedByType11Or51(string Title)
        {
            try
            {
                GetInstance().TaxCardInstance.GetInvStock();
                if (0 < GetInstance().TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    return true;
                }
                else
                {
                    // Same flow as CheckStockBlockedByType11, except that volumes of type 51 also
                    // count as blocking.
                    if (ValidateOnlyType11Or51Stock(TaxCardInstance.GetInvStock(), Title))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
        }
        #region ΥΫΚœ≤ι—ΓΗ¥”ΟΒΡ∑Ϋ∑®


        /// <param name="ListModel">Ν–±μ ΐΨίμΉ</param>
        /// <returns> Ζώ ≥Ιΐ ß∞‹   </returns>
        public bool ValidateStockNotEmpty(List<InvVolumeApp> ListModel)
        {
            try
            {
                // True for both a null list and an empty one, after showing INF000011; any volume
                // at all returns false.
                if (ListModel == null || ListModel.Count <= 0)
                {
                    MessageManager.ShowMsgBox("INF000011");
                    return true;
                }
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            return false;
        }
        /// <param name="ListModel">Ν–±μ ΐΨίμΉ</param>
        /// <returns></returns>
        public bool ValidateOnlyType11Or51Stock(List<InvVolumeApp> ListModel, string Title)
        {
            try
            {
                // SkpIn counts volumes whose type is neither 11 nor 51, and the stock blocks only
                // when that count stays zero. Example: types 11, 51, 11 give 0 and return true;
                // types 11, 4 give 1 and return false.
                int SkpIn = 0;
                // An empty list skips the loop and leaves SkpIn at 0, so an empty stock blocks as
                // well; a null list throws, is reported, and returns false.
                if (ListModel.Count > 0)
                {
                    for (int i = 0; i < ListModel.Count; i++)
                    {
                        if (ListModel[i].InvType != 11 
                            && ListModel[i].InvType != 51)
                        {
                            SkpIn++;
                        }
                    }
                }
                if (SkpIn == 0)
                {
                    MessageManager.ShowMsgBox("INF000037",new string[]{Title});
                    return true;
                }
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            return false;
        }
        public bool ValidateOnlyType11Stock(List<InvVolumeApp> ListModel, string Title)
        {
            try
            {
                // Like the 11-or-51 check, but only type 11 is excused: types 11 and 51 give SkpIn
                // 1 and return false.
                int SkpIn = 0;
                if (ListModel.Count > 0)
                {
                    for (int i = 0; i < ListModel.Count; i++)
                    {
                        if (ListModel[i].InvType != 11)
                        {
                            SkpIn++;
                        }
                    }
                }
                if (SkpIn == 0)
                {
                    MessageManager.ShowMsgBox("INF000037", new string[] { Title });
                    return true;
                }
            }
            catch (BaseException ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            catch (Exception ee)
            {
                LOG.Error(ee.Message);
                ExceptionHandler.HandleError(ee);
                return false;
            }
            return false;
        }

        #endregion
    }
}
