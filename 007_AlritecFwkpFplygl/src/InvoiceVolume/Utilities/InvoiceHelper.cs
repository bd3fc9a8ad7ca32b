/*
 * Supports buying and distributing invoice volumes. It converts between numeric invoice type
 * codes, type strings and labels from the resource string table, and reads region names from the
 * local SQLite database into a dictionary that GetRegionPrefix combines with an application's type
 * code. Other methods compute number ranges and amount limits from volume and authorization
 * records, build a keyed print-template table, and read the shared tax-card instance for clock,
 * lock and version checks. CheckKeyFile is the only method that writes shared state, the static
 * selected server type. Most methods catch exceptions, log them, pass them to ExceptionHandler and
 * return a null, empty or zero-filled fallback instead of throwing.
 */
namespace InvoiceVolume.Utilities
{
    using Alritec.Framework.Dao;
    using Alritec.Framework.Plugin.Core;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.Fwkp.Fplygl.Common;
    using Alritec.FTaxBase;
    using log4net;
    using Invoices;
    using TaxCardAccess;
    using TaxCardAccess2;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    /// <summary>
    /// All members are static, so every caller shares the one logger, certificate path and selected
    /// server type.
    /// </summary>
    internal partial class InvoiceHelper
    {
        /// <summary>
        /// 获取日志组建
        /// </summary>
        private static ILog logger = LogUtil.GetLogger<InvoiceHelper>();

        /// <summary>
        /// 获取证书发行总局路径--用于更改文件
        /// </summary>
        private static string certificatePath = Path.Combine(PropertyUtil.GetValue(Resources.StringTable.hNs1b1ABIH(0x584)), Resources.StringTable.hNs1b1ABIH(0x1d5e));

        /// <summary>
        /// 获取服务器类型--存储用户选择的服务器类型
        /// </summary>
        private static string selectedServerType = string.Empty;

