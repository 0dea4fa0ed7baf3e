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
            get { return PdfCheckBoxField.CheckedValue(this); }
            set { PdfCheckBoxField.CheckedValue(this, value); }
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
