/*
 * Selects among string, byte or file-path data forms, numbered 0 to 2.
 */
namespace FiscalNetMd.Models
{
	public enum PostDataType
	{
		String,
		Byte,
		FilePath
	}
}