        /// <summary>
        /// 读取地区编号-地区名称 对应表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, object> QuerySettings()
        {
            // Both catch blocks log and report the error the same way; they differ only in
            // catching the framework's BaseException first and every other exception second.
            try
            {
                IBaseDAO baseDAO = BaseDAOFactory.GetBaseDAOSQLite();
                // The dictionary serves twice: first as the empty parameter set for querySQL, then
                // as the result map that is returned, holding region code to region name.
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Clear();
                string text = Resources.StringTable.hNs1b1ABIH(0x1ac4);
                ArrayList queryResult = baseDAO.querySQL(text, param);
                string regionCode = string.Empty;
                // Each row is a dictionary keyed by column name; code and name are both trimmed so
                // that lookups in GetRegionPrefix match keys cut from a type code.
                foreach (Dictionary<string, object> drInfo in queryResult)
                {
                    regionCode = drInfo[Resources.StringTable.hNs1b1ABIH(0x1b0a)].ToString().Trim();
                    string regionName = drInfo[Resources.StringTable.hNs1b1ABIH(0xb66)].ToString().Trim();

                    // When a region code appears more than once, the first row's name is kept and
                    // later duplicates are ignored, which also keeps Add from throwing.
                    if (!param.ContainsKey(regionCode))
                    {
                        param.Add(regionCode, regionName);
                    }
                }

                // An empty query result gives an empty, non-null dictionary; null is returned only
                // after a caught exception, so callers have to handle both.
                return param;
            }
            catch (BaseException ex)
            {
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return null;
            }
            catch (System.Exception ex)
            {
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取发票行业代码(不足4位后补0)+发票类型 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRegionPrefix(InvVolumeApp invVolumeApp, Dictionary<string, object> regionDict)
        {
            // The result is the region name followed by the type string, or only the type string
            // when the region code is not found.
            try
            {
                // Codes in this list keep all four characters; any other code is cut to its first
                // two characters and padded with zeros, so several sub-region codes share one
                // region entry.
                List<string> lstEMB = new List<string>
                {
                    Resources.StringTable.hNs1b1ABIH(0x1b12),
                    Resources.StringTable.hNs1b1ABIH(0x1b1e),
                    Resources.StringTable.hNs1b1ABIH(0x1b2a),
                    Resources.StringTable.hNs1b1ABIH(0x1b36),
                    Resources.StringTable.hNs1b1ABIH(0x1b42)
                };

                // The type string comes from GetInvTypeName, so an unknown InvType byte appends
                // that method's default entry.
                string fpType = GetInvTypeName(invVolumeApp.InvType);
                string typeCode = invVolumeApp.TypeCode;

                string xyCode = string.Empty;
                string fpCode = string.Empty;

                // Example: a 10-character code "1100153130" gives characters 0 to 3, "1100"; a
                // 12-character code "011001500104" skips its first character and gives characters
                // 1 to 4, "1100". With any other length xyCode stays empty, the Substring in the
                // padding step throws, and the catch below returns an empty string.
                if (10 == typeCode.Length)
                {
                    xyCode = typeCode.Substring(0, 4);
                }
                else if (12 == typeCode.Length)
                {
                    xyCode = typeCode.Substring(1, 4);
                }

                // 行业代码只有前两位
                if (-1 == lstEMB.IndexOf(xyCode))
                {
                    // Example: "3702", if not in the list, becomes "37" padded to "3700".
                    xyCode = xyCode.Substring(0, 2).PadRight(4, '0');
                }

                // 查询地区对应名称
                if (null != regionDict)
                {
                    if (regionDict.Count > 0)
                    {
                        fpCode = regionDict.ContainsKey(xyCode) ? regionDict[xyCode].ToString().Trim() : string.Empty;
                        fpCode += fpType;
                    }
                }

                return fpCode;
            }
            catch (BaseException ex)
            {
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return string.Empty;
            }
            catch (System.Exception ex)
            {
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 专用发票或普通发票判断
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNormalInvType(int lx)
        {
            // Only codes 0 and 2 return true; every other code, including 11, 12, 41 and 51,
            // returns false.
            if ((lx == 0) || (lx == 2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断是否为兼营版所支持的普通发票
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLockableInvType(int invType)
        {
            // These four codes are the ones IsLockTimeReached checks for per-type lock flags; 0
            // and 2 are not among them, and their lock is read from the card-wide flag there
            // instead.
            if ((invType == 11) || (invType == 12) || (invType == 51) || (invType == 41))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取发票类型编码
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetInvTypeName(byte invType)
        {
            string sfpzldm = string.Empty;
            // The six cases use the same string-table entries that ParseInvTypeCode compares
            // against, so for these codes the two methods undo each other; any other byte maps to
            // a separate default entry, which ParseInvTypeCode turns into 255.
            switch (invType)
            {
                case 0:
                    {
                        sfpzldm = Resources.StringTable.hNs1b1ABIH(0xbe6);
                        break;
                    }

                case 2:
                    {
                        sfpzldm = Resources.StringTable.hNs1b1ABIH(0xbf8);
                        break;
                    }

                case 11:
                    {
                        sfpzldm = Resources.StringTable.hNs1b1ABIH(0xc20);
                        break;
                    }

                case 12:
                    {
                        sfpzldm = Resources.StringTable.hNs1b1ABIH(0xc0a);
                        break;
                    }

                case 51:
                    {
                        sfpzldm = Resources.StringTable.hNs1b1ABIH(0x1aa);
                        break;
                    }

                case 41:
                    {
                        sfpzldm = Resources.StringTable.hNs1b1ABIH(0xc3c);
                        break;
                    }

                default:
                    {
                        sfpzldm = Resources.StringTable.hNs1b1ABIH(0x1b4e);
                        break;
                    }
            }

            return sfpzldm;
        }

        /// <summary>
        /// 将字符串转换为发票种类编码（PZ0X)类型
        /// </summary>
        /// <returns>发票类型枚举</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte ParseInvTypeCode(string invType)
        {
            // 255 is the result for null or any unmatched string, which keeps an unknown type
            // apart from code 0.
            byte invoiceType = 255;

            string tmp;
            // The comparison uses string ==, which is ordinal and case-sensitive, and the input is
            // not trimmed, so a trailing space makes a match fail.
            if ((tmp = invType) != null)
            {
                if (tmp == Resources.StringTable.hNs1b1ABIH(0xbe6))
                {
                    invoiceType = 0;
                }
                else if (tmp == Resources.StringTable.hNs1b1ABIH(0xbf8))
                {
                    invoiceType = 2;
                }
                else if (tmp == Resources.StringTable.hNs1b1ABIH(0xc20))
                {
                    invoiceType = 11;
                }
                else if (tmp == Resources.StringTable.hNs1b1ABIH(0xc0a))
                {
                    invoiceType = 12;
                }
                else if (tmp == Resources.StringTable.hNs1b1ABIH(0x1aa))
                {
                    invoiceType = 51;
                }
                else if (tmp == Resources.StringTable.hNs1b1ABIH(0xc3c))
                {
                    invoiceType = 41;
                }
            }

            return invoiceType;
        }

        /// <summary>
        /// 将字符串转化为发票类型
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetInvTypeKey(string m_strInvType)
        {
            // The six pairs here are those of GetInvTypeLabel read in reverse, so a label produced
            // there maps back to its type string.
            string tmp;
            if ((tmp = m_strInvType) != null)
            {
                if (tmp == Resources.StringTable.hNs1b1ABIH(0x11a6))
                {
                    return Resources.StringTable.hNs1b1ABIH(0xbe6);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0x11ac))
                {
                    return Resources.StringTable.hNs1b1ABIH(0xbf8);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0x11bc))
                {
                    return Resources.StringTable.hNs1b1ABIH(0xc0a);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0x11b2))
                {
                    return Resources.StringTable.hNs1b1ABIH(0xc20);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0x11c6))
                {
                    return Resources.StringTable.hNs1b1ABIH(0xc3c);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0xf20))
                {
                    return Resources.StringTable.hNs1b1ABIH(0x1aa);
                }
            }

            // Null or unknown input returns the same default entry that GetInvTypeName uses for
            // unknown bytes, not an empty string.
            return Resources.StringTable.hNs1b1ABIH(0x1b4e);
        }

        /// <summary>
        /// 将发票类型字符串[专票...电子]转换为查上/下号区数据使用的类型
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetInvTypeLabel(string strInvType)
        {
            string tmp;
            if ((tmp = strInvType) != null)
            {
                if (tmp == Resources.StringTable.hNs1b1ABIH(0xbe6))
                {
                    return Resources.StringTable.hNs1b1ABIH(0x11a6);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0xbf8))
                {
                    return Resources.StringTable.hNs1b1ABIH(0x11ac);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0xc0a))
                {
                    return Resources.StringTable.hNs1b1ABIH(0x11bc);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0xc20))
                {
                    return Resources.StringTable.hNs1b1ABIH(0x11b2);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0xc3c))
                {
                    return Resources.StringTable.hNs1b1ABIH(0x11c6);
                }

                if (tmp == Resources.StringTable.hNs1b1ABIH(0x1aa))
                {
                    return Resources.StringTable.hNs1b1ABIH(0xf20);
                }
            }

