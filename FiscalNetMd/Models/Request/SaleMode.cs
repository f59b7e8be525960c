/*
 * StringEnumConverter serializes these by name, so the JSON carries "sell", "Void" or "rtn" with
 * exactly this casing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FiscalNetMd.Models.Request
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SaleMode
	{
		sell,
		Void,
		rtn
	}
}
