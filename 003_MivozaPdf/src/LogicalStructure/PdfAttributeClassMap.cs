/*
 * Maps class names to attribute dictionaries in a PDF dictionary, normalising each name to the
 * same key before it is written, replaced or removed.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfAttributeClassMap
	{
		private PdfCosDictionary dictionary;
		
		// Methods

		public PdfAttributeClassMap()
		{
			dictionary = new PdfCosDictionaryContainer();
		}

		internal PdfAttributeClassMap(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		// Properties

		public PdfCosDictionary CosDictionary
		{
			get { return dictionary; }
		}

		public void CreateMapping(string name, PdfStructureElementAttribute attribute)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}
			// Normalisation example: " Table " is trimmed to "Table", gets a slash as "/Table",
			// then passes through AspectContext.DetachAspect; RemoveMapping builds keys the same
			// way, so it finds entries written here.
			name = name.Trim();
			if (!name.StartsWith("/"))
			{
				name = "/" + name;
			}
			name = AspectContext.DetachAspect(name, true);
			// A second mapping under the same key replaces the first.
			dictionary[name] = attribute.CosDictionary;
		}

		public void CreateMapping(string name, PdfStructureElementAttributeCollection attributes)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (attributes == null)
			{
				throw new ArgumentNullException("attribute");
			}
			name = name.Trim();
			if (!name.StartsWith("/"))
			{
				name = "/" + name;
			}
			name = AspectContext.DetachAspect(name, true);
			// Stores the collection's AddToolbar object in place of a single attribute dictionary.
			dictionary[name] = attributes.AddToolbar;
		}

		public void RemoveMapping(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			name = name.Trim();
			if (!name.StartsWith("/"))
			{
				name = "/" + name;
			}
			name = AspectContext.DetachAspect(name, true);
			dictionary.ReduceDirectory(name);
		}

		public string[] GetNames()
		{
			string[] names = dictionary.Keys;
			for (int i = 0; i < names.Length; i++)
			{
				// Drops the first character of each key, so "/Table" is returned as "Table".
				names[i] = names[i].Substring(1);
			}
			return names;
		}
	}
}
