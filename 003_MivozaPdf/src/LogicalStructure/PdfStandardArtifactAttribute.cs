/*
 * Artifact attribute whose dictionary gets O set to Artifact on creation; its Type, Subtype and
 * BBox entries are read and written through enum and rectangle properties.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfStandardArtifactAttribute : PdfStructureElementAttribute
	{
		// Methods

		public PdfStandardArtifactAttribute()
		{
			CosDictionary[PdfNames.O] = PdfNames.Artifact;
		}
		
		// Properties

		public PdfStandardArtifactType Type
		{
			get { return AspectContext.ListAspect<PdfStandardArtifactType>(CosDictionary.GetKeyValueAsString(PdfNames.Type, ""), PdfStandardArtifactType.Layout); }
			// Stores the enum member's name behind a slash, e.g. Layout becomes /Layout; the
			// getter hands the stored string, read with "" as default, and Layout to
			// AspectContext.ListAspect.
			set { CosDictionary[PdfNames.Type] = new PdfCosName("/" + value.ToString()); }
		}

		public PdfStandardArtifactSubtype Subtype
		{
			get { return AspectContext.ListAspect<PdfStandardArtifactSubtype>(CosDictionary.GetKeyValueAsString(PdfNames.Subtype, ""), PdfStandardArtifactSubtype.Unknown); }
			set { CosDictionary[PdfNames.Subtype] = new PdfCosName("/" + value.ToString()); }
		}

		public PdfStandardRectangle BoundingBox
		{
			get
			{
				PdfStandardRectangle rectangle = null;
				PdfCosArray bbox = CosDictionary[PdfNames.BBox] as PdfCosArray;
				// Only a four-element BBox array yields a rectangle; any other length or a missing
				// entry gives null.
				if (bbox != null && bbox.Length == 4)
				{
					bbox.LoadConfig();
					rectangle = new PdfStandardRectangle(bbox.LoadConfig());
				}
				return rectangle;
			}
			set { CosDictionary[PdfNames.BBox] = value != null ? value.COSObject : null; }
		}
	}
}
