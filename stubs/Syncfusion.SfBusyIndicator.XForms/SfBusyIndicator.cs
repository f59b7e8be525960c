// Stands in for Syncfusion's SfBusyIndicator (Syncfusion.SfBusyIndicator.XForms, paid, not served): a plain view
// with the members the XAML and code set; off a phone no animation is drawn.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { Ball, Battery, DoubleCircle, ECG, Globe, HorizontalPulsingBox, MovieTimer, Print, Rectangle, RollingBall, SingleCircle, SlicedCircle, ZoomingTarget, Gear, Box, CircularMaterial, LinearMaterial }

    public class SfBusyIndicator : ContentView
    {
        public AnimationTypes AnimationType { get; set; }
        public Color TextColor { get; set; }
        public double ViewBoxHeight { get; set; }
        public double ViewBoxWidth { get; set; }
        public string Title { get; set; }
        public double TextSize { get; set; }
        public bool EnableAnimation { get; set; }
    }
}
