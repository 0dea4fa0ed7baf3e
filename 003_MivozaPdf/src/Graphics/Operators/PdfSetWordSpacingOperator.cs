/*
 * Holds one word-spacing number, 0 unless set, and passes it with the stream to
 * ControlSerializer.DetachAspect before the base RegisterConnection.
 */
using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfSetWordSpacingOperator : PdfContentStreamOperator
	{
		public PdfSetWordSpacingOperator() : base(PdfContentStreamOperatorType.SetWordSpacing)
		{

		}

		public PdfSetWordSpacingOperator(double wordSpacing) : base(PdfContentStreamOperatorType.SetWordSpacing)
		{
			WordSpacing = wordSpacing;
		}

		public double WordSpacing
		{
			get;
			set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            ControlSerializer.DetachAspect(stream, WordSpacing);
            base.RegisterConnection (stream);
        }
	}
}
