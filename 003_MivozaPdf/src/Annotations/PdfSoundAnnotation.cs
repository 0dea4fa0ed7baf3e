using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;
using System.IO;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Represents annotation that contains a sound recording.
	/// </summary>
	public class PdfSoundAnnotation : PdfMarkupAnnotation
	{
		private PdfCosStream soundStream;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfSoundAnnotation" /> class.
		/// </summary>
		public PdfSoundAnnotation()
		{
			// A new annotation starts as a 20 by 20 rectangle at the origin with a black /C array
			// and the Note icon name.
			OpenBookmark[PdfNames.Subtype] = PdfNames.Sound;
			OpenBookmark[PdfNames.Name] = PdfNames.Note;
			OpenBookmark[PdfNames.Rect] = new PdfCosArray(0, 0, 20, 20);
			OpenBookmark[PdfNames.C] = new PdfCosArray(0, 0, 0);            
			soundStream = new PdfCosStream();
			OpenBookmark[PdfNames.Sound] = soundStream;
			// The /Type entry is written after the stream is attached; both constructors set it,
			// so the stream is always tagged as a sound object.
			soundStream[PdfNames.Type] = PdfNames.Sound;
			annotationType = PdfAnnotationType.Sound;
			NoZoom = true;
			NoRotate = true;
            Print = true; 
			// Builds the appearance once the dictionary entries above exist, since it reads them.
			NavigateOptions();
		}

		internal PdfSoundAnnotation(PdfCosDictionary annotationDictionary)
			: base(annotationDictionary)
		{
			annotationType = PdfAnnotationType.Sound;
			// A loaded dictionary may lack /Sound or hold a non-stream value there; either way a
			// fresh empty stream replaces it so later property access cannot hit null.
			soundStream = OpenBookmark[PdfNames.Sound] as PdfCosStream;

			if (soundStream == null)
			{
				soundStream = new PdfCosStream();
				OpenBookmark[PdfNames.Sound] = soundStream;
			}

			soundStream[PdfNames.Type] = PdfNames.Sound;
		}

		/// <summary>
		/// Gets or sets the name of an icon that is used in displaying the annotation.
		/// </summary>
		public string IconName
		{
			get
			{
				// The stored name keeps its leading slash; Substring(1) drops it before the value
				// is returned.
				string name = OpenBookmark.EditComponent("/Name", "/").Substring(1);
				return AspectContext.GenerateBitmap(name);
			}
			set
			{
				// An empty string is rejected the same way as null, with ArgumentNullException.
				if (value == null || value == "") throw new ArgumentNullException("Name");

				// Setting the current name again changes nothing and skips the appearance rebuild.
				if (value != IconName)
				{
					var isStandardName = PdfSoundAnnotationName.IsStandardName(value);

					if (isStandardName == false)
					{
						value = AspectContext.DetachAspect(value);
					}

					OpenBookmark[PdfNames.Name] = new PdfCosName(@"/" + value);

					// The appearance is rebuilt only for names that pass the standard-name check;
					// other names are stored without redrawing.
					if (isStandardName)
					{
						NavigateOptions();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the color used for the background of the annotation's popup window.
		/// </summary>
		public PdfColor InteriorColor
		{
			get
			{
				PdfColor color = null;
				PdfCosArray colorArray = OpenBookmark[PdfNames.C] as PdfCosArray;

				if (colorArray != null)
				{
					double[] colorValues = colorArray.LoadConfig();

					switch (colorValues.Length)
					{
						case 1:
							color = new PdfGrayColor(colorValues[0]);
							break;

						case 3:
							// Components are scaled from 0..1 to bytes with rounding; for example
							// 0.5 gives (byte)(128.0) = 128. Arrays of any other length give a
							// null colour.
							color = new PdfRgbColor((byte)(255 * colorValues[0] + 0.5), (byte)(255 * colorValues[1] + 0.5), (byte)(255 * colorValues[2] + 0.5));
							break;

						case 4:
							color = new PdfCmykColor(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				if (value != null)
				{
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
					{
						throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
					}

					double[] colorValues = value.ResolveReference;
					
					OpenBookmark[PdfNames.C] = new PdfCosArray(colorValues);
				}
				else
				{
					// Setting null removes /C instead of writing an empty array.
					OpenBookmark[PdfNames.C] = null;
				}
				
				NavigateOptions();
			}
		}

		/// <summary>
		/// Gets or sets the color of the border of the annotation's popup window.
		/// </summary>
		public PdfColor OutlineColor
		{
			get
			{
				// Without a stored array, or with one of unexpected length, the getter returns
				// black rather than null.
				PdfColor color = new PdfRgbColor(0, 0, 0);
				// This colour is kept under a custom key, so it does not share storage with /C
				// used by InteriorColor.
				PdfCosArray colorArray = OpenBookmark["/XFPDF:OC"] as PdfCosArray;

				if (colorArray != null)
				{
					double[] colorValues = colorArray.LoadConfig();

					switch (colorValues.Length)
					{
						case 1:
							color = new PdfGrayColor(colorValues[0]);
							break;

						case 3:
							color = new PdfRgbColor((byte)(255 * colorValues[0] + 0.5), (byte)(255 * colorValues[1] + 0.5), (byte)(255 * colorValues[2] + 0.5));
							break;

						case 4:
							color = new PdfCmykColor(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				// Unlike InteriorColor, this property cannot be cleared; null throws.
				if (value == null) throw new ArgumentNullException("OutlineColor");

				if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
				{
					throw new ArgumentOutOfRangeException("OutlineColor", "OutlineColor must be Gray, RGB or CMYK."); 
				}

				double[] colorValues = value.ResolveReference; 

				OpenBookmark["/XFPDF:OC"] = new PdfCosArray(colorValues);

				NavigateOptions();
			}
		}

		/// <summary>
		/// Gets or sets the appearance of the annotation when it is not active.
		/// </summary>
		/// <value>
		/// Must be instance of the PdfAnnotationAppearance class or null if property must not be set.
		/// </value>
		public override PdfAnnotationAppearance NormalAppearance
		{
			get { return appearance; }
			set
			{
				// Assigning the same instance does nothing, so /AP and /Rect are not rewritten.
				if (appearance != value)
				{
					appearance = value;

					if (appearance != null)
					{
						var tempAppearance = new PdfCosDictionary();
						tempAppearance[PdfNames.N] = appearance.ContentStreamContainer;
						OpenBookmark[PdfNames.AP] = tempAppearance;
						isStandardAppearance = false;
						
						var visualRectangle = VisualRectangle;

						if (visualRectangle != null)
						{
							// The visible rectangle is resized to the appearance size; /Rect is
							// updated only when the annotation is on a page, because the
							// conversion needs that page.
							visualRectangle.Width = appearance.Width;
							visualRectangle.Height = appearance.Height;

							if (page != null)
							{
								var temp = page.ConvertVisualRectangleToStandardRectangle(visualRectangle);
								OpenBookmark[PdfNames.Rect] = temp.COSObject;
							}
						}
					}
					else
					{
						OpenBookmark[PdfNames.AP] = null;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the sampling rate, in samples per second.
		/// </summary>
		public double SamplingRate
		{
			get
			{
				return soundStream.GenerateMemory("/R", 0);
			}
			set
			{
				// Zero is allowed here, while channels and bits per sample must be at least 1.
				if (value < 0) throw new ArgumentOutOfRangeException("SamplingRate", "SamplingRate cannot be less than zero."); 
				soundStream[PdfNames.R] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the number of sound channels.
		/// </summary>
		public int SoundChannels
		{
			get
			{
				// Returns 0 when /C is absent, even though the setter never accepts values below
				// 1.
				return soundStream.RegisterMemory("/C", 0);
			}
			set
			{
				if (value < 1) throw new ArgumentOutOfRangeException("SoundChannels", "SoundChannels cannot be less than 1."); 
				soundStream[PdfNames.C] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the number of bits per sample value. 
		/// </summary>
		public int BitsPerSample
		{
			get
			{
				return soundStream.RegisterMemory("/B", 0); 
			}
			set
			{
				if (value < 1) throw new ArgumentOutOfRangeException("BitsPerSample", "BitsPerSample cannot be less than 1.");
				soundStream[PdfNames.B] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the encoding format for the sound data. 
		/// </summary>
		public PdfSoundAnnotationDataEncoding SoundEncoding
		{
			get
			{
				PdfSoundAnnotationDataEncoding encoding = PdfSoundAnnotationDataEncoding.Raw;
				// An absent or unknown /E value falls through to Raw.
				string encodingMethod = soundStream.EditComponent("/E", "");

				switch (encodingMethod)
				{
					case "/Raw":
						encoding = PdfSoundAnnotationDataEncoding.Raw;
						break;

					case "/Signed":
						encoding = PdfSoundAnnotationDataEncoding.Signed;
						break;

					// The name is spelled with a lowercase "mu" and must match the setter below.
					case "/muLaw":
						encoding = PdfSoundAnnotationDataEncoding.MuLaw;
						break;

					case "/ALaw":
						encoding = PdfSoundAnnotationDataEncoding.ALaw;
						break;
				}

				return encoding;
			}
			set
			{
				// Raw, and any value not listed, is written as /Raw.
				string encoding = "/Raw";

				switch (value)
				{
					case PdfSoundAnnotationDataEncoding.ALaw:
						encoding = "/ALaw";
						break;

					case PdfSoundAnnotationDataEncoding.Signed:
						encoding = "/Signed";
						break;

					case PdfSoundAnnotationDataEncoding.MuLaw:
						encoding = "/muLaw";
						break;
				}
				
				soundStream[PdfNames.E] = new PdfCosName(encoding);
			}
		}

		/// <summary>
		/// Gets or sets the sampled sound.
		/// </summary>
		public byte[] SoundPayload
		{
			get
			{
				// Assumes the decoded stream is a PdfBlockStream; any other type makes the cast
				// null and the call throws.
				return (soundStream.DecodedStream as PdfBlockStream).BuildDatabase();
			}
			set
			{
				if (value == null) throw new ArgumentNullException("SoundPayload", "SoundPayload cannot be null."); 
				MemoryStream mem = new MemoryStream(value);
				// The bytes are copied into the stream before the memory stream is disposed, and
				// the Flate filter is declared for the stored data.
				soundStream.InternalStream = SymbolInvoker.CopyMenuItem(mem); 
				soundStream[PdfNames.Filter] = PdfNames.FlateDecode; // compress to save space.
				mem.Dispose(); 
				mem = null; 
			}
		}
	}
}
