/*
 * Loads the stored invoice volume formats and the invoice type list from a store created by
 * BLLFactory, then shows them modally in the SetVolticketFormat dialog. Errors while loading or
 * showing are logged and reported.
 */
using System;
using System.Collections.Generic;
using Alritec.Fwkp.Fplygl.Factory;
using InvoiceVolumeFormatting;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.Framework.Plugin.Core;

namespace Alritec.Fwkp.Fplygl.Controller.Commonly
{
    /// <summary>
    /// 票种类型配置控制
    /// </summary>
    public class SetVolticketFormatController
    {
        /// <summary>
        /// This is created once in the constructor from the factory key SetVolticketFormat and is
        /// used by every Execute call.
        /// </summary>
        private readonly IVolumeFormatStore setVolticket;
        private static readonly ILog logger = LogUtil.GetLogger<SetVolticketFormatController>();

        public SetVolticketFormatController()
        {
            this.setVolticket = BLLFactory.CreateInstant<IVolumeFormatStore>("SetVolticketFormat");
        }

        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            try
            {
                // These initial lists are replaced by the out arguments of GetVolumeFormats.
                List<InvVolumeApp> list = new List<InvVolumeApp>();
                List<string> invTypes = new List<string>();
                this.setVolticket.GetVolumeFormats(out list, out invTypes);
                using (Alritec.Fwkp.Fplygl.Form.Commonly.SetVolticketFormat setVolTicketForm = new Alritec.Fwkp.Fplygl.Form.Commonly.SetVolticketFormat(list, invTypes))
                {
                    // This blocks until the user closes the dialog.
                    setVolTicketForm.ShowDialog();
                }
            }
            catch(Alritec.Framework.Plugin.Core.BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch(Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
    }
}
