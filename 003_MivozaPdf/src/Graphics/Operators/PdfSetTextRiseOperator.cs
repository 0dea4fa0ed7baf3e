/*
 * Holds one number for a set-text-rise operator and passes it to ControlSerializer.DetachAspect
 * ahead of the base RegisterConnection.
 */
using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfSetTextRiseOperator : PdfContentStreamOperator
	{
		public PdfSetTextRiseOperator() : base(PdfContentStreamOperatorType.SetTextRise)
		{

		}

		public PdfSetTextRiseOperator(double textRise) : base(PdfContentStreamOperatorType.SetTextRise)
		{
			// The textRise argument is stored in TextRendering, the only property here, and that
			// is the value RegisterConnection sends.
			TextRendering = textRise;
		}

		public double TextRendering
		{
			get;
			set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            ControlSerializer.DetachAspect(stream, TextRendering);
            base.RegisterConnection (stream);
        }
	}
}
