// Stands in for Syncfusion's SfBorder and SfLinearGradientBrush/SfGradientStop (Syncfusion.Core.XForms, paid, not served):
// plain Xamarin.Forms subclasses with the members the XAML sets; off a phone nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    /// <summary>A content view with a border.</summary>
    public class SfBorder : ContentView
    {
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public Thickness CornerRadius { get; set; }
    }
}

namespace Syncfusion.XForms.Graphics
{
    /// <summary>Its stops are its XAML content (GradientStops, from Xamarin.Forms' GradientBrush).</summary>
    public class SfLinearGradientBrush : LinearGradientBrush
    {
    }

    public class SfGradientStop : GradientStop
    {
    }
}
