/*
 * Stand-in for the tax-control device members the invoice-issuing plug-in (Fptk) calls, written
 * for this project; the rest of the card is in TaxCard.cs. Read from and written to TaxCard.xml:
 *
 *   <TaxCard ... OldTaxCode=".."
 *            ECardType="Invalid|Ukey|TaxCard" QZD="0|1" CompanyType="0|1"
 *            QYLX="NCPSG,NCPXS,SNY,TLQY,XGM,XT (the extra enterprise flags the card carries)">
 *     <InvType Code=".." CurCode="current invoice code" CurNum="current number" EndNum="last number"
 *              SQSL="authorised rates: the current ones separated by , and after a ; the earlier
 *                    ones, e.g. 0.13,0.09,0.06;0.03" ... />
 *   </TaxCard>
 *
 * The stock of a kind runs from CurNum to EndNum. IssueInvoice writes an invoice of the kind: it
 * must carry the kind's current code and number, the kind must have stock and must not be locked;
 * the card then moves to the next number and returns the invoice's cipher text (and check code),
 * both computed from what it was given. Failures set RetCode/ErrCode as in TaxCard.cs: 9101 kind
 * not on the card, 9106 no stock, 9107 not the current code and number, 9108 the kind is locked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Alritec.FTaxBase
{
    /// <summary>The kind of medium the card is.</summary>
    public enum ECardType
    {
        ECardType_Invalid = 0,
        ECardType_Ukey = 1,
        ECardType_TaxCard = 2
    }

    /// <summary>A kind's current invoice code and number and the last number of its stock.</summary>
    public class InvCodeNum
    {
        public string InvTypeCode;
        public string InvNum;
        public string EndNum;
    }

    public partial class SQXXLIST
    {
        public bool ISNCPSG => TaxCard.HasFlag("NCPSG");

        public bool ISNCPXS => TaxCard.HasFlag("NCPXS");

        public bool ISSNY => TaxCard.HasFlag("SNY");

        public bool ISTLQY => TaxCard.HasFlag("TLQY");

        public bool ISXGM => TaxCard.HasFlag("XGM");

        public bool ISXT => TaxCard.HasFlag("XT");
    }

    public partial class TaxStateInfo
    {
        /// <summary>The card's company type (CompanyType; 0 when absent).</summary>
        public int CompanyType
        {
            get
            {
                int type;
                return int.TryParse(TaxCard.Card().GetAttribute("CompanyType"), out type) ? type : 0;
            }
        }
    }

    public partial class TaxCard
    {
        public string OldTaxCode => Load().GetAttribute("OldTaxCode");

        public ECardType ECardType
        {
            get
            {
                string type = Load().GetAttribute("ECardType");
                return type == "" ? ECardType.ECardType_TaxCard : (ECardType)Enum.Parse(typeof(ECardType), "ECardType_" + type);
            }
        }

        /// <summary>Whether the company issues under the small-scale threshold (QZD="1").</summary>
        public bool IsQZD() => Load().GetAttribute("QZD") == "1";

        /// <summary>
        /// The current code and number of the kind whose card code is the value of kind (any enum
        /// whose values are card codes); both null, with 9101 or 9106, when the kind is not on the
        /// card or has no stock left.
        /// </summary>
        public InvCodeNum GetCurrentInvCode(Enum kind)
        {
            XmlElement element = Kind(Load(), Convert.ToInt32(kind));
            if (element == null)
            {
                Fail(9101);
                return new InvCodeNum();
            }
            if (Stock(element) <= 0)
            {
                Fail(9106);
                return new InvCodeNum();
            }
            Succeed("");
            return new InvCodeNum { InvTypeCode = element.GetAttribute("CurCode"), InvNum = element.GetAttribute("CurNum"), EndNum = element.GetAttribute("EndNum") };
        }

        /// <summary>
        /// Writes an invoice of the kind with the given code and number: returns its cipher text and
        /// gives its check code, both made from the invoice's data and the card's tax code; the card
        /// moves on to the next number. Empty text and the card's error on failure.
        /// </summary>
        public string IssueInvoice(int kind, string code, string number, string amount, string tax, string buyerTaxCode, out string checkCode)
        {
            checkCode = "";
            XmlElement card = Load();
            XmlElement element = Kind(card, kind);
            if (element == null)
            {
                return Fail(9101);
            }
            if (Stock(element) <= 0)
            {
                return Fail(9106);
            }
            long current;
            if (code != element.GetAttribute("CurCode") || !long.TryParse(number, out current) || current != long.Parse(element.GetAttribute("CurNum")))
            {
                return Fail(9107);
            }
            if (Clock(card).Date > Date(element, "LockDate", DateTime.MaxValue))
            {
                return Fail(9108);
            }
            string curNum = element.GetAttribute("CurNum");
            element.SetAttribute("CurNum", (current + 1).ToString(new string('0', curNum.Length)));
            card.OwnerDocument.Save(StateFile);
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", card.GetAttribute("TaxCode"), kind, code, number, amount, tax, buyerTaxCode)));
            }
            checkCode = string.Concat(hash.Take(10).Select(b => (b % 100).ToString("00")));
            return Succeed(Convert.ToBase64String(hash));
        }

        static long Stock(XmlElement kind)
        {
            long current, end;
            return long.TryParse(kind.GetAttribute("CurNum"), out current) && long.TryParse(kind.GetAttribute("EndNum"), out end) ? end - current + 1 : 0;
        }

        internal static XmlElement Card() => Load();

        internal static IEnumerable<XmlElement> Kinds() => Load().SelectNodes("InvType").Cast<XmlElement>();

        internal static bool HasFlag(string flag) => Load().GetAttribute("QYLX").Split(',').Select(f => f.Trim()).Contains(flag);
    }
}
