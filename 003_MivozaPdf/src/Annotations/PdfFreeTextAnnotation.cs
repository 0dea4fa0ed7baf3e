namespace Mivoza.Pdf.Annotations
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using Core;
	using Core.Cos;
	using Graphics;
	using Pcl;

	/// <summary>
	/// Represents free text annotation.
	/// </summary>
	public class PdfFreeTextAnnotation : PdfMarkupAnnotation
	{
		private PdfFont font;
		protected PdfFont appearanceFont;

		/// <summary>
		/// Creates new instance of PdfFreeTextAnnotation class.
		/// </summary>
		public PdfFreeTextAnnotation()
		{
			this.OpenBookmark[PdfNames.Subtype] = PdfNames.FreeText;
			// The /DA literal matches the Courier 12 font set below, and the Font setter rewrites
			// it with the default black text colour from this string.
			this.OpenBookmark[PdfNames.DA] = new PdfCosString("/Courier 12 Tf 0 0 0 rg");

			this.BorderColor = new PdfRgbColor(0, 0, 0);
			this.BorderWidth = 1;
			// Font is assigned last because its setter reads TextColor back from /DA and rebuilds
			// the appearance using the border values just set.
			this.Font = new PdfStandardFont(PdfStandardFontFace.Courier, 12);
			this.annotationType = PdfAnnotationType.FreeText;
		}

		/// <summary>
		/// used internally.
		/// </summary>
		/// <param name="dictionary"></param>
		internal PdfFreeTextAnnotation(PdfCosDictionary dictionary)
			: base(dictionary)
		{
			this.annotationType = PdfAnnotationType.FreeText;
			// Loaded annotations pick up their font from the existing /DA and /DR instead of the
			// constructor defaults. No appearance is rebuilt here.
			this.DisableClient();
		}

		/// <summary>
		/// Gets or sets text to be displayed on the annotation appearance.
		/// </summary>
		public override string Contents
		{
			get
			{
				return base.Contents;
			}
			set
			{
				if (value != this.Contents)
				{
					if (value != null)
					{
						this.OpenBookmark[PdfNames.Contents] = new PdfCosString(value);
					}
					else
					{
						this.OpenBookmark[PdfNames.Contents] = null;
					}

					this.NavigateOptions();
				}
			}
		}

		/// <summary>
		/// Gets or sets Appearance font of the annotation.
		/// </summary>
		public PdfFont AppearanceFont
		{
			get
			{
				return this.appearanceFont;
			}
			set
			{
				this.appearanceFont = value;
			}
		}

		/// <summary>
		/// Gets or sets interior color of the annotation. if value is null, no color is used.
		/// Must be Gray, RGB or CMYK.
		/// </summary>
		public PdfColor InteriorColor
		{
			get
			{
				PdfColor color = null;

				PdfCosArray arr = OpenBookmark[PdfNames.C] as PdfCosArray;
				if (arr != null)
				{
					//Color space is determined by number of elements (1=Gray, 3=RGB, 4=CMYK) in an array
					double[] elements = arr.LoadConfig();
					switch (elements.Length)
					{
						case 1:
							//4.9.7.1: The length of the C array specified for an annotation shall determine the colour space in which the colour shall be defined.
							//The following cases shall be supported:
							// 0: Transparent
							// 1: DeviceGray
							// 3: DeviceRGB
							// 4: DeviceCMYK
							color = new PdfGrayColor(elements[0]);
							break;
						case 3:
							// Components in 0..1 scale to bytes with rounding, for example 0.5
							// gives 128. Values outside that range wrap when cast to byte.
							color = new PdfRgbColor(
								(byte)(255 * elements[0] + 0.5),
								(byte)(255 * elements[1] + 0.5),
								(byte)(255 * elements[2] + 0.5)
							);
							break;
						case 4:
							color = new PdfCmykColor(elements[0], elements[1], elements[2], elements[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				if (value != null)
				{
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray
						&& value.ColorSpace.Type != PdfColorSpaceType.Rgb
						&& value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
					{
						throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
					}

					double[] colorValue = value.ResolveReference;
					this.OpenBookmark[PdfNames.C] = new PdfCosArray(colorValue);
				}
				else
				{
					this.OpenBookmark[PdfNames.C] = null;
				}

				this.NavigateOptions();
			}
		}

		/// <summary>
		/// Gets or sets border color of the annotation. if value is null, no color is used.
		/// Must be Gray, RGB or CMYK.
		/// </summary>
		public PdfColor BorderColor
		{
			get
			{
				PdfColor borderColor = null;

				PdfCosDictionary bs = this.OpenBookmark[PdfNames.BS] as PdfCosDictionary;
				if (bs != null)
				{
					PdfCosArray arr = bs[PdfNames.BC] as PdfCosArray;
					if (arr != null)
					{
						//Color space is determined by number of elements (1=Gray, 3=RGB, 4=CMYK) in an array
						double[] elements = arr.LoadConfig();
						switch (elements.Length)
						{
							case 1:
								borderColor = new PdfGrayColor(elements[0]);
								break;
							case 3:
								borderColor = new PdfRgbColor(
									(byte)(255 * elements[0] + 0.5),
									(byte)(255 * elements[1] + 0.5),
									(byte)(255 * elements[2] + 0.5)
								);
								break;
							case 4:
								borderColor = new PdfCmykColor(elements[0], elements[1], elements[2], elements[3]);
								break;
						}
					}
				}

				return borderColor;
			}
			set
			{
				PdfCosDictionary bs = this.OpenBookmark[PdfNames.BS] as PdfCosDictionary;
				if (bs == null)
				{
					bs = new PdfCosDictionary();
					this.OpenBookmark[PdfNames.BS] = bs;
					// A newly created border style dictionary gets /S /S, which is solid style.
					bs[PdfNames.S] = PdfNames.S;
				}

				if (value != null)
				{
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray
						&& value.ColorSpace.Type != PdfColorSpaceType.Rgb
						&& value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
					{
						throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
					}

					double[] colorValue = value.ResolveReference;
					bs[PdfNames.BC] = new PdfCosArray(colorValue);
				}
				else
				{
					bs[PdfNames.BC] = null;
				}

				this.NavigateOptions();
			}
		}

		/// <summary>
		/// Gets or sets width of the annotation border.
		/// </summary>
		public double BorderWidth
		{
			get
			{
				double width = 1;

				PdfCosDictionary bs = this.OpenBookmark[PdfNames.BS] as PdfCosDictionary;
				if (bs != null)
				{
					// A missing /W means width 1, the same default the PDF border style uses.
					width = bs.GenerateMemory("/W", 1);
				}

				return width;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("BorderWidth");
				}

				// Setting the same width does not trigger a redraw.
				if (value != this.BorderWidth)
				{
					PdfCosDictionary bs = this.OpenBookmark[PdfNames.BS] as PdfCosDictionary;
					if (bs == null)
					{
						bs = new PdfCosDictionary();
						this.OpenBookmark[PdfNames.BS] = bs;
						bs[PdfNames.S] = PdfNames.S;
					}

					bs[PdfNames.W] = new PdfCosNumber(value);

					this.NavigateOptions();
				}
			}
		}

		/// <summary>
		/// Gets or sets font to be used for the annotation appearance.
		/// </summary>
		public PdfFont Font
		{
			get
			{
				return this.font;
			}
			set
			{
				this.font = value;
				// Setting the font keeps the current text colour by reading it back from /DA
				// before that string is replaced.
				this.SetDefaultAppearance(this.font, this.TextColor);
				this.NavigateOptions();
			}
		}

		/// <summary>
		/// Gets or sets Text color of the annotation.
		/// </summary>
		public PdfColor TextColor
		{
			get
			{
				PdfColor textColor = null;

				//Defined in addition to PDF specification.
				//DA key contains text color information required to generate appearance for the annotation.

				//sample: /Courier 12 Tf 1 0 0 rg
				//sample: /Helv 0 Tf 0 g

				string da = FunctionDictionary.DisconnectServer(this.OpenBookmark);
				if (da != "")
				{
					string[] elements = da.Split(new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

					//reading backward
					for (int i = elements.Length - 1; i >= 0; i--)
					{
						double g;
						double r, b;
						double c, m, y, k;

						switch (elements[i])
						{
							case "g":
								// The TryParse results are ignored, so an operand that cannot be
								// parsed gives 0 for that component.
								double.TryParse(
									elements[i - 1],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out g
								);
								textColor = new PdfGrayColor(g);
								break;
							case "rg":
								double.TryParse(
									elements[i - 1],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out b
								);
								double.TryParse(
									elements[i - 2],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out g
								);
								double.TryParse(
									elements[i - 3],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out r
								);

								textColor = new PdfRgbColor(
									(byte)(r * 255 + 0.5),
									(byte)(g * 255 + 0.5),
									(byte)(b * 255 + 0.5)
								);
								break;
							case "k":
								double.TryParse(
									elements[i - 1],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out k
								);
								double.TryParse(
									elements[i - 2],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out y
								);
								double.TryParse(
									elements[i - 3],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out m
								);
								double.TryParse(
									elements[i - 4],
									NumberStyles.Float,
									CultureInfo.InvariantCulture,
									out c
								);

								textColor = new PdfCmykColor(c, m, y, k);
								break;
							case "sc":
								List<double> colorValues = new List<double>();

								//sample: [0.1 0.23 0.45] sc
								for (int j = i - 1; j >= 0; j--)
								{
									double v = 0;
									// Unlike the other branches this parse uses the current
									// culture, and it stops at the first token that is not a
									// number. Component counts other than 1, 3 or 4 give no
									// colour, and the scan goes on to earlier tokens.
									if (!double.TryParse(
										elements[j],
										out v))
									{
										break;
									}

									colorValues.Insert(0, v);
								}

								switch (colorValues.Count)
								{
									case 1:
										textColor = new PdfGrayColor(colorValues[0]);
										break;
									case 3:
										textColor = new PdfRgbColor(
											(byte)(colorValues[0] * 255 + 0.5),
											(byte)(colorValues[1] * 255 + 0.5),
											(byte)(colorValues[2] * 255 + 0.5)
										);
										break;
									case 4:
										textColor = new PdfCmykColor(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
										break;
								}
								break;
						}

						if (textColor != null)
						{
							break;
						}
					}
				}

				return textColor;
			}
			set
			{
				if (value != null
						&& value.ColorSpace.Type != PdfColorSpaceType.Gray
						&& value.ColorSpace.Type != PdfColorSpaceType.Rgb
						&& value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
				{
					throw new ArgumentOutOfRangeException("TextColor", "TextColor must be Gray, RGB or CMYK.");
				}

				this.SetDefaultAppearance(this.font, value);
				this.NavigateOptions();
			}
		}

		/// <summary>
		/// used internally.
		/// </summary>
		internal override PdfStandardRectangle SplitConnection
		{
			get
			{
				return base.SplitConnection;
			}
			set
			{
				base.SplitConnection = value;

				this.NavigateOptions();
			}
		}

		/// <summary>
		/// used internally.
		/// </summary>
		internal override void DisableClient()
		{
			base.DisableClient();

			//Defined in addition to PDF specification.
			//DA key contains information required to generate appearance for the annotation.

			//sample: /Courier 12 Tf 1 0 0 rg
			//sample: /Helv 0 Tf 0 g

			//get the font
			string fontResource = "";
			double fontSize = 0;
			string da = FunctionDictionary.DisconnectServer(this.OpenBookmark);
			if (da != "")
			{
				// Splitting on '/' as well strips the name prefix, so it is added back when the
				// font key is rebuilt. The last Tf in the string wins because later matches
				// overwrite earlier ones.
				string[] elements = da.Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);

				//reading backward
				for (int i = elements.Length - 1; i >= 0; i--)
				{
					if (elements[i] == "Tf")
					{
						//two before Tf is font name
						if (i - 2 >= 0)
						{
							fontResource = "/" + elements[i - 2];
						}

						//one before Tf is font size
						double.TryParse(
							elements[i - 1],
							NumberStyles.Float,
							CultureInfo.InvariantCulture,
							out fontSize
						);
					}
				}
			}

			if (fontResource != "")
			{
				//set font as in /DA entry
				PdfCosDictionary cache = FunctionDictionary.CheckView(this.OpenBookmark, fontResource);
				if (cache != null)
				{
					this.font = PdfFont.RebuildContext(cache);
					if (this.font != null)
					{
						this.font.Size = fontSize;
					}
				}
			}
		}

		/// <summary>
		/// /DA defines information needed to generate an appearance stream.
		/// Example: "/Courier 12 Tf 1 0 0 rg".
		/// </summary>
		private void SetDefaultAppearance(PdfFont font, PdfColor color)
		{
			string daValue = this.FormatDefaultAppearance(font, color);
			this.OpenBookmark[PdfNames.DA] = new PdfCosString(daValue);

			//defines resource font
			if (font != null)
			{
				PdfCosDictionary dr = this.OpenBookmark[PdfNames.DR] as PdfCosDictionary;
				if (dr == null)
				{
					dr = new PdfCosDictionary();
					this.OpenBookmark[PdfNames.DR] = dr;
				}

				PdfCosDictionary fontDict = new PdfCosDictionary();
				fontDict[font.ResolveAssembly] = font.ChangeResource;

				dr[PdfNames.Font] = fontDict;
			}
		}

		/// <summary>
		/// /DA defines information needed to generate an appearance stream.
		/// Example: "/Courier 12 Tf 1 0 0 rg".
		/// </summary>
		private string FormatDefaultAppearance(PdfFont font, PdfColor color)
		{
			string daFont = "";
			if (font != null)
			{
				// Numbers are written with the invariant culture and up to six decimals, so a
				// decimal comma never reaches the content stream. Example: size 12 gives "/F1 12
				// Tf " for a font named /F1.
				daFont = String.Format(CultureInfo.InvariantCulture, "{0} {1:0.######} Tf ",
					font.ResolveAssembly,
					font.Size
				);
			}

			string daColor = "";
			if (color != null)
			{
				double[] c = color.ResolveReference;
				switch (c.Length)
				{
					case 1:
						daColor = String.Format(CultureInfo.InvariantCulture, "{0:0.######} g ", c[0]);
						break;
					case 3:
						daColor = String.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} rg ", c[0], c[1], c[2]);
						break;
					case 4:
						daColor = String.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} k ", c[0], c[1], c[2], c[3]);
						break;
				}
			}

			// Either part may be empty, so a null font or a null colour just leaves out its
			// operator.
			return daFont + daColor;
		}

		/// <summary>
		/// Rebuilds the appearance of the annotation.
		/// </summary>
		internal override void NavigateOptions()
		{
			// When the rectangle reports CheckView the appearance is left as it was, so setters
			// still store their values but nothing is redrawn.
			if (this.SplitConnection.IsEmpty)
			{
				return;
			}

			PdfStandardRectangle rect = this.SplitConnection;
			int rotate = this.Rotation;
			double width = rect.Width;
			double height = rect.Height;
			// For 90 and 270 degree rotations the appearance is built in the unrotated frame, so
			// width and height swap; ViewFile's matrix then turns the result onto the page
			// rectangle.
			switch (rotate)
			{
				case 90:
				case 270:
				case -90:
				case -270:
					double t = width;
					width = height;
					height = t;
					break;
			}

			this.NormalAppearance = new PdfAnnotationAppearance(width, height);

			//required to access graphics of the appearance
			this.NormalAppearance.Graphics.CheckView();

			// The Matrix has to be set on the new stream before drawing, so the swapped width and
			// height map back to the rotated rectangle.
			this.appearance.ContentStreamContainer[PdfNames.Matrix] = this.ViewFile();

			//Font requires appearance container to save font resource
			PdfCosDictionary resources = this.appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if (resources == null)
			{
				resources = new PdfCosDictionary();
				this.appearance.ContentStreamContainer[PdfNames.Resources] = resources;
			}

			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);
			procSet.Add(PdfNames.Text);
			procSet.Add(PdfNames.ImageC);
			procSet.Add(PdfNames.ImageB);
			procSet.Add(PdfNames.ImageI);
			resources[PdfNames.ProcSet] = procSet;

			// An ExtGState is only written for opacities from 0 up to but not including 1. It sets
			// both stroke (CA) and fill (ca) alpha and is selected by name before any drawing, so
			// it covers the border, fill and text.
			if (this.Opacity < 1 && this.Opacity >= 0)
			{
				//gs
				PdfCosDictionaryContainer gs = new PdfCosDictionaryContainer();
				gs[PdfNames.Type] = PdfNames.ExtGState; //optional
				gs[PdfNames.CA] = new PdfCosNumber(this.Opacity);
				gs[PdfNames.ca] = new PdfCosNumber(this.Opacity);

				PdfCosDictionary states = new PdfCosDictionary();
				states["/Opacity"] = gs;

				resources[PdfNames.ExtGState] = states;

				ControlSerializer.AddToolbar(this.appearance.Graphics.AllocateDrive.InternalStream, "/Opacity gs\r\n");
			}

			// DrawBorder returns the insets it used (all equal to the border width, or all zero
			// when no border is drawn). They size the clip rectangle and the text inset.
			double[] outlines = this.DrawBorder(appearance, false);

			//create border path
			FormConverter.ReduceDirectory(
				this.appearance.Graphics.AllocateDrive.InternalStream,
				outlines[0],
				outlines[1],
				width - outlines[0] - outlines[2],
				height - outlines[1] - outlines[3],
				0
			);
			// The clip path is set before the interior fill, so the fill painted over the full box
			// shows only inside the border.
			FormConverter.DisconnectGroup(this.appearance.Graphics.AllocateDrive.InternalStream);

			//fill interior, if required
			PdfColor fillColor = this.InteriorColor;
			if (fillColor != null)
			{
				this.FillInterior(this.appearance, fillColor);
			}

			if (this.font == null)
			{
				return;
			}

			//add font to DR
			PdfCosDictionary dr = this.OpenBookmark[PdfNames.DR] as PdfCosDictionary;
			if (dr == null)
			{
				dr = new PdfCosDictionary();
				this.OpenBookmark[PdfNames.DR] = dr;
			}

			// /DR is rebuilt with only the current DA font on each rebuild, so any earlier font
			// entries are dropped.
			PdfCosDictionary fontResources = new PdfCosDictionary();
			dr[PdfNames.Font] = fontResources;
			fontResources[this.font.ResolveAssembly] = this.font.ChangeResource;

			//add font and color to DA for appearance generation
			string daValue = this.FormatDefaultAppearance(this.font, this.TextColor);
			this.OpenBookmark[PdfNames.DA] = new PdfCosString(daValue);

			string apValue = this.Contents ?? "";

			//if appearance font is not set, use DA font
			PdfFont apFont = this.appearanceFont;
			if (apFont == null)
			{
				apFont = this.font;

				//if a TrueType font is set and it cannot encode the text, use its alternative font
				PdfTrueTypeFont ttf = apFont as PdfTrueTypeFont;
				if (ttf != null)
				{
					//true if the value contains characters above 255.
					bool convertible = false;
					// apValue comes from Contents, and is an empty string once Contents is
					// cleared.
					for (int i = 0; i < apValue.Length; i++)
					{
						if (apValue[i] > 255)
						{
							convertible = true;
							break;
						}
					}

					// The alternative font is also used when the font's own check rejects the
					// text. DisconnectGroup is then called on whichever font was chosen, so it is
					// registered for the exact characters drawn.
					if (convertible || !ttf.ResolveFunction.FormatClient(apValue))
					{
						apFont = ttf.RecreateFont();
					}

					apFont.DisconnectGroup(apValue);
				}
			}
			else
			{
				apFont.DisconnectGroup(apValue);
			}

			//add font to AP resources
			PdfCosDictionary apFontResources = resources[PdfNames.Font] as PdfCosDictionary;
			if (apFontResources == null)
			{
				apFontResources = new PdfCosDictionary();
				resources[PdfNames.Font] = apFontResources;
			}
			apFontResources[apFont.ResolveAssembly] = apFont.ChangeResource;

			//text
			//BMC
			ControlSerializer.AddToolbar(this.appearance.Graphics.AllocateDrive.InternalStream, "/Tx BMC\nBT\n");

			//set font size and color
			string apDaValue = this.FormatDefaultAppearance(apFont, this.TextColor);
			ControlSerializer.AddToolbar(this.appearance.Graphics.AllocateDrive.InternalStream, apDaValue);
			ControlSerializer.AddToolbar(this.appearance.Graphics.AllocateDrive.InternalStream, "\n");

			//apply text
			List<string> content = null;
			double apY = 0;
			double lineAdj = 1.2f;

			// apply layout to measure text
			PdfStringLayoutOptions options = new PdfStringLayoutOptions();
			options.Width = width;
			content = PcitureAttribute.DetachAspect(apValue, apFont, options);

			//draw each of the content values starting from the highest point
			apY = height - apFont.Size;
			if (apY < 0)
			{
				apY = 1;
			}

			double x = outlines[0] * 2;
			double vx = 0;
			for (int i = 0; i < content.Count; i++)
			{
				// The horizontal inset is twice the border width, with a floor of 2 points: a 1 pt
				// border gives x = 2, a 3 pt border gives x = 6.
				x = Math.Max(outlines[0] * 2, 2);

				// Because vx holds the previous x, subtracting it makes the x offset zero on every
				// line after the first; only the first Td carries the inset.
				ControlSerializer.DetachAspect(
					this.appearance.Graphics.AllocateDrive.InternalStream,
					new double[] { x - vx, apY }
				);

				ControlSerializer.AddToolbar(this.appearance.Graphics.AllocateDrive.InternalStream, "Td\n");

				// Trailing CR/LF left by the line breaker is trimmed so it is not encoded as
				// glyphs in the Tj string.
				byte[] cache = (apFont.ConnectRegistry(content[i].TrimEnd(new char[] { '\r', '\n' }), false));
				this.appearance.Graphics.AllocateDrive.InternalStream.Write(cache, 0, cache.Length);

				ControlSerializer.AddToolbar(this.appearance.Graphics.AllocateDrive.InternalStream, " Tj\n");

				vx = x;

				//new Y value.
				apY = -(apFont.Size) * lineAdj;
			}

			//ET
			ControlSerializer.AddToolbar(this.appearance.Graphics.AllocateDrive.InternalStream, "ET\nEMC\n");
			this.appearance.Graphics.CompressAndClose();
		}

		/// <summary>
		/// Writes border outline into an annotation
		/// </summary>
		/// <param name="appearance">Annotation Appearance</param>
		/// <returns>Border widths: left, top, right, bottom</returns>
		private double[] DrawBorder(PdfAnnotationAppearance appearance, bool interior)
		{
			PdfColor borderColor = this.BorderColor;
			double width = this.BorderWidth;
			double left = 0;
			double top = 0;
			double right = 0;
			double bottom = 0;

			if (borderColor != null && width > 0)
			{
				double annotWidth = appearance.Width;
				double annotHeight = appearance.Height;
				// The stroke runs along the centre line half a width in from each edge, so the
				// whole line stays inside the box.
				FormConverter.OrderPackage(appearance.Graphics.AllocateDrive.InternalStream, width / 2, width / 2);
				FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, annotWidth - width / 2, width / 2);
				FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, annotWidth - width / 2, annotHeight - width / 2);
				FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, width / 2, annotHeight - width / 2);
				FormConverter.DeleteMethod(appearance.Graphics.AllocateDrive.InternalStream);

				//set border color
				FormConverter.TestSymbol(appearance.Graphics.AllocateDrive.InternalStream, borderColor.ColorSpace.NavigateQueue);
				int bufferLength = borderColor.BuildDatabase(this.doubleBuffer, 0);
				FormConverter.ChangeResource(
					appearance.Graphics.AllocateDrive.InternalStream,
					borderColor.ColorSpace,
					this.doubleBuffer,
					0,
					bufferLength
				);

				FormConverter.ToggleSelection(appearance.Graphics.AllocateDrive.InternalStream, width);
				FormConverter.AllocateDeployment(appearance.Graphics.AllocateDrive.InternalStream);

				left = width;
				bottom = left;
				right = left;
				top = left;
			}

			return new double[] { left, top, right, bottom };
		}

		/// <summary>
		/// Writes interior color into an annotation
		/// </summary>
		/// <param name="appearance">Annotation Appearance</param>
		private void FillInterior(PdfAnnotationAppearance appearance, PdfColor color)
		{
			double annotWidth = appearance.Width;
			double annotHeight = appearance.Height;
			double width = annotWidth;
			double height = annotHeight;

			// The fill covers the full box; the clip set earlier limits it to the area inside the
			// border.
			FormConverter.OrderPackage(appearance.Graphics.AllocateDrive.InternalStream, 0, 0);
			FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, width, 0);
			FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, width, height);
			FormConverter.TestPciture(appearance.Graphics.AllocateDrive.InternalStream, 0, height);
			FormConverter.DeleteMethod(appearance.Graphics.AllocateDrive.InternalStream);

			FormConverter.ResolveFunction(appearance.Graphics.AllocateDrive.InternalStream, color.ColorSpace.NavigateQueue);
			int bufferLength = color.BuildDatabase(this.doubleBuffer, 0);
			FormConverter.ChangeToolbox(
				appearance.Graphics.AllocateDrive.InternalStream,
				color.ColorSpace,
				this.doubleBuffer,
				0,
				bufferLength
			);

			FormConverter.ReplaceActivity(appearance.Graphics.AllocateDrive.InternalStream);
		}
	}
}
