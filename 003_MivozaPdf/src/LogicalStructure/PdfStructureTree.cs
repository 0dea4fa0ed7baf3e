/*
 * Builds and maintains the structure tree root dictionary of a PdfFixedDocument, either wrapping
 * one read from a file or creating a new one, and writes each wrapper property (root elements, id
 * map, role map, class map) back into that dictionary when it is set. MapObjectReference only
 * records which structure element an image, form XObject or annotation belongs to. Complete later
 * gives each recorded object a StructParent key and files its element in the parent tree, then
 * walks every page, and recursively every form XObject in its resources, moving marked-content
 * pairs into parent tree arrays. Keys come from the ParentTreeNextKey counter, which Complete
 * advances and writes back, so Complete should run after all mappings and once PdfDocument is set.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents the Structure Tree for PdfFixedDocument.
    /// </summary>
    public class PdfStructureTree
    {
        //===================================
        // private fields
        PdfCosDictionary cosDictionary;
        /// <summary>
        /// Set through the PdfDocument property; Complete reads this document's pages, so it has to
        /// be assigned before Complete runs.
        /// </summary>
        PdfFixedDocument pdfDocument;

        /// <summary>
        /// Wrappers for the optional IDTree, RoleMap and ClassMap entries; each stays null when its
        /// entry is absent or is not a dictionary.
        /// </summary>
        PdfIdMap idTree;
        PdfRoleMap roleMap;
        PdfAttributeClassMap attributeClassMap;

        /// <summary>
        /// Either a single PdfStructureElement or a PdfStructureElementCollection, matching whether
        /// K holds a dictionary or an array; null when K is missing or holds another type.
        /// </summary>
        IPdfStructureElement structureElementsRoot;
        /// <summary>
        /// Pending mappings keyed by the mapped object's own dictionary, so mapping the same object
        /// twice keeps only the last element; Complete turns each pair into a StructParent key and
        /// a parent tree entry.
        /// </summary>
        Dictionary<PdfCosDictionary, PdfStructureElement> dictionary;

        /// <summary>
        /// Wrapper around the parent tree; when a new one is made, its AddToolbar object is what
        /// gets stored under ParentTree.
        /// </summary>
        VectorInvoker ParentTreeDictionary;

        //==================================
        // constructors
        internal PdfStructureTree(PdfCosDictionary cosDictionary, PdfFixedDocument pdfDocument)
        {
            // The reading constructor creates an empty ParentTreeDictionary when the file has no
            // parent tree, so Complete can register keys.
            this.cosDictionary = cosDictionary;
            this.dictionary = new Dictionary<PdfCosDictionary, PdfStructureElement>();

            // get root
            PdfCosObject structureElementObject = cosDictionary[PdfNames.K];

            PdfCosDictionary structureElementCosDictionary;
            PdfCosArray structureElementCosArray;

            // K may hold a single element dictionary or an array of elements; any other object
            // type leaves the root null.
            if (structureElementObject != null)
            {
                structureElementCosDictionary = structureElementObject as PdfCosDictionary;
                if (structureElementCosDictionary != null)
                {
                    this.structureElementsRoot = new PdfStructureElement(structureElementCosDictionary, pdfDocument);
                }
                else
                {
                    structureElementCosArray = structureElementObject as PdfCosArray;
                    if (structureElementCosArray != null)
                    {
                        this.structureElementsRoot = new PdfStructureElementCollection(structureElementCosArray, pdfDocument);
                    }
                }
            }

            // parent tree
            PdfCosDictionary parentTreeDictionary = cosDictionary[PdfNames.ParentTree] as PdfCosDictionary;

            // An existing parent tree dictionary is handed to the wrapper rather than replaced by
            // a new one.
            if (parentTreeDictionary != null)
            {
                this.ParentTreeDictionary = new VectorInvoker(parentTreeDictionary);
            }
            else
            {
                this.ParentTreeDictionary = new VectorInvoker();
                this.cosDictionary[PdfNames.ParentTree] = ParentTreeDictionary.AddToolbar;
            }

            // id map
            PdfCosDictionary idTreeDictionary = cosDictionary[PdfNames.IDTree] as PdfCosDictionary;

            // IDTree, RoleMap and ClassMap are optional; when one is absent its property returns
            // null until a caller sets it.
            if (idTreeDictionary != null)
            {
                this.idTree = new PdfIdMap(idTreeDictionary);
            }

            // role map
            PdfCosDictionary roleMapDictionary = cosDictionary[PdfNames.RoleMap] as PdfCosDictionary;

            if (roleMapDictionary != null)
            {
                this.roleMap = new PdfRoleMap(roleMapDictionary);
            }

            // attribute class map
            PdfCosDictionary attributeClassMapDictionary = cosDictionary[PdfNames.ClassMap] as PdfCosDictionary;

            if (attributeClassMapDictionary != null)
            {
                this.attributeClassMap = new PdfAttributeClassMap(attributeClassMapDictionary);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PdfStructureTree class.
        /// </summary>
        public PdfStructureTree()
        {
            // A new tree starts typed as StructTreeRoot, with next key 0 and an empty parent tree
            // already attached, so Complete numbers from zero.
            this.cosDictionary = new PdfCosDictionaryContainer();

            this.cosDictionary[PdfNames.Type] = PdfNames.StructTreeRoot;
            this.cosDictionary[PdfNames.ParentTreeNextKey] = new PdfCosNumber(0);
            this.ParentTreeDictionary = new VectorInvoker();
            this.cosDictionary[PdfNames.ParentTree] = ParentTreeDictionary.AddToolbar;

            this.dictionary = new Dictionary<PdfCosDictionary, PdfStructureElement>();
        }

        //==================================
        // properties

        #region internal properties

        internal PdfCosDictionary CosDictionary
        {
            get 
            { 
                return this.cosDictionary; 
            }
        }


        /// <summary>
        /// Must be set before Complete, which walks this document's pages.
        /// </summary>
        internal PdfFixedDocument PdfDocument
        {
            get
            {
                return this.pdfDocument;
            }
            set
            {
                this.pdfDocument = value;
            }
        }

        #endregion internal properties

        #region public properties

        /// <summary>
        /// Gets or sets the structure element used as the root structure element in this structure tree.
        /// The value can be instance of <see cref="Mivoza.Pdf.LogicalStructure.PdfStructureElement">PdfStructureElement</see> or <see cref="Mivoza.Pdf.LogicalStructure.PdfStructureElementCollection">PdfStructureElementCollection</see>.
        /// </summary>
        public IPdfStructureElement StructureElements
        {
            get
            {
                return this.structureElementsRoot;
            }
            // Setting the root rewrites K and sets ToggleSelection on the new root to this tree's
            // dictionary; null removes K.
            set
            {
                this.structureElementsRoot = value;

                if (structureElementsRoot != null)
                {
                    PdfStructureElement structureElement = value as PdfStructureElement;

                    if (structureElement != null)
                    {
                        this.cosDictionary[PdfNames.K] = structureElement.CosDictionary;
                        structureElement.ToggleSelection = cosDictionary;
                    }
                    else
                    {
                        PdfStructureElementCollection structureElementCollection = value as PdfStructureElementCollection;
                        if (structureElementCollection != null)
                        {
                            this.cosDictionary[PdfNames.K] = structureElementCollection.ResolveReference;
                            structureElementCollection.ToggleSelection = cosDictionary;

                            // Every item in the collection gets the tree dictionary as well, not
                            // only the collection wrapper.
                            for (int i = 0; i < structureElementCollection.Count; ++i)
                            {
                                structureElementCollection[i].ToggleSelection = cosDictionary;
                            }
                        }
                    }
                }
                else
                {
                    this.cosDictionary[PdfNames.K] = null;
                }
            }
        }
        #endregion public properties
 

        /// <summary>
        /// Gets or sets the id map in this structure tree.
        /// </summary>
        public PdfIdMap IdentifierMap
        {
            get
            {
                return this.idTree;
            }
            set
            {
                // The wrapper and the IDTree entry are kept in step; null removes the entry.
                this.idTree = value;
                this.cosDictionary[PdfNames.IDTree] = (this.idTree != null) ? this.idTree.DisconnectServer : null;
            }
        }

        #region internal properties

        internal VectorInvoker ParentTree
        {
            get
            {
                return ParentTreeDictionary;
            }
        }

        /// <summary>
        /// The ParentTreeNextKey counter, read through RegisterMemory with 0 as the second argument
        /// and written back as a number; Complete advances it past every key it hands out.
        /// </summary>
        internal int NextKey
        {
            get
            {
                return cosDictionary.RegisterMemory(PdfNames.ParentTreeNextKey, 0);
            }
            set
            {
                cosDictionary[PdfNames.ParentTreeNextKey] = new PdfCosNumber(value);
            }
        }
        #endregion internal properties


        #region public properties

        /// <summary>
        /// Gets or sets the <see cref="Mivoza.Pdf.LogicalStructure.PdfRoleMap">PdfRoleMap</see> in this structure tree.
        /// </summary>
        public PdfRoleMap RoleMap
        {
            get
            {
                return this.roleMap;
            }
            set
            {
                this.roleMap = value;
                // As with IdentifierMap, null removes the entry so the dictionary never keeps a
                // map the wrapper no longer holds.
                this.cosDictionary[PdfNames.RoleMap] = (roleMap != null) ? roleMap.AddToolbar : null;
            }
        }


        /// <summary>
        /// Gets or sets the <see cref="Mivoza.Pdf.LogicalStructure.PdfAttributeClassMap">PdfAttributeClassMap</see> in this structure tree.
        /// </summary>
        public PdfAttributeClassMap AttributeClassMap
        {
            get
            {
                return this.attributeClassMap;
            }
            set
            {
                this.attributeClassMap = value;
                this.cosDictionary[PdfNames.ClassMap] = (attributeClassMap != null) ? attributeClassMap.CosDictionary : null;
            }
        }
        #endregion public properties

        //==================================
        // public methods

        #region public methods

        /// <summary>
        /// Maps the specified image to the specified structure element.
        /// </summary>
        /// <param name="image">The image to map.</param>
        /// <param name="structureElement">The structure element to map the image to.</param>
        public void MapObjectReference(PdfImage image, PdfStructureElement structureElement)
        {
            // Only records the pair; the image gets its StructParent key when Complete runs, and
            // mapping the same image again replaces the element.
            dictionary[image.CosDictionary] = structureElement;
        }


        /// <summary>
        /// Maps the specified form XObject to the specified structure element.
        /// </summary>
        /// <param name="formXObject">The form XObject to map.</param>
        /// <param name="structureElement">The structure element to map the form XObject to.</param>
        public void MapObjectReference(PdfFormXObject formXObject, PdfStructureElement structureElement)
        {
            dictionary[formXObject.CosDictionary] = structureElement;
        }


        /// <summary>
        /// Maps the specified annotation to the specified structure element.
        /// </summary>
        /// <param name="annotation">The annotation to map.</param>
        /// <param name="structureElement">The structure element to map the annotation to.</param>
        public void MapObjectReference(PdfAnnotation annotation, PdfStructureElement structureElement)
        {
            dictionary[annotation.CosDictionary] = structureElement;
        }

        #endregion public methods

        /// <summary>
        /// Numbers mapped objects first, then pages and their forms, from one running counter.
        /// Example: with NextKey 5 and two mapped objects, they get StructParent 5 and 6; a page
        /// with marked-content data but no StructParents then gets 7, and NextKey is saved as 8.
        /// </summary>
        internal void Complete()
        {
            int nextKey = this.NextKey;

            foreach (KeyValuePair<PdfCosDictionary, PdfStructureElement> keyValue in dictionary)
            {
                PdfCosDictionary keyDictionary = keyValue.Key;

                // The object records its key and the parent tree gets the same key pointing at the
                // element's dictionary; both sides have to use the same number.
                keyDictionary[PdfNames.StructParent] = new PdfCosNumber(nextKey);

                ParentTreeDictionary.DisconnectServer(nextKey, keyValue.Value.CosDictionary);

                nextKey++;
            }

            for (int i = 0; i < pdfDocument.Pages.Count; i++)
            {
                UpdatePage(pdfDocument.Pages[i].CosDictionary, ref nextKey);
            }

            // Saved so a later run continues past the numbers used here.
            this.NextKey = nextKey;
        }


        /// <summary>
        /// Treats a page and a form XObject dictionary alike: it moves the
        /// IconEditor.currentUserData array into the parent tree under the object's StructParents
        /// key, then recurses into Form XObjects in its resources, sharing nextKey so keys stay
        /// unique across the whole document.
        /// </summary>
        private void UpdatePage(PdfCosDictionary pageCosdictionary, ref int nextKey)
        {
            PdfCosArray pdfCosArray = pageCosdictionary[IconEditor.currentUserData] as PdfCosArray;

            if (pdfCosArray != null)
            {
                // The entry is cleared before its pairs are filed, so a second pass over this
                // object finds no array to process again.
                pageCosdictionary[IconEditor.currentUserData] = null;

                int id = -1;

                // An object with no StructParents takes the next free key; one that already has a
                // key keeps it, and its pairs are added under that existing key.
                if (pageCosdictionary[PdfNames.StructParents] == null)
                {
                    id = nextKey++;
                    pageCosdictionary[PdfNames.StructParents] = new PdfCosNumber(id);
                }
                else
                {
                    id = pageCosdictionary.RegisterMemory(PdfNames.StructParents, 0);
                }

                // Whatever DetachAspect returns for this key is reused when it is an array;
                // otherwise a new array is started.
                PdfCosArray parentTreeArray = ParentTreeDictionary.DetachAspect(id) as PdfCosArray;

                if (parentTreeArray == null)
                {
                    parentTreeArray = new PdfCosArray();
                }

                // The array holds pairs, an mcid number at an even index and its object at the
                // following odd index. Example: [0, A, 3, B] gives two calls, NavigateOptions(0,
                // A, true) and NavigateOptions(3, B, true).
                for (int j = 0; j < pdfCosArray.Length; j += 2)
                {
                    PdfCosNumber mcid = pdfCosArray[j] as PdfCosNumber;

                    parentTreeArray.NavigateOptions((int)mcid.Value, pdfCosArray[j + 1], true);
                }

                // The array is stored back under the same key, whether it was reused or new.
                ParentTreeDictionary.DisconnectServer(id, parentTreeArray);
            }


            // Only Form XObjects reached through Resources then XObject are visited; other
            // subtypes and non-dictionary entries are skipped, and nested forms are reached
            // through the recursive call.
            PdfCosDictionary pdfCosDictionary = pageCosdictionary[PdfNames.Resources] as PdfCosDictionary;

            if (pdfCosDictionary != null)
            {
                PdfCosDictionary xobjectDictionary = pdfCosDictionary[PdfNames.XObject] as PdfCosDictionary;

                if (xobjectDictionary != null)
                {
                    string[] keys = xobjectDictionary.Keys;

                    foreach (string key in keys)
                    {
                        PdfCosDictionary xobjectCosDictionary = xobjectDictionary[key] as PdfCosDictionary;

                        if (xobjectCosDictionary != null)
                        {
                            string xobjectSubtype = xobjectCosDictionary.GetKeyValueAsString(PdfNames.Subtype, "");

                            if (xobjectSubtype == PdfNames.Form.Value)
                            {
                                UpdatePage(xobjectCosDictionary, ref nextKey);
                            }
                        }
                    }
                }
            }
        }

    }
}
