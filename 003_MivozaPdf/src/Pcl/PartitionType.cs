/*
 * Runs a page's content through the page-transform pipeline and keeps a record of the operators it
 * is handed. ListAspect prepares the transform's streams and output list and calls Setup. It then
 * gives each decoded stream of the page's Contents array to a PartitionInvoker bound to this
 * object, and finishes with HandleEndParsing and CleanUp. TransformOperator adds every operator to
 * the collection exposed by ConnectRegistry and passes on only form XObject display operators.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;

// ReSharper disable CheckNamespace

namespace Mivoza.Pdf.Pcl
// ReSharper restore CheckNamespace
{
	internal class PartitionType : Mivoza.Pdf.Transforms.PdfPageTransform
	{
		private PdfContentStreamOperatorCollection operators;

		internal PartitionType()
		{
			operators = new PdfContentStreamOperatorCollection();
		}

		internal PdfContentStreamOperatorCollection ConnectRegistry { get { return operators; } }

		internal override void ListAspect()
		{
			transformedStreams.Push(new PdfBlockStream());

			outputOperators = new List<PdfContentStreamOperator>();

			Setup();

			var contents = context.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

			if (contents != null)
			{
				var formHandler = new PartitionInvoker(this);
				formHandler.Context = context;

				for (int i = 0; i < contents.Length; i++)
				{
					var cosStream = contents[i] as PdfCosStream;
					if (cosStream != null)
					{
						formHandler.ParseContent(cosStream.DecodedStream, false, false);
					}
				}

				formHandler.HandleEndParsing();
			}

			CleanUp();
		}

		protected override void TransformOperator(PdfContentStreamOperator input,
												  List<PdfContentStreamOperator> output)
		{
			// The collection is created once in the constructor and never cleared, so a second run
			// appends to the operators already recorded.
			operators.Add(input);

			var imageOperator = input as PdfDisplayFormXObjectOperator;
			if (imageOperator != null)
			{
				output.Add(imageOperator);
			}
		}
	}
}
