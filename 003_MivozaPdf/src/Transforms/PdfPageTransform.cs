using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Transforms
{
	/// <summary>
	/// Represents a base page transformation class.
	/// </summary>
	/// <remarks>This class can be used to transform page contents, inherit
	/// the PdfPageTransform class and implements page content transformation
	/// by overriding TransformOperator function.</remarks>
	public class PdfPageTransform
	{
		/// <summary>
		/// Initializes a new instance of the PdfPageTransform class.
		/// </summary>
		public PdfPageTransform()
		{
			transformedStreams = new Stack<PdfBlockStream>();
			workBuffer = new byte[4096];
			nestedContainers = new List<object>();
		}

		/// <summary>
		/// Gets PdfContentStreamContainer this PdfPageTransform instance
		/// performs transformation on.
		/// </summary>
		public PdfContentStreamContainer Context
		{
			get
			{
				return context;
			}
			internal set
			{
				context = value;
			}
		}

		internal virtual void ListAspect()
		{
			transformedStreams.Push(new PdfBlockStream());

			outputOperators = new List<PdfContentStreamOperator>();

			Setup();

            // Contents may be an array of streams or a single stream; when it is neither, the
            // container's own stream is parsed as the single content stream.
            PdfCosArray contentStreamList = context.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (contentStreamList == null)
            {
                contentStreamList = new PdfCosArray();
                PdfCosStream singleStream = context.ContentStreamContainer[PdfNames.Contents] as PdfCosStream;
                if (singleStream != null)
                    contentStreamList.Add(singleStream);
                else
                    contentStreamList.Add(Context.ContentStreamContainer);
            }

            if (contentStreamList != null)
            {
                PartitionInvoker parser = new PartitionInvoker(this);
                parser.Context = context;

                PdfBlockStream block = new PdfBlockStream();

                for (int i = 0; i < contentStreamList.Length; i++)
                {
                    PdfCosStream stream = contentStreamList[i] as PdfCosStream;

                    if (stream != null)
                    {
                        block.BatchBuildView(stream.DecodedStream);
                        // A space is written between joined streams so that an operator at the end
                        // of one cannot run into the first token of the next.
                        block.WriteByte(32);
                    }
                }

                block.Position = 0;

                parser.ParseContent(block, false, false);
                parser.HandleEndParsing();
            }

			// Whatever the transform wrote for this container is taken off the stack here, so a
			// nested container's output never mixes into its parent's stream.
			PdfBlockStream transformedStream = transformedStreams.Pop();

			PdfCosName filter = null;

			// Output of 16 bytes or fewer is stored unfiltered, and Filter is set to null;
			// anything longer is compressed and marked FlateDecode.
			if (transformedStream.Length > 16)
			{
				transformedStream = SymbolInvoker.CopyMenuItem(transformedStream);
				filter = PdfNames.FlateDecode;
			}

			PdfPage page = context as PdfPage;

			if (page != null)
			{
                PdfCosStream stream = new PdfCosStream();

                stream[PdfNames.Filter] = filter;
                stream.InternalStream = transformedStream;

                // A page's Contents is replaced with one new stream, however many streams it had
                // before.
                context.ContentStreamContainer[PdfNames.Contents] = stream;

				page.ConnectMenuItem();
			}
			else
			{
                (context.ContentStreamContainer as PdfCosStream).InternalStream = transformedStream;
                context.ContentStreamContainer[PdfNames.Filter] = filter;
			}

			CleanUp();
		}

		internal void QuoteIcon(PdfContentStreamOperator currentUserData)
		{
			currentUserData.Context = context;

			TransformOperator(currentUserData, outputOperators);

			// Output goes to the stream on top of the stack, which belongs to the container being
			// parsed right now.
			PdfBlockStream currentStream = transformedStreams.Peek();

			for (int i = 0; i < outputOperators.Count; i++)
			{
				outputOperators[i].RegisterConnection(currentStream);
				currentStream.WriteByte(10);
			}

			PdfDisplayFormXObjectOperator displayOp = currentUserData as PdfDisplayFormXObjectOperator;

			// A form is rewritten only when the transform kept at least one operator for this
			// call; the list is cleared first so the nested pass starts with an empty output.
			if ((displayOp != null) && (outputOperators.Count > 0))
			{
				outputOperators.Clear();

				TransformNestedContainer(displayOp.FormXObject);
			}

			PdfSetStrokeColorNOperator strokeNOp = currentUserData as PdfSetStrokeColorNOperator;

			// A tiling pattern is rewritten only when the transform passed this operator through
			// unchanged and it names a pattern.
			if ((strokeNOp != null) && (outputOperators.IndexOf(strokeNOp) != -1) && (strokeNOp.PatternID != null))
			{
				PdfCosDictionary patternDict = context.GetPatternResource(strokeNOp.PatternID);

				PdfTilingPattern tilingPattern = PdfPattern.CheckView(patternDict) as PdfTilingPattern;

				if (tilingPattern != null)
				{
					outputOperators.Clear();

					TransformNestedContainer(tilingPattern.PatternContainer);
				}
			}

			PdfSetFillColorNOperator fillNOp = currentUserData as PdfSetFillColorNOperator;

			if ((fillNOp != null) && (outputOperators.IndexOf(fillNOp) != -1) && (fillNOp.PatternID != null))
			{
				PdfCosDictionary patternDict = context.GetPatternResource(fillNOp.PatternID);

				PdfTilingPattern tilingPattern = PdfPattern.CheckView(patternDict) as PdfTilingPattern;

				if (tilingPattern != null)
				{
					outputOperators.Clear();

					TransformNestedContainer(tilingPattern.PatternContainer);
				}
			}

			// Cleared again so the next call to TransformOperator starts with an empty list.
			outputOperators.Clear();
		}

		private void TransformNestedContainer(PdfContentStreamContainer container)
		{
			object streamObject = container.ContentStreamContainer;

			// A container already on the nesting path is skipped, so a form or pattern that refers
			// to itself cannot recurse forever.
			for (int i = 0; i < nestedContainers.Count; i++)
			{
				if (ReferenceEquals(nestedContainers[i], streamObject))
					return;
			}

			PdfContentStreamContainer oldContainer = context;

			nestedContainers.Add(streamObject);
			context = container;

			try
			{
				ListAspect();
			}
			finally
			{
				context = oldContainer;
				nestedContainers.RemoveAt(nestedContainers.Count - 1);
			}
		}

		/// <summary>
		/// Performs page content transformation.
		/// </summary>
		/// <param name="input">PdfContentStreamOperator this PdfPageTransform intance applies transformation to.</param>
		/// <param name="output">List of PdfContentStreamOperator to append transformed input to.</param>
		protected virtual void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
		{
			// The default keeps every operator unchanged; overrides may add none, one or several
			// operators.
			output.Add(input);
		}

		/// <summary>
		/// Perfroms additional actions before invocation of the TransformOperator function.
		/// </summary>
		protected virtual void Setup()
		{
		}

		/// <summary>
		/// Perfroms additional actions after invocation of the TransformOperator function.
		/// </summary>
		protected virtual void CleanUp()
		{
		}

		/// <summary>
		/// Operators produced by the transformation of the current operator.
		/// </summary>
		protected List<PdfContentStreamOperator> outputOperators;

		/// <summary>
		/// Container the transformation is applied to.
		/// </summary>
		protected PdfContentStreamContainer context;

		/// <summary>
		/// Streams receiving the transformed content.
		/// </summary>
		protected Stack<PdfBlockStream> transformedStreams;

		/// <summary>
		/// Work buffer for internal operations.
		/// </summary>
		protected byte[] workBuffer;

		private readonly List<object> nestedContainers;
	}
}
