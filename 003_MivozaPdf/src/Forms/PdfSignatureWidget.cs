/*
 * Draws the visible appearance of a signature widget from its field's signature: a text block
 * listing the signer, reason, location and signing time. The appearance is sized to the widget
 * rectangle, with width and height swapped for quarter-turn rotations. The text goes into an /n2
 * form, which is placed with an empty /n0 form inside a 100 by 100 wrapper, and the wrapper is
 * then drawn over the whole appearance. The signature field calls NavigateOptions when its
 * signature is set to a non-null value.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;
using System.Globalization;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Class that represents PdfSignatureWidget object.
    /// </summary>
    public class PdfSignatureWidget : PdfFieldWidget
    {
        #region Constructors

        /// <summary>
        /// Creates new instance of PdfSignatureWidget object.
        /// </summary>
        public PdfSignatureWidget()
        {
        }

        internal PdfSignatureWidget(PdfCosDictionary elementDictionary) : base(elementDictionary)
        {
        }
        #endregion

        #region Internal Properties
        /// <summary>
        /// The owning field, or null when Field is not a PdfSignatureField.
        /// </summary>
        internal PdfSignatureField PrintReference
        {
            get
            {
                return Field as PdfSignatureField;
            }
        }
        #endregion

        #region Internal Methods

        internal override void NavigateOptions()
        {
            // No signature leaves the current appearance untouched; the field clears it itself in
            // that case.
            if (PrintReference.Signature == null)
            {
                return;
            }

            PdfStandardRectangle rectangle = SplitConnection;

            int pageRotation = this.Rotation;
            double pageWidth = rectangle.Width;
            double pageHeight = rectangle.Height;

            // Rotations of 90, 270, -90 and -270 swap the sides: a 200 by 50 rectangle at rotation
            // 90 gives a 50 by 200 appearance.
            switch (pageRotation)
            {
                case 90:
                case 270:
                case -90:
                case -270:
                    double temp = pageWidth;
                    pageWidth = pageHeight;
                    pageHeight = temp;
                    break;
            }


            NormalAppearance = new PdfAnnotationAppearance(pageWidth, pageHeight);

            // A zero side leaves the new appearance empty.
            if ((pageWidth == 0) || (pageHeight == 0))
            {
                return;
            }

            PdfCosArray bBoxMatrix = ViewFile();

            appearance.ContentStreamContainer[PdfNames.Matrix] = bBoxMatrix;

            PdfStandardFont textFont = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10.0d);
            PdfBrush textBrush = new PdfBrush(TextColor != null ? TextColor : new PdfRgbColor(0, 0, 0));

            PdfCosString signerName = PrintReference.Signature.DeployGroup[PdfNames.Name] as PdfCosString;
            // Each line is empty when its source is missing or empty, and empty lines are neither
            // drawn nor given vertical space.
            string signerLine = (signerName == null || string.IsNullOrEmpty(signerName.Value)) ? "" : "Digitally signed by " + signerName.Value;
            string reasonLine = string.IsNullOrEmpty(PrintReference.Signature.Reason) ? "" : "Reason: " + PrintReference.Signature.Reason;
            string locationLine = string.IsNullOrEmpty(PrintReference.Signature.Location) ? "" : "Location: " + PrintReference.Signature.Location;

            string dateTimeLine = "";

            PdfCosString cosString = PrintReference.Signature.DeployGroup[PdfNames.M] as PdfCosString;
            
            if (cosString != null)
            {
                // The /M string is converted by Pcl.Component.AllocateDrive and formatted with the
                // invariant culture.
                dateTimeLine = string.Format(CultureInfo.InvariantCulture, "{0}", Pcl.Component.AllocateDrive(cosString.Value));
            }

            double signerLineWidth = textFont.ExitAssembly(signerLine);
            double reasonLineWidth = textFont.ExitAssembly(reasonLine);
            double locationLineWidth = textFont.ExitAssembly(locationLine);
            double dateTimeLineWidth = textFont.ExitAssembly(dateTimeLine);

            // The block is as wide as the longest line plus 2, which leaves 1 unit on each side
            // because lines start at x 1.
            double enlargementWidth = Math.Max(signerLineWidth, reasonLineWidth);
            enlargementWidth = Math.Max(enlargementWidth, locationLineWidth);
            enlargementWidth = Math.Max(enlargementWidth, dateTimeLineWidth) + 2;

            PdfFormXObject n2FormXObject = new PdfFormXObject(enlargementWidth, 40.0d);
            n2FormXObject.ContentStreamContainer[PdfNames.Name] = new PdfCosName("/n2");

            // Lines are stacked 10 units apart starting at y 1, so the four possible lines sit at
            // 1, 11, 21 and 31 inside the 40 unit high form.
            double currentSignLine = 1.0d;

            if (signerLine != "")
            {
                n2FormXObject.Graphics.DrawString(signerLine, textFont, textBrush, 1, currentSignLine);

                currentSignLine += 10.0d;
            }

            if (reasonLine != "")
            {
                n2FormXObject.Graphics.DrawString(reasonLine, textFont, textBrush, 1, currentSignLine);

                currentSignLine += 10.0d;

            }

            if (locationLine != "")
            {
                n2FormXObject.Graphics.DrawString(locationLine, textFont, textBrush, 1, currentSignLine);

                currentSignLine += 10.0d;
            }

            if (dateTimeLine != "")
            {
                n2FormXObject.Graphics.DrawString(dateTimeLine, textFont, textBrush, 1, currentSignLine);

                currentSignLine += 10.0d;
            }

            PdfFormXObject n0FormXObject = new PdfFormXObject(enlargementWidth, 40.0d);
            n0FormXObject.ContentStreamContainer[PdfNames.Name] = new PdfCosName("/n0");

            // The empty /n0 form and the text form are both drawn into the full 100 by 100 wrapper
            // box, and the wrapper into the full appearance size, rather than at their natural
            // sizes.
            PdfFormXObject n0WrapperFormXObject = new PdfFormXObject(100.0d, 100.0d);
            n0WrapperFormXObject.Graphics.DrawFormXObject(n0FormXObject, 0d, 0d, n0WrapperFormXObject.Width, n0WrapperFormXObject.Height);
            n0WrapperFormXObject.Graphics.DrawFormXObject(n2FormXObject, 0d, 0d, n0WrapperFormXObject.Width, n0WrapperFormXObject.Height);

            appearance.Graphics.DrawFormXObject(n0WrapperFormXObject, 0d, 0d, pageWidth, pageHeight);
        }

        #endregion
    }
}
