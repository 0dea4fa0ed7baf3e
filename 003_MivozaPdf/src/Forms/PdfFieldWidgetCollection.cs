namespace Mivoza.Pdf.Forms
{
    using System;

    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;

    /// <summary>
    /// Provides a strongly-typed collection of <see cref="PdfFieldWidget"/> objects.
    /// </summary>
    public class PdfFieldWidgetCollection : System.Collections.ObjectModel.Collection<PdfFieldWidget>
    {
        #region PdfFieldWidgetCollection constructor

        /// <summary>
        /// Initializes a new instance of the PdfFieldWidgetCollection class.
        /// </summary>
        /// <param name="ownerField">PdfField that is owner of the collection.</param>
        internal PdfFieldWidgetCollection(PdfField ownerField)
        {
            this.ownerField = ownerField;
        }

        #endregion

        #region Collection member overrides

        /// <summary>
        /// Inserts new item into the collection overriding inherited member.
        /// </summary>
        /// <param name="index">Zero-based item index at which value should be inserted.</param>
        /// <param name="newItem">Item to insert.</param>
        protected override void InsertItem(int index, PdfFieldWidget newItem)
        {
            // A widget may belong to only one field at a time; a widget already attached here or
            // elsewhere is rejected before any change is made.
            if (newItem.Field != null)
            {
                if ((object)newItem.Field == (object)this.ownerField)
                {
                    throw new System.ArgumentException("The field widget cannot be added twice to the same field");
                }
                else
                {
                    throw new System.ArgumentException("The field widget already belongs to another field. First remove the widget from the first field and then add it to this field.");
                }
            }

            // Each typed widget must match the owner field's type; plain widgets pass every one of
            // these checks.
            if (this.ownerField.Type != PdfFieldType.Signature && newItem is PdfSignatureWidget)
            {
                throw new System.ArgumentException("A PdfSignatureWidget can be added only to a PdfSignatureField.");
            }

            if (this.ownerField.Type != PdfFieldType.TextBox && newItem is PdfTextBoxWidget)
            {
                throw new System.ArgumentException("A PdfTextBoxWidget can be added only to a PdfTextBoxField.");
            }

            if (this.ownerField.Type != PdfFieldType.PushButton && newItem is PdfPushButtonWidget)
            {
                throw new System.ArgumentException("A PdfPushButtonWidget can be added only to a PdfPushButtonField.");
            }

            if (this.ownerField.Type != PdfFieldType.ComboBox && newItem is PdfComboBoxWidget)
            {
                throw new System.ArgumentException("A PdfDropDownListWidget can be added only to a PdfDropDownListField.");
            }

            if (this.ownerField.Type != PdfFieldType.CheckBox && newItem is PdfCheckBoxWidget)
            {
                throw new System.ArgumentException("A PdfCheckBoxWidget can be added only to a PdfCheckBoxField.");
            }

            if (newItem is PdfRadioButtonWidget && this.ownerField.Type != PdfFieldType.RadioButton)
            {
                throw new System.ArgumentException("A PdfRadioButtonItem can be added only to a PdfRadioButtonListField.");
            }

            // Radio widgets are linked into the owner's Kids array even when the widget is already
            // in this collection, so the COS tree holds the link whenever a radio widget is
            // offered.
            if (newItem is PdfRadioButtonWidget)
            {
                PdfCosArray kids = this.ownerField.ToggleSelection[PdfNames.Kids] as PdfCosArray;
                if (kids != null && kids.IndexOf(newItem.OpenBookmark) == -1)
                {
                    kids.Add(newItem.OpenBookmark);
                    newItem.OpenBookmark[PdfNames.Parent] = this.ownerField.ToggleSelection;
                }
            }

            // Inserting a widget already present is a no-op, which keeps the Kids array free of
            // duplicates.
            if (this.IndexOf(newItem) == -1)
            {
                // do not add itself to the kids list
                if (newItem.OpenBookmark != this.ownerField.ToggleSelection)
                {
                    this.ownerField.IncreaseClient();

                    // This assumes the owner dictionary already has a Kids array; a null here
                    // throws.
                    PdfCosArray kids = this.ownerField.ToggleSelection[PdfNames.Kids] as PdfCosArray;
                    if (kids.IndexOf(newItem.OpenBookmark) == -1)
                    {
                        kids.Add(newItem.OpenBookmark);
                        newItem.OpenBookmark[PdfNames.Parent] = this.ownerField.ToggleSelection;
                    }
                }

                base.InsertItem(index, newItem);

                // Field is set only after the base insert, so the null check at the top still
                // holds for the widget during insertion.
                newItem.Field = this.ownerField;

                // The appearance getter is read for its side effect only; the value is discarded.
                object normalAppearance = newItem.NormalAppearance;
            }
        }

        /// <summary>
        /// Sets existing item in the collection on specified index overriding inherited member.
        /// </summary>
        /// <param name="index">Zero-based item index at which value should be set.</param>
        /// <param name="newItem">Item to set.</param>
        protected override void SetItem(int index, PdfFieldWidget newItem)
        {
            // Replacing a slot detaches the old widget's Field but leaves its Kids entry and page
            // annotation as they are.
            PdfFieldWidget oldItem = this.Items[index];

            if ((object)newItem == (object)oldItem)
            {
                return;
            }

            // The new widget goes through the same checks and Kids linking as an insert.
            this.InsertItem(index, newItem);

            oldItem.Field = null;

            base.RemoveItem(index + 1);
        }

        /// <summary>
        /// Removes existing item from the collection on specified index overriding inherited member.
        /// </summary>
        /// <param name="index">Zero-based item index which value should be removed.</param>
        protected override void RemoveItem(int index)
        {
            PdfFieldWidget oldItem = this.Items[index];

            // This runs on the removed widget's field before Field is cleared, while the reference
            // is still set.
            oldItem.Field.IncreaseClient();

            oldItem.Field = null;

            // The widget is unlinked both ways, out of the Kids array and its Parent entry
            // cleared, so it can be attached to another field.
            PdfCosArray kids = this.ownerField.ToggleSelection[PdfNames.Kids] as PdfCosArray;
            kids.Remove(oldItem.OpenBookmark);
            oldItem.OpenBookmark[PdfNames.Parent] = null;

            // A widget without a page has no annotation entry to remove.
            if (oldItem.Page != null)
            {
                oldItem.Page.Annotations.Remove(oldItem);
            }

            base.RemoveItem(index);
        }

        /// <summary>
        /// Clears all items from the collection overriding inherited member.
        /// </summary>
        protected override void ClearItems()
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                this.RemoveItem(i);
            }

            base.ClearItems();
        }

        #endregion

        private PdfField ownerField = null;
    }
}
