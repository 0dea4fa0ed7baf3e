using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Spatial;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Base class for all images.
	/// </summary>
	public class PdfImage
	{
		internal PdfImage()
		{
			mStream = new PdfCosStream();
			mStream[PdfNames.Subtype] = PdfNames.Image;
			mOrientation = PdfImageOrientation.TopLeft;
		}

		internal PdfCosStream FormatClient
		{
			get
			{
				return mStream;
			}

			set
			{
				mStream = value;
			}
		}

		/// <summary>
		/// Gets image orientation.
		/// </summary>
		public PdfImageOrientation Orientation
		{
			get
			{
				return mOrientation;
			}

			internal set
			{
				mOrientation = value;
			}
		}

		/// <summary>
		/// Gets image width.
		/// </summary>
		public int LogicalWidth
		{
			get
			{
				// Orientations other than the four listed swap the axes. For example, a 100×50
				// image in a rotated orientation reports a logical width of 50.
				if(mOrientation == PdfImageOrientation.TopLeft || mOrientation == PdfImageOrientation.TopRight ||
					mOrientation == PdfImageOrientation.BottomLeft || mOrientation == PdfImageOrientation.BottomRight)
				{
					return Width;
				}
				return Height;
			}
		}
	
		/// <summary>
		/// Gets image height.
		/// </summary>
		public int LogicalHeight
		{
			get
			{
				if(mOrientation == PdfImageOrientation.TopLeft || mOrientation == PdfImageOrientation.TopRight ||
					mOrientation == PdfImageOrientation.BottomLeft || mOrientation == PdfImageOrientation.BottomRight)
				{
					return Height;
				}
				return Width;
			}
		}
		
		/// <summary>
		/// Gets the PDF COS dictionary for this image.
		/// </summary>
		public PdfCosDictionary CosDictionary
		{
			get
			{
				return mStream;
			}
		}
		
		/// <summary>
		/// Gets or sets image width.
		/// </summary>
		public virtual int Width
		{
			get
			{
				return (int)mStream.RegisterMemory("/Width", 0);
			}

			// The base setter ignores the value; only subclasses store it.
			set
			{

			}
		}

		/// <summary>
		/// Gets or sets image height.
		/// </summary>
		public virtual int Height
		{
			get
			{
				return (int)mStream.RegisterMemory("/Height", 0);
			}

			set
			{

			}
		}

		/// <summary>
		/// Gets or sets whether image interpolate process is on or not.
		/// </summary>
		public bool Interpolate
		{
			get
			{
				return mStream.DisconnectEmulator("/Interpolate", false);
			}

			set
			{
				mStream[PdfNames.Interpolate] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets image color space.
		/// </summary>
		public PdfColorSpace ColorSpace
		{
			get
			{
				return colorSpace;
			}

			set
			{
				colorSpace = value;
				if(colorSpace != null)
				{
					// The COS entry is kept in step with the typed value; null removes it.
					FormatClient[PdfNames.ColorSpace] = colorSpace.DeployFile;
					return;
				}
				FormatClient[PdfNames.ColorSpace] = null;
			}
		}

		/// <summary>
		/// Gets or sets BitsPerComponetn attribute for this image.
		/// </summary>
		public int BitsPerComponent
		{
			get
			{
				return (int)FormatClient.RegisterMemory("/BitsPerComponent", 0);
			}

			set
			{
				// Only the bit depths listed here are accepted; anything else throws before the
				// dictionary is changed.
				if(value != 1 && value != 2 && value != 4 && value != 8 && value != 16)
				{
					throw new ArgumentOutOfRangeException("BitsPerComponent",
						"BitsPerComponent must be 1, 2, 4, 8 or 16.");
				}

				FormatClient[PdfNames.BitsPerComponent] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets PdfImage mask.
		/// </summary>
		public PdfImageMask Mask
		{
			get
			{
				return mMask;
			}

			set
			{
				// Both mask entries are cleared first, so switching between mask kinds never
				// leaves a stale entry behind.
				mStream[PdfNames.Mask] = null;
				mStream[PdfNames.SMask] = null;
				mMask = value;
				if(mMask != null)
				{
					PdfCosObject maskCosObject = mMask.DisconnectServer();
					if(maskCosObject != null)
					{
						// Soft masks are checked first because they derive from stencil masks; a
						// soft mask would otherwise be written as a stencil.
						PdfSoftMask softMask = mMask as PdfSoftMask;
						if(softMask != null)
						{
							mStream[PdfNames.SMask] = maskCosObject;
						}
						else
						{
							PdfCosStream maskStream = maskCosObject as PdfCosStream;
							if(maskStream != null)
							{
								// A stream used as a hard mask must carry ImageMask and no color
								// space, so both are forced here even when the stream came from
								// another image.
								maskStream[PdfNames.ImageMask] = new PdfCosBoolean(true);
								maskStream[PdfNames.ColorSpace] = null;
							}
							mStream[PdfNames.Mask] = maskCosObject;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a collection of alternate images.
		/// </summary>
		public PdfAlternateImageCollection AlternateImages
		{
			get
			{
				return mAlternateImages;
			}

			set
			{
				// The entry refers to the collection's live array, so later adds and removes show
				// up without setting the property again.
				mAlternateImages = value;
				if(mAlternateImages == null)
				{
					mStream[PdfNames.Alternates] = null;
				}
				else
				{
					mStream[PdfNames.Alternates] = mAlternateImages.AddToolbar;
				}
			}
		}

		/// <summary>
		/// Gets or sets image measuring attributes.
		/// </summary>
		public PdfMeasure Measure
		{
			get
			{
				return mMeasure;
			}

			set
			{
				mMeasure = value;
				if(mMeasure != null)
				{
					// Null removes the entry, so setting null is how measurement data gets
					// detached.
					mStream[PdfNames.Measure] = mMeasure.CosDictionary;
				}
				else
				{
					mStream[PdfNames.Measure] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets georeferencing attributes.
		/// </summary>
		public PdfPointData PointData
		{
			get
			{
				return mPointData;
			}

			set
			{
				mPointData = value;
				if(mPointData != null)
				{
					mStream[PdfNames.PtData] = mPointData.CosDictionary;
				}
				else
				{
					mStream[PdfNames.PtData] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets underlying structure element.
		/// </summary>
		public PdfStructureElement StructureElement
		{
			get
			{
				return mStructureElement;
			}

			set
			{
				mStructureElement = value;
			}
		}

		#region Private Fields

		private PdfCosStream mStream;
		private PdfImageOrientation mOrientation;
		protected PdfColorSpace colorSpace;
		private PdfImageMask mMask;
		private PdfAlternateImageCollection mAlternateImages;
		private PdfMeasure mMeasure;
		private PdfPointData mPointData;
		private PdfStructureElement mStructureElement;

		#endregion
	}
}
