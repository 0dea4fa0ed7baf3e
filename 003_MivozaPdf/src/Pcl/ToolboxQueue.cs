/*
 * Streams data through one ResourceDictionary that writes into the stream given to the
 * constructor, in the WindowSet mode SymbolInvoker's CopyMenuItem uses. CheckView can be called
 * repeatedly to feed input in 16 KB chunks, and DetachAspect then finishes the writer and rewinds
 * the output.
 */
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    internal class ToolboxQueue
    {
        private Stream currentUserData;
        private ResourceDictionary nameID;
        /// <summary>
        /// One buffer reused by every CheckView call.
        /// </summary>
        private byte[] keywordsCount = new byte[16384];

        internal ToolboxQueue(Stream currentUserData)
        {
            this.currentUserData = currentUserData;
            this.nameID = new ResourceDictionary(currentUserData, WindowSet.currentUserData, MemoryType.parentCategory);
        }

        internal void CheckView(Stream currentUserData)
        {
            int count = currentUserData.Read(keywordsCount, 0, keywordsCount.Length);
            while (count > 0)
            {
                nameID.NavigateQueue(keywordsCount, 0, count);
                count = currentUserData.Read(keywordsCount, 0, keywordsCount.Length);
            }
        }

        internal void DetachAspect()
        {
            nameID.SplitMenu();
            nameID.IncreaseDeployment();
            // Rewinds the written output so it can be read from its start.
            currentUserData.Position = 0;
        }
    }
}
