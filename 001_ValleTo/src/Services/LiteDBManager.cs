using LiteDB;
using ValleTo.Interfaces;
using Xamarin.Forms;

namespace ValleTo.Services
{
    /// <summary>
    /// Holds the app's single LiteDB connection, opened on first use at the file the platform's
    /// IDBLite names.
    /// </summary>
    public class LiteDBManager
    {
        private static LiteDBManager instance;
        public static LiteDBManager Instance => instance ?? (instance = new LiteDBManager());

        public LiteDatabase DBConnection { get; }

        private LiteDBManager()
        {
            DBConnection = new LiteDatabase(DependencyService.Get<IDBLite>().DatabasePath());
        }
    }
}
