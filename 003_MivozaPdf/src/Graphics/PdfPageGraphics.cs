using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Graphics.OptionalContent;


namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a PDF page graphics.
	/// </summary>
	public class PdfPageGraphics : PdfGraphics
	{
		#region Fields
		private PdfCosStream pageContent1;
		private PdfCosStream pageContent2;
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// pageContent2 starts with the restore operator so it balances the save that
		/// SetClippingArea writes into pageContent1.
		/// </summary>
		internal PdfPageGraphics(PdfPage page) : base(page)
		{
			pageContent1 = new PdfCosStream();
			pageContent1.InternalStream = new PdfBlockStream();
            pageContent1.ShowActivator = true;

			pageContent2 = new PdfCosStream();
			pageContent2.InternalStream = new PdfBlockStream();
            pageContent2.ShowActivator = true;


			ControlSerializer.AddToolbar(pageContent2.InternalStream, " Q\n");
		}
		#endregion // Constructors

		#region Properties		
		internal PdfCosStream PageContent1
		{
			get { return pageContent1; }
			set { pageContent1 = value; }
		}


		internal PdfCosStream PageContent2
		{
			get { return pageContent2; }
			set { pageContent2 = value; }
		}
		#endregion // Properties

		#region Internal methods
		/// <summary>
		/// Rewrites the prefix stream from empty so repeated calls never stack saves; the save must
		/// precede the clip so the suffix restore removes it.
		/// </summary>
		internal void SetClippingArea(PdfStandardRectangle clippingArea)
		{
			pageContent1.InternalStream.Position = 0;
			pageContent1.InternalStream.SetLength(0);

			ControlSerializer.AddToolbar(pageContent1.InternalStream, " q\n");
			// The page rotation is passed so the clip is written for the rotated page.
			int r = (graphicsContainer as PdfPage).Rotation;
			FormConverter.IncreaseDeployment(pageContent1.InternalStream, 
				clippingArea.LLX, 
				clippingArea.LLY, 
				clippingArea.URX, 
				clippingArea.URY,
				r);
		}


		/// <summary>
		/// Detaches the graphics from the page and replaces the whole contents array with a single
		/// fresh stream; earlier content and the prefix and suffix streams are dropped.
		/// </summary>
		internal override void CheckView()
		{
			PdfPage page = (graphicsContainer as PdfPage);
			page.PublishMethod = false;
			page.SetGraphicsPosition(PdfPageGraphicsPosition.UnderExistingPageContent);
			page.Graphics = null;			

			// Assumes /Contents is already an array; any other type makes contents null and Clear
			// throws.
			PdfCosArray contents = graphicsContainer.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			contents.Clear();

			AllocateDrive = new PdfCosStream();
			AllocateDrive.InternalStream = new PdfBlockStream();
            AllocateDrive.ShowActivator = true;
			contents.Add(AllocateDrive);
		}
		#endregion // Internal methods

		#region Public methods
		/// <summary>
		/// Compress all drawings up to this point.
		/// </summary>
		public void Compress()
		{
			AllocateDrive[PdfNames.Filter] = PdfNames.FlateDecode;
			AllocateDrive.InternalStream = SymbolInvoker.CopyMenuItem(AllocateDrive.InternalStream);

			PdfCosArray contents = graphicsContainer.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			// The new stream is inserted directly after the compressed one so drawing order is
			// kept.
			int index = contents.IndexOf(AllocateDrive);
			AllocateDrive = new PdfCosStream();
			AllocateDrive.InternalStream = new PdfBlockStream();
			AllocateDrive.ShowActivator = true;
			contents.Insert(index + 1, AllocateDrive);
		}


        /// <summary>
        /// Clear all drawings on the graphics.
        /// </summary>
        public void Clear()
        {
            // Reset the graphics state stack
            graphicsState.Clear();
            // The out-of-range values never match a real setting, so the first drawing operator
            // that uses each one writes it out again.
            PdfGraphicsState state = new PdfGraphicsState();

            // These default values indicate that any and all PDF drawing operators will set them again
            state.DashPhase = 99999999;
            state.DashPattern = new double[0];
            state.LineCap = (PdfLineCap)99999;
            state.LineJoin = (PdfLineJoin)99999;
            
            // Marked-content ids restart at zero because all earlier content is discarded.
            mcidCount = 0;

            graphicsState.Push(state);

            // Create a new empty content stream
            AllocateDrive = new PdfCosStream();
            AllocateDrive.InternalStream = new PdfBlockStream();
            AllocateDrive.ShowActivator = true;

            // Rebuilds /Contents in prefix, drawing, suffix order; the suffix must stay last to
            // restore state saved by the prefix.
            PdfCosArray contents = new PdfCosArray();
            graphicsContainer.ContentStreamContainer[PdfNames.Contents] = contents;

            pageContent1 = new PdfCosStream();
            pageContent1.InternalStream = new PdfBlockStream();
            pageContent1.ShowActivator = true;

            pageContent2 = new PdfCosStream();
            pageContent2.InternalStream = new PdfBlockStream();
            pageContent2.ShowActivator = true;
            ControlSerializer.AddToolbar(pageContent2.InternalStream, " Q\n");

            contents.Add(pageContent1);
            contents.Add(AllocateDrive);
            contents.Add(pageContent2);
        }
		

		/// <summary>
		/// Opens the specified optional content group by inserting the BDC operator into the page's content stream.
		/// </summary>
		/// <param name="ocg">The optional content group to open, previously created by using PdfOptionalContentGroup.</param>
		/// <exception cref="System.InvalidOperationException">The page must be included in a document before creating optional content.</exception>
		public void BeginOptionalContentGroup(PdfOptionalContentGroup ocg)
		{
			PdfPage page = (graphicsContainer as PdfPage);

			// Optional content has to be registered with the document, so a page outside a
			// document cannot use it.
			if (page.Document == null)
			{
				throw new InvalidOperationException("The page must be included in a document before creating optional content.");
			}

			// Pdf file page have /Resources dictionary
			PdfCosDictionary resources = graphicsContainer.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if (resources == null)
			{
				resources = new PdfCosDictionary();
				graphicsContainer.ContentStreamContainer[PdfNames.Resources] = resources;
			}

			// /Resources dictionary have /Properties dictionary which holds optional content resources
			PdfCosDictionary properties = resources[PdfNames.Properties] as PdfCosDictionary;
			if (properties == null)
			{
				properties = new PdfCosDictionary();
				resources[PdfNames.Properties] = properties;
			}

			// prepare key and value
			properties[ocg.GenerateBitmap] = ocg.DetachAspect;
			page.Document.OptionalContentProperties.CopyMenuItem.Add(ocg);

			// All optional content groups of page should be put in /OCProperties/Order/OCG
			// array, so user can turm them ON/OFF from Acrobat Reader.
			if (page.OptionalContentGroups.IndexOf(ocg) == -1)
			{
				page.OptionalContentGroups.AddToolbar = true;
				page.OptionalContentGroups.Add(ocg);
				page.OptionalContentGroups.AddToolbar = false;
			}


			// Every call must be matched by EndOptionalContentGroup, or the marked-content section
			// stays open.
			FormConverter.OpenBookmark(AllocateDrive.InternalStream, ocg.GenerateBitmap);
		}


		/// <summary>
		/// Closes content stream node from being filled. This method should be used to close 
		/// all content stream nodes which are opened with BeginOptionalContentGroup method.
		/// </summary>
		public void EndOptionalContentGroup()
		{
			FormConverter.EnableNode(AllocateDrive.InternalStream);
		}
		#endregion // Public methods
	}
}
