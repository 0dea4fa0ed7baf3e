/*
 * Saves a dictionary as a numbered PDF object in two passes. AssignObjectNumber hands out an
 * object number from a running counter. Write then records the object's file offset and writes it
 * as "N 0 obj ... endobj". In both passes, paneHelper.FileVersion is compared with a stored ID, so
 * an object reached several times in one pass is numbered and written once. When ReverseBytes is
 * set, an object that has an UpdateSymbol keeps that number, and only changed objects are written.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// PDF dictionary and dictionary with stream container,
    /// used for keeping track of object numbers of added dictionaries.
    /// </summary>
    public class PdfCosDictionaryContainer: PdfCosDictionary, MemoryDesigner
    {
        /// <summary>
        /// Object number assigned in the numbering pass. ChangeToolbox writes under it, and
        /// DisposeDatabase and Number read it.
        /// </summary>
        private long keywordsCount;

        /// <summary>
        /// Initializes a new instance of PdfCosDictionaryContainer class.
        /// </summary>
        public PdfCosDictionaryContainer()
        {
            updateSymbol = 0;
            // Type Cos makes a parent dictionary's OrderDisk skip this object.
            type = PdfCosObjectType.Cos;
        }

        internal PdfCosDictionaryContainer(Dictionary<PdfCosName, PdfCosObject> itemsDictionary)
            : base(itemsDictionary)
        {
            updateSymbol = 0;
            type = PdfCosObjectType.Cos;
        }

        internal PdfCosDictionaryContainer(params PdfCosObject[] dictionaryItems)
            : base(dictionaryItems)
        {
            updateSymbol = 0;
            type = PdfCosObjectType.Cos;
        }

        /// <summary>
        /// Initializes a new instance of PdfCosDictionaryContainer class
        /// as a copy of passed dictionary.
        /// </summary>
        public PdfCosDictionaryContainer(PdfCosDictionary dictionary)
        {
            updateSymbol = 0;
            type = PdfCosObjectType.Cos;

            // Copies entries one by one through the string indexer; the value objects are shared
            // with the source, not cloned. The copy then clears the change flag that these
            // assignments set.
            string[] keys = dictionary.Keys;
            foreach(string key in keys)
            {
                this[key] = dictionary[key];
            }

            OrderDisk = false;
        }

        #region MemoryDesigner implementation
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long Number
        {
            get { return DisposeDatabase; }
            // Assignments through Number are ignored; only ReplaceActivity sets the number.
            set { }
        }
        #endregion
        internal long DisposeDatabase
        {
            get { return keywordsCount; }
            set { keywordsCount = value; }
        }

        private long timerCount;
        internal long PrintVector
        {
            get { return timerCount; }
            set { timerCount = value; }
        }

        private long updateSymbol;
        internal long UpdateSymbol
        {
            get { return updateSymbol; }
            set { updateSymbol = value; }
        }

        private long outputHeader;
        /// <summary>
        /// Gets the original object number if the dictionary has been loaded 
        /// from a document as a part of the structure tree in a PDF document.
        /// </summary>
        public long OriginalObjectNumber
        {
            get { return outputHeader; }
            internal set { outputHeader = value; }
        }

        #region Object cloning

        internal override void RebuildContext()
        {
            // Empties the map, which also empties any other object built on the same map through
            // AllocateNetwork, ProcessActivator or the map constructor.
            ReduceNode.Clear();
        }

        #endregion

        protected int setObjectNumberContextID;

        /// <summary>
        /// Example with objectNumber 7: without ReverseBytes, or with UpdateSymbol 0, the object
        /// takes 7 and returns 8 for the next object. With ReverseBytes and UpdateSymbol 12, it
        /// takes 12 and returns 7 unchanged. A second call in the same FileVersion changes nothing
        /// and returns its input.
        /// </summary>
        internal virtual long ReplaceActivity(DockingPaneHelper paneHelper, long objectNumber)
        {
            if (paneHelper.FileVersion != setObjectNumberContextID)
            {
                setObjectNumberContextID = paneHelper.FileVersion;
                if (!paneHelper.ReverseBytes)
                {
                    keywordsCount = objectNumber;
                    objectNumber = keywordsCount + 1;
                }
                else if (updateSymbol == 0)
                {
                    keywordsCount = objectNumber;
                    objectNumber = keywordsCount + 1;
                }
                else
                {
                    keywordsCount = updateSymbol;
                }
            }

            return objectNumber;
        }

        #region MemoryDesigner implementation
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long AssignObjectNumber(object saveContext, long objectNumber)
        {
            // A context that is not a DockingPaneHelper becomes null before it reaches
            // ReplaceActivity.
            return ReplaceActivity(saveContext as DockingPaneHelper, objectNumber);
        }
        #endregion

        protected int saveContextID;

        internal override void ChangeToolbox(DockingPaneHelper paneHelper, long objectNumber)
        {
            // In ReverseBytes mode the object is skipped unless it or something nested reports a
            // change. The offset is stored under the object number before any bytes are written.
            // The objectNumber argument is not used; the stored number is.
            if (OrderDisk || !paneHelper.ReverseBytes)
            {
                if (paneHelper.FileVersion != saveContextID)
                {
                    saveContextID = paneHelper.FileVersion;
                    paneHelper.FileOffsets[keywordsCount] = paneHelper.InputStream.Position;

                    ControlSerializer.GenerateBitmap(paneHelper.InputStream, keywordsCount);
                    ControlSerializer.AddToolbar(paneHelper.InputStream, "0 obj\n");
                    base.ChangeToolbox(paneHelper, keywordsCount);
                    ControlSerializer.AddToolbar(paneHelper.InputStream, "\nendobj\r\n");
                }
            }            
        }

        #region MemoryDesigner implementation
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Write(object saveContext, long objectNumber)
        {
            ChangeToolbox(saveContext as DockingPaneHelper, objectNumber);
        }
        #endregion
    }
}
