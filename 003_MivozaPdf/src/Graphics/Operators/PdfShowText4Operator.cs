/*
 * Holds a string plus word and character spacing for a show-text operator. RegisterConnection
 * passes WordSpacing and then CharacterSpacing to ControlSerializer.DetachAspect, sends the string
 * bytes through Text.ViewFile, and finally calls the base. If Text is null none of this happens,
 * including the spacing values.
 */
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core.Cos;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfShowText4Operator : PdfContentStreamOperator
	{
		public PdfShowText4Operator() : base(PdfContentStreamOperatorType.ShowText4)
		{

		}

		/// <summary>
		/// The constructor takes text, word spacing, character spacing, but the output puts both
		/// spacings before the text.
		/// </summary>
		public PdfShowText4Operator(PdfCosString text, double wordSpacing, double characterSpacing) : base(PdfContentStreamOperatorType.ShowText4)
		{
			Text = text;
			WordSpacing = wordSpacing;
			CharacterSpacing = characterSpacing;
		}

		public PdfCosString Text
		{
			get;
			set;
		}

		public double WordSpacing
		{
			get;
			set;
		}

		public double CharacterSpacing
		{
			get;
			set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            if (Text != null)
            {
				ControlSerializer.DetachAspect(stream, WordSpacing, CharacterSpacing);
				byte[] cosStringBuffer = Text.BinaryValue != null ? Text.BinaryValue : Component.DeleteDrive(Text.Value);
				Text.ViewFile(stream, cosStringBuffer);
                base.RegisterConnection (stream);
            }
        }
	}
}
