namespace FiscalNetMd.Bindings
{
    public partial class AmefConfigBinding
    {
        /// <summary>
        /// Initialised inline so the settings object exists before the view binds to it.
        /// </summary>
        public AmefStoreSettings AmefStoreSetting { get; set; } = new AmefStoreSettings();
    }
}
