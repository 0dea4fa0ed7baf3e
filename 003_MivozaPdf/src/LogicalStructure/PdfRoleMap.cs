/*
 * Maps structure type names to role names in a PDF dictionary, adding a slash to keys and values
 * on write and stripping it on read.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfRoleMap
	{
		private PdfCosDictionary dictionary;
		
		// Methods

		public PdfRoleMap()
		{
			dictionary = new PdfCosDictionaryContainer();
		}

		internal PdfRoleMap(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		internal PdfCosDictionary AddToolbar
		{
			get { return dictionary; }
		}

		public string this[string structureType]
		{
			get
			{
				if (structureType == null)
				{
					throw new ArgumentNullException("structureType cannot be null.");
				}
				// The getter always prepends a slash, so "Para" looks up key "/Para"; a stored
				// value has its first character dropped before it goes to
				// AspectContext.GenerateBitmap.
				string role = dictionary.EditComponent("/" + structureType, null);
				if (role != null)
				{
					role = AspectContext.GenerateBitmap(role.Substring(1));
				}
				return role;
			}
			set
			{
				if (structureType == null)
				{
					throw new ArgumentNullException("structureType cannot be null.");
				}
				if (!structureType.StartsWith("/"))
				{
					structureType = "/" + structureType;
				}
				string prefix = "/";
				bool hasPrefix = false;
				// A value given as "/P" is passed with its slash and true to DetachAspect; a value
				// given as "P" is passed with false, and a slash is prepended to the result.
				if (value != null && value.StartsWith("/"))
				{
					prefix = "";
					hasPrefix = true;
				}
				if (value != null)
				{
					dictionary[structureType] = new PdfCosName(prefix + AspectContext.DetachAspect(value, hasPrefix));
				}
				else
				{
					dictionary[structureType] = null;
				}
			}
		}

		public string[] Keys
		{
			get
			{
				string[] keys = dictionary.Keys;
				for (int i = 0; i < keys.Length; i++)
				{
					keys[i] = keys[i].Substring(1);
				}
				return keys;
			}
		}
	}
}
