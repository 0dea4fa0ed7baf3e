// Replaces MonkeyCache.FileStore (NuGet, not served): Barrel keeps each value (as JSON) with its expiry in a file of
// its own under the app's data folder: the folder named by the environment variable VALLETO_DATA_DIR when set, else
// LocalApplicationData/<ApplicationId>; the files are in its subfolder MonkeyCache.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache
{
    /// <summary>
    /// This stub's IBarrel has only these five members, while MonkeyCache's also has others such as
    /// EmptyAll, EmptyExpired and GetETag.
    /// </summary>
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null);

        T Get<T>(string key);

        bool Exists(string key);

        bool IsExpired(string key);

        void Empty(params string[] key);
    }
}

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        static readonly object instanceGate = new object();
        static Barrel instance;

        readonly object gate = new object();
        readonly string cacheFolder;

        public static string ApplicationId { get; set; }

        public static IBarrel Current
        {
            get
            {
                lock (instanceGate)
                    return instance ?? (instance = new Barrel());
            }
        }

        Barrel()
        {
            if (string.IsNullOrWhiteSpace(ApplicationId))
                throw new ArgumentException("You must set a ApplicationId for MonkeyCache by using Barrel.ApplicationId.");
            var dataFolder = Environment.GetEnvironmentVariable("VALLETO_DATA_DIR");
            if (string.IsNullOrEmpty(dataFolder))
                dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationId);
            cacheFolder = Path.Combine(dataFolder, "MonkeyCache");
        }

        class Entry
        {
            public string Key { get; set; }
            public string Data { get; set; }
            public DateTime ExpirationDate { get; set; }
            public string ETag { get; set; }
        }

        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Key can not be null or empty.", nameof(key));
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            var entry = new Entry
            {
                Key = key,
                Data = JsonConvert.SerializeObject(data),
                ExpirationDate = DateTime.UtcNow.Add(expireIn),
                ETag = eTag
            };
            lock (gate)
            {
                Directory.CreateDirectory(cacheFolder);
                File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(entry));
            }
        }

        public T Get<T>(string key)
        {
            var entry = Read(key);
            return entry == null ? default(T) : JsonConvert.DeserializeObject<T>(entry.Data);
        }

        public bool Exists(string key) => Read(key) != null;

        // A key that is not there counts as expired.
        public bool IsExpired(string key)
        {
            var entry = Read(key);
            return entry == null || DateTime.UtcNow > entry.ExpirationDate;
        }

        public void Empty(params string[] key)
        {
            lock (gate)
            {
                foreach (var k in key)
                {
                    var path = PathOf(k);
                    if (File.Exists(path))
                        File.Delete(path);
                }
            }
        }

        Entry Read(string key)
        {
            lock (gate)
            {
                var path = PathOf(key);
                return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
            }
        }

        string PathOf(string key)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                var name = new StringBuilder();
                foreach (var b in hash)
                    name.Append(b.ToString("x2"));
                return Path.Combine(cacheFolder, name.ToString());
            }
        }
    }
}
