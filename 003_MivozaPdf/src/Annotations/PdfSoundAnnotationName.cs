namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Contains Sound annotation icon names.
	/// </summary>
	public class PdfSoundAnnotationName
	{
		/// <summary>
		/// Speaker.
		/// </summary>
		public const string Speaker = "Speaker";

		/// <summary>
		/// Microphone.
		/// </summary>
		public const string Microphone = "Microphone";

		internal static bool IsStandardName(string name)
		{
			// Only the two constants above count as standard; the comparison is case-sensitive.
			return (name == Speaker || name == Microphone) ? true : false;  
		}
	}
}
