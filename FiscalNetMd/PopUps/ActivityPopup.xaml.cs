/*
 * Xamarin.Forms page whose visual content comes from its paired, build-time compiled XAML.
 */
namespace FiscalNetMd.PopUps {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityPopup : ContentPage {

        public ActivityPopup() {
            // Builds the XAML-defined elements; they are unavailable before this call.
            InitializeComponent();
        }
    }
}
