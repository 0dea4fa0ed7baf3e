/*
 * Collects the dictionary containers reachable from a starting object through an iterative
 * depth-first walk with an explicit stack. Both methods return a Dictionary used as a set, in
 * which every value is true and the keys are the PdfCosDictionaryContainer (Cos) and ConditionTree
 * (CosContainer) objects met. EnableNode starts from this object and follows everything.
 * ExitRegistry starts from a given dictionary and will not enter containers whose /Type is /Page
 * or /Pages, so page objects and page tree nodes, and whatever is reachable only through them,
 * stay out of the result. Direct dictionaries and arrays are walked through but never recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Pcl
{
    internal class StubResolver : PdfCosDictionaryContainer
    {
        internal StubResolver()
        {
        }

        internal StubResolver(PdfCosDictionary currentUserData)
            : base(currentUserData)
        {
        }

        /// <summary>
        /// Containers are marked when popped, before their entries are pushed, so a container
        /// reached again through another reference is not expanded twice.
        /// </summary>
        internal Dictionary<MemoryDesigner, bool> EnableNode()
        {
            // The explicit stack keeps deep nesting from growing the call stack.
            Stack<PdfCosObject> nodeStack = new Stack<PdfCosObject>();
            nodeStack.Push(this);
            Dictionary<MemoryDesigner, bool> visitedDictionaries = new Dictionary<MemoryDesigner, bool>();

            while (nodeStack.Count > 0)
            {
                PdfCosObject node = nodeStack.Pop();

                switch (node.Type)
                {
                    // ConditionTree nodes are recorded, but their content is not explored.
                    case PdfCosObjectType.CosContainer:
                        ConditionTree container = node as ConditionTree;

                        if (!visitedDictionaries.ContainsKey(container))
                        {
                            visitedDictionaries[container] = true;
                        }

                        break;

                    case PdfCosObjectType.Cos:

                        PdfCosDictionaryContainer cosDictionary = node as PdfCosDictionaryContainer;

                        // This pop-time check is still needed: the push-time check below only sees
                        // containers already expanded, so the same container can be pushed from
                        // two parents before either copy is popped.
                        if (!visitedDictionaries.ContainsKey(cosDictionary))
                        {
                            visitedDictionaries[cosDictionary] = true;
                            string[] nodekeys = cosDictionary.Keys;

                            for (int i = 0; i < nodekeys.Length; ++i)
                            {
                                node = cosDictionary[nodekeys[i]];

                                // Only arrays, dictionaries and containers can lead to more
                                // containers; elements of every other type are skipped.
                                switch (node.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        nodeStack.Push(node);
                                        break;
                                    // Containers already visited are not pushed again, which ends
                                    // cycles that pass through a container.
                                    case PdfCosObjectType.Cos:
                                        if (!visitedDictionaries.ContainsKey(node as PdfCosDictionaryContainer))
                                        {
                                            nodeStack.Push(node);
                                        }
                                        break;
                                }
                            }
                        }
                        break;

                    // A direct dictionary is expanded each time it is reached and is never added
                    // to the result.
                    case PdfCosObjectType.Dictionary:
                        {
                            PdfCosDictionary dictionary = node as PdfCosDictionary;
                            string[] nodekeys = dictionary.Keys;

                            for (int i = 0; i < nodekeys.Length; ++i)
                            {
                                node = dictionary[nodekeys[i]];

                                switch (node.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        nodeStack.Push(node);
                                        break;
                                    case PdfCosObjectType.Cos:
                                        if (!visitedDictionaries.ContainsKey(node as PdfCosDictionaryContainer))
                                        {
                                            nodeStack.Push(node);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    // Array elements are filtered by the same type rules as dictionary entries.
                    case PdfCosObjectType.Array:
                        {
                            PdfCosArray childArray = node as PdfCosArray;

                            for (int i = 0; i < childArray.Length; i++)
                            {
                                node = childArray[i];
                                switch (node.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        nodeStack.Push(node);
                                        break;
                                    case PdfCosObjectType.Cos:
                                        if (!visitedDictionaries.ContainsKey(node as PdfCosDictionaryContainer))
                                        {
                                            nodeStack.Push(node);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }
            }

            return visitedDictionaries;
        }






        /// <summary>
        /// Same walk as EnableNode, with a /Type filter on containers. The root's /Type entry is
        /// cleared before the walk and set to PdfNames.Page afterwards, so whatever /Type it had on
        /// entry, it leaves with /Page.
        /// </summary>
        internal Dictionary<MemoryDesigner, bool> ExitRegistry(PdfCosDictionary currentUserData)
        {
            Stack<PdfCosObject> nodeStack = new Stack<PdfCosObject>();
            nodeStack.Push(currentUserData);

            currentUserData[PdfNames.Type] = null;
            Dictionary<MemoryDesigner, bool> visitedDictionaries = new Dictionary<MemoryDesigner, bool>();

            while (nodeStack.Count > 0)
            {
                PdfCosObject node = nodeStack.Pop();

                switch (node.Type)
                {
                    case PdfCosObjectType.CosContainer:
                        ConditionTree container = node as ConditionTree;

                        if (!visitedDictionaries.ContainsKey(container))
                        {
                            visitedDictionaries[container] = true;
                        }

                        break;

                    case PdfCosObjectType.Cos:

                        PdfCosDictionaryContainer cosDictionary = node as PdfCosDictionaryContainer;

                        // tk is the container's /Type text as returned by EditComponent. A
                        // container typed /Page or /Pages is neither recorded nor expanded, and
                        // because it is never marked, each further reference to it is popped and
                        // skipped again.
                        string tk = cosDictionary.EditComponent("/Type", "");

                        if (tk != "/Page" && tk != "/Pages")
                        {
                            // Same pop-time visited check as in EnableNode.
                            if (!visitedDictionaries.ContainsKey(cosDictionary))
                            {
                                visitedDictionaries[cosDictionary] = true;


                                string[] nodekeys = cosDictionary.Keys;

                                for (int i = 0; i < nodekeys.Length; ++i)
                                {
                                    node = cosDictionary[nodekeys[i]];

                                    switch (node.Type)
                                    {
                                        case PdfCosObjectType.Array:
                                        case PdfCosObjectType.CosContainer:
                                        case PdfCosObjectType.Dictionary:
                                            nodeStack.Push(node);
                                            break;
                                        case PdfCosObjectType.Cos:
                                            if (!visitedDictionaries.ContainsKey(node as PdfCosDictionaryContainer))
                                            {
                                                nodeStack.Push(node);
                                            }
                                            break;
                                    }
                                }
                            }
                        }

                        break;

                    // Direct dictionaries and arrays are walked exactly as in EnableNode; the
                    // /Type filter applies only to Cos containers, so a direct dictionary typed
                    // /Page is still expanded.
                    case PdfCosObjectType.Dictionary:
                        {
                            PdfCosDictionary dictionary = node as PdfCosDictionary;
                            string[] nodekeys = dictionary.Keys;

                            for (int i = 0; i < nodekeys.Length; ++i)
                            {
                                node = dictionary[nodekeys[i]];

                                switch (node.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        nodeStack.Push(node);
                                        break;
                                    case PdfCosObjectType.Cos:
                                        if (!visitedDictionaries.ContainsKey(node as PdfCosDictionaryContainer))
                                        {
                                            nodeStack.Push(node);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    case PdfCosObjectType.Array:
                        {
                            PdfCosArray childArray = node as PdfCosArray;

                            for (int i = 0; i < childArray.Length; i++)
                            {
                                node = childArray[i];
                                switch (node.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        nodeStack.Push(node);
                                        break;
                                    case PdfCosObjectType.Cos:
                                        if (!visitedDictionaries.ContainsKey(node as PdfCosDictionaryContainer))
                                        {
                                            nodeStack.Push(node);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }
            }

            // Puts a /Type back on the root; it is PdfNames.Page regardless of the value the root
            // held before the call.
            currentUserData[PdfNames.Type] = PdfNames.Page;
            return visitedDictionaries;
        }
    }
}
