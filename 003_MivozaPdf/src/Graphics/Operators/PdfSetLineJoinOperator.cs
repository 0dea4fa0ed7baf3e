using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'j' PDF content stream operator.
	/// </summary>
	public class PdfSetLineJoinOperator : PdfContentStreamOperator
    {
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineJoinOperator"/> class.
		/// </summary>
		public PdfSetLineJoinOperator() : base(PdfContentStreamOperatorType.SetLineJoin) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineJoinOperator"/> class with line join.
		/// </summary>
		public PdfSetLineJoinOperator(PdfLineJoin lineJoin) : base(PdfContentStreamOperatorType.SetLineJoin)
        {
			LineJoin = lineJoin;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets line join.
		/// </summary>
		public PdfLineJoin LineJoin { get; set; }

		#endregion
		#region Methods

		/// <summary>
		/// The enum is written as its integer value, so the PdfLineJoin values must match the
		/// numeric join codes.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			// The integer operand precedes the operator written by the base call.
			ControlSerializer.GenerateBitmap(stream, (int)LineJoin);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
