/*
 * Returns one positive invoice volume through the tax card after a permission query and a yes/no
 * confirmation, then lists the returned volume or shows why the return failed. The permission
 * result comes from the buffer of the unlock query. When that query reports a non-zero return
 * code, flag stays true and nothing further happens.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.WebExtension;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Res;

namespace Alritec.Fwkp.Fplygl.Command
{
    class ReturnSession:AbstractCommand
    {
        private TaxCard taxCard;
        private ILog log;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ReturnSession()
        {
            this.taxCard = TaxCardFactory.CreateTaxCard();
            this.log = LogUtil.GetLogger<AllocateSynController>();
        }
        #endregion

        #region 正票退回方法
        /// <summary>
        /// 正票退回
        /// </summary>
        public void ReturnPositiveInvoice()
        {
            bool flag = true;
            //首先，要判断权限
            UnlockInvoice query = taxCard.NRetInvGetSubUnlocks();
            // A return code of 0 means the unlock query succeeded, so only then is its buffer
            // passed to the permission check.
            if (0 == taxCard.RetCode)
            {
                flag = InvoiceHelper.IsJudgePermissions(query.Buffer);
            }
            else
            {
                flag = true;
            }

            // 权限检查为false时提示并退回
            if (!flag)
            {
                //是否
                if (DialogResult.Yes == MessageManager.ShowMsgBox("正票退回与作废退回不同，正票退回适用于当月的电子系统无法退回的发票，此操作需要税局审核。确定要退回发票吗？", new string[] { PlatformStringBase.Yes}))
                {
                    List<InvVolumeApp> cellList = new List<InvVolumeApp>();
                    bool isRetCode = false;
                    string err = string.Empty;
                    InvVolumeApp cell = new InvVolumeApp();
                    // Success is reported through the return value; on failure, isRetCode decides
                    // whether the tax card's own error code or the err text is shown.
                    bool OneList = AllocateCommon.ReturnOneVolume(query, out isRetCode, out err);
                    if (OneList)
                    {
                        // These conversions throw if a value does not fit, for example a Count
                        // above 65535 for UInt16; nothing here catches that, so the exception
                        // reaches the caller.
                        cell.InvType = Convert.ToByte(query.Kind);//增加发票类型
                        cell.TypeCode = query.TypeCode;
                        cell.HeadCode = Convert.ToUInt32(query.Number);
                        cell.Number = Convert.ToUInt16(query.Count);
                        cellList.Add(cell);
                        // The dialog lists exactly one volume, built from the query's kind, type
                        // code, starting number and count.
                        InvInfoMsg ReturnSuccess = new InvInfoMsg(OperationType.webExtensionReturnSuccess);
                        ReturnSuccess.InsertInvVolume(cellList);
                        ReturnSuccess.ShowDialog();
                    }
                    else
                    {
                        if (isRetCode)
                        {
                            MessageManager.ShowMsgBox(taxCard.ErrCode);
                        }
                        else
                        {
                            MessageManager.ShowMsgBox(err);
                        }
                    }
                }
            }
        }
        #endregion

    }
}
