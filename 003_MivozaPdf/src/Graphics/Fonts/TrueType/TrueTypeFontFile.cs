/*
 * Loads a TrueType font program, or one font out of a collection, into memory and parses its
 * tables so that text can be mapped to glyphs, measured and embedded in a PDF. AddTable must run
 * first. It locates the chosen font, reads the table directory and fills head, maxp, hhea, hmtx,
 * cmap, name, OS/2, post, kern and loca in an order where each reader finds the values it depends
 * on. Drawing code then calls RemapChar, the width and kerning methods and the two Subset
 * overloads, which collect used glyphs and characters into sorted maps. CreateFontResource builds
 * the PDF font dictionaries and, for an embedded font, attaches an EditorSerializer that holds
 * this font. That serializer later reads the collected glyphs back through SubsetGlyphs,
 * UsedCharacters and WriteFontProgram to produce the CIDSet, the ToUnicode CMap and the font
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// TrueType font program (a .ttf file or one font of a .ttc collection): reads the tables into
    /// the table model of Graphics/Fonts/TrueType, maps characters to glyphs, gives widths and
    /// kerning, builds the font resource and writes the subset that is embedded.
    /// </summary>
    internal class TrueTypeFontFile : FontFileBase
    {
        /// <summary>
        /// The whole font file as read from the stream; every table reader indexes into it with
        /// absolute file offsets, and in a collection the directory offsets also count from the
        /// start of the file.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Byte position of the chosen font's offset table: 0 for a single font, or the entry taken
        /// from the collection header; only the directory read starts from it.
        /// </summary>
        private int fontOffset;
        /// <summary>
        /// Set by ReadCmap when the chosen cmap subtable is the Windows symbol one; it enables the
        /// F000 fallback in RemapChar and selects descriptor flag 4 instead of 32.
        /// </summary>
        private bool symbolic;
        private string fontName;
        /// <summary>
        /// Filled once by the SubsetTag property, so every name built for this font carries the
        /// same six letters.
        /// </summary>
        private string subsetTag;
        private bool enableSubsetting = true;

        private OffsetTable offsetTable;
        /// <summary>
        /// Table records keyed by their four-character tag; when a tag repeats, the last record
        /// read wins.
        /// </summary>
        private Dictionary<string, DirectoryEntry> directory = new Dictionary<string, DirectoryEntry>();
        private HeadTable head;
        private HheaTable hhea;
        private MaxpTable maxp;
        private HmtxTable hmtx;
        private CmapTable cmap;
        private OS2Table os2;
        private PostTable post;
        private StreamAttribute names;
        /// <summary>
        /// The single cmap subtable chosen by ReadCmap; only its EncodingMap is decoded and
        /// consulted.
        /// </summary>
        private EncodingRecord charMap;
        /// <summary>
        /// Kerning values in font units, keyed by the left glyph shifted 16 bits and or'd with the
        /// right glyph, e.g. glyphs 36 and 57 give 0x00240039. It is null when there is no
        /// version-0 kern table, and empty when that table has no usable subtable.
        /// </summary>
        private Dictionary<int, short> kerningPairs;
        /// <summary>
        /// Filled from loca with NumGlyphs + 1 byte offsets into glyf, so glyph g spans entries [g]
        /// to [g+1]. It stays null when loca or glyf is missing, which turns subsetting off.
        /// </summary>
        private uint[] glyphOffsets;

        /// <summary>
        /// Glyph ids recorded by Subset(int[]); kept sorted so the subset and the CIDSet walk them
        /// in ascending order.
        /// </summary>
        private SortedDictionary<int, bool> usedGlyphs = new SortedDictionary<int, bool>();
        /// <summary>
        /// The first character seen for each glyph id, kept sorted so the ToUnicode entries come
        /// out by ascending glyph id.
        /// </summary>
        private SortedDictionary<int, char> usedChars = new SortedDictionary<int, char>();

        internal TrueTypeFontFile(Stream stream)
        {
            // CopyTo reads from the stream's current position to its end; no table is parsed until
            // AddTable runs.
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            this.data = ms.ToArray();
        }

        /// <summary>The font of a collection (.ttc) to use.</summary>
        internal int Index { get; set; }

        /// <summary>
        /// Set by ReadName during AddTable, so it is null before that call.
        /// </summary>
        internal override string FontName
        {
            get { return this.fontName; }
        }

        /// <summary>
        /// The kerning pairs of the font (left glyph &lt;&lt; 16 | right glyph), or null when the
        /// font has no kern table.
        /// </summary>
        internal override object SubsetData
        {
            get { return this.kerningPairs; }
        }

        /// <summary>
        /// When false the whole font program is embedded instead of the glyphs used.
        /// </summary>
        internal override bool EnableSubsetting
        {
            get { return this.enableSubsetting; }
            set { this.enableSubsetting = value; }
        }

        /// <summary>
        /// Parses the font once; a second call returns at once because head is already set.
        /// RemapChar, the width and kerning methods, Subset and CreateFontResource all read fields
        /// that are filled here, so this must run before any of them.
        /// </summary>
        internal override void AddTable()
        {
            if (this.head != null)
            {
                return;
            }

            this.fontOffset = 0;
            // A collection header holds the tag, a version, the font count at byte 8 and then one
            // 32-bit offset per font from byte 12. Index is clamped into range, e.g. Index 5 in a
            // three-font collection picks font 2, and a negative Index picks font 0.
            if (ReadUInt32(0) == 0x74746366) // 'ttcf'
            {
                int count = (int)ReadUInt32(8);
                int index = Math.Max(0, Math.Min(this.Index, count - 1));
                this.fontOffset = (int)ReadUInt32(12 + 4 * index);
            }

            // The sfnt offset table is 12 bytes long; the 16-byte table records that follow it
            // each hold a tag, a checksum, an offset and a length.
            this.offsetTable = new OffsetTable();
            this.offsetTable.SfntVersion = ReadFixed(this.fontOffset);
            this.offsetTable.NumTables = ReadUInt16(this.fontOffset + 4);
            this.offsetTable.SearchRange = ReadUInt16(this.fontOffset + 6);
            this.offsetTable.EntryRange = ReadUInt16(this.fontOffset + 8);
            this.offsetTable.RangeShift = ReadUInt16(this.fontOffset + 10);
            for (int i = 0; i < this.offsetTable.NumTables; i++)
            {
                int p = this.fontOffset + 12 + 16 * i;
                DirectoryEntry entry = new DirectoryEntry();
                entry.Tag = ReadUInt32(p);
                entry.CheckSum = ReadUInt32(p + 4);
                entry.Offset = ReadUInt32(p + 8);
                entry.Length = ReadUInt32(p + 12);
                this.directory[entry.TagName] = entry;
            }

            // Only these five tables are required. glyf, loca, name, OS/2, post and kern are
            // optional, and their readers leave the related field null when the table is absent.
            if (!this.directory.ContainsKey("head") || !this.directory.ContainsKey("hhea") || !this.directory.ContainsKey("hmtx")
                || !this.directory.ContainsKey("maxp") || !this.directory.ContainsKey("cmap"))
            {
                throw new Mivoza.Pdf.Core.Exceptions.PdfUnsupportedDataException("Invalid TrueType font, a required table is missing.");
            }

            // The order matters: maxp and hhea must precede hmtx for the glyph count and metric
            // count, head and maxp must precede loca for the offset format and glyph count, and
            // cmap sets symbolic before any character is mapped.
            ReadHead();
            ReadMaxp();
            ReadHhea();
            ReadHmtx();
            ReadCmap();
            ReadName();
            ReadOS2();
            ReadPost();
            ReadKern();
            ReadLoca();
        }

        /// <summary>
        /// Returns the glyph id for one UTF-16 code unit, or -1 when the chosen cmap has none; the
        /// map never holds keys above FFFF, so characters outside the Basic Multilingual Plane
        /// cannot be reached.
        /// </summary>
        internal override int RemapChar(char c)
        {
            int glyph;
            if (this.charMap.EncodingMap.TryGetValue(c, out glyph))
            {
                return glyph;
            }

            // Symbol fonts map their characters into the private range F000-F0FF.
            if (this.symbolic && this.charMap.EncodingMap.TryGetValue(0xF000 | (c & 0xFF), out glyph))
            {
                // Example: in a symbol font, 'A' (0x41) that is not mapped directly is looked up
                // as 0xF041; only the low byte of the char is kept, so 0x141 would also try
                // 0xF041.
                return glyph;
            }

            return -1;
        }

        /// <summary>
        /// Reads the width in font units from the expanded Widths array; any id outside
        /// 0..NumGlyphs-1, including the -1 of an unmapped character, gets the width of glyph 0.
        /// </summary>
        internal override ushort GetGlyphWidth(int glyph)
        {
            if (glyph < 0 || glyph >= this.hmtx.Widths.Length)
            {
                glyph = 0;
            }

            return this.hmtx.Widths[glyph];
        }

        /// <summary>
        /// Scales the width to the 1000-unit text space of PDF, e.g. a width of 1229 in a 2048-unit
        /// em gives 1229 * 1000 / 2048 = 600.1, rounded to 600.
        /// </summary>
        internal override int GetGlyphEmWidth(int glyph)
        {
            return (int)Math.Round(GetGlyphWidth(glyph) * 1000.0 / this.head.UnitsPerEm);
        }

        /// <summary>
        /// The kerning between two glyphs in 1/1000 em (0 when the pair is not kerned).
        /// </summary>
        internal override short GetKerning(int left, int right)
        {
            short value;
            // Negative ids, such as the -1 of an unmapped character, are never looked up. The
            // stored value is scaled like a width, e.g. -150 at 2048 units per em gives -73.24,
            // rounded to -73.
            if (this.kerningPairs != null && left >= 0 && right >= 0
                && this.kerningPairs.TryGetValue((left << 16) | right, out value))
            {
                return (short)Math.Round(value * 1000.0 / this.head.UnitsPerEm);
            }

            return 0;
        }

        /// <summary>
        /// Records the characters drawn, for the ToUnicode map of the subset.
        /// </summary>
        internal override void Subset(string text)
        {
            // Only the first character seen for a glyph is kept, so when two characters share a
            // glyph the ToUnicode map reports the earlier one; characters the font cannot map are
            // dropped.
            for (int i = 0; i < text.Length; i++)
            {
                int glyph = RemapChar(text[i]);
                if (glyph >= 0 && !this.usedChars.ContainsKey(glyph))
                {
                    this.usedChars[glyph] = text[i];
                }
            }
        }

        /// <summary>
        /// Records the glyphs drawn; the subset keeps these glyphs.
        /// </summary>
        internal override void Subset(int[] glyphs)
        {
            for (int i = 0; i < glyphs.Length; i++)
            {
                // Ids outside the font's glyph count are ignored, so the subset never refers to a
                // glyph the loca table lacks; a duplicate id simply sets the same key again.
                if (glyphs[i] >= 0 && glyphs[i] < this.maxp.NumGlyphs)
                {
                    this.usedGlyphs[glyphs[i]] = true;
                }
            }
        }

        /// <summary>
        /// Builds the font dictionary: a simple /TrueType font with WinAnsiEncoding, or, when
        /// unicode is true, a /Type0 font with Identity-H over a CIDFontType2 whose /W array the
        /// font fills as glyphs are used. An embedded font gets a subset tag and the working entry
        /// that writes its font program when the document is saved.
        /// </summary>
        internal override PdfCosDictionary CreateFontResource(bool embed, bool unicode)
        {
            // An embedded font is named "TAG+Name", e.g. "/ABCDEF+MyFont"; the same string names
            // the descriptor, the font and the CIDFont.
            string baseFont = "/" + this.fontName;
            if (embed)
            {
                baseFont = "/" + SubsetTag + "+" + this.fontName;
            }

            // Converts font units to 1/1000 em, e.g. 2048 units per em gives 0.48828125, so an
            // ascender of 1854 becomes 905.
            double scale = 1000.0 / this.head.UnitsPerEm;
            PdfCosDictionaryContainer descriptor = new PdfCosDictionaryContainer();
            descriptor[PdfNames.Type] = PdfNames.FontDescriptor;
            descriptor[PdfNames.FontName] = new PdfCosName(baseFont);
            // These are the PDF font descriptor flags: 4 for symbolic and 32 for nonsymbolic, plus
            // 1 for fixed pitch and 64 for a nonzero italic angle, so a nonsymbolic italic font
            // gives 96.
            int flags = this.symbolic ? 4 : 32;
            if (this.post != null && this.post.IsFixedPitch != 0)
            {
                flags |= 1;
            }
            if (this.post != null && this.post.ItalicAngle != 0)
            {
                flags |= 64;
            }
            descriptor[PdfNames.Flags] = new PdfCosNumber(flags);
            descriptor[PdfNames.FontBBox] = new PdfCosArray(new double[]
            {
                Math.Round(this.head.Bounds[0] * scale), Math.Round(this.head.Bounds[1] * scale),
                Math.Round(this.head.Bounds[2] * scale), Math.Round(this.head.Bounds[3] * scale)
            });
            descriptor[PdfNames.ItalicAngle] = new PdfCosNumber(this.post != null ? this.post.ItalicAngle : 0);
            descriptor[PdfNames.Ascent] = new PdfCosNumber(Math.Round(this.hhea.Ascender * scale));
            descriptor[PdfNames.Descent] = new PdfCosNumber(Math.Round(this.hhea.Descender * scale));
            descriptor[PdfNames.Leading] = new PdfCosNumber(Math.Round(this.hhea.LineGap * scale));
            // Unless OS/2 provides a cap height above zero, the hhea ascender is used instead;
            // XHeight and AvgWidth are simply left out when OS/2 cannot provide them.
            double capHeight = this.os2 != null && this.os2.CapHeight > 0 ? this.os2.CapHeight : this.hhea.Ascender;
            descriptor[PdfNames.CapHeight] = new PdfCosNumber(Math.Round(capHeight * scale));
            if (this.os2 != null && this.os2.XHeight > 0)
            {
                descriptor[PdfNames.XHeight] = new PdfCosNumber(Math.Round(this.os2.XHeight * scale));
            }
            descriptor[PdfNames.StemV] = new PdfCosNumber(80);
            if (this.os2 != null)
            {
                descriptor[PdfNames.AvgWidth] = new PdfCosNumber(Math.Round(this.os2.AvgCharWidth * scale));
            }
            descriptor[PdfNames.MaxWidth] = new PdfCosNumber(Math.Round(this.hhea.AdvanceWidthMax * scale));

            PdfCosDictionaryContainer font = new PdfCosDictionaryContainer();
            font[PdfNames.Type] = PdfNames.Font;
            font[PdfNames.BaseFont] = new PdfCosName(baseFont);
            if (!unicode)
            {
                font[PdfNames.Subtype] = new PdfCosName("/TrueType");
                font[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                // Codes 32 to 255 of WinAnsiEncoding; codes it leaves undefined get width 0.
                double[] widths = new double[224];
                // Entry i of Widths belongs to code 32 + i. The character for that code comes from
                // the table indexed by code, and a character the font cannot map receives glyph
                // 0's width through GetGlyphWidth.
                for (int code = 32; code < 256; code++)
                {
                    char c = ReferenceService.Table[code];
                    widths[code - 32] = c == '\0' ? 0 : GetGlyphEmWidth(RemapChar(c));
                }
                font[PdfNames.FirstChar] = new PdfCosNumber(32);
                font[PdfNames.LastChar] = new PdfCosNumber(255);
                font[PdfNames.Widths] = new PdfCosArray(widths);
                font[PdfNames.FontDescriptor] = descriptor;
            }
            else
            {
                // Identity-H takes two-byte codes as CIDs, and CIDToGIDMap /Identity takes CIDs as
                // glyph ids, so content strings hold glyph ids directly. This is why
                // WriteFontProgram keeps every glyph id in place instead of renumbering.
                font[PdfNames.Subtype] = PdfNames.Type0;
                font[PdfNames.Encoding] = new PdfCosName("/Identity-H");

                PdfCosDictionary systemInfo = new PdfCosDictionary();
                systemInfo[PdfNames.Registry] = new PdfCosString("Adobe");
                systemInfo[PdfNames.Ordering] = new PdfCosString("Identity");
                systemInfo[PdfNames.Supplement] = new PdfCosNumber(0);

                PdfCosDictionaryContainer cidFont = new PdfCosDictionaryContainer();
                cidFont[PdfNames.Type] = PdfNames.Font;
                cidFont[PdfNames.Subtype] = PdfNames.CIDFontType2;
                cidFont[PdfNames.BaseFont] = new PdfCosName(baseFont);
                cidFont[PdfNames.CIDSystemInfo] = systemInfo;
                cidFont[PdfNames.FontDescriptor] = descriptor;
                // DW is the width of glyph 0 and applies to any CID that the /W array does not
                // list.
                cidFont[PdfNames.DW] = new PdfCosNumber(GetGlyphEmWidth(0));
                cidFont[PdfNames.W] = new PdfCosArray();
                cidFont[new PdfCosName("/CIDToGIDMap")] = new PdfCosName("/Identity");

                PdfCosArray descendants = new PdfCosArray();
                descendants.Add(cidFont);
                font[PdfNames.DescendantFonts] = descendants;
            }

            // The entry holds an EditorSerializer over this font and the unicode flag. The font
            // program, CIDSet and ToUnicode map are therefore produced from the glyphs collected
            // by the time that serializer is used, not only from those known now.
            if (embed)
            {
                font[IconEditor.keywordsCount] = new FormDesigner(new EditorSerializer(this, unicode));
            }

            return font;
        }

        /// <summary>
        /// Six random capital letters naming the subset ("ABCDEF"), chosen once per font program.
        /// </summary>
        private string SubsetTag
        {
            // Generated on first use and then cached; a Random seeded from a new Guid's hash
            // supplies each letter as 'A' + 0..25.
            get
            {
                if (this.subsetTag == null)
                {
                    Random random = new Random(Guid.NewGuid().GetHashCode());
                    char[] tag = new char[6];
                    for (int i = 0; i < tag.Length; i++)
                    {
                        tag[i] = (char)('A' + random.Next(26));
                    }
                    this.subsetTag = new string(tag);
                }
                return this.subsetTag;
            }
        }

        /// <summary>
        /// The characters drawn, by glyph, for the ToUnicode map.
        /// </summary>
        internal SortedDictionary<int, char> UsedCharacters
        {
            get { return this.usedChars; }
        }

        /// <summary>
        /// The glyphs the subset keeps: .notdef, those drawn, and the parts of composite glyphs.
        /// </summary>
        internal SortedDictionary<int, bool> SubsetGlyphs()
        {
            // Glyph 0 is always included. A worklist expands composite glyphs: the components of
            // each popped glyph are added and pushed, so components of components are followed
            // too. A glyph that is already present is not pushed again, which is what ends the
            // loop. Without a glyf table, only the drawn glyphs and glyph 0 are returned.
            SortedDictionary<int, bool> glyphs = new SortedDictionary<int, bool>(this.usedGlyphs);
            glyphs[0] = true;
            Stack<int> pending = new Stack<int>(glyphs.Keys);
            DirectoryEntry glyf = this.directory.ContainsKey("glyf") ? this.directory["glyf"] : null;
            while (pending.Count > 0 && glyf != null)
            {
                int glyph = pending.Pop();
                foreach (int component in CompositeComponents(glyf, glyph))
                {
                    if (!glyphs.ContainsKey(component))
                    {
                        glyphs[component] = true;
                        pending.Push(component);
                    }
                }
            }
            return glyphs;
        }

        /// <summary>
        /// Writes the font program to embed: the whole font, or with subsetting on, the font with
        /// the outlines of unused glyphs left empty (glyph ids stay the same).
        /// </summary>
        internal byte[] WriteFontProgram()
        {
            // These are the tables a subset keeps; any other table, kern for example, is dropped
            // from the subset.
            string[] keep = new string[] { "OS/2", "cmap", "cvt ", "fpgm", "glyf", "head", "hhea", "hmtx", "loca", "maxp", "name", "post", "prep" };
            // Ordinal order sorts the tags byte by byte, as the sfnt directory requires, so "OS/2"
            // comes before "cmap".
            SortedDictionary<string, byte[]> tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            // Subsetting needs both a glyf table and parsed loca offsets; a font without them is
            // embedded whole.
            bool subset = this.enableSubsetting && this.directory.ContainsKey("glyf") && this.glyphOffsets != null;
            // A single font that is not subset is returned as its original bytes. A font from a
            // collection is rebuilt from its tables even without subsetting, because its data
            // starts with the collection header rather than with its own offset table.
            if (!subset && this.fontOffset == 0)
            {
                return this.data;
            }

            foreach (KeyValuePair<string, DirectoryEntry> pair in this.directory)
            {
                if (subset && Array.IndexOf(keep, pair.Key) < 0)
                {
                    continue;
                }
                // Each table is copied out of data, so the head and post edits below never touch
                // the loaded font.
                byte[] table = new byte[pair.Value.Length];
                Array.Copy(this.data, pair.Value.Offset, table, 0, table.Length);
                tables[pair.Key] = table;
            }

            if (subset)
            {
                SortedDictionary<int, bool> glyphs = SubsetGlyphs();
                DirectoryEntry glyf = this.directory["glyf"];
                // Rebuilds glyf and loca. Kept glyphs are copied and padded to four bytes; dropped
                // glyphs get zero length because their start offset equals the next one. Example:
                // glyph 0 of 10 bytes kept, glyph 1 dropped and glyph 2 of 8 bytes kept give loca
                // entries 0, 12, 12, 20.
                MemoryStream newGlyf = new MemoryStream();
                int count = this.glyphOffsets.Length - 1;
                byte[] loca = new byte[(count + 1) * 4];
                for (int g = 0; g < count; g++)
                {
                    // The offset is written before the glyph is copied, so it marks where this
                    // glyph starts in the new glyf table.
                    WriteUInt32(loca, g * 4, (uint)newGlyf.Length);
                    if (glyphs.ContainsKey(g))
                    {
                        int length = (int)(this.glyphOffsets[g + 1] - this.glyphOffsets[g]);
                        newGlyf.Write(this.data, (int)(glyf.Offset + this.glyphOffsets[g]), length);
                        while (newGlyf.Length % 4 != 0)
                        {
                            newGlyf.WriteByte(0);
                        }
                    }
                }
                // This final entry closes the last glyph's range, so loca ends up with NumGlyphs +
                // 1 entries.
                WriteUInt32(loca, count * 4, (uint)newGlyf.Length);
                tables["glyf"] = newGlyf.ToArray();
                tables["loca"] = loca;
                // The new loca table has long offsets.
                tables["head"][50] = 0;
                tables["head"][51] = 1;
                // The glyph names of post are left out (post version 3).
                if (tables.ContainsKey("post") && tables["post"].Length > 32)
                {
                    // The 32-byte header is kept and only its version field becomes 3.0
                    // (0x00030000); a post table of 32 bytes or less is left as it is.
                    byte[] post = new byte[32];
                    Array.Copy(tables["post"], post, 32);
                    post[0] = 0;
                    post[1] = 3;
                    post[2] = 0;
                    post[3] = 0;
                    tables["post"] = post;
                }
            }

            // head.checkSumAdjustment is computed over the whole font with the field at zero.
            tables["head"][8] = tables["head"][9] = tables["head"][10] = tables["head"][11] = 0;

            // entrySelector is floor(log2(numTables)); e.g. 13 tables give entrySelector 3,
            // searchRange 8 * 16 = 128 and rangeShift 13 * 16 - 128 = 80.
            int numTables = tables.Count;
            int entrySelector = 0;
            while ((1 << (entrySelector + 1)) <= numTables)
            {
                entrySelector++;
            }
            int searchRange = (1 << entrySelector) * 16;

            // Table data starts right after the 12-byte header and the 16-byte records.
            int offset = 12 + 16 * numTables;
            byte[] header = new byte[offset];
            // Writes version 1.0 whatever the source font's sfnt version was.
            WriteUInt32(header, 0, 0x00010000);
            WriteUInt16(header, 4, numTables);
            WriteUInt16(header, 6, searchRange);
            WriteUInt16(header, 8, entrySelector);
            WriteUInt16(header, 10, numTables * 16 - searchRange);

            MemoryStream output = new MemoryStream();
            int index = 0;
            int headOffset = 0;
            foreach (KeyValuePair<string, byte[]> pair in tables)
            {
                int p = 12 + 16 * index;
                for (int i = 0; i < 4; i++)
                {
                    header[p + i] = (byte)pair.Key[i];
                }
                // Each checksum is taken over the table's unpadded bytes, and CheckSum zero-fills
                // the last word anyway.
                WriteUInt32(header, p + 4, CheckSum(pair.Value));
                WriteUInt32(header, p + 8, (uint)offset);
                WriteUInt32(header, p + 12, (uint)pair.Value.Length);
                if (pair.Key == "head")
                {
                    headOffset = offset;
                }
                // Offsets advance by the length rounded up to a multiple of four, e.g. a 53-byte
                // table reserves 56, which matches the zero padding written in the second loop.
                offset += (pair.Value.Length + 3) & ~3;
                index++;
            }

            output.Write(header, 0, header.Length);
            // Both loops walk the same sorted dictionary, so the tables are written in the same
            // order in which their records and offsets were assigned.
            foreach (KeyValuePair<string, byte[]> pair in tables)
            {
                output.Write(pair.Value, 0, pair.Value.Length);
                while (output.Length % 4 != 0)
                {
                    output.WriteByte(0);
                }
            }

            byte[] font = output.ToArray();
            // With checkSumAdjustment zeroed earlier, the field is set to 0xB1B0AFBA minus the sum
            // of the whole file, the adjustment the TrueType format defines; unchecked lets the
            // subtraction wrap.
            WriteUInt32(font, headOffset + 8, unchecked(0xB1B0AFBA - CheckSum(font)));
            return font;
        }

        /// <summary>
        /// Returns the glyph ids that a composite glyph references, or none for an empty or simple
        /// glyph. A glyph starts with numberOfContours, which is negative for a composite, and four
        /// bounds, 10 bytes in all, after which the component records follow.
        /// </summary>
        private IEnumerable<int> CompositeComponents(DirectoryEntry glyf, int glyph)
        {
            List<int> components = new List<int>();
            // An empty glyph has equal start and end offsets; an id at or past the last loca entry
            // is also treated as having no components.
            if (glyph + 1 >= this.glyphOffsets.Length || this.glyphOffsets[glyph + 1] <= this.glyphOffsets[glyph])
            {
                return components;
            }

            int p = (int)(glyf.Offset + this.glyphOffsets[glyph]);
            if (ReadInt16(p) >= 0)
            {
                return components;
            }

            p += 10;
            while (true)
            {
                // Each record holds flags, a glyph index, two arguments of 2 or 4 bytes together,
                // and an optional transform of 2, 4 or 8 bytes. For example, flags 0x0021 (word
                // arguments, more components) advance p by 4 + 4 = 8 bytes.
                int flags = ReadUInt16(p);
                components.Add(ReadUInt16(p + 2));
                p += 4;
                p += (flags & 0x0001) != 0 ? 4 : 2; // ARG_1_AND_2_ARE_WORDS
                if ((flags & 0x0008) != 0) // WE_HAVE_A_SCALE
                {
                    p += 2;
                }
                else if ((flags & 0x0040) != 0) // WE_HAVE_AN_X_AND_Y_SCALE
                {
                    p += 4;
                }
                else if ((flags & 0x0080) != 0) // WE_HAVE_A_TWO_BY_TWO
                {
                    p += 8;
                }
                if ((flags & 0x0020) == 0) // MORE_COMPONENTS
                {
                    break;
                }
            }
            return components;
        }

        /// <summary>
        /// Reads fixed offsets of the head table: unitsPerEm at 18, the four bounds at 36 to 42,
        /// and indexToLocFormat at 50, the field that WriteFontProgram later overwrites.
        /// </summary>
        private void ReadHead()
        {
            int p = (int)this.directory["head"].Offset;
            this.head = new HeadTable();
            this.head.Version = ReadFixed(p);
            this.head.FontRevision = ReadFixed(p + 4);
            this.head.Flags = ReadUInt16(p + 16);
            this.head.UnitsPerEm = ReadUInt16(p + 18);
            this.head.Bounds = new double[] { ReadInt16(p + 36), ReadInt16(p + 38), ReadInt16(p + 40), ReadInt16(p + 42) };
            this.head.MacStyle = ReadUInt16(p + 44);
            this.head.FontDirection = ReadInt16(p + 48);
            this.head.IndexToLocFormat = ReadInt16(p + 50);
            this.head.GlyphDataFormat = ReadInt16(p + 52);
            // A zero units-per-em would divide by zero in every scaling, so 1000 is used instead.
            if (this.head.UnitsPerEm == 0)
            {
                this.head.UnitsPerEm = 1000;
            }
        }

        private void ReadMaxp()
        {
            int p = (int)this.directory["maxp"].Offset;
            this.maxp = new MaxpTable();
            this.maxp.Version = ReadFixed(p);
            // NumGlyphs sizes the width array and the loca array, and it is the upper limit
            // checked in Subset(int[]).
            this.maxp.NumGlyphs = ReadUInt16(p + 4);
        }

        /// <summary>
        /// Reads the hhea fields at their fixed offsets and skips bytes 24 to 31; numberOfHMetrics
        /// at 34 tells ReadHmtx how many full metric records exist.
        /// </summary>
        private void ReadHhea()
        {
            int p = (int)this.directory["hhea"].Offset;
            this.hhea = new HheaTable();
            this.hhea.Version = ReadUInt32(p);
            this.hhea.Ascender = ReadInt16(p + 4);
            this.hhea.Descender = ReadInt16(p + 6);
            this.hhea.LineGap = ReadInt16(p + 8);
            this.hhea.AdvanceWidthMax = ReadUInt16(p + 10);
            this.hhea.MinLeftSideBearing = ReadInt16(p + 12);
            this.hhea.MinRightSideBearing = ReadInt16(p + 14);
            this.hhea.XMaxExtent = ReadInt16(p + 16);
            this.hhea.CaretSlopRise = ReadInt16(p + 18);
            this.hhea.CaretSlopRun = ReadInt16(p + 20);
            this.hhea.CaretOffset = ReadInt16(p + 22);
            this.hhea.MetricDataFormat = ReadInt16(p + 32);
            this.hhea.NumberOfHMetrics = ReadUInt16(p + 34);
        }

        /// <summary>
        /// hmtx holds numberOfHMetrics pairs of advance width and left side bearing, followed by
        /// bare bearings. The count used is clamped to 1..NumGlyphs, e.g. 3 metrics for 5 glyphs
        /// give widths a0, a1, a2, a2, a2.
        /// </summary>
        private void ReadHmtx()
        {
            int p = (int)this.directory["hmtx"].Offset;
            int count = (int)this.maxp.NumGlyphs;
            int metrics = Math.Max(1, Math.Min(this.hhea.NumberOfHMetrics, count));
            this.hmtx = new HmtxTable();
            this.hmtx.AdvanceWidth = new ushort[metrics];
            this.hmtx.LeftSideBearing = new short[metrics];
            // At least one entry is allocated, so GetGlyphWidth's fallback to glyph 0 has
            // something to return even for a font that reports no glyphs.
            this.hmtx.Widths = new ushort[Math.Max(count, 1)];
            for (int i = 0; i < metrics; i++)
            {
                this.hmtx.AdvanceWidth[i] = ReadUInt16(p + 4 * i);
                this.hmtx.LeftSideBearing[i] = ReadInt16(p + 4 * i + 2);
            }
            // Glyphs after the last metric take its advance width.
            for (int i = 0; i < this.hmtx.Widths.Length; i++)
            {
                this.hmtx.Widths[i] = this.hmtx.AdvanceWidth[Math.Min(i, metrics - 1)];
            }
        }

        /// <summary>
        /// Reads every encoding record but decodes only the best one. Record offsets count from the
        /// start of cmap, and a subtable's format is its first uint16.
        /// </summary>
        private void ReadCmap()
        {
            int p = (int)this.directory["cmap"].Offset;
            this.cmap = new CmapTable();
            this.cmap.Version = ReadUInt16(p);
            this.cmap.NumTables = ReadUInt16(p + 2);
            this.cmap.EncodingRecords = new EncodingRecord[this.cmap.NumTables];
            int best = -1;
            int bestRank = int.MaxValue;
            for (int i = 0; i < this.cmap.NumTables; i++)
            {
                EncodingRecord record = new EncodingRecord();
                record.PlatformID = ReadUInt16(p + 4 + 8 * i);
                record.EncodingID = ReadUInt16(p + 6 + 8 * i);
                record.Offset = (int)ReadUInt32(p + 8 + 8 * i);
                record.Format = ReadUInt16(p + record.Offset);
                this.cmap.EncodingRecords[i] = record;

                // Unicode full repertoire first, then Unicode BMP, then symbol, then Macintosh Roman.
                int rank = int.MaxValue;
                if (record.PlatformID == 3 && record.EncodingID == 10) rank = 0;
                else if (record.PlatformID == 0 && record.Format == 12) rank = 1;
                else if (record.PlatformID == 3 && record.EncodingID == 1) rank = 2;
                else if (record.PlatformID == 0) rank = 3;
                else if (record.PlatformID == 3 && record.EncodingID == 0) rank = 4;
                else if (record.PlatformID == 1 && record.EncodingID == 0) rank = 5;
                // Only formats 0, 4, 6 and 12 can be chosen, and a record matching no rank keeps
                // int.MaxValue and is never chosen. Example: a font with (1,0) format 0 and (3,1)
                // format 4 picks (3,1) at rank 2.
                if (rank < bestRank && (record.Format == 0 || record.Format == 4 || record.Format == 6 || record.Format == 12))
                {
                    best = i;
                    bestRank = rank;
                }
            }

            if (best < 0)
            {
                throw new Mivoza.Pdf.Core.Exceptions.PdfUnsupportedDataException("Invalid TrueType font, no usable cmap subtable.");
            }

            this.charMap = this.cmap.EncodingRecords[best];
            // Only a Windows symbol subtable (rank 4) marks the font as symbolic.
            this.symbolic = bestRank == 4;
            this.charMap.Encoding = this.symbolic ? PdfFontEncoding.MicrosoftSymbol : PdfFontEncoding.Unicode;
            ReadCmapSubtable(p + this.charMap.Offset, this.charMap);
        }

        /// <summary>
        /// Fills record.EncodingMap from character code to glyph id; any other format would leave
        /// the map empty, which cannot happen here because ReadCmap only picks the four formats
        /// handled.
        /// </summary>
        private void ReadCmapSubtable(int p, EncodingRecord record)
        {
            Dictionary<int, int> map = record.EncodingMap;
            switch (record.Format)
            {
                case 0:
                    // Format 0 holds 256 one-byte glyph ids after a 6-byte header; codes mapped to
                    // glyph 0 are stored too.
                    record.Language = ReadUInt16(p + 4);
                    for (int c = 0; c < 256; c++)
                    {
                        map[c] = this.data[p + 6 + c];
                    }
                    break;

                case 4:
                    {
                        record.Language = ReadUInt16(p + 4);
                        // Format 4 stores segCountX2 at offset 6, then the endCode array at 14, a
                        // 2-byte pad, and the startCode, idDelta and idRangeOffset arrays, each
                        // with segCount entries.
                        int segments = ReadUInt16(p + 6) / 2;
                        int ends = p + 14;
                        int starts = ends + 2 * segments + 2;
                        int deltas = starts + 2 * segments;
                        int rangeOffsets = deltas + 2 * segments;
                        for (int s = 0; s < segments; s++)
                        {
                            int end = ReadUInt16(ends + 2 * s);
                            int start = ReadUInt16(starts + 2 * s);
                            int delta = ReadInt16(deltas + 2 * s);
                            int rangeOffset = ReadUInt16(rangeOffsets + 2 * s);
                            // Code FFFF is skipped, which ends the closing FFFF..FFFF segment
                            // without mapping it.
                            for (int c = start; c <= end && c != 0xFFFF; c++)
                            {
                                int glyph;
                                if (rangeOffset == 0)
                                {
                                    // Example: a segment starting at 0x41 with delta -29 maps 'A'
                                    // to (0x41 - 29) & 0xFFFF = 36; the mask wraps the sum modulo
                                    // 65536.
                                    glyph = (c + delta) & 0xFFFF;
                                }
                                else
                                {
                                    // idRangeOffset counts bytes from its own array slot, so the
                                    // slot address plus that offset plus 2 per code past start
                                    // lands on the glyphIdArray entry; a read past the end of data
                                    // yields 0.
                                    int g = rangeOffsets + 2 * s + rangeOffset + 2 * (c - start);
                                    glyph = g + 1 < this.data.Length ? ReadUInt16(g) : 0;
                                    if (glyph != 0)
                                    {
                                        glyph = (glyph + delta) & 0xFFFF;
                                    }
                                }
                                // Glyph 0 is not stored, so such codes stay unmapped and RemapChar
                                // returns -1 for them.
                                if (glyph != 0)
                                {
                                    map[c] = glyph;
                                }
                            }
                        }
                    }
                    break;

                case 6:
                    {
                        record.Language = ReadUInt16(p + 4);
                        // Format 6 is a dense run of count glyph ids starting at the code first.
                        int first = ReadUInt16(p + 6);
                        int count = ReadUInt16(p + 8);
                        for (int i = 0; i < count; i++)
                        {
                            map[first + i] = ReadUInt16(p + 10 + 2 * i);
                        }
                    }
                    break;

                case 12:
                    {
                        // Format 12 has a 16-byte header with numGroups at 12, then 12-byte groups
                        // of start code, end code and start glyph id; a group 0x41..0x43 starting
                        // at glyph 36 maps 'C' to 38.
                        int groups = (int)ReadUInt32(p + 12);
                        for (int i = 0; i < groups; i++)
                        {
                            uint start = ReadUInt32(p + 16 + 12 * i);
                            uint end = ReadUInt32(p + 20 + 12 * i);
                            uint glyph = ReadUInt32(p + 24 + 12 * i);
                            // Only the Basic Multilingual Plane can be reached with one char.
                            for (uint c = start; c <= end && c <= 0xFFFF; c++)
                            {
                                map[(int)c] = (int)(glyph + c - start);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Collects all name records, then derives fontName from them. The header holds a format,
        /// the record count, and the string offset relative to the table start; the 12-byte records
        /// start at offset 6.
        /// </summary>
        private void ReadName()
        {
            this.names = new StreamAttribute();
            DirectoryEntry entry;
            if (this.directory.TryGetValue("name", out entry))
            {
                int p = (int)entry.Offset;
                this.names.currentUserData = ReadUInt16(p);
                int count = ReadUInt16(p + 2);
                int strings = p + ReadUInt16(p + 4);
                for (int i = 0; i < count; i++)
                {
                    int r = p + 6 + 12 * i;
                    ProjectProvider record = new ProjectProvider();
                    record.PlatformID = ReadUInt16(r);
                    record.EncodingID = ReadUInt16(r + 2);
                    record.LanguageID = ReadUInt16(r + 4);
                    record.NameID = ReadUInt16(r + 6);
                    int length = ReadUInt16(r + 8);
                    int offset = strings + ReadUInt16(r + 10);
                    // A record whose string runs past the loaded data is skipped rather than read.
                    if (offset + length > this.data.Length)
                    {
                        continue;
                    }
                    // Windows and Unicode names are UTF-16BE, Macintosh names are one byte per char.
                    record.Value = record.PlatformID == 1
                        ? Encoding.UTF8.GetString(this.data, offset, length)
                        : Encoding.BigEndianUnicode.GetString(this.data, offset, length);
                    this.names.nameID.Add(record);
                }
            }

            // The PostScript name (6), else the full name (4) without spaces, else the family (1).
            this.fontName = FindName(6) ?? FindName(4) ?? FindName(1) ?? "TrueTypeFont";
            // Keeps only printable ASCII from 0x21 to 0x7E, minus the PDF delimiters and '#', so
            // the name fits a PDF name without escapes. For example, "My Font (Pro)" becomes
            // "MyFontPro"; an empty result becomes "TrueTypeFont".
            StringBuilder sb = new StringBuilder();
            foreach (char c in this.fontName)
            {
                if (c > ' ' && c < 127 && "[](){}<>/%#".IndexOf(c) < 0)
                {
                    sb.Append(c);
                }
            }
            this.fontName = sb.Length > 0 ? sb.ToString() : "TrueTypeFont";
        }

        /// <summary>
        /// Prefers the Windows record in US English (language 0x409); otherwise returns the first
        /// non-empty record with that id, or null when there is none.
        /// </summary>
        private string FindName(int nameID)
        {
            string fallback = null;
            foreach (ProjectProvider record in this.names.nameID)
            {
                if (record.NameID == nameID && !string.IsNullOrEmpty(record.Value))
                {
                    if (record.PlatformID == 3 && record.LanguageID == 0x409)
                    {
                        return record.Value;
                    }
                    fallback = fallback ?? record.Value;
                }
            }
            return fallback;
        }

        private void ReadOS2()
        {
            DirectoryEntry entry;
            // Version 0 of OS/2 ends with usWinDescent at byte 78, so a shorter table is ignored
            // and os2 stays null.
            if (!this.directory.TryGetValue("OS/2", out entry) || entry.Length < 78)
            {
                return;
            }
            int p = (int)entry.Offset;
            int version = ReadUInt16(p);
            this.os2 = new OS2Table();
            this.os2.AvgCharWidth = ReadInt16(p + 2);
            this.os2.WeightClass = ReadUInt16(p + 4);
            this.os2.WidthClass = ReadUInt16(p + 6);
            this.os2.Type = ReadInt16(p + 8);
            this.os2.StrikeoutSize = ReadInt16(p + 26);
            this.os2.StrikeoutPosition = ReadInt16(p + 28);
            this.os2.FamilyClass = ReadInt16(p + 30);
            this.os2.Selection = ReadUInt16(p + 62);
            this.os2.FirstCharIndex = ReadUInt16(p + 64);
            this.os2.LastCharIndex = ReadUInt16(p + 66);
            this.os2.TypoAscender = ReadInt16(p + 68);
            this.os2.TypoDescender = ReadInt16(p + 70);
            this.os2.TypoLineGap = ReadInt16(p + 72);
            this.os2.WinAscent = ReadUInt16(p + 74);
            this.os2.WinDescent = ReadUInt16(p + 76);
            // sxHeight and sCapHeight exist from version 2 and end at byte 90; older tables leave
            // both at 0, which CreateFontResource treats as absent.
            if (version >= 2 && entry.Length >= 90)
            {
                this.os2.XHeight = ReadInt16(p + 86);
                this.os2.CapHeight = ReadInt16(p + 88);
            }
        }

        /// <summary>
        /// Only the header fields up to isFixedPitch are read. The italic angle is 16.16 fixed
        /// point, e.g. 0xFFF40000 reads as -12.0.
        /// </summary>
        private void ReadPost()
        {
            DirectoryEntry entry;
            if (!this.directory.TryGetValue("post", out entry))
            {
                return;
            }
            int p = (int)entry.Offset;
            this.post = new PostTable();
            this.post.Version = ReadFixed(p);
            this.post.ItalicAngle = ReadFixed(p + 4);
            this.post.UnderlinePosition = ReadInt16(p + 8);
            this.post.UnderlineThickness = ReadInt16(p + 10);
            this.post.IsFixedPitch = ReadUInt32(p + 12);
        }

        private void ReadKern()
        {
            DirectoryEntry entry;
            if (!this.directory.TryGetValue("kern", out entry))
            {
                return;
            }
            int p = (int)entry.Offset;
            // Only a version-0 kern table is read; any other version leaves kerningPairs null.
            if (ReadUInt16(p) != 0)
            {
                return;
            }
            int tables = ReadUInt16(p + 2);
            p += 4;
            this.kerningPairs = new Dictionary<int, short>();
            for (int t = 0; t < tables; t++)
            {
                // Each subtable header holds a version, a length and a coverage field; the high
                // byte of coverage is the format, and bit 0 marks horizontal data.
                int length = ReadUInt16(p + 2);
                int coverage = ReadUInt16(p + 4);
                // Format 0 horizontal kerning only.
                if ((coverage >> 8) == 0 && (coverage & 0x1) != 0)
                {
                    int pairs = ReadUInt16(p + 6);
                    for (int i = 0; i < pairs; i++)
                    {
                        // Pairs start 14 bytes into the subtable, after the 6-byte header and
                        // nPairs, searchRange, entrySelector and rangeShift; each pair is a left
                        // glyph, a right glyph and a value. A later subtable overwrites earlier
                        // values for the same pair.
                        int r = p + 14 + 6 * i;
                        int key = (ReadUInt16(r) << 16) | ReadUInt16(r + 2);
                        this.kerningPairs[key] = ReadInt16(r + 4);
                    }
                }
                // Stepping by the subtable's own length also skips the subtables that are not
                // read.
                p += length;
            }
        }

        /// <summary>
        /// The short format (0) stores offset / 2, so 0x0014 means byte 40; the long format stores
        /// the offset itself. Without loca or glyf, glyphOffsets stays null.
        /// </summary>
        private void ReadLoca()
        {
            DirectoryEntry entry;
            if (!this.directory.TryGetValue("loca", out entry) || !this.directory.ContainsKey("glyf"))
            {
                return;
            }
            int p = (int)entry.Offset;
            int count = (int)this.maxp.NumGlyphs + 1;
            this.glyphOffsets = new uint[count];
            for (int i = 0; i < count; i++)
            {
                this.glyphOffsets[i] = this.head.IndexToLocFormat == 0 ? (uint)ReadUInt16(p + 2 * i) * 2 : ReadUInt32(p + 4 * i);
            }
        }

        /// <summary>
        /// Sums big-endian 32-bit words modulo 2^32 and zero-fills the last partial word; bytes 01
        /// 02 03 04 05 give 0x01020304 + 0x05000000 = 0x06020304.
        /// </summary>
        private static uint CheckSum(byte[] table)
        {
            uint sum = 0;
            for (int i = 0; i < table.Length; i += 4)
            {
                uint word = 0;
                for (int k = 0; k < 4; k++)
                {
                    word = (word << 8) | (i + k < table.Length ? table[i + k] : 0u);
                }
                sum = unchecked(sum + word);
            }
            return sum;
        }

        /// <summary>
        /// All font data is big-endian. These readers index data directly, so an offset past its
        /// end throws IndexOutOfRangeException.
        /// </summary>
        private ushort ReadUInt16(int p)
        {
            return (ushort)((this.data[p] << 8) | this.data[p + 1]);
        }

        private short ReadInt16(int p)
        {
            // Reinterprets the bits as signed, e.g. 0xFFFE reads as -2.
            return (short)ReadUInt16(p);
        }

        private uint ReadUInt32(int p)
        {
            return ((uint)this.data[p] << 24) | ((uint)this.data[p + 1] << 16) | ((uint)this.data[p + 2] << 8) | this.data[p + 3];
        }

        private double ReadFixed(int p)
        {
            // Signed 16.16 fixed point: 0x00010000 gives 1.0 and 0x00028000 gives 2.5.
            return (int)ReadUInt32(p) / 65536.0;
        }

        /// <summary>
        /// Writes the low 16 bits of value big-endian and discards any higher bits.
        /// </summary>
        private static void WriteUInt16(byte[] buffer, int p, int value)
        {
            buffer[p] = (byte)(value >> 8);
            buffer[p + 1] = (byte)value;
        }

        private static void WriteUInt32(byte[] buffer, int p, uint value)
        {
            buffer[p] = (byte)(value >> 24);
            buffer[p + 1] = (byte)(value >> 16);
            buffer[p + 2] = (byte)(value >> 8);
            buffer[p + 3] = (byte)value;
        }
    }
}

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Writes the font program of an embedded TrueType font when the document is saved (the
    /// working entry of the font resource, see FileCollection): the font or its subset, the
    /// CIDSet and the ToUnicode map of the glyphs used.
    /// </summary>
    internal class EditorSerializer
    {
        /// <summary>
        /// The font whose recorded glyphs and characters are written; unicode decides whether a
        /// CIDSet is produced.
        /// </summary>
        private Mivoza.Pdf.Graphics.TrueTypeFontFile font;
        private bool unicode;

        internal EditorSerializer(Mivoza.Pdf.Graphics.TrueTypeFontFile font, bool unicode)
        {
            this.font = font;
            this.unicode = unicode;
        }

        /// <summary>
        /// Opens the installed font of the given name, or returns null.
        /// </summary>
        internal static Stream RegisterConnection(string fontName, int index)
        {
            return Mivoza.Pdf.Graphics.FontFileBase.OpenSystemFont(fontName, index);
        }

        /// <summary>True while the font is subset, which keeps the subset tag of its name.</summary>
        internal bool TestSymbol
        {
            get { return this.font.EnableSubsetting; }
        }

        /// <summary>The CIDSet stream of the subset (one bit per glyph kept); null for simple fonts.</summary>
        internal PdfBlockStream ReplaceActivity
        {
            // In the CIDSet, bit 7 of byte 0 stands for glyph 0, and glyph g sets bit 0x80 >> (g %
            // 8) of byte g / 8. Glyphs 0, 3 and 10 give two bytes, 0x90 and 0x20, because the
            // array ends at the highest glyph kept.
            get
            {
                if (!this.unicode || !this.font.EnableSubsetting)
                {
                    return null;
                }
                SortedDictionary<int, bool> glyphs = this.font.SubsetGlyphs();
                // The keys of a SortedDictionary ascend, so the last key seen is the highest glyph
                // id.
                int last = 0;
                foreach (int glyph in glyphs.Keys)
                {
                    last = glyph;
                }
                byte[] bits = new byte[last / 8 + 1];
                foreach (int glyph in glyphs.Keys)
                {
                    bits[glyph / 8] |= (byte)(0x80 >> (glyph % 8));
                }
                PdfBlockStream stream = new PdfBlockStream();
                stream.Write(bits, 0, bits.Length);
                return stream;
            }
        }

        /// <summary>The ToUnicode CMap of the glyphs drawn (glyph id to character).</summary>
        internal PdfCosObject PrintVector()
        {
            // Codes are two bytes over 0000..FFFF, matching Identity-H, and each entry maps a
            // glyph id to the one character that Subset(string) recorded for it.
            StringBuilder sb = new StringBuilder();
            sb.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n");
            sb.Append("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n");
            sb.Append("/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n");
            sb.Append("1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
            List<KeyValuePair<int, char>> chars = new List<KeyValuePair<int, char>>(this.font.UsedCharacters);
            // Entries are written in blocks of at most 100 per beginbfchar section, e.g. 250
            // characters make blocks of 100, 100 and 50; glyph 36 for 'A' is written as <0024>
            // <0041>.
            for (int i = 0; i < chars.Count; i += 100)
            {
                int n = Math.Min(100, chars.Count - i);
                sb.Append(n.ToString(CultureInfo.InvariantCulture)).Append(" beginbfchar\n");
                for (int k = i; k < i + n; k++)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "<{0:X4}> <{1:X4}>\n", chars[k].Key, (int)chars[k].Value);
                }
                sb.Append("endbfchar\n");
            }
            sb.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n");

            // The CMap text is ASCII by construction, since glyph ids and characters are written
            // as hex digits.
            byte[] bytes = Encoding.ASCII.GetBytes(sb.ToString());
            PdfBlockStream content = new PdfBlockStream();
            content.Write(bytes, 0, bytes.Length);
            PdfCosStream stream = new PdfCosStream();
            stream.InternalStream = SymbolInvoker.CopyMenuItem(content);
            stream[PdfNames.Filter] = PdfNames.FlateDecode;
            return stream;
        }

        /// <summary>The font program to embed (the subset, or the whole font).</summary>
        internal PdfBlockStream DisposeDatabase()
        {
            // The program is built again on each call, from the glyphs recorded up to that point.
            byte[] program = this.font.WriteFontProgram();
            PdfBlockStream stream = new PdfBlockStream();
            stream.Write(program, 0, program.Length);
            return stream;
        }
    }

    /// <summary>
    /// A record of the TrueType name table (StreamAttribute).
    /// </summary>
    internal class ProjectProvider
    {
        /// <summary>
        /// One decoded name record. ReadName fills these, and FindName selects among them by
        /// NameID, PlatformID and LanguageID.
        /// </summary>
        internal ushort PlatformID;
        internal ushort EncodingID;
        internal ushort LanguageID;
        internal ushort NameID;
        internal string Value;
    }
}
