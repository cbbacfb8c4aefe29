// Stand-in for Aspose.Pdf's Document made from an HTML page and saved as PDF. The page is tidied
// with HtmlAgilityPack (head, style, script and comments dropped, tags closed, images kept only when
// they are local files) and rendered by iTextSharp's HtmlWorker on A4 pages. Where HtmlWorker fails
// on the page, or leaves out most of its text, the PDF holds the page's text (HtmlText.cs) as plain
// paragraphs instead, so the text is always there to be read and extracted. HtmlWorker's fonts
// cover Western (cp1252) text only: a page with other letters is written as plain paragraphs in a
// Unicode font of the system (DejaVu Sans or Noto Sans on Linux, Arial on Windows) when there is one.
namespace Aspose.Pdf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using HtmlAgilityPack;
    using iTextSharp.text;
    using iTextSharp.text.html.simpleparser;
    using iTextSharp.text.pdf;

    public class Document
    {
        private static readonly string[] DroppedTags =
        {
            "script", "style", "head", "title", "noscript", "meta", "link", "base", "object", "embed", "iframe"
        };

        // The letters of cp1252 above U+00FF, which the standard PDF fonts also have.
        private const string WesternExtra = "\u20AC\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u017D\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u017E\u0178";

        private static readonly string UnicodeFontFile = new[]
        {
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
            "/usr/share/fonts/truetype/noto/NotoSans-Regular.ttf",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf")
        }.FirstOrDefault(File.Exists);

        private readonly string html;
        private readonly HtmlLoadOptions options;

        // Reads the whole page from the stream now (the caller may close it before Save).
        public Document(Stream htmlStream, HtmlLoadOptions options)
        {
            using (StreamReader reader = new StreamReader(htmlStream, Encoding.UTF8, true, 4096, true))
            {
                html = reader.ReadToEnd();
            }

            this.options = options ?? new HtmlLoadOptions(null);
        }

        public void Save(string path)
        {
            string text = Aspose.Words.HtmlText.ToText(html);
            bool unicode = UnicodeFontFile != null && text.Any(c => c > '\u00FF' && WesternExtra.IndexOf(c) < 0);
            byte[] pdf = null;
            if (!unicode)
            {
                try
                {
                    pdf = RenderHtml(text);
                }
                catch (Exception)
                {
                    pdf = null;
                }
            }

            File.WriteAllBytes(path, pdf ?? RenderText(text, unicode));
        }

        // The page through HtmlWorker; null when its elements hold less than half of the page's text.
        private byte[] RenderHtml(string text)
        {
            List<IElement> elements;
            using (StringReader reader = new StringReader(Tidy(html)))
            {
                elements = HtmlWorker.ParseToList(reader, new StyleSheet());
            }

            int rendered = elements.SelectMany(element => element.Chunks).Sum(chunk => LetterCount(chunk.Content));
            if (rendered * 2 < LetterCount(text))
            {
                return null;
            }

            return Render(document =>
            {
                foreach (IElement element in elements)
                {
                    document.Add(element);
                }
            });
        }

        // The page's text, one paragraph per line, in Helvetica or else the Unicode font.
        private byte[] RenderText(string text, bool unicode)
        {
            Font font = unicode
                ? new Font(BaseFont.CreateFont(UnicodeFontFile, BaseFont.IDENTITY_H, BaseFont.EMBEDDED), 10)
                : FontFactory.GetFont(FontFactory.HELVETICA, 10);
            return Render(document =>
            {
                foreach (string line in text.Split('\n'))
                {
                    document.Add(new Paragraph(line.Length > 0 ? line : " ", font));
                }
            });
        }

        private byte[] Render(Action<iTextSharp.text.Document> addContent)
        {
            using (MemoryStream output = new MemoryStream())
            {
                Rectangle size = options.PageInfo.IsLandscape ? PageSize.A4.Rotate() : PageSize.A4;
                iTextSharp.text.Document document = new iTextSharp.text.Document(size, 36, 36, 36, 36);
                PdfWriter.GetInstance(document, output);
                document.Open();
                addContent(document);

                // A PDF needs a page, even for an empty message.
                document.Add(new Chunk(" "));
                document.Close();
                return output.ToArray();
            }
        }

        // Drops what HtmlWorker can't use, unwraps <html> and <body>, and writes every tag closed.
        private string Tidy(string page)
        {
            HtmlDocument document = new HtmlDocument();
            document.OptionWriteEmptyNodes = true;
            document.OptionAutoCloseOnEnd = true;
            document.LoadHtml(page);
            foreach (HtmlNode node in document.DocumentNode.Descendants().ToList())
            {
                string name = node.Name.ToLowerInvariant();
                if (node.NodeType == HtmlNodeType.Comment || DroppedTags.Contains(name))
                {
                    node.Remove();
                }
                else if (name == "html" || name == "body")
                {
                    UnwrapNode(node);
                }
                else if (name == "img")
                {
                    string source = LocalImage(node.GetAttributeValue("src", string.Empty));
                    if (source == null)
                    {
                        node.Remove();
                    }
                    else
                    {
                        node.SetAttributeValue("src", source);
                    }
                }
            }

            return document.DocumentNode.OuterHtml;
        }

        private static void UnwrapNode(HtmlNode node)
        {
            if (node.ParentNode == null)
            {
                return;
            }

            foreach (HtmlNode child in node.ChildNodes.ToList())
            {
                node.ParentNode.InsertBefore(child, node);
            }

            node.Remove();
        }

        // The full path of an image that is a local file (relative to the base folder), else null.
        private string LocalImage(string source)
        {
            if (string.IsNullOrEmpty(source) || source.Contains(":") && !source.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && !Path.IsPathRooted(source))
            {
                return null;
            }

            try
            {
                string file = source.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(source).LocalPath : Path.Combine(options.BaseDirectory, source);
                return File.Exists(file) ? Path.GetFullPath(file) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static int LetterCount(string value)
        {
            return (value ?? string.Empty).Count(char.IsLetterOrDigit);
        }
    }
}
