namespace FiscalNetMd.Bindings
{
    /// <summary>
    /// Settings of the register kept by AmefConfigBinding; nothing reads any member of it yet.
    /// </summary>
    public class AmefStoreSettings
    {
    }
}
