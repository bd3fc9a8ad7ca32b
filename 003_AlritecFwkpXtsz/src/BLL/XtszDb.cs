using System;
using System.IO;
using Alritec.Framework.Dao;

namespace Alritec.Fwkp.Xtsz.BLL
{
    /// <summary>
    /// 本机数据库：先建立 lib/Xtsz/Xtsz.sql 中缺少的表，再交给业务层
    /// </summary>
    internal static class XtszDb
    {
        internal static IBaseDAO Open()
        {
            IBaseDAO db = BaseDAOFactory.GetBaseDAOSQLite();
            db.updateSQL(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib", "Xtsz", "Xtsz.sql")), null);
            return db;
        }
    }
}
