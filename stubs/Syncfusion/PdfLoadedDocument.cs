// Stand-in for Syncfusion's PdfLoadedDocument: a PDF file's info fields (author, title, dates ...)
// read and rewritten in place through iTextSharp's PdfReader and PdfStamper.MoreInfo. The stamper
// copies everything else, embedded files included.
namespace Syncfusion.Pdf.Parsing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using iTextSharp.text.pdf;

    public class PdfLoadedDocument
    {
        private readonly string path;
        private bool closed;

        public PdfLoadedDocument(string path)
        {
            this.path = path;
            PdfReader reader = new PdfReader(File.ReadAllBytes(path));
            try
            {
                DocumentInformation = new PdfDocumentInformation(reader.Info);
            }
            finally
            {
                reader.Close();
            }
        }

        public PdfDocumentInformation DocumentInformation { get; }

        // Writes the file again with the info fields as they are now.
        public void Save()
        {
            if (closed)
            {
                throw new ObjectDisposedException(nameof(PdfLoadedDocument), "The document is closed: " + path);
            }

            PdfReader reader = new PdfReader(File.ReadAllBytes(path));
            using (MemoryStream output = new MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(reader, output);
                stamper.MoreInfo = DocumentInformation.ToDictionary();
                stamper.Close();
                reader.Close();
                File.WriteAllBytes(path, output.ToArray());
            }
        }

        public void Close(bool completely)
        {
            // This only marks the document closed, and Save then throws. Syncfusion's Close(true)
            // also frees the loaded document.
            closed = true;
        }
    }

    public class PdfDocumentInformation
    {
        internal PdfDocumentInformation(IDictionary<string, string> info)
        {
            Author = Value(info, "Author");
            Creator = Value(info, "Creator");
            Keywords = Value(info, "Keywords");
            Subject = Value(info, "Subject");
            Title = Value(info, "Title");
            Producer = Value(info, "Producer");
            CreationDate = Date(Value(info, "CreationDate"));
            ModificationDate = Date(Value(info, "ModDate"));
        }

        public string Author { get; set; }

        public string Creator { get; set; }

        public string Keywords { get; set; }

        public string Subject { get; set; }

        public string Title { get; set; }

        public string Producer { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ModificationDate { get; set; }

        internal System.util.NullValueDictionary<string, string> ToDictionary()
        {
            return new System.util.NullValueDictionary<string, string>
            {
                ["Author"] = Author ?? string.Empty,
                ["Creator"] = Creator ?? string.Empty,
                ["Keywords"] = Keywords ?? string.Empty,
                ["Subject"] = Subject ?? string.Empty,
                ["Title"] = Title ?? string.Empty,
                ["Producer"] = Producer ?? string.Empty,
                ["CreationDate"] = new PdfDate(CreationDate).ToString(),
                ["ModDate"] = new PdfDate(ModificationDate).ToString()
            };
        }

        private static string Value(IDictionary<string, string> info, string key)
        {
            return info != null && info.TryGetValue(key, out string value) ? value ?? string.Empty : string.Empty;
        }

        private static DateTime Date(string value)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? DateTime.MinValue : PdfDate.Decode(value);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }
}
