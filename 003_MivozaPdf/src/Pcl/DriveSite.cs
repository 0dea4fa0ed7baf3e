/*
 * Unpacks a PFB stream into its three font segments, copies them one after another into a single
 * PdfBlockStream, and returns each segment's stored length through segmentLengths.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Pcl
{
    class DriveSite
    {
        #region Delete

        internal static PdfBlockStream DeleteDrive(Stream pfbStream, out int[] segmentLengths)
        {
            int streamLength = (int)pfbStream.Length;
            int i = 0;
            PdfBlockStream memory = new PdfBlockStream();
            segmentLengths = new int[3];
            byte[] sectionIDs = new byte[3] { 1, 2, 1 };

            // Each segment starts with a 6-byte header: a marker byte of 128, a type byte that
            // must be 1, 2 and 1 in turn, and a 4-byte little-endian length. For example, the hex
            // bytes 10 27 00 00 give a length of 10000.
            for (int section = 0; section < 3; section++)
            {
                if (pfbStream.ReadByte() != 128)
                {
                    throw new Exception("Section " + section + " identifier is invalid in PDF stream");
                }

                if (pfbStream.ReadByte() != sectionIDs[section])
                {
                    throw new Exception("Section " + section + " type is invalid in PFB stream");
                }

                i = pfbStream.ReadByte();
                i += pfbStream.ReadByte() << 8;
                i += pfbStream.ReadByte() << 16;
                i += pfbStream.ReadByte() << 24;

                segmentLengths[section] = i;

                int length = i;
                if (section == 2)
                {
                    // The third segment's stored length is recorded, but the bytes actually copied
                    // are the rest of the stream after the three headers and the first two
                    // segments. A 1000-byte stream with segments of 100 and 200 gives 1000 − 18 −
                    // 300 = 682.
                    length = streamLength - 6 - 6 - 6 - segmentLengths[0] - segmentLengths[1];
                }

                // A negative length, or one longer than the bytes still left in the stream, stops
                // the parse with an exception.
                if (length < 0 || length > streamLength - pfbStream.Position)
                {
                    throw new Exception("Section " + section + " length is invalid in PFB stream");
                }

                byte[] data = new byte[length];
                pfbStream.Read(data, 0, data.Length);
                memory.Write(data, 0, length);
            }

            return memory;
        }

        #endregion
    }
}
