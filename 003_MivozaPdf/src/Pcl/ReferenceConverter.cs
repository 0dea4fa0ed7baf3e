/*
 * Plain data holder: five integers and three four-element arrays, one of bools and two of ints,
 * with no behaviour.
 */
namespace Mivoza.Pdf.Pcl
{
    internal class ReferenceConverter
    {
        internal int nameID;
        internal int uriLength;
        internal int dataList;
        internal int cancelInstance;
        internal int childLock;
        internal bool[] currentUserData = new bool[4];
        internal int[] keywordsCount = new int[4];
        internal int[] timerCount = new int[4];
    }
}
