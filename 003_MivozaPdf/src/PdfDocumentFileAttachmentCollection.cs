/*
 * Keeps a list of file attachments in step with a flat array of name/value pairs gathered from the
 * catalog's /Names /EmbeddedFiles tree, and with the catalog's /AF array when that array exists.
 * The constructor flattens the tree, including /Kids descendants, into the array and wraps each
 * pair. From then on, each insert, replace, remove and clear on the list is repeated on the array
 * at twice the item index. Names hands out that array, and Sort reorders the items through the
 * indexer so that the array follows.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Represents a file attachment collection.
    /// </summary>
    public class PdfDocumentFileAttachmentCollection : Collection<PdfDocumentFileAttachment>
    {
        PdfCosArray names;
        PdfCosArray associatedFiles;

        /// <summary>
        /// Pair k of the flat array becomes item k: the dictionary at 2k+1 is wrapped, and the
        /// string at 2k becomes its name.
        /// </summary>
        internal PdfDocumentFileAttachmentCollection(PdfCosDictionary catalog)
        {
            PdfCosDictionary nameDictionaryDict = catalog[PdfNames.Names] as PdfCosDictionary;
            if (nameDictionaryDict != null)
            {
                PdfCosDictionary embeddedFilesDict = nameDictionaryDict[PdfNames.EmbeddedFiles] as PdfCosDictionary;
                if (embeddedFilesDict != null)
                {
                    names = GetEmbeddedNames(embeddedFilesDict);
                }
            }

            if (names == null)
            {
                names = new PdfCosArray();
            }

            // /AF is kept in step only when the catalog already has it; this class never creates
            // it.
            associatedFiles = catalog["/AF"] as PdfCosArray;

            for (int i = 0; i < names.Length; i += 2)
            {
                PdfCosDictionary fileObject = names[i + 1] as PdfCosDictionary;

                PdfDocumentFileAttachment pdfDocumentFileAttachment = new PdfDocumentFileAttachment(fileObject);
                pdfDocumentFileAttachment.CheckView = names[i] as PdfCosString;

                // The base method is called so that the override, which would add the pair to
                // names a second time, is bypassed.
                base.InsertItem(i / 2, pdfDocumentFileAttachment);
            }
        }

        internal PdfCosArray Names
        {
            get
            {
                return names;
            }
        }

        PdfCosArray GetEmbeddedNames(PdfCosDictionary embeddedFilesDict)
        {
            PdfCosArray embeddedFiles = new PdfCosArray();

            PopulateEmbeddedNames(embeddedFiles, embeddedFilesDict);

            return embeddedFiles;
        }

        void PopulateEmbeddedNames(PdfCosArray embeddedFiles, PdfCosDictionary currentDict)
        {
            PopulateEmbeddedNames(embeddedFiles, currentDict, new List<PdfCosDictionary>());
        }

        /// <summary>
        /// Compares by reference, so only the very same dictionary object counts as a match.
        /// </summary>
        static bool ContainsNode(List<PdfCosDictionary> nodes, PdfCosDictionary node)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (object.ReferenceEquals(nodes[i], node))
                {
                    return true;
                }
            }
            return false;
        }

        void PopulateEmbeddedNames(PdfCosArray embeddedFiles, PdfCosDictionary currentDict, List<PdfCosDictionary> ancestors)
        {
            // Leaf pairs are appended in tree order; a pair whose value is not a dictionary is
            // dropped together with its key.
            PdfCosArray namesArray = currentDict[PdfNames.Names] as PdfCosArray;

            if (namesArray != null)
            {
                for (int i = 0; i < namesArray.Length; i += 2)
                {
                    PdfCosString stringObject = namesArray[i] as PdfCosString;
                    PdfCosDictionary fileObject = namesArray[i + 1] as PdfCosDictionary;

                    if (fileObject != null)
                    {
                        embeddedFiles.Add(stringObject);
                        embeddedFiles.Add(fileObject);
                    }
                }
            }

            PdfCosArray kidsArray = currentDict[PdfNames.Kids] as PdfCosArray;

            if (kidsArray != null)
            {
                // ancestors holds the dictionaries on the path from the root to this node. A kid
                // that is one of them would start a loop and is skipped, while a node reached
                // through two different parents is visited once per parent.
                ancestors.Add(currentDict);
                for (int i = 0; i < kidsArray.Length; i++)
                {
                    PdfCosDictionary tmpDict = kidsArray[i] as PdfCosDictionary;
                    if (!ContainsNode(ancestors, tmpDict))
                    {
                        PopulateEmbeddedNames(embeddedFiles, tmpDict, ancestors);
                    }
                }
                // Popping this node after its kids keeps the list limited to the current path.
                ancestors.RemoveAt(ancestors.Count - 1);
            }
        }

        protected override void InsertItem(int index, PdfDocumentFileAttachment newItem)
        {
            // An item already in the list is ignored, and names is left unchanged.
            if (base.IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);

                if (string.IsNullOrEmpty(newItem.CheckView.Value))
                {
                    // base.Count already includes the new item, so an attachment inserted into an
                    // empty list is named with the current tick count followed by 1.
                    newItem.CheckView.Value = DateTime.Now.Ticks.ToString() + base.Count.ToString();
                }

                // Item k owns entries 2k and 2k+1; inserting at index 3 shifts every entry from 6
                // onward up by two.
                names.Insert(index * 2, newItem.CheckView);
                names.Insert(index * 2 + 1, newItem.DisconnectServer.CosDictionary);
                if (associatedFiles != null && associatedFiles.IndexOf(newItem.DisconnectServer.CosDictionary) == -1)
                {
                    associatedFiles.Add(newItem.DisconnectServer.CosDictionary);
                }
            }
        }

        protected override void SetItem(int index, PdfDocumentFileAttachment newItem)
        {
            base.SetItem(index, newItem);

            // The pair is overwritten in place, so names keeps its length.
            names[index * 2] = newItem.CheckView;
            names[index * 2 + 1] = newItem.DisconnectServer.CosDictionary;
            if (associatedFiles != null && associatedFiles.IndexOf(newItem.DisconnectServer.CosDictionary) == -1)
            {
                associatedFiles.Add(newItem.DisconnectServer.CosDictionary);
            }
        }

        protected override void RemoveItem(int index)
        {
            PdfDocumentFileAttachment fileAttachment = base[index];
            
            base.RemoveItem(index);

            // The value at 2k+1 is removed first so the key is still at 2k; removing 2k first
            // would shift the value down, and the second call would then take the next item's key.
            names.RemoveAt(index * 2 + 1);
            names.RemoveAt(index * 2);
            if (associatedFiles != null && associatedFiles.IndexOf(fileAttachment.DisconnectServer.CosDictionary) != -1)
            {
                associatedFiles.Remove(fileAttachment.DisconnectServer.CosDictionary);
            }
        }

        protected override void ClearItems()
        {
            // The whole /AF array is emptied, including entries this collection did not add.
            names.Clear();
            if (associatedFiles != null)
            {
                associatedFiles.Clear();
            }
            base.ClearItems();
        }

        internal void Sort()
        {
            bool done = false;

            ReferenceService textEncoding = ReferenceService.BatchBuildView;

            for (int i = 0; i < base.Count; i++)
            {
                // Each name is passed through the encoding's QuoteIcon and then OpenStream, and
                // the result is written back into the item's own name string before any
                // comparison.
                base[i].CheckView.Value = textEncoding.OpenStream(textEncoding.QuoteIcon(base[i].CheckView.Value));
            }

            // Bubble sort with ordinal comparison; each swap assigns through the indexer, which
            // calls SetItem and so rewrites both pairs in names.
            while (!done)
            {
                done = true;

                for (int i = 0; i < (base.Count - 1); i++)
                {
                    if (string.CompareOrdinal(base[i].CheckView.Value, base[i + 1].CheckView.Value) > 0)
                    {
                        PdfDocumentFileAttachment temp = base[i];
                        base[i] = base[i + 1];
                        base[i + 1] = temp;

                        done = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the document file attachment based on its name.
        /// </summary>
        /// <param name="name">The document file attachment name.</param>
        /// <returns>The document file attachmen tif found, otherwise null.</returns>
        public PdfDocumentFileAttachment this[string name]
        {
            get
            {
                // Linear search on an exact, case-sensitive match; the first match wins, and null
                // means there is none.
                PdfDocumentFileAttachment tmp = null;

                for (int i = 0; i < base.Count; i++)
                {
                    if (base[i].CheckView.Value == name)
                    {
                        tmp = base[i];
                        break;
                    }
                }

                return tmp;
            }
        }
    }
}
