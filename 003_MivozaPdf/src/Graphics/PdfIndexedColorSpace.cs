/*
 * Maps small integer indexes to colors of a base colorspace through a byte lookup table stored in
 * a PDF array of the form [/Indexed base hival table]. The table bytes are read through
 * ColorTable, which pads short or missing tables with 255. Init must run before ConvertToRgb or
 * ToggleSelection, since it builds the two cached tables they read: rgbColorTable with 3 bytes per
 * entry, and indexedColorTable with per-entry values as doubles. A color in this space is a single
 * index, so ColorComponentCount is 1, while SplitMenu reports the base space's kind.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents indexed colorspace.
    /// </summary>
    public class PdfIndexedColorSpace : PdfColorSpace
    {
        /// <summary>
        /// Underlying space the table entries are expressed in; kept in step with slot 1 of the
        /// array by the BaseColorSpace setter.
        /// </summary>
        private PdfColorSpace baseColorSpace;
        /// <summary>
        /// Filled by Init with 3 bytes per entry and read by ConvertToRgb; null until Init runs.
        /// </summary>
        private byte[] rgbColorTable;
        /// <summary>
        /// Filled by Init with per-entry values scaled to 0..1 or converted by the base space, and
        /// read by ToggleSelection.
        /// </summary>
        private double[] indexedColorTable;

        internal PdfIndexedColorSpace(PdfCosArray cosArray)
            : base(cosArray)
        {
            // Slot 1 of the array holds the base colorspace object.
            var baseColorSpaceCosObject = DisconnectGroup.SplitConnection(1);
            baseColorSpace = PdfColorSpace.CreateFromCosColorSpace(baseColorSpaceCosObject);

            var baseIccColorSpace = baseColorSpace as PdfIccColorSpace;
            // An ICC base is swapped for the device space of the same kind as its alternate. When
            // the alternate's Type is not Gray, Rgb or Cmyk, the ICC space is kept as the base.
            if (baseIccColorSpace != null)
            {
                switch (baseIccColorSpace.AlternateColorSpace.Type)
                {
                    case PdfColorSpaceType.Gray:
                        baseColorSpace = new PdfGrayColorSpace();
                        break;
                    case PdfColorSpaceType.Rgb:
                        baseColorSpace = new PdfRgbColorSpace();
                        break;
                    case PdfColorSpaceType.Cmyk:
                        baseColorSpace = new PdfCmykColorSpace();
                        break;
                }
            }

            type = PdfColorSpaceType.Indexed;
        }

        /// <summary>
        /// Creates new instance of <see cref="PdfIndexedColorSpace"/> class.
        /// </summary>
        public PdfIndexedColorSpace()
            : base(new PdfCosArray())
        {
            // Builds a one-color RGB palette: [/Indexed base 0 stream], where hival 0 means one
            // entry and the 3-byte stream holds that entry's RGB bytes.
            DisconnectGroup.Add(PdfNames.Indexed);
            baseColorSpace = new PdfRgbColorSpace();

            DisconnectGroup.Add(baseColorSpace.DeployFile);
            
            DisconnectGroup.Add(new PdfCosNumber(0));

            var cosStream = new PdfCosStream();
            cosStream.Stream = new byte[3];

            DisconnectGroup.Add(cosStream);

            type = PdfColorSpaceType.Indexed;
        }

        /// <summary>
        /// Slots are 0 name, 1 base, 2 hival, 3 table (a stream or string).
        /// </summary>
        internal PdfCosArray DisconnectGroup
        {
            get
            {
                return DeployFile as PdfCosArray;
            }
        }

        /// <summary>
        /// Gets or sets base colorspace of the indexed color space. Base colorspace cannot be null.
        /// </summary>
        public PdfColorSpace BaseColorSpace
        {
            get
            {
                return baseColorSpace;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("BaseColorSpace", "BaseColorSpace cannot be null");
                }

                baseColorSpace = value;
                // Writes the new base into slot 1 so the stored array matches the field. The color
                // table is not resized, but later reads are padded by ColorTable.
                DisconnectGroup[1] = baseColorSpace.DeployFile;
            }
        }

        /// <summary>
        /// Gets or sets the allowed number of colors in the colorspace.
        /// The value should be from 1 to 256.
        /// </summary>
        public int ColorCount
        {
            get
            {
                // Slot 2 holds the highest valid index, so the count is one more; a stored 255
                // gives 256 colors.
                return DisconnectGroup.UpdateComponent(2) + 1;
            }

            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("ColorCount", "ColorCount cannot be less than or equal to zero.");
                }

                // Stored as the highest index, so ColorCount 4 writes 3.
                DisconnectGroup[2] = new PdfCosNumber(value - 1);
            }
        }

        /// <summary>
        /// Get or sets the colorspace table.
        /// The length of the color table must be number of base colors * number of color components in base colorspace.
        /// </summary>
        public byte[] ColorTable
        {
            get
            {
                byte[] cTable = null;
                var cosStream = DisconnectGroup[3] as PdfCosStream;
                if (cosStream != null)
                {
                    // Stream tables are read from the decoded data, so filtered streams yield raw
                    // bytes.
                    cTable = (cosStream.DecodedStream as PdfBlockStream).BuildDatabase();
                }
                else
                {
                    var hexString = DisconnectGroup.SplitConnection(3) as PdfCosString;
                    if (hexString != null)
                    {
                        cTable = hexString.BinaryValue;
                    }
                }

                // normalize color table length.
                var colorTableLength = ColorCount * baseColorSpace.ColorComponentCount;
                // Expected length is ColorCount times the base component count; for 4 RGB colors
                // that is 12 bytes. A 6-byte table is copied and its last 6 bytes set to 255, and
                // a missing table becomes all 255. Longer tables are returned unchanged.
                if (cTable == null || cTable.Length < colorTableLength)
                {
                    // buffer length not valid.
                    var table = new byte[colorTableLength];
                    if (cTable == null)
                    {
                        for (int i = 0; i < table.Length; i++)
                        {
                            table[i] = 255;
                        }
                    }
                    else
                    {
                        Buffer.BlockCopy(cTable, 0, table, 0, cTable.Length);
                        for (int i = cTable.Length; i < table.Length; i++)
                        {
                            table[i] = 255;
                        }
                    }

                    cTable = table;
                }

                return cTable;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ColorTable", "ColorTable cannot be null");
                }

                var cosStream = DisconnectGroup[3] as PdfCosStream;
                if (cosStream != null)
                {
                    // The new bytes are stored unencoded, so any /Filter is removed so that
                    // readers do not try to decode them.
                    cosStream[PdfNames.Filter] = null;
                    cosStream.Stream = value;
                }
                else
                {
                    var hexString = DisconnectGroup[3] as PdfCosString;
                    if (hexString != null)
                    {
                        hexString.BinaryValue = value;
                    }
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte[] RgbColorTable
        {
            get
            {
                return rgbColorTable;
            }
        }

        /// <summary>
        /// Values for each entry at the stride ToggleSelection uses; null until Init runs.
        /// </summary>
        internal double[] IndexedColorTable
        {
            get
            {
                return indexedColorTable;
            }
        }

        /// <summary>
        /// Gets number of color components defined in the colorspace.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                // A color here is one value, the table index, regardless of the base space.
                return 1;
            }
        }

        internal override PdfColorSpaceType SplitMenu
        {
            get
            {
                return baseColorSpace.SplitMenu;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Init()
        {
            // Each cache is built only once; a later change to the table or base is not reflected
            // until the field is null again.
            if (rgbColorTable == null)
            {
                switch (baseColorSpace.Type)
                {
                    case PdfColorSpaceType.Rgb:
                    case PdfColorSpaceType.CalRgb:
                        // RGB table bytes are already in the needed layout, 3 per entry.
                        rgbColorTable = ColorTable;
                        break;

                    case PdfColorSpaceType.Gray:
                    case PdfColorSpaceType.CalGray:
                        var gTable = ColorTable;
                        // Each gray byte is repeated into R, G and B, so gray 128 becomes
                        // 128,128,128.
                        rgbColorTable = new byte[3 * gTable.Length];
                        for (var i = 0; i < gTable.Length; i++)
                        {
                            rgbColorTable[3 * i] = gTable[i];
                            rgbColorTable[3 * i + 1] = gTable[i];
                            rgbColorTable[3 * i + 2] = gTable[i];
                        }
                        break;

                    // Other bases convert each entry through the base space: for CMYK, entry 2
                    // reads bytes 8 to 11, scales each by 1/255 and writes 3 RGB bytes at offset
                    // 6.
                    default:
                        var colorCount = ColorCount;
                        rgbColorTable = new byte[3 * colorCount];
                        var colorTable = ColorTable;
                        var nComps = baseColorSpace.ColorComponentCount;
                        var comps = new double[nComps];
                        for (var i = 0; i < colorCount; i++)
                        {
                            for (var j = 0; j < nComps; j++)
                            {
                                comps[j] = colorTable[i * nComps + j] / 255.0;
                            }

                            baseColorSpace.ConvertToRgb(comps, 0, rgbColorTable, i * 3);
                        }
                        break;
                }
            }

            if (indexedColorTable == null)
            {
                double[] array = null;
                // Builds the double table that ToggleSelection indexes into; the stride must match
                // the one it computes.
                switch (baseColorSpace.Type)
                {
                    case PdfColorSpaceType.Rgb:
                    case PdfColorSpaceType.CalRgb:
                        // The RGB case also reassigns rgbColorTable from the padded table before
                        // scaling each byte to 0..1.
                        rgbColorTable = ColorTable;
                        array = new double[rgbColorTable.Length];
                        for (int i = 0; i < rgbColorTable.Length; i++)
                        {
                            array[i] = rgbColorTable[i] / 255.0;
                        }
                        indexedColorTable = array;
                        break;

                    case PdfColorSpaceType.Gray:
                    case PdfColorSpaceType.CalGray:
                        var gTable = ColorTable;
                        array = new double[gTable.Length];
                        for (int i = 0; i < gTable.Length; i++)
                        {
                            array[i] = gTable[i] / 255.0;
                        }
                        indexedColorTable = array;
                        break;

                    case PdfColorSpaceType.DeviceN:
                        var colorCount = ColorCount;
                        var colorTable = ColorTable;
                        // Each entry is converted by the DeviceN base and written at a stride of
                        // its alternate space's component count.
                        var numComponents = (baseColorSpace as PdfDeviceNColorSpace).AlternateColorSpace.ColorComponentCount;
                        var nComps = baseColorSpace.ColorComponentCount;
                        var comps = new double[nComps];
                        array = new double[numComponents * colorCount];
                        for (var i = 0; i < colorCount; i++)
                        {
                            for (var j = 0; j < nComps; j++)
                            {
                                comps[j] = colorTable[i * nComps + j] / 255.0;
                            }

                            baseColorSpace.ToggleSelection(comps, 0, array, i * numComponents);
                        }

                        indexedColorTable = array;
                        break;

                    case PdfColorSpaceType.Cmyk:
                    default:
                        var cc = ColorCount;
                        var ct = ColorTable;
                        var numCompsBase = baseColorSpace.ColorComponentCount;
                        var compsBase = new double[numCompsBase];
                        var numComps = numCompsBase;
                        // For a separation base, each entry is sized by the alternate space's
                        // components. Entries are placed at a stride of numComps.
                        var separationColorSpace = baseColorSpace as PdfSeparationColorSpace;
                        if (separationColorSpace != null)
                        {
                            numComps = separationColorSpace.AlternateColorSpace.ColorComponentCount;
                        }

                        // Example: a separation base with a CMYK alternate and 3 colors gives
                        // numCompsBase 1 and numComps 4, so the array has 12 doubles; entry 1's
                        // tint ct[1]/255 is converted and written at index 4.
                        array = new double[numComps * cc];
                        for (var i = 0; i < cc; i++)
                        {
                            for (var j = 0; j < numCompsBase; j++)
                            {
                                compsBase[j] = ct[i * numCompsBase + j] / 255.0;
                            }

                            baseColorSpace.ToggleSelection(compsBase, 0, array, i * numComps);
                        }

                        indexedColorTable = array;

                        break;
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            // The color value is the index; each RGB entry spans 3 bytes, so index 3 starts at
            // byte 9.
            var idx = 3 * (int)color[colorOffset];
            // Keeps idx+2 inside the table; with a 12-byte table index 3 (idx 9) is copied, while
            // index 4 (idx 12) leaves rgb unchanged.
            if (idx < rgbColorTable.Length - 2)
            {
                rgb[rgbOffset] = rgbColorTable[idx];
                rgb[rgbOffset + 1] = rgbColorTable[idx + 1];
                rgb[rgbOffset + 2] = rgbColorTable[idx + 2];
            }
        }

        internal override void ToggleSelection(double[] currentUserData, int nameID, double[] keywordsCount, int timerCount)
        {
            // The index is truncated to an integer before the entry offset is computed.
            var colorIndex = (int)currentUserData[nameID];
            var numComponents = baseColorSpace.ColorComponentCount;
            var separationColorSpace = baseColorSpace as PdfSeparationColorSpace;
            if (separationColorSpace != null)
            {
                numComponents = separationColorSpace.AlternateColorSpace.ColorComponentCount;
            }

            // Reads the values of one entry at the stride Init wrote them, the base space's component
            // count, or the alternate's for a separation base. This needs the table built by Init.
            for (int i = 0, index = numComponents * colorIndex; i < numComponents; i++)
            {
                keywordsCount[timerCount + i] = indexedColorTable[index + i];
            }
        }

        internal override PdfColor BatchBuildView(double[] currentUserData)
        {
            var indexedColor = new PdfIndexedColor(this);
            // The value is truncated to an int, and the ColorIndex setter throws when it is below
            // 0 or not less than ColorCount.
            indexedColor.ColorIndex = (int)currentUserData[0];
            return indexedColor;
        }
    }
}
