/*
 * Writes a show-text operator with a single string operand. The string's bytes go to
 * Text.ViewFile, then the base RegisterConnection runs.
 */
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core.Cos;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfShowText3Operator : PdfContentStreamOperator
	{
		public PdfShowText3Operator() : base(PdfContentStreamOperatorType.ShowText3)
		{

		}

		public PdfShowText3Operator(PdfCosString text) : base (PdfContentStreamOperatorType.ShowText3)
		{
			Text = text;
		}

		public PdfCosString Text
		{
			get;
			set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            // A null Text skips both the string and the base call, so nothing reaches the stream.
            if (Text != null)
            {
				// BinaryValue is used when it is set; otherwise Component.DeleteDrive converts
				// Value.
				byte[] cosStringBuffer = Text.BinaryValue != null ? Text.BinaryValue : Component.DeleteDrive(Text.Value);
				Text.ViewFile(stream, cosStringBuffer);
                base.RegisterConnection (stream);
            }
        }
	}
}
