/*
 * Sets the given dock form's tab and window titles to the invoice stock query caption, then calls
 * FormAction on it as a StockQuery. The argument must be a StockQuery. With any other form the
 * as-cast yields null, and the resulting NullReferenceException is logged and handled by the
 * second catch.
 */
using System;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using log4net;

namespace Alritec.Fwkp.Fplygl.Controller.Commonly
{
    public class StockQueryController
    {
        private ILog logger;

        public StockQueryController()
        {
            this.logger = LogUtil.GetLogger<StockQueryController>();
        }
        public void Execute(DockForm dockForm4StockQuery)
        {
            try
            {
                dockForm4StockQuery.TabText = "发票库存查询";
                dockForm4StockQuery.Text = "发票库存查询";
                (dockForm4StockQuery as StockQuery).FormAction();               
            }
            catch (BaseException Baseexc)
            {
                logger.Error(Baseexc.Message);
                ExceptionHandler.HandleError(Baseexc);
            }
            catch (Exception ExcepExc)
            {
                logger.Error(ExcepExc.Message);
                ExceptionHandler.HandleError(ExcepExc);
            }
        }
    }
}
