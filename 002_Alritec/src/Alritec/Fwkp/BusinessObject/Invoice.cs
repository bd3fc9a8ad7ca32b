using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alritec.Framework.Plugin.Core;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>
    /// 发票模型：开票窗口编辑中的一张发票。表头各字段、商品行（明细与清单，每行以 InvoiceItemField
    /// 为键）、金额税额的计算与合计、按金税卡授权税率的校验，以及写卡开具（MakeCardInvoice）。
    /// 校验不通过的操作返回 false、负数或 null，并把原因留在 GetCode()/Params（成功为 "0000"）。
    /// </summary>
    public class Invoice
    {
        /// <summary>成功代码</summary>
        public const string SUCCESS = "0000";

        /// <summary>票面最多商品行数（超过时需开具销货清单）</summary>
        private const int FaceLines = 8;

        /// <summary>销货清单最多行数</summary>
        private const int ListLines = 2000;

        /// <summary>
        /// 各窗口用来加密时间戳（发票对象的构造参数）的密钥材料：前 32 字节为 AES 密钥，其后 16 字节为向量
        /// </summary>
        public static readonly byte[] TypeByte = SHA384.Create().ComputeHash(Encoding.UTF8.GetBytes(typeof(Invoice).FullName));

        /// <summary>下一张构造的发票是否为购方申请单发票</summary>
        public static bool IsGfSqdFp_Static;

        private readonly List<Dictionary<InvoiceItemField, string>> spxxs = new List<Dictionary<InvoiceItemField, string>>();
        private string code = SUCCESS;
        private string hjje;
        private string hjse;
        private bool hsjbz;
        private string fpSlv = "";

        public string[] Params = new string[0];

        public InvoiceType2 Fplx { get; private set; }
        public ZYFP_LX ZyfpLx { get; private set; }
        public bool IsRed { get; set; }
        public bool IsGfSqdFp { get; private set; }
        public bool Qdbz { get; private set; }
        public string dy_mb { get; private set; }

        public string Fpdm { get; set; } = "";
        public string Fphm { get; set; } = "";
        public string Kprq { get; set; } = "";
        public string Kpr { get; set; } = "";
        public string Skr { get; set; } = "";
        public string Fhr { get; set; } = "";
        public string Jqbh { get; set; } = "";
        public string Bz { get; set; } = "";
        public string Bmbbbh { get; set; } = "";
        public string Xsdjbh { get; set; } = "";
        public string RedNum { get; set; } = "";
        public string BlueFpdm { get; set; } = "";
        public string BlueFphm { get; set; } = "";
        public string Gfmc { get; set; } = "";
        public string Gfsh { get; set; } = "";
        public string Gfdzdh { get; set; } = "";
        public string Gfyhzh { get; set; } = "";
        public string Xfmc { get; set; } = "";
        public string Xfsh { get; set; } = "";
        public string Xfdzdh { get; set; } = "";
        public string Xfyhzh { get; set; } = "";
        public string Dk_qymc { get; set; } = "";
        public string Dk_qysh { get; set; } = "";
        public string Zgswjg_dm { get; set; } = "";
        public string Zgswjg_mc { get; set; } = "";

        // 货运发票
        public string Shrmc { get; set; } = "";
        public string Shrsh { get; set; } = "";
        public string Fhrmc { get; set; } = "";
        public string Fhrsh { get; set; } = "";
        public string Qyd_jy_ddd { get; set; } = "";
        public string Yshwxx { get; set; } = "";
        public string Czch { get; set; } = "";
        public string Ccdw { get; set; } = "";

        // 机动车发票
        public string Sfzh_zzjgdm { get; set; } = "";
        public string Cllx { get; set; } = "";
        public string Cpxh { get; set; } = "";
        public string Cd { get; set; } = "";
        public string Hgzh { get; set; } = "";
        public string Jkzmsh { get; set; } = "";
        public string Sjdh { get; set; } = "";
        public string Fdjhm { get; set; } = "";
        public string Clsbdh_cjhm { get; set; } = "";
        public string Dh { get; set; } = "";
        public string Zh { get; set; } = "";
        public string Khyh { get; set; } = "";
        public string Dz { get; set; } = "";
        public string Dw { get; set; } = "";
        public string Xcrs { get; set; } = "";
        public string Sccjmc { get; set; } = "";
        public string Zyspmc { get; set; } = "";
        public string Zyspsm { get; set; } = "";
        public bool Jdc_ver_new { get; set; } = true;

        /// <summary>
        /// 空白发票：isRed 红字，isGfSqd 购方申请单，hsjbz 含税价录入，fplx 种类，token 调用方加密的时间戳，
        /// printTemplate 打印模板
        /// </summary>
        public Invoice(bool isRed, bool isGfSqd, bool hsjbz, InvoiceType2 fplx, byte[] token, string printTemplate)
        {
            IsRed = isRed;
            IsGfSqdFp = isGfSqd || IsGfSqdFp_Static;
            this.hsjbz = hsjbz;
            Fplx = fplx;
            ZyfpLx = ZYFP_LX.ZYFP;
            dy_mb = printTemplate;
        }

        /// <summary>由发票信息（已开、导入或查询所得）建立的发票</summary>
        public Invoice(bool hsjbz, InvoiceInfo fpxx, byte[] token, string printTemplate)
            : this(fpxx != null && fpxx.isRed, false, hsjbz, fpxx == null ? InvoiceType2.ZYFP : fpxx.fplx, token, printTemplate)
        {
            if (fpxx != null)
            {
                CopyFpxx(fpxx);
            }
        }

        public Invoice(bool hsjbz, InvoiceInfo fpxx, byte[] token)
            : this(hsjbz, fpxx, token, null)
        {
        }

        public bool Hsjbz
        {
            get { return hsjbz; }
            set
            {
                foreach (Dictionary<InvoiceItemField, string> sp in spxxs)
                {
                    SetLineHsjbz(sp, value);
                }
                hsjbz = value;
            }
        }

        /// <summary>发票税率：各行税率相同时为该税率，否则为空</summary>
        public string SLv
        {
            get
            {
                List<string> rates = spxxs.Select(sp => sp[InvoiceItemField.SLV]).Distinct().ToList();
                return rates.Count == 1 ? rates[0] : "";
            }
        }

        /// <summary>一张发票是否可以有多个税率（货运、机动车发票只有一个）</summary>
        public bool SupportMulti => Fplx != InvoiceType2.HYFP && Fplx != InvoiceType2.JDCFP;

        public string Hjje
        {
            get { return hjje ?? GetHjJe(); }
            set { hjje = value; }
        }

        public string Hjse
        {
            get { return hjse ?? GetHjSe(); }
            set { hjse = value; }
        }

        public string GetCode()
        {
            return code;
        }

        private bool Fail(string error, params string[] args)
        {
            code = error;
            Params = args;
            return false;
        }

        private bool Ok()
        {
            code = SUCCESS;
            Params = new string[0];
            return true;
        }

        #region 种类代码

        /// <summary>种类代码（金税卡种类代码或种类名）转为发票种类</summary>
        public static InvoiceType2 ParseFPLX(string fplx)
        {
            InvoiceType2 type;
            int number;
            if (int.TryParse((fplx ?? "").Trim(), out number))
            {
                return (InvoiceType2)number;
            }
            return Enum.TryParse((fplx ?? "").Trim(), true, out type) ? type : InvoiceType2.ZYFP;
        }

        /// <summary>发票种类转为种类代码</summary>
        public static string FPLX2Str(InvoiceType2 fplx)
        {
            return ((int)fplx).ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region 税率

        /// <summary>金税卡对本种类授权的税率（如 "0.13,0.09,0.06;0.03"），没有授权时为空</summary>
        public string GetSqSLv()
        {
            TaxCard card = TaxCardFactory.CreateTaxCard();
            PZSQType kind = card.SQInfo.PZSQType.FirstOrDefault(k => (int)k.invType == (int)Fplx);
            return kind == null ? "" : kind.TaxRate ?? "";
        }

        private bool IsAuthorised(string slv)
        {
            decimal rate;
            if (!TryNumber(slv, out rate))
            {
                // 免税、不征税等以文字记的税率不在授权税率的数值之列
                return true;
            }
            foreach (string item in GetSqSLv().Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                decimal authorised;
                if (TryNumber(item, out authorised) && authorised == rate)
                {
                    return true;
                }
            }
            return false;
        }

        public bool SetZyfpLx(ZYFP_LX zyfplx)
        {
            ZyfpLx = zyfplx;
            return Ok();
        }

        /// <summary>发票税率：每一行都用这个税率，其后由价税合计加入的一行也用它（货运、机动车等单一税率发票）</summary>
        public bool SetFpSLv(string slv)
        {
            if (!IsAuthorised(slv))
            {
                return Fail("税率未授权", slv);
            }
            fpSlv = Normal(slv);
            for (int i = 0; i < spxxs.Count; i++)
            {
                spxxs[i][InvoiceItemField.SLV] = Normal(slv);
                Compute(spxxs[i], false);
            }
            return Ok();
        }

        #endregion

        #region 商品行

        public List<Dictionary<InvoiceItemField, string>> GetSpxxs()
        {
            return spxxs;
        }

        /// <summary>票面显示的明细：开具清单时为“详见销货清单”一行，否则为全部商品行</summary>
        public List<Dictionary<InvoiceItemField, string>> GetMxxxs()
        {
            if (!Qdbz)
            {
                return spxxs;
            }
            Dictionary<InvoiceItemField, string> total = NewLine("(详见销货清单)", "", SLv);
            total[InvoiceItemField.JE] = GetHjJe();
            total[InvoiceItemField.SE] = GetHjSe();
            total[InvoiceItemField.HSJBZ] = "false";
            return new List<Dictionary<InvoiceItemField, string>> { total };
        }

        public Dictionary<InvoiceItemField, string> GetSpxx(int index)
        {
            return index >= 0 && index < spxxs.Count ? spxxs[index] : null;
        }

        public void SetQdbz(bool qdbz)
        {
            Qdbz = qdbz;
        }

        /// <summary>是否还能加入 count 行（isQd 按清单行数上限计）</summary>
        public bool CanAddSpxx(int count, bool isQd)
        {
            int limit = Qdbz || isQd ? ListLines : (Fplx == InvoiceType2.JDCFP ? 1 : FaceLines);
            if (spxxs.Count + count > limit)
            {
                return Fail("商品行数已达上限", limit.ToString());
            }
            return Ok();
        }

        public int AddSpxx(Spxx spxx)
        {
            return InsertSpxx(spxxs.Count, spxx);
        }

        /// <summary>以税目 spsm、税率 slv 加入一个空白商品行</summary>
        public int AddSpxx(string spsm, string slv, ZYFP_LX zyfplx)
        {
            return AddSpxx(new Spxx("", spsm, slv) { ZyfpLx = zyfplx, Hsjbz = hsjbz });
        }

        /// <summary>在 index 处插入商品行，返回其行号；不能加入时为 -1</summary>
        public int InsertSpxx(int index, Spxx spxx)
        {
            if (index < 0 || index > spxxs.Count)
            {
                Fail("行号超出范围", index.ToString());
                return -1;
            }
            if (!CanAddSpxx(1, false))
            {
                return -1;
            }
            if (!string.IsNullOrEmpty(spxx.SLv) && !IsAuthorised(spxx.SLv))
            {
                Fail("税率未授权", spxx.SLv);
                return -1;
            }
            Dictionary<InvoiceItemField, string> sp = NewLine(spxx.Spmc, spxx.Spsm, spxx.SLv);
            sp[InvoiceItemField.GGXH] = spxx.Ggxh ?? "";
            sp[InvoiceItemField.JLDW] = spxx.Jldw ?? "";
            sp[InvoiceItemField.DJ] = spxx.Dj ?? "";
            sp[InvoiceItemField.SL] = spxx.SL ?? "";
            sp[InvoiceItemField.JE] = spxx.Je ?? "";
            sp[InvoiceItemField.HSJBZ] = (spxx.Hsjbz || hsjbz) ? "true" : "false";
            sp[InvoiceItemField.FLBM] = sp[InvoiceItemField.Spmlbm] = spxx.Flbm ?? "";
            sp[InvoiceItemField.SPBH] = spxx.Spbh ?? "";
            sp[InvoiceItemField.XSYH] = spxx.Xsyh ?? "0";
            sp[InvoiceItemField.YHSM] = spxx.Yhsm ?? "";
            sp[InvoiceItemField.LSLVBS] = spxx.Lslvbs ?? "";
            foreach (InvoiceItemField field in new[] { InvoiceItemField.DJ, InvoiceItemField.SL, InvoiceItemField.JE, InvoiceItemField.SE })
            {
                decimal value;
                string text = field == InvoiceItemField.SE ? spxx.Se : sp[field];
                if (!string.IsNullOrEmpty(text) && !TryNumber(text, out value))
                {
                    Fail("数值格式不正确", text);
                    return -1;
                }
            }
            Compute(sp, false);
            if (!string.IsNullOrEmpty(spxx.Se))
            {
                sp[InvoiceItemField.SE] = Money(Number(spxx.Se));
            }
            spxxs.Insert(index, sp);
            Renumber();
            Ok();
            return index;
        }

        public bool DelSpxx(int index)
        {
            if (GetSpxx(index) == null)
            {
                return Fail("行号超出范围", index.ToString());
            }
            spxxs.RemoveAt(index);
            Renumber();
            return Ok();
        }

        public void DelSpxxAll()
        {
            spxxs.Clear();
            Ok();
        }

        public bool SetSpmc(int index, string spmc) => SetText(index, InvoiceItemField.SPMC, spmc);

        public bool SetSpsm(int index, string spsm) => SetText(index, InvoiceItemField.SPSM, spsm);

        public bool SetGgxh(int index, string ggxh) => SetText(index, InvoiceItemField.GGXH, ggxh);

        public bool SetJLdw(int index, string jldw) => SetText(index, InvoiceItemField.JLDW, jldw);

        /// <summary>分类编码：卷票窗口按 Spmlbm 读取</summary>
        public bool SetFlbm(int index, string flbm) => SetText(index, InvoiceItemField.FLBM, flbm) && SetText(index, InvoiceItemField.Spmlbm, flbm);

        public bool SetSpbh(int index, string spbh) => SetText(index, InvoiceItemField.SPBH, spbh);

        public bool SetXsyh(int index, string xsyh) => SetText(index, InvoiceItemField.XSYH, xsyh);

        public bool SetYhsm(int index, string yhsm) => SetText(index, InvoiceItemField.YHSM, yhsm);

        public bool SetLslvbs(int index, string lslvbs) => SetText(index, InvoiceItemField.LSLVBS, lslvbs);

        private bool SetText(int index, InvoiceItemField field, string value)
        {
            Dictionary<InvoiceItemField, string> sp = GetSpxx(index);
            if (sp == null)
            {
                return Fail("行号超出范围", index.ToString());
            }
            sp[field] = value ?? "";
            return Ok();
        }

        /// <summary>数量：有单价时重算金额，否则有金额时重算单价</summary>
        public bool SetSL(int index, string sl) => SetNumber(index, InvoiceItemField.SL, sl, false);

        /// <summary>单价：有数量时重算金额</summary>
        public bool SetDj(int index, string dj) => SetNumber(index, InvoiceItemField.DJ, dj, false);

        /// <summary>金额：有数量时重算单价</summary>
        public bool SetJe(int index, string je) => SetNumber(index, InvoiceItemField.JE, je, true);

        /// <summary>税额：直接采用（不再由金额计算）</summary>
        public bool SetSe(int index, string se)
        {
            Dictionary<InvoiceItemField, string> sp = GetSpxx(index);
            decimal value;
            if (sp == null)
            {
                return Fail("行号超出范围", index.ToString());
            }
            if (!TryNumber(se, out value))
            {
                return Fail("数值格式不正确", se);
            }
            sp[InvoiceItemField.SE] = Money(value);
            return Ok();
        }

        public bool SetSLv(int index, string slv)
        {
            Dictionary<InvoiceItemField, string> sp = GetSpxx(index);
            if (sp == null)
            {
                return Fail("行号超出范围", index.ToString());
            }
            if (!IsAuthorised(slv))
            {
                return Fail("税率未授权", slv);
            }
            sp[InvoiceItemField.SLV] = Normal(slv);
            Compute(sp, false);
            return Ok();
        }

        /// <summary>该行的单价、金额是否含税</summary>
        public bool SetDjHsjbz(int index, bool hs)
        {
            Dictionary<InvoiceItemField, string> sp = GetSpxx(index);
            if (sp == null)
            {
                return Fail("行号超出范围", index.ToString());
            }
            SetLineHsjbz(sp, hs);
            return Ok();
        }

        private bool SetNumber(int index, InvoiceItemField field, string text, bool fromAmount)
        {
            Dictionary<InvoiceItemField, string> sp = GetSpxx(index);
            decimal value;
            if (sp == null)
            {
                return Fail("行号超出范围", index.ToString());
            }
            if ((text ?? "").Trim() == "")
            {
                sp[field] = "";
                Compute(sp, fromAmount);
                return Ok();
            }
            if (!TryNumber(text, out value))
            {
                return Fail("数值格式不正确", text);
            }
            if (field == InvoiceItemField.JE && value == 0)
            {
                return Fail("金额不能为零");
            }
            sp[field] = field == InvoiceItemField.JE ? Money(value) : value.ToString(CultureInfo.InvariantCulture);
            Compute(sp, fromAmount);
            return Ok();
        }

        /// <summary>
        /// 价税合计（机动车等只有一行的发票）：金额 = 价税合计 ÷ (1 + 税率)，税额为其差
        /// </summary>
        public bool SetJshj(string jshj)
        {
            decimal total, rate;
            if (!TryNumber(jshj, out total))
            {
                return Fail("数值格式不正确", jshj);
            }
            if (spxxs.Count == 0 && InsertSpxx(0, new Spxx("", "", fpSlv)) < 0)
            {
                return false;
            }
            Dictionary<InvoiceItemField, string> sp = spxxs[0];
            TryNumber(sp[InvoiceItemField.SLV], out rate);
            decimal je = Math.Round(total / (1 + rate), 2, MidpointRounding.AwayFromZero);
            sp[InvoiceItemField.HSJBZ] = "false";
            sp[InvoiceItemField.JE] = Money(je);
            sp[InvoiceItemField.SE] = Money(total - je);
            return Ok();
        }

        /// <summary>
        /// 折扣率：对第 index 行及其前共 count 行的金额合计给出折扣金额 je 时的折扣率；不能折扣时为 null
        /// </summary>
        public string GetZkLv(int index, int count, string je)
        {
            decimal discount, total = 0;
            if (index < 0 || index >= spxxs.Count || count <= 0 || count > index + 1)
            {
                Fail("行号超出范围", index.ToString());
                return null;
            }
            if (!TryNumber(je, out discount))
            {
                Fail("数值格式不正确", je);
                return null;
            }
            for (int i = index - count + 1; i <= index; i++)
            {
                total += Number(spxxs[i][InvoiceItemField.JE]);
            }
            if (total == 0 || Math.Abs(discount) > Math.Abs(total))
            {
                Fail("折扣金额超过被折扣行金额");
                return null;
            }
            Ok();
            return (Math.Abs(discount) / Math.Abs(total)).ToString("0.#####", CultureInfo.InvariantCulture);
        }

        public int AddZkxx(int index, int count, string zkl, string je)
        {
            return AddZkxx(index, count, zkl, je, null);
        }

        /// <summary>
        /// 在第 index 行后加入折扣行（金额为 -|je|，税额 se 或按被折扣行税率计算），并把第 index 行及
        /// 其前共 count 行标为被折扣行；返回折扣行的行号，不能加入时为 -1
        /// </summary>
        public int AddZkxx(int index, int count, string zkl, string je, string se)
        {
            if (GetZkLv(index, count, je) == null)
            {
                return -1;
            }
            Dictionary<InvoiceItemField, string> discounted = spxxs[index];
            Spxx zk = new Spxx(discounted[InvoiceItemField.SPMC], discounted[InvoiceItemField.SPSM], discounted[InvoiceItemField.SLV])
            {
                Je = Money(-Math.Abs(Number(je))),
                Se = se == null ? null : Money(-Math.Abs(Number(se))),
                Hsjbz = discounted[InvoiceItemField.HSJBZ] == "true"
            };
            int added = InsertSpxx(index + 1, zk);
            if (added < 0)
            {
                return -1;
            }
            for (int i = index - count + 1; i <= index; i++)
            {
                spxxs[i][InvoiceItemField.FPHXZ] = ((int)FPHXZ.SXED).ToString();
            }
            spxxs[added][InvoiceItemField.FPHXZ] = ((int)FPHXZ.ZKXED).ToString();
            return added;
        }

        #endregion

        #region 合计

        /// <summary>不含税金额合计</summary>
        public string GetHjJe() => Money(spxxs.Sum(sp => NetAmount(sp)));

        public string GetHjJeNotHs() => GetHjJe();

        public string GetHjSe() => Money(spxxs.Sum(sp => Number(sp[InvoiceItemField.SE])));

        /// <summary>价税合计</summary>
        public string GetHjJeHs() => Money(spxxs.Sum(sp => NetAmount(sp) + Number(sp[InvoiceItemField.SE])));

        private static decimal NetAmount(Dictionary<InvoiceItemField, string> sp)
        {
            decimal je = Number(sp[InvoiceItemField.JE]);
            return sp[InvoiceItemField.HSJBZ] == "true" ? je - Number(sp[InvoiceItemField.SE]) : je;
        }

        #endregion

        #region 发票信息

        /// <summary>开具前的校验：至少一行商品，每行有名称（机动车发票的一行没有）且金额不为零，购方名称已填</summary>
        public bool CheckFpData()
        {
            if (spxxs.Count == 0)
            {
                return Fail("没有商品行");
            }
            for (int i = 0; i < spxxs.Count; i++)
            {
                if (Fplx != InvoiceType2.JDCFP && spxxs[i][InvoiceItemField.SPMC].Trim() == "")
                {
                    return Fail("商品名称不能为空", (i + 1).ToString());
                }
                if (Number(spxxs[i][InvoiceItemField.JE]) == 0)
                {
                    return Fail("金额不能为零", (i + 1).ToString());
                }
            }
            if ((Gfmc ?? "").Trim() == "")
            {
                return Fail("购方名称不能为空");
            }
            return Ok();
        }

        /// <summary>开具用的发票信息（不含税金额）；校验不通过时为 null</summary>
        public InvoiceInfo GetFpData()
        {
            if (!CheckFpData())
            {
                return null;
            }
            InvoiceInfo fpxx = new InvoiceInfo(Fplx, Fpdm, Fphm)
            {
                zyfpLx = ZyfpLx, isRed = IsRed, kprq = Kprq, kpr = Kpr, skr = Skr, fhr = Fhr, jqbh = Jqbh, bz = Bz,
                bmbbbh = Bmbbbh, xsdjbh = Xsdjbh, redNum = RedNum, blueFpdm = BlueFpdm, blueFphm = BlueFphm,
                gfmc = Gfmc, gfsh = Gfsh, gfdzdh = Gfdzdh, gfyhzh = Gfyhzh,
                xfmc = Xfmc, xfsh = Xfsh, xfdzdh = Xfdzdh, xfyhzh = Xfyhzh, dkqymc = Dk_qymc, dkqysh = Dk_qysh,
                zgswjgdm = Zgswjg_dm, zgswjgmc = Zgswjg_mc,
                shrmc = Shrmc, shrnsrsbh = Shrsh, fhrmc = Fhrmc, fhrnsrsbh = Fhrsh, qyd = Qyd_jy_ddd, yshwxx = Yshwxx, czch = Czch, ccdw = Ccdw,
                sfzhm = Sfzh_zzjgdm, cllx = Cllx, cpxh = Cpxh, cd = Cd, hgzh = Hgzh, jkzmsh = Jkzmsh, sjdh = Sjdh, fdjhm = Fdjhm,
                clsbdh = Clsbdh_cjhm, xfdh = Dh, xfzh = Zh, xfyh = Khyh, xfdz = Dz, dw = Dw, xcrs = Xcrs, sccjmc = Sccjmc,
                zyspmc = Zyspmc, zyspsm = Zyspsm, isNewJdcfp = Jdc_ver_new,
                sLv = SLv, je = GetHjJe(), se = GetHjSe()
            };
            List<Dictionary<InvoiceItemField, string>> lines = spxxs.Select(Exclusive).ToList();
            if (Qdbz)
            {
                fpxx.Mxxx = GetMxxxs().Select(Exclusive).ToList();
                fpxx.Qdxx = lines;
            }
            else
            {
                fpxx.Mxxx = lines;
            }
            return fpxx;
        }

        /// <summary>由发票信息填写本发票（表头与明细、清单各行）</summary>
        public void CopyFpxx(InvoiceInfo fpxx)
        {
            Fplx = fpxx.fplx;
            ZyfpLx = fpxx.zyfpLx;
            IsRed = fpxx.isRed;
            Fpdm = fpxx.fpdm ?? ""; Fphm = fpxx.fphm ?? ""; Kprq = fpxx.kprq ?? ""; Kpr = fpxx.kpr ?? ""; Skr = fpxx.skr ?? "";
            Fhr = fpxx.fhr ?? ""; Jqbh = fpxx.jqbh ?? ""; Bz = fpxx.bz ?? ""; Bmbbbh = fpxx.bmbbbh ?? ""; Xsdjbh = fpxx.xsdjbh ?? "";
            RedNum = fpxx.redNum ?? ""; BlueFpdm = fpxx.blueFpdm ?? ""; BlueFphm = fpxx.blueFphm ?? "";
            Gfmc = fpxx.gfmc ?? ""; Gfsh = fpxx.gfsh ?? ""; Gfdzdh = fpxx.gfdzdh ?? ""; Gfyhzh = fpxx.gfyhzh ?? "";
            Xfmc = fpxx.xfmc ?? ""; Xfsh = fpxx.xfsh ?? ""; Xfdzdh = fpxx.xfdzdh ?? ""; Xfyhzh = fpxx.xfyhzh ?? "";
            Dk_qymc = fpxx.dkqymc ?? ""; Dk_qysh = fpxx.dkqysh ?? ""; Zgswjg_dm = fpxx.zgswjgdm ?? ""; Zgswjg_mc = fpxx.zgswjgmc ?? "";
            Shrmc = fpxx.shrmc ?? ""; Shrsh = fpxx.shrnsrsbh ?? ""; Fhrmc = fpxx.fhrmc ?? ""; Fhrsh = fpxx.fhrnsrsbh ?? "";
            Qyd_jy_ddd = fpxx.qyd ?? ""; Yshwxx = fpxx.yshwxx ?? ""; Czch = fpxx.czch ?? ""; Ccdw = fpxx.ccdw ?? "";
            Sfzh_zzjgdm = fpxx.sfzhm ?? ""; Cllx = fpxx.cllx ?? ""; Cpxh = fpxx.cpxh ?? ""; Cd = fpxx.cd ?? ""; Hgzh = fpxx.hgzh ?? "";
            Jkzmsh = fpxx.jkzmsh ?? ""; Sjdh = fpxx.sjdh ?? ""; Fdjhm = fpxx.fdjhm ?? ""; Clsbdh_cjhm = fpxx.clsbdh ?? "";
            Dh = fpxx.xfdh ?? ""; Zh = fpxx.xfzh ?? ""; Khyh = fpxx.xfyh ?? ""; Dz = fpxx.xfdz ?? ""; Dw = fpxx.dw ?? "";
            Xcrs = fpxx.xcrs ?? ""; Sccjmc = fpxx.sccjmc ?? ""; Zyspmc = fpxx.zyspmc ?? ""; Zyspsm = fpxx.zyspsm ?? "";
            Jdc_ver_new = fpxx.isNewJdcfp;
            bool listed = fpxx.Qdxx != null && fpxx.Qdxx.Count > 0;
            Qdbz = listed;
            spxxs.Clear();
            foreach (Dictionary<InvoiceItemField, string> line in listed ? fpxx.Qdxx : fpxx.Mxxx ?? new List<Dictionary<InvoiceItemField, string>>())
            {
                Dictionary<InvoiceItemField, string> sp = NewLine("", "", fpxx.sLv);
                foreach (KeyValuePair<InvoiceItemField, string> field in line)
                {
                    sp[field.Key] = field.Value ?? "";
                }
                if (sp[InvoiceItemField.HSJBZ] != "true")
                {
                    sp[InvoiceItemField.HSJBZ] = "false";
                }
                spxxs.Add(sp);
                SetLineHsjbz(sp, hsjbz);
            }
            Renumber();
            hjje = null;
            hjse = null;
            Ok();
        }

        /// <summary>
        /// 红字发票：本发票（蓝字）各行金额、税额、数量取负，红字发票记下所冲的蓝字发票代码号码
        /// </summary>
        public Invoice GetRedInvoice(bool hsjbz)
        {
            InvoiceInfo blue = GetFpData() ?? ToInfo();
            Invoice red = new Invoice(true, false, false, Fplx, null, dy_mb);
            red.CopyFpxx(blue);
            red.IsRed = true;
            red.BlueFpdm = Fpdm;
            red.BlueFphm = Fphm;
            foreach (Dictionary<InvoiceItemField, string> sp in red.spxxs)
            {
                foreach (InvoiceItemField field in new[] { InvoiceItemField.JE, InvoiceItemField.SE, InvoiceItemField.SL })
                {
                    if (sp[field] != "")
                    {
                        sp[field] = Negate(sp[field]);
                    }
                }
            }
            red.Hsjbz = hsjbz;
            Ok();
            return red;
        }

        private InvoiceInfo ToInfo()
        {
            InvoiceInfo info = new InvoiceInfo(Fplx, Fpdm, Fphm) { zyfpLx = ZyfpLx, gfmc = Gfmc, gfsh = Gfsh, xfmc = Xfmc, xfsh = Xfsh, bz = Bz, sLv = SLv };
            info.Mxxx = spxxs.Select(Exclusive).ToList();
            return info;
        }

        /// <summary>
        /// 写卡开具：把 fpxx（GetFpData 所得）按本发票的代码号码写入金税卡，卡给出密文与校验码并转到
        /// 下一号码；开具日期为卡时钟。失败时返回 false，卡的错误代码留在 GetCode()
        /// </summary>
        public bool MakeCardInvoice(InvoiceInfo fpxx, bool isBlankWaste)
        {
            if (fpxx == null)
            {
                return Fail("没有发票信息");
            }
            TaxCard card = TaxCardFactory.CreateTaxCard();
            string checkCode;
            string mw = card.IssueInvoice((int)fpxx.fplx, fpxx.fpdm, fpxx.fphm, fpxx.je, fpxx.se, fpxx.gfsh ?? "", out checkCode);
            if (card.RetCode != 0)
            {
                return Fail(card.ErrCode, fpxx.fpdm, fpxx.fphm);
            }
            fpxx.mw = mw;
            fpxx.jym = checkCode;
            fpxx.kprq = card.GetCardClock().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            fpxx.jqbh = card.Machine.ToString();
            fpxx.isBlankWaste = isBlankWaste;
            fpxx.zfbz = isBlankWaste;
            Kprq = fpxx.kprq;
            return Ok();
        }

        #endregion

        #region 行计算

        /// <summary>新商品行：每个商品行字段都有值（未填的为空），开票窗口按字段名直接读取</summary>
        private static Dictionary<InvoiceItemField, string> NewLine(string spmc, string spsm, string slv)
        {
            Dictionary<InvoiceItemField, string> line = Enum.GetValues(typeof(InvoiceItemField)).Cast<InvoiceItemField>().ToDictionary(f => f, f => "");
            line[InvoiceItemField.SPMC] = spmc ?? "";
            line[InvoiceItemField.SPSM] = spsm ?? "";
            line[InvoiceItemField.SLV] = Normal(slv);
            line[InvoiceItemField.HSJBZ] = "false";
            line[InvoiceItemField.XSYH] = "0";
            line[InvoiceItemField.FPHXZ] = ((int)FPHXZ.SPXX).ToString();
            return line;
        }

        private void Renumber()
        {
            for (int i = 0; i < spxxs.Count; i++)
            {
                spxxs[i][InvoiceItemField.XH] = (i + 1).ToString();
            }
        }

        /// <summary>
        /// 由数量、单价、金额中已有的两项算出第三项（fromAmount：金额是新填的，按金额算单价），
        /// 再按税率算税额：含税时 税额 = 金额 ÷ (1 + 税率) × 税率，否则 税额 = 金额 × 税率
        /// </summary>
        private static void Compute(Dictionary<InvoiceItemField, string> sp, bool fromAmount)
        {
            decimal sl, dj, je, rate;
            bool hasSl = TryNumber(sp[InvoiceItemField.SL], out sl) && sl != 0;
            bool hasDj = TryNumber(sp[InvoiceItemField.DJ], out dj);
            bool hasJe = TryNumber(sp[InvoiceItemField.JE], out je);
            if (hasSl && hasJe && (fromAmount || !hasDj))
            {
                sp[InvoiceItemField.DJ] = Math.Round(je / sl, 8, MidpointRounding.AwayFromZero).ToString("0.########", CultureInfo.InvariantCulture);
            }
            else if (hasSl && hasDj)
            {
                je = Math.Round(sl * dj, 2, MidpointRounding.AwayFromZero);
                sp[InvoiceItemField.JE] = Money(je);
                hasJe = true;
            }
            if (!hasJe)
            {
                sp[InvoiceItemField.SE] = "";
                return;
            }
            TryNumber(sp[InvoiceItemField.SLV], out rate);
            decimal se = sp[InvoiceItemField.HSJBZ] == "true" ? je / (1 + rate) * rate : je * rate;
            sp[InvoiceItemField.SE] = Money(Math.Round(se, 2, MidpointRounding.AwayFromZero));
        }

        /// <summary>把一行换成含税（hs）或不含税的单价与金额，税额不变</summary>
        private static void SetLineHsjbz(Dictionary<InvoiceItemField, string> sp, bool hs)
        {
            bool lineHs = sp[InvoiceItemField.HSJBZ] == "true";
            if (lineHs == hs)
            {
                return;
            }
            decimal je, se, sl, rate;
            TryNumber(sp[InvoiceItemField.SLV], out rate);
            if (TryNumber(sp[InvoiceItemField.JE], out je))
            {
                TryNumber(sp[InvoiceItemField.SE], out se);
                sp[InvoiceItemField.JE] = Money(hs ? je + se : je - se);
            }
            decimal dj;
            if (TryNumber(sp[InvoiceItemField.DJ], out dj))
            {
                dj = hs ? dj * (1 + rate) : dj / (1 + rate);
                if (TryNumber(sp[InvoiceItemField.SL], out sl) && sl != 0 && TryNumber(sp[InvoiceItemField.JE], out je))
                {
                    dj = je / sl;
                }
                sp[InvoiceItemField.DJ] = Math.Round(dj, 8, MidpointRounding.AwayFromZero).ToString("0.########", CultureInfo.InvariantCulture);
            }
            sp[InvoiceItemField.HSJBZ] = hs ? "true" : "false";
        }

        private static Dictionary<InvoiceItemField, string> Exclusive(Dictionary<InvoiceItemField, string> sp)
        {
            Dictionary<InvoiceItemField, string> copy = new Dictionary<InvoiceItemField, string>(sp);
            SetLineHsjbz(copy, false);
            return copy;
        }

        private static bool TryNumber(string text, out decimal value)
        {
            return decimal.TryParse((text ?? "").Trim().TrimEnd('%'), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        private static decimal Number(string text)
        {
            decimal value;
            return TryNumber(text, out value) ? value : 0;
        }

        private static string Money(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string Negate(string text)
        {
            return (-Number(text)).ToString(text.Contains(".") ? "0.00######" : "0", CultureInfo.InvariantCulture);
        }

        /// <summary>税率写法统一为小数（"13%" 与 "0.13" 都记为 0.13）</summary>
        private static string Normal(string slv)
        {
            decimal rate;
            if (slv == null || !TryNumber(slv, out rate))
            {
                return slv ?? "";
            }
            if (slv.Trim().EndsWith("%"))
            {
                rate /= 100;
            }
            return rate.ToString("0.#####", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
