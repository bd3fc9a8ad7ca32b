/*
 * The library's access to invoice data. QueryDataTable runs one query and gives its rows as a
 * DataTable: SQL runs on the platform's database (Host.db); a service request (a <business id="..">
 * document) is sent to the tax bureau's server under its id, and the records of its answer (the
 * elements of its body that hold fields) become the rows, a column per field. OpenDatabase opens the
 * database, as TryInitialize does before a query. ServiceCode names the invoice kinds the services
 * are asked about, by card code.
 */
using System;
using System.Data;
using System.Xml;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core.Https;

namespace MakeElectricalInvoice
{
    internal static class ObjectHelper
    {
        internal static object QueryDataTable(object query)
        {
            string text = (string)query;
            if (!text.StartsWith("<business"))
            {
                return BaseDAOFactory.GetBaseDAOSQLite().querySQLDataTable(text, null);
            }
            XmlDocument request = new XmlDocument();
            request.LoadXml(text);
            string reply = string.Empty;
            int code = HttpsSender.SendMsg(request.DocumentElement.GetAttribute("id"), text, ref reply);
            if (code != 0)
            {
                throw new InvalidOperationException(code + ": " + reply);
            }
            XmlDocument answer = new XmlDocument();
            answer.LoadXml(reply);
            XmlNodeList records = answer.SelectNodes("business/body/*[*]");
            DataTable table = new DataTable();
            foreach (XmlElement record in records)
            {
                foreach (XmlElement field in record.SelectNodes("*"))
                {
                    if (!table.Columns.Contains(field.Name))
                    {
                        table.Columns.Add(field.Name);
                    }
                }
            }
            foreach (XmlElement record in records)
            {
                DataRow row = table.NewRow();
                foreach (XmlElement field in record.SelectNodes("*"))
                {
                    row[field.Name] = field.InnerText;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        internal static void OpenDatabase()
        {
            BaseDAOFactory.GetBaseDAOSQLite().queryValueSQL<int>("SELECT 1", null);
        }
    }

    internal enum ServiceCode
    {
        const_1 = 2
    }
}
