/*
 * Opens the farm-produce variant of the special VAT invoice form from a menu command, running the
 * same checks as SpecialInvEntry but passing ZYFP_LX.SNY. RunCommand refuses to start while its own
 * form or the special invoice form is showing. It then confirms the code range from the invoice
 * service and shows InvoiceForm_ZZS modally. SpecialInvEntry reads the static activeSnyForm to
 * block the reverse case.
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
    public class SNYInvEntry : AbstractCommand
    {
        /// <summary>
        /// Keeps the last created form; HasShow on it decides whether another may be opened.
        /// </summary>
        internal static InvoiceForm_ZZS activeSnyForm;
        private ILog logger;

        /// <summary>
        /// 初始化
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SNYInvEntry()
		{
			this.logger = LogUtil.GetLogger<SNYInvEntry>();
		}

        /// <summary>
        /// 开票操作执行
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void RunCommand()
        {
            try
            {
                if (activeSnyForm != null && activeSnyForm.HasShow())
                {
                    return;
                }
                //新增判断如果需要录入商品编码单位必须在商品管理设置好。
                Alritec.Framework.MainForm.UpDown.SPFLService bll = new Alritec.Framework.MainForm.UpDown.SPFLService();
                // Under commodity coding, a maximum commodity-code version of "0.0" stops the
                // command here with INP-252201.
                if ((FLBM_lock.isFlbm()) && (bll.GetMaxBMBBBH() == "0.0"))
                {
                    MessageManager.ShowMsgBox("INP-252201");//请在菜单栏上的【发票管理 -> 商品管理】中进行商品编码版本管理，版本号不能为0.0，否则发票无法保存。
                    return;
                }
                // While the special invoice form is showing, this command is blocked with
                // INP-331007.
                if (SpecialInvEntry.ActiveSpecialForm != null && SpecialInvEntry.ActiveSpecialForm.HasShow())
                {// "专用发票form is running"
                    MessageManager.ShowMsgBox("INP-331007");
                    return;
                }
                IInvoiceService invoiceService = new InvoiceDataMapper();
                // Issuance is checked under the common special-invoice type; the farm-produce
                // variant differs only in the ZYFP_LX value given to the form.
                if (invoiceService.CanIssue(InvoiceType2.ZYFP))
                {
                    string[] inputData = invoiceService.GetInvoiceCodes(InvoiceType2.ZYFP);
                    if (inputData != null)
                    {
                        //流程中直接提供不需要提供开始号码和结束号码
                        
                        StartConfirmForm confirmForm = new StartConfirmForm(InvoiceType2.ZYFP, inputData);
                        if (confirmForm.ShowDialog() == DialogResult.OK)
                        {
                            // inputData[0] and inputData[1] become the form's code arguments, and
                            // the form is shown only when InitSuccess is true.
                            activeSnyForm = new InvoiceForm_ZZS(InvoiceType2.ZYFP, ZYFP_LX.SNY, inputData[0], inputData[1]);

                            if (activeSnyForm.InitSuccess)
                            {
                                activeSnyForm.ShowDialog();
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
                // Errors are logged and shown with INP-331002 rather than passed on to the caller.
                this.logger.Error("打开一般专用发票InvoiceForm_ZZS失败：" + ex.ToString());
                MessageManager.ShowMsgBox("INP-331002", new string[] { ex.ToString() });
            }
		}

        /// <summary>
        /// 是否允许开票
        /// </summary>
	    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	    protected override bool SetValid()
	    {
		    TaxCard taxCard = TaxCardFactory.CreateTaxCard();
		    string invoiceArea = PropertyUtil.GetValue("InvoiceArea", "0");
		    // Enabled only in formal tax-card mode, when the enterprise type has ISSNY and
		    // InvoiceArea, which defaults to "0", is "0".
		    bool rtn = taxCard.TaxMode == CTaxCardMode.Formal && taxCard.QYLX.ISSNY && invoiceArea == "0";
		    return rtn;
        }

	}
}
