/*
 * Trims text and cuts its encoded bytes to a limit, dropping one more byte when the cut would
 * leave half a double-byte character, and caches which codes belong to which template file in a
 * local SQLite database. GetSafeString is static and stands alone. InsertYkdj writes one file/code
 * pair and QueryYkdj reads back every code stored for a file. Both take their SQL and parameter
 * names from the resource string table and open a fresh SQLite DAO on each call. They log errors
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Dao;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Fwkp.Print;
using Alritec.FTaxBase;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Fwkp.Fptk;
using log4net;
using System.Runtime.CompilerServices;
using Alritec.Framework.Plugin.Core.Util;
namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        private ILog log;
        int MaxVersionByteCount;
        int MaxGoodsNameByteCount;
        int MaxGoodsRemarkByteCount;
        public static string DjhHex = null;
        TaxCard taxCard;
        //获取安全的字符串的大小，中文二个字节，避免前后出现空格产生一个中文字符的情况
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSafeString(string text, int length)
        {
            //得去去掉头尾的空格
            text = text.Trim();
            int strByteLen = ToolUtil.GetByteCount(text); //字符串原始总字节数
            Encoding encoding = ToolUtil.GetEncoding();
            int bytesLength = 0;
            byte[] bytes = encoding.GetBytes(text);
            bytesLength = bytes.GetLength(0); //字符串的总字节数            
            if (bytesLength > length)
            {
                byte b = bytes[length - 1];

                // Walks back from the last kept byte over the run of bytes in 161..254. If the run
                // ends at the start of the array, index finishes at -1.
                int index = length - 1;
                // 汉字第一个字节大于161，如果低于，则认为是英文
                while (bytes[index] >= 161 && bytes[index] <= 254)
                {
                    index--;
                    if (index < 0)
                    {
                        break;
                    }
                }
                // An odd run means the last kept byte is a lead byte without its trail byte, so it
                // is dropped. With length 5 and only byte 4 high, index stops at 3 and 5-3=2 is
                // even, so 4 bytes are kept. If bytes 3 and 4 are both high, index stops at 2 and
                // 5-2=3, so all 5 are kept.
                if ((length - index) % 2 == 0)
                {
                    length--;
                }

                string result = encoding.GetString(bytes, 0, length);

                return result;
            }
            else
            {
                // Returns the trimmed text, not the original, even when no cut is needed.
                return text;
            }
        }
        #region 以下为远程控税缓存代码
        /// <summary>
        /// 将文件名和对应的代码写入对应的缓存
        /// </summary>
        /// <param name="file">文件路径</param>
        /// <param name="djh">票种代码</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertYkdj(string file, string djh)
        {
            try
            {
                string sql = ResourceStrings.StringTable.GetString(37584);
                Dictionary<string, object> paras = new Dictionary<string, object>();
                paras.Add(ResourceStrings.StringTable.GetString(37642), file);
                paras.Add(ResourceStrings.StringTable.GetString(37654), djh);
                // A new DAO is fetched on every call, so nothing is held between inserts.
                IBaseDAO baseDAO = Alritec.Framework.Dao.BaseDAOFactory.GetBaseDAOSQLite();
                int result = baseDAO.updateSQL(sql, paras);
                // Reports success only when at least one row is affected. Zero rows, or an
                // exception that is logged, both return false.
                if (result > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ex.Message, ex);
            }
            return false;
        }
        /// <summary>
        /// 查询缓存
        /// </summary>
        /// <param name="files">模板路径</param>
        /// <returns>票种列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> QueryYkdj(string files)
        {
            List<string> djh = new List<string>();
            // A null or empty path returns an empty list without touching the database.
            if (!string.IsNullOrEmpty(files))
            {
                try
                {
                    Dictionary<string, object> paras = new Dictionary<string, object>();
                    paras.Add(ResourceStrings.StringTable.GetString(37664), files);
                    IBaseDAO baseDAO = Alritec.Framework.Dao.BaseDAOFactory.GetBaseDAOSQLite();
                    ArrayList result = baseDAO.querySQL(ResourceStrings.StringTable.GetString(37678), paras);
                    if (result.Count > 0)
                    {
                        string item = null;
                        foreach (Dictionary<string, object> obj in result)
                        {
                            // Each row's code column is stringified in row order. An exception
                            // partway through leaves the codes already collected in the returned
                            // list.
                            item = obj[ResourceStrings.StringTable.GetString(37654)].ToString();
                            djh.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.log.Error(ex.Message, ex);
                }
            }
            return djh;
        }
        #endregion
    }
}
