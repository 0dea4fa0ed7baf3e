/*
 * Returns the database file path under the app's personal folder, creating an empty file named
 * ValleTo on first use so the returned path always exists.
 */
using System;
using System.IO;
using ValleTo.Droid.DBPath;
using ValleTo.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DBLite))]
namespace ValleTo.Droid.DBPath
{
    public class DBLite : IDBLite
    {
        public DBLite()
        {
        }

        public string DatabasePath()
        {
            string documentosPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var dbPath = Path.Combine(documentosPath, "ValleTo");
            if (!File.Exists(dbPath))
                File.Create(dbPath).Dispose();
            return dbPath;
        }
    }
}
