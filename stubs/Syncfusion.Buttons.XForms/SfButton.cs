// Stands in for Syncfusion's SfButton (Syncfusion.Buttons.XForms, paid, not served): a Xamarin.Forms Button
// (Text, Clicked, bindable Command, CornerRadius, fonts) plus the gradient and the content view the XAML gives it.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
        public static readonly BindableProperty BackgroundGradientProperty =
            BindableProperty.Create(nameof(BackgroundGradient), typeof(Brush), typeof(SfButton), null);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfButton), null,
                propertyChanged: (b, o, n) => ((SfButton)b).PassBindingContext());

        public Brush BackgroundGradient
        {
            get => (Brush)GetValue(BackgroundGradientProperty);
            set => SetValue(BackgroundGradientProperty, value);
        }

        /// <summary>Shown instead of Text; it binds against the button's binding context.</summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            PassBindingContext();
        }

        void PassBindingContext()
        {
            if (Content != null)
                SetInheritedBindingContext(Content, BindingContext);
        }
    }
}
