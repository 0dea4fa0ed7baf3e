using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Represents abstract class PdfListField.
    /// </summary>
    public abstract class PdfListField : PdfField
    {
        #region Constants

        /// <summary>
        /// Bit values of the field flags (Ff) word; each property below sets or clears one bit and
        /// leaves the others as they were.
        /// </summary>
        protected const int EditFlag = 262144;
        protected const int SortFlag = 524288;
        protected const int DoNotSpellCheckFlag = 4194304;
        protected const int CommitOnSelChangeFlag = 67108864;

        #endregion

        #region Protected Fields

        /// <summary>
        /// True while the field holds a typed value that matches no item; ResolveFunction then
        /// returns the stored value rather than an item's value.
        /// </summary>
        protected bool isUnlistedValue;
        protected bool edit;
        /// <summary>
        /// Backing store for Items; a selected index is always an index into this collection.
        /// </summary>
        internal PdfListItemCollection outputHeader;
        /// <summary>
        /// Index of the single selected item, or -1 when nothing is selected; it is kept equal to
        /// the first entry of selectedIndexes.
        /// </summary>
        protected int selectedIndex;
        protected int[] selectedIndexes;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PdfListField class.
        /// </summary>
        /// <param name="name">Name.</param>
        internal PdfListField(string name)
            : base(name)
        {
            // A new field starts empty: no items, no selection and not editable, so both selection
            // fields mean "nothing selected".
            this.edit = false;
            this.isUnlistedValue = false;
            this.outputHeader = new PdfListItemCollection(this);
            this.selectedIndex = -1;
            this.selectedIndexes = null;
        }

        #endregion   
            
        #region Public Properties

        /// <summary>
        /// Gets items.
        /// </summary>
        public PdfListItemCollection Items
        {
            get { return outputHeader; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this PdfListField should sort items.
        /// </summary>
        public bool Sort
        {
            get
            {
                // Reads, changes and writes back the whole flags word, so the other flag bits are
                // kept.
                int ff = ResolveReference;

                return (ff & SortFlag) == SortFlag;
            }
            set
            {
                int ff = ResolveReference;

                if (value)
                {
                    ff |= SortFlag;
                }
                else
                {
                    ff &= ~SortFlag;
                }

                ResolveReference = ff;
            }
        }     

        /// <summary>
        /// Gets or sets a value indicating whether value in the annotation's appearance
        /// stream is updated when selection is changed.
        /// </summary>
        public bool CommitOnSelectionChange
        {
            get
            {
                int ff = ResolveReference;

                return (ff & CommitOnSelChangeFlag) == CommitOnSelChangeFlag;
            }
            set
            {
                int ff = ResolveReference;

                if (value)
                {
                    ff |= CommitOnSelChangeFlag;
                }
                else
                {
                    ff &= ~CommitOnSelChangeFlag;
                }

                ResolveReference = ff;
            }
        }
        
        #endregion

        #region Selection

        /// <summary>
        /// Gets or sets the index of a single item in Items that is associated with this PdfField.
        /// </summary>
        private int InternalSelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Returns early when the index is unchanged, so setting the same index twice does
                // not rewrite the value or redraw the widgets.
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    // Keeps the multi-selection array consistent with the single index: -1 gives
                    // null, any other value gives a one-element array.
                    selectedIndexes = value == -1 ? null : new int[] { value };
                    // SelectedItem reads selectedIndex, so selectedIndex has to be assigned before
                    // this line.
                    base.SetFieldValue(selectedIndex != -1 ? SelectedItem.Value : null);

                    for (int i = 0; i < Widgets.Count; i++)
                    {
                        // Every widget redraws its appearance so the displayed text follows the
                        // new selection.
                        Widgets[i].NavigateOptions();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of a single item in Items that is associated with this PdfField.
        /// The value of -1 indicates that there is no matching item.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // -1 is the only allowed negative value and means no selection; Items.Count itself
                // is already out of range.
                if (value < -1 ||
                    value >= outputHeader.Count)
                {
                    throw new ArgumentOutOfRangeException(
                        "SelectedIndex", "SelectedIndex can not be lower than -1 or greater than or equal to Items.Count");
                }

                // An explicit index replaces any typed unlisted value.
                this.isUnlistedValue = false;
                this.InternalSelectedIndex = value;

                PdfCosArray current = null;

                // Set the selected indexe, if index is -1 the /I entry shouldn't be defined
                if (selectedIndex >= 0)
                {
                    current = new PdfCosArray(new double[] { selectedIndex });
                }

                this.ToggleSelection[PdfNames.I] = current;
            }
        }

        /// <summary>
        /// Gets or sets the indexes of multiple items in Items that are associated with this PdfField.
        /// Returns null if there are no selected items.
        /// </summary>
        public int[] SelectedIndexes
        {
            get
            {
                return selectedIndexes;
            }
            set
            {
                // Out-of-range indexes are dropped without an exception, unlike SelectedIndex. For
                // example, with 3 items, {2, 7, 0} is sorted to {0, 2, 7} and stored as {0, 2}.
                this.isUnlistedValue = false;

                PdfCosArray current = null;
                PdfCosArray range = null;
                List<int> indexes = new List<int>();

                if (value != null)
                {
                    // Ensure the values are sorted
                    Array.Sort(value);

                    current = new PdfCosArray();
                    range = new PdfCosArray();

                    for (int n = 0; n < value.Length; n++)
                    {
                        if (value[n] >= 0 &&
                            value[n] < this.outputHeader.Count)
                        {
                            current.Add(new PdfCosNumber(value[n]));
                            range.Add(new PdfCosString(this.outputHeader[value[n]].Value));
                            indexes.Add(value[n]);
                        }
                    }

                    // An array with no valid entries is turned into null so that /I and /V are
                    // removed rather than left empty.
                    if (current.Length == 0)
                    {
                        current = null;
                    }

                    if (range.Length == 0)
                    {
                        range = null;
                    }

                    if (indexes.Count > 0)
                    {
                        // The single index becomes the lowest selected index, because the list was
                        // sorted.
                        selectedIndex = indexes[0];
                        selectedIndexes = indexes.ToArray();
                    }
                    else
                    {
                        selectedIndex = -1;
                        selectedIndexes = null;
                    }
                }
                else
                {
                    selectedIndex = -1;
                    selectedIndexes = null;
                }

                ToggleSelection[PdfNames.I] = current;
                this.ToggleSelection[PdfNames.V] = range;

                // This path sets the fields directly and does not use InternalSelectedIndex, so
                // the widgets are redrawn here explicitly.
                for (int n = 0; n < Widgets.Count; n++)
                {
                    Widgets[n].NavigateOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets item in Items that is associated with this PdfField.
        /// The value of null indicates that there is no matching item.
        /// </summary>
        public PdfListItem SelectedItem
        {
            get
            {
                if (selectedIndex == -1)
                {
                    return null;
                }
                else
                {
                    return this.outputHeader[selectedIndex];
                }
            }
            set
            {
                int index = this.outputHeader.IndexOf(value);

                if (index == -1 && value != null)
                {
                    throw new ArgumentOutOfRangeException(
                        "SelectedItem", "The item does not exist in the field.");
                }

                isUnlistedValue = false;
                this.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Gets or sets the value of this PdfField.
        /// Value is the value of the selected item, or Null if there is no selected item.
        /// </summary>
        internal string ResolveFunction
        {
            get
            {
                // An unlisted value is never null here; a null stored value reads back as an empty
                // string.
                if (isUnlistedValue)
                {
                    return value == null ? "" : value.ToString();
                }
                else
                {
                    return (selectedIndex == -1 ? null : this.outputHeader[selectedIndex].Value);
                }
            }
            set
            {
                // When ReadOnly is true the assignment is ignored with no exception, so import
                // code clears ReadOnly first.
                if (!ReadOnly)
                {
                    if (value == null)
                    {
                        isUnlistedValue = false;
                        this.InternalSelectedIndex = -1;

                        return;
                    }
                    else
                    {
                        bool found = false;

                        // Resolve the value to the value of an item index
                        for (int n = 0; n < this.outputHeader.Count; n++)
                        {
                            // Uses an exact, case-sensitive string match, and the first matching
                            // item wins when export values repeat.
                            if (this.outputHeader[n].Value == value)
                            {
                                this.SelectedIndex = n;
                                found = true;
                                break;
                            }
                        }

                        // Editable fields can have value that is not in the list of items
                        if (!found)
                        {
                            // A non-editable field rejects an unknown value by clearing the
                            // selection. An editable field stores the text as its value and still
                            // has no selected index.
                            // selectedIndex is already -1 on entry here unless an item was
                            // selected before; the early return in InternalSelectedIndex keeps a
                            // repeat from redrawing.
                            this.InternalSelectedIndex = -1;

                            if (edit)
                            {
                                isUnlistedValue = true;
                                base.SetFieldValue(value);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds Items and the selection from the field dictionary: /Opt gives the items, and /V
        /// together with /I gives the selection.
        /// </summary>
        protected internal void PopulateField()
        {
            // Get current selected index
            bool useSingleValue = true;
            string singleValue = null;
            List<string> values = new List<string>();
            List<int> indexes = new List<int>();
            List<int> selected = new List<int>();

            // A string /V means a single selection matched by value. An array /V, or any /I,
            // switches to multi-selection matching.
            var str = ToggleSelection[PdfNames.V] as PdfCosString;
            if (str != null)
            {
                singleValue = str.Value;
            }

            var valueArray = ToggleSelection[PdfNames.V] as PdfCosArray;
            if (valueArray != null)
            {
                useSingleValue = false;

                for (int n2 = 0; n2 < valueArray.Length; n2++)
                {
                    str = valueArray[n2] as PdfCosString;
                    if (str != null)
                    {
                        values.Add(str.Value);
                    }
                }
            }

            // Selected Indexes
            var indexArray = ToggleSelection[PdfNames.I] as PdfCosArray;
            if (indexArray != null)
            {
                useSingleValue = false;
                indexes.AddRange(indexArray.DisableClient());

                if (singleValue != null)
                {
                    values.Add(singleValue);
                }
            }

            // If value count is not the same as index count, index couldn't be used
            if (indexes.Count != values.Count)
            {
                indexes.Clear();
            }

            // Are items editable.
            edit = (ResolveReference & EditFlag) == EditFlag;

            // Populate the list of choice items.
            // Suppress changes while we are building the list
            outputHeader.DisconnectServer = true;

            var options = ToggleSelection[PdfNames.Opt] as PdfCosArray;
            if (options != null)
            {
                for (int n = 0; n < options.Length; n++)
                {
                    PdfListItem item = null;

                    // Get or create the list item
                    var pair = options.SplitConnection(n) as PdfCosArray;

                    // If the custom appearance value does not exist, but the default appearance value exists,
                    // use the default appearance value as the label. 
                    if (pair != null)
                    {
                        string exportValue = null;
                        string displayText = null;

                        var exportString = pair.SplitConnection(0) as PdfCosString;
                        if (exportString != null)
                        {
                            exportValue = exportString.Value;
                        }

                        var textString = pair.SplitConnection(1) as PdfCosString;
                        if (textString != null)
                        {
                            displayText = textString.Value;
                        }

                        // A pair missing one of its strings copies the other one; if both are
                        // missing, no item is created for that entry.
                        if (exportValue == null)
                        {
                            exportValue = displayText;
                        }

                        if (displayText == null)
                        {
                            displayText = exportValue;
                        }

                        if (exportValue != null && displayText != null)
                        {
                            item = new PdfListItem(displayText, exportValue);
                        }
                    }
                    else
                    {
                        var text = options.SplitConnection(n) as PdfCosString;
                        if (text != null)
                        {
                            item = new PdfListItem(text.Value, text.Value);
                            pair = new PdfCosArray();

                            pair.Add(new PdfCosString(text.Value));
                            pair.Add(new PdfCosString(text.Value));

                            // Make this the export value so future processing applies default operation.
                            options[n] = pair;
                        }
                    }

                    // Add list item
                    if (item != null)
                    {
                        outputHeader.Add(item);

                        // If item value is the same as value use its index
                        if (useSingleValue &&
                            item.Value == singleValue)
                        {
                            // The single-value match is recorded directly; later matches overwrite
                            // it, so the last matching item wins.
                            selectedIndex = outputHeader.Count - 1;
                        }
                        else if (indexes.Contains(outputHeader.Count - 1))
                        {
                            selected.Add(outputHeader.Count - 1);
                        }
                        else if (values.Contains(item.Value))
                        {
                            selected.Add(outputHeader.Count - 1);
                        }
                    }
                }
            }

            // With multi-selection, the lowest matching position becomes selectedIndex. Without
            // it, selectedIndexes is left as it was.
            if (selected.Count > 0)
            {
                selectedIndex = selected[0];
                selectedIndexes = selected.ToArray();
            }

            // Allow changes
            this.outputHeader.DisconnectServer = false;
        }

        /// <summary>
        /// int selects by index, int[] selects several items, and any other value is matched as
        /// text through ResolveFunction.
        /// </summary>
        protected override void SetFieldValue(object value)
        {
            if (value == null)
            {
                InternalSelectedIndex = -1;
                selectedIndexes = null;
            }
            else
            {
                if (value is int)
                {
                    InternalSelectedIndex = (int)value;
                }
                else if (value is int[])
                {
                    this.SelectedIndexes = (int[])value;
                }
                else
                {
                    ResolveFunction = value.ToString();
                }
            }
        }

        /// <summary>
        /// ReadOnly is lifted for the import and then restored, because ResolveFunction ignores
        /// writes to a read-only field.
        /// </summary>
        internal override void SplitMenu(DeploymentInvoker data)
        {
            bool readOnly = ReadOnly;
            ReadOnly = false;

            if (data.AllocateDrive == null)
            {
                ResolveFunction = data.GenerateBitmap;
            }
            else
            {
                // Multiple Selection List Box
                List<int> indexes = new List<int>();
                int index = -1;

                for (int j = 0; j < data.AllocateDrive.Length; j++)
                {
                    index = outputHeader.CheckView(data.AllocateDrive[j]);
                    if (index != -1)
                    {
                        indexes.Add(index);
                    }
                }

                // When none of the submitted values names an item, the current selection is left
                // unchanged.
                if (indexes.Count > 0)
                {
                    this.SelectedIndexes = indexes.ToArray();
                }
            }

            ReadOnly = readOnly;
        }
        internal override void IncreaseDeployment(string[] values)
        {
            bool readOnly = ReadOnly;
            ReadOnly = false;

            // Multiple Selection List Box
            List<int> indexes = new List<int>();
            int index = -1;
            for (int j = 0; j < values.Length; j++)
            {
                index = outputHeader.CheckView(values[j]);
                if (index != -1)
                {
                    indexes.Add(index);
                }
            }

            if (indexes.Count > 0)
            {
                this.SelectedIndexes = indexes.ToArray();
            }

            ReadOnly = readOnly;
        }
        #endregion

    }
}
