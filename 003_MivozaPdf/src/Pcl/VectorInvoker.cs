/*
 * Maintains a PDF number tree that maps integer keys to COS objects. Keys and values sit in flat
 * Nums arrays inside nodes, and each node's Limits array gives the key range it covers.
 * DisconnectServer inserts or replaces a value, CheckView removes one and DetachAspect looks one
 * up. Each of them uses the root's own Nums array when the root has one. Otherwise it walks the
 * Kids arrays down to a leaf, choosing nodes by their Limits, and then calls InsertThatItem,
 * RemoveThatItem or GetValue on that leaf's Nums. Only insertion changes Limits on the way down.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

#pragma warning disable 1591

namespace Mivoza.Pdf.Pcl
{
    internal class VectorInvoker
    {
        /// <summary>
        /// Root of the tree: it holds either Nums directly, as a one-node tree, or a Kids array of
        /// child nodes that carry Limits.
        /// </summary>
        private PdfCosDictionary _dict;

        /// <summary>
        /// Builds a root with no Nums of its own and one kid that has an empty Nums array and
        /// Limits [0, 0], so the first insert goes through the Kids path.
        /// </summary>
        internal VectorInvoker()
        {
            // Initialize a nums/limits structure.
            PdfCosDictionary root = new PdfCosDictionaryContainer();
            root[PdfNames.Nums] = new PdfCosArray();
            PdfCosArray limits = new PdfCosArray();
            limits.Add(new PdfCosNumber(0));
            limits.Add(new PdfCosNumber(0));
            root[PdfNames.Limits] = limits;

            PdfCosArray kidsArray = new PdfCosArray();
            kidsArray.Add(root);
            _dict = new PdfCosDictionaryContainer();
            _dict[PdfNames.Kids] = kidsArray;
        }

        /// <summary>
        /// Wraps an existing tree dictionary as given, and later calls read its Nums or Kids
        /// entries directly.
        /// </summary>
        internal VectorInvoker(PdfCosDictionary dict)
        {
            _dict = dict;
        }

        /// <summary>
        /// Returns the root dictionary that the three operations change in place, not a copy.
        /// </summary>
        internal PdfCosDictionary AddToolbar
        {
            get { return _dict; }
        }

        internal void DisconnectServer(int key, PdfCosObject o)
        {
            if (_dict[PdfNames.Nums] != null)
            {
                InsertThatItem(_dict[PdfNames.Nums] as PdfCosArray, key, o);
                return;
            }

            // ListThatItem never skips a level, because it falls back to the last kid, so the path
            // reaches a node with no Kids and its bounds are widened to take the key.
            PdfCosArray kidsArray = _dict[PdfNames.Kids] as PdfCosArray;
            List<PdfCosDictionary> dicts = ListThatItem(kidsArray, key);
            UpdateLimits(dicts, key);

            // The last node on the path is the leaf; a leaf without Nums gets a new empty array
            // before the insert.
            PdfCosDictionary nodeDict = dicts[dicts.Count - 1];
            PdfCosArray currentLeafArray = nodeDict[PdfNames.Nums] as PdfCosArray;
            if (currentLeafArray == null)
            {
                currentLeafArray = new PdfCosArray();
                nodeDict[PdfNames.Nums] = currentLeafArray;
            }
            InsertThatItem(currentLeafArray, key, o);
        }

        /// <summary>
        /// Deletes the pair for key if a leaf whose Limits contain it holds one; otherwise it does
        /// nothing, and Limits are never narrowed.
        /// </summary>
        internal void CheckView(int key)
        {
            if (_dict[PdfNames.Nums] != null)
            {
                RemoveThatItem(_dict[PdfNames.Nums] as PdfCosArray, key);
                return;
            }

            PdfCosArray kidsArray = _dict[PdfNames.Kids] as PdfCosArray;
            // DictArray puts null last when no node at some level covers the key, so a null here
            // means the key is out of range and nothing is removed.
            List<PdfCosDictionary> dicts = DictArray(kidsArray, key);
            PdfCosDictionary nodeDict = dicts[dicts.Count - 1];
            if (nodeDict != null)
            {
                PdfCosArray nums = nodeDict[PdfNames.Nums] as PdfCosArray;
                RemoveThatItem(nums, key);
            }
        }

        /// <summary>
        /// Returns the value stored for key, or null when the key is out of every range or missing
        /// from the leaf's Nums.
        /// </summary>
        internal PdfCosObject DetachAspect(int key)
        {
            PdfCosObject value = null;
            if (_dict[PdfNames.Nums] != null)
            {
                value = GetValue(_dict[PdfNames.Nums] as PdfCosArray, key);
            }
            else
            {
                PdfCosArray kidsArray = _dict[PdfNames.Kids] as PdfCosArray;
                List<PdfCosDictionary> dicts = DictArray(kidsArray, key);
                PdfCosDictionary nodeDict = dicts[dicts.Count - 1];
                if (nodeDict != null)
                {
                    PdfCosArray nums = nodeDict[PdfNames.Nums] as PdfCosArray;
                    value = GetValue(nums, key);
                }
            }

            return value;
        }

        /// <summary>
        /// Expects a flat, even-length array of number/value pairs sorted by key.
        /// </summary>
        private void InsertThatItem(PdfCosArray a, int key, PdfCosObject o)
        {
            int index = 0;
            for (index = 0; index < a.Length; index = index + 2)
            {
                PdfCosNumber n = a[index] as PdfCosNumber;
                // Stopping at the first larger key keeps pairs sorted ascending; an existing key
                // has its value replaced in place. Keys [1, 5] with key 3 insert
                // at index 2.
                if (n.Value == key)
                {
                    a[index + 1] = o;
                    return;
                }
                if (n.Value > key)
                {
                    break;
                }
            }
            // If the loop ran to the end, index equals a.Length, so the pair is appended after the
            // largest key.
            a.Insert(index, new PdfCosNumber(key));
            a.Insert(index + 1, o);
        }

        private void RemoveThatItem(PdfCosArray a, int key)
        {
            int index = 0;
            for (index = 0; index < a.Length; index = index + 2)
            {
                PdfCosNumber n = a[index] as PdfCosNumber;
                if (n.Value == key)
                {
                    // The value is removed before the key so that index still points at the key
                    // for the second removal.
                    a.RemoveAt(index + 1);
                    a.RemoveAt(index);
                    return ;
                }
            }
        }

        /// <summary>
        /// Uses the same pair layout as InsertThatItem and returns null when no key matches.
        /// </summary>
        private PdfCosObject GetValue(PdfCosArray a, int key)
        {
            PdfCosObject o = null;
            for (int i = 0; i < a.Length; i = i + 2)
            {
                PdfCosNumber n = a[i] as PdfCosNumber;
                if (n.Value == key)
                {
                    o = a[i + 1];
                    break;
                }
            }
            return o;
        }

        private List<PdfCosDictionary> ListThatItem(PdfCosArray a, int key)
        {
            List<PdfCosDictionary> dicts = new List<PdfCosDictionary>();
            ListThatItem(a, key, dicts);
            return dicts;
        }

        /// <summary>
        /// At each level it takes the first kid whose upper limit is at least key, or else the last
        /// kid. For example, with kids covering [1, 10] and [20, 30], key 15 picks the second and
        /// key 40 also picks the last one. It then descends until a node has no Kids.
        /// </summary>
        private void ListThatItem(PdfCosArray a, int key, List<PdfCosDictionary> dicts)
        {
            PdfCosDictionary dict = null;
            for (int i = 0; i < a.Length; i ++)
            {
                dict = null;
                PdfCosDictionary currentDict = a[i] as PdfCosDictionary;
                PdfCosArray limits = currentDict[PdfNames.Limits] as PdfCosArray;
                int lowerLimit = (int)((limits[0] as PdfCosNumber).Value);
                int upperLimit = (int)((limits[1] as PdfCosNumber).Value);                
                if (key <= upperLimit)
                {
                    dict = currentDict;
                }
                else if (i == a.Length - 1)
                {
                    dict = currentDict;
                }

                if (dict != null)
                {
                    dicts.Add(dict);
                    PdfCosArray kids = dict[PdfNames.Kids] as PdfCosArray;
                    if (kids == null)
                    {
                        break;
                    }

                    ListThatItem(kids, key, dicts);
                    return ;
                }
            }
        }

        /// <summary>
        /// Widens each node's bounds on the path to include key; OrderDisk is set on the Limits
        /// array whenever either bound changes.
        /// </summary>
        private void UpdateLimits(List<PdfCosDictionary> dicts, int key)
        {
            for (int i = 0; i < dicts.Count; i++)
            {
                PdfCosArray a = dicts[i][PdfNames.Limits] as PdfCosArray;
                int lowerLimit = (int)((a[0] as PdfCosNumber).Value);
                int upperLimit = (int)((a[1] as PdfCosNumber).Value);
                if (key < lowerLimit)
                {
                    (a[0] as PdfCosNumber).Value = key;
                    a.OrderDisk = true;
                }
                if (key > upperLimit)
                {
                    (a[1] as PdfCosNumber).Value = key;
                    a.OrderDisk = true;
                }
            }
        }

        private List<PdfCosDictionary> DictArray(PdfCosArray a, int key)
        {
            List<PdfCosDictionary> dicts = new List<PdfCosDictionary>();
            DictArray(a, key, dicts);
            return dicts;
        }

        /// <summary>
        /// Unlike ListThatItem, this follows only a node whose [lower, upper] range contains key
        /// and has no fallback, so a lookup never reaches a leaf outside its range.
        /// </summary>
        private void DictArray(PdfCosArray a, int key, List<PdfCosDictionary> dicts)
        {
            bool isValue = false;
            for (int i = 0; i < a.Length; i ++)
            {
                PdfCosDictionary currentDict = a[i] as PdfCosDictionary;
                PdfCosArray limits = currentDict[PdfNames.Limits] as PdfCosArray;
                int lowerLimit = (int)((limits[0] as PdfCosNumber).Value);
                int upperLimit = (int)((limits[1] as PdfCosNumber).Value);
                if (key >= lowerLimit && key <= upperLimit)
                {
                    dicts.Add(currentDict);
                    PdfCosArray kids = currentDict[PdfNames.Kids] as PdfCosArray;
                    if (kids != null)
                    {
                        DictArray(kids, key, dicts);
                    }
                    isValue = true;
                    break;
                }
            }
            if (!isValue)
            {
                dicts.Add(null);
            }
        }

    }
}
