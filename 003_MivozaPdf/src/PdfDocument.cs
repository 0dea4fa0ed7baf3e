/*
 * Holds state shared by PDF documents: a PdfFile whose FormatClient dictionary backs the Language
 * and DSS entries, a document identifier, a security handler and a security store. Setting
 * DocumentSecurityStore writes the store's dictionary into FormatClient under DSS, or assigns null
 * there when the value is null. Every Save overload routes to the virtual Save, which passes the
 * stream, identifier, handler and compression flag to the file for writing.
 */
using System;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.DigitalSignatures;

namespace Mivoza.Pdf
{
	/// <summary>
	/// Represent a abstract PDF document.
	/// </summary>
	public abstract class PdfDocument
	{
		#region protected members

		protected PdfFile pdfFile;
		protected byte[] id;
		protected PdfSecurityHandler securityHandler;
		protected PdfDocumentSecurityStore documentSecurityStore;

		protected PdfDocument()
		{
			this.pdfFile = new PdfFile();
		}

		#endregion

		#region internal members

		internal PdfFile InternalPdfFile
		{
			get
			{
				return this.pdfFile;
			}
		}

		#endregion

		#region public members

		/// <summary>
		/// Gets the trailer dictionary of the PDF file.
		/// </summary>
		public PdfCosDictionary CosDictionary
		{
			get
			{
				return this.pdfFile.FormatClient;
			}
		}

		/// <summary>
		/// Gets identifier of modern PDF documents.
		/// </summary>
		public byte[] ID
		{
			get 
			{ 
				return id;
			}
		}

		/// <summary>
		/// Gets security handler that is used to encrypt document during save.
		/// </summary>
		public PdfSecurityHandler SecurityHandler
		{
			get
			{
				return this.securityHandler;
			}
		}

		public PdfDocumentSecurityStore DocumentSecurityStore
		{
			get
			{
				return this.documentSecurityStore;
			}
			set
			{
				this.documentSecurityStore = value;
				if (this.documentSecurityStore == null)
				{
					this.pdfFile.FormatClient[PdfNames.DSS] = null;
				}
				else
				{
					this.pdfFile.FormatClient[PdfNames.DSS] = this.documentSecurityStore.Dictionary;
				}
			}
		}

		public virtual string Language
		{
			get 
			{ 
				return pdfFile.FormatClient.GetKeyValueAsString(PdfNames.Lang, null); 
			}
			set 
			{
				// A null language is assigned as a null entry rather than as an empty string.
				pdfFile.FormatClient[PdfNames.Lang] = value != null ? new PdfCosString(value) : null; 
			}
		}

		#endregion
		
		#region protected & internal members

		protected virtual void InitDocument(PdfFile pdfFile)
		{
            // Generate random document identifier.
			Random rand = new Random();
			// The identifier is sixteen bytes from System.Random. This class sets it only here, so
			// ID stays null until InitDocument runs or a subclass assigns it.
			this.id = new byte[16];
			for (int c = 0; c < this.id.Length; c++)
			{
				this.id[c] = (byte)rand.Next(256);
			}
		}

		protected virtual void UpdateFileAttachments()
		{
		}

		#endregion
		
		#region public save members

		public void Save(Stream stream)
		{
			this.Save(stream, null, false);
		}

		public void Save(Stream stream, PdfSecurityHandler securityHandler)
		{
			this.Save(stream, securityHandler, false);
		}

		public void Save(Stream stream, bool enableObjectCompression)
		{
			this.Save(stream, null, enableObjectCompression);
		}

		public virtual void Save(Stream stream, PdfSecurityHandler securityHandler, bool enableObjectCompression)
		{
			// The handler passed here is used for this save only; the SecurityHandler field is not
			// changed.
			this.pdfFile.DeployFile(stream, this.id, securityHandler, enableObjectCompression);
		}

		#endregion
	}
}
