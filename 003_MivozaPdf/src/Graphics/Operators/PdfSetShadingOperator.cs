using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
using System;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'sh' PDF content stream operator.
	/// </summary>
	public class PdfSetShadingOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// The source dictionary for Shading. It may be null, in which case Shading stays null.
		/// </summary>
		private PdfCosDictionaryContainer m_ShadingContainer;
		private PdfCosName m_ShadingID;
		private PdfShading m_Shading;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetShadingOperator"/> class.
		/// </summary>
		public PdfSetShadingOperator() : base(PdfContentStreamOperatorType.SetShading) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetShadingOperator"/> class with shading ID.
		/// </summary>
		public PdfSetShadingOperator(PdfCosName shadingID) : this(shadingID, null) { }

		/// <summary>
		/// The shading definition is not built here. It is created lazily from the container on
		/// first read of Shading.
		/// </summary>
		internal PdfSetShadingOperator(PdfCosName shadingID, PdfCosDictionaryContainer shadingContainer)
			: base(PdfContentStreamOperatorType.SetShading)
        {
			m_ShadingID = shadingID;
			m_ShadingContainer = shadingContainer;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets shading ID.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public PdfCosName ShadingID
        {
			get => m_ShadingID;
            set
			{
				if (value == null) { throw new ArgumentNullException("ShadingID"); }

				m_ShadingID = value;
			}
		}

		/// <summary>
		/// Gets PDF shading definition.
		/// </summary>
		public PdfShading Shading
        {
			get
			{
				// Built once and cached, so later reads return the same instance.
				if (m_Shading == null && m_ShadingContainer != null)
				{
					m_Shading = PdfShading.CreateShading(m_ShadingContainer);
				}
				return m_Shading;
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// With no ID, neither the operand nor the operator is written. Unlike colour space and
		/// font, the shading is not registered in resources here.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			if (m_ShadingID != null)
			{
				ControlSerializer.AddToolbar(stream, m_ShadingID.Value);
				stream.WriteByte((byte)' ');
				base.RegisterConnection(stream);
			}
		}

        #endregion
    }
}
