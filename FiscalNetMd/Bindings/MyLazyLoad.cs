/*
 * Internal class with only an empty parameterless constructor and no members.
 */
using Xamarin.Forms;
namespace FiscalNetMd.Bindings
{
   internal class MyLazyLoad
    {
        public MyLazyLoad()
        {
        }
    }

}
