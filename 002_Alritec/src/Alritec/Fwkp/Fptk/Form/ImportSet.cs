using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 自动导入设置：本种类的导入、输出与备份文件夹和间隔秒数，存为 AutoImport 所读的设置
    /// （专用发票 AutoImport.*，电子专票 AutoImportDZ.*，货运 AutoImportHY.*，机动车 AutoImportJDC.*）
    /// </summary>
    public class ImportSet : BaseForm
    {
        private static readonly string[] Keys = { "inputDir", "outputDir", "backupDir", "Interval" };
        private static readonly string[] Labels = { "导入文件夹", "输出文件夹", "备份文件夹", "间隔（秒）" };

        public ImportSet(InvoiceType2 fplx)
        {
            string prefix = fplx == InvoiceType2.DZFP || fplx == InvoiceType2.DZZZS_ZYFP ? "AutoImportDZ."
                : fplx == InvoiceType2.HYFP ? "AutoImportHY." : fplx == InvoiceType2.JDCFP ? "AutoImportJDC." : "AutoImport.";
            Text = "导入设置";
            ClientSize = new Size(420, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TextBox[] boxes = new TextBox[Keys.Length];
            for (int i = 0; i < Keys.Length; i++)
            {
                Controls.Add(new Label { Text = Labels[i], Location = new Point(12, 15 + 30 * i), AutoSize = true });
                boxes[i] = new TextBox { Name = Keys[i], Text = PropertyUtil.GetValue(prefix + Keys[i]), Location = new Point(100, 12 + 30 * i), Width = 300 };
                Controls.Add(boxes[i]);
            }
            Button ok = new Button { Name = "ok", Text = "确定", Location = new Point(320, 135) };
            ok.Click += (sender, e) =>
            {
                for (int i = 0; i < Keys.Length; i++)
                {
                    PropertyUtil.SetValue(prefix + Keys[i], boxes[i].Text.Trim());
                }
                PropertyUtil.Save();
                DialogResult = DialogResult.OK;
            };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
