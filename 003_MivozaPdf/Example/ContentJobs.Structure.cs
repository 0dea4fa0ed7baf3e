/*
 * Builds a tagged document in two steps. First a flow document lays out a heading, a paragraph and
 * a table and tags them itself. Then a page is appended by hand, and its content is wrapped in
 * structure elements hung under the same parent element as the flow content. The hand-drawn
 * heading and circle each sit in their own optional content group, and both groups are listed in
 * the display tree so a viewer can toggle them.
 */
using System;
using System.IO;

using Mivoza.Pdf.FlowDocument;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// A tagged document: a flow document with automatic tagging (heading, paragraph, table
        /// with a composite cell),
        /// then a page tagged by hand (a heading and a figure with alternate text) whose text and
        /// drawing lie on two optional content groups (layers), the second hidden at first. The
        /// heading has a custom type mapped to H1 by the role map; the figure has an identifier and
        /// a layout attribute with its bounding box.
        /// </summary>
        public static PdfFixedDocument Structure()
        {
            PdfFlowDocumentDefaults defaults = new PdfFlowDocumentDefaults();
            defaults.EnableAutomaticTagging = true;
            PdfFlowDocument flow = new PdfFlowDocument(defaults);
            PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 12);
            flow.AddContent(new PdfFlowHeadingContent(Formatted("Tagged content", new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16)), 1));
            flow.AddContent(Paragraph("Each flow content gets its structure element under Document/Part.", font));
            PdfFlowTableContent table = new PdfFlowTableContent(2);
            table.Border = new PdfPen(PdfRgbColor.Black, 0.5);
            table.HeaderRows.AddRowWithCells("Key", "Value");
            table.Rows.AddRowWithCells("a", "1");
            table.Rows.AddRowWithCells("b", "2");
            // The row is created with one text cell and the composite cell is added as its second,
            // so the row matches the table's two columns.
            PdfFlowTableRow compositeRow = table.Rows.AddRowWithCells("c");
            PdfFlowTableCompositeCell composite = new PdfFlowTableCompositeCell();
            composite.Content.Add(Paragraph("3, in a composite cell", font));
            compositeRow.Cells.Add(composite);
            flow.AddContent(table);
            // CloseCurrentPage finishes the flow's last page before the fixed document is taken
            // from it; the page added next follows all the flow pages.
            flow.CloseCurrentPage();

            PdfFixedDocument document = flow.GetFixedDocument();
            PdfStructureElement part = flow.ParentStructureElementForContent;
            PdfPage page = document.Pages.Add();
            document.OptionalContentProperties = new PdfOptionalContentProperties();

            PdfOptionalContentGroup textLayer = new PdfOptionalContentGroup();
            textLayer.Name = "Text";
            PdfOptionalContentGroup drawingLayer = new PdfOptionalContentGroup();
            drawingLayer.Name = "Drawing";
            drawingLayer.DefaultState = PdfOptionalContentGroupDefaultState.Off;

            document.StructureTree.RoleMap = new PdfRoleMap();
            // Title is a custom structure type, and the role map tells readers to treat it as H1.
            document.StructureTree.RoleMap["Title"] = "H1";
            document.StructureTree.IdentifierMap = new PdfIdMap();

            PdfStructureElement heading = new PdfStructureElement("Title");
            part.AppendChild(heading);
            // Groups and structure elements nest: each Begin is matched by an End in reverse
            // order, with the structure element inside the layer.
            page.Graphics.BeginOptionalContentGroup(textLayer);
            page.Graphics.BeginStructureElement(heading);
            page.Graphics.DrawString("Layers", new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16), new PdfBrush(PdfRgbColor.Black), 50, 50);
            page.Graphics.EndStructureElement();
            page.Graphics.EndOptionalContentGroup();

            PdfStructureElement figure = new PdfStructureElement("Figure");
            figure.AlternateDescription = "A red circle";
            figure.ID = "circle";
            // The map key must equal figure.ID so the element can be found by its identifier.
            document.StructureTree.IdentifierMap["circle"] = figure;
            PdfStandardLayoutAttribute layout = new PdfStandardLayoutAttribute();
            layout.Placement = PdfStandardLayoutPlacement.Block;
            // The circle is drawn at x 50 to 150 and 100 to 200 down from the top; the bounding
            // box gives the same area measured from the bottom, so on a 792-point page it spans
            // 592 to 692.
            layout.BoundingBox = new PdfStandardRectangle(50, page.Height - 200, 150, page.Height - 100);
            figure.Attributes = new PdfStructureElementAttributeCollection();
            figure.Attributes.Add(layout);
            part.AppendChild(figure);
            page.Graphics.BeginOptionalContentGroup(drawingLayer);
            page.Graphics.BeginStructureElement(figure);
            page.Graphics.DrawEllipse(new PdfPen(PdfRgbColor.Red, 3), 50, 100, 100, 100);
            page.Graphics.EndStructureElement();
            page.Graphics.EndOptionalContentGroup();

            // Lists both layers in the viewer's layer panel; the drawing layer shows as off,
            // because its default state is Off.
            document.OptionalContentProperties.DisplayTree.Nodes.Add(new PdfOptionalContentDisplayTreeNode(textLayer));
            document.OptionalContentProperties.DisplayTree.Nodes.Add(new PdfOptionalContentDisplayTreeNode(drawingLayer));

            return document;
        }
    }
}
