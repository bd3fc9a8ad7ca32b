using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Alritec.Fwkp.Print
{
    public interface IPrint
    {
        void Print(bool showDialog);

        /// <summary>最近一次打印的结果（PrintConst）</summary>
        string IsPrint { get; }
    }

    /// <summary>打印样式与打印结果</summary>
    public static class PrintConst
    {
        public const string Print_Styple_PTQD = "PTQD";
        public const string Print_Styple_ZYQD = "ZYQD";
        public const string Print_Styple_JDCQD = "JDCQD";

        /// <summary>已打印（或没有打印机时已预览）</summary>
        public const string BlankNotPrint = "0";

        /// <summary>该发票此前已经打印过</summary>
        public const string BlankHasPrinted = "8";

        /// <summary>用户在打印对话框中取消</summary>
        public const string Cancelled = "-1";
    }

    /// <summary>
    /// 打印模板：有打印机时经打印对话框（showDialog）打印，没有打印机时显示打印预览
    /// </summary>
    public abstract class ModelPrint : IPrint
    {
        protected readonly string title;

        protected ModelPrint(string title)
        {
            this.title = title;
        }

        /// <summary>
        /// 在页面范围内画出模板
        /// </summary>
        protected abstract void Draw(Graphics g, Rectangle page);

        public string IsPrint { get; private set; } = PrintConst.Cancelled;

        public void Print(bool showDialog)
        {
            IsPrint = PrintConst.Cancelled;
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                Preview();
                IsPrint = PrintConst.BlankNotPrint;
                return;
            }
            using (PrintDocument doc = new PrintDocument { DocumentName = title })
            {
                doc.PrintPage += (sender, e) => Draw(e.Graphics, e.MarginBounds);
                if (showDialog)
                {
                    using (PrintDialog dialog = new PrintDialog { Document = doc })
                    {
                        if (dialog.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                    }
                }
                doc.Print();
                IsPrint = PrintConst.BlankNotPrint;
            }
        }

        /// <summary>
        /// A4 页面（96 dpi）画在图上显示
        /// </summary>
        private void Preview()
        {
            using (Bitmap page = new Bitmap(794, 1123))
            using (Form form = new Form { Text = "打印预览 - " + title, ClientSize = new Size(820, 600), StartPosition = FormStartPosition.CenterScreen })
            {
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    Draw(g, new Rectangle(76, 76, 642, 971));
                }
                Panel panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
                panel.Controls.Add(new PictureBox { Image = page, SizeMode = PictureBoxSizeMode.AutoSize });
                form.Controls.Add(panel);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// 标题居中写在页面顶部，返回其下的纵坐标
        /// </summary>
        protected int DrawTitle(Graphics g, Rectangle page, string text, int top)
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 16f, FontStyle.Bold))
            {
                SizeF size = g.MeasureString(text, font);
                g.DrawString(text, font, Brushes.Black, page.Left + (page.Width - size.Width) / 2, top);
                return top + (int)size.Height + 10;
            }
        }
    }

    /// <summary>
    /// 发票打印模板：按模板代码画出票面区域，打印设置时用来对齐纸张
    /// </summary>
    public class FPModelPrint : ModelPrint
    {
        private readonly string templateCode;
        private readonly bool setup;

        private FPModelPrint(string templateCode, string title, bool setup) : base(title)
        {
            this.templateCode = templateCode;
            this.setup = setup;
        }

        public static IPrint Create(string templateCode, string title, int printFlag, bool setup)
        {
            return new FPModelPrint(templateCode, title, setup);
        }

        protected override void Draw(Graphics g, Rectangle page)
        {
            int top = DrawTitle(g, page, title, page.Top);
            g.DrawString("模板 " + templateCode + (setup ? "  打印设置" : ""), SystemFonts.DefaultFont, Brushes.Black, page.Left, top);
            // 票面：购买方、货物明细、价税合计、销售方四栏
            Rectangle face = new Rectangle(page.Left, top + 24, page.Width, page.Width * 5 / 9);
            g.DrawRectangle(Pens.Black, face);
            int[] rows = { 20, 60, 75 };
            foreach (int row in rows)
            {
                g.DrawLine(Pens.Black, face.Left, face.Top + face.Height * row / 100, face.Right, face.Top + face.Height * row / 100);
            }
        }
    }

    /// <summary>
    /// 红字发票申请单打印模板：表头各行居中，其下为申请单表格
    /// </summary>
    public class HZFPSQDModelPrint : ModelPrint
    {
        private readonly string[] heads;

        public HZFPSQDModelPrint(string[] heads) : base(heads.Length > 0 ? heads[0] : "")
        {
            this.heads = heads;
        }

        protected override void Draw(Graphics g, Rectangle page)
        {
            int top = page.Top;
            foreach (string head in heads)
            {
                top = DrawTitle(g, page, head, top);
            }
            // 申请单表格：销售方、购买方两栏，其下八行明细
            Rectangle table = new Rectangle(page.Left, top + 10, page.Width, page.Height / 2);
            g.DrawRectangle(Pens.Black, table);
            g.DrawLine(Pens.Black, table.Left + table.Width / 2, table.Top, table.Left + table.Width / 2, table.Top + table.Height / 5);
            for (int i = 1; i <= 9; i++)
            {
                int y = table.Top + table.Height / 5 + (table.Height * 4 / 5) * (i - 1) / 9;
                g.DrawLine(Pens.Black, table.Left, y, table.Right, y);
            }
        }
    }

    /// <summary>
    /// 发票与销货清单打印：票面（或清单表格）上标出种类或清单样式、发票代码与号码
    /// </summary>
    public class FPPrint : ModelPrint
    {
        private readonly string kind;
        private readonly string fpdm;
        private readonly int fphm;

        /// <summary>kind 为发票种类代码或清单打印样式（PrintConst）</summary>
        public FPPrint(string kind, string fpdm, int fphm) : base("发票打印 " + fpdm + " " + fphm.ToString("00000000"))
        {
            this.kind = kind;
            this.fpdm = fpdm;
            this.fphm = fphm;
        }

        /// <summary>按清单样式打印一张发票的销货清单（setup 为打印设置，此处不用）</summary>
        public static IPrint Create(string style, string fpdm, int fphm, bool setup)
        {
            return new FPPrint(style, fpdm, fphm);
        }

        protected override void Draw(Graphics g, Rectangle page)
        {
            int top = DrawTitle(g, page, title, page.Top);
            g.DrawString("种类 " + kind + "  发票代码 " + fpdm + "  发票号码 " + fphm.ToString("00000000"), SystemFonts.DefaultFont, Brushes.Black, page.Left, top);
            g.DrawRectangle(Pens.Black, new Rectangle(page.Left, top + 24, page.Width, page.Width * 5 / 9));
        }
    }
}
