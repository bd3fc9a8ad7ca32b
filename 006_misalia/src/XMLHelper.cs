using System;
using Microsoft.Win32;

namespace misalia
{
    /// <summary>
    /// 注册表配置：HKEY_CURRENT_USER\Software\misalia
    /// </summary>
    class XMLHelper
    {
        /// <summary>
        /// 写入注册表键值
        /// </summary>
        public static void AddReg(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\misalia"))
            {
                key.SetValue(name, value);
            }
        }
    }
}
