// Stand-in for Aspose.Words' SaveOutputParameters: what Document.Save wrote.
namespace Aspose.Words.Saving
{
    public class SaveOutputParameters
    {
        internal SaveOutputParameters(string contentType)
        {
            ContentType = contentType;
        }

        // The MIME type of the file written ("application/rtf" for Rtf and Doc, "text/plain" for Text).
        internal string ContentType { get; }
    }
}
