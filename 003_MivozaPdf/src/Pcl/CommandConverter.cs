/*
 * Holds the font header fields that SolutionConverter.ReadHeader fills one after another, in
 * declaration order, from the stream. SolutionConverter builds its result from Ascent, AvgWidth,
 * MaxWidth, PitchAndFamily, FirstChar and LastChar. It treats ExtMetricsOffset, DriverInfo and
 * ExtentTable as absolute positions to seek to for the extended metrics, the family name and the
 * width table.
 */
namespace Mivoza.Pdf.Pcl
{
    class CommandConverter
    {
        public CommandConverter()
        {
        }

        public ushort Version { get; set; }
        public ulong Size { get; set; }
        public byte[] Copyright { get; set; }
        public ushort Type { get; set; }
        public ushort Points { get; set; }
        public ushort VertRes { get; set; }
        public ushort HorizRes { get; set; }
        public ushort Ascent { get; set; }
        public ushort InternalLeading { get; set; }
        public ushort ExternalLeading { get; set; }
        public byte Italic { get; set; }
        public byte Underline { get; set; }
        public byte StrikeOut { get; set; }
        public ushort Weight { get; set; }
        public byte CharSet { get; set; }
        public ushort PixWidth { get; set; }
        public ushort PixHeight { get; set; }
        public byte PitchAndFamily { get; set; }
        public ushort AvgWidth { get; set; }
        public ushort MaxWidth { get; set; }
        /// <summary>
        /// FirstChar and LastChar bound the width table, which holds LastChar − FirstChar + 1
        /// entries.
        /// </summary>
        public byte FirstChar { get; set; }
        public byte LastChar { get; set; }
        public byte DefaultChar { get; set; }
        public byte BreakChar { get; set; }
        public ushort WidthBytes { get; set; }
        public ulong Device { get; set; }
        public ulong Face { get; set; }
        public ulong BitsPointer { get; set; }
        public ulong BitsOffset { get; set; }
        public ushort SizeFields { get; set; }
        public ulong ExtMetricsOffset { get; set; }
        public ulong ExtentTable { get; set; }
        public ulong OriginTable { get; set; }
        public ulong PairKernTable { get; set; }
        public ulong TrackKernTable { get; set; }
        public ulong DriverInfo { get; set; }
    }
}
