/*
 * Scans a content stream for use of the DeviceRGB, DeviceCMYK and DeviceGray colour spaces and
 * reports each one as a flag. HandleOperator receives the parsed operators. Colour-space and
 * colour-setting operators raise flags. Form XObjects are parsed by a nested instance whose flags
 * are OR-ed into this one. Inline image data is read past without changing anything. Flags only
 * ever go from false to true, so the three getters hold the final answer once ParseContent has
 * finished.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.Pcl
{
    #region ActionDictionary
    // Parses the content stream of a page and checks for the Device colorspaces
    internal class ActionDictionary : PdfContentParser
    {
        /// <summary>
        /// Sticky flag: set by an RGB colour operator or a /DeviceRGB colour-space name and never
        /// cleared.
        /// </summary>
        private bool usesDeviceRgb;
        private bool usesDeviceCmyk;
        private bool usesDeviceGray;

        internal ActionDictionary()
        {
        }

        /// <summary>
        /// True once DeviceRGB was seen in this stream or in any form it draws; a parent instance
        /// reads it when merging results.
        /// </summary>
        internal bool CheckLine
        {
            get { return usesDeviceRgb; }
        }

        /// <summary>
        /// Reports the DeviceCMYK flag, merged by parent instances in the same way.
        /// </summary>
        internal bool ProcessStream
        {
            get { return usesDeviceCmyk; }
        }

        /// <summary>
        /// Reports the DeviceGray flag, merged by parent instances in the same way.
        /// </summary>
        internal bool ClearDirectory
        {
            get { return usesDeviceGray; }
        }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                PdfCosName n = objectOperands[0] as PdfCosName;
                // The name is looked up in the resources of the current context; a missing entry
                // gives null, and the operator is then ignored.
                PdfCosStream xobject = FindXObjectInResources(context as PdfCosDictionary, n);

                if (xobject != null)
                {
                    // Only forms carry content to parse, so image XObjects and entries without
                    // /Subtype (the default never equals /Form) are skipped.
                    string subtype = xobject.EditComponent("/Subtype", "");
                    if (subtype == "/Form")
                    {
                        // for XObject forms parse content stream
                        // Call this function recursively to check for colorspace and color operators
                        ActionDictionary cs = new ActionDictionary();

                        // Set the parent attribute to "fake" prot page
                        // this is used to find resource dict for r-obj even if differs from the parent resource dict
                        xobject[PdfNames.Parent] = context as PdfCosDictionary;

                        // Set the context
                        cs.Context = xobject;

                        // Parse the formular content
                        cs.ParseContent(xobject.DecodedStream, false, true);

                        // reset the parent attribute after parsing
                        xobject[PdfNames.Parent] = null;

                        // OR-merging means a colour space used anywhere in a nested form counts
                        // for the page that draws it.
                        usesDeviceRgb = usesDeviceRgb || cs.CheckLine;
                        usesDeviceCmyk = usesDeviceCmyk || cs.ProcessStream;
                        usesDeviceGray = usesDeviceGray || cs.ClearDirectory;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                currentUserData.CopyMenuItem(workBuffer, 0, 0);

                int current = currentUserData.CheckView.ReadByte();

                // A CR LF pair after the image start is consumed as one line break; current then
                // holds the LF, which becomes previous for the first data byte.
                if (current == '\r' && currentUserData.CheckView.Peek() == '\n')
                {
                    current = currentUserData.CheckView.ReadByte();
                }

                int previous = 0;

                // Reads byte by byte until end of stream (-1) or an accepted EI marker, consuming
                // the inline image data.
                while (current != -1)
                {
                    if (current == 'E')
                    {
                        current = currentUserData.CheckView.ReadByte();

                        if (current == 'I' && AspectContext.DisconnectServer(currentUserData.CheckView.Peek()))
                        {
                            // The byte before E must also pass that test or be '>', as in "...>EI
                            // " followed by a space. If it is '~', the method returns at once,
                            // which has the same effect. Any other byte lets the scan go on.
                            if (AspectContext.DisconnectServer(previous) || previous == '>')
                            {
                                break;
                            }
                            else if (previous == '~')
                            {
                                return;
                            }
                        }
                    }

                    // After a failed EI check, previous becomes the byte that followed E, not E
                    // itself.
                    previous = current;
                    current = currentUserData.CheckView.ReadByte();
                }

                // No flag changes for inline images.
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                // Only the three literal device names count; a name that refers to a colour-space
                // resource sets no flag.
                PdfCosName colorspace = objectOperands[0] as PdfCosName;

                usesDeviceRgb = usesDeviceRgb || colorspace.Value == "/DeviceRGB";
                usesDeviceCmyk = usesDeviceCmyk || colorspace.Value == "/DeviceCMYK";
                usesDeviceGray = usesDeviceGray || colorspace.Value == "/DeviceGray";
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                // Same test as the stroke case, applied to the fill colour space.
                PdfCosName colorspace = objectOperands[0] as PdfCosName;

                usesDeviceRgb = usesDeviceRgb || colorspace.Value == "/DeviceRGB";
                usesDeviceCmyk = usesDeviceCmyk || colorspace.Value == "/DeviceCMYK";
                usesDeviceGray = usesDeviceGray || colorspace.Value == "/DeviceGray";
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke || op == PdfContentStreamOperatorType.SetRgbFill)
            {
                // These operators imply their colour space, so the flag is set whatever the
                // operands are.
                usesDeviceRgb = true;
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke || op == PdfContentStreamOperatorType.SetCmykFill)
            {
                usesDeviceCmyk = true;
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke || op == PdfContentStreamOperatorType.SetGrayFill)
            {
                usesDeviceGray = true;
            }
        }
    }
    #endregion
}
