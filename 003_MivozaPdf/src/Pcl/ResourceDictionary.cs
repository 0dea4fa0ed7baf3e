using System;
using System.IO;
using System.IO.Compression;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// zlib stream (RFC 1950) over System.IO.Compression's deflate: WindowSet.currentUserData
    /// compresses what is written into the target stream (2-byte header, deflate data, Adler-32),
    /// WindowSet.nameID decompresses it. Data is pushed in with NavigateQueue; SplitMenu ends the
    /// data and IncreaseDeployment flushes the target, which stays open.
    /// </summary>
    internal class ResourceDictionary
    {
        private Stream target;
        private bool compress;
        private DeflateStream deflater;
        private uint adlerA = 1;
        private uint adlerB;
        private bool headerDone;
        private bool written;

        private FeedStream feed;
        private DeflateStream inflater;
        private byte[] header = new byte[2];
        private int headerCount;
        private byte[] outBuffer;

        internal ResourceDictionary(Stream target, WindowSet mode, MemoryType level)
        {
            this.target = target;
            this.compress = mode == WindowSet.currentUserData;
            if (compress)
            {
                deflater = new DeflateStream(target, level == MemoryType.currentUserData ? CompressionLevel.NoCompression : level < MemoryType.parentCategory ? CompressionLevel.Fastest : CompressionLevel.Optimal, true);
            }
            else
            {
                feed = new FeedStream();
                inflater = new DeflateStream(feed, CompressionMode.Decompress, true);
                outBuffer = new byte[16384];
            }
        }

        /// <summary>
        /// Pushes data in; the result is written to the target at once as far as it is known.
        /// </summary>
        internal int NavigateQueue(byte[] buffer, int offset, int count)
        {
            if (compress)
            {
                if (!headerDone)
                {
                    target.WriteByte(0x78);
                    target.WriteByte(0x9C);
                    headerDone = true;
                }

                for (int i = offset; i < offset + count; i++)
                {
                    adlerA = (adlerA + buffer[i]) % 65521;
                    adlerB = (adlerB + adlerA) % 65521;
                }

                deflater.Write(buffer, offset, count);
                written |= count > 0;
                return count;
            }

            while (headerCount < 2 && count > 0)
            {
                header[headerCount++] = buffer[offset++];
                count--;
            }

            feed.Add(buffer, offset, count);
            int total = 0;
            int read;
            try
            {
                while ((read = inflater.Read(outBuffer, 0, outBuffer.Length)) > 0)
                {
                    target.Write(outBuffer, 0, read);
                    total += read;
                }
            }
            catch (InvalidDataException)
            {
                // The Adler-32 trailer, or damaged data after the end of the deflate data.
            }

            return total;
        }

        /// <summary>
        /// Ends the data: the last deflate block and the Adler-32 checksum are written.
        /// </summary>
        internal void SplitMenu()
        {
            if (compress && deflater != null)
            {
                if (!headerDone)
                {
                    target.WriteByte(0x78);
                    target.WriteByte(0x9C);
                    headerDone = true;
                }

                // DeflateStream writes no block at all for empty data; an empty final block keeps
                // the zlib stream valid.
                if (!written)
                {
                    target.WriteByte(0x03);
                    target.WriteByte(0x00);
                }

                deflater.Dispose();
                deflater = null;
                uint adler = (adlerB << 16) | adlerA;
                target.WriteByte((byte)(adler >> 24));
                target.WriteByte((byte)(adler >> 16));
                target.WriteByte((byte)(adler >> 8));
                target.WriteByte((byte)adler);
            }
        }

        internal void IncreaseDeployment()
        {
            target.Flush();
        }

        /// <summary>
        /// Input of the inflater: gives back what was pushed in so far.
        /// </summary>
        private class FeedStream : Stream
        {
            private byte[] data = new byte[0];
            private int start;
            private int end;

            internal void Add(byte[] buffer, int offset, int count)
            {
                if (end + count > data.Length)
                {
                    byte[] grown = new byte[Math.Max(end - start + count, data.Length * 2)];
                    Buffer.BlockCopy(data, start, grown, 0, end - start);
                    end -= start;
                    start = 0;
                    data = grown;
                }

                Buffer.BlockCopy(buffer, offset, data, end, count);
                end += count;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int n = Math.Min(count, end - start);
                Buffer.BlockCopy(data, start, buffer, offset, n);
                start += n;
                return n;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
