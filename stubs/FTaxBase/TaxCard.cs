/*
 * Stand-in for the tax-control device library Alritec.FTaxBase, written for this project: only the
 * members the joined parts call. The card is the file TaxCard.xml beside the program: every read
 * goes to the file and every operation that changes the card writes it back, so a change is there
 * at the next start. The reporting operations (ReadRepData, WriteRepResult, WriteClearResult) set
 * RetCode/ErrCode: 0 and "" when they succeed, the card's code and "TCD_<code>" when they fail
 * (9101 kind not on the card, 9102 nothing to report, 9103 the bureau's answer does not match the
 * card, 9104 nothing reported to clear, 9105 a registration code the card cannot verify: the
 * stand-in holds no bureau key, so it verifies none).
 *
 * TaxCard.xml:
 *   <TaxCard TaxCode=".." Corporation=".." TaxMode="tacmNormal|tacmNone" ISTDQY="0|1"
 *            Clock="yyyy-MM-dd HH:mm:ss (empty: the machine clock)"
 *            RegionCode="region code" EffectDate="yyyyMMdd" ZGJGDMMC="tax office code,name"
 *            DHYBZ="..." Address=".." Telephone=".." BankAccount="..">
 *     <InvType Code=".." CSDate="yyyy-MM-dd" LockDate="yyyy-MM-dd" RepInfo="0|1" />  one per kind
 *   </TaxCard>
 *   Code: 0 special, 2 ordinary, 11 freight, 12 motor vehicle, 41 roll, 51/61 electronic ordinary/
 *   special invoices; the QYLX flags are read off these lines. CSDate: the kind's last reporting
 *   date; the next period opens on the first day of the following month. RepInfo 1: reported,
 *   waiting for clearing. LockDate: the kind locks after this day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// The card's modes. The callers name the normal working mode three ways, each in the same
    /// rule (that mode and not ISTDQY) for the commands of one menu, so the three names are one value;
    /// CTAX_CARD_FPKJ (invoicing) and CTaxCardMode_Fwkp2_0 (the invoice-volume plug-in's gate) are
    /// that mode as well.
    /// </summary>
    public enum CTaxCardMode
    {
        tacmNone = 0,
        tacmNormal = 1,
        BankTaxCard = tacmNormal,
        BigTax = tacmNormal,
        CTAX_CARD_FPKJ = tacmNormal,
        CTaxCardMode_Fwkp2_0 = tacmNormal,
        // The invoicing plug-in (Fptk) names the same working mode seven more ways, one rule per
        // menu command.
        CTM_DZFP = tacmNormal,
        TAX_CARD_MODE_HDISK = tacmNormal,
        TaxCardMode_Tax = tacmNormal,
        Mode_Self = tacmNormal,
        COMMON_INVOICE_MODE = tacmNormal,
        MODE_TAXCARD = tacmNormal,
        Formal = tacmNormal
    }

    /// <summary>The card's authorisation details: the tax office (code,name) and DHYBZ.</summary>
    public partial class TaxSQInfo
    {
        public string ZGJGDMMC, DHYBZ;
    }

    /// <summary>The card's authorisations, one flag per invoice kind.</summary>
    public partial class SQXXLIST
    {
        public bool ISZYFP, ISPTFP, ISHY, ISJDC, ISPTFPJSP, ISPTFPDZ, ISTDQY;
    }

    public struct InvTypeInfo
    {
        public byte InvType;
        /// <summary>1: the kind's reporting period is open and not reported yet.</summary>
        public ushort IsRepTime;
        /// <summary>1: past the lock date.</summary>
        public ushort IsLockTime;
        /// <summary>1: reported, waiting for clearing (every kind but the roll kind 41).</summary>
        public ushort ICRepInfo;
        /// <summary>The same for the roll kind 41.</summary>
        public ushort JSPRepInfo;
    }

    public partial class TaxStateInfo
    {
        public List<InvTypeInfo> InvTypeInfo = new List<InvTypeInfo>();
        /// <summary>1: some kind is reported and waiting for clearing.</summary>
        public int ICRepInfo;
        /// <summary>Always 0: the stand-in keeps no second reporting area.</summary>
        public int TBRepInfo;
    }

    public partial class TaxCard
    {
        static readonly string StateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxCard.xml");

        public int RetCode { get; set; }

        public string ErrCode { get; set; } = "";

        public string TaxCode => Load().GetAttribute("TaxCode");

        public string Corporation => Load().GetAttribute("Corporation");

        public CTaxCardMode TaxMode
        {
            get
            {
                string mode = Load().GetAttribute("TaxMode");
                return mode == "" ? CTaxCardMode.tacmNone : (CTaxCardMode)Enum.Parse(typeof(CTaxCardMode), mode);
            }
        }

        public DateTime TaxClock => Clock(Load());

        public DateTime GetCardClock() => TaxClock;

        public string RegionCode => Load().GetAttribute("RegionCode");

        /// <summary>The day the card took effect, yyyyMMdd.</summary>
        public string CardEffectDate => Load().GetAttribute("EffectDate");

        public TaxSQInfo SQInfo => new TaxSQInfo { ZGJGDMMC = Load().GetAttribute("ZGJGDMMC"), DHYBZ = Load().GetAttribute("DHYBZ") };

        public string Address => Load().GetAttribute("Address");

        public string Telephone => Load().GetAttribute("Telephone");

        public string BankAccount => Load().GetAttribute("BankAccount");

        /// <summary>Writes the corporation's address, telephone and bank account to the card.</summary>
        public void WriteCorpInfo(string address, string telephone, string bankAccount)
        {
            XmlElement card = Load();
            card.SetAttribute("Address", address);
            card.SetAttribute("Telephone", telephone);
            card.SetAttribute("BankAccount", bankAccount);
            card.OwnerDocument.Save(StateFile);
            Succeed("");
        }

        /// <summary>Registers the card with the bureau's registration code: the stand-in verifies none (9105).</summary>
        public void Register(string regCode)
        {
            Fail(9105);
        }

        public SQXXLIST QYLX
        {
            get
            {
                XmlElement card = Load();
                return new SQXXLIST
                {
                    ISZYFP = Kind(card, 0) != null,
                    ISPTFP = Kind(card, 2) != null,
                    ISHY = Kind(card, 11) != null,
                    ISJDC = Kind(card, 12) != null,
                    ISPTFPJSP = Kind(card, 41) != null,
                    ISPTFPDZ = Kind(card, 51) != null || Kind(card, 61) != null,
                    ISTDQY = card.GetAttribute("ISTDQY") == "1"
                };
            }
        }

        /// <summary>The electronic kind on the card: 61, 51, or 0 when there is none.</summary>
        public int InvEleKindCode
        {
            get
            {
                XmlElement card = Load();
                return Kind(card, 61) != null ? 61 : Kind(card, 51) != null ? 51 : 0;
            }
        }

        public TaxStateInfo StateInfo => GetStateInfo(false);

        public TaxStateInfo GetStateInfo(bool refresh)
        {
            XmlElement card = Load();
            DateTime today = Clock(card).Date;
            TaxStateInfo info = new TaxStateInfo();
            foreach (XmlElement kind in card.SelectNodes("InvType"))
            {
                byte code = byte.Parse(kind.GetAttribute("Code"));
                ushort rep = (ushort)(kind.GetAttribute("RepInfo") == "1" ? 1 : 0);
                info.InvTypeInfo.Add(new InvTypeInfo
                {
                    InvType = code,
                    IsRepTime = (ushort)(rep == 0 && today >= NextCSDate(kind) ? 1 : 0),
                    IsLockTime = (ushort)(today > Date(kind, "LockDate", DateTime.MaxValue) ? 1 : 0),
                    ICRepInfo = code == 41 ? (ushort)0 : rep,
                    JSPRepInfo = code == 41 ? rep : (ushort)0
                });
                info.ICRepInfo |= rep;
            }
            return info;
        }

        /// <summary>The kind's last reporting date and the day its next period opens (yyyy-MM-dd); empty when the kind is not on the card.</summary>
        public List<string> GetCSDate(int invType)
        {
            XmlElement kind = Kind(Load(), invType);
            if (kind == null)
            {
                return new List<string>();
            }
            return new List<string> { Date(kind, "CSDate", DateTime.MinValue).ToString("yyyy-MM-dd"), NextCSDate(kind).ToString("yyyy-MM-dd") };
        }

        /// <summary>
        /// 抄税: the tax period (yyyyMM) of the kind's report data: the reported one while it waits
        /// for clearing, else the month before the clock's month once the period is open.
        /// </summary>
        public string ReadRepData(int invType)
        {
            XmlElement card = Load();
            XmlElement kind = Kind(card, invType);
            if (kind == null)
            {
                return Fail(9101);
            }
            if (kind.GetAttribute("RepInfo") == "1")
            {
                return Succeed(Period(Date(kind, "CSDate", DateTime.MinValue)));
            }
            DateTime today = Clock(card).Date;
            return today < NextCSDate(kind) ? Fail(9102) : Succeed(Period(today));
        }

        /// <summary>The bureau accepted the kind's report: reported today, waiting for clearing.</summary>
        public void WriteRepResult(int invType)
        {
            XmlElement card = Load();
            XmlElement kind = Kind(card, invType);
            if (kind == null)
            {
                Fail(9101);
                return;
            }
            kind.SetAttribute("CSDate", Clock(card).ToString("yyyy-MM-dd"));
            kind.SetAttribute("RepInfo", "1");
            card.OwnerDocument.Save(StateFile);
            Succeed("");
        }

        /// <summary>
        /// 清卡: writes the bureau's clearing answer; it must carry
        /// MD5(tax code + kind + reported period + new lock date) as upper-case hex.
        /// </summary>
        public void WriteClearResult(int invType, string lockDate, string qkxx)
        {
            XmlElement card = Load();
            XmlElement kind = Kind(card, invType);
            if (kind == null || kind.GetAttribute("RepInfo") != "1")
            {
                Fail(kind == null ? 9101 : 9104);
                return;
            }
            string period = Period(Date(kind, "CSDate", DateTime.MinValue));
            DateTime date;
            if (!DateTime.TryParseExact(lockDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || qkxx != Md5(card.GetAttribute("TaxCode") + invType + period + lockDate))
            {
                Fail(9103);
                return;
            }
            kind.SetAttribute("RepInfo", "0");
            kind.SetAttribute("LockDate", lockDate);
            card.OwnerDocument.Save(StateFile);
            Succeed("");
        }

        string Fail(int code)
        {
            RetCode = code;
            ErrCode = "TCD_" + code;
            return "";
        }

        string Succeed(string value)
        {
            RetCode = 0;
            ErrCode = "";
            return value;
        }

        static XmlElement Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(StateFile))
            {
                doc.Load(StateFile);
            }
            else
            {
                doc.LoadXml("<TaxCard TaxMode=\"tacmNone\" />");
            }
            return doc.DocumentElement;
        }

        static XmlElement Kind(XmlElement card, int code)
        {
            foreach (XmlElement kind in card.SelectNodes("InvType"))
            {
                if (kind.GetAttribute("Code") == code.ToString())
                {
                    return kind;
                }
            }
            return null;
        }

        static DateTime Clock(XmlElement card)
        {
            string clock = card.GetAttribute("Clock");
            return clock == "" ? DateTime.Now : DateTime.Parse(clock, CultureInfo.InvariantCulture);
        }

        static DateTime Date(XmlElement kind, string name, DateTime unset)
        {
            string value = kind.GetAttribute(name);
            return value == "" ? unset : DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static DateTime NextCSDate(XmlElement kind)
        {
            DateTime last = Date(kind, "CSDate", DateTime.MinValue);
            return new DateTime(last.Year, last.Month, 1).AddMonths(1);
        }

        static string Period(DateTime reportDate) => reportDate.AddMonths(-1).ToString("yyyyMM");

        static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }
    }
}
