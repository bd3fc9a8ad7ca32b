using System;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 卷票选择：显示金税卡上本种类当前卷（发票代码、起止号码），确认后记下该卷的终止号码
    /// （endnum，卷票窗口开到这一号码时再次选择）
    /// </summary>
    public class JSFPJSelect : BaseForm
    {
        /// <summary>所选卷的终止号码</summary>
        public static int endnum;

        private readonly InvCodeNum current;

        public JSFPJSelect(InvoiceType2 fplx)
        {
            current = TaxCardFactory.CreateTaxCard().GetCurrentInvCode(fplx);
            Text = "卷票选择";
            ClientSize = new Size(320, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Label info = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = current.InvTypeCode == null ? "金税卡上没有可用的发票卷"
                    : "发票代码：" + current.InvTypeCode + "\n起始号码：" + current.InvNum + "\n终止号码：" + current.EndNum
            };
            Button ok = new Button { Name = "ok", Text = "确定", Dock = DockStyle.Bottom, Enabled = current.InvTypeCode != null };
            ok.Click += (sender, e) =>
            {
                int.TryParse(current.EndNum, out endnum);
                DialogResult = DialogResult.OK;
            };
            Controls.Add(info);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
