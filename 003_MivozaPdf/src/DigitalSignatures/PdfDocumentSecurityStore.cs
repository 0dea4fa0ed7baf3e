using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.DigitalSignatures
{
	/// <summary>
	/// Represents PDF document security store.
	/// </summary>
	public class PdfDocumentSecurityStore
	{
		private PdfCosDictionary dictionary;
		private PdfDocumentSecurityStoreItemCollection certificates;
		private PdfDocumentSecurityStoreItemCollection ocsps;
		private PdfDocumentSecurityStoreItemCollection crls;

		/// <summary>
		/// Creates and initializes a new instance of PdfDocumentSecurityStore class.
		/// </summary>
		public PdfDocumentSecurityStore()
		{
			// A new store starts with only its Type entry; the three collections stay null until
			// assigned.
			this.dictionary = new PdfCosDictionaryContainer();
			this.dictionary[PdfNames.Type] = PdfNames.DSS;
		}

		/// <summary>
		/// Creates and initializes a new instance of PdfDocumentSecurityStore class.
		/// </summary>
		public PdfDocumentSecurityStore(PdfCosDictionary cosDocumentSecurityStore)
		{
			// Wraps the given dictionary without copying, so later changes through this store edit
			// it in place.
			this.dictionary = cosDocumentSecurityStore;

			// Keys that are absent or not arrays leave the matching collection null.
			PdfCosArray certs = cosDocumentSecurityStore[PdfNames.Certs] as PdfCosArray;
			if (certs != null)
			{
				this.certificates = new PdfDocumentSecurityStoreItemCollection(certs);
			}

			PdfCosArray ocsps = cosDocumentSecurityStore[PdfNames.OCSPs] as PdfCosArray;
			if (ocsps != null)
			{
				this.ocsps = new PdfDocumentSecurityStoreItemCollection(ocsps);
			}

			PdfCosArray crls = cosDocumentSecurityStore[PdfNames.CRLs] as PdfCosArray;
			if (crls != null)
			{
				this.crls = new PdfDocumentSecurityStoreItemCollection(crls);
			}
		}

		internal PdfCosDictionary Dictionary
		{
			get
			{
				return this.dictionary;
			}
		}

		/// <summary>
		/// Array of streams containing individual certificates (DER encoded).
		/// </summary>
		public PdfDocumentSecurityStoreItemCollection Certificates
		{
			get 
			{ 
				return certificates; 
			}
			set
			{
				certificates = value;

				// Assigning null removes the Certs key from the dictionary.
				if (certificates == null)
				{
					this.dictionary[PdfNames.Certs] = null;
				}
				else
				{
					// The collection's own array is stored, so later adds and removes show up in
					// the file.
					this.dictionary[PdfNames.Certs] = certificates.Dictionary;
				}
			}
		}

		/// <summary>
		/// Array of streams containing individual complete OCSP responses ,including any signatures.
		/// </summary>
		public PdfDocumentSecurityStoreItemCollection OCSPs
		{
			get
			{
				return ocsps;
			}
			set
			{
				ocsps = value;
				// Assigning null removes the OCSPs key.
				if (ocsps == null)
				{
					this.dictionary[PdfNames.OCSPs] = null;
				}
				else
				{
					this.dictionary[PdfNames.OCSPs] = ocsps.Dictionary;
				}
			}
		}

		/// <summary>
		/// Array of streams containing individual CRLs.
		/// </summary>
		public PdfDocumentSecurityStoreItemCollection CertificateRevocationLists
		{
			get
			{
				return crls;
			}
			set
			{
				crls = value;
				// Assigning null removes the CRLs key.
				if (crls == null)
				{
					this.dictionary[PdfNames.CRLs] = null;
				}
				else
				{
					this.dictionary[PdfNames.CRLs] = crls.Dictionary;
				}
			}
		}
	}
}
