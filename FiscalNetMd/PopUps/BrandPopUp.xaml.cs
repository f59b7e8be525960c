/*
 * Shows the caller's brand list as a modal page. Tapping a brand moves the selection mark to it,
 * copies its brand and protocol list into the shared binding, resets the protocol and device
 * prompts, and closes the page.
 */
using FiscalNetMd.Bindings;
using FiscalNetMd.Language;
using FiscalNetMd.Services;
using FiscalNetMd.Utils;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FiscalNetMd.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrandPopUp : ContentPage
    {
        /// <summary>
        /// Binding passed in by the caller and used as the BindingContext, so the page's XAML reads
        /// AmefList and the selection flags from it.
        /// </summary>
        AmefConfigBinding bind;
        public BrandPopUp(AmefConfigBinding b)
        {
            InitializeComponent();

            bind = b;
            BindingContext = bind;
        }

        //Seleccionar Marca
        private void BrandList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var item = e.ItemData as AmefModel;

            // Only the first item marked selected is taken as the current brand.
            var itemSelected = bind.AmefList.FirstOrDefault(x => x.IsSelected == true);

            // Switching brands moves the mark, keeping IsSelected and IsNotSelected opposite on
            // both items.
            if (itemSelected != null && itemSelected.Brand != item.Brand)
            {
                itemSelected.IsSelected = false;
                itemSelected.IsNotSelected = true;
                item.IsSelected = true;
                item.IsNotSelected = false;
            }

            // Tapping the brand that is already selected keeps it marked, with its protocol and
            // device, and only closes the list.
            if(itemSelected != null && itemSelected.Brand == item.Brand)
            {
                Application.Current.MainPage.Navigation.PopModalAsync(false);
                return;
            }

            // Nothing was marked yet, so the tapped brand becomes the first selection.
            if (itemSelected == null)
            {
                item.IsSelected = true;
                item.IsNotSelected = false;
            }

            bind.Brand = item.Brand;

            bind.ProtocolList = item.ComunicationProtocol;

            // The protocol list has just changed, so earlier protocol and device choices are
            // replaced by prompt text.
            bind.Protocol = AppResource.SelectProtocol;

            bind.Adress = AppResource.SelectDevice;

            Application.Current.MainPage.Navigation.PopModalAsync(false);

        }

        /// <summary>
        /// Closes without changing the binding or any selection flag.
        /// </summary>
        private void Btn_Cancel_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
    }
}
