using System;
using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'SC' PDF content stream operator. 
	/// </summary>
	public class PdfSetStrokeColorOperator : PdfContentStreamOperator
    {
		#region Fields

		private double[] m_ColorComponents;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetStrokeColorOperator"/> class.
		/// </summary>
		public PdfSetStrokeColorOperator() : base(PdfContentStreamOperatorType.SetStrokeColor) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetStrokeColorOperator"/> class with specified color components.
		/// </summary>
		public PdfSetStrokeColorOperator(double[] colorComponents) : base(PdfContentStreamOperatorType.SetStrokeColor)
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
		/// The components are written as operands, and their count equals the array length.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, ColorComponents);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
