/*
 * Defines a combo box form field: a choice field whose field flags carry the combo bit, built
 * either as a new field with a default dictionary or from a dictionary already in a document. The
 * new-field constructor fills every dictionary entry before building the view and styling the
 * first widget. The loading constructor adopts the given dictionary and rebuilds Items and the
 * selection from it through PopulateField. Editable and EnableSpellCheck read and write single
 * bits of the shared field flags. NavigateQueue applies an incoming value and flag set, lifting
 * ReadOnly only while the value is assigned.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Represents PDF Combo Box Field.
    /// </summary>
    public class PdfComboBoxField : PdfListField
    {
        #region Constants

        /// <summary>
        /// 131072 is 1 &lt;&lt; 17, the field flag bit that marks a choice field as a combo box
        /// rather than a list box.
        /// </summary>
        private const int ComboFlag = 131072;
        /// <summary>
        /// Annotation flag value 4 asks viewers to print the widget.
        /// </summary>
        private const int PrintFlag = 4;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PdfComboBoxField class.
        /// </summary>
        /// <param name="name">Form field name.</param>
        public PdfComboBoxField(string name)
            : base(name)
        {
            ConnectRegistry(name);
            Type = PdfFieldType.ComboBox;
            ConnectRegistry(name);
            Type = PdfFieldType.ComboBox;
            ToggleSelection[PdfNames.FT] = PdfNames.Ch;
            ToggleSelection[PdfNames.Ff] = new PdfCosNumber((double)ComboFlag);
            ToggleSelection[PdfNames.Type] = PdfNames.Annot;
            ToggleSelection[PdfNames.Subtype] = PdfNames.Widget;
            // A 1 by 1 rectangle at the origin.
            ToggleSelection[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            ToggleSelection[PdfNames.F] = new PdfCosNumber((double)PrintFlag);
            ToggleSelection[PdfNames.T] = new PdfCosString(name);
            ToggleSelection[PdfNames.Opt] = new PdfCosArray();
            var cosDictionary = new PdfCosDictionary();
            // Border style dictionary: style /S (solid), width 1.
            cosDictionary[PdfNames.S] = PdfNames.S;
            cosDictionary[PdfNames.W] = new PdfCosNumber(1);
            ToggleSelection[PdfNames.BS] = cosDictionary;
            
            // Built only after every entry above is in ToggleSelection, so it is built from the
            // complete dictionary.
            BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);

            CleanEditor();
            // Indexes the first widget directly, so Widgets must hold at least one entry by this
            // point or this throws.
            Widgets[0].Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            Widgets[0].TextColor = new PdfRgbColor(0, 0, 0);
        }

        /// <summary>
        /// Loading path: the field wraps a dictionary read from a document instead of building a
        /// new one.
        /// </summary>
        internal PdfComboBoxField(string fieldName, PdfCosDictionary dictionary, bool mergedWidget)
            : base(fieldName)
        {
            Type = PdfFieldType.ComboBox;
            
            var current = dictionary[PdfNames.Opt] as PdfCosArray;
            // A missing /Opt gets an empty array stored back into the dictionary, so the field
            // always has an /Opt entry.
            if (current == null)
            {
                current = new PdfCosArray();
                dictionary[PdfNames.Opt] = current;
            }

            // Later writes through ToggleSelection change the loaded document's dictionary itself.
            ToggleSelection = dictionary;

            if (mergedWidget)
            {
                name = fieldName;

                BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);
            }

            CleanEditor();
            // Reads /V, /I, /Opt and the edit flag from the adopted dictionary to fill Items and
            // the selection state.
            PopulateField();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether this PdfComboBoxField allows the user to type a custom
        /// value, in addition to choosing one of the predefined values.
        /// </summary>
        public bool Editable
        {
            get
            {
                int options = ResolveReference;

                // EditFlag is 262144 (1 << 18), the bit after the combo bit.
                return (options & EditFlag) == EditFlag;
            }
            set
            {
                int options = ResolveReference;

                if (value)
                {
                    options |= EditFlag;
                }
                else
                {
                    options &= ~EditFlag;
                }

                ResolveReference = options;
                // Keeps the edit field in step with the flag; the ResolveFunction setter consults
                // edit to decide whether a value absent from Items is kept.
                edit = Editable;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this PdfComboBoxField should enable spell checker that checks
        /// spelling of a user's text entry for English language only.
        /// </summary>
        public bool EnableSpellCheck
        {
            get
            {
                int options = ResolveReference;

                // The stored bit is negative: set means spell checking is off, so the getter
                // returns true when the bit is clear.
                return (options & DoNotSpellCheckFlag) != DoNotSpellCheckFlag;
            }
            set
            {
                int options = ResolveReference;

                if (value)
                {
                    options &= ~DoNotSpellCheckFlag;
                }
                else
                {
                    options |= DoNotSpellCheckFlag;
                }

                ResolveReference = options;
            }
        }
        #endregion

        #region Internal Methods
        
        internal override void NavigateQueue(ToolboxManager tools)
        {
            // The ResolveFunction setter ignores writes while ReadOnly is true, so the flag is
            // lifted for this one assignment and then restored.
            bool readOnly = ReadOnly;
            ReadOnly = false;
            ResolveFunction = tools.FormatClient;
            ReadOnly = readOnly;

            base.NavigateQueue(tools);

            // long.MaxValue marks a flag set that was not supplied; when SplitMenu is supplied it
            // wins and the method returns before the other sets are looked at.
            if (tools.SplitMenu != long.MaxValue)
            {
                Editable = (tools.SplitMenu & EditFlag) == EditFlag;
                Sort = (tools.SplitMenu & SortFlag) == SortFlag;
                EnableSpellCheck = (tools.SplitMenu & DoNotSpellCheckFlag) != DoNotSpellCheckFlag;
                CommitOnSelectionChange = (tools.SplitMenu & CommitOnSelChangeFlag) == CommitOnSelChangeFlag;
                return;
            }
            else if (tools.IncreaseDeployment != long.MaxValue)
            {
                Editable = (tools.IncreaseDeployment & EditFlag) == EditFlag;
                Sort = (tools.IncreaseDeployment & SortFlag) == SortFlag;
                EnableSpellCheck = (tools.IncreaseDeployment & DoNotSpellCheckFlag) != DoNotSpellCheckFlag;
                CommitOnSelectionChange = (tools.IncreaseDeployment & CommitOnSelChangeFlag) == CommitOnSelChangeFlag;
            }

            // Reached only when SplitMenu is unset; if IncreaseDeployment was applied too, these
            // assignments run after it and overwrite it.
            if (tools.ToggleSelection != long.MaxValue)
            {
                Editable = (tools.ToggleSelection & EditFlag) != EditFlag;
                Sort = (tools.ToggleSelection & SortFlag) != SortFlag;
                EnableSpellCheck = (tools.ToggleSelection & DoNotSpellCheckFlag) == DoNotSpellCheckFlag;
                CommitOnSelectionChange = (tools.ToggleSelection & CommitOnSelChangeFlag) != CommitOnSelChangeFlag;
            }
        }
        #endregion

    }
}
