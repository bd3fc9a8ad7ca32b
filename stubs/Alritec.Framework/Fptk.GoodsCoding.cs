/*
 * Stand-in for the host's goods-coding service that the invoicing plug-in (Fptk) asks for the tax
 * classification code of a goods or fee item (Alritec.GoodsCoding.GetFLBM), written for this
 * project. Its catalogue is the table GoodsCoding in Host.db, created when missing: mc the item's
 * name, bm its code, flbm its classification code, hsbz 1 when its price includes tax, yhsm its
 * preferential-policy note. Asked by name (name, count, format) or, with a fourth argument true, by
 * code (name, "", code, true), it answers the first matching item as
 * [name, code, classification code, tax-inclusive flag, "", "", policy note]; null when none matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alritec.Framework.Dao;

namespace Alritec.Framework.Plugin.Core.Service
{
    public sealed class GoodsCodingService : AbstractService
    {
        public const string GetFLBM = "Alritec.GoodsCoding.GetFLBM";

        protected override object[] doService(object[] param)
        {
            bool byCode = param.Length > 3 && param[3] is bool && (bool)param[3];
            IBaseDAO db = BaseDAOFactory.GetBaseDAOSQLite();
            db.updateSQL("CREATE TABLE IF NOT EXISTS GoodsCoding (mc TEXT, bm TEXT, flbm TEXT, hsbz TEXT, yhsm TEXT)", null);
            ArrayList rows = db.querySQL("select mc, bm, flbm, hsbz, yhsm from GoodsCoding where " + (byCode ? "bm" : "mc") + "=@key",
                new Dictionary<string, object> { { "key", Convert.ToString(param[byCode ? 2 : 0]) } });
            if (rows.Count == 0)
            {
                return null;
            }
            Dictionary<string, object> item = (Dictionary<string, object>)rows[0];
            Func<string, string> text = name => Convert.ToString(item[name]);
            return new object[] { text("mc"), text("bm"), text("flbm"), text("hsbz"), "", "", text("yhsm") };
        }
    }
}
