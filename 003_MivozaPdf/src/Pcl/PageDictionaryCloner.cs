/*
 * Makes a copy of a page dictionary that can be edited without changing the source's top-level
 * entries, annotation array or content array. ClonePageDictionary copies the dictionary first and
 * then puts fresh Annots and Contents arrays on that copy. The order matters: run on the source
 * dictionary, those two steps would replace the arrays of the original page. The copies go one
 * level deep, and anything below those arrays is assigned as it is.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Pcl
{
    internal class PageDictionaryCloner
    {
        public PageDictionaryCloner()
        {
        }

        internal static PdfCosDictionary ClonePageDictionary(PdfCosDictionary pageDictionary)
        {
            pageDictionary = CloneDictionary(pageDictionary);
            CloneAnnotations(pageDictionary);
            CloneContents(pageDictionary);
            return pageDictionary;
        }

        /// <summary>
        /// The new dictionary keeps the container subtype when the source is a
        /// PdfCosDictionaryContainer. Every key is taken from ReduceNode, and each value is
        /// assigned as it is rather than copied.
        /// </summary>
        internal static PdfCosDictionary CloneDictionary(PdfCosDictionary sourceDictionary)
        {
            PdfCosDictionary newDictionary = sourceDictionary is PdfCosDictionaryContainer ? new PdfCosDictionaryContainer() : new PdfCosDictionary();
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in sourceDictionary.ReduceNode)
            {
                newDictionary[pair.Key] = pair.Value;
            }

            return newDictionary;
        }

        /// <summary>
        /// Annotations held directly as dictionaries get their own copy, while ContextStack entries
        /// are added as the same object. Entries of any other type are left out of the new array,
        /// and a page without an Annots array is unchanged.
        /// </summary>
        internal static void CloneAnnotations(PdfCosDictionary pageDictionary)
        {
            PdfCosArray annots = pageDictionary[PdfNames.Annots] as PdfCosArray;
            if (annots != null)
            {
                PdfCosArray newAnnots = new PdfCosArray();
                for (int i = 0; i < annots.Length; i++)
                {
                    PdfCosDictionary annot = annots[i] as PdfCosDictionary;
                    if (annot != null)
                    {
                        annot = CloneDictionary(annot);
                        newAnnots.Add(annot);
                    }
                    else
                    {
                        ContextStack indirect = annots[i] as ContextStack;
                        if (indirect != null)
                        {
                            newAnnots.Add(indirect);
                        }
                    }
                }

                pageDictionary[PdfNames.Annots] = newAnnots;
            }
        }

        /// <summary>
        /// The new array holds the same entries, so inserting or removing entries later does not
        /// alter the source array.
        /// </summary>
        internal static void CloneContents(PdfCosDictionary pageDictionary)
        {
            PdfCosArray contentArray = pageDictionary[PdfNames.Contents] as PdfCosArray;
            if (contentArray != null)
            {
                PdfCosArray newContentArray = new PdfCosArray();
                for (int i = 0; i < contentArray.Length; i++)
                {
                    newContentArray.Add(contentArray[i]);
                }

                pageDictionary[PdfNames.Contents] = newContentArray;
            }
        }
    }
}
