using System.Threading.Tasks;
using Xamarin.Forms;

namespace FiscalNetMd.Utils
{
    /// <summary>
    /// Holds a place for a view of type T, which is created and shown only by LoadViewAsync.
    /// </summary>
    public class MyLazyView<T> : ContentView where T : View, new()
    {
        public Task LoadViewAsync()
        {
            Content = new T();
            return Task.CompletedTask;
        }
    }
}
