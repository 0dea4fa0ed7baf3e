using System;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Class that represents check box field.
    /// </summary>
    public class PdfCheckBoxField : PdfField
    {
        /// <summary>
        /// Creates new instance of PdfCheckBoxField object.
        /// </summary>
        /// <param name="name">Field full name.</param>
        public PdfCheckBoxField(string name)
            : base(name)
        {
            ConnectRegistry(name);

            Type = PdfFieldType.CheckBox;

            ToggleSelection[PdfNames.FT] = PdfNames.Btn;
            ToggleSelection[PdfNames.T] = new PdfCosString(name);
            // The field dictionary is also the widget annotation of a new check box.
            ToggleSelection[PdfNames.Type] = PdfNames.Annot;
            ToggleSelection[PdfNames.Subtype] = PdfNames.Widget;
            ToggleSelection[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            ToggleSelection[PdfNames.F] = new PdfCosNumber((double)PdfAnnotationFlags.Print);
            ToggleSelection[PdfNames.V] = PdfNames.Off;
            ToggleSelection[PdfNames.AS] = PdfNames.Off;

            BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);

            CleanEditor();
        }

        /// <summary>
        /// Gets or sets the value of the field: the export value of the checked widget, or null
        /// when none is checked. Setting it checks the widgets with that export value and
        /// unchecks the others.
        /// </summary>
        public override object Value
        {
            get { return CheckedValue(this); }
            set { CheckedValue(this, value); }
        }

        /// <summary>
        /// The value of a check box or radio button field: the export value of its checked widget,
        /// or null when none is checked.
        /// </summary>
        internal static object CheckedValue(PdfField field)
        {
            string state = field.ToggleSelection.EditComponent("/V", "/Off");
            return state == "/Off" || state.Length < 2 ? null : AspectContext.GenerateBitmap(state.Substring(1));
        }

        /// <summary>
        /// Checks the widget of a check box or radio button field with the given export value and
        /// unchecks the others.
        /// </summary>
        internal static void CheckedValue(PdfField field, object value)
        {
            string exportValue = value == null ? null : value.ToString();
            bool found = false;
            for (int i = 0; i < field.Widgets.Count; i++)
            {
                PdfCheckWidget widget = field.Widgets[i] as PdfCheckWidget;
                if (widget != null && !found && widget.ExportValue == exportValue)
                {
                    widget.Checked = true;
                    found = true;
                }
            }
            if (!found)
            {
                for (int i = 0; i < field.Widgets.Count; i++)
                {
                    PdfCheckWidget widget = field.Widgets[i] as PdfCheckWidget;
                    if (widget != null)
                    {
                        widget.Checked = false;
                    }
                }
                field.ToggleSelection[PdfNames.V] = PdfNames.Off;
            }
        }

        internal PdfCheckBoxField(string name, PdfCosDictionary fieldDictionary, bool hasParent)
            : base(name)
        {
            Type = PdfFieldType.CheckBox;

            ToggleSelection = fieldDictionary;

            if (hasParent)
            {
                BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);
            }

            CleanEditor();
        }
    }
}
