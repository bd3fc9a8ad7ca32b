using System;
using System.Collections.Generic;
using System.IO;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Startup.Login;
using Alritec.Fwkp.Xtsz.DAL;
using log4net;

namespace Alritec.Fwkp.Xtsz.BLL
{
    /// <summary>
    /// 管理员与数据维护业务层：用户（表 YHXX）、数据库备份；清理数据和管理员改名由 InitialDAL 执行
    /// </summary>
    public class TaxEntityBLL
    {
        private IBaseDAO db = XtszDb.Open();
        private InitialDAL dal = new InitialDAL();
        private ILog log = LogUtil.GetLogger<TaxEntityBLL>();

        /// <summary>
        /// 当前登录用户名
        /// </summary>
        public void GetLoginName(ref string name)
        {
            name = UserInfo.Yhmc;
        }

        /// <summary>
        /// 把本机数据库备份到程序目录下的 Backup 中
        /// </summary>
        public bool DataBack()
        {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backup");
                Directory.CreateDirectory(folder);
                db.updateSQL("VACUUM INTO @BFWJ", new Dictionary<string, object>
                {
                    { "BFWJ", Path.Combine(folder, "Host_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".db") }
                });
                return true;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleError(e);
                return false;
            }
        }

        /// <summary>
        /// 删除无用数据
        /// </summary>
        public bool CleanTable()
        {
            return dal.CleanupData();
        }

        /// <summary>
        /// 管理员改名
        /// </summary>
        public bool UpdateManager(string strOldName, string strNewName)
        {
            return dal.UpdateManager(strOldName, strNewName);
        }

        /// <summary>
        /// 登录人改为这个管理员，由调用者保存设置
        /// </summary>
        public void SetManagerName(string name)
        {
            UserInfo.Yhmc = name;
        }

        /// <summary>
        /// 按月份修复发票信息：重新初始化清理本机表之后，把金税卡上该月（卡时钟的月份）所开发票重新写回
        /// 本机的发票表。发票表属于开票部分，写它们的语句是隐藏的，本部分一条也没有：这一步如缺少数据一样
        /// 失败，记下日志并返回 false（调用者不看结果，接着保存启用年月）
        /// </summary>
        public bool InvoiceRepair(int month)
        {
            log.Error("发票信息修复：" + month + "月，写本机发票表的语句隐藏，未修复");
            return false;
        }

        /// <summary>
        /// 当前登录用户是否管理员
        /// </summary>
        public bool IsAdmin()
        {
            return db.queryValueSQL<long>("SELECT COUNT(*) FROM YHXX WHERE YHMC = @YHMC AND GLYBZ = 1",
                new Dictionary<string, object> { { "YHMC", UserInfo.Yhmc } }) > 0;
        }

        /// <summary>
        /// 口令是否该用户的口令
        /// </summary>
        public bool IsMatch(string name, string password)
        {
            return db.queryValueSQL<long>("SELECT COUNT(*) FROM YHXX WHERE YHMC = @YHMC AND YHMM = @YHMM",
                new Dictionary<string, object> { { "YHMC", name }, { "YHMM", MD5_Crypt.GetHashStr(password) } }) > 0;
        }

        /// <summary>
        /// 设置管理员及口令；只有一个管理员
        /// </summary>
        public bool SetAdminAndPwd(string name, string password)
        {
            return db.updateSQL("DELETE FROM YHXX WHERE GLYBZ = 1 OR YHMC = @YHMC; INSERT INTO YHXX (YHMC, YHMM, GLYBZ) VALUES (@YHMC, @YHMM, 1)",
                new Dictionary<string, object> { { "YHMC", name }, { "YHMM", MD5_Crypt.GetHashStr(password) } }) > 0;
        }
    }
}
