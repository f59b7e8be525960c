/*
 * Internal line categories, numbered from 0 in declaration order with Sale first.
 */
namespace FiscalNetMd.Models
{
	internal enum LineType
	{
		Sale,
		Comment,
		Payment,
		DiscVal,
		DiscProc,
		FiscalCode
	}
}
