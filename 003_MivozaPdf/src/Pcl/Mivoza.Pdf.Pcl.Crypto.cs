using System;
using System.IO;
using System.Security.Cryptography;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// MD5 digest (over System.Security.Cryptography).
    /// </summary>
    internal class PcitureService
    {
        private MD5 md5 = MD5.Create();

        internal PcitureService()
        {
        }

        /// <summary>
        /// The MD5 digest of the data.
        /// </summary>
        internal byte[] EditComponent(byte[] data)
        {
            return md5.ComputeHash(data);
        }

        /// <summary>
        /// Starts a new digest.
        /// </summary>
        internal void ChangeToolbox()
        {
            md5.Initialize();
        }
    }

    /// <summary>
    /// Base of the SHA-2 digests (Sha256Digest: SHA-256, Sha384Or512Digest: SHA-384 and SHA-512).
    /// </summary>
    internal abstract class MenuItemTree
    {
        /// <summary>
        /// The digest of length bytes of the input from offset.
        /// </summary>
        internal abstract byte[] CleanEditor(byte[] input, int offset, int length);

        internal byte[] CleanEditor(byte[] input)
        {
            return CleanEditor(input, 0, input.Length);
        }
    }

    /// <summary>
    /// AES in CBC mode, one 16-byte block at a time, without padding (over System.Security.Cryptography).
    /// </summary>
    internal class DeploymentSettings
    {
        private ICryptoTransform transform;
        private bool encrypt;
        private byte[] chain = new byte[16];
        private byte[] block = new byte[16];

        internal DeploymentSettings()
        {
        }

        /// <summary>
        /// Sets the direction, the initialisation vector and the key.
        /// </summary>
        internal void CopyMenuItem(bool encrypt, byte[] iv, byte[] key)
        {
            this.encrypt = encrypt;
            Buffer.BlockCopy(iv, 0, chain, 0, 16);
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
        }

        /// <summary>
        /// Processes the 16-byte block at inputOffset into output at outputOffset.
        /// </summary>
        internal void OpenStream(byte[] input, int inputOffset, byte[] output, int outputOffset)
        {
            if (encrypt)
            {
                for (int i = 0; i < 16; i++)
                {
                    block[i] = (byte)(input[inputOffset + i] ^ chain[i]);
                }
                transform.TransformBlock(block, 0, 16, output, outputOffset);
                Buffer.BlockCopy(output, outputOffset, chain, 0, 16);
            }
            else
            {
                byte[] cipher = new byte[16];
                Buffer.BlockCopy(input, inputOffset, cipher, 0, 16);
                transform.TransformBlock(cipher, 0, 16, block, 0);
                for (int i = 0; i < 16; i++)
                {
                    output[outputOffset + i] = (byte)(block[i] ^ chain[i]);
                }
                Buffer.BlockCopy(cipher, 0, chain, 0, 16);
            }
        }
    }

    /// <summary>
    /// Buffered AES-CBC cipher with PKCS#7 padding: data is pushed in with QuoteIcon, the last
    /// block is written by OpenStream.
    /// </summary>
    internal class DiskTable
    {
        private DeploymentSettings cipher = new DeploymentSettings();
        private bool encrypt;
        private byte[] pending = new byte[16];
        private int pendingCount;

        internal DiskTable()
        {
        }

        /// <summary>
        /// Sets the direction, the initialisation vector and the key.
        /// </summary>
        internal void GenerateBitmap(bool encrypt, byte[] iv, byte[] key)
        {
            this.encrypt = encrypt;
            byte[] vector = new byte[16];
            Buffer.BlockCopy(iv, 0, vector, 0, Math.Min(16, iv.Length));
            cipher.CopyMenuItem(encrypt, vector, key);
            pendingCount = 0;
        }

        /// <summary>
        /// The number of bytes QuoteIcon writes for the given input length.
        /// </summary>
        internal int CopyMenuItem(int length)
        {
            int total = pendingCount + length;
            int blocks = total / 16;
            // On decryption the last full block is kept back: it holds the padding.
            if (!encrypt && total % 16 == 0 && blocks > 0)
            {
                blocks--;
            }
            return blocks * 16;
        }

        /// <summary>
        /// The number of bytes OpenStream writes at most.
        /// </summary>
        internal int AllocateDrive(int length)
        {
            return encrypt ? (pendingCount + length) / 16 * 16 + 16 : pendingCount + length;
        }

        internal void QuoteIcon(byte[] input, int offset, int length, byte[] output, int outputOffset)
        {
            int written = 0;
            for (int i = 0; i < length; i++)
            {
                if (pendingCount == 16 && (encrypt || i < length))
                {
                    cipher.OpenStream(pending, 0, output, outputOffset + written);
                    written += 16;
                    pendingCount = 0;
                }
                pending[pendingCount++] = input[offset + i];
            }
            if (encrypt && pendingCount == 16)
            {
                cipher.OpenStream(pending, 0, output, outputOffset + written);
                pendingCount = 0;
            }
        }

        /// <summary>
        /// Writes the last block (with padding on encryption, without it on decryption) and
        /// returns the number of bytes written.
        /// </summary>
        internal int OpenStream(byte[] output, int offset)
        {
            if (encrypt)
            {
                byte pad = (byte)(16 - pendingCount);
                for (int i = pendingCount; i < 16; i++)
                {
                    pending[i] = pad;
                }
                cipher.OpenStream(pending, 0, output, offset);
                pendingCount = 0;
                return 16;
            }

            if (pendingCount != 16)
            {
                pendingCount = 0;
                return 0;
            }

            byte[] last = new byte[16];
            cipher.OpenStream(pending, 0, last, 0);
            pendingCount = 0;
            int padding = last[15];
            if (padding < 1 || padding > 16)
            {
                padding = 0;
            }
            Buffer.BlockCopy(last, 0, output, offset, 16 - padding);
            return 16 - padding;
        }
    }

    /// <summary>
    /// CRC-32 (ISO 3309, as used by PNG chunks).
    /// </summary>
    internal class SymbolOptions
    {
        private static readonly uint[] table = CreateTable();
        private uint crc = 0xFFFFFFFF;

        internal SymbolOptions()
        {
        }

        private static uint[] CreateTable()
        {
            uint[] t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                t[n] = c;
            }
            return t;
        }

        internal void OpenStream(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc = table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
        }

        /// <summary>
        /// The CRC of the data so far.
        /// </summary>
        internal int CopyMenuItem
        {
            get { return (int)(crc ^ 0xFFFFFFFF); }
        }
    }
}
