/*
 * Lists operation kinds, numbered 0 to 7 in the order declared.
 */
namespace FiscalNetMd.Windows.Enums
{
    public enum OperationType : int
    {
        DaylyXReport,
        DaylyZReport,
        CashIn,
        CashOut,
        CancelReceip,
        CloseReceipt,
        XmlExport,
        Reports
    }
}
