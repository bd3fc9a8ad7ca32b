/*
 * Stand-in for the DevComponents DotNetBar control library, written for this project on plain
 * WinForms controls: only the members the project calls (CircularProgress.IsRunning,
 * MessageBoxEx.Show, BaseItemControl.BackgroundStyle/Style, ElementStyle.Class/CornerType).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eCornerType
    {
        Square,
        Rounded
    }

    public enum eDotNetBarStyle
    {
        StyleManagerControlled
    }

    public class ElementStyle
    {
        public string Class { get; set; } = "";
        public eCornerType CornerType { get; set; }
    }

    public class BaseItemControl : Control
    {
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
        public eDotNetBarStyle Style { get; set; }
    }

    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return MessageBox.Show(owner, text, caption);
        }
    }
}

namespace DevComponents.DotNetBar.Controls
{
    /// <summary>A spinning arc drawn while IsRunning is true.</summary>
    public class CircularProgress : BaseItemControl
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private int angle;

        public CircularProgress()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            timer.Tick += (s, e) => { angle = (angle + 30) % 360; Invalidate(); };
        }

        public bool IsRunning
        {
            get { return timer.Enabled; }
            set { timer.Enabled = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!IsRunning)
            {
                return;
            }
            int size = Math.Min(Width, Height) - 4;
            using (Pen pen = new Pen(ForeColor, 3))
            {
                e.Graphics.DrawArc(pen, 2, 2, size, size, angle, 270);
            }
        }
    }
}
