/*
 * Plain holder for five values: a ReferenceToken, an AspectHelper, a uint, a double and an int.
 * Each sits behind a property that stores and returns its field unchanged.
 */
namespace Mivoza.Pdf.Pcl
{
	internal class DeploymentScope
	{
		/// <summary>
		/// Sets nothing, so numbers start at zero and references at null until assigned.
		/// </summary>
		internal DeploymentScope()
		{
		}

		// Properties

		private ReferenceToken referenceToken;
		internal ReferenceToken GenerateBitmap
		{
			get { return referenceToken; }
			set { referenceToken = value; }
		}

		private AspectHelper aspectHelper;
		internal AspectHelper AllocateDrive
		{
			get { return aspectHelper; }
			set { aspectHelper = value; }
		}

		private uint unsignedValue;
		internal uint CopyMenuItem
		{
			get { return unsignedValue; }
			set { unsignedValue = value; }
		}

		private double doubleValue;
		internal double ListAspect
		{
			get { return doubleValue; }
			set { doubleValue = value; }
		}

		private int intValue;
		internal int QuoteIcon
		{
			get { return intValue; }
			set { intValue = value; }
		}
	}
}
