/*
 * Page that builds its XAML, exposes the LazyLoad layout as LazyView, and binds a MainPageBinding
 * given the page itself; callers set connection state through SetConnection and show or hide an
 * activity popup through ShwoPopup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FiscalNetMd.Bindings;
using FiscalNetMd.PopUps;
using FiscalNetMd.Utils;
using Syncfusion.XForms.Graphics;

namespace FiscalNetMd.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public StackLayout LazyView;
        MainPageBinding bind;
        public MainPage()
        {
            InitializeComponent();
            // LazyLoad is only set once InitializeComponent has run.
            LazyView = LazyLoad;
            bind =  new MainPageBinding(this);
            this.BindingContext = bind;
        }

        public void SetConnection(bool status)
        {
            bind.Connected = status;
        }

        public void ShwoPopup(bool status)
        {
        	if(status){
	            // Pushed without animation onto the application's main page, not this page.
	            Application.Current.MainPage.Navigation.PushModalAsync(new ActivityPopup(), false);
        	}else{
	            Application.Current.MainPage.Navigation.PopModalAsync(false);
        	}
        }
    }
}
