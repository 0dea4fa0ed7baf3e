namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The standard icon names of text annotations.
    /// </summary>
    public class PdfTextAnnotationName
    {
        public const string Comment = "Comment";

        public const string Key = "Key";

        public const string Note = "Note";

        public const string Help = "Help";

        public const string NewParagraph = "NewParagraph";

        public const string Paragraph = "Paragraph";

        public const string Insert = "Insert";

        internal static bool IsStandardName(string name)
        {
            return name == Comment || name == Key || name == Note || name == Help || name == NewParagraph || name == Paragraph || name == Insert;
        }
    }
}
