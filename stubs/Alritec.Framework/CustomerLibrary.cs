/*
 * Stand-in for the host's customer library (客户编码, the CommonLibrary module), written for this
 * project: the services the invoicing plug-in calls by name to keep buyers and offer them again.
 * The buyers are kept in the table KHXX of Host.db (KHMC name, KHSH tax number, DZDH address and
 * telephone, YHZH bank and account; created when missing):
 * - FP_AddGFInfo [name, tax number, address, bank]: keeps the buyer unless one of that name and tax
 *   number is kept; answers ["1"] when it was added, ["0"] when it was there.
 * - FP_UpdateGFInfo [the same]: replaces the kept buyer of that name, or adds it; answers ["1"].
 * - CommonLibrary.GfmcAutoComplete [text, count, ...]: a table (KHMC, KHSH, DZDH, YHZH) of at most
 *   count kept buyers whose name or tax number holds the text.
 * Register puts them in ServiceFactory under those names; the host program calls it at the start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alritec.Framework.Dao;

namespace Alritec.Framework.Plugin.Core.Service
{
    public static class CustomerLibrary
    {
        public static void Register()
        {
            ServiceFactory.RegPubService("FP_AddGFInfo", null, typeof(AddCustomer).FullName, typeof(AddCustomer).Assembly);
            ServiceFactory.RegPubService("FP_UpdateGFInfo", null, typeof(UpdateCustomer).FullName, typeof(UpdateCustomer).Assembly);
            ServiceFactory.RegPubService("CommonLibrary.GfmcAutoComplete", null, typeof(FindCustomers).FullName, typeof(FindCustomers).Assembly);
        }

        internal static IBaseDAO Open()
        {
            IBaseDAO dao = BaseDAOFactory.GetBaseDAOSQLite();
            dao.updateSQL("CREATE TABLE IF NOT EXISTS KHXX (KHMC TEXT, KHSH TEXT, DZDH TEXT, YHZH TEXT)", null);
            return dao;
        }

        internal static Dictionary<string, object> Customer(object[] param)
        {
            Dictionary<string, object> customer = new Dictionary<string, object>();
            string[] names = { "KHMC", "KHSH", "DZDH", "YHZH" };
            for (int i = 0; i < names.Length; i++)
            {
                customer[names[i]] = (param != null && i < param.Length ? Convert.ToString(param[i]) : "").Trim();
            }
            return customer;
        }
    }

    public sealed class AddCustomer : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            Dictionary<string, object> customer = CustomerLibrary.Customer(param);
            IBaseDAO dao = CustomerLibrary.Open();
            if (dao.queryValueSQL<long>("SELECT COUNT(*) FROM KHXX WHERE KHMC = @KHMC AND KHSH = @KHSH", customer) > 0)
            {
                return new object[] { "0" };
            }
            dao.updateSQL("INSERT INTO KHXX (KHMC, KHSH, DZDH, YHZH) VALUES (@KHMC, @KHSH, @DZDH, @YHZH)", customer);
            return new object[] { "1" };
        }
    }

    public sealed class UpdateCustomer : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            Dictionary<string, object> customer = CustomerLibrary.Customer(param);
            IBaseDAO dao = CustomerLibrary.Open();
            dao.updateSQL("DELETE FROM KHXX WHERE KHMC = @KHMC", customer);
            dao.updateSQL("INSERT INTO KHXX (KHMC, KHSH, DZDH, YHZH) VALUES (@KHMC, @KHSH, @DZDH, @YHZH)", customer);
            return new object[] { "1" };
        }
    }

    public sealed class FindCustomers : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            Dictionary<string, object> query = new Dictionary<string, object>
            {
                { "TEXT", "%" + Convert.ToString(param[0]).Trim() + "%" },
                { "COUNT", param.Length > 1 ? Convert.ToInt32(param[1]) : 20 }
            };
            DataTable found = CustomerLibrary.Open().querySQLDataTable(
                "SELECT KHMC, KHSH, DZDH, YHZH FROM KHXX WHERE KHMC LIKE @TEXT OR KHSH LIKE @TEXT ORDER BY KHMC LIMIT @COUNT", query);
            return new object[] { found };
        }
    }
}
