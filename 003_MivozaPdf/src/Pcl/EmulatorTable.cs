/*
 * Saves a stream whose data is produced at write time. The cancelCount delegate is called with the
 * source Stream and the write context while the output sits between "stream" and "endstream".
 * /Length points to a separate ConditionTree whose number is filled in afterwards from the
 * measured output size. After writing, the source is disposed when DeleteEmulator is true.
 */
using System.Globalization;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    [EditorBrowsable(EditorBrowsableState.Never)] 
    internal class EmulatorTable: PdfCosStream
    {
        protected Stream managerEnabled;
        private bool variableMap;

        internal EmulatorTable(Stream _managerEnabled, bool _variableMap)
        {

            managerEnabled = _managerEnabled;
            variableMap = _variableMap;

            PdfCosNumber length = new PdfCosNumber();
            // /Length is an indirect number, so it is written as a reference. Its value is set
            // only at the end of ChangeToolbox. To carry the real length, the ConditionTree must
            // be numbered before this stream and written after it in the same pass.
            ConditionTree expected = new ConditionTree(length);
            this[PdfNames.Length] = expected;
        }

        internal bool DeleteEmulator
        {
            get
            {
                return variableMap;
            }
            set
            {
                variableMap = value;
            }
        }

        /// <summary>
        /// Writes the stream data to the output.
        /// </summary>
        internal DiskToken cancelCount;
       
        /// <summary>
        /// Returns string that represents the PdfCosStream.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0} {1} obj\r\n{2}\r\nstream\r\n...\r\nendstream\r\nendobj",
                DisposeDatabase, PrintVector, base.ToString());
        }

        internal override void ChangeToolbox(DockingPaneHelper paneHelper, long objectNumber)
        {
            if (OrderDisk || !paneHelper.ReverseBytes)
            {
                if (paneHelper.FileVersion != saveContextID)
                {
                    saveContextID = paneHelper.FileVersion;
                    paneHelper.FileOffsets[DisposeDatabase] = paneHelper.InputStream.Position;
                    ControlSerializer.GenerateBitmap(paneHelper.InputStream, DisposeDatabase);
                    ControlSerializer.AddToolbar(paneHelper.InputStream, "0 obj\n");
                    DisposeBuilder(paneHelper, DisposeDatabase);
                    ControlSerializer.AddToolbar(paneHelper.InputStream, "\nstream\n");
                    // The length is the distance the output moved while the delegate ran: a start
                    // of 1000 and an end of 1450 give 450. With no delegate it is 0.
                    long startPosition = paneHelper.InputStream.Position;

                    if (cancelCount != null)
                    {
                        cancelCount(managerEnabled, paneHelper, DisposeDatabase);
                    }

                    long endPosition = paneHelper.InputStream.Position;

                    ControlSerializer.AddToolbar(paneHelper.InputStream, "\nendstream");
                    ControlSerializer.AddToolbar(paneHelper.InputStream, "\nendobj\n");

                    //Update stream length.
                    ConditionTree expected = this[PdfNames.Length] as ConditionTree;
                    PdfCosNumber expectedRef = expected.SaveQueue as PdfCosNumber;
                    expectedRef.Value = endPosition - startPosition;

                    //Dispose the source stream.
                    if(variableMap)
                    {
                        managerEnabled.Dispose();
                    }
                }
            }            
        }
    }
}
