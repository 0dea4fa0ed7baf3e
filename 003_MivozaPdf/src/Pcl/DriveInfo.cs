/*
 * Turns one TIFF frame, described by the tag entries in the dictionary exposed as SplitMenu, into
 * a PDF image stream with its colour space, filter, decode parameters and, when an extra sample is
 * present, a soft mask. The loaders ExitAssembly, ResolveAssembly, ChangeToolbox and
 * RebuildContext read strip or tile data, the palette, per-sample bit depths and extra-sample
 * values through the PackageType reader, and AllocateDeployment reads their results, so they must
 * run before it. With the deferred flag off, pixel data is decoded and recompressed at once into
 * the stream's InternalStream. With it on, the stream is an EmulatorTable whose cancelCount event
 * gets SaveQueue (image) or DisposeDatabase (mask), which read strips from the stream they are
 * given and write through its SecurityHandler. Every multi-value read seeks first, because all
 * methods share the reader's stream position.
 */
namespace Mivoza.Pdf.Pcl
{
    using System;
    using Mivoza.Pdf;
using Mivoza.Pdf.Imaging.Tiff;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Core.Filters;
using System.IO;

    /// <summary>
    /// Holds the tag entries of one frame and the arrays loaded from them; the loaders fill fields
    /// that ReplaceActivity, DecodeStrip, JoinTiles and the two writers assume are already set.
    /// </summary>
    internal class DriveInfo
    {

        /// <summary>
        /// Deferred flag, set from the constructor's nameID argument: when true the image and mask
        /// are EmulatorTable streams with handlers and InternalStream is never set here; when false
        /// all pixel data is processed in memory at once.
        /// </summary>
        private bool currentUserData;

        /// <summary>
        /// Compression kind, taken from the ReferenceToken.dataList entry in AllocateDeployment and
        /// defaulting to ViewSettings.currentUserData; SaveQueue and DisposeDatabase switch on it,
        /// so AllocateDeployment must have run before they do.
        /// </summary>
        private ViewSettings nameID;

        /// <summary>
        /// Colour kind from the required ReferenceToken.cancelInstance entry; it picks the PDF
        /// colour space, the BlackIs1 setting and, in SaveQueue, the number of interleaved bytes
        /// per pixel.
        /// </summary>
        private PcitureSerializer keywordsCount;

        /// <summary>
        /// Value of the ReferenceToken.dataCount entry, default 1; it is passed on as the predictor
        /// argument, and a value of 2 turns on undoing horizontal differencing.
        /// </summary>
        private int timerCount;

        /// <summary>
        /// Reader over the frame's file: CopyMenuItem is the Stream used for Seek, Read and Length,
        /// and AllocateDrive and DetachAspect each read one value at the current position.
        /// </summary>
        private PackageType uriLength;

        /// <summary>
        /// Tag entries keyed by ReferenceToken; nothing in this class adds to it, so the caller
        /// fills it through SplitMenu. Each DeploymentScope gives a count (QuoteIcon), an inline
        /// value or file offset (CopyMenuItem) and a value type (AllocateDrive).
        /// </summary>
        private Dictionary<ReferenceToken, DeploymentScope> dataList;

        /// <summary>
        /// Strip offsets filled by ResolveFunction; null when their count differs from the byte
        /// counts, which makes ChangeResource, SaveQueue and DisposeDatabase write nothing.
        /// </summary>
        private uint[] cancelInstance;

        /// <summary>
        /// Strip byte counts, index-matched to cancelInstance.
        /// </summary>
        private uint[] childLock;

        /// <summary>
        /// Raw bytes of each strip, in offset-array order, read by ChangeResource and used by the
        /// in-memory branches of ReplaceActivity.
        /// </summary>
        private List<byte[]> parentCategory;

        /// <summary>
        /// Raw bytes of each tile read by TestSymbol; when non-empty with the deferred flag off,
        /// ReplaceActivity joins them into rows instead of using strips.
        /// </summary>
        private List<byte[]> outputHeader;

        /// <summary>
        /// Palette as interleaved RGB bytes built by ResolveAssembly; for the palette colour kind
        /// it becomes an Indexed colour space.
        /// </summary>
        private byte[] containerLength;

        /// <summary>
        /// One bit depth per sample, read by ChangeToolbox; element 0 is used as BitsPerComponent
        /// and the array length as the number of samples per pixel.
        /// </summary>
        private uint[] previousHandler;

        /// <summary>
        /// Extra-sample values read by RebuildContext; any non-null array means each pixel carries
        /// one sample more than its colour, which is split off into a soft mask.
        /// </summary>
        private uint[] urlSet;

        /// <summary>
        /// The PackageType is kept as the reader for every later seek and the bool selects deferred
        /// mode; the dictionary and both byte lists start empty, so lookups and loaders never meet
        /// null.
        /// </summary>
        internal DriveInfo(PackageType currentUserData, bool nameID)
        {

            this.uriLength = currentUserData;

            this.currentUserData = nameID;
            this.dataList = new Dictionary<ReferenceToken, DeploymentScope>();

            this.parentCategory = new List<byte[]>();

            this.outputHeader = new List<byte[]>();
        }

        /// <summary>
        /// Returns the field itself, so entries the caller adds here are the ones every loader and
        /// getter reads.
        /// </summary>
        internal Dictionary<ReferenceToken, DeploymentScope> SplitMenu
        {
            get
            {
                return this.dataList;
            }
        }

        /// <summary>
        /// Strip byte arrays as filled by ChangeResource; empty until ExitAssembly has taken the
        /// strip path.
        /// </summary>
        internal List<byte[]> IncreaseDeployment
        {
            get
            {
                return this.parentCategory;
            }
        }

        /// <summary>
        /// Tile byte arrays as filled by TestSymbol; empty until ExitAssembly has taken the tile
        /// path.
        /// </summary>
        internal List<byte[]> ToggleSelection
        {
            get
            {
                return this.outputHeader;
            }
        }

        /// <summary>
        /// Palette bytes; a value set here before AllocateDeployment is what the Indexed colour
        /// space is built from.
        /// </summary>
        internal byte[] BatchBuildView
        {
            get
            {
                return containerLength;
            }
            set
            {
                this.containerLength = value;
            }
        }

        /// <summary>
        /// Bit depths per sample; ReplaceActivity, JoinTiles, DecodeStrip and UpdateCondition read
        /// element 0 and the length, so an array set here needs at least one element.
        /// </summary>
        internal uint[] BuildDatabase
        {
            get
            {
                return this.previousHandler;
            }
            set
            {
                this.previousHandler = value;
            }
        }

        /// <summary>
        /// Extra-sample values; whether this is null switches mask handling on or off in
        /// ReplaceActivity, SaveQueue and DisposeDatabase.
        /// </summary>
        internal uint[] ResolveReference
        {
            get
            {
                return this.urlSet;
            }
            set
            {
                this.urlSet = value;
            }
        }

        /// <summary>
        /// Image width from the ReferenceToken.keywordsCount entry's inline value, or -1 when
        /// absent; it feeds Width, Columns, row sizes and the per-row resets in the writers.
        /// </summary>
        internal int DeployFile
        {
            get
            {
                int outputHandler = -1;
                if (this.dataList.ContainsKey(ReferenceToken.keywordsCount))
                {
                    DeploymentScope entry = this.dataList[ReferenceToken.keywordsCount];
                    outputHandler = (int)entry.CopyMenuItem;
                }
                return outputHandler;
            }
        }

        /// <summary>
        /// Image height from the ReferenceToken.timerCount entry's inline value, or -1 when absent.
        /// </summary>
        internal int IncreaseClient
        {
            get
            {
                int fontFile = -1;
                if (this.dataList.ContainsKey(ReferenceToken.timerCount))
                {
                    DeploymentScope entry = this.dataList[ReferenceToken.timerCount];
                    fontFile = (int)entry.CopyMenuItem;
                }
                return fontFile;
            }
        }

        /// <summary>
        /// Returns the ListAspect value of the ReferenceToken.rootCategory entry passed through an
        /// int cast and widened to double, or 0 when the entry is absent.
        /// </summary>
        internal double ConnectRegistry
        {
            get
            {
                double transform = 0d;
                if (this.dataList.ContainsKey(ReferenceToken.rootCategory))
                {
                    DeploymentScope entry = this.dataList[ReferenceToken.rootCategory];
                    transform = (int)entry.ListAspect;
                }
                return transform;
            }
        }

