using System;
using System.Text;
using System.Collections.Generic;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Pcl;
namespace Mivoza.Pdf.Graphics.FormattedContent
{
	/// <summary>
	/// Represents a paragraph of formatted text.
	/// </summary>
	public class PdfFormattedParagraph
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfFormattedParagraph"/> class.
		/// </summary>
		public PdfFormattedParagraph()
		{
			// Blocks start empty, left aligned with single line spacing; every numeric spacing and
			// indent stays at zero until set.
			mBlocks = new PdfFormattedBlockCollection();
			mHorizontalAlign = PdfStringHorizontalAlign.Left;
			mLineSpacingMode = PdfFormattedParagraphLineSpacing.Single;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfFormattedParagraph"/> class.
		/// </summary>
		/// <param name="text">Text of the paragraph.</param>
		public PdfFormattedParagraph(string text) : this()
		{
			mBlocks.Add(new PdfFormattedTextBlock(text));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfFormattedParagraph"/> class.
		/// </summary>
		/// <param name="text">Text of the paragraph.</param>
		/// <param name="font">Font used to draw the text.</param>
		public PdfFormattedParagraph(string text, PdfFont font) : this()
		{
			mBlocks.Add(new PdfFormattedTextBlock(text, font));
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfFormattedParagraph"/> class.
		/// </summary>
		/// <param name="blocks">Blocks to initialize this paragraph with.</param>
		public PdfFormattedParagraph(params PdfFormattedBlock[] blocks) : this()
		{
			// A null array throws, but null entries inside it are skipped so the block collection
			// never holds null.
			if(blocks == null)
			{
				throw new ArgumentNullException("blocks");
			}

			for(int i = 0; i < blocks.Length; i++)
			{
				if(blocks[i] != null)
				{
					mBlocks.Add(blocks[i]);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfFormattedParagraph"/> class.
		/// </summary>
		/// <param name="source">Source of the paragraph.</param>
		public PdfFormattedParagraph(PdfFormattedParagraph source) : this()
		{
			if(source == null)
			{
				throw new ArgumentNullException("source");
			}

			// Settings are copied field by field; the blocks themselves are shared with the
			// source, so editing a block changes both paragraphs.
			mHorizontalAlign = source.mHorizontalAlign;
			mLineSpacingMode = source.mLineSpacingMode;
			mLineSpacing = source.mLineSpacing;
			mSpacingBefore = source.mSpacingBefore;
			mSpacingAfter = source.mSpacingAfter;
			mFirstLineIndent = source.mFirstLineIndent;
			mLeftIndentation = source.mLeftIndentation;
			mRightIndentation = source.mRightIndentation;
			mBullet = source.mBullet;

			for(int i = 0; i < source.Blocks.Count; i++)
			{
				if(source.Blocks[i] != null)
				{
					mBlocks.Add(source.Blocks[i]);
				}
			}
		}

		/// <summary>
		/// Gets collection of blocks inside this paragraph.
		/// </summary>
		public PdfFormattedBlockCollection Blocks
		{
			get
			{
				return mBlocks;
			}
		}

		/// <summary>
		/// Gets or sets horizontal alignment of text inside of the paragraph.
		/// </summary>
		public PdfStringHorizontalAlign HorizontalAlign
		{
			get
			{
				return mHorizontalAlign;
			}

			set
			{
				mHorizontalAlign = value;
			}
		}

		/// <summary>
		/// Gets or sets line spacing mode for this paragraph.
		/// </summary>
		public PdfFormattedParagraphLineSpacing LineSpacingMode
		{
			get
			{
				return mLineSpacingMode;
			}

			set
			{
				mLineSpacingMode = value;
			}
		}

		/// <summary>
		/// Gets or sets line spacing of this paragraph. Effective only when <see cref="LineSpacingMode"/> is set to <see cref="PdfFormattedParagraphLineSpacing.LeadingMultiple"/> or <see cref="PdfFormattedParagraphLineSpacing.Exactly"/>.
		/// </summary>
		public double LineSpacing
		{
			get
			{
				return mLineSpacing;
			}

			set
			{
				mLineSpacing = value;
			}
		}

		/// <summary>
		/// Gets or sets spacing before the paragraph.
		/// </summary>
		public double SpacingBefore
		{
			get
			{
				return mSpacingBefore;
			}

			set
			{
				mSpacingBefore = value;
			}
		}

		/// <summary>
		/// Gets or sets spacing after the paragraph.
		/// </summary>
		public double SpacingAfter
		{
			get
			{
				return mSpacingAfter;
			}

			set
			{
				mSpacingAfter = value;
			}
		}

		/// <summary>
		/// Gets or sets indentation of the paragraph's first line from the left side of the column.
		/// </summary>
		public double FirstLineIndent
		{
			get
			{
				return mFirstLineIndent;
			}

			set
			{
				mFirstLineIndent = value;
			}
		}

		/// <summary>
		/// Gets or sets left indentation of the paragraph.
		/// </summary>
		public double LeftIndentation
		{
			get
			{
				return mLeftIndentation;
			}

			set
			{
				mLeftIndentation = value;
			}
		}

		/// <summary>
		/// Gets or sets right indentation of the paragraph.
		/// </summary>
		public double RightIndentation
		{
			get
			{
				return mRightIndentation;
			}

			set
			{
				mRightIndentation = value;
			}
		}

		/// <summary>
		/// Gets or sets bullet block for this paragraph.
		/// </summary>
		public PdfFormattedBlock Bullet
		{
			get
			{
				return mBullet;
			}

			set
			{
				// The block is cleared before assignment and the stored bullet is marked
				// afterwards, so the flag is always true on the current bullet. A bullet that gets
				// replaced keeps its flag set.
				if(value != null)
				{
					value.DeployFile = false;
				}

				mBullet = value;

				if(mBullet != null)
				{
					mBullet.DeployFile = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets underlying structure element.
		/// </summary>
		public PdfStructureElement StructureElement
		{
			get
			{
				return mStructureElement;
			}

			set
			{
				mStructureElement = value;
			}
		}

		/// <summary>
		/// Gets or sets background color of the paragraph.
		/// </summary>
		public PdfBrush BackgroundColor
		{
			get
			{
				return mBackgroundColor;
			}

			set
			{
				mBackgroundColor = value;
			}
		}

		/// <summary>
		/// Gets or sets background color height.
		/// </summary>
		public double BackgroundBaselineOffset
		{
			get
			{
				return mBackgroundBaselineOffset;
			}

			set
			{
				mBackgroundBaselineOffset = value;
			}
		}

		/// <summary>
		/// Returns a string that represents the current paragraph.
		/// </summary>
		/// <returns>A string that represents the current paragraph.</returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			for(int i = 0; i < mBlocks.Count; i++)
			{
				builder.Append(mBlocks[i].ToString());
			}

			return builder.ToString();
		}
        
		internal List<PathDesigner> SplitMenu
		{
			get
			{
				// Each block is cast to a text block; any other block type gives null here and is
				// skipped.
				PdfFormattedTextBlock block = null;
				List<PathDesigner> lines = new List<PathDesigner>();
				List<PdfFormattedTextBlock> spilitTextBlockList;
				int i;
				if (mBlocks.Count > 0)
				{
					for (i = 0; i < mBlocks.Count; i++)
					{
						block = mBlocks[i] as PdfFormattedTextBlock;
						if (block == null)
						{
							continue;
						}
						spilitTextBlockList = block.SplitIntoWords();
						if (spilitTextBlockList.Count > 0)
						{
							int j = 0;
							// Adjacent pieces are joined into one line only when neither side has
							// whitespace at the seam. For example, "foo" followed by "bar"
							// continues the last line, while "foo " followed by "bar" starts a new
							// one.
							if (lines.Count > 0)
							{
								#region 上一个块合并规则
								// This assumes the last line holds at least one piece, which is
								// true because every line is created with one piece added.
								string lastStr = lines[lines.Count - 1].TestSymbol[lines[lines.Count - 1].TestSymbol.Count - 1].Text;
								bool isLastEndWithBlank = lastStr.EndsWith(" ") || lastStr.EndsWith("\n");
								string curStr = spilitTextBlockList[0].Text;
								bool isCurStartWithBlank = curStr.StartsWith(" ") || curStr.StartsWith("\n") || curStr.StartsWith("\r");
								if (!isLastEndWithBlank && !isCurStartWithBlank)
								{
									lines[lines.Count - 1].TestSymbol.Add(spilitTextBlockList[0]);
									j++;
								}
								#endregion
							}
							// When the first piece was merged into the previous line, j starts at
							// 1, so each remaining piece opens its own line.
							for (; j < spilitTextBlockList.Count; j++)
							{
								PathDesigner tempLine = new PathDesigner();
								lines.Add(tempLine);
								tempLine.TestSymbol.Add(spilitTextBlockList[j]);
							}
						}
					}
				}
				return lines;
			}
		}
		internal bool IncreaseDeployment
		{
			get
			{
				// This is true as soon as any block carries an action; an empty paragraph gives
				// false.
				for (int i = 0; i < mBlocks.Count; i++)
				{
					if (mBlocks[i].Action != null)
					{
						return true;
					}
				}
				return false;
			}
		}
		#region Private Fields

		private PdfFormattedBlockCollection mBlocks;
		private PdfStringHorizontalAlign mHorizontalAlign;
		private PdfFormattedParagraphLineSpacing mLineSpacingMode;
		private double mLineSpacing;
		private double mSpacingBefore;
		private double mSpacingAfter;
		private double mFirstLineIndent;
		private double mLeftIndentation;
		private double mRightIndentation;
		private PdfFormattedBlock mBullet;
		private PdfStructureElement mStructureElement;
		private PdfBrush mBackgroundColor;
		private double mBackgroundBaselineOffset;

		#endregion
	}
}
