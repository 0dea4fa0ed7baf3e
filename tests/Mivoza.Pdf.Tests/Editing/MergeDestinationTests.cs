using System.IO;
using System.Linq;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Example;
using Mivoza.Pdf.Tests.Documents;
using Xunit;

namespace Mivoza.Pdf.Tests.Editing
{
    public class MergeDestinationTests
    {
        [Fact]
        public void Merge_KeepsNamedDestinationsStoredAsArrays_AndTheLinksToThem()
        {
            // The Dests tree holds a bare array beside a dictionary; the page links to the array.
            byte[] named = DocumentJobTests.Pdf(new[]
            {
                "<< /Type /Catalog /Pages 2 0 R /Names << /Dests << /Names [(array) [3 0 R /Fit] (dictionary) << /D [3 0 R /Fit] >>] >> >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [<< /Type /Annot /Subtype /Link /Rect [0 0 99 99] /Dest (array) >>] >>",
            });
            MemoryStream output = new MemoryStream();
            EditJobs.Merge(output, new Stream[] { new MemoryStream(named), new MemoryStream(EditJobTests.Document("B")) });

            PdfFixedDocument merged = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            Assert.Equal(new[] { "array", "dictionary" }, merged.NamedDestinations.Select(d => d.Name).ToArray());
            Assert.All(merged.NamedDestinations, d => Assert.Same(merged.Pages[0], ((PdfPageDirectDestination)d.Destination).Page));
        }
    }
}
