/*
 * Chooses whether a cookie result comes back as a String or as a CookieCollection.
 */
namespace FiscalNetMd.Models
{
	public enum ResultCookieType
	{
		String,
		CookieCollection
	}
}
