/*
 * Wraps a SQLite data-access object with cleanup, rename and password-update operations.
 * CleanupData runs nine private helpers in a fixed order. Each helper first runs a scalar query
 * through GetHastableRow and, unless it returns zero, executes a statement through the private
 * updateSQL. UpdateManager and UpdateUserPassword bind named parameters and judge success by the
 * affected-row count, each with its own threshold. Every query and statement text comes from
 * STRTABLE constants.
 */
using System;
using System.Collections.Generic;
using Alritec.Framework.Dao;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Crypto;

namespace Alritec.Fwkp.Xtsz.DAL
{
    public class InitialDAL
    {
        /// <summary>
        /// Set once in the constructor from the factory's SQLite DAO and shared by every method;
        /// all statements go through this one object.
        /// </summary>
        private IBaseDAO Db;
        private ILog Log;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public InitialDAL()
        {
            Db = BaseDAOFactory.GetBaseDAOSQLite();
            Log = Alritec.Framework.Plugin.Core.Util.LogUtil.GetLogger<InitialDAL>();
        }

        /// <summary>
        /// 将无用数据删除，此方法一定要放置到认证通过后执行，没有执行序列的控制
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool CleanupData()
        {
            // Starts true and is combined with each step's result. Because &= on bool does not
            // short-circuit, every step still runs after an earlier one fails, and a single false
            // makes the whole result false.
            bool bRet = true;
            try
            {
                bRet &= DeleteHZFS();
                bRet &= DeleteMX();
                bRet &= DeleteMXFS();
                bRet &= DeleteMXSC();
                bRet &= DeleteZGSH();
                bRet &= DeleteZGSL();
                bRet &= DeleteZYFPLXDM();
                bRet &= DeleteSPBM();
                bRet &= DeleteFPLXDM();
            }
            catch (Exception e)
            {
                // The helpers catch their own exceptions, so this only handles what escapes them.
                // Any steps after the throwing one are skipped, and the method returns whatever
                // bRet had accumulated so far.
                Log.Error(STRTABLE.ZH_59);
                ExceptionHandler.HandleError(e);
            }
            return bRet;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool UpdateManager(string strOldName, string strNewName)
        {
            try
            {
                // The old and new names are bound as named parameters rather than placed in the
                // statement text.
                Dictionary<string, object> paramDic = new Dictionary<string, object>();
                paramDic.Add(STRTABLE.ZH_96, strOldName);
                paramDic.Add(STRTABLE.ZH_97, strNewName);
                string strSQL = STRTABLE.ZH_98;
                // Success needs at least one affected row. Zero rows falls through to the error
                // log and false, exactly as an exception does.
                if (Db.updateSQL(strSQL, paramDic) > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleError(e);
            }
            Log.Error(STRTABLE.ZH_135);
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetHastableRow(string TableName)
        {
            // Returns the scalar from the query text passed in, with no parameters, or -1 on an
            // exception. Because -1 is not 0, a failed check makes the calling helper run its
            // statement anyway.
            int iCount;
            try
            {
                Dictionary<string, object> paramDic = new Dictionary<string, object>();
                iCount = Db.queryValueSQL<Int32>(TableName, paramDic);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleError(e);
                return -1;
            }
            return iCount;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool updateSQL(string strSQL)
        {
            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            int iret = 0;
            try
            {
                iret = Db.updateSQL(strSQL, paramDic);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleError(e);
                return false;
            }
            // Unlike UpdateManager, zero affected rows counts as success here. Only a negative
            // count or an exception gives false, so an unchanged table does not fail cleanup.
            if (0 > iret)
            {
                return false;
            }
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteFPLXDM()
        {
            // If the check returns 0, the statement is skipped and the step reports true. For
            // example, a result of 5 or -1 both lead to updateSQL running. The helpers below
            // follow the same pattern with their own text pairs.
            if (0 == GetHastableRow(STRTABLE.ZH_99)) return true;
            return updateSQL(STRTABLE.ZH_147);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteSPBM()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_167)) return true;
            return updateSQL(STRTABLE.ZH_221);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteZGSH()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_274)) return true;
            return updateSQL(STRTABLE.ZH_320);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteZGSL()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_358)) return true;
            return updateSQL(STRTABLE.ZH_408);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteZYFPLXDM()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_450)) return true;
            return updateSQL(STRTABLE.ZH_496);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteMX()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_537)) return true;
            return updateSQL(STRTABLE.ZH_590);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteMXFS()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_643)) return true;
            return updateSQL(STRTABLE.ZH_691);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteMXSC()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_736)) return true;
            return updateSQL(STRTABLE.ZH_788);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DeleteHZFS()
        {
            if (0 == GetHastableRow(STRTABLE.ZH_830)) return true;
            return updateSQL(STRTABLE.ZH_874);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool UpdateUserPassword(string UserNo, string Password)
        {
            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            // The first parameter is bound to a fixed table constant rather than to a caller
            // value.
            paramDic.Add(STRTABLE.ZH_2275, STRTABLE.ZH_2283);
            paramDic.Add(STRTABLE.ZH_2297, UserNo);
            // The password is bound only as its MD5_Crypt hash string, so the plain text never
            // reaches the statement.
            paramDic.Add(STRTABLE.ZH_2309, MD5_Crypt.GetHashStr(Password));
            try
            {
                // Exactly one affected row is success. For example, 0 or 2 rows both log an error
                // and return false, and exceptions propagate to the caller unchanged.
                if (1 == Db.updateSQL(STRTABLE.ZH_2317, paramDic))
                    return true;
            }
            catch
            {
                throw;
            }
            Log.Error(STRTABLE.ZH_2383);
            return false;
        }
    }
}
