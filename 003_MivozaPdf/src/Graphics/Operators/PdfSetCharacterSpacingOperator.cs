using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF set character spacing operator.
	/// </summary>
	public class PdfSetCharacterSpacingOperator : PdfContentStreamOperator
	{
		private double characterSpacing;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfSetCharacterSpacingOperator()
			:
			base(PdfContentStreamOperatorType.SetCharacterSpacing)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="characterSpacing">Character spacing.</param>
		public
			PdfSetCharacterSpacingOperator(
			double characterSpacing)
			:
			base(PdfContentStreamOperatorType.SetCharacterSpacing)
		{
			this.characterSpacing = characterSpacing;
		}

		/// <summary>
		/// Gets or sets the character spacing.
		/// </summary>
		public
			double CharacterSpacing
		{
			get { return characterSpacing; }
			set { characterSpacing = value; }
		}

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			// The value is in unscaled text space units and is added after each glyph. 0 means no
			// extra spacing.
			ControlSerializer.DetachAspect(
				stream,
				characterSpacing);

			base.RegisterConnection(stream);
		}
	}
}
