using System;
using System.IO;

using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// A form with a text box ("name"), a check box ("agree"), a radio group ("size": S, M,
        /// L) and a reset button, filled from the XFDF file given; the values are read back to
        /// the console. With "flatten" the fields are drawn into the page and removed.
        /// </summary>
        public static PdfFixedDocument Form(string dataFile, bool flatten)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 12);
            PdfBrush black = new PdfBrush(PdfRgbColor.Black);

            page.Graphics.DrawString("Name", font, black, 50, 50);
            PdfTextBoxField name = new PdfTextBoxField("name");
            // A new field is its own first widget.
            PdfFieldWidget nameWidget = name.Widgets[0];
            nameWidget.VisualRectangle = new PdfVisualRectangle(150, 45, 200, 20);
            nameWidget.Font = font;
            nameWidget.BorderColor = PdfRgbColor.Black;
            page.Fields.Add(name);

            page.Graphics.DrawString("I agree", font, black, 50, 90);
            PdfCheckBoxField agree = new PdfCheckBoxField("agree");
            PdfCheckBoxWidget agreeWidget = (PdfCheckBoxWidget)agree.Widgets[0];
            agreeWidget.VisualRectangle = new PdfVisualRectangle(150, 85, 20, 20);
            page.Fields.Add(agree);
            // The appearances are drawn for the widget's place on the page.
            agreeWidget.BorderColor = PdfRgbColor.Black;
            agreeWidget.TextColor = PdfRgbColor.Black;
            agreeWidget.CheckStyle = PdfCheckStyle.Check;

            page.Graphics.DrawString("Size", font, black, 50, 130);
            PdfRadioButtonField size = new PdfRadioButtonField("size");
            string[] sizes = new string[] { "S", "M", "L" };
            for (int i = 0; i < sizes.Length; i++)
            {
                PdfRadioButtonWidget option = new PdfRadioButtonWidget();
                size.Widgets.Add(option);
                option.ExportValue = sizes[i];
                option.VisualRectangle = new PdfVisualRectangle(150 + 60 * i, 125, 20, 20);
                page.Graphics.DrawString(sizes[i], font, black, 175 + 60 * i, 130);
            }
            page.Fields.Add(size);
            foreach (PdfRadioButtonWidget option in size.Widgets)
            {
                option.BorderColor = PdfRgbColor.Black;
                option.TextColor = PdfRgbColor.Black;
                option.CheckStyle = PdfCheckStyle.Circle;
            }

            PdfPushButtonField reset = new PdfPushButtonField("reset");
            PdfPushButtonWidget resetWidget = (PdfPushButtonWidget)reset.Widgets[0];
            resetWidget.VisualRectangle = new PdfVisualRectangle(150, 170, 80, 24);
            resetWidget.MouseUp = new PdfResetFormAction();
            page.Fields.Add(reset);
            resetWidget.Font = font;
            resetWidget.BorderColor = PdfRgbColor.Black;
            resetWidget.BackgroundColor = PdfRgbColor.LightGray;
            resetWidget.Caption = "Reset";

            // The widgets carry their appearances, so viewers need not draw their own.
            document.Form.NeedAppearances = false;

            using (FileStream data = File.OpenRead(dataFile))
            {
                document.Form.ImportData(data, PdfFormDataFormat.XFDF);
            }

            foreach (PdfField field in document.Form.Fields)
            {
                Console.WriteLine(field.Name + " = " + field.Value);
            }

            if (flatten)
            {
                document.Form.FlattenFields();
            }
            return document;
        }
    }
}
