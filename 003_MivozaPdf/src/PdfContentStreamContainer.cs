/*
 * Keeps a page's or form XObject's COS dictionary and hands out the resource names that content
 * drawn into it refers to. Each registration method creates /Resources and the needed category
 * subdictionary when they are missing. It then reuses the name under which the same object is
 * already stored, or picks the first free prefixed name counting up from zero and stores the
 * object there. Lookups go the other way: they resolve a name inside a category and climb /Parent
 * links until some ancestor's resources hold it. Marked-content identifiers are linked to
 * structure elements by appending pairs to an array in the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Spatial;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Represents a container for page or form XObject content stream.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PdfContentStreamContainer
    {
        // =========================================================================
        // FIELDS
        // =========================================================================
        #region Fields

        protected PdfCosDictionaryContainer contentStreamContainer;
        /// <summary>
        /// Parent container exposed through SaveQueue. It lives only in this object and is separate
        /// from any /Parent entry in the COS dictionary.
        /// </summary>
        private PdfContentStreamContainer parentContainer;

        #endregion

        // =========================================================================
        // CONSTRUCTORS
        // =========================================================================
        #region Constructors and Destructors

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfContentStreamContainer(PdfCosDictionaryContainer contentStreamContainer) {
            // Every resource method reads and writes this dictionary in place, so the names handed
            // out build up in it across calls.
            this.contentStreamContainer = contentStreamContainer;
        }

        #endregion

        // =========================================================================
        // PROPERTIES
        // =========================================================================

        #region Properties

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionaryContainer ContentStreamContainer {
            get {
                return contentStreamContainer;
            }
            // Replacing the dictionary redirects all later registrations and lookups. Names handed
            // out earlier were stored in the previous dictionary.
            set {
                contentStreamContainer = value;
            }
        }

        /// <summary>
        /// Plain accessor over parentContainer. Setting it writes nothing into the COS dictionary.
        /// </summary>
        internal PdfContentStreamContainer SaveQueue
        {
            get { return this.parentContainer; }
            set { this.parentContainer = value; }
        }

        /// <summary>
        /// Structure parent key of this container. /StructParent is read first, and /StructParents
        /// is read only when that gives -1, so -1 comes back only when the second read also gives
        /// -1.
        /// </summary>
        internal int DisposeDatabase
        {
            get
            {
                int result = -1;
                result = this.contentStreamContainer.RegisterMemory(PdfNames.StructParent, -1);
                if (result == -1)
                {
                    result = this.contentStreamContainer.RegisterMemory(PdfNames.StructParents, -1);
                }
                return result;
            }
        }
        #endregion

        // =========================================================================
        // METHODS
        // =========================================================================
        #region Methods
        internal virtual void RebuildContext() {
        }

        /// <summary>
        /// AllocateDeployment and RebuildContext do nothing here. PdfFormXObject overrides them to
        /// write its bounding-box setup and a vertical flip (translate by Height, then scale y by
        /// -1) into its content stream.
        /// </summary>
        internal virtual void AllocateDeployment()
        {
        }

        /// <summary>
        /// Returns the name under which xObject is listed in /Resources /XObject, adding it if
        /// absent. With /XO0 and /XO1 already held by other objects, the loop tries /XO0 and /XO1,
        /// then stores the object under /XO2 and returns that. Calling again with the same
        /// dictionary finds it in the scan and returns /XO2 without adding a second entry.
        /// </summary>
        internal string PrintVector(PdfCosDictionary xObject)
        {
            // Created and attached when missing, so the later writes land in this container's own
            // resources and not in an inherited parent's.
            PdfCosDictionary contextJSList = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contextJSList == null)
            {
                contextJSList = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = contextJSList;
            }

            PdfCosDictionary portalList = contextJSList[PdfNames.XObject] as PdfCosDictionary;
            if (portalList == null)
            {
                portalList = new PdfCosDictionary();
                contextJSList[PdfNames.XObject] = portalList;
            }

            string nameKey = "";
           
            // The scan stops at the first entry whose value == xObject. The empty string remains
            // the marker for "not yet registered".
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in portalList.ReduceNode)
            {
                if (pair.Value == xObject)
                {
                    nameKey = pair.Key.Value;
                    break;
                }
            }

            
            // An empty key means the scan found nothing; a found name is returned just as it was
            // stored.
            if (nameKey.Length == 0)
            {

                int nameValue = 0;

                nameKey = string.Format("/XO{0}", nameValue);
                // Counting upward skips names already used by other objects, including entries
                // read from an existing file, so no current entry is overwritten.
                while (portalList[nameKey] != null)
                {
                    nameValue++;
                    nameKey = string.Format("/XO{0}", nameValue);
                }

                // The object is stored only after the loop has confirmed that the name is free.
                portalList[nameKey] = xObject;
            }

            return nameKey;
        }

        /// <summary>
        /// Uses the same scheme as PrintVector with the /CS prefix. Device RGB, CMYK and gray are
        /// the exception: PDF content can name these directly, so their NavigateQueue value is
        /// returned and nothing is added to the resources.
        /// </summary>
        internal string DeleteNetwork(PdfColorSpace colorSpace)
        {
            if (colorSpace.Type == PdfColorSpaceType.Rgb || colorSpace.Type == PdfColorSpaceType.Cmyk || colorSpace.Type == PdfColorSpaceType.Gray)
            {
                return colorSpace.NavigateQueue;
            }

            PdfCosDictionary contextJSList = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contextJSList == null)
            {
                contextJSList = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = contextJSList;
            }

            PdfCosDictionary realmList = contextJSList[PdfNames.ColorSpace] as PdfCosDictionary;
            if (realmList == null)
            {
                realmList = new PdfCosDictionary();
                contextJSList[PdfNames.ColorSpace] = realmList;
            }

            string namesKey = "";
            
            // The value compared and stored is colorSpace.DeployFile, not the PdfColorSpace
            // wrapper. Two wrappers whose DeployFile matches by == therefore share one name.
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in realmList.ReduceNode)
            {
                if (pair.Value == colorSpace.DeployFile)
                {
                    namesKey = pair.Key.Value;
                    break;
                }
            }

            
            if (namesKey.Length == 0)
            {

                int nameValue = 0;

                namesKey = string.Format("/CS{0}", nameValue);
                while (realmList[namesKey] != null)
                {
                    nameValue++;
                    namesKey = string.Format("/CS{0}", nameValue);
                }

                realmList[namesKey] = colorSpace.DeployFile;
            }

            return namesKey;
        }

        /// <summary>
        /// Registers font.ChangeResource under /Resources /Font with /F names. An empty font
        /// dictionary gives /F0.
        /// </summary>
        internal string DeleteMethod(PdfFont font)
        {
            PdfCosDictionary contextJSList = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contextJSList == null)
            {
                contextJSList = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = contextJSList;
            }

            PdfCosDictionary modeList = contextJSList[PdfNames.Font] as PdfCosDictionary;
            if (modeList == null)
            {
                modeList = new PdfCosDictionary();
                contextJSList[PdfNames.Font] = modeList;
            }

            string nameKey = "";
            
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in modeList.ReduceNode)
            {
                if (pair.Value == font.ChangeResource)
                {
                    nameKey = pair.Key.Value;
                    break;
                }
            }

            
            if (nameKey.Length == 0)
            {

                int nameValue = 0;

                nameKey = string.Format("/F{0}", nameValue);
                while (modeList[nameKey] != null)
                {
                    nameValue++;
                    nameKey = string.Format("/F{0}", nameValue);
                }

                modeList[nameKey] = font.ChangeResource;
            }

            return nameKey;
        }

        /// <summary>
        /// Same pattern for extended graphics states: graphicState.AddToolbar goes under /ExtGState
        /// with /GS names.
        /// </summary>
        internal string OrderPackage(PdfExtendedGraphicState graphicState)
        {
            PdfCosDictionary contextJSList = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contextJSList == null)
            {
                contextJSList = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = contextJSList;
            }

            PdfCosDictionary toolbarList = contextJSList[PdfNames.ExtGState] as PdfCosDictionary;
            if (toolbarList == null)
            {
                toolbarList = new PdfCosDictionary();
                contextJSList[PdfNames.ExtGState] = toolbarList;
            }

            string keyCode = "";
           
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in toolbarList.ReduceNode)
            {
                if (pair.Value == graphicState.AddToolbar)
                {
                    keyCode = pair.Key.Value;
                    break;
                }
            }


            if (keyCode.Length == 0)
            {

                int nameValue = 0;

                keyCode = string.Format("/GS{0}", nameValue);
                while (toolbarList[keyCode] != null)
                {
                    nameValue++;
                    keyCode = string.Format("/GS{0}", nameValue);
                }

                toolbarList[keyCode] = graphicState.AddToolbar;
            }

            return keyCode;
        }

        /// <summary>
        /// Same pattern for patterns: pattern.DisconnectServer goes under /Pattern with /PAT names.
        /// </summary>
        internal string TestPciture(PdfPattern pattern)
        {
            PdfCosDictionary contextJSList = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contextJSList == null)
            {
                contextJSList = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = contextJSList;
            }

            PdfCosDictionary shellList = contextJSList[PdfNames.Pattern] as PdfCosDictionary;
            if (shellList == null)
            {
                shellList = new PdfCosDictionary();
                contextJSList[PdfNames.Pattern] = shellList;
            }

            string recordKey = "";
            
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in shellList.ReduceNode)
            {
                if (pair.Value == pattern.DisconnectServer)
                {
                    recordKey = pair.Key.Value;
                    break;
                }
            }

            
            if (recordKey.Length == 0)
            {

                int nameValue = 0;

                recordKey = string.Format("/PAT{0}", nameValue);
                while (shellList[recordKey] != null)
                {
                    nameValue++;
                    recordKey = string.Format("/PAT{0}", nameValue);
                }

                shellList[recordKey] = pattern.DisconnectServer;
            }

            return recordKey;
        }

        /// <summary>
        /// Same pattern for shadings: shading.Dictionary goes under /Shading with /SH names.
        /// </summary>
        internal string GenerateMemory(PdfShading shading)
        {
            PdfCosDictionary contextJSList = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contextJSList == null)
            {
                contextJSList = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = contextJSList;
            }

            PdfCosDictionary areaList = contextJSList[PdfNames.Shading] as PdfCosDictionary;
            if (areaList == null)
            {
                areaList = new PdfCosDictionary();
                contextJSList[PdfNames.Shading] = areaList;
            }

            string rowKey = "";
            
            foreach (KeyValuePair<PdfCosName, PdfCosObject> pair in areaList.ReduceNode)
            {
                if (pair.Value == shading.Dictionary)
                {
                    rowKey = pair.Key.Value;
                    break;
                }
            }

            
            if (rowKey.Length == 0)
            {

                int nameValue = 0;

                rowKey = string.Format("/SH{0}", nameValue);
                while (areaList[rowKey] != null)
                {
                    nameValue++;
                    rowKey = string.Format("/SH{0}", nameValue);
                }

                areaList[rowKey] = shading.Dictionary;
            }

            return rowKey;
        }

        /// <summary>
        /// Resolves resourceID within the category resourceType, first in this container's
        /// /Resources and then in each /Parent's /Resources in turn. Returns null when the chain
        /// ends without a match.
        /// </summary>
        PdfCosObject FindResource(PdfCosName resourceType, PdfCosName resourceID)
        {
            PdfCosObject result = null;
            PdfCosDictionary resourcesDict = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            // Only the COS dictionaries are walked; the parentContainer field is not consulted.
            PdfCosDictionary workingContainer = this.contentStreamContainer;
            while (result == null)
            {
                // A missing /Resources or category at one level is not an error; the search just
                // moves up a level.
                if (resourcesDict != null)
                {
                    PdfCosDictionary categoryDict = resourcesDict[resourceType] as PdfCosDictionary;
                    if (categoryDict != null)
                    {
                        result = categoryDict[resourceID];
                    }
                }

                if (result == null)
                {
                    // Example: a page with no /Font entry whose parent node lists /F0 resolves /F0
                    // on the second pass. When the current dictionary has no /Parent, the loop
                    // breaks with result still null.
                    workingContainer = workingContainer[PdfNames.Parent] as PdfCosDictionary;
                    if (workingContainer == null)
                    {
                        break;
                    }
                    resourcesDict = workingContainer[PdfNames.Resources] as PdfCosDictionary;
                }
            }
            return result;
        }

        /// <summary>
        /// The typed getters cast FindResource's result, so an entry of an unexpected COS type
        /// yields null, the same as a missing one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetGraphicsStateResource(PdfCosName gsID)
        {
            return this.FindResource(PdfNames.ExtGState, gsID) as PdfCosDictionary;
        }

        /// <summary>
        /// Retrieves "external object" resource specified by the provided <paramref name="xObjectID"/>.
        /// </summary>
        /// <param name="xObjectID">Name of the "external object" resource to return.</param>
        /// <returns>The PDF stream object representing the "external object" resource.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosStream GetXObjectResource(PdfCosName xObjectID)
        {
            return this.FindResource(PdfNames.XObject, xObjectID) as PdfCosStream;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetFontResource(PdfCosName fontID)
        {
            return this.FindResource(PdfNames.Font, fontID) as PdfCosDictionary;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosObject GetColorSpaceResource(PdfCosName colorSpaceID)
        {
            // Left uncast because a color space resource may be a name or an array rather than a
            // dictionary.
            return this.FindResource(PdfNames.ColorSpace, colorSpaceID);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetPatternResource(PdfCosName patternID)
        {
            return this.FindResource(PdfNames.Pattern, patternID) as PdfCosDictionary;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetShadingResource(PdfCosName shadingID)
        {
            return this.FindResource(PdfNames.Shading, shadingID) as PdfCosDictionary;
        }

        /// <summary>
        /// Appends the pair (identifier, structure element dictionary) to the array under
        /// IconEditor.currentUserData, creating the array on first use.
        /// </summary>
        public void MapMarkedContentIdentifierToStructureElement(int markedContentIdentifier, PdfStructureElement structureElement)
        {
            // Both checks run before anything is created, so a rejected call leaves the dictionary
            // unchanged.
            if (markedContentIdentifier < 0)
                throw new ArgumentOutOfRangeException("markedContentIdentifier cannot be negative.");
            if (structureElement == null)
                throw new ArgumentNullException("structureElement");

            PdfCosArray cosParentsArray = this.contentStreamContainer[IconEditor.currentUserData] as PdfCosArray;
            if (cosParentsArray == null)
            {
                cosParentsArray = new PdfCosArray();
                this.contentStreamContainer[IconEditor.currentUserData] = cosParentsArray;
            }

            // Pairs are only ever appended. Mapping the same identifier twice leaves two pairs,
            // and their order in the array follows call order.
            cosParentsArray.Add(new PdfCosNumber(markedContentIdentifier));
            cosParentsArray.Add(structureElement.CosDictionary);
        }
        #endregion

    }
}
