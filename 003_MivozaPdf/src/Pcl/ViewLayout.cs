/*
 * Holds three 17-element arrays, one int and two short, and one 256-element int array, with no
 * logic.
 */
namespace Mivoza.Pdf.Pcl
{
    internal class ViewLayout
    {
        #region ViewLayout

        internal int[] currentUserData = new int[17];
        internal short[] nameID = new short[17];
        internal short[] keywordsCount = new short[17];
        internal int[] timerCount = new int[256];

        #endregion
    }
}
