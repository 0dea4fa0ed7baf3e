/*
 * Writes a show-text operator with one string operand. The bytes come from BinaryValue when it is
 * set, or else from Component.DeleteDrive over Value; they go through Text.ViewFile, followed by
 * the base RegisterConnection.
 */
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core.Cos;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfShowTextOperator : PdfContentStreamOperator
	{
		public PdfShowTextOperator() : base(PdfContentStreamOperatorType.ShowText)
		{

		}

		public PdfShowTextOperator(PdfCosString text) : base(PdfContentStreamOperatorType.ShowText)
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
            // A null Text skips both the string and the base call, so nothing is written.
            if (Text != null)
            {
				byte[] cosStringBuffer = Text.BinaryValue != null ? Text.BinaryValue : Component.DeleteDrive(Text.Value);
                Text.ViewFile(stream, cosStringBuffer);
                base.RegisterConnection (stream);
            }
        }
	}
}
