// Stand-in for Aspose.Email's Attachment, LinkedResource and their collections: the content of a
// file or of a MIME part held in memory, turned into MimeKit parts when the message is built.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>A file attached to a MailMessage.</summary>
    public class Attachment
    {
        /// <summary>An attachment holding the content of the file at path, named after the file.</summary>
        public Attachment(string path)
        {
            Content = File.ReadAllBytes(path);
            FileName = PartContent.FileNameOf(path);
            ContentType = ContentType.Parse(MimeTypes.GetMimeType(FileName));
        }

        internal Attachment(MimeEntity part)
            : this(PartContent.FileNameOf(part), part.ContentType, PartContent.Decode(part), part.ContentId)
        {
        }

        internal Attachment(string fileName, ContentType contentType, byte[] content, string contentId)
        {
            FileName = fileName;
            ContentType = contentType;
            Content = content;
            ContentId = contentId;
        }

        internal byte[] Content { get; }

        /// <summary>The file name the message gives, null when it gives none.</summary>
        internal string FileName { get; }

        internal ContentType ContentType { get; }

        internal string ContentId { get; }

        /// <summary>The file name, or one made from the content type when the message gives none.</summary>
        public string Name => FileName ?? PartContent.NameFor(ContentType, Content);

        public void Save(string path)
        {
            File.WriteAllBytes(path, Content);
        }

        /// <summary>The MIME part; with named true it carries Name even when the message gave no name.</summary>
        internal MimeEntity ToMimePart(bool named)
        {
            return PartContent.Build(ContentType, named ? Name : FileName, ContentId, Content, ContentDisposition.Attachment);
        }
    }

    /// <summary>A file shown inside the HTML body, referenced there as "cid:" + ContentId.</summary>
    public class LinkedResource
    {
        public LinkedResource(string path)
        {
            Content = File.ReadAllBytes(path);
            FileName = PartContent.FileNameOf(path);
            ContentType = ContentType.Parse(MimeTypes.GetMimeType(FileName));
        }

        internal LinkedResource(MimeEntity part)
            : this(PartContent.FileNameOf(part), part.ContentType, PartContent.Decode(part), part.ContentId)
        {
        }

        internal LinkedResource(string fileName, ContentType contentType, byte[] content, string contentId)
        {
            FileName = fileName;
            ContentType = contentType;
            Content = content;
            ContentId = contentId;
        }

        public string ContentId { get; set; }

        internal byte[] Content { get; }

        internal string FileName { get; }

        internal ContentType ContentType { get; }

        internal string Name => FileName ?? PartContent.NameFor(ContentType, Content);

        /// <summary>The MIME part; with named true it carries Name even when the message gave no name.</summary>
        internal MimeEntity ToMimePart(bool named)
        {
            return PartContent.Build(ContentType, named ? Name : FileName, ContentId, Content, ContentDisposition.Inline);
        }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> items = new List<Attachment>();

        public int Count => items.Count;

        public void Add(Attachment attachment)
        {
            items.Add(attachment);
        }

        /// <summary>Removes the first attachment with the same name and the same content.</summary>
        public bool Remove(Attachment attachment)
        {
            int index = items.FindIndex(a => a == attachment
                || (a.Name == attachment.Name && a.Content.SequenceEqual(attachment.Content)));
            if (index < 0)
                return false;
            items.RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<Attachment> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LinkedResourceCollection : IEnumerable<LinkedResource>
    {
        private readonly List<LinkedResource> items = new List<LinkedResource>();

        public int Count => items.Count;

        /// <summary>Adds the resource; one already held under the same Content-Id is replaced, so that
        /// each "cid:" reference names one part.</summary>
        public void Add(LinkedResource resource)
        {
            if (resource.ContentId != null)
                items.RemoveAll(r => r.ContentId == resource.ContentId);
            items.Add(resource);
        }

        internal void Clear()
        {
            items.Clear();
        }

        public IEnumerator<LinkedResource> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Shared helpers for the content of attachment-like parts.</summary>
    internal static class PartContent
    {
        /// <summary>The last segment of a path given with "\\" or "/" separators.</summary>
        internal static string FileNameOf(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        internal static string FileNameOf(MimeEntity part)
        {
            string name = part is MimePart mimePart ? mimePart.FileName : part.ContentDisposition?.FileName ?? part.ContentType.Name;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        /// <summary>A name for a part that has none: the subject of an attached message, otherwise
        /// "attachment" with the extension of its content type.</summary>
        internal static string NameFor(ContentType type, byte[] content)
        {
            if (type.IsMimeType("message", "rfc822") && content.Length > 0)
            {
                string subject = MimeMessage.Load(new MemoryStream(content)).Subject;
                return (string.IsNullOrWhiteSpace(subject) ? "message" : subject) + ".eml";
            }
            // An "x-" subtype falls back to the registered one (text/x-vcard to .vcf).
            string unprefixed = type.MediaType + "/" + (type.MediaSubtype.StartsWith("x-") ? type.MediaSubtype.Substring(2) : type.MediaSubtype);
            if (MimeTypes.TryGetExtension(type.MimeType, out string extension) || MimeTypes.TryGetExtension(unprefixed, out extension))
                return "attachment" + extension;
            return "attachment";
        }

        /// <summary>The decoded content of a leaf part (an attached message as its MIME text).</summary>
        internal static byte[] Decode(MimeEntity part)
        {
            var buffer = new MemoryStream();
            if (part is MessagePart messagePart)
                messagePart.Message?.WriteTo(buffer);
            else if (part is MimePart mimePart && mimePart.Content != null)
                mimePart.Content.DecodeTo(buffer);
            return buffer.ToArray();
        }

        /// <summary>A new MIME part with the given content, base64 encoded; with a null disposition it
        /// is a body part and carries no name.</summary>
        internal static MimeEntity Build(ContentType type, string name, string contentId, byte[] content, string disposition)
        {
            MimeEntity part;
            if (type.IsMimeType("message", "rfc822") && content.Length > 0)
            {
                part = new MessagePart("rfc822") { Message = MimeMessage.Load(new MemoryStream(content)) };
            }
            else
            {
                var mimePart = new MimePart(type.MediaType, type.MediaSubtype)
                {
                    Content = new MimeContent(new MemoryStream(content)),
                    ContentTransferEncoding = ContentEncoding.Base64,
                };
                foreach (Parameter parameter in type.Parameters)
                    mimePart.ContentType.Parameters[parameter.Name] = parameter.Value;
                part = mimePart;
            }
            if (disposition != null)
            {
                part.ContentDisposition = new ContentDisposition(disposition);
                if (part is MimePart named)
                    named.FileName = name;
                else
                    part.ContentDisposition.FileName = name;
            }
            if (!string.IsNullOrEmpty(contentId))
                part.ContentId = contentId;
            return part;
        }
    }
}
