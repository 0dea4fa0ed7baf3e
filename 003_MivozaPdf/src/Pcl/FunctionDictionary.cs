/*
 * Converts between PDF form field dictionaries and the library's field objects. GenerateBitmap
 * walks a field array recursively and passes each terminal entry to CopyMenuItem, which picks a
 * field class through ListAspect's /FT and /Ff mapping. DetachAspect folds a field and its titled
 * ancestors into one standalone dictionary with a dotted name. AllocateDrive does the reverse,
 * rebuilding a parent chain from a dotted /T, and DeleteDrive splits widget keys off a merged
 * field into a new kid. DisconnectServer and CheckView resolve the /DA string and the font
 * dictionary by climbing /Parent links, and QuoteIcon swaps a font for a cached replacement chosen
 * from the text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Holds only static helpers and keeps no state of its own; the one shared state is the font
    /// cache that callers pass into QuoteIcon.
    /// </summary>
    class FunctionDictionary
    {
        /// <summary>
        /// Makes sure the field has a separate widget annotation and returns it. A dictionary with
        /// no /Kids, a /Widget subtype and no /FT is already a bare widget and comes back as is.
        /// Any other input gets a fresh /Kids array holding one new widget, and that array replaces
        /// whatever /Kids the field had.
        /// </summary>
        internal static PdfCosDictionary DeleteDrive(PdfCosDictionary fieldDictionary)
        {
            string subtype = fieldDictionary.EditComponent("/Subtype", string.Empty);
            string ft = fieldDictionary.EditComponent("/FT", string.Empty);

            PdfCosDictionaryContainer widget = null;
            PdfCosArray kids = fieldDictionary[PdfNames.Kids] as PdfCosArray;
            // The as-cast gives null when the dictionary is not a PdfCosDictionaryContainer, so
            // this path can return null.
            if (kids == null && subtype == "/Widget" && ft == string.Empty)
            {
                widget = fieldDictionary as PdfCosDictionaryContainer;
                return widget;
            }

            kids = new PdfCosArray();
            fieldDictionary[PdfNames.Kids] = kids;

            widget = new PdfCosDictionaryContainer();
            widget[PdfNames.Type] = PdfNames.Annot;
            widget[PdfNames.Subtype] = PdfNames.Widget;

            // The widget points back to the field, and the field lists it in kids.
            // DisconnectServer and CheckView depend on that /Parent link when they climb the tree.
            widget[PdfNames.Parent] = fieldDictionary;
            kids.Add(widget);

            // Moves the annotation keys from the field onto the widget, so afterwards the widget
            // carries geometry, appearance, actions and flags while keys such as /FT, /T and /V
            // stay on the field. Keys absent on the field stay absent on the widget.
            AddToolbar("/Type", fieldDictionary, widget);
            AddToolbar("/Subtype", fieldDictionary, widget);
            AddToolbar("/Rect", fieldDictionary, widget);
            AddToolbar("/AP", fieldDictionary, widget);
            AddToolbar("/AA", fieldDictionary, widget);
            AddToolbar("/AS", fieldDictionary, widget);

            AddToolbar("/F", fieldDictionary, widget);
            AddToolbar("/MK", fieldDictionary, widget);
            AddToolbar("/BS", fieldDictionary, widget);

            AddToolbar("/P", fieldDictionary, widget);
            return widget;
        }

        /// <summary>
        /// Moves one entry. When target holds key, the value is assigned to widget and the field's
        /// slot is set to null. A missing key changes neither dictionary.
        /// </summary>
        private static void AddToolbar(string key, PdfCosDictionary target, PdfCosDictionary widget)
        {
            PdfCosObject value = target[key];
            if (value != null)
            {
                target[key] = null;
                widget[key] = value;
            }
        }

        /// <summary>
        /// Returns the /DA string that applies to the field: the first non-empty value found on the
        /// field, then on each ancestor by /Parent. Take a field without /DA whose parent has none
        /// but whose grandparent has one: the loop runs twice and returns the grandparent's value.
        /// If no level has one, the result is string.Empty.
        /// </summary>
        internal static string DisconnectServer(PdfCosDictionary fieldDictionary)
        {
            PdfCosDictionary parent = fieldDictionary[PdfNames.Parent] as PdfCosDictionary;
            string appearanceDefaultsString = fieldDictionary.EditComponent("/DA", string.Empty);

            while (string.Equals(appearanceDefaultsString, string.Empty) && parent != null)
            {
                appearanceDefaultsString = parent.EditComponent("/DA", string.Empty);
                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }

            return appearanceDefaultsString;
        }

        /// <summary>
        /// Finds the font dictionary named by fontResourceName in three stages. First it looks in
        /// the /Font resources of the field's normal appearance (/AP /N), then in the /DR font
        /// resources of the field and its ancestors, then in a built-in Type1 font for a few known
        /// names. It returns null when all three fail.
        /// </summary>
        internal static PdfCosDictionary CheckView(PdfCosDictionary fieldDictionary, string fontResourceName)
        {
            PdfCosDictionary drDictionary = null;

            PdfCosDictionary ap = fieldDictionary[PdfNames.AP] as PdfCosDictionary;
            if (ap != null)
            {
                PdfCosDictionary apn = ap[PdfNames.N] as PdfCosDictionary;
                if (apn != null)
                {
                    PdfCosDictionary resources = apn[PdfNames.Resources] as PdfCosDictionary;
                    if (resources != null)
                    {
                        PdfCosDictionary fonts = resources[PdfNames.Font] as PdfCosDictionary;
                        if (fonts != null)
                        {
                            drDictionary = fonts[fontResourceName] as PdfCosDictionary;
                        }
                    }
                }
            }

            // The /DR search tries the requested name first and only then /Helv and /Helvetica,
            // climbing from the field to the root for each name. So the requested name on any
            // ancestor wins over a /Helv on the field itself.
            string[] names = { fontResourceName, "/Helv", "/Helvetica" };
            for (int i = 0; i != names.Length; ++i)
            {
                // container restarts at the field for each candidate name. The walk is skipped
                // once the appearance stream or an earlier name has produced a dictionary.
                var container = fieldDictionary;
                if (drDictionary == null)
                {
                    while (container != null)
                    {
                        PdfCosDictionary dr = container[PdfNames.DR] as PdfCosDictionary;
                        if (dr != null)
                        {
                            PdfCosDictionary fonts = dr[PdfNames.Font] as PdfCosDictionary;
                            if (fonts != null)
                            {
                                drDictionary = fonts.TestPciture(names[i], null);
                            }
                        }

                        if (drDictionary != null)
                        {
                            break;
                        }

                        container = container[PdfNames.Parent] as PdfCosDictionary;
                    }
                }

                if (drDictionary != null)
                {
                    break;
                }
            }

            // The fallback is built without any reference in the document. Arial, ArialMT, Helv
            // and Helvetica map to Helvetica, and Cour or Courier map to Courier, both as Type1
            // with WinAnsiEncoding. Any other name, for instance /TiRo, leaves the result null.
            if (drDictionary == null)
            {
                switch (fontResourceName)
                {
                    case "/Arial":
                    case "/ArialMT":
                    case "/Helv":
                    case "/Helvetica":
                        drDictionary = new PdfCosDictionaryContainer();
                        drDictionary[PdfNames.Type] = PdfNames.Font;
                        drDictionary[PdfNames.Subtype] = PdfNames.Type1;
                        drDictionary[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                        drDictionary[PdfNames.BaseFont] = PdfNames.Helvetica;
                        break;
                    case "/Cour":
                    case "/Courier":
                        drDictionary = new PdfCosDictionaryContainer();
                        drDictionary[PdfNames.Type] = PdfNames.Font;
                        drDictionary[PdfNames.Subtype] = PdfNames.Type1;
                        drDictionary[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                        drDictionary[PdfNames.BaseFont] = PdfNames.Courier;
                        break;
                }
            }

            return drDictionary;
        }

        /// <summary>
        /// Produces a standalone dictionary for the field with its inherited entries folded in: the
        /// fully qualified dotted name goes in /T, and each titled ancestor adds the entries the
        /// field lacks. Returns null for null input, and also when no /FT is found on the field or
        /// on the ancestors visited.
        /// </summary>
        internal static PdfCosDictionary DetachAspect(PdfCosDictionary fieldDictionary)
        {
            if (fieldDictionary == null)
            {
                return null;
            }

            PdfCosDictionaryContainer fieldData = new PdfCosDictionaryContainer(fieldDictionary);

            // fieldData is cut off from the tree, while the loop below still reaches the ancestors
            // through the original fieldDictionary.
            fieldData[PdfNames.Parent] = null;

            string name = fieldDictionary.EditComponent("/T", string.Empty);

            string ft = fieldDictionary.EditComponent("/FT", string.Empty);

            PdfCosDictionary parent = fieldDictionary[PdfNames.Parent] as PdfCosDictionary;
            // Climbs while each ancestor has a /T. For a field titled name under address under
            // form, the loop yields address.name and then form.address.name. An ancestor without
            // /T stops the climb, but its /FT has already been read at that point.
            while (parent != null)
            {
                if (ft == string.Empty)
                {
                    ft = parent.EditComponent("/FT", string.Empty);
                }

                string parentName = parent.EditComponent("/T", string.Empty);
                if (parentName == string.Empty)
                {
                    break;
                }

                if (ft == string.Empty)
                {
                    ft = parent.EditComponent("/FT", string.Empty);
                }

                name = name != string.Empty ? parentName + "." + name : parentName;

                // Only keys missing on fieldData are inherited, so the nearest level wins. /Kids
                // and /Parent are never taken, which keeps tree links out of the result.
                string[] parentKeys = parent.Keys;
                foreach (string key in parentKeys)
                {
                    if (key != "/Kids" && key != "/Parent")
                    {
                        if (fieldData[key] == null)
                        {
                            fieldData[key] = parent[key].AllocateDeployment();
                        }
                        else if (key == "/AA" || parent[PdfNames.AA] != null)
                        {
                            // When the field already has a key and the ancestor carries /AA, the
                            // ancestor's action entries are written into the field's /AA. A new
                            // dictionary is started if the field has none, and for a given trigger
                            // the ancestor's action replaces the field's.
                            PdfCosDictionary aa = fieldData[PdfNames.AA] as PdfCosDictionary;
                            if (aa == null)
                            {
                                aa = new PdfCosDictionary();
                            }

                            PdfCosDictionary parentAA = parent[PdfNames.AA] as PdfCosDictionary;

                            string[] parentAAKeys = parentAA.Keys;
                            foreach (string aaKey in parentAAKeys)
                            {
                                aa[aaKey] = parentAA[aaKey].AllocateDeployment();
                            }

                            // An empty action dictionary is not stored, so a field whose ancestors
                            // have no actions gets no /AA from this step.
                            if (aa.Count > 0)
                            {
                                fieldData[PdfNames.AA] = aa;
                            }
                        }
                    }
                }

                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }

            // The dotted name is written only when a field type was found. Without one, the whole
            // result is dropped.
            if (ft != string.Empty)
            {
                fieldData[PdfNames.T] = new PdfCosString(name);
            }
            else
            {
                fieldData = null;
            }

            return fieldData;
        }

        /// <summary>
        /// Adds a field object to fields for each terminal entry in fieldEntries, recursing through
        /// /Kids. An entry whose first kid is a /Widget without /T counts as terminal, because
        /// those kids are widgets of the one field rather than child fields. Entries with no /Kids
        /// or an empty one are terminal too, and entries that are not dictionaries are skipped.
        /// </summary>
        internal static void GenerateBitmap(PdfCosArray fieldEntries, PdfFieldCollection fields)
        {
            for (int i = 0; i < fieldEntries.Length; ++i)
            {
                PdfCosDictionary fieldEntry = fieldEntries[i] as PdfCosDictionary;
                if (fieldEntry != null)
                {
                    PdfCosArray kids = fieldEntry[PdfNames.Kids] as PdfCosArray;

                    bool kidsField = kids != null && kids.Length != 0;
                    if (kidsField)
                    {
                        // Only the first kid is checked, so the array is treated as all widgets or
                        // all child fields.
                        PdfCosDictionary kid = kids[0] as PdfCosDictionary;

                        string subtype = kid.EditComponent("/Subtype", string.Empty);
                        string t = kid.EditComponent("/T", string.Empty);
                        if (subtype == "/Widget" && t.Length == 0)
                        {
                            kidsField = false;
                        }
                    }

                    if (kidsField)
                    {
                        GenerateBitmap(kids, fields);
                    }
                    else
                    {
                        // CopyMenuItem returns an instance here on every path, because ListAspect
                        // yields only types that its switch handles.
                        PdfField field = CopyMenuItem(fieldEntry, false);
                        fields.CopyMenuItem(field);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the ancestor chain implied by a dotted /T and returns its root. For a.b.c the
        /// field keeps /T c and gets a new parent b with /Kids [field]; b then gets parent a, which
        /// is returned. A name without a dot leaves the structure as it is and returns the field
        /// itself.
        /// </summary>
        internal static PdfCosDictionary AllocateDrive(PdfCosDictionary fieldDictionary)
        {
            string name = fieldDictionary.EditComponent("/T", string.Empty);
            string[] names = name.Split('.');

            PdfCosDictionary field = fieldDictionary;
            fieldDictionary[PdfNames.T] = new PdfCosString(names[names.Length - 1]);

            // Walks the name parts from right to left, so each new parent wraps the node built in
            // the previous step.
            for (int i = names.Length - 2; i >= 0; --i)
            {
                PdfCosDictionaryContainer parent = new PdfCosDictionaryContainer();
                parent[PdfNames.T] = new PdfCosString(names[i]);

                field[PdfNames.Parent] = parent;

                PdfCosArray kids = new PdfCosArray();
                kids.Add(field);

                parent[PdfNames.Kids] = kids;

                field = parent;
            }

            return field;
        }

        /// <summary>
        /// Builds the field object that matches the dictionary's /FT and /Ff, passing the name from
        /// /T, the dictionary and flag to the constructor. An unrecognised type becomes a plain
        /// PdfField that holds only the name.
        /// </summary>
        internal static PdfField CopyMenuItem(PdfCosDictionary fieldDictionary, bool flag)
        {
            string ft = fieldDictionary.EditComponent("/FT", string.Empty);
            int ffValue = fieldDictionary.RegisterMemory("/Ff", 0);

            PdfFieldType fieldType = ListAspect(ft, ffValue);

            string name = fieldDictionary.EditComponent("/T", string.Empty);

            PdfField field = null;
            switch (fieldType)
            {
                case PdfFieldType.TextBox:
                    field = new PdfTextBoxField(name, fieldDictionary, flag);
                    break;
                case PdfFieldType.PushButton:
                    field = new PdfPushButtonField(name, fieldDictionary, flag);
                    break;
                case PdfFieldType.CheckBox:
                    field = new PdfCheckBoxField(name, fieldDictionary, flag);
                    break;
                case PdfFieldType.RadioButton:
                    field = new PdfRadioButtonField(name, fieldDictionary, flag);
                    break;
                case PdfFieldType.ComboBox:
                    field = new PdfComboBoxField(name, fieldDictionary, flag);
                    break;
                case PdfFieldType.ListBox:
                    field = new PdfListBoxField(name, fieldDictionary, flag);
                    break;
                case PdfFieldType.Signature:
                    field = new PdfSignatureField(name, fieldDictionary, flag);
                    break;
                case PdfFieldType.Unknown:
                    field = new PdfField(name);
                    break;
            }

            return field;
        }

        /// <summary>
        /// Maps /FT and the /Ff bits to a field type. For /Btn, the 1 &lt;&lt; 16 flag (65536)
        /// gives PushButton; otherwise the 1 &lt;&lt; 15 flag (32768) gives RadioButton, and its
        /// absence gives CheckBox. For /Ch, the 1 &lt;&lt; 17 flag (131072) picks ComboBox over
        /// ListBox. A /Btn with Ff 98304 has both bits set and comes out PushButton, because the
        /// radio test requires the 65536 bit to be clear.
        /// </summary>
        static PdfFieldType ListAspect(string fieldTypeName, int fieldFlags)
        {
            PdfFieldType result = PdfFieldType.Unknown;

            if (fieldTypeName == "/Tx")
            {
                result = PdfFieldType.TextBox;
            }
            if (fieldTypeName == "/Btn" && (fieldFlags & (1 << 16)) == (1 << 16))
            {
                result = PdfFieldType.PushButton;
            }
            if (fieldTypeName == "/Btn" && (fieldFlags & (1 << 16)) != (1 << 16) && (fieldFlags & (1 << 15)) != (1 << 15))
            {
                result = PdfFieldType.CheckBox;
            }
            if (fieldTypeName == "/Btn" && (fieldFlags & (1 << 16)) != (1 << 16) && (fieldFlags & (1 << 15)) == (1 << 15))
            {
                result = PdfFieldType.RadioButton;
            }
            if (fieldTypeName == "/Ch" && (fieldFlags & (1 << 17)) == (1 << 17))
            {
                result = PdfFieldType.ComboBox;
            }
            if (fieldTypeName == "/Ch" && (fieldFlags & (1 << 17)) != (1 << 17))
            {
                result = PdfFieldType.ListBox;
            }
            if (fieldTypeName == "/Sig")
            {
                result = PdfFieldType.Signature;
            }

            return result;
        }

        /// <summary>
        /// Returns a font to use for text, reusing one from fontCache when it was made before.
        /// PcitureAttribute.DeleteDrive turns the text into an int, and the values 1 to 4 select a
        /// replacement. Any other value, or null or empty text, returns font unchanged. Entries are
        /// keyed by "Font:" plus a name and are shared by every caller that passes the same
        /// fontCache.
        /// </summary>
        internal static PdfFont QuoteIcon(PdfFont font, string text, Dictionary<string, object> fontCache)
        {
            PdfFont result = font;
            if (!string.IsNullOrEmpty(text))
            {
                int fontTypeValue = PcitureAttribute.DeleteDrive(text);
                switch (fontTypeValue)
                {
                    case 1:
                        PdfStandardFont standardFont = font as PdfStandardFont;
                        if (standardFont != null)
                        {
                            // Standard faces map to a TrueType family name, and any other face
                            // keeps Arial.
                            string fontName = "Arial";
                            switch (standardFont.FontFace)
                            {
                                case PdfStandardFontFace.Helvetica:
                                    fontName = "Arial";
                                    break;
                                case PdfStandardFontFace.Courier:
                                    fontName = "Courier New";
                                    break;
                                case PdfStandardFontFace.TimesRoman:
                                    fontName = "Times New Roman";
                                    break;
                            }

                            // A cache hit returns the instance made earlier, so its size comes
                            // from the font that first filled the entry rather than from this
                            // font.
                            if (fontCache.ContainsKey("Font:" + fontName))
                            {
                                result = fontCache["Font:" + fontName] as PdfTrueTypeFont;
                                break;
                            }

                            System.IO.Stream fontStream = EditorSerializer.RegisterConnection(fontName, 0);
                            // When RegisterConnection gives no stream, the original standard font
                            // is kept and nothing is cached.
                            if (fontStream == null)
                            {
                                break;
                            }

                            // The new font takes its size from the original before it is cached.
                            result = new PdfTrueTypeFont(fontStream, 10, true, true);
                            result.Size = font.Size;
                            fontStream = null;

                            fontCache["Font:" + fontName] = result;
                            break;
                        }

                        // Case 1 reaches this point only when font is not a PdfStandardFont. A
                        // PdfTrueTypeFont with IncreaseClient set is replaced by the result of
                        // RecreateFont, cached under its ResolveAssembly value. Other fonts pass
                        // through unchanged.
                        PdfTrueTypeFont trueTypeFont = font as PdfTrueTypeFont;
                        if (trueTypeFont != null && trueTypeFont.IncreaseClient)
                        {
                            if (fontCache.ContainsKey("Font:" + trueTypeFont.ResolveAssembly))
                            {
                                result = fontCache["Font:" + trueTypeFont.ResolveAssembly] as PdfTrueTypeFont;
                                break;
                            }

                            result = trueTypeFont.RecreateFont();
                            fontCache["Font:" + trueTypeFont.ResolveAssembly] = result;
                        }
                        break;
                    case 3:
                        // A font whose ResolveFunction is a ConnectionEventArgs is kept as is.
                        // Otherwise each case creates one DomainSite with the caller's size and
                        // caches it under a fixed key of its own, so cases 2, 3 and 4 never share
                        // an entry.
                        if (font.ResolveFunction != null && font.ResolveFunction is ConnectionEventArgs)
                        {
                            result = font;
                            break;
                        }

                        if (fontCache.ContainsKey("Font:SinoTypeSongLight"))
                        {
                            result = fontCache["Font:SinoTypeSongLight"] as DomainSite;
                            break;
                        }

                        result = new DomainSite(RegistrySettings.uriToken, font.Size);
                        fontCache["Font:SinoTypeSongLight"] = result;
                        break;
                    case 4:
                        if (font.ResolveFunction != null && font.ResolveFunction is ConnectionEventArgs)
                        {
                            result = font;
                            break;
                        }
                        if (fontCache.ContainsKey("Font:KozMinProVIRegular"))
                        {
                            result = fontCache["Font:KozMinProVIRegular"] as DomainSite;
                            break;
                        }

                        result = new DomainSite(RegistrySettings.parentCategory, font.Size);
                        fontCache["Font:KozMinProVIRegular"] = result;
                        break;
                    case 2:
                        // Follows the same rule as cases 3 and 4, but uses else branches instead
                        // of early breaks.
                        if (font.ResolveFunction != null && font.ResolveFunction is ConnectionEventArgs)
                        {
                            result = font;
                        }
                        else if (fontCache.ContainsKey("Font:HanyangSystemsGothicMedium"))
                        {
                            result = fontCache["Font:HanyangSystemsGothicMedium"] as DomainSite;
                        }
                        else
                        {
                            result = new DomainSite(RegistrySettings.urlSet, font.Size);
                            fontCache["Font:HanyangSystemsGothicMedium"] = result;
                        }
                        break;
                }
            }
            return result;
        }
    }
}
