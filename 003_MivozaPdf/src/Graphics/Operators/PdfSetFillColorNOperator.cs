using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'scn' PDF content stream operator.
	/// </summary>
	public class PdfSetFillColorNOperator : PdfContentStreamOperator
    {
		#region .ctors
		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFillColorNOperator"/> class.
		/// </summary>
		public PdfSetFillColorNOperator() : base(PdfContentStreamOperatorType.SetFillColorN) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFillColorNOperator"/> class with specified color components.
		/// </summary>
		public PdfSetFillColorNOperator(double[] colorComponents, PdfCosName patternID) : base(PdfContentStreamOperatorType.SetFillColorN)
        {
			ColorComponents = colorComponents;
			PatternID = patternID;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets color components.
		/// </summary>
		public double[] ColorComponents { get; set; }
		public PdfCosName PatternID { get; set; }

		#endregion
		#region Methods

		/// <summary>
		/// Either part may be absent. Components are written first and the pattern name after them,
		/// then the base call follows the operands.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			if (ColorComponents != null)
			{
				// A null array writes no numeric operands, so only the name, if any, precedes the
				// operator.
				ControlSerializer.DetachAspect(stream, ColorComponents);
			}

			// The pattern name comes after the components because a pattern name is the last
			// operand of 'scn'.
			if (PatternID != null)
			{
				ControlSerializer.AddToolbar(stream, PatternID.Value);
				// The space keeps the name apart from the next token.
				stream.WriteByte((byte)' ');
			}
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
