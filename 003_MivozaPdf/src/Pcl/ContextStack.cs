/*
 * Represents a PDF indirect reference as two numbers, formatted as 'N G R' by UpdateCondition and
 * written the same way by ChangeToolbox; two references match when both numbers agree.
 */
using System.Globalization;

using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    internal class ContextStack : PdfCosObject
    {
        private long keywordsCount;
        private int timerCount;

        public ContextStack()
        {
            this.type = PdfCosObjectType.IndirectReference;
        }

        /// <summary>
        /// Takes ints but stores the first one as a long, the type that DisposeDatabase exposes.
        /// </summary>
        public ContextStack(int currentUserData, int nameID)
            : this()
        {
            this.keywordsCount = currentUserData;
            this.timerCount = nameID;
        }

        public long DisposeDatabase
        {
            get
            {
                return keywordsCount;
            }
            set
            {
                keywordsCount = value;
            }
        }

        public int PrintVector
        {
            get
            {
                return timerCount;
            }
            set
            {
                timerCount = value;
            }
        }

        public virtual string UpdateCondition()
        {
            // Invariant culture keeps the digits plain, e.g. 12 and 0 give '12 0 R'.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} R", keywordsCount, timerCount);
        }

        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            // Both numbers go to GenerateBitmap as one array, before the closing R.
            Mivoza.Pdf.Pcl.ControlSerializer.GenerateBitmap(currentUserData.InputStream, new long[2] { this.keywordsCount, this.timerCount });
            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, "R");
        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            ContextStack a = objectToMatch as ContextStack;

            if (a == null) return false;

            return (a.DisposeDatabase == this.DisposeDatabase &&
                        a.PrintVector == this.PrintVector);
        }
    }
}