            // This fallback is a different string-table entry from the one GetInvTypeKey returns,
            // so passing an unknown value back and forth does not return the starting value.
            return Resources.StringTable.hNs1b1ABIH(0x1b5e);
        }

        /// <summary>
        /// 根据发票类型获取金额限制
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetAmountLimit(InvSQInfo invSQInfo, string fpType)
        {
            // Zero is returned when no authorization entry pairs with the requested type string,
            // so callers cannot tell a missing entry from a limit of zero.
            double amountLimit = 0;
            // The loop stops at the first entry whose enum type pairs with the given string.
            // Unlike most methods here, this one has no catch, so a null invSQInfo or list reaches
            // the caller as an exception.
            foreach (PZSQType pzSQType in invSQInfo.PZSQType)
            {
                // 专票
                if ((pzSQType.invType.Equals(InvoiceType.Special)) && (fpType.Equals(Resources.StringTable.hNs1b1ABIH(0xbe6))))
                {
                    amountLimit = pzSQType.InvAmountLimit;
                    break;
                }
                else if ((pzSQType.invType.Equals(InvoiceType.Common)) && (fpType.Equals(Resources.StringTable.hNs1b1ABIH(0xbf8))))
                {
                    amountLimit = pzSQType.InvAmountLimit;
                    break;
                }
                else if ((pzSQType.invType.Equals(InvoiceType.vehiclesales)) && (fpType.Equals(Resources.StringTable.hNs1b1ABIH(0xc0a))))
                {
                    amountLimit = pzSQType.InvAmountLimit;
                    break;
                }
                else if ((pzSQType.invType.Equals(InvoiceType.transportation)) && (fpType.Equals(Resources.StringTable.hNs1b1ABIH(0xc20))))
                {
                    amountLimit = pzSQType.InvAmountLimit;
                    break;
                }
                else if ((pzSQType.invType.Equals(InvoiceType.Electronic)) && (fpType.Equals(Resources.StringTable.hNs1b1ABIH(0x1aa))))
                {
                    amountLimit = pzSQType.InvAmountLimit;
                    break;
                }
                else if ((pzSQType.invType.Equals(InvoiceType.volticket)) && (fpType.Equals(Resources.StringTable.hNs1b1ABIH(0xc3c))))
                {
                    amountLimit = pzSQType.InvAmountLimit;
                    break;
                }
            }

            return amountLimit;
        }

