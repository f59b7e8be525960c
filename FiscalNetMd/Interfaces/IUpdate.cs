/*
 * Single-method contract that performs an update from a file path.
 */
namespace FiscalNetMd.Interfaces
{
    public interface IUpdate
    {
        void Update(string FilePath);
    }
}
