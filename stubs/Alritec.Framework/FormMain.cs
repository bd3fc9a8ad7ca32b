/*
 * Stand-in for the host platform's main window (Alritec.Framework.MainForm) and its setting names
 * (Alritec.Framework.MainForm.UpDown), written for this project: only the members the joined
 * plug-ins call. The window closes the plug-ins' forms on ResetForm and raises
 * ExecuteBeforeExitEvent when it closes; it shows no status, so RefreashStatus has nothing to do. The host program (stubs/Host) adds the menu of the plug-ins' commands.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Framework.MainForm
{
    public partial class FormMain : Form
    {
        public delegate void ExecuteBeforeExitDelegate();

        public static event ExecuteBeforeExitDelegate ExecuteBeforeExitEvent;

        public FormMain()
        {
            Text = "Host";
            ClientSize = new Size(720, 420);
            FormClosing += (sender, e) => ExecuteBeforeExit();
        }

        /// <summary>Refreshes the window's status; the stand-in window shows none.</summary>
        public static void RefreashStatus()
        {
        }

        /// <summary>Closes the plug-ins' forms.</summary>
        public static void ResetForm()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is DockForm)
                {
                    form.Close();
                }
            }
            RefreashStatus();
        }

        /// <summary>What the window does before it closes: runs the plug-ins' exit handlers.</summary>
        public static void ExecuteBeforeExit()
        {
            ExecuteBeforeExitEvent?.Invoke();
        }
    }
}

namespace Alritec.Framework.MainForm.UpDown
{
    /// <summary>Setting names (PropertyUtil keys) of the last reporting and clearing dates of each invoice area.</summary>
    public static class AttributeName
    {
        public const string ZPCSDateName = "ZPCSDate";
        public const string HYCSDateName = "HYCSDate";
        public const string JDCCSDateName = "JDCCSDate";
        public const string JSPCSDateName = "JSPCSDate";
        public const string ZPQKDateName = "ZPQKDate";
        public const string HYQKDateName = "HYQKDate";
        public const string JDCQKDateName = "JDCQKDate";
        public const string JSPQKDateName = "JSPQKDate";
    }
}
