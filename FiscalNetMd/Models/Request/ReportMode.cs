/*
 * The Z members mirror the X members at an offset of 6: XDaily is 0 and ZDaily is 6.
 */
namespace FiscalNetMd.Models.Request
{
	public enum ReportMode
	{
		XDaily,
		XPlu,
		XCurrClerk,
		XTime,
		XDepart,
		XGroup,
		ZDaily,
		ZPlu,
		ZCurrClerk,
		ZTime,
		ZDepart,
		ZGroup
	}
}
