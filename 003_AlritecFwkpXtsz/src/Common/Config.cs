using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Xtsz.Model;
using log4net;

namespace Alritec.Fwkp.Xtsz.Common
{
    /// <summary>
    /// 系统设置的配置：会计账期（设置项 AccountDate，yyyyMM）与电子底账文件（程序目录下 DZDZInfo.xml，
    /// 每个 DZDZInfoModel 属性一个同名元素）
    /// </summary>
    public class Config
    {
        private const string AccountDateKey = "AccountDate";
        private static readonly string DZDZFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DZDZInfo.xml");
        private static readonly ILog log = LogUtil.GetLogger<Config>();

        /// <summary>
        /// 清除不是 yyyyMM 的会计账期，设置窗体打开时再以金税卡启用日期设置
        /// </summary>
        public void ResetAccountData()
        {
            string date = GetAccountDate();
            if (date != "" && !IsPeriod(date))
            {
                PropertyUtil.SetValue(AccountDateKey, "");
                PropertyUtil.Save();
            }
        }

        /// <summary>
        /// 会计账期 yyyyMM；未设置时为空
        /// </summary>
        public static string GetAccountDate()
        {
            return PropertyUtil.GetValue(AccountDateKey);
        }

        /// <summary>
        /// 保存日期（yyyyMM 或 yyyyMMdd）的年月为会计账期；不是日期时不保存，返回 false
        /// </summary>
        public static bool SetAccountDate(string date)
        {
            if (date == null || date.Length < 6 || !IsPeriod(date.Substring(0, 6)))
            {
                log.Error("会计账期格式错误：" + date);
                return false;
            }
            PropertyUtil.SetValue(AccountDateKey, date.Substring(0, 6));
            PropertyUtil.Save();
            return true;
        }

        private static bool IsPeriod(string text)
        {
            DateTime month;
            return DateTime.TryParseExact(text, "yyyyMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out month);
        }

        /// <summary>
        /// 读取电子底账文件；文件不存在时返回 false，model 不变
        /// </summary>
        public static bool GetDZDZInfoFromXML(ref DZDZInfoModel model)
        {
            if (!File.Exists(DZDZFile))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(DZDZFile);
            DZDZInfoModel read = new DZDZInfoModel();
            foreach (PropertyInfo property in typeof(DZDZInfoModel).GetProperties())
            {
                XmlNode node = doc.DocumentElement.SelectSingleNode(property.Name);
                if (node != null)
                {
                    property.SetValue(read, Convert.ChangeType(node.InnerText, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            model = read;
            return true;
        }

        /// <summary>
        /// 保存电子底账文件
        /// </summary>
        public static bool CreateDZDZXML(DZDZInfoModel model)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("DZDZ"));
                foreach (PropertyInfo property in typeof(DZDZInfoModel).GetProperties())
                {
                    root.AppendChild(doc.CreateElement(property.Name)).InnerText = Convert.ToString(property.GetValue(model), CultureInfo.InvariantCulture);
                }
                doc.Save(DZDZFile);
                return true;
            }
            catch (Exception e)
            {
                log.Error("保存电子底账文件失败", e);
                return false;
            }
        }
    }
}
