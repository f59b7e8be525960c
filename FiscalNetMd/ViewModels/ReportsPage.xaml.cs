/*
 * Code-behind for a XAML-compiled Xamarin.Forms page whose button handler closes it by popping the
 * modal navigation stack.
 */
namespace FiscalNetMd.ViewModels {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using FiscalNetMd.Utils;
    using Syncfusion.XForms.Buttons;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ReportsPage : global::Xamarin.Forms.ContentPage {
        
        public ReportsPage() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Async void matches the EventHandler signature, so no caller awaits this method.
        /// </summary>
        private async void SfButton_Clicked(object sender, EventArgs e) {
            await Navigation.PopModalAsync();
        }
    }
}
