/*
 * Contract returning a database path string; implementations decide where it points.
 */
namespace ValleTo.Interfaces
{
    public interface IDBLite
    {
        string DatabasePath();
    }
}