        /// <summary>
        /// 格式化发票最高开票份数，不足8位前面补0
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatCodeNumber(uint sZgfpfs)
        {
            try
            {
                // The format pattern comes from the string table; the value check below decides
                // only which number is formatted.
                string fpKpfsFormat = Resources.StringTable.hNs1b1ABIH(0x1b68);
                // Values above 99999999, the largest eight-digit number, are formatted as 0
                // instead; for example 123456789 is formatted as 0 and 1500 is formatted
                // unchanged.
                if ((sZgfpfs > 99999999) || (sZgfpfs < 0))
                {
                    sZgfpfs = 0;
                }

                return string.Format(fpKpfsFormat, sZgfpfs);
            }
            catch (BaseException ex)
            {
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                // On failure the method returns a string of eight '0' characters, never null.
                return new string('0', 8);
            }
            catch (System.Exception ex)
            {
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return new string('0', 8);
            }
        }

        /// <summary>
        /// 获取发票购进的张份数量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetRemainingCount(InvVolumeApp invVolumeApp)
        {
            // The sum is taken in ulong and then cast to int. Example: HeadCode 1000, Number 50
            // and BuyNumber 1020 give 1000 + 50 − 1020 = 30.
            return (int)((ulong)invVolumeApp.HeadCode + (ulong)invVolumeApp.Number - (ulong)invVolumeApp.BuyNumber);
        }

        /// <summary>
        /// 结束号 = 起始号 + 发票张数 - 1
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetLastNumber(InvVolumeApp invVolumeApp)
        {
            // Example: HeadCode 1000 and Number 50 give 1000 + 50 − 1 = 1049, the last number of a
            // 50-invoice range that starts at 1000.
            return (int)invVolumeApp.HeadCode + invVolumeApp.Number - 1;
        }

