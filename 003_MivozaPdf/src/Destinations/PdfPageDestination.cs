/*
 * Reads and writes the view parameters of a page destination kept in the shared array data.
 * Element 1 holds the zoom-mode name, and the numbers after it sit at positions that depend on
 * that mode. Each coordinate property first reads ZoomMode, then maps itself to an index for that
 * mode; it returns 0, or ignores the write, when the mode has no such parameter. Changing ZoomMode
 * rewrites the name and then calls UpdateParameters, so the array length fits the new mode before
 * any coordinate is written.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
	/// <summary>
	/// Represents an abstract page destination based on PDF page reference.
	/// </summary>
	public abstract class PdfPageDestination : PdfDestination
	{
		/// <summary>
		/// Creates and initializes a new instance of PdfPageDestination class.
		/// </summary>
		public PdfPageDestination()
		{
		}

		#region public members

		/// <summary>
		/// Gets or sets destination zoom mode.
		/// </summary>
		public PdfDestinationZoomMode ZoomMode
		{
			get
			{
				// A missing or unrecognised mode name falls back to XYZ, so an element 1 that is
				// not a name reads as XYZ.
				PdfDestinationZoomMode zoomMode = PdfDestinationZoomMode.XYZ;
        PdfCosName zoomModeName = this.data[1] as PdfCosName;

				if (zoomModeName != null)
				{
					string zoomModeValue=zoomModeName.Value;
					if (zoomModeValue == "/XYZ")
					{
						zoomMode = PdfDestinationZoomMode.XYZ;
					}
					else if (zoomModeValue == "/Fit")
					{
						zoomMode = PdfDestinationZoomMode.Fit;
					}
					else if (zoomModeValue == "/FitH")
					{
						zoomMode = PdfDestinationZoomMode.FitH;
					}
					else if (zoomModeValue == "/FitV")
					{
						zoomMode = PdfDestinationZoomMode.FitV;
					}
					else if (zoomModeValue == "/FitB")
					{
						zoomMode = PdfDestinationZoomMode.FitB;
					}
					else if (zoomModeValue == "/FitR")
					{
						zoomMode = PdfDestinationZoomMode.FitR;
					}
					else if (zoomModeValue == "/FitBH")
					{
						zoomMode = PdfDestinationZoomMode.FitBH;
					}
					else if (zoomModeValue == "/FitBV")
					{
						zoomMode = PdfDestinationZoomMode.FitBV;
					}
				}

				return zoomMode;
			}
			set
			{
				// Writing the mode that is already set leaves the array untouched, so existing
				// parameters are kept.
				if (value != this.ZoomMode)
				{
					PdfCosName zoomModeName = this.data[1] as PdfCosName;
					// The enum member name becomes the PDF name, e.g. FitBH gives "/FitBH", which
					// matches the strings the getter compares against.
					zoomModeName.Value = "/" + value.ToString();

					// This must run after the name is written, because UpdateParameters reads
					// ZoomMode to decide the new array length.
					this.UpdateParameters();
				}
			}
		}

		/// <summary>
		/// Gets or sets top position of the destination visible area.
		/// </summary>
		public virtual double Top
		{
			get
			{
				double top = 0;

				// Top sits at index 3 for XYZ, at index 2 for FitH and FitBH, and at index 5 for
				// FitR; the other modes report 0.
				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.XYZ:
						{
							top = this.data.GetElementAsNumber(3);
						}
						break;
					case PdfDestinationZoomMode.FitH:
					case PdfDestinationZoomMode.FitBH:
						{
							top = this.data.GetElementAsNumber(2);
						}
						break;
					case PdfDestinationZoomMode.FitR:
						{
							top = this.data.GetElementAsNumber(5);
						}
						break;
				}

				return top;
			}
			set
			{
				// Writes in Fit, FitB, FitV and FitBV are dropped, since those modes carry no top
				// value.
				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.XYZ:
						{
							this.data[3] = new PdfCosNumber(value);
						}
						break;
					case PdfDestinationZoomMode.FitH:
					case PdfDestinationZoomMode.FitBH:
						{
							this.data[2] = new PdfCosNumber(value);
						}
						break;
					case PdfDestinationZoomMode.FitR:
						{
							this.data[5] = new PdfCosNumber(value);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets left position of the destination visible area.
		/// </summary>
		public double Left
		{
			get
			{
				double left = 0;

				// For every mode that has a left value, it is index 2, the first number after the
				// mode name.
				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.XYZ:
					case PdfDestinationZoomMode.FitV:
					case PdfDestinationZoomMode.FitR:
					case PdfDestinationZoomMode.FitBV:
						{
							left = this.data.GetElementAsNumber(2);
						}
						break;
				}

				return left;
			}
			set
			{
				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.XYZ:
					case PdfDestinationZoomMode.FitV:
					case PdfDestinationZoomMode.FitR:
					case PdfDestinationZoomMode.FitBV:
						{
							this.data[2] = new PdfCosNumber(value);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets bottom position of the destination visible area.
		/// </summary>
		public double Bottom
		{
			get
			{
				double bottom = 0;

				// Bottom exists only in FitR, at index 3, right after left.
				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.FitR:
						{
							bottom = this.data.GetElementAsNumber(3);
						}
						break;
				}

				return bottom;
			}
			set
			{
				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.FitR:
						{
							this.data[3] = new PdfCosNumber(value);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets right position of the destination visible area.
		/// </summary>
		public double Right
		{
			get
			{
				double right = 0;

				switch (this.ZoomMode)
				{
					// In FitR, right sits at index 4, between bottom and top.
					case PdfDestinationZoomMode.FitR:
						{
							right = this.data.GetElementAsNumber(4);
						}
						break;
				}

				return right;
			}
			set
			{
				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.FitR:
						{
							this.data[4] = new PdfCosNumber(value);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets zoom factor of the destination. Zoom factor of 100 means 100% zoom.
		/// </summary>
		public double Zoom
		{
			get
			{
				double zoom = 0;

				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.XYZ:
						{
							zoom = this.data.GetElementAsNumber(4);
						}
						break;
				}

				// The array stores a scale factor, so 1.5 reads as 150; modes other than XYZ give
				// 0.
				return zoom * 100;
			}
			set
			{
				// Negative zooms are clamped to 0 before the percent conversion, so setting 150
				// stores 1.5.
				if (value < 0)
				{
					value = 0;
				}

				switch (this.ZoomMode)
				{
					case PdfDestinationZoomMode.XYZ:
						{
							this.data[4] = new PdfCosNumber(value / 100);
						}
						break;
				}
			}
		}

		#endregion

		#region internal members

		private void UpdateParameters()
		{
			switch (this.ZoomMode)
			{
				case PdfDestinationZoomMode.XYZ:
					{
						// XYZ needs exactly five entries (page, name, left, top, zoom); extra
						// entries are trimmed and missing ones are filled with 0.
						while (this.data.Length > 5)
						{
							this.data.RemoveAt(this.data.Length - 1);
						}
						while (this.data.Length < 5)
						{
							this.data.Add(new PdfCosNumber(0));
						}
					}
					break;
				case PdfDestinationZoomMode.Fit:
				case PdfDestinationZoomMode.FitB:
					{
						// Fit and FitB keep only the page and the mode name.
						while (this.data.Length > 2)
						{
							this.data.RemoveAt(this.data.Length - 1);
						}
					}
					break;
				case PdfDestinationZoomMode.FitH:
				case PdfDestinationZoomMode.FitV:
				case PdfDestinationZoomMode.FitBH:
				case PdfDestinationZoomMode.FitBV:
					{
						// These modes keep one coordinate after the name, which is padded with 0
						// if it is absent.
						while (this.data.Length > 3)
						{
							this.data.RemoveAt(this.data.Length - 1);
						}
						while (this.data.Length < 3)
						{
							this.data.Add(new PdfCosNumber(0));
						}
					}
					break;
				case PdfDestinationZoomMode.FitR:
					{
						// FitR is only padded up to six entries; entries beyond the sixth are not
						// trimmed.
						while (this.data.Length < 6)
						{
							this.data.Add(new PdfCosNumber(0));
						}
					}
					break;
			}
		}

		#endregion
	}
}
