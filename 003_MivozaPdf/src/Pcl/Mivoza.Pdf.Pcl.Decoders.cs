using System.Collections.Generic;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Little-endian reader (GIF, Windows font files).
    /// </summary>
    internal class QueueManager : PackageType
    {
        internal QueueManager(Stream stream)
            : base(stream)
        {
        }

        internal override short CheckView()
        {
            return (short)DetachAspect();
        }

        internal override ushort DetachAspect()
        {
            int lo = currentUserData.ReadByte();
            int hi = currentUserData.ReadByte();
            return (ushort)((lo & 0xFF) | ((hi & 0xFF) << 8));
        }

        internal override int GenerateBitmap()
        {
            return (int)AllocateDrive();
        }

        internal override uint AllocateDrive()
        {
            uint lo = DetachAspect();
            uint hi = DetachAspect();
            return lo | (hi << 16);
        }
    }

    /// <summary>
    /// The images (IFDs) of a TIFF file: reads the header and each image file directory into a
    /// DriveInfo, which reads the strips, colour map and bit depths and builds the image.
    /// </summary>
    internal class ActivityScope
    {
        private List<DriveInfo> images = new List<DriveInfo>();

        internal ActivityScope()
        {
        }

        internal List<DriveInfo> AddToolbar
        {
            get { return images; }
        }

        internal void DisconnectServer(Stream stream)
        {
            DisconnectServer(stream, -1, true, false);
        }

        /// <summary>
        /// Lists every image of the file. The strips are read for the image at imageIndex (every
        /// image when it is negative) when readData is true, and always when keepStream is false;
        /// with keepStream true the images read their data from the stream when the document is
        /// saved.
        /// </summary>
        internal void DisconnectServer(Stream stream, int imageIndex, bool readData, bool keepStream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            int b0 = stream.ReadByte();
            int b1 = stream.ReadByte();
            PackageType reader;
            if (b0 == 'I' && b1 == 'I')
            {
                reader = new QueueManager(stream);
            }
            else if (b0 == 'M' && b1 == 'M')
            {
                reader = new VectorOptions(stream);
            }
            else
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, unknown byte order.");
            }

            if (reader.DetachAspect() != 42)
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, unknown TIFF signature.");
            }

            uint offset = reader.AllocateDrive();
            HashSet<uint> visited = new HashSet<uint>();
            while (offset != 0 && offset < stream.Length && visited.Add(offset))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                int count = reader.DetachAspect();
                DriveInfo image = new DriveInfo(reader, keepStream);
                for (int i = 0; i < count; i++)
                {
                    DeploymentScope entry = new DeploymentScope();
                    entry.GenerateBitmap = (ReferenceToken)reader.DetachAspect();
                    entry.AllocateDrive = (AspectHelper)reader.DetachAspect();
                    entry.QuoteIcon = (int)reader.AllocateDrive();
                    long valuePosition = stream.Position;
                    // A SHORT that fits the 4-byte field is read as it stands; LONGs and offsets
                    // as 32-bit values.
                    if (entry.AllocateDrive == AspectHelper.nameID && entry.QuoteIcon <= 2)
                    {
                        entry.CopyMenuItem = reader.DetachAspect();
                    }
                    else if (entry.AllocateDrive == (AspectHelper)1 || entry.AllocateDrive == (AspectHelper)7)
                    {
                        entry.CopyMenuItem = entry.QuoteIcon <= 4 ? (uint)stream.ReadByte() : reader.AllocateDrive();
                    }
                    else
                    {
                        entry.CopyMenuItem = reader.AllocateDrive();
                    }
                    if (entry.AllocateDrive == AspectHelper.timerCount)
                    {
                        // RATIONAL: numerator and denominator at the offset.
                        stream.Seek(entry.CopyMenuItem, SeekOrigin.Begin);
                        uint numerator = reader.AllocateDrive();
                        uint denominator = reader.AllocateDrive();
                        entry.ListAspect = denominator == 0 ? 0 : (double)numerator / denominator;
                    }
                    else
                    {
                        entry.ListAspect = entry.CopyMenuItem;
                    }
                    image.SplitMenu[entry.GenerateBitmap] = entry;
                    stream.Seek(valuePosition + 4, SeekOrigin.Begin);
                }
                uint next = reader.AllocateDrive();

                image.ChangeToolbox();
                image.RebuildContext();
                image.ResolveAssembly();
                if (!keepStream || (readData && (imageIndex < 0 || imageIndex == this.images.Count)))
                {
                    image.ExitAssembly();
                }
                this.images.Add(image);
                offset = next;
            }

            if (this.images.Count == 0)
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, no image found.");
            }
        }
    }

    /// <summary>
    /// JPEG 2000 (JPX) decoder. Placeholder until the JPX decoding of issue 12.
    /// </summary>
    internal class GroupScope
    {
        internal GroupScope()
        {
        }

        /// <summary>
        /// Reads the image size and channel count.
        /// </summary>
        internal void CheckView(PdfStream stream, out int width, out int height, out int channels)
        {
            throw new PdfUnsupportedDataException("Reading JPEG 2000 images is not supported yet.");
        }

        internal void DetachAspect(PdfBlockStream source, PdfBlockStream destination, ref int width, ref int height)
        {
            throw new PdfUnsupportedDataException("Decoding JPEG 2000 (JPX) image data is not supported yet.");
        }
    }

    /// <summary>
    /// JBIG2 decoder. Placeholder until the JBIG2 decoding of issue 12.
    /// </summary>
    internal class Activity
    {
        private PdfCosDictionary parameters;

        internal Activity(PdfCosDictionary parameters)
        {
            this.parameters = parameters;
        }

        internal void AddToolbar(PdfBlockStream source, PdfBlockStream destination)
        {
            throw new PdfUnsupportedDataException("Decoding JBIG2 image data is not supported yet.");
        }
    }

    /// <summary>
    /// CCITT fax decoder. Placeholder until the CCITT decoding of issue 12.
    /// </summary>
    internal class DirectoryInvoker
    {
        private PdfCosDictionary parameters;

        internal DirectoryInvoker(PdfCosDictionary parameters)
        {
            this.parameters = parameters;
        }

        internal void OrderPackage()
        {
        }

        internal void OrderDisk(Stream source, PdfBlockStream destination)
        {
            throw new PdfUnsupportedDataException("Decoding CCITT fax image data is not supported yet.");
        }
    }

    /// <summary>
    /// The PDF lexer. The hexadecimal digit helpers work; the tokenizer is a placeholder until
    /// the parsing of existing files (issue 12).
    /// </summary>
    internal class ResourceTree
    {
        private PdfStream stream;

        internal ResourceTree(PdfStream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// True for the bytes of a hexadecimal digit.
        /// </summary>
        internal static bool AddToolbar(int value)
        {
            return (value >= '0' && value <= '9') || (value >= 'A' && value <= 'F') || (value >= 'a' && value <= 'f');
        }

        /// <summary>
        /// The value of a hexadecimal digit.
        /// </summary>
        internal static int DisconnectServer(int value)
        {
            if (value >= '0' && value <= '9')
            {
                return value - '0';
            }
            if (value >= 'A' && value <= 'F')
            {
                return value - 'A' + 10;
            }
            if (value >= 'a' && value <= 'f')
            {
                return value - 'a' + 10;
            }
            return 0;
        }

        /// <summary>
        /// Skips white space and comments.
        /// </summary>
        internal void DetachAspect()
        {
            int b = stream.Peek();
            while (b == 0 || b == 9 || b == 10 || b == 12 || b == 13 || b == 32 || b == '%')
            {
                if (b == '%')
                {
                    while (b != -1 && b != 10 && b != 13)
                    {
                        stream.ReadByte();
                        b = stream.Peek();
                    }
                    continue;
                }
                stream.ReadByte();
                b = stream.Peek();
            }
        }

        /// <summary>
        /// Reads the next token into the buffer and returns its length.
        /// </summary>
        internal int OpenStream(byte[] buffer, out DialogManager token)
        {
            throw new PdfUnsupportedDataException("Reading existing PDF files is not supported yet.");
        }
    }
}

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Reads the strips of a TIFF image with the horizontal predictor. Placeholder until the TIFF
    /// reader of issue 11.
    /// </summary>
    internal partial class TreeNodeStack
    {
        internal PdfBlockStream ReduceDirectory()
        {
            throw new PdfUnsupportedDataException("Reading TIFF images with a predictor is not supported yet.");
        }
    }
}
