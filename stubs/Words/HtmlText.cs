// Part of the Aspose.Words stand-in (also used by the Aspose.Pdf stand-in): the text of an HTML
// page, as a reader sees it, through HtmlAgilityPack. Block elements and <br> end lines, table
// cells are parted by tabs, entities are decoded, and script, style, head and comments are left out.
namespace Aspose.Words
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using HtmlAgilityPack;

    internal static class HtmlText
    {
        private static readonly HashSet<string> Skipped = new HashSet<string>
        {
            "script", "style", "head", "title", "noscript", "template"
        };

        private static readonly HashSet<string> Blocks = new HashSet<string>
        {
            "address", "article", "aside", "blockquote", "body", "center", "dd", "div", "dl", "dt",
            "fieldset", "figure", "footer", "form", "h1", "h2", "h3", "h4", "h5", "h6", "header", "hr",
            "html", "li", "main", "nav", "ol", "p", "pre", "section", "table", "tbody", "tfoot", "thead",
            "tr", "ul"
        };

        // The page's text, lines joined with "\n", at most one empty line in a row.
        internal static string ToText(string html)
        {
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html ?? string.Empty);
            StringBuilder text = new StringBuilder();
            Walk(document.DocumentNode, text, false);
            IEnumerable<string> lines = text.ToString().Replace('\u00A0', ' ').Split('\n').Select(line => line.TrimEnd());
            string joined = string.Join("\n", lines);
            return Regex.Replace(joined, "\n{3,}", "\n\n").Trim('\n');
        }

        private static void Walk(HtmlNode node, StringBuilder text, bool preformatted)
        {
            if (node.NodeType == HtmlNodeType.Comment)
            {
                return;
            }

            if (node.NodeType == HtmlNodeType.Text)
            {
                string value = HtmlEntity.DeEntitize(((HtmlTextNode)node).Text);
                if (preformatted)
                {
                    text.Append(value.Replace("\r\n", "\n").Replace('\r', '\n'));
                    return;
                }

                value = Regex.Replace(value, "[ \t\r\n\f]+", " ");
                if (text.Length == 0 || text[text.Length - 1] == '\n' || text[text.Length - 1] == ' ' || text[text.Length - 1] == '\t')
                {
                    value = value.TrimStart(' ');
                }

                text.Append(value);
                return;
            }

            string name = node.Name.ToLowerInvariant();
            if (Skipped.Contains(name))
            {
                return;
            }

            if (name == "br")
            {
                text.Append('\n');
                return;
            }

            bool block = Blocks.Contains(name);
            if (block)
            {
                EndLine(text);
            }

            foreach (HtmlNode child in node.ChildNodes)
            {
                Walk(child, text, preformatted || name == "pre");
            }

            if (block)
            {
                EndLine(text);
            }
            else if (name == "td" || name == "th")
            {
                text.Append('\t');
            }
        }

        private static void EndLine(StringBuilder text)
        {
            if (text.Length > 0 && text[text.Length - 1] != '\n')
            {
                text.Append('\n');
            }
        }
    }
}
