/*
 * Resets the medium's state: after a confirmation and the medium choice, the volumes this card
 * wrote to the medium (allotted to an extension machine or returned for the tax office) come back
 * into the card, and are listed. A positive return code shows the card's error; an empty list says
 * there was nothing to take back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using log4net;

namespace Alritec.Fwkp.Fplygl.Controller.Medium
{
    /// <summary>
    /// 介质状态重置控制类
    /// </summary>
    public class MediumRevokeController
    {
        private TaxCard taxCard = TaxCardFactory.CreateTaxCard();
        private ILog log = LogUtil.GetLogger<MediumRevokeController>();

        public void Execute()
        {
            try
            {
                if (DialogResult.Yes != MessageManager.ShowMsgBox("确定要重置介质状态吗？介质上分配或退回的发票将回到金税盘。"))
                {
                    return;
                }
                ChooseMedium chooseMedium = new ChooseMedium(OperationType.mediumRevoke);
                if (DialogResult.OK != chooseMedium.ShowDialog())
                {
                    return;
                }
                List<InvVolumeApp> volumes = taxCard.InvRevoke(chooseMedium.GetDeviceType());
                if (taxCard.RetCode > 0)
                {
                    MessageManager.ShowMsgBox(taxCard.ErrCode);
                }
                else if (volumes.Count <= 0)
                {
                    MessageManager.ShowMsgBox("介质上没有需要重置的发票！");
                }
                else
                {
                    InvInfoMsg info = new InvInfoMsg(OperationType.mediumRevoke);
                    info.InsertInvVolume(volumes);
                    info.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
    }
}
