/*
 * Builds the normal appearance stream of a text box widget from its field settings and writes the
 * default appearance entries the form uses. Align reads the Q entry up the Parent chain and, when
 * it changes, rebuilds the appearance through NavigateOptions. NavigateOptions sizes the box and
 * draws comb dividers. It then registers fonts both in the widget's DR dictionary and in the
 * stream's own resources, picks or auto-sizes the drawing font, and lays out the text as one line,
 * wrapped lines or comb cells. The text operators sit inside a Tx marked-content block and a text
 * object. The shared Font may be resized during layout, and its size is put back before the stream
 * is closed.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;
using ControlSerializer = Mivoza.Pdf.Pcl.ControlSerializer;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Represents a PDF text box field widget object allowing the user to enter text.
    /// </summary>
    /// <example>
    /// <para>List 1: The following example shows how to use <see cref="PdfTextBoxWidget"/> to add a text box field to a PDF document with an acroform field.</para>
    /// <code language="C#" source="..\Examples\CS\Forms\Fields\TextBoxFieldEx.cs"/>
    /// <code language="VB.NET" source="..\Examples\VB\Forms\Fields\TextBoxFieldEx.vb"/>
    /// </example>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class PdfTextBoxWidget : PdfFieldWidget
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfTextBoxWidget"/> class.
        /// </summary>
        public PdfTextBoxWidget()
        {
        }

        /// <summary>
        /// Wraps an existing widget dictionary, which is handed to the base constructor instead of
        /// creating a new one.
        /// </summary>
        internal PdfTextBoxWidget(PdfCosDictionary currentUserData) : base(currentUserData)
        {
        }

        /// <summary>
        /// The widget's field as a text box field. It is null when Field is null or is another
        /// field type, and NavigateOptions uses it without a check, so a text box field must be
        /// attached.
        /// </summary>
        internal PdfTextBoxField SaveActivator
        {
            get { return Field as PdfTextBoxField; }
        }

        /// <summary>
        /// Gets or sets an alignment (justification) that is used when displaying the text box widget.
        /// </summary>
        public PdfStringHorizontalAlign Align
        {
            // Looks for the integer Q entry first on the widget's OpenBookmark dictionary and then
            // on each Parent in turn, using -1 as the not-found marker. The nearest value wins,
            // and 0 is used when none is found. For example, a widget with no Q under a parent
            // holding Q 2 returns the alignment whose value is 2.
            get
            {
                PdfCosDictionary curDict = OpenBookmark[PdfNames.Parent] as PdfCosDictionary;
                int align = OpenBookmark.RegisterMemory(PdfNames.Q, -1);
                while (align == -1 && curDict != null)
                {
                    align = curDict.RegisterMemory(PdfNames.Q, -1);
                    curDict = curDict[PdfNames.Parent] as PdfCosDictionary;
                }

                if (align == -1)
                {
                    align = 0;
                }

                return (PdfStringHorizontalAlign) align;
            }
            set
            {
                // Compares against the inherited value, so assigning the alignment already in
                // effect writes nothing. Otherwise Q is stored on this widget's own dictionary,
                // overriding any parent value, and the appearance is rebuilt to match.
                if (value != Align)
                {
                    OpenBookmark[PdfNames.Q] = new PdfCosNumber((int) value);
                    NavigateOptions();
                }
            }
        }

        /// <summary>
        /// Regenerates the normal appearance stream from scratch on every call, so it must run
        /// again after any setting that affects the drawing changes, as the Align setter does. The
        /// steps run in a fixed order: box size and border, comb dividers, font registration, font
        /// size choice, then text placement inside the text object opened and closed here.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        internal override void NavigateOptions()
        {
            // With an empty widget rectangle no appearance is built, and the current one is not
            // touched.
            if (SplitConnection.IsEmpty)
            {
                return;
            }

            PdfStandardRectangle rect = SplitConnection;
            int rotation = Rotation;
            double width = rect.Width;
            double height = rect.Height;
            //for variable text fields the appearance needs to be regenerated
            switch (rotation)
            {
                // A quarter-turn rotation swaps the box sides: a 100 by 20 rectangle rotated 90
                // lays out text in a box 20 wide and 100 high. Other rotations keep the sides as
                // they are.
                case 90:
                case 270:
                case -90:
                case -270:
                    double tmp = width;
                    width = height;
                    height = tmp;
                    break;
            }

            NormalAppearance = new PdfAnnotationAppearance(width, height);
            NormalAppearance.Graphics.CheckView();

            PdfCosArray matrix = ViewFile();
            appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;
            ResolveAction(appearance);

            // SortOutline returns four insets, read here as left, bottom, right and top. The
            // rectangle passed to ReduceDirectory is the box shrunk by them: a 100 by 20 box with
            // insets of 1 gives 1, 1, 98, 18.
            double[] inset = SortOutline(appearance, false);

            FormConverter.ReduceDirectory(appearance.Graphics.AllocateDrive.InternalStream, inset[0], inset[1],
                width - inset[0] - inset[2], height - inset[1] - inset[3], 0d);
            FormConverter.DisconnectGroup(appearance.Graphics.AllocateDrive.InternalStream);

            double charSize = 0;
            // Comb fields split the full width into MaxLength equal cells, so width 100 and
            // MaxLength 5 give 20-unit cells. Divider lines at 20, 40, 60 and 80 are drawn only
            // when the field dictionary has an /XFld entry and the left inset is positive.
            if (SaveActivator.Comb)
            {
                //spread characters evenly
                charSize = width / SaveActivator.MaxLength;
                if (SaveActivator.ToggleSelection["/XFld"] != null && inset[0] > 0)
                {
                    PdfPen pen = new PdfPen(BorderColor, 1d);
                    for (int i = 1; i < SaveActivator.MaxLength; i++)
                    {
                        appearance.Graphics.DrawLine(pen, i * charSize, 0, i * charSize, height);
                    }
                }
            }

            //save default appearance
            if (Font == null)
            {
                // Without a font the stream holds only the border and dividers: no DA, resources
                // or text are written.
                return;
            }

            PdfCosDictionary dr = OpenBookmark[PdfNames.DR] as PdfCosDictionary;
            if (dr == null)
            {
                dr = new PdfCosDictionary();
                OpenBookmark[PdfNames.DR] = dr;
            }

            // Fonts already listed in the DR font dictionary are kept.
            PdfCosDictionary fonts = dr[PdfNames.Font] as PdfCosDictionary ?? new PdfCosDictionary();
            dr[PdfNames.Font] = fonts;
            // Registers Font under its resource name in DR. This is the font the field's DA names,
            // and it may differ from the font used to draw inside the stream below.
            fonts[Font.ResolveAssembly] = Font.ChangeResource;

            // The field's DA is written from Font before any auto-sizing, so a Font size of 0 is
            // kept there while the stream gets a concrete size.
            string generic = AllocateServer(Font, TextColor);
            OpenBookmark[PdfNames.DA] = new PdfCosString(generic);

            //get appearance stream font
            string text = SaveActivator.Text ?? "";
            // An explicitly set appearanceFont is used as is and is only passed the text through
            // DisconnectGroup. Otherwise Font is used, and a TrueType Font is swapped for a
            // RecreateFont copy when the text holds a character above 255, such as the euro sign
            // at 8364, or when ResolveFunction.FormatClient rejects the text.
            PdfFont appearanceFont = this.appearanceFont;
            if (appearanceFont == null)
            {
                appearanceFont = Font;
                if (appearanceFont is PdfTrueTypeFont font)
                {
                    bool charOutOfTrueTypeRange = false;
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] > 255)
                        {
                            charOutOfTrueTypeRange = true;
                            break;
                        }
                    }

                    if (charOutOfTrueTypeRange || !font.ResolveFunction.FormatClient(text))
                    {
                        appearanceFont = font.RecreateFont();
                        appearanceFont.DisconnectGroup(text);
                    }
                }
            }
            else
            {
                appearanceFont.DisconnectGroup(text);
            }

            // The stream's own resource and font dictionaries are created on demand, and the font
            // actually used to draw is registered there under its resource name.
            PdfCosDictionary resources = appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (resources == null)
            {
                resources = new PdfCosDictionary();
                appearance.ContentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary fontsDict = resources[PdfNames.Font] as PdfCosDictionary;
            if (fontsDict == null)
            {
                fontsDict = new PdfCosDictionary();
                resources[PdfNames.Font] = fontsDict;
            }

            fontsDict[appearanceFont.ResolveAssembly] = appearanceFont.ChangeResource;

            // ProcSet is replaced with a fresh five-name array on every call rather than merged
            // with an existing one.
            PdfCosArray procset = new PdfCosArray();
            procset.Add(PdfNames.PDF);
            procset.Add(PdfNames.Text);
            procset.Add(PdfNames.ImageC);
            procset.Add(PdfNames.ImageB);
            procset.Add(PdfNames.ImageI);
            resources[PdfNames.ProcSet] = procset;

            // Opens the marked-content block and the text object. Both are closed by the ET and
            // EMC written at the end, so every text operator must come between them.
            ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "/Tx BMC\nBT\n");

            string defaultAppearance = AllocateServer(appearanceFont, TextColor);
            // A Font size of 0 means auto size. The drawing font is set to 10, and for a non-empty
            // single line it is scaled so the text fits width minus 4: text measuring 200 at size
            // 10 in a 104-wide box gives scale 0.5 and size 5, raised to 4 if smaller. If the
            // bounding-box height at that size reaches the box height, the size is cut to 80
            // percent of the height: 1200 units at size 20 is 24 against height 20, giving about
            // 13.3.
            bool forceFontSize = Font.Size == 0;
            if (forceFontSize)
            {
                appearanceFont.Size = 10; //auto size on single line won't work with font size 0
                if (!SaveActivator.Multiline && text != "")
                {
                    //calculate autosize
                    double autoSize = appearanceFont.ExitAssembly(text);
                    double autoSizeScale = (width - 4) / autoSize;
                    appearanceFont.Size = appearanceFont.Size * autoSizeScale;
                    if (appearanceFont.Size < 4)
                    {
                        appearanceFont.Size = 4;
                    }

                    double verticalSize = (appearanceFont.Metrics.BoundingBox.URY -
                                           appearanceFont.Metrics.BoundingBox.LLY) *
                                          appearanceFont.Size / 1000d;
                    if (verticalSize >= height)
                    {
                        appearanceFont.Size = appearanceFont.Size * (0.8 * height) / verticalSize;
                    }
                }

                // The stream's DA is rebuilt with the computed size, while the field's DA written
                // earlier still carries size 0.
                defaultAppearance = AllocateServer(appearanceFont, TextColor);
            }

            ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, defaultAppearance);
            ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "\n");

            // xfaForm is true when the form's ListAspect dictionary has an XFA entry. It only
            // changes the first-line position of multiline text.
            bool xfaForm = Field.Form != null &&
                           Field.Form.ListAspect[PdfNames.XFA] != null; //we need to add linebreaks based on the field width
            List<string> words = null;
            double lineHeightOffset = 0;
            double characterSizeMultiplier = 1.2f;
            // Multiline text is split into lines that fit width minus 4, with long words forced to
            // wrap. The first line sits at height - 2 - 1.2 * size from the bottom, e.g. 50 - 2 -
            // 12 = 36 at size 10. For XFA forms it sits at height - 1 - ResolveReference.
            if (SaveActivator.Multiline)
            {
                //prepare words
                PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
                layout.Width = width - 4;
                layout.ForceLongWordsWrap = true;
                words = PcitureAttribute.DetachAspect(text, appearanceFont, layout);

                if (!xfaForm)
                {
                    lineHeightOffset = height - 2 - appearanceFont.Size * characterSizeMultiplier;
                }
                else
                {
                    lineHeightOffset = height - 1 - appearanceFont.ResolveReference;
                }
            }
            else
            {
                words = new List<string>();
                words.Add(text);

                // A single line is centred vertically with (height - ResolveReference) / 2. When
                // the font's descent depth, -size * Descent / 1000, is larger, that depth is used
                // instead. If ascent plus descent exceed the height, the depth is scaled to its
                // share of the height: size 10, Descent -200 and Ascent 800 give depth 2 and total
                // 10, so a box 8 high gives 8 * 2 / 10 = 1.6.
                lineHeightOffset = (height - appearanceFont.ResolveReference) / 2;
                if (appearanceFont.Metrics != null)
                {
                    double maximumFit = -appearanceFont.Size * appearanceFont.Metrics.Descent / 1000;
                    if (maximumFit > lineHeightOffset)
                    {
                        lineHeightOffset = maximumFit;
                        double topMaximumFit = appearanceFont.Size * appearanceFont.Metrics.Ascent / 1000;
                        if (topMaximumFit + maximumFit > height)
                        {
                            lineHeightOffset = height * maximumFit / (topMaximumFit + maximumFit);
                        }
                    }
                }
            }

            // A negative offset, which happens when the font is taller than the box, is replaced
            // by 1.
            if (lineHeightOffset < 0)
            {
                lineHeightOffset = 1;
            }

            //print text
            double horizontalStart = inset[0] * 2;
            double lastHorizontalOffset = 0;
            if (!SaveActivator.Comb)
            {
                // Td takes offsets from the previous line start, so x is given relative to the
                // last start, and each line after the first moves down by 1.2 times the size. Left
                // and Justified start at the larger of twice the left inset and 2, and Center at
                // (width - lineWidth) / 2. Right starts at width - (rightInset + 2) - lineWidth,
                // e.g. 100 - 3 - 30 = 67.
                for (int i = 0; i < words.Count; i++)
                {
                    PdfStringHorizontalAlign align = Align;
                    switch (align)
                    {
                        case PdfStringHorizontalAlign.Left:
                        case PdfStringHorizontalAlign.Justified:
                            horizontalStart = Math.Max(inset[0] * 2, 2);
                            break;
                        case PdfStringHorizontalAlign.Center:
                            horizontalStart = (width - appearanceFont.ExitAssembly(words[i])) / 2;
                            break;
                        case PdfStringHorizontalAlign.Right:
                            horizontalStart = width - (inset[2] + 2) - appearanceFont.ExitAssembly(words[i]);
                            break;
                    }

                    ControlSerializer.DetachAspect(appearance.Graphics.AllocateDrive.InternalStream,
                        new double[] {horizontalStart - lastHorizontalOffset, lineHeightOffset});
                    ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "Td\n");
                    // Trailing CR and LF characters are removed from each line before encoding,
                    // and the encoded bytes are written raw between Td and Tj.
                    byte[] textBytes =
                        appearanceFont.ConnectRegistry(words[i].TrimEnd(new[] {'\r', '\n'}), false);
                    appearance.Graphics.AllocateDrive.InternalStream.Write(textBytes, 0, textBytes.Length);
                    ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, " Tj\n");

                    lastHorizontalOffset = horizontalStart;
                    lineHeightOffset = -appearanceFont.Size * characterSizeMultiplier;
                }
            }
            else
            {
                // Comb text starts at cell 0. For Right it starts at cell MaxLength - text.Length,
                // so the last character lands in the last cell. Center is not a case here and also
                // starts at cell 0.
                double firstCharacter = 0;
                switch (Align)
                {
                    case PdfStringHorizontalAlign.Left:
                        firstCharacter = 0;
                        break;
                    case PdfStringHorizontalAlign.Right:
                        firstCharacter = SaveActivator.MaxLength - text.Length;
                        break;
                }

                double lastPosition = 0;
                // Each character is centred in its cell: index 2 in 20-unit cells with a glyph 6
                // wide sits at 40 + 7 = 47. Offsets are relative to the previous character, and
                // the vertical offset is applied only with the first Td.
                for (int i = 0; i < text.Length; i++)
                {
                    string currentCharacter = SaveActivator.Text.Substring(i, 1);
                    double currentCharSize = appearanceFont.ExitAssembly(currentCharacter);
                    double absoluteHorizontalOffset = (firstCharacter + i) * charSize + (charSize - currentCharSize) / 2;
                    double relativeHorizontalOffset = absoluteHorizontalOffset - lastPosition;

                    ControlSerializer.DetachAspect(appearance.Graphics.AllocateDrive.InternalStream,
                        new double[] {relativeHorizontalOffset, lineHeightOffset});
                    ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "Td\n");
                    byte[] charBytes = appearanceFont.ConnectRegistry(text.Substring(i, 1), false);
                    appearance.Graphics.AllocateDrive.InternalStream.Write(charBytes, 0, charBytes.Length);
                    ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, " Tj\n");

                    lastPosition = absoluteHorizontalOffset;
                    lineHeightOffset = 0;
                }
            }

            // Font's size is put back to 0 only when auto-sizing changed Font itself. A recreated
            // font keeps its computed size.
            if (forceFontSize && appearanceFont == Font)
            {
                Font.Size = 0; //restore font size
            }

            // Closes the text object and the marked-content block opened earlier, then finishes
            // the stream with CompressAndClose.
            ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "ET\nEMC\n");
            appearance.Graphics.CompressAndClose();
        }
    }
}
