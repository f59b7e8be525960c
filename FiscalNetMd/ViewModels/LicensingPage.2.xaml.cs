namespace FiscalNetMd.ViewModels {
    using Xamarin.Essentials;
    using AltaVo;
    using System.Net.Http;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using FiscalNetMd.CustomControls;
    using FiscalNetMd;
    using FiscalNetMd.Utils;
    
    
    public partial class LicensingPage : global::Xamarin.Forms.ContentPage {
    }
}
