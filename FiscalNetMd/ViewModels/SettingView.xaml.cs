/*
 * A settings view bound to its own AmefConfigBinding, set as BindingContext only after
 * InitializeComponent has built the controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FiscalNetMd.Bindings;
using Syncfusion.XForms.Buttons;

namespace FiscalNetMd.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingView : ContentView
    {
        AmefConfigBinding binding = new AmefConfigBinding();

        public SettingView()
        {
            InitializeComponent();
            BindingContext = binding;
        }
    }
}
