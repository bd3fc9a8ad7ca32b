/*
 * Menu command that opens the invoice format settings: RunCommand creates a new
 * SetVolticketFormatController on each run and calls Execute. Any failure is logged and handed to
 * ExceptionHandler, so it does not escape the command. SetValid always returns true, so the
 * command is always enabled.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.Fwkp.Fplygl.Controller.Commonly;
using Alritec.Fwkp.Fplygl.Factory;
using InvoiceVolumeFormatting;

namespace Alritec.Fwkp.Fplygl.Entry.Commonly
{
    /// <summary>
    /// 版式票设置
    /// </summary>
    public sealed class SetVolticketFormatEntry : AbstractCommand
    {
        /// <summary>
        /// 日志记录对象
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// 版式存储
        /// </summary>
        private readonly IVolumeFormatStore iVolumeFormatStore;

        public SetVolticketFormatEntry()
        {
            logger = LogUtil.GetLogger<SetVolticketFormatEntry>();
            // The store is resolved by key from BLLFactory when the command object is constructed,
            // before RunCommand is ever called, so a factory failure surfaces at construction.
            iVolumeFormatStore = BLLFactory.CreateInstant<IVolumeFormatStore>("VOLUME_FORMAT_STORE_KEY");
        }

        /// <summary>
        /// 执行入口
        /// </summary>
        protected override void RunCommand()
        {
            try
            {
                // This class keeps no controller between runs, and each call builds its own.
                var performanceAction = new SetVolticketFormatController();
                performanceAction.Execute();
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 是否设置有效
        /// </summary>
        /// <returns></returns>
        protected override bool SetValid()
        {
            try
            {
                return true;
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
                return false;
            }
        }
    }
}
