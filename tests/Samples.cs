/*
 * Builds test input on disk. Each source is a new, empty folder under the temp directory and is
 * never deleted. Messages are MimeKit objects with a fixed sender and recipient, a UTC date and a
 * fresh Message-Id. Mailboxes are written as mbox files with a "From - " line before each message.
 * ThreeMessages supplies the content for MboxSource, ThunderbirdSource and EmlSource, so the
 * subject order asserted in other tests is its order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace PSTConverterWizard.Tests
{
    /// <summary>
    /// Made input: mailboxes, Thunderbird-style trees and message files in a fresh folder.
    /// </summary>
    public static class Samples
    {
        /// <summary>
        /// Text of report.txt; the Lotus Notes test compares the stored attachment with it exactly.
        /// </summary>
        public const string AttachmentText = "Quarterly report: all figures attached.";
        /// <summary>
        /// Bytes of the logo.png part linked from the HTML message.
        /// </summary>
        public static readonly byte[] Logo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        public static string NewFolder()
        {
            // A GUID in "N" format gives each call a distinct folder name.
            string path = Path.Combine(Path.GetTempPath(), "pstwizard-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static MimeMessage Message(string subject, string text, DateTime date, string from = "Alice Sender <alice@example.com>")
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(from));
            message.To.Add(MailboxAddress.Parse("Bob Receiver <bob@example.com>"));
            message.Subject = subject;
            // Zero offset makes the date UTC; a DateTime of Kind Local would throw here unless the
            // machine's offset is also zero.
            message.Date = new DateTimeOffset(date, TimeSpan.Zero);
            // A new Message-Id on each call keeps messages with equal subjects distinct.
            message.MessageId = MimeUtils.GenerateMessageId();
            message.Body = new TextPart("plain") { Text = text };
            return message;
        }

        /// <summary>
        /// The three standard messages: one with an attachment, one with an HTML body and an
        /// inline image, one plain.
        /// </summary>
        public static List<MimeMessage> ThreeMessages()
        {
            MimeMessage withAttachment = Message("Report attached", "Please find the report.", new DateTime(2024, 1, 10, 9, 0, 0));
            BodyBuilder builder = new BodyBuilder { TextBody = "Please find the report." };
            builder.Attachments.Add("report.txt", Encoding.UTF8.GetBytes(AttachmentText), new ContentType("text", "plain"));
            // Replaces the plain body with a multipart of the text and the report.txt attachment.
            withAttachment.Body = builder.ToMessageBody();

            // The empty text is discarded when the body is replaced below.
            MimeMessage html = Message("Newsletter with logo", "", new DateTime(2024, 1, 11, 10, 30, 0));
            BodyBuilder htmlBuilder = new BodyBuilder();
            MimeEntity logo = htmlBuilder.LinkedResources.Add("logo.png", Logo, new ContentType("image", "png"));
            // The Content-Id matches "cid:logo.png" in the HTML, so the image is tied to that
            // part.
            logo.ContentId = "logo.png";
            htmlBuilder.HtmlBody = "<html><body><p>Hello <b>readers</b></p><img src=\"cid:logo.png\"></body></html>";
            html.Body = htmlBuilder.ToMessageBody();

            MimeMessage plain = Message("Plain note", "Just a plain note body.", new DateTime(2024, 1, 12, 16, 45, 0));
            return new List<MimeMessage> { withAttachment, html, plain };
        }

        /// <summary>
        /// Creates the parent folder and overwrites any existing file.
        /// </summary>
        public static void WriteMbox(string path, IEnumerable<MimeMessage> messages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                foreach (MimeMessage message in messages)
                {
                    // The separator carries the message date in UTC: day name, month abbreviation,
                    // day, time, year.
                    byte[] separator = Encoding.ASCII.GetBytes("From - " + message.Date.UtcDateTime.ToString("ddd MMM dd HH:mm:ss yyyy") + "\n");
                    stream.Write(separator, 0, separator.Length);
                    message.WriteTo(FormatOptions.Default, stream);
                    // A newline after each message keeps the next "From - " line at the start of a
                    // line.
                    stream.WriteByte((byte)'\n');
                }
            }
        }

        /// <summary>
        /// A mailbox "Inbox" with the three messages, in a source folder of its own.
        /// </summary>
        public static string MboxSource()
        {
            string source = NewFolder();
            WriteMbox(Path.Combine(source, "Inbox"), ThreeMessages());
            return source;
        }

        /// <summary>
        /// A Thunderbird-style tree: Inbox (three messages) with Inbox.sbd/Projects (two), and
        /// Inbox.msf, an index file that is not a mailbox.
        /// </summary>
        public static string ThunderbirdSource()
        {
            string source = NewFolder();
            WriteMbox(Path.Combine(source, "Inbox"), ThreeMessages());
            // The ".sbd" folder holds the child mailboxes of the mailbox with the same name.
            WriteMbox(Path.Combine(source, "Inbox.sbd", "Projects"), new[]
            {
                Message("Project kickoff", "Kickoff on Monday.", new DateTime(2024, 2, 1, 8, 0, 0)),
                Message("Project review", "Review on Friday.", new DateTime(2024, 2, 2, 8, 0, 0)),
            });
            // Writes an index file with non-mailbox text, so the loader has something to leave
            // out.
            File.WriteAllText(Path.Combine(source, "Inbox.msf"), "// <!-- <mdb:mork:z v=\"1.4\"/> -->\n< <(a=c)> >\n");
            return source;
        }

        /// <summary>
        /// A folder "Saved" of single .eml files.
        /// </summary>
        public static string EmlSource()
        {
            string source = NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "Saved"));
            int i = 0;
            foreach (MimeMessage message in ThreeMessages())
                message.WriteTo(Path.Combine(source, "Saved", "message" + (++i) + ".eml"));
            return source;
        }

        public static MimeMessage Read(string path)
        {
            return MimeMessage.Load(path);
        }

        public static string[] Files(string folder, string pattern)
        {
            // Returns an empty array for a missing folder instead of throwing; paths are sorted so
            // the order is stable.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern, SearchOption.AllDirectories).OrderBy(f => f).ToArray() : new string[0];
        }
    }
}
