/*
 * Walks a PDF content stream and collects a PdfVisualImage for each image it draws, whether an
 * image XObject or an inline image. HandleOperator keeps a stack of graphics states through save,
 * restore and matrix operators, so that each image's unit square can be mapped through the current
 * matrix to its corners. A form XObject is parsed by a child ReferenceTree that starts from the
 * current state and links back through _parentTree, and the child's visuals are appended to this
 * tree's list. RegisterConnection chooses between decoding image data and only describing the
 * image from its dictionary.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Reference tree for visual elements
    /// </summary>
    internal class ReferenceTree : PdfContentParser
    {
        internal ReferenceTree()
        {
            _visuals = new List<PdfVisualImage>();
        }

        /// <summary>
        /// Passes the given state to the base parser; the form branch uses this so a nested parse
        /// starts from the state in effect where the form was drawn.
        /// </summary>
        internal ReferenceTree(PdfGraphicsState currentUserData)
            : base(currentUserData)
        {
            _visuals = new List<PdfVisualImage>();
        }

        /// <summary>
        /// Gets or sets whether to decode visual data streams.
        /// </summary>
        internal bool RegisterConnection
        {
            get { return _shouldDecode; }
            set { _shouldDecode = value; }
        }

        /// <summary>
        /// Gets found visuals.
        /// </summary>
        internal List<PdfVisualImage> ViewFile
        {
            // Returns the live list, not a copy, so it also holds the visuals that child trees
            // added.
            get { return _visuals; }
        }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // Pushes a new state built from the current top, so later matrix changes apply to
                // the new state and the matching restore pops them off.
                var containerItem = graphicsState.Peek();
                graphicsState.Push(new PdfGraphicsState(containerItem));
                return;
            }

            if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                graphicsState.Pop();
                return;
            }

            if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                // The six matrix values are read from doubleOperands indexes 1 through 6.
                var cm = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
                var state = graphicsState.Peek();
                // Multiply changes the top state in place, so the new matrix lasts until the
                // matching restore.
                state.CTM.Multiply(cm);
                return;
            }

            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                var xobjectName = objectOperands[0] as PdfCosName;
                // An XObject name that is not found in the current context's resources is ignored.
                var xobjectStream = FindXObjectInResources(context as PdfCosDictionary, xobjectName);
                if (xobjectStream != null)
                {
                    var state = graphicsState.Peek();
                    string subtemplateName = xobjectStream.EditComponent("/Subtype", string.Empty);
                    if (subtemplateName == "/Image")
                    {
                        PdfVisualImage visual = null;

                        // When decoding, the decoder builds the visual; otherwise only the bits,
                        // color space and mask flag are read, and the unread stream is kept on the
                        // visual.
                        if (_shouldDecode)
                        {
                            visual = PdfImageDecoder.Decode(xobjectStream, false, true, null);
                        }
                        else
                        {
                            visual = new PdfVisualImage();
                            visual.BitsPerComponent = xobjectStream.RegisterMemory(PdfNames.BitsPerComponent, 0);

                            PdfCosObject cos_color_space = xobjectStream[PdfNames.ColorSpace];
                            if (cos_color_space != null)
                            {
                                visual.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(cos_color_space);
                            }
                            visual.IsImageMask = xobjectStream.GetKeyValueAsBool(PdfNames.ImageMask, false);

                            visual.BatchBuildView = xobjectStream;
                        }

                        // The resource name serves as the ID; inline images get null instead.
                        visual.ImageID = xobjectName.Value;

                        // Images are drawn into the unit square, which the CTM maps onto the page.
                        // For example, a CTM of [200 0 0 100 50 50] maps (1,1) to (250,150).
                        var image_corners = new PdfPoint[] { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };

                        state.CTM.TransformPoints(image_corners);
                        visual.ImageCorners = image_corners;

                        visual.Width = xobjectStream.RegisterMemory("/Width", 0);
                        visual.Height = xobjectStream.RegisterMemory("/Height", 0);

                        // Pixels per 72 display units. For example, 600 pixels over a DisplayWidth
                        // of 200 gives 600*72/200 = 216. A zero display size leaves the DPI unset.
                        if (visual.DisplayWidth != 0)
                        {
                            visual.DpiX = visual.Width * 72 / visual.DisplayWidth;
                        }

                        if (visual.DisplayHeight != 0)
                        {
                            visual.DpiY = visual.Height * 72 / visual.DisplayHeight;
                        }

                        _visuals.Add(visual);

                        return;
                    }

                    if (subtemplateName == "/Form")
                    {
                        // A form that is already on this tree's parent chain is skipped, so a form
                        // that draws itself directly or indirectly cannot recurse without end.
                        if (IsFormBeingParsed(xobjectStream))
                        {
                            return;
                        }

                        var cm_array = xobjectStream[PdfNames.Matrix] as PdfCosArray;
                        if (cm_array != null)
                        {
                            var cm = new PdfMatrix(cm_array.LoadConfig());

                            // The form's /Matrix is applied to a copy, so the caller's top state
                            // is left unchanged.
                            state = new PdfGraphicsState(state);

                            state.CTM.Multiply(cm);
                        }

                        var newtree = new ReferenceTree(state);
                        newtree._parentTree = this;
                        newtree._formStream = xobjectStream;

                        // /Parent points at the current context only while the child parses, and
                        // it is cleared again afterwards.
                        xobjectStream[PdfNames.Parent] = context as PdfCosDictionary;

                        newtree.Context = xobjectStream;
                        // The child inherits the decode setting.
                        newtree.RegisterConnection = _shouldDecode;
                        newtree.ParseContent(xobjectStream.DecodedStream, false, true);

                        xobjectStream[PdfNames.Parent] = null;

                        // The child's visuals are appended in drawing order after those this tree
                        // has already found.
                        for (int i = 0; i < newtree.ViewFile.Count; i++)
                        {
                            _visuals.Add(newtree.ViewFile[i]);
                        }
                        return;
                    }
                }

                return;
            }

            if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // Builds the inline image's dictionary from the operands gathered before the image
                // data.
                var dictionary = currentUserData.CopyMenuItem(workBuffer, 0L, 0);
                var visual = new PdfVisualImage();

                visual.ImageID = null;

                var image_corners = new PdfPoint[] { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };
                var state = graphicsState.Peek();

                state.CTM.TransformPoints(image_corners);

                visual.ImageCorners = image_corners;

                visual.Width = dictionary.RegisterMemory("/Width", 0);

                // Inline image dictionaries may use the abbreviated keys /W and /H. The full key
                // is tried first, and the short key is used when the result is 0.
                if (visual.Width == 0)
                {
                    visual.Width = dictionary.RegisterMemory("/W", 0);
                }

                visual.Height = dictionary.RegisterMemory("/Height", 0);

                if (visual.Height == 0)
                {
                    visual.Height = dictionary.RegisterMemory("/H", 0);
                }

                if (visual.DisplayWidth != 0)
                {
                    visual.DpiX = visual.Width * 72 / visual.DisplayWidth;
                }

                if (visual.DisplayHeight != 0)
                {
                    visual.DpiY = visual.Height * 72 / visual.DisplayHeight;
                }

                // Consumes the single whitespace byte after the ID operator; if that byte is CR
                // followed by LF, the LF is consumed too, so the image data starts at the next
                // byte.
                if (currentUserData.CheckView.ReadByte() == 0x0d && currentUserData.CheckView.Peek() == 0x0a)
                {
                    currentUserData.CheckView.ReadByte();
                }

                // If HandleInlineImage returns null, the color space and bits per component are
                // read from the dictionary instead, falling back to the abbreviated /CS and /BPC
                // keys.
                PdfVisualImage inline_image = HandleInlineImage(new PdfContentStreamContainer(context as PdfCosDictionaryContainer), dictionary, _shouldDecode);
                if (inline_image != null)
                {
                    visual.ImageStream = inline_image.ImageStream;
                    visual.ColorSpace = inline_image.ColorSpace;
                    visual.BitsPerComponent = inline_image.BitsPerComponent;
                }
                else
                {
                    PdfCosObject cos_color_space = dictionary[PdfNames.ColorSpace];
                    if (cos_color_space == null)
                    {
                        cos_color_space = dictionary["/CS"];
                    }

                    if (cos_color_space != null)
                    {
                        visual.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(cos_color_space);
                    }
                    visual.BitsPerComponent = dictionary.RegisterMemory(PdfNames.BitsPerComponent, 0);
                    if (visual.BitsPerComponent == 0)
                    {
                        visual.BitsPerComponent = dictionary.RegisterMemory("/BPC", 0);
                    }
                }

                _visuals.Add(visual);
            }
        }

        /// <summary>
        /// Checks whether the given form is already being parsed by this tree or one of its parents.
        /// </summary>
        private bool IsFormBeingParsed(object form)
        {
            // Checks this tree first and then each ancestor, comparing by reference identity
            // rather than by content.
            for (var tree = this; tree != null; tree = tree._parentTree)
            {
                if (ReferenceEquals(tree._formStream, form))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tree that parses the form containing this one.
        /// </summary>
        private ReferenceTree _parentTree;

        /// <summary>
        /// Form stream parsed by this tree.
        /// </summary>
        private object _formStream;

        /// <summary>
        /// Whether to decode visual data streams.
        /// </summary>
        private bool _shouldDecode;

        /// <summary>
        /// Container to keep visual objects.
        /// </summary>
        private List<PdfVisualImage> _visuals;
    }
}
