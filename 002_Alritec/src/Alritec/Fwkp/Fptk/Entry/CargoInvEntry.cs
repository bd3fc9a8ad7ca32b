/*
 * A menu command that opens the entry form for the XXFP invoice type. RunCommand returns early
 * while a form from an earlier run is still showing. It then checks the classification-code
 * version and the issuing permission, confirms the invoice codes, and shows the form modally.
 * SetValid decides when the command is available.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using System.Windows.Forms;
using log4net;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Fwkp.BusinessObject;
using Alritec.FTaxBase;
using App.InvoiceServices;
using App.Invoicing;

namespace Alritec.Fwkp.Fptk.Entry
{
    public class CargoInvEntry : AbstractCommand
    {
        /// <summary>
        /// Static, so every instance of the command shares it, which keeps a second entry form from
        /// opening while one is showing.
        /// </summary>
        internal static HYInvoiceForm ActiveInvoiceForm;


        #region 核心工作逻辑

        private ILog m_logPlane = LogUtil.GetLogger<CargoInvEntry>();

        protected override void RunCommand()
        {
            try
            {
                if ((ActiveInvoiceForm != null) && ActiveInvoiceForm.HasShow())
                {
                    return;
                }


                Framework.MainForm.UpDown.SPFLService spfascService = new Framework.MainForm.UpDown.SPFLService();
                // When FLBM_lock.isFlbm() is true, an empty maximum classification-code version
                // blocks issuing.
                if (FLBM_lock.isFlbm() &&
                    spfascService.GetMaxBMBBBH() == "")
                {
                    //分类编码版本为空，不能开票！
                    MessageManager.ShowMsgBox("FPMK-088");
                    return;
                }
                IInvoiceService invoiceService = new InvoiceDataMapper();
                if (invoiceService.CanIssue(InvoiceType2.HYFP))
                {
                    // Elements 0 and 1 of this array become the form's two codes.
                    string[] kpyh = invoiceService.GetInvoiceCodes(InvoiceType2.HYFP);
                    if (kpyh != null)
                    {
                        StartConfirmForm s = new StartConfirmForm(InvoiceType2.HYFP, kpyh);

                        if (s.ShowDialog() == DialogResult.OK)
                        {
                            ActiveInvoiceForm = new HYInvoiceForm(InvoiceType2.HYFP, kpyh[0], kpyh[1]);
                            // The form stays in ActiveInvoiceForm even when InitSuccess is false,
                            // but it is not shown.
                            if (ActiveInvoiceForm.InitSuccess)
                            {
                                ActiveInvoiceForm.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                    }
                }
                else
                {
                    MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged in full and its text is shown under message FPMK-089
                // instead of propagating.
                m_logPlane.Error("开票主窗口错误：" + ex.ToString());
                MessageManager.ShowMsgBox("FPMK-089", new string[] { ex.ToString() });
            }
        }

        protected override bool SetValid()
        {
            TaxCard taxCardPlane = TaxCardFactory.CreateTaxCard();
            bool isyg = taxCardPlane.QYLX.ISHY;
            InvoiceDataMapper invoiceService = new InvoiceDataMapper();
            string kjfs = PropertyUtil.GetValue("OpenTypeRealTime", "0");//获取开具方式 1 实时联网 0 离线
            // Enabled only for a card in TaxCardMode_Tax with QYLX.ISHY set, while offline, and
            // with OpenTypeRealTime at its default of 0.
            bool flag = taxCardPlane.TaxMode == CTaxCardMode.TaxCardMode_Tax && isyg &&
                    !invoiceService.IsOnline() && kjfs == "0";

            return flag;
        }

        #endregion
    }
}
