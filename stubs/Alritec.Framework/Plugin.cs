/*
 * Stand-in for the host platform's plug-in core (Alritec.Framework.Plugin.Core), written for this
 * project: only the members the joined plug-ins call. The card comes from the device stand-in
 * (one card for the whole program); a command is run and checked by the host's menu through Run
 * and Valid; a service is registered by the host under its class name and run by InvokePubService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;

namespace Alritec.Framework.Plugin.Core
{
    public static partial class TaxCardFactory
    {
        static readonly TaxCard card = new TaxCard();

        public static TaxCard CreateTaxCard()
        {
            return card;
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Command
{
    public abstract class AbstractCommand
    {
        protected virtual void RunCommand()
        {
        }

        protected virtual bool SetValid()
        {
            return true;
        }

        /// <summary>What the host's menu item does when clicked.</summary>
        public void Run()
        {
            RunCommand();
        }

        /// <summary>Whether the host's menu item is enabled; a command whose check throws is disabled.</summary>
        public bool Valid
        {
            get
            {
                try
                {
                    return SetValid();
                }
                catch (Exception e)
                {
                    LogUtil.GetLogger<AbstractCommand>().Error(GetType().Name + ".SetValid", e);
                    return false;
                }
            }
        }

        /// <summary>Makes the form with these constructor arguments and shows it beside the main window.</summary>
        protected T ShowForm<T>(params object[] args) where T : BaseForm
        {
            T form = (T)Activator.CreateInstance(typeof(T), args);
            form.Show();
            return form;
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Service
{
    public abstract class AbstractService
    {
        protected abstract object[] doService(object[] param);

        internal object[] Invoke(object[] param)
        {
            return doService(param);
        }
    }

    public static partial class ServiceFactory
    {
        static readonly Dictionary<string, AbstractService> services = new Dictionary<string, AbstractService>();

        /// <summary>Registers under id an instance of the class className of the assembly (loaded from assemblyFile beside the program when null).</summary>
        public static bool RegPubService(string id, string assemblyFile, string className, Assembly assembly)
        {
            try
            {
                Assembly source = assembly ?? Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFile));
                services[id] = (AbstractService)Activator.CreateInstance(source.GetType(className, true));
                return true;
            }
            catch (Exception e)
            {
                LogUtil.GetLogger<AbstractService>().Error("RegPubService " + id, e);
                return false;
            }
        }

        /// <summary>Runs the service registered under id; null when there is none.</summary>
        public static object[] InvokePubService(string id, params object[] param)
        {
            AbstractService service;
            if (!services.TryGetValue(id, out service))
            {
                LogUtil.GetLogger<AbstractService>().Error("no service " + id);
                return null;
            }
            return service.Invoke(param);
        }
    }
}
