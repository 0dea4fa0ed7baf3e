using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
using System;
using System.IO;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'ri' PDF content stream operator. 
	/// </summary>
	public class PdfSetRenderingIntentOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// The intent name written as the only operand of 'ri'.
		/// </summary>
		private PdfCosName m_RenderingIntent;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetRenderingIntentOperator"/> class.
		/// </summary>
		public PdfSetRenderingIntentOperator() : base(PdfContentStreamOperatorType.SetRenderingIntent) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetRenderingIntentOperator"/> class with rendering intent.
		/// </summary>
		public PdfSetRenderingIntentOperator(PdfCosName renderingIntent) : base(PdfContentStreamOperatorType.SetRenderingIntent)
        {
			m_RenderingIntent = renderingIntent;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets rendering intent.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public PdfCosName RenderingIntent
		{
			get => m_RenderingIntent;
			set
			{
				if (value == null) { throw new ArgumentNullException("RenderingIntent"); }

				m_RenderingIntent = value;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// With no intent, neither the operand nor the operator is written.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			if (RenderingIntent != null)
			{
				ControlSerializer.AddToolbar(stream, RenderingIntent.Value);
				// The space separates the name from the operator.
				stream.WriteByte((byte)' ');
				base.RegisterConnection(stream);
			}
		}

		#endregion
	}
}
