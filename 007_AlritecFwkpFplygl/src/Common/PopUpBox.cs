/*
 * Static checks on the tax device's role, used by the menu entries to decide whether they are
 * enabled. CheckMainMachine and NoHaveFen_KaiPiaoJi read flags from the TaxStateInfo passed in.
 * OnlyElectric_KaiPiaoJi reads only the QYLX flags of the TaxCard. The first two turn any
 * exception, including one from a null TaxStateInfo, into a logged and reported false, so a failed
 * read counts as the check not passing.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using System;
using System.Windows.Forms;
using log4net;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Fplygl.Common
{
    public class PopUpBox
    {
        /// <summary>
        /// One logger shared by all calls, since every method here is static.
        /// </summary>
        private static ILog log4netAdp = LogUtil.GetLogger<PopUpBox>();

        public static bool CheckMainMachine(TaxCard taxcard, TaxStateInfo taxStateInfo)
        {
            //不是主机/主分机设备 直接返回false
            try
            {
                if (0 == taxStateInfo.IsMainMachine)
                {
                    return false;
                }
            }
            catch (BaseException be)
            {
                log4netAdp.Error(be.Message);
                ExceptionHandler.HandleError(be);
                return false; 
            }
            catch (Exception ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false; 
            }

            return true;
        }

        public static bool NoHaveFen_KaiPiaoJi(TaxCard taxcard, TaxStateInfo taxStateInfo)
        {
            //不是主机/子机设备   直接返回false
            try
            {
                if (0 == taxStateInfo.IsWithChild)
                {
                    return false;
                }

                // Both conditions must hold for true: a nonzero IsWithChild and a positive
                // MachineNumber. For example, IsWithChild 1 with MachineNumber 0 gives false.
                if (!(0 < taxStateInfo.MachineNumber))
                {
                    return false;
                }
            }
            catch (BaseException be)
            {
                log4netAdp.Error(be.Message);
                ExceptionHandler.HandleError(be);
                return false;
            }
            catch (Exception ex)
            {
                log4netAdp.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }

            return true;

        }

        public static bool OnlyElectric_KaiPiaoJi(TaxCard taxcard, TaxStateInfo taxStateInfo)
        {
            // True only when ISPTFPDZ is set and the other five flags are all clear. There is no
            // try/catch here, so an exception reaches the caller.
            bool retBl = (!taxcard.QYLX.ISPTFP && !taxcard.QYLX.ISZYFP && !taxcard.QYLX.ISJDC && !taxcard.QYLX.ISPTFPJSP && taxcard.QYLX.ISPTFPDZ && !taxcard.QYLX.ISHY);

            return retBl;
        }

    }
}
