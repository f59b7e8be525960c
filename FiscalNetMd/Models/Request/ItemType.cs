/*
 * StringEnumConverter makes Json.NET write these as the names "PLU" or "DEP" rather than numbers,
 * so renaming a member changes the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FiscalNetMd.Models.Request
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ItemType
	{
		PLU,
		DEP
	}
}
