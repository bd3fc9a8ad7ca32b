/*
 * Reclaims invoice volumes from a storage medium. After a confirmation box and a medium-type
 * dialog, it asks the tax card to reclaim for the chosen device type and reports the outcome. A
 * positive return code shows the card's error, and a null or empty list shows a reclaim-failure
 * message. A non-empty list is shown in an info dialog, and the volumes of invoice type 41 then go
 * to a format-setting dialog. Any exception is logged and passed to the shared error handler.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Data;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.Form.Medium;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Controller.Medium
{
    /// <summary>
    /// 介质回收业务控制类
    /// </summary>
    public class MediumReclaimController
    {
        /// <summary>
        /// Created once per controller; the RetCode and ErrCode read after InvReclaim describe that
        /// call.
        /// </summary>
        private TaxCard taxCard;
        private ILog log;

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public MediumReclaimController()
        {
            this.taxCard = TaxCardFactory.CreateTaxCard();
            this.log = LogUtil.GetLogger<MediumReclaimController>();
        }
        #endregion

        #region 执行
        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            try
            {
                DialogResult result = MessageManager.ShowMsgBox(LanguageBase.ReclaimMsg);
                // Declining the confirmation ends the operation before the tax card is queried.
                if (DialogResult.Yes != result)
                {
                    return;
                }

                TaxStateInfo taxStateReclaim_Info = taxCard.GetStateInfo(false);
                //设备类型
                string deviceType = string.Empty;
                //弹出选择JSP或是BSP窗口
                ChooseMedium chg_ReclaimMedium = new ChooseMedium(OperationType.mediumReclaim);
                // Any result other than OK, including closing the window, aborts without sending a
                // reclaim request.
                if (DialogResult.OK == chg_ReclaimMedium.ShowDialog())
                {
                    deviceType = chg_ReclaimMedium.GetDeviceType();
                }
                else
                {
                    return;
                }

                //发送回收请求
                List<InvVolumeApp> vollist_medumReclaim = taxCard.InvReclaim(deviceType);
                // The return code is checked before the list, so a failure code is reported even
                // if a list came back.
                if (taxCard.RetCode > 0)                                                                                                     			    //回收失败
                {
                    MessageManager.ShowMsgBox(taxCard.ErrCode);
                }
                else if (null == vollist_medumReclaim || vollist_medumReclaim.Count <= 0)         			   //回收失败
                {
                    MessageManager.ShowMsgBox(LanguageBase.ReclaimErr);
                }
                else                                                                                                             	    //回收成功
                {
                    InvInfoMsg info_ReclaimMedium = new InvInfoMsg(OperationType.mediumReclaim);
                    info_ReclaimMedium.InsertInvVolume(vollist_medumReclaim);
                    info_ReclaimMedium.ShowDialog();

                    //发行类型为发票，以免获取空票
                    List<InvVolumeApp> fpList = InvoiceHelper.FilterByInvType(vollist_medumReclaim, 41);
                    // The format dialog appears only when at least one reclaimed volume passes the
                    // type filter; the other volumes are only listed in the info dialog above.
                    if (fpList.Count > 0)
                    {
                        SetVolticketFormat setVolticketFormat = new SetVolticketFormat(fpList, FplyglExceptionLayer.ExceptionLayerGetFormatHeaders);
                        setVolticketFormat.ShowDialog();
                    }
                }
            }
            #region 异常处理
            catch (BaseException biz)//业务异常
            {
                // Both handlers log only the message text, not the stack trace, before the shared
                // handler displays the error.
                log.Error(biz.Message);
                Alritec.Framework.Plugin.Core.ExceptionHandler.HandleError(biz); //显示个性化的错误信息，个性化错误由业务层决定
            }
            catch (System.Exception sys)//系统异常
            {
                log.Error(sys.Message);
                Alritec.Framework.Plugin.Core.ExceptionHandler.HandleError(sys); //显示个性化的错误信息，个性化错误由业务层决定
            }
            #endregion
        }
        #endregion
    }
}
