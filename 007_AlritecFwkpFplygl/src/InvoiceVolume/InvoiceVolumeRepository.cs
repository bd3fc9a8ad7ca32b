/*
 * Stores one text format per invoice volume in a local SQLite table and reads it back. Each write,
 * update or delete builds a named parameter set in one shared dictionary and runs a single
 * statement. It reports success only when exactly one row changed. Reads turn each row into a
 * volume object paired with its format string. Rows are keyed by type code together with the last
 * number computed from the volume.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using InvoiceVolume.Utilities;
using InvoiceVolumeFormatting;
using Resources;
using log4net;

namespace InvoiceVolume
{
    internal class InvoiceVolumeRepository : IVolumeFormatStore
    {
        private IBaseDAO baseDao;
        /// <summary>
        /// Shared by every call and cleared at the start of each one, so parameters never carry
        /// over between statements.
        /// </summary>
        private Dictionary<string, object> parameters;
        private ILog logger;

        public InvoiceVolumeRepository()
        {
            baseDao = BaseDAOFactory.GetBaseDAOSQLite();
            parameters = new Dictionary<string, object>();
            logger = LogUtil.GetLogger<InvoiceVolumeRepository>();
        }

        public bool SetVolumeFormat(InvVolumeApp volume, string format)
        {
            parameters.Clear();
            parameters.Add(StringTable.GetString(512), volume.TypeCode);
            parameters.Add(StringTable.GetString(524), InvoiceHelper.GetRemainingCount(volume));
            parameters.Add(StringTable.GetString(536), InvoiceHelper.GetLastNumber(volume));
            parameters.Add(StringTable.GetString(548), volume.BuyNumber);
            parameters.Add(StringTable.GetString(390), volume.HeadCode);
            parameters.Add(StringTable.GetString(2926), volume.Number);
            // This column is always written as zero.
            parameters.Add(StringTable.GetString(2898), 0);
            parameters.Add(StringTable.GetString(560), volume.BuyDate);
            parameters.Add(StringTable.GetString(596), format);
            int affected = baseDao.updateSQL(StringTable.GetString(13852), parameters);
            // A statement that touches no rows, or more than one, counts as a failure.
            return affected == 1;
        }

        public bool SetVolumeFormats(Dictionary<InvVolumeApp, string> volumeFormat)
        {
            // Failures do not stop the loop. With an empty dictionary, 0 == 0 makes the method
            // return true.
            int succeeded = 0;
            foreach (InvVolumeApp volume in volumeFormat.Keys)
            {
                if (SetVolumeFormat(volume, volumeFormat[volume]))
                {
                    succeeded++;
                }
            }
            return succeeded == volumeFormat.Count;
        }

        public bool UpdateVolumeFormat(InvVolumeApp volume, string format)
        {
            parameters.Clear();
            // An update matches on type code and last number only, so the volume's other fields do
            // not select the row.
            parameters.Add(StringTable.GetString(512), volume.TypeCode);
            parameters.Add(StringTable.GetString(536), InvoiceHelper.GetLastNumber(volume));
            parameters.Add(StringTable.GetString(596), format);
            int affected = baseDao.updateSQL(StringTable.GetString(13932), parameters);
            return affected == 1;
        }

        public bool UpdateVolumeFormats(Dictionary<InvVolumeApp, string> volumeFormat)
        {
            // Same rule as SetVolumeFormats: every volume must update exactly one row.
            int succeeded = 0;
            foreach (InvVolumeApp volume in volumeFormat.Keys)
            {
                if (UpdateVolumeFormat(volume, volumeFormat[volume]))
                {
                    succeeded++;
                }
            }
            return succeeded == volumeFormat.Count;
        }

        public bool DeleteVolumeFormat(InvVolumeApp volume)
        {
            parameters.Clear();
            // The delete uses the same key as the update, so a volume whose computed last number
            // differs from the stored one deletes nothing and returns false.
            parameters.Add(StringTable.GetString(512), volume.TypeCode);
            parameters.Add(StringTable.GetString(536), InvoiceHelper.GetLastNumber(volume));
            int affected = baseDao.updateSQL(StringTable.GetString(14012), parameters);
            return affected == 1;
        }

        public Dictionary<InvVolumeApp, string> GetVolumeFormats()
        {
            Dictionary<InvVolumeApp, string> result = new Dictionary<InvVolumeApp, string>();
            // The query takes no parameters and returns every stored format.
            DataTable table = baseDao.querySQLDataTable(StringTable.GetString(14092), null);
            if (table != null && table.Rows.Count > 0)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    InvVolumeApp volume = ReadVolume(row);
                    string format = row[StringTable.GetString(596)].ToString();
                    // Dictionary.Add throws if two rows yield equal keys.
                    result.Add(volume, format);
                }
            }
            return result;
        }

        /// <summary>
        /// The two lists stay aligned by index, so formats[i] belongs to volumes[i].
        /// </summary>
        public void GetVolumeFormats(out List<InvVolumeApp> volumes, out List<string> formats)
        {
            List<InvVolumeApp> volumeList = new List<InvVolumeApp>();
            List<string> formatList = new List<string>();
            DataTable table = baseDao.querySQLDataTable(StringTable.GetString(14092), null);
            if (table != null && table.Rows.Count > 0)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    InvVolumeApp volume = ReadVolume(row);
                    string format = row[StringTable.GetString(596)].ToString();
                    volumeList.Add(volume);
                    formatList.Add(format);
                }
            }
            volumes = volumeList;
            formats = formatList;
        }

        public string GetVolumeFormat(InvVolumeApp volume)
        {
            parameters.Clear();
            parameters.Add(StringTable.GetString(512), volume.TypeCode);
            parameters.Add(StringTable.GetString(536), InvoiceHelper.GetLastNumber(volume));
            DataTable table = baseDao.querySQLDataTable(StringTable.GetString(14168), parameters);
            // An empty string is returned when no row matches or the table is null.
            string format = string.Empty;
            if (table != null && table.Rows.Count > 0)
            {
                // Only the first matching row is used.
                DataRow row = table.Rows[0];
                format = row[StringTable.GetString(596)].ToString();
            }
            return format;
        }

        /// <summary>
        /// InvType and the format column are not read into the volume.
        /// </summary>
        private static InvVolumeApp ReadVolume(DataRow row)
        {
            InvVolumeApp volume = new InvVolumeApp();
            volume.TypeCode = row[StringTable.GetString(512)].ToString();
            // Convert throws InvalidCastException if one of these columns holds DBNull.
            volume.BuyNumber = Convert.ToInt32(row[StringTable.GetString(548)]);
            volume.HeadCode = Convert.ToUInt32(row[StringTable.GetString(390)]);
            volume.Number = Convert.ToUInt16(row[StringTable.GetString(2926)]);
            volume.BuyDate = Convert.ToDateTime(row[StringTable.GetString(560)]);
            return volume;
        }
    }
}
