using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Xtsz.Model;
using log4net;

namespace Alritec.Fwkp.Xtsz.BLL
{
    /// <summary>
    /// 系统设置业务层：金税卡上的企业信息，本机数据库中的企业信息（表 QYXX）
    /// </summary>
    public class ParaSetBLL
    {
        private IBaseDAO db = XtszDb.Open();
        private ILog log = LogUtil.GetLogger<ParaSetBLL>();

        /// <summary>
        /// 金税卡上的企业信息；企业代码和企业编号都是税号
        /// </summary>
        public CorporationInfo GetCorporationInfo()
        {
            TaxCard card = TaxCardFactory.CreateTaxCard();
            return new CorporationInfo
            {
                m_strCorpName = card.Corporation,
                m_strCorpCode = card.TaxCode,
                m_strSignCode = card.TaxCode,
                m_strAddress = card.Address,
                m_strTelephone = card.Telephone,
                m_strBankAccount = card.BankAccount
            };
        }

        /// <summary>
        /// 按企业编号读取本机企业信息；没有时返回 false，model 不变
        /// </summary>
        public bool GetCorporationInfoFromDB(string qybh, ref SysTaxInfoModel model)
        {
            ArrayList rows = db.querySQL("SELECT QYBH, QYMC, YYDZ, DHHM, YHZH FROM QYXX WHERE QYBH = @QYBH",
                new Dictionary<string, object> { { "QYBH", qybh } });
            if (rows.Count == 0)
            {
                return false;
            }
            Dictionary<string, object> row = (Dictionary<string, object>)rows[0];
            model = new SysTaxInfoModel
            {
                QYBH = row["QYBH"] as string ?? "",
                QYMC = row["QYMC"] as string ?? "",
                YYDZ = row["YYDZ"] as string ?? "",
                DHHM = row["DHHM"] as string ?? "",
                YHZH = row["YHZH"] as string ?? ""
            };
            return true;
        }

        /// <summary>
        /// 以金税卡上的企业信息新建本机企业信息，model 为新建的一行
        /// </summary>
        public bool AddSysTaxInfo(CorporationInfo info, ref SysTaxInfoModel model)
        {
            model = new SysTaxInfoModel
            {
                QYBH = info.m_strSignCode,
                QYMC = info.m_strCorpName,
                YYDZ = info.m_strAddress,
                DHHM = info.m_strTelephone,
                YHZH = info.m_strBankAccount
            };
            return 1 == db.updateSQL("INSERT OR REPLACE INTO QYXX (QYBH, QYMC, YYDZ, DHHM, YHZH) VALUES (@QYBH, @QYMC, @YYDZ, @DHHM, @YHZH)", Param(model));
        }

        /// <summary>
        /// 更新本机企业信息的地址、电话和银行账户；没有这个企业编号时返回 false
        /// </summary>
        public bool UpdateSysTaxInfo(SysTaxInfoModel model)
        {
            return db.updateSQL("UPDATE QYXX SET YYDZ = @YYDZ, DHHM = @DHHM, YHZH = @YHZH WHERE QYBH = @QYBH", Param(model)) > 0;
        }

        /// <summary>
        /// 把本机企业信息的地址、电话和银行账户写入金税卡
        /// </summary>
        public bool WriteTaxCardInfo()
        {
            TaxCard card = TaxCardFactory.CreateTaxCard();
            SysTaxInfoModel model = null;
            if (!GetCorporationInfoFromDB(GetCorporationInfo().m_strSignCode, ref model))
            {
                log.Error("本机没有企业信息：" + card.TaxCode);
                return false;
            }
            card.WriteCorpInfo(model.YYDZ, model.DHHM, model.YHZH);
            if (card.RetCode != 0)
            {
                log.Error("写金税卡企业信息失败：" + card.ErrCode);
            }
            return card.RetCode == 0;
        }

        /// <summary>
        /// 是否 http 或 https 的绝对网址
        /// </summary>
        public bool IsUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private static Dictionary<string, object> Param(SysTaxInfoModel model)
        {
            return new Dictionary<string, object>
            {
                { "QYBH", model.QYBH }, { "QYMC", model.QYMC }, { "YYDZ", model.YYDZ }, { "DHHM", model.DHHM }, { "YHZH", model.YHZH }
            };
        }
    }
}
