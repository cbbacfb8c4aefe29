// Stand-in for Aspose.Email's MailMessage: an e-mail held as its parts (addresses, subject, date,
// text and HTML bodies, attachments, linked resources); parsing, EML, MHTML and mbox hand the
// work on to MimeKit, MSG to MsgKit and MsgReader (MailMessage.Msg.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Email.Storage.Mbox;
using MimeKit;
using MimeKit.Utils;

namespace Aspose.Email
{
    public partial class MailMessage : IDisposable
    {
        private static readonly string[] BuiltHeaders = { "From", "To", "Cc", "Bcc", "Subject", "Date", "MIME-Version" };

        // Headers other than the ones built from the properties (Message-Id, Received, ...), as they came.
        private readonly List<Header> headers = new List<Header>();
        private DateTimeOffset? date;
        private string textBody;
        private string htmlBody;
        private string subject = string.Empty;

        /// <summary>A new message dated now, with no sender, recipients or body.</summary>
        public MailMessage()
        {
            From = new MailAddress(null);
            To = new MailAddressCollection(Enumerable.Empty<MailboxAddress>());
            CC = new MailAddressCollection(Enumerable.Empty<MailboxAddress>());
            Bcc = new MailAddressCollection(Enumerable.Empty<MailboxAddress>());
            date = DateTimeOffset.Now;
            headers.Add(new Header(HeaderId.MessageId, "<" + MimeUtils.GenerateMessageId() + ">"));
        }

        public MailAddress From { get; private set; }

        public MailAddressCollection To { get; private set; }

        public MailAddressCollection CC { get; private set; }

        public MailAddressCollection Bcc { get; private set; }

        /// <summary>The subject, "" when there is none.</summary>
        public string Subject
        {
            get => subject;
            set => subject = value ?? string.Empty;
        }

        /// <summary>The Date header in local time, DateTime.MinValue when there is none.</summary>
        public DateTime Date => date.HasValue ? date.Value.LocalDateTime : DateTime.MinValue;

        /// <summary>The HTML body, "" when there is none; setting null or "" removes it.</summary>
        public string HtmlBody
        {
            get => htmlBody ?? string.Empty;
            set => htmlBody = string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>The plain text body, null when there is none.</summary>
        internal string TextBody => textBody;

        /// <summary>The charset the text and HTML bodies are written in (UTF-8 when null).</summary>
        public Encoding BodyEncoding { get; set; }

        /// <summary>The charset a non-ASCII subject is encoded in (UTF-8 when null).</summary>
        public Encoding SubjectEncoding { get; set; }

        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        public LinkedResourceCollection LinkedResources { get; } = new LinkedResourceCollection();

        /// <summary>Body parts beside the text and HTML ones, such as a text/calendar or text/vcard part.</summary>
        internal List<Attachment> AlternateViews { get; } = new List<Attachment>();

        public static MailMessage Load(string path)
        {
            return Load(path, new MsgLoadOptions());
        }

        /// <summary>Reads an MSG file (told by its OLE signature), a piece of mbox text starting with a
        /// "From " line (its first message), or an EML file.</summary>
        public static MailMessage Load(string path, MsgLoadOptions options)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                if (IsOleFile(stream))
                    return LoadMsg(stream, options);

                using (var reader = new MboxrdStorageReader(stream, true))
                {
                    MailMessage first = reader.ReadNextMessage();
                    if (first != null)
                        return first;
                }
                stream.Position = 0;
                return FromMimeMessage(MimeMessage.Load(stream));
            }
        }

        public void Save(string path)
        {
            Save(path, SaveOptions.DefaultEml);
        }

        public void Save(string path, SaveOptions options)
        {
            switch (options.Format)
            {
                case SaveOptions.SaveFormat.Msg:
                    SaveMsg(path);
                    break;
                case SaveOptions.SaveFormat.Html:
                    File.WriteAllText(path, HtmlPage(), new UTF8Encoding(false));
                    break;
                case SaveOptions.SaveFormat.Mhtml:
                    var related = new MultipartRelated();
                    related.Add(BodyTextPart("html", HtmlPage()));
                    foreach (LinkedResource resource in LinkedResources)
                        related.Add(resource.ToMimePart(false));
                    WriteMime(BuildMimeMessage(related), path);
                    break;
                default:
                    WriteMime(ToMimeMessage(), path);
                    break;
            }
        }

        public void Dispose()
        {
            Attachments.Clear();
            LinkedResources.Clear();
            AlternateViews.Clear();
        }

        /// <summary>A MimeKit message built from the current state of this message.</summary>
        internal MimeMessage ToMimeMessage()
        {
            return BuildMimeMessage(BuildBody(false));
        }

        /// <summary>The body: text and HTML (and the alternate views) as alternatives, inside a
        /// multipart/related with the linked resources, inside a multipart/mixed with the
        /// attachments. For MSG (which MsgKit builds from the text and HTML parts and the named
        /// files only) the views are attached and every file carries a name.</summary>
        private MimeEntity BuildBody(bool forMsg)
        {
            var alternatives = new List<MimeEntity>();
            if (textBody != null)
                alternatives.Add(BodyTextPart("plain", textBody));
            if (htmlBody != null)
                alternatives.Add(BodyTextPart("html", htmlBody));
            if (!forMsg)
            {
                foreach (Attachment view in AlternateViews)
                    alternatives.Add(PartContent.Build(view.ContentType, null, view.ContentId, view.Content, null));
            }
            if (alternatives.Count == 0)
                alternatives.Add(BodyTextPart("plain", string.Empty));

            MimeEntity body = alternatives[0];
            if (alternatives.Count > 1)
            {
                var alternative = new MultipartAlternative();
                alternatives.ForEach(alternative.Add);
                body = alternative;
            }
            if (LinkedResources.Count > 0)
            {
                var related = new MultipartRelated();
                related.Add(body);
                foreach (LinkedResource resource in LinkedResources)
                    related.Add(resource.ToMimePart(forMsg));
                body = related;
            }
            List<Attachment> attachments = Attachments.Concat(forMsg ? AlternateViews : new List<Attachment>()).ToList();
            if (attachments.Count > 0)
            {
                var mixed = new Multipart("mixed");
                mixed.Add(body);
                foreach (Attachment attachment in attachments)
                    mixed.Add(attachment.ToMimePart(forMsg));
                body = mixed;
            }
            return body;
        }

