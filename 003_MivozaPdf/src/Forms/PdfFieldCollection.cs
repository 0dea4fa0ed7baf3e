/*
 * Holds form fields in one of two modes: a document-level collection tied to a PdfForm, or a
 * page-level collection tied to a PdfPage (page non-null). Public Add works only on page
 * collections. It places each widget on the page and merges it into an existing field of the same
 * name on the page or in the document. A field that is new to the document is registered in the
 * form through GenerateBitmap. Removing from a page drops that page's widgets and removes the
 * field from the document once no widgets remain. Removing from the document strips every widget
 * from its page. AllocateDrive, CopyMenuItem and ListAspect change the list without these side
 * effects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Actions;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Represents a collection of PdfField objects.
    /// </summary>
    public class PdfFieldCollection : Collection<PdfField>
    {
        #region Private Fields

        private PdfForm form;
        private bool preserveRotation;
        private PdfPage page;

        #endregion

        #region Constructors

        /// <summary>
        /// With a form, the form dictionary always gets a /Fields array, created empty if missing.
        /// </summary>
        internal PdfFieldCollection(PdfForm form)
        {
            this.form = form;
            if (form != null)
            {
                var fields = form.ListAspect[PdfNames.Fields] as PdfCosArray;
                if (fields == null)
                {
                    fields = new PdfCosArray();
                    form.ListAspect[PdfNames.Fields] = fields;
                }
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// When true, inserted widgets keep rotation 0 instead of taking the page rotation.
        /// </summary>
        internal bool CheckView
        {
            get { return preserveRotation; }
            set { preserveRotation = value; }
        }

        /// <summary>
        /// Non-null marks a page-level collection; the mutators branch on it.
        /// </summary>
        internal PdfPage DetachAspect
        {
            get { return page; }
            set { page = value; }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Document-level only; it calls base.InsertItem directly to skip the page-only check in
        /// InsertItem.
        /// </summary>
        internal void GenerateBitmap(PdfField field)
        {
            if (this.page != null)
            {
                throw new InvalidOperationException("This method can be called only for document Fields.");
            }

            field.Form = this.form;
            this.form.OpenStream(field, field.Name);

            // Names already present are not added twice, though the form registration above still
            // runs.
            var existing = this[field.Name];
            if (existing == null)
            {
                base.InsertItem(this.Count, field);
            }
        }

        protected override void InsertItem(int index, PdfField newItem)
        {
            if (this.page == null)
            {
                throw new ArgumentException("A form field can be added only to the Fields collection of a PdfPage.");
            }

            // Every widget is added to the page annotations first, whether or not the field is
            // merged below.
            for (int i = 0; i < newItem.Widgets.Count; i++)
            {
                // A widget with rotation 0 inherits the page rotation, so a page at 90 gives 90;
                // any other rotation is kept.
                if (newItem.Widgets[i].Rotation == 0 && !preserveRotation)
                {
                    newItem.Widgets[i].Rotation = this.page.Rotation;
                }

                this.page.Annotations.Add(newItem.Widgets[i]);
            }

            bool check = false;

            // Same name already on this page: the new field's widgets move to the existing field,
            // and the new field itself is never inserted.
            var existing = this[newItem.Name];
            if (existing != null)
            {
                newItem.IncreaseClient();
                existing.IncreaseClient();

                for (int i = 0; i < newItem.Widgets.Count; i++)
                {
                    // Field is cleared before the move so the widget is attached to its new owner
                    // through Add.
                    newItem.Widgets[i].Field = null;
                    existing.Widgets.Add(newItem.Widgets[i]);
                }

                check = true;
            }

            if (this.page.Document != null && !check)
            {
                // Same name elsewhere in the document: the widgets join that field, and that field
                // is the one inserted into this page.
                var other = this.page.Document.Form.Fields[newItem.Name];
                if (other != null)
                {
                    newItem.IncreaseClient();
                    other.IncreaseClient();

                    for (int i = 0; i < newItem.Widgets.Count; i++)
                    {
                        newItem.Widgets[i].Field = null;
                        other.Widgets.Add(newItem.Widgets[i]);
                    }

                    newItem = other;
                }
                else
                {
                    // A name new to the document is registered in the document form.
                    this.page.Document.Form.Fields.GenerateBitmap(newItem);
                }
            }

            // The IndexOf guard stops a merged field already on this page from being listed twice.
            if (!check && this.IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);
            }
        }

        protected override void RemoveItem(int index)
        {
            PdfField field = this[index];

            if (this.page != null)
            {
                // Backwards loop so each removal does not shift widgets not yet visited; only
                // widgets on this page are removed.
                for (int i = field.Widgets.Count - 1; i >= 0; i--)
                {
                    if (field.Widgets[i].Page == this.page)
                    {
                        field.Widgets.Remove(field.Widgets[i]);
                    }
                }

                // Once the last widget is gone the field leaves the document form too, which runs
                // the document-level branch.
                if (field.Widgets.Count == 0 &&
                    this.page.Document != null)
                {
                    this.page.Document.Form.Fields.Remove(field);
                }
            }
            else
            {
                // Document removal takes every widget annotation off its own page.
                for (int i = field.Widgets.Count - 1; i >= 0; i--)
                {
                    field.Widgets[i].Page.Annotations.Remove(field.Widgets[i]);
                }

                form.FormatClient(field);
            }

            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            int count = this.Count;

            // RemoveAt per item from the end runs the RemoveItem side effects for every field.
            if (this.page != null)
            {
                for (int i = count - 1; i >= 0; i--)
                {
                    this.RemoveAt(i);
                }
            }
            else
            {
                // Clearing each page's fields can remove fields from this collection through the
                // page branch; base.ClearItems then drops any that remain.
                for (int i = 0; i < form.QuoteIcon.Pages.Count; i++)
                {
                    if (form.QuoteIcon.Pages[i].Fields != null)
                    {
                        form.QuoteIcon.Pages[i].Fields.Clear();
                    }
                }
            }

            base.ClearItems();
        }

        /// <summary>
        /// Removes without touching widgets, pages or the form.
        /// </summary>
        internal void AllocateDrive(PdfField field)
        {
            int index = this.IndexOf(field);

            if (index != -1)
            {
                base.RemoveItem(index);
            }
        }

        /// <summary>
        /// Appends without side effects, only when the field is absent.
        /// </summary>
        internal void CopyMenuItem(PdfField field)
        {
            int index = this.IndexOf(field);

            if (index == -1)
            {
                base.InsertItem(this.Count, field);
            }
        }

        internal void ListAspect(int index, PdfField field)
        {
            if (this.IndexOf(field) == -1)
            {
                base.InsertItem(index, field);
            }
        }

        /// <summary>
        /// Returns the first widget in field order whose OpenBookmark is the given dictionary
        /// (compared with ==), or null.
        /// </summary>
        internal PdfFieldWidget QuoteIcon(PdfCosDictionary dictionary)
        {
            for (int i = 0; i < this.Count; i++)
            {
                PdfFieldWidgetCollection widgets = this[i].Widgets;

                for (int j = 0; j < widgets.Count; j++)
                {
                    if (widgets[j].OpenBookmark == dictionary)
                    {
                        return widgets[j];
                    }
                }
            }

            return null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets PdfField object from this PdfFieldCollection by name.
        /// Returns null if PdfField object with specified name was not found.
        /// </summary>
        /// <param name="name">PdfField name.</param>
        /// <returns>PdfField object.</returns>
        public PdfField this[string name]
        {
            get
            {
                // Linear scan, first match, case-sensitive name comparison.
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].Name == name)
                    {
                        return this[i];
                    }
                }

                return null;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Removes field from the PdfFieldCollection. If field doesn't exist nothing will happen.
        /// </summary>
        /// <param name="name">Field name.</param>
        public void Remove(string name)
        {
            // A missing name is a no-op; a found field goes through RemoveItem with its side
            // effects.
            PdfField field = this[name];

            if (field != null)
            {
                Remove(field);
            }
        }

        #endregion
    }
}