        /// <summary>
        /// Same as ConnectRegistry for the ReferenceToken.lastKeywords entry, 0 when absent.
        /// </summary>
        internal double CleanEditor
        {
            get
            {
                double provider = 0d;
                if (this.dataList.ContainsKey(ReferenceToken.lastKeywords))
                {
                    DeploymentScope entry = this.dataList[ReferenceToken.lastKeywords];
                    provider = (int)entry.ListAspect;
                }
                return provider;
            }
        }

        /// <summary>
        /// Tile width from ReferenceToken.lineHandle, or -1 when absent; JoinTiles divides by it,
        /// so a frame loaded as tiles needs this entry.
        /// </summary>
        internal int RemoveFunction
        {
            get
            {
                int menuItem = -1;
                if (this.dataList.ContainsKey(ReferenceToken.lineHandle))
                {
                    DeploymentScope entry = this.dataList[ReferenceToken.lineHandle];
                    menuItem = (int)entry.CopyMenuItem;
                }
                return menuItem;
            }
        }

        /// <summary>
        /// Tile length from ReferenceToken.queryToken, or -1 when absent; JoinTiles uses it as the
        /// number of rows in each tile.
        /// </summary>
        internal int DisconnectGroup
        {
            get
            {
                int quoteIcon = -1;
                if (this.dataList.ContainsKey(ReferenceToken.queryToken))
                {
                    DeploymentScope entry = this.dataList[ReferenceToken.queryToken];
                    quoteIcon = (int)entry.CopyMenuItem;
                }
                return quoteIcon;
            }
        }

        /// <summary>
        /// Loads tiles when both tile entries exist, otherwise strips when both strip entries
        /// exist; tiles win when both pairs are present, and a frame with neither pair leaves both
        /// byte lists empty.
        /// </summary>
        internal void ExitAssembly()
        {
            if (this.dataList.ContainsKey(ReferenceToken.fontEnabled) && this.dataList.ContainsKey(ReferenceToken.keywordsList))
            {
                this.TestSymbol();
            }
            else if (this.dataList.ContainsKey(ReferenceToken.variableMap) && this.dataList.ContainsKey(ReferenceToken.cancelLength))
            {
                this.ChangeResource();
            }
        }

        /// <summary>
        /// Reads the tile offsets and byte counts, then copies each tile's bytes into outputHeader;
        /// it checks the entries itself, so calling it directly without them does nothing.
        /// </summary>
        internal void TestSymbol()
        {
            if (this.dataList.ContainsKey(ReferenceToken.fontEnabled) && this.dataList.ContainsKey(ReferenceToken.keywordsList))
            {
                DeploymentScope offsetsCountEntry = this.dataList[ReferenceToken.fontEnabled];

                // An entry with count 1 holds its value inline in CopyMenuItem; for larger counts
                // CopyMenuItem is the file offset of the value array. Four tiles give count 4, so
                // the loop seeks to that offset and reads four values back to back.
                uint[] offsetCount = new uint[offsetsCountEntry.QuoteIcon];

                int i;
                if (offsetCount.Length == 1)
                {
                    offsetCount[0] = offsetsCountEntry.CopyMenuItem;
                }
                else
                {
                    this.uriLength.CopyMenuItem.Seek(offsetsCountEntry.CopyMenuItem, SeekOrigin.Begin);
                    for (i = 0; i < offsetCount.Length; i++)
                    {
                        // The entry's value type decides which reader method reads each element;
                        // all elements come from consecutive positions after the one seek.
                        if (offsetsCountEntry.AllocateDrive == AspectHelper.keywordsCount)
                        {
                            offsetCount[i] = this.uriLength.AllocateDrive();
                        }
                        else
                        {
                            offsetCount[i] = this.uriLength.DetachAspect();
                        }
                    }
                }

                DeploymentScope offsetsEntry = this.dataList[ReferenceToken.keywordsList];

                uint[] offsets = new uint[offsetsEntry.QuoteIcon];

                if (offsets.Length == 1)
                {
                    offsets[0] = offsetsEntry.CopyMenuItem;
                }
                else
                {
                    this.uriLength.CopyMenuItem.Seek(offsetsEntry.CopyMenuItem, SeekOrigin.Begin);
                    for (int i2 = 0; i2 < offsets.Length; i2++)
                    {
                        if (offsetsEntry.AllocateDrive == AspectHelper.keywordsCount)
                        {
                            offsets[i2] = this.uriLength.AllocateDrive();
                        }
                        else
                        {
                            offsets[i2] = this.uriLength.DetachAspect();
                        }
                    }
                }

                // Offsets and byte counts must pair one to one; when their counts differ, no tile
                // is loaded at all.
                if (offsets.Length != offsetCount.Length)
                {
                    return;
                }

                // Tiles load in order and loading stops at the first one outside the stream or
                // read short, so outputHeader keeps only the tiles before it and JoinTiles still
                // places them by index.
                for (int i3 = 0; i3 < offsetCount.Length; i3++)
                {
                    if (!this.IsStripInStream(offsetCount[i3], offsets[i3]))
                    {
                        return;
                    }
                    // The byte count sizes the buffer: a tile at offset 1000 with byte count 500
                    // is read from bytes 1000 to 1499.
                    byte[] outputView = new byte[offsets[i3]];
                    this.uriLength.CopyMenuItem.Seek(offsetCount[i3], SeekOrigin.Begin);
                    int simulatorMarker = this.uriLength.CopyMenuItem.Read(outputView, 0, outputView.Length);
                    if (simulatorMarker != outputView.Length)
                    {
                        return;
                    }
                    this.outputHeader.Add(outputView);
                }
            }
        }

