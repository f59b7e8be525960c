/*
 * Shows a modal list of protocols from the caller's AmefConfigBinding, which is also the page's
 * binding context. Tapping a row updates the IsSelected and IsNotSelected flags; if the tapped
 * item ends up selected, its name goes to bind.Protocol and the modal closes. Cancel closes it
 * without changing anything.
 */
using System;
using System.Linq;
using FiscalNetMd.Bindings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;

namespace FiscalNetMd.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProtocolPopUp : ContentPage
    {
        /// <summary>
        /// Held from the caller, so setting Protocol here changes the caller's configuration
        /// directly.
        /// </summary>
        AmefConfigBinding bind;
        public ProtocolPopUp(AmefConfigBinding b)
        {
            InitializeComponent();
            bind = b;
            BindingContext = bind;
        }

        private void ProtocolList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            ComProtocol protocol = e.ItemData as ComProtocol;

            ComProtocol selectedProtocol = bind.ProtocolList.FirstOrDefault(x => x.IsSelected);

            // A different item was tapped: clear the old selection and select the tapped item,
            // keeping the two flags opposite.
            if (selectedProtocol != null && selectedProtocol.Name != protocol.Name)
            {
                selectedProtocol.IsSelected = false;
                selectedProtocol.IsNotSelected = true;

                protocol.IsSelected = true;
                protocol.IsNotSelected = false;
            }

            // Tapping the current selection deselects it, so the check below fails and the popup
            // stays open.
            if (selectedProtocol != null && selectedProtocol.Name == protocol.Name)
            {
                protocol.IsSelected = false;
                protocol.IsNotSelected = true;
            }

            if (selectedProtocol == null)
            {
                protocol.IsSelected = true;
                protocol.IsNotSelected = false;
            }

            // Redraws the rows so their templates show the changed flags.
            ProtocolList.RefreshView();

            if (protocol.IsSelected)
            {
                bind.Protocol = protocol.Name;
                // Not awaited, so the handler returns before the modal finishes closing.
                Application.Current.MainPage.Navigation.PopModalAsync(false);
            }
        }

        private void Btn_Cancel_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
    }
}
