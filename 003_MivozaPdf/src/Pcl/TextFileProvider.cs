/*
 * Wraps a PdfCosDictionary through the ConnectionTable base and adds two independent boolean
 * flags, ToggleSelection and BatchBuildView, which this class itself never reads or sets.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    internal class TextFileProvider: ConnectionTable
    {
        internal TextFileProvider(PdfCosDictionary _list)
            : base(_list)
        {
        }

        private bool dataList;
        internal bool ToggleSelection
        {
            get { return dataList; }
            set { dataList = value; }
        }

        private bool cancelInstance;
        internal bool BatchBuildView
        {
            get { return cancelInstance; }
            set { cancelInstance = value; }
        }
    }
}
