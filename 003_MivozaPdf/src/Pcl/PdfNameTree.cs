/*
 * Keeps a name tree as COS dictionaries, where keys and values alternate in Names arrays and inner
 * nodes list children under Kids with a two-entry Limits range. Insert, remove and lookup first
 * check whether the root holds its own Names array and, if so, work on it directly; otherwise they
 * walk down Kids by comparing each key with the Limits ranges. The rebuild runs in a fixed order:
 * NavigateQueue flattens every entry into the root's Names, ToggleSelection sorts that array, and
 * BatchBuildView splits it into leaves of pageSize pairs under new inner nodes.
 * IncreaseDeployment, ToggleSelection and BatchBuildView all need a root Names array. Keys are
 * compared with ordinal string order throughout.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl {
        using System;

        internal class PdfNameTree {
                /// <summary>
                /// The current top dictionary. BatchBuildView replaces it, and every other
                /// operation starts from it.
                /// </summary>
                private PdfCosDictionary root;

                internal PdfNameTree() {
                        // An empty tree starts as a root with Kids holding one leaf that has an
                        // empty Names array and a two-entry Limits array. This gives
                        // DisconnectServer a leaf to descend into on the first insert.
                        PdfCosDictionaryContainer firstLeaf = new PdfCosDictionaryContainer();
                        firstLeaf[PdfNames.Names] = new PdfCosArray();
                        firstLeaf[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { new PdfCosString(""), new PdfCosString("") });

                        PdfCosArray kids = new PdfCosArray();
                        kids.Add(firstLeaf);

                        root = new PdfCosDictionaryContainer();
                        root[PdfNames.Kids] = kids;
                }

                internal PdfNameTree(PdfCosDictionary root) {
                        // Wraps an existing root as it is; nothing is copied or checked.
                        this.root = root;
                }

                internal PdfCosDictionary AddToolbar {
                        // Exposes the root dictionary itself, not a copy; after BatchBuildView it
                        // returns the new root.
                        get { return this.root; }
                }

                /// <summary>
                /// Inserts a key and value. A root with Names gets the pair directly; otherwise the
                /// pair goes into the last node on the insertion path, after the Limits along that
                /// path have been widened. The Kids array must have at least one entry, because an
                /// empty path would make the last-element lookup throw.
                /// </summary>
                internal void DisconnectServer(string name, PdfCosObject value) {
                        if (this.root[PdfNames.Names] != null) {
                                this.InsertName(this.root[PdfNames.Names] as PdfCosArray, name, value);
                        }
                        else {
                                PdfCosArray kids = this.root[PdfNames.Kids] as PdfCosArray;
                                List<PdfCosDictionary> leafs = this.FindInsertionPath(kids, name);

                                // The Limits are widened before inserting, so that later lookups
                                // through FindLeafPath accept the new key at every level.
                                this.UpdateLimits(leafs, name);

                                PdfCosDictionary leaf = leafs[leafs.Count - 1];

                                PdfCosArray names = leaf[PdfNames.Names] as PdfCosArray;
                                // A chosen node with no Names array gets a new empty one, so the
                                // pair always has somewhere to go.
                                if (names == null) {
                                        names = new PdfCosArray();
                                        leaf[PdfNames.Names] = names;
                                }

                                this.InsertName(names, name, value);
                        }
                }

                /// <summary>
                /// Removes the first pair with this key. When no leaf's Limits contain the key, the
                /// path ends in null and nothing is removed. The Limits are not narrowed after a
                /// removal.
                /// </summary>
                internal void CheckView(string name) {
                        if (this.root[PdfNames.Names] != null) {
                                this.RemoveName(this.root[PdfNames.Names] as PdfCosArray, name);
                        }
                        else {
                                PdfCosArray kids = this.root[PdfNames.Kids] as PdfCosArray;
                                List<PdfCosDictionary> leafs = FindLeafPath(kids, name);
                                PdfCosDictionary leaf = leafs[leafs.Count - 1];
                                if (leaf != null) {
                                        PdfCosArray names = leaf[PdfNames.Names] as PdfCosArray;
                                        this.RemoveName(names, name);
                                }
                        }
                }

                /// <summary>
                /// Returns the value of the first pair with this key, or null when the key is
                /// absent or no leaf's range contains it.
                /// </summary>
                internal PdfCosObject DetachAspect(string name) {
                        PdfCosObject cosObject = null;

                        if (this.root[PdfNames.Names] != null) {
                                cosObject = this.FindName(this.root[PdfNames.Names] as PdfCosArray, name);
                        }
                        else {
                                PdfCosArray kids = this.root[PdfNames.Kids] as PdfCosArray;
                                List<PdfCosDictionary> leafs = FindLeafPath(kids, name);

                                PdfCosDictionary leaf = leafs[leafs.Count - 1];
                                if (leaf != null) {
                                        PdfCosArray names = leaf[PdfNames.Names] as PdfCosArray;
                                        cosObject = this.FindName(names, name);
                                }
                        }

                        return cosObject;
                }

                /// <summary>
                /// Merges by reading only the two roots' Names arrays, so entries held below the
                /// other tree's Kids are not seen. Appended pairs come after this tree's pairs
                /// without re-sorting; ToggleSelection puts them back in order.
                /// </summary>
                internal void GenerateBitmap(PdfNameTree other) {
                        PdfCosArray myNames = this.root[PdfNames.Names] as PdfCosArray;
                        PdfCosArray otherNames = other.AddToolbar[PdfNames.Names] as PdfCosArray;

                        if (otherNames != null) {
                                if (myNames == null) {
                                        // The other tree's array object is adopted itself rather
                                        // than copied, so both trees then share it.
                                        this.root[PdfNames.Names] = otherNames;
                                }
                                else {
                                        myNames.AddRange(otherNames);
                                }
                        }
                }

                /// <summary>
                /// Walks the keys at even indexes and stops at the first one that sorts after the
                /// new name, which keeps the array in order. For example, inserting "b" into
                /// [a,x,c,y] stops at index 2 and gives [a,x,b,v,c,y]. A duplicate key is placed
                /// after its equal keys, so the array then holds two pairs with that key.
                /// </summary>
                private void InsertName(PdfCosArray names, string name, PdfCosObject value) {
                        int idx = 0;
                        for (idx = 0; idx < names.Length; idx += 2) {
                                PdfCosString cosString = (PdfCosString)names[idx];
                                if (string.CompareOrdinal(cosString.Value, name) > 0) {
                                        break;
                                }
                        }

                        // The key is inserted first and the value right after it, so the pair
                        // stays adjacent at idx and idx+1.
                        names.Insert(idx, new PdfCosString(name));
                        names.Insert(idx + 1, value);
                }

                private void RemoveName(PdfCosArray names, string name) {
                        int idx = 0;
                        for (idx = 0; idx < names.Length; idx += 2) {
                                PdfCosString cosString = (PdfCosString)names[idx];
                                if (string.CompareOrdinal(cosString.Value, name) == 0) {
                                        // The value at idx+1 is removed before the key so that idx
                                        // still points at the key; removing the key first would
                                        // shift the value down and remove the wrong entry.
                                        names.RemoveAt(idx + 1);
                                        names.RemoveAt(idx);
                                        break;
                                }
                        }
                }

                /// <summary>
                /// A linear scan over the keys only; only the first matching pair is returned.
                /// </summary>
                private PdfCosObject FindName(PdfCosArray names, string name) {
                        PdfCosObject cosObject = null;

                        for (int idx = 0; idx < names.Length; idx += 2) {
                                PdfCosString cosString = (PdfCosString)names[idx];
                                if (string.CompareOrdinal(cosString.Value, name) == 0) {
                                        cosObject = names[idx + 1];
                                        break;
                                }
                        }

                        return cosObject;
                }

                private List<PdfCosDictionary> FindInsertionPath(PdfCosArray kidsArray, string name) {
                        List<PdfCosDictionary> leafs = new List<PdfCosDictionary>();
                        this.FindInsertionPath(kidsArray, name, leafs);

                        return leafs;
                }

                /// <summary>
                /// At each level, picks the first child whose upper limit is not below the name, or
                /// the last child when every upper limit is below it. The chosen child is added to
                /// the path, and the walk descends through its Kids until it reaches a node without
                /// Kids. For example, with children [a,f] and [g,m], "h" picks the second child,
                /// and "z" also picks the second child because it is the last one.
                /// </summary>
                private void FindInsertionPath(PdfCosArray kidsArray, string name, List<PdfCosDictionary> path) {
                        PdfCosDictionary cosDictionary = null;

                        for (int idx = 0; idx < kidsArray.Length; idx++) {
                                cosDictionary = null;
                                PdfCosDictionary kids = (PdfCosDictionary)kidsArray[idx];
                                PdfCosArray limits = kids[PdfNames.Limits] as PdfCosArray;

                                string lowerLimit = ((PdfCosString)limits[0]).Value;
                                string upperLimit = ((PdfCosString)limits[1]).Value;

                                if (string.CompareOrdinal(name, upperLimit) <= 0) {
                                        cosDictionary = kids;
                                }
                                else {
                                        if (idx == kidsArray.Length - 1) {
                                                cosDictionary = kids;
                                        }
                                }

                                if (cosDictionary != null) {
                                        path.Add(cosDictionary);
                                        PdfCosArray cosArray = cosDictionary[PdfNames.Kids] as PdfCosArray;
                                        if (cosArray == null) {
                                                // A node without Kids is a leaf, and it ends the
                                                // path as the node that will hold the new pair.
                                                break;
                                        }

                                        FindInsertionPath(cosArray, name, path);
                                        // Returning after the recursive call stops the loop from
                                        // adding another child at this level.
                                        return;
                                }
                        }
                }

                /// <summary>
                /// Widens the Limits of each node on the path so the range covers the name. For
                /// example, [g,m] becomes [g,z] for "z", and a name inside the range leaves it
                /// unchanged.
                /// </summary>
                private void UpdateLimits(List<PdfCosDictionary> path, string name) {
                        for (int idx = 0; idx < path.Count; idx++) {
                                PdfCosArray limits = path[idx][PdfNames.Limits] as PdfCosArray;
                                string first = ((PdfCosString)limits[0]).Value;
                                string last = ((PdfCosString)limits[1]).Value;

                                if (string.CompareOrdinal(name, first) < 0) {
                                        limits[0] = new PdfCosString(name);
                                        limits.OrderDisk = true;
                                }

                                if (string.CompareOrdinal(name, last) > 0) {
                                        limits[1] = new PdfCosString(name);
                                        limits.OrderDisk = true;
                                }
                        }
                }

                private List<PdfCosDictionary> FindLeafPath(PdfCosArray kidsArray, string name) {
                        List<PdfCosDictionary> leafs = new List<PdfCosDictionary>();
                        FindLeafPath(kidsArray, name, leafs);

                        return leafs;
                }

                /// <summary>
                /// Unlike insertion, a child is chosen only when the name lies within both of its
                /// limits inclusively. The path therefore ends either at the leaf whose range
                /// contains the name or at a null entry.
                /// </summary>
                private void FindLeafPath(PdfCosArray kidsArray, string name, List<PdfCosDictionary> path) {
                        bool retVal = false;
                        for (int idx = 0; idx < kidsArray.Length; idx++) {
                                PdfCosDictionary kids = (PdfCosDictionary)kidsArray[idx];
                                PdfCosArray limits = kids[PdfNames.Limits] as PdfCosArray;

                                string lowerLimit = ((PdfCosString)limits[0]).Value;
                                string upperLimit = ((PdfCosString)limits[1]).Value;
                                if ((string.CompareOrdinal(name, lowerLimit) >= 0) && (string.CompareOrdinal(name, upperLimit) <= 0)) {
                                        path.Add(kids);

                                        PdfCosArray cosArray = kids[PdfNames.Kids] as PdfCosArray;
                                        if (cosArray != null) {
                                                this.FindLeafPath(cosArray, name, path);
                                        }

                                        retVal = true;
                                        break;
                                }
                        }

                        if (!retVal) {
                                // The null entry records that no child at this level contained the
                                // name, and callers test the last entry for it.
                                path.Add(null);
                        }
                }

                /// <summary>
                /// Replaces the root's Names with every kept pair from the root and all nodes below
                /// it, in tree-walk order rather than sorted order. Kids is left on the root, but
                /// from now on the root's Names decides where inserts, removals and lookups go.
                /// </summary>
                internal void NavigateQueue() {
                        PdfCosArray names = new PdfCosArray();
                        this.CollectNames(names, root);
                        root[PdfNames.Names] = names;
                }

                /// <summary>
                /// Adds a node's own pairs before visiting its children, depth first from the left.
                /// Only whole pairs are read, so an odd trailing entry is ignored.
                /// </summary>
                private void CollectNames(PdfCosArray allNames, PdfCosDictionary node) {
                        PdfCosArray names = node[PdfNames.Names] as PdfCosArray;

                        if (names != null) {
                                int count = names.Length / 2;
                                for (int idx = 0; idx < count; idx++) {
                                        PdfCosString cosString = names[2 * idx] as PdfCosString;
                                        PdfCosObject value = names[2 * idx + 1];

                                        // Pairs whose value is neither a dictionary nor an array
                                        // (a bare destination) are dropped from the flattened array.
                                        if (cosString != null && (value is PdfCosDictionary || value is PdfCosArray)) {
                                                allNames.Add(cosString);
                                                allNames.Add(value);
                                        }
                                }
                        }

                        PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;

                        if (kids != null) {
                                for (int idx = 0; idx < kids.Length; idx++) {
                                        PdfCosDictionary leaf = (PdfCosDictionary)kids[idx];
                                        this.CollectNames(allNames, leaf);
                                }
                        }
                }

                /// <summary>
                /// Returns true when the root's Names array holds no entries. The array must exist,
                /// for example after NavigateQueue.
                /// </summary>
                internal bool IncreaseDeployment() {
                        PdfCosArray names = root[PdfNames.Names] as PdfCosArray;
                        return names.Length == 0;
                }

                /// <summary>
                /// Bubble-sorts the root's pairs by key in ordinal order, moving each value
                /// together with its key. Passes repeat until one full pass makes no swap. For
                /// example, [c,y,a,x] becomes [a,x,c,y] after one swap, and a second pass confirms
                /// the order. Equal keys are never swapped, so their relative order is kept.
                /// </summary>
                internal void ToggleSelection() {
                        PdfCosArray names = root[PdfNames.Names] as PdfCosArray;
                        bool retVal = false;
                        while (!retVal) {
                                retVal = true;
                                for (int idx = 2; idx < names.Length; idx = idx + 2) {
                                        if (string.CompareOrdinal(((PdfCosString)names[idx - 2]).Value, ((PdfCosString)names[idx]).Value) > 0) {
                                                PdfCosObject temp = names[idx - 2];
                                                names[idx - 2] = names[idx];
                                                names[idx] = temp;

                                                temp = names[idx - 1];
                                                names[idx - 1] = names[idx + 1];
                                                names[idx + 1] = temp;

                                                retVal = false;
                                        }
                                }
                        }
                }

                /// <summary>
                /// Builds a balanced tree from the root's Names, which must already be sorted. The
                /// pairs are split into leaves of pageSize pairs, and the leaves are then grouped
                /// into inner nodes of pageSize children, level by level, until one node is left to
                /// become the root. pageSize must be positive, because with two or more pairs a
                /// zero causes a division by zero. For example, 5 pairs with pageSize 2 give leaves
                /// of 2, 2 and 1 pairs, then two inner nodes with 2 and 1 children, then a single
                /// root.
                /// </summary>
                internal void BatchBuildView(int pageSize) {
                        PdfCosArray myNames = this.root[PdfNames.Names] as PdfCosArray;

                        int count = myNames.Length / 2;
                        List<PdfCosDictionaryContainer> leavesBefore = new List<PdfCosDictionaryContainer>();
                        List<PdfCosDictionaryContainer> leavesAfter = new List<PdfCosDictionaryContainer>();
                        PdfCosArray names = new PdfCosArray();
                        PdfCosDictionaryContainer leaf = new PdfCosDictionaryContainer(new PdfCosObject[] {
                                PdfNames.Names, names
                        });

                        for (int idx = 0; idx < count; idx++) {
                                // A full leaf is closed when the next pair would start a new page.
                                // Its Limits are its first and last keys, which are the same key
                                // objects held in Names, not copies.
                                if ((idx != 0) && ((idx % pageSize) == 0)) {
                                        leaf[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] {
                                                names[0], names[names.Length - 2]
                                        });
                                        leavesBefore.Add(leaf);
                                        leaf = null;

                                        if (idx < count) {
                                                names = new PdfCosArray();
                                                leaf = new PdfCosDictionaryContainer(new PdfCosObject[] {
                                                        PdfNames.Names, names
                                                });
                                        }
                                }

                                names.Add(myNames[2 * idx]);
                                names.Add(myNames[2 * idx + 1]);
                        }

                        // The last, possibly partial, leaf gets Limits only when other leaves
                        // exist. When every pair fits in one leaf, including the case of no pairs,
                        // that leaf becomes the root without Limits.
                        if (leaf != null) {
                                if (leavesBefore.Count > 0) {
                                        leaf[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] {
                                                names[0], names[names.Length - 2]
                                        });
                                }
                                leavesBefore.Add(leaf);
                        }

                        // Each pass wraps the current level in parent nodes of at most pageSize
                        // children, until a single node is left.
                        while (leavesBefore.Count > 1) {
                                PdfCosArray kids = new PdfCosArray();
                                leaf = new PdfCosDictionaryContainer(new PdfCosObject[] {
                                        PdfNames.Kids, kids
                                });

                                for (int idx = 0; idx < leavesBefore.Count; idx++) {
                                        // A parent's Limits run from its first child's lower limit
                                        // to its last child's upper limit, and they reuse those
                                        // limit objects.
                                        if ((idx != 0) && ((idx % pageSize) == 0)) {
                                                PdfCosDictionary firstKid = (PdfCosDictionary)kids[0];
                                                PdfCosArray limitsFirst = (PdfCosArray)firstKid[PdfNames.Limits];
                                                PdfCosString leftLimitFirst = (PdfCosString)limitsFirst[0];

                                                PdfCosDictionary lastKid = (PdfCosDictionary)kids[kids.Length - 1];
                                                PdfCosArray limitsSecond = (PdfCosArray)lastKid[PdfNames.Limits];
                                                PdfCosString rightLimitSecond = (PdfCosString)limitsSecond[1];

                                                leaf[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] {
                                                        leftLimitFirst, rightLimitSecond
                                                });

                                                leavesAfter.Add(leaf);
                                                leaf = null;

                                                if (idx < leavesBefore.Count) {
                                                        kids = new PdfCosArray();
                                                        leaf = new PdfCosDictionaryContainer(new PdfCosObject[] {
                                                                PdfNames.Kids, kids
                                                        });
                                                }
                                        }

                                        kids.Add(leavesBefore[idx]);
                                }

                                // Closes the last parent of this level even when it has fewer than
                                // pageSize children.
                                if (leaf != null) {
                                        PdfCosDictionary firstKid = (PdfCosDictionary)kids[0];
                                        PdfCosArray limitsFirst = (PdfCosArray)firstKid[PdfNames.Limits];
                                        PdfCosString leftLimitFirst = (PdfCosString)limitsFirst[0];

                                        PdfCosDictionary lastKid = (PdfCosDictionary)kids[kids.Length - 1];
                                        PdfCosArray limitsSecond = (PdfCosArray)lastKid[PdfNames.Limits];
                                        PdfCosString rightLimitSecond = (PdfCosString)limitsSecond[1];

                                        leaf[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] {
                                                leftLimitFirst, rightLimitSecond
                                        });

                                        leavesAfter.Add(leaf);
                                }

                                leavesBefore = leavesAfter;
                                leavesAfter = new List<PdfCosDictionaryContainer>();
                        }

                        // The single remaining node becomes the root, and the old root with its
                        // Names and Kids is no longer referenced by this tree.
                        this.root = leavesBefore[0];
                }
        }
}
