/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
namespace FiscalNetMd.ViewModels {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LogView : global::Xamarin.Forms.ContentView {
        
        public LogView() {
            // Builds the XAML-declared controls before any are used.
            this.InitializeComponent();
        }
    }
}
