/*
 * Derived classes get a LiteDB collection of T, fetched once at construction from
 * LiteDBManager.Instance's connection.
 */
using LiteDB;
using ValleTo.Services;

namespace ValleTo.Clases
{
    public abstract class LiteDBContext<T>
    {
        public ILiteCollection<T> Collection { get; }

        public LiteDBContext()
        {
            Collection = LiteDBManager.Instance.DBConnection.GetCollection<T>();
        }
    }
}
