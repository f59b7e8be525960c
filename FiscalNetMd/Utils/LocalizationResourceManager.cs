using FiscalNetMd.Language;

namespace FiscalNetMd.Utils
{
    /// <summary>
    /// Gives the AppResource text of a key in the language of AppSettings.Limba.
    /// </summary>
    public class LocalizationResourceManager
    {
        public string this[string key] => AppResource.ResourceManager.GetString(key, AppSettings.Limba);
    }
}
