namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// The CJK fonts of Adobe's Asian font packs that a reader supplies (PdfStandardFontFace 100
    /// and up, four style variants a family): base font names by face, and by family the
    /// character collection (registry, ordering, supplement) and Panose class, the descriptor
    /// flags and font box, the metrics (italic angle, ascent, descent, leading, cap height,
    /// x height, StemV, StemH, average, maximum and missing width), the widths (CIDs 1 to 95,
    /// the Latin range, are half width; all others use the default width 1000) and the UCS-2 CMap.
    /// </summary>
    internal static class OptionsTree
    {
        internal static readonly string[] currentUserData = new string[]
        {
            "/HeiseiKakuGo-W5", "/HeiseiKakuGo-W5,Bold", "/HeiseiKakuGo-W5,Italic", "/HeiseiKakuGo-W5,BoldItalic",
            "/HeiseiMin-W3", "/HeiseiMin-W3,Bold", "/HeiseiMin-W3,Italic", "/HeiseiMin-W3,BoldItalic",
            "/KozMinPro-Regular", "/KozMinPro-Regular,Bold", "/KozMinPro-Regular,Italic", "/KozMinPro-Regular,BoldItalic",
            "/HYGoThic-Medium", "/HYGoThic-Medium,Bold", "/HYGoThic-Medium,Italic", "/HYGoThic-Medium,BoldItalic",
            "/HYSMyeongJo-Medium", "/HYSMyeongJo-Medium,Bold", "/HYSMyeongJo-Medium,Italic", "/HYSMyeongJo-Medium,BoldItalic",
            "/MHei-Medium", "/MHei-Medium,Bold", "/MHei-Medium,Italic", "/MHei-Medium,BoldItalic",
            "/MSung-Light", "/MSung-Light,Bold", "/MSung-Light,Italic", "/MSung-Light,BoldItalic",
            "/STSong-Light", "/STSong-Light,Bold", "/STSong-Light,Italic", "/STSong-Light,BoldItalic"
        };

        internal static readonly string[][] nameID = new string[][]
        {
            new string[] { "Adobe", "Japan1", "2", "\x08\x01\x02\x0B\x06\x00\x00\x00\x00\x00\x00\x00" },
            new string[] { "Adobe", "Japan1", "2", "\x01\x05\x02\x02\x03\x00\x00\x00\x00\x00\x00\x00" },
            new string[] { "Adobe", "Japan1", "4", "\x01\x05\x02\x02\x04\x00\x00\x00\x00\x00\x00\x00" },
            new string[] { "Adobe", "Korea1", "1", "\x08\x01\x02\x0B\x06\x00\x00\x00\x00\x00\x00\x00" },
            new string[] { "Adobe", "Korea1", "1", "\x01\x05\x02\x02\x04\x00\x00\x00\x00\x00\x00\x00" },
            new string[] { "Adobe", "CNS1", "1", "\x08\x01\x02\x0B\x06\x00\x00\x00\x00\x00\x00\x00" },
            new string[] { "Adobe", "CNS1", "1", "\x01\x05\x02\x02\x04\x00\x00\x00\x00\x00\x00\x00" },
            new string[] { "Adobe", "GB1", "2", "\x01\x05\x02\x02\x04\x00\x00\x00\x00\x00\x00\x00" }
        };

        internal static readonly int[] uriLength = new int[] { 4, 6, 6, 4, 6, 4, 6, 6 };

        internal static readonly string[] dataList = new string[] { "[-92 -250 1010 922]", "[-123 -257 1001 910]", "[-195 -272 1110 1075]", "[-6 -145 1003 880]", "[0 -148 1001 880]", "[-45 -250 1015 887]", "[-160 -259 1015 888]", "[-25 -254 1000 880]" };

        internal static readonly double[][] cancelInstance = new double[][]
        {
            new double[] { 0, 752, -221, 0, 737, 0, 114, 0, 1000, 1010, 1000 },
            new double[] { 0, 723, -241, 0, 709, 0, 69, 0, 1000, 1001, 1000 },
            new double[] { 0, 880, -120, 0, 740, 0, 86, 0, 1000, 1110, 1000 },
            new double[] { 0, 880, -120, 0, 880, 0, 93, 0, 1000, 1003, 1000 },
            new double[] { 0, 880, -120, 0, 880, 0, 91, 0, 1000, 1001, 1000 },
            new double[] { 0, 880, -120, 0, 880, 0, 93, 0, 1000, 1015, 1000 },
            new double[] { 0, 880, -120, 0, 880, 0, 93, 0, 1000, 1015, 1000 },
            new double[] { 0, 880, -120, 0, 880, 0, 93, 0, 1000, 1000, 1000 }
        };

        internal static readonly string[] timerCount = new string[] { "[1 95 500]", "[1 95 500]", "[1 95 500]", "[1 95 500]", "[1 95 500]", "[1 95 500]", "[1 95 500]", "[1 95 500]" };

        internal static readonly string[] keywordsCount = new string[] { "/UniJIS-UCS2-H", "/UniJIS-UCS2-H", "/UniJIS-UCS2-H", "/UniKS-UCS2-H", "/UniKS-UCS2-H", "/UniCNS-UCS2-H", "/UniCNS-UCS2-H", "/UniGB-UCS2-H" };
    }
}
