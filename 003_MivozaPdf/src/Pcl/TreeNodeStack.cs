/*
 * Keeps a view-settings object, four integers and a list of byte arrays passed to the constructor,
 * and derives from the first integer its count of groups of eight, rounded up. The constructor
 * leaves every other field at zero or null.
 */
using System.Collections.Generic;

namespace Mivoza.Pdf.Pcl
{
    internal partial class TreeNodeStack
    {
        private const int currentUserData = 1;
        private const byte nameID = 0;
        private const byte keywordsCount = 1;
        private const byte timerCount = 2;
        private const byte uriLength = 3;
        private const byte dataList = 4;
        private const byte cancelInstance = 5;
        private const byte childLock = 6;
        private const byte parentCategory = 7;
        private const byte outputHeader = 8;
        private const byte containerLength = 9;
        private const byte previousHandler = 10;
        private const byte urlSet = 11;
        private const byte activeUri = 12;
        private int managerEnabled;
        private int variableMap;
        private int cancelCount;
        private List<byte[]> rootWrapper;
        private int dataAvailable;
        private int cancelLength;
        private byte[] activeLock;
        private AssemblyTree messageLength;
        private int rootCategory;
        private int lastKeywords;
        private int handlerToken;
        private int[] lineInstance;
        private int optionsCount;
        private int caption;
        private int uriToken;
        private int pathHeader;
        private int nodeInstance;
        private int previousSyncObject;
        private int firstTimer;
        private byte[] nextSession;
        private int variableCache;
        private ViewSettings queryMap;
        private int handlerCache;
        private int idSet;
        private byte[] nodeEnabled;

        /// <summary>
        /// The parameters reuse the names of the class constants, so inside this body each name
        /// refers to the argument, not the constant.
        /// </summary>
        internal TreeNodeStack(ViewSettings currentUserData, int nameID, int keywordsCount, int timerCount, List<byte[]> uriLength, int dataList)
        {
            queryMap = currentUserData;
            managerEnabled = nameID;
            variableMap = keywordsCount;
            cancelCount = timerCount;
            // Only the list reference is stored, so later changes to the caller's list are seen
            // through this field.
            rootWrapper = uriLength;
            dataAvailable = dataList;
            // This is ceiling division by 8: a value of 10 gives 17 / 8 = 2, 16 gives 2, and 0
            // gives 0.
            cancelLength = (nameID + 7) / 8;
        }
    }
}
