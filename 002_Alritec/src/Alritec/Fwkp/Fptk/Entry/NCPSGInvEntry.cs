/*
 * A menu command that opens the agricultural-product purchase invoice window after a fixed
 * sequence of checks. It first declines if a window from a previous run is still showing. It then
 * checks the classification-code version, other open invoice windows, whether issuing is possible,
 * and the available invoice codes. A selection dialog and a start-confirmation dialog must both
 * return OK before the form is built. Any failure shows the service's error text, and any
 * exception is logged and shown. SetValid decides when the command is available at all.
 */
using Alritec.FTaxBase;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using App.InvoiceServices;
using App.Invoicing;
using System;
using System.Windows.Forms;
using log4net;

namespace Alritec.Fwkp.Fptk.Entry
{
    /// <summary>
    /// 农产品纯收购发票       
    /// </summary>
    public class NCPSGInvEntry : AbstractCommand
    {
        #region 成员变量
        /// <summary>
        /// Static, so it is shared by every instance of the command; it holds the last form
        /// created.
        /// </summary>
        internal static InvoiceForm_ZZS activeZzsForm;
        private ILog logger;

        /// <summary>初始化自动运行日志管理类的新实例
        /// </summary>
        public NCPSGInvEntry()
        {
            logger = LogUtil.GetLogger<NCPSGInvEntry>();
        }
        #endregion

        /// <summary>
        /// 功能:运行方法
        /// </summary>
        protected override void RunCommand()
        {
            #region
            try
            {
                // A window that is still showing makes the command return silently instead of
                // opening a second one.
                if (activeZzsForm != null && activeZzsForm.HasShow())
                {
                    return;
                }

                SPFLService upDownMainClient = new SPFLService();
                // The version check applies only when FLBM_lock.isFlbm() is true.
                if (FLBM_lock.isFlbm() && upDownMainClient.GetMaxBMBBBH() == "")
                {
                    MessageManager.ShowMsgBox("分类编码版本号为空，请点击更新分类编码按钮尝试更新。");
                    return;
                }

                // Forms held by the other entry commands block this one while they are shown.
                if (NCPXSInvEntry.activeForm != null && NCPXSInvEntry.activeForm.HasShow())
                {
                    MessageManager.ShowMsgBox("数据校验失败", new string[] { "请先关闭普通发票打开窗口", "" });
                    return;
                }
                if (CommonInvEntry.sGkqobClZc != null && CommonInvEntry.sGkqobClZc.HasShow())
                {
                    MessageManager.ShowMsgBox("数据校验失败", new string[] { "请先关闭农产品发票", "" });
                    return;
                }
                IInvoiceService invoiceService = new InvoiceDataMapper();
                var taxCard = TaxCardFactory.CreateTaxCard();
                // If CanIssue returns false, or no codes come back, ErrorInfo explains why.
                if (invoiceService.CanIssue(InvoiceType2.PTFP))
                {
                    string[] inputList = invoiceService.GetInvoiceCodes(InvoiceType2.PTFP);
                    if (inputList != null)
                    {
                        DialogResult checkStart = DialogResult.OK;
                        // 判断打开什么发票种类
                        JSFPJSelect jsfpjSelect = new JSFPJSelect(InvoiceType2.PTFP);

                        // Only OK continues; cancelling returns without any message.
                        checkStart = jsfpjSelect.ShowDialog();
                        if (checkStart == DialogResult.OK)
                        {
                            // Codes are read again after the selection dialog. The first two
                            // elements of this second array are passed to the form.
                            string[] inputList1 = invoiceService.GetInvoiceCodes(InvoiceType2.PTFP);
                            if (inputList1 != null)
                            {
                                StartConfirmForm startConfirmForm = new StartConfirmForm(InvoiceType2.PTFP, inputList1);
                                if (startConfirmForm.ShowDialog() == DialogResult.OK)
                                {
                                    // The form is stored before InitSuccess is checked. A form
                                    // that failed to initialise still occupies the field, and
                                    // HasShow decides the next run.
                                    activeZzsForm = new InvoiceForm_ZZS(InvoiceType2.PTFP, ZYFP_LX.NCP_SG, inputList1[0], inputList1[1]);
                                    if (activeZzsForm.InitSuccess)
                                    {
                                        activeZzsForm.ShowDialog();
                                    }
                                }
                            }
                            else
                            {
                                MessageManager.ShowMsgBox(invoiceService.GetErrorCode());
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
            catch (Exception e)
            {
                // The full exception text is both logged and shown under the fixed message code.
                logger.Error("运行出错：" + e.ToString());
                MessageManager.ShowMsgBox("INP-019999", new string[] { e.ToString() });
            }
            #endregion
        }

        protected override bool SetValid()
        {
            #region
            var taxCard = TaxCardFactory.CreateTaxCard();

            // The command is available only when all of these hold: the card mode is Mode_Self,
            // both ISPTFP and ISNCPSG are set, the service is not online, and KPLX is "0". KPLX
            // defaults to "0" when the property is absent.
            bool iscanpsg = taxCard.QYLX.ISPTFP && taxCard.QYLX.ISNCPSG;
            var invoiceService = new InvoiceDataMapper();

            string kPLX = PropertyUtil.GetValue(IProperty.KPLX, "0");


            bool isValid = taxCard.TaxMode == CTaxCardMode.Mode_Self
                && iscanpsg == true
                && !invoiceService.IsOnline() && kPLX == "0";

            return isValid;
            #endregion
        }
    }
}
