/*
 * Base for every kind of drawn content object, holding what they share: the owning container, the
 * object kind, its transformation matrix, graphics state and marked-content position.
 * StructureElement resolves the object's logical structure entry lazily, walking from the owner to
 * its page and document, and caches a found result.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents PDF document content object.
    /// </summary>
    public abstract class PdfVisualObject {
        /// <summary>
        /// Object owner.
        /// </summary>
        protected PdfContentStreamContainer owner;
        /// <summary>
        /// Object type.
        /// </summary>
        protected PdfVisualObjectType type;

        private PdfMatrix ctm;
        private PdfVisualObjectGraphicsState graphicsState;
        /// <summary>
        /// Starts at -1, which the structure lookup treats as having no entry inside an array.
        /// </summary>
        private int markedContentIndex;
        private PdfStructureElement structureElement;

        internal PdfVisualObject(PdfContentStreamContainer owner) {
            this.owner = owner;
            markedContentIndex = -1;
        }

        /// <summary>
        /// Gets PDF visual content object type.
        /// </summary>
        public PdfVisualObjectType Type {
            get {
                return type;
            }
        }

        /// <summary>
        /// Gets object current transformation matrix.
        /// </summary>
        public PdfMatrix CTM {
            get {
                return ctm;
            }
            internal set {
                ctm = value;
            }
        }

        /// <summary>
        /// Gets object graphics state.
        /// </summary>
        public PdfVisualObjectGraphicsState GraphicsState {
            get {
                return graphicsState;
            }
            internal set {
                graphicsState = value;
            }
        }

        internal int MarkedContentIndex {
            get {
                return markedContentIndex;
            }
            set {
                markedContentIndex = value;
            }
        }

        /// <summary>
        /// Gets structure element referenced by this object.
        /// </summary>
        public PdfStructureElement StructureElement {
            get {
                // A found element is cached in the field; when nothing is found the field stays
                // null and the whole lookup runs again on the next read.
                if ((structureElement == null)) {
                    PdfContentStreamContainer holder = owner;
                    // Follows SaveQueue links until one is null, so nested containers resolve to
                    // the outermost one.
                    while ((holder.SaveQueue != null)) {
                        holder = holder.SaveQueue;
                    }

                    // If the outermost container is not a PdfPage, targetPage is null and no
                    // structure element is looked up.
                    PdfPage targetPage = holder as PdfPage;
                    if (targetPage == null) {
                        return null;
                    }
                    
                    PdfStructureTree structureTree = (targetPage.Document).StructureTree;
                    if (structureTree != null) {
                        // The value -1 means there is nothing to look up, and the getter then
                        // returns null.
                        int contentStreamId = owner.DisposeDatabase;
                        Pcl.VectorInvoker contentStreamStore = structureTree.ParentTree;
                        if (((contentStreamStore != null) && (contentStreamId != -1))) {
                            // The result can be a single dictionary or an array; at most one of
                            // the two casts below succeeds.
                            Mivoza.Pdf.Core.Cos.PdfCosObject item = contentStreamStore.DetachAspect(contentStreamId);
                            Core.Cos.PdfCosDictionary contentStreamElement = item as Core.Cos.PdfCosDictionary;
                            Core.Cos.PdfCosArray contentStreamArray = item as Core.Cos.PdfCosArray;
                            if ((contentStreamArray != null)) {
                                // The marked-content index picks the array entry: index 2 in a
                                // four-entry array reads entry 2, while -1 or 4 leave the element
                                // null because the dictionary cast of an array gave null.
                                if (((markedContentIndex >= 0) && (markedContentIndex < contentStreamArray.Length))) {
                                    contentStreamElement = contentStreamArray[markedContentIndex] as Core.Cos.PdfCosDictionary;
                                }
                            }

                            // The dictionary is mapped to a structure element through the
                            // document's ToggleForm lookup, writing straight into the cached
                            // field.
                            if (contentStreamElement != null) {
                                (targetPage.Document).ToggleForm.TryGetValue(contentStreamElement, out structureElement);
                            }
                        }
                    }
                }

                return structureElement;
            }
        }
    }
}
