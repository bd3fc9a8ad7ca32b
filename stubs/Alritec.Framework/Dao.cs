/*
 * Stand-in for the host platform's data access (Alritec.Framework.Dao), written for this project:
 * only the members the joined plug-ins call. GetBaseDAOSQLite opens the local SQLite database
 * Host.db beside the program (created when missing) through System.Data.SQLite; each call runs one
 * command on its own connection. A parameter's name is its key, "@" put before it when it has no
 * prefix. querySQL gives the rows as an ArrayList of Dictionary<string, object> (column name to
 * value), querySQLDataTable as a DataTable. updateSQLTransaction runs several statements, each with its own parameters, in one
 * transaction. The plug-ins create their own tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Alritec.Framework.Dao
{
    public interface IBaseDAO
    {
        /// <summary>Runs the statements; the rows they changed.</summary>
        int updateSQL(string sql, Dictionary<string, object> param);

        /// <summary>The first column of the first row; default(T) when there is none.</summary>
        T queryValueSQL<T>(string sql, Dictionary<string, object> param);

        /// <summary>The rows the query returns, each a Dictionary&lt;string, object&gt; from column name to value.</summary>
        ArrayList querySQL(string sql, Dictionary<string, object> param);

        /// <summary>The rows the query returns.</summary>
        DataTable querySQLDataTable(string sql, Dictionary<string, object> param);

        /// <summary>Runs the statements in one transaction, each with the parameters of the same index; the rows they changed.</summary>
        int updateSQLTransaction(string[] sqls, List<Dictionary<string, object>> param);
    }

    public static class BaseDAOFactory
    {
        public static IBaseDAO GetBaseDAOSQLite()
        {
            return new SQLiteDAO(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.db"));
        }
    }

    class SQLiteDAO : IBaseDAO
    {
        readonly string file;

        public SQLiteDAO(string file)
        {
            this.file = file;
        }

        public int updateSQL(string sql, Dictionary<string, object> param)
        {
            return Run(sql, param, command => command.ExecuteNonQuery());
        }

        public T queryValueSQL<T>(string sql, Dictionary<string, object> param)
        {
            object value = Run(sql, param, command => command.ExecuteScalar());
            return value == null || value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }

        public ArrayList querySQL(string sql, Dictionary<string, object> param)
        {
            ArrayList rows = new ArrayList();
            foreach (DataRow row in querySQLDataTable(sql, param).Rows)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                foreach (DataColumn column in row.Table.Columns)
                {
                    item[column.ColumnName] = row[column];
                }
                rows.Add(item);
            }
            return rows;
        }

        public DataTable querySQLDataTable(string sql, Dictionary<string, object> param)
        {
            return Run(sql, param, command =>
            {
                DataTable table = new DataTable();
                using (IDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            });
        }

        public int updateSQLTransaction(string[] sqls, List<Dictionary<string, object>> param)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    int changed = 0;
                    for (int i = 0; i < sqls.Length; i++)
                    {
                        using (SQLiteCommand command = Command(connection, sqls[i], param != null && i < param.Count ? param[i] : null))
                        {
                            changed += command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    return changed;
                }
            }
        }

        T Run<T>(string sql, Dictionary<string, object> param, Func<SQLiteCommand, T> run)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (SQLiteCommand command = Command(connection, sql, param))
                {
                    return run(command);
                }
            }
        }

        static SQLiteCommand Command(SQLiteConnection connection, string sql, Dictionary<string, object> param)
        {
            SQLiteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (KeyValuePair<string, object> item in param ?? new Dictionary<string, object>())
            {
                command.Parameters.AddWithValue("@:$".IndexOf(item.Key[0]) < 0 ? "@" + item.Key : item.Key, item.Value ?? DBNull.Value);
            }
            return command;
        }
    }
}
