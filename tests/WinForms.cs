using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>Test helpers: reach the forms' private members and answer their message boxes.</summary>
    static class WinForms
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        public static object CallStatic(Type type, string name, params object[] args)
        {
            return type.GetMethod(name, All).Invoke(null, args);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, All).Invoke(target, args);
        }

        /// <summary>The step that picks the file in the file dialog: its name typed in, then Open.</summary>
        public static void Choose(Form files, string path)
        {
            files.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            files.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, All).GetValue(target);
        }

        /// <summary>Runs an action while every message box it opens is answered with OK; returns their captions and texts.</summary>
        public static string Answering(Action action)
        {
            string texts = "";
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal)
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", All);
                        texts += form.Text + "\n" + (text == null ? "" : text.GetValue(form) + "\n");
                        foreach (Control c in form.Controls)
                        {
                            texts += c.Text + "\n";
                        }
                        form.DialogResult = DialogResult.OK;
                        form.Close();
                        break;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            return texts;
        }

        /// <summary>Shows the host window with the plug-ins of the test folder; returns the menu of the named plug-in.</summary>
        public static ToolStripMenuItem StartHost(string plugin)
        {
            Alritec.Framework.MainForm.FormMain main = new Alritec.Framework.MainForm.FormMain();
            main.MainMenuStrip = Host.Program.BuildMenu(Application.StartupPath);
            main.Controls.Add(main.MainMenuStrip);
            main.Show();
            return main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == plugin);
        }

        /// <summary>The plug-in menu's commands, each enabled as its check says when the menu opens.</summary>
        public static IEnumerable<ToolStripItem> Commands(ToolStripMenuItem plugin)
        {
            plugin.ShowDropDown();
            plugin.HideDropDown();
            return plugin.DropDownItems.Cast<ToolStripItem>();
        }
    }
}
