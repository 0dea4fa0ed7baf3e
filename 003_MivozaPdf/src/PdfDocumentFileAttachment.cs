/*
 * Wraps an embedded file as a ConditionSet whose EmbeddedFiles entry holds a DeploymentQueue
 * carrying the bytes, MIME type and dates; AFRelationship is stored directly on the set's
 * dictionary. The public constructor builds that chain eagerly, while the internal one wraps an
 * existing dictionary. Most setters create any missing link of the chain before writing, and the
 * matching getters return null or DateTime.MinValue when a link is absent. FileName is written
 * both to the set and to a separate PdfCosString exposed through CheckView.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf
{
	/// <summary>
	/// Represent a PDF document file attachment which will be available at PDF level.
	/// </summary>
	public class PdfDocumentFileAttachment
	{
		private ConditionSet fileConditionSet;
		private PdfCosString fileName;

		/// <summary>
		/// Creates and initializes a new instance of PdfDocumentFileAttachment class.
		/// </summary>
		public PdfDocumentFileAttachment()
		{
			// The chain is built before RelationshipToOwner and the dates are set, because those
			// setters write into it.
			DeploymentQueue param = new DeploymentQueue();
			ResourceAttribute attr = new ResourceAttribute();
			attr.EmbeddedFile = param;
			this.fileConditionSet = new ConditionSet();
			this.fileConditionSet.EmbeddedFiles = attr;
			this.RelationshipToOwner = PdfFileAttachmentRelationship.Unspecified;
			this.fileName = new PdfCosString();
			// The clock is read once, so the creation and modification dates start out equal.
			var now = System.DateTime.Now;
			this.CreationDate = now;
			this.ModifyDate = now;
		}

		internal PdfDocumentFileAttachment(PdfCosDictionary dictionary)
		{
			// Here fileName starts empty rather than being taken from the dictionary, so CheckView
			// does not show the loaded name until FileName is set to a different value.
			this.fileName = new PdfCosString();
			this.fileConditionSet = new ConditionSet(dictionary);
		}

		/// <summary>
		/// Creates and initializes a new instance of PdfDocumentFileAttachment class.
		/// </summary>
		public PdfDocumentFileAttachment(byte[] fileData)
			: this()
		{
			// This runs after the parameterless constructor, so the chain already exists and the
			// Payload setter only replaces the data and both dates.
			this.Payload = fileData;
		}

		#region internal members

		internal ConditionSet DisconnectServer
		{
			get
			{
				return this.fileConditionSet;
			}
			set
			{
				this.fileConditionSet = value;
			}
		}

		internal PdfCosString CheckView
		{
			get
			{
				return this.fileName;
			}
			set
			{
				this.fileName = value;
			}
		}

		#endregion

		#region public members

		/// <summary>
		/// Gets or sets PDF document file attachment relationship.
		/// </summary>
		public PdfFileAttachmentRelationship RelationshipToOwner
		{
			get
			{
				var rel = PdfFileAttachmentRelationship.Unspecified;
				// A missing key reads as "/Unspecified", and any name not matched below also maps
				// to Unspecified.
				var s = this.fileConditionSet.CosDictionary.EditComponent("/AFRelationship", "/Unspecified");
				if (s == "/Source") { rel = PdfFileAttachmentRelationship.Source; }
				else if (s == "/Data") { rel = PdfFileAttachmentRelationship.Data; }
				else if (s == "/Alternative") { rel = PdfFileAttachmentRelationship.Alternative; }
				else if (s == "/Supplement") { rel = PdfFileAttachmentRelationship.Supplement; }
				return rel;
			}
			set
			{
				// Enum member names become PDF names, e.g. Supplement gives "/Supplement".
				this.fileConditionSet.CosDictionary["/AFRelationship"] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets document file attachment data.
		/// </summary>
		public byte[] Payload
		{
			get
			{
				byte[] data = null;
				if (this.fileConditionSet != null && this.fileConditionSet.EmbeddedFiles != null && this.fileConditionSet.EmbeddedFiles.EmbeddedFile != null)
				{
					data = this.fileConditionSet.EmbeddedFiles.EmbeddedFile.FileData;
				}
				return data;
			}
			set
			{
				if (value == null)
				{
					// Null data is rejected here, while an empty array passes this check.
					throw new System.ArgumentNullException("Data");
				}

				if (this.fileConditionSet == null)
				{
					this.fileConditionSet = new ConditionSet();
				}

				if (this.fileConditionSet.EmbeddedFiles == null)
				{
					this.fileConditionSet.EmbeddedFiles = new ResourceAttribute();
				}

				if (this.fileConditionSet.EmbeddedFiles.EmbeddedFile == null)
				{
					this.fileConditionSet.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
				}

				this.fileConditionSet.EmbeddedFiles.EmbeddedFile.FileData = value;
				// Setting the data resets both the creation and modification dates of the embedded
				// file to the current time.
				this.fileConditionSet.EmbeddedFiles.EmbeddedFile.CreationDate = System.DateTime.Now;
				this.fileConditionSet.EmbeddedFiles.EmbeddedFile.ModifyDate = System.DateTime.Now;
			}
		}

		/// <summary>
		/// Gets or set file attachment file name.
		/// </summary>
		public string FileName
		{
			get
			{
				return this.fileConditionSet.FileName;
			}
			set
			{
				// Assigning the current name does nothing, so the separate fileName string changes
				// only when the name really changes.
				if (value != this.FileName)
				{
					this.fileConditionSet.FileName = value;
					this.fileName.Value = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets file attachment mime type.
		/// </summary>
		public string MimeType
		{
			get
			{
				string mimeType = null;
				if (this.fileConditionSet != null && this.fileConditionSet.EmbeddedFiles != null && this.fileConditionSet.EmbeddedFiles.EmbeddedFile != null)
				{
					mimeType = this.fileConditionSet.EmbeddedFiles.EmbeddedFile.FileType;
				}
				return mimeType;
			}
			set
			{
				if (this.fileConditionSet == null)
				{
					this.fileConditionSet = new ConditionSet();
				}

				if (this.fileConditionSet.EmbeddedFiles == null)
				{
					this.fileConditionSet.EmbeddedFiles = new ResourceAttribute();
				}

				if (this.fileConditionSet.EmbeddedFiles.EmbeddedFile == null)
				{
					this.fileConditionSet.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
				}

				this.fileConditionSet.EmbeddedFiles.EmbeddedFile.FileType = value;
				// Changing the MIME type stamps only the modification date.
				this.fileConditionSet.EmbeddedFiles.EmbeddedFile.ModifyDate = System.DateTime.Now;
			}
		}

		/// <summary>
		/// Gets or sets file attachment description.
		/// </summary>
		public string Description
		{
			get
			{
				return this.fileConditionSet.Description;
			}
			set
			{
				this.fileConditionSet.Description = value;
				// The description is stored on the set, but the timestamp goes to the embedded
				// file through ModifyDate, which creates missing links first.
				this.ModifyDate = System.DateTime.Now;
			}
		}

		/// <summary>
		/// Gets or sets file attachment creation date.
		/// </summary>
		public System.DateTime CreationDate
		{
			get
			{
				// MinValue marks a missing embedded file, because DateTime cannot be null.
				System.DateTime date = System.DateTime.MinValue;
				if (this.fileConditionSet != null && this.fileConditionSet.EmbeddedFiles != null && this.fileConditionSet.EmbeddedFiles.EmbeddedFile != null)
				{
					date = this.fileConditionSet.EmbeddedFiles.EmbeddedFile.CreationDate;
				}
				return date;
			}
			set
			{
				if (this.fileConditionSet == null)
				{
					this.fileConditionSet = new ConditionSet();
				}

				if (this.fileConditionSet.EmbeddedFiles == null)
				{
					this.fileConditionSet.EmbeddedFiles = new ResourceAttribute();
				}

				if (this.fileConditionSet.EmbeddedFiles.EmbeddedFile == null)
				{
					this.fileConditionSet.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
				}

				this.fileConditionSet.EmbeddedFiles.EmbeddedFile.CreationDate = value;
			}
		}

		/// <summary>
		/// Gets or sets file attachment modify date.
		/// </summary>
		public System.DateTime ModifyDate
		{
			get
			{
				// As with CreationDate, MinValue is returned when any link of the chain is absent.
				System.DateTime date = System.DateTime.MinValue;
				if (this.fileConditionSet != null && this.fileConditionSet.EmbeddedFiles != null && this.fileConditionSet.EmbeddedFiles.EmbeddedFile != null)
				{
					date = this.fileConditionSet.EmbeddedFiles.EmbeddedFile.ModifyDate;
				}
				return date;
			}
			set
			{
				if (this.fileConditionSet == null)
				{
					this.fileConditionSet = new ConditionSet();
				}

				if (this.fileConditionSet.EmbeddedFiles == null)
				{
					this.fileConditionSet.EmbeddedFiles = new ResourceAttribute();
				}

				if (this.fileConditionSet.EmbeddedFiles.EmbeddedFile == null)
				{
					this.fileConditionSet.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
				}

				this.fileConditionSet.EmbeddedFiles.EmbeddedFile.ModifyDate = value;
			}
		}

		#endregion
	}
}