        /// <summary>A message holding the parts of a MimeKit message.</summary>
        internal static MailMessage FromMimeMessage(MimeMessage mime)
        {
            var message = new MailMessage
            {
                From = new MailAddress((MailboxAddress)mime.From.Mailboxes.FirstOrDefault()?.Clone()),
                To = new MailAddressCollection(mime.To.Mailboxes),
                CC = new MailAddressCollection(mime.Cc.Mailboxes),
                Bcc = new MailAddressCollection(mime.Bcc.Mailboxes),
                Subject = mime.Subject,
                date = mime.Headers.Contains(HeaderId.Date) ? mime.Date : (DateTimeOffset?)null,
            };
            message.headers.Clear();
            message.headers.AddRange(mime.Headers.Where(h => !IsBuiltHeader(h.Field)).Select(h => h.Clone()));

            // Leaf parts, each marked true when it is a non-root part of a multipart/related.
            var leaves = new List<KeyValuePair<MimeEntity, bool>>();
            CollectLeaves(mime.Body, false, leaves);

            Encoding textEncoding = null, htmlEncoding = null;
            var bodyParts = new HashSet<MimeEntity>();
            foreach (var leaf in leaves)
            {
                if (leaf.Value || !(leaf.Key is TextPart part) || part.IsAttachment)
                    continue;
                if (part.IsPlain && message.textBody == null)
                    message.textBody = part.GetText(out textEncoding);
                else if (part.IsHtml && message.htmlBody == null)
                    message.htmlBody = part.GetText(out htmlEncoding);
                else
                    continue;
                bodyParts.Add(part);
            }
            message.BodyEncoding = htmlEncoding ?? textEncoding;

            foreach (var leaf in leaves)
            {
                MimeEntity part = leaf.Key;
                if (bodyParts.Contains(part))
                    continue;
                bool referenced = part.ContentId != null && message.htmlBody != null
                    && message.htmlBody.IndexOf("cid:" + part.ContentId, StringComparison.OrdinalIgnoreCase) >= 0;
                if (leaf.Value || referenced)
                    message.LinkedResources.Add(new LinkedResource(part));
                else if (part is TextPart text && !text.IsPlain && !text.IsHtml && !text.IsAttachment)
                    message.AlternateViews.Add(new Attachment(part));
                else
                    message.Attachments.Add(new Attachment(part));
            }
            return message;
        }

        /// <summary>Writes a MimeKit message as MIME text with CRLF line ends.</summary>
        internal static void WriteMime(MimeMessage mime, string path)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                mime.WriteTo(DosFormat, stream);
        }

        internal static FormatOptions DosFormat
        {
            get
            {
                FormatOptions format = FormatOptions.Default.Clone();
                format.NewLineFormat = NewLineFormat.Dos;
                return format;
            }
        }

        /// <summary>A plain text shown as an HTML page: escaped, one line break per line.</summary>
        internal static string TextToHtml(string text)
        {
            IEnumerable<string> lines = text.Replace("\r\n", "\n").Split('\n').Select(WebUtility.HtmlEncode);
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body>"
                + string.Join("<br>\r\n", lines) + "</body></html>";
        }

        private string HtmlPage()
        {
            return htmlBody ?? TextToHtml(textBody ?? string.Empty);
        }

        private MimeMessage BuildMimeMessage(MimeEntity body)
        {
            var mime = new MimeMessage(headers.Select(h => h.Clone()));
            if (From.Mailbox != null)
                mime.From.Add((MailboxAddress)From.Mailbox.Clone());
            To.CopyTo(mime.To);
            CC.CopyTo(mime.Cc);
            Bcc.CopyTo(mime.Bcc);
            if (Subject.Length > 0)
                mime.Headers.Replace(HeaderId.Subject, SubjectEncoding ?? Encoding.UTF8, Subject);
            if (date.HasValue)
                mime.Date = date.Value;
            mime.Body = body;
            mime.Prepare(EncodingConstraint.SevenBit);
            return mime;
        }

        private TextPart BodyTextPart(string subtype, string text)
        {
            var part = new TextPart(subtype);
            part.SetText(BodyEncoding ?? Encoding.UTF8, text);
            return part;
        }

        private static bool IsBuiltHeader(string field)
        {
            return field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)
                || BuiltHeaders.Any(h => h.Equals(field, StringComparison.OrdinalIgnoreCase));
        }

        private static void CollectLeaves(MimeEntity entity, bool resource, List<KeyValuePair<MimeEntity, bool>> leaves)
        {
            if (entity is MultipartRelated related)
            {
                MimeEntity root = related.Root;
                foreach (MimeEntity child in related)
                    CollectLeaves(child, resource || child != root, leaves);
            }
            else if (entity is Multipart multipart)
            {
                foreach (MimeEntity child in multipart)
                    CollectLeaves(child, resource, leaves);
            }
            else if (entity != null)
            {
                leaves.Add(new KeyValuePair<MimeEntity, bool>(entity, resource));
            }
        }
    }
}
