// Stand-in for the outside HTMLConverter.HtmlToXamlConverter, which no package registry serves.
// It turns the plain HTML found in RSS descriptions into WPF flow content: p, div, h1-h6 and li become
// Paragraphs, br LineBreak, b/strong Bold, i/em Italic, u Underline; other tags are dropped, their text kept.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace HTMLConverter
{
    public static class HtmlToXamlConverter
    {
        static readonly Regex token = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+|<", RegexOptions.Singleline);
        /// <summary>
        /// Here li gives a plain Paragraph, and ul, ol, table and a are dropped, unlike the public
        /// converter, which builds List, Table and Hyperlink elements from them.
        /// </summary>
        static readonly Regex blockTag = new Regex("^(p|div|h[1-6]|li)$");
        static readonly Dictionary<string, string> inlineTags = new Dictionary<string, string>
        {
            { "b", "Bold" }, { "strong", "Bold" }, { "i", "Italic" }, { "em", "Italic" }, { "u", "Underline" }
        };

        /// <summary>
        /// Converts html into a XAML FlowDocument (asFlowDocument true) or Section, always holding at least one block.
        /// </summary>
        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            string root = asFlowDocument ? "FlowDocument" : "Section";
            StringBuilder xaml = new StringBuilder("<" + root + " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");
            Stack<string> openInlines = new Stack<string>();
            bool paragraphOpen = false;
            int blocks = 0;

            foreach (Match match in token.Matches(htmlString ?? string.Empty))
            {
                string tag = match.Groups[2].Value.ToLowerInvariant();
                bool closing = match.Groups[1].Value == "/";
                if (match.Value.StartsWith("<!--"))
                {
                    continue;
                }
                if (tag.Length == 0)
                {
                    string text = Regex.Replace(WebUtility.HtmlDecode(match.Value), @"[\s\x00-\x1f]+", " ");
                    if (text.Trim().Length == 0 && !paragraphOpen)
                    {
                        continue;
                    }
                    openParagraph(xaml, ref paragraphOpen, ref blocks);
                    xaml.Append("<Run Text=\"" + WebUtility.HtmlEncode(text) + "\" />");
                }
                else if (blockTag.IsMatch(tag))
                {
                    closeParagraph(xaml, ref paragraphOpen, openInlines);
                }
                else if (tag == "br")
                {
                    openParagraph(xaml, ref paragraphOpen, ref blocks);
                    xaml.Append("<LineBreak />");
                }
                else if (inlineTags.ContainsKey(tag) && !closing)
                {
                    openParagraph(xaml, ref paragraphOpen, ref blocks);
                    openInlines.Push(inlineTags[tag]);
                    xaml.Append("<" + inlineTags[tag] + ">");
                }
                else if (inlineTags.ContainsKey(tag) && openInlines.Contains(inlineTags[tag]))
                {
                    string inline;
                    do
                    {
                        inline = openInlines.Pop();
                        xaml.Append("</" + inline + ">");
                    } while (inline != inlineTags[tag]);
                }
            }
            closeParagraph(xaml, ref paragraphOpen, openInlines);
            if (blocks == 0)
            {
                xaml.Append("<Paragraph />");
            }
            return xaml.Append("</" + root + ">").ToString();
        }

        static void openParagraph(StringBuilder xaml, ref bool paragraphOpen, ref int blocks)
        {
            if (!paragraphOpen)
            {
                xaml.Append("<Paragraph>");
                paragraphOpen = true;
                blocks++;
            }
        }

        static void closeParagraph(StringBuilder xaml, ref bool paragraphOpen, Stack<string> openInlines)
        {
            while (openInlines.Count > 0)
            {
                xaml.Append("</" + openInlines.Pop() + ">");
            }
            if (paragraphOpen)
            {
                xaml.Append("</Paragraph>");
                paragraphOpen = false;
            }
        }
    }
}
