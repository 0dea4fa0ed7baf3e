/*
 * Reads big-endian integers and fixed-point numbers from a stream. The caller-supplied buffer is
 * reused as scratch space and must hold at least four bytes for ReadInt, ReadUInt and ReadFixed.
 */
using System;
using Mivoza.Pdf;
using System.IO;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Services;
using Mivoza.Pdf.Core.Security;

namespace Mivoza.Pdf.Services
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PdfNumberReader
    {
        public static int ReadByte(Stream stream)
        {
            return stream.ReadByte();
        }

        public static double ReadF2Dot14(Stream stream, byte[] buffer)
        {
            // The top two bits are a signed integer part and the low 14 bits a fraction of 16384.
            // 0x7000 gives 1 + 0.75 = 1.75. In 0xC000 the sign bit is set, so val1 becomes 0xFFFF
            // (-1) and the result is -1.0.
            ushort value = ReadUShort(stream, buffer);
            ushort val1 = (ushort)(value >> 14);
            if ((val1 & 0x2) == 0x2)
            { 
                val1 |= (0xfffe);
            }
            short val2 = (short)val1;
            return (double)val2 + (double)(value & 0x3fff)/(double)(1 << 14);
        }

        public static UInt32 ReadUInt(Stream stream, Byte[] buffer)
        {
            return (UInt32)ReadInt(stream, buffer);
        }

        public static Int32 ReadInt(Stream stream, Byte[] buffer)
        {
            stream.Read(buffer, 0, 4);
            return (Int32)((buffer[0] << 0x18) + (buffer[1] << 0x10) + (buffer[2] << 8) + buffer[3]);
        }

        public static UInt32 ReadUInt24(Stream stream, Byte[] buffer)
        {
            stream.Read(buffer, 0, 3);
            return ((UInt32)buffer[0] << 16) + ((UInt32)buffer[1] << 8) + ((UInt32)buffer[2]);
        }

        public static double ReadFixed(Stream stream, Byte[] buffer)
        {
            // Signed 16.16 fixed point, e.g. 0x00018000 reads as 1.5.
            return (float)ReadInt(stream, buffer) / 65536f;
        }

        public static UInt16 ReadUShort(Stream stream, Byte[] buffer)
        {
            stream.Read(buffer, 0, 2);
            return (UInt16)((buffer[0] << 8) + buffer[1]);
        }

        public static Int16 ReadShort(Stream stream, Byte[] buffer)
        {
            return (Int16)ReadUShort(stream, buffer);
        }
    }
}
