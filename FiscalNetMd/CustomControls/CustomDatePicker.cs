/*
 * Subclasses DatePicker with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace FiscalNetMd.CustomControls
{
    public class CustomDatePicker : DatePicker
    {
        public CustomDatePicker()
        {

        }
    }
}
