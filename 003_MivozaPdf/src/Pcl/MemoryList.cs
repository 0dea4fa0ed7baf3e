/*
 * Reads a license key from a stream. It skips a three-byte prefix and reads a flags byte, whose
 * inverted bits choose the next steps. If the decrypt bit is set, it DES-decrypts the rest using
 * an IV and a key read from the stream. If the decompress bit is set, it inflates the data with
 * Deflate, and it then returns the resulting bytes. Both stages write into two static MemoryStream
 * buffers that every call rewinds and reuses, so ListAspect takes a shared lock around OpenStream.
 * QuoteIcon wraps ListAspect, and if that throws HostProtectionException it calls OpenStream
 * directly.
 */
using System;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Globalization;
using System.Security;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Manages the access to the pdf document license key.
    /// </summary>
    class MemoryList
    {
        //==============================================================//
        #region Constructors 
        //==============================================================//

        static MemoryList()
        {
            // int.MaxValue and int.MinValue mark "no cached length", so OpenStream sizes its
            // buffers from the stream length instead.
            temporaryKeyData = null;
            keyData = null;
            cachedLicenseKeyLengthCache = int.MaxValue;
            cachedLicenseKeyLength32 = int.MinValue;
            temporaryKeyData = new MemoryStream(0);
            keyData = new MemoryStream(0);
            Lock = new object();
        }

        #endregion

        //==============================================================//
        #region Static methods 
        //==============================================================//

        private static string GetLicenseKeyType(Assembly assembly)
        {
            string assemblyFullName = assembly.FullName;
            // Keeps only the simple name before the first comma, e.g. "Mivoza.Pdf, Version=…,
            // Culture=neutral" gives "Mivoza.Pdf"; a name without a comma is returned whole.
            int index = assemblyFullName.IndexOf(',');
            if (index >= 0)
            {
                assemblyFullName = assemblyFullName.Substring(0, index);
            }
            return assemblyFullName;
        }

        //==============================================================//

        private static byte[] GetKeyFromAssembly(Assembly assembly)
        {
            // Any parse or range failure below is swallowed, and the method returns null.
            try
            {
                // Check for public token.
                string assemblyFullName = assembly.FullName;
                // Both the usual and the lower-case spelling of the token label are accepted.
                int publicTokenIndex = assemblyFullName.IndexOf("PublicKeyToken=");
                if (publicTokenIndex < 0)
                {
                    publicTokenIndex = assemblyFullName.IndexOf("publickeytoken=");
                }

                if (publicTokenIndex < 0)
                {
                    return null;
                }

                // Move to content.
                publicTokenIndex = publicTokenIndex + 15;

                // A token value starting with 'n' or 'N' is treated as having no token, so no key
                // bytes are produced.
                if ((assemblyFullName[publicTokenIndex] == 'n') || (assemblyFullName[publicTokenIndex] == 'N'))
                {
                    return null;
                }

                // Sixteen hex digits are parsed as one long, e.g. "0123456789abcdef" becomes
                // 0x0123456789ABCDEF. On a little-endian machine GetBytes yields EF…01, and the
                // reverse restores the token order 01 23 … EF.
                string publicKeyToken = assemblyFullName.Substring(publicTokenIndex, 16);
                long longPublicKeyToken = long.Parse(publicKeyToken, NumberStyles.HexNumber);
                byte[] result = BitConverter.GetBytes(longPublicKeyToken);

                // Reverse array.
                Array.Reverse(result);

                return result;
            }
            catch
            {
            }

            return null;
        }

        //==============================================================//

        internal static byte[] ListAspect(Stream stream)
        {
            byte[] result = null;

            // The lock serializes use of the static buffers that OpenStream overwrites on every
            // call.
            lock (Lock)
            {
                result = OpenStream(97, stream);
            }

            return result;
        }

        //==============================================================//

        internal static byte[] QuoteIcon(long securityCheck, Stream stream)
        {
            try
            {
                return ListAspect(stream);
            }
            catch (HostProtectionException)
            {
                return OpenStream(97, stream);
            }
        }

        //==============================================================//

        internal static byte[] OpenStream(long securityCheck, Stream stream)
        {
            Stream mainStream = stream;
            MemoryStream temporaryStream = null;

            // Go to license key position.
            int temporaryValue = 1;
            // The loop runs for values 1, 2 and 3, which discards exactly three bytes before the
            // flags byte.
            while (temporaryValue < 4)
            {
                stream.ReadByte();
                temporaryValue = temporaryValue + 1;
            }

            // The flags byte is stored inverted. For example, a stored 0xF5 becomes 0xFF0A, which
            // has both 0x02 and 0x08 set. At end of stream ReadByte gives -1, which inverts to 0,
            // so neither stage runs.
            ushort licenseInformation = (ushort)stream.ReadByte();

            // Inverse information.
            licenseInformation = (ushort)(~((uint)licenseInformation));

            if ((licenseInformation & 0x02) != 0)
            {
                // Decrypt key.
                DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();

                // Layout after the flags byte: 8 IV bytes, then 8 key bytes, then the ciphertext.
                byte[] iv = new byte[8];
                stream.Read(iv, 0, 8);
                desProvider.IV = iv;

                byte[] keyData = new byte[8];
                stream.Read(keyData, 0, 8);

                bool isEmptyKey = true;

                // Verify that is empty.
                foreach (byte b in keyData)
                {
                    if (b != 0)
                    {
                        isEmptyKey = false;
                        break;
                    }
                }

                // When all eight stored key bytes are zero, the key comes from the executing
                // assembly's public key token instead.
                if (isEmptyKey)
                {
                    keyData = GetKeyFromAssembly(Assembly.GetExecutingAssembly());
                }

                desProvider.Key = keyData;

                if (MemoryList.temporaryKeyData == null)
                {
                    if (cachedLicenseKeyLengthCache == int.MaxValue)
                    {
                        temporaryKeyData.Capacity = (int)stream.Length;
                    }
                    else
                    {
                        temporaryKeyData.Capacity = cachedLicenseKeyLengthCache;
                    }
                }

                // Rewinding reuses the shared buffer from any earlier call instead of allocating a
                // new one.
                temporaryKeyData.Position = 0;
                ICryptoTransform decryptor = desProvider.CreateDecryptor();

                int inputBlockSize = decryptor.InputBlockSize;
                int outputBlockSize = decryptor.OutputBlockSize;

                byte[] buffer = new byte[outputBlockSize];
                byte[] inputBuffer = new byte[inputBlockSize];

                int position = (int)stream.Position;

                // Full blocks are transformed only while more than one block remains, so the last
                // block always reaches TransformFinalBlock. With 8-byte blocks, position 20 and
                // length 44, the loop handles bytes 20–35 and leaves 36–43 for the final call.
                while (position + inputBlockSize < stream.Length)
                {
                    stream.Read(inputBuffer, 0, inputBlockSize);

                    int writeLength = decryptor.TransformBlock(inputBuffer, 0, inputBlockSize, buffer, 0);
                    temporaryKeyData.Write(buffer, 0, writeLength);

                    position = position + inputBlockSize;
                }

                stream.Read(inputBuffer, 0, (int)(stream.Length - position));
                
                // TransformFinalBlock handles the padding on the last block, so its output can be
                // shorter than its input.
                byte[] finalBuffer = decryptor.TransformFinalBlock(inputBuffer, 0, (int)(stream.Length - position));

                temporaryKeyData.Write(finalBuffer, 0, finalBuffer.Length);

                // The decompress stage reads the decrypted bytes from their start rather than the
                // original stream.
                mainStream = temporaryKeyData;
                mainStream.Position = 0;

                temporaryStream = temporaryKeyData;
            }

            // Decompress
            if ((licenseInformation & 0x08) != 0)
            {
                if (MemoryList.keyData == null)
                {
                    if (MemoryList.cachedLicenseKeyLength32 == int.MinValue)
                    {
                        keyData.Capacity = (int)mainStream.Length * 2;
                    }
                    else
                    {
                        keyData.Capacity = MemoryList.cachedLicenseKeyLength32;
                    }
                }

                keyData.Position = 0;

                // mainStream is either the decrypted buffer or, if the data was not encrypted, the
                // original stream just past the flags byte.
                DeflateStream decompress = new DeflateStream(mainStream, CompressionMode.Decompress);

                int bufferLength = 1000;
                byte[] buffer = new byte[bufferLength];
                int readLength;

                // The loop reads in 1000-byte chunks and stops after the first read that returns
                // fewer bytes than that.
                do
                {
                    readLength = decompress.Read(buffer, 0, bufferLength);
                    if (readLength > 0)
                    {
                        keyData.Write(buffer, 0, readLength);
                    }
                } while (readLength >= bufferLength);

                temporaryStream = keyData;
            }

            byte[] licenseKeyData;
            
            // With neither stage applied, the remaining raw bytes after the flags byte are
            // returned unchanged.
            if (temporaryStream != null)
            {
                licenseKeyData = temporaryStream.ToArray();
            }
            else
            {
                licenseKeyData = new byte[stream.Length - stream.Position];
                stream.Read(licenseKeyData, 0, licenseKeyData.Length);
            }
            
            return licenseKeyData;
        }

        #endregion

        //==============================================================//
        #region Private members 
        //==============================================================//

        // Synchronizes access to the shared buffers.
        private static readonly object Lock;
        // Store an integer that defines the cached key data length to use during decrypt stage as a temporary memory. 
        private static readonly int cachedLicenseKeyLengthCache;
        // Store an integer that defines the cached key data length to use during decompress stage as a temporary memory. 
        private static readonly int cachedLicenseKeyLength32;
        // Stores the temporary key data used for decrypt operation. 
        private static readonly MemoryStream temporaryKeyData;
        // Stores the temporary key data used for decompress operation.
        private static readonly MemoryStream keyData;

        #endregion
    }
}
