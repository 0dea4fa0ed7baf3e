/*
 * Plain holder of five internal integer fields, with no methods or logic.
 */
namespace Mivoza.Pdf.Pcl
{
    internal class ContextEditor
    {
        internal int currentUserData;
        internal int nameID;
        internal int keywordsCount;
        internal int timerCount;
        internal int uriLength;
    }
}
