/*
 * Four discount modes, numbered 0 to 3 in declaration order.
 */
namespace FiscalNetMd.Models.Request
{
	public enum DiscountMode
	{
		MPer,
		PPer,
		Discount,
		SurCharge
	}
}
