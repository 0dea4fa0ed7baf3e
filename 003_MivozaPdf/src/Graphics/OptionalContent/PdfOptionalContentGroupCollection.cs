/*
 * Holds optional content groups in a list that callers cannot change. Inserting or replacing a
 * group throws NotSupportedException unless the internal AddToolbar flag is set, and removing or
 * clearing throws whether the flag is set or not.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Represents a collection of optional content groups.
    /// </summary>
    public class PdfOptionalContentGroupCollection : Collection<PdfOptionalContentGroup>
    {
        internal PdfOptionalContentGroupCollection()
        {
            // Starts closed, so a new collection refuses inserts until AddToolbar is set to true.
            this.allowInsert = false;
        }

        internal bool AddToolbar
        {
            get
            {
                return this.allowInsert;
            }
            set
            {
                this.allowInsert = value;
            }
        }

        private bool allowInsert;

        protected override void InsertItem(int index, PdfOptionalContentGroup item)
        {
            // Both Add and Insert arrive here, so the flag gates every way of adding a group.
            if (!this.allowInsert) throw new System.NotSupportedException("Optional content groups cannot be inserted in the collection.");
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, PdfOptionalContentGroup item)
        {
            if (!this.allowInsert) throw new System.NotSupportedException("Optional content groups cannot be inserted in the collection.");
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            throw new System.NotSupportedException("Optional content groups cannot be removed.");
        }

        protected override void RemoveItem(int index)
        {
            throw new System.NotSupportedException("Optional content groups cannot be removed.");
        }
    }
}
