namespace Mivoza.Pdf.Destinations
{
	/// <summary>
	/// Represents direct page destination.
	/// </summary>
	public class PdfPageDirectDestination : PdfPageDestination
	{
		/// <summary>
		/// Kept in step with element 0 of the array by the Page setter.
		/// </summary>
		private PdfPage page;

		/// <summary>
		/// Creates and initializes a new instance of PdfPageDirectDestination.
		/// </summary>
		public PdfPageDirectDestination()
		{
			this.type = PdfDestinationType.PageDestination;
		}

		#region internal members

		internal PdfPageDirectDestination(Core.Cos.PdfCosArray data)
		{
			this.data = data;
			this.type = PdfDestinationType.PageDestination;
		}

		#endregion

		#region public members

		/// <summary>
		/// Gets or sets destination page. Null value means no destination page.
		/// </summary>
		public PdfPage Page
		{
			get
			{
				return this.page;
			}
			set
			{
				if (this.page != value)
				{
					this.page = value;
					if (this.page == null)
					{
						this.data[0] = new Mivoza.Pdf.Core.Cos.PdfCosNull();
					}
					else
					{
						// Element 0 holds the page object itself, so the destination stays a
						// direct page reference.
						this.data[0] = this.page.ContentStreamContainer;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets top position of the destination visible area.
		/// </summary>
		public override double Top
		{
			get
			{
				// PDF coordinates run up from the bottom of the page; this converts to a distance
				// from the top, so 100 on a 792-high page reads as 692.
				double top = base.Top;

				if (this.Page != null)
				{
					top = this.Page.Height - top;
				}

				return top;
			}
			set
			{
				// Rotations other than 0, 90, 180 and 270 leave top at 0 and left unchanged.
				double top = 0;
				double left = this.Left;

				if (this.Page != null)
				{
					switch (this.Page.Rotation)
					{
						case 0:
							{
								top = this.Page.Height - value;
							}
							break;
						case 90:
							{
								left = value;
								top = 0;
							}
							break;
						case 180:
							{
								left = this.Page.Width;
								top = value;
							}
							break;
						case 270:
							{
								top = this.Page.Width;
								left = this.Page.Height - value;
							}
							break;
					}
				}
				else
				{
					top = value;
				}

				base.Top = top;
				// Left is written after Top because rotation can move the requested position into
				// the left coordinate.
				this.Left = left;
			}
		}

		#endregion
	}
}
