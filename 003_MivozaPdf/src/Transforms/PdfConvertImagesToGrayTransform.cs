using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Transforms
{
	/// <summary>
	/// Represents a PdfConvertImagesToGrayTransform transformation class.
	/// </summary>
	public class PdfConvertImagesToGrayTransform: PdfPageTransform
	{
		/// <summary>
		/// Initializes a new instance of the PdfConvertImagesToGrayTransform class.
		/// </summary>
		public PdfConvertImagesToGrayTransform()
		{
		}

		/// <summary>
		/// Performs page content transformation, converting displayed images to gray.
		/// </summary>
		/// <param name="input">Current operator to be transformed.</param>
		/// <param name="output">List of operators the transformation result is placed to.</param>
		protected override void TransformOperator(PdfContentStreamOperator input, System.Collections.Generic.List<PdfContentStreamOperator> output)
		{
			PdfDisplayImageXObjectOperator op = input as PdfDisplayImageXObjectOperator;

			if (op != null)
			{
				PdfCosDictionary resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;

				if (resources != null)
				{
					PdfCosDictionary XObjectDict = resources[PdfNames.XObject] as PdfCosDictionary;

					if (XObjectDict != null)
					{
						PdfCosStream imgStrm = XObjectDict[op.ImageID] as PdfCosStream;

						if (imgStrm != null)
						{
							string colorSpace = imgStrm.EditComponent("/ColorSpace", "");

							// Images with no ColorSpace entry, such as image masks, and images
							// already DeviceGray are left untouched.
							if (colorSpace != "")
							{
								if (colorSpace != "/DeviceGray")
								{
									PdfVisualImage image = PdfImageDecoder.Decode(imgStrm, true);

									PdfCosStream imageStream = OpenStream(image);

									// The image is replaced in the resource dictionary and the
									// operator itself is kept, so the page still draws the same
									// name.
									if (imageStream != null)
										XObjectDict[op.ImageID] = imageStream;
								}
							}
						}
					}
				}
			}

			output.Add(input);
		}

		PdfCosStream OpenStream(PdfVisualImage currentUserData)
		{
			PdfCosStream image = null;

			if (currentUserData.ColorSpace.Type == PdfColorSpaceType.Rgb || currentUserData.ColorSpace.Type == PdfColorSpaceType.CalRgb)
			{
				image = FormatClient(currentUserData);
			}
			else if (currentUserData.ColorSpace.Type == PdfColorSpaceType.CalGray)
			{
				// CalGray samples are already single-channel, so they are copied and compressed
				// unchanged and only the colour space becomes DeviceGray.
				image = new PdfCosStream(currentUserData.BatchBuildView.ReduceNode);
				image[PdfNames.Filter] = PdfNames.FlateDecode;
				image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
				image.InternalStream = SymbolInvoker.CopyMenuItem(currentUserData.ImageStream);
			}
			else if (currentUserData.ColorSpace.Type == PdfColorSpaceType.Indexed)
			{
				image = NavigateQueue(currentUserData);
			}
			else
			{
				image = SplitMenu(currentUserData);
			}

			if (image == null)
				return null;

			// The new data is decoded already and not predicted, so the source's Decode and
			// DecodeParms, shared through its dictionary, must not be applied to it again; a colour
			// key Mask, in the source's components, becomes a stencil mask.
			image[PdfNames.Decode] = null;
			image[PdfNames.DecodeParms] = null;
			image[PdfNames.Mask] = image[PdfNames.Mask] as PdfCosStream ?? PdfConvertToGrayTransform.CreateColorKeyMask(currentUserData);

			return image;
		}

		//convert image data to gray scheme
		private PdfCosStream FormatClient(PdfVisualImage currentUserData)
		{
			PdfBlockStream portion = new PdfBlockStream();

			if (currentUserData.BitsPerComponent == 8)
			{
				byte[] rgb = new byte[3];

				// A trailing group of fewer than 3 bytes is dropped.
				while (currentUserData.ImageStream.Read(rgb, 0, 3) == 3)
				{
					// Luminance is weighted 0.21 R + 0.72 G + 0.07 B and rounded by adding 0.5;
					// for example (255, 0, 0) gives 54.
					byte gray = ((byte)((0.21 * (double)rgb[0]) + (0.72 * (double)rgb[1]) + (0.07 * (double)rgb[2]) + 0.5));

					portion.WriteByte(gray);
				}
			}
			else if (currentUserData.BitsPerComponent == 4)
			{
				// At 4 bits two pixels take 3 bytes: the first pixel reads two bytes, and the
				// second uses the low half of the second byte plus one new byte.
				bool lower = true;

				byte pixel1 = 0;
				byte pixel2 = 0;

				byte r;
				byte g;
				byte b;

				for (int i = 0; i < currentUserData.Height; i++)
				{
					// Each row starts on a fresh pixel pair, because rows are padded to whole
					// bytes.
					lower = true;

					for (int j = 0; j < currentUserData.Width; j++)
					{
						if (lower)
						{
							pixel1 = (byte)currentUserData.ImageStream.ReadByte();
							pixel2 = (byte)currentUserData.ImageStream.ReadByte();

							// A 4-bit value is widened to 8 bits by filling the low nibble with
							// ones; for example 0xA becomes 0xAF.
							r = (byte)((pixel1 & 0xF0) | 0x0F);
							g = (byte)(((pixel1 & 0x0F) << 4) | 0x0F);
							b = (byte)((pixel2 & 0xF0) | 0x0F);
						}
						else
						{
							pixel1 = (byte)currentUserData.ImageStream.ReadByte();

							r = (byte)(((pixel2 & 0x0F) << 4) | 0x0F);
							g = (byte)((pixel1 & 0xF0) | 0x0F);
							b = (byte)(((pixel1 & 0x0F) << 4) | 0x0F);
						}

						//convert RGB to luminance
						byte gray = ((byte)((0.21 * (double)r) + (0.72 * (double)g) + (0.07 * (double)b) + 0.5));
						portion.WriteByte(gray);

						lower = !lower;
					}
				}
			}
			else
			{
				return null;
			}

			portion.Position = 0;

			PdfCosStream image = new PdfCosStream(currentUserData.BatchBuildView.ReduceNode);
			image[PdfNames.Filter] = PdfNames.FlateDecode;
			image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
			// The output is always 8 bits per component, including 4-bit input. For bit depths
			// other than 4 and 8 no image is produced.
			image[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
			image.InternalStream = SymbolInvoker.CopyMenuItem(portion);

			return image;
		}

		//convert image data to gray scheme
		private PdfCosStream NavigateQueue(PdfVisualImage currentUserData)
		{
			(currentUserData.ColorSpace as PdfIndexedColorSpace).Init();

			//convert to gray color scheme
			byte[] rgbtable = (currentUserData.ColorSpace as PdfIndexedColorSpace).RgbColorTable;
			// Only the palette is converted: each RGB triple becomes one grey entry, and the index
			// samples are copied unchanged.
			byte[] gray = new byte[rgbtable.Length / 3];
			for (int i = 0; i < gray.Length; i++)
			{
				gray[i] = (byte)((0.21 * (double)rgbtable[3 * i]) + (0.72 * (double)rgbtable[3 * i + 1]) + (0.07 * (double)rgbtable[3 * i + 2]) + 0.5);
			}

			PdfIndexedColorSpace newcs = new PdfIndexedColorSpace();
			newcs.BaseColorSpace = new PdfGrayColorSpace();
			newcs.ColorCount = gray.Length;
			newcs.ColorTable = gray;

			PdfCosStream image = new PdfCosStream(currentUserData.BatchBuildView.ReduceNode);
			image[PdfNames.Filter] = PdfNames.FlateDecode;
			image[PdfNames.ColorSpace] = newcs.DeployFile;
			image.InternalStream = SymbolInvoker.CopyMenuItem(currentUserData.ImageStream);

			return image;
		}

		//convert image data of other color spaces to gray scheme
		private PdfCosStream SplitMenu(PdfVisualImage currentUserData)
		{
			PdfBlockStream portion = new PdfBlockStream();

			//only 8 bits per component are converted
			int n = currentUserData.ColorSpace.ColorComponentCount;

			if (currentUserData.BitsPerComponent == 8)
			{
				// Components are scaled from 0–255 into 0–1 before ConvertToRgb, which writes
				// 8-bit RGB back into the first three bytes of workBuffer.
				double[] transformMatrix = new double[n];

				// workBuffer holds 4096 bytes, so a colour space with more components than that
				// does not fit in a single read.
				while (currentUserData.ImageStream.Read(workBuffer, 0, n) == n)
				{
					//need to transform 0-255 to 0-1 here
					for (int i = 0; i < n; i++)
						transformMatrix[i] = (double)workBuffer[i] / 255;

					currentUserData.ColorSpace.ConvertToRgb(transformMatrix, 0, workBuffer, 0);

					byte gray = ((byte)((0.21 * (double)workBuffer[0]) + (0.72 * (double)workBuffer[1]) + (0.07 * (double)workBuffer[2]) + 0.5));
					portion.WriteByte(gray);
				}
			}
			else
			{
				return null;
			}

			portion.Position = 0;

			PdfCosStream image = new PdfCosStream(currentUserData.BatchBuildView.ReduceNode);
			image[PdfNames.Filter] = PdfNames.FlateDecode;
			image[PdfNames.ColorSpace] = PdfNames.DeviceGray;
			image[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
			image.InternalStream = SymbolInvoker.CopyMenuItem(portion);

			return image;
		}
	}
}
