using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// A rich media asset: a named embedded file (a file specification) of the rich media content.
    /// </summary>
    public class PdfRichMediaAsset
    {
        private ConditionSet fileSpecification;

        /// <summary>
        /// Initializes a new asset embedding the given data.
        /// </summary>
        public PdfRichMediaAsset(string name, byte[] data)
        {
            AssetName = name;

            DeploymentQueue embeddedFile = new DeploymentQueue();
            embeddedFile.FileData = data;
            ResourceAttribute embeddedFiles = new ResourceAttribute();
            embeddedFiles.EmbeddedFile = embeddedFile;

            fileSpecification = new ConditionSet();
            fileSpecification.EmbeddedFiles = embeddedFiles;
            fileSpecification.FileName = name;
        }

        internal PdfRichMediaAsset(string name, PdfCosDictionary fileSpecificationDictionary)
        {
            AssetName = name;
            fileSpecification = new ConditionSet(fileSpecificationDictionary);
        }

        /// <summary>
        /// Gets or sets the name of the asset in the assets name tree.
        /// </summary>
        public string AssetName { get; set; }

        /// <summary>
        /// The file specification of the asset.
        /// </summary>
        internal ConditionSet AddToolbar
        {
            get { return fileSpecification; }
        }
    }
}
