using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Describes PDF pattern color space.
	/// </summary>
	public class PdfPatternColorSpace : PdfColorSpace
	{
		private PdfPattern pattern;

		#region Constructor
		/// <summary>
		/// Constructs new instance of the PdfPatternColorSpace class.
		/// </summary>
		/// <param name="pattern">Pattern.</param>
		public PdfPatternColorSpace(PdfPattern pattern)
			: base(new PdfCosArray())
		{
			this.pattern = pattern;
			type = PdfColorSpaceType.Pattern;
			strokeOperator = "SCN";
			fillOperator = "scn";
			// The space array always starts with the Pattern name followed by DeviceRGB as the
			// underlying space.
			ResolveFunction.Add(PdfNames.Pattern);
			ResolveFunction.Add(PdfNames.DeviceRGB);
		}
		#endregion

		#region Internal methods

		internal PdfCosArray ResolveFunction
		{
			get
			{
				// Returns null if the base object is not a PdfCosArray; the constructor passes
				// one.
				return this.DeployFile as PdfCosArray;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Gets Pattern.
		/// </summary>
		public PdfPattern Pattern
		{
			get
			{
				return pattern;
			}
		}
		#endregion

		internal override PdfColor BatchBuildView(double[] currentUserData)
		{
			// Incoming component values are ignored; every built color refers back to this space.
			return new PdfPatternColor(this);
		}
	}
}
