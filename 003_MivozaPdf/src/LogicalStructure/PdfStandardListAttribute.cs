/*
 * Exposes the list attributes of a structure element as three typed properties over the inherited
 * CosDictionary. The constructor tags O as List. Each property then reads or writes its own key on
 * every access and supplies a default when the key is absent.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.LogicalStructure
{
    public class PdfStandardListAttribute : PdfStructureElementAttribute
    {
        public PdfStandardListAttribute()
        {
            this.CosDictionary[PdfNames.O] = PdfNames.List;
        }

        public PdfStandardListNumbering ListNumbering
        {
            get
            {
                // The setter writes "/" plus the enum member name, and the getter passes None as
                // the fallback to ListAspect.
                return Pcl.AspectContext.ListAspect<PdfStandardListNumbering>(this.CosDictionary.GetKeyValueAsString(PdfNames.ListNumbering, ""), PdfStandardListNumbering.None);
            }
            set
            {
                this.CosDictionary[PdfNames.ListNumbering] = new PdfCosName("/" + value.ToString());
            }
        }

        public bool IsContinuedList
        {
            get
            {
                return this.CosDictionary.GetKeyValueAsBool(PdfNames.ContinuedList, false);
            }
            set
            {
                this.CosDictionary[PdfNames.ContinuedList] = new PdfCosBoolean(value);
            }
        }

        public string ContinuedFrom
        {
            get
            {
                return this.CosDictionary.GetKeyValueAsString(PdfNames.ContinuedFrom, null);
            }
            set
            {
                // A null value assigns null to the entry instead of storing a string, and the
                // getter passes null as its default.
                this.CosDictionary[PdfNames.ContinuedFrom] = value != null ? new PdfCosString(value) : null;
            }
        }
    }
}
