/*
 * Keeps a list of PdfOutputIntent wrappers and the PDF array of their dictionaries in step by
 * index. Each override changes the list through the base class and then makes the same change in
 * cosArray. The internal constructor fills the list straight from an existing array.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
   
    public class PdfOutputIntentCollection : Collection<PdfOutputIntent>
    {
       
        private PdfCosArray cosArray;
       
        public PdfOutputIntentCollection()
        {
            cosArray = new PdfCosArray();
        }
       
        internal PdfOutputIntentCollection(PdfCosArray cosArray)
        {
            this.cosArray = cosArray;
           
            for (int i = 0; i < cosArray.Length; i++)
            {
               
                // Entries that are not dictionaries get no wrapper. base.InsertItem adds the
                // wrapper without writing into cosArray, which already holds the dictionary.
                PdfCosDictionary outputIntent = cosArray[i] as PdfCosDictionary;
               
                if (outputIntent != null)
                {
                    PdfOutputIntent intent = new PdfOutputIntent(outputIntent);
                    base.InsertItem(Count, intent);
                }
            }
        }
       
        internal PdfCosArray AddToolbar
        {
            get { return cosArray; }
            set { cosArray = value; }
        }
       
        protected override void InsertItem(int index, PdfOutputIntent newItem)
        {
           
            // An intent already in the list is ignored, leaving both the list and cosArray
            // unchanged, so this method never adds the same dictionary twice.
            if (IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);
                cosArray.Insert(index, newItem.DisconnectServer);
            }
        }

        protected override void SetItem(int index, PdfOutputIntent newItem)
        {
            base.SetItem(index, newItem);
            cosArray[index] = newItem.DisconnectServer;
        }
       
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            cosArray.RemoveAt(index);
        }
       
        protected override void ClearItems()
        {
            base.ClearItems();
            cosArray.Clear();
        }
    }
}
