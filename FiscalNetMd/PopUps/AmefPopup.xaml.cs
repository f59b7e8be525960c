/*
 * Modal page for choosing a device from the binding's device list. A tap moves the selection flags
 * to the tapped device, writes its name into the binding's Adress and closes the modal without
 * animation, while Cancel closes it and changes nothing.
 */
using FiscalNetMd.Bindings;
using FiscalNetMd.Utils;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FiscalNetMd.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmefPopup : ContentPage
    {
        /// <summary>
        /// Holds the caller's binding object, so the address written on a tap is visible to whoever
        /// opened this page.
        /// </summary>
        AmefConfigBinding bind;

        public AmefPopup(AmefConfigBinding b)
        {
            InitializeComponent();
            bind = b;
            BindingContext = bind;
        }

        void BtDevicesList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var selected = e.ItemData as BtDevice;

            var other = bind.DeviceList.FirstOrDefault(x => x.IsSelected);

            // Devices are matched by Name, so tapping the device that is already selected leaves
            // its flags as they are.
            if (other != null && other.Name != selected.Name)
            {
                other.IsSelected = false;
                other.IsNotSelected = true;

                selected.IsSelected = true;
                selected.IsNotSelected = false;
            }

            if (other == null)
            {
                selected.IsSelected = true;
                selected.IsNotSelected = false;
            }

            // True after any of the branches above, including a re-tap of the current device, so
            // every tap ends by copying the name and closing.
            if (selected.IsSelected == true)
            {
                bind.Adress = selected.Name;

                Application.Current.MainPage.Navigation.PopModalAsync(false);
            }


        }



        void Btn_Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
    }
}
