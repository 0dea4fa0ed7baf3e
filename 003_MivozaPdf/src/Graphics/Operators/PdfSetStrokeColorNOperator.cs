using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Represent 'SCN' PDF content stream operator.
    /// </summary>
    public class PdfSetStrokeColorNOperator : PdfContentStreamOperator
    {
		#region .ctors
		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetStrokeColorNOperator"/> class.
		/// </summary>
		public PdfSetStrokeColorNOperator() : base(PdfContentStreamOperatorType.SetStrokeColorN) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetStrokeColorNOperator"/> class with specified color components.
		/// </summary>
		public PdfSetStrokeColorNOperator(double[] colorComponents, PdfCosName patternID)
			: base(PdfContentStreamOperatorType.SetStrokeColorN)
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
        /// Either part may be absent. Components go first and the pattern name last, then the
        /// operator is written through the base call.
        /// </summary>
        internal override void RegisterConnection(Stream stream)
		{
			if (ColorComponents != null)
			{
				ControlSerializer.DetachAspect(stream, ColorComponents);
			}

			// The pattern name is the last operand, so it must follow the components.
			if (PatternID != null)
			{
				ControlSerializer.AddToolbar(stream, PatternID.Value);
				stream.WriteByte((byte)' ');
			}

			base.RegisterConnection(stream);
		}

        #endregion
    }
}
