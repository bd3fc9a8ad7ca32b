/*
 * Opens the special VAT invoice form from a menu command after checking that no such form or
 * farm-produce form is already open and that the commodity-code version is set. RunCommand asks
 * the invoice service for issuing permission and the current code range, confirms them in
 * StartConfirmForm and then shows InvoiceForm_ZZS modally. The static ActiveSpecialForm is shared
 * state that SNYInvEntry also reads to keep the two forms from running at once. SetValid decides
 * whether the command is enabled.
 */
using System;
using Alritec.Fwkp.Fptk.Form;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.FTaxBase;
using System.Windows.Forms;
using log4net;
using Alritec.Framework.Dao;
using App.InvoiceServices;
using App.Invoicing;

namespace Alritec.Fwkp.Fptk.Entry
{
    public class SpecialInvEntry : AbstractCommand
    {
        /// <summary>
        /// Holds the last created form; HasShow on it, not a null check, tells whether one is still
        /// open.
        /// </summary>
        internal static InvoiceForm_ZZS ActiveSpecialForm;
        private ILog logger;

        /// <summary>
        /// 初始化
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SpecialInvEntry()
		{
			this.logger = LogUtil.GetLogger<SpecialInvEntry>();
		}

        /// <summary>
        /// 开票操作运行
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void RunCommand()
        {
            try
            {
                // A second run while the form is showing does nothing.
                if (ActiveSpecialForm != null && ActiveSpecialForm.HasShow())
                {
                    return;
                }
                //新增判断如果需要录入商品编码单位必须在商品管理设置好。
                Alritec.Framework.MainForm.UpDown.SPFLService bll = new Alritec.Framework.MainForm.UpDown.SPFLService();
                // With commodity coding on, a maximum version of "0.0" stops the command with
                // INP-252201.
                if ((FLBM_lock.isFlbm()) && (bll.GetMaxBMBBBH() == "0.0"))
                {
                    MessageManager.ShowMsgBox("INP-252201");//请在菜单栏上的【发票管理 -> 商品管理】中进行商品编码版本管理，版本号不能为0.0，否则发票无法保存。
                    return;
                }
                if (SNYInvEntry.activeSnyForm != null && SNYInvEntry.activeSnyForm.HasShow())
                {
                    MessageManager.ShowMsgBox("农产品销售发票正在开具，请稍后进行其它发票的相关操作。");
                    return;
                }
                IInvoiceService invoiceService = new InvoiceDataMapper();
                // When issuing is not allowed or no codes are returned, the service's own prompt
                // text is shown instead.
                if (invoiceService.CanIssue(InvoiceType2.ZYFP))
                {//一般专用发票
                    string[] inputData = invoiceService.GetInvoiceCodes(InvoiceType2.ZYFP);
                    if (inputData != null)
                    {
                        //流程中直接提供不需要提供开始号码和结束号码
                        StartConfirmForm confirmForm = new StartConfirmForm(InvoiceType2.ZYFP, inputData);
                        logger.Info("打开发票代码确认窗口StartConfirmForm");
                        if (confirmForm.ShowDialog() == DialogResult.OK)
                        {
                            logger.Info("打开发票代码确认窗口完毕");

                            // The first two entries of inputData are passed as the form's code
                            // arguments, and the form is shown only if its constructor reports
                            // InitSuccess.
                            ActiveSpecialForm = new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.ZYFP, inputData[0], inputData[1]);
                            logger.Info("一般专用发票InvoiceForm_ZZS初始化完毕");
                            if (ActiveSpecialForm.InitSuccess)
                            {
                                ActiveSpecialForm.ShowDialog();
                                logger.Info("专用发票InvoiceForm_ZZS打开成功");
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
                // Any exception while checking or opening is logged and reported through
                // INP-331002 with the full exception text, so the command never throws to its
                // caller.
                logger.Error("打开一般专用发票InvoiceForm_ZZS失败：" + ex.ToString());
                MessageManager.ShowMsgBox("INP-331002", new string[] { ex.ToString() });
            }
		}

        /// <summary>
        /// 是否可开票
        /// </summary>
	    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	    protected override bool SetValid()
	    {
		    TaxCard taxCard = TaxCardFactory.CreateTaxCard();
		    string invoiceArea = PropertyUtil.GetValue("InvoiceArea", "0");
		    // Enabled only in formal tax-card mode, when the enterprise type allows special
		    // invoices and the InvoiceArea setting, which defaults to "0", is "0".
		    bool rtn = taxCard.TaxMode == CTaxCardMode.Formal && taxCard.QYLX.ISZYFP && invoiceArea == "0";
		    return rtn;
        }

    }
}
