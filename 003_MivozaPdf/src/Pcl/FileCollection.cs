/*
 * Converts points and rectangles between PDF standard user space and a page-oriented system whose
 * origin is the top-left corner of the page box as displayed, honouring the page rotation, and
 * also reworks page resource dictionaries. The page-based overloads pick the CropBox, or the
 * MediaBox when there is none, and pass its edges and the rotation to coordinate-based overloads.
 * DeleteDrive and AddToolbar are inverse mappings, and DisconnectServer and CheckView apply them
 * to rectangle corners. DetachAspect turns pending font subsetting data into embedded font streams
 * and recurses into form XObjects. GenerateBitmap merges two resource dictionaries, and
 * AllocateDrive resolves a value inherited through /Parent links.
 */
using System;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Pcl
{
    internal class FileCollection
    {
        /// <summary>
        /// Translates PdfPoint from standard format to page coordinates (rotate angle is 0 and CropBox start at 0;0 point).
        /// </summary>
        internal static PdfPoint DeleteDrive(PdfPoint source, PdfPage page)
        {
            PdfStandardRectangle box = page.CropBox;

            // Pages without a CropBox fall back to the MediaBox, so the conversion is relative to
            // whichever box is present.
            if (box == null)
            {
                box = (PdfStandardRectangle)page.MediaBox;
            }

            // Works on a copy so the caller's source point is not changed by the in-place
            // overload.
            PdfPoint point = new PdfPoint(source.x, source.y);
            DeleteDrive(point, box.LLX, box.LLY, box.URX, box.URY, page.Rotation);
            return point;
        }

        /// <summary>
        /// Translates PdfPoint in place from standard format to page coordinates.
        /// </summary>
        internal static void DeleteDrive(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            // Coordinates start at 0, so any rotation not listed below moves the point to (0, 0).
            // That covers anything other than a multiple of 90 from -270 to 270.
            double x = 0;
            double y = 0;

            // Negative angles map the same way as the positive angle they equal modulo 360, e.g.
            // -270 matches 90. Example at rotation 0 with a box from (0,0) to (612,792): (100,700)
            // becomes (100,92), measured from the top-left with y growing downward.
            switch (rotation)
            {
                case -270:
                    x = point.y - lly;
                    y = point.x - llx;
                    break;

                case -180:
                    x = urx - point.x;
                    y = point.y - lly;
                    break;

                case -90:
                    x = ury - point.y;
                    y = urx - point.x;
                    break;

                case 0:
                    x = point.x - llx;
                    y = ury - point.y;
                    break;

                case 90:
                    x = point.y - lly;
                    y = point.x - llx;
                    break;

                case 180:
                    x = urx - point.x;
                    y = point.y - lly;
                    break;

                case 270:
                    x = ury - point.y;
                    y = urx - point.x;
                    break;
            };

            // The result overwrites the passed point, so callers that need the original must pass
            // a copy, as the page overload does.
            point.x = x;
            point.y = y;
        }

        /// <summary>
        /// Translates PdfPoint from page coordinates to standard form.
        /// </summary>
        internal static PdfPoint AddToolbar(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle box = page.CropBox;

            if (box == null)
            {
                box = (PdfStandardRectangle)page.MediaBox;
            }

            double llx = box.LLX;
            double lly = box.LLY;
            double urx = box.URX;
            double ury = box.URY;
            int rotation = page.Rotation;

            PdfPoint result = AddToolbar(point, llx, lly, urx, ury, rotation);
            return result;
        }

        /// <summary>
        /// Translates PdfPoint from page coordinates to standard form.
        /// </summary>
        internal static PdfPoint AddToolbar(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            // Each case inverts the matching case of DeleteDrive, and unlisted rotations give (0,
            // 0). Example at rotation 0 with box (0,0)-(612,792): (100,92) returns to (100,700).
            // At 270 the page X is measured down from ury and the page Y leftward from urx.
            double x = 0;
            double y = 0;

            switch (rotation)
            {
                case -270:
                    x = llx + point.Y;
                    y = lly + point.X;
                    break;

                case -180:
                    x = urx - point.X;
                    y = lly + point.Y;
                    break;

                case -90:
                    x = urx - point.Y;
                    y = ury - point.X;
                    break;

                case 0:
                    x = llx + point.X;
                    y = ury - point.Y;
                    break;

                case 90:
                    x = llx + point.Y;
                    y = lly + point.X;
                    break;

                case 180:
                    x = urx - point.X;
                    y = lly + point.Y;
                    break;

                case 270:
                    x = urx - point.Y;
                    y = ury - point.X;
                    break;
            };

            PdfPoint result = new PdfPoint(x, y);

            return result;
        }

        /// <summary>
        /// Translates PdfRectangle from standard format to page coordinates.
        /// </summary>
        internal static PdfVisualRectangle DisconnectServer(PdfStandardRectangle rectangle, PdfPage page)
        {
            // Both corners are converted separately, and rotation or the y flip can swap which one
            // ends up top-left, hence Min for the origin and Abs for the size. Example at rotation
            // 0 with box (0,0)-(612,792): LL (100,100) and UR (200,300) become (100,692) and
            // (200,492), giving left 100, top 492, width 100 and height 200.
            PdfPoint ll = DeleteDrive(rectangle.LL, page);
            PdfPoint ur = DeleteDrive(rectangle.UR, page);
            double left = Math.Min(ll.X, ur.X);
            double top = Math.Min(ll.Y, ur.Y);
            double width = Math.Abs(ur.X - ll.X);
            double height = Math.Abs(ur.Y - ll.Y);

            PdfVisualRectangle result = new PdfVisualRectangle(left, top, width, height);

            return result;
        }

        /// <summary>
        /// Translates PdfRectangle from page coordinates to standard form.
        /// </summary>
        internal static PdfStandardRectangle CheckView(PdfVisualRectangle rectangle, PdfPage page)
        {
            // Only the top-left and bottom-right corners are mapped back, and they reach the
            // PdfStandardRectangle constructor as converted, without the Min/Abs normalisation
            // DisconnectServer applies. At rotation 0 the top-left corner maps to the point with
            // the larger y.
            PdfPoint topLeft = AddToolbar(new PdfPoint(rectangle.Left, rectangle.Top), page);
            PdfPoint bottomRight = AddToolbar(new PdfPoint(rectangle.Left + rectangle.Width, rectangle.Top + rectangle.Height), page);

            PdfStandardRectangle result = new PdfStandardRectangle(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);

            return result;
        }

        /// <summary>
        /// Subsets embedded font. Font subsetting does not involve any glyph scaling or outline modifications.
        /// </summary>
        internal static void DetachAspect(PdfCosDictionary pageResources)
        {
            // The /SubsetInProgress marker stays on this dictionary while it is processed. A form
            // XObject whose resources lead back to a dictionary already being processed returns
            // here instead of recursing without end.
            if (pageResources["/SubsetInProgress"] != null) 
            {
                return;
            }

            pageResources["/SubsetInProgress"] = new PdfCosBoolean(true);
            PdfCosDictionary fonts = pageResources[PdfNames.Font] as PdfCosDictionary;

            if (fonts != null)
            {
                foreach (string fontName in fonts.Keys)
                {
                    Mivoza.Pdf.Core.Cos.PdfCosName resName = Core.PdfNames.GetMatchingName(fontName);
                    PdfCosDictionary currentFont = fonts[resName] as PdfCosDictionary;

                    if (currentFont != null)
                    {
                        // Only fonts with a FormDesigner stored under IconEditor.keywordsCount are
                        // processed; its server supplies the font data, and every other font is
                        // left as it is.
                        FormDesigner subsetFont = currentFont[IconEditor.keywordsCount] as FormDesigner;
                        if (subsetFont != null)
                        {
                            EditorSerializer subsetServer = subsetFont.AllocateServer as EditorSerializer;
                            string fontId = currentFont.EditComponent("/Encoding", "");
                            // For /Identity-H encoded fonts, /ToUnicode is replaced with the
                            // result of the server's PrintVector.
                            if (fontId == "/Identity-H")
                            {
                                currentFont["/ToUnicode"] = subsetServer.PrintVector();
                            }
                            // DisposeDatabase supplies the bytes later written as /FontFile2, and
                            // TestSymbol decides whether the base name is rewritten.
                            // ReplaceActivity may be null, in which case no CIDSet is written.
                            PdfBlockStream subsetHex = subsetServer.DisposeDatabase();
                            bool standardFont = subsetServer.TestSymbol;
                            PdfBlockStream cidSet = subsetServer.ReplaceActivity;
                            string basefont = currentFont.EditComponent("/BaseFont", "");

                            // When the flag is false and the name contains '+', the first eight
                            // characters are dropped and '/' is put back, e.g. '/ABCDEF+Arial'
                            // becomes '/Arial'. The resulting name is also written to the
                            // descriptor's /FontName below.
                            if (!standardFont && basefont.IndexOf("+") != -1)
                            {
                                basefont = "/" + basefont.Substring(8);
                                currentFont[PdfNames.BaseFont] = new PdfCosName(basefont);
                            }

                            PdfCosDictionary fontdescriptor = currentFont[PdfNames.FontDescriptor] as PdfCosDictionary;

                            // Type 0 fonts keep their descriptor on the first descendant font
                            // rather than on the font itself, so that font is searched when the
                            // font has no descriptor.
                            if (fontdescriptor == null)
                            {
                                PdfCosArray descendants = currentFont[PdfNames.DescendantFonts] as PdfCosArray;
                                if (descendants != null)
                                {
                                    PdfCosDictionary descendantFont = descendants[0] as PdfCosDictionary;
                                    if (descendantFont != null)
                                    {
                                        fontdescriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
                                    }
                                }
                            }

                            if (fontdescriptor != null)
                            {
                                fontdescriptor[PdfNames.FontName] = new PdfCosName(basefont);
                                // The stream data comes from SymbolInvoker.CopyMenuItem and is
                                // marked FlateDecode. /Length1 is taken from subsetHex itself, the
                                // data handed to that call, and /FontFile2 replaces any earlier
                                // font file entry.
                                PdfCosStream cosSubsetHex = new PdfCosStream();
                                cosSubsetHex.InternalStream = SymbolInvoker.CopyMenuItem(subsetHex);
                                cosSubsetHex[PdfNames.Filter] = PdfNames.FlateDecode;
                                cosSubsetHex[PdfNames.Length1] = new PdfCosNumber(subsetHex.Length);
                                fontdescriptor[PdfNames.FontFile2] = cosSubsetHex;

                                // A CIDSet is written only when the server supplied one, with the
                                // same FlateDecode treatment.
                                if (cidSet != null)
                                {
                                    PdfCosStream cosCidSet = new PdfCosStream();
                                    cosCidSet.InternalStream = SymbolInvoker.CopyMenuItem(cidSet);
                                    cosCidSet[PdfNames.Filter] = PdfNames.FlateDecode;
                                    fontdescriptor[PdfNames.CIDSet] = cosCidSet;
                                }
                            }
                            // Clearing the entry marks the font as done, so a later call on the
                            // same resources skips it.
                            currentFont[IconEditor.keywordsCount] = null;
                        }
                    }
                }
            }

            PdfCosDictionary xobjects = pageResources[PdfNames.XObject] as PdfCosDictionary;

            if (xobjects != null)
            {
                string[] xobjs = xobjects.Keys;
                Mivoza.Pdf.Core.Cos.PdfCosName resName = null;

                for (int i = 0; i < xobjs.Length; ++i)
                {
                    resName = Core.PdfNames.GetMatchingName(xobjs[i]);
                    PdfCosDictionary currentXObj = xobjects[resName] as PdfCosDictionary;

                    if (currentXObj != null)
                    {
                        string subtype = currentXObj.EditComponent("/Subtype", "");

                        // Form XObjects carry their own /Resources, so their fonts are handled by
                        // recursion; images and other subtypes are skipped.
                        if (subtype == "/Form")
                        {
                            PdfCosDictionary resources = currentXObj[PdfNames.Resources] as PdfCosDictionary;
                            if (resources != null)
                            {
                                DetachAspect(resources);
                            }
                        }
                    }
                }
            }

            // The marker is removed only after all fonts and nested forms are done, so a later
            // top-level call can process the same dictionary again.
            pageResources.ReduceDirectory("/SubsetInProgress");
            pageResources.OrderDisk = false;
        }

        /// <summary>
        /// Builds a new resource dictionary from the seven listed categories of both inputs,
        /// primary first and then secondary. A name present in both ends up with the secondary's
        /// value, e.g. /F1 in both /Font dictionaries gives the secondary's /F1. Either input may
        /// be null. /ProcSet is always set to the four names below, whatever /ProcSet the inputs
        /// have.
        /// </summary>
        internal static PdfCosDictionary GenerateBitmap(PdfCosDictionary primaryResources, PdfCosDictionary secondaryResources)
        {
            PdfCosDictionary result = new PdfCosDictionary();

            MergeResourceCategory("/Font", result, primaryResources);
            MergeResourceCategory("/XObject", result, primaryResources);
            MergeResourceCategory("/ExtGState", result, primaryResources);
            MergeResourceCategory("/Shading", result, primaryResources);
            MergeResourceCategory("/Pattern", result, primaryResources);
            MergeResourceCategory("/Properties", result, primaryResources);
            MergeResourceCategory("/ColorSpace", result, primaryResources);

            MergeResourceCategory("/Font", result, secondaryResources);
            MergeResourceCategory("/XObject", result, secondaryResources);
            MergeResourceCategory("/ExtGState", result, secondaryResources);
            MergeResourceCategory("/Shading", result, secondaryResources);
            MergeResourceCategory("/Pattern", result, secondaryResources);
            MergeResourceCategory("/Properties", result, secondaryResources);
            MergeResourceCategory("/ColorSpace", result, secondaryResources);

            PdfCosArray procarray = new PdfCosArray();
            procarray.Add(new Core.Cos.PdfCosName("/Pdf"));
            procarray.Add(new Core.Cos.PdfCosName("/Text"));
            procarray.Add(new Core.Cos.PdfCosName("/ImageB"));
            procarray.Add(new Core.Cos.PdfCosName("/ImageC"));

            result["/ProcSet"] = procarray;

            return result;
        }

        /// <summary>
        /// Adds every entry of source's category dictionary to the matching dictionary in target,
        /// creating that dictionary on first use and overwriting entries of the same name. Nothing
        /// happens when source is null or lacks the category. A category value that is not a
        /// dictionary still creates an empty dictionary in target but adds nothing.
        /// </summary>
        private static void MergeResourceCategory(string category, PdfCosDictionary target, PdfCosDictionary source)
        {
            if (source == null || source[category] == null)
            {
                return;
            }

            Core.Cos.PdfCosName resName = Core.PdfNames.GetMatchingName(category);
            PdfCosDictionary dest = target[resName] as PdfCosDictionary;

            if (dest == null)
            {
                dest = new PdfCosDictionary();
                target[category] = dest;
            }

            source = source[resName] as PdfCosDictionary;

            if (source != null)
            {
                string[] keys = source.Keys;

                foreach (string fontname in keys)
                {
                    dest[fontname] = source[fontname];
                }
            }
        }

        /// <summary>
        /// Returns node's own value for key if present, otherwise the value from the nearest
        /// ancestor along /Parent that has it, or null when none does. The walk also ends with null
        /// when a node's /Parent is the node itself.
        /// </summary>
        internal static PdfCosObject AllocateDrive(PdfCosDictionary node, Core.Cos.PdfCosName key)
        {
            PdfCosDictionary anscestor = null;
            PdfCosObject resource = node[key];

            if (resource == null)
            {
                anscestor = node[PdfNames.Parent] as PdfCosDictionary;

                PdfCosDictionary currentParent;

                while (anscestor != null)
                {
                    resource = anscestor[key];

                    if (resource != null)
                    {
                        break;
                    }

                    currentParent = anscestor[PdfNames.Parent] as PdfCosDictionary;

                    if (currentParent == anscestor)
                    {
                        resource = null;
                        break;
                    }

                    anscestor = currentParent;
                }
            }

            return resource;
        }
    }
}
