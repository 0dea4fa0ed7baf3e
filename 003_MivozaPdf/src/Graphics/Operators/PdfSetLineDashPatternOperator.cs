using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'd' PDF content stream operator.
	/// </summary>
	public class PdfSetLineDashPatternOperator : PdfContentStreamOperator
    {
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineDashPatternOperator"/> class.
		/// </summary>
		public PdfSetLineDashPatternOperator() : base(PdfContentStreamOperatorType.SetLineDashPattern) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineDashPatternOperator"/> class with dash array and dash phase.
		/// </summary>
		public PdfSetLineDashPatternOperator(double[] dashArray, double dashPhase) : base(PdfContentStreamOperatorType.SetLineDashPattern)
        {
			DashArray = dashArray;
			DashPhase = dashPhase;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets dash array.
		/// </summary>
		public double[] DashArray { get; set; }

		/// <summary>
		/// Gets or sets dash phase.
		/// </summary>
		public double DashPhase { get; set; }

		#endregion
		#region Methods

		/// <summary>
		/// Writes an array and then the phase. A null DashArray still writes "[]", which keeps the
		/// operand count at two.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			stream.WriteByte((byte)'[');

			if (DashArray != null)
			{
				ControlSerializer.DetachAspect(stream, DashArray);
			}

			// The space after ']' separates the array from the phase number.
			stream.WriteByte((byte)']');
			stream.WriteByte((byte)' ');
			ControlSerializer.DetachAspect(stream, DashPhase);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
