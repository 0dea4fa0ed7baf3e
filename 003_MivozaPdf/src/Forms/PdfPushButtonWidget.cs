/*
 * Keeps a push button widget's caption in the /CA entry of its /MK dictionary and draws the
 * button's normal appearance from it. Setting Caption stores the text and at once calls
 * NavigateOptions, so the appearance follows each caption change. NavigateOptions sizes the
 * appearance from the widget rectangle, swapping the sides for quarter-turn rotations, and adds
 * the caption only when a font is set.
 */
using System;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Represents PDF push button form field widget.
    /// </summary>
    public class PdfPushButtonWidget : PdfFieldWidget
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PdfPushButtonWidget class.
        /// </summary>
        public PdfPushButtonWidget()
        {
        }

        /// <summary>
        /// Wraps an existing widget dictionary, as PdfField.CreateWidget does for push button
        /// fields.
        /// </summary>
        internal PdfPushButtonWidget(PdfCosDictionary dictionary)
            : base(dictionary)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the caption of the button (the /CA entry of the /MK dictionary).
        /// </summary>
        public string Caption
        {
            get
            {
                PdfCosDictionary appearanceCharacteristicsDictionary = OpenBookmark[PdfNames.MK] as PdfCosDictionary;
                // A widget without an /MK dictionary reads as an empty caption, never null, so
                // NavigateOptions can test Length directly.
                return appearanceCharacteristicsDictionary == null ? "" : appearanceCharacteristicsDictionary.EditComponent("/CA", "");
            }
            set
            {
                PdfCosDictionary appearanceCharacteristicsDictionary = OpenBookmark[PdfNames.MK] as PdfCosDictionary;
                if (appearanceCharacteristicsDictionary == null)
                {
                    // The /MK dictionary is created on the first set, so the caption has a place
                    // to be stored.
                    appearanceCharacteristicsDictionary = new PdfCosDictionary();
                    OpenBookmark[PdfNames.MK] = appearanceCharacteristicsDictionary;
                }

                // A null caption stores null under /CA instead of a string object.
                appearanceCharacteristicsDictionary[PdfNames.CA] = value == null ? null : new PdfCosString(value);
                NavigateOptions();
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds the widget's normal appearance: background, border and the caption centred.
        /// </summary>
        internal override void NavigateOptions()
        {
            if (SplitConnection.IsEmpty)
            {
                return;
            }

            PdfStandardRectangle rect = SplitConnection;
            double width = rect.Width;
            double height = rect.Height;
            // A widget turned a quarter turn gets its appearance box in the rotated frame: a 100
            // by 20 rectangle at Rotation 90 gives an appearance 20 wide and 100 high.
            switch (Rotation)
            {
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

            PdfCosArray matrix = ViewFile();
            appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;
            ResolveAction(appearance);
            SortOutline(appearance, false);

            // Without a font, the button keeps its background and border but gets no /DA entry and
            // no caption.
            if (Font == null)
            {
                return;
            }

            OpenBookmark[PdfNames.DA] = new PdfCosString(AllocateServer(Font, TextColor));

            string caption = Caption;
            if (caption.Length > 0)
            {
                // A null TextColor falls back to black for the caption brush.
                PdfStringAppearanceOptions appearanceOptions = new PdfStringAppearanceOptions(Font, null, new PdfBrush(TextColor ?? new PdfRgbColor(0, 0, 0)));
                PdfStringLayoutOptions layoutOptions = new PdfStringLayoutOptions();
                // The layout point is the centre of the possibly swapped box, so a 20 by 100 box
                // gives (10, 50), and the text is centred on both axes around it.
                layoutOptions.X = width / 2;
                layoutOptions.Y = height / 2;
                layoutOptions.HorizontalAlign = PdfStringHorizontalAlign.Center;
                layoutOptions.VerticalAlign = PdfStringVerticalAlign.Middle;
                appearance.Graphics.DrawString(caption, appearanceOptions, layoutOptions);
            }
        }

        #endregion
    }
}
