// Stand-in for Aspose.Email's MapiMessage: an Outlook-style view of a MailMessage (a copy made
// through MimeKit) with attachments and inline resources in one list, the plain text body made
// from the HTML by HtmlAgilityPack, and the message class told by its calendar or vCard parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using MimeKit;

namespace Aspose.Email.Mapi
{
    /// <summary>An item a MapiMessage turns into: the message itself, a MapiCalendar or a MapiContact.</summary>
    public interface IMapiMessageItem
    {
    }

    public class MapiConversionOptions
    {
        private MapiConversionOptions()
        {
        }

        public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
    }

    public class MailConversionOptions
    {
        /// <summary>Stored only: the message is always built as plain MIME parts.</summary>
        public bool ConvertAsTnef { get; set; }
    }

    public class MapiMessage : IMapiMessageItem
    {
        private readonly MailMessage message;

        private MapiMessage(MailMessage source)
        {
            message = MailMessage.FromMimeMessage(source.ToMimeMessage());
            Attachments = new MapiAttachmentCollection(
                message.Attachments.Select(a => new MapiAttachment(a))
                    .Concat(message.LinkedResources.Select(r => new MapiAttachment(r))));
            ClientSubmitTime = message.Date;
            DeliveryTime = message.Date;
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return new MapiMessage(message);
        }

        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            return new MapiMessage(message);
        }

        /// <summary>The attachments followed by the inline (linked) resources.</summary>
        public MapiAttachmentCollection Attachments { get; }

        public string Subject => message.Subject;

        /// <summary>The HTML body, or the text body shown as HTML when there is no HTML.</summary>
        public string BodyHtml => message.HtmlBody.Length > 0 ? message.HtmlBody : MailMessage.TextToHtml(message.TextBody ?? string.Empty);

        /// <summary>The text body, or the HTML body as text when there is no text; "" when neither.</summary>
        public string Body => message.TextBody ?? (message.HtmlBody.Length > 0 ? HtmlToText(message.HtmlBody) : string.Empty);

        /// <summary>The message date in local time, until set otherwise.</summary>
        public DateTime DeliveryTime { get; set; }

        /// <summary>The message date in local time.</summary>
        public DateTime ClientSubmitTime { get; }

        /// <summary>"IPM.Appointment" for a message carrying a text/calendar part with an event,
        /// "IPM.Contact" for one carrying a vCard, otherwise "IPM.Note".</summary>
        public string MessageClass
        {
            get
            {
                IMapiMessageItem item = ToMapiMessageItem();
                return item is MapiCalendar ? "IPM.Appointment" : item is MapiContact ? "IPM.Contact" : "IPM.Note";
            }
        }

        /// <summary>A MailMessage with this message's parts and its current attachment list.</summary>
        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            MailMessage result = MailMessage.FromMimeMessage(message.ToMimeMessage());
            result.Attachments.Clear();
            result.LinkedResources.Clear();
            foreach (MapiAttachment attachment in Attachments)
            {
                if (attachment.Resource != null)
                    result.LinkedResources.Add(attachment.Resource);
                else
                    result.Attachments.Add(attachment.Attachment);
            }
            return result;
        }

        public void Save(string path, SaveOptions options)
        {
            ToMailMessage(new MailConversionOptions()).Save(path, options);
        }

        /// <summary>A MapiCalendar for a message with a text/calendar event, a MapiContact for one
        /// with a text/vcard or text/x-vcard part, otherwise this message.</summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            List<Attachment> parts = message.AlternateViews
                .Concat(Attachments.Where(a => a.Attachment != null).Select(a => a.Attachment)).ToList();

            foreach (Attachment part in parts.Where(p => p.ContentType.IsMimeType("text", "calendar")))
            {
                string text = TextOf(part);
                if (text.IndexOf("BEGIN:VEVENT", StringComparison.OrdinalIgnoreCase) >= 0)
                    return new MapiCalendar(text);
            }
            foreach (Attachment part in parts)
            {
                if (part.ContentType.IsMimeType("text", "vcard") || part.ContentType.IsMimeType("text", "x-vcard"))
                    return new MapiContact(TextOf(part));
            }
            return this;
        }

        /// <summary>The text of a text part, decoded by MimeKit with its charset.</summary>
        private static string TextOf(Attachment part)
        {
            var text = new TextPart(part.ContentType.MediaSubtype) { Content = new MimeContent(new MemoryStream(part.Content)) };
            if (part.ContentType.Charset != null)
                text.ContentType.Charset = part.ContentType.Charset;
            return text.Text;
        }

        private static readonly string[] SkippedElements = { "script", "style", "head", "title" };
        private static readonly string[] BlockElements = { "p", "div", "tr", "li", "table", "blockquote", "h1", "h2", "h3", "h4", "h5", "h6" };

        /// <summary>The text of an HTML document, one line per line break or block element.</summary>
        internal static string HtmlToText(string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            var text = new StringBuilder();
            AppendText(document.DocumentNode, text);
            IEnumerable<string> lines = text.ToString().Split('\n').Select(l => l.Trim());
            return Regex.Replace(string.Join("\r\n", lines), @"(\r\n){3,}", "\r\n\r\n").Trim();
        }

        private static void AppendText(HtmlNode node, StringBuilder text)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                if (child.NodeType == HtmlNodeType.Text)
                {
                    text.Append(HtmlEntity.DeEntitize(Regex.Replace(child.InnerText, @"\s+", " ")));
                }
                else if (child.NodeType == HtmlNodeType.Element && !SkippedElements.Contains(child.Name))
                {
                    if (child.Name == "br")
                    {
                        text.Append('\n');
                        continue;
                    }
                    AppendText(child, text);
                    if (BlockElements.Contains(child.Name))
                        text.Append('\n');
                }
            }
        }
    }

    /// <summary>An attachment or inline resource of a MapiMessage.</summary>
    public class MapiAttachment
    {
        internal MapiAttachment(Attachment attachment)
        {
            Attachment = attachment;
        }

        internal MapiAttachment(LinkedResource resource)
        {
            Resource = resource;
        }

        internal Attachment Attachment { get; }

        internal LinkedResource Resource { get; }

        /// <summary>The file name the message gives, null when it gives none.</summary>
        public string LongFileName => Attachment != null ? Attachment.FileName : Resource.FileName;

        /// <summary>The file name, or one made from the content type when the message gives none.</summary>
        public string DisplayName => Attachment != null ? Attachment.Name : Resource.Name;

        /// <summary>The file name the message gives, null when it gives none.</summary>
        public string FileName => LongFileName;

        public void Save(string path)
        {
            File.WriteAllBytes(path, Attachment != null ? Attachment.Content : Resource.Content);
        }
    }

    public class MapiAttachmentCollection : IEnumerable<MapiAttachment>
    {
        private readonly List<MapiAttachment> items;

        internal MapiAttachmentCollection(IEnumerable<MapiAttachment> attachments)
        {
            items = attachments.ToList();
        }

        public int Count => items.Count;

        public MapiAttachment this[int index] => items[index];

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<MapiAttachment> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
