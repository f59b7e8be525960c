/*
 * Two device types: CasaDeMarcat is 0 and ImprimantaFiscala is 1.
 */
namespace FiscalNetMd.Models
{
	public enum MelvavelDeviceType
	{
		CasaDeMarcat,
		ImprimantaFiscala
	}
}
