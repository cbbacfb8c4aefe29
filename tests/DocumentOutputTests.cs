/*
 * Drives the wizard end to end for the document targets and then opens what it wrote. Run picks a
 * source (the sample mbox unless one is given), a target name and a fresh destination, converts,
 * and returns the destination's Inbox folder, which is where every check looks. The PDF checks
 * read the file back with iTextSharp: page text comes from the literal strings of each content
 * stream, and the attachment comes from the catalog's embedded-files tree. The RTF, DOC and TXT
 * checks read the written file as plain text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;
using MimeKit;
using Xunit;

namespace PSTConverterWizard.Tests
{
    /// <summary>
    /// PDF, RTF, DOC and TXT, started from the window on a made mbox with an attachment.
    /// </summary>
    public class DocumentOutputTests
    {
        /// <summary>
        /// The Wizard is disposed before the path is returned, so the conversion has finished when
        /// the caller reads the files. The path is the Inbox subfolder of the new destination, not
        /// the destination itself.
        /// </summary>
        private static string Run(string target, string source = null)
        {
            string destination = Samples.NewFolder();
            using (Wizard wizard = new Wizard())
            {
                wizard.Choose(source ?? Samples.MboxSource(), target, destination);
                wizard.Convert();
            }
            return Path.Combine(destination, "Inbox");
        }

        /// <summary>
        /// The text of a page: the literal strings of its content stream.
        /// </summary>
        private static string PageText(PdfReader reader, int page)
        {
            // Code page 1252 maps each content byte to one character, so the regex below sees the
            // stream's operators and strings as written.
            string content = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page));
            // Each match is a parenthesised PDF string, and backslash-escaped characters such as
            // \) are stepped over inside it. Regex.Unescape turns escapes like \( back into the
            // bare character. The pieces are joined with no separator, so text split over several
            // Tj strings reads as one run.
            return string.Concat(Regex.Matches(content, @"\(((?:\\.|[^\\)])*)\)").Cast<Match>().Select(m => Regex.Unescape(m.Groups[1].Value)));
        }

        [Fact]
        public void PdfHoldsHeaderBodyAttachmentAndWatermark()
        {
            string folder = Run("PDF");
            // The names are sorted before the compare, so the order in which the folder lists them
            // does not matter; each file is one message named by its subject.
            Assert.Equal(new[] { "Newsletter with logo.pdf", "Plain note.pdf", "Report attached.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            PdfReader reader = new PdfReader(Path.Combine(folder, "Report attached.pdf"));
            // The text of all pages is joined, so the checks hold wherever the page breaks fall.
            string text = string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(page => PageText(reader, page)));
            Assert.Contains("Subject: Report attached", text);
            Assert.Contains("Please find the report.", text);
            // The trial watermark: blue text turned 45 degrees under every page.
            for (int page = 1; page <= reader.NumberOfPages; page++)
                Assert.Matches(@"0 0 1 rg\s+BT\s+0\.70711 0\.70711 -0\.70711 0\.70711 [\d.]+ [\d.]+ Tm\s+\(.+\)Tj", Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page)));

            // The catalog's Names dictionary leads to the EmbeddedFiles name tree; the casts and
            // GetAsArray expect that tree to hold its Names array directly.
            PdfDictionary embeddedFiles = (PdfDictionary)PdfReader.GetPdfObject(((PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Names))).Get(PdfName.Embeddedfiles));
            PdfArray files = embeddedFiles.GetAsArray(PdfName.Names);
            // The Names array alternates key and file specification, so entry 0 is the
            // attachment's name and entry 1 its file spec.
            Assert.EndsWith("report.txt", files.ArrayList[0].ToString());
            PdfDictionary fileSpec = (PdfDictionary)PdfReader.GetPdfObject(files.ArrayList[1]);
            // The file spec's EF dictionary keeps the embedded stream under F, and GetStreamBytes
            // returns its decoded bytes for comparison with the original attachment text.
            PrStream embedded = (PrStream)PdfReader.GetPdfObject(((PdfDictionary)PdfReader.GetPdfObject(fileSpec.Get(new PdfName("EF")))).Get(PdfName.F));
            Assert.Equal(Samples.AttachmentText, Encoding.UTF8.GetString(PdfReader.GetStreamBytes(embedded)));

            // Author and Title must be present with empty values; a missing key would not equal
            // the empty string.
            Assert.Equal("", reader.Info["Author"]);
            Assert.Equal("", reader.Info["Title"]);
        }

        [Fact]
        public void PdfAttachmentNamedLikeAnEarlierPdfLeavesThatPdf()
        {
            string source = Samples.NewFolder();
            Samples.WriteMbox(Path.Combine(source, "Inbox"), Enumerable.Range(1, 2).Select(i =>
            {
                // Both messages share the subject Invoice and are dated a day apart. Each carries
                // an attachment called Invoice.pdf, with different bytes.
                MimeMessage message = Samples.Message("Invoice", "", new DateTime(2024, 8, i));
                BodyBuilder builder = new BodyBuilder { TextBody = "Invoice " + i };
                builder.Attachments.Add("Invoice.pdf", Encoding.UTF8.GetBytes("invoice " + i), new ContentType("application", "pdf"));
                message.Body = builder.ToMessageBody();
                return message;
            }));
            // GetFiles looks only at the Inbox folder itself. Exactly two Invoice*.pdf files there
            // show that neither message's document replaced the other.
            Assert.Equal(2, Directory.GetFiles(Run("PDF", source), "Invoice*.pdf").Length);
        }

        [Theory]
        [InlineData("RTF", "*.rtf")]
        [InlineData("DOC", "*.doc")]
        [InlineData("TXT", "*.txt")]
        public void TextDocumentsHoldHeaderAndBody(string target, string pattern)
        {
            string folder = Run(target);
            // There is one file of the target's extension per sample message.
            Assert.Equal(3, Directory.GetFiles(folder, pattern).Length);
            // pattern.Substring(1) drops the star, so "*.rtf" becomes the name "Report
            // attached.rtf".
            string document = File.ReadAllText(Path.Combine(folder, "Report attached" + pattern.Substring(1)));
            Assert.Contains("Subject: Report attached", document);
            Assert.Contains("Please find the report.", document);
            // The attachment is saved as a separate file under Attachments, next to the documents.
            Assert.Equal(Samples.AttachmentText, File.ReadAllText(Path.Combine(folder, "Attachments", "report.txt")));
            Assert.Empty(Directory.GetFiles(folder, "*.html"));
            if (pattern == "*.rtf")
                Assert.StartsWith("{\\rtf1", document);
        }
    }
}
