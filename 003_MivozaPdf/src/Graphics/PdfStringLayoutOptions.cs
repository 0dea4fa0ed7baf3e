namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents string layout options.
	/// </summary>
	public class PdfStringLayoutOptions
	{
		#region Public Constructors

		/// <summary>
		/// Initializes new instance of PdfStringLayoutOptions class.
		/// </summary>
		public PdfStringLayoutOptions()
		{
			// A default-constructed instance has a zero-size box at the origin, aligned top-left,
			// unrotated, with long words cut instead of wrapped.
			m_HorizontalAlign = PdfStringHorizontalAlign.Left;
			m_VerticalAlign = PdfStringVerticalAlign.Top;
			m_X = 0;
			m_Y = 0;
			m_Width = 0;
			m_Height = 0;
			m_Rotation = 0;
			// LineSpacingAdjustment is not set here, so it keeps the default of 0.
			m_ForceLongWordsWrap = false;
		}

		/// <summary>
		/// Initializes new instance of PdfStringLayoutOptions class.
		/// </summary>
		public PdfStringLayoutOptions(PdfStringLayoutOptions source)
		{
			// The source must not be null, because there is no guard and a null source throws
			// NullReferenceException on the first read.
			m_HorizontalAlign = source.HorizontalAlign;
			m_VerticalAlign = source.VerticalAlign;
			m_X = source.X;
			m_Y = source.Y;
			m_Width = source.Width;
			m_Height = source.Height;
			m_Rotation = source.Rotation;
			// Every field is copied, so changing the copy never changes the source.
			m_LineSpacingAdjustment = source.LineSpacingAdjustment;
			m_ForceLongWordsWrap = source.ForceLongWordsWrap;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Text horizontal alignment within bounding rectangle.
		/// </summary>
		public PdfStringHorizontalAlign HorizontalAlign
		{
			get { return m_HorizontalAlign; }
			set { m_HorizontalAlign = value; }
		}
		
		/// <summary>
		/// Text vertical alignment within bounding rectangle.
		/// </summary>
		public PdfStringVerticalAlign VerticalAlign
		{
			get { return m_VerticalAlign; }
			set { m_VerticalAlign = value; }
		}

		/// <summary>
		/// Bounding rectangle's X value.
		/// </summary>
		public double X
		{
			get { return m_X; }
			set { m_X = value; }
		}
		
		/// <summary>
		/// Bounding rectangle Y value.
		/// </summary>
		public double Y
		{
			get { return m_Y; }
			set { m_Y = value; }
		}
		
		/// <summary>
		/// Bounding rectangle width.
		/// </summary>
		public double Width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		/// <summary>
		/// Bounding rectangle height.
		/// </summary>
		public double Height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}
		
		/// <summary>
		/// Text rotation angle in bounding rectangle.
		/// </summary>
		public double Rotation
		{
			get { return m_Rotation; }
			set { m_Rotation = value; }
		}
		
		/// <summary>
		/// Text line spacing adjustment.
		/// </summary>
		public double LineSpacingAdjustment
		{
			get { return m_LineSpacingAdjustment; }
			set { m_LineSpacingAdjustment = value; }
		}

		/// <summary>
		/// Forces word to be wrapped to the next line if it's too long to fit width.
		/// </summary>
		/// <remarks>
		/// If this option is set to false, the word wil be cut.
		/// </remarks>
		public bool ForceLongWordsWrap
		{
			get { return m_ForceLongWordsWrap; }
			set { m_ForceLongWordsWrap = value; }
		}

		#endregion

		#region Private And Internal Fields

		private PdfStringHorizontalAlign m_HorizontalAlign;
		private PdfStringVerticalAlign m_VerticalAlign;
		private double m_X;
		private double m_Y;
		private double m_Width;
		private double m_Height;
		private double m_Rotation;
		private double m_LineSpacingAdjustment;
		private bool m_ForceLongWordsWrap;
		#endregion
	}
}
