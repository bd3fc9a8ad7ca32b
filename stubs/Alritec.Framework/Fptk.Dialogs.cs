/*
 * Stand-in for the host platform's service that 002's invoice viewer calls, written for this
 * project: SaveAsImage [kind, code, number, mode] draws the invoice's kind, code and number on a
 * page-sized image and saves it as Image/<code>_<number>.png beside the program; it answers [true]
 * when the image was saved and [false] when the request names no invoice. The host registers it
 * itself (ServiceFactory's static constructor, Fplygl.cs).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Alritec.Framework.Plugin.Core.Service
{
    public sealed class SaveAsImageService : AbstractService
    {
        public const string ID = "SaveAsImage";

        protected override object[] doService(object[] param)
        {
            string code = param.Length > 2 ? Convert.ToString(param[1]) : "";
            string number = param.Length > 2 ? Convert.ToString(param[2]) : "";
            if (code == "" || number == "")
            {
                return new object[] { false };
            }
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image");
            Directory.CreateDirectory(folder);
            using (Bitmap page = new Bitmap(794, 560))
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font(FontFamily.GenericSansSerif, 14f))
            {
                g.Clear(Color.White);
                g.DrawRectangle(Pens.Black, 20, 20, 754, 520);
                g.DrawString("种类 " + param[0] + "  发票代码 " + code + "  发票号码 " + number, font, Brushes.Black, 40, 40);
                page.Save(Path.Combine(folder, code + "_" + number + ".png"), ImageFormat.Png);
            }
            return new object[] { true };
        }
    }
}
