using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Core.Security
{
    /// <summary>
    /// Standard security handler with RC4 encryption (40 or 128 bit keys).
    /// </summary>
    public class PdfRc4SecurityHandler : PdfStandardSecurityHandler
    {
        public PdfRc4SecurityHandler()
        {
        }

        internal override byte[] ExitAssembly(byte[] data, int objectId, int generationNumber)
        {
            // The key is derived from the object and generation numbers, so RC4 is set up again on
            // every call and each object starts from its own keystream.
            byte[] key = GetObjectEncryptionKey(objectId, generationNumber, null);
            SetupRC4(key, 0, key.Length);
            byte[] result = new byte[data.Length];
            EncryptRC4(data, 0, data.Length, result);
            return result;
        }

        internal override byte[] TestSymbol(byte[] data, int objectId, int generationNumber)
        {
            // RC4 is symmetric.
            return ExitAssembly(data, objectId, generationNumber);
        }

        internal override PdfCosDictionaryContainer RebuildContext()
        {
            PdfCosDictionaryContainer dict = base.RebuildContext();
            // /V is 1 for 40-bit keys and 2 for any other key size.
            dict[PdfNames.V] = new PdfCosNumber(KeySize == 40 ? 1 : 2);
            // A positive UpdateCondition is written as /R unchanged. Otherwise 40-bit keys get
            // revision 2 and other sizes get revision 3.
            dict[PdfNames.R] = new PdfCosNumber(UpdateCondition > 0 ? UpdateCondition : (KeySize == 40 ? 2 : 3));
            return dict;
        }
    }
}
