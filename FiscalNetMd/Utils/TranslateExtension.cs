using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FiscalNetMd.Utils
{
    /// <summary>
    /// XAML text from AppResource in AppSettings.Limba: {Language:Translate Key} or {Icon:Translate Text=Key}.
    /// A key AppResource does not hold is shown as it is.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
                return "";
            return AppSettings.LocalizationManager[Text] ?? Text;
        }
    }
}
