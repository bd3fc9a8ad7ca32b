/*
 * Stand-in for the DevComponents DotNetBar control library, written for this project on plain
 * WinForms controls: only the members the project calls (CircularProgress.IsRunning,
 * MessageBoxEx.Show, BaseItemControl.BackgroundStyle/Style, ElementStyle.Class/CornerType).
 */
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
    /// <summary>The progress indicator: only whether it runs is kept.</summary>
    public class CircularProgress : BaseItemControl
    {
        public bool IsRunning { get; set; }
    }
}
