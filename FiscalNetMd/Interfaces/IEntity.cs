/*
 * Internal contract for types that render themselves as a JSON string.
 */
namespace FiscalNetMd.Interfaces
{
    internal interface IEntity
    {
        string ToJson();
    }

}
