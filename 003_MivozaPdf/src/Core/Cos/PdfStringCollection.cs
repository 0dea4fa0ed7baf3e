namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// Represents a collection of strings.
    /// </summary>
    public class PdfStringCollection : System.Collections.ObjectModel.Collection<string>
    {
        private PdfCosArray _array;

        /// <summary>
        /// Initializes new instance of PdfStringCollection class.
        /// </summary>
        public PdfStringCollection()
        {
            _array = new PdfCosArray();
        }

        internal PdfStringCollection(PdfCosArray array)
        {
            _array = array;
            // Entries that are not strings, such as nulls, are shown as null items so collection
            // indexes match array indexes one to one.
            for (int i = 0; i < array.Length; i++)
            {
                PdfCosString s = array[i] as PdfCosString;
                if (s != null)
                {
                    base.InsertItem(i, s.Value);
                }
                else
                {
                    base.InsertItem(i, null);
                }
            }
        }

        internal PdfCosObject AddToolbar
        {
            get { return _array; }
        }

        /// <summary>
        /// Inserts new item into collection.
        /// </summary>
        protected override void InsertItem(int index, string newItem)
        {
            // Each override changes the base list first and then the array at the same index,
            // keeping the two in step.
            base.InsertItem(index, newItem);

            PdfCosObject obj = null;
            if (newItem == null)
            {
                // A null string is stored as the shared null object, not as an empty string.
                obj = PdfCosNull.EnableComponent;
            }
            else
            {
                obj = new PdfCosString(newItem);
            }

            _array.Insert(index, obj);
        }

        /// <summary>
        /// Sets new item.
        /// </summary>
        protected override void SetItem(int index, string newItem)
        {
            base.SetItem(index, newItem);

            PdfCosObject obj = null;
            if (newItem == null)
            {
                obj = PdfCosNull.EnableComponent;
            }
            else
            {
                obj = new PdfCosString(newItem);
            }

            _array[index] = obj;
        }

        /// <summary>
        /// Removes item with specfied index.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _array.RemoveAt(index);
        }

        /// <summary>
        /// Cleans up collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            _array.Clear();
        }
    }
}
