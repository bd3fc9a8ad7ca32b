/*
 * Runs a command that invokes a public service with no arguments and logs and reports any
 * exception instead of letting it escape. SetValid returns true on every path. The logger is set
 * in the constructor and is used only in the catch blocks.
 */
using System;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Command;
using log4net;

namespace Alritec.Fwkp.Fplygl.Entry
{
    /// <summary>
    /// 邮件导出Entry
    /// </summary>
    public sealed class EmailSetEntry : AbstractCommand
    {
        /// <summary>
        /// 日志记录器
        /// </summary>
        private ILog log;
        
        protected override void RunCommand()
        {
            try
            {
                //处理接口调用
                object[] args = null;
                object[] result = ServiceFactory.InvokePubService(EmailExportCommand.IMPORT, args);
            }
            catch (BaseException be)
            {
                // BaseException is caught ahead of the general Exception clause, which would
                // otherwise take it. Both paths log only the message and pass the exception to the
                // shared handler.
                log.Error(be.Message);
                ExceptionHandler.HandleError(be);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
        }

        /// <summary>
        /// Returns true on every path, including after a caught exception, so this check never
        /// reports the command as invalid.
        /// </summary>
        protected override bool SetValid()
        {
            try
            {
                return true;
            }
            catch (BaseException be)
            {
                log.Error(be.Message);
                ExceptionHandler.HandleError(be);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
            return true;
        }
        
        /// <summary>
        /// 构造函数
        /// </summary>
        public EmailSetEntry()
        {
            // RunCommand and SetValid dereference this logger in their catch blocks, so it must be
            // assigned before either runs.
            this.log = LogUtil.GetLogger<EmailSetEntry>();
        }
        
    }
}
