/*
 * Stand-in for the host's issued-invoice query that the invoice-issuing plug-in (Fptk) calls as the
 * service "QueryFp" when it loads an issued invoice, written for this project. The host registers it
 * itself (Host/Program.cs). It asks for the code and number of an invoice of the kind the request
 * carries ([kind code, subtype]), offering the card's last issued invoice of that kind (its current
 * code, the number before its current one), and answers [kind code, code, number] when confirmed,
 * ["", "", ""] when cancelled.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Alritec.FTaxBase;

namespace Alritec.Framework.Plugin.Core.Service
{
    public sealed class QueryFp : AbstractService
    {
        protected override object[] doService(object[] param)
        {
            string kind = Convert.ToString(param[0], CultureInfo.InvariantCulture);
            InvCodeNum current = TaxCardFactory.CreateTaxCard().GetCurrentInvCode((InvoiceType)int.Parse(kind, CultureInfo.InvariantCulture));
            long number;
            string last = long.TryParse(current.InvNum, out number) ? (number - 1).ToString(new string('0', current.InvNum.Length)) : "";
            using (Form form = new Form { Text = "发票查询", ClientSize = new Size(300, 110), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                TextBox code = new TextBox { Text = current.InvTypeCode ?? "", Location = new Point(90, 12), Width = 195 };
                TextBox num = new TextBox { Text = last, Location = new Point(90, 42), Width = 195 };
                Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(210, 75) };
                form.Controls.Add(new Label { Text = "发票代码", Location = new Point(12, 15), AutoSize = true });
                form.Controls.Add(code);
                form.Controls.Add(new Label { Text = "发票号码", Location = new Point(12, 45), AutoSize = true });
                form.Controls.Add(num);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK ? new object[] { kind, code.Text.Trim(), num.Text.Trim() } : new object[] { "", "", "" };
            }
        }
    }
}
