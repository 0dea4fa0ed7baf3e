/*
 * Keeps a list of Pdf3DNode wrappers in the same order as the array of node dictionaries held in a
 * parent dictionary. The constructor loads wrappers from the existing array. Each overridden
 * Collection hook applies a change to the list and then to the array. The array is created on
 * first insert and its entry is dropped once the array is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    public class Pdf3DNodeCollection : Collection<Pdf3DNode>
    {
        #region Fields

        private PdfCosDictionary nativeDictionary;

        #endregion Fields

        #region Init

        internal Pdf3DNodeCollection(PdfCosDictionary nativeDictionary)
        {
            this.nativeDictionary = nativeDictionary;

            PdfCosArray _3dnArr = nativeDictionary.OrderPackage("/NA", null);
            if (_3dnArr != null)
            {
                for (int i = 0; i < _3dnArr.Length; i++)
                {
                    PdfCosDictionary annotDict = _3dnArr[i] as PdfCosDictionary;
                    if (annotDict != null)
                    {
                        Pdf3DNode node = new Pdf3DNode(annotDict);
                        // Calling base.InsertItem skips the override, so loading does not insert
                        // the dictionaries into the array a second time.
                        base.InsertItem(this.Count, node);
                    }
                }
            }
        }

        #endregion Init

        #region Methods

        protected override void InsertItem(int index, Pdf3DNode newItem)
        {
            PdfCosArray _3dnArr = this.nativeDictionary.OrderPackage("/NA", null);
            if (_3dnArr == null)
            {
                _3dnArr = new PdfCosArray();
                this.nativeDictionary[PdfNames.NA] = _3dnArr;
            }

            // Adding a node whose dictionary is already in the array is silently ignored, which
            // leaves both the list and the array unchanged.
            if (_3dnArr.IndexOf(newItem.NativeDictionary) == -1)
            {
                base.InsertItem(index, newItem);
                _3dnArr.Insert(index, newItem.NativeDictionary);
            }
        }

        protected override void SetItem(int index, Pdf3DNode newItem)
        {
            PdfCosArray _3dnArr = this.nativeDictionary.OrderPackage("/NA", null);
            if (_3dnArr == null)
            {
                _3dnArr = new PdfCosArray();
                this.nativeDictionary[PdfNames.NA] = _3dnArr;
            }
            // Unlike InsertItem, there is no duplicate check here; the list slot and the array
            // slot at the same index are both replaced.
            base.SetItem(index, newItem);
            _3dnArr[index] = newItem.NativeDictionary;
        }

        protected override void RemoveItem(int index)
        {
            // The item is fetched before the base removal because its dictionary is what gets
            // removed from the array by value.
            Pdf3DNode oldItem = this[index];
            base.RemoveItem(index);
            PdfCosArray _3dnArr = this.nativeDictionary.OrderPackage("/NA", null);
            if (_3dnArr != null)
            {
                _3dnArr.Remove(oldItem.NativeDictionary);
                if (_3dnArr.Length == 0)
                {
                    this.nativeDictionary[PdfNames.NA] = null;
                }
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.nativeDictionary[PdfNames.NA] = null;
        }

        #endregion Methods
    }
}
