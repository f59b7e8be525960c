/*
 * Defines a compiled XAML resource dictionary whose members the Xamarin linker keeps.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FiscalNetMd.Themes
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTheme : ResourceDictionary
    {
        public MainTheme()
        {
            // Loads the resources declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