        /// <summary>
        /// Fills cancelInstance and childLock from the two strip entries with the same
        /// inline-or-offset rule as TestSymbol, repeating the reads on every call; SaveQueue calls
        /// it at its start. Without the entries the arrays keep their previous values.
        /// </summary>
        private void ResolveFunction()
        {
            if (this.dataList.ContainsKey(ReferenceToken.variableMap) && this.dataList.ContainsKey(ReferenceToken.cancelLength))
            {
                DeploymentScope offsetsCountEntry = this.dataList[ReferenceToken.variableMap];

                // The array is sized by the entry's count; a count of 1 means the one offset is
                // stored inline.
                this.cancelInstance = new uint[offsetsCountEntry.QuoteIcon];

                int i;
                if (this.cancelInstance.Length == 1)
                {
                    this.cancelInstance[0] = offsetsCountEntry.CopyMenuItem;
                }
                else
                {
                    this.uriLength.CopyMenuItem.Seek(offsetsCountEntry.CopyMenuItem, SeekOrigin.Begin);
                    for (i = 0; i < this.cancelInstance.Length; i++)
                    {
                        if (offsetsCountEntry.AllocateDrive == AspectHelper.keywordsCount)
                        {
                            this.cancelInstance[i] = this.uriLength.AllocateDrive();
                        }
                        else
                        {
                            this.cancelInstance[i] = this.uriLength.DetachAspect();
                        }
                    }
                }

                DeploymentScope bytecountsEntry = this.dataList[ReferenceToken.cancelLength];

                childLock = new uint[bytecountsEntry.QuoteIcon];

                if (childLock.Length == 1)
                {
                    childLock[0] = bytecountsEntry.CopyMenuItem;
                }
                else
                {
                    this.uriLength.CopyMenuItem.Seek(bytecountsEntry.CopyMenuItem, SeekOrigin.Begin);
                    for (int i2 = 0; i2 < childLock.Length; i2++)
                    {
                        if (bytecountsEntry.AllocateDrive == AspectHelper.keywordsCount)
                        {
                            childLock[i2] = this.uriLength.AllocateDrive();
                        }
                        else
                        {
                            childLock[i2] = this.uriLength.DetachAspect();
                        }
                    }
                }

                // Setting only cancelInstance to null is enough, because every consumer checks it
                // before indexing childLock.
                if (childLock.Length != this.cancelInstance.Length)
                {
                    this.cancelInstance = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the strip arrays, then reads each strip into parentCategory, stopping at the
        /// first strip outside the stream or read short so the earlier ones are kept.
        /// </summary>
        private void ChangeResource()
        {
            this.ResolveFunction();

            if (this.cancelInstance != null)
            {
                for (int i = 0; i < this.cancelInstance.Length; i++)
                {
                    if (!this.IsStripInStream(cancelInstance[i], childLock[i]))
                    {
                        return;
                    }
                    byte[] outputView = new byte[childLock[i]];
                    this.uriLength.CopyMenuItem.Seek(cancelInstance[i], SeekOrigin.Begin);
                    int simulatorMarker = this.uriLength.CopyMenuItem.Read(outputView, 0, outputView.Length);
                    if (simulatorMarker != outputView.Length)
                    {
                        return;
                    }
                    this.parentCategory.Add(outputView);
                }
            }
        }

        private bool IsStripInStream(uint offset, uint length)
        {
            // Widening to long keeps the sum from wrapping: offset 4294967000 with length 1000
            // would wrap to 704 in uint arithmetic, but as long it is 4294968000 and fails against
            // a shorter stream. A range ending exactly at the stream's end passes.
            return (long)offset + (long)length <= this.uriLength.CopyMenuItem.Length;
        }

        /// <summary>
        /// Builds the palette from the colour map entry, whose values are stored as all reds, then
        /// all greens, then all blues, and interleaves them into RGB triplets. The map is always
        /// read from the entry's offset, never inline.
        /// </summary>
        internal void ResolveAssembly()
        {
            if (this.dataList.ContainsKey(ReferenceToken.variablePosition))
            {
                DeploymentScope entry = this.dataList[ReferenceToken.variablePosition];

                this.containerLength = new byte[entry.QuoteIcon];

                // A count of 768 gives 256 colours and a 768-byte array; a count not divisible by
                // 3 leaves its last one or two bytes at zero.
                int entryCount = entry.QuoteIcon / 3;

                this.uriLength.CopyMenuItem.Seek(entry.CopyMenuItem, SeekOrigin.Begin);

                for (int i = 0; i < entryCount; i++)
                {
                    // The colour map is in the byte order of the file.
                    int value = this.uriLength.DetachAspect();
                    // Scales a 16-bit value to 8 bits with rounding: 65535 gives 255, 32768 gives
                    // 128 (127.50 plus 0.5) and 0 gives 0.
                    this.containerLength[3 * i] = (byte)(255 * value / 65535d + 0.5);
                }

                for (int i = 0; i < entryCount; i++)
                {
                    // The colour map is in the byte order of the file.
                    int value = this.uriLength.DetachAspect();
                    this.containerLength[3 * i + 1] = (byte)(255 * value / 65535d + 0.5);
                }

                for (int i = 0; i < entryCount; i++)
                {
                    // The colour map is in the byte order of the file.
                    int value = this.uriLength.DetachAspect();
                    this.containerLength[3 * i + 2] = (byte)(255 * value / 65535d + 0.5);
                }
            }
        }

        /// <summary>
        /// Reads the per-sample bit depths: inline when the count is 1, otherwise one value per
        /// sample from the entry's offset, where the type AspectHelper.nameID selects DetachAspect
        /// and any other type AllocateDrive.
        /// </summary>
        internal void ChangeToolbox()
        {
            if (this.dataList.ContainsKey(ReferenceToken.uriLength))
            {
                DeploymentScope entry = this.dataList[ReferenceToken.uriLength];

                if (entry.QuoteIcon == 1)
                {
                    this.previousHandler = new uint[1];
                    this.previousHandler[0] = entry.CopyMenuItem;
                    return;
                }
                this.uriLength.CopyMenuItem.Seek(entry.CopyMenuItem, SeekOrigin.Begin);

                this.previousHandler = new uint[entry.QuoteIcon];
                for (int i = 0; i < entry.QuoteIcon; i++)
                {
                    if (entry.AllocateDrive == AspectHelper.nameID)
                    {
                        this.previousHandler[i] = this.uriLength.DetachAspect();
                    }
                    else
                    {
                        this.previousHandler[i] = this.uriLength.AllocateDrive();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the extra-sample values with the same inline-or-offset rule; the entry's presence
        /// alone, whatever its values, makes urlSet non-null and turns on mask handling.
        /// </summary>
        internal void RebuildContext()
        {
            if (this.dataList.ContainsKey(ReferenceToken.colorHandle))
            {
                DeploymentScope entry = this.dataList[ReferenceToken.colorHandle];

                if (entry.QuoteIcon == 1)
                {
                    this.urlSet = new uint[1];
                    this.urlSet[0] = entry.CopyMenuItem;
                    return;
                }

                this.uriLength.CopyMenuItem.Seek(entry.CopyMenuItem, SeekOrigin.Begin);

                this.urlSet = new uint[entry.QuoteIcon];
                for (int i = 0; i < entry.QuoteIcon; i++)
                {
                    if (entry.AllocateDrive == AspectHelper.nameID)
                    {
                        this.urlSet[i] = this.uriLength.DetachAspect();
                    }
                    else
                    {
                        this.urlSet[i] = this.uriLength.AllocateDrive();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the colour kind, compression and predictor in fields, lets ReplaceActivity build
        /// the stream and its data, then sets the colour space. The bool argument is only passed on
        /// to the EmulatorTable made with the deferred flag on.
        /// </summary>
        internal PdfCosStream AllocateDeployment(bool currentUserData)
        {
            DeploymentScope entry = null;

            this.keywordsCount = PcitureSerializer.currentUserData;

            // The colour entry is the only required one; without it a TiffDecodeException is
            // thrown before any stream is made.
            if (!this.dataList.ContainsKey(ReferenceToken.cancelInstance))
            {
                throw new TiffDecodeException("Invalid TIFF frame, unknown colorspace.");
            }
            else
            {
                entry = this.dataList[ReferenceToken.cancelInstance];

                this.keywordsCount = (PcitureSerializer)entry.CopyMenuItem;
            }

            // Compression and predictor fall back to ViewSettings.currentUserData and 1 when their
            // entries are missing; they are kept in fields because SaveQueue and DisposeDatabase
            // read them later.
            this.nameID = ViewSettings.currentUserData;
            DeploymentScope photoMetric;
            if (this.dataList.ContainsKey(ReferenceToken.dataList))
            {
                photoMetric = this.dataList[ReferenceToken.dataList];
                this.nameID = (ViewSettings)photoMetric.CopyMenuItem;
            }
            this.timerCount = 1;
            if (this.dataList.ContainsKey(ReferenceToken.dataCount))
            {
                DeploymentScope samplesPerPixel = this.dataList[ReferenceToken.dataCount];
                this.timerCount = (int)samplesPerPixel.CopyMenuItem;
            }

            PdfCosStream image = this.ReplaceActivity(this.nameID, this.timerCount, this.keywordsCount, currentUserData);

            // Colour kinds not listed here get no ColorSpace entry.
            switch (this.keywordsCount)
            {
                case PcitureSerializer.currentUserData:
                case PcitureSerializer.nameID:
                    image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;

                case PcitureSerializer.keywordsCount:
                    image[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;

                case PcitureSerializer.timerCount:
                    // The palette colour kind without a loaded palette falls back to DeviceGray.
                    if (this.containerLength != null)
                    {
                        PdfCosStream paletteStream = new PdfCosStream();
                        paletteStream[PdfNames.Filter] = PdfNames.FlateDecode;
                        paletteStream.InternalStream = SymbolInvoker.CopyMenuItem(new MemoryStream(this.containerLength));

                        var indexedArray = new PdfCosArray();
                        indexedArray.Add(PdfNames.Indexed);
                        indexedArray.Add(PdfNames.DeviceRGB);
                        // The Indexed high value is the last colour index: a 768-byte palette
                        // holds 256 colours and gives 255. The lookup bytes go into their own
                        // stream flagged FlateDecode.
                        indexedArray.Add(new PdfCosNumber(this.containerLength.Length / 3 - 1));
                        indexedArray.Add(paletteStream);

                        image[PdfNames.ColorSpace] = indexedArray;
                    }
                    else
                    {
                        image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    }
                    break;
                case PcitureSerializer.dataList:
                    image[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
                    break;
            }

            return image;
        }

        /// <summary>
        /// Builds the image stream and, with the deferred flag off, its data. The parameters are
        /// the compression (it shadows the bool field, reached only as this.currentUserData), the
        /// predictor, the colour kind and a flag for EmulatorTable.
        /// </summary>
        private PdfCosStream ReplaceActivity(ViewSettings currentUserData, int nameID, PcitureSerializer keywordsCount, bool timerCount)
        {
            PdfCosStream stream = null;
            // With the deferred flag on the stream is an EmulatorTable whose cancelCount event
            // gets SaveQueue, and the branches below only set dictionary entries; its flag
            // argument is forced to false whenever extra samples are present.
            if (!this.currentUserData)
            {
                stream = new PdfCosStream();
            }
            else
            {
                EmulatorTable extendedStream = new EmulatorTable(this.uriLength.CopyMenuItem, urlSet == null ? timerCount : false);
                extendedStream.cancelCount += new DiskToken(this.SaveQueue);
                stream = extendedStream;
            }

            // Subtype, Width and Height are set for every compression; Width and Height are -1
            // when their entries are missing.
            stream[PdfNames.Subtype] = PdfNames.Image;
            stream[PdfNames.Width] = new PdfCosNumber(this.DeployFile);
            stream[PdfNames.Height] = new PdfCosNumber(this.IncreaseClient);

            // BitsPerComponent is the first sample's bit depth; without a loaded bit-depth array
            // only two compression values get a default of 1 and any other throws. This also
            // ensures previousHandler is set in the ViewSettings.uriLength branch.
            if (this.previousHandler != null)
            {
                stream[PdfNames.BitsPerComponent] = new PdfCosNumber(this.previousHandler[0]);
            }
            else
            {
                switch (currentUserData)
                {
                    case ViewSettings.keywordsCount:
                    case ViewSettings.timerCount:
                        stream[PdfNames.BitsPerComponent] = new PdfCosNumber(1);
                        break;
                    default:
                        throw new TiffDecodeException("BitsPerComponent cannot be determined for TIFF image.");
                }
            }

            // The mask buffer exists only with extra samples; UpdateCondition fills it with one
            // alpha byte per pixel.
            PdfBlockStream metadata = null;
            if (this.urlSet != null)
            {
                metadata = new PdfBlockStream();
            }

            PdfBlockStream newDestination = new PdfBlockStream();

            // Decoded tiles, laid out into rows, go on as one uncompressed strip.
            List<byte[]> strips = this.parentCategory;
            // With the deferred flag off, tiles of these four compressions are decoded and joined
            // into one row-ordered buffer, and compression becomes ViewSettings.currentUserData so
            // the branch below takes them as raw bytes. Tiles are not used with the deferred flag
            // on.
            if (!this.currentUserData && this.outputHeader.Count > 0 && (currentUserData == ViewSettings.currentUserData || currentUserData == ViewSettings.uriLength || currentUserData == ViewSettings.childLock || currentUserData == ViewSettings.parentCategory))
            {
                // For a 100 by 100 image in 64 by 64 tiles with three 8-bit samples, the joined
                // buffer is 100 rows of 300 bytes, 30000 bytes in all.
                strips = new List<byte[]> { this.JoinTiles(currentUserData, nameID) };
                currentUserData = ViewSettings.currentUserData;
            }

            switch (currentUserData)
            {
                // Raw branch: strips are used as stored; with extra samples each one goes through
                // UpdateCondition, which keeps three bytes per pixel and writes the fourth to the
                // mask.
                case ViewSettings.currentUserData:
                    if (!this.currentUserData)
                    {
                        if (this.urlSet != null)
                        {
                            for (int i = 0; i < strips.Count; i++)
                            {
                                PdfBlockStream tempStrip = this.UpdateCondition(new MemoryStream(strips[i]), keywordsCount, metadata);
                                tempStrip.WriteTo(newDestination);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < strips.Count; i++)
                            {
                                newDestination.Write(strips[i], 0, strips[i].Length);
                            }
                        }

                        // Rewinding lets SymbolInvoker.CopyMenuItem see the written data from its
                        // first byte.
                        newDestination.Position = 0;
                        stream.InternalStream = SymbolInvoker.CopyMenuItem(newDestination);
                    }

                    // The filter is set with the deferred flag on as well, where SaveQueue
                    // produces the bytes through its ResourceDictionary.
                    stream[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                // These two compressions decode each strip with DecodeStrip before the optional
                // alpha split; the mask gathers pixels from every strip in order.
                case ViewSettings.childLock:
                case ViewSettings.parentCategory:
                    if (!this.currentUserData)
                    {
                        for (int i = 0; i < this.parentCategory.Count; i++)
                        {
                            PdfBlockStream tempStrip = this.DecodeStrip(this.parentCategory[i], currentUserData, nameID, this.DeployFile);
                            if (this.urlSet != null)
                            {
                                tempStrip = this.UpdateCondition(tempStrip, keywordsCount, metadata);
                            }
                            tempStrip.WriteTo(newDestination);
                        }
                        newDestination.Position = 0;
                        stream.InternalStream = SymbolInvoker.CopyMenuItem(newDestination);
                    }

                    stream[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                // Strips are decoded and, for predictor 2, undifferenced by DecodeStrip; one-bit
                // images are then re-encoded with CcittEncoder instead of being kept under
                // FlateDecode.
                case ViewSettings.uriLength:
                    stream[PdfNames.Filter] = PdfNames.FlateDecode;

                    if (!this.currentUserData)
                    {
                        for (int i = 0; i < this.parentCategory.Count; i++)
                        {
                            PdfBlockStream tempStrip = this.DecodeStrip(this.parentCategory[i], currentUserData, nameID, this.DeployFile);

                            if (this.urlSet != null)
                            {
                                tempStrip = this.UpdateCondition(tempStrip, keywordsCount, metadata);
                            }

                            tempStrip.WriteTo(newDestination);
                        }
                        newDestination.Position = 0;

                        // previousHandler is set here, since without it the BitsPerComponent step
                        // would already have thrown for this compression.
                        if (this.previousHandler[0] == 1)
                        {
                            var encoder = new CcittEncoder(this.DeployFile, this.IncreaseClient, newDestination);

                            stream.InternalStream = encoder.Encode();

                            var dictionary = new PdfCosDictionary();
                            dictionary[PdfNames.Columns] = new PdfCosNumber(this.DeployFile);
                            dictionary[PdfNames.K] = new PdfCosNumber(-1);
                            // BlackIs1 is true for every colour kind except
                            // PcitureSerializer.currentUserData.
                            dictionary[PdfNames.BlackIs1] = new PdfCosBoolean(!(keywordsCount == PcitureSerializer.currentUserData));

                            stream[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                            stream[PdfNames.DecodeParms] = dictionary;
                        }
                        else
                        {
                            stream.InternalStream = SymbolInvoker.CopyMenuItem(newDestination);
                        }
                    }
                    break;

                // CCITT compressions: the source is decoded with a K matching its coding and then
                // re-encoded in one piece by CcittEncoder.
                case ViewSettings.nameID:
                case ViewSettings.keywordsCount:
                case ViewSettings.timerCount:
                    {
                        var ccittParms = new PdfCosDictionary();
                        ccittParms[PdfNames.Columns] = new PdfCosNumber(this.DeployFile);
                        // ViewSettings.keywordsCount maps to K 0, ViewSettings.nameID to K 1, and
                        // ViewSettings.timerCount to K -1.
                        switch (currentUserData)
                        {
                            case ViewSettings.keywordsCount:
                                {
                                    ccittParms[PdfNames.K] = new PdfCosNumber(0);
                                }
                                break;
                            case ViewSettings.nameID:
                                {
                                    ccittParms[PdfNames.K] = new PdfCosNumber(1);
                                }
                                break;
                            default:
                                {
                                    ccittParms[PdfNames.K] = new PdfCosNumber(-1);
                                }
                                break;
                        }

                        // A colour kind of 0 sets BlackIs1 for decoding the source strips; the
                        // value is overwritten before the dictionary is stored.
                        if ((int)(keywordsCount) == (int)(0))
                        {
                            ccittParms[PdfNames.BlackIs1] = new PdfCosBoolean(true);
                        }

                        if (!this.currentUserData)
                        {
                            // For ViewSettings.timerCount the whole strip list goes to
                            // TreeNodeStack, with the ReferenceToken.dataAvailable entry (0 when
                            // missing) and the ReferenceToken.containerLength entry (1 when
                            // missing).
                            if (currentUserData == ViewSettings.timerCount)
                            {
                                int timerStrip = 0;
                                int position = 1;

                                if (this.dataList.ContainsKey(ReferenceToken.dataAvailable))
                                {
                                    timerStrip = (int)this.dataList[ReferenceToken.dataAvailable].CopyMenuItem;
                                }

                                if (this.dataList.ContainsKey(ReferenceToken.containerLength))
                                {
                                    position = (int)this.dataList[ReferenceToken.containerLength].CopyMenuItem;
                                }

                                var tiffVerticalPredictorReader = new TreeNodeStack(currentUserData, this.DeployFile, this.IncreaseClient, timerStrip, this.parentCategory, position);
                                newDestination = tiffVerticalPredictorReader.ReduceDirectory();
                            }
                            else
                            {
                                // The other two decode strip by strip with one DirectoryInvoker,
                                // calling OrderPackage after each strip; Rows comes from
                                // ReferenceToken.dataAvailable when present and is set to null
                                // afterwards.
                                if (this.dataList.ContainsKey(ReferenceToken.dataAvailable))
                                {
                                    ccittParms[PdfNames.Rows] = new PdfCosNumber(this.dataList[ReferenceToken.dataAvailable].CopyMenuItem);
                                }

                                var ccittDiffReader = new DirectoryInvoker(ccittParms);
                                for (int i = 0; i < this.parentCategory.Count; i++)
                                {
                                    PdfBlockStream tempDestination = new PdfBlockStream();
                                    ccittDiffReader.OrderDisk(new MemoryStream(this.parentCategory[i]), tempDestination);
                                    tempDestination.WriteTo(newDestination);
                                    ccittDiffReader.OrderPackage();
                                }
                                ccittParms[PdfNames.Rows] = null;
                            }

                            newDestination.Position = 0;

                            // The encoder is given the full width and height, so all decoded
                            // strips are encoded as one image.
                            var encoder = new CcittEncoder(this.DeployFile, this.IncreaseClient, newDestination);
                            stream.InternalStream = encoder.Encode();
                        }

                        // In both modes the stored data is CcittEncoder output, so K is rewritten
                        // to -1 and BlackIs1 to false while Columns keeps the width.
                        stream[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                        ccittParms[PdfNames.K] = new PdfCosNumber(-1);
                        ccittParms[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                        stream[PdfNames.DecodeParms] = ccittParms;
                    }
                    break;
                case ViewSettings.dataList:
                    break;
                case ViewSettings.cancelInstance:
                    break;
            }

            // A soft mask is added when the in-memory mask received bytes (UpdateCondition empties
            // it when every alpha is 0xFF), or always with the deferred flag on and extra samples,
            // where alpha values are not examined.
            if (metadata != null && metadata.Length > 0 || (this.currentUserData && this.urlSet != null))
            {
                PdfCosStream smaskStream = null;
                // With the deferred flag on the mask is another EmulatorTable over the same source
                // whose cancelCount event gets DisposeDatabase.
                if (this.currentUserData)
                {
                    var smaskExtendedStream = new EmulatorTable(this.uriLength.CopyMenuItem, timerCount);
                    smaskExtendedStream.cancelCount += new DiskToken(this.DisposeDatabase);
                    smaskStream = smaskExtendedStream;
                }
                else
                {
                    smaskStream = new PdfCosStream();
                }
                smaskStream[PdfNames.Width] = new PdfCosNumber(this.DeployFile);
                smaskStream[PdfNames.Height] = new PdfCosNumber(this.IncreaseClient);
                smaskStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                smaskStream[PdfNames.Subtype] = PdfNames.Image;
                smaskStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                smaskStream[PdfNames.Filter] = PdfNames.FlateDecode;

                // The mask bytes gathered by UpdateCondition become the mask's data, paired with
                // FlateDecode like the image.
                if (!this.currentUserData)
                {
                    smaskStream.InternalStream = SymbolInvoker.CopyMenuItem(metadata);
                }

                stream[PdfNames.SMask] = smaskStream;
            }

            return stream;
        }

        /// <summary>
        /// Decodes one strip (or tile) of the given compression; LZW strips are undone from the
        /// horizontal predictor over the given number of columns.
        /// </summary>
        private PdfBlockStream DecodeStrip(byte[] strip, ViewSettings compression, int predictor, int columns)
        {
            // Only ViewSettings.uriLength goes through WindowManager and the predictor; the two
            // compressions tested here use SymbolInvoker.AllocateDrive, and every other value is
            // returned as a plain copy of the bytes.
            if (compression == ViewSettings.childLock || compression == ViewSettings.parentCategory)
            {
                return SymbolInvoker.AllocateDrive(new MemoryStream(strip));
            }
            if (compression != ViewSettings.uriLength)
            {
                return new PdfBlockStream(new MemoryStream(strip));
            }

            var manager = new WindowManager(null);
            manager.QuoteIcon(null, false);
            PdfBlockStream tempStrip = manager.NavigateQueue(new MemoryStream(strip));

            // Colors is the number of samples per pixel and BitsPerComponent the first sample's
            // depth, for example 3 and 8, with Columns the strip or tile width passed in.
            if (predictor == 2)
            {
                PdfCosDictionary predictorTiffParms = new PdfCosDictionary();
                predictorTiffParms[PdfNames.Colors] = new PdfCosNumber(this.previousHandler.Length);
                predictorTiffParms[PdfNames.BitsPerComponent] = new PdfCosNumber(this.previousHandler[0]);
                predictorTiffParms[PdfNames.Columns] = new PdfCosNumber(columns);
                predictorTiffParms[PdfNames.Predictor] = new PdfCosNumber(2);

                var diffStrip = new PdfBlockStream();
                if (this.previousHandler[0] == 16 && this.uriLength is QueueManager)
                {
                    // 16-bit samples of a little-endian file are added (and written) big-endian.
                    byte[] samples = tempStrip.ToArray();
                    // Swaps each byte pair, so 0x34 0x12 becomes 0x12 0x34; an odd trailing byte
                    // stays as it is.
                    for (int s = 0; s + 1 < samples.Length; s += 2)
                    {
                        byte high = samples[s + 1];
                        samples[s + 1] = samples[s];
                        samples[s] = high;
                    }
                    tempStrip = new PdfBlockStream(new MemoryStream(samples));
                }
                SymbolInvoker.ListAspect(tempStrip, predictorTiffParms, diffStrip);
                tempStrip = diffStrip;
            }

            return tempStrip;
        }

        /// <summary>
        /// Decodes the tiles and lays them out into the rows of the image, cropping the tiles
        /// that reach past its right and bottom edges.
        /// </summary>
        private byte[] JoinTiles(ViewSettings compression, int predictor)
        {
            // With width 100, tile width 64 and three 8-bit samples: rowBytes is (2400+7)/8 = 300,
            // tileRowBytes 192 and tilesAcross 2; tile 1 starts at byte 192 of each row and copies
            // min(192, 108) = 108 bytes, dropping the 28 columns past the edge.
            int width = this.DeployFile;
            int height = this.IncreaseClient;
            int tileWidth = this.RemoveFunction;
            int tileLength = this.DisconnectGroup;
            int bitsPerPixel = (int)this.previousHandler[0] * this.previousHandler.Length;
            int rowBytes = (width * bitsPerPixel + 7) / 8;
            int tileRowBytes = (tileWidth * bitsPerPixel + 7) / 8;
            int tilesAcross = (width + tileWidth - 1) / tileWidth;

            byte[] rows = new byte[rowBytes * height];
            // Tiles are placed by their index in outputHeader, left to right then top to bottom; a
            // tile decoded short copies only its complete rows, rows past the image height are
            // skipped, and areas no tile covers stay zero.
            for (int t = 0; t < this.outputHeader.Count; t++)
            {
                byte[] tile = this.DecodeStrip(this.outputHeader[t], compression, predictor, tileWidth).ToArray();
                int left = (t % tilesAcross) * tileRowBytes;
                int top = (t / tilesAcross) * tileLength;
                int count = Math.Min(tileRowBytes, rowBytes - left);
                for (int y = 0; y < tileLength && top + y < height && (y + 1) * tileRowBytes <= tile.Length; y++)
                {
                    Array.Copy(tile, y * tileRowBytes, rows, (top + y) * rowBytes + left, count);
                }
            }
            return rows;
        }

        /// <summary>
        /// Splits one strip's interleaved pixels into colour bytes and mask bytes. Buffers are
        /// sized only for colour kind PcitureSerializer.keywordsCount: each read takes one row of
        /// previousHandler.Length samples per pixel, and the first three samples of each pixel are
        /// kept. Callers pass a non-null mask, as they call it only when urlSet is set.
        /// </summary>
        private PdfBlockStream UpdateCondition(Stream currentUserData, PcitureSerializer nameID, Stream keywordsCount)
        {
            var newDestination = new PdfBlockStream();
            int buffersize = 0;
            int writeBufferSize = 0;

            int width = this.DeployFile;
            bool containsAlpha = false;

            if (nameID == PcitureSerializer.keywordsCount)
            {
                buffersize = this.previousHandler.Length * width;
                writeBufferSize = 3 * width;
            }

            byte[] buffer = new byte[buffersize];
            byte[] writeBuffer = new byte[writeBufferSize];
            while (currentUserData.Read(buffer, 0, buffer.Length) > 0)
            {
                for (int i = 0; i < width; i++)
                {
                    Array.Copy(buffer, i * previousHandler.Length, writeBuffer, 3 * i, 3);
                }
                // The alpha byte is read at 4*i+3, which matches four samples per pixel: with
                // width 2 the row 10 20 30 255 40 50 60 128 gives colour 10 20 30 40 50 60 and
                // mask 255 128.
                if (keywordsCount != null)
                {
                    for (int i = 0; i < width; i++)
                    {
                        keywordsCount.WriteByte(buffer[4 * i + 3]);
                        if (buffer[4 * i + 3] != 0xFF)
                        {
                            containsAlpha = true;
                        }
                    }
                }
                newDestination.Write(writeBuffer, 0, writeBuffer.Length);
            }

            // The mask is dropped only once it holds every row of the image and all of them are opaque.
            if (!containsAlpha && keywordsCount.Length >= (long)width * this.IncreaseClient)
            {
                // containsAlpha covers only this strip, so the whole mask is rescanned from its
                // start; the position is put back at the end so later strips append, and a scan
                // that reaches the end (ReadByte returns -1) empties the mask.
                keywordsCount.Position = 0;
                int alpha;
                while ((alpha = keywordsCount.ReadByte()) == 0xFF)
                {
                }
                keywordsCount.Position = keywordsCount.Length;
                if (alpha < 0)
                {
                    keywordsCount.SetLength(0);
                }
            }

            return newDestination;
        }

        /// <summary>
        /// Writes the image data with the deferred flag on, through the DiskToken handler
        /// signature: it reads each strip from the given source, converts it by compression and
        /// writes through the target's SecurityHandler to its InputStream, passing keywordsCount
        /// cast to int. Strip offsets are reread first; nothing is written when they do not pair
        /// with the byte counts.
        /// </summary>
        private void SaveQueue(Stream currentUserData, DockingPaneHelper nameID, long keywordsCount)
        {
            this.ResolveFunction();

            if (cancelInstance == null)
            {
                return;
            }

            // Source chunks are read 1 MiB at a time into imageBuffer; decodeBuffer takes pixels
            // without their alpha byte, and the 5 MiB buffer backs stream, the output of the
            // stride ResourceDictionary.
            byte[] imageBuffer = new byte[1024 * 1024];
            byte[] decodeBuffer = new byte[1024 * 1024];
            const int BufferBlockSize = 1024 * 1024 * 5;
            byte[] buffer = new byte[BufferBlockSize];

            var stream = new MemoryStream(buffer);

            // stride writes into stream, and after each feed bytes 0 to stream.Position are handed
            // on, so stream is rewound before every feed to reuse buffer from its start.
            var stride = new ResourceDictionary(stream, WindowSet.currentUserData, MemoryType.parentCategory);

            int nonAlphaIndex = 0;
            int read = 0;

            switch (this.nameID)
            {
                case ViewSettings.currentUserData:
                    // Each streaming branch calls the handler's ResolveFunction first,
                    // ChangeResource for every piece, and ResolveAssembly once at the end after
                    // stride has been flushed with SplitMenu and IncreaseDeployment.
                    nameID.SecurityHandler.ResolveFunction((int)keywordsCount, 0);

                    for (int i = 0; i < this.cancelInstance.Length; i++)
                    {
                        currentUserData.Seek(this.cancelInstance[i], SeekOrigin.Begin);
                        var chunkStream = new EmulatorConverter(currentUserData, this.childLock[i]);
                        read = chunkStream.Read(imageBuffer, 0, imageBuffer.Length);
                        while (read > 0)
                        {
                            // With extra samples each 4-byte pixel keeps its first three bytes: a
                            // read of 8 bytes R G B A R G B A feeds 6 bytes to stride.
                            if (urlSet != null)
                            {
                                nonAlphaIndex = 0;
                                for (int j = 0; j < read; j += 4)
                                {
                                    decodeBuffer[nonAlphaIndex++] = imageBuffer[j];
                                    decodeBuffer[nonAlphaIndex++] = imageBuffer[j + 1];
                                    decodeBuffer[nonAlphaIndex++] = imageBuffer[j + 2];
                                }
                                stream.Position = 0;
                                stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                                nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                            }
                            else
                            {
                                stream.Position = 0;
                                stride.NavigateQueue(imageBuffer, 0, read);
                                nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                            }

                            read = chunkStream.Read(imageBuffer, 0, imageBuffer.Length);
                        }
                    }
                    // The final flush sends what stride still holds after SplitMenu and
                    // IncreaseDeployment, before ResolveAssembly is called on the target.
                    stream.Position = 0;
                    stride.SplitMenu();
                    stride.IncreaseDeployment();
                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                    nameID.SecurityHandler.ResolveAssembly(nameID.InputStream);
                    break;
                case ViewSettings.childLock:
                case ViewSettings.parentCategory:
                    {
                        byte[] byteArray = null;
                        long bytesProcessed = 0;

                        // psStream turns each strip's bytes into the data fed to stride, writing
                        // into an 8 MiB PdfMemoryStream whose Buffer is read up to Position after
                        // each feed.
                        var memoryStream = new PdfMemoryStream(1024 * 1024 * 8);
                        var psStream = new ResourceDictionary(memoryStream, WindowSet.nameID, MemoryType.parentCategory);

                        nameID.SecurityHandler.ResolveFunction((int)keywordsCount, 0);

                        for (int i = 0; i < this.cancelInstance.Length; i++)
                        {
                            currentUserData.Seek(this.cancelInstance[i], SeekOrigin.Begin);
                            var streamChunk = new EmulatorConverter(currentUserData, this.childLock[i]);
                            read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            while (read > 0)
                            {
                                memoryStream.Position = 0;
                                psStream.NavigateQueue(imageBuffer, 0, read);
                                byteArray = memoryStream.Buffer;
                                bytesProcessed = memoryStream.Position;

                                if (urlSet != null)
                                {
                                    nonAlphaIndex = 0;
                                    for (int j = 0; j < bytesProcessed; j += 4)
                                    {
                                        decodeBuffer[nonAlphaIndex++] = byteArray[j];
                                        // The bounds checks keep a partial last pixel within the
                                        // produced bytes: with 6 bytes the second pixel
                                        // contributes bytes 4 and 5 only.
                                        if (j + 1 < bytesProcessed)
                                        {
                                            decodeBuffer[nonAlphaIndex++] = byteArray[j + 1];
                                        }
                                        if (j + 2 < bytesProcessed)
                                        {
                                            decodeBuffer[nonAlphaIndex++] = byteArray[j + 2];

                                        }
                                    }
                                    stream.Position = 0;
                                    stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                                }
                                else
                                {
                                    stream.Position = 0;
                                    stride.NavigateQueue(byteArray, 0, (int)bytesProcessed);
                                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                                }

                                read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            }

                            // psStream is flushed after every strip, so the output it held back
                            // for that strip reaches stride before the next strip's bytes.
                            memoryStream.Position = 0;
                            psStream.SplitMenu();
                            psStream.IncreaseDeployment();

                            byteArray = memoryStream.Buffer;
                            bytesProcessed = memoryStream.Position;

                            if (bytesProcessed > 0)
                            {
                                if (urlSet != null)
                                {
                                    nonAlphaIndex = 0;
                                    for (int j = 0; j < bytesProcessed; j += 4)
                                    {
                                        decodeBuffer[nonAlphaIndex++] = byteArray[j];
                                        if (j + 1 < bytesProcessed)
                                        {
                                            decodeBuffer[nonAlphaIndex++] = byteArray[j + 1];
                                        }
                                        if (j + 2 < bytesProcessed)
                                        {
                                            decodeBuffer[nonAlphaIndex++] = byteArray[j + 2];

                                        }
                                    }
                                    stream.Position = 0;
                                    stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                                }
                                else
                                {
                                    stream.Position = 0;
                                    stride.NavigateQueue(byteArray, 0, (int)bytesProcessed);
                                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                                }
                            }
                        }
                        stream.Position = 0;
                        stride.SplitMenu();
                        stride.IncreaseDeployment();
                        nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                        nameID.SecurityHandler.ResolveAssembly(nameID.InputStream);
                    }
                    break;

                case ViewSettings.uriLength:
                    {
                        byte[] byteArray = null;
                        long bytesProcessed = 0;

                        // decodeStream wraps imageBuffer, so each chunk read into imageBuffer is
                        // what WindowManager decodes; it is rewound before every decode.
                        var decodeStream = new MemoryStream(imageBuffer);
                        var memoryStream = new PdfMemoryStream(1024 * 1024 * 8);

                        var predictorDecompressor = new WindowManager(null, true);

                        int[] buffers = new int[4] { 0, 0, 0, 0 };
                        int processedCount = 0;
                        int bufferIndex = 0;

                        // maxBands is the number of interleaved bytes per pixel for the
                        // differencing: 3 for colour kind keywordsCount, 4 for dataList, 1
                        // otherwise, plus one with extra samples.
                        int maxBands = 0;

                        switch (this.keywordsCount)
                        {
                            case PcitureSerializer.keywordsCount:
                                maxBands = 3;
                                break;
                            case PcitureSerializer.dataList:
                                maxBands = 4;
                                break;
                            default:
                                maxBands = 1;
                                break;
                        }

                        if (urlSet != null)
                        {
                            maxBands++;
                        }

                        int width = this.DeployFile;

                        nameID.SecurityHandler.ResolveFunction((int)keywordsCount, 0);

                        for (int i = 0; i < this.cancelInstance.Length; i++)
                        {
                            // Band sums, row position and the decoder restart at each strip
                            // through QuoteIcon and FormatClient, with the one WindowManager
                            // reused for every strip.
                            buffers[0] = buffers[1] = buffers[2] = buffers[3] = 0;
                            processedCount = 0;
                            bufferIndex = 0;

                            predictorDecompressor.QuoteIcon(null, true);
                            predictorDecompressor.FormatClient();

                            currentUserData.Seek(this.cancelInstance[i], SeekOrigin.Begin);
                            var streamChunk = new EmulatorConverter(currentUserData, this.childLock[i]);
                            read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            while (read > 0)
                            {
                                decodeStream.Position = 0;
                                memoryStream.Position = 0;
                                predictorDecompressor.OpenStream();

                                predictorDecompressor.NavigateQueue(decodeStream, memoryStream);

                                byteArray = memoryStream.Buffer;
                                bytesProcessed = memoryStream.Position;

                                // Undoes byte-wise horizontal differencing in place: each byte is
                                // added, modulo 256, to the last result of its band, and the sums
                                // restart every row of width times maxBands bytes. With width 2
                                // and 3 bands, 10 5 5 1 1 1 becomes 10 5 5 11 6 6.
                                if (this.timerCount == 2)
                                {
                                    for (int j = 0; j < bytesProcessed; j++)
                                    {
                                        bufferIndex = j % maxBands;

                                        byteArray[j] = (byte)((byteArray[j] + buffers[bufferIndex]) % 256);
                                        buffers[bufferIndex] = byteArray[j];

                                        processedCount++;
                                        // processedCount carries over between chunks, so a row
                                        // split across two reads still resets at its real end.
                                        processedCount = processedCount % (width * maxBands);
                                        if (processedCount == 0)
                                        {
                                            buffers[0] = buffers[1] = buffers[2] = buffers[3] = 0;
                                            processedCount = 0;
                                            bufferIndex = 0;
                                        }
                                    }
                                }

                                // After differencing, the same alpha split and stride path as the
                                // other branches writes the chunk.
                                if (urlSet != null)
                                {
                                    nonAlphaIndex = 0;
                                    for (int j = 0; j < bytesProcessed; j += 4)
                                    {
                                        decodeBuffer[nonAlphaIndex++] = byteArray[j];
                                        if (j + 1 < bytesProcessed)
                                        {
                                            decodeBuffer[nonAlphaIndex++] = byteArray[j + 1];
                                        }
                                        if (j + 2 < bytesProcessed)
                                        {
                                            decodeBuffer[nonAlphaIndex++] = byteArray[j + 2];

                                        }
                                    }
                                    stream.Position = 0;
                                    stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                                }
                                else
                                {
                                    stream.Position = 0;
                                    stride.NavigateQueue(byteArray, 0, (int)bytesProcessed);
                                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                                }

                                read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            }
                        }

                        stream.Position = 0;
                        stride.SplitMenu();
                        stride.IncreaseDeployment();
                        nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                        nameID.SecurityHandler.ResolveAssembly(nameID.InputStream);
                    }
                    break;
                case ViewSettings.nameID:
                case ViewSettings.keywordsCount:
                case ViewSettings.timerCount:
                    {
                        // CCITT strips are not streamed in pieces: all are decoded with the
                        // source's K into one buffer, re-encoded by CcittEncoder and passed whole
                        // to the handler's ExitAssembly, whose result is written to InputStream.
                        var ccittParms = new PdfCosDictionary();
                        ccittParms[PdfNames.Columns] = new PdfCosNumber(this.DeployFile);
                        // K is 1 for ViewSettings.nameID, 0 for ViewSettings.keywordsCount and -1
                        // otherwise, matching ReplaceActivity's choice for the same compression.
                        int kvalue = (this.nameID == ViewSettings.nameID) ? 1 : (this.nameID == ViewSettings.keywordsCount) ? 0 : -1;
                        ccittParms[PdfNames.K] = new PdfCosNumber(kvalue);
                        if (((int)(this.keywordsCount)) == 0)
                        {
                            ccittParms[PdfNames.BlackIs1] = new PdfCosBoolean(true);
                        }
                        var ccittDiffBuffer = new PdfBlockStream();
                        var ccittDiffTempBuffer = new PdfBlockStream();

                        var ccittDiffReader = new DirectoryInvoker(ccittParms);
                        for (int i = 0; i < this.cancelInstance.Length; i++)
                        {
                            currentUserData.Seek(this.cancelInstance[i], SeekOrigin.Begin);
                            var streamChunk = new EmulatorConverter(currentUserData, this.childLock[i]);
                            ccittDiffBuffer.SetLength(0, false);
                            ccittDiffReader.OrderDisk(streamChunk, ccittDiffTempBuffer);
                            ccittDiffTempBuffer.WriteTo(ccittDiffBuffer);
                        }
                        ccittDiffBuffer.Position = 0;

                        var encoder = new CcittEncoder(this.DeployFile, this.IncreaseClient, ccittDiffBuffer);

                        ccittDiffBuffer = (PdfBlockStream)encoder.Encode();

                        // The encoded image goes to the handler's ExitAssembly with the same
                        // int-cast keywordsCount that the streaming branches give ResolveFunction.
                        ccittDiffBuffer = (PdfBlockStream)nameID.SecurityHandler.ExitAssembly(ccittDiffBuffer, (int)keywordsCount, 0);

                        ccittDiffBuffer.WriteTo(nameID.InputStream);
                    }
                    break;

                case ViewSettings.dataList:
                    break;
                case ViewSettings.cancelInstance:
                    break;
            }
        }

        /// <summary>
        /// Writes the soft mask data with the deferred flag on, and is attached only when extra
        /// samples exist: it walks the same strips as SaveQueue but keeps only the fourth byte of
        /// each pixel, so stride gets one gray byte per pixel. Strip offsets are reread only when
        /// not yet loaded.
        /// </summary>
        private void DisposeDatabase(Stream currentUserData, DockingPaneHelper nameID, long keywordsCount)
        {
            if (this.cancelInstance == null)
            {
                this.ResolveFunction();
            }

            if (cancelInstance == null)
            {
                return;
            }

            byte[] imageBuffer = new byte[1024 * 1024];
            byte[] decodeBuffer = new byte[1024 * 1024];
            int nonAlphaIndex = 0;

            const int BufferBlockSize = 90000;
            byte[] buffer = new byte[BufferBlockSize];

            var stream = new MemoryStream(buffer);

            var stride = new ResourceDictionary(stream, WindowSet.currentUserData, MemoryType.parentCategory);

            int read = 0;

            switch (this.nameID)
            {
                case ViewSettings.currentUserData:
                    nameID.SecurityHandler.ResolveFunction((int)keywordsCount, 0);

                    for (int i = 0; i < this.cancelInstance.Length; i++)
                    {
                        currentUserData.Seek(this.cancelInstance[i], SeekOrigin.Begin);
                        var chunkStream = new EmulatorConverter(currentUserData, this.childLock[i]);
                        read = chunkStream.Read(imageBuffer, 0, imageBuffer.Length);
                        while (read > 0)
                        {
                            nonAlphaIndex = 0;
                            // From 8 input bytes R G B A R G B A only the two A bytes reach
                            // stride.
                            for (int j = 0; j < read; j += 4)
                            {
                                decodeBuffer[nonAlphaIndex++] = imageBuffer[j + 3];
                            }

                            stream.Position = 0;
                            stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                            nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);

                            read = chunkStream.Read(imageBuffer, 0, imageBuffer.Length);
                        }
                    }
                    stream.Position = 0;
                    stride.SplitMenu();
                    stride.IncreaseDeployment();
                    nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                    nameID.SecurityHandler.ResolveAssembly(nameID.InputStream);
                    break;
                case ViewSettings.childLock:
                case ViewSettings.parentCategory:
                    {
                        byte[] byteArray = null;
                        long bytesProcessed = 0;

                        var memoryStream = new PdfMemoryStream(1024 * 1024 * 8);
                        var psStream = new ResourceDictionary(memoryStream, WindowSet.nameID, MemoryType.parentCategory);

                        nameID.SecurityHandler.ResolveFunction((int)keywordsCount, 0);

                        for (int i = 0; i < this.cancelInstance.Length; i++)
                        {
                            currentUserData.Seek(this.cancelInstance[i], SeekOrigin.Begin);
                            var streamChunk = new EmulatorConverter(currentUserData, this.childLock[i]);
                            read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            while (read > 0)
                            {
                                memoryStream.Position = 0;
                                psStream.NavigateQueue(imageBuffer, 0, read);
                                byteArray = memoryStream.Buffer;
                                bytesProcessed = memoryStream.Position;

                                nonAlphaIndex = 0;
                                // Only complete 4-byte pixels contribute; a trailing partial pixel
                                // adds nothing to the mask.
                                for (int j = 0; j < bytesProcessed; j += 4)
                                {
                                    if (j + 3 < bytesProcessed)
                                    {
                                        decodeBuffer[nonAlphaIndex++] = byteArray[j + 3];
                                    }
                                }

                                stream.Position = 0;
                                stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                                nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);

                                read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            }

                            memoryStream.Position = 0;
                            psStream.SplitMenu();
                            psStream.IncreaseDeployment();

                            byteArray = memoryStream.Buffer;
                            bytesProcessed = memoryStream.Position;

                            if (bytesProcessed > 0)
                            {
                                nonAlphaIndex = 0;
                                for (int j = 0; j < bytesProcessed; j += 4)
                                {
                                    if (j + 3 < bytesProcessed)
                                    {
                                        decodeBuffer[nonAlphaIndex++] = byteArray[j + 3];
                                    }
                                }

                                stream.Position = 0;
                                stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                                nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                            }
                        }
                        stream.Position = 0;
                        stride.SplitMenu();
                        stride.IncreaseDeployment();
                        nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                        nameID.SecurityHandler.ResolveAssembly(nameID.InputStream);
                    }
                    break;

                case ViewSettings.uriLength:
                    {
                        byte[] byteArray = null;
                        long bytesProcessed = 0;

                        var decodeStream = new MemoryStream(imageBuffer);
                        var memoryStream = new PdfMemoryStream(1024 * 1024 * 8);

                        var predictorDecompressor = new WindowManager(null, true);

                        int[] buffers = new int[4] { 0, 0, 0, 0 };
                        int processedCount = 0;
                        int bufferIndex = 0;

                        // Here the band count is 3, or 4 with extra samples, whatever the colour
                        // kind, and the same row-wise differencing as in SaveQueue is undone
                        // before the alpha bytes are picked.
                        int maxBands = 3;
                        if (urlSet != null)
                        {
                            maxBands = 4;
                        }

                        int width = this.DeployFile;

                        nameID.SecurityHandler.ResolveFunction((int)keywordsCount, 0);

                        for (int i = 0; i < this.cancelInstance.Length; i++)
                        {
                            buffers[0] = buffers[1] = buffers[2] = buffers[3] = 0;
                            processedCount = 0;
                            bufferIndex = 0;

                            predictorDecompressor.QuoteIcon(null, true);
                            predictorDecompressor.FormatClient();

                            currentUserData.Seek(this.cancelInstance[i], SeekOrigin.Begin);
                            var streamChunk = new EmulatorConverter(currentUserData, this.childLock[i]);
                            read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            while (read > 0)
                            {
                                decodeStream.Position = 0;
                                memoryStream.Position = 0;
                                predictorDecompressor.NavigateQueue(decodeStream, memoryStream);

                                byteArray = memoryStream.Buffer;
                                bytesProcessed = memoryStream.Position;

                                if (this.timerCount == 2)
                                {
                                    for (int j = 0; j < bytesProcessed; j++)
                                    {
                                        bufferIndex = j % maxBands;

                                        byteArray[j] = (byte)((byteArray[j] + buffers[bufferIndex]) % 256);
                                        buffers[bufferIndex] = byteArray[j];

                                        processedCount++;
                                        processedCount = processedCount % (width * maxBands);
                                        if (processedCount == 0)
                                        {
                                            buffers[0] = buffers[1] = buffers[2] = buffers[3] = 0;
                                            processedCount = 0;
                                            bufferIndex = 0;
                                        }
                                    }
                                }

                                nonAlphaIndex = 0;
                                for (int j = 0; j < bytesProcessed; j += 4)
                                {
                                    if (j + 3 < bytesProcessed)
                                    {
                                        decodeBuffer[nonAlphaIndex++] = byteArray[j + 3];
                                    }
                                }


                                stream.Position = 0;
                                stride.NavigateQueue(decodeBuffer, 0, nonAlphaIndex);
                                nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);

                                read = streamChunk.Read(imageBuffer, 0, imageBuffer.Length);
                            }
                        }

                        stream.Position = 0;
                        stride.SplitMenu();
                        stride.IncreaseDeployment();
                        nameID.SecurityHandler.ChangeResource(buffer, 0, (int)(stream.Position), nameID.InputStream);
                        nameID.SecurityHandler.ResolveAssembly(nameID.InputStream);
                    }
                    break;
                // CCITT compressions write no mask data.
                case ViewSettings.nameID:
                case ViewSettings.keywordsCount:
                case ViewSettings.timerCount:
                    break;

                case ViewSettings.dataList:
                    break;

                case ViewSettings.cancelInstance:
                    break;
            }
        }
    }
}
