using System;
using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'sc' PDF content stream operator.
	/// </summary>
	public class PdfSetFillColorOperator : PdfContentStreamOperator
    {
		#region Fields

		private double[] m_ColorComponents;

		#endregion
		#region .ctors
		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFillColorOperator"/> class.
		/// </summary>
		public PdfSetFillColorOperator() : base(PdfContentStreamOperatorType.SetFillColor) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFillColorOperator"/> class with specified color components.
		/// </summary>
		public PdfSetFillColorOperator(double[] colorComponents) : base(PdfContentStreamOperatorType.SetFillColor)
        {
			m_ColorComponents = colorComponents;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets color components.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public double[] ColorComponents
		{
			get => m_ColorComponents;
			set
			{
				if (value == null) { throw new ArgumentNullException("ColorComponents"); }

				m_ColorComponents = value;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// The components are written as operands and the base call comes after them, following
		/// content-stream order.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			// The array length is not checked here, so the number of operands written equals
			// ColorComponents.Length.
			ControlSerializer.DetachAspect(stream, ColorComponents);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
