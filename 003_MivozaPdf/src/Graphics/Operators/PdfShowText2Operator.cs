/*
 * Writes a show-text operator whose operand is an array mixing numbers and strings. The array is
 * wrapped in '[' and ']' bytes, each number goes through ControlSerializer.DetachAspect, and each
 * string goes through its own ViewFile; elements of any other type are skipped.
 */
using System;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core.Cos;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfShowText2Operator : PdfContentStreamOperator
	{
		public PdfShowText2Operator() : base(PdfContentStreamOperatorType.ShowText2)
		{

		}

		public PdfShowText2Operator(PdfCosArray text) : base(PdfContentStreamOperatorType.ShowText2)
		{
			Text = text;
		}

		public PdfCosArray Text
		{
			get;
			set;
		}


		internal override void RegisterConnection(Stream stream)
		{
			// With a null Text nothing is written, not even the brackets or the base part.
			if (Text != null)
			{
				stream.WriteByte((byte)'[');

				for (int i = 0; i < Text.Length; i++)
				{
					if (Text[i].Type == PdfCosObjectType.Number)
					{
						ControlSerializer.DetachAspect(stream, ((PdfCosNumber) Text[i]).Value);
					}
					else if (Text[i].Type == PdfCosObjectType.String)
					{
						PdfCosString cosString = Text[i] as PdfCosString;
						// BinaryValue is used when it is not null; otherwise the bytes come from
						// Component.DeleteDrive applied to Value.
						byte[] cosStringBuffer = cosString.BinaryValue != null ? cosString.BinaryValue : Component.DeleteDrive(cosString.Value);
						cosString.ViewFile(stream, cosStringBuffer);
					}
				}

				stream.WriteByte((byte)']');

				base.RegisterConnection (stream);
			}
		}
	}
}
