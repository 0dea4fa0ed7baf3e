/*
 * Holds one document-level JavaScript action as a dictionary whose /JS entry is a stream, plus a
 * separate name string that serves as its key in the document's name tree. SourceCode encodes text
 * into that stream and decodes it back. The constructors make sure /JS is a stream, converting a
 * plain string found in a loaded action.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Represents a document level JavaScript block.
    /// </summary>
    public class PdfJavaScriptBlock
    {
        PdfCosDictionary actionDict;
        /// <summary>
        /// The collection stores this same PdfCosString object in its names array, so setting Name
        /// also changes the key there.
        /// </summary>
        PdfCosString identifier;

        /// <summary>
        /// Initializes a new instance of the PdfJavaScriptBlock class.
        /// </summary>
        public PdfJavaScriptBlock()
        {
            // Every block starts with an empty /JS stream and an empty name; the other
            // constructors build on this state.
            PdfCosStream stream = new PdfCosStream();

            actionDict = new PdfCosDictionaryContainer();
            actionDict[PdfNames.S] = PdfNames.JavaScript;
            actionDict[PdfNames.JS] = stream;

            identifier = new PdfCosString();
        }

        /// <summary>
        /// Initializes a new instance of the PdfJavaScriptBlock class.
        /// </summary>
        /// <param name="javaScript">The JavaScript source code.</param>
        public PdfJavaScriptBlock(string javaScript)
            : this()
        {
            SourceCode = javaScript;
        }

        internal PdfJavaScriptBlock(PdfCosDictionary actionDict)
            : this()
        {
            // Because this() ran first, this.actionDict is the fresh dictionary; only the /JS
            // value is taken from the loaded one.
            PdfCosObject streamOrString = actionDict[PdfNames.JS];
            if (streamOrString == null)
            {
                streamOrString = new PdfCosStream();
                this.actionDict[PdfNames.JS] = streamOrString;
            }
            else
            {
                PdfCosString javaScriptString = streamOrString as PdfCosString;
                if (javaScriptString != null)
                {
                    // A /JS string is replaced by a new stream and its text is written through
                    // SourceCode, so the getter reads a stream.
                    streamOrString = new PdfCosStream();
                    this.actionDict[PdfNames.JS] = streamOrString;
                    SourceCode = javaScriptString.Value;
                }
                else
                {
                    // An existing /JS value that is not a string is reused as it is.
                    this.actionDict[PdfNames.JS] = streamOrString;
                }
            }
        }

        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return actionDict;
            }
        }

        internal PdfCosString NameString
        {
            get
            {
                return identifier;
            }
            set
            {
                identifier = value;
            }
        }

        /// <summary>
        /// Gets or sets the JavaScript block name.
        /// </summary>
        public string Name
        {
            get
            {
                return identifier.Value;
            }
            set
            {
                // Null or empty names throw, so an empty name can only come from the constructors
                // or from NameString.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Name");
                }

                identifier.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the JavaScript source code.
        /// </summary>
        public string SourceCode
        {
            get
            {
                string nameStr = "";

                PdfCosStream stream = actionDict[PdfNames.JS] as PdfCosStream;                
                // The stream is read through DecodedStream, and its bytes are turned into text
                // with Component.AddToolbar.
                byte[] data = (stream.DecodedStream as PdfBlockStream).BuildDatabase();
                nameStr = Component.AddToolbar(data, 0, data.Length);

                return nameStr;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Script", "script cannot be null.");
                }

                // Text becomes bytes through ReferenceService.BatchBuildView.QuoteIcon. For
                // example, a 20-byte source in a stream without /Filter is stored as written,
                // while a 40-byte source goes through SymbolInvoker.CopyMenuItem and gets
                // /FlateDecode.
                byte[] data = ReferenceService.BatchBuildView.QuoteIcon(value);
                PdfBlockStream strmStream = new PdfBlockStream();

                strmStream.Write(data, 0, data.Length);

                data = null;

                PdfCosStream updatedStream = actionDict[PdfNames.JS] as PdfCosStream;

                // Sources longer than 32 bytes, or streams that already carry a Filter entry, are
                // compressed; other short sources are stored raw.
                if (strmStream.Length > 32 || updatedStream[PdfNames.Filter] != null)
                {
                    strmStream = SymbolInvoker.CopyMenuItem(strmStream);
                    updatedStream[PdfNames.Filter] = PdfNames.FlateDecode;
                }

                // The new body replaces the old one; a /Filter entry set earlier is never removed
                // here.
                updatedStream.InternalStream = strmStream;
            }
        }
    }
}
