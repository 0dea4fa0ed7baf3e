/*
 * Joins the word pieces that PdfFormattedParagraph.SplitMenu places into TestSymbol into one unit.
 * Its text is their concatenation.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Graphics.FormattedContent;
namespace Mivoza.Pdf.Pcl
{
	internal class PathDesigner : PdfFormattedBlock
	{
		internal PathDesigner()
		{
			mBlocks = new List<PdfFormattedTextBlock>();
		}
		internal List<PdfFormattedTextBlock> TestSymbol
		{
			get
			{
				return mBlocks;
			}
		}
		internal string ResolveFunction
		{
			get
			{
				var temp = "";
				if (mBlocks.Count == 1)
				{
					temp = mBlocks[0].Text;
				}
				else
				{
					for (int i = 0; i < mBlocks.Count; i++)
					{
						temp += mBlocks[i].Text;
					}
				}
				return temp;
			}
		}
		internal override double NavigateQueue
		{
			get
			{
				// Sums the NavigateQueue of the member blocks, which gives 0 when the list is
				// empty.
				var height = 0.0;
				for (int i = 0; i < mBlocks.Count; i++)
				{
					height += mBlocks[i].NavigateQueue;
				}
				return height;
			}
		}
		public virtual string ResolveReference()
		{
			return ResolveFunction;
		}
		#region Private Fields

		private List<PdfFormattedTextBlock> mBlocks;

		#endregion
	}
}
