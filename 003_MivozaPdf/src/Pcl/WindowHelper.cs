/*
 * Prepares a password string through a fixed pipeline in DeleteDrive. The pipeline rejects
 * characters from one IconScope table, deletes those from another and turns a third set into
 * spaces. It then normalizes the result with NfcNormalizer.QuoteIcon, rejects prohibited
 * characters and checks how right-to-left and left-to-right characters are mixed. The private
 * helpers scan a StringBuilder against either a flat character list or a list of entries that each
 * hold one character or an inclusive range, and every rejection throws ArgumentException.
 */
using System;
using System.Text;

namespace Mivoza.Pdf.Pcl
{
    internal class WindowHelper
    {
        ///<summary>
        /// Initializes a new instance of the WindowHelper class.
        /// </summary>
        public WindowHelper() { }

        /// <summary>
        /// Prepares a password string: maps and normalizes it and checks it for prohibited characters and invalid LTR/RTL combinations.
        /// </summary>
        /// <param name="password">String to prepare.</param>
        /// <returns>Prepared string</returns>
        internal static string DeleteDrive(string password)
        {
            // Null input throws NullReferenceException before any other check.
            if (password == null)
                throw new NullReferenceException();
            StringBuilder builder = new StringBuilder(password);

            // This check runs on the raw input, before any deletion or mapping.
            if (ContainsAny(builder, IconScope.currentUserData))
                throw new ArgumentException("Password contains unassigned codepoints.");

            // Deletion happens before normalization, so the normalizer never sees these
            // characters.
            RemoveAll(builder, IconScope.nameID);

            // Each character found in IconScope.childLock becomes a single space, so the length
            // stays the same.
            for (int index = 0; index < builder.Length; index++)
            {
                if (Array.IndexOf(IconScope.childLock, builder[index]) != -1)
                    builder[index] = ' ';
            }

            // The prohibited-character checks run on this normalized output, so characters
            // produced by normalization are checked too.
            builder = new StringBuilder(NfcNormalizer.QuoteIcon(builder.ToString()));

            if (
                ContainsAny(builder, IconScope.childLock) ||
                ContainsAny(builder, IconScope.parentCategory) ||
                ContainsAny(builder, IconScope.outputHeader) ||
                ContainsAny(builder, IconScope.containerLength) ||
                ContainsAny(builder, IconScope.previousHandler) ||
                ContainsAny(builder, IconScope.urlSet) ||
                ContainsAny(builder, IconScope.activeUri) ||
                ContainsAny(builder, IconScope.managerEnabled) ||
                ContainsAny(builder, IconScope.variableMap)
                )
                throw new ArgumentException("Password contains prohibited characters.");

            // An empty password contains neither set, so the first and last characters are read
            // only when at least one right-to-left character exists, which also means the string
            // is non-empty.
            bool containsRightToLeftCharacter = ContainsAny(builder, IconScope.cancelCount);

            bool containsLeftToRightCharacter = ContainsAny(builder, IconScope.rootWrapper);

            // Any mix of both directions is rejected, whatever the order of the characters.
            if (containsRightToLeftCharacter)
            {
                if (containsLeftToRightCharacter)
                    throw new ArgumentException("Password contains an invalid combination or LTR and RTL characters.");
            }

            // A string with right-to-left characters must also start and end with one; a string
            // whose last character lies outside cancelCount fails even when every other character
            // is in it.
            if (containsRightToLeftCharacter)
                if (!ContainsAny(builder[0], IconScope.cancelCount) || !ContainsAny(builder[builder.Length - 1], IconScope.cancelCount))
                    throw new ArgumentException("Password contains an invalid combination or LTR and RTL characters.");

            return builder.ToString();
        }

        /// <summary>
        /// Returns true on the first match; an empty list or empty text gives false.
        /// </summary>
        private static bool ContainsAny(StringBuilder text, char[] characters)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                char character = characters[i];

                for (int position = 0; position < text.Length; position++)
                    if (character == text[position])
                        return true;
            }
            return false;
        }

        /// <summary>
        /// An entry of length 1 matches one character, and an entry of length 2 matches the
        /// inclusive range first to last, so {'a','f'} matches 'c'; entries of any other length
        /// match nothing.
        /// </summary>
        private static bool ContainsAny(StringBuilder text, char[][] ranges)
        {
            for (int i = 0; i < ranges.Length; i++)
            {
                char[] range = ranges[i];

                if (1 == range.Length)
                {
                    char character = range[0];

                    for (int position = 0; position < text.Length; position++)
                        if (character == text[position])
                            return true;
                }
                else
                {
                    if (2 == range.Length)
                    {
                        char first = range[0];
                        char last = range[1];

                        for (int position = 0; position < text.Length; position++)
                            if (first <= text[position] && last >= text[position])
                                return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same entry rules to a single character.
        /// </summary>
        private static bool ContainsAny(char character, char[][] ranges)
        {
            for (int i = 0; i < ranges.Length; i++)
            {
                char[] range = ranges[i];

                if (1 == range.Length)
                {
                    if (character == range[0])
                        return true;
                }
                else
                {
                    if (2 == range.Length)
                    {
                        char first = range[0];
                        char last = range[1];
                        if (first <= character && last >= character)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Position advances only when nothing was removed, so adjacent matches are all removed:
        /// removing 'a' from "aab" leaves "b".
        /// </summary>
        private static void RemoveAll(StringBuilder text, char[] characters)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                char character = characters[i];

                int position = 0;

                while (position < text.Length)
                {
                    if (character == text[position])
                        text.Remove(position, 1);
                    else
                        position++;
                }
            }
        }

        private static void RemoveAll(StringBuilder text, char[][] ranges)
        {
            for (int i = 0; i < ranges.Length; i++)
            {
                char[] range = ranges[i];

                if (1 == range.Length)
                {
                    char character = range[0];

                    int position = 0;

                    while (position < text.Length)
                    {
                        if (character == text[position])
                            text.Remove(position, 1);
                        else
                            position++;
                    }
                }
                else
                {
                    if (2 == range.Length)
                    {
                        char first = range[0];
                        char last = range[1];

                        int position = 0;

                        while (position < text.Length)
                        {
                            if (first <= text[position] &&
                                last >= text[position])
                                text.Remove(position, 1);
                            else
                                position++;
                        }
                    }
                }
            }
        }

        private static void ReplaceAll(StringBuilder text, char[] characters, string[] replacements)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                char character = characters[i];

                int position = 0;

                while (position < text.Length)
                {
                    if (character == text[position])
                    {
                        text.Remove(position, 1);

                        if (replacements[i] != null)
                        {
                            string replacement = replacements[i];

                            text.Insert(position, replacement);

                            position += replacement.Length - 1;
                        }
                    }
                    else
                        position++;
                }
            }
        }
    }
}
