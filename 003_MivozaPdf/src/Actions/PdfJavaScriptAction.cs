/*
 * Keeps the script of a JavaScript action in a stream under /JS. On load, a script given as a
 * string is converted into a stream. The Script setter encodes new text the same way: UTF-16
 * big-endian with a byte order mark. Above 64 encoded bytes, the bytes are passed through
 * SymbolInvoker.CopyMenuItem and tagged /FlateDecode; otherwise they are stored unfiltered. The
 * getter reads the decoded stream bytes back into text, so it relies on /JS being a stream.
 */
using System;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents a PDF action that executes javascript.
    /// </summary>
    public class PdfJavaScriptAction : PdfAction
    {
        /// <summary>
        /// Initializes new instance of the PdfJavaScriptAction class.
        /// </summary>
        public PdfJavaScriptAction():base()
        {
            this.CosAction[PdfNames.S] = PdfNames.JavaScript;
        }
        
        internal PdfJavaScriptAction(PdfCosDictionary cosAction) : base(cosAction)
        {
            // Only a string or missing /JS is converted; when /JS is missing, an empty stream is
            // stored, so the getter still finds a stream.
            var js = cosAction[PdfNames.JS] as PdfCosStream;
            
            if (js == null)
            {
                js = new PdfCosStream();
                var script = cosAction.EditComponent(@"/JS", @"");
                if (script != @"")
                {
                    // The FEFF prefix is the UTF-16 byte order mark. A 31-character script encodes
                    // to (1+31)*2 = 64 bytes and stays unfiltered, while 32 characters give 66
                    // bytes and take the filtered path.
                    var lele = Encoding.BigEndianUnicode.GetBytes("\xFEFF" + script);

                    if (lele.Length > 64)
                    {
                        js.InternalStream = SymbolInvoker.CopyMenuItem(new MemoryStream(lele));
                        js[PdfNames.Filter] = PdfNames.FlateDecode;
                    }
                    else
                    {
                        js.Stream = lele;
                    }
                }

                cosAction[PdfNames.JS] = js;
            }
        }
        
        /// <summary>
        /// Gets or sets the script to execute.
        /// </summary>
        public String Script
        {
            get
            {
                var js = CosAction[PdfNames.JS] as PdfCosStream;
                // Reading through DecodedStream means a filtered stream is expanded before
                // Component.AddToolbar turns the bytes into text.
                var bytes = (js.DecodedStream as PdfBlockStream).BuildDatabase();
                return Component.AddToolbar(bytes, 0, bytes.Length);
            }
            set
            {
                // Null is treated as an empty script, which still encodes to the 2-byte mark.
                if (value == null)
                {
                    value = @"";
                }
                
                var js = CosAction[PdfNames.JS] as PdfCosStream;
                if (js == null)
                {
                    js = new PdfCosStream();
                    CosAction[PdfNames.JS] = js;
                }
                
                var bytes = Encoding.BigEndianUnicode.GetBytes("\xFEFF" + value);
                
                if (bytes.Length > 64)
                {
                    js.InternalStream = SymbolInvoker.CopyMenuItem(new MemoryStream(bytes));
                    js[PdfNames.Filter] = PdfNames.FlateDecode;
                }
                else
                {
                    // A new stream replaces js rather than reusing it, so no /Filter entry from an
                    // earlier long script stays on these unfiltered bytes.
                    js = new PdfCosStream();
                    CosAction[PdfNames.JS] = js;
                    js.InternalStream = new PdfBlockStream();
                    js.InternalStream.Write(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
