/*
 * Card is pinned to 1 and later members count up from it, so Cash is 3 and Other is 9.
 */
namespace FiscalNetMd.Models.Request
{
	public enum PayMode
	{
		Card = 1,
		AdvanceCash,
		Cash,
		MealTickets,
		ValueTickets,
		Voucher,
		Credit,
		Modern,
		Other
	}
}
