/*
 * Holds a COS string either as text or as raw bytes and writes it as a parenthesised literal. Text
 * set through Value clears any bytes, while the internal byte constructor and the BinaryValue
 * setter store bytes that win over the text when written. Writing converts the text with
 * Component.DeleteDrive, lets stored bytes replace that result, passes any non-null bytes through
 * the security handler with the object id, and escapes them in ViewFile. Matching compares text
 * first and looks at bytes only when both texts are null.
 */
namespace Mivoza.Pdf.Core.Cos {
        using System.ComponentModel;
        using Mivoza.Pdf.Pcl;
        using System.IO;
        using System.Linq;

        public class PdfCosString : PdfCosObject {
                /// <summary>
                /// Text form of the string; it is null for strings built only from bytes.
                /// </summary>
                private string stringValue;
                /// <summary>
                /// Byte form of the string; when it is non-null it takes precedence over
                /// stringValue in ChangeToolbox.
                /// </summary>
                private byte[] binaryValue;

                public PdfCosString() {
                        this.type = PdfCosObjectType.String;
                }

                public PdfCosString(string value)
                        : this() {
                        stringValue = value;
                }

                internal PdfCosString(byte[] bytes)
                        : this() {
                        this.binaryValue = bytes;
                }

                public string Value {
                        get { return this.stringValue; }
                        set {
                                this.stringValue = value;
                                // Clearing the bytes makes the new text the value that gets
                                // written; otherwise older bytes would still override it.
                                this.binaryValue = null;
                        }
                }

                [EditorBrowsable(EditorBrowsableState.Never)]
                public byte[] BinaryValue {
                        get { return this.binaryValue; }
                        internal set { this.binaryValue = value; }
                }

                public override string ToString() {
                        // Returns only the text, so a string created from bytes reports null here.
                        return this.stringValue;
                }

                /// <summary>
                /// DeleteDrive always runs on the text, but stored bytes replace its result. If no
                /// bytes remain, ViewFile still writes the empty literal "()".
                /// </summary>
                internal override void ChangeToolbox(DockingPaneHelper context, long objectId) {
                        byte[] bytes = Mivoza.Pdf.Pcl.Component.DeleteDrive(this.stringValue);
                        if (this.binaryValue != null) {
                                bytes = this.binaryValue;
                        }

                        if (bytes != null) {
                                // Only non-null bytes go through the handler, together with
                                // objectId narrowed to int and a 0.
                                bytes = context.SecurityHandler.ExitAssembly(bytes, (int)objectId, 0);
                        }

                        ViewFile(context.InputStream, bytes);
                }

                /// <summary>
                /// Writes data between parentheses and puts a backslash before newline, carriage
                /// return, tab, backspace, form feed, backslash and both parentheses, using their
                /// letter escapes for the control bytes. Every other byte passes through unchanged,
                /// including other control bytes and bytes above 127. For example, the bytes a ( b
                /// LF give (a\(b\n), and null data gives ().
                /// </summary>
                internal void ViewFile(Stream stream, byte[] data) {
                        stream.WriteByte((byte)'(');
                        if (data != null) {
                                for (int idx = 0; idx < data.Length; idx++) {
                                        if (data[idx] == '\n') {
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)'n');
                                        }
                                        else if (data[idx] == '\r') {
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)'r');
                                        }
                                        else if (data[idx] == '\t') {
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)'t');
                                        }
                                        else if (data[idx] == '\b') {
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)'b');
                                        }
                                        else if (data[idx] == '\f') {
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)'f');
                                        }
                                        else if (data[idx] == '\\') {
                                                // Backslashes are doubled so that a reader does not
                                                // take them as the start of an escape.
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)'\\');
                                        }
                                        else if (data[idx] == '(') {
                                                // Parentheses are escaped so that an unbalanced one
                                                // cannot end the literal early.
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)'(');
                                        }
                                        else if (data[idx] == ')') {
                                                stream.WriteByte((byte)'\\');
                                                stream.WriteByte((byte)')');
                                        }
                                        else {
                                                stream.WriteByte(data[idx]);
                                        }
                                }
                        }
                        stream.WriteByte((byte)')');
                }

                /// <summary>
                /// Only another PdfCosString can match. The text comparison is ordinal, so two
                /// non-null equal texts match even when their bytes differ.
                /// </summary>
                protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch) {
                        PdfCosString cosNumber = objectToMatch as PdfCosString;

                        if (cosNumber == null) {
                                return false;
                        }

                        // Compares the text values; byte-only strings both have a null Value, so
                        // their bytes decide the match.
                        return cosNumber.Value == this.Value && (this.Value != null || BytesMatch(cosNumber.binaryValue, this.binaryValue));
                }

                /// <summary>
                /// Returns true for the same array, for two null arrays, and for two non-null
                /// arrays with the same length and the same bytes in order. One null array and one
                /// non-null array never match.
                /// </summary>
                private static bool BytesMatch(byte[] first, byte[] second) {
                        return first == second || first != null && second != null && first.SequenceEqual(second);
                }

                internal override PdfCosObject AllocateDeployment() {
                        // The copy carries both the text and its own copy of the bytes.
                        PdfCosString copy = new PdfCosString(this.stringValue);
                        copy.binaryValue = this.binaryValue == null ? null : (byte[])this.binaryValue.Clone();
                        return copy;
                }
        }
}