        /// <summary>
        /// 根据发票格装格式的表 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable BuildPrintTemplateTable(out string displayColumnName, out string valueColumnName)
        {
            // Both column names come from the string table and are handed back through the out
            // parameters, so a caller can bind display and value members without repeating the
            // lookups.
            string displayColumn = Resources.StringTable.hNs1b1ABIH(0x118e);
            string valueColumn = Resources.StringTable.hNs1b1ABIH(0x1198);
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(displayColumn);
            dataTable.Columns.Add(valueColumn);
            // The value column is the primary key, which lets Rows.Find below look a row up by
            // value; adding a row whose value already exists would throw ConstraintException.
            DataColumn[] PrimaryKey = new DataColumn[]
            {
                dataTable.Columns[Resources.StringTable.hNs1b1ABIH(0x1198)]
            };
            dataTable.PrimaryKey = PrimaryKey;

            displayColumnName = displayColumn;
            valueColumnName = valueColumn;
            DataRow dr = dataTable.NewRow();
            // Eleven fixed rows are added first, each pairing a display text with a template
            // value, and they keep this order in the table.
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1b84);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x28a);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1ba0);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x2a8);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1bbc);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x2c6);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1bd8);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x2e4);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1bf4);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x302);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1c10);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x320);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1c2c);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x33e);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1c50);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x35a);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1c74);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x376);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1c9a);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x394);
            dataTable.Rows.Add(dr);

            dr = dataTable.NewRow();
            dr[displayColumn] = Resources.StringTable.hNs1b1ABIH(0x1cbe);
            dr[valueColumn] = Resources.StringTable.hNs1b1ABIH(0x3b0);
            dataTable.Rows.Add(dr);

            // jsp模版
            Dictionary<string, int> jspHashtable = ToolUtil.GetJsPrintTemplate();
            if (jspHashtable.Count > 0)
            {
                DataRow tmpDr;
                foreach (string jsptemp in jspHashtable.Keys)
                {
                    // A template whose name already equals a fixed row's value is skipped, so the
                    // key is never duplicated; any other name becomes both the display text and
                    // the value of a new row.
                    tmpDr = dataTable.Rows.Find(jsptemp);
                    if (tmpDr == null)
                    {
                        dr = dataTable.NewRow();
                        dr[displayColumn] = jsptemp;
                        dr[valueColumn] = jsptemp;
                        dataTable.Rows.Add(dr);
                    }
                }
            }

            // The table always holds at least the eleven fixed rows, and any extra template rows
            // follow them.
            return dataTable;
        }

        /// <summary>
        ///  查询指定当前月的可以退回的月份
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCardMonthRange(out DateTime startDate, out DateTime endDate)
        {
            //获取税控时间
            int month = ShareVariables.staticTaxCardInstance.GetCardClock().Month;
            // The range covers the whole current tax-card month: startDate is its first day and
            // endDate its last day at midnight; for example, February ends on day 29 in a leap
            // year and on day 28 otherwise.
            int nowYear = ShareVariables.staticTaxCardInstance.GetCardClock().Year;

            // 如果低于1753年(.NET框架支持的最小日期)将赋值为今年
            if (nowYear < 1753)
            {
                // Only the year is replaced; the month still comes from the card clock, so a card
                // clock reading March of year 1 gives March of the current system year.
                nowYear = System.DateTime.Now.Year;
            }

            // 获得月的天数
            int startMonthLastDay = System.DateTime.DaysInMonth(nowYear, month);

            // 开始月的时间为-->当前税控月(取月初)
            startDate = new System.DateTime(nowYear, month, 1);

            // 如果低于1753年(.NET框架支持的最小日期)将赋值为今年
            int nowYear2 = ShareVariables.staticTaxCardInstance.GetCardClock().Year;
            if (nowYear2 < 1753)
            {
                nowYear2 = System.DateTime.Now.Year;
            }

            // 获取当前时间月的天数
            int endMonthLastDay = System.DateTime.DaysInMonth(nowYear2, month);

            // 退票的结束的时间为-->查询月的最后一天
            endDate = new System.DateTime(nowYear, month, endMonthLastDay);
        }

        /// <summary>
        /// 获取指定类型的发票购领信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<InvVolumeApp> FilterByInvType(List<InvVolumeApp> oriList, int fpType)
        {
            // Returns a new list holding the same InvVolumeApp objects in their original order; no
            // match gives an empty list, and the input list is not changed.
            List<InvVolumeApp> newList = new List<InvVolumeApp>();
            foreach (InvVolumeApp invVolumeApp in oriList)
            {
                // InvType is compared as a number with the int argument; for example, fpType 11
                // keeps only entries whose InvType is 11.
                if(invVolumeApp.InvType == fpType)
                {
                    newList.Add(invVolumeApp);
                }
            }

            return newList;
        }

        /// <summary>
        /// 判断金税盘中是否含有特殊发票(收购发票)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasUnsupportedInvType()
        {
            // The authorization list is read through TaxCardProvider.GetTaxCard() rather than
            // ShareVariables.staticTaxCardInstance, which the other tax-card checks use.
            List<PZSQType> pzsqTypes = TaxCardProvider.GetTaxCard().SQInfo.PZSQType;
            int invType;
            foreach (PZSQType type in pzsqTypes)
            {
                // The enum value is converted to its underlying number; any value in 35–40, 47–55
                // or 61–65 inclusive, such as 50, makes the method return true at once, while 41
                // or 56 do not.
                invType = Convert.ToInt32(type.invType);
                if (((35 <= invType && invType <= 40) || (47 <= invType && invType <= 55) || (61 <= invType && invType <= 65)))
                {
                    return true;
                }
            }

            // An empty authorization list, or one with no value in those ranges, returns false.
            return false;
        }

        /// <summary>
        /// 将字符串转换为整数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ParseIntSafe(string str)
        {
            int outValue = 0;
            try
            {
                // TryParse sets outValue to 0 when the text is not a whole number, so "abc" and ""
                // both give 0, while " 42 " gives 42 after trimming.
                int.TryParse(str.Trim(), out outValue);
            }
            catch (BaseException ex)
            {
                // A null string throws in Trim and lands here or in the next catch, so it also
                // yields 0 after the error is logged and reported.
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return outValue;
            }
            catch (System.Exception ex)
            {
                InvoiceHelper.logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return outValue;
            }

            return outValue;
        }

        /// <summary>
        /// 查看证书发行总局文件是否存在用于更改发送方式
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckKeyFile(string serverType)
        {
            // When the file under the certificate directory exists, the stored server type is
            // reread from configuration with no prompt.
            if (File.Exists(certificatePath + Resources.StringTable.hNs1b1ABIH(0x1ce2)))
            {
                selectedServerType = WebAddressHelper.ReadConfigValue();
            }
            else
            {
                // Otherwise a message is shown first, and the result of QueryAdminType decides
                // whether configuration is read as in the found case.
                MessageManager.ShowMsgBox(Resources.StringTable.hNs1b1ABIH(0x1d02));

                bool dialogResult = WebAddressHelper.QueryAdminType();
                if (dialogResult)
                {
                    selectedServerType = WebAddressHelper.ReadConfigValue();
                }
                else
                {
                    // On a false result selectedServerType keeps its previous value, and
                    // serverType is passed only as the argument of this message.
                    MessageManager.ShowMsgBox(Resources.StringTable.hNs1b1ABIH(0x1d1a), new string[] { serverType });
                    return false;
                }
            }

            // True means selectedServerType has just been set from
            // WebAddressHelper.ReadConfigValue on one of the two paths.
            return true;
        }

        /// <summary>
        /// 根据税控版本信息判断是否允许分发
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckTaxClockAllowed(string fpQx, string fpzdbsh)
        {
            // Neither version call nor the Substring steps are guarded by a catch, so a driver
            // version shorter than 16 characters throws ArgumentOutOfRangeException to the caller.
            string driverVersion = TaxCardHelper.GetInstance().GetDriverVersion();
            string softVersion = TaxCardHelper.GetInstance().GetSoftVersion();

            //取得分发下号区的最小比较基数
            string fpzdbsh0 = driverVersion.Substring(7, 2) + driverVersion.Substring(10, 6);

            // The soft version picks which threshold applies: when it equals the string-table
            // value fpQx is used, otherwise fpzdbsh.
            if (softVersion.Equals(Resources.StringTable.hNs1b1ABIH(0x1d32)))
            {
                // The eight-character base joins characters 7–8 and 10–15 of the driver version;
                // for example "12" and "345678" give "12345678". CompareTo compares strings, which
                // orders equal-length digit strings as their numbers, so "12345678" against
                // "12345700" is smaller and distribution is refused.
                if (fpzdbsh0.CompareTo(fpQx) < 0)
                {
                    return false;
                }
            }
            else
            {
                if (fpzdbsh0.CompareTo(fpzdbsh) < 0)
                {
                    return false;
                }
            }

            // A base equal to or greater than the chosen threshold allows distribution.
            return true;
        }

        /// <summary>
        /// 税盘锁死和专普票分发锁死情况
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLockTimeReached()
        {
            // The two checks are independent and neither returns early, so true from either block
            // is kept; the method only reads the shared tax-card instance.
            bool backValue = false;
            if (ShareVariables.staticTaxCardInstance.QYLX.ISPTFP || ShareVariables.staticTaxCardInstance.QYLX.ISZYFP)
            {
                // Only the value 1 counts as locked; any other value leaves the result unchanged.
                if (1 == ShareVariables.staticTaxCardInstance.StateInfo.IsLockReached)
                {
                    //当处于锁定状态下直接返回，提醒用户“目前税盘处于锁死状态，不能进行分发”
                    backValue = true;

                }
            }

            if (ShareVariables.staticTaxCardInstance.QYLX.ISHY || ShareVariables.staticTaxCardInstance.QYLX.ISJDC
                || ShareVariables.staticTaxCardInstance.QYLX.ISPTFPDZ || ShareVariables.staticTaxCardInstance.QYLX.ISPTFPJSP)
            {
                // Every type entry is scanned even after a lock is found, and only the codes
                // accepted by IsLockableInvType (11, 12, 41, 51) are considered.
                for (int i = 0; i < ShareVariables.staticTaxCardInstance.StateInfo.InvTypeInfo.Count; i++)
                {
                    if (IsLockableInvType(ShareVariables.staticTaxCardInstance.StateInfo.InvTypeInfo[i].InvType))
                    {
                        if (1 == ShareVariables.staticTaxCardInstance.StateInfo.InvTypeInfo[i].IsLockTime)
                        {
                            // 锁定了该类型发票无法发行
                            backValue = true;
                        }
                    }
                }
            }

            return backValue;
        }

        /// <summary>
        /// 判断一个字节数组的前10个字节是不是全为0xff
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAllBytesFF(byte[] bytes)
        {
            // Only the first ten bytes are read, so later bytes do not matter; an array shorter
            // than ten throws IndexOutOfRangeException, and null throws NullReferenceException.
            for (int i = 0; i < 10; i++)
            {
                if (bytes[i] != 255)
                {
                    return false;
                }
            }

            // True only when all ten bytes equal 255, for example a buffer that starts with ten
            // 0xFF bytes followed by any data.
            return true;
        }
    }
}
