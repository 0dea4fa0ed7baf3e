/*
 * Reads big-endian 16- and 32-bit integers from the stream through one shared 8-byte buffer,
 * overriding the PackageType defaults.
 */
namespace Mivoza.Pdf.Pcl
{
    internal class VectorOptions : PackageType
    {
        private byte[] buffer;

        internal VectorOptions(System.IO.Stream stream) : base(stream) 
        { 
            buffer = new byte[8];
        }

        internal override short CheckView() 
        {
            currentUserData.Read(buffer, 0, 2);
            
            // High byte first: bytes 0x01 0x02 give 258, and bytes 0xFF 0xFE give 65534, which the
            // cast to short turns into -2.
            return (short)(buffer[1] + buffer[0] * 256);
        }

        internal override ushort DetachAspect()
        {
            currentUserData.Read(buffer, 0, 2);
            
            return (ushort)(buffer[1] + buffer[0] * 256);
        }
       
        internal override int GenerateBitmap()
        {
            currentUserData.Read(buffer, 0, 4);
            
            // Four bytes, most significant first: 00 00 01 00 gives 256.
            return buffer[3] + buffer[2] * 256 + buffer[1] * 256 * 256 + buffer[0] * 256 * 256 * 256;
        }

        internal override uint AllocateDrive()
        {
            currentUserData.Read(buffer, 0, 4);
            
            return buffer[3] + buffer[2] * 256u + buffer[1] * 256u * 256u + buffer[0] * 256u * 256u * 256u;
        }
    }
}
