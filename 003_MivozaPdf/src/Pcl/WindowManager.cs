/*
 * Decodes a variable-width LZW code stream whose parameters come from a PDF dictionary, writing
 * the expanded bytes to an output stream. QuoteIcon builds the code table and start state inside a
 * DatabaseInfo, FormatClient copies that start state into the working fields, and NavigateQueue
 * reads codes through a BitStreamReader and rebuilds each string from the table. The table and the
 * end-of-data flag live in the shared DatabaseInfo, so FormatClient must run before each decode;
 * the single-argument NavigateQueue does this itself.
 */
using System.Diagnostics.Contracts;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    internal class WindowManager
    {
        #region Constructors and destructor

        internal WindowManager(PdfCosDictionary currentUserData)
            : this(currentUserData, false)
        {
        }

        internal WindowManager(PdfCosDictionary currentUserData, bool nameID)
        {
            // Must be set before QuoteIcon, which copies this starting code width of 9 bits into
            // the saved state.
            keywordsCount = 9;
            QuoteIcon(currentUserData, nameID);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps an existing DatabaseInfo and rewrites it in place, so the table is reused across
        /// resets. EarlyChange defaults to 1 when no dictionary is given.
        /// </summary>
        internal void QuoteIcon(PdfCosDictionary currentUserData, bool nameID)
        {
            if (this.currentUserData == null)
            {
                this.currentUserData = new DatabaseInfo();
            }

            this.currentUserData.OpenStream = false;
            this.currentUserData.FormatClient = currentUserData != null ? currentUserData.RegisterMemory("/EarlyChange", 1) : 1;

            // Codes 0 to 255 stand for their own byte: first and last byte equal the code, length
            // 1, and no prefix.
            for (int i = 0; i < 256; i++)
            {
                this.currentUserData.BatchBuildView[i].AllocateDrive = (byte)i;
                this.currentUserData.BatchBuildView[i].CopyMenuItem = (byte)i;
                this.currentUserData.BatchBuildView[i].GenerateBitmap = 1;
                this.currentUserData.BatchBuildView[i].DetachAspect = CodeNoState;
            }

            for (int i = 256; i < this.currentUserData.BatchBuildView.Length; i++)
            {
                this.currentUserData.BatchBuildView[i].AllocateDrive = 0;
                this.currentUserData.BatchBuildView[i].CopyMenuItem = 0;
                this.currentUserData.BatchBuildView[i].GenerateBitmap = 0;
                this.currentUserData.BatchBuildView[i].DetachAspect = CodeNoState;
            }

            // The next free code starts at 258, one past the end-of-data code 257, and there is no
            // previous code yet.
            this.currentUserData.NavigateQueue = keywordsCount;
            this.currentUserData.SplitMenu = -1;
            this.currentUserData.ToggleSelection = CodeNewestEB + 1;
            this.currentUserData.IncreaseDeployment = CodeNoState;

            // Both branches leave a BitStreamReader in nameID; the flag only picks which type is
            // created.
            if (nameID)
            {
                this.nameID = new CommandLayout();
                return;
            }

            this.nameID = new BitStreamReader();
        }

        /// <summary>
        /// Clears the end-of-data flag so a later NavigateQueue call does not stop at once.
        /// </summary>
        internal void OpenStream()
        {
            DatabaseInfo dataInfo = this.currentUserData;
            dataInfo.OpenStream = false;
        }

        internal void FormatClient()
        {
            // Working fields: timerCount is the current code width, uriLength the current code,
            // dataList the previous code, cancelInstance the next free code, childLock the length
            // of the current string.
            timerCount = currentUserData.NavigateQueue;
            uriLength = currentUserData.SplitMenu;
            dataList = currentUserData.IncreaseDeployment;
            cancelInstance = currentUserData.ToggleSelection;
            childLock = 0;
        }

        internal PdfBlockStream NavigateQueue(Stream currentUserData)
        {
            FormatClient();
            PdfBlockStream ms = new PdfBlockStream();
            NavigateQueue(currentUserData, ms);
            // Rewound so the caller reads the decoded bytes from the start.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Stops without an error on a bad or out-of-range code and keeps whatever was written;
        /// only the end code or running out of input sets the end-of-data flag.
        /// </summary>
        internal void NavigateQueue(Stream currentUserData, Stream nameID)
        {
            this.nameID.CheckView(currentUserData);
            while (true)
            {
                if (this.currentUserData.OpenStream)
                {
                    return;
                }

                uriLength = this.nameID.ReadBits(timerCount);

                if (uriLength == -1)
                {
                    return;
                }

                if (currentUserData.Length == currentUserData.Position && this.nameID.NoMoreData)
                {
                    DatabaseInfo dataInfo = this.currentUserData;
                    dataInfo.OpenStream = true;
                    return;
                }

                if (uriLength == WindowManager.CodeNewestEB)
                {
                    DatabaseInfo dataInfo = this.currentUserData;
                    dataInfo.OpenStream = true;
                    return;
                }

                // Clear code: width returns to its start value and table growth restarts at 258;
                // entries above 257 are not wiped but get overwritten as new codes are added.
                if (uriLength == 256)
                {
                    timerCount = keywordsCount;
                    cancelInstance = WindowManager.CodeNewestEB + 1;
                    dataList = WindowManager.CodeNoState;
                }
                else
                {
                    // A code may be at most the next free code, and may equal it only when a
                    // previous code exists to build it from.
                    if (uriLength > cancelInstance
                        || uriLength >= this.currentUserData.BatchBuildView.Length
                        || (uriLength == cancelInstance && dataList == WindowManager.CodeNoState))
                    {
                        return;
                    }

                    if (dataList == WindowManager.CodeNoState)
                    {
                        dataList = uriLength;
                    }
                    else
                    {
                        if (cancelInstance >= this.currentUserData.BatchBuildView.Length)
                        {
                            return;
                        }

                        // The new entry is the previous string plus one byte: it takes the
                        // previous code as prefix, shares its first byte and is one byte longer.
                        this.currentUserData.BatchBuildView[cancelInstance].DetachAspect = dataList;
                        this.currentUserData.BatchBuildView[cancelInstance].CopyMenuItem = this.currentUserData.BatchBuildView[dataList].CopyMenuItem;

                        this.currentUserData.BatchBuildView[cancelInstance].GenerateBitmap = (ushort)(this.currentUserData.BatchBuildView[dataList].GenerateBitmap + 1);

                        if (uriLength < cancelInstance)
                        {
                            this.currentUserData.BatchBuildView[cancelInstance].AllocateDrive = this.currentUserData.BatchBuildView[uriLength].CopyMenuItem;
                        }
                        else if (uriLength == cancelInstance)
                        {
                            // The code being defined is the one just read, so its last byte is its
                            // own first byte, set two statements earlier; that order is required.
                            this.currentUserData.BatchBuildView[cancelInstance].AllocateDrive = this.currentUserData.BatchBuildView[cancelInstance].CopyMenuItem;
                        }

                        cancelInstance++;

                        // Width grows once the next code passes 2^width - EarlyChange - 1; with
                        // width 9 and EarlyChange 1 the limit is 510, so width becomes 10 when the
                        // next code reaches 511. Width never exceeds 12.
                        if (cancelInstance > (1 << timerCount) - this.currentUserData.FormatClient - 1)
                        {
                            timerCount++;
                            if (timerCount > 12)
                            {
                                timerCount = 12;
                            }
                        }

                        // Saved before the output step, which reuses uriLength as a cursor while
                        // walking the prefix chain.
                        dataList = uriLength;
                    }

                    if (uriLength > 255)
                    {
                        childLock = this.currentUserData.BatchBuildView[uriLength].GenerateBitmap;
                        // The string must fit in BuildDatabase, since it is assembled there before
                        // being written.
                        if (childLock <= 0 || childLock > this.currentUserData.BuildDatabase.Length)
                        {
                            return;
                        }

                        this.currentUserData.ResolveReference = 0;
                        this.currentUserData.DeployFile = childLock;

                        int toDecode = this.currentUserData.DeployFile;

                        // Walks from the code back through its prefixes, filling the buffer from
                        // the end because each entry supplies only its last byte.
                        do
                        {
                            this.currentUserData.BuildDatabase[--toDecode] = this.currentUserData.BatchBuildView[uriLength].AllocateDrive;
                            uriLength = this.currentUserData.BatchBuildView[uriLength].DetachAspect;
                            if (uriLength < 0)
                            {
                                break;
                            }
                        }
                        while ((toDecode > 0));
                    }
                    else
                    {
                        this.currentUserData.BuildDatabase[0] = (byte)uriLength;
                        this.currentUserData.ResolveReference = 0;
                        this.currentUserData.DeployFile = 1;
                    }

                    while (this.currentUserData.ResolveReference < this.currentUserData.DeployFile)
                    {
                        nameID.WriteByte(this.currentUserData.BuildDatabase[this.currentUserData.ResolveReference]);
                        this.currentUserData.ResolveReference++;
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this changes the start width and the saved state; the working width picks it up
        /// on the next FormatClient call or clear code.
        /// </summary>
        internal int ListAspect
        {
            get
            {
                return keywordsCount;
            }

            set
            {
                keywordsCount = value;
                currentUserData.NavigateQueue = keywordsCount;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Code 257 ends the data, and codes from 258 up are added while decoding; -1 marks no
        /// prefix or no previous code.
        /// </summary>
        private const int CodeNewestEB = 257;
        private const int CodeNoState = -1;

        private DatabaseInfo currentUserData;
        private BitStreamReader nameID;
        private int keywordsCount;
        private int timerCount;
        private int uriLength;
        private int dataList;
        private int cancelInstance;
        private int childLock;

        #endregion
    }
}
