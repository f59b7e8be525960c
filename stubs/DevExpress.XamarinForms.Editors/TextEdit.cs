// Stands in for DevExpress' TextEdit (DevExpress.XamarinForms.Editors, paid, not served): a Xamarin.Forms Entry
// (Text, TextChanged, Keyboard) with the members the XAML sets, under the XAML namespace DevExpress maps.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/editors", "DevExpress.XamarinForms.Editors")]

namespace DevExpress.XamarinForms.Editors
{
    public enum IconVisibility { Auto, Always, Never }

    public enum BoxMode { Outlined, Filled }

    public class TextEdit : Entry
    {
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(TextEdit), null);

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        /// <summary>
        /// In this stub these plain properties are only stored and nothing reads them, unlike
        /// DevExpress, whose TextEdit draws with them.
        /// </summary>
        public Color ErrorColor { get; set; }
        public string TextFontFamily { get; set; }
        public double TextFontSize { get; set; }
        public Color LabelColor { get; set; }
        public double LabelFontSize { get; set; }
        public Color BorderColor { get; set; }
        public TextAlignment TextHorizontalAlignment { get; set; }
        public IconVisibility ClearIconVisibility { get; set; }
        public Color FocusedBorderColor { get; set; }
        public Color FocusedLabelColor { get; set; }
        public BoxMode BoxMode { get; set; }
        public bool IsLabelFloating { get; set; }
    }
}
