/*
 * Holds state and helpers used while reading an encoded PDF: a mutable parsing context, a small
 * registration record tied to a COS object, and a wrapper that drives a DiskTable to decode byte
 * strings and emit its buffered output. The context carries the file version, input stream,
 * security handler, byte-order flag and a growable offset table that callers fill and resize.
 * Matrix sets up its table in the constructor. Compress then chains DecodeString and Dump, writing
 * the decoded bytes first and appending the dump.
 */
using System;
using System.IO;

using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Standards;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Version, stream and byte-order flag are fixed at construction, while the formatter, security
    /// handler, offsets and count can be replaced later through their setters.
    /// </summary>
    internal class DockingPaneHelper
    {
        private PdfStandardFormatter formatter;
        private int fileVersion;
        private Stream inputStream;
        private PdfSecurityHandler securityHandler;
        /// <summary>
        /// Null until a caller assigns it or calls AddFileOffsets.
        /// </summary>
        private long[] fileOffsets;
        private long inputCount;
        private bool reverseBytes;

        internal DockingPaneHelper(int fileVersion, Stream inputStream, PdfSecurityHandler securityHandler, bool reverseBytes)
        {
            this.fileVersion = fileVersion;
            this.inputStream = inputStream;
            this.reverseBytes = reverseBytes;
            this.securityHandler = securityHandler;
        }

        internal PdfStandardFormatter Formatter
        {
            get
            {
                return this.formatter;
            }
            set
            {
                this.formatter = value;
            }
        }

        internal int FileVersion
        {
            get
            {
                return this.fileVersion;
            }
        }

        internal Stream InputStream
        {
            get
            {
                return this.inputStream;
            }
        }

        internal PdfSecurityHandler SecurityHandler
        {
            get
            {
                return this.securityHandler;
            }
            set
            {
                this.securityHandler = value;
            }
        }

        internal long[] FileOffsets
        {
            get
            {
                return this.fileOffsets;
            }
            set
            {
                this.fileOffsets = value;
            }
        }

        internal long InputCount
        {
            get
            {
                return this.inputCount;
            }
            set
            {
                this.inputCount = value;
            }
        }

        internal bool ReverseBytes
        {
            get
            {
                return this.reverseBytes;
            }
        }

        /// <summary>
        /// Resizes the table so that index newFileOffsets is valid and keeps the existing entries
        /// that still fit; Array.Resize creates the array when it is null. Example: 9 gives a
        /// ten-entry array with indices 0 to 9, and a smaller value truncates.
        /// </summary>
        internal void AddFileOffsets(long newFileOffsets)
        {
            Array.Resize<long>(ref this.fileOffsets, (int)(newFileOffsets + 1));
        }
    }

    internal class ActionToken
    {
        private long registeredTime;
        private int requestId;
        private char aspect;
        private Core.Cos.PdfCosObject target;

        internal ActionToken(long registeredTime, int requestId, char aspect)
        {
            this.registeredTime = registeredTime;
            this.requestId = requestId;
            this.aspect = aspect;
        }

        /// <summary>
        /// Copies all four fields of the given token, including its current Target.
        /// </summary>
        internal ActionToken(ActionToken registration)
        {
            this.registeredTime = registration.registeredTime;
            this.requestId = registration.requestId;
            this.aspect = registration.aspect;
            this.target = registration.Target;
        }

        internal long RegisteredTime
        {
            get
            {
                return this.registeredTime;
            }
        }

        internal int RequestId
        {
            get
            {
                return this.requestId;
            }
        }

        internal char Aspect
        {
            get
            {
                return this.aspect;
            }
        }

        internal Core.Cos.PdfCosObject Target
        {
            get
            {
                return this.target;
            }
            set
            {
                this.target = value;
            }
        }
    }

    internal class Matrix
    {
        private DiskTable encoding;

        public Matrix(bool byteString, byte[] fileBytes, byte[] stringBytes)
        {
            this.encoding = new DiskTable();
            // The table receives the string bytes before the file bytes, the reverse of the
            // constructor's parameter order.
            this.encoding.GenerateBitmap(byteString, stringBytes, fileBytes);

            if (byteString)
            {
                // When byteString is set, the string bytes are decoded once here and the result is
                // dropped, so only the table's state after the call is kept.
                DecodeString(stringBytes, 0, stringBytes.Length);
            }
        }

        internal byte[] DecodeString(byte[] byteString)
        {
            return DecodeString(byteString, 0, byteString.Length);
        }

        internal byte[] DecodeString(byte[] byteString, int readOffset, int readLength)
        {
            // The table reports the output size for readLength input bytes. A size of zero or less
            // leaves the output buffer null, and that null is what the method returns.
            int stringLength = this.encoding.CopyMenuItem(readLength);
            byte[] stringData = null;

            if (stringLength > 0)
            {
                stringData = new byte[stringLength];
            }
            else
            {
                stringLength = 0;
            }

            this.encoding.QuoteIcon(byteString, readOffset, readLength, stringData, 0);

            return stringData;
        }

        internal byte[] Dump()
        {
            // The buffer is sized from the table's figure, and OpenStream returns how many bytes
            // it actually wrote.
            int length = this.encoding.AllocateDrive(0);
            byte[] stream = new byte[length];
            int offset = 0;

            offset = this.encoding.OpenStream(stream, 0);

            // When fewer bytes were written than allocated, only the written prefix is returned.
            // Example: a 100-byte buffer with 64 bytes written yields a 64-byte array.
            if (offset != stream.Length)
            {
                byte[] returnData = new byte[offset];

                Array.Copy(stream, 0, returnData, 0, offset);

                return returnData;
            }
            else
            {
                return stream;
            }
        }

        internal byte[] Compress(byte[] byteString)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] returnData = DecodeString(byteString, 0, byteString.Length);

                // A null or empty decode adds nothing, so the result may hold only the dump.
                if (returnData != null && returnData.Length > 0)
                {
                    stream.Write(returnData, 0, returnData.Length);
                }

                // Any exception from Dump is caught and ignored, which leaves the stream with just
                // the decoded bytes.
                try
                {
                    byte[] streamDumpData = Dump();

                    stream.Write(streamDumpData, 0, streamDumpData.Length);
                }
                catch
                {
                }

                return stream.ToArray();
            }
        }
    }
}
