/*
 * Internal command codes with explicit values, so reordering the members never changes their
 * numbers.
 */
namespace FiscalNetMd.Models
{
	enum Command
	{
		Discount = 68,
		Subtotal = 66,
		EC = 69,
		AllVoid = 86,
		PayMent = 80,
		PrintFreeLine = 70,
		Sale = 83,
		InputCustomer = 67,
		Status = 84,
		RAPO = 65,
		PrintReport = 82,
		DailyReport = 79,
		XMLFiles = 88
	}
}
