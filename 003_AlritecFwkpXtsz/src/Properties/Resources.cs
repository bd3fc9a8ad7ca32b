using System.Drawing;

namespace Alritec.Fwkp.Xtsz.Properties
{
    /// <summary>
    /// 向导左侧的步骤图（五步 wizard，无网络设置的四步 wizard_td）：空白占位图
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap wizard
        {
            get { return new Bitmap(150, 340); }
        }

        internal static Bitmap wizard_td
        {
            get { return new Bitmap(150, 340); }
        }
    }
}
