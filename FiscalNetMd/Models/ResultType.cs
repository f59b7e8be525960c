/*
 * Two result forms: String is 0 and Byte is 1.
 */
namespace FiscalNetMd.Models
{
	public enum ResultType
	{
		String,
		Byte
	}
}
