using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a color mask.
	/// </summary>
	public class PdfColorMask : PdfImageMask
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfColorMask"/> class.
		/// </summary>
		public PdfColorMask()
		{
			// By default the range starts and ends at white, so only pure white is masked.
			mStartColor = new PdfRgbColor(255, 255, 255);
			mEndColor = new PdfRgbColor(255, 255, 255);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfColorMask"/> class.
		/// </summary>
		/// <param name="startColor">Start color of a range of colors to be masked out.</param>
		/// <param name="endColor">End color of a range of colors to be masked out.</param>
		public PdfColorMask(PdfColor startColor, PdfColor endColor)
		{
			mStartColor = startColor;
			mEndColor = endColor;
		}

		/// <summary>
		/// Gets or sets start color of a range of colors to be masked out.
		/// </summary>
		public PdfColor StartColor
		{
			get
			{
				return mStartColor;
			}

			set
			{
				mStartColor = value;
			}
		}

		/// <summary>
		/// Gets or sets end color of a range of colors to be masked out.
		/// </summary>
		public PdfColor EndColor
		{
			get
			{
				return mEndColor;
			}

			set
			{
				mEndColor = value;
			}
		}
		internal override PdfCosObject DisconnectServer()
		{
			PdfCosArray fwData = null;
			// If either color is null, the result is null and the image writes no mask entry.
			if (mStartColor != null && mEndColor != null)
			{
				double[] data1 = mStartColor.ResolveReference;
				double[] data2;
				// RGB components are rescaled to integers in the 0..255 range with rounding. For
				// example, 0.5 gives (int)(127.5 + 0.5) = 128.
				if (mStartColor.ColorSpace.Type == PdfColorSpaceType.Rgb)
				{
					data1 = new double[] {  (int)(data1[0] * 255 + 0.5),
											(int)(data1[1] * 255 + 0.5),
											(int)(data1[2] * 255 + 0.5)};
				}
				data2 = mEndColor.ResolveReference;
				if (mEndColor.ColorSpace.Type == PdfColorSpaceType.Rgb)
				{
					data2 = new double[] {  (int)(data2[0] * 255 + 0.5),
											(int)(data2[1] * 255 + 0.5),
											(int)(data2[2] * 255 + 0.5)};
				}

				fwData = new PdfCosArray();
				// Start and end values are interleaved as min/max pairs per component. If the two
				// colors have different component counts, the extra components are dropped.
				for (int i = 0, count = Math.Min(data1.Length, data2.Length); i < count; i++)
				{
					fwData.Add(new PdfCosNumber(data1[i]));
					fwData.Add(new PdfCosNumber(data2[i]));
				}
			}
			return fwData;
		}

		#region Private Fields

		private PdfColor mStartColor;
		private PdfColor mEndColor;

		#endregion
	}
}
