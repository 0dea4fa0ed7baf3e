using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents strongly typed collection of DeviceN colorant names.
    /// </summary>
    public class PdfDeviceNColorantNameCollection : System.Collections.ObjectModel.Collection<string>
    {
        /// <summary>
        /// Shared with the color space's array so that list edits are written to the PDF object.
        /// </summary>
        private PdfCosArray array;

        /// <summary>
        /// Initializes a new instance of the PdfDeviceNColorantNameCollection class with the specified cos array.
        /// </summary>
        /// <param name="array">Cos array.</param>
        internal PdfDeviceNColorantNameCollection(PdfCosArray array)
        {
            this.array = array;
            // Only name entries are added; j counts them separately, so indices may stop matching
            // the array if it holds other objects.
            int j = 0;
            for (int i = 0; i < array.Length; i++)
            {
                PdfCosName colorantName = array.SplitConnection(i) as PdfCosName;

                if (colorantName != null)
                {
                    string name = AspectContext.GenerateBitmap(colorantName.Value.Substring(1));

                    // Calls the base directly, bypassing the override, so loading does not write
                    // the names back into the array again.
                    base.InsertItem(j, name);
                    j++;
                }
            }
        }

        /// <summary>
        /// Inserts an element into the Collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">index is less than zero or index is greater than Count.</exception>
        protected override void InsertItem(int index, string item)
        {
            // The in-memory list changes first, then the array at the same index, keeping both in
            // the same order.
            base.InsertItem(index, item);
            this.array.Insert(index, new PdfCosName("/" + AspectContext.DetachAspect(item)));
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="item">The new value for the element at the specified index.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">index is less than zero or index is greater than or equal to Count.</exception>
        protected override void SetItem(int index, string item)
        {
            base.SetItem(index, item);
            this.array[index] = new PdfCosName("/" + AspectContext.DetachAspect(item));
        }

        /// <summary>
        /// Removes the element at the specified index of the Collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">index is less than zero or index is greater than or equal to Count.</exception>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.array.RemoveAt(index);
        }

        /// <summary>
        /// Removes all elements from the Collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            this.array.Clear();
        }
    }
}
