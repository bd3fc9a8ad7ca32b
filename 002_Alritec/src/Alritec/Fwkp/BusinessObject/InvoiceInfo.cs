using System;
using System.Collections.Generic;
using System.Globalization;

namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>
    /// 发票信息：一张已开、待开或导入发票的全部数据（表头各字段、明细 Mxxx 与清单 Qdxx），
    /// 由导入、查询与开具各环节填写，InvoiceDataMapper 据此入库
    /// </summary>
    public class InvoiceInfo
    {
        public InvoiceType2 fplx;
        public ZYFP_LX zyfpLx = ZYFP_LX.ZYFP;
        public string fpdm;
        public string fphm;
        public string kprq;
        public string kpr;
        public string skr;
        public string fhr;
        public int kpjh;
        public string jqbh;
        public string mw;
        public string jym;
        public string sign;
        public string sLv;
        public string je;
        public string se;
        public string bz;
        public string bmbbbh;
        public string xsdjbh;
        public string yysbz;
        public string jmbbh;
        public string dzsyh;
        public string kpsxh;
        public string zfsj;
        public string hxm;
        public string retCode;
        public string wspzhm;

        // 购方
        public string gfmc;
        public string gfsh;
        public string gfdzdh;
        public string gfyhzh;

        // 销方
        public string xfmc;
        public string xfsh;
        public string xfdzdh;
        public string xfyhzh;
        public string xfdz;
        public string xfdh;
        public string xfyh;
        public string xfzh;

        // 红字发票
        public bool isRed;
        public string redNum;
        public string blueFpdm;
        public string blueFphm;

        // 代开
        public string dkqymc;
        public string dkqysh;

        // 主管税务机关
        public string zgswjgdm;
        public string zgswjgmc;

        // 状态
        public bool zfbz;
        public bool bsbz;
        public bool dybz;
        public bool xfbz;
        public bool hzfw;
        public int bszt;
        public int bsq;
        public int ssyf;
        public long invQryNo;
        public ulong keyFlagNo;
        public bool isBlankWaste;
        public bool isNewJdcfp = true;

        // 货运发票
        public string shrmc;
        public string shrnsrsbh;
        public string fhrmc;
        public string fhrnsrsbh;
        public string spfmc;
        public string spfnsrsbh;
        public string cyrmc;
        public string cyrnsrsbh;
        public string qyd;
        public string yshwxx;
        public string czch;
        public string ccdw;

        // 机动车发票
        public string sfzhm;
        public string cllx;
        public string cpxh;
        public string cd;
        public string hgzh;
        public string jkzmsh;
        public string sjdh;
        public string fdjhm;
        public string clsbdh;
        public string dw;
        public string xcrs;
        public string sccjmc;
        public string zyspmc;
        public string zyspsm;

        /// <summary>明细（商品行）</summary>
        public List<Dictionary<InvoiceItemField, string>> Mxxx = new List<Dictionary<InvoiceItemField, string>>();

        /// <summary>清单（销货清单行）</summary>
        public List<Dictionary<InvoiceItemField, string>> Qdxx = new List<Dictionary<InvoiceItemField, string>>();

        public InvoiceInfo()
        {
        }

        public InvoiceInfo(InvoiceType2 fplx, string fpdm, string fphm)
        {
            this.fplx = fplx;
            this.fpdm = fpdm;
            this.fphm = fphm;
        }

        /// <summary>
        /// 打印用数据：mode 1 时返回商品行 sp 的不含税单价（含税单价 ÷ (1 + 税率)，保留 8 位小数，
        /// 不能计算时原样返回）；其余模式返回发票的密文区 mw
        /// </summary>
        public string Get_Print_Dj(Dictionary<InvoiceItemField, string> sp, int mode, byte[] token = null)
        {
            if (mode != 1)
            {
                return mw;
            }
            string dj = sp != null && sp.ContainsKey(InvoiceItemField.DJ) ? sp[InvoiceItemField.DJ] : "";
            string slv = sp != null && sp.ContainsKey(InvoiceItemField.SLV) ? sp[InvoiceItemField.SLV] : sLv;
            decimal price, rate;
            if (!decimal.TryParse(dj, NumberStyles.Number, CultureInfo.InvariantCulture, out price)
                || !decimal.TryParse(slv, NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
            {
                return dj;
            }
            return Math.Round(price / (1 + rate), 8, MidpointRounding.AwayFromZero).ToString("0.########", CultureInfo.InvariantCulture);
        }
    }
}
