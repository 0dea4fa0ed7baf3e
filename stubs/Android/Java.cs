// Stand-in of the Java runtime classes that 002_ValleToDroid uses through Mono.Android: Java.Lang.Object/Exception,
// Java.Security.MessageDigest, Java.Util.Concurrent.TimeUnit.
using System;
using System.Security.Cryptography;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Disposing does nothing in this stub, while in Mono.Android it releases the object's Java
        /// peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Security
{
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message)
            : base(message)
        {
        }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException(string message)
            : base(message)
        {
        }
    }

    public class MessageDigest : Java.Lang.Object
    {
        readonly HashAlgorithm algorithm;
        readonly System.IO.MemoryStream input = new System.IO.MemoryStream();

        MessageDigest(HashAlgorithm algorithm) => this.algorithm = algorithm;

        /// <summary>"SHA" and "SHA-1" are SHA-1 in Java; also SHA-256 and MD5.</summary>
        public static MessageDigest GetInstance(string algorithm)
        {
            switch (algorithm.ToUpperInvariant())
            {
                case "SHA":
                case "SHA1":
                case "SHA-1":
                    return new MessageDigest(SHA1.Create());
                case "SHA-256":
                    return new MessageDigest(SHA256.Create());
                case "MD5":
                    return new MessageDigest(MD5.Create());
                default:
                    // Names that Java supports but this switch lacks, such as SHA-384 or SHA-512,
                    // also throw here.
                    throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public void Update(byte[] input) => this.input.Write(input, 0, input.Length);

        public byte[] Digest()
        {
            var digest = algorithm.ComputeHash(input.ToArray());
            input.SetLength(0);
            return digest;
        }
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        public static TimeUnit Milliseconds { get; } = new TimeUnit(TimeSpan.FromMilliseconds(1));
        public static TimeUnit Seconds { get; } = new TimeUnit(TimeSpan.FromSeconds(1));
        public static TimeUnit Minutes { get; } = new TimeUnit(TimeSpan.FromMinutes(1));

        readonly TimeSpan unit;

        TimeUnit(TimeSpan unit) => this.unit = unit;

        public TimeSpan ToTimeSpan(long duration) => TimeSpan.FromTicks(unit.Ticks * duration);
    }
}
