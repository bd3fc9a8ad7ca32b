/*
 * Stand-in for the host platform's start program, written for this project: loads the plug-ins
 * beside it (Alritec.Fwkp.*.dll), registers each of their services (AbstractService) under its class
 * name in ServiceFactory, and shows the main window (FormMain) with one menu per plug-in listing its
 * commands (AbstractCommand) by class name: an item is enabled as the command's SetValid says,
 * checked again each time the menu opens, and runs the command when clicked.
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
            Application.Run(main);
        }

        /// <summary>Loads the plug-ins of the folder, registers their services and returns the menu of their commands.</summary>
        public static MenuStrip BuildMenu(string folder)
        {
            MenuStrip menu = new MenuStrip();
            foreach (string file in Directory.GetFiles(folder, "Alritec.Fwkp.*.dll").OrderBy(f => f))
            {
                Assembly plugin = Assembly.Load(AssemblyName.GetAssemblyName(file));
                ToolStripMenuItem top = new ToolStripMenuItem(plugin.GetName().Name);
                foreach (Type type in Loadable(plugin).Where(t => t.IsPublic && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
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
            return menu;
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
