namespace FiscalNetMd.Services
{
    /// <summary>
    /// Parameters of IFiscalDriver.TestDriver: the device serial number and the fiscal code.
    /// </summary>
    public static class FiscalDevice
    {
        public const int InfoDevice = 1;
        public const int InfoFiscalCode = 3;
    }
}
