/*
 * Stores a PDF dictionary as a map from PdfCosName keys to PdfCosObject values, with typed getters
 * that return the caller's default when a key is missing or holds another type. Every change made
 * through the indexers or ReduceDirectory sets a change flag. OrderDisk combines that flag with
 * the flags of nested dictionaries and arrays. ConnectAspect sets the flag across the nested tree
 * in one pass. When saving, DisposeBuilder and RebuildToolbar send the entries between "<<" and
 * ">>" to the output, writing MemoryDesigner values as numbered references and every other value
 * inline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// Represents dictionary PDF object.
    /// </summary>
    public class PdfCosDictionary: PdfCosObject
    {
        /// <summary>
        /// Holds the last pass ID given to ConnectAspect, so a dictionary reached twice in one pass
        /// is handled once. It starts at 0, so a call with ID 0 returns at once on a dictionary
        /// that was never visited.
        /// </summary>
        private int cancelInstance;

        /// <summary>
        /// Initializes a new instance of PdfCosDictionary class.
        /// </summary>
        public PdfCosDictionary()
        {
            items = new Dictionary<PdfCosName, PdfCosObject>();
            // A newly built dictionary counts as changed, so OrderDisk reports true until the flag
            // is cleared.
            childLock = true;
            type = PdfCosObjectType.Dictionary;
        }

        /// <summary>
        /// Takes keys and values as alternating pairs. For (/Type, /Page, /Count), 3 / 2 = 1 pair
        /// is stored and the unpaired /Count is dropped. A later pair with the same key overwrites
        /// an earlier one. A key that is not a PdfCosName becomes null, and the Dictionary indexer
        /// throws ArgumentNullException for it.
        /// </summary>
        internal PdfCosDictionary(params PdfCosObject[] dictionaryItems)
            : this()
        {
            for (int i = 0; i < dictionaryItems.Length / 2; i++)
            {
                items[dictionaryItems[2 * i] as PdfCosName] = dictionaryItems[(2 * i) + 1];
            }
        }

        /// <summary>
        /// Uses the given map itself rather than a copy, so later changes are seen by both the
        /// caller and this dictionary; null gives an empty map. Unlike the other constructors, it
        /// starts with the change flag cleared.
        /// </summary>
        internal PdfCosDictionary(Dictionary<PdfCosName, PdfCosObject> itemsDictionary)
        {
            items = (itemsDictionary != null) ? itemsDictionary : new Dictionary<PdfCosName, PdfCosObject>();
            childLock = false;
            type = PdfCosObjectType.Dictionary;
        }

        /// <summary>
        /// Own change flag. It is set by every add, replace or removal through the indexers and by
        /// ReduceDirectory, and OrderDisk reads it first.
        /// </summary>
        private bool childLock;
        /// <summary>
        /// Dictionary items.
        /// </summary>
        protected Dictionary<PdfCosName, PdfCosObject> items;

        /// <summary>
        /// Gets or sets the value associated with the specified key.
        /// </summary>
        public PdfCosObject this[string key]
        {
            get
            {
                PdfCosName cosKey = PdfNames.GetMatchingName(key);
                return this[cosKey];
            }
            set
            {
                // The key format is checked only when the key is not already present, so replacing
                // or removing an existing entry skips the check. A new key must be non-empty,
                // start with '/' and be longer than one character: "/Type" passes, while "Type"
                // and "/" throw.
                if (this[key] == null)
                {
                    if (key == null || key.Length == 0)
                    {
                        throw new ArgumentNullException("Dictionary key cannot be null or empty.");
                    }

                    if ((!key.StartsWith("/")) || (key.Length == 1))
                    {
                        throw new ArgumentException("Dictionary key must start with /.");
                    }
                }

                PdfCosName cosKey = PdfNames.GetMatchingName(key);
                this[cosKey] = value;
            }
        }

        /// <summary>
        /// This and the following typed getters share one pattern: look up the key, cast it with
        /// as, and return the default when the key is absent or the value has another type. Here
        /// only a PdfCosString counts, and its BinaryValue is returned.
        /// </summary>
        internal byte[] DeleteMethod(string key, byte[] defaultValue)
        {
            PdfCosString obj = this[key] as PdfCosString;
            if (obj != null)
            {
                return obj.BinaryValue;
            }

            return defaultValue;
        }

        internal PdfCosArray OrderPackage(string key, PdfCosArray defaultValue)
        {
            PdfCosArray obj = this[key] as PdfCosArray;
            if (obj != null)
            {
                return obj;
            }
            return defaultValue;
        }

        internal PdfCosDictionaryContainer TestPciture(string key, PdfCosDictionaryContainer defaultValue)
        {
            PdfCosDictionaryContainer obj = this[key] as PdfCosDictionaryContainer;
            if (obj != null)
            {
                return obj;
            }
            return defaultValue;
        }

        internal double GenerateMemory(string key, double defaultValue)
        {
            PdfCosNumber obj = this[key] as PdfCosNumber;
            if (obj != null)
            {
                return obj.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns value associated with key as num.
        /// If key does not exist or is not number type returns default value.
        /// </summary>
        /// <param name="key">Key which value to return.</param>
        /// <param name="defaultValue">Value to be retunred if key does not exist or is not number type.</param>
        /// <returns></returns>
        public double GetKeyValueAsNumber(PdfCosName key, double defaultValue)
        {
            PdfCosNumber obj = this[key] as PdfCosNumber;
            if (obj != null)
            {
                return obj.Value;
            }
            return defaultValue;
        }


        /// <summary>
        /// The int cast truncates toward zero: 3.9 gives 3 and -2.5 gives -2.
        /// </summary>
        internal int RegisterMemory(string key, int defaultValue)
        {
            PdfCosNumber obj = this[key] as PdfCosNumber;
            if (obj != null)
            {
                return (int)obj.Value;
            }
            return defaultValue;
        }

        internal int RegisterMemory(PdfCosName key, int defaultValue)
        {
            PdfCosNumber obj = this[key] as PdfCosNumber;
            if (obj != null)
            {
                return (int)obj.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Accepts a value of any type and returns its ToString text, so a nested dictionary comes
        /// back as its "&lt;&lt; ... &gt;&gt;" text.
        /// </summary>
        internal string EditComponent(string key, string defaultValue)
        {
            PdfCosObject obj = this[key];
            if (obj != null)
            {
                return obj.ToString();
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns value associated with key as string.
        /// If key does not exist returns default value.
        /// </summary>
        /// <param name="key">Key which value to return.</param>
        /// <param name="defaultValue">Value to be retunred if key does not exist.</param>
        /// <returns></returns>
        public string GetKeyValueAsString(PdfCosName key, string defaultValue)
        {
            PdfCosObject obj = this[key];
            if (obj != null)
            {
                return obj.ToString();
            }
            return defaultValue;
        }

        internal bool DisconnectEmulator(string key, bool defaultValue)
        {
            PdfCosBoolean obj = this[key] as PdfCosBoolean;
            if (obj != null)
            {
                return obj.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns value associated with key as bool.
        /// If key does not exist or is not of boolean type returns default value.
        /// </summary>
        /// <param name="key">Key which value to return.</param>
        /// <param name="defaultValue">Value to be retunred if key does not exist or is not of boolean type.</param>
        /// <returns></returns>
        public bool GetKeyValueAsBool(PdfCosName key, bool defaultValue)
        {
            PdfCosBoolean obj = this[key] as PdfCosBoolean;
            if (obj != null)
            {
                return obj.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Checks the key format even when the key is absent. The change flag is then set in every
        /// case, even when nothing was removed; the PdfCosName setter alone sets it only on an
        /// actual removal.
        /// </summary>
        internal void ReduceDirectory(string key)
        {
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("Dictionary key cannot be null or empty.");
            }

            if ((!key.StartsWith("/")) || (key.Length == 1))
            {
                throw new ArgumentException("Dictionary key must start with /.");
            }

            PdfCosName cosKey = PdfNames.GetMatchingName(key);
            this[cosKey] = null;
            childLock = true;
        }

        /// <summary>
        /// The container wraps this dictionary's own map, not a copy, so entries added or removed
        /// through either object appear in both. The wrapper starts with its change flag cleared.
        /// ProcessActivator shares the map in the same way.
        /// </summary>
        internal PdfCosDictionaryContainer AllocateNetwork()
        {
            return new PdfCosDictionaryContainer(items);
        }

        internal PdfCosStream ProcessActivator()
        {
            return new PdfCosStream(items);
        }

        /// <summary>
        /// Returns the backing map itself, and changes made through it do not set the change flag.
        /// </summary>
        internal Dictionary<PdfCosName, PdfCosObject> ReduceNode
        {
            get { return items; }
        }

        /// <summary>
        /// Gets number of items in dictionary.
        /// </summary>
        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Gets all item keys.
        /// </summary>
        public string[] Keys
        {
            get
            {
                // Names come in the map's enumeration order, which Dictionary does not promise to
                // match insertion order.
                string[] tmp = new string[Count];
                int i = 0;
                foreach (KeyValuePair<PdfCosName, PdfCosObject> keyValuePair in items)
                {
                    tmp[i] = keyValuePair.Key.Value;
                    i++;
                }

                return tmp;
            }
        }

        /// <summary>
        /// True when this dictionary's own flag is set, or when any nested value of type
        /// Dictionary, or any nested array, reports a change. The search stops at the first such
        /// value. Containers and streams have type Cos and fail the type check, so their changes
        /// don't mark a parent that refers to them.
        /// </summary>
        internal bool OrderDisk
        {
            get
            {
                if (childLock) return childLock;
                foreach (KeyValuePair<PdfCosName, PdfCosObject> keyValue in items)
                {
                    PdfCosDictionary dict = keyValue.Value as PdfCosDictionary;
                    if (dict != null && dict.Type == PdfCosObjectType.Dictionary)
                    {
                        if (!dict.OrderDisk) continue;

                        return dict.OrderDisk;
                    }

                    PdfCosArray array = keyValue.Value as PdfCosArray;
                    if (array != null && array.OrderDisk)
                    {
                        return array.OrderDisk;
                    }
                }
                return false;
            }
            set
            {
                // Replaces only this dictionary's flag; nested objects keep theirs.
                childLock = value;
            }
        }

        /// <summary>
        /// Gets or sets value associated with specified key.
        /// </summary>
        public PdfCosObject this[PdfCosName key]
        {
            get
            {
                if (items.ContainsKey(key))
                {
                    return items[key];
                }

                return null;
            }

            set
            {
                // A non-null value adds or replaces the entry, and null removes it. The flag is
                // set only when something changes, so removing an absent key leaves it as it was.
                if (value != null)
                {
                    items[key] = value;
                    childLock = true;
                }
                else
                {
                    if (items.ContainsKey(key))
                    {
                        items.Remove(key);
                        childLock = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns string that represents the PdfCosDictionary.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("<<\n");
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in items)
            {
                // Container values print as references. With DisposeDatabase 0 and UpdateSymbol
                // 12, the entry prints as "/Font 12 0 R"; once DisposeDatabase is nonzero, that
                // number is used instead.
                PdfCosDictionaryContainer cosObject = pair.Value as PdfCosDictionaryContainer;
                if (cosObject != null)
                {
                    str.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} 0 R\n", pair.Key,
                                     cosObject.DisposeDatabase != 0 ? cosObject.DisposeDatabase : cosObject.UpdateSymbol);
                }
                else
                {
                    str.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}\n", pair.Key, pair.Value.ToString());
                }
            }

            str.Append(">>");
            return str.ToString();
        }

        /// <summary>
        /// Sets the change flag to value on this dictionary and, recursively, on every dictionary,
        /// container and array below it. Each object stores the ID and returns at once when it sees
        /// it again, so a shared sub-object is visited once per call. Each pass needs a fresh ID,
        /// because objects that already hold the ID are skipped.
        /// </summary>
        internal void ConnectAspect(bool value, int cancelInstance)
        {
            if (this.cancelInstance == cancelInstance) return;

            childLock = value;
            this.cancelInstance = cancelInstance;

            foreach (KeyValuePair<PdfCosName, PdfCosObject> keyValue in items)
            {
                PdfCosDictionary dictionary = keyValue.Value as PdfCosDictionary;
                if (dictionary != null)
                {
                    dictionary.ConnectAspect(value, cancelInstance);
                }
                else
                {
                    PdfCosArray array = keyValue.Value as PdfCosArray;
                    if (array != null)
                    {
                        array.ConnectAspect(value, cancelInstance);
                    }
                }
            }
        }

        internal override void ChangeToolbox(DockingPaneHelper paneHelper, long objectNumber)
        {
            DisposeBuilder(paneHelper, objectNumber);
        }

        internal void DisposeBuilder(DockingPaneHelper paneHelper, long objectNumber)
        {
            ControlSerializer.AddToolbar(paneHelper.InputStream, "<<");
            RebuildToolbar(paneHelper, objectNumber);
            ControlSerializer.AddToolbar(paneHelper.InputStream, ">>");
        }

        /// <summary>
        /// Each key goes through AspectContext.DetachAspect with true and is followed by a space
        /// (0x20). A MemoryDesigner value is written as its Number followed by "0 R", so it must be
        /// numbered before this runs. Any other value writes itself inline.
        /// </summary>
        internal void RebuildToolbar(DockingPaneHelper paneHelper, long objectNumber)
        {
            foreach (KeyValuePair<PdfCosName, PdfCosObject> keyValue in items)
            {                
                ControlSerializer.AddToolbar(paneHelper.InputStream, AspectContext.DetachAspect(keyValue.Key.Value, true));
                paneHelper.InputStream.WriteByte(0x20);
                MemoryDesigner container = keyValue.Value as MemoryDesigner;
                if (container != null)
                {
                    ControlSerializer.GenerateBitmap(paneHelper.InputStream, container.Number);
                    ControlSerializer.AddToolbar(paneHelper.InputStream, "0 R");
                }
                else
                {
                    keyValue.Value.ChangeToolbox(paneHelper, objectNumber);
                }                
            }
        }
    }
}
