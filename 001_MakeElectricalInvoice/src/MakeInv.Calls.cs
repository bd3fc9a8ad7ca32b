/*
 * The members the other pieces call and none held, and the two calls IMakeInv declares that no
 * piece wrote. CheckCardStatus opens the card before each job and DisonnectKP lets it go after;
 * TryInitialize opens the database before a query. BuildInvoiceInfoXml answers GetElectronicInvoiceInfo from
 * the tax bureau's record of the invoice (QueryInvoiceTable) and BuildCardStatusXml answers
 * getCardStatus from the card. QueryDeviceInfo reports or clears the card's invoice areas with the
 * tax bureau through the remote-reporting plug-in's RemoteReport: ReportInvoiceData reports them
 * (抄报), ReportInvoiceMonitoring, the same call with the monitoring flag set, clears them (清卡,
 * the bureau's monitoring data written back). QueryInvoiceByNumber is GetElectronicInvoiceInfo
 * for one invoice kind. SendVolumeQuery and ParseVolumes give buyInvoice's request loop the
 * volumes the bureau offers this card, as the invoice-volume plug-in's download list asks for them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Fwkp.Yccb;
using StatusCodes;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        /// <summary>Set while ReportInvoiceMonitoring runs ReportInvoiceData: the areas are cleared, not reported.</summary>
        private bool monitoring;

        /// <summary>
        /// 监控数据回传: as ReportInvoiceData, but each invoice area of the card is cleared (清卡)
        /// with the monitoring data the tax bureau returns for its last report.
        /// </summary>
        public int ReportInvoiceMonitoring(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1)
        {
            this.monitoring = true;
            try
            {
                return ReportInvoiceData(nsrsbh1, skpbh1, skppin1, capin1, svrip1, svrport1, input1);
            }
            finally
            {
                this.monitoring = false;
            }
        }

        /// <summary>
        /// 按号码查询发票: GetElectronicInvoiceInfo for an invoice of the kind fpzl1 (its card code;
        /// any kind when it is not a number).
        /// </summary>
        public int QueryInvoiceByNumber(string fpdm1, string fphm1, string fpzl1, string nsrsbh1, string capin1)
        {
            int kind;
            this.invType = int.TryParse(fpzl1, out kind) ? kind : -1;
            try
            {
                return GetElectronicInvoiceInfo(nsrsbh1, this.taxDeviceNo, this.devicePin, capin1, fpdm1, fphm1);
            }
            finally
            {
                this.invType = -1;
            }
        }

        /// <summary>
        /// Opens the card: 0 when it is in its working mode, 8 (not in the reader) when it is not.
        /// </summary>
        private int CheckCardStatus()
        {
            this.taxCard = (TaxCard)CreateTaxCard();
            return this.taxCard.TaxMode == CTaxCardMode.tacmNormal ? 0 : 8;
        }

        private void DisonnectKP()
        {
            this.taxCard = null;
        }

        private bool TryInitialize()
        {
            try
            {
                RunSetup();
                return true;
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The tax bureau's record of the invoice invoiceCode, invoiceNumber (of the kind invType
        /// when it is 0 or more): a buyer document "0000" whose section holds an FPXX element per
        /// record, a child per field; -1 and a message when there is none.
        /// </summary>
        private string BuildInvoiceInfoXml()
        {
            DataTable table = QueryInvoiceTable();
            List<DataRow> rows = table.Rows.Cast<DataRow>()
                .Where(r => this.invType < 0 || (table.Columns.Contains("fplxdm") && Convert.ToString(r["fplxdm"]) == this.invType.ToString())).ToList();
            if (rows.Count == 0)
            {
                this.resultCode = -1;
                return BuildBuyerDocument("-1", "【-1】未查询到发票" + this.invoiceCode + "," + this.invoiceNumber).InnerXml;
            }
            XmlDocument document = BuildBuyerDocument("0000", "调用成功");
            foreach (DataRow row in rows)
            {
                XmlNode record = document.DocumentElement.FirstChild.AppendChild(document.CreateElement("FPXX"));
                foreach (DataColumn column in table.Columns)
                {
                    record.AppendChild(document.CreateElement(column.ColumnName)).InnerText = Convert.ToString(row[column]);
                }
            }
            return document.InnerXml;
        }

        /// <summary>
        /// The card's state: a seller document "0000" whose section holds SKPXX: tax code NSRSBH,
        /// name NSRMC, device number SBBH, machine KPJH, clock SKSJ, driver version XXBBH, and an
        /// FPLX per invoice kind of the card (of kinds, all when null): code FPLXDM, locked SFSS,
        /// reporting due SFCB, and while it has invoices left, the current code DQFPDM and number
        /// DQFPHM and the last number ZZFPHM.
        /// </summary>
        private string BuildCardStatusXml(List<int> kinds)
        {
            XmlDocument document = BuildSellerDocument("0000", "调用成功");
            XmlNode card = document.DocumentElement.FirstChild.AppendChild(document.CreateElement("SKPXX"));
            TaxStateInfo state = (TaxStateInfo)GetStateInfo(this.taxCard);
            AddField(card, "NSRSBH", GetTaxCode(this.taxCard));
            AddField(card, "NSRMC", this.taxCard.Corporation);
            AddField(card, "SBBH", GetInvControlNum2(this.taxCard));
            AddField(card, "KPJH", GetMachineNumber(this.taxCard));
            AddField(card, "SKSJ", this.taxCard.TaxClock.ToString("yyyy-MM-dd HH:mm:ss"));
            AddField(card, "XXBBH", state.DriverVersion);
            foreach (InvTypeInfo info in state.InvTypeInfo.Where(i => kinds == null || kinds.Contains(i.InvType)))
            {
                XmlNode kind = card.AppendChild(document.CreateElement("FPLX"));
                AddField(kind, "FPLXDM", info.InvType);
                AddField(kind, "SFSS", info.IsLockTime);
                AddField(kind, "SFCB", info.IsRepTime);
                InvCodeNum current = this.taxCard.GetCurrentInvCode((InvoiceType)info.InvType);
                if (current.InvNum != null)
                {
                    AddField(kind, "DQFPDM", current.InvTypeCode);
                    AddField(kind, "DQFPHM", current.InvNum);
                    AddField(kind, "ZZFPHM", current.EndNum);
                }
            }
            return document.InnerXml;
        }

        private static void AddField(XmlNode parent, string name, object value)
        {
            parent.AppendChild(parent.OwnerDocument.CreateElement(name)).InnerText = Convert.ToString(value);
        }

        /// <summary>
        /// Reports (report) and clears (clear) each invoice area of the card with the tax bureau:
        /// { entry 158, "", "" } when every area is done; { "0001", the areas that are not, their
        /// messages } when one is not; { "0002", "", why } when the card cannot report.
        /// </summary>
        private string[] QueryDeviceInfo(bool report, bool clear)
        {
            RemoteReport remote = new RemoteReport();
            if (!remote.CheckStatus())
            {
                return new string[] { "0002", "", "税控设备不在正常状态，不能远程抄报" };
            }
            string[] areas = { "ZP", "HY", "JDC", "JSP" };
            string[] modes = { StatusValues.ModeDefault, StatusValues.ModeEleven, StatusValues.ModeTwelve, StatusValues.ModeForty };
            for (int i = 0; i < areas.Length; i++)
            {
                if (report)
                {
                    remote.ProcessMsg(modes[i], areas[i]);
                }
                if (clear)
                {
                    remote.ProcessMsg(areas[i], areas[i]);
                }
            }
            bool[] done = { remote.ISCBZP && remote.ISQKZP, remote.ISCBHy && remote.ISQKHY, remote.ISCBJDC && remote.ISQKJDC, remote.ISCBJSFP && remote.ISQKJSP };
            if (done.All(d => d))
            {
                return new string[] { ResourceStrings.TextEntries.Ushn1vyok(158), "", "" };
            }
            return new string[] { "0001", string.Join(",", areas.Where((a, i) => !done[i])),
                remote.CBZPMESS + remote.QKZPMESS + remote.CBHYMESS + remote.QKHYMESS + remote.CBJDCMESS + remote.QKJDCMESS + remote.CBJSPMESS + remote.QKJSFPMESS };
        }

        /// <summary>
        /// Asks the tax bureau which volumes it offers (INVQUERY, the request requestData: its
        /// Request/Details name the taxpayer and the days): 0 and the answer when its Code is 0000,
        /// else the sender's code and its text, or the answer's code.
        /// </summary>
        private int SendVolumeQuery(string requestData, out string responseXml, out string queryMessage)
        {
            responseXml = string.Empty;
            queryMessage = string.Empty;
            int result = HttpsSender.SendMsg("INVQUERY", requestData, ref responseXml);
            if (result != 0)
            {
                return result;
            }
            XmlDocument answer = new XmlDocument();
            LoadXmlString(answer, responseXml);
            XmlNode message = answer.SelectSingleNode("Response/Mess");
            queryMessage = message == null ? string.Empty : message.InnerText;
            string code = answer.SelectSingleNode("Response/Code").InnerText;
            return code == "0000" ? 0 : ParseInt(code);
        }

        /// <summary>
        /// The offered volumes (Response/Body/FPLB) of the kinds the card holds
        /// (CollectInvoiceTypeCodes), but not the ones the card already waits to confirm; first and
        /// second are those waiting ones, of the special and the freight kind (null when none).
        /// </summary>
        private List<InvVolumeApp> ParseVolumes(XmlDocument responseDoc, out InvVolumeApp first, out InvVolumeApp second)
        {
            CollectInvoiceTypeCodes();
            first = WaitingVolume(0);
            second = WaitingVolume(11);
            List<InvVolumeApp> volumes = new List<InvVolumeApp>();
            foreach (XmlElement item in responseDoc.SelectNodes("Response/Body/FPLB"))
            {
                InvVolumeApp volume = new InvVolumeApp();
                volume.InvType = IntToByte(item["InvType"].InnerText);
                volume.TypeCode = item["TypeCode"].InnerText;
                volume.HeadCode = ParseUInt(item["HeadCode"].InnerText);
                volume.Number = IntToUShort(item["Number"].InnerText);
                InvVolumeApp waiting = CheckToolRuleFourteen(volume.InvType) ? first : second;
                if (this.invTypeCodes.Contains(volume.InvType) && (waiting == null || !IsSameVolume(waiting, volume)))
                {
                    volumes.Add(volume);
                }
            }
            return volumes;
        }

        private InvVolumeApp WaitingVolume(int kind)
        {
            UnlockInvoice unlockInvoice = (UnlockInvoice)GetUnlockInvoice(this.taxCard, kind);
            if (IsBufferErased(unlockInvoice.Buffer))
            {
                return null;
            }
            InvVolumeApp volume = new InvVolumeApp();
            volume.InvType = IntToByte(GetUnlockInvoiceKind(unlockInvoice));
            volume.TypeCode = (string)GetUnlockInvoiceTypeCode(unlockInvoice);
            volume.HeadCode = ParseUInt(GetUnlockInvoiceNumber(unlockInvoice));
            volume.Number = IntToUShort(GetUnlockInvoiceCount(unlockInvoice));
            return volume;
        }
    }
}
