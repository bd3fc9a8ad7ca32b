/*
 * Stand-in for the members of the tax-control device (Alritec.FTaxBase, TaxCardPlatform) that the
 * invoice-volume plug-in (007) calls, written for this project. They work on the same card file
 * TaxCard.xml as TaxCard.cs: the invoice volumes in the card, on the inserted transfer medium, on
 * each extension machine, and the volumes waiting for a confirmation (unlocked volumes):
 *
 *   <TaxCard ... Machine="0 main, n extension machine n" DriverVersion=".." SoftVersion=".."
 *            CompressCode=".." InvControlNum=".." TBRegFlag="0|1" OffLineInv="0|1">
 *     <InvType Code=".." AmountLimit="yuan" ... />                the kinds (TaxCard.cs)
 *     <Stock> <Volume .../> </Stock>                              the volumes in the card
 *     <Medium> <Volume State=".." .../> </Medium>                 the inserted medium (absent: none)
 *     <Machine No="1"> <Volume .../> </Machine>                   one per extension machine
 *     <Unlock Area=".." Kind=".." TypeCode=".." HeadCode=".." Count=".." Machine=".." />
 *   </TaxCard>
 *   Volume: InvType TypeCode HeadCode Number (invoices left) BuyNumber BuyDate (yyyy-MM-dd) Status.
 *   Medium State: Bought (sold by the tax office, read into the card by InvRead), Allotted (written
 *   by InvAllot for an extension machine), Returned (written by InvReturn for the tax office),
 *   Reclaim (put back by an extension machine, taken in by InvReclaim). InvRevoke takes the
 *   Allotted and Returned ones back into the card.
 *   Unlock Area: Download (read from downloaded data, waiting for the server's confirmation),
 *   Allot (allotted by this card, the main machine, to an extension machine), SubReturn (an extension machine's volume being returned to its main
 *   machine: on the main machine from its Machine element, on an extension machine from its own
 *   stock), MainReturn (a volume of this card being returned to the tax office).
 *
 * A volume's buffer (UnlockInvoice.Buffer, downloaded data) is the UTF-8 text
 * "kind,typecode,headcode,count[,machine]"; an empty buffer means nothing is waiting. A
 * confirmation is the UTF-8 upper-case hex MD5 of tax code + Base64 of the waiting volume's buffer.
 * RetCode/ErrCode ("TCD_<code>") after each call: 0 done, 510 some medium volumes refused (already
 * in the card), 9103 the confirmation does not match, 9104 nothing waiting, 9201 no medium
 * inserted, 9301 no such volume in the card, 9302 the start is not the volume's first number,
 * 9303 a count of zero or more than the volume holds, 9311 no such extension machine, 9312 the
 * range is not in the card, 9501 unreadable data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Alritec.FTaxBase
{
    /// <summary>The invoice kinds by their card codes; the callers name each kind several ways.</summary>
    public enum InvoiceType
    {
        special = 0,
        common = 2,
        transportation = 11,
        vehicle = 12,
        volticket = 41,
        Electronic = 51,
        Special = special,
        SpecialVAT = special,
        Common = common,
        CommonVAT = common,
        vehiclesales = vehicle,
        Vehicle = vehicle,
        Roll = volticket,
        OrdinaryRoll = volticket,
        InvoiceType_CommonRoll = volticket
    }

    /// <summary>One invoice volume: kind, type code, first number, invoices left, bought, date, status.</summary>
    public class InvVolumeApp
    {
        public byte InvType;
        public string TypeCode;
        public uint HeadCode;
        public ushort Number;
        public int BuyNumber;
        public DateTime BuyDate;
        public char Status;
    }

    /// <summary>A volume waiting for a confirmation; Buffer is empty when none is waiting.</summary>
    public class UnlockInvoice
    {
        public int Kind;
        public string TypeCode = "";
        public string Number = "0";
        public int Count;
        public int Machine;
        public byte[] Buffer = new byte[0];
    }

    /// <summary>A medium volume the card refused.</summary>
    public class NoReadInvStock
    {
        public byte InvType;
        public string TypeCode;
        public uint HeadCode;
        public ushort Number;
    }

    /// <summary>The refused medium volumes of one kind.</summary>
    public class InvStockRepeat
    {
        public byte InvType;
        public List<NoReadInvStock> ErrInfo = new List<NoReadInvStock>();
    }

    /// <summary>What InvRead took in and what it refused.</summary>
    public class InvReadReValue
    {
        public List<InvVolumeApp> ReadNewInvStock = new List<InvVolumeApp>();
        public List<InvStockRepeat> NoReadInvStock = new List<InvStockRepeat>();
    }

    /// <summary>A kind's authorisation: the kind and the highest amount of one invoice.</summary>
    public class PZSQType
    {
        public InvoiceType invType;
        public double InvAmountLimit;
        /// <summary>The kind's authorised tax rates (SQSL), e.g. 0.13,0.09,0.06;0.03.</summary>
        public string TaxRate;
    }

    public class InvSQInfo
    {
        public List<PZSQType> PZSQType = new List<PZSQType>();
    }

    public partial class TaxSQInfo
    {
        /// <summary>One authorisation per kind on the card (AmountLimit, 0 when unset; SQSL).</summary>
        public List<PZSQType> PZSQType => TaxCard.State().SelectNodes("InvType").Cast<XmlElement>()
            .Select(k => new PZSQType { invType = (InvoiceType)int.Parse(k.GetAttribute("Code")), InvAmountLimit = k.GetAttribute("AmountLimit") == "" ? 0 : double.Parse(k.GetAttribute("AmountLimit"), CultureInfo.InvariantCulture), TaxRate = k.GetAttribute("SQSL") })
            .ToList();
    }

    public partial class TaxStateInfo
    {
        /// <summary>1 on the main machine (Machine 0).</summary>
        public int IsMainMachine => TaxCard.IsMain(TaxCard.State()) ? 1 : 0;

        /// <summary>1 when extension machines are set up.</summary>
        public int IsWithChild => MachineNumber > 0 ? 1 : 0;

        /// <summary>The number of extension machines.</summary>
        public int MachineNumber => TaxCard.State().SelectNodes("Machine").Count;

        public string DriverVersion => TaxCard.Attribute("DriverVersion", "SKP-V2.01-250501");

        /// <summary>1: the medium is chosen by the user (JSP/BSP).</summary>
        public int TBRegFlag => TaxCard.State().GetAttribute("TBRegFlag") == "1" ? 1 : 0;

        /// <summary>1: the special or ordinary kind is past its lock date.</summary>
        public int IsLockReached => InvTypeInfo.Any(k => (k.InvType == 0 || k.InvType == 2) && k.IsLockTime == 1) ? 1 : 0;

        /// <summary>1: the special or ordinary kind's reporting period is open.</summary>
        public int IsRepReached => InvTypeInfo.Any(k => (k.InvType == 0 || k.InvType == 2) && k.IsRepTime == 1) ? 1 : 0;
    }

    public partial class TaxCard
    {
        internal static XmlElement State() => Load();

        internal static string Attribute(string name, string unset)
        {
            string value = Load().GetAttribute(name);
            return value == "" ? unset : value;
        }

        public int Machine => int.Parse(Attribute("Machine", "0"));

        public string SoftVersion => Attribute("SoftVersion", "V2.0.00");

        public string CompressCode => Attribute("CompressCode", Md5(TaxCode).Substring(0, 12));

        public string GetInvControlNum() => Attribute("InvControlNum", TaxCode + Machine.ToString("000"));

        /// <summary>The first nine bytes of the MD5 of the tax code.</summary>
        public byte[] Get9BitHashTaxCode() => Encoding.ASCII.GetBytes(Md5(TaxCode)).Take(9).ToArray();

        /// <summary>Invoices issued offline and not uploaded yet.</summary>
        public bool IsOffLineInv() => Load().GetAttribute("OffLineInv") == "1";

        /// <summary>The card's authorisation for a download request: MD5 of tax code, machine and the card's day.</summary>
        public byte[] NInvGetAuthorization()
        {
            Succeed("");
            return Encoding.UTF8.GetBytes(Md5(TaxCode + Machine + TaxClock.ToString("yyyyMMdd")));
        }

        /// <summary>Whether count more volumes of the kind fit (ten a kind); total: how many still fit.</summary>
        public string CanWriteInvCount(InvoiceType type, int count, out bool canWrite, out long total)
        {
            total = 10 - Volumes(Load(), "Stock").Count(v => v.GetAttribute("InvType") == ((int)type).ToString());
            canWrite = count <= total;
            return Succeed("0000");
        }

        public List<InvVolumeApp> GetInvStock()
        {
            List<InvVolumeApp> stock = Volumes(Load(), "Stock").Select(ToApp).ToList();
            Succeed("");
            return stock;
        }

        /// <summary>
        /// Without data: reads the Bought volumes of the medium into the card, refusing those whose
        /// numbers are in the card already (510). With data (a download): the volume waits for its
        /// confirmation.
        /// </summary>
        public InvReadReValue InvRead(string deviceType, byte[] data, int length, int invType)
        {
            XmlElement card = Load();
            InvReadReValue result = new InvReadReValue();
            if (data != null)
            {
                string[] volume = Parse(data, 4);
                if (volume == null)
                {
                    Fail(9501);
                    return result;
                }
                Unlock(card, "Download", invType, volume[1], volume[2], volume[3], "0");
                card.OwnerDocument.Save(StateFile);
                result.ReadNewInvStock.Add(ToApp(UnlockOf(card, "Download", invType)));
                Succeed("");
                return result;
            }
            XmlElement medium = (XmlElement)card.SelectSingleNode("Medium");
            if (medium == null)
            {
                Fail(9201);
                return result;
            }
            foreach (XmlElement volume in Volumes(card, "Medium").Where(v => v.GetAttribute("State") == "Bought"))
            {
                InvVolumeApp app = ToApp(volume);
                if (Volumes(card, "Stock").Any(v => Overlaps(ToApp(v), app)))
                {
                    InvStockRepeat kind = result.NoReadInvStock.FirstOrDefault(k => k.InvType == app.InvType);
                    if (kind == null)
                    {
                        result.NoReadInvStock.Add(kind = new InvStockRepeat { InvType = app.InvType });
                    }
                    kind.ErrInfo.Add(new NoReadInvStock { InvType = app.InvType, TypeCode = app.TypeCode, HeadCode = app.HeadCode, Number = app.Number });
                    continue;
                }
                volume.RemoveAttribute("State");
                Area(card, "Stock").AppendChild(volume);
                result.ReadNewInvStock.Add(app);
            }
            card.OwnerDocument.Save(StateFile);
            if (result.NoReadInvStock.Count > 0)
            {
                Fail(510);
            }
            else
            {
                Succeed("");
            }
            return result;
        }

        /// <summary>Writes count invoices from the first number of the card's volume at index to the medium.</summary>
        public bool InvAllot(int index, string startNo, int count, string deviceType)
        {
            XmlElement card = Load();
            XmlElement volume = Volumes(card, "Stock").ElementAtOrDefault(index);
            uint start;
            if (card.SelectSingleNode("Medium") == null || volume == null)
            {
                return Done(card.SelectSingleNode("Medium") == null ? 9201 : 9301);
            }
            InvVolumeApp app = ToApp(volume);
            if (!uint.TryParse(startNo, out start) || start != app.HeadCode)
            {
                return Done(9302);
            }
            if (count <= 0 || count > app.Number)
            {
                return Done(9303);
            }
            XmlElement allotted = (XmlElement)volume.CloneNode(false);
            allotted.SetAttribute("Number", count.ToString());
            allotted.SetAttribute("BuyNumber", count.ToString());
            allotted.SetAttribute("State", "Allotted");
            Area(card, "Medium").AppendChild(allotted);
            Take(volume, count);
            card.OwnerDocument.Save(StateFile);
            return Done(0);
        }

        /// <summary>Writes the card's volume at index to the medium, for the tax office.</summary>
        public bool InvReturn(int index, string medium)
        {
            XmlElement card = Load();
            XmlElement volume = Volumes(card, "Stock").ElementAtOrDefault(index);
            if (card.SelectSingleNode("Medium") == null || volume == null)
            {
                return Done(card.SelectSingleNode("Medium") == null ? 9201 : 9301);
            }
            volume.SetAttribute("State", "Returned");
            Area(card, "Medium").AppendChild(volume);
            card.OwnerDocument.Save(StateFile);
            return Done(0);
        }

        /// <summary>Takes into the card the volumes that extension machines put back on the medium.</summary>
        public List<InvVolumeApp> InvReclaim(string deviceType) => FromMedium("Reclaim");

        /// <summary>Resets the medium: the volumes this card wrote to it (allotted, returned) come back into the card.</summary>
        public List<InvVolumeApp> InvRevoke(string deviceType) => FromMedium("Allotted", "Returned");

        /// <summary>The downloaded volume of the kind waiting for its confirmation.</summary>
        public UnlockInvoice NInvGetUnlockInvoice(int invType) => Waiting(Load(), "Download", invType);

        /// <summary>The allotment this main machine made to an extension machine, waiting for its confirmation.</summary>
        public UnlockInvoice NInvSearchUnlockFromMain() => Waiting(Load(), "Allot", null);

        /// <summary>Confirms the waiting volume of the kind (downloaded, or allotted by this card).</summary>
        public void NInvWirteConfirmResult(int invType, byte[] confirm, int length)
        {
            XmlElement card = Load();
            foreach (string area in new[] { "Download", "Allot" })
            {
                XmlElement unlock = UnlockOf(card, area, invType);
                if (unlock != null && Confirms(card, unlock, confirm))
                {
                    Settle(card, unlock, area != "Allot");
                    return;
                }
            }
            Fail(card.SelectNodes("Unlock").Count == 0 ? 9104 : 9103);
        }

        /// <summary>
        /// Allots the numbers start to end of the kind, from the first number of a card volume, to
        /// extension machine machineNo; the allotment waits for its confirmation. The allocation
        /// window calls it (type code, first number, count, kind, extension machine): when only the
        /// last argument names an extension machine, the arguments are read that way.
        /// </summary>
        public UnlockInvoice NInvAllotToSubMachine(string machineNo, long start, long end, InvoiceType type, int machineType)
        {
            XmlElement card = Load();
            XmlElement machine = SubMachine(card, machineNo.Trim());
            string typeCode = null;
            if (machine == null && SubMachine(card, machineType.ToString()) != null)
            {
                machine = SubMachine(card, machineType.ToString());
                typeCode = machineNo.Trim();
                end = start + end - 1;
            }
            XmlElement volume = Volumes(card, "Stock").FirstOrDefault(v => v.GetAttribute("InvType") == ((int)type).ToString() && ToApp(v).HeadCode == start
                && (typeCode == null || v.GetAttribute("TypeCode") == typeCode));
            if (machine == null || volume == null || end < start || end - start + 1 > ToApp(volume).Number)
            {
                Fail(machine == null ? 9311 : 9312);
                return new UnlockInvoice();
            }
            int count = (int)(end - start + 1);
            XmlElement allotted = (XmlElement)machine.AppendChild(volume.CloneNode(false));
            allotted.SetAttribute("Number", count.ToString());
            allotted.SetAttribute("BuyNumber", count.ToString());
            Unlock(card, "Allot", (int)type, volume.GetAttribute("TypeCode"), start.ToString(), count.ToString(), machine.GetAttribute("No"));
            Take(volume, count);
            card.OwnerDocument.Save(StateFile);
            return Waiting(card, "Allot", (int)type);
        }

        /// <summary>The extension machine's volume being returned to this card.</summary>
        public UnlockInvoice NRetInvGetSubUnlocks() => Waiting(Load(), "SubReturn", null);

        /// <summary>
        /// Starts returning a volume of an extension machine to its main machine: on the main
        /// machine the volume of extension machine n, on an extension machine its own card volume
        /// at index n.
        /// </summary>
        public UnlockInvoice NRetInvSubMachineReturnInvVol(int n)
        {
            XmlElement card = Load();
            bool main = IsMain(card);
            XmlElement machine = main ? SubMachine(card, n.ToString()) : card;
            XmlElement volume = machine == null ? null : main ? (XmlElement)machine.SelectSingleNode("Volume") : Volumes(card, "Stock").ElementAtOrDefault(n);
            if (volume == null)
            {
                Fail(machine == null ? 9311 : 9301);
                return new UnlockInvoice();
            }
            volume.ParentNode.RemoveChild(volume);
            Unlock(card, "SubReturn", int.Parse(volume.GetAttribute("InvType")), volume.GetAttribute("TypeCode"), volume.GetAttribute("HeadCode"), volume.GetAttribute("Number"),
                main ? n.ToString() : card.GetAttribute("Machine"));
            card.OwnerDocument.Save(StateFile);
            return Waiting(card, "SubReturn", null);
        }

        /// <summary>Confirms the return of the extension machine's volume: it joins the main machine's stock, or leaves the extension machine.</summary>
        public void NRetInvWriteSubResult(byte[] confirm) => Confirm("SubReturn", confirm, IsMain(Load()));

        /// <summary>The card's volume being returned to the tax office.</summary>
        public UnlockInvoice NRetInvGetMainUnlocks() => Waiting(Load(), "MainReturn", null);

        /// <summary>Starts returning to the tax office the card's numbers the data names ("kind,typecode,head,count").</summary>
        public UnlockInvoice NRetInvGetFromSubMachine(int invType, byte[] data)
        {
            XmlElement card = Load();
            string[] wanted = Parse(data, 4);
            XmlElement volume = wanted == null ? null : Volumes(card, "Stock").FirstOrDefault(v => v.GetAttribute("TypeCode") == wanted[1] && v.GetAttribute("HeadCode") == wanted[2]);
            if (volume == null || int.Parse(wanted[3]) > ToApp(volume).Number || int.Parse(wanted[3]) <= 0)
            {
                Fail(wanted == null ? 9501 : 9312);
                return new UnlockInvoice();
            }
            Unlock(card, "MainReturn", invType, wanted[1], wanted[2], wanted[3], "0");
            Take(volume, int.Parse(wanted[3]));
            card.OwnerDocument.Save(StateFile);
            return Waiting(card, "MainReturn", null);
        }

        /// <summary>Confirms the return to the tax office: the volume leaves the card.</summary>
        public void NRetInvWriteMainResult(byte[] confirm) => Confirm("MainReturn", confirm, false);

        bool Done(int code)
        {
            if (code == 0)
            {
                Succeed("");
            }
            else
            {
                Fail(code);
            }
            return code == 0;
        }

        List<InvVolumeApp> FromMedium(params string[] states)
        {
            XmlElement card = Load();
            if (card.SelectSingleNode("Medium") == null)
            {
                Fail(9201);
                return new List<InvVolumeApp>();
            }
            List<InvVolumeApp> taken = new List<InvVolumeApp>();
            foreach (XmlElement volume in Volumes(card, "Medium").Where(v => states.Contains(v.GetAttribute("State"))))
            {
                volume.RemoveAttribute("State");
                Area(card, "Stock").AppendChild(volume);
                taken.Add(ToApp(volume));
            }
            card.OwnerDocument.Save(StateFile);
            Succeed("");
            return taken;
        }

        void Confirm(string area, byte[] confirm, bool intoStock)
        {
            XmlElement card = Load();
            XmlElement unlock = UnlockOf(card, area, null);
            if (unlock == null || !Confirms(card, unlock, confirm))
            {
                Fail(unlock == null ? 9104 : 9103);
                return;
            }
            Settle(card, unlock, intoStock);
        }

        /// <summary>Ends the wait: the volume joins the stock (bought today) or leaves the card.</summary>
        void Settle(XmlElement card, XmlElement unlock, bool intoStock)
        {
            if (intoStock)
            {
                XmlElement volume = card.OwnerDocument.CreateElement("Volume");
                volume.SetAttribute("InvType", unlock.GetAttribute("Kind"));
                volume.SetAttribute("TypeCode", unlock.GetAttribute("TypeCode"));
                volume.SetAttribute("HeadCode", unlock.GetAttribute("HeadCode"));
                volume.SetAttribute("Number", unlock.GetAttribute("Count"));
                volume.SetAttribute("BuyNumber", unlock.GetAttribute("Count"));
                volume.SetAttribute("BuyDate", Clock(card).ToString("yyyy-MM-dd"));
                volume.SetAttribute("Status", "1");
                Area(card, "Stock").AppendChild(volume);
            }
            card.RemoveChild(unlock);
            card.OwnerDocument.Save(StateFile);
            Succeed("");
        }

        bool Confirms(XmlElement card, XmlElement unlock, byte[] confirm)
        {
            string expected = Md5(card.GetAttribute("TaxCode") + Convert.ToBase64String(Buffer(unlock)));
            return confirm != null && Encoding.UTF8.GetString(confirm) == expected;
        }

        UnlockInvoice Waiting(XmlElement card, string area, int? kind)
        {
            XmlElement unlock = UnlockOf(card, area, kind);
            Succeed("");
            if (unlock == null)
            {
                return new UnlockInvoice { Kind = kind ?? 0 };
            }
            return new UnlockInvoice
            {
                Kind = int.Parse(unlock.GetAttribute("Kind")),
                TypeCode = unlock.GetAttribute("TypeCode"),
                Number = unlock.GetAttribute("HeadCode"),
                Count = int.Parse(unlock.GetAttribute("Count")),
                Machine = int.Parse(unlock.GetAttribute("Machine")),
                Buffer = Buffer(unlock)
            };
        }

        static byte[] Buffer(XmlElement unlock) => Encoding.UTF8.GetBytes(string.Join(",", unlock.GetAttribute("Kind"), unlock.GetAttribute("TypeCode"),
            unlock.GetAttribute("HeadCode"), unlock.GetAttribute("Count"), unlock.GetAttribute("Machine")));

        internal static bool IsMain(XmlElement card) => card.GetAttribute("Machine") is string m && (m == "" || m == "0");

        static XmlElement SubMachine(XmlElement card, string no) => card.SelectNodes("Machine").Cast<XmlElement>().FirstOrDefault(m => m.GetAttribute("No") == no);

        static XmlElement UnlockOf(XmlElement card, string area, int? kind) => card.SelectNodes("Unlock").Cast<XmlElement>()
            .FirstOrDefault(u => u.GetAttribute("Area") == area && (kind == null || u.GetAttribute("Kind") == kind.ToString()));

        /// <summary>Puts a volume to wait in the area, in place of the one of that kind waiting there.</summary>
        static void Unlock(XmlElement card, string area, int kind, string typeCode, string head, string count, string machine)
        {
            XmlElement old = UnlockOf(card, area, kind);
            if (old != null)
            {
                card.RemoveChild(old);
            }
            XmlElement unlock = (XmlElement)card.AppendChild(card.OwnerDocument.CreateElement("Unlock"));
            unlock.SetAttribute("Area", area);
            unlock.SetAttribute("Kind", kind.ToString());
            unlock.SetAttribute("TypeCode", typeCode);
            unlock.SetAttribute("HeadCode", head);
            unlock.SetAttribute("Count", count);
            unlock.SetAttribute("Machine", machine);
        }

        /// <summary>The fields of the buffer text; null when it holds fewer than count or non-numeric numbers.</summary>
        static string[] Parse(byte[] data, int count)
        {
            string[] fields = data == null ? new string[0] : Encoding.UTF8.GetString(data).Split(',');
            uint number;
            return fields.Length >= count && fields.Skip(2).Take(count - 2).All(f => uint.TryParse(f, out number)) && byte.TryParse(fields[0], out byte kind) ? fields : null;
        }

        /// <summary>Takes count invoices from the front of the volume; an emptied volume leaves the card.</summary>
        static void Take(XmlElement volume, int count)
        {
            InvVolumeApp app = ToApp(volume);
            volume.SetAttribute("HeadCode", (app.HeadCode + (uint)count).ToString());
            volume.SetAttribute("Number", (app.Number - count).ToString());
            if (app.Number == count)
            {
                volume.ParentNode.RemoveChild(volume);
            }
        }

        static bool Overlaps(InvVolumeApp a, InvVolumeApp b) => a.TypeCode == b.TypeCode && a.HeadCode < b.HeadCode + b.Number && b.HeadCode < a.HeadCode + a.Number;

        static XmlElement Area(XmlElement card, string name) => (XmlElement)card.SelectSingleNode(name) ?? (XmlElement)card.AppendChild(card.OwnerDocument.CreateElement(name));

        static List<XmlElement> Volumes(XmlElement card, string area) => card.SelectNodes(area + "/Volume").Cast<XmlElement>().ToList();

        static InvVolumeApp ToApp(XmlElement volume)
        {
            string date = volume.GetAttribute("BuyDate");
            string status = volume.GetAttribute("Status");
            return new InvVolumeApp
            {
                InvType = byte.Parse(volume.GetAttribute(volume.HasAttribute("Kind") ? "Kind" : "InvType")),
                TypeCode = volume.GetAttribute("TypeCode"),
                HeadCode = uint.Parse(volume.GetAttribute("HeadCode")),
                Number = ushort.Parse(volume.GetAttribute(volume.HasAttribute("Count") ? "Count" : "Number")),
                BuyNumber = int.Parse(volume.GetAttribute(volume.HasAttribute("Count") ? "Count" : "BuyNumber")),
                BuyDate = date == "" ? DateTime.MinValue : DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                Status = status == "" ? '1' : status[0]
            };
        }
    }
}

namespace TaxCardPlatform
{
    using Alritec.FTaxBase;

    /// <summary>The platform's access to the program's card.</summary>
    public static class TaxCardFacade
    {
        static readonly TaxCard card = new TaxCard();

        public static TaxCard GetTaxCard() => card;

        public static TaxStateInfo GetTaxStateInfo() => card.StateInfo;
    }
}
