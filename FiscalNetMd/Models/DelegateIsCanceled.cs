/*
 * Parameterless callback type returning bool; any method with signature bool() can be assigned.
 */
namespace FiscalNetMd.Models
{
	public delegate bool DelegateIsCanceled();
}
