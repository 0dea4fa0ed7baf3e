/*
 * Holds the shared barcode state (colors, text data, module X and Y dimensions, quiet zones) and
 * the drawing helpers that subclasses use to turn encoded data into bars. Setting Data runs the
 * virtual ValidateData first. Width and Height are computed by virtual methods. GetBarsArray
 * expands a bit-packed symbol into run widths, and RenderBars sends those runs to the
 * BarcodeDrawing instance as filled rectangles.
 */
using System;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	public abstract class PdfBarcode
	{
		/// <summary>
		/// Drawing helper that receives every rectangle RenderBars fills; ToggleForm reads and sets
		/// its Canvas.
		/// </summary>
		internal BarcodeDrawing currentUserData;
		protected double left;
		internal double nameID;
		protected PdfColor backgroundColor;
		protected PdfColor barColor;
		protected PdfColor textColor;
		protected string data;
		private PdfBarcodeQuietZones quietZones;
		protected double xDimension;
		protected double yDimension;
		//----------------------------------------------
		public PdfBarcode()
		{
			this.backgroundColor = new PdfRgbColor(255, 255, 255);
			this.barColor = new PdfRgbColor(0, 0, 0);
			this.textColor = new PdfRgbColor(0, 0, 0);
			this.currentUserData = new BarcodeDrawing();
			//default X and Y dimensions
			this.xDimension = 0.864d;
			this.yDimension = 50d;
			//default quiet zones
			this.quietZones = new PdfBarcodeQuietZones();
			// The chained assignment sets all four quiet zones to 3, and the internal getters
			// below expose each side.
			this.quietZones.Left =
				this.quietZones.Right =
				this.quietZones.Top =
				this.quietZones.Bottom = 3d;
		}
		//----------------------------------------------
		internal PdfGraphics ToggleForm
		{
			get
			{
				return this.currentUserData.Canvas;
			}
			set
			{
				this.currentUserData.Canvas = value;
			}
		}
		//--
		internal double ClonePciture
		{
			get
			{
				return this.quietZones.Left;
			}
		}
		//--
		internal double DeleteEmulator
		{
			get
			{
				return this.quietZones.Right;
			}
		}
		//--
		internal double SplitConnection
		{
			get
			{
				return this.quietZones.Top;
			}
		}
		//--
		internal double UpdateComponent
		{
			get
			{
				return this.quietZones.Bottom;
			}
		}
		//--
		internal double NavigateOptions {
			get
			{
				return this.left;
			}
			set
			{
				this.left = value;
			}
		}
		//--
		internal double DisableClient {
			get
			{
				return this.nameID;
			}
			set
			{
				this.nameID = value;
			}
		}
		//--
		public double Width
		{
			get
			{
				// Delegates to GetActualWidth, which returns 0 here unless a subclass overrides
				// it; Height works the same way.
				return this.GetActualWidth();
			}
		}
		//--
		public double Height
		{
			get
			{
				return this.GetActualHeight();
			}
		}
		//--
		public PdfColor BackgroundColor {
			get
			{
				return this.backgroundColor;
			}
			set
			{
				this.backgroundColor = value;
			}
		}
		//--
		public PdfColor BarColor {
			get
			{
				return this.barColor;
			}
			set
			{
				this.barColor = value;
			}
		}

		public PdfColor TextColor {
			get
			{
				return this.textColor;
			}
			set
			{
				this.textColor = value;
			}
		}

		public string Data {
			get
			{
				return this.data;
			}
			set
			{
				// Validation runs before assignment, so a rejected value throws and leaves the
				// previous data in place; null is passed to ValidateData like any other string.
				if (this.ValidateData(value) == false)
					throw new ArgumentOutOfRangeException("Data", "Unsupported characters in barcode data or invalid data length.");
				this.data = value;
			}
		}
		//--
		public PdfBarcodeQuietZones QuietZones {
			get
			{
				return this.quietZones;
			}
		}
		//----------------------------------------------
		// barcode X and Y dimensions.
		public double XDimension {
			get
			{
				return this.xDimension;
			}
			set
			{
				// Zero and negative values both throw, and the stored value is left unchanged.
				if (value <= 0d)
					throw new ArgumentOutOfRangeException("XDimension", "XDimension cannot be less than or equal to zero.");
				this.xDimension = value;
			}
		}

		public virtual double YDimension {
			get
			{
				return this.yDimension;
			}
			set
			{
				if (value <= 0d)
					throw new ArgumentOutOfRangeException("YDimension", "YDimension cannot be less than or equal to zero.");
				this.yDimension = value;
			}
		}
		//----------------------------------------------
		protected virtual void Initialize() { }
		//--
		protected virtual double GetActualWidth()
		{
			return 0d;
		}
		//--
		protected virtual double GetActualHeight()
		{
			return 0d;
		}
		//--
		protected internal virtual bool ValidateData(string rawData)
		{
			return true;
		}
		//--
		protected internal virtual void Render()
		{
		}
		//--
		internal virtual double UpdateSymbol(char symbol, double x, double y, double width, double height)
		{
			return 0d;
		}
		//----------------------------------------------
		// Renders the bars.
		// Moves a rendering point from left bar position to the end of right bar.
		protected internal double RenderBars(byte[] bars, double left, double top, double barWidth, double barHeight, bool evenIsBar)
		{
			double xStart = left;
			// flag says whether the current run is drawn, and evenIsBar decides whether the first
			// entry is a bar or a space. Example: bars {2,1,3}, barWidth 0.5 and evenIsBar true
			// fill 1.0 at left, skip 0.5, fill 1.5 and return 3.0.
			bool flag = evenIsBar;
			for (int i = 0; i < bars.Length; i++)
			{
				if (flag)
					this.currentUserData.FillRectangle(left, top, bars[i] * barWidth, barHeight, barColor);
				// left advances for spaces too, so each gap between bars keeps its width.
				left += bars[i] * barWidth;
				flag = !flag; //bar, space, bar,....
			}
			//return the total length (width in case of vertical bars)
			return left - xStart;
		}
		//----------------------------------------------
		// Transfers encoded bar values from low to high bit into an ordered array of byte values (bar widths).
		// If stop bar value is >0 it is added to the array.
		protected internal byte[] GetBarsArray(int bitCode, byte bitCount, int barCount, byte stopBarWidth)
		{
			// The array is filled from its end, so barCount must equal the number of bit runs in
			// bitCount bits; the stop bar, if any, takes the last slot.
			byte[] array = new byte [(stopBarWidth > 0) ? barCount + 1 : barCount];
			int index = array.Length - 1;
			if (stopBarWidth > 0)
			{
				array [index] = stopBarWidth;
				index--;
			}
			byte length = 0;
			// Seeding with the lowest bit makes the first iteration extend a run instead of
			// closing an empty one. Example: bitCode 6 (0110), bitCount 4 and barCount 3 give runs
			// 1, 2, 1 written to indexes 2, 1, 0.
			int prevBit = bitCode & 1;
			for (int i = 0; i < bitCount; i++)
			{
				int currentBit = ((bitCode >> i) & 1);
				if (currentBit == prevBit)
					length++;
				else
				{
					array [index] = length;
					index--;
					length = 1;
				}
				prevBit = currentBit;
			}
			// The last run has no later bit change to close it, so it is stored after the loop.
			array [index] = length;
			return array;
		}
		//----------------------------------------------
	}
}
