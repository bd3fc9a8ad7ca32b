/*
 * 机动车销售统一发票：取得开票许可与当前发票代码号码并确认后，按 invoiceRecord.xml 记下的版式
 * 打开新版或旧版填开窗口；尚未选过版式时先由 JDCVersionSet 选择（它打开所选的窗口并记在
 * OldJdcForm、NewJdcForm）。金税卡有机动车发票授权时可用。
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using Alritec.FTaxBase;
using App.InvoiceServices;
using App.Invoicing;
using log4net;

namespace Alritec.Fwkp.Fptk.Entry
{
    public class VehicleInvEntry : AbstractCommand
    {
        internal static JDCInvoiceForm_old OldJdcForm;
        internal static JDCInvoiceForm_new NewJdcForm;

        private ILog logger = LogUtil.GetLogger<VehicleInvEntry>();

        protected override void RunCommand()
        {
            try
            {
                if ((OldJdcForm != null && OldJdcForm.HasShow()) || (NewJdcForm != null && NewJdcForm.HasShow()))
                {
                    return;
                }
                IInvoiceService invoiceService = new InvoiceDataMapper();
                string[] codes = invoiceService.CanIssue(InvoiceType2.JDCFP) ? invoiceService.GetInvoiceCodes(InvoiceType2.JDCFP) : null;
                if (codes == null)
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    return;
                }
                if (new StartConfirmForm(InvoiceType2.JDCFP, codes).ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                JDCVersion version = SavedVersion();
                if (version == JDCVersion.NULL)
                {
                    new JDCVersionSet(codes[0], codes[1], version).ShowDialog();
                }
                else if (version == JDCVersion.Old)
                {
                    OldJdcForm = new JDCInvoiceForm_old(InvoiceType2.JDCFP, codes[0], codes[1]);
                    OldJdcForm.ShowDialog();
                }
                else
                {
                    NewJdcForm = new JDCInvoiceForm_new(InvoiceType2.JDCFP, codes[0], codes[1]);
                    NewJdcForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                logger.Error("机动车发票填开错误：" + ex.ToString());
                MessageManager.ShowMsgBox("机动车发票填开错误", new string[] { ex.ToString() });
            }
        }

        /// <summary>invoiceRecord.xml 中的 JDCVersion（1 新版，0 旧版）；没有时为 NULL</summary>
        private static JDCVersion SavedVersion()
        {
            string path = Path.Combine(PropertyUtil.GetValue(AlritecPlanningProperty.INOVICE_RECORD), "invoiceRecord.xml");
            if (!File.Exists(path))
            {
                return JDCVersion.NULL;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNode node = doc.SelectSingleNode("/invRecord/JDCVersion");
            return node == null ? JDCVersion.NULL : node.InnerText.Trim() == "1" ? JDCVersion.New : JDCVersion.Old;
        }

        protected override bool SetValid()
        {
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();
            return taxCard.TaxMode == CTaxCardMode.tacmNormal && taxCard.QYLX.ISJDC;
        }
    }
}
