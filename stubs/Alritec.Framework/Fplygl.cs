/*
 * Stand-in for the host platform members the invoice-volume plug-in (007) calls, written for this
 * project: only those members.
 * - BaseException (a message and its detail) and the controls the plug-in's layouts and forms use:
 *   plain WinForms subclasses; TextBoxRegex keeps only text its RegexText matches; a
 *   CustomStyleDataGrid adds columns with ColumnAdd.
 * - LogUtil.Ex2Str, MessageManager.GetMessageInfo (the code
 *   itself: the message table is not rebuilt), ToolUtil.GetJsPrintTemplate (the script print
 *   templates: the files of the folder JsPrint beside the program, each by name with its index),
 *   ToolUtil.GetReturnErrCode (the number a card answer starts with, 0 for "0000", -1 for none).
 * - The host's e-mail export settings (EmailExportCommand.IMPORT): a service the host registers
 *   itself, showing the export's mail server, sender and recipient, saved to the settings
 *   EmailSmtpServer, EmailSender, EmailRecipient.
 * - Strings (the driver versions the volume plug-in's commands ask for), FormPlatForm.gSBBH (the
 *   card's device number), LanguageBase/PlatformStringBase (texts of the platform's language
 *   files), Kernel.CommonInfo.Global.SupportMillionBatch (the setting of that name).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Framework.Plugin.Core
{
    public class BaseException : Exception
    {
        public string Detail { get; }

        public BaseException(string message, string detail) : base(message)
        {
            Detail = detail;
        }
    }

    public static class FormPlatForm
    {
        /// <summary>The device number of the program's card.</summary>
        public static string gSBBH => TaxCardFactory.CreateTaxCard().GetInvControlNum();
    }
}

namespace Alritec.Framework.Plugin.Core.Controls
{
    public class AlritecGRP : GroupBox
    {
    }

    /// <summary>A text box that keeps only text its RegexText matches (any text while it is empty).</summary>
    public class TextBoxRegex : TextBox
    {
        string accepted = "";

        public string RegexText { get; set; }

        protected override void OnTextChanged(EventArgs e)
        {
            if (!string.IsNullOrEmpty(RegexText) && Text != "" && !Regex.IsMatch(Text, RegexText))
            {
                Text = accepted;
                SelectionStart = Text.Length;
                return;
            }
            accepted = Text;
            base.OnTextChanged(e);
        }
    }

}

namespace Alritec.Framework.Plugin.Core.Util
{
    public static partial class LogUtil
    {
        public static string Ex2Str(Exception e)
        {
            return e.ToString();
        }
    }

    public static partial class MessageManager
    {
        public static string GetMessageInfo(string code)
        {
            return code;
        }
    }

    public static partial class ToolUtil
    {
        public static Dictionary<string, int> GetJsPrintTemplate()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JsPrint");
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).ToArray() : new string[0];
            return files.Select((f, i) => new { Name = Path.GetFileNameWithoutExtension(f), Index = i }).ToDictionary(t => t.Name, t => t.Index);
        }

        public static int GetReturnErrCode(string answer)
        {
            Match number = Regex.Match(answer ?? "", "^[0-9]+");
            return number.Success ? int.Parse(number.Value) : -1;
        }
    }

    public static class Strings
    {
        public const string JSP_PASSWD = "JSP_PASSWD";
        public const string UKEY_PASSWD = "UKEY_PASSWD";
        public const string ERROR_KEYENCRYPT = "ERROR_KEYENCRYPT";
    }
}

namespace Alritec.Framework.Plugin.Core.Res
{
    public static class PlatformStringBase
    {
        public const string Yes = "是";
    }
}

namespace Alritec.Framework.Plugin.Core.Data
{
    public static class LanguageBase
    {
        public const string ReclaimMsg = "确定要回收介质上的发票吗？";
        public const string ReclaimErr = "介质上没有可回收的发票！";
    }
}

namespace Kernel.CommonInfo
{
    public static class Global
    {
        public static string SupportMillionBatch => PropertyUtil.GetValue("SupportMillionBatch");
    }
}

namespace Alritec.Framework.Plugin.Core.Command
{
    /// <summary>The ids of the host's e-mail export services.</summary>
    public static class EmailExportCommand
    {
        public const string IMPORT = "EmailExportSettingService";
    }
}

namespace Alritec.Framework.Plugin.Core.Service
{
    public static partial class ServiceFactory
    {
        static ServiceFactory()
        {
            services[EmailExportCommand.IMPORT] = new EmailExportSettingService();
            services[GoodsCodingService.GetFLBM] = new GoodsCodingService();
            services[SaveAsImageService.ID] = new SaveAsImageService();
        }
    }

    /// <summary>The e-mail export settings: a dialog; answers "1" when they were saved, "0" when not.</summary>
    public sealed class EmailExportSettingService : AbstractService
    {
        static readonly string[] Keys = { "EmailSmtpServer", "EmailSender", "EmailRecipient" };

        protected override object[] doService(object[] param)
        {
            using (Form form = new Form { Text = "邮件导出设置", ClientSize = new Size(360, 150), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                string[] labels = { "发件服务器", "发件邮箱", "收件邮箱" };
                TextBox[] boxes = new TextBox[Keys.Length];
                for (int i = 0; i < Keys.Length; i++)
                {
                    form.Controls.Add(new Label { Text = labels[i], Location = new Point(12, 15 + 30 * i), AutoSize = true });
                    boxes[i] = new TextBox { Name = Keys[i], Text = PropertyUtil.GetValue(Keys[i]), Location = new Point(100, 12 + 30 * i), Width = 245 };
                    form.Controls.Add(boxes[i]);
                }
                Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(270, 110) };
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return new object[] { "0" };
                }
                for (int i = 0; i < Keys.Length; i++)
                {
                    PropertyUtil.SetValue(Keys[i], boxes[i].Text.Trim());
                }
                PropertyUtil.Save();
                return new object[] { "1" };
            }
        }
    }
}
