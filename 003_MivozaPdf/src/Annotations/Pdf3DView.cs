using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D view.
    /// </summary>
    public class Pdf3DView
    {
        private PdfCosDictionary cosDictionary;
        private Pdf3DProjection projection;
        private Pdf3DBackground background;
        private Pdf3DRendering renderMode;
        private Pdf3DLightingScheme lightingScheme;
        private Pdf3DCrossSectionCollection crossSections;
        private Pdf3DNodeCollection nodes;

        /// <summary>
        /// Creates new instance of 3D view.
        /// </summary>
        public Pdf3DView()
        {
            // A new view has no projection, background, rendering or lighting entries until they
            // are assigned.
            cosDictionary = new PdfCosDictionaryContainer();
            cosDictionary[PdfNames.Type] = PdfNames._3DView;
            crossSections = new Pdf3DCrossSectionCollection(cosDictionary);
            nodes = new Pdf3DNodeCollection(cosDictionary);
        }

        /// <summary>
        /// Sub-objects are wrapped only when their keys hold dictionaries; other values leave the
        /// matching property null.
        /// </summary>
        internal Pdf3DView(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
            crossSections = new Pdf3DCrossSectionCollection(cosDictionary);
            nodes = new Pdf3DNodeCollection(cosDictionary);
            PdfCosDictionary cosProjection = cosDictionary[PdfNames.P] as PdfCosDictionary;
            if (cosProjection != null)
            {
                projection = new Pdf3DProjection(cosProjection);
            }
            PdfCosDictionary cosBackground = cosDictionary[PdfNames.BG] as PdfCosDictionary;
            if (cosBackground != null)
            {
                background = new Pdf3DBackground(cosBackground);
            }
            PdfCosDictionary cosRenderingMode = cosDictionary[PdfNames.RM] as PdfCosDictionary;
            if (cosRenderingMode != null)
            {
                renderMode = new Pdf3DRendering(cosRenderingMode);
            }
            PdfCosDictionary cosLightingScheme = cosDictionary[PdfNames.LS] as PdfCosDictionary;
            if (cosLightingScheme != null)
            {
                lightingScheme = new Pdf3DLightingScheme(cosLightingScheme);
            }

        }

        /// <summary>
        /// The collection uses this dictionary's identity to detect duplicates and to find the
        /// entry to remove.
        /// </summary>
        internal PdfCosDictionary CopyMenuItem
        {
            get { return cosDictionary; }
        }

        /// <summary>
        /// Gets or sets external name of view.
        /// </summary>
        public string ExternalName
        {
            get { return cosDictionary.EditComponent("/XN", null); }
            set
            {
                // Empty strings are rejected too, so the XN key cannot be cleared through this
                // setter.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("ExternalName", "ExternalName cannot be null or empty.");
                }
                cosDictionary[PdfNames.XN] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets internal name of view.
        /// </summary>
        public string InternalName
        {
            get { return cosDictionary.EditComponent("/IN", null); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("InternalName", "InternalName cannot be null or empty.");
                }
                cosDictionary[PdfNames.IN] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets transformation matrix that specifies how model space (u3D or PRC) is to be transformed into camera space.
        /// </summary>
        public double[] CameraToWorldMatrix
        {
            get
            {
                double[] result = null;
                PdfCosArray cosCameraToWorldMatrix = cosDictionary[PdfNames.C2W] as PdfCosArray;
                if (cosCameraToWorldMatrix != null)
                {
                    result = cosCameraToWorldMatrix.LoadConfig();
                }
                return result;
            }
            set
            {
                if (value != null)
                {
                    // The matrix is 12 numbers, a 3x3 rotation followed by a translation; any
                    // other length is rejected before anything is written.
                    if (value.Length != 12)
                    {
                        throw new ArgumentOutOfRangeException("CameraToWorldMatrix", "CameraToWorldMatrix array must have 12 elements.");
                    }
                    PdfCosArray cosCameraToWorldMatrix = new PdfCosArray(value);
                    cosDictionary[PdfNames.C2W] = cosCameraToWorldMatrix;
                    // MS is set to M so the matrix is the one used. Setting U3DPath afterwards
                    // overwrites MS with U3D, so the last setter called decides which camera
                    // source applies.
                    cosDictionary[PdfNames.MS] = PdfNames.M;
                }
                else
                {
                    // Clearing the matrix also clears MS, even when MS was set by U3DPath.
                    cosDictionary[PdfNames.C2W] = null;
                    cosDictionary[PdfNames.MS] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the path to the object to which this view refers.
        /// </summary>
        public string U3DPath
        {
            get { return cosDictionary.EditComponent("/U3DPath", null); }
            set
            {
                // Null or empty clears the path and MS, which also undoes an MS value set by
                // CameraToWorldMatrix.
                if (string.IsNullOrEmpty(value))
                {
                    cosDictionary[PdfNames.U3DPath] = null;
                    cosDictionary[PdfNames.MS] = null;
                }
                else
                {
                    cosDictionary[PdfNames.U3DPath] = new PdfCosString(value);
                    cosDictionary[PdfNames.MS] = PdfNames.U3D;
                }
            }
        }

        /// <summary>
        /// Gets or sets distance from the camera to the center of the orbit, specifying the zoom with respect to a U3D object.
        /// </summary>
        public double CenterOfOrbit
        {
            // Reads 0 when CO is absent.
            get { return cosDictionary.GenerateMemory("/CO", 0.0); }
            set
            {
                cosDictionary[PdfNames.CO] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets projection definition of th view.
        /// </summary>
        public Pdf3DProjection Projection
        {
            get { return projection; }
            set
            {
                projection = value;
                if (projection != null)
                {
                    // Stores the projection's own dictionary, so later changes through that object
                    // show up in this view.
                    cosDictionary[PdfNames.P] = projection.NativeDictionary;
                }
                else
                {
                    cosDictionary[PdfNames.P] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets background definition of view.
        /// </summary>
        public Pdf3DBackground Background
        {
            get { return background; }
            set
            {
                background = value;
                if (background != null)
                {
                    cosDictionary[PdfNames.BG] = background.NativeDictionary;
                }
                else
                {
                    cosDictionary[PdfNames.BG] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets rendering mode of the view.
        /// </summary>
        public Pdf3DRendering RenderMode
        {
            get { return renderMode; }
            set
            {
                renderMode = value;
                if (renderMode != null)
                {
                    cosDictionary[PdfNames.RM] = renderMode.AddToolbar;
                }
                else
                {
                    cosDictionary[PdfNames.RM] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets lighting scheme of the view.
        /// </summary>
        public Pdf3DLightingScheme LightingScheme
        {
            get { return lightingScheme; }
            set
            {
                lightingScheme = value;
                if (lightingScheme != null)
                {
                    cosDictionary[PdfNames.LS] = lightingScheme.NativeDictionary;
                }
                else
                {
                    cosDictionary[PdfNames.LS] = null;
                }
            }
        }

        /// <summary>
        /// Gets cross section collection.
        /// </summary>
        public Pdf3DCrossSectionCollection CrossSections
        {
            get { return crossSections; }
        }

        /// <summary>
        /// Gets node collection.
        /// </summary>
        public Pdf3DNodeCollection Nodes
        {
            get { return nodes; }
        }

        /// <summary>
        /// Gets or sets a flag specifying whether to reset all modified cross sections and node back to their value specified in this view when this view is the active one.
        /// </summary>
        public bool ResetNodes
        {
            get
            {
                // Reads false when NR is absent.
                return cosDictionary.DisconnectEmulator("/NR", false);
            }
            set
            {
                cosDictionary[PdfNames.NR] = new PdfCosBoolean(value);
            }
        }
    }
}
