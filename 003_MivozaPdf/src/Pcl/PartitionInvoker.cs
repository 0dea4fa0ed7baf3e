using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Transforms;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// The content parser of a page transform: every parsed operator is turned into its
    /// PdfContentStreamOperator object and handed to the transform (PdfPageTransform.QuoteIcon),
    /// which writes the transformed content.
    /// </summary>
    internal class PartitionInvoker : PdfContentParser
    {
        private PdfPageTransform transform;

        internal PartitionInvoker(PdfPageTransform transform)
        {
            this.transform = transform;
        }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            PdfContentStreamOperator contentOperator = op == PdfContentStreamOperatorType.BeginImage
                ? ReadInlineImage()
                : CreateOperator(op, doubleOperands, objectOperands);

            if (contentOperator != null)
            {
                transform.QuoteIcon(contentOperator);
            }
        }

        /// <summary>
        /// Builds the operator object; doubleOperands[0] is the count of the numbers that follow it.
        /// </summary>
        private PdfContentStreamOperator CreateOperator(PdfContentStreamOperatorType op, double[] d, List<PdfCosObject> o)
        {
            int count = (int)d[0];
            PdfCosName name = o.Count > 0 ? o[0] as PdfCosName : null;

            switch (op)
            {
                case PdfContentStreamOperatorType.CCurveTo:
                    return new PdfCCurveToOperator(d[1], d[2], d[3], d[4], d[5], d[6]);
                case PdfContentStreamOperatorType.VCurveTo:
                    return new PdfVCurveToOperator(d[1], d[2], d[3], d[4]);
                case PdfContentStreamOperatorType.YCurveTo:
                    return new PdfYCurveToOperator(d[1], d[2], d[3], d[4]);
                case PdfContentStreamOperatorType.ConcatenateMatrix:
                    return new PdfConcatenateMatrixOperator(d[1], d[2], d[3], d[4], d[5], d[6]);
                case PdfContentStreamOperatorType.SetTextMatrix:
                    return new PdfSetTextMatrixOperator(d[1], d[2], d[3], d[4], d[5], d[6]);
                case PdfContentStreamOperatorType.LineTo:
                    return new PdfLineToOperator(d[1], d[2]);
                case PdfContentStreamOperatorType.MoveTo:
                    return new PdfMoveToOperator(d[1], d[2]);
                case PdfContentStreamOperatorType.Rectangle:
                    return new PdfRectangleOperator(d[1], d[2], d[3], d[4]);
                case PdfContentStreamOperatorType.MoveTextPosition:
                    return new PdfMoveTextPositionOperator(d[1], d[2]);
                case PdfContentStreamOperatorType.MoveTextPositionSetLeading:
                    return new PdfMoveTextPositionSetLeadingOperator(d[1], d[2]);
                case PdfContentStreamOperatorType.SetType3GlyphWidth:
                    return new PdfSetType3GlyphWidthOperator(d[1], d[2]);
                case PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox:
                    return new PdfSetType3GlyphWidthAndBoundingBoxOperator(d[1], d[2], d[3], d[4], d[5], d[6]);
                case PdfContentStreamOperatorType.SetCharacterSpacing:
                    return new PdfSetCharacterSpacingOperator(d[1]);
                case PdfContentStreamOperatorType.SetWordSpacing:
                    return new PdfSetWordSpacingOperator(d[1]);
                case PdfContentStreamOperatorType.SetTextHorizontalScaling:
                    return new PdfSetTextHorizontalScalingOperator(d[1]);
                case PdfContentStreamOperatorType.SetTextLeading:
                    return new PdfSetTextLeadingOperator(d[1]);
                case PdfContentStreamOperatorType.SetTextRendering:
                    return new PdfSetTextRenderingOperator((int)d[1]);
                case PdfContentStreamOperatorType.SetTextRise:
                    return new PdfSetTextRiseOperator(d[1]);
                case PdfContentStreamOperatorType.SetLineWidth:
                    return new PdfSetLineWidthOperator(d[1]);
                case PdfContentStreamOperatorType.SetLineCap:
                    return new PdfSetLineCapOperator((PdfLineCap)(int)d[1]);
                case PdfContentStreamOperatorType.SetLineJoin:
                    return new PdfSetLineJoinOperator((PdfLineJoin)(int)d[1]);
                case PdfContentStreamOperatorType.SetMiterLimit:
                    return new PdfSetMiterLimitOperator(d[1]);
                case PdfContentStreamOperatorType.SetFlatnessTolerance:
                    return new PdfSetFlatnessToleranceOperator(d[1]);
                case PdfContentStreamOperatorType.SetLineDashPattern:
                    {
                        PdfCosArray dashArray = o.Count > 0 ? o[0] as PdfCosArray : null;
                        return new PdfSetLineDashPatternOperator(dashArray != null ? dashArray.LoadConfig() : new double[0], count > 0 ? d[1] : 0);
                    }
                case PdfContentStreamOperatorType.SetGrayFill:
                    return new PdfSetGrayFillOperator(d[1]);
                case PdfContentStreamOperatorType.SetGrayStroke:
                    return new PdfSetGrayStrokeOperator(d[1]);
                case PdfContentStreamOperatorType.SetRgbFill:
                    return new PdfSetRgbFillOperator(d[1], d[2], d[3]);
                case PdfContentStreamOperatorType.SetRgbStroke:
                    return new PdfSetRgbStrokeOperator(d[1], d[2], d[3]);
                case PdfContentStreamOperatorType.SetCmykFill:
                    return new PdfSetCmykFillOperator(d[1], d[2], d[3], d[4]);
                case PdfContentStreamOperatorType.SetCmykStroke:
                    return new PdfSetCmykStrokeOperator(d[1], d[2], d[3], d[4]);
                case PdfContentStreamOperatorType.SetFillColor:
                    return new PdfSetFillColorOperator(Numbers(d));
                case PdfContentStreamOperatorType.SetStrokeColor:
                    return new PdfSetStrokeColorOperator(Numbers(d));
                case PdfContentStreamOperatorType.SetFillColorN:
                    return new PdfSetFillColorNOperator(Numbers(d), name);
                case PdfContentStreamOperatorType.SetStrokeColorN:
                    return new PdfSetStrokeColorNOperator(Numbers(d), name);
                case PdfContentStreamOperatorType.SetFillColorSpace:
                    return new PdfSetFillColorSpaceOperator(name);
                case PdfContentStreamOperatorType.SetStrokeColorSpace:
                    return new PdfSetStrokeColorSpaceOperator(name);
                case PdfContentStreamOperatorType.SetGraphicsState:
                    return new PdfSetGraphicsStateOperator(name);
                case PdfContentStreamOperatorType.SetRenderingIntent:
                    return new PdfSetRenderingIntentOperator(name);
                case PdfContentStreamOperatorType.SetShading:
                    return new PdfSetShadingOperator(name);
                case PdfContentStreamOperatorType.SetTextFontAndSize:
                    return new PdfSetTextFontAndSizeOperator(name, d[1]);
                case PdfContentStreamOperatorType.DisplayXObject:
                    {
                        // Image and form XObjects are told apart by the subtype of the resource.
                        PdfContentStreamContainer container = context as PdfContentStreamContainer;
                        PdfCosStream xObject = container != null ? container.GetXObjectResource(name) : null;
                        if (xObject != null && xObject.EditComponent("/Subtype", "") == "/Image")
                        {
                            return new PdfDisplayImageXObjectOperator(name, xObject);
                        }

                        return new PdfDisplayFormXObjectOperator(name);
                    }
                case PdfContentStreamOperatorType.BeginMarkedContent:
                    return new PdfBeginMarkedContentOperator(name);
                case PdfContentStreamOperatorType.DefineMarkedContent:
                    return new PdfDefineMarkedContentOperator(name);
                case PdfContentStreamOperatorType.BeginMarkedContentPropertyList:
                    return new PdfBeginMarkedContentPropertyListOperator(name, o.Count > 1 ? o[1] : null);
                case PdfContentStreamOperatorType.DefineMarkedContentPropertyList:
                    return new PdfDefineMarkedContentPropertyListOperator(name, o.Count > 1 ? o[1] : null);
                case PdfContentStreamOperatorType.ShowText:
                    return new PdfShowTextOperator(o.Count > 0 ? o[0] as PdfCosString : null);
                case PdfContentStreamOperatorType.ShowText2:
                    return new PdfShowText2Operator(o.Count > 0 ? o[0] as PdfCosArray : null);
                case PdfContentStreamOperatorType.ShowText3:
                    return new PdfShowText3Operator(o.Count > 0 ? o[0] as PdfCosString : null);
                case PdfContentStreamOperatorType.ShowText4:
                    return new PdfShowText4Operator(o.Count > 0 ? o[0] as PdfCosString : null, d[1], d[2]);
                default:
                    // Operators without operands (q, Q, BT, ET, paths painting, clipping, EMC...).
                    return new PdfContentStreamOperator(op);
            }
        }

        private static double[] Numbers(double[] d)
        {
            double[] numbers = new double[(int)d[0]];
            System.Array.Copy(d, 1, numbers, 0, numbers.Length);
            return numbers;
        }

        /// <summary>
        /// Reads an inline image (BI dictionary ID data EI) into its operator; the data ends at an
        /// EI that has a delimiter before and after it.
        /// </summary>
        private PdfContentStreamOperator ReadInlineImage()
        {
            PdfCosDictionary imageDictionary = currentUserData.CopyMenuItem(workBuffer, 0, 0);

            MemoryStream data = new MemoryStream();
            int current = currentUserData.CheckView.ReadByte();
            if (current == 13 && currentUserData.CheckView.Peek() == 10)
            {
                current = currentUserData.CheckView.ReadByte();
            }

            int previous = 0;
            while (current != -1)
            {
                if (current == 69)
                {
                    int next = currentUserData.CheckView.ReadByte();
                    if (next == 73 && AspectContext.DisconnectServer(currentUserData.CheckView.Peek()) &&
                        (AspectContext.DisconnectServer(previous) || previous == 62 || previous == 126))
                    {
                        break;
                    }

                    data.WriteByte((byte)current);
                    previous = current;
                    current = next;
                    continue;
                }

                data.WriteByte((byte)current);
                previous = current;
                current = currentUserData.CheckView.ReadByte();
            }

            // The white space before EI separates the data from the operator.
            byte[] bytes = data.ToArray();
            int length = bytes.Length;
            if (length > 0 && AspectContext.DisconnectServer(bytes[length - 1]))
            {
                length--;
            }

            System.Array.Resize(ref bytes, length);

            return new PdfBeginImageDataOperator(imageDictionary, bytes);
        }
    }
}
