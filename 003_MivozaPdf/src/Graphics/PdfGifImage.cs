using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Imaging.Gif;
using Mivoza.Pdf.Pcl;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a GIF image.
	/// </summary>
	public class PdfGifImage : PdfImage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfGifImage"/> class.
		/// </summary>
		/// <param name="stream">Stream containing GIF image data.</param>
		public PdfGifImage(Stream stream) : this(stream, 0)
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfGifImage"/> class.
		/// </summary>
		/// <param name="stream">Stream containing GIF image data.</param>
		/// <param name="frameIndex">Index of GIF image frame that will be used to create PDF image.</param>
		public PdfGifImage(Stream stream, int frameIndex)
		{
			Initialize(stream, frameIndex);
		}
		private void Initialize(Stream stream, int frameIndex)
		{
			mGifDecoder = new GifDecoder();
			mGifDecoder.Decode(stream);

			mFrameCount = mGifDecoder.Descriptors.Count;
			// Starting at -1 forces the first assignment to differ from the current value, so
			// frame 0 still loads.
			mActiveFrame = -1;

			ActiveFrame = frameIndex;
		}

		/// <summary>
		/// Gets number of frames this GIF image contains.
		/// </summary>
		public int FrameCount
		{
			get
			{
				return mFrameCount;
			}
		}

		/// <summary>
		/// Gets or sets index of active frame.
		/// </summary>
		public int ActiveFrame
		{
			get
			{
				return mActiveFrame;
			}
			set
			{
				if(value != mActiveFrame)
				{
					mActiveFrame = value;
					// Out-of-range indices are clamped rather than rejected. For example, with 3
					// frames, 7 becomes 2 and -4 becomes 0.
					if(mActiveFrame > mGifDecoder.Descriptors.Count - 1)
					{
						mActiveFrame = mGifDecoder.Descriptors.Count - 1;
					}

					if(mActiveFrame < 0)
					{
						mActiveFrame = 0;
					}
	
					GifImageDescriptor gifFrame = mGifDecoder.Descriptors[mActiveFrame];
					int previewWidth = gifFrame.ImageWidth;
					int previewHeight = gifFrame.ImageHeight;
					if(previewWidth * previewHeight == 0)
					{
						throw new GifDecodeException("Invalid GIF image, width or height is zero.");
					}
	
					// The whole image stream is replaced by the frame's stream, and the typed
					// color space is then rebuilt from it. Width and Height read from the new
					// stream.
					FormatClient = gifFrame.BuildImage(false);
	
					colorSpace = PdfColorSpace.CreateFromCosColorSpace(FormatClient[PdfNames.ColorSpace]);
				}
			}
		}

		/// <summary>
		/// Gets or sets GIF image width.
		/// </summary>
		public override int Width
		{
			get
			{
				return (int)FormatClient.RegisterMemory("/Width", 0);
			}

			set
			{
				if(value <= 0)
				{
					throw new ArgumentOutOfRangeException("Width", "Width cannot be less than or equal to zero.");
				}

				FormatClient[PdfNames.Width] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets GIF image height.
		/// </summary>
		public override int Height
		{
			get
			{
				return (int)FormatClient.RegisterMemory("/Height", 0);
			}

			set
			{
				if(value <= 0)
				{
					throw new ArgumentOutOfRangeException("Height", "Height cannot be less than or equal to zero.");
				}

				FormatClient[PdfNames.Height] = new PdfCosNumber(value);
			}
		}

		#region Private Fields

		private GifDecoder mGifDecoder;
		private int mFrameCount;
		private int mActiveFrame;

		#endregion
	}
}
