/*
 * Device brand list ending with Nedefinit, numbered 0 to 9.
 */
namespace FiscalNetMd.Models
{
	public enum MelvavelDeviceBrand
	{
		Datecs,
		Daisy,
		Custom,
		Olivetti,
		Orgtech,
		Partner,
		Sam4S,
		Tremol,
		Incotex,
		Nedefinit
	}
}
