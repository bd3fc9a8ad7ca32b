/*
 * Stand-in for the host platform's main window (Alritec.Framework.MainForm) and its setting names
 * (Alritec.Framework.MainForm.UpDown), written for this project: only the members the joined
 * plug-ins call. The window shows the card's state and the dates the plug-ins saved
 * (RefreashStatus), closes the plug-ins' forms on ResetForm, and raises ExecuteBeforeExitEvent when
 * it closes. The host program (stubs/Host) adds the menu of the plug-ins' commands.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;

namespace Alritec.Framework.MainForm
{
    public partial class FormMain : Form
    {
        public delegate void ExecuteBeforeExitDelegate();

        public static event ExecuteBeforeExitDelegate ExecuteBeforeExitEvent;

        static FormMain current;

        readonly TextBox state = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };

        public FormMain()
        {
            current = this;
            Text = "Host";
            ClientSize = new Size(720, 420);
            Controls.Add(state);
            Load += (sender, e) => RefreashStatus();
            FormClosing += (sender, e) => ExecuteBeforeExit();
        }

        /// <summary>Shows the card's state and the dates the plug-ins saved.</summary>
        public static void RefreashStatus()
        {
            if (current == null)
            {
                return;
            }
            TaxCard card = TaxCardFactory.CreateTaxCard();
            StringBuilder text = new StringBuilder();
            text.AppendLine("税号 " + card.TaxCode + "  " + card.Corporation + "  模式 " + card.TaxMode + "  时钟 " + card.TaxClock.ToString("yyyy-MM-dd HH:mm"));
            foreach (InvTypeInfo kind in card.StateInfo.InvTypeInfo)
            {
                text.AppendLine("票种 " + kind.InvType + ": 上次抄税 " + card.GetCSDate(kind.InvType)[0]
                    + (kind.IsRepTime == 1 ? " 本期未抄报" : "") + ((kind.ICRepInfo | kind.JSPRepInfo) == 1 ? " 已抄报待清卡" : "") + (kind.IsLockTime == 1 ? " 已锁死" : ""));
            }
            foreach (FieldInfo name in typeof(AttributeName).GetFields())
            {
                string key = (string)name.GetValue(null);
                text.AppendLine(key + " = " + PropertyUtil.GetValue(key));
            }
            current.state.Text = text.ToString();
            current.state.Select(0, 0);
        }

        /// <summary>Closes the plug-ins' forms and shows the card's state again.</summary>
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
