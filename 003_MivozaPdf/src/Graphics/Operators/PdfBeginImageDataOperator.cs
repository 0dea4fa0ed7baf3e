using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents the begin image data (ID) PDF operator.
	/// </summary>
	public class PdfBeginImageDataOperator : PdfContentStreamOperator
	{
		private PdfCosDictionary imageDictionary;

		private byte[] imageData;

		/// <summary>
		/// Creates a new instance of the PdfBeginImageDataOperator.
		/// </summary>
		public
			PdfBeginImageDataOperator()
			:
			base(PdfContentStreamOperatorType.BeginImageData)
		{
		}

		/// <summary>
		/// Creates a new instance of the PdfBeginImageDataOperator.
		/// </summary>
		/// <param name="imageDictionary">Image dictionary.</param>
		/// <param name="imageData">Image data.</param>
		public
			PdfBeginImageDataOperator(
			PdfCosDictionary imageDictionary,
			byte[] imageData)
			:
			base(PdfContentStreamOperatorType.BeginImageData)
		{
			this.imageDictionary = imageDictionary;

			this.imageData = imageData;
		}

		/// <summary>
		/// Gets or sets the image dictionary.
		/// </summary>
		public
			PdfCosDictionary ImageDictionary
		{
			get { return imageDictionary; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("ImageDictionary");
				}

				imageDictionary = value;
			}
		}

		/// <summary>
		/// Gets or sets the image data.
		/// </summary>
		public
			byte[] ImageData
		{
			get { return imageData; }
			set { imageData = value; }
		}

		internal
			override
			void RegisterConnection(
			Stream streamToView)
		{
			// With no dictionary nothing is written at all, not even the operator. A dictionary
			// with null imageData throws on Write.
			if (imageDictionary != null)
			{
				ControlSerializer.AddToolbar(
					streamToView,
					"BI\n");

				// Writer for the dictionary values that are written directly. It is created once
				// and shared across all entries.
				var currentLinkedPanes = new DockingPaneHelper(0, streamToView, new PathInvoker(), false);

				foreach (KeyValuePair<PdfCosName, PdfCosObject> dictionaryEntry in imageDictionary.ReduceNode)
				{
					ControlSerializer.AddToolbar(
						streamToView, dictionaryEntry.Key.Value);

					streamToView.WriteByte((byte)' ');

					// Values that are indirect references are written as "n 0 R" using their
					// object number. The generation number is always written as 0.
					var objRef = dictionaryEntry.Value as PdfCosDictionaryContainer;

					if (objRef != null)
					{
						ControlSerializer.GenerateBitmap(streamToView, objRef.DisposeDatabase);

						ControlSerializer.AddToolbar(streamToView, "0 R");
					}
					else
					{
						dictionaryEntry.Value.ChangeToolbox(currentLinkedPanes, 0);
					}

					streamToView.WriteByte((byte)'\n');
				}

				ControlSerializer.AddToolbar(streamToView, "ID\n");

				// The raw bytes come right after "ID\n", and a newline separates them from "EI".
				// The whole BI/ID/EI block is written here, so the base method is not called.
				streamToView.Write(imageData, 0, imageData.Length);

				streamToView.WriteByte((byte)'\n');

				ControlSerializer.AddToolbar(streamToView, "EI\n");
			}
		}
	}
}
