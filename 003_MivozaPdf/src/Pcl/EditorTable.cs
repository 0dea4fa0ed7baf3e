/*
 * Holds the extended metrics that SolutionConverter.ReadExtendedMetrics reads in declaration
 * order; only CapHeight, XHeight, LowerCaseDescent and Slant feed into the built result.
 */
namespace Mivoza.Pdf.Pcl
{
    class EditorTable
    {
        public ushort Size { get; set; }
        public byte[] Scaling { get; set; }
        public ushort CapHeight { get; set; }
        public ushort XHeight { get; set; }
        public ushort LowerCaseAscent { get; set; }
        public ushort LowerCaseDescent { get; set; }
        public short Slant { get; set; }
        public short SuperScript { get; set; }
        public short SubScript { get; set; }
        public short SuperScriptSize { get; set; }
        public short SubScriptSize { get; set; }
        public short UnderlineOffset { get; set; }
        public short UnderlineWidth { get; set; }
    }
}
