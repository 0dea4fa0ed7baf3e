/*
 * Turns an SVG document read from a stream into the content of a PDF form XObject. The constructor
 * loads the XML and rejects it unless the root is svg. RenderSvgDrawing then sizes the form from
 * the root's width, height and viewBox and walks the element tree depth first through DrawNode.
 * For each element DrawNode calls a Begin method (graphics state, transform, clip), an Enter
 * method (the drawing itself, and for a nested svg the size handed to children), recurses into the
 * children, then calls the matching Delete method, so state saved on the way in is restored on the
 * way out. Path data from path elements and from clipPath children goes through the same
 * ResolveDevice and BuildDomain parser. Text spans share the four default fonts, whose size and
 * decoration are changed per span and reset afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Xml;

namespace Mivoza.Pdf.Graphics.Svg
{
    /// <summary>
    /// Represents a scalable vector graphic (SVG) drawing element.
    /// <para>Please refer to the <br/><a href="http://www.w3.org/TR/SVG11/" target="_blank">SVG specification</a><br/> for more details.</para>
    /// </summary>
    public class PdfSvgDrawing : PdfFormXObject
    {
        /// <summary>
        /// Parsed SVG tree; Initialize loads it and refuses it unless the root's local name is svg.
        /// </summary>
        private XmlDocument xmlDocument;
        /// <summary>
        /// Supplies, through GetName, the attribute-name objects that the attribute lookups below
        /// are keyed by.
        /// </summary>
        private XmlNameCache nameCache;
        /// <summary>
        /// Set when RenderSvgDrawing starts, so rendering happens at most once; NestedDrawing
        /// exposes the same flag.
        /// </summary>
        private bool isRendered;
        /// <summary>
        /// Element nodes for which LoadChildNode saved a graphics state; UnloadChildNode restores
        /// only for nodes found here and then removes them. Only the keys are checked, the bool
        /// value is never read.
        /// </summary>
        private Dictionary<XmlNode, bool> clipHandler;
        /// <summary>
        /// Passed to PathInfo.DisconnectServer together with each image's xlink:href; the
        /// constructor sets it to null and nothing in this class changes it afterwards.
        /// </summary>
        private string workingDirectoryPath;

        /// <summary>
        /// Fallback fonts for text spans, picked by font-weight and font-style; Initialize sets
        /// them to 10-point standard Helvetica faces and the public properties can replace them
        /// before rendering.
        /// </summary>
        private PdfFont mDefaultRegularFont;
        private PdfFont mDefaultBoldFont;
        private PdfFont mDefaultItalicFont;
        private PdfFont mDefaultBoldItalicFont;

        /// <summary>
        /// The form starts at 1 by 1; RenderNode writes the real BBox once the root size is known.
        /// An ArgumentException from Initialize leaves the object unusable.
        /// </summary>
        public PdfSvgDrawing(Stream stream)
            : base(1d, 1d)
        {
            Initialize(stream);
            this.workingDirectoryPath = null;
        }

        internal bool NestedDrawing
        {
            get
            {
                // Becomes true on the first RenderSvgDrawing call and never goes back to false.
                return this.isRendered;
            }
        }

        /// <summary>
        /// Creates the default fonts, reads the whole stream into the XML document, and sets up the
        /// name cache and clip table; the root check runs only after the full document has been
        /// loaded.
        /// </summary>
        private void Initialize(Stream stream)
        {
            this.mDefaultRegularFont = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10d);
            this.mDefaultBoldFont = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10d);
            this.mDefaultItalicFont = new PdfStandardFont(PdfStandardFontFace.HelveticaItalic, 10);
            this.mDefaultBoldItalicFont = new PdfStandardFont(PdfStandardFontFace.HelveticaBoldItalic, 10d);

            this.isRendered = false;
            this.xmlDocument = new XmlDocument();
            // The stream is not kept, so it is not needed after construction.
            this.xmlDocument.Load(stream);
            this.nameCache = new XmlNameCache();
            this.clipHandler = new Dictionary<XmlNode, bool>();
            // The test uses the local part of the root's name, so a prefixed svg root also passes.
            if (this.xmlDocument.Root == null || this.xmlDocument.Root.Name.LocalName != "svg")
            {
                throw new ArgumentException("<svg> root node is missing.");
            }
        }

        /// <summary>
        /// Gets or sets regular font that would be used if specified font for text element is missing.
        /// </summary>
        public PdfFont DefaultRegularFont
        {
            get
            {
                return this.mDefaultRegularFont;
            }
            // Read by RenderTextSpan during rendering; while a span is drawn its Size, Underline
            // and Strikethrough are changed and then set back, with Underline and Strikethrough
            // left false.
            set
            {
                this.mDefaultRegularFont = value;
            }
        }

        /// <summary>
        /// Gets or sets bold font that would be used instead of regular font for text element if
        /// specified font weight (bold or bolder) is set and specified font is missing.
        /// </summary>
        public PdfFont DefaultBoldFont
        {
            get
            {
                return this.mDefaultBoldFont;
            }
            // Used when font-weight is bold, bolder or 600 to 900 and font-style is neither italic
            // nor oblique.
            set
            {
                this.mDefaultBoldFont = value;
            }
        }

        /// <summary>
        /// Gets or sets italic font that would be used instead of regular font for text element if
        /// specified font style (italic or oblique) is set and specified font is missing.
        /// </summary>
        public PdfFont DefaultItalicFont
        {
            get
            {
                return this.mDefaultItalicFont;
            }
            // Used when font-style is italic or oblique and the weight does not count as bold.
            set
            {
                this.mDefaultItalicFont = value;
            }
        }

        /// <summary>
        /// Gets or sets bold italic font that would be used instead of regular font for text element if
        /// specified font weight (bold or bolder) and specified font style (italic or oblique) are set and specified font is missing.
        /// </summary>
        public PdfFont DefaultBoldItalicFont
        {
            get
            {
                return this.mDefaultBoldItalicFont;
            }
            // Used when both the bold and the italic conditions above hold.
            set
            {
                this.mDefaultBoldItalicFont = value;
            }
        }

        /// <summary>
        /// Render SVG drawing. Must be called after defaults fonts are set.
        /// </summary>
        public void RenderSvgDrawing()
        {
            // Later calls return without doing anything. The default fonts are read during this
            // call, so changes made to them afterwards have no effect on the form.
            if (this.isRendered == false)
            {
                this.isRendered = true;
                this.RenderNode(xmlDocument.Root);
            }
        }

        /// <summary>
        /// Sizes the form from the root element and draws its children. Example: width 200, height
        /// 100 and viewBox "0 0 50 50" give a 200 by 100 BBox, a scale of min(200/50, 100/50) = 2,
        /// and children drawn into a 50 by 50 nested form.
        /// </summary>
        private void RenderNode(XmlNode node)
        {
            double viewBoxMinX = 0d;
            double viewBoxMinY = 0d;
            double viewBoxMaxX = 0d;
            double viewBoxMaxY = 0d;
            bool isWidthPercent = false;
            bool isHeightPercent = false;

            // A width that is missing or not positive falls back to the viewBox width below; a
            // percentage is taken of the viewBox width, since there is no outer viewport here.
            double width = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("width"), 0d, out isWidthPercent);
            double height = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("height"), 0d, out isHeightPercent);
            string viewBox = "";
            // viewBox holds min-x, min-y, width and height separated by spaces or commas; the
            // block runs only when TryGetValue leaves a non-null string.
            node.Attributes.TryGetValue(this.nameCache.GetName("viewBox"), out viewBox);
            if (viewBox != null)
            {
                string[] viewBoxParts = viewBox.Split(new char[2] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                Double.TryParse(viewBoxParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMinX);
                Double.TryParse(viewBoxParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMinY);
                Double.TryParse(viewBoxParts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMaxX);
                Double.TryParse(viewBoxParts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMaxY);
                // Turns the size into a far corner: "10 20 100 50" gives min (10, 20) and max
                // (110, 70), and widths below are recovered as max minus min.
                viewBoxMaxX += viewBoxMinX;
                viewBoxMaxY += viewBoxMinY;
            }
                       
            // Example with viewBox "10 20 100 50": no width gives 100, and width="50%" gives 50 *
            // 100 / 100 = 50.
            if (width <= 0)
            {
                width = viewBoxMaxX - viewBoxMinX;
            }
            else if (isWidthPercent == true)
            {
                width = (width * (viewBoxMaxX - viewBoxMinX)) / 100d;
            }

            if (height <= 0)
            {
                height = viewBoxMaxY - viewBoxMinY;
            }
            else if (isHeightPercent == true)
            {
                height = (height * (viewBoxMaxY - viewBoxMinY)) / 100d;
            }

            // When either size is still not positive, for example with no width, height or
            // viewBox, no BBox is written and nothing is drawn.
            if (width > 0 && height > 0)
            {
                // BBox runs from 0,0 to width,height in form space.
                this.contentStreamContainer[PdfNames.BBox] = new PdfCosArray(new Double[] { 0d, 0d, width, height });

                // A new PdfBlockStream is installed before the clip rectangle is written into it,
                // so the clip comes first in the form's content.
                this.Graphics.AllocateDrive.InternalStream = new PdfBlockStream();
                //// clip
                Mivoza.Pdf.Pcl.FormConverter.IncreaseDeployment(this.Graphics.AllocateDrive.InternalStream, 0d, 0d, width, height, 0);
                
                // Without a usable viewBox the children draw straight onto this form in root
                // units, and the root size is their parent size for percentages.
                PdfGraphics graphics = this.Graphics;
                PdfSize size = new PdfSize(width, height);

                if (viewBoxMaxX - viewBoxMinX > 0d && viewBoxMaxY - viewBoxMinY > 0d)
                {
                    //// scale
                    Double scale = Math.Min(width / (viewBoxMaxX - viewBoxMinX), height / (viewBoxMaxY - viewBoxMinY));
                    // Uniform scale by the smaller ratio keeps the aspect ratio: width 200, height
                    // 100 and a 50 by 50 viewBox give min(4, 2) = 2, so the content covers 100 by
                    // 100 of the form.
                    this.Graphics.ScaleTransform(scale, scale);

                    // The nested form has the viewBox's size and is drawn at the origin under that
                    // scale. Children then draw into its graphics, shifted by minus the viewBox
                    // origin, so viewBox point (min-x, min-y) lands on the nested form's 0,0.
                    PdfFormXObject formXObject = new PdfFormXObject((viewBoxMaxX - viewBoxMinX),  (viewBoxMaxY - viewBoxMinY));
                    this.Graphics.DrawFormXObject(formXObject, 0, 0, formXObject.Width, formXObject.Height);

                    graphics = formXObject.Graphics;
                    graphics.TranslateTransform(-viewBoxMinX, -viewBoxMinY);
                    size = new PdfSize(formXObject.Width, formXObject.Height);
                }

                // With a viewBox, percentages in children are measured against the viewBox size
                // rather than the root width and height.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    this.DrawNode(graphics, node.ChildNodes[i], size);
                }
            }
        }

        /// <summary>
        /// Draws one element and its subtree. Text nodes return at once, and defs and clipPath
        /// subtrees are skipped here; their content is reached only through a use reference or
        /// through SetClip.
        /// </summary>
        private void DrawNode(PdfGraphics graphics, XmlNode childNode, PdfSize parentSize)
        {
            if (childNode.Type == XmlNodeType.Text)
            {
                return;
            }

            if (childNode.Name.Value == "defs" || childNode.Name.Value == "clipPath")
            {
                return;
            }

            bool useOffset = false;
            // A use element is replaced by the node its xlink:href leads to; the use's own
            // transform, x and y are applied first, and the state is restored after that subtree
            // is drawn.
            if (childNode.Name.Value == "use")
            {
                PdfMatrix useMatrix = Mivoza.Pdf.Pcl.PathInfo.BuildDatabase(childNode, this.nameCache.GetName("transform"));
                double useX = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(childNode, this.nameCache.GetName("x"), 0d);
                double useY = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(childNode, this.nameCache.GetName("y"), 0d);
                // When the reference does not resolve, childNode becomes null and nothing is drawn
                // for this use.
                childNode = Mivoza.Pdf.Pcl.PathInfo.DeleteDrive(childNode, this.nameCache.GetName("xlink:href"));
                if (childNode != null)
                {
                    // This save is matched by the restore after EndDrawNode, guarded by useOffset,
                    // so the use's transform and offset do not reach later siblings.
                    graphics.SaveGraphicsState();
                    useOffset = true;
                    if (useMatrix != null)
                    {
                        graphics.MultiplyTransform(useMatrix.M11, useMatrix.M12, useMatrix.M21, useMatrix.M22, useMatrix.TX, useMatrix.TY);
                    }
                    graphics.TranslateTransform(useX, useY);
                }
            }

            if (childNode != null)
            {
                // The order matters: Begin sets state and clip, Enter draws the element and for
                // svg yields the new viewport size, children draw inside that state, and End
                // undoes what Begin saved.
                this.BeginDrawNode(graphics, childNode);
                // Only an svg element changes the size passed down; for any other element the
                // parent's size passes through unchanged.
                PdfSize size = EnterElement(graphics, childNode, parentSize);
                for (int i = 0; i < childNode.ChildNodes.Count; i++)
                {
                    DrawNode(graphics, childNode.ChildNodes[i], size);
                }
                this.EndDrawNode(graphics, childNode);
                if (useOffset)
                {
                    graphics.RestoreGraphicsState();
                }
            }
        }

        private void BeginDrawNode(PdfGraphics graphics, XmlNode node)
        {
            // Elements with no case here, such as tspan or unknown tags, get no state change;
            // EndDrawNode lists the same names, so saves and restores stay paired.
            switch (node.Name.LocalName)
            {
                case "svg":
                    this.BeginSvg(graphics, node);
                    break;
                case "g":
                    this.BeginG(graphics, node);
                    break;
                case "rect":
                    this.BeginRect(graphics, node);
                    break;
                case "circle":
                    this.BeginCircle(graphics, node);
                    break;
                case "ellipse":
                    this.BeginEllipse(graphics, node);
                    break;
                case "line":
                    this.BeginLine(graphics, node);
                    break;
                case "polyline":
                case "polygon":
                    this.BeginPoly(graphics, node);
                    break;
                case "path":
                    this.BeginPath(graphics, node);
                    break;
                case "image":
                    this.BeginImage(graphics, node);
                    break;
                case "text":
                    this.BeginText(graphics, node);
                    break;
            }
        }

        private PdfSize EnterElement(PdfGraphics graphics, XmlNode node, PdfSize parentSize)
        {
            // Returns the size that children use for percentages; g has no case because it draws
            // nothing itself.
            switch (node.Name.LocalName)
            {
                case "svg":
                    parentSize = this.EnterSvg(graphics, node);
                    break;
                case "rect":
                    this.EnterRect(graphics, node, parentSize);
                    break;
                case "circle":
                    this.EnterCircle(graphics, node);
                    break;
                case "ellipse":
                    this.EnterEllipse(graphics, node);
                    break;
                case "line":
                    this.EnterLine(graphics, node);
                    break;
                case "polyline":
                    // polyline and polygon share BeginPoly and DeletePoly and differ only here,
                    // where polygon closes its subpath.
                    this.EnterPoly(graphics, node, false);
                    break;
                case "polygon":
                    this.EnterPoly(graphics, node, true);
                    break;
                case "path":
                    this.EnterPath(graphics, node);
                    break;
                case "image":
                    this.EnterImage(graphics, node);
                    break;
                case "text":
                    this.EnterText(graphics, node, parentSize);
                    break;
            }

            return parentSize;
        }

        private void EndDrawNode(PdfGraphics graphics, XmlNode node)
        {
            // Mirrors BeginDrawNode case for case, so each Begin method has its Delete
            // counterpart.
            switch (node.Name.LocalName)
            {
                case "svg":
                    this.DeleteSvg(graphics, node);
                    break;
                case "g":
                    this.DeleteG(graphics, node);
                    break;
                case "rect":
                    this.DeleteRect(graphics, node);
                    break;
                case "circle":
                    this.DeleteCircle(graphics, node);
                    break;
                case "ellipse":
                    this.DeleteEllipse(graphics, node);
                    break;
                case "line":
                    this.DeleteLine(graphics, node);
                    break;
                case "polyline":
                case "polygon":
                    this.DeletePoly(graphics, node);
                    break;
                case "path":
                    this.DeletePath(graphics, node);
                    break;
                case "image":
                    this.DeleteImage(graphics, node);
                    break;
                case "text":
                    this.DeleteText(graphics, node);
                    break;
            }
        }

        /// <summary>
        /// Saves state whether or not a transform or clip is present, and DeleteG always restores
        /// it, so g needs no entry in clipHandler.
        /// </summary>
        private void BeginG(PdfGraphics graphics, XmlNode node)
        {
            graphics.SaveGraphicsState();
            PdfMatrix matrix = Mivoza.Pdf.Pcl.PathInfo.BuildDatabase(node, this.nameCache.GetName("transform"));
            if (matrix != null)
            {
                graphics.MultiplyTransform(matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.TX, matrix.TY);
            }

            // The node returned here is the clip root whose children SetClip turns into the clip
            // path; null means no clip.
            XmlNode clipNode = Mivoza.Pdf.Pcl.PathInfo.AddToolbar(node, this.nameCache.GetName("clip-path"));
            if (clipNode != null)
            {
                SetClip(graphics, node, clipNode);
            }
        }

        private void DeleteG(PdfGraphics graphics, XmlNode node)
        {
            graphics.RestoreGraphicsState();
        }

        /// <summary>
        /// Saves state for the nested viewport and applies its clip-path before EnterSvg adds the
        /// viewport clip and viewBox transform; unlike BeginG it applies no transform attribute.
        /// </summary>
        private void BeginSvg(PdfGraphics graphics, XmlNode node)
        {
            graphics.SaveGraphicsState();
            XmlNode clipNode = Mivoza.Pdf.Pcl.PathInfo.AddToolbar(node, this.nameCache.GetName("clip-path"));
            if (clipNode != null)
            {
                SetClip(graphics, node, clipNode);
            }
        }

        /// <summary>
        /// Clips to the nested svg's width by height box, maps its viewBox into that box, and
        /// returns width by height as the parent size for its children. Width and height are plain
        /// numbers here, with 0 as the fallback.
        /// </summary>
        private PdfSize EnterSvg(PdfGraphics graphics, XmlNode node)
        {
            double width = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("width"), 0d);
            double height = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("height"), 0d);

            PdfPath rect = new PdfPath();
            rect.AddRectangle(0d, 0d, width, height);
            graphics.SetClip(rect);

            string viewBox = "";
            node.Attributes.TryGetValue(this.nameCache.GetName("viewBox"), out viewBox);
            // Same parse as in RenderNode: four parts, and the size is turned into a far corner.
            if (viewBox != null)
            {
                string[] viewBoxParts = viewBox.Split(new char[2] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                double viewBoxMinX = 0d;
                double.TryParse(viewBoxParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMinX);
                double viewBoxMinY = 0d;
                double.TryParse(viewBoxParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMinY);
                double viewBoxMaxX = 0d;
                double.TryParse(viewBoxParts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMaxX);
                double viewBoxMaxY = 0d;
                double.TryParse(viewBoxParts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out viewBoxMaxY);
                viewBoxMaxX += viewBoxMinX;
                viewBoxMaxY += viewBoxMinY;

                if (viewBoxMaxX - viewBoxMinX > 0d && viewBoxMaxY - viewBoxMinY > 0d)
                {
                    double viewBoxWidth = viewBoxMaxX - viewBoxMinX;
                    double viewBoxHeight = viewBoxMaxY - viewBoxMinY;
                    		            
                    //// preserve aspect ratio
                    bool scale = true;
                    // preserveAspectRatio holds up to three space-separated words: an optional
                    // defer, the alignment, then meet or slice. With three or more words the first
                    // is taken to be defer.
                    string preserveAspectRatio = "";
                    node.Attributes.TryGetValue(this.nameCache.GetName("preserveAspectRatio"), out preserveAspectRatio);
                    if (preserveAspectRatio != null)
                    {
                        // The split is on single spaces, so repeated spaces give empty words that
                        // shift the positions read below.
                        string[] preserveAspectRatioParts = preserveAspectRatio.Split(' ');
                        string alignValue = "none";
                        string meetOrSliceValue = "meet";
                        if (preserveAspectRatioParts.Length >= 3)
                        {
                            alignValue = preserveAspectRatioParts[1].Trim();
                            meetOrSliceValue = preserveAspectRatioParts[2].Trim();
                        }
                        else if (preserveAspectRatioParts.Length == 2)
                        {
                            if (preserveAspectRatioParts[0].Trim() == "defer")
                            {
                                alignValue = preserveAspectRatioParts[1].Trim();
                            }
                            else
                            {
                                alignValue = preserveAspectRatioParts[0].Trim();
                                meetOrSliceValue = preserveAspectRatioParts[1].Trim();
                            }
                        }
                        else if (preserveAspectRatioParts.Length == 1)
                        {
                            alignValue = preserveAspectRatioParts[0].Trim();
                        }

                        // none, an empty word, or a missing attribute leave scale true, and the
                        // viewBox is then stretched separately in x and y below.
                        if (alignValue != "none" && alignValue != "")
                        {
                            scale = false;

                            //// compare aspect ratio of specified width and height with base viewbox width and height
                                                      
                            double vpAspectRatio = width / height;
                            // The branch depends on which box is relatively wider: a viewBox
                            // aspect ratio above the viewport's means the viewBox is the wider
                            // one.
                            double vbAspectRatio = viewBoxWidth / viewBoxHeight;

                            double scaleX = width / viewBoxWidth;
                            double scaleY = height / viewBoxHeight;
                            
                            //// viewBox is width is wider then height ... so we have to scaled it to match width and than align and translate within height bounderies
                            if (vbAspectRatio > vpAspectRatio)
                            {
                                //// scale factor size is meet is minimum
                                                                
                                if (meetOrSliceValue == "meet")
                                {
                                    // Meet uses the smaller factor so the whole viewBox fits.
                                    // Example: width 100, height 200, viewBox 0 0 100 100 give
                                    // ratios 1 > 0.5, factors 1 and 2, and scaleF 1, leaving 100
                                    // spare units of height; YMid shifts down by 50 and YMax by
                                    // 100.
                                    double scaleF = Math.Min(scaleX, scaleY);

                                    //// xMinYMin, xMinYMid, xMinYMax, xMidYMin, xMidYMid, xMidYMax, xMaxYMin, xMaxYMid, or xMaxYMax
                                    if (alignValue == "xMinYMin" || alignValue == "xMidYMin" || alignValue == "xMaxYMin")
                                    {
                                        //// top... don't translate")
                                    }
                                    else if (alignValue == "xMinYMid" || alignValue == "xMidYMid" || alignValue == "xMaxYMid")
                                    {
                                        // The shift is applied before ScaleTransform, so it is
                                        // measured in viewport units.
                                        graphics.TranslateTransform(0d, (height - (scaleF * viewBoxHeight)) / 2d);
                                    }
                                    else if (alignValue == "xMinYMax" || alignValue == "xMidYMax" || alignValue == "xMaxYMax")
                                    {
                                        graphics.TranslateTransform(0d, height - (scaleF * viewBoxHeight));
                                    }

                                    graphics.ScaleTransform(scaleF, scaleF);
                                }
                                                                //// if sclice factor will be max
                                else
                                {
                                    // Any word other than meet lands here. Slice uses the larger
                                    // factor so the viewport is covered and the viewBox overflows
                                    // sideways. Same example: scaleF 2, content 200 wide in a
                                    // 100-wide viewport, so xMid shifts by (100 - 200) / 2 = -50
                                    // and xMax by -100.
                                    double scaleF = Math.Max(scaleX, scaleY);

                                    //// xMinYMin, xMinYMid, xMinYMax, xMidYMin, xMidYMid, xMidYMax, xMaxYMin, xMaxYMid, or xMaxYMax
                                    if (alignValue == "xMinYMin" || alignValue == "xMinYMid" || alignValue == "xMinYMax")
                                    {
                                        //// left... don't translate")
                                    }
                                    else if (alignValue == "xMidYMin" || alignValue == "xMidYMid" || alignValue == "xMidYMax")
                                    {
                                        graphics.TranslateTransform((width - (scaleF * viewBoxWidth)) / 2d, 0d);
                                    }
                                    else if (alignValue == "xMaxYMin" || alignValue == "xMaxYMid" || alignValue == "xMaxYMax")
                                    {
                                        graphics.TranslateTransform(width - (scaleF * viewBoxWidth), 0d);
                                    }

                                    graphics.ScaleTransform(scaleF, scaleF);
                                }
                            }
                            //// viewBox is height is wider then width ... so we have to scaled it to match width and than align and translate within height bounderies
                            else
                            {
                                //// scale factor size is meet is minimum
                                if (meetOrSliceValue == "meet")
                                {
                                    // When the viewBox is the relatively narrower box, meet leaves
                                    // room across. Example: width 200, height 100, viewBox 0 0 100
                                    // 100 give factors 2 and 1 and scaleF 1, so xMid shifts right
                                    // by (200 - 100) / 2 = 50 and xMax by 100.
                                    double scaleF = Math.Min(scaleX, scaleY);

                                    //// xMinYMin, xMinYMid, xMinYMax, xMidYMin, xMidYMid, xMidYMax, xMaxYMin, xMaxYMid, or xMaxYMax
                                    if (alignValue == "xMinYMin" || alignValue == "xMinYMid" || alignValue == "xMinYMax")
                                    {
                                        //// left... don't translate")
                                    }
                                    else if (alignValue == "xMidYMin" || alignValue == "xMidYMid" || alignValue == "xMidYMax")
                                    {
                                        graphics.TranslateTransform((width - (scaleF * viewBoxWidth)) / 2d, 0d);
                                    }
                                    else if (alignValue == "xMaxYMin" || alignValue == "xMaxYMid" || alignValue == "xMaxYMax")
                                    {
                                        graphics.TranslateTransform(width - (scaleF * viewBoxWidth), 0d);
                                    }

                                    graphics.ScaleTransform(scaleF, scaleF);
                                }
                                //// scale factor size is meet is max
                                else
                                {
                                    // Slice here overflows up and down. Same example: scaleF 2
                                    // makes the content 200 high in a 100-high viewport, so YMid
                                    // shifts by -50 and YMax by -100.
                                    double scaleF = Math.Max(scaleX, scaleY);

                                    //// xMinYMin, xMinYMid, xMinYMax, xMidYMin, xMidYMid, xMidYMax, xMaxYMin, xMaxYMid, or xMaxYMax
                                    if (alignValue == "xMinYMin" || alignValue == "xMidYMin" || alignValue == "xMaxYMin")
                                    {
                                        //// top... don't translate")
                                    }
                                    else if (alignValue == "xMinYMid" || alignValue == "xMidYMid" || alignValue == "xMaxYMid")
                                    {
                                        graphics.TranslateTransform(0d, (height - (scaleF * viewBoxHeight)) / 2d);
                                    }
                                    else if (alignValue == "xMinYMax" || alignValue == "xMidYMax" || alignValue == "xMaxYMax")
                                    {
                                        graphics.TranslateTransform(0d, height - (scaleF * viewBoxHeight));
                                    }

                                    graphics.ScaleTransform(scaleF, scaleF);
                                }
                            }

                        }
                    }

                    if (scale)
                    {
                        // Non-uniform mapping: viewBox 0 0 100 50 in a 200 by 200 viewport scales
                        // x by 2 and y by 4.
                        graphics.ScaleTransform(width / (viewBoxMaxX - viewBoxMinX), height / (viewBoxMaxY - viewBoxMinY));
                    }

                    // Applied last, so it acts in viewBox units and moves the viewBox origin onto
                    // the viewport's top-left corner.
                    graphics.TranslateTransform(-viewBoxMinX, -viewBoxMinY);

                }
            }

            // The size returned is the viewport size, even though the children draw in viewBox
            // units.
            return new PdfSize(width, height);
        }

        private void DeleteSvg(PdfGraphics graphics, XmlNode node)
        {
            // Restores the state saved in BeginSvg, which also drops the viewport clip and viewBox
            // transform added in EnterSvg.
            graphics.RestoreGraphicsState();
        }

        private void BeginRect(PdfGraphics graphics, XmlNode node)
        {
            // rect, circle, ellipse, line, polyline, polygon, path, image and text all share
            // LoadChildNode and UnloadChildNode for their transform and clip.
            this.LoadChildNode(graphics, node);
        }

        /// <summary>
        /// x and width percentages are taken of the parent width, y and height percentages of the
        /// parent height; rx and ry are plain numbers.
        /// </summary>
        private void EnterRect(PdfGraphics graphics, XmlNode node, PdfSize parentSize)
        {
            bool xPercent, yPercent, widthPercent, heightPercent;

            double x = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("x"), 0d, out xPercent);
            if (xPercent)
            {
                x = (x * parentSize.Width) / 100d;
            }

            double y = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("y"), 0d, out yPercent);
            if (yPercent)
            {
                y = (y * parentSize.Height) / 100d;
            }

            double width = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("width"), 0d, out widthPercent);
            if (widthPercent)
            {
                width = (width * parentSize.Width) / 100d;
            }

            double height = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("height"), 0d, out heightPercent);
            if (heightPercent)
            {
                height = (height * parentSize.Height) / 100d;
            }

            double rx = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("rx"), 0d);
            double ry = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("ry"), 0d);

            PdfPen pen;
            PdfBrush brush;
            // QuoteIcon receives the stroke and fill attribute names and the shape's box and hands
            // back the pen and brush; it runs even when the shape is then skipped for a zero size.
            Mivoza.Pdf.Pcl.PathInfo.QuoteIcon(node, this.nameCache.GetName("stroke"), this.nameCache.GetName("fill"), new PdfVisualRectangle(x, y, width, height), out pen, out brush);

            if (width > 0d && height > 0d)
            {
                // A missing radius copies the other one, and each is capped at half its side.
                // Example: width 100, height 40, rx 30 and no ry give ry 30, capped to 20, so the
                // corners are drawn as 60 by 40.
                if (rx > 0d || ry > 0d)
                {
                    if (rx <= 0d)
                    {
                        rx = ry;
                    }
                    if (ry <= 0d)
                    {
                        ry = rx;
                    }

                    if (rx > width / 2d)
                    {
                        rx = width / 2d;
                    }
                    if (ry > height / 2d)
                    {
                        ry = height / 2d;
                    }

                    // DrawRoundRectangle receives the full width and height of the corner ellipse,
                    // hence the doubled radii.
                    graphics.DrawRoundRectangle(pen, brush, x, y, width, height, rx * 2d, ry * 2d);
                }
                else
                {
                    graphics.DrawRectangle(pen, brush, x, y, width, height);
                }
            }
        }

        private void DeleteRect(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        private void BeginCircle(PdfGraphics graphics, XmlNode node)
        {
            this.LoadChildNode(graphics, node);
        }

        private void EnterCircle(PdfGraphics graphics, XmlNode node)
        {
            // The pen and brush box is the circle's bounding square: cx 50, cy 50, r 10 give 40,
            // 40, 20, 20. A radius of 0 or less draws nothing.
            double cx = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("cx"), 0d);
            double cy = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("cy"), 0d);
            double r = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("r"), 0d);

            PdfPen pen;
            PdfBrush brush;
            Mivoza.Pdf.Pcl.PathInfo.QuoteIcon(node, this.nameCache.GetName("stroke"), this.nameCache.GetName("fill"), new PdfVisualRectangle(cx - r, cy - r, 2d * r, 2d * r), out pen, out brush);

            if (r > 0d)
            {
                graphics.DrawEllipse(pen, brush, cx - r, cy - r, 2d * r, 2d * r);
            }
        }

        private void DeleteCircle(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        private void BeginEllipse(PdfGraphics graphics, XmlNode node)
        {
            this.LoadChildNode(graphics, node);
        }

        private void EnterEllipse(PdfGraphics graphics, XmlNode node)
        {
            // Same pattern as the circle, with separate radii for the box; only rx is tested
            // before drawing.
            double cx = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("cx"), 0d);
            double cy = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("cy"), 0d);
            double rx = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("rx"), 0d);
            double ry = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("ry"), 0d);

            PdfPen pen;
            PdfBrush brush;
            Mivoza.Pdf.Pcl.PathInfo.QuoteIcon(node, this.nameCache.GetName("stroke"), this.nameCache.GetName("fill"), new PdfVisualRectangle(cx - rx, cy - ry, 2d * rx, 2d * ry), out pen, out brush);

            if (rx > 0d)
            {
                graphics.DrawEllipse(pen, brush, cx - rx, cy - ry, 2d * rx, 2d * ry);
            }
        }

        private void DeleteEllipse(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        private void BeginLine(PdfGraphics graphics, XmlNode node)
        {
            this.LoadChildNode(graphics, node);
        }

        private void EnterLine(PdfGraphics graphics, XmlNode node)
        {
            double x1 = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("x1"), 0d);
            double y1 = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("y1"), 0d);
            double x2 = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("x2"), 0d);
            double y2 = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("y2"), 0d);

            // The box passed for pen and brush is the line's normalized bounds: (30,10) to (10,40)
            // gives left 10, top 10, width 20, height 30. Only the pen reaches DrawLine.
            double left = Math.Min(x1, x2);
            double right = Math.Max(x1, x2);
            double top = Math.Min(y1, y2);
            double bottom = Math.Max(y1, y2);

            PdfPen pen;
            PdfBrush brush;
            Mivoza.Pdf.Pcl.PathInfo.QuoteIcon(node, this.nameCache.GetName("stroke"), this.nameCache.GetName("fill"), new PdfVisualRectangle(left, top, right - left, bottom - top), out pen, out brush);

            graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        private void DeleteLine(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        private void BeginPoly(PdfGraphics graphics, XmlNode node)
        {
            this.LoadChildNode(graphics, node);
        }

        private void EnterPoly(PdfGraphics graphics, XmlNode node, bool close)
        {
            // A missing points attribute leaves the string empty, so the path has no points but is
            // still handed to DrawPath.
            PdfPath path = new PdfPath();
            string points = "";
            if (node.Attributes.ContainsKey(this.nameCache.GetName("points")) == true)
            {
                points = node.Attributes[this.nameCache.GetName("points")];
            }
            // Each whitespace-separated token is one point written x,y: "0,0 10,0 10,10" gives a
            // move to (0,0) and lines to (10,0) and (10,10). A token without a comma gets y = 0,
            // and a part that does not parse stays 0.
            string[] pointsArray = points.Split(new char[4] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            bool first = true;

            for (int i = 0; i < pointsArray.Length; i++)
            {
                string[] point = pointsArray[i].Split(',');
                double x = 0;
                Double.TryParse(point[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
                double y = 0;
                if (point.Length > 1)
                {
                    Double.TryParse(point[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
                }
                if (first == true)
                {
                    path.StartSubpath(x, y);
                    first = false;
                }
                else
                {
                    path.AddLineTo(x, y);
                }
            }

            // polygon closes back to its first point; polyline stays open.
            if (close == true)
            {
                path.CloseSubpath();
            }

            PdfPen pen;
            PdfBrush brush;
            // The pen and brush box is the bounds of the path just built.
            Mivoza.Pdf.Pcl.PathInfo.QuoteIcon(node, this.nameCache.GetName("stroke"), this.nameCache.GetName("fill"), path.Bounds, out pen, out brush);

            graphics.DrawPath(pen, brush, path);
        }

        private void DeletePoly(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        private void BeginPath(PdfGraphics graphics, XmlNode node)
        {
            this.LoadChildNode(graphics, node);
        }

        private void EnterPath(PdfGraphics graphics, XmlNode node)
        {
            // Opacity strings are tested through Length, so an absent property is expected to
            // resolve to an empty string. A percentage is scaled down: "50%" becomes 50 / 100 =
            // 0.5, while "0.5" stays 0.5.
            string strokeOpacity = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("stroke-opacity"));
            Double opacity = 1d;
            if (strokeOpacity.Length > 0)
            {
                bool percent = false;
                opacity = Mivoza.Pdf.Pcl.PathInfo.NavigateQueue(strokeOpacity, opacity, out percent);
                if (percent == true)
                {
                    opacity = opacity / 100;
                }
            }

            string fillOpacity = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("fill-opacity"));
            Double fillOpacityValue = 1d;
            if (fillOpacity.Length > 0)
            {
                bool percent = false;
                fillOpacityValue = Mivoza.Pdf.Pcl.PathInfo.NavigateQueue(fillOpacity, fillOpacityValue, out percent);
                if (percent == true)
                {
                    fillOpacityValue = fillOpacityValue / 100;
                }
            }

            PdfExtendedGraphicState state = null;
            // An extended state is made only when an alpha is below 1, and then both alphas are
            // set: stroke-opacity 0.5 with no fill-opacity gives StrokeAlpha 0.5 and FillAlpha 1.
            if (opacity < 1d || fillOpacityValue < 1d)
            {
                state = new PdfExtendedGraphicState();
                state.StrokeAlpha = opacity;
                state.FillAlpha = fillOpacityValue;
            }

            string pathData = "";
            if (node.Attributes.ContainsKey(this.nameCache.GetName("d")) == true)
            {
                pathData = node.Attributes[this.nameCache.GetName("d")];
            }
            // An empty or missing d returns here, after the opacity work but before any path is
            // built or drawn.
            if (pathData.Length == 0)
            {
                return;
            }

            PdfPath tpath = new PdfPath();
            this.ResolveDevice(tpath, pathData);

            PdfPen pen;
            PdfBrush brush;
            Mivoza.Pdf.Pcl.PathInfo.QuoteIcon(node, this.nameCache.GetName("stroke"), this.nameCache.GetName("fill"), tpath.Bounds, out pen, out brush);

            if (state != null)
            {
                // The state is pushed only around this one DrawPath, so the alpha does not carry
                // over to later elements.
                graphics.SaveGraphicsState();
                graphics.SetExtendedGraphicState(state);
            }

            graphics.DrawPath(pen, brush, tpath);

            if (state != null)
            {
                graphics.RestoreGraphicsState();
            }

        }

        /// <summary>
        /// Scans path data one character at a time, building numbers by hand in commandArgs until
        /// the next command letter, a Z or the end of the string. Each finished group goes to
        /// BuildDomain with the letter that opened it. A number ends at whitespace, a comma, a
        /// command letter, or a '-' that starts the next number.
        /// </summary>
        private void ResolveDevice(PdfPath currentPath, string pathData)
        {
            // lastCommand starts as '\0', which BuildDomain ignores, so numbers before the first
            // letter add nothing.
            char lastCommand = '\0';
            // Arguments of the current command only; AddCommandArg doubles the array when it is
            // full, so one L with 700 coordinate pairs (1400 numbers) still fits.
            double[] commandArgs = new double[1024];
            int commandArgsIndex = 0;

            // Number state: num collects all digits, radix is 10 raised to the count of digits
            // after the point, sign is set by '-', and exp holds the mantissa once an 'e' is seen.
            // Example: "-12.5" ends with num 125, radix 10 and sign -1, giving -12.5.
            bool readDigit = false;
            bool readExp = false;
            double exp = 0;
            double num = 0;
            int sign = 1;
            double radix = 1;
            bool readRadix = false;

            for (int i = 0; i < pathData.Length; i++)
            {
                // A command letter first finishes any pending number, then flushes the previous
                // command with its arguments, and only then becomes the current command.
                if (pathData[i] == 'M' || pathData[i] == 'm' || pathData[i] == 'L' || pathData[i] == 'l' || pathData[i] == 'H' || pathData[i] == 'h' ||
                    pathData[i] == 'V' || pathData[i] == 'v' || pathData[i] == 'C' || pathData[i] == 'c' || pathData[i] == 'S' || pathData[i] == 's' ||
                    pathData[i] == 'Q' || pathData[i] == 'q' || pathData[i] == 'T' || pathData[i] == 't' || pathData[i] == 'A' || pathData[i] == 'a')
                {
                    if (readDigit == true)
                    {
                        // With an exponent, the mantissa saved in exp is multiplied by ten to the
                        // number read after 'e': "1.5e2" gives exp 1.5 and num 2, so the value is
                        // 150.
                        num = sign * num / radix;
                        if (readExp == true)
                        {
                            num = (double)exp * Math.Pow(10d, num);
                        }

                        AddCommandArg(ref commandArgs, ref commandArgsIndex, num);

                        num = 0d;
                        sign = 1;
                        radix = 1d;
                        readRadix = false;
                    }
                    readDigit = false;
                    readExp = false;
                    BuildDomain(currentPath, lastCommand, commandArgs, commandArgsIndex);

                    lastCommand = pathData[i];
                    commandArgsIndex = 0;
                }

                // Z finishes the pending command, closes the subpath and clears lastCommand, so
                // numbers after Z that come before a new letter add nothing.
                if (pathData[i] == 'Z' || pathData[i] == 'z')
                {
                    if (readDigit == true)
                    {
                        num = sign * num / radix;
                        if (readExp == true)
                        {
                            num = (double)exp * Math.Pow(10d, num);
                        }

                        AddCommandArg(ref commandArgs, ref commandArgsIndex, num);

                        num = 0d;
                        sign = 1;
                        radix = 1d;
                        readRadix = false;
                    }
                    readDigit = false;
                    readExp = false;
                    BuildDomain(currentPath, lastCommand, commandArgs, commandArgsIndex);

                    commandArgsIndex = 0;
                    lastCommand = '\0';

                    currentPath.CloseSubpath();
                }

                //// wp or comma 
                if (pathData[i] == ' ' || pathData[i] == ',' || pathData[i] == '\t' || pathData[i] == '\n' || pathData[i] == '\r')
                {
                    // Separators only end the current number; they never flush a command.
                    if (readDigit == true)
                    {
                        num = sign * num / radix;
                        if (readExp == true)
                        {
                            num = (double)exp * Math.Pow(10d, num);
                        }

                        AddCommandArg(ref commandArgs, ref commandArgsIndex, num);

                        num = 0d;
                        sign = 1;
                        radix = 1d;
                        readRadix = false;
                    }
                    readDigit = false;
                    readExp = false;
                }

                // Digits are appended whole, and the decimal point is applied later by dividing by
                // radix: "3.25" ends with num 325 and radix 100.
                if (pathData[i] >= '0' && pathData[i] <= '9')
                {
                    readDigit = true;
                    num = (num * 10d) + (pathData[i] - '0');
                    if (readRadix == true)
                    {
                        radix = radix * 10;
                    }
                }

                // A '-' ends a running number and starts a negative one, so "10-5" yields 10 and
                // -5. Right after 'e' it only sets the exponent's sign, as in "1e-2" = 1 * 10^-2 =
                // 0.01.
                if (pathData[i] == '-')
                {
                    if (readDigit == true && readExp == false)
                    {
                        AddCommandArg(ref commandArgs, ref commandArgsIndex, sign * num / radix);

                        num = 0d;
                        sign = 1;
                        radix = 1d;
                        readRadix = false;
                    }
                    readDigit = false;
                    sign = -1;
                }

                // 'e' saves the digits so far as the signed mantissa and starts reading the
                // exponent from zero.
                if (pathData[i] == 'e')
                {
                    if (readDigit == true)
                    {
                        exp = (double)sign * num / radix;

                        num = 0d;
                        sign = 1;
                        radix = 1d;
                        readRadix = false;
                    }

                    readDigit = false;
                    readExp = true;
                }

                // A second point inside one number starts a new number, so ".5.5" yields 0.5 and
                // then 0.5.
                if (pathData[i] == '.')
                {
                    if (readDigit == true && readExp == false)
                    {
                        if (readRadix == true)
                        {
                            AddCommandArg(ref commandArgs, ref commandArgsIndex, sign * num / radix);

                            num = 0d;
                            sign = 1;
                            radix = 1d;
                        }
                    }

                    readRadix = true;
                    readDigit = false;
                }
            }

            // The last number and the last command are flushed once the string ends, because no
            // following letter will trigger them.
            if (readDigit == true)
            {
                num = sign * num / radix;
                if (readExp == true)
                {
                    num = (double)exp * Math.Pow(10d, num);
                }

                AddCommandArg(ref commandArgs, ref commandArgsIndex, num);

                num = 0d;
                sign = 1;
                radix = 1d;
                readRadix = false;
            }

            // A string ending in Z, or a final command with no numbers, leaves the count at 0, and
            // nothing more is built.
            if (commandArgsIndex > 0)
            {
                BuildDomain(currentPath, lastCommand, commandArgs, commandArgsIndex);
            }
        }

        /// <summary>
        /// The array is passed by ref because Array.Resize puts a new array in its place; capacity
        /// doubles, 1024 to 2048 and so on.
        /// </summary>
        private static void AddCommandArg(ref double[] commandArgs, ref int commandArgsIndex, double value)
        {
            if (commandArgsIndex >= commandArgs.Length)
            {
                Array.Resize(ref commandArgs, commandArgs.Length * 2);
            }

            commandArgs[commandArgsIndex] = value;
            commandArgsIndex++;
        }

        /// <summary>
        /// Turns one command letter and its flat argument list into PdfPath calls, taking arguments
        /// in fixed-size groups per letter. Loop bounds drop a trailing partial group, and a letter
        /// with no case, such as '\0', adds nothing. Lowercase letters go through the Shift_
        /// methods, except arcs, which add the current point here.
        /// </summary>
        private void BuildDomain(PdfPath currentPath, char commandType, double[] commandArgs, int commandArgsCount)
        {
            switch (commandType)
            {
                case 'M':
                    // This loop runs once when there are at least two numbers, since its step
                    // equals the count, and makes the move; each further pair becomes a line, as
                    // SVG reads extra moveto pairs. "M 0 0 10 0 10 10" moves to (0,0) and draws
                    // two lines.
                    for (int i = 0; i < commandArgsCount - 1; i += commandArgsCount)
                    {
                        currentPath.StartSubpath(commandArgs[i], commandArgs[i + 1]);
                    }
                    for (int i = 2; i < commandArgsCount - 1; i += 2)
                    {
                        currentPath.AddLineTo(commandArgs[i], commandArgs[i + 1]);
                    }
                    break;
                case 'm':
                    for (int i = 0; i < commandArgsCount - 1; i += commandArgsCount)
                    {
                        currentPath.Shift_MoveTo(commandArgs[i], commandArgs[i + 1]);
                    }
                    for (int i = 2; i < commandArgsCount - 1; i += 2)
                    {
                        currentPath.Shift_LineTo(commandArgs[i], commandArgs[i + 1]);
                    }
                    break;
                case 'L':
                    for (int i = 0; i < commandArgsCount - 1; i += 2)
                    {
                        currentPath.AddLineTo(commandArgs[i], commandArgs[i + 1]);
                    }
                    break;
                case 'l':
                    for (int i = 0; i < commandArgsCount - 1; i += 2)
                    {
                        currentPath.Shift_LineTo(commandArgs[i], commandArgs[i + 1]);
                    }
                    break;
                case 'H':
                    // H keeps the current Y, and each number draws one more horizontal segment.
                    for (int i = 0; i < commandArgsCount; i++)
                    {
                        currentPath.AddLineTo(commandArgs[i], currentPath.CurrentPoint.Y);
                    }
                    break;
                case 'h':
                    for (int i = 0; i < commandArgsCount; i++)
                    {
                        // h and v pass 0 for the axis they leave alone.
                        currentPath.Shift_LineTo(commandArgs[i], 0d);
                    }
                    break;
                case 'V':
                    for (int i = 0; i < commandArgsCount; i++)
                    {
                        currentPath.AddLineTo(currentPath.CurrentPoint.X, commandArgs[i]);
                    }
                    break;
                case 'v':
                    for (int i = 0; i < commandArgsCount; i++)
                    {
                        currentPath.Shift_LineTo(0d, commandArgs[i]);
                    }
                    break;
                case 'C':
                    // Six numbers per curve: two control points, then the end point. "C 1 2 3 4 5
                    // 6 7" draws one curve and drops the 7.
                    for (int i = 0; i < commandArgsCount - 5; i += 6)
                    {
                        currentPath.AddBezierTo(commandArgs[i], commandArgs[i + 1], commandArgs[i + 2], commandArgs[i + 3], commandArgs[i + 4], commandArgs[i + 5]);
                    }
                    break;
                case 'c':
                    for (int i = 0; i < commandArgsCount - 5; i += 6)
                    {
                        currentPath.Shift_BezierTo(commandArgs[i], commandArgs[i + 1], commandArgs[i + 2], commandArgs[i + 3], commandArgs[i + 4], commandArgs[i + 5]);
                    }
                    break;
                case 'S':
                    // S, s, Q and q take four numbers per segment.
                    for (int i = 0; i < commandArgsCount - 3; i += 4)
                    {
                        currentPath.AddSmoothBezierTo(commandArgs[i], commandArgs[i + 1], commandArgs[i + 2], commandArgs[i + 3]);
                    }
                    break;
                case 's':
                    for (int i = 0; i < commandArgsCount - 3; i += 4)
                    {
                        currentPath.Shift_SmoothBezierTo(commandArgs[i], commandArgs[i + 1], commandArgs[i + 2], commandArgs[i + 3]);
                    }
                    break;
                case 'Q':
                    for (int i = 0; i < commandArgsCount - 3; i += 4)
                    {
                        currentPath.AddQuadraticBezierTo(commandArgs[i], commandArgs[i + 1], commandArgs[i + 2], commandArgs[i + 3]);
                    }
                    break;
                case 'q':
                    for (int i = 0; i < commandArgsCount - 3; i += 4)
                    {
                        currentPath.Shift_QuadraticBezierTo(commandArgs[i], commandArgs[i + 1], commandArgs[i + 2], commandArgs[i + 3]);
                    }
                    break;
                case 'T':
                    // T and t take one end point per segment.
                    for (int i = 0; i < commandArgsCount - 1; i += 2)
                    {
                        currentPath.AddSmoothQuadraticBezierTo(commandArgs[i], commandArgs[i + 1]);
                    }
                    break;
                case 't':
                    for (int i = 0; i < commandArgsCount - 1; i += 2)
                    {
                        currentPath.Shift_SmoothQuadraticBezierTo(commandArgs[i], commandArgs[i + 1]);
                    }
                    break;
                case 'A':
                case 'a':
                    double[] tarcData = null;
                    double[] arcPoints = null;
                    PdfMatrix matrix = null;
                    PdfPoint point = null;

                    // Seven numbers per arc: rx, ry, rotation, large-arc flag, sweep flag, x, y.
                    // Any nonzero flag value counts as set, and n rounds down, so a partial group
                    // is dropped.
                    for (int i = 0, n = commandArgsCount / 7; i < n; i++)
                    {
                        Double rx = commandArgs[(7 * i) + 0];
                        Double ry = commandArgs[(7 * i) + 1];
                        Double x_axis_rotation = commandArgs[(7 * i) + 2];
                        Boolean large_arc_flag = commandArgs[(7 * i) + 3] != 0;
                        Boolean sweep_flag = commandArgs[(7 * i) + 4] != 0;
                        double X = commandArgs[(7 * i) + 5];
                        double Y = commandArgs[(7 * i) + 6];

                        // A zero radius turns the arc into a straight line to its end point.
                        if (rx == 0d || ry == 0d)
                        {
                            currentPath.AddLineTo(X, Y);
                            continue;
                        }

                        point = new PdfPoint(X, Y);

                        // For 'a' the end point is made absolute by adding the current point
                        // before DeployFile is called.
                        if (commandType == 'a')
                        {
                            point.X = currentPath.CurrentPoint.X + point.X;
                            point.Y = currentPath.CurrentPoint.Y + point.Y;
                        }

                        // From DeployFile's values the code builds a box with corner (t2 - t0, t3
                        // - t1) and size (2·t0, 2·t1), so (t2, t3) is the box centre and t0, t1
                        // are its half sizes. The negated t4 and t5 go to FormConverter.SplitMenu
                        // together with the box.
                        tarcData = Mivoza.Pdf.Pcl.PathInfo.DeployFile(currentPath.CurrentPoint, point, rx, ry, x_axis_rotation, large_arc_flag, sweep_flag);
                        X = tarcData[2] - tarcData[0];
                        Y = tarcData[3] - tarcData[1];
                        double width = (tarcData[0] * 2d);
                        double height = (tarcData[1] * 2d);
                        double x = -tarcData[4];
                        double y = -tarcData[5];

                        arcPoints = Mivoza.Pdf.Pcl.FormConverter.SplitMenu(X, Y, width, height, x, y);

                        // These three matrices rotate the points by x_axis_rotation about (t2,
                        // t3): shift that point to the origin, rotate, shift back.
                        matrix = new PdfMatrix();
                        matrix.Translate(-tarcData[2], -tarcData[3]);
                        matrix.TransformPoints(arcPoints);
                        
                        matrix = new PdfMatrix();

                        matrix.Rotate(x_axis_rotation);
                        matrix.TransformPoints(arcPoints);

                        matrix = new PdfMatrix();
                        matrix.Translate(tarcData[2], tarcData[3]);
                        matrix.TransformPoints(arcPoints);

                        // The point list is read in groups of eight numbers: a line to the first
                        // pair, then a cubic Bézier through the next three pairs.
                        for (int j = 0; j < arcPoints.Length; j += 8)
                        {
                            currentPath.AddLineTo(arcPoints[j + 0], arcPoints[j + 1]);
                            currentPath.AddBezierTo(arcPoints[j + 2], arcPoints[j + 3], arcPoints[j + 4], arcPoints[j + 5], arcPoints[j + 6], arcPoints[j + 7]);
                        }
                    }

                    break;
            }
        }

        private void DeletePath(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        private void BeginImage(PdfGraphics graphics, XmlNode node)
        {
            this.LoadChildNode(graphics, node);
        }

        private void EnterImage(PdfGraphics graphics, XmlNode node)
        {
            // Width and height fall back to 1 when absent. The image area is moved to (x, y) and
            // clipped to width by height, so an image scaled past the area is cut off; the save
            // below is matched by the restore at the end whether or not an image is found.
            double width = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("width"), 1d);
            double height = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("height"), 1d);

            double RenderWidth = width;
            double RenderHeight = height;

            double x = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("x"), 0d);
            double y = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("y"), 0d);
            graphics.SaveGraphicsState();
            graphics.TranslateTransform(x, y);
            PdfPath rect = new PdfPath();
            rect.AddRectangle(0d, 0d, width, height);
            graphics.SetClip(rect);

            // The href is resolved together with workingDirectoryPath; a null image skips drawing,
            // but the state is still restored.
            PdfImage image = Mivoza.Pdf.Pcl.PathInfo.DisconnectServer(node, this.nameCache.GetName("xlink:href"), this.workingDirectoryPath);
            if (image != null)
            {
                double origWidth = image.Width;
                double origHeight = image.Height;

                string alignValue = null;
                node.Attributes.TryGetValue(this.nameCache.GetName("preserveAspectRatio"), out alignValue);
                // Without preserveAspectRatio, or with none, the image is stretched to width by
                // height. The words are parsed as in EnterSvg.
                if (alignValue != null)
                {
                    string[] alignValueArray = alignValue.Split(' ');
                    string alignMeetSlice = "none";
                    string meetOrSlice = "meet";

                    if (alignValueArray.Length >= 3)
                    {
                        alignMeetSlice = alignValueArray[1].Trim();
                        meetOrSlice = alignValueArray[2].Trim();
                    }
                    else if (alignValueArray.Length == 2)
                    {
                        if (alignValueArray[0].Trim() == "defer")
                        {
                            alignMeetSlice = alignValueArray[1].Trim();
                        }
                        else
                        {
                            alignMeetSlice = alignValueArray[0].Trim();
                            meetOrSlice = alignValueArray[1].Trim();
                        }
                    }
                    else if (alignValueArray.Length == 1)
                    {
                        alignMeetSlice = alignValueArray[0].Trim();
                    }

                    if (alignMeetSlice != "none" && alignMeetSlice != "")
                    {
                        // The image ratio uses the image's own Width and Height, and the viewport
                        // ratio uses the element's width and height.
                        double imageAspectRatio = origWidth / origHeight;
                        double viewPortAspectRatio = width / height;

                        if (meetOrSlice == "meet")
                        {
                            // A viewport relatively wider than the image fits the height and
                            // places the image across. Example: viewport 200 by 100 and a 100 by
                            // 100 image give 100 by 100, and xMid shifts right by (200 - 100) / 2
                            // = 50.
                            if (viewPortAspectRatio > imageAspectRatio)
                            {
                                RenderHeight = height;
                                RenderWidth = RenderHeight * imageAspectRatio;

                                if (alignMeetSlice == "xMinYMin" || alignMeetSlice == "xMinYMid" || alignMeetSlice == "xMinYMax")
                                {
                                    //// left
                                }
                                else if (alignMeetSlice == "xMidYMin" || alignMeetSlice == "xMidYMid" || alignMeetSlice == "xMidYMax")
                                {
                                    graphics.TranslateTransform((width - RenderWidth) / 2d, 0d);
                                }
                                else if (alignMeetSlice == "xMaxYMin" || alignMeetSlice == "xMaxYMid" || alignMeetSlice == "xMaxYMax")
                                {
                                    graphics.TranslateTransform(width - RenderWidth, 0d);
                                }
                            }
                            else
                            {
                                // Otherwise the width is fitted. Example: viewport 200 by 100 and
                                // a 400 by 100 image (ratio 4) give 200 by 50, and YMid shifts
                                // down by (100 - 50) / 2 = 25.
                                RenderWidth = width;
                                RenderHeight = RenderWidth / imageAspectRatio;

                                if (alignMeetSlice == "xMinYMin" || alignMeetSlice == "xMidYMin" || alignMeetSlice == "xMaxYMin")
                                {
                                    //// top
                                }
                                else if (alignMeetSlice == "xMinYMid" || alignMeetSlice == "xMidYMid" || alignMeetSlice == "xMaxYMid")
                                {
                                    graphics.TranslateTransform(0d, (height - RenderHeight) / 2d);
                                }
                                else if (alignMeetSlice == "xMinYMax" || alignMeetSlice == "xMidYMax" || alignMeetSlice == "xMaxYMax")
                                {
                                    graphics.TranslateTransform(0d, height - RenderHeight);
                                }
                            }
                        }
                        else
                        {
                            // Slice covers the viewport and the clip cuts off the overflow.
                            // Example: viewport 200 by 100 and a 400 by 100 image give 400 by 100,
                            // so xMid shifts by (200 - 400) / 2 = -100.
                            if (viewPortAspectRatio < imageAspectRatio)
                            {
                                RenderHeight = height;
                                RenderWidth = RenderHeight * imageAspectRatio;

                                if (alignMeetSlice == "xMinYMin" || alignMeetSlice == "xMinYMid" || alignMeetSlice == "xMinYMax")
                                {
                                    //// left
                                }
                                else if (alignMeetSlice == "xMidYMin" || alignMeetSlice == "xMidYMid" || alignMeetSlice == "xMidYMax")
                                {
                                    graphics.TranslateTransform((width - RenderWidth) / 2d, 0d);
                                }
                                else if (alignMeetSlice == "xMaxYMin" || alignMeetSlice == "xMaxYMid" || alignMeetSlice == "xMaxYMax")
                                {
                                    graphics.TranslateTransform(width - RenderWidth, 0d);
                                }
                            }
                            else
                            {
                                // With the viewport relatively narrower, the width is fitted and
                                // the image overflows up and down. Example: viewport 200 by 100
                                // and a 100 by 100 image give 200 by 200, so YMid shifts by -50.
                                RenderWidth = width;
                                RenderHeight = RenderWidth / imageAspectRatio;

                                if (alignMeetSlice == "xMinYMin" || alignMeetSlice == "xMidYMin" || alignMeetSlice == "xMaxYMin")
                                {
                                    //// top
                                }
                                else if (alignMeetSlice == "xMinYMid" || alignMeetSlice == "xMidYMid" || alignMeetSlice == "xMaxYMid")
                                {
                                    graphics.TranslateTransform(0d, (height - RenderHeight) / 2d);
                                }
                                else if (alignMeetSlice == "xMinYMax" || alignMeetSlice == "xMidYMax" || alignMeetSlice == "xMaxYMax")
                                {
                                    graphics.TranslateTransform(0d, height - RenderHeight);
                                }
                            }
                        }
                    }
                }

                // Draws at the origin of the moved, clipped area with the size chosen above.
                graphics.DrawImage(image, 0, 0, RenderWidth, RenderHeight);
            }
            graphics.RestoreGraphicsState();

        }

        private void DeleteImage(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        private void BeginText(PdfGraphics graphics, XmlNode node)
        {
            this.LoadChildNode(graphics, node);
        }

        /// <summary>
        /// Each child, text or tspan, is drawn by RenderTextSpan from where the previous one ended.
        /// tspan has no case in the dispatchers, so DrawNode's later visit to it draws nothing.
        /// </summary>
        private void EnterText(PdfGraphics graphics, XmlNode node, PdfSize parentSize)
        {
            bool xPercent, yPercent;

            // Percentages refer to the parent size: x="50%" in a 200-wide parent gives 100.
            double x = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("x"), 0d, out xPercent);
            if (xPercent)
            {
                x = (x * parentSize.Width) / 100d;
            }

            double y = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("y"), 0d, out yPercent);
            if (yPercent)
            {
                y = (y * parentSize.Height) / 100d;
            }

            PdfSize textSize = new PdfSize(0d, 0d);
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                // The returned width moves x to the end of the drawn run, and the returned height
                // carries that span's dy into y for the following spans.
                textSize = RenderTextSpan(graphics, node.ChildNodes[i], x, y);
                x += textSize.Width;
                y += textSize.Height;
            }
        }

        private void DeleteText(PdfGraphics graphics, XmlNode node)
        {
            this.UnloadChildNode(graphics, node);
        }

        /// <summary>
        /// Draws one text run and returns how far the next run should move: width is dx plus the
        /// advance of the content with one appended space, and height is dy. With a font size of 0
        /// or less nothing is drawn and (0, 0) is returned.
        /// </summary>
        private PdfSize RenderTextSpan(PdfGraphics graphics, XmlNode node, double x, double y)
        {
            PdfMatrix matrix = Mivoza.Pdf.Pcl.PathInfo.BuildDatabase(node, this.nameCache.GetName("transform"));
            if (matrix != null)
            {
                graphics.SaveGraphicsState();
                graphics.MultiplyTransform(matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.TX, matrix.TY);
            }

            PdfSize textSize = new PdfSize(0d, 0d);

            // A span's own x or y replaces the running position, then dx and dy are added.
            // Example: running x 10, dx 2 and a 30-unit advance draw at 12 and return width 32, so
            // the next span starts at 42.
            x = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("x"), x);
            y = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("y"), y);

            double dx = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("dx"), 0d);
            double dy = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(node, this.nameCache.GetName("dy"), 0d);

            x = x + dx;
            y = y + dy;

            string fontSize = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("font-size"));
            Double fontSizeValue = 0d;
            if (fontSize.Length > 0)
            {
                // The fallback 0 means a span whose font-size cannot be resolved is skipped.
                fontSizeValue = Mivoza.Pdf.Pcl.PathInfo.NavigateQueue(fontSize, fontSizeValue);
            }

            if (fontSizeValue > 0d)
            {
                PdfStringHorizontalAlign textAlign = PdfStringHorizontalAlign.Left;
                string textAnchor = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("text-anchor"));
                // A missing or unrecognized text-anchor keeps Left.
                switch (textAnchor)
                {
                    case "start":
                        textAlign = PdfStringHorizontalAlign.Left;
                        break;
                    case "middle":
                        textAlign = PdfStringHorizontalAlign.Center;
                        break;
                    case "end":
                        textAlign = PdfStringHorizontalAlign.Right;
                        break;
                }

                // Bottom is kept for baseline and for any other value. alignment-baseline is read
                // only when dominant-baseline resolves to an empty string.
                PdfStringVerticalAlign textBaseLine = PdfStringVerticalAlign.Bottom;
                string dominantBaseline = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("dominant-baseline"));
                if (dominantBaseline == "")
                {
                    dominantBaseline = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("alignment-baseline"));
                }
                switch (dominantBaseline)
                {
                    case "baseline":
                        textBaseLine = PdfStringVerticalAlign.Bottom;
                        break;
                    case "middle":
                    case "central":
                        textBaseLine = PdfStringVerticalAlign.Middle;
                        break;
                    case "hanging":
                        textBaseLine = PdfStringVerticalAlign.Top;
                        break;
                }

                PdfFont defFont = this.mDefaultRegularFont;

                string fontStyle = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("font-style"));
                bool italic = (fontStyle == "italic" || fontStyle == "oblique");

                string fontWeight = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("font-weight"));
                // Weights 600 to 900 count as bold; normal and 100 to 500 keep the regular or
                // italic font.
                bool bold = (fontWeight == "bold" || fontWeight == "bolder" || fontWeight == "600" || fontWeight == "700" || fontWeight == "800" || fontWeight == "900");

                if (bold && italic)
                {
                    defFont = this.mDefaultBoldItalicFont;
                }
                else if (bold)
                {
                    defFont = this.mDefaultBoldFont;
                }
                else if (italic)
                {
                    defFont = this.mDefaultItalicFont;
                }

                // The default font object is shared by all spans, so its size is swapped for this
                // span and put back at the end, and underline and strikethrough are switched off
                // after drawing. A font given with either already on loses it after the first span
                // that is drawn.
                double baseFontSize = defFont.Size;

                defFont.Size = fontSizeValue;

                string textDecoration = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("text-decoration"));
                switch (textDecoration)
                {
                    case "underline":
                        defFont.Underline = true;
                        break;
                    case "line-through":
                        defFont.Strikethrough = true;
                        break;
                }

                PdfPen pen;
                PdfBrush brush;
                // The pen and brush box is the content's advance at the new size by the font size.
                Mivoza.Pdf.Pcl.PathInfo.QuoteIcon(node, this.nameCache.GetName("stroke"), this.nameCache.GetName("fill"), new PdfVisualRectangle(x, y, defFont.ExitAssembly(node.Content), fontSizeValue), out pen, out brush);

                PdfStringLayoutOptions layoutOptions = new PdfStringLayoutOptions();
                layoutOptions.X = x;
                layoutOptions.Y = y;
                layoutOptions.HorizontalAlign = textAlign;
                layoutOptions.VerticalAlign = textBaseLine;

                PdfStringAppearanceOptions appearanceOptions = new PdfStringAppearanceOptions();
                appearanceOptions.Font = defFont;
                appearanceOptions.Brush = brush;
                appearanceOptions.Pen = pen;

                // handle sapces at end of span content
                graphics.DrawString(node.Content + " ", appearanceOptions, layoutOptions);
                // The advance includes the same appended space that is drawn, so consecutive spans
                // are separated by one space at this font size.
                Double textWidth = defFont.ExitAssembly(node.Content + " ");

                textSize.Width = dx + textWidth;
                textSize.Height = dy;

                defFont.Size = baseFontSize;
                defFont.Underline = false;
                defFont.Strikethrough = false;
            }

            // Pairs with the save made above when the transform attribute yields a matrix.
            if (node.Attributes.ContainsKey(this.nameCache.GetName("transform")) == true)
            {
                graphics.RestoreGraphicsState();
            }

            return textSize;
        }

        /// <summary>
        /// Saves state only when the element has a transform or a clip-path, and records the node
        /// in clipHandler so UnloadChildNode restores exactly that save. The transform is applied
        /// before the clip, so clip shapes lie in the element's transformed coordinates.
        /// </summary>
        private void LoadChildNode(PdfGraphics graphics, XmlNode node)
        {
            PdfMatrix matrix = Mivoza.Pdf.Pcl.PathInfo.BuildDatabase(node, this.nameCache.GetName("transform"));
            XmlNode clipNode = Mivoza.Pdf.Pcl.PathInfo.AddToolbar(node, this.nameCache.GetName("clip-path"));

            if (matrix != null || clipNode != null)
            {
                graphics.SaveGraphicsState();
                this.clipHandler[node] = true;
            }

            if (matrix != null)
            {
                graphics.MultiplyTransform(matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.TX, matrix.TY);
            }

            if (clipNode != null)
            {
                SetClip(graphics, node, clipNode);
            }
        }

        private void UnloadChildNode(PdfGraphics graphics, XmlNode node)
        {
            // Removing the entry keeps the table from growing and prevents a second restore for
            // the same node.
            if (this.clipHandler.ContainsKey(node))
            {
                graphics.RestoreGraphicsState();
                this.clipHandler.Remove(node);
            }
        }

        /// <summary>
        /// Builds one clip path from the path and rect children of clipRoot, using the same path
        /// parser and rounded-corner rules as drawn shapes; other child elements add nothing. A
        /// clip root with no such children yields an empty path, which is still set as the clip.
        /// </summary>
        private void SetClip(PdfGraphics graphics, XmlNode node, XmlNode clipRoot)
        {
            XmlNode clipChild = null;

            PdfPath clipPath = new PdfPath();
            for (int i = 0; i < clipRoot.ChildNodes.Count; i++)
            {
                clipChild = clipRoot.ChildNodes[i];

                if (clipChild.Name.Value == "path")
                {
                    string pathData = null;
                    clipChild.Attributes.TryGetValue(this.nameCache.GetName("d"), out pathData);
                    // Path children without d are skipped.
                    if (pathData != null)
                    {
                        ResolveDevice(clipPath, pathData);
                    }
                }

                if (clipChild.Name.Value == "rect")
                {
                    double x = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(clipChild, this.nameCache.GetName("x"), 0d);
                    double y = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(clipChild, this.nameCache.GetName("y"), 0d);
                    double width = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(clipChild, this.nameCache.GetName("width"), 0d);
                    double height = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(clipChild, this.nameCache.GetName("height"), 0d);
                    double rx = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(clipChild, this.nameCache.GetName("rx"), 0d);
                    double ry = Mivoza.Pdf.Pcl.PathInfo.SplitMenu(clipChild, this.nameCache.GetName("ry"), 0d);

                    // Same radius rules as EnterRect: a missing radius copies the other, both are
                    // capped at half the side, and rects with a zero or negative size add nothing.
                    if (width > 0d && height > 0d)
                    {
                        if (rx > 0d || ry > 0d)
                        {
                            if (rx <= 0d)
                            {
                                rx = ry;
                            }
                            if (ry <= 0d)
                            {
                                ry = rx;
                            }

                            if (rx > width / 2d)
                            {
                                rx = width / 2d;
                            }
                            if (ry > height / 2d)
                            {
                                ry = height / 2d;
                            }

                            clipPath.AddRoundRectangle(x, y, width, height, rx * 2d, ry * 2d);
                        }
                        else
                        {
                            clipPath.AddRectangle(x, y, width, height);
                        }
                    }
                }
            }

            // clip-rule is read from the clipPath element first and otherwise resolved from the
            // clipped element. Only "evenodd" selects even-odd; anything else gives non-zero
            // winding.
            string clipRule = null;
            clipRoot.Attributes.TryGetValue(this.nameCache.GetName("clip-rule"), out clipRule);

            if (clipRule == null)
            {
                clipRule = Mivoza.Pdf.Pcl.PathInfo.ResolveReference(node, this.nameCache.GetName("clip-rule"));
            }

            graphics.SetClip(clipPath, clipRule == "evenodd" ? PdfFillMode.EvenOdd : PdfFillMode.NonZeroWinding);
        }
    }
}
