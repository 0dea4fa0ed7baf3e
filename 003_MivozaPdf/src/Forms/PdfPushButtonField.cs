/*
 * Creates a push button field and exposes its caption. The public constructor builds a new
 * field/widget dictionary with button type, flags, highlight mode, placeholder rectangle and
 * border, registers it and sets a default font on the first widget. The internal constructor wraps
 * an existing dictionary and registers it only for new fields. Caption reads and writes the first
 * widget, and AlternateName falls back to that caption when the stored name is empty.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
   /// <summary>
   /// Discribes push button field.
   /// </summary>
   public class PdfPushButtonField : PdfField
   {
      /// <summary>
      /// Initializes new instance of <see cref="PdfPushButtonField"/> class.
      /// </summary>
      /// <param name="name">Name of the field.</param>
      public PdfPushButtonField(string name)
         : base(name)
      {
         ConnectRegistry(name);

         Type = PdfFieldType.PushButton;

         ToggleSelection[PdfNames.FT] = PdfNames.Btn;
         // Ff is set to the single value 65536 (1 << 16), with no other bits set.
         ToggleSelection[PdfNames.Ff] = new PdfCosNumber(65536.0);
         ToggleSelection[PdfNames.Type] = PdfNames.Annot;
         ToggleSelection[PdfNames.Subtype] = PdfNames.Widget;
         ToggleSelection[PdfNames.H] = PdfNames.I;
         ToggleSelection[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
         ToggleSelection[PdfNames.F] = new PdfCosNumber(4.0);
         ToggleSelection[PdfNames.T] = new PdfCosString(name);

         var border = new PdfCosDictionary();
         border[PdfNames.S] = PdfNames.S;
         border[PdfNames.W] = new PdfCosNumber(1.0);
         ToggleSelection[PdfNames.BS] = border;

         BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);

         // Widgets[0] is touched only after CleanEditor has run.
         CleanEditor();

         Widgets[0].Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10.0);
         Widgets[0].TextColor = new PdfRgbColor(0, 0, 0);
      }

      /// <summary>
      /// Unlike the list box, this constructor neither adds any default entries nor populates the
      /// field after CleanEditor.
      /// </summary>
      internal PdfPushButtonField(string fieldName, PdfCosDictionary fieldDictionary, bool isNewField)
         : base(fieldName)
      {
         Type = PdfFieldType.PushButton;

         ToggleSelection = fieldDictionary;

         if (isNewField)
         {
            //Field is new so register and set name.
            name = fieldName;

            //register in acroform
            BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);
         }

         CleanEditor();
      }

      #region public methods and properties
      /// <summary>
      /// Gets or sets a caption of the button.
      /// </summary>
      public string Caption
      {
         get
         {
            // Widgets[0] must be a PdfPushButtonWidget: otherwise the cast yields null and the
            // next line throws a NullReferenceException.
            var widget = Widgets[0] as PdfPushButtonWidget;
            return widget.Caption;
         }

         set
         {
            var widget = Widgets[0] as PdfPushButtonWidget;
            widget.Caption = value;
         }
      }

      /// <summary>
      /// Gets or sets an alternate name of the field.
      /// </summary>
      public override string AlternateName
      {
         get
         {
            string alternateName = base.AlternateName;
            // Only an exact empty string triggers the fallback, so a null is returned as it is.
            // With a stored "" and caption "OK", the getter returns "OK".
            if (alternateName == "")
            {
               alternateName = Caption;
            }
            return alternateName;
         }

         set
         {
            // Only the base value is stored, so setting "" makes the getter report the caption
            // again.
            base.AlternateName = value;
         }
      }
      #endregion
   }
}
