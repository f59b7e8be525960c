/*
 * Internal value pair; a default instance has success false and message null.
 */
namespace FiscalNetMd.Models
{
	struct ValidationResult
	{
		public bool success;
		public string message;
	}
}
