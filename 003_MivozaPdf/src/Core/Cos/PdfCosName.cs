/*
 * Holds a PDF name whose text must be non-empty and start with '/', with Equals and GetHashCode
 * based on that text so names can serve as keys.
 */
using System;

using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosName : PdfCosObject
    {
        private string dataAvailable;

        public PdfCosName()
        {
            this.type = PdfCosObjectType.Name;
        }

        public PdfCosName(string value)
            : this()
        {
            this.Value = value;
        }

        public string Value
        {
            get
            {
                return dataAvailable;
            }
            set
            {
                // Checked on every assignment, including from the constructor, so e.g. 'Type'
                // without the slash throws ArgumentException; the parameterless constructor skips
                // the setter and leaves the text null.
                if (value == null || value.Length == 0)
                {
                    throw new ArgumentNullException("Value cannot be null or empty.");
                }

                if (!value.StartsWith("/"))
                {
                    throw new ArgumentException("PDF names must start with /.");
                }

                dataAvailable = value;
            }
        }

        public override string ToString()
        {
            return dataAvailable;
        }

        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            // ToString returns the stored text unchanged, whereas serialization writes the result
            // of AspectContext.DetachAspect applied to it.
            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, AspectContext.DetachAspect(dataAvailable, true));
        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosName a = objectToMatch as PdfCosName;
            if (a == null)
            {
                return false;
            }

            return a.Value == this.Value;
        }

        internal override PdfCosObject AllocateDeployment()
        {
            return new PdfCosName(this.dataAvailable);
        }


        public override bool Equals(object obj)
        {
            PdfCosName a = obj as PdfCosName;
            if (a == null) return false;

            // CompareTo is culture-sensitive, while IsLogicalMatch uses ordinal ==; GetHashCode
            // uses the string's own hash.
            return this.dataAvailable.CompareTo(a.Value) == 0;
        }

        public override int GetHashCode()
        {
            return this.dataAvailable.GetHashCode();
        }


    }
}
