using System;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// A heading of a flow document: formatted text with a level, optionally numbered (1, 1.1,
    /// 1.2...), listed in the document outline and in the table of contents.
    /// </summary>
    public class PdfFlowHeadingContent : PdfFlowTextContent
    {
        private int level;

        /// <summary>
        /// Initializes a new heading of the given level (1 is the top level).
        /// </summary>
        public PdfFlowHeadingContent(PdfFormattedContent content, int level)
            : base(content)
        {
            Level = level;
        }

        /// <summary>
        /// Initializes a heading as a copy of another; the copy has no structure element of its own.
        /// </summary>
        public PdfFlowHeadingContent(PdfFlowHeadingContent source)
            : base(source.Content)
        {
            level = source.level;
            AutoNumber = source.AutoNumber;
            NumberingLevels = source.NumberingLevels;
            HeadingDestinationName = source.HeadingDestinationName;
            HeadingPage = source.HeadingPage;
            ParentHeading = source.ParentHeading;
            DestinationName = source.DestinationName;
            Background = source.Background;
            OuterMargins = new PdfFlowContentMargins(source.OuterMargins);
            InnerMargins = new PdfFlowContentMargins(source.InnerMargins);
        }

        /// <summary>
        /// Gets or sets the level of the heading, 1 or more.
        /// </summary>
        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("Level");
                }

                level = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the heading is numbered.
        /// </summary>
        public bool AutoNumber { get; set; }

        /// <summary>
        /// Gets the formatted text of the heading.
        /// </summary>
        public PdfFormattedContent HeadingContent
        {
            get { return Content; }
        }

        /// <summary>
        /// Gets the page the heading was placed on.
        /// </summary>
        public PdfPage HeadingPage { get; internal set; }

        /// <summary>
        /// The numbers of the heading per level (1.3.2 is { 1, 3, 2 }).
        /// </summary>
        internal int[] NumberingLevels { get; set; }

        /// <summary>
        /// The numbering text, e.g. "1.3.2".
        /// </summary>
        internal string NumberingString
        {
            get { return NumberingLevels == null ? "" : string.Join(".", Array.ConvertAll(NumberingLevels, n => n.ToString(System.Globalization.CultureInfo.InvariantCulture))); }
        }

        /// <summary>
        /// The name of the named destination of the heading (HC1, HC2...).
        /// </summary>
        internal string HeadingDestinationName { get; set; }

        /// <summary>
        /// The nearest earlier heading of a lower level.
        /// </summary>
        internal PdfFlowHeadingContent ParentHeading { get; set; }

        internal override string StructureType
        {
            get { return "H" + level.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Returns the text of the heading.
        /// </summary>
        public override string ToString()
        {
            return Content.ToString();
        }
    }
}
