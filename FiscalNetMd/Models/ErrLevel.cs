/*
 * Severity levels; Critical is 0, so default(ErrLevel) is Critical.
 */
namespace FiscalNetMd.Models
{
	public enum ErrLevel
	{
		Critical,
		Warning,
		Information
	}
}
