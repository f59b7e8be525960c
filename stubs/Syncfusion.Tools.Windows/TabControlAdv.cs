// Stands in for Syncfusion's WinForms tab control (Syncfusion.Windows.Forms.Tools in Syncfusion.Tools.Windows.dll),
// which is paid and not served here. The themed look is not reproduced: the extra properties only hold what the
// designer sets, and the tabs draw as a plain TabControl.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public class TabControlAdv : TabControl, ISupportInitialize
    {
        public Size BeforeTouchSize { get; set; }
        public Color InactiveTabColor { get; set; }
        public bool ShowScroll { get; set; }
        public Color TabPanelBackColor { get; set; }
        public Type TabStyle { get; set; }
        public string ThemeName { get; set; }
        public bool ThemesEnabled { get; set; }
        public TabControlAdvStyleInfo ThemeStyle { get; } = new TabControlAdvStyleInfo();

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class TabPageAdv : TabPage
    {
        public Image Image { get; set; }
        public Size ImageSize { get; set; }
        public bool ShowCloseButton { get; set; }
        public Color TabBackColor { get; set; }
        public Font TabFont { get; set; }
        public bool ThemesEnabled { get; set; }
    }

    /// <summary>
    /// Only named, through typeof, as TabControlAdv.TabStyle.
    /// </summary>
    public class TabRenderer2D
    {
    }

    public class TabControlAdvStyleInfo
    {
        public PrimitiveButtonStyleInfo PrimitiveButtonStyle { get; } = new PrimitiveButtonStyleInfo();
    }

    public class PrimitiveButtonStyleInfo
    {
        public Image DisabledNextPageImage { get; set; }
    }
}
