using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a collection of 3D cross sections objects.
    /// </summary>
	public class Pdf3DCrossSectionCollection : Collection<Pdf3DCrossSection>
    {
        #region Fields

        private PdfCosDictionary nativeDictionary;

        #endregion Fields

        #region Init

        /// <summary>
        /// Every change to this collection is mirrored into the SA array of the given dictionary.
        /// Elements that are not dictionaries are skipped when loading.
        /// </summary>
        internal Pdf3DCrossSectionCollection(PdfCosDictionary nativeDictionary)
        {
            this.nativeDictionary = nativeDictionary;

            PdfCosArray _3dcsArr = nativeDictionary.OrderPackage("/SA", null);
            if (_3dcsArr != null)
            {
                for (int i = 0; i < _3dcsArr.Length; i++)
                {
                    PdfCosDictionary annotDict = _3dcsArr[i] as PdfCosDictionary;
                    if (annotDict != null)
                    {
                        Pdf3DCrossSection crossSection = new Pdf3DCrossSection(annotDict);
                        // Items.Add bypasses InsertItem, so the dictionary already in the
                        // array is not stored twice.
                        this.Items.Add(crossSection);
                    }
                }
            }
        }

        #endregion Init

        #region Methods

        /// <summary>
        /// Inserts a cross section into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which cross section should be inserted.</param>
        /// <param name="newItem">The object to insert.</param>
        protected override void InsertItem(int index, Pdf3DCrossSection newItem)
        {
            // The array is created on the first insert, so an empty collection leaves no SA entry.
            PdfCosArray _3dcsArr = this.nativeDictionary.OrderPackage("/SA", null);
            if (_3dcsArr == null)
            {
                _3dcsArr = new PdfCosArray();
                this.nativeDictionary[PdfNames.SA] = _3dcsArr;
            }

            // An item whose dictionary is already in the array is silently ignored, which keeps
            // the list and the array the same length.
            if (_3dcsArr.IndexOf(newItem.NativeDictionary) == -1)
            {
                base.InsertItem(index, newItem);
                _3dcsArr.Insert(index, newItem.NativeDictionary);
            }
        }

        /// <summary>
        /// Replaces the cross section at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the cross section to replace.</param>
        /// <param name="newItem">The new cross section.</param>
        protected override void SetItem(int index, Pdf3DCrossSection newItem)
        {
            // The list and the array are indexed the same way, so a replacement lands in the same
            // slot of each.
            PdfCosArray _3dcsArr = this.nativeDictionary.OrderPackage("/SA", null);
            if (_3dcsArr == null)
            {
                _3dcsArr = new PdfCosArray();
                this.nativeDictionary[PdfNames.SA] = _3dcsArr;
            }
            base.SetItem(index, newItem);
            _3dcsArr[index] = newItem.NativeDictionary;
        }

        /// <summary>
        /// Removes the cross section at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the cross section to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The item is fetched before removal because its dictionary is what identifies the
            // array element to remove.
            Pdf3DCrossSection oldItem = this[index];
            base.RemoveItem(index);
            PdfCosArray _3dcsArr = this.nativeDictionary[PdfNames.SA] as PdfCosArray;
            if (_3dcsArr != null)
            {
                _3dcsArr.Remove(oldItem.NativeDictionary);
                // An empty array is removed so that no empty SA entry is left in the dictionary.
                if (_3dcsArr.Length == 0)
                {
                    this.nativeDictionary[PdfNames.SA] = null;
                }
            }
        }

        /// <summary>
        /// Removes all cross sections from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Clearing drops the whole SA entry rather than leaving an empty array.
            base.ClearItems();
            this.nativeDictionary[PdfNames.SA] = null;
        }

        #endregion Methods
    }
}
