/*
 * Turns a font metrics stream into a CommandInvoker that describes the font. AddToolbar reads the
 * fixed header first, then seeks to the extended metrics, the family name and the character width
 * table at the offsets the header gives. From these it sets the name, ascent, cap and x heights,
 * descent, slant, bounding box, fixed-pitch flag and per-code widths. When the stored family name
 * is empty, the name is cut from the FileName passed to the constructor. All the helpers share one
 * reader, so each seek moves the position for the next read.
 */
using System;
using System.Linq;
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Pcl
{
    class SolutionConverter
    {
        #region Properties

        protected string FileName { get; set; }

        #endregion

        #region Constructor

        internal SolutionConverter(string fileName)
        {
            this.FileName = fileName;
        }

        #endregion

        #region Module Methods

        internal CommandInvoker AddToolbar(Stream fontStream)
        {
            CommandConverter header;
            EditorTable metrics;
            string familyName;
            int[] charWidths;

            //read from the stream
            QueueManager reader = new QueueManager(fontStream);
            // The header has to be read first, from the stream's current position, because the
            // three later reads seek to offsets stored in it.
            header = ReadHeader(reader);
            metrics = ReadExtendedMetrics(reader, (long)header.ExtMetricsOffset);
            familyName = ReadFamilyName(reader, (long)header.DriverInfo);
            if (familyName == "")
            {
                // An empty stored name falls back to the part of FileName between the last
                // backslash and the last dot, so C:\fonts\Serif.pfm gives Serif. When neither
                // character is present, the whole FileName is used.
                int start = this.FileName.LastIndexOf("\\");
                start = (start == -1 ? 0 : start + 1);
                int finish = this.FileName.LastIndexOf(".");
                finish = (finish == -1 ? this.FileName.Length : finish);
                familyName = this.FileName.Substring(start, finish - start);
            }
            charWidths = ReadCharacterWidths(reader, (long)header.ExtentTable, header.FirstChar, header.LastChar);

            CommandInvoker dec = new CommandInvoker();
            dec.CleanEditor = familyName;
            // The font counts as fixed-pitch when bit 0 of PitchAndFamily is clear, or when the
            // average and maximum widths are equal.
            dec.ResolveFunction = ((header.PitchAndFamily & 0x01) == 0x00 || header.AvgWidth == header.MaxWidth);
            dec.SaveQueue = header.Ascent;
            dec.ReplaceActivity = metrics.CapHeight;
            dec.DisposeDatabase = metrics.LowerCaseDescent;
            // The bounding box is built from the metrics plus small margins. A fixed-pitch font
            // with descent 200, MaxWidth 1000 and Ascent 800 gives [-20, -205, 1010, 805]; a
            // proportional font starts at -100 instead.
            dec.ResolveAssembly = new double[4] { (dec.ResolveFunction ? -20 : -100), -(metrics.LowerCaseDescent + 5), header.MaxWidth + 10, header.Ascent + 5 };
            // Slant is divided by 10, so -120 becomes -12.0.
            dec.TestSymbol = (float)metrics.Slant / 10;
            dec.DeleteNetwork = 80;
            dec.UpdateCondition = metrics.XHeight;
            dec.RegisterMemory = header.FirstChar;
            dec.EditComponent = header.LastChar;
            double widthOfSpace = 0;
            // Widths are stored in DeleteMethod at their absolute code, while charWidths is
            // indexed from FirstChar. The width of code 32 is kept as the space width, which stays
            // 0 when 32 lies outside FirstChar–LastChar.
            for (int character = header.FirstChar; character <= header.LastChar; character++)
            {
                dec.DeleteMethod[character] = charWidths[character - header.FirstChar];
                if (character == 32)
                {
                    widthOfSpace = charWidths[character - header.FirstChar];
                }
            }
            dec.TestPciture = widthOfSpace;

            return dec;
        }

        #endregion

        #region Helper Methods

        private CommandConverter ReadHeader(PackageType reader)
        {
            CommandConverter header = new CommandConverter();
            header.Version = reader.DetachAspect();
            header.Size = reader.AllocateDrive();
            header.Copyright = reader.ListAspect(60);
            header.Type = reader.DetachAspect();
            header.Points = reader.DetachAspect();
            header.VertRes = reader.DetachAspect();
            header.HorizRes = reader.DetachAspect();
            header.Ascent = reader.DetachAspect();
            header.InternalLeading = reader.DetachAspect();
            header.ExternalLeading = reader.DetachAspect();
            header.Italic = (byte)reader.DisconnectServer();
            header.Underline = (byte)reader.DisconnectServer();
            header.StrikeOut = (byte)reader.DisconnectServer();
            header.Weight = reader.DetachAspect();
            header.CharSet = (byte)reader.DisconnectServer();
            header.PixWidth = reader.DetachAspect();
            header.PixHeight = reader.DetachAspect();
            header.PitchAndFamily = (byte)reader.DisconnectServer();
            header.AvgWidth = reader.DetachAspect();
            header.MaxWidth = reader.DetachAspect();
            header.FirstChar = (byte)reader.DisconnectServer();
            header.LastChar = (byte)reader.DisconnectServer();
            header.DefaultChar = (byte)reader.DisconnectServer();
            header.BreakChar = (byte)reader.DisconnectServer();
            header.WidthBytes = reader.DetachAspect();
            header.Device = reader.AllocateDrive();
            header.Face = reader.AllocateDrive();
            header.BitsPointer = reader.AllocateDrive();
            header.BitsOffset = reader.AllocateDrive();
            header.SizeFields = reader.DetachAspect();
            header.ExtMetricsOffset = reader.AllocateDrive();
            header.ExtentTable = reader.AllocateDrive();
            header.OriginTable = reader.AllocateDrive();
            header.PairKernTable = reader.AllocateDrive();
            header.TrackKernTable = reader.AllocateDrive();
            header.DriverInfo = reader.AllocateDrive();

            return header;
        }

        /// <summary>
        /// Seeks to the absolute offset from the header and reads the table in declaration order;
        /// Scaling takes 12 bytes.
        /// </summary>
        private EditorTable ReadExtendedMetrics(PackageType reader, long offset)
        {
            //seek to start of extended metrics table
            reader.CopyMenuItem.Seek(offset, SeekOrigin.Begin);

            EditorTable metrics = new EditorTable();
            metrics.Size = reader.DetachAspect();
            metrics.Scaling = reader.ListAspect(12);
            metrics.CapHeight = reader.DetachAspect();
            metrics.XHeight = reader.DetachAspect();
            metrics.LowerCaseAscent = reader.DetachAspect();
            metrics.LowerCaseDescent = reader.DetachAspect();
            metrics.Slant = reader.CheckView();
            metrics.SuperScript = reader.CheckView();
            metrics.SubScript = reader.CheckView();
            metrics.SuperScriptSize = reader.CheckView();
            metrics.SubScriptSize = reader.CheckView();
            metrics.UnderlineOffset = reader.CheckView();
            metrics.UnderlineWidth = reader.CheckView();

            return metrics;
        }

        private string ReadFamilyName(PackageType reader, long offset)
        {
            //seek to start of family name
            reader.CopyMenuItem.Seek(offset, SeekOrigin.Begin);

            //read family name from stream
            byte[] familyBytes = reader.ListAspect(256);
            // Keeps only the bytes of the fixed 256-byte block that come before the first zero.
            // When no byte is zero all 256 are kept, and a zero first byte gives an empty name,
            // which triggers the file-name fallback.
            int length = 0;
            for (; length < 256; length++)
            {
                if (familyBytes[length] == 0)
                {
                    break;
                }
            }
            string family = ReferenceService.BatchBuildView.OpenStream(familyBytes, 0, length);

            return family;
        }

        private int[] ReadCharacterWidths(PackageType reader, long offset, byte firstChar, byte lastChar)
        {
            // One entry per code from firstChar to lastChar inclusive, read in order from the
            // start of the table; for example, 32..255 gives 224 widths.
            int[] charWidths = new int[(lastChar - firstChar) + 1];

            //seek to start of character widths table
            reader.CopyMenuItem.Seek(offset, SeekOrigin.Begin);

            //get character widths
            for (int i = 0; i < charWidths.Length; i++)
            {
                charWidths[i] = reader.DetachAspect();
            }

            return charWidths;
        }

        #endregion
    }
}
