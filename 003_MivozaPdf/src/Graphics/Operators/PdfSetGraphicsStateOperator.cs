using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
using System;
using System.IO;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'gs' PDF content stream operator.
	/// </summary>
	public class PdfSetGraphicsStateOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// The name of the graphics state entry, written as the only operand of 'gs'.
		/// </summary>
		private PdfCosName m_GraphicsStateID;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetGraphicsStateOperator"/> class.
		/// </summary>
		public PdfSetGraphicsStateOperator() : base(PdfContentStreamOperatorType.SetGraphicsState) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetGraphicsStateOperator"/> class with graphics state ID.
		/// </summary>
		public PdfSetGraphicsStateOperator(PdfCosName graphicsStateID) : base(PdfContentStreamOperatorType.SetGraphicsState)
        {
			m_GraphicsStateID = graphicsStateID;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets graphics state ID.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public PdfCosName GraphicsStateID
		{
			get => m_GraphicsStateID;
			set
			{
				if (value == null) { throw new ArgumentNullException("GraphicsStateID"); }

				m_GraphicsStateID = value;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// With no ID, neither the operand nor the operator is written, so the stream gets no
		/// partial 'gs'.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			if (GraphicsStateID != null)
			{
				ControlSerializer.AddToolbar(stream, GraphicsStateID.Value);
				// The space separates the name from the operator that follows.
				stream.WriteByte((byte)' ');
				base.RegisterConnection(stream);
			}
		}

		#endregion
	}
}
