/*
 * A pass-through security handler that leaves data unchanged. Both byte-array overrides return the
 * array they were given, the stream overrides copy bytes to the output as they are, and the rest
 * do nothing or return null.
 */
using System.IO;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// The "no encryption" handler: data passes through unchanged.
    /// </summary>
    internal class PathInvoker : PdfSecurityHandler
    {
        internal PathInvoker()
        {
        }

        internal override void DisconnectGroup()
        {
        }

        internal override byte[] ExitAssembly(byte[] data, int objectId, int generationNumber)
        {
            // The same array instance is returned, not a copy, so a caller that changes the result
            // also changes its input.
            return data;
        }

        internal override byte[] TestSymbol(byte[] data, int objectId, int generationNumber)
        {
            return data;
        }

        internal override PdfCosDictionaryContainer RebuildContext()
        {
            return null;
        }

        internal override void ResolveFunction(int objectId, int generationNumber)
        {
        }

        internal override void ChangeResource(byte[] buffer, int offset, int count, Stream output)
        {
            output.Write(buffer, offset, count);
        }

        internal override void ResolveAssembly(Stream output)
        {
        }

        internal override void ChangeToolbox(Stream input, Stream output, int count, int objectId)
        {
            byte[] buffer = new byte[65536];
            // Copies up to count bytes in chunks of at most 64 KiB; a read that returns zero bytes
            // ends the copy before count is reached, and objectId is not used.
            while (count > 0)
            {
                int n = input.Read(buffer, 0, System.Math.Min(buffer.Length, count));
                if (n <= 0)
                {
                    break;
                }
                output.Write(buffer, 0, n);
                count -= n;
            }
        }
    }
}
