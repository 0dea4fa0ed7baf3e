using System.IO;

using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Core.Security
{
    /// <summary>
    /// Base of the security handlers: encrypts strings and streams of each object while a file is
    /// written and decrypts them while it is read.
    /// </summary>
    public abstract class PdfSecurityHandler
    {
        /// <summary>
        /// The first part of the document ID; the key derivation hashes it in.
        /// </summary>
        protected byte[] documentID;

        private MemoryStream pendingData;
        private int objectId;
        private int generationNumber;

        protected PdfSecurityHandler()
        {
        }

        internal byte[] ReplaceActivity
        {
            get { return documentID; }
            set { documentID = value; }
        }

        /// <summary>
        /// Prepares the keys before a save.
        /// </summary>
        internal abstract void DisconnectGroup();

        /// <summary>
        /// Encrypts the data of the given object.
        /// </summary>
        internal abstract byte[] ExitAssembly(byte[] data, int objectId, int generationNumber);

        /// <summary>
        /// Decrypts the data of the given object.
        /// </summary>
        internal abstract byte[] TestSymbol(byte[] data, int objectId, int generationNumber);

        /// <summary>
        /// Builds the /Encrypt dictionary written to the trailer.
        /// </summary>
        internal abstract PdfCosDictionaryContainer RebuildContext();

        internal PdfStream ExitAssembly(PdfStream data, int objectId, int generationNumber)
        {
            return new PdfBlockStream(new MemoryStream(ExitAssembly(ReadAll(data), objectId, generationNumber)));
        }

        internal PdfStream TestSymbol(PdfStream data, int objectId, int generationNumber)
        {
            return new PdfBlockStream(new MemoryStream(TestSymbol(ReadAll(data), objectId, generationNumber)));
        }

        /// <summary>
        /// Starts the encrypted stream data of the given object; ChangeResource adds to it and
        /// ResolveAssembly writes it.
        /// </summary>
        internal virtual void ResolveFunction(int objectId, int generationNumber)
        {
            this.objectId = objectId;
            this.generationNumber = generationNumber;
            this.pendingData = new MemoryStream();
        }

        internal virtual void ChangeResource(byte[] buffer, int offset, int count, Stream output)
        {
            pendingData.Write(buffer, offset, count);
        }

        internal virtual void ResolveAssembly(Stream output)
        {
            byte[] data = ExitAssembly(pendingData.ToArray(), objectId, generationNumber);
            output.Write(data, 0, data.Length);
            pendingData = null;
        }

        /// <summary>
        /// Copies count bytes of the input to the output, encrypted for the given object.
        /// </summary>
        internal virtual void ChangeToolbox(Stream input, Stream output, int count, int objectId)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = input.Read(data, read, count - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }

            data = ExitAssembly(data, objectId, 0);
            output.Write(data, 0, data.Length);
        }

        private static byte[] ReadAll(Stream data)
        {
            MemoryStream ms = new MemoryStream();
            data.Position = 0;
            data.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
