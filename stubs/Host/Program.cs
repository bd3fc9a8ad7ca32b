/*
 * Stand-in for the host platform's start program, written for this project: loads the plug-ins
 * beside it (Alritec.Fwkp.*.dll), registers each of their services (AbstractService, public or
 * internal) under its class name in ServiceFactory (and its own issued-invoice query, QueryFp, and
 * the services of its customer library, CustomerLibrary), and shows the main window (FormMain) with
 * one menu per plug-in (in rows that wrap) listing its commands (AbstractCommand: the public ones,
 * and the internal ones with their own RunCommand, which the real host's menu file names) by class
 * name: an item is enabled as the command's SetValid says, checked again each time the menu opens,
 * and runs the command
 * when clicked. With the settings plug-in (Alritec.Fwkp.Xtsz) beside it, the host opens its
 * first-run wizard at the start while the system is not set up (setting QYSDZP not 1) and offers
 * re-initialise (重新初始化) in its menu; with the invoicing plug-in it offers that plug-in's
 * certificate setting (数字证书设置, InvDkTypeSetForm) there too.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alritec.Framework.MainForm;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;

namespace Host
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            FormMain main = new FormMain();
            main.MainMenuStrip = BuildMenu(AppDomain.CurrentDomain.BaseDirectory);
            main.Controls.Add(main.MainMenuStrip);
            main.Shown += (sender, e) => FirstRun();
            Application.Run(main);
        }

        /// <summary>The first-run wizard, shown beside the main window while the system is not set up; null once it is.</summary>
        public static Form FirstRun()
        {
            return PropertyUtil.GetValue("QYSDZP") == "1" ? null : OpenXtsz("WizardParaSetForm", false);
        }

        /// <summary>Shows the settings plug-in's form of that class name; null without the plug-in.</summary>
        static Form OpenXtsz(string name, bool modal)
        {
            Type type = Type.GetType("Alritec.Fwkp.Xtsz.Forms." + name + ", Alritec.Fwkp.Xtsz");
            Form form = type == null ? null : (Form)Activator.CreateInstance(type);
            if (form != null && modal)
            {
                form.ShowDialog();
            }
            else
            {
                form?.Show();
            }
            return form;
        }

        /// <summary>Loads the plug-ins of the folder, registers their services and returns the menu of their commands.</summary>
        public static MenuStrip BuildMenu(string folder)
        {
            MenuStrip menu = new MenuStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
            ServiceFactory.RegPubService(nameof(QueryFp), null, typeof(QueryFp).FullName, typeof(QueryFp).Assembly);
            CustomerLibrary.Register();
            foreach (string file in Directory.GetFiles(folder, "Alritec.Fwkp.*.dll").OrderBy(f => f))
            {
                Assembly plugin = Assembly.Load(AssemblyName.GetAssemblyName(file));
                ToolStripMenuItem top = new ToolStripMenuItem(plugin.GetName().Name);
                foreach (Type type in Loadable(plugin).Where(t => (t.IsPublic || OwnRunCommand(t) || typeof(AbstractService).IsAssignableFrom(t)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    if (typeof(AbstractService).IsAssignableFrom(type))
                    {
                        ServiceFactory.RegPubService(type.Name, Path.GetFileName(file), type.FullName, plugin);
                    }
                    else if (typeof(AbstractCommand).IsAssignableFrom(type))
                    {
                        AbstractCommand command = (AbstractCommand)Activator.CreateInstance(type);
                        ToolStripMenuItem item = new ToolStripMenuItem(type.Name) { Tag = command, Enabled = command.Valid };
                        item.Click += (sender, e) => Run(command);
                        top.DropDownItems.Add(item);
                    }
                }
                top.DropDownOpening += (sender, e) =>
                {
                    foreach (ToolStripItem item in top.DropDownItems)
                    {
                        item.Enabled = ((AbstractCommand)item.Tag).Valid;
                    }
                };
                menu.Items.Add(top);
            }
            if (Type.GetType("Alritec.Fwkp.Xtsz.Forms.InitialForm, Alritec.Fwkp.Xtsz") != null)
            {
                menu.Items.Add(new ToolStripMenuItem("重新初始化", null, (sender, e) => OpenXtsz("InitialForm", true)));
            }
            Type certificate = Type.GetType("Alritec.Fwkp.Fptk.Form.InvDkTypeSetForm, Alritec.Fwkp.Fptk");
            if (certificate != null)
            {
                menu.Items.Add(new ToolStripMenuItem("数字证书设置", null,
                    (sender, e) => ((Form)certificate.GetMethod("GetInstance", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null)).ShowDialog()));
            }
            return menu;
        }

        static bool OwnRunCommand(Type type)
        {
            return typeof(AbstractCommand).IsAssignableFrom(type)
                && type.GetMethod("RunCommand", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null;
        }

        static Type[] Loadable(Assembly plugin)
        {
            try
            {
                return plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        static void Run(AbstractCommand command)
        {
            try
            {
                command.Run();
            }
            catch (Exception e)
            {
                LogUtil.GetLogger<AbstractCommand>().Error(command.GetType().Name, e);
                MessageBox.Show(e.ToString(), command.GetType().Name);
            }
        }
    }
}
