/*
 * The delivery addresses of online applications in the table WebApplyAddressConfigTable of the
 * host's SQLite database (schema lib/Fplygl/Fplygl.sql beside the program, run when the store is
 * made). An address is found by all its fields; isDefault marks the confirmed one, which
 * GetAddress gives first.
 */
namespace WebApplyAddressStorage
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using Alritec.Framework.Dao;
    using Alritec.Fwkp.Fplygl.GeneralStructure;

    internal class WebApplyAddressStore : IWebApplyAddressStore
    {
        private const string Match = "receiverName = @receiverName AND postcode = @postcode AND address = @address AND landline = @landline AND cellphone = @cellphone AND memo = @memo";

        private readonly IBaseDAO dao = BaseDAOFactory.GetBaseDAOSQLite();

        public WebApplyAddressStore()
        {
            dao.updateSQL(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib", "Fplygl", "Fplygl.sql")), null);
        }

        public bool SetConfirmed(WebApplyAddressInfo address, bool confirmed)
        {
            if (confirmed)
            {
                dao.updateSQL("UPDATE WebApplyAddressConfigTable SET isDefault = 0", null);
            }
            Dictionary<string, object> param = Fields(address);
            param["isDefault"] = confirmed ? 1 : 0;
            if (dao.updateSQL("UPDATE WebApplyAddressConfigTable SET isDefault = @isDefault WHERE " + Match, param) > 0)
            {
                return true;
            }
            return 1 == dao.updateSQL("INSERT INTO WebApplyAddressConfigTable (receiverName, postcode, address, landline, cellphone, memo, isSyn, isDefault) "
                + "VALUES (@receiverName, @postcode, @address, @landline, @cellphone, @memo, @isSyn, @isDefault)", param);
        }

        public bool Add(WebApplyAddressInfo address)
        {
            Dictionary<string, object> param = Fields(address);
            return 1 == dao.updateSQL("INSERT INTO WebApplyAddressConfigTable (receiverName, postcode, address, landline, cellphone, memo, isSyn) "
                + "VALUES (@receiverName, @postcode, @address, @landline, @cellphone, @memo, @isSyn)", param);
        }

        public bool Update(WebApplyAddressInfo oldAddress, WebApplyAddressInfo newAddress)
        {
            Dictionary<string, object> param = Fields(oldAddress);
            foreach (KeyValuePair<string, object> field in Fields(newAddress))
            {
                param["new" + field.Key] = field.Value;
            }
            return dao.updateSQL("UPDATE WebApplyAddressConfigTable SET receiverName = @newreceiverName, postcode = @newpostcode, address = @newaddress, "
                + "landline = @newlandline, cellphone = @newcellphone, memo = @newmemo, isSyn = @newisSyn WHERE " + Match, param) > 0;
        }

        public bool Remove(WebApplyAddressInfo address)
        {
            return dao.updateSQL("DELETE FROM WebApplyAddressConfigTable WHERE " + Match, Fields(address)) > 0;
        }

        public WebApplyAddressInfo GetAddress()
        {
            List<WebApplyAddressInfo> addresses;
            List<bool> sels;
            GetAllAddresses(out addresses, out sels);
            int confirmed = sels.IndexOf(true);
            return addresses.Count == 0 ? null : addresses[confirmed < 0 ? 0 : confirmed];
        }

        public void GetAllAddresses(out List<WebApplyAddressInfo> addresses, out List<bool> sels)
        {
            addresses = new List<WebApplyAddressInfo>();
            sels = new List<bool>();
            foreach (DataRow row in dao.querySQLDataTable("SELECT * FROM WebApplyAddressConfigTable ORDER BY Id", null).Rows)
            {
                addresses.Add(new WebApplyAddressInfo
                {
                    receiverName = row["receiverName"].ToString(),
                    postcode = row["postcode"].ToString(),
                    address = row["address"].ToString(),
                    landline = row["landline"].ToString(),
                    cellphone = row["cellphone"].ToString(),
                    memo = row["memo"].ToString(),
                    isSyn = Convert.ToInt32(row["isSyn"]) == 1
                });
                sels.Add(Convert.ToInt32(row["isDefault"]) == 1);
            }
        }

        public void Reset()
        {
            dao.updateSQL("DELETE FROM WebApplyAddressConfigTable", null);
        }

        public int GetAddressCount()
        {
            return (int)dao.queryValueSQL<long>("SELECT COUNT(*) FROM WebApplyAddressConfigTable", null);
        }

        private static Dictionary<string, object> Fields(WebApplyAddressInfo address)
        {
            return new Dictionary<string, object>
            {
                { "receiverName", address.receiverName ?? string.Empty },
                { "postcode", address.postcode ?? string.Empty },
                { "address", address.address ?? string.Empty },
                { "landline", address.landline ?? string.Empty },
                { "cellphone", address.cellphone ?? string.Empty },
                { "memo", address.memo ?? string.Empty },
                { "isSyn", address.isSyn ? 1 : 0 }
            };
        }
    }
}
