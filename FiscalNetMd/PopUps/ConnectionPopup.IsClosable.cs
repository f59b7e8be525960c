/*
 * Holds a closable flag for the connection popup page and notifies bindings whenever its value
 * actually changes.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FiscalNetMd.PopUps
{
    public partial class ConnectionPopup : ContentPage, INotifyPropertyChanged
    {
        // Properties
        private bool _isClosable;
        public bool IsClosable
        {
            get { return _isClosable; }
            set
            {
                // Equal assignments return without notifying, so bindings never refresh for an
                // unchanged value.
                if (_isClosable != value)
                {
                    _isClosable = value;
                    // The property name is filled in from the calling member, here IsClosable.
                    OnPropertyChanged();
                }
            }
        }
        
    }
}
