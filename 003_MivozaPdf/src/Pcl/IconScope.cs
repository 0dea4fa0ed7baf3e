/*
 * Declares static internal fields holding character arrays, jagged character arrays and string
 * arrays; none has an initializer, so each stays null until assigned, and all are shared
 * process-wide.
 */
namespace Mivoza.Pdf.Pcl
{
    internal partial class IconScope
    {
        /// <summary>
        /// Each inner array of a jagged field is separate, so its length can differ and it may
        /// itself be null.
        /// </summary>
        internal static char[][] currentUserData;
        internal static char[] nameID;
        internal static char[] keywordsCount;
        internal static string[] timerCount;
        internal static char[] uriLength;
        internal static string[] dataList;
        internal static char[] cancelInstance;
        internal static char[] childLock;
        internal static char[][] parentCategory;
        internal static char[][] outputHeader;
        internal static char[][] containerLength;
        internal static char[][] previousHandler;
        internal static char[][] urlSet;
        internal static char[][] activeUri;
        internal static char[][] managerEnabled;
        internal static char[][] variableMap;
        internal static char[][] cancelCount;
        internal static char[][] rootWrapper;
    }
}
