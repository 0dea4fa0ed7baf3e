/*
 * Wraps another PdfCosObject so that it is saved as its own numbered object. Because the wrapper
 * implements MemoryDesigner, a dictionary that holds it writes a "N 0 R" reference instead of the
 * value. Numbering always takes a fresh number from the counter. Writing happens once per
 * FileVersion, whatever the ReverseBytes setting or change flags.
 */
using System.ComponentModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class ConditionTree : PdfCosObject, MemoryDesigner
    {
        private PdfCosObject keyword;
        internal ConditionTree(PdfCosObject _keyword)
        {
            type = PdfCosObjectType.CosContainer;
            keyword = _keyword;
        }        

        internal PdfCosObject SaveQueue
        {
            get { return keyword; }
        }

        #region MemoryDesigner implementation
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long Number
        {
            get { return DisposeDatabase; }
            set { }
        }
        #endregion
        private long keywordsCount;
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

        protected int uriLength;
        /// <summary>
        /// Example: called with 20 in a new FileVersion, it takes 20 and returns 21. A second call
        /// in the same FileVersion returns its input unchanged.
        /// </summary>
        internal long ReplaceActivity(DockingPaneHelper paneHelper, long objectNumber)
        {
            if (paneHelper.FileVersion != uriLength)
            {
                uriLength = paneHelper.FileVersion;

                keywordsCount = objectNumber;
                objectNumber = keywordsCount + 1;
            }

            return objectNumber;
        }
        #region MemoryDesigner implementation
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long AssignObjectNumber(object saveContext, long objectNumber)
        {
            return ReplaceActivity(saveContext as DockingPaneHelper, objectNumber);
        }
        #endregion

        protected int dataList;
        internal override void ChangeToolbox(DockingPaneHelper paneHelper, long objectNumber)
        {
            if (paneHelper.FileVersion != dataList)
            {
                dataList = paneHelper.FileVersion;
                paneHelper.FileOffsets[keywordsCount] = paneHelper.InputStream.Position;
                ControlSerializer.GenerateBitmap(paneHelper.InputStream, keywordsCount);
                ControlSerializer.AddToolbar(paneHelper.InputStream, "0 obj\n");
                // The wrapped object writes itself between the header and "endobj" through its own
                // ChangeToolbox and receives this object's number.
                SaveQueue.ChangeToolbox(paneHelper, keywordsCount);
                ControlSerializer.AddToolbar(paneHelper.InputStream, "\nendobj\n");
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
