/*
 * Combines PDF inputs into one document by keeping the first appended file as the master and
 * grafting every later file's catalog content onto it. On the first AppendFile the master's page
 * tree root is wrapped under a new Pages node; each later file's root is flattened with
 * ClipPageTree and added as a further kid, with Count summed. Outlines, optional content and
 * AcroForm fields of later files are spliced into the master's catalog entries. Destination,
 * JavaScript and embedded-file names from every file accumulate in three shared trees and become a
 * Names dictionary only in Save, which needs at least one prior AppendFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Utilities
{
    /// <summary>
    /// Used to combine PDF files
    /// </summary>
    public class PdfMerger
    {
        /// <summary>
        /// Master document: null until the first AppendFile, then the object every later file is
        /// merged into and the one Save writes out.
        /// </summary>
        PdfFile mergedFile;

        /// <summary>
        /// Name entries accumulated across all appended files, including the first; read only by
        /// BuildNamesDictionary during Save.
        /// </summary>
        PdfNameTree destinationNames;
        PdfNameTree javaScriptNames;
        PdfNameTree embeddedFileNames;

        /// <summary>
        /// PdfMerger CTOR
        /// </summary>
        public PdfMerger()
        {
            // Each tree starts on a fresh container holding an empty Names array, so
            // CollectNameTree always has a target to add into.
            destinationNames = new PdfNameTree(new PdfCosDictionaryContainer(PdfNames.Names, new PdfCosArray()));
            javaScriptNames = new PdfNameTree(new PdfCosDictionaryContainer(PdfNames.Names, new PdfCosArray()));
            embeddedFileNames = new PdfNameTree(new PdfCosDictionaryContainer(PdfNames.Names, new PdfCosArray()));
        }

        #region public

        /// <summary>
        /// Combines Pdf file stream and save it in the provided output stream
        /// </summary>
        /// <param name="output">Output destination stream for the merged PDF file</param>
        /// <param name="input">List of Pdf file streams to be merged</param>
        public static void MergeFiles(Stream output, params Stream[] input)
        {
            // Rejected before any merger is created, so an empty call writes nothing to output.
            if (input == null || input.Length == 0)
            {
                throw new ArgumentException("inputFiles cannot be null or empty");
            }

            // Files are appended in array order, so the first stream becomes the master and its
            // pages come first; no password is passed to any of them.
            PdfMerger merger = new PdfMerger();

            for (int index = 0; index < input.Length; index++)
            {
                merger.AppendFile(input[index]);
            }

            // Saved with the default arguments: no security handler and no object compression.
            merger.Save(output);
        }

        /// <summary>
        /// Saves combined Pdf file into output stream
        /// </summary>
        /// <param name="output">Output destination stream for the merged PDF file</param>
        /// <param name="securityHandler">An instance of PdfSecurityHandler for encryption</param>
        /// <param name="enableObjectCompression">Compress PDF objects</param>
        public void Save(Stream output, PdfSecurityHandler securityHandler = null, bool enableObjectCompression = false)
        {
            //Generate ID
            System.Random random = new Random();
            // Sixteen random bytes serve as the file ID; the same array goes to the security
            // handler and to DeployFile, so both see one ID.
            byte[] idBytes = new byte[16];
            random.NextBytes(idBytes);

            //Assemble Named Destinations
            PdfCosDictionary namesDict = BuildNamesDictionary();

            // The Names entry is replaced only when ReduceNode reports a nonzero count; otherwise
            // the master's existing catalog Names entry, if any, stays as it was.
            if (namesDict.ReduceNode.Count != 0)
            {
                mergedFile.FormatClient[PdfNames.Names] = namesDict;
            }

            //Prepare keys/IDs
            if (securityHandler != null)
            {
                // The ID bytes are assigned before DisconnectGroup is called, and the same bytes
                // are then passed to DeployFile.
                securityHandler.ReplaceActivity = idBytes;
                securityHandler.DisconnectGroup();
            }

            //Save to file
            mergedFile.DeployFile(output, idBytes, securityHandler, enableObjectCompression);
        }

        /// <summary>
        /// Appends an input file for merging
        /// </summary>
        /// <param name="input">Pdf file input stream</param>
        /// <param name="password">Password if Pdf file is encrypted</param>
        public void AppendFile(Stream input, string password = null)
        {
            //Open file as is, every object loaded, so the whole tree is written out again.
            PdfFile newFile = new PdfFile(input, password, null);

            //Initialize the document
            if (mergedFile == null)
            {
                // The first file is not copied: it becomes the master, and its own outlines,
                // optional content and AcroForm stay in place.
                mergedFile = newFile;
                // The original page tree root, which will become the only kid of a new root built
                // below.
                PdfCosDictionary firstPageRoot = mergedFile.FormatClient[PdfNames.Pages] as PdfCosDictionary;

                //Initialize root nodes
                PdfCosDictionaryContainer root = new PdfCosDictionaryContainer();
                root[PdfNames.Type] = PdfNames.Pages;
                // The new root starts with the first file's page count, defaulting to 0 when Count
                // is absent; for example, a 12-page first file gives Count 12 and Kids holding
                // just the old root.
                root[PdfNames.Count] = new PdfCosNumber(firstPageRoot.RegisterMemory(PdfNames.Count, 0));

                // MergePages later reads this Kids array from the catalog's Pages entry and
                // appends each further file's root to it.
                PdfCosArray kids = new PdfCosArray();
                kids.Add(firstPageRoot);

                root[PdfNames.Kids] = kids;

                // Every leaf page of the first file is wrapped before the root is reparented; null
                // arguments mean no boxes are inherited from above the old root.
                ClipPageTree(firstPageRoot, null, null);

                //Update child and root parent
                firstPageRoot[PdfNames.Parent] = root;
                // From here the catalog's Pages entry is the wrapper root, which is what
                // MergePages reads as its target.
                mergedFile.FormatClient[PdfNames.Pages] = root;

                //Update Named Destination Tree
                PdfCosDictionary nameTree = mergedFile.FormatClient[PdfNames.Names] as PdfCosDictionary;
                // The first file's names are collected too; CollectNameTree ignores a missing
                // Names dictionary or a missing key.
                CollectNameTree(destinationNames, nameTree, PdfNames.Dests);
                CollectNameTree(javaScriptNames, nameTree, PdfNames.JavaScript);
                CollectNameTree(embeddedFileNames, nameTree, PdfNames.EmbeddedFiles);

                // The return skips the merge steps below, which need an existing master to merge
                // into.
                return;
            }

            //Merge current to master
            MergePages(mergedFile, newFile);
            MergeOutlines(mergedFile, newFile);
            MergeOptionalContent(mergedFile, newFile);

            // Names from this file are added to the same three trees filled by the first file.
            PdfCosDictionary nextNameDict = newFile.FormatClient[PdfNames.Names] as PdfCosDictionary;
            CollectNameTree(destinationNames, nextNameDict, PdfNames.Dests);
            CollectNameTree(javaScriptNames, nextNameDict, PdfNames.JavaScript);
            CollectNameTree(embeddedFileNames, nextNameDict, PdfNames.EmbeddedFiles);

            // Form fields come last; merging them can rewrite page Annots entries of both files.
            MergeAcroForms(mergedFile, newFile);
        }
        #endregion

        #region internal
        /// <summary>
        /// Adds the source file's whole page tree as one more kid of the master's wrapper root, so
        /// the result is a two-level tree: wrapper, then each file's original root.
        /// </summary>
        private void MergePages(PdfFile targetFile, PdfFile sourceFile)
        {
            //Read existing
            PdfCosDictionary currentPageRoot = targetFile.FormatClient[PdfNames.Pages] as PdfCosDictionary;
            PdfCosDictionary newPageRoot = sourceFile.FormatClient[PdfNames.Pages] as PdfCosDictionary;

            //Flatten new page root
            ClipPageTree(newPageRoot, null, null);

            //Get the page counts
            int currentPageCount = currentPageRoot.RegisterMemory(PdfNames.Count, 0);
            // Counts are summed; for example, a master at 12 pages plus a 5-page file sets the
            // wrapper's Count to 17.
            int newPageCount = newPageRoot.RegisterMemory(PdfNames.Count, 0);
            currentPageCount += newPageCount;
            currentPageRoot[PdfNames.Count] = new PdfCosNumber(currentPageCount);

            //Add new page root to kids
            PdfCosArray kids = currentPageRoot[PdfNames.Kids] as PdfCosArray;
            // The source root gets the wrapper as Parent so it points back into the merged tree.
            kids.Add(newPageRoot);
            newPageRoot[PdfNames.Parent] = currentPageRoot;
        }

        /// <summary>
        /// Walks a page tree depth-first, carrying the nearest MediaBox and CropBox down so each
        /// leaf page receives the boxes it inherits. A node's own box overrides the inherited one;
        /// for example, with MediaBox on the root and CropBox on one page, that page is clipped by
        /// its CropBox and its siblings by the root MediaBox.
        /// </summary>
        private void ClipPageTree(PdfCosDictionary node, PdfCosArray mediaBox, PdfCosArray cropBox)
        {
            // Kids entries that are not dictionaries arrive here as null and are skipped.
            if (node == null) return;

            if (node[PdfNames.MediaBox] != null)
            {
                mediaBox = node[PdfNames.MediaBox] as PdfCosArray;
            }

            if (node[PdfNames.CropBox] != null)
            {
                cropBox = node[PdfNames.CropBox] as PdfCosArray;
            }

            // A node without a Kids array is treated as a page leaf and gets its contents wrapped.
            PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
            if (kids != null)
            {
                for (int i = 0; i < kids.Length; i++)
                {
                    ClipPageTree(kids[i] as PdfCosDictionary, mediaBox, cropBox);
                }
            }
            else
            {
                //This is a leaf, stamp area
                AllocateDrive(node, mediaBox, cropBox);
            }
        }

        /// <summary>
        /// Normalizes the page's Contents to an array, then puts a new stream holding " q\n" first
        /// and a new stream holding " Q\n" last. Because q and Q save and restore graphics state,
        /// state set by the page's own streams is restored at the end of the page.
        /// </summary>
        internal void AllocateDrive(PdfCosDictionary page, PdfCosArray mediaBox, PdfCosArray cropBox)
        {
            PdfCosArray existingContents = page[PdfNames.Contents] as PdfCosArray;
            if (existingContents == null)
            {
                // A single content stream is moved into the new array; a page with no contents
                // gets an array holding only the two new streams.
                existingContents = new PdfCosArray();
                PdfCosStream originalContents = page[PdfNames.Contents] as PdfCosStream;
                if (originalContents != null)
                {
                    existingContents.Add(originalContents);
                }
                page[PdfNames.Contents] = existingContents;
            }

            //Insert before
            PdfCosStream existingContentsBefore = new PdfCosStream();
            existingContentsBefore.InternalStream = new PdfBlockStream();
            ControlSerializer.AddToolbar(existingContentsBefore.InternalStream, " q\n");
            // Inserted at index 0 so it runs before every existing content stream.
            existingContents.Insert(0, existingContentsBefore);

            //Insert after
            PdfCosStream existingContentsAfter = new PdfCosStream();
            existingContentsAfter.InternalStream = new PdfBlockStream();
            ControlSerializer.AddToolbar(existingContentsAfter.InternalStream, " Q\n");

            // CropBox is preferred; MediaBox is used only when no CropBox was found on the page or
            // its ancestors.
            PdfStandardRectangle clipBox = new PdfStandardRectangle(cropBox != null ? cropBox : mediaBox);
            // The closing stream is passed to ControlSerializer.CopyMenuItem together with this
            // box before being appended as the last content stream.
            ControlSerializer.CopyMenuItem(existingContentsAfter, clipBox);
            existingContents.Add(existingContentsAfter);
        }

        /// <summary>
        /// Appends the source file's top-level outline items after the master's last top-level item
        /// and reparents them to the master's outline root.
        /// </summary>
        private void MergeOutlines(PdfFile targetFile, PdfFile sourceFile)
        {
            //Read existing
            PdfCosDictionary currentOutlines = targetFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
            PdfCosDictionary newOutlines = sourceFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;

            //Copy outlines
            if (currentOutlines == null)
            {
                // With no master outlines, the source's entry is adopted as is, which also sets it
                // to null when the source has none.
                targetFile.FormatClient[PdfNames.Outlines] = newOutlines;
                return;
            }

            if (newOutlines != null)
            {
                //merge outlines
                PdfCosDictionary currentFirst = currentOutlines[PdfNames.Last] as PdfCosDictionary;
                if (currentFirst == null)
                {
                    // Master outlines without a Last item are replaced by the source's outline
                    // root.
                    targetFile.FormatClient[PdfNames.Outlines] = newOutlines;
                    return;
                }

                PdfCosDictionary newFirst = newOutlines[PdfNames.First] as PdfCosDictionary;
                if (newFirst != null)
                {
                    //Get the kids counts
                    int currentOutlineCount = currentOutlines.RegisterMemory(PdfNames.Count, 0);
                    // Counts are added as read; for example, 3 plus 4 gives 7.
                    int newOutlineCount = newOutlines.RegisterMemory(PdfNames.Count, 0); ;
                    currentOutlineCount += newOutlineCount;
                    currentOutlines[PdfNames.Count] = new PdfCosNumber(currentOutlineCount);

                    currentFirst[PdfNames.Next] = newFirst;
                    newFirst[PdfNames.Prev] = currentFirst;

                    // The master root's Last now points at the source's last item, keeping First
                    // and Last at the two ends of the joined chain.
                    currentOutlines[PdfNames.Last] = newOutlines[PdfNames.Last];
                    // Walks the source's top-level chain through Next, so every moved item points
                    // to the master root rather than to the source's outline root.
                    while (newFirst != null)
                    {
                        newFirst[PdfNames.Parent] = currentOutlines;
                        newFirst = newFirst[PdfNames.Next] as PdfCosDictionary;
                    }
                }
            }
        }

        /// <summary>
        /// Merges the source's optional content properties into the master's: adopted whole when
        /// the master has none, otherwise OCGs and Configs are concatenated and the default
        /// configuration D is combined entry by entry.
        /// </summary>
        private void MergeOptionalContent(PdfFile targetFile, PdfFile sourceFile)
        {
            //Read existing
            PdfCosDictionary currentOcProperties = targetFile.FormatClient[PdfNames.OCProperties] as PdfCosDictionary;
            PdfCosDictionary newOcProperties = sourceFile.FormatClient[PdfNames.OCProperties] as PdfCosDictionary;

            //Copy OCProperties
            if (newOcProperties != null)
            {
                //Merge ocproperties
                if (currentOcProperties == null)
                {
                    targetFile.FormatClient[PdfNames.OCProperties] = newOcProperties;
                }
                else
                {
                    //merge ocgs
                    PdfCosArray currentOcgs = currentOcProperties[PdfNames.OCGs] as PdfCosArray;
                    PdfCosArray newOcgs = newOcProperties[PdfNames.OCGs] as PdfCosArray;
                    if (newOcgs != null)
                    {
                        if (currentOcgs == null)
                        {
                            currentOcProperties[PdfNames.OCGs] = newOcgs;
                        }
                        else
                        {
                            for (int i = 0; i < newOcgs.Length; i++)
                            {
                                // Groups are appended without checking for duplicates.
                                currentOcgs.Add(newOcgs[i]);
                            }
                        }
                    }

                    //merge d - this is required
                    PdfCosDictionary currentD = currentOcProperties[PdfNames.D] as PdfCosDictionary;
                    PdfCosDictionary newD = newOcProperties[PdfNames.D] as PdfCosDictionary;
                    if (newD != null)
                    {
                        if (currentD == null)
                        {
                            currentOcProperties[PdfNames.D] = newD;
                        }
                        else
                        {
                            //Merge Ocg kins
                            MergeOptionalContentConfig(currentD, newD);
                        }
                    }

                    //merge configs
                    PdfCosArray currentConfigs = currentOcProperties[PdfNames.Configs] as PdfCosArray;
                    PdfCosArray newConfigs = newOcProperties[PdfNames.Configs] as PdfCosArray;
                    if (newConfigs != null)
                    {
                        if (currentConfigs == null)
                        {
                            currentOcProperties[PdfNames.Configs] = newConfigs;
                        }
                        else
                        {
                            currentConfigs.AddRange(newConfigs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Combines two optional content configurations: single-valued entries keep the master's
        /// value and take the source's only when missing, while array entries are concatenated. For
        /// example, master BaseState ON with source OFF stays ON, and ON arrays of 2 and 3 items
        /// become one of 5.
        /// </summary>
        private void MergeOptionalContentConfig(PdfCosDictionary target, PdfCosDictionary source)
        {
            CopyIfMissing(target, source, PdfNames.Name);
            CopyIfMissing(target, source, PdfNames.Creator);
            CopyIfMissing(target, source, PdfNames.BaseState);
            MergeArrays(target, source, PdfNames.ON);
            MergeArrays(target, source, PdfNames.OFF);
            CopyIfMissing(target, source, PdfNames.Intent);
            MergeArrays(target, source, PdfNames.AS);
            MergeArrays(target, source, PdfNames.Order);
            CopyIfMissing(target, source, PdfNames.ListMode);
            MergeArrays(target, source, PdfNames.RBGroups);
            MergeArrays(target, source, PdfNames.Locked);
        }

        /// <summary>
        /// The target's value wins; the source's value is copied only when the target has no entry
        /// for the key.
        /// </summary>
        private void CopyIfMissing(PdfCosDictionary target, PdfCosDictionary source, PdfCosName key)
        {
            PdfCosObject currentObj = target[key];
            PdfCosObject newObj = source[key];
            if (newObj != null)
            {
                if (currentObj == null)
                {
                    target[key] = newObj;
                }
            }
        }

        /// <summary>
        /// Concatenates the source array onto the target's; when the target entry is missing or not
        /// an array, the source array replaces it, and a non-array source entry is ignored.
        /// </summary>
        private void MergeArrays(PdfCosDictionary target, PdfCosDictionary source, PdfCosName key)
        {
            PdfCosArray currentArray = target[key] as PdfCosArray;
            PdfCosArray newArray = source[key] as PdfCosArray;
            if (newArray != null)
            {
                if (currentArray == null)
                {
                    target[key] = newArray;
                }
                else
                {
                    currentArray.AddRange(newArray);
                }
            }
        }

        /// <summary>
        /// Adds entries from one file's name tree under the given key into the accumulated tree,
        /// calling NavigateQueue on a wrapper of the source node before GenerateBitmap; does
        /// nothing when the Names dictionary or key is absent.
        /// </summary>
        private void CollectNameTree(PdfNameTree tree, PdfCosDictionary names, PdfCosName key)
        {
            if (names != null)
            {
                PdfCosDictionary nameNode = names[key] as PdfCosDictionary;
                if (nameNode != null)
                {
                    PdfNameTree sourceTree = new PdfNameTree(nameNode);
                    sourceTree.NavigateQueue();
                    tree.GenerateBitmap(sourceTree);
                }
            }
        }

        /// <summary>
        /// Builds the catalog Names dictionary from the three accumulated trees, running the same
        /// ToggleSelection and BatchBuildView sequence on each tree for which IncreaseDeployment
        /// returns false, and storing its AddToolbar value under the matching key.
        /// </summary>
        private PdfCosDictionary BuildNamesDictionary()
        {
            PdfCosDictionary namesDict = new PdfCosDictionary();

            if (!destinationNames.IncreaseDeployment())
            {
                destinationNames.ToggleSelection();
                destinationNames.BatchBuildView(32);
                namesDict[PdfNames.Dests] = destinationNames.AddToolbar;
            }

            if (!javaScriptNames.IncreaseDeployment())
            {
                javaScriptNames.ToggleSelection();
                javaScriptNames.BatchBuildView(32);
                namesDict[PdfNames.JavaScript] = javaScriptNames.AddToolbar;
            }

            if (!embeddedFileNames.IncreaseDeployment())
            {
                embeddedFileNames.ToggleSelection();
                embeddedFileNames.BatchBuildView(32);
                namesDict[PdfNames.EmbeddedFiles] = embeddedFileNames.AddToolbar;
            }

            return namesDict;
        }

        /// <summary>
        /// Merges the source's form fields into the master's: the whole AcroForm is adopted when
        /// the master has none, otherwise each top-level source field is matched by name against
        /// the master's Fields array, which is created if missing.
        /// </summary>
        private void MergeAcroForms(PdfFile targetFile, PdfFile sourceFile)
        {
            //Read existing
            PdfCosDictionary oldAcroForm = targetFile.FormatClient[PdfNames.AcroForm] as PdfCosDictionary;
            PdfCosDictionary newAcroForm = sourceFile.FormatClient[PdfNames.AcroForm] as PdfCosDictionary;

            //Copy AcroForm
            if (newAcroForm != null)
            {
                //Merge acroforms
                if (oldAcroForm == null)
                {
                    targetFile.FormatClient[PdfNames.AcroForm] = newAcroForm;
                    return;
                }

                //merge fields
                PdfCosArray fields = oldAcroForm[PdfNames.Fields] as PdfCosArray;
                if (fields == null)
                {
                    fields = new PdfCosArray();
                    oldAcroForm[PdfNames.Fields] = fields;
                }

                PdfCosArray newFields = newAcroForm[PdfNames.Fields] as PdfCosArray;
                if (newFields != null && newFields.Length > 0)
                {
                    //Merge newFields into oldFields
                    for (int fieldIndex = 0; fieldIndex < newFields.Length; fieldIndex++)
                    {
                        MergeField(newFields[fieldIndex] as PdfCosDictionary, fields);
                    }
                }
            }
        }

        /// <summary>
        /// Places one source field into a fields array, combining it with the first entry that has
        /// the same T value. Both with kids: each source kid is merged into the existing kids, one
        /// level down. Otherwise leaves are turned into parents and the source's kids are appended
        /// to the existing field's kids. For example, two files each with a leaf field "Name" end
        /// as one "Name" parent with two widget kids.
        /// </summary>
        private void MergeField(PdfCosDictionary field, PdfCosArray fields)
        {
            if (field == null) return;

            string newName;
            string fieldName = field.GetKeyValueAsString(PdfNames.T, null);

            // A field whose T reads as an empty string is appended without any matching.
            if (fieldName == "")
            {
                fields.Add(field);
                return;
            }

            bool found = false;

            for (int index2 = 0; index2 < fields.Length; index2++)
            {
                PdfCosDictionary dict = fields[index2] as PdfCosDictionary;

                newName = dict.GetKeyValueAsString(PdfNames.T, null);
                if (newName == fieldName)
                {
                    //Merge kids
                    PdfCosArray kids1 = field[PdfNames.Kids] as PdfCosArray;
                    PdfCosArray kids2 = dict[PdfNames.Kids] as PdfCosArray;

                    if (kids1 != null && kids2 != null)
                    {
                        for (int kidIndex = 0; kidIndex < kids1.Length; kidIndex++)
                        {
                            // Recursion places each source kid into the existing field's Kids
                            // array, matching names at that level.
                            MergeField(kids1[kidIndex] as PdfCosDictionary, kids2);
                        }
                    }
                    else if (kids1 == null && kids2 == null)
                    {
                        //both are leaves
                        //convert both into parents 

                        //update existing field annots
                        FunctionDictionary.DeleteDrive(dict);
                        // ReplaceWidgetAnnotation reads Kids[0], so it relies on DeleteDrive
                        // having given the field a Kids array.
                        ReplaceWidgetAnnotation(dict);

                        //update new field annots
                        FunctionDictionary.DeleteDrive(field);
                        ReplaceWidgetAnnotation(field);

                        //merge
                        kids1 = field[PdfNames.Kids] as PdfCosArray;
                        kids2 = dict[PdfNames.Kids] as PdfCosArray;
                        // The source field dictionary itself is not added; only its kids move
                        // under the existing field.
                        kids2.AddRange(kids1);
                    }
                    else if (kids1 == null && kids2 != null)
                    {
                        //convert leaf to parent
                        FunctionDictionary.DeleteDrive(field);
                        ReplaceWidgetAnnotation(field);

                        //merge
                        kids1 = field[PdfNames.Kids] as PdfCosArray;
                        kids2.AddRange(kids1);
                    }
                    else
                    {
                        //kids1!=null
                        //kids2 == null
                        //convert leaf to parent
                        //merge
                        FunctionDictionary.DeleteDrive(dict);
                        ReplaceWidgetAnnotation(dict);

                        kids2 = dict[PdfNames.Kids] as PdfCosArray;
                        kids2.AddRange(kids1);
                    }

                    found = true;
                    break;
                }
            }

            // No name matched, so the field is appended whole to this level, either the top-level
            // Fields array or a parent's Kids during recursion.
            if (found == false)
            {
                //Not found add it
                fields.Add(field);
            }
        }

        /// <summary>
        /// After a field becomes a parent, points its page's annotation list at the field's first
        /// kid instead of the field. Looks up the page through the widget's P entry and replaces
        /// only the first Annots entry equal to the field; nothing happens when P is missing.
        /// </summary>
        private void ReplaceWidgetAnnotation(PdfCosDictionary field)
        {
            PdfCosArray annots;

            PdfCosArray kids = field[PdfNames.Kids] as PdfCosArray;
            PdfCosDictionary widget = kids[0] as PdfCosDictionary;
            PdfCosDictionary pageObj = widget[PdfNames.P] as PdfCosDictionary;
            if (pageObj != null)
            {
                annots = pageObj[PdfNames.Annots] as PdfCosArray;
                if (annots == null)
                {
                    // A page without Annots receives a new empty array; the loop then finds
                    // nothing to replace.
                    annots = new PdfCosArray();
                    pageObj[PdfNames.Annots] = annots;
                }

                for (int i = 0; i < annots.Length; i++)
                {
                    if (annots[i] == field)
                    {
                        annots[i] = widget;
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
