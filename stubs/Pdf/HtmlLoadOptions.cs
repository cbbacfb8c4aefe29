// Stand-in for Aspose.Pdf's HtmlLoadOptions and its PageInfo: where an HTML page's relative links
// (images) are resolved, and the page orientation of the PDF made from it.
namespace Aspose.Pdf
{
    using System.IO;

    public class HtmlLoadOptions
    {
        // basePath is the HTML file (or its folder); relative image paths are resolved in that folder.
        public HtmlLoadOptions(string basePath)
        {
            BasePath = basePath;
        }

        public PageInfo PageInfo { get; } = new PageInfo();

        internal string BasePath { get; }

        internal string BaseDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(BasePath))
                {
                    return Directory.GetCurrentDirectory();
                }

                return Directory.Exists(BasePath) ? BasePath : Path.GetDirectoryName(Path.GetFullPath(BasePath));
            }
        }
    }

    public class PageInfo
    {
        public bool IsLandscape { get; set; }
    }
}
