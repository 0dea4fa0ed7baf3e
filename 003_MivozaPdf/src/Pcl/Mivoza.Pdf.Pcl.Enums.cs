/*
 * Declares internal value sets: plain enums, two [Flags] enums, a struct of integer constants, a
 * class of static string-to-int tables and an interface. None of them has a method body, so
 * nothing here runs on its own. Several enums reuse the same member names with different numbers,
 * so a name means nothing outside its own type.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace Mivoza.Pdf.Pcl {
    /// <summary>
    /// Values run from 254 to 342 with gaps (260, 261, 267 and 268 among them), then from 512 to
    /// 532, then a lone 33432. Casting any other int still compiles and yields a value that matches
    /// no member.
    /// </summary>
    internal enum ReferenceToken {
        currentUserData = 254,
        nameID = 255,
        keywordsCount = 256,
        timerCount = 257,
        uriLength = 258,
        dataList = 259,
        cancelInstance = 262,
        childLock = 263,
        parentCategory = 264,
        outputHeader = 265,
        containerLength = 266,
        previousHandler = 269,
        urlSet = 270,
        activeUri = 271,
        managerEnabled = 272,
        variableMap = 273,
        cancelCount = 274,
        rootWrapper = 277,
        dataAvailable = 278,
        cancelLength = 279,
        activeLock = 280,
        messageLength = 281,
        rootCategory = 282,
        lastKeywords = 283,
        handlerToken = 284,
        lineInstance = 285,
        optionsCount = 286,
        caption = 287,
        uriToken = 288,
        pathHeader = 289,
        nodeInstance = 290,
        previousSyncObject = 291,
        firstTimer = 292,
        nextSession = 293,
        variableCache = 296,
        queryMap = 297,
        handlerCache = 301,
        idSet = 305,
        nodeEnabled = 306,
        parentUri = 315,
        windowSet = 316,
        dataCount = 317,
        namesEnabled = 318,
        reasonCollection = 319,
        variablePosition = 320,
        wrapperHandle = 321,
        lineHandle = 322,
        queryToken = 323,
        fontEnabled = 324,
        keywordsList = 325,
        nameAvailable = 332,
        versionID = 333,
        namesList = 334,
        reason = 336,
        optionsDisposed = 337,
        colorHandle = 338,
        uriInstance = 339,
        addressSet = 340,
        categoryEnabled = 341,
        timerMap = 342,
        parentGenerator = 512,
        nextAddress = 513,
        firstWrapper = 514,
        valuesMap = 515,
        optionsCollection = 517,
        rootColor = 518,
        reasonHandle = 519,
        addressHeader = 520,
        parentHandler = 521,
        keywordsInstance = 529,
        handlerMap = 530,
        parentUserData = 531,
        childWrapper = 532,
        queryCount = 33432
    }

    /// <summary>
    /// Numbered 0 to 31 without gaps, using the first 32 names of ReferenceToken in the same order.
    /// Casting by number between the two types does not map name to name: nameID is 1 here but 255
    /// there.
    /// </summary>
    internal enum RegistrySettings {
        currentUserData = 0,
        nameID = 1,
        keywordsCount = 2,
        timerCount = 3,
        uriLength = 4,
        dataList = 5,
        cancelInstance = 6,
        childLock = 7,
        parentCategory = 8,
        outputHeader = 9,
        containerLength = 10,
        previousHandler = 11,
        urlSet = 12,
        activeUri = 13,
        managerEnabled = 14,
        variableMap = 15,
        cancelCount = 16,
        rootWrapper = 17,
        dataAvailable = 18,
        cancelLength = 19,
        activeLock = 20,
        messageLength = 21,
        rootCategory = 22,
        lastKeywords = 23,
        handlerToken = 24,
        lineInstance = 25,
        optionsCount = 26,
        caption = 27,
        uriToken = 28,
        pathHeader = 29,
        nodeInstance = 30,
        previousSyncObject = 31
    }

    /// <summary>
    /// Four consecutive values from 0; currentUserData is the default value that an unassigned
    /// field of this type holds.
    /// </summary>
    internal enum RegistryTree {
        currentUserData = 0,
        nameID = 1,
        keywordsCount = 2,
        timerCount = 3
    }

    /// <summary>
    /// No member is 0, so default(SelectionDictionary) has no name and ToString prints "0".
    /// cancelInstance and activeUri are both 33554432, so a value with that bit matches both names
    /// and HasFlag cannot tell them apart. Members are not in bit order: childLock (4096) and
    /// parentCategory (8192) come after 16384 to 65536.
    /// </summary>
    [Flags()]
    internal enum SelectionDictionary {
        currentUserData = 1,
        nameID = 2,
        keywordsCount = 4,
        timerCount = 16384,
        uriLength = 32768,
        dataList = 65536,
        cancelInstance = 33554432,
        childLock = 4096,
        parentCategory = 8192,
        outputHeader = 1048576,
        containerLength = 4194304,
        previousHandler = 8388608,
        urlSet = 16777216,
        activeUri = 33554432,
        managerEnabled = 131072,
        variableMap = 262144,
        cancelCount = 524288,
        rootWrapper = 2097152,
        dataAvailable = 67108864
    }

    /// <summary>
    /// currentUserData is 0 and therefore the default value of this type.
    /// </summary>
    internal enum StubFactory {
        currentUserData = 0,
        nameID = 1
    }

    internal enum StubList {
        currentUserData = 0,
        nameID = 1,
        keywordsCount = 2
    }

    /// <summary>
    /// currentUserData is 0, the empty set, so HasFlag(currentUserData) is true for every value.
    /// childLock is 63, the OR of the six single bits 1 to 32, so x &amp; childLock keeps only
    /// those bits.
    /// </summary>
    [Flags()]
    internal enum TextFileCollection {
        currentUserData = 0,
        nameID = 1,
        keywordsCount = 2,
        timerCount = 4,
        uriLength = 8,
        dataList = 16,
        cancelInstance = 32,
        childLock = 63
    }

    /// <summary>
    /// The fields have no initializers and the class has no static constructor, so each dictionary
    /// is null until some code assigns it, and a lookup before then throws. Being static, each
    /// table is shared by all callers.
    /// </summary>
    internal class ToolboxAttribute {
        internal static Dictionary<string, int> dataList;
        internal static Dictionary<string, int> handlerAvailable;
        internal static Dictionary<string, int> childOptions;
        internal static Dictionary<string, int> addressSetAndkeywordsCount;
        internal static Dictionary<string, int> valuesMapAndkeywordsCount;
        internal static Dictionary<string, int> optionsCollectionAndkeywordsCount;
        internal static Dictionary<string, int> rootColorAndkeywordsCount;
        internal static Dictionary<string, int> propStoreMapAndkeywordsCount;
        internal static Dictionary<string, int> versionCollectionAndkeywordsCount;
        internal static Dictionary<string, int> urlHandleAndkeywordsCount;
    }

    /// <summary>
    /// Members are compile-time constants read through the type name and need no instance.
    /// containerLength, previousHandler and rootWrapper equal UInt16.MaxValue, 65535, which is
    /// above short's maximum of 32767, so they could not be declared short. Arithmetic that mixes
    /// short and int constants is done in int.
    /// </summary>
    internal struct VectorTable {
        internal const short currentUserData = -173;
        internal const short nameID = -174;
        internal const short keywordsCount = -156;
        internal const short timerCount = -157;
        internal const short uriLength = -39;
        internal const short dataList = -110;
        internal const short cancelInstance = 2;
        internal const int childLock = 2;
        internal const int parentCategory = 1;
        internal const int outputHeader = 38;
        internal const int containerLength = UInt16.MaxValue;
        internal const int previousHandler = UInt16.MaxValue;
        internal const short urlSet = -169;
        internal const short activeUri = -168;
        internal const short managerEnabled = -161;
        internal const short variableMap = -160;
        internal const short cancelCount = -159;
        internal const int rootWrapper = UInt16.MaxValue;
        internal const short dataAvailable = -163;
        internal const short cancelLength = -164;
        internal const short activeLock = 1;
        internal const short messageLength = -162;
        internal const int rootCategory = 0;
        internal const int lastKeywords = 1;
        internal const int handlerToken = 2;
        internal const int lineInstance = 8;
        internal const int optionsCount = 1;
        internal const int caption = 4;
        internal const int uriToken = 2;
        internal const int pathHeader = 16;
        internal const short nodeInstance = -175;
        internal const short previousSyncObject = -177;
        internal const short firstTimer = -109;
        internal const short nextSession = -111;
        internal const short variableCache = 6;
        internal const short queryMap = -112;
        internal const int handlerCache = 31;
        internal const int idSet = 3;
        internal const int nodeEnabled = 7;
        internal const int parentUri = 5;
        internal const int windowSet = 0;
        internal const int dataCount = 1;
        internal const int namesEnabled = 2;
        internal const int reasonCollection = 0;
        internal const int variablePosition = 7;
        internal const short wrapperHandle = -171;
    }

    /// <summary>
    /// Six consecutive values from 0, the same layout as XmlFileEventArgs, but the two are distinct
    /// types and need an explicit cast between them.
    /// </summary>
    internal enum ViewDictionary {
        currentUserData = 0,
        nameID = 1,
        keywordsCount = 2,
        timerCount = 3,
        uriLength = 4,
        dataList = 5
    }

    /// <summary>
    /// Starts at 1, so default(ViewSettings) is 0 and matches no member. The last two members jump
    /// to 32946 and 32773, out of numeric order.
    /// </summary>
    internal enum ViewSettings {
        currentUserData = 1,
        nameID = 2,
        keywordsCount = 3,
        timerCount = 4,
        uriLength = 5,
        dataList = 6,
        cancelInstance = 7,
        childLock = 8,
        parentCategory = 32946,
        outputHeader = 32773
    }

    internal enum WindowSet {
        currentUserData = 0,
        nameID = 1
    }

    /// <summary>
    /// Implementers must also satisfy OptionsDictionary. ShowAddin and AddStore share one
    /// signature: three ints, an EditorContext and a StreamFactory in, and a StreamFactory out. A
    /// ReduceDisk result fits their fourth argument, and their result fits the fifth argument of
    /// another call.
    /// </summary>
    internal interface XmlFileDesigner : OptionsDictionary {
        int RegisterVector { get; }
        int ConnectEmulator { get; }
        EditorContext ReduceDisk(int currentUserData, int nameID);
        StreamFactory ShowAddin(int currentUserData, int nameID, int keywordsCount, EditorContext timerCount, StreamFactory uriLength);
        StreamFactory AddStore(int currentUserData, int nameID, int keywordsCount, EditorContext timerCount, StreamFactory uriLength);
    }

    internal enum XmlFileEventArgs {
        currentUserData = 0,
        nameID = 1,
        keywordsCount = 2,
        timerCount = 3,
        uriLength = 4,
        dataList = 5
    }
}
