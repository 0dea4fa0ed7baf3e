/*
 * Couples a dictionary with byte data held in a PdfStream. DecodedStream builds a filter list and
 * a matching parameter list from /Filter and /DecodeParms, then hands them to
 * SymbolInvoker.DeleteDrive with a clone of the data. ChangeToolbox passes the data through
 * paneHelper.SecurityHandler.ExitAssembly and stores the resulting length as /Length. It then
 * writes the dictionary and the data as one numbered object, under the same once-per-FileVersion
 * and ReverseBytes rules as its base class.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// Represents stream PDF object.
    /// Streams may have an associated dictionary, which shall be an indirect object.
    /// </summary>
    public class PdfCosStream : PdfCosDictionaryContainer
    {
        private bool containerLength;
        /// <summary>
        /// When ToggleForm is true, decoding starts at the internal stream's current position and
        /// moves that position past what was read. When it is false, decoding starts at 0 and the
        /// internal position is left alone.
        /// </summary>
        private bool previousHandler;

        /// <summary>
        /// Initializes a new instance of PdfCosStream class.
        /// </summary>
        public PdfCosStream()
        {
        }

        internal PdfCosStream(Dictionary<PdfCosName, PdfCosObject> itemsDictionary)
            : base(itemsDictionary)
        {            
        }

        internal bool ShowActivator
        {
            get { return containerLength; }
            set { containerLength = value; }
        }

        internal bool ToggleForm
        {
            get { return previousHandler; }
            set { previousHandler = value; }
        }

        private long urlSet;
        internal long ClonePciture
        {
            get { return urlSet; }
            set { urlSet = value; }
        }

        private PdfStream activeUri;
        /// <summary>
        /// Gets RAM stream object handling this PDF stream data saved in RAM.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfStream InternalStream
        {
            get { return activeUri; }
            set { activeUri = value; }
        }

        /// <summary>
        /// Gets decoded stream. Decoded stream is new instance of PdfBlockStream class.
        /// </summary>
        public PdfStream DecodedStream
        {
            get
            {
                PdfStream workingStream = activeUri.Clone();

                if (!previousHandler)
                {
                    //Set position to 0 so that DCT can be located when decoding.
                    workingStream.Position = 0;
                }

                // /Filter may be an array or a single name. A single name is wrapped in a new
                // array, and a missing filter gives an empty array.
                PdfCosArray filters = this[PdfNames.Filter] as PdfCosArray;
                if (filters == null)
                {                    
                    filters = new PdfCosArray();

                    PdfCosName name = this[PdfNames.Filter] as PdfCosName;
                    if (name != null)
                    {
                        filters.Add(name);
                    }
                }               

                // A /DecodeParms array is copied into a new array, so the entries added below
                // don't change the stored one; a single dictionary is wrapped. The entries
                // themselves are not copied.
                PdfCosArray arguments = this[PdfNames.DecodeParms] as PdfCosArray;
                if (arguments == null)
                {
                    PdfCosDictionary dictTemp = this[PdfNames.DecodeParms] as PdfCosDictionary;
                    if (dictTemp != null)
                    {
                        arguments = new PdfCosArray();
                        arguments.Add(dictTemp);
                    }
                }
                else
                {
                    PdfCosArray array = new PdfCosArray();
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        array.Add(arguments[i]);
                    }

                    arguments = array;
                }
                
                if (arguments == null)
                {
                    arguments = new PdfCosArray();
                }

                // One null is appended per filter, so every filter index has an argument even when
                // fewer parameters are given. Example: /Filter [/FlateDecode /DCTDecode] with one
                // /DecodeParms dictionary gives [dict, null, null, null].
                for (int i = 0; i < filters.Length; i++)
                {
                    arguments.Add(PdfCosNull.EnableComponent);
                }

                for (int i = 0; i < filters.Length; i++)
                {
                    string filterName = (filters[i] as PdfCosName).Value;
                    if (filterName == "/DCTDecode" || filterName == "/DCT")
                    {
                        // A DCT filter gets the stream object itself as its argument in place of a
                        // parameter dictionary.
                        arguments[i] = this;
                    }

                    if (filterName == "/CCITTFaxDecode" || filterName == "/CCF")
                    {
                        // /Height is copied into the parameter dictionary stored on this stream,
                        // not into a copy, so that dictionary is marked changed. If this stream
                        // has no /Height, the key is removed there.
                        PdfCosDictionary dictTemp = arguments[i] as PdfCosDictionary;
                        if (dictTemp != null)
                        {
                            dictTemp[PdfNames.Height] = this[PdfNames.Height];
                        }
                    }
                }
                if (previousHandler)
                {
                    workingStream.Position = activeUri.Position;
                }

                PdfBlockStream decoded = new PdfBlockStream();

                int tmp1 = 0;
                int tmp2 = 0;
                // The two ref counters are discarded; only decoded is returned.
                SymbolInvoker.DeleteDrive(workingStream,
                                            filters, arguments, true, previousHandler, ref decoded, ref tmp1, ref tmp2);

                if (previousHandler)
                {
                    activeUri.Position = workingStream.Position;
                }

                return decoded;
            }
        }

        /// <summary>
        /// Gets or sets stream as array of bytes.
        /// </summary>
        public byte[] Stream
        {
            get
            {
                if (activeUri == null) return null;

                return (activeUri as PdfBlockStream).BuildDatabase();
            }
            set
            {
                // The bytes are copied into a new PdfBlockStream. Null removes the data, and then
                // ChangeToolbox writes no stream section.
                if (value != null)
                {
                    activeUri = new PdfBlockStream();
                    activeUri.Write(value, 0, value.Length);                    
                }
                else
                {
                    activeUri = null;
                }                
            }
        }

        /// <summary>
        /// Returns string that represents the PdfCosStream.
        /// </summary>
        public override string ToString()
        {
            // Shows the object header and dictionary but replaces the data with "...".
            return string.Format(CultureInfo.InvariantCulture,
                "{0} {1} obj\r\n{2}\r\nstream\r\n...\r\nendstream\r\nendobj", 
                DisposeDatabase, PrintVector, base.ToString());
        }

        internal override void ChangeToolbox(DockingPaneHelper paneHelper, long objectNumber)
        {
            if (OrderDisk || !paneHelper.ReverseBytes)
            {
                if (paneHelper.FileVersion != saveContextID)
                {
                    saveContextID = paneHelper.FileVersion;

                    PdfStream memoryStream = activeUri;

                    if (memoryStream != null)
                    {
                        // The data is rewound before ExitAssembly, which receives the object
                        // number and 0. The returned stream is what gets written. Its length
                        // replaces /Length before the dictionary is written, so the two agree;
                        // that assignment also sets the change flag.
                        memoryStream.Position = 0;
                        memoryStream = paneHelper.SecurityHandler.ExitAssembly(memoryStream, (int)DisposeDatabase, 0) as PdfStream;

                        //Update stream length.
                        this["/Length"] = new PdfCosNumber(memoryStream.Length);
                    }

                    paneHelper.FileOffsets[DisposeDatabase] = paneHelper.InputStream.Position;
                    ControlSerializer.GenerateBitmap(paneHelper.InputStream, DisposeDatabase);
                    ControlSerializer.AddToolbar(paneHelper.InputStream, "0 obj\n");
                    // Writes only the dictionary body here, because the header has just been
                    // written.
                    DisposeBuilder(paneHelper, DisposeDatabase);

                    if (memoryStream != null)
                    {
                        ControlSerializer.AddToolbar(paneHelper.InputStream, "\nstream\n");
                        memoryStream.WriteTo(paneHelper.InputStream);
                        ControlSerializer.AddToolbar(paneHelper.InputStream, "\nendstream");
                    }

                    ControlSerializer.AddToolbar(paneHelper.InputStream, "\nendobj\r\n");
                }
            }            
        }        
    }
}
