/*
 * Associates string identifiers with structure elements, keeping an in-memory dictionary and a PDF
 * name tree updated together through one indexer.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfIdMap
	{
		/// <summary>
		/// Filled only by the setter, and the getter consults nothing else, so an identifier
		/// present only in a loaded name tree reads as null.
		/// </summary>
		private Dictionary<string, PdfStructureElement> elements;
		private PdfNameTree idTree;

		// Methods
		public PdfIdMap()
		{
			idTree = new PdfNameTree();
			elements = new Dictionary<string, PdfStructureElement>();
		}

		internal PdfIdMap(PdfCosDictionary dictionary)
		{
			idTree = new PdfNameTree(dictionary);
			elements = new Dictionary<string, PdfStructureElement>();
		}

		internal PdfCosObject DisconnectServer
		{
			get { return idTree.AddToolbar; }
		}

		public PdfStructureElement this[string identifier]
		{
			get
			{
				if (identifier == null)
				{
					throw new ArgumentNullException("identifier cannot be null.");
				}
				PdfStructureElement element = null;
				if (elements.ContainsKey(identifier))
				{
					element = elements[identifier];
				}
				return element;
			}
			set
			{
				if (identifier == null)
				{
					throw new ArgumentNullException("identifier cannot be null.");
				}
				// Assigning null removes the identifier from both the dictionary and the tree; any
				// other value is stored in both, with the tree receiving the element's
				// CosDictionary.
				if (value != null)
				{
					elements[identifier] = value;
					idTree.DisconnectServer(identifier, value.CosDictionary);
				}
				else
				{
					elements.Remove(identifier);
					idTree.CheckView(identifier);
				}
			}
		}
	}
}
