/*
 * Builds and paints a widget annotation for a radio button. The public constructor fills a new
 * annotation dictionary with default entries, a font and 1 by 1 appearances. The two overrides
 * paint the background and the border into an appearance passed in by the caller, and both pick
 * the same shape: an ellipse for the circle check style and a rectangle otherwise.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Class that represents PdfRadioButtonWidget object.
    /// </summary>
    public class PdfRadioButtonWidget : PdfCheckWidget
    {
        #region Constructors

        /// <summary>
        /// Creates new instance of PdfRadioButtonWidget object.
        /// </summary>
        public PdfRadioButtonWidget() : base()
        {
            // Sets widget annotation.
            OpenBookmark[PdfNames.Type] = PdfNames.Annot;
            OpenBookmark[PdfNames.Subtype] = PdfNames.Widget;
            OpenBookmark[PdfNames.H] = PdfNames.I;
            OpenBookmark[PdfNames.AS] = PdfNames.Off;
			OpenBookmark[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
			OpenBookmark[PdfNames.F] = new PdfCosNumber((double)PdfAnnotationFlags.Print);
			
            PdfCosDictionary yesNormalAppState = new PdfCosDictionary();
			yesNormalAppState[PdfNames.Yes] = PdfCosNull.EnableComponent;

			PdfCosDictionary newAppearanceDictionary = new PdfCosDictionary();
			newAppearanceDictionary[PdfNames.N] = yesNormalAppState;

			OpenBookmark[PdfNames.AP] = newAppearanceDictionary;

            // ZapfDingbats at size 1 with black text, and the 1 by 1 appearances below match the
            // default rectangle.
            Font = new PdfStandardFont(PdfStandardFontFace.ZapfDingbats, 1.0d);
            TextColor = new PdfRgbColor(0, 0, 0);
            
            CheckedStateNormalAppearance = new PdfAnnotationAppearance(1, 1);
            UncheckedStateNormalAppearance = new PdfAnnotationAppearance(1, 1);
        }

        /// <summary>
        /// Wraps an existing dictionary as it is read, without writing any of the defaults above.
        /// </summary>
        internal PdfRadioButtonWidget(PdfCosDictionary elementDictionary)
            : base(elementDictionary)
        {
        }

        #endregion

        #region Internal Methods

        internal override void ResolveAction(PdfAnnotationAppearance appearance)
        {
            // Nothing is painted when no background color is set; otherwise the shape covers the
            // whole appearance box.
            PdfColor fillColor = BackgroundColor;
            if (fillColor != null)
            {
                PdfBrush background = new PdfBrush(fillColor);

                if (CheckStyle == PdfCheckStyle.Circle)
                {
                    appearance.Graphics.DrawEllipse(background, 0, 0, appearance.Width, appearance.Height);
                }
                else
                {
                    appearance.Graphics.DrawRectangle(background, 0, 0, appearance.Width, appearance.Height);
                }
            }
        }

        internal override double[] SortOutline(PdfAnnotationAppearance appearance, bool alternateNames)
        {
            PdfColor borderColor = BorderColor;
            double borderWidth = BorderWidth;

            // Width and color are made consistent. A colored border with zero width gets width 1,
            // and a nonzero width with no color gets black, so only zero width with no color draws
            // nothing.
            if ((borderWidth == 0) && (borderColor != null))
            {
                borderWidth = 1;
            }

            if ((borderWidth != 0) && (borderColor == null))
            {
                borderColor = new PdfRgbColor(0, 0, 0);
            }

            double borderLeftWidth = 0, borderTopWidth = 0, borderRightWidth = 0, borderBottomWidth = 0;

            if (borderColor != null)
            {
                PdfPen borderStroke = new PdfPen(borderColor, borderWidth);

                if (CheckStyle == PdfCheckStyle.Circle)
                {
                    // The stroke is inset by half its width so it stays inside the box: width 2 on
                    // a 20 by 20 appearance draws at (1,1) with size 18 by 18, so the stroke
                    // covers 0 to 20.
                    appearance.Graphics.DrawEllipse(borderStroke, borderWidth / 2, borderWidth / 2, appearance.Width - borderWidth, appearance.Height - borderWidth);
                }
                else
                {
                    appearance.Graphics.DrawRectangle(borderStroke, borderWidth / 2, borderWidth / 2, appearance.Width - borderWidth, appearance.Height - borderWidth);
                }

                borderLeftWidth = borderTopWidth = borderRightWidth = borderBottomWidth = borderWidth;
            }

            // Left, top, right and bottom insets: all equal to the border width when a border was
            // drawn, and all zero otherwise.
            return new double[] { borderLeftWidth, borderTopWidth, borderRightWidth, borderBottomWidth };
        }
        #endregion
    }
}
