using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Graphics.Text
{
    /// <summary>
    /// Breaks text into lines that fit the layout width: at line breaks, then at spaces; a word
    /// longer than a line is broken between characters when ForceLongWordsWrap is set, otherwise
    /// it stays whole on its own line. A width of 0 or less keeps every paragraph on one line.
    /// </summary>
    internal static class PdfStringLayouter
    {
        internal static List<string> LayoutString(string text, PdfFont font, PdfStringLayoutOptions options)
        {
            List<string> lines = new List<string>();
            if (text == null)
            {
                return lines;
            }

            string[] paragraphs = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            foreach (string paragraph in paragraphs)
            {
                if (options.Width <= 0 || font.ExitAssembly(paragraph) <= options.Width)
                {
                    lines.Add(paragraph);
                    continue;
                }

                StringBuilder line = new StringBuilder();
                int i = 0;
                while (i < paragraph.Length)
                {
                    // The next word with the spaces after it.
                    int end = i;
                    while (end < paragraph.Length && paragraph[end] != ' ')
                    {
                        end++;
                    }
                    while (end < paragraph.Length && paragraph[end] == ' ')
                    {
                        end++;
                    }
                    string word = paragraph.Substring(i, end - i);
                    i = end;

                    if (font.ExitAssembly((line.ToString() + word).TrimEnd(' ')) <= options.Width)
                    {
                        line.Append(word);
                        continue;
                    }

                    if (line.Length > 0)
                    {
                        lines.Add(line.ToString());
                        line.Length = 0;
                    }

                    if (font.ExitAssembly(word.TrimEnd(' ')) <= options.Width || !options.ForceLongWordsWrap)
                    {
                        line.Append(word);
                        continue;
                    }

                    foreach (char c in word)
                    {
                        if (line.Length > 0 && c != ' ' && font.ExitAssembly(line.ToString() + c) > options.Width)
                        {
                            lines.Add(line.ToString());
                            line.Length = 0;
                        }
                        line.Append(c);
                    }
                }

                if (line.Length > 0)
                {
                    lines.Add(line.ToString());
                }
            }

            return lines;
        }
    }
}
