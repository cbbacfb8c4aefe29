// Stand-in for Aspose.Words' Document (loaded from an HTML file) and its Save to RTF, DOC or plain
// text. The page's text comes from HtmlAgilityPack (HtmlText.cs); Text writes it as UTF-8 with CRLF
// line ends, Rtf writes an RTF document of it, and Doc writes the same RTF (under the caller's
// ".doc" name, which Word opens too): no served package writes Word binaries.
namespace Aspose.Words
{
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Aspose.Words.Saving;

    public enum SaveFormat
    {
        Rtf,
        Doc,
        Text
    }

    public class Document
    {
        private readonly string text;

        public Document(string htmlPath)
        {
            text = HtmlText.ToText(File.ReadAllText(htmlPath, Encoding.UTF8));
        }

        public SaveOutputParameters Save(string path, SaveFormat format)
        {
            if (format == SaveFormat.Text)
            {
                File.WriteAllText(path, text.Replace("\n", "\r\n"), new UTF8Encoding(false));
                return new SaveOutputParameters("text/plain");
            }

            File.WriteAllText(path, ToRtf(text), Encoding.ASCII);
            return new SaveOutputParameters("application/rtf");
        }

        // One paragraph per line, in Arial 10 pt; "\", "{" and "}" escaped, other than ASCII as \uN?.
        private static string ToRtf(string value)
        {
            StringBuilder rtf = new StringBuilder();
            rtf.Append("{\\rtf1\\ansi\\ansicpg1252\\deff0\\uc1{\\fonttbl{\\f0\\fswiss Arial;}}\r\n");
            rtf.Append("\\pard\\plain\\f0\\fs20 ");
            foreach (char c in value)
            {
                if (c == '\\' || c == '{' || c == '}')
                {
                    rtf.Append('\\').Append(c);
                }
                else if (c == '\n')
                {
                    rtf.Append("\\par\r\n");
                }
                else if (c == '\t')
                {
                    rtf.Append("\\tab ");
                }
                else if (c > 0x7F)
                {
                    rtf.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                }
                else if (c >= 0x20)
                {
                    rtf.Append(c);
                }
            }

            rtf.Append("\\par\r\n}\r\n");
            return rtf.ToString();
        }
    }
}
