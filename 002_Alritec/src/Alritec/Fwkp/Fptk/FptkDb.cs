using System;
using System.IO;
using Alritec.Framework.Dao;

namespace Alritec.Fwkp.Fptk
{
    /// <summary>
    /// 本机数据库：先建立 lib/Fptk/Fptk.sql 中缺少的表（发票填开以明文语句读写的表），再交给调用者
    /// </summary>
    internal static class FptkDb
    {
        internal static IBaseDAO Open()
        {
            IBaseDAO db = BaseDAOFactory.GetBaseDAOSQLite();
            db.updateSQL(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib", "Fptk", "Fptk.sql")), null);
            return db;
        }
    }
}
