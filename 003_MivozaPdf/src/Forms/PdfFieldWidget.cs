/*
 * Reads and writes the form-related entries of a widget annotation dictionary: border and
 * background colours and rotation in MK, border width in BS, text font and colour in the DA
 * string, visibility in F, and focus and blur actions in AA. Getters parse these entries back into
 * colours, numbers and fonts, and the setters for appearance-affecting properties also set
 * NeedAppearances on the owning form. A widget loaded from a dictionary gets its actions through
 * LoadConfig during construction and its default font through PostLoad, and the Font and TextColor
 * setters later rebuild DA from that font and the current colour. ResolveAction and SortOutline
 * write background and border geometry into an appearance stream, and WidgetIndex moves the widget
 * among the page's widgets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
    public class PdfFieldWidget : PdfAnnotation
    {
        /// <summary>
        /// Owning field, used by Flatten to detach this widget and by SetFormNeedAppearanceState to
        /// reach the form.
        /// </summary>
        PdfField field;

        /// <summary>
        /// Action stored under /Fo in the additional-actions dictionary; backs the Focus property.
        /// </summary>
        Actions.PdfAction handleFormEvent;
        /// <summary>
        /// Action stored under /Bl in the additional-actions dictionary; backs the Blur property.
        /// </summary>
        Actions.PdfAction unblurHandler;

        /// <summary>
        /// Font named in DA, resolved by PostLoad for loaded widgets or assigned through Font; its
        /// name and Size make up the Tf part whenever DA is rebuilt.
        /// </summary>
        PdfFont defaultFont;
        /// <summary>
        /// A new widget starts with a border style dictionary of width 1, the same width
        /// BorderWidth reports when no BS entry exists.
        /// </summary>
        internal PdfFieldWidget()
        {
            cosDictionary[PdfNames.Subtype] = PdfNames.Widget;
            PdfCosDictionary appearanceCharacteristicsDictionary = new PdfCosDictionary();
            appearanceCharacteristicsDictionary[PdfNames.S] = PdfNames.S;
            appearanceCharacteristicsDictionary[PdfNames.W] = new PdfCosNumber(1);

            cosDictionary[PdfNames.BS] = appearanceCharacteristicsDictionary;
            annotationType = PdfAnnotationType.Widget;
        }

        /// <summary>
        /// LoadConfig runs here, so actions already present in the dictionary are returned by Focus
        /// and Blur without being assigned.
        /// </summary>
        internal PdfFieldWidget(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.Widget;
            LoadConfig();
        }

        public PdfField Field
        {
            get { return field; }
            internal set { field = value; }
        }

        
        /// <summary>
        /// The getter returns the cached action, and the setter both caches it and registers it
        /// under /Fo so the two stay in step.
        /// </summary>
        public Actions.PdfAction Focus
        {
            get { return handleFormEvent; }
            set
            {
                handleFormEvent = value;

                RegisterAction("/Fo", handleFormEvent);
            }
        }

        
        public Actions.PdfAction Blur
        {
            get { return unblurHandler; }
            set
            {
                unblurHandler = value;

                RegisterAction("/Bl", unblurHandler);
            }
        }

       
        public PdfColor BorderColor
        {
            get
            {
                PdfColor result = null;

                var appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                if (appearanceCharacteristicsDictionary != null)
                {
                    // The colour space is inferred from the /BC component count: 1 is gray, 3 is
                    // RGB and 4 is CMYK; any other count leaves the result null.
                    var fontNameArray = appearanceCharacteristicsDictionary.OrderPackage("/BC", null);
                    if (fontNameArray != null)
                    {
                        var components = fontNameArray.LoadConfig();
                        switch (components.Length)
                        {
                            case 1:
                                result = new PdfGrayColor(components[0]);
                                break;

                            case 3:
                                // Components in the range 0 to 1 are scaled to bytes, and adding
                                // .5 before the cast rounds: 0.5 gives 127.5 + .5 = 128.
                                result = new PdfRgbColor((byte)((255 * components[0]) + .5),
                                                         (byte)((255 * components[1]) + .5),
                                                         (byte)((255 * components[2]) + .5));
                                break;

                            case 4:
                                result = new PdfCmykColor(components[0], components[1], components[2], components[3]);
                                break;
                        }
                    }
                }

                return result;
            }
            set
            {
                if (value != null)
                {
                    // Only these three spaces are accepted because the getter can tell colours
                    // apart only by component count.
                    if (value.ColorSpace.Type != PdfColorSpaceType.Gray &&
                        value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                        value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                    {
                        throw new ArgumentOutOfRangeException("BorderColor", @"BorderColor must be Gray, RGB or CMYK.");
                    }

                    PdfCosDictionary appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                    if (appearanceCharacteristicsDictionary == null)
                    {
                        appearanceCharacteristicsDictionary = new PdfCosDictionary();
                        cosDictionary[PdfNames.MK] = appearanceCharacteristicsDictionary;
                    }

                    // Components are stored as plain numbers; the colour space itself is not
                    // written, since the count alone identifies it on reading.
                    double[] components = value.ResolveReference;
                    PdfCosArray fontNameArray = new PdfCosArray(components);

                    appearanceCharacteristicsDictionary[PdfNames.BC] = fontNameArray;
                }
                else
                {
                    PdfCosDictionary appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                    if (appearanceCharacteristicsDictionary != null)
                    {
                        appearanceCharacteristicsDictionary[PdfNames.BC] = null;

                        // Clearing the last entry of MK removes MK itself, so an emptied
                        // dictionary does not stay in the annotation.
                        if (appearanceCharacteristicsDictionary.Count == 0)
                        {
                            cosDictionary[PdfNames.MK] = null;
                        }
                    }
                }

                // The form is flagged on both branches, including when the colour is cleared.
                SetFormNeedAppearanceState();
            }
        }

        
        public double BorderWidth
        {
            get
            {
                // With no BS dictionary the width is 1, matching what the default constructor
                // writes.
                double result = 1;

                PdfCosDictionary borderStyleDictionary = cosDictionary[PdfNames.BS] as PdfCosDictionary;
                if (borderStyleDictionary != null)
                {
                    result = borderStyleDictionary.GenerateMemory("/W", 1);
                }

                return result;
            }
            set
            {
                // Zero is allowed and suppresses the border drawn by SortOutline; only negative
                // widths are rejected.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("BorderWidth");
                }

                // An unchanged width writes nothing and leaves NeedAppearances alone.
                if (value != BorderWidth)
                {
                    PdfCosDictionary borderStyleDictionary = cosDictionary[PdfNames.BS] as PdfCosDictionary;
                    // A BS dictionary created here also gets its S entry, the same as the one the
                    // default constructor writes.
                    if (borderStyleDictionary == null)
                    {
                        borderStyleDictionary = new PdfCosDictionary();
                        cosDictionary[PdfNames.BS] = borderStyleDictionary;
                        borderStyleDictionary[PdfNames.S] = PdfNames.S;
                    }

                    borderStyleDictionary[PdfNames.W] = new PdfCosNumber(value);

                    SetFormNeedAppearanceState();
                }
            }
        }

        
        /// <summary>
        /// Works like BorderColor but on the /BG entry of MK, with the same component-count rules
        /// and removal of an emptied MK.
        /// </summary>
        public PdfColor BackgroundColor
        {
            get
            {
                PdfColor result = null;

                var appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                if (appearanceCharacteristicsDictionary != null)
                {
                    var fontNameArray = appearanceCharacteristicsDictionary.OrderPackage("/BG", null);
                    if (fontNameArray != null)
                    {
                        double[] components = fontNameArray.LoadConfig();
                        switch (components.Length)
                        {
                            case 1:
                                result = new PdfGrayColor(components[0]);
                                break;

                            case 3:
                                result = new PdfRgbColor((byte)((255 * components[0]) + .5),
                                                         (byte)((255 * components[1]) + .5),
                                                         (byte)((255 * components[2]) + .5));
                                break;

                            case 4:
                                result = new PdfCmykColor(components[0], components[1], components[2], components[3]);
                                break;
                        }
                    }
                }

                return result;
            }
            set
            {
                if (value != null)
                {
                    if (value.ColorSpace.Type != PdfColorSpaceType.Gray &&
                        value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                        value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                    {
                        throw new ArgumentOutOfRangeException("BackgroundColor", @"BackgroundColor must be Gray, RGB or CMYK.");
                    }

                    PdfCosDictionary appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                    if (appearanceCharacteristicsDictionary == null)
                    {
                        appearanceCharacteristicsDictionary = new PdfCosDictionary();
                        cosDictionary[PdfNames.MK] = appearanceCharacteristicsDictionary;
                    }

                    double[] components = value.ResolveReference;
                    PdfCosArray fontNameArray = new PdfCosArray(components);

                    appearanceCharacteristicsDictionary[PdfNames.BG] = fontNameArray;
                }
                else
                {
                    PdfCosDictionary appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                    if (appearanceCharacteristicsDictionary != null)
                    {
                        appearanceCharacteristicsDictionary[PdfNames.BG] = null;

                        if (appearanceCharacteristicsDictionary.Count == 0)
                        {
                            cosDictionary[PdfNames.MK] = null;
                        }
                    }
                }

                SetFormNeedAppearanceState();
            }
        }

        public PdfColor TextColor
        {
            get
            {
                PdfColor result = null;
                // The colour is parsed from the appearance string returned by DisconnectServer; an
                // empty string yields null.
                string defaultAppearance = Pcl.FunctionDictionary.DisconnectServer(cosDictionary);
                if (defaultAppearance != "")
                {
                    // Newlines and carriage returns are separators here, so operands split across
                    // lines are still found.
                    string[] appearanceArguments = defaultAppearance.Split(new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                    // Tokens are scanned from the end, so the last colour operator in the string
                    // decides the colour; for "/F1 12 Tf 0 0 1 rg" the rg case reads blue 1, green
                    // 0 and red 0, giving RGB (0, 0, 255).
                    for (int i = appearanceArguments.Length - 1; i >= 0; i--)
                    {
                        switch (appearanceArguments[i])
                        {
                            case "g":
                                // Operands are taken at fixed offsets before the operator, so
                                // double.Parse throws if one of them is not a number.
                                var gray = double.Parse(appearanceArguments[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture);
                                result = new PdfGrayColor(gray);
                                break;

                            case "rg":
                                var blue = double.Parse(appearanceArguments[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture);
                                var green = double.Parse(appearanceArguments[i - 2], NumberStyles.Float, CultureInfo.InvariantCulture);
                                var red = double.Parse(appearanceArguments[i - 3], NumberStyles.Float, CultureInfo.InvariantCulture);
                                result = new PdfRgbColor((byte)((red * 255) + .5), (byte)((green * 255) + .5), (byte)((blue * 255) + .5));
                                break;

                            case "k":
                                var black = double.Parse(appearanceArguments[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture);
                                var yellow = double.Parse(appearanceArguments[i - 2], NumberStyles.Float, CultureInfo.InvariantCulture);
                                var magenta = double.Parse(appearanceArguments[i - 3], NumberStyles.Float, CultureInfo.InvariantCulture);
                                var cyan = double.Parse(appearanceArguments[i - 4], NumberStyles.Float, CultureInfo.InvariantCulture);
                                result = new PdfCmykColor(cyan, magenta, yellow, black);
                                break;

                            // For sc, every numeric token directly before the operator is
                            // collected, stopping at the first non-number; "0.2 0.4 0.6 sc"
                            // collects three values and gives an RGB colour.
                            case "sc":
                                var foreground = new List<double>();
                                for (int j = i - 1; j >= 0; j--)
                                {
                                    double value = 0;
                                    if (double.TryParse(appearanceArguments[j], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                    {
                                        foreground.Insert(0, value);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                // Counts other than 1, 3 or 4 leave the result null, and the scan
                                // continues toward earlier operators.
                                switch (foreground.Count)
                                {
                                    case 1:
                                        result = new PdfGrayColor(foreground[0]);
                                        break;

                                    case 3:
                                        result = new PdfRgbColor((byte)((foreground[0] * 255) + .5),
												                 (byte)((foreground[1] * 255) + .5),
												                 (byte)((foreground[2] * 255) + .5));
                                        break;

                                    case 4:
                                        result = new PdfCmykColor(foreground[0], foreground[1], foreground[2], foreground[3]);
                                        break;
                                }
                                break;
                        }

                        // The first colour found while scanning backwards ends the loop.
                        if (result != null)
                        {
                            break;
                        }
                    }
                }

                return result;
            }
            set
            {
                if (value != null && value.ColorSpace.Type != PdfColorSpaceType.Gray &&
                    value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                    value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                {
                    throw new ArgumentOutOfRangeException("TextColor", @"TextColor must be Gray, RGB or CMYK.");
                }

                // DA is rebuilt from the current defaultFont, so a widget whose font was never
                // resolved gets a DA with only a colour part; a null colour gives a DA with only
                // the font part.
                buildDefaultAppearance(defaultFont, value);

                SetFormNeedAppearanceState();
            }
        }
        public override int Rotation
        {
            get
            {
                int result = 0;

                PdfCosDictionary appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                if (appearanceCharacteristicsDictionary != null)
                {
                    // Without an MK dictionary the rotation is 0.
                    result = appearanceCharacteristicsDictionary.RegisterMemory("/R", 0);
                }

                return result;
            }
            set
            {
                // Only quarter turns are accepted, and an unchanged value writes nothing and does
                // not flag the form.
                switch (value)
                {
                    case 0:
                    case 90:
                    case 180:
                    case 270:
                        if (value != Rotation)
                        {
                            PdfCosDictionary appearanceCharacteristicsDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;
                            if (appearanceCharacteristicsDictionary == null)
                            {
                                appearanceCharacteristicsDictionary = new PdfCosDictionary();
                                cosDictionary[PdfNames.MK] = appearanceCharacteristicsDictionary;
                            }

                            appearanceCharacteristicsDictionary[PdfNames.R] = new PdfCosNumber(value);

                            SetFormNeedAppearanceState();
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("Rotation");
                }
            }
        }
        public PdfFont Font
        {
            get { return defaultFont; }
            set
            {
                defaultFont = value;

                // Subsetting is switched off for TrueType fonts assigned to a widget.
                PdfTrueTypeFont pdfTTF = defaultFont as PdfTrueTypeFont;
                if (pdfTTF != null)
                {
                    pdfTTF.AllowSubsetting = false;
                }

                // TextColor reads the existing DA before buildDefaultAppearance replaces it, so
                // changing the font keeps the current text colour.
                buildDefaultAppearance(defaultFont, TextColor);

                SetFormNeedAppearanceState();
            }
        }

        /// <summary>
        /// Separate from Font: assigning it changes neither DA nor the resources.
        /// </summary>
        protected PdfFont appearanceFont;
        public PdfFont AppearanceFont
        {
            get { return appearanceFont; }
            set { appearanceFont = value; }
        }

        public PdfFieldWidgetVisibility Visibility
        {
            get
            {
                PdfFieldWidgetVisibility result = PdfFieldWidgetVisibility.Visible;

                int renderingIntent = 0x03;
                // Flags are checked in order of precedence: Hidden wins over NoView, and NoView
                // over Print; with none of them set the widget is visible but not printable.
                if (Hidden)
                {
                    renderingIntent = 0x00;
                }
                else if (NoView)
                {
                    renderingIntent = 0x01;
                }
                else if (Print)
                {
                    renderingIntent = 0x03;
                }
                else
                {
                    renderingIntent = 0x02;
                }

                switch (renderingIntent)
                {
                    case 0x03:
                        result = PdfFieldWidgetVisibility.Visible;
                        break;

                    case 0x02:
                        result = PdfFieldWidgetVisibility.VisibleNonPrintable;
                        break;

                    case 0x01:
                        result = PdfFieldWidgetVisibility.HiddenPrintable;
                        break;

                    case 0x00:
                        result = PdfFieldWidgetVisibility.Hidden;
                        break;
                }

                return result;
            }
            set
            {
                // The enum's integer value becomes the whole /F entry, replacing any other
                // annotation flags, and NeedAppearances is not set.
                cosDictionary[PdfNames.F] = new PdfCosNumber((int)value);
            }
        }

        /// <summary>
        /// Position of this widget among the widget annotations of its page, counting only widgets;
        /// for annotations [Text, Widget, Link, this] the getter returns 1. Without a page it
        /// returns -1.
        /// </summary>
        internal int WidgetIndex
        {
            get
            {
                // Starting at -1 and counting this widget itself makes the result zero-based.
                int result = -1;

                if (page != null)
                {
                    for (int i = 0; i < page.Annotations.Count; i++)
                    {
                        if (page.Annotations[i].Type == PdfAnnotationType.Widget)
                        {
                            result++;
                        }

                        if (object.ReferenceEquals(page.Annotations[i], this))
                        {
                            break;
                        }
                    }
                }

                return result;
            }
            set
            {
                // Negative targets are clamped to 0, the first widget slot.
                if (value < 0)
                {
                    value = 0;
                }

                int index = WidgetIndex;
                if (index != value && page != null)
                {
                    // Signed number of widgets to pass; the loops below turn it into a number of
                    // annotation slots, since other annotations may sit between widgets.
                    int widgetsToMove = value - index;

                    int numOfSteps = 0;

                    int annotIndex = page.Annotations.IndexOf(this);

                    // Moving back: for [W0, Link, W1, this] and target 0, widgetsToMove starts at
                    // -2, and walking from index 2 down to index 0 gives numOfSteps -3, which puts
                    // this widget in front of W0.
                    if (widgetsToMove < 0)
                    {
                        for (int i = annotIndex - 1; i >= 0; i--)
                        {
                            numOfSteps--;

                            if (page.Annotations[i].Type == PdfAnnotationType.Widget)
                            {
                                widgetsToMove++;
                            }

                            if (widgetsToMove == 0)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Moving forward: a target past the last widget ends the loop at the end
                        // of the list, so the widget moves after every remaining annotation.
                        for (int i = annotIndex + 1; i < page.Annotations.Count; i++)
                        {
                            numOfSteps++;

                            if (page.Annotations[i].Type == PdfAnnotationType.Widget)
                            {
                                widgetsToMove--;
                            }

                            if (widgetsToMove == 0)
                            {
                                break;
                            }
                        }
                    }

                    // numOfSteps counts annotation slots, not widgets.
                    page.Annotations.MoveAnnotation(this, numOfSteps);
                }
            }
        }

        public override void Flatten(PdfStructureElement structureElement)
        {
            // The page is captured before base.Flatten runs, because the removal below needs the
            // page's field list.
            PdfPage tempPage = Page;
            base.Flatten(structureElement);
            page = tempPage;

            // A field whose only widget is this one is removed from the page's fields entirely;
            // otherwise only this widget is removed from the field.
            if (field.Widgets.Count == 1)
            {
                tempPage.Fields.Remove(field);
            }
            else
            {
                field.Widgets.Remove(this);
            }

            // After flattening the widget no longer belongs to any page.
            page = null;
        }

        internal override void PostLoad()
        {
            base.PostLoad();

            string defaultAppearance = "";
            double fontSize = 0;

            // Only the font name and size are taken from DA here; the colour is read on demand by
            // TextColor.
            string sDA = Pcl.FunctionDictionary.DisconnectServer(cosDictionary);
            if (sDA != "")
            {
                // Unlike TextColor, only spaces separate tokens here.
                string[] sDAparts = sDA.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The loop does not stop at a match, so when DA holds several Tf operators the
                // first one in the string is the one kept; "/Helv 0 Tf 0 g" gives name /Helv and
                // size 0.
                for (int i = sDAparts.Length - 1; i >= 0; i--)
                {
                    if (sDAparts[i] == "Tf")
                    {
                        if ((i - 2) >= 0)
                        {
                            defaultAppearance = sDAparts[i - 2];
                        }
                        // A size that fails to parse leaves fontSize at 0.
                        double.TryParse(sDAparts[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out fontSize);
                    }
                }
            }

            if (defaultAppearance != "")
            {
                // The name token, slash included, is the key used for the lookup; without a
                // matching dictionary defaultFont stays unset.
                PdfCosDictionary defaultResourceFontDictionary = Pcl.FunctionDictionary.CheckView(cosDictionary, defaultAppearance);

                if (defaultResourceFontDictionary != null)
                {
                    defaultFont = PdfFont.RebuildContext(defaultResourceFontDictionary);
                    if (defaultFont != null)
                    {
                        // The size from DA is applied to the rebuilt font, so the Tf part written
                        // later by buildDefaultAppearance keeps it.
                        defaultFont.Size = fontSize;
                    }
                }
            }
        }

        /// <summary>
        /// base.LoadConfig runs first so the dictionary state it sets up is in place before the
        /// actions are read.
        /// </summary>
        internal override void LoadConfig()
        {
            base.LoadConfig();
            // Without an AA dictionary both action fields stay null.
            PdfCosDictionary additionalActionsDictionary = cosDictionary[PdfNames.AA] as PdfCosDictionary;
            if (additionalActionsDictionary != null)
            {
                InitAdditionalAction(additionalActionsDictionary, "/Fo", ref handleFormEvent);
                InitAdditionalAction(additionalActionsDictionary, "/Bl", ref unblurHandler);
            }
        }

        /// <summary>
        /// A changed widget property leaves the stored appearance out of date, so viewers are asked
        /// to rebuild the appearances of the form.
        /// </summary>
        private void SetFormNeedAppearanceState()
        {
            // A widget not yet attached to a field, or a field without a form, leaves nothing to
            // flag.
            if (field != null && field.Form != null)
            {
                field.Form.NeedAppearances = true;
            }
        }

        /// <summary>
        /// Builds the DA string from a font and a colour; either may be null, and with both null
        /// the result is empty.
        /// </summary>
        internal virtual string AllocateServer(PdfFont font, PdfColor textColor)
        {
            string result = "";

            if (font != null)
            {
                // Invariant culture and the 0.###### format give a dot separator and at most six
                // decimals with no trailing zeros: font name /F1 at size 12 gives "/F1 12 Tf ".
                result = string.Format(CultureInfo.InvariantCulture, "{0} {1:0.######} Tf ", font.ResolveAssembly, font.Size);
            }

            string sColor = "";
            if (textColor != null)
            {
                // The component count returned by BuildDatabase selects the operator: 1 gives g, 3
                // gives rg and 4 gives k; red (1, 0, 0) becomes "1 0 0 rg ". Any other count adds
                // no colour part.
                int components = textColor.BuildDatabase(doubleBuffer, 0);
                switch (components)
                {
                    case 1:
                        sColor = string.Format(CultureInfo.InvariantCulture, "{0:0.######} g ", doubleBuffer[0]);
                        break;

                    case 3:
                        sColor = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} rg ", doubleBuffer[0], doubleBuffer[1], doubleBuffer[2]);
                        break;

                    case 4:
                        sColor = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} k ", doubleBuffer[0], doubleBuffer[1], doubleBuffer[2], doubleBuffer[3]);
                        break;
                }
            }

            return result + sColor;
        }

        /// <summary>
        /// Writes DA and, when a font is given, makes sure the font is listed under its name in the
        /// Font subdictionary of DR, so the name in DA can be found again when the widget is
        /// loaded.
        /// </summary>
        internal void buildDefaultAppearance(PdfFont font, PdfColor textColor)
        {
            string result = AllocateServer(font, textColor);
            // DA is replaced even when font is null.
            cosDictionary[PdfNames.DA] = new PdfCosString(result);

            // Without a font, DR is left untouched.
            if (font != null)
            {
                PdfCosDictionary defaultResources = cosDictionary[PdfNames.DR] as PdfCosDictionary;
                if (defaultResources == null)
                {
                    defaultResources = new PdfCosDictionary();
                    cosDictionary[PdfNames.DR] = defaultResources;
                }

                // Fonts already listed in the Font subdictionary are kept.
                PdfCosDictionary defaultResourceFonts = defaultResources[PdfNames.Font] as PdfCosDictionary ?? new PdfCosDictionary();
                defaultResourceFonts[font.ResolveAssembly] = font.ChangeResource;

                defaultResources[PdfNames.Font] = defaultResourceFonts;
            }
        }

        
        /// <summary>
        /// With no background colour nothing is written to the appearance.
        /// </summary>
        internal virtual void ResolveAction(PdfAnnotationAppearance appearance)
        {
            PdfColor background = BackgroundColor;
            if (background != null)
            {
                double width = appearance.Width;
                double height = appearance.Height;

                // The corners (0, 0), (width, 0), (width, height) and (0, height) cover the whole
                // appearance box and are passed in this order, followed by the colour space and
                // the background's components.
                FormConverter.OrderPackage(appearance.Graphics.AllocateDrive.InternalStream, 0, 0);
                FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, width, 0);
                FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, width, height);
                FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, 0, height);
                FormConverter.DeleteMethod(appearance.Graphics.AllocateDrive.InternalStream);

                FormConverter.ResolveFunction(appearance.Graphics.AllocateDrive.InternalStream, background.ColorSpace.NavigateQueue);
                int components = background.BuildDatabase(doubleBuffer, 0);
                FormConverter.ChangeToolbox(appearance.Graphics.AllocateDrive.InternalStream, background.ColorSpace, doubleBuffer, 0, components);
                FormConverter.ReplaceActivity(appearance.Graphics.AllocateDrive.InternalStream);
            }
        }

        /// <summary>
        /// Returns the space the border takes on each side, in the order top, right, bottom, left,
        /// so callers can fit content inside it; all four are 0 when there is no border.
        /// </summary>
        internal virtual double[] SortOutline(PdfAnnotationAppearance nonPrintableAppearance, bool rebuildAppearancePath)
        {
            PdfColor borderColor = BorderColor;
            double borderWidth = BorderWidth;

            double top = 0;
            double right = 0;
            double bottom = 0;
            double left = 0;

            // A border needs both a colour and a positive width; width 0 or no BC entry draws
            // nothing.
            if (borderColor != null && borderWidth > 0)
            {
                double width = nonPrintableAppearance.Width;
                double height = nonPrintableAppearance.Height;

                // The path is inset by half the border width: for a 100 by 20 box with width 2 the
                // corners are (1, 1), (99, 1), (99, 19) and (1, 19).
                FormConverter.OrderPackage(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream, borderWidth / 2, borderWidth / 2);
                FormConverter.TestPciture(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream, width - (borderWidth / 2), borderWidth / 2);
                FormConverter.TestPciture(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream, width - (borderWidth / 2), height - (borderWidth / 2));
                FormConverter.TestPciture(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream, borderWidth / 2, height - (borderWidth / 2));
                FormConverter.DeleteMethod(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream);

                FormConverter.TestSymbol(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream, borderColor.ColorSpace.NavigateQueue);
                int components = borderColor.BuildDatabase(doubleBuffer, 0);
                FormConverter.ChangeResource(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream, borderColor.ColorSpace, doubleBuffer, 0, components);
                FormConverter.ToggleSelection(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream, borderWidth);
                FormConverter.AllocateDeployment(nonPrintableAppearance.Graphics.AllocateDrive.InternalStream);

                // The reported inset is the full border width on every side, not the half width
                // used for the path.
                top = borderWidth;
                right = borderWidth;
                bottom = borderWidth;
                left = borderWidth;
            }

            return new double[] { top, right, bottom, left };// array {top, right, bottom, left}
        }
    }
}
