/*
 * Walks a page content stream, through the base content parser, in one of two modes chosen by
 * SortOutline. In the default mode it gathers the /Contents text of every marked-content section
 * whose properties have /Subtype /BatesN, recursing into form XObjects and skipping over inline
 * image data. In the other mode it copies the bytes of each operator into the OpenBookmark stream,
 * except for whole /BatesN sections, which are dropped with everything nested inside them. The
 * depth counter and start position carry state between operator calls, so one instance should
 * parse one stream.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.Pcl
{
    internal class ProjectEditor : PdfContentParser
    {
        private bool removeBatesNumbers;
        private byte[] copyBuffer;
        private PdfBlockStream outputStream;
        /// <summary>
        /// Counts open marked-content levels inside a /BatesN section; 0 means operators are
        /// outside any such section.
        /// </summary>
        private int batesDepth;
        /// <summary>
        /// Holds the offset where the current /BatesN section began, or -1 when none is open.
        /// </summary>
        private long batesStartPosition;
        private List<string> batesNumbers;

        internal ProjectEditor()
        {
            batesNumbers = new List<string>();
            outputStream = new PdfBlockStream();
            // A 16 KB buffer reused to copy operator bytes in chunks.
            copyBuffer = new byte[0x4000];
            batesDepth = 0;
            batesStartPosition = -1;
        }

        internal bool SortOutline
        {
            get
            {
                return removeBatesNumbers;
            }
            set
            {
                removeBatesNumbers = value;
            }
        }

        internal PdfBlockStream OpenBookmark
        {
            get
            {
                return outputStream;
            }
            set
            {
                outputStream = value;
            }
        }

        internal List<string> EnableNode
        {
            get
            {
                return batesNumbers;
            }
        }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands,
        List<PdfCosObject> objectOperands)
        {
            if (removeBatesNumbers)
            {
                EnableComponent(op, doubleOperands, objectOperands);
            }
            else
            {
                ExitRegistry(op, doubleOperands, objectOperands);
            }
        }

        internal void ExitRegistry(PdfContentStreamOperatorType op, double[] doubleOperands,
        List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                PdfCosName xObjectName = objectOperands[0] as PdfCosName;

                PdfCosStream xObject = FindXObjectInResources(context as PdfCosDictionary, xObjectName);

                if (xObject != null)
                {
                    string subtype = xObject.EditComponent("/Subtype", "");

                    if (subtype == "/Form")
                    {
                        // A form's content is parsed by a new instance, so its depth and number
                        // list stay separate and its numbers are merged afterwards.
                        ProjectEditor formParser = new ProjectEditor();
                        // The form gets /Parent set to the current context only for the nested
                        // parse, and the entry is removed again afterwards.
                        xObject[PdfNames.Parent] = context as PdfCosDictionary;

                        formParser.Context = xObject;
                        formParser.SortOutline = this.removeBatesNumbers;
                        formParser.ParseContent(xObject.DecodedStream, false, true);
                        xObject[PdfNames.Parent] = null;

                        // The form's numbers are appended in the order found, after any numbers
                        // already gathered.
                        for (int index = 0; index < formParser.EnableNode.Count; index++)
                        {
                            batesNumbers.Add(formParser.EnableNode[index]);
                        }

                        return;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // Inline image data is not operator syntax, so the raw bytes are skipped here
                // until the end marker.
                this.currentUserData.CopyMenuItem(workBuffer, 0, 0);

                int current = this.currentUserData.CheckView.ReadByte();
                // A CR directly followed by LF after the image data start is consumed as one line
                // break.
                if (current == 13 && this.currentUserData.CheckView.Peek() == 10)
                {
                    current = this.currentUserData.CheckView.ReadByte();
                }

                int previous = 0;

                while (current != -1)
                {
                    // Bytes 69 and 73 are ASCII 'E' and 'I'. The scan stops on EI only when the
                    // next byte passes DisconnectServer and the byte before E passes it too, or is
                    // '>' or '~'. Data bytes that happen to spell EI are therefore not taken as
                    // the end.
                    if (current == 69)
                    {
                        current = this.currentUserData.CheckView.ReadByte();

                        if (current == 73 && AspectContext.DisconnectServer(this.currentUserData.CheckView.Peek()))
                        {
                            if (AspectContext.DisconnectServer(previous) || previous == 62)
                            {
                                break;
                            }
                            else if (previous == 126)
                            {
                                break;
                            }
                        }
                    }

                    previous = current;
                    current = this.currentUserData.CheckView.ReadByte();
                }

                return;
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                // The property list is the second operand; a marked section without one is
                // ignored.
                if (objectOperands.Count > 1)
                {
                    PdfCosDictionary properties = objectOperands[1] as PdfCosDictionary;

                    if (properties != null)
                    {
                        string subtype = properties.EditComponent("/Subtype", "");

                        if (subtype == "/BatesN")
                        {
                            string contents = properties.EditComponent("/Contents", "");

                            // Sections with an empty or missing /Contents add nothing to the list.
                            if (contents != "")
                            {
                                batesNumbers.Add(contents);
                            }
                        }
                    }
                }
            }
        }

        internal void EnableComponent(PdfContentStreamOperatorType op, double[] doubleOperands,
        List<PdfCosObject> objectOperands)
        {
            // This is the byte length of the current operator with its operands, and is used to
            // copy it through unchanged.
            long remaining = operatorEndIndex - operatorStartIndex;

            if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                // Inside a /BatesN section, every nested BDC deepens the level, whatever its
                // subtype.
                if (batesDepth > 0)
                {
                    batesDepth++;
                }
                else if (objectOperands.Count > 1)
                {
                    PdfCosDictionary properties = objectOperands[1] as PdfCosDictionary;

                    if (properties != null)
                    {
                        string subtype = properties.EditComponent("/Subtype", "");

                        if (subtype == "/BatesN")
                        {
                            batesDepth++;
                            // The start offset is recorded so the closing EMC of this section can
                            // be recognised and dropped too.
                            batesStartPosition = operatorStartIndex;
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
            {
                if (batesDepth > 0)
                {
                    batesDepth++;
                }
            }
            else if (op == PdfContentStreamOperatorType.EndMarkedContent)
            {
                // EMC outside any section leaves the depth at 0, so it is copied like any other
                // operator.
                if (batesDepth > 0)
                {
                    batesDepth--;
                }
            }

            if (batesDepth == 0)
            {
                // Everything at depth 0 is copied, except the EMC that has just closed a /BatesN
                // section. For example, in BDC(/BatesN) … BMC … EMC EMC, every operator from the
                // BDC to the last EMC is left out of the output.
                if (op != PdfContentStreamOperatorType.EndMarkedContent
                || (op == PdfContentStreamOperatorType.EndMarkedContent && batesStartPosition < 0))
                {
                    base.HandleOperator(op, doubleOperands, objectOperands);

                    // The parser has already read past the operator, so the input is moved back to
                    // its first byte before copying.
                    this.currentUserData.CheckView.Position = operatorStartIndex;

                    while (remaining > 0)
                    {
                        int count = (int)(Math.Min(remaining, copyBuffer.Length));
                        count = this.currentUserData.CheckView.Read(copyBuffer, 0, count);
                        outputStream.Write(copyBuffer, 0, count);
                        remaining -= count;
                    }
                }

                // Closing the section clears the marker, so a later unrelated EMC at depth 0 is
                // copied again.
                if (op == PdfContentStreamOperatorType.EndMarkedContent && batesStartPosition >= 0)
                {
                    batesStartPosition = -1;
                }
            }
        }
    }
}
