using System;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Class that represents a group of radio buttons.
    /// </summary>
    public class PdfRadioButtonField : PdfField
    {
        /// <summary>
        /// Creates new instance of PdfRadioButtonField object.
        /// </summary>
        /// <param name="name">Field full name.</param>
        public PdfRadioButtonField(string name)
            : base(name)
        {
            ConnectRegistry(name);

            Type = PdfFieldType.RadioButton;

            ToggleSelection[PdfNames.FT] = PdfNames.Btn;
            // Flag bit 16 (32768) marks the button field as a radio button group.
            ToggleSelection[PdfNames.Ff] = new PdfCosNumber(32768.0);
            ToggleSelection[PdfNames.T] = new PdfCosString(name);
            ToggleSelection[PdfNames.V] = PdfNames.Off;
            // The buttons of the group are the kids; they are added through Widgets.
            ToggleSelection[PdfNames.Kids] = new PdfCosArray();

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
            get
            {
                string state = ToggleSelection.EditComponent("/V", "/Off");
                return state == "/Off" || state.Length < 2 ? null : AspectContext.GenerateBitmap(state.Substring(1));
            }
            set
            {
                string exportValue = value == null ? null : value.ToString();
                bool found = false;
                for (int i = 0; i < Widgets.Count; i++)
                {
                    PdfCheckWidget widget = Widgets[i] as PdfCheckWidget;
                    if (widget != null && !found && widget.ExportValue == exportValue)
                    {
                        widget.Checked = true;
                        found = true;
                    }
                }
                if (!found)
                {
                    for (int i = 0; i < Widgets.Count; i++)
                    {
                        PdfCheckWidget widget = Widgets[i] as PdfCheckWidget;
                        if (widget != null)
                        {
                            widget.Checked = false;
                        }
                    }
                    ToggleSelection[PdfNames.V] = PdfNames.Off;
                }
            }
        }

        internal PdfRadioButtonField(string name, PdfCosDictionary fieldDictionary, bool hasParent)
            : base(name)
        {
            Type = PdfFieldType.RadioButton;

            ToggleSelection = fieldDictionary;

            if (hasParent)
            {
                BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);
            }

            CleanEditor();
        }
    }
}
