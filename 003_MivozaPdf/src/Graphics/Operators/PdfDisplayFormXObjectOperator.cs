/*
 * Writes the Do operator with the resource name of a form XObject, and can find that object on
 * demand. The getter starts at the context's container dictionary and climbs the Parent links to
 * the nearest Resources dictionary. It looks the name up under XObject there, keeps climbing if
 * the name is not found, and caches the first stream it matches.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF display form object operator.
	/// </summary>
	public class PdfDisplayFormXObjectOperator : PdfContentStreamOperator
	{
		private PdfCosName formXObjectID;

		private PdfFormXObject formXObject;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfDisplayFormXObjectOperator()
			:
			base(PdfContentStreamOperatorType.DisplayXObject)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="formXObjectID">Form object ID.</param>
		public
			PdfDisplayFormXObjectOperator(
			PdfCosName formXObjectID)
			:
			base(PdfContentStreamOperatorType.DisplayXObject)
		{
			this.formXObjectID = formXObjectID;
		}

		/// <summary>
		/// Gets or sets the form object ID.
		/// </summary>
		public
			PdfCosName FormXObjectID
		{
			get { return formXObjectID; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("FormXObjectID");
				}

				formXObjectID = value;
			}
		}

		/// <summary>
		/// Gets or sets the form XObject.
		/// </summary>
		public
			PdfFormXObject FormXObject
		{
			// Throws NullReferenceException if Context has not been assigned. A miss leaves the
			// cache null, so the next get searches again.
			get
			{
				if (formXObject == null)
				{
					bool hasParent = true;

					PdfCosDictionary currentDictionary = Context.ContentStreamContainer;

					while (hasParent)
					{
						PdfCosDictionary resources = currentDictionary[PdfNames.Resources] as PdfCosDictionary;

						// Climbs Parent links until a dictionary with a Resources dictionary
						// appears or the chain ends.
						while (hasParent && resources == null)
						{
							currentDictionary = currentDictionary[PdfNames.Parent] as PdfCosDictionary;

							if (currentDictionary == null)
							{
								hasParent = false;
							}
							else
							{
								resources = currentDictionary[PdfNames.Resources] as PdfCosDictionary;
							}
						}

						if (resources != null)
						{
							PdfCosDictionary xObjects = resources[PdfNames.XObject] as PdfCosDictionary;

							if (xObjects != null)
							{
								// An entry that is missing, or is not a stream, gives null through
								// the as cast, and the search then carries on upward.
								PdfCosStream formStream = xObjects[formXObjectID] as PdfCosStream;

								if (formStream != null)
								{
									formXObject = new PdfFormXObject(formStream);

									hasParent = false;
								}
							}
						}

						// If this level did not resolve the name, the search moves one parent up.
						// It stops when there is no parent left, and the getter then returns null.
						if (formXObject == null && currentDictionary != null)
						{
							currentDictionary = currentDictionary[PdfNames.Parent] as PdfCosDictionary;

							hasParent = currentDictionary != null;
						}
					}
				}

				return formXObject;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("FormXObject");
				}

				formXObject = value;
			}
		}

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			// With no ID, nothing is written at all, not even the Do opcode.
			if (formXObjectID != null)
			{
				ControlSerializer.AddToolbar(
					stream, formXObjectID.Value);

				stream.WriteByte((byte)' ');

				base.RegisterConnection(stream);
			}
		}
	}
}
