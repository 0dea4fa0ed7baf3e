using Mivoza.Pdf.Core.Cos;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents the collection of destinations.
    /// </summary>
    public class PdfNamedDestinationCollection : Collection<PdfNamedDestination>
    {
        #region Private members

        /// <summary>
        /// The destinations indexed by name.
        /// </summary>
        private Dictionary<string, PdfNamedDestination> rdic;

        /// <summary>
        /// The current destinations.
        /// </summary>
        private PdfCosArray currentDestinations;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfNamedDestinationCollection" /> class.
        /// </summary>
        /// <param name="catalog">The catalog.</param>
        /// <param name="useNameDictionary">if set to <c>true</c> uses the names dictionary.</param>
        internal PdfNamedDestinationCollection(PdfCosDictionary catalog, bool useNameDictionary)
        {
            // The catalog's Dests dictionary takes priority over the Names tree; keys become
            // strings so both sources share one flat [name, value, name, value, ...] layout.
            PdfCosDictionary temp = catalog[PdfNames.Dests] as PdfCosDictionary;
            if (temp != null)
            {
                this.currentDestinations = new PdfCosArray();
                foreach (KeyValuePair<PdfCosName, PdfCosObject> entry in temp.ReduceNode)
                {
                    this.currentDestinations.Add(new PdfCosString(entry.Key.Value));
                    this.currentDestinations.Add(entry.Value);
                }
            }
            else
            {
                PdfCosDictionary namesDictionary = catalog[PdfNames.Names] as PdfCosDictionary;
                if (namesDictionary != null)
                {
                    temp = namesDictionary[PdfNames.Dests] as PdfCosDictionary;
                    if (temp != null)
                    {
                        this.currentDestinations = Read(temp);
                    }
                }
            }

            // Always non-null afterwards, so insert and remove can update it without checks.
            if (this.currentDestinations == null)
            {
                this.currentDestinations = new PdfCosArray();
            }

            int index = 0;

            // Entries whose value is neither dictionary nor array are skipped but stay in the
            // array, which then no longer pairs up two slots per collection item.
            for (int ii = 0; ii < this.currentDestinations.Length; ii += 2)
            {
                PdfCosDictionary add = this.currentDestinations[ii + 1] as PdfCosDictionary;
                if (add == null)
                {
                    PdfCosArray sourceArray = this.currentDestinations[ii + 1] as PdfCosArray;
                    if (sourceArray != null)
                    {
                        // A bare array destination is wrapped in a dictionary with a D entry so
                        // every item is built from the same form.
                        add = new PdfCosDictionary();
                        add[PdfNames.D] = sourceArray;
                    }
                }

                if(add != null)
                {
                    PdfNamedDestination aquaAnimation = new PdfNamedDestination(add);
                    aquaAnimation.CopyMenuItem = this.currentDestinations[ii] as PdfCosString;
                    // Calls the base directly to avoid the override, which would insert the pair
                    // into currentDestinations a second time.
                    base.InsertItem(index, aquaAnimation);
                    index++;
                }
            }

            if (useNameDictionary)
            {
                rdic = new Dictionary<string, PdfNamedDestination>();
                for (int ii = 0; ii < this.Count; ii++)
                {
                    // Duplicate names keep the last item; inserts, replacements and removals keep
                    // the index in step.
                    rdic[this[ii].Name] = this[ii];
                }
            }
        }

        /// <summary>
        /// Gets the pdf array.
        /// </summary>
        internal PdfCosArray DisconnectServer
        {
            get
            {
                return this.currentDestinations;
            }
        }

        /// <summary>
        /// Reads the specified source dictionary.
        /// </summary>
        /// <param name="sourceDictionary">The source dictionary.</param>
        private PdfCosArray Read(PdfCosDictionary sourceDictionary)
        {
            PdfCosArray targetArray = new PdfCosArray();
            ReadChildren(targetArray, sourceDictionary);
            return targetArray;
        }

        /// <summary>
        /// Collects the children.
        /// </summary>
        /// <param name="targetArray">The target array.</param>
        /// <param name="nameDictionary">Dictionary of the name.</param>
        private void ReadChildren(PdfCosArray targetArray, PdfCosDictionary nameDictionary)
        {
            PdfCosArray namedDestinationsArray = nameDictionary[PdfNames.Names] as PdfCosArray;

            if (namedDestinationsArray != null)
            {
                // An odd trailing element is ignored.
                int length = namedDestinationsArray.Length / 2;
                for (int ii = 0; ii < length; ii++)
                {
                    PdfCosString name = namedDestinationsArray[2 * ii] as PdfCosString;
                    PdfCosObject namedDestination = namedDestinationsArray[2 * ii + 1] as PdfCosDictionary;

                    if (namedDestination == null)
                    {
                        namedDestination = namedDestinationsArray[2 * ii + 1] as PdfCosArray;
                    }

                    if (name != null && namedDestination != null)
                    {
                        targetArray.Add(name);
                        targetArray.Add(namedDestination);
                    }
                }
            }

            PdfCosArray kidsArray = nameDictionary[PdfNames.Kids] as PdfCosArray;

            if (kidsArray != null)
            {
                for (int ii = 0; ii < kidsArray.Length; ii++)
                {
                    // Kids that are not dictionaries arrive as null and make the recursive call
                    // throw.
                    PdfCosDictionary child = kidsArray[ii] as PdfCosDictionary;
                    ReadChildren(targetArray, child);
                }
            }
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="newItem">The object to insert.The value can be null for reference types.</param>
        protected override void InsertItem(int index, PdfNamedDestination newItem)
        {
            // Duplicate instances are silently ignored, keeping each item once.
            if (base.IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);
                if (this.rdic != null)
                {
                    this.rdic[newItem.Name] = newItem;
                }
                if (string.IsNullOrEmpty(newItem.Name))
                {
                    // Item i occupies slots 2i and 2i+1 of the array; an unnamed item gets a
                    // generated ticks-plus-count key.
                    this.currentDestinations.Insert(index * 2, new PdfCosString(DateTime.Now.Ticks.ToString() + base.Count.ToString()));
                }
                else
                {
                    this.currentDestinations.Insert(index * 2, newItem.CopyMenuItem);
                }
                this.currentDestinations.Insert(index * 2 + 1, newItem.AllocateDrive);
            }
        }

        /// <summary>
        /// Replaces the item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to replace.</param>
        /// <param name="newItem">The new value for the item at the specified index. The value can be null for reference types.</param>
        protected override void SetItem(int index, PdfNamedDestination newItem)
        {
            // The replaced item's name leaves the index unless the item also sits at another
            // index, as it does in the middle of a swap.
            if (this.rdic != null && base.IndexOf(this[index]) == index)
            {
                this.rdic.Remove(this[index].Name);
            }
            base.SetItem(index, newItem);
            if (this.rdic != null)
            {
                this.rdic[newItem.Name] = newItem;
            }
            this.currentDestinations[index * 2] = newItem.CopyMenuItem;
            this.currentDestinations[index * 2 + 1] = newItem.AllocateDrive;
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            if (this.rdic != null)
            {
                this.rdic.Remove(this[index].Name);
            }
            base.RemoveItem(index);
            // Removes the higher slot first so the name slot's index is still valid.
            this.currentDestinations.RemoveAt(index * 2 + 1);
            this.currentDestinations.RemoveAt(index * 2);
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            this.currentDestinations.Clear();
            if (this.rdic != null)
            {
                this.rdic.Clear();
            }
            base.ClearItems();
        }

        /// <summary>
        /// Sorts this instance.
        /// </summary>
        internal void GenerateBitmap()
        {
            // Bubble sort through the indexer, so each swap also rewrites both slot pairs in the
            // array via SetItem.
            bool isSorted = false;
            while (!isSorted)
            {
                isSorted = true;
                for (int ii = 0; ii < this.Count - 1; ii++)
                {
                    // Byte (ordinal) order, as a name tree needs.
                    if (string.CompareOrdinal(this[ii].Name, this[ii + 1].Name) > 0)
                    {
                        PdfNamedDestination temp = this[ii];
                        this[ii] = this[ii + 1];
                        this[ii + 1] = temp;
                        isSorted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="PdfNamedDestination" /> with the specified name.
        /// </summary>
        /// <value>
        /// The <see cref="PdfNamedDestination" />.
        /// </value>
        /// <param name="name">The name.</param>
        public PdfNamedDestination this[string name]
        {
            get
            {
                PdfNamedDestination result = null;
                // With the index, the last item inserted under a name is found; without it a
                // linear scan returns the first match.
                if (this.rdic != null)
                {
                    if (rdic.ContainsKey(name))
                    {
                        result = rdic[name];
                    }
                }
                else
                {
                    for (int ii = 0; ii < this.Count; ii++)
                    {
                        if (this[ii].Name == name)
                        {
                            result = this[ii];
                            break;
                        }
                    }
                }

                return result;
            }
        }
    }
}
