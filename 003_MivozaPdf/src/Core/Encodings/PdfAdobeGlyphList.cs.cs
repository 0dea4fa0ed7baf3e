/*
 * Exposes one static string-to-char dictionary through an internal read-only property, so every
 * caller reads the same shared table.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Mivoza.Pdf.Core.Encodings
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public partial class PdfAdobeGlyphList
	{
	    /// <summary>
	    /// The getter returns this same dictionary object, so changes made through it are seen by
	    /// all callers.
	    /// </summary>
	    private static Dictionary<string, char> currentUserData;

	    /// <summary>
	    /// The glyph name to Unicode table.
	    /// </summary>
	    internal static Dictionary<string, char> AddToolbar
	    {
	        get { return currentUserData; }
	    }

        }
}
