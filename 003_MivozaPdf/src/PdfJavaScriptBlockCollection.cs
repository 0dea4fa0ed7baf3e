/*
 * Keeps the list of document JavaScript blocks in step with a flat array of name/action pairs read
 * from the catalog's /Names /JavaScript tree. The constructor flattens the tree, following /Kids,
 * into that array and wraps each pair. From then on, each insert, replace, remove and clear on the
 * list is repeated on the array, with item k owning entries 2k and 2k+1. Names exposes the array,
 * and Sort reorders the items through the indexer so the array follows.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Pcl;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Represents the collection of document level JavaScript.
    /// </summary>
    public class PdfJavaScriptBlockCollection : Collection<PdfJavaScriptBlock>
    {
        PdfCosArray names;

        internal PdfJavaScriptBlockCollection(PdfCosDictionary catalog)
        {
            PdfCosDictionary nameDictionaryDict = catalog[PdfNames.Names] as PdfCosDictionary;
            if (nameDictionaryDict != null)
            {
                PdfCosDictionary javaScriptDict = nameDictionaryDict[PdfNames.JavaScript] as PdfCosDictionary;
                if (javaScriptDict != null)
                {
                    this.names = GetEmbeddedNames(javaScriptDict);
                }
            }

            if (this.names == null)
            {
                this.names = new PdfCosArray();
            }

            for (int i = 0; i < this.names.Length; i += 2)
            {
                // Each action dictionary is rebuilt into a block, and the key string object from
                // the array becomes that block's name, so renaming the block changes the key.
                PdfCosDictionary jsDict = this.names[i + 1] as PdfCosDictionary;
                PdfJavaScriptBlock jsBlock = new PdfJavaScriptBlock(jsDict);
                jsBlock.NameString = this.names[i] as PdfCosString;

                // Calling the base method skips the override, which would insert the pair into
                // names a second time.
                base.InsertItem(i / 2, jsBlock);
            }
        }

        internal PdfCosArray Names
        {
            get
            {
                return names;
            }
        }

        PdfCosArray GetEmbeddedNames(PdfCosDictionary namesDict)
        {
            PdfCosArray namesArray = new PdfCosArray();

            PopulateEmbeddedNames(namesArray, namesDict);

            return namesArray;
        }

        void PopulateEmbeddedNames(PdfCosArray namesArray, PdfCosDictionary currentDict)
        {
            PopulateEmbeddedNames(namesArray, currentDict, new List<PdfCosDictionary>());
        }

        /// <summary>
        /// Compares by reference, so only the same dictionary object matches.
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

        void PopulateEmbeddedNames(PdfCosArray namesArray, PdfCosDictionary currentDict, List<PdfCosDictionary> ancestors)
        {
            PdfCosArray nameValuePairsArray = currentDict[PdfNames.Names] as PdfCosArray;

            if (nameValuePairsArray != null)
            {
                // Integer division ignores a trailing unpaired element: a Names array of length 5
                // gives two pairs and skips element 4.
                int count = nameValuePairsArray.Length / 2;
                for (int i = 0; i < count; i++)
                {
                    PdfCosString nameString = nameValuePairsArray[2 * i] as PdfCosString;
                    PdfCosDictionary nameResourceDict = nameValuePairsArray[2 * i + 1] as PdfCosDictionary;

                    // A pair is kept only when the key is a string and the value is a dictionary;
                    // any other pair is dropped whole, so the flat array stays strictly paired.
                    if (nameString != null && nameResourceDict != null)
                    {
                        namesArray.Add(nameString);
                        namesArray.Add(nameResourceDict);
                    }
                }
            }

            PdfCosArray kidsArray = currentDict[PdfNames.Kids] as PdfCosArray;

            if (kidsArray != null)
            {
                // ancestors is the current path from the root. A kid already on it would recurse
                // forever and is skipped, and this node is popped after its kids so sibling
                // branches are not affected.
                ancestors.Add(currentDict);
                for (int i = 0; i < kidsArray.Length; i++)
                {
                    PdfCosDictionary subNamesDict = kidsArray[i] as PdfCosDictionary;
                    if (!ContainsNode(ancestors, subNamesDict))
                    {
                        PopulateEmbeddedNames(namesArray, subNamesDict, ancestors);
                    }
                }
                ancestors.RemoveAt(ancestors.Count - 1);
            }
        }

        protected override void InsertItem(int index, PdfJavaScriptBlock newItem)
        {
            // A block already in the list is ignored.
            if (base.IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);

                // A generated name is given to the block and written to the list.
                if (string.IsNullOrEmpty(newItem.Name))
                {
                    // base.Count already counts the new block, so the first block added to an
                    // empty list is named with the tick count followed by 1; the block's name
                    // object is replaced, not changed.
                    newItem.NameString = new PdfCosString(DateTime.Now.Ticks.ToString() + base.Count.ToString());
                    names.Insert(index * 2, newItem.NameString);
                }
                else
                {
                    names.Insert(index * 2, newItem.NameString);
                }

                // Inserting at index k pushes later pairs two places along, which keeps item k at
                // entries 2k and 2k+1.
                names.Insert(index * 2 + 1, newItem.CosDictionary);
            }
        }

        protected override void SetItem(int index, PdfJavaScriptBlock newItem)
        {
            base.SetItem(index, newItem);

            // Sort swaps items through this method, so each swap also rewrites the pair in names.
            names[index * 2] = newItem.NameString;
            names[index * 2 + 1] = newItem.CosDictionary;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            // The value is removed before the key so that both calls hit the right entries; the
            // other order would remove the next block's name.
            names.RemoveAt(index * 2 + 1);
            names.RemoveAt(index * 2);
        }

        protected override void ClearItems()
        {
            names.Clear();
            base.ClearItems();
        }

        internal void Sort()
        {
            bool done = false;

            while (!done)
            {
                done = true;

                for (int i = 0; i < (base.Count - 1); i++)
                {
                    // Bubble sort by name using string.CompareTo, which compares
                    // culture-sensitively, unlike the ordinal comparison used for attachments.
                    if (base[i].Name.CompareTo(base[i + 1].Name) > 0)
                    {
                        PdfJavaScriptBlock temp = base[i];
                        base[i] = base[i + 1];
                        base[i + 1] = temp;

                        done = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a JavaScript block.
        /// </summary>
        /// <param name="javaScript">The JavaScript to add.</param>
        public void Add(string javaScript)
        {
            // The block goes through base.Add and therefore InsertItem, which gives it a generated
            // name and adds its pair to names.
            PdfJavaScriptBlock jsBlock = new PdfJavaScriptBlock();
            jsBlock.SourceCode = javaScript;
            base.Add(jsBlock);
        }

        /// <summary>
        /// Gets the JavaScript block based on its name.
        /// </summary>
        /// <param name="name">The JavaScript block name.</param>
        /// <returns>The JavaScript block if found, otherwise null.</returns>
        public PdfJavaScriptBlock this[string name]
        {
            get
            {
                PdfJavaScriptBlock tmp = null;

                // Linear search; the first exact match wins, and null means there is none.
                for (int i = 0; i < base.Count; i++)
                {
                    if (base[i].Name == name)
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
